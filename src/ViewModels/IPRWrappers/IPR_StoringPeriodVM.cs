/*
 * Wraps a storing-period record for editing. The record's own PlateDays and EventDays serve as the
 * current values, and a separate pair of new values holds what the user edits. Each setter
 * recomputes a per-field edited flag by comparing the current and new value, and IsNotEqual
 * reports whether either flag is set. Load seeds both current and new values from a record. ToIPR
 * builds a fresh record holding only the changed new values, and CancelToCurrent resets the new
 * values to the current ones.
 */
using System;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    using IPRThrift.IPRecordTypes;
    using Commands;

    public class IPR_StoringPeriodVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// The record passed to the constructor is held by reference, so writes to PlateDays and
        /// EventDays change the caller's object as well.
        /// </summary>
        protected IPR_StoringPeriod _ipr;

        /// <summary>
        /// Kept equal to PlateDays != NewPlateDays by both setters, so IsNotEqual reads it without
        /// comparing the values again.
        /// </summary>
        protected bool _isPlateDaysEdited;
        protected int _newPlateDays;

        protected bool _isEventDaysEdited;
        protected int _newEventDays;

        public IPR_StoringPeriodVM(IPR_StoringPeriod storingPeriod, ServerClientVM server)
        {
            if (storingPeriod == null) throw new ArgumentNullException("storingPeriod");
            if (server == null) throw new ArgumentNullException("server");

            this._ipr = storingPeriod;
            this.Server = server;

            // Because _ipr is the same object being loaded, the current values already match and
            // only the new values change here, which leaves both edited flags false.
            this.Load(storingPeriod);
        }

        #region Properties

        public ServerClientVM Server { get; protected set; }

        public int PlateDays
        {
            get
            {
                return this._ipr.PlateDays;
            }
            set
            {
                if (value == this._ipr.PlateDays) return;

                this._ipr.PlateDays = value;

                // The flag is recomputed on both sides, so it follows whichever value changed
                // last; e.g. current 30 and new 45 give true, and then setting current to 45
                // clears it.
                this._isPlateDaysEdited = (this.PlateDays != this.NewPlateDays);

                this.OnPropertyChanged("PlateDays");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewPlateDays
        {
            get
            {
                return this._newPlateDays;
            }
            set
            {
                if (this._newPlateDays == value) return;

                this._newPlateDays = value;

                this._isPlateDaysEdited = (this.PlateDays != this.NewPlateDays);

                this.OnPropertyChanged("NewPlateDays");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public int EventDays
        {
            get
            {
                return this._ipr.EventDays;
            }
            set
            {
                if (value == this._ipr.EventDays) return;

                this._ipr.EventDays = value;

                this._isEventDaysEdited = (this.EventDays != this.NewEventDays);

                this.OnPropertyChanged("EventDays");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewEventDays
        {
            get
            {
                return this._newEventDays;
            }
            set
            {
                if (this._newEventDays == value) return;

                this._newEventDays = value;

                this._isEventDaysEdited = (this.EventDays != this.NewEventDays);

                this.OnPropertyChanged("NewEventDays");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsNotEqual
        {
            get
            {
                return this._isEventDaysEdited || this._isPlateDaysEdited;
            }
        }

        #endregion

        #region Methods

        public void Load(IPR_StoringPeriod ipr)
        {
            if (ipr.__isset.plateDays)
            {
                // Assignment runs right to left, so NewPlateDays is set first and may raise the
                // flag against the old current value. PlateDays then catches up and clears it;
                // e.g. old 30 loading 60 ends with both at 60 and no edit.
                this.PlateDays = this.NewPlateDays = ipr.PlateDays;
            }
            if (ipr.__isset.eventDays)
            {
                this.EventDays = this.NewEventDays = ipr.EventDays;
            }
        }

        public IPR_StoringPeriod ToIPR()
        {
            IPR_StoringPeriod result = new IPR_StoringPeriod();

            // Unchanged fields are left unassigned in the result, so only edits are carried; e.g.
            // plate 30→45 with event 10→10 yields a record holding only PlateDays 45.
            if (this.PlateDays != this.NewPlateDays)
            {
                result.PlateDays = this.NewPlateDays;
            }

            if (this.EventDays != this.NewEventDays)
            {
                result.EventDays = this.NewEventDays;
            }

            return result;
        }

        #endregion Methods

        #region Commands

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (this._cancelToCurrentCommand == null)
                    this._cancelToCurrentCommand = new DelegateCommand(() => this.CancelToCurrent());
                return this._cancelToCurrentCommand;
            }
        }

        /// <summary>
        /// Выполняет функцию обратного восстановления данных до текущего состояния.
        /// </summary>
        public void CancelToCurrent()
        {
            this.NewPlateDays = this.PlateDays;
            this.NewEventDays = this.EventDays;

            // Raised again because both setters return early when the new value already matches,
            // and in that case they raise nothing.
            this.OnPropertyChanged("IsNotEqual");
        }

        #endregion Commands
    }
}
