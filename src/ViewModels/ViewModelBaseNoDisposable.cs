/*
 * Gives view models change notification and bindable selection, expansion and hit-testing flags,
 * and gives subclasses the journal and logger. Each setter raises PropertyChanged only when its
 * value really changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NLog;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Base class for view models that hold nothing to dispose.
    /// </summary>
    public abstract class ViewModelBaseNoDisposable : INotifyPropertyChanged
    {
        protected JournalList JournalList = JournalList.Instance;

        /// <summary>
        /// Read on each access, so it always returns whatever Main.Log.Logger holds at that moment.
        /// </summary>
        protected Logger Log => Main.Log.Logger;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Equal values return early, so bindings see no false change and a two-way
                // binding's echo does not raise the event again.
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        // Hit testing starts enabled, as in ViewModelBase.
        private bool _isHitTestVisible = true;
        public bool IsHitTestVisible
        {
            get { return _isHitTestVisible; }
            set
            {
                if (value == _isHitTestVisible) return;
                _isHitTestVisible = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name; with no subscriber nothing is
        /// raised.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
