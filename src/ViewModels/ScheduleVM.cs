/*
 * Turns a stored thrift schedule into an editable tree of week, day and hour view models and
 * tracks whether the user has changed it. ScheduleVM keeps the thrift object as the saved baseline
 * and builds the editable week from it. Each record-state view model it creates reports changes to
 * OnStateChanged, which rebuilds a thrift copy with GetThrift and compares it state by state with
 * the baseline. The name is tracked the same way, as a saved Name against a pending NewName, and
 * IsEdited is true while either the name or the week differs. CancelEdit rebuilds the week from
 * the baseline and resets the pending name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// День расписания
    /// </summary>
    public class ScheduleDayVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Holds the hour view models in the order given; ScheduleVM.GetWeekFromThrift passes 24
        /// per day.
        /// </summary>
        private List<ScheduleHourVM> _day;
        /// <summary>
        /// Название дня
        /// </summary>
        public string DayName { get; set; }
        /// <summary>
        /// Будний день, содержит 24 часа
        /// </summary>
        public List<ScheduleHourVM> Day { get { return _day; } }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="day"></param>
        public ScheduleDayVM(List<ScheduleHourVM> day)
        {
            // A null list is rejected at once, but an empty list is accepted as is.
            if (day == null) throw new ArgumentNullException("day");
            _day = day;
        }
    }

    /// <summary>
    /// Неделя
    /// </summary>
    public class ScheduleWeekVM : ViewModelBaseNoDisposable
    {
        private List<ScheduleDayVM> _week;

        public List<ScheduleDayVM> Items { get { return _week; } }

        public ScheduleWeekVM(List<ScheduleDayVM> week)
        {
            if (week == null) throw new ArgumentNullException("week");
            _week = week;
            // Only the first seven days get labels, Monday to Sunday in order. An eighth or later
            // day keeps a null DayName, and a shorter list leaves every name null and only logs a
            // warning.
            if (week.Count >= 7)
            {
                _week[0].DayName = "Пн";
                _week[1].DayName = "Вт";
                _week[2].DayName = "Ср";
                _week[3].DayName = "Чт";
                _week[4].DayName = "Пт";
                _week[5].DayName = "Сб";
                _week[6].DayName = "Вс";
            }
            else
            {
                Log.Warn("Количество дней в неделе меньше 7");
            }
        }
    }

    /// <summary>
    /// Расписание
    /// </summary>
    public class ScheduleVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// The saved baseline. ID and Name read and write this object directly, the edited week is
        /// compared against it, and CancelEdit rebuilds the week from it.
        /// </summary>
        private IPR_Schedule _shedule;
        /// <summary>
        /// The editable week built from the baseline. Its record-state view models are subscribed
        /// to OnStateChanged.
        /// </summary>
        private ScheduleWeekVM _week;
        private string _newName;
        /// <summary>
        /// True while NewName matches Name. VerifyIsEdited combines it with _isEqualWeek to set
        /// IsEdited.
        /// </summary>
        private bool _isEqualName;
        /// <summary>
        /// True while the editable week holds the same states as the baseline. OnStateChanged
        /// recomputes it, and LoadFromThrift, CancelEdit and the constructor reset it.
        /// </summary>
        private bool _isEqualWeek;
        DelegateCommand _cancelEditCommand;
        private ServerClientVM _server;
        private bool _isEdited;

        public bool IsEdited
        {
            get { return _isEdited; }
            set
            {
                _isEdited = value;
                OnPropertyChanged("IsEdited");
            }
        }

        public string ID
        {
            get
            {
                return _shedule.Id;
            }

            set
            {
                _shedule.Id = value;
                OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get
            {
                return _shedule.Name;
            }
            set
            {
                // Writing Name changes the baseline object itself, then recomputes the name flag
                // against the pending NewName.
                _shedule.Name = value;
                _isEqualName = this.NewName == this.Name;

                VerifyIsEdited();

                OnPropertyChanged("Name");
            }
        }

        public string NewName
        {
            get
            {
                return _newName;
            }
            set
            {
                _newName = value;
                _isEqualName = this.NewName == this.Name;
                VerifyIsEdited();
                OnPropertyChanged("NewName");
            }
        }

        public ScheduleWeekVM Week { get { return _week; } }

        public ScheduleWeekVM OldWeek
        {
            get
            {
                // Each read builds a new week from the baseline, separate from Week, and its state
                // view models are also subscribed to OnStateChanged.
                return GetWeekFromThrift(_shedule);
            }
        }

        /// <summary>
        /// Сервер
        /// </summary>
        public ServerClientVM Server { get { return _server; } }

        /// <summary>
        /// Команда отмены изменений
        /// </summary>
        public ICommand CancelEditCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (_cancelEditCommand == null)
                {
                    _cancelEditCommand = new DelegateCommand(this.CancelEdit);
                }
                return _cancelEditCommand;
            }
        }

        /// <summary>
        /// Загрузить расписание из thrift объекта
        /// </summary>
        /// <param name="shedule"></param>
        public void LoadFromThrift(IPR_Schedule shedule)
        {
            // The week is built from the incoming schedule and marked equal before the name
            // assignments run, so VerifyIsEdited inside those setters sees an unchanged week.
            _week = GetWeekFromThrift(shedule);
            _isEqualWeek = true;
            OnPropertyChanged("Week");

            // _shedule is replaced first, so assigning Name writes into the new object and leaves
            // the previous one as it was.
            _shedule = shedule;
            // The assignment runs right to left: Name first, then NewName takes the same value, so
            // the name flag ends true and IsEdited ends false.
            NewName = Name = shedule.Name;

            OnPropertyChanged("OldWeek");
        }

        /// <summary>
        /// Извлечь недельное расписание из thrift расписания
        /// </summary>
        /// <param name="shedule"></param>
        /// <returns></returns>
        protected ScheduleWeekVM GetWeekFromThrift(IPR_Schedule shedule)
        {
            List<ScheduleDayVM> week = new List<ScheduleDayVM>();
            if (shedule.Week != null)
            {
                foreach (var day in shedule.Week)
                {
                    // Each day's flat list is split into 24 equal hour slices, so 1440 entries
                    // give 60 per hour. Integer division is used: 50 entries give 2 per hour and
                    // the last 2 are left out, and fewer than 24 entries give empty hours.
                    int countByHour = day.Count / 24;

                    List<ScheduleHourVM> listHour = new List<ScheduleHourVM>();
                    ScheduleDayVM dayVM;
                    for (int i = 0; i < 24; i++)
                    {
                        ScheduleHourVM scheduleHour = new ScheduleHourVM(
                        day.GetRange(i * countByHour, countByHour).Select(
                            st => { return new IPR_RecordStateVM(st); }).ToList()
                        );
                        scheduleHour.Hour.ForEach(st =>
                        {
                            // Every state view model created here reports its changes to this
                            // ScheduleVM, which is how edits reach IsEdited.
                            st.StateChanged += this.OnStateChanged;
                        });
                        listHour.Add(scheduleHour);
                    }

                    dayVM = new ScheduleDayVM(listHour);
                    week.Add(dayVM);
                }
            }
            // A schedule whose Week is null yields a week with no days, and ScheduleWeekVM then
            // logs its warning.
            return new ScheduleWeekVM(week);
        }

        /// <summary>
        /// Получить thrift расписание из ViewModel расписания
        /// </summary>
        /// <returns></returns>
        public IPR_Schedule GetThrift()
        {
            // Returns null only when no week exists. The constructor builds one before this can be
            // called through the instance.
            if (_week == null) return null;

            IPR_Schedule shedule = new IPR_Schedule();
            shedule.Id = this.ID;
            shedule.Name = this.Name;
            shedule.Week = new List<List<IPR_RecordState>>();
            // Hours are flattened back in order, so each day list is its 24 slices joined
            // together. Entries left out by the split in GetWeekFromThrift do not come back.
            foreach (var day in _week.Items)
            {
                List<IPR_RecordState> dayList = new List<IPR_RecordState>();
                foreach (var hour in day.Day)
                {
                    foreach (var t in hour.Hour)
                    {
                        dayList.Add(t.State);
                    }
                }
                shedule.Week.Add(dayList);
            }
            return shedule;
        }

        /// <summary>
        /// Сравнить два расписания
        /// </summary>
        /// <param name="schedule1"></param>
        /// <param name="schedule2"></param>
        /// <returns></returns>
        protected bool Equal(IPR_Schedule schedule1, IPR_Schedule schedule2)
        {
            // Both weeks are flattened into single lists. The comparison therefore checks only the
            // total length and the order of states, not where the day boundaries fall.
            List<IPR_RecordState> list1 = new List<IPR_RecordState>();
            schedule1.Week.ForEach(day =>
                {
                    day.ForEach(hour =>
                        {
                            list1.Add(hour);
                        });
                });

            List<IPR_RecordState> list2 = new List<IPR_RecordState>();
            schedule2.Week.ForEach(day =>
                {
                    day.ForEach(hour =>
                        {
                            list2.Add(hour);
                        });
                });
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                // States are compared one by one with !=, and the first difference ends the
                // comparison.
                if (list1[i] != list2[i])
                {
                    return false;
                }
            }
            return true;
        }

        protected void VerifyIsEdited()
        {
            // The IsEdited setter raises change notification even when the value stays the same.
            IsEdited = !_isEqualName || !_isEqualWeek;
        }

        /// <summary>
        /// Отменить редактирование
        /// </summary>
        public void CancelEdit()
        {
            // The week is rebuilt only when it differs, so an unchanged week keeps its existing
            // view models.
            if (!_isEqualWeek)
            {
                _week = GetWeekFromThrift(_shedule);
            }

            // Going through the NewName setter recomputes the name flag and IsEdited before the
            // values below force them.
            NewName = Name;

            _isEqualName = true;
            _isEqualWeek = true;
            IsEdited = false;
            // Raised even when the week was kept.
            OnPropertyChanged("Week");
        }

        /// <summary>
        /// Обработчик от ScheduleHourVM 
        /// о переключении минут
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnStateChanged(object sender, EventArgs e)
        {
            // Every single state change builds a full thrift copy of the edited week and compares
            // it with the baseline.
            _isEqualWeek = Equal(_shedule, GetThrift());
            VerifyIsEdited();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="shedule">Объект</param>
        public ScheduleVM(IPR_Schedule shedule, ServerClientVM server)
        {
            if (shedule == null) throw new ArgumentNullException("shedule");
            if (server == null) throw new ArgumentNullException("server");

            // The baseline must be set before anything reads Name or builds the week.
            _shedule = shedule;
            OnPropertyChanged("OldWeek");
            _server = server;

            _week = GetWeekFromThrift(_shedule);
            // At this point _isEqualWeek is still false, so the NewName setter briefly leaves
            // IsEdited true. The assignments that follow bring it back to false.
            NewName = Name;
            _isEqualName = true;
            _isEqualWeek = true;
            IsEdited = false;
        }
    }
}
