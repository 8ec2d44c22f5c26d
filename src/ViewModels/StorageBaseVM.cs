/*
 * Edits a storage record by pairing each editable field with a committed value, stored in the
 * thrift object, and a pending New value. Every setter recomputes a flag telling whether its pair
 * differs, and IsNotEqualParam reports whether any flag is set. CancelChangeParam copies the
 * committed values back into the pending ones. Selecting a drive subscribes to its
 * FreeSpaceChanged event and calls the virtual CheckLimit, through which subclasses set
 * MinimumSize and MaximumSize. Those setters clamp NewLimitsize, and each NewLimitsize change runs
 * CheckWarningLimit, which updates the warning, the remove-confirm flag and the pending enabled
 * value.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.IO;
using PrideTo.IPRecord.Main.Commands;
using System.Windows.Input;


namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Модель на хранилище
    /// </summary>
    public class StorageBaseVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Committed values live here. ID, Name, Disk, Limitsize and the other plain properties
        /// read and write this object directly.
        /// </summary>
        protected IPR_Storage _storage;
        /// <summary>
        /// Сервер
        /// </summary>
        private ServerClientVM _server;

        /// <summary>
        /// Each of these _is...New and _is...Edited flags is true while the committed and pending
        /// values of one field differ. IsNotEqualParam ORs them.
        /// </summary>
        protected bool _isDiskNew = false;
        private String _newDisk;
        protected bool _isErrorDrive = false;
        protected bool _isWarningLimit = false;

        protected const long MINIMUM_SIZE = 0;
        /// <summary>
        /// Bounds for the pending limit, set by subclasses through CheckLimit. Both start at 0.
        /// </summary>
        private long _minimumSize = 0;
        private long _maximumSize = 0;

        /// <summary>
        /// The drive whose FreeSpaceChanged event this object is subscribed to. It changes only
        /// through SetServerDriveVM.
        /// </summary>
        protected ServerDriveVM _serverDriveVM;
        protected bool _isNewGroupStorageVM = false;
        /// <summary>
        /// The committed group, with _newGroupStorageVM as its pending counterpart.
        /// </summary>
        protected GroupStorageBaseVM _groupStorageVM;
        protected GroupStorageBaseVM _newGroupStorageVM;
        protected bool _isEnabledEdited = false;
        private bool _newIsEnabled;
        private bool _isNeedRemoveConfirm = false;

        protected bool _isNameNew = false;
        private string _newName;

        protected bool _isLimitsizeNew = false;
        private long _newLimitsize;

        #region  Конструкторы/деструкторы по умолчанию

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="storage">Объект на основе thrift</param>
        /// <param name="server">Сервер</param>
        public StorageBaseVM(IPR_Storage storage, ServerClientVM server)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");
            _storage = storage;

            if (server == null)
                throw new ArgumentNullException("server");
            // Server must be set before the pending values below, because the NewDisk setter looks
            // up the drive through it.
            _server = server;

            IsFake = true;

            // Copying the committed values into the pending ones leaves every difference flag
            // false. The NewDisk assignment can select a drive and so call the virtual CheckLimit,
            // which runs a subclass override before that subclass's constructor body.
            NewName = Name;
            NewLimitsize = Limitsize;
            NewIsEnabled = IsEnabled;
            NewDisk = Disk;
        }

        #endregion
        #region  Публичные методы

        /// <summary>
        /// Сгенерировать ID
        /// </summary>
        public void GenerateNewID()
        {
            // The new GUID string becomes the committed ID through the protected setter.
            this.ID = Guid.NewGuid().ToString();
        }

        public void GenerateNewName()
        {
            // The extension of the random file name is dropped and the rest is upper-cased.
            // Setting Name and NewName together keeps the name from showing as changed.
            this.Name = this.NewName = "Х-" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()).ToUpper();
        }

        /// <summary>
        /// Объект на основе Thrift
        /// </summary>
        public IPR_Storage IPR_Storage { get { return _storage; } }

        /// <summary>
        /// Сервер
        /// </summary>
        public ServerClientVM Server { get { return _server; } }

        // Raised, since the settings tree shows a placeholder by its drive until a real storage replaces it.
        private bool _isFake;
        public bool IsFake
        {
            get { return _isFake; }
            set
            {
                if (_isFake == value)
                    return;
                _isFake = value;
                OnPropertyChanged("IsFake");
            }
        }

        /// <summary>
        /// Параметры не соответствуют параметрам на сервере
        /// </summary>
        public bool IsNotEqualParam
        {
            get
            {
                // There is no backing field to notify from, so each setter that changes one of
                // these flags also raises IsNotEqualParam.
                return _isNameNew ||
                    _isDiskNew ||
                    _isLimitsizeNew ||
                    _isEnabledEdited ||
                    _isNewGroupStorageVM;
            }
        }

        /// <summary>
        /// Id
        /// </summary>
        public String ID
        {
            get
            {
                return _storage.Id;
            }
            protected set
            {
                if (_storage.Id == value)
                    return;

                _storage.Id = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Физический диск сервера для хранилища
        /// </summary>
        public String Disk
        {
            get
            {
                return _storage.Disk;
            }
            set
            {
                if (_storage.Disk == value)
                    return;

                _storage.Disk = value;
                // Changing the committed disk only updates the flag; it does not reselect
                // ServerDriveVM.
                this._isDiskNew = Disk != NewDisk;

                OnPropertyChanged("Disk");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Новый диск сервера для хранилища
        /// </summary>
        public String NewDisk
        {
            get
            {
                return _newDisk;
            }
            set
            {
                if (_newDisk == value)
                    return;
                _newDisk = value;
                // The lookup runs SetServerDriveVM, which assigns NewDisk again. When the drive's
                // Disk equals this value, the early return above ends that re-entry. If the lookup
                // yields null while a drive was selected, NewDisk is reset to an empty string.
                ServerDriveVM = Server.GetDriveByDisk(NewDisk);

                this._isDiskNew = Disk != NewDisk;
                OnPropertyChanged("NewDisk");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Ошибка на диске
        /// </summary>
        public bool IsErrorDrive
        {
            get
            {
                return _isErrorDrive;
            }
            protected set
            {
                if (_isErrorDrive == value)
                    return;

                _isErrorDrive = value;
                OnPropertyChanged("IsErrorDrive");
            }
        }

        /// <summary>
        /// Использованное место больше установленного лимита
        /// </summary>
        public bool IsWarningLimit
        {
            get
            {
                return _isWarningLimit;
            }
            protected set
            {
                if (_isWarningLimit == value)
                    return;

                _isWarningLimit = value;
                OnPropertyChanged("IsWarningLimit");
            }
        }

        /// <summary>
        /// Минимальное количество байт ограничения размера
        /// </summary>
        public long MinimumSize
        {
            get
            {
                return _minimumSize;
            }
            protected set
            {
                if (_minimumSize == value)
                    return;

                _minimumSize = value;
                // Once the minimum changes, a negative pending limit is raised to 0 and then
                // raised to the minimum if still below it.
                if (NewLimitsize < 0)
                {
                    NewLimitsize = 0;
                }
                if (NewLimitsize < this.MinimumSize)
                {
                    NewLimitsize = this.MinimumSize;
                }
                OnPropertyChanged("MinimumSize");
            }
        }

        /// <summary>
        /// Максимальное количество байт ограничения размера
        /// </summary>
        public long MaximumSize
        {
            get
            {
                return _maximumSize;
            }
            protected set
            {
                if (_maximumSize == value)
                    return;

                // A negative maximum is stored as 0, and a pending limit above the new maximum is
                // lowered to it: a 4 GiB maximum with a 10 GiB pending limit leaves the pending
                // limit at 4 GiB. The equality check runs before clamping, so a negative value
                // against a stored 0 still raises notification.
                if (value < 0)
                    value = 0;
                _maximumSize = value;
                if (NewLimitsize > this.MaximumSize)
                {
                    NewLimitsize = this.MaximumSize;
                }
                OnPropertyChanged("MaximumSize");
            }
        }

        /// <summary>
        /// Задать диск с ServerDriveVM
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual bool SetServerDriveVM(ServerDriveVM value)
        {
            // Passing the current drive again returns false with no other effect. The old drive is
            // unsubscribed first, so only the selected drive's free-space changes rerun
            // CheckLimit.
            if (_serverDriveVM == value)
                return false;

            if (_serverDriveVM != null)
            {
                _serverDriveVM.FreeSpaceChanged -= OnFreeSpaceChanged;
            }

            _serverDriveVM = value;

            if (value != null)
            {
                value.FreeSpaceChanged += OnFreeSpaceChanged;
                // NewDisk follows the drive before CheckLimit runs. With no drive, the pending
                // disk becomes an empty string and CheckLimit is not called from here.
                NewDisk = value.Disk;

                CheckLimit(value);
            }
            else
            {
                NewDisk = "";
            }

            OnPropertyChanged("ServerDriveVM");
            return true;
        }

        void OnFreeSpaceChanged(object sender, EventArgs e)
        {
            // The sender is the drive that raised the event. A sender of another type arrives as
            // null, and both overrides check for null.
            CheckLimit(sender as ServerDriveVM);
        }

        /// <summary>
        /// Проверка ограничения размера
        /// </summary>
        /// <param name="value"></param>
        public virtual void CheckLimit(ServerDriveVM value)
        {
        }

        public virtual void CheckWarningLimit(long newlimit)
        {
            // Example: 3 GiB used and a new limit of 2 GiB set the warning and clear
            // remove-confirm. A new limit of 0 also turns the pending enabled value off, and any
            // positive limit turns it on.
            IsWarningLimit = newlimit < Usedspace;
            IsNeedRemoveConfirm = !IsWarningLimit;
            NewIsEnabled = newlimit > 0;
        }

        /// <summary>
        /// Диск для хранилища
        /// </summary>
        public ServerDriveVM ServerDriveVM
        {
            get
            {
                return _serverDriveVM;
            }
            set
            {
                SetServerDriveVM(value);
            }
        }

        protected virtual bool SetGroupStorageVM(GroupStorageBaseVM value)
        {
            if (_groupStorageVM == value)
                return false;

            _groupStorageVM = value;
            // Recomputed after the committed group changes, so the new value is compared with the
            // pending one.
            _isNewGroupStorageVM = this.GroupStorageVM != this.NewGroupStorageVM;

            OnPropertyChanged("GroupStorageVM");
            OnPropertyChanged("IsNotEqualParam");

            return true;
        }

        public GroupStorageBaseVM GroupStorageVM
        {
            get
            {
                return _groupStorageVM;
            }
            set
            {
                SetGroupStorageVM(value);
            }
        }

        protected virtual bool SetNewGroupStorageVM(GroupStorageBaseVM value)
        {
            if (_newGroupStorageVM == value)
                return false;

            _newGroupStorageVM = value;
            // Recomputed after the pending group changes, so the new value is compared with the
            // committed one.
            _isNewGroupStorageVM = this.GroupStorageVM != this.NewGroupStorageVM;

            OnPropertyChanged("NewGroupStorageVM");
            OnPropertyChanged("IsNotEqualParam");

            return true;
        }

        public GroupStorageBaseVM NewGroupStorageVM
        {
            get
            {
                return _newGroupStorageVM;
            }
            set
            {
                SetNewGroupStorageVM(value);
            }
        }

        public bool IsActive
        {
            get
            {
                return _storage.Isactive;
            }
            set
            {
                if (_storage.Isactive == value)
                    return;

                _storage.Isactive = value;

                OnPropertyChanged("IsActive");
                // IsActive has no pending counterpart and no flag. The group is only asked to
                // recalculate its total.
                if (GroupStorageVM != null)
                    GroupStorageVM.RecalcTotalSize();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _storage.Isenabled;
            }
            set
            {
                if (_storage.Isenabled == value)
                    return;

                _storage.Isenabled = value;
                // Compares against the pending value. The group total is recalculated after the
                // notifications.
                _isEnabledEdited = !(IsEnabled == NewIsEnabled);

                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("IsNotEqualParam");
                if (GroupStorageVM != null)
                    GroupStorageVM.RecalcTotalSize();
            }
        }

        public bool NewIsEnabled
        {
            get
            {
                return _newIsEnabled;
            }
            set
            {
                if (_newIsEnabled == value)
                    return;
                _newIsEnabled = value;
                _isEnabledEdited = !(IsEnabled == NewIsEnabled);

                OnPropertyChanged("NewIsEnabled");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        public bool IsNeedRemoveConfirm
        {
            get
            {
                return _isNeedRemoveConfirm;
            }
            set
            {
                if (_isNeedRemoveConfirm == value)
                    return;

                _isNeedRemoveConfirm = value;
                OnPropertyChanged("IsNeedRemoveConfirm");
            }
        }

        /// <summary>
        /// Название
        /// </summary>
        public string Name
        {
            get
            {
                return _storage.Name;
            }
            set
            {
                if (_storage.Name == value)
                    return;
                _storage.Name = value;

                this._isNameNew = Name != NewName;
                OnPropertyChanged("Name");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Новое название
        /// </summary>
        public string NewName
        {
            get
            {
                return _newName;
            }
            set
            {
                if (_newName == value)
                    return;
                _newName = value;
                this._isNameNew = Name != NewName;

                OnPropertyChanged("NewName");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Ограничение размера
        /// </summary>
        public long Limitsize
        {
            get
            {
                return _storage.Limitsize;
            }
            set
            {
                if (_storage.Limitsize == value)
                    return;

                _storage.Limitsize = value;

                // CheckLimit runs first because a subclass may derive its bounds from Limitsize,
                // as StorageVM does. The group total is recalculated next, and the flag is
                // computed last against the pending limit, which the new bounds may have moved.
                CheckLimit(ServerDriveVM);
                if (GroupStorageVM != null)
                    GroupStorageVM.RecalcTotalSize();

                this._isLimitsizeNew = this.Limitsize != this.NewLimitsize;
                OnPropertyChanged("Limitsize");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Новое ограничение размера
        /// </summary>
        public long NewLimitsize
        {
            get
            {
                return _newLimitsize;
            }
            set
            {
                if (_newLimitsize == value)
                    return;
                _newLimitsize = value;
                // Any pending limit change reruns CheckWarningLimit, which can in turn change
                // NewIsEnabled and its flag.
                this._isLimitsizeNew = this.Limitsize != this.NewLimitsize;

                CheckWarningLimit(_newLimitsize);

                OnPropertyChanged("NewLimitsize");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Количество свободного места
        /// </summary>
        public long Freespace
        {
            get
            {
                return _storage.Freespace;
            }
            protected set
            {
                // Free and used space have no pending value and no difference flag.
                if (_storage.Freespace == value)
                    return;

                _storage.Freespace = value;
                OnPropertyChanged("Freespace");
            }
        }

        /// <summary>
        /// Количество занятого места
        /// </summary>
        public long Usedspace
        {
            get
            {
                return _storage.Usedspace;
            }
            protected set
            {
                if (_storage.Usedspace == value)
                    return;

                // CheckWarningLimit compares the pending limit with this amount, but changing it
                // does not rerun that check.
                _storage.Usedspace = value;
                OnPropertyChanged("Usedspace");
            }
        }

        private DelegateCommand _сancelChangeParamCommand;
        /// <summary>
        /// Отменить изменения полей
        /// </summary>
        public ICommand CancelChangeParamCommand
        {
            get
            {
                if (_сancelChangeParamCommand == null)
                {
                    // The command is created on first access and reused afterwards.
                    _сancelChangeParamCommand = new DelegateCommand(CancelChangeParam);
                }
                return _сancelChangeParamCommand;
            }
        }

        /// <summary>
        /// Отменить изменения полей
        /// </summary>
        public virtual void CancelChangeParam()
        {
            // Each assignment goes through its setter, so the flags and side effects follow:
            // NewDisk reselects the drive and NewLimitsize reruns CheckWarningLimit.
            NewName = Name;
            NewIsEnabled = IsEnabled;
            NewLimitsize = Limitsize;
            NewDisk = Disk;
            NewGroupStorageVM = GroupStorageVM;

            // Raised again because a setter whose value is already equal returns without
            // notifying.
            OnPropertyChanged("IsNotEqualParam");
        }
        #endregion
    }
}
