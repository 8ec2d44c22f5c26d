/*
 * Base view model for one archive group on a server; its name and ID are read and written straight
 * through to the wrapped IPR_GroupStorage. The constructor creates the device and storage
 * collections and hooks their change events to the emptiness properties. It then passes a
 * placeholder storage for each server drive to Server.AddStorage with true, followed by each
 * storage of the model with false. EditedName holds the text being typed, and IsEditedName tracks
 * whether it differs from Name. TotalSize is a stored value that changes only when RecalcTotalSize
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс группы для архива, базовый класс
    /// </summary>
    public class GroupStorageBaseVM : ViewModelBaseNoDisposable
    {
        #region class

        public GroupStorageBaseVM(IPR_GroupStorage groupStorage, ServerClientVM server)
        {
            if (groupStorage == null)
            {
                // groupStorage is checked and stored before server is checked, so a null server
                // still throws.
                throw new ArgumentNullException("groupStorage");
            }
            _groupStorage = groupStorage;
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            _server = server;


            // Both collections and their handlers are in place before any AddStorage call below,
            // so changes made to them during construction already raise the notifications.
            _deviceListInGroup = new SafeObservable<DeviceBaseVM>();
            _deviceListInGroup.CollectionChanged += OnDeviceListInGroupChanged;
            
            StorageVMList = new SafeObservable<StorageBaseVM>();
            StorageVMList.CollectionChanged += OnStorageVMListChanged;

            // The edited text starts out equal to the name, so IsEditedName is false for a newly
            // built group.
            EditedName = Name;

            // временные, для вывода на UI создавать класс StorageVM и его добавлять в список storagevmlist
            // он берется их сервера где в источниках данных подобные классы и созданы для каждого диска - фэйковые
            Server.ServerDriveList.Lock();
            try
            {
                // The drive list stays locked for the whole loop and is unlocked even if
                // AddStorage throws.
                foreach (ServerDriveVM serverDriveVM in Server.ServerDriveList)
                {
                    AddFakeStorageOnDrive(serverDriveVM);
                }

            }
            finally
            {
                Server.ServerDriveList.Unlock();
            }


            if (groupStorage.Storagelist != null)
            {
                foreach (IPR_Storage iprStorage in groupStorage.Storagelist)          // нельзя менять IPR_Storage . GroupId  это ссылка на коллекцию
                {
                    // Model storages are registered after the drive placeholders; they pass false
                    // where the placeholders pass true.
                    Server.AddStorage(iprStorage, this, false);
                }
            }

        }
        #endregion
        #region public methods
        public void AddFakeStorageOnDrive(ServerDriveVM drive)
        {
            IPR_Storage storFromDrive = new IPR_Storage();
            // Each placeholder gets a new GUID, the drive's disk, Isactive true, Isenabled false
            // and Limitsize 0; it is not added to the model's Storagelist here.
            storFromDrive.Id = Guid.NewGuid().ToString();
            storFromDrive.Isactive = true;
            storFromDrive.Isenabled = false;
            storFromDrive.Limitsize = 0;
            storFromDrive.Name = "Fake";
            storFromDrive.Disk = drive.Disk;

            Server.AddStorage(storFromDrive, this, true);

        }
        #endregion
        #region Fields

        private void OnDeviceListInGroupChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsDeviceListInGroupEmpty");
        }
        private void OnStorageVMListChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsStorageVMListEmpty");
            OnPropertyChanged("StorageVMListNoAdd");
        }
        protected IPR_GroupStorage _groupStorage;
        private ServerClientVM _server;
        private SafeObservable<DeviceBaseVM> _deviceListInGroup;
        protected long _totalSize;
        

        private SafeObservable<StorageBaseVM> _storagelist;
        
        /// <summary>
        /// Название группы
        /// </summary>
        public string Name
        {
            get
            {
                return _groupStorage.Name;
            }
            set
            {

                if (_groupStorage.Name == value)
                {
                    return;
                }
                _groupStorage.Name = value;
                // Recomputed on every name change, so the apply state follows both Name and
                // EditedName.
                IsEditedName = Name != EditedName;
                OnPropertyChanged("Name");
            }
        }

        private string _editedName;
        /// <summary>
        /// Используется при редактировании названия группы
        /// </summary>
        public string EditedName
        {
            get
            {

                return _editedName;

            }
            set
            {

                if (_editedName == value)
                {
                    return;
                }
                _editedName = value;
                IsEditedName = Name != EditedName;
                OnPropertyChanged("EditedName");
            }
        }

        protected bool _isEditedName;
        /// <summary>
        /// Используется для активации кнопки "Применить" при редактировании
        /// </summary>
        public bool IsEditedName
        {
            get
            {

                return _isEditedName;

            }
            set
            {

                if (value == _isEditedName)
                {
                    return;
                }
                _isEditedName = value;
                OnPropertyChanged("IsEditedName");
            }
        }


        protected bool _isAddClass;
        /// <summary>
        /// Используется в стиле для отображения Grid с кнопкой Добавить группу
        /// </summary>
        public bool IsAddClass
        {
            get
            {

                return _isAddClass;

            }
            protected set
            {

                if (value == _isAddClass)
                {
                    return;
                }
                _isAddClass = value;
                OnPropertyChanged("IsAddClass");
            }
        }




        /// <summary>
        /// ID группы
        /// </summary>
        public string ID
        {
            get
            {
                return _groupStorage.Id;
            }
            protected set
            {
                if (_groupStorage.Id == value)
                {
                    return;
                }
                _groupStorage.Id = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Коллекция устройств в группе
        /// </summary>
        public SafeObservable<DeviceBaseVM> DeviceListInGroup
        {

            get
            {
                return _deviceListInGroup;
            }
            set
            {
                if (_deviceListInGroup == value)
                {
                    return;
                }
                _deviceListInGroup = value;
                OnPropertyChanged("DeviceListInGroup");
                OnPropertyChanged("IsDeviceListInGroupEmpty");
            }
        }

        public bool IsDeviceListInGroupEmpty
        {
            get
            {
                return _deviceListInGroup.Count == 0;
            }
        }

        public bool IsStorageVMListEmpty
        {
            get
            {
                // A list with one entry or none counts as empty. So a list holding only a single
                // entry, such as the StorageAddVM that GenerateNewNameStorageAddVM looks for,
                // shows as empty.
                return _storagelist.Count <= 1;
            }
        }

        public long TotalSize
        {
            get
            {

                return _totalSize;

            }
            set
            {

                if (_totalSize == value)
                {
                    return;
                }
                _totalSize = value;
                OnPropertyChanged("TotalSize");
            }
        }

        public void RecalcTotalSize()
        {
            long totalsizetemp = 0;
            StorageVMList.Lock();
            try
            {

                // Only StorageVM entries that are both enabled and active count. For example,
                // limits of 100 and 250 on two such storages plus 500 on a disabled one give 350.
                foreach (var stor in StorageVMList.OfType<StorageVM>().Where(st => st.IsEnabled && st.IsActive))
                {
                    totalsizetemp += stor.Limitsize;
                }
            }
            finally
            {
                StorageVMList.Unlock();
            }
            // Assigned after unlocking; the setter raises TotalSize only when the sum has changed.
            TotalSize = totalsizetemp;
        }

        /// <summary>
        /// Коллекция устройств хранения, созданных для каждого диска в группе хранения
        /// </summary>
        public SafeObservable<StorageBaseVM> StorageVMList  
        {

            get
            {
                return _storagelist;
            }
            set
            {
                if (_storagelist == value)
                {
                    return;
                }
                _storagelist = value;
                OnPropertyChanged("StorageVMList");
                OnPropertyChanged("StorageVMListNoAdd");
            }
        }

        public IEnumerable<StorageVM> StorageVMListNoAdd
        {
            get
            {
                // A lazy filter with no lock: it yields only StorageVM entries and runs again on
                // each enumeration.
                return _storagelist.OfType<StorageVM>();
            }
        }

        public IPR_GroupStorage IPR_GroupStorage
        {
            get
            {
                return _groupStorage;
            }
        }
        #endregion

        public ServerClientVM Server
        {
            get
            {
                return _server;
            }
        }


        public StorageVM GetStorageByDisk(string disk)
        {
            StorageVMList.Lock();

            try
            {
                // Exact string match on Disk; returns null when no storage uses that disk.
                return StorageVMList.OfType<StorageVM>().FirstOrDefault(stor => stor.Disk == disk);
            }
            finally
            {
                StorageVMList.Unlock();
            }
        }


        public void GenerateNewNameStorageAddVM()
        {

            StorageVMList.Lock();

            StorageAddVM stor;
            try
            {

                // Only the lookup runs under the lock; GenerateNewName runs after unlocking.
                stor = StorageVMList.OfType<StorageAddVM>().FirstOrDefault();

            }
            finally
            {
                StorageVMList.Unlock();
            }


            if (stor != null)  
            {
                stor.GenerateNewName();
            }
            else
            {
                // A missing entry is only logged.
                Log.Warn("Не найдено StorageAddVM");
            }
        }

    }
}
