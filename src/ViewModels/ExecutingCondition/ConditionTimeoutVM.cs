/*
 * Wraps a scheduled execution condition for editing. Each setting (Interval, Hour_in_day,
 * Min_in_day, Weekdays, Day_in_month) is kept as a current value in
 * _ipr_execcondition.TimeoutStruct and as a pending New value, with a cached edited flag per
 * setting. Load copies an incoming struct into both sides, ToIPR builds an outgoing struct from
 * the New side, and CancelToCurrent copies the current side back. Weekdays is the only collection:
 * its New side is an ObservableCollection whose change handler recomputes the flag on each add or
 * remove, and each value setter refreshes IsNotEqualTimeoutStruct and calls IsNotEqualRefresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    public class ConditionTimeoutVM : ExecutingConditionBaseVM
    {
        /// <summary>
        /// Cached differences between current and New values. They are updated only in the setters
        /// and in OnNewWeekdaysChanged, and are read by IsNotEqualTimeoutStruct.
        /// </summary>
        protected bool _isIntervalEdited = false;
        protected IPR_TimeInterval _newInterval;
        protected bool _isHour_in_dayEdited = false;
        protected int _newHour_in_day;
        protected bool _isMin_in_dayEdited = false;
        protected int _newMin_in_day;
        protected bool _isWeekdaysEdited = false;
        /// <summary>
        /// Editable copy of Weekdays; the NewWeekdays setter moves OnNewWeekdaysChanged from the
        /// old collection to the new one.
        /// </summary>
        protected ObservableCollection<IPR_WeekDay> _newWeekdays;
        protected bool _isDay_in_monthEdited = false;
        protected int _newDay_in_month;

        public ConditionTimeoutVM(IPR_ExecutingCondition execcondition, ServerClientVM server, bool isServerCreated)
            : base(execcondition, server, isServerCreated)
        {
            // Every accessor below reads TimeoutStruct directly, so a missing struct is rejected
            // before anything can touch it.
            if (execcondition.TimeoutStruct == null)
                throw new ArgumentNullException("execcondition.TimeoutStruct");

            DescriptionName = "По расписанию";
            // Fixed list of all seven IPR_WeekDay values, Monday through Sunday, built once per
            // instance.
            AllWeekdays = new List<IPR_WeekDay>();
            AllWeekdays.Add(IPR_WeekDay.MONDAY);
            AllWeekdays.Add(IPR_WeekDay.TUESDAY);
            AllWeekdays.Add(IPR_WeekDay.WEDNESDAY);
            AllWeekdays.Add(IPR_WeekDay.THURSDAY);
            AllWeekdays.Add(IPR_WeekDay.FRIDAY);
            AllWeekdays.Add(IPR_WeekDay.SATURDAY);
            AllWeekdays.Add(IPR_WeekDay.SUNDAY);
        }

        /// <summary>
        /// Runs on each Add or Remove in NewWeekdays, so the weekday flag follows in-place edits
        /// that never go through the NewWeekdays setter.
        /// </summary>
        private void OnNewWeekdaysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _isWeekdaysEdited = IsWeekdaysEdit();
            OnPropertyChanged("IsNotEqualTimeoutStruct");
            IsNotEqualRefresh();
        }

        public IPR_TimeInterval Interval
        {
            get
            {
                return _ipr_execcondition.TimeoutStruct.Interval;
            }
            protected set
            {
                // An equal value returns early, before the flag or any notification is touched.
                if (_ipr_execcondition.TimeoutStruct.Interval == value)
                    return;
                _ipr_execcondition.TimeoutStruct.Interval = value;
                _isIntervalEdited = Interval != NewInterval;
                OnPropertyChanged("Interval");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public IPR_TimeInterval NewInterval
        {
            get
            {
                return _newInterval;
            }
            set
            {
                if (_newInterval == value)
                    return;
                _newInterval = value;
                _isIntervalEdited = Interval != NewInterval;
                OnPropertyChanged("NewInterval");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public int Hour_in_day
        {
            get
            {
                return _ipr_execcondition.TimeoutStruct.Hour_in_day;
            }
            protected set
            {
                if (_ipr_execcondition.TimeoutStruct.Hour_in_day == value)
                    return;
                _ipr_execcondition.TimeoutStruct.Hour_in_day = value;
                _isHour_in_dayEdited = Hour_in_day != NewHour_in_day;
                OnPropertyChanged("Hour_in_day");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public int NewHour_in_day
        {
            get
            {
                return _newHour_in_day;
            }
            set
            {
                if (_newHour_in_day == value)
                    return;
                _newHour_in_day = value;
                _isHour_in_dayEdited = Hour_in_day != NewHour_in_day;
                OnPropertyChanged("NewHour_in_day");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public int Min_in_day
        {
            get
            {
                return _ipr_execcondition.TimeoutStruct.Min_in_day;
            }
            protected set
            {
                if (_ipr_execcondition.TimeoutStruct.Min_in_day == value)
                    return;
                _ipr_execcondition.TimeoutStruct.Min_in_day = value;
                _isMin_in_dayEdited = Min_in_day != NewMin_in_day;
                OnPropertyChanged("Min_in_day");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public int NewMin_in_day
        {
            get
            {
                return _newMin_in_day;
            }
            set
            {
                if (_newMin_in_day == value)
                    return;
                _newMin_in_day = value;
                _isMin_in_dayEdited = Min_in_day != NewMin_in_day;
                OnPropertyChanged("NewMin_in_day");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Filled only in the constructor; ToIPR neither compares nor sends it.
        /// </summary>
        public List<IPR_WeekDay> AllWeekdays { get; protected set; }
        public List<IPR_WeekDay> Weekdays
        {
            get
            {
                return _ipr_execcondition.TimeoutStruct.Weekdays;
            }
            protected set
            {
                if (_ipr_execcondition.TimeoutStruct.Weekdays == value)
                    return;
                // Stores the list instance itself; LoadPlateRecognizedStruct separately copies the
                // same data into NewWeekdays.
                _ipr_execcondition.TimeoutStruct.Weekdays = value;
                _isWeekdaysEdited = IsWeekdaysEdit();
                OnPropertyChanged("Weekdays");
                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public ObservableCollection<IPR_WeekDay> NewWeekdays
        {
            get
            {
                return _newWeekdays;
            }
            set
            {
                if (_newWeekdays == value)
                    return;
                // Detaching from the old collection stops edits to a discarded collection from
                // changing the flag.
                if (_newWeekdays != null)
                    _newWeekdays.CollectionChanged -= OnNewWeekdaysChanged;
                _newWeekdays = value;
                if (_newWeekdays != null)
                    _newWeekdays.CollectionChanged += OnNewWeekdaysChanged;
                _isWeekdaysEdited = IsWeekdaysEdit();
                OnPropertyChanged("NewWeekdays");
                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Treats a null list and an empty one as equal. For example, Weekdays null with
        /// NewWeekdays empty gives false, and Weekdays [MONDAY] with NewWeekdays null gives true.
        /// When both are non-null, the comparison goes to HelperFunc.ScrambledEquals with a copied
        /// list.
        /// </summary>
        protected bool IsWeekdaysEdit()
        {
            if (Weekdays == null)
                return NewWeekdays != null && NewWeekdays.Count != 0;
            if (NewWeekdays == null)
                return Weekdays != null && Weekdays.Count != 0;

            return !Helpers.HelperFunc.ScrambledEquals(Weekdays, NewWeekdays.ToList<IPR_WeekDay>());
        }

        public int Day_in_month
        {
            get
            {
                return _ipr_execcondition.TimeoutStruct.Day_in_month;
            }
            protected set
            {
                if (_ipr_execcondition.TimeoutStruct.Day_in_month == value)
                    return;
                _ipr_execcondition.TimeoutStruct.Day_in_month = value;
                _isDay_in_monthEdited = Day_in_month != NewDay_in_month;
                OnPropertyChanged("Day_in_month");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        public int NewDay_in_month
        {
            get
            {
                return _newDay_in_month;
            }
            set
            {
                if (_newDay_in_month == value)
                    return;
                _newDay_in_month = value;
                _isDay_in_monthEdited = Day_in_month != NewDay_in_month;
                OnPropertyChanged("NewDay_in_month");

                OnPropertyChanged("IsNotEqualTimeoutStruct");
                IsNotEqualRefresh();
            }
        }

        #region Base

        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualTimeoutStruct;
            }
        }

        public bool IsNotEqualTimeoutStruct
        {
            get
            {
                return  _isIntervalEdited || _isHour_in_dayEdited || _isMin_in_dayEdited || _isWeekdaysEdited || _isDay_in_monthEdited;
            }
        }

        public override void Load(IPR_ExecutingCondition execcondition)
        {
            base.Load(execcondition);
            // Each field is then loaded only when its own __isset flag is set.
            if (execcondition.__isset.timeoutStruct)
            {
                LoadPlateRecognizedStruct(execcondition.TimeoutStruct);
            }
        }

        public void LoadPlateRecognizedStruct(IPR_ECT_TimeoutStruct TimeoutStruct)
        {
            if (TimeoutStruct.__isset.interval)
            {
                // NewInterval is assigned first and Interval second, so the flag ends up computed
                // for equal values and reads false.
                Interval = NewInterval = TimeoutStruct.Interval;
            }
            if (TimeoutStruct.__isset.hour_in_day)
            {
                Hour_in_day = NewHour_in_day = TimeoutStruct.Hour_in_day;
            }
            if (TimeoutStruct.__isset.min_in_day)
            {
                Min_in_day = NewMin_in_day = TimeoutStruct.Min_in_day;
            }
            if (TimeoutStruct.__isset.weekdays)
            {
                // Weekdays keeps the incoming list, while NewWeekdays gets a separate
                // ObservableCollection copy, so edits to the New side leave the current list
                // untouched. The incoming Weekdays must be non-null here.
                Weekdays = TimeoutStruct.Weekdays;
                NewWeekdays = new ObservableCollection<IPR_WeekDay>(TimeoutStruct.Weekdays);
            }
            if (TimeoutStruct.__isset.day_in_month)
            {
                Day_in_month = NewDay_in_month = TimeoutStruct.Day_in_month;
            }
        }

        /// <summary>
        /// Starts from the base conversion and a fresh TimeoutStruct. With onlyChanges false, every
        /// field comes from the New side; otherwise only changed fields are assigned.
        /// </summary>
        public override IPR_ExecutingCondition ToIPR(bool onlyChanges)
        {
            IPR_ExecutingCondition ipr_ExedCondition = base.ToIPR(onlyChanges);

            ipr_ExedCondition.TimeoutStruct = new IPR_ECT_TimeoutStruct();

            if (!onlyChanges || IsWeekdaysEdit())
                ipr_ExedCondition.TimeoutStruct.Weekdays = NewWeekdays.ToList<IPR_WeekDay>();
            if (!onlyChanges || Interval != NewInterval)
                ipr_ExedCondition.TimeoutStruct.Interval = NewInterval;
            if (!onlyChanges || Hour_in_day != NewHour_in_day)
                ipr_ExedCondition.TimeoutStruct.Hour_in_day = NewHour_in_day;
            if (!onlyChanges || Min_in_day != NewMin_in_day)
                ipr_ExedCondition.TimeoutStruct.Min_in_day = NewMin_in_day;
            if (!onlyChanges || Day_in_month != NewDay_in_month)
                ipr_ExedCondition.TimeoutStruct.Day_in_month = NewDay_in_month;

            return ipr_ExedCondition;
        }

        /// <summary>
        /// Resets every New value to its current counterpart; each setter recomputes its flag,
        /// which then reads false.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();

            NewInterval = Interval;
            NewHour_in_day = Hour_in_day;
            NewMin_in_day = Min_in_day;
            // A null current list becomes an empty collection, which IsWeekdaysEdit treats as
            // unchanged. The NewWeekdays setter moves the change handler onto it.
            NewWeekdays = Weekdays != null ? new ObservableCollection<IPR_WeekDay>(Weekdays) : new ObservableCollection<IPR_WeekDay>();
            NewDay_in_month = Day_in_month;

            OnPropertyChanged("IsNotEqualTimeoutStruct");
            IsNotEqualRefresh();
        }
        #endregion      /*Base*/

    }
}
