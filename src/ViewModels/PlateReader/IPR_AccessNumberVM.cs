/*
 * Wraps one plate access record for editing in a grid by keeping two Thrift records: the stored
 * one, read by Number, Description, TypeID and NumID, and a deep clone that every New* property,
 * the time limits and the count edit. IsNotEqual compares the two through their ToString output
 * after normalizing the edited plate, and ToIPR hands back the edited clone or a removal stub.
 * Each data setter calls the parent PlateReaderVM's CheckPlateAccessListEdited before raising its
 * own notifications, so the parent can recompute whether its whole list was edited. Load must run
 * before any property is read, because both records start out null.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// View модели для одного номера в доступе в диалоговом окне доступа номеров
    /// </summary>
    public class IPR_AccessNumberVM : ViewModelBaseNoDisposable, System.ComponentModel.IDataErrorInfo, IComparable
    {
        #region Поля
        /// <summary>
        /// Содержит ли поля ошибки
        /// </summary>
        protected bool _hasError;

        /// <summary>
        /// Optional callback invoked by the NewNumber setter whenever the edited plate changes, so
        /// an owning list can re-run its filter; null means nothing is called.
        /// </summary>
        private RefreshFilterDelegate refreshFilterObj;

        /// <summary>
        /// Хранилище текущего доступа номера
        /// </summary>
        protected IPR_AccessNumber _currentAccessNumber;

        /// <summary>
        /// Хранилище отображаемого доступа номера
        /// </summary>
        protected IPR_AccessNumber _displayedAccessNumber;

        /// <summary>
        /// Родительский PlateReaderVM
        /// </summary>
        private PlateReaderVM _parentPlateReader;

        /// <summary>
        /// ВМ типа
        /// </summary>
        private IPR_AccessTypeVM _typeVM;

        /// <summary>
        /// Новый комментарий
        /// </summary>
        protected string _newDescription;

        /// <summary>
        /// На удаление
        /// </summary>
        protected bool _toRemove;
        #endregion

        /// <summary>
        /// Throws ArgumentNullException for a null record. parentPlateReader may be null, in which
        /// case type lookup and the parent edit check are skipped. isCheckUnique is passed to Load
        /// and decides whether the parent check already runs during construction.
        /// </summary>
        public IPR_AccessNumberVM(IPR_AccessNumber accessNumber, PlateReaderVM parentPlateReader, bool isCheckUnique, RefreshFilterDelegate refreshFilter = null)
        {
            if (accessNumber == null)
                throw new ArgumentNullException("accessNumber");

            _parentPlateReader = parentPlateReader;

            // Load raises PropertyChanged for all properties before refreshFilterObj is assigned, so
            // loading never invokes the callback.
            Load(accessNumber, isCheckUnique);
            
            // Load never sets TypeVM, so on a new instance it is resolved here from the stored
            // type ID through the parent.
            if (TypeVM == null)
                SetTypeIDVM(TypeID);

            // Seeds HasError from the edited plate before any binding queries the indexer, so an
            // invalid plate is flagged from the start.
            HasError = !PlateTransliteration.IsCorrectPlate(NewNumber);

            refreshFilterObj = refreshFilter;
        }

        #region Методы сравнения для сортировки таблицы

        /// <summary>
        /// Метод сравнения 
        /// </summary>
        /// <param name="obj">Сравниваемый элемент</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            IPR_AccessNumberVM list = obj as IPR_AccessNumberVM;

            // Any argument that is not an IPR_AccessNumberVM, including null, is treated as equal,
            // so sorting a mixed list does not throw.
            if (list == null)
                return 0;

            // Orders by the stored plate through string.CompareTo, not by the edited one, so
            // typing into NewNumber does not change the row order.
            return this.Number.CompareTo(list.Number);
        }       
        #endregion

        #region Проверка на ошибки
        /// <summary>
        /// Нет ошибок
        /// </summary>
        public string Error
        {
            get 
            {
                // No row-level error is ever reported; validation happens per column through the
                // indexer.
                return null;
            }
        }



        /// <summary>
        /// Проверка полей
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                string error = null;
                // Only the "NewNumber" column is validated; any other column name leaves error
                // null.
                switch (columnName)
                {
                    case "NewNumber":
                        if (!PlateTransliteration.IsCorrectPlate(this.NewNumber))
                            error = "Введите корректный номер";
                        
                        break;
                }

                // The getter has a side effect: every query overwrites HasError, so asking about a
                // column other than NewNumber sets it to false.
                HasError = !string.IsNullOrEmpty(error);
                return error;
            }
        }

        /// <summary>
        /// Содержит ли поля ошибки
        /// </summary>
        public bool HasError
        {
            get { return this._hasError; }
            set
            {
                // Raises HasError only on an actual change.
                if (this._hasError == value)
                    return;

                this._hasError = value;
                OnPropertyChanged("HasError");
            }
        }
        #endregion

        /// <summary>
        /// Родительский PlateReaderVM
        /// </summary>
        public PlateReaderVM ParentPlateReader
        {
            get { return _parentPlateReader; }
        }

        /// <summary>
        /// ID записи в базе данных
        /// </summary>
        public int NumID
        {
            // Numid of the stored record; IsNotEqual treats the value -1 as always changed.
            get { return this._currentAccessNumber.Numid; }
            protected set
            {
                if (value == this._currentAccessNumber.Numid)
                    return;

                this._currentAccessNumber.Numid = value;
                OnPropertyChanged("NumID");
            }
        }

        /// <summary>
        /// ID типа записи в базе данных
        /// </summary>
        public string TypeID
        {
            get { return this._currentAccessNumber.Type_id; }
            set
            {
                if (value == this._currentAccessNumber.Type_id)
                    return;

                // Writes the stored record, not the clone, and then re-resolves TypeVM so the two
                // stay in step.
                this._currentAccessNumber.Type_id = value;

                SetTypeIDVM(value);

                CheckParentListEqual();

                OnPropertyChanged("TypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Установка TypeID
        /// </summary>
        /// <param name="typeID">Новый типаID</param>
        protected void SetTypeIDVM(string typeID)
        {
            // The lookup goes through the parent's GetAccessListType; with no parent, TypeVM keeps
            // its previous value.
            if (_parentPlateReader != null)
                TypeVM = _parentPlateReader.GetAccessListType(typeID);
        }

        /// <summary>
        /// ВМ типа
        /// </summary>
        public IPR_AccessTypeVM TypeVM
        {
            get { return _typeVM; }
            protected set
            {
                if (this._typeVM == value)
                    return;

                this._typeVM = value;
                OnPropertyChanged("TypeVM");
            }
        }

        /// <summary>
        /// Новый ID типа записи в базе данных
        /// </summary>
        public string NewTypeID
        {
            // Edits only the clone and, unlike TypeID, does not update TypeVM.
            get { return this._displayedAccessNumber.Type_id; }
            set
            {
                if (value == this._displayedAccessNumber.Type_id)
                    return;

                this._displayedAccessNumber.Type_id = value;

                CheckParentListEqual();

                OnPropertyChanged("NewTypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Номер в доступе
        /// </summary>
        public string Number
        {   get { return this._currentAccessNumber.Number; }
            protected set
            {
                if (value == this._currentAccessNumber.Number)
                    return;

                this._currentAccessNumber.Number = value;

                CheckParentListEqual();

                OnPropertyChanged("Number");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый номер в доступе
        /// </summary>
        public string NewNumber
        {
            get { return this._displayedAccessNumber.Number; }
            set
            {
                if (value == this._displayedAccessNumber.Number)
                    return;

                // The value is stored as typed; it is upper-cased and passed through Rus2Lat only
                // when compared in IsNotEqual or when set through SetNumber or LoadOnlyInNew.
                this._displayedAccessNumber.Number = value;

                // The filter callback runs before the parent check and before NewNumber and
                // IsNotEqual are raised.
                if (refreshFilterObj != null)
                    refreshFilterObj();

                CheckParentListEqual();

                OnPropertyChanged("NewNumber");
                OnPropertyChanged("IsNotEqual");

            }
        }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Description
        {
            get { return this._currentAccessNumber.Description; }
            protected set
            {
                if (value == this._currentAccessNumber.Description)
                    return;

                this._currentAccessNumber.Description = value;

                CheckParentListEqual();

                OnPropertyChanged("Description");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый комментарий
        /// </summary>
        public string NewDescription
        {
            get { return this._displayedAccessNumber.Description; }
            set
            {
                if (value == this._displayedAccessNumber.Description)
                    return;

                this._displayedAccessNumber.Description = value;

                CheckParentListEqual();

                OnPropertyChanged("NewDescription");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Начальное время доступа
        /// </summary>
        public DateTime BeginALlowTime
        {
            // Held as DateTime ticks in the clone; ticks of 0 read back as DateTime.MinValue,
            // which IsSetBeginTime reports as not set.
            get { return new DateTime(this._displayedAccessNumber.Begin_allow_time); }
            set
            {
                long tickValue = value.Ticks;

                if (tickValue == this._displayedAccessNumber.Begin_allow_time)
                    return;

                this._displayedAccessNumber.Begin_allow_time = tickValue;

                CheckParentListEqual();

                OnPropertyChanged("BeginALlowTime");
                // The setter also changes IsSetBeginTime, so that property is raised with it.
                OnPropertyChanged("IsSetBeginTime");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Конечное время доступа
        /// </summary>
        public DateTime EndALlowTime
        {
            // Same tick storage as BeginALlowTime; 0 ticks means no end limit according to
            // IsSetEndTime.
            get { return new DateTime(this._displayedAccessNumber.End_allow_time); }
            set
            {
                long tickValue = value.Ticks;

                if (tickValue == this._displayedAccessNumber.End_allow_time)
                    return;

                this._displayedAccessNumber.End_allow_time = tickValue;

                CheckParentListEqual();

                OnPropertyChanged("EndALlowTime");
                OnPropertyChanged("IsSetEndTime");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Количество разрешенных проездов
        /// </summary>
        public int CountAllow
        {
            // Edits only the clone; the stored record's count is never shown directly.
            get { return this._displayedAccessNumber.Count_allow; }
            set
            {
                if (value == this._displayedAccessNumber.Count_allow)
                    return;

                this._displayedAccessNumber.Count_allow = value;

                CheckParentListEqual();

                OnPropertyChanged("CountAllow");
                OnPropertyChanged("IsSetCount");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Установлено ли значение начального времени доступа
        /// </summary>
        public bool IsSetBeginTime
        {
            // Set means ticks above zero, so DateTime.MinValue counts as unset.
            get { return this._displayedAccessNumber.Begin_allow_time > 0;}
        }

        /// <summary>
        /// Установлено ли значение конечного времени доступа
        /// </summary>
        public bool IsSetEndTime
        {
            get { return this._displayedAccessNumber.End_allow_time > 0; }
        }

        /// <summary>
        /// Установлено ли количество разрешенных проездов
        /// </summary>
        public bool IsSetCount
        {
            // Reads the Thrift isset flag for count_allow rather than the numeric value.
            get { return this._displayedAccessNumber.__isset.count_allow; }
        }

        /// <summary>
        /// Равно ли значение в хранилище отображаемых значений равно значению в хранилище текущих значений
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                // A NumID of -1 always counts as changed, whatever the fields hold.
                if (NumID == -1)
                    return true;

                // Normalizes a clone, so the edited record itself keeps the plate as typed.
                // Example: an edited plate that differs from the stored one only in letter case
                // equals it after ToUpper and Rus2Lat, so case alone is not a change.
                IPR_AccessNumber cloneAccessNumber = (IPR_AccessNumber)HelperFunc.CloneObj(this._displayedAccessNumber);

                cloneAccessNumber.Number = PlateTransliteration.Rus2Lat(cloneAccessNumber.Number.ToUpper());

                // Whole-record comparison through ToString, so any field difference that ToString
                // renders, including times, count and description, counts as a change.
                string strCloneAccessNumber = cloneAccessNumber.ToString();
                string strAccessNumber = this._currentAccessNumber.ToString();

                if (strCloneAccessNumber != strAccessNumber)
                    return true;

                // With identical fields, a pending removal alone marks the row as changed.
                return ToRemove;
            }
        }

        /// <summary>
        /// На удаление
        /// </summary>
        public bool ToRemove
        {
            get { return _toRemove; }
            set
            {
                if (value == this._toRemove)
                    return;

                this._toRemove = value;

                // The parent check runs before IsNotEqual is raised, matching the other setters.
                CheckParentListEqual();

                OnPropertyChanged("ToRemove");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Устанавливает новый номер
        /// </summary>
        /// <param name="number">Номер</param>
        public void SetNumber(string number)
        {
            // Chained assignment sets NewNumber first and then Number to the same normalized
            // plate, so both records agree on the number; each setter still runs the parent check
            // and the filter callback fires once.
            this.Number = this.NewNumber = PlateTransliteration.Rus2Lat(number.ToUpper());
        }

        /// <summary>
        /// Устанавливает новый комментарий
        /// </summary>
        /// <param name="description">Комментарий</param>
        public void SetDescription(string description)
        {
            // Same as SetNumber for the description, without normalization.
            this.Description = this.NewDescription = description;
        }

        /// <summary>
        /// Загружает данные о доступе номера
        /// </summary>
        /// <param name="accnum">Доступ номера</param>
        /// <param name="isCheckUnique">Проверять ли уникальность</param>
        public void Load(IPR_AccessNumber accnum, bool isCheckUnique = true)
        {
            // Normalizes the incoming record's plate in place when its isset flag is on, so the
            // caller's object is modified.
            if (accnum.__isset.number)
                accnum.Number = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());
        
            // The stored record is the caller's object itself; only the edited copy is cloned, so
            // later changes through NumID, Number, Description or TypeID also change that object.
            _currentAccessNumber = accnum;
            _displayedAccessNumber = (IPR_AccessNumber)HelperFunc.CloneObj(accnum);

            // A null property name tells bindings to re-read every property at once.
            OnPropertyChanged(null);

            // Parent check is optional because the constructor may be building many rows before
            // the parent needs a recount.
            if(isCheckUnique)
                CheckParentListEqual();
        }

        /// <summary>
        /// Загружает новые отображаемые данные о доступе номера
        /// </summary>
        /// <param name="accnum">Доступ номера</param>
        public void LoadOnlyInNew(IPR_AccessNumber accnum)
        {
            // Only fields whose Thrift isset flag is on are applied, and only to the edited copy,
            // through the setters so the callback and parent check run; times and count are left
            // untouched.
            if(accnum.__isset.number)
                this.NewNumber = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());

            if (accnum.__isset.type_id)
                this.NewTypeID = accnum.Type_id;

            if (accnum.__isset.description)
                this.NewDescription = accnum.Description;
        }

        /// <summary>
        /// Получает доступ номера в структуру, приемлемую для thrift
        /// </summary>
        /// <returns></returns>
        public IPR_AccessNumber ToIPR()
        {
            // A removal is sent as a record carrying only Numid.
            if (ToRemove)
                return new IPR_AccessNumber() { Numid = this.NumID }; 

            // Returns the edited clone itself, not a copy, so later edits change the returned
            // object too.
            return this._displayedAccessNumber;
        }

        /// <summary>
        /// Отмена изменений
        /// </summary>
        public void CancelToCurrent()
        {
            // Cleared first so IsNotEqual can fall back to false once the fields match again.
            this.ToRemove = false;

            // Number and type are reset through setters so the filter callback and parent checks
            // run; the clone below then resets every other edited field.
            this.NewNumber = this.Number;
            this.NewTypeID = this.TypeID;

            // The displayed record becomes a new object, so a reference earlier returned by ToIPR
            // no longer follows edits.
            this._displayedAccessNumber = (IPR_AccessNumber)HelperFunc.CloneObj(_currentAccessNumber);

            OnPropertyChanged(null);
        }

        /// <summary>
        /// Проверяет равенство списков у родительской PlateReaderVM
        /// </summary>
        protected void CheckParentListEqual()
        {
            // With no parent there is no list-level check.
            if (_parentPlateReader != null)
                _parentPlateReader.CheckPlateAccessListEdited();
        }

        #region Команды

        /// <summary>
        /// Команда на пометку к удалению
        /// </summary>
        public ICommand SetToRemoveCommand
        {
            get
            {
                // Commands are created on first read and reused afterwards.
                if (_setToRemoveCommand == null)
                    _setToRemoveCommand = new DelegateCommand(SetToRemove);

                return _setToRemoveCommand;
            }
        }
        private DelegateCommand _setToRemoveCommand;

        /// <summary>
        /// Пометить к удалению
        /// </summary>
        public void SetToRemove()
        {
            this.ToRemove = true;
        }

        /// <summary>
        /// Команда для установки в начальном времени доступа текущего времени
        /// </summary>
        public ICommand SetCurrentTimeBeginCommand
        {
            get
            {
                if (_setCurrentTimeBeginCommand == null)
                    _setCurrentTimeBeginCommand = new DelegateCommand(SetCurrentTimeBegin);

                return _setCurrentTimeBeginCommand;
            }
        }
        private DelegateCommand _setCurrentTimeBeginCommand;

        /// <summary>
        /// Установка в начальном времени доступа текущего времени
        /// </summary>
        public void SetCurrentTimeBegin()
        {
            // Sets the start to midnight of today.
            this.BeginALlowTime = DateTime.Now.Date;

            // Raised again because the setter returns early, without notifications, when the value
            // is already today.
            OnPropertyChanged("IsSetBeginTime");
            OnPropertyChanged("BeginALlowTime");
        }

        /// <summary>
        /// Команда для установки в конечном времени доступа текущего времени
        /// </summary>
        public ICommand SetCurrentTimeEndCommand
        {
            get
            {
                if (_setCurrentTimeEndCommand == null)
                    _setCurrentTimeEndCommand = new DelegateCommand(SetCurrentTimeEnd);

                return _setCurrentTimeEndCommand;
            }
        }
        private DelegateCommand _setCurrentTimeEndCommand;

        /// <summary>
        /// Установка в конечном времени доступа текущего времени
        /// </summary>
        public void SetCurrentTimeEnd()
        {
            // оставляем только дату
            DateTime dt = DateTime.Now;
            // Example: called at 15:30 on some day, dt becomes 00:00 of that day and EndALlowTime
            // 00:00 of the next day, so the whole current day is included.
            dt = dt.Date;
            
            this.EndALlowTime = dt.AddDays(1);

            // Raised again for the same reason as in SetCurrentTimeBegin.
            OnPropertyChanged("IsSetEndTime");
            OnPropertyChanged("EndALlowTime");
        }

        /// <summary>
        /// Команда для установки кол-ва проездов 1
        /// </summary>
        public ICommand SetCountCommand
        {
            get
            {
                if (_setCountCommand == null)
                    _setCountCommand = new DelegateCommand(SetCount);

                return _setCountCommand;
            }
        }
        private DelegateCommand _setCountCommand;

        /// <summary>
        /// Установка кол-ва проездов 1
        /// </summary>
        public void SetCount()
        {
            // Sets a single allowed pass; the extra notifications cover the case where the count
            // was already 1.
            this.CountAllow = 1;
            OnPropertyChanged("IsSetCount");
            OnPropertyChanged("CountAllow");
        }

        #endregion
    }
}
