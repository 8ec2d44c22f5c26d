/*
 * Wraps one IPR_RecordState value for binding. Setting State to a different value stores it,
 * raises StateChanged with this object as sender, and then raises the property change for "State".
 * Assigning an equal value does nothing at all.
 */
using System;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_RecordStateVM : ViewModelBaseNoDisposable
    {
        #region Fields

        private IPR_RecordState _state;

        #endregion Fields

        #region Events

        public event EventHandler StateChanged;

        #endregion Events

        #region Properties

        public IPR_RecordState State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;

                _state = value;
                // StateChanged handlers run before the "State" property notification goes out.
                OnStateChanged(this, new EventArgs());

                OnPropertyChanged("State");
            }
        }

        #endregion Properties

        #region EventHandlers

        private void OnStateChanged(object sender, EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(sender, e);
        }

        #endregion EventHandlers

        #region Constructors

        public IPR_RecordStateVM(IPR_RecordState state)
        {
            // Assigns the field directly, so the initial value raises neither StateChanged nor a
            // property change.
            _state = state;
        }

        #endregion Constructors
    }
}
