/*
 * Generic contract to Load a T, produce one through ToIPR, and CancelToCurrent.
 */
namespace PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces {
    public interface ILoadToIPRInterface<T> {

        bool IsNotEqual { get; }

        void Load(T param);

        T ToIPR(bool onlyChanges);

        void CancelToCurrent();
    }
}
