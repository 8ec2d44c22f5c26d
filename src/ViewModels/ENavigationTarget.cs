/*
 * The only member, ServerAdd, is 1, so default 0 matches nothing.
 */
namespace PrideTo.IPRecord.Main.ViewModels {

    public enum ENavigationTarget {
        ServerAdd = 1,
    }
}
