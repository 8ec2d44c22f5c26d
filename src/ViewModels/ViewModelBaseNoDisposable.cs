using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Base class for view models that hold nothing to dispose.
    /// </summary>
    public abstract class ViewModelBaseNoDisposable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
