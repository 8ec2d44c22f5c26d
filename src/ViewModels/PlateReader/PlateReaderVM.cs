/*
 * Keeps a client-side view model for one server's plate-recognition data: the plate access list,
 * the access types, the cameras that report recognized plates and the queue of plate alerts.
 * Server reads and writes go through a new ThriftService session per operation; the Async*
 * commands run that work on a fresh thread, while IsPlateAccessListBusy and
 * IsPlateAccessTypeListBusy flag it for the UI. Local edits stay in the SafeObservable lists until
 * the Change* methods gather the edited entries and send them, and the Check*Edited methods
 * recompute the edited flags after every change. Per-type alert settings and the forced-window
 * switch are stored in a per-server XML file that is loaded in the constructor and saved on
 * dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using PrideTo.IPRecord.Main.Helpers;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Data;
using PrideTo.IPRecord.Main.Commands;
using System.Threading;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using Ude;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Any method that walks one of the SafeObservable lists does so between Lock and Unlock in
    /// try/finally. Methods that remove items collect them first and call Remove after the loop, so
    /// the list is never changed while it is being enumerated.
    /// </summary>
    public class PlateReaderVM : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The file name is prefixed with Server.ID in SaveConfig and LoadConfig, so each server
        /// gets its own config file.
        /// </summary>
        private const string _plateReaderConfigListFileName = "prсonfig.xml";

        /// <summary>
        /// Set once in the constructor, which rejects null, so Server is never null for the
        /// lifetime of the instance.
        /// </summary>
        protected ServerClientVM _server;

        /// <summary>
        /// Backing fields for the notify-on-change properties below; each setter raises
        /// PropertyChanged only when the value really changes.
        /// </summary>
        protected bool _isPlateAccessListEdited = false;
        protected bool _isPlateAccessListBusy = false;
        protected bool _isPlateAccessTypeListBusy = false;
        protected bool _isEmptyCameraPlateList = false;
        protected bool _isPlateAccessTypeListEdited = false;

        /// <summary>
        /// Commands are created lazily on first read of their property and then reused, so bindings
        /// always receive the same instance.
        /// </summary>
        private DelegateCommand _asyncGetPlateAccessListFromServerCommand;
        private DelegateCommand _asyncGetPlateAccessTypeListFromServerCommand;
        private DelegateCommand _asyncAddPlateToAccessListCommand;
        private DelegateCommand _asyncAddPlateToAccessTypeListCommand;
        private DelegateCommand _asyncChangeAccessListCommand;
        private DelegateCommand _asyncChangeAccessTypeListCommand;
        private DelegateCommand _plateAccessListCancelToCurrentCommand;
        private DelegateCommand _plateAccessTypeListCancelToCurrentCommand;
        private DelegateCommand<string> _importPlateAccessListFromClipBoardCommand;

        /// <summary>
        /// Starts as a default PlateReaderConfig; LoadConfig replaces the whole object when a saved
        /// file deserializes, otherwise these defaults stay.
        /// </summary>
        protected PlateReaderConfig _config = new PlateReaderConfig();
        protected ConfigPath _configPath = new ConfigPath(true);

        /// <summary>
        /// Placeholder views over empty lists, so bindings have a non-null view before the
        /// constructor swaps in views over the real lists.
        /// </summary>
        private ICollectionView _plateAccessListCollection = CollectionViewSource.GetDefaultView(new List<PlateItemVM>());
        private ICollectionView _plateAccessTypeListCollection = CollectionViewSource.GetDefaultView(new List<PlateItemVM>());

        /// <summary>
        /// Each lock serializes one kind of server refresh, so two overlapping refreshes of the
        /// same list cannot interleave their Clear and Add calls.
        /// </summary>
        protected object _getPlateAccessListFromServerLock = new object();
        protected object _getPlateAccessTypeListFromServerLock = new object();
        protected object _getPlateCamListFromServerLock = new object();

        #endregion // Fields

        #region Initialization

        /// <summary>
        /// Order matters here: each list is created and hooked to its count handler before its
        /// collection view is built, and the config is loaded before any access type is fetched,
        /// because GetPlateAccessTypeListFromServer reads _config.AlertConfigList.
        /// </summary>
        public PlateReaderVM(ServerClientVM server)
        {
            if (server == null) throw new ArgumentNullException("server");
            _server = server;

            CameraPlateList = new SafeObservable<CameraPlateVM>();

            // Numid -1 is the same marker the rest of the class uses for entries that do not exist
            // on the server yet. RefreshFilterPlateAccessList is passed in so this input entry can
            // refresh the filtered view.
            this.AccessNumberToAdd = new IPR_AccessNumberVM(new IPR_AccessNumber { Numid = -1, Type_id = "" }, null, false, RefreshFilterPlateAccessList);
            this.PlateAccessList = new SafeObservable<IPR_AccessNumberVM>();
            this.PlateAccessList.CollectionChanged += PlateAccessListChanged;
            // WPF collection views belong to the dispatcher thread, so the view and its filter are
            // set up through the dispatcher rather than on whatever thread builds this object.
            HelperFunc.RunInDispatcherWait(() =>
                { SetPlateAccessListCollection(this.PlateAccessList); }, DispatcherPriority.Loaded);

            this.AccessTypeToAdd = new IPR_AccessTypeVM(new IPR_AccessType { Id = "", Color = "", Name = "" }, null, RefreshFilterPlateAccessTypeList);
            this.PlateAccessTypeList = new SafeObservable<IPR_AccessTypeVM>();
            this.PlateAccessTypeList.CollectionChanged += PlateAccessTypeListChanged;
            HelperFunc.RunInDispatcherWait(() =>
                { SetPlateAccessTypeListCollection(this.PlateAccessTypeList); }, DispatcherPriority.Loaded);

            LoadConfig();

            this.AccessListTypeList = new SafeObservable<AccessListTypeVM>();
            this.AlertQueuePlateList = new ObservableCollection<PlateItemVM>();
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The config is saved first so alert
        /// settings are written before the camera plates and alert window are torn down.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                SaveConfig();
                RemoveAllCameraPlates();
                Server.Main.CloseAlertWindowOnServerDisconnect(this);
                base.OnDispose(disposing);
                disposed = true;
            }
        }
        #endregion // Initialization

        #region Filtering PlateAccessList

        /// <summary>
        /// An entry is shown when its Number contains the typed text after upper-casing and
        /// PlateTransliteration.Rus2Lat; with no typed number every entry is shown. For example,
        /// typing "a12" keeps every entry whose Number contains the converted "A12".
        /// </summary>
        private bool FilterPlateAccessList(object obj)
        {
            if (AccessNumberToAdd?.NewNumber == null) return true;
            if (obj == null) return false;

            IPR_AccessNumberVM itr = obj as IPR_AccessNumberVM;
            if (itr == null) return false;

            string newNumLat = PlateTransliteration.Rus2Lat(AccessNumberToAdd.NewNumber.ToUpper());
            return itr.Number.Contains(newNumLat);
        }

        /// <summary>
        /// Refresh runs on the dispatcher at Input priority, so this may be called from any thread;
        /// the view re-applies FilterPlateAccessList when it runs.
        /// </summary>
        protected void RefreshFilterPlateAccessList()
        {
            HelperFunc.RunInDispatcher(() =>
                { PlateAccessListCollection.Refresh(); }, DispatcherPriority.Input);
        }

        protected void RefreshFilterPlateAccessTypeList()
        {
            HelperFunc.RunInDispatcher(() =>
                { PlateAccessTypeListCollection.Refresh(); }, DispatcherPriority.Input);
        }

        #endregion // Filtering PlateAccessList

        #region AlertQueuePlateList

        public ObservableCollection<PlateItemVM> AlertQueuePlateList { get; private set; }

        /// <summary>
        /// Returns null when no queued plate has the given ID.
        /// </summary>
        public PlateItemVM GetAlertQueuePlateByID(long id)
        {
            return AlertQueuePlateList.FirstOrDefault((plate) => plate.ID == id); ;
        }

        /// <summary>
        /// Reloads the access number of every queued alert plate that came from this same server
        /// and shows the same plate text, so open alerts reflect an access-list change.
        /// </summary>
        public void CheckChangeAlertQueueAccessNumber(ServerClientVM server, IPR_AccessNumber accnum)
        {
            if (accnum == null) return;

            string plateLat = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());

            foreach (PlateItemVM platevm in AlertQueuePlateList)
            {
                // The object casts force a reference comparison of the two server view models,
                // even if ServerClientVM defines its own ==.
                if ((object)server == (object)platevm.CameraPlate.Server && platevm.GetPlate(false, true) == plateLat)
                    platevm.AccessNumber.Load(accnum, true);
            }
        }

        /// <summary>
        /// True only when all four hold: the server supports the deny-only window mode, the plate
        /// has an access card, the server has that mode switched on, and the card grants access. A
        /// true result suppresses the forced window in CheckPlateAlert.
        /// </summary>
        private bool Check_OBROMEX_Access(PlateItemVM platevm)
        {
            return Server.
                Capabilities.IsOBROMEX_IsShowWindowOnlyAccessDeny &&
                platevm.OBROMEX_AccessCardVM != null &&
                Server.OBROMEX_IsShowWindowOnlyAccessDeny &&
                platevm.OBROMEX_AccessCardVM.Access;
        }

        /// <summary>
        /// The access type's own alert check always runs. The forced window is then shown only when
        /// the camera config enables windows for this direction. It is not shown when the OBROMEX
        /// deny-only mode applies and the card grants access.
        /// </summary>
        public void CheckPlateAlert(PlateItemVM platevm)
        {
            if (platevm == null) return;
            if (platevm.AccessListType == null) return;

            // The access type's alert runs before the forced-window checks below, so it fires even
            // when IsForceShowWindowAlert is off.
            platevm.AccessListType.CheckAlert(platevm);

            if (!IsForceShowWindowAlert) return;

            // Without a DeviceVM behind the camera plate there is no camera config to consult, so
            // no forced window is shown.
            DeviceVM devvm = platevm.CameraPlate.Device.Target as DeviceVM;
            if (devvm == null) return;

            ClientCameraConfigVM config = devvm.ClientCameraConfigObj;

            if (config.IsWindowEnabled && CheckShowWindowDirection(config, platevm.Direction) && Check_OBROMEX_Access(platevm) == false)
            {
                Server.Main.ShowAlertWindow(platevm);
            }
        }

        /// <summary>
        /// Maps the plate direction to the matching per-direction window switch in the camera
        /// config. For example, OUT with IsWindowOutDir false gives false. A null config, or any
        /// direction other than UNKNOWN, IN or OUT, also gives false.
        /// </summary>
        protected bool CheckShowWindowDirection(ClientCameraConfigVM config, IPR_PlateDirection dir)
        {
            if (config == null) return false;

            if (dir == IPR_PlateDirection.UNKNOWN)
                if (config.IsWindowUnknownDir)
                    return true;

            if (dir == IPR_PlateDirection.IN)
                if (config.IsWindowInDir)
                    return true;

            if (dir == IPR_PlateDirection.OUT)
                if (config.IsWindowOutDir)
                    return true;

            return false;
        }

        /// <summary>
        /// Gathers the AlertConfig of every loaded access type in list order; SaveConfig stores
        /// this list.
        /// </summary>
        public List<AccessListTypeAlertConfig> GetAlertConfigList()
        {
            List<AccessListTypeAlertConfig> alertConfigList = new List<AccessListTypeAlertConfig>();

            PlateAccessTypeList.Lock();
            try
            {
                foreach (IPR_AccessTypeVM at in PlateAccessTypeList) { alertConfigList.Add(at.AlertConfig); }
            }
            finally { PlateAccessTypeList.Unlock(); }

            return alertConfigList;
        }

        /// <summary>
        /// Looks up the saved alert settings for one type ID. When the saved list is null, or has
        /// no entry for the type, it builds a default. The default uses the wav\nonlist.wav file
        /// beside the executing assembly and the current IsForceShowWindowAlert value.
        /// </summary>
        public AccessListTypeAlertConfig GetAlertConfig(List<AccessListTypeAlertConfig> alertConfigList, string typeID)
        {
            if (alertConfigList == null)
            {
                string soundFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
                soundFile = System.IO.Path.GetDirectoryName(soundFile);
                // The path is built by plain string joining with a backslash, so it assumes a
                // Windows directory separator.
                soundFile = soundFile + @"\wav\nonlist.wav";
                return new AccessListTypeAlertConfig { TypeID = typeID, SoundFile = soundFile, IsShowWindowAlert = this.IsForceShowWindowAlert };
            }

            // The first entry with a matching TypeID wins if the saved list holds duplicates.
            AccessListTypeAlertConfig alertConfig = alertConfigList.FirstOrDefault(a => a.TypeID == typeID);

            if (alertConfig != null)
            {
                return alertConfig;
            }

            string soundFilebd = System.Reflection.Assembly.GetExecutingAssembly().Location;
            soundFilebd = System.IO.Path.GetDirectoryName(soundFilebd);
            soundFilebd = soundFilebd + @"\wav\nonlist.wav";
            return new AccessListTypeAlertConfig { TypeID = typeID, SoundFile = soundFilebd, IsShowWindowAlert = this.IsForceShowWindowAlert };
        }

        /// <summary>
        /// Stored in _config rather than in a field of its own, so the value survives restarts
        /// through the per-server config file.
        /// </summary>
        public bool IsForceShowWindowAlert
        {
            get
            {
                return _config.IsForceShowWindowAlert;
            }
            set
            {
                if (value == _config.IsForceShowWindowAlert)
                    return;

                _config.IsForceShowWindowAlert = value;
                // Saved at once, not only on dispose, so the switch persists even if the view
                // model is never disposed.
                SaveConfig();
                // The snapshot via ToList lets the loop push the new value to every access list
                // type without walking the live collection.
                foreach (var at in AccessListTypeList.ToList())
                {
                    at.IsShowWindowAlert = value;
                }
                OnPropertyChanged("IsForceShowWindowAlert");
            }
        }

        /// <summary>
        /// Refreshes AlertConfigList from the current access types before serializing, so per-type
        /// alert changes made in the UI are persisted. Any failure, for example an unwritable path,
        /// is only logged.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                _config.AlertConfigList = GetAlertConfigList();
                XmlSerializer serializer = new XmlSerializer(typeof(PlateReaderConfig));
                TextWriter textWriter = new StreamWriter(_configPath.FullConfigName(Server.ID + _plateReaderConfigListFileName));
                serializer.Serialize(textWriter, _config);
                textWriter.Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the default config in place when the file does not exist. On a read or format
        /// error it also keeps the previous config and writes a warning to the journal.
        /// </summary>
        public void LoadConfig()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(PlateReaderConfig));
                if (!File.Exists(_configPath.FullConfigName(Server.ID + _plateReaderConfigListFileName))) return;
                using (TextReader textReader = new StreamReader(_configPath.FullConfigName(Server.ID + _plateReaderConfigListFileName)))
                    this._config = (PlateReaderConfig)deserializer.Deserialize(textReader);
            }
            catch (Exception ex)
            {
                this.JournalList.Warning( "Не удалось загрузить конфигурацию " + Server.ID + "prсonfig.xml. " + ex.Message, true);
                Log.Error(ex.Message);
            }
        }

        #endregion // AlertQueuePlateList

        #region Server

        public ServerClientVM Server
        {
            get { return _server; }
        }

        #endregion // Server

        #region PlateAccessList

        /// <summary>
        /// Holds every access number loaded from the server plus unsaved local entries; new local
        /// entries carry NumID -1.
        /// </summary>
        public SafeObservable<IPR_AccessNumberVM> PlateAccessList { get; private set; }

        public int PlateAccessListCount { get; private set; }
        public int PlateAccessTypeListCount { get; private set; }

        /// <summary>
        /// Keeps PlateAccessListCount in step with the list on every add, remove or clear, raising
        /// PropertyChanged so bindings see the count.
        /// </summary>
        protected void PlateAccessListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PlateAccessListCount = PlateAccessList.Count;
            OnPropertyChanged("PlateAccessListCount");
        }

        public ICollectionView PlateAccessListCollection
        {
            get { return _plateAccessListCollection; }
        }

        /// <summary>
        /// Replaces the view and attaches FilterPlateAccessList. The PropertyChanged call makes
        /// bindings switch from the placeholder view to this one.
        /// </summary>
        protected void SetPlateAccessListCollection(System.Collections.IEnumerable list)
        {
            _plateAccessListCollection = CollectionViewSource.GetDefaultView(list);
            _plateAccessListCollection.Filter += FilterPlateAccessList;
            OnPropertyChanged("PlateAccessListCollection");
        }

        public SafeObservable<AccessListTypeVM> AccessListTypeList { get; private set; }

        /// <summary>
        /// Returns null when no loaded access type has the given ID.
        /// </summary>
        public IPR_AccessTypeVM GetAccessListType(string typeID)
        {
            PlateAccessTypeList.Lock();
            try
            {
                return PlateAccessTypeList.FirstOrDefault(at => at.TypeID == typeID);
            }
            finally { PlateAccessTypeList.Unlock(); }
        }

        /// <summary>
        /// Set by the Check and refresh methods; bindings can use it to show that unsent edits
        /// exist.
        /// </summary>
        public bool IsPlateAccessListEdited
        {
            get { return _isPlateAccessListEdited; }
            protected set
            {
                if (value == _isPlateAccessListEdited)
                    return;

                _isPlateAccessListEdited = value;
                OnPropertyChanged("IsPlateAccessListEdited");
            }
        }

        public bool IsPlateAccessListBusy
        {
            get { return _isPlateAccessListBusy; }
            set
            {
                if (value == _isPlateAccessListBusy)
                    return;

                _isPlateAccessListBusy = value;
                OnPropertyChanged("IsPlateAccessListBusy");
            }
        }

        #endregion // PlateAccessList

        #region PlateAccessList

        public bool IsPlateAccessTypeListBusy
        {
            get { return _isPlateAccessTypeListBusy; }
            set
            {
                if (value == _isPlateAccessTypeListBusy)
                    return;

                _isPlateAccessTypeListBusy = value;
                OnPropertyChanged("IsPlateAccessTypeListBusy");
            }
        }

        #endregion // PlateAccessList

        #region CameraPlate

        /// <summary>
        /// Holds one view model per camera ID; AddCameraPlate skips IDs already present, so an ID
        /// appears at most once through that path.
        /// </summary>
        public SafeObservable<CameraPlateVM> CameraPlateList { get; private set; }

        public bool IsEmptyCameraPlateList
        {
            get { return _isEmptyCameraPlateList; }
            set
            {
                if (value == _isEmptyCameraPlateList)
                    return;

                _isEmptyCameraPlateList = value;
                OnPropertyChanged("IsEmptyCameraPlateList");
            }
        }

        #endregion // CameraPlate

        #region PlateAccessListCollection

        public bool IsPlateAccessTypeListEdited
        {
            get { return _isPlateAccessTypeListEdited; }
            protected set
            {
                if (value == _isPlateAccessTypeListEdited) return;

                _isPlateAccessTypeListEdited = value;
                OnPropertyChanged("IsPlateAccessTypeListEdited");
            }
        }

        public SafeObservable<IPR_AccessTypeVM> PlateAccessTypeList { get; private set; }

        /// <summary>
        /// Same count bookkeeping as PlateAccessListChanged, for the access type list.
        /// </summary>
        protected void PlateAccessTypeListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PlateAccessTypeListCount = PlateAccessTypeList.Count;
            OnPropertyChanged("PlateAccessTypeListCount");
        }

        /// <summary>
        /// Editable input entry for a new access type; its TypeID also drives
        /// FilterPlateAccessTypeList.
        /// </summary>
        public IPR_AccessTypeVM AccessTypeToAdd { get; protected set; }

        /// <summary>
        /// Types are shown when their ID contains the typed ID; an empty ID shows them all. The
        /// cast targets IPR_AccessTypeVM, so any other item type in the view is filtered out.
        /// </summary>
        private bool FilterPlateAccessTypeList(object obj)
        {
            if (String.IsNullOrEmpty(AccessTypeToAdd.TypeID)) return true;
            if (obj == null) return false;

            IPR_AccessTypeVM itr = obj as IPR_AccessTypeVM;
            if (itr == null) return false;

            return itr.TypeID.Contains(AccessTypeToAdd.TypeID);
        }

        public ICollectionView PlateAccessTypeListCollection
        {
            get { return _plateAccessTypeListCollection; }
        }

        /// <summary>
        /// Same as SetPlateAccessListCollection, but attaches FilterPlateAccessTypeList to the type
        /// list view.
        /// </summary>
        protected void SetPlateAccessTypeListCollection(System.Collections.IEnumerable list)
        {
            _plateAccessTypeListCollection = CollectionViewSource.GetDefaultView(list);
            _plateAccessTypeListCollection.Filter += FilterPlateAccessTypeList;
            OnPropertyChanged("PlateAccessTypeListCollection");
        }

        #endregion // PlateAccessListCollection

        #region AsyncGetPlateAccessListFromServerCommand

        public ICommand AsyncGetPlateAccessListFromServerCommand
        {
            get
            {
                if (_asyncGetPlateAccessListFromServerCommand == null)
                {
                    _asyncGetPlateAccessListFromServerCommand = new DelegateCommand(AsyncGetPlateAccessListFromServer);
                }
                return _asyncGetPlateAccessListFromServerCommand;
            }
        }

        /// <summary>
        /// Each call starts a new thread; overlapping refreshes are serialized by the lock in the
        /// two-argument overload.
        /// </summary>
        public void AsyncGetPlateAccessListFromServer()
        {
            Thread thread = new Thread(GetPlateAccessListFromServer);
            thread.Start();
        }

        /// <summary>
        /// Uses a fresh Thrift session and the non-throwing mode, so errors end up in the journal
        /// instead of propagating off the worker thread.
        /// </summary>
        public void GetPlateAccessListFromServer()
        {
            ThriftService service = Server.ThriftServiceManager.CreateNewSession();
            GetPlateAccessListFromServer(service, false);
        }

        /// <summary>
        /// With isThrowError true the exception is logged and rethrown to the caller; with false it
        /// is logged and also written to the journal. The busy flag is cleared in finally on both
        /// paths.
        /// </summary>
        public void GetPlateAccessListFromServer(ThriftService serverService, bool isThrowError)
        {
            lock (_getPlateAccessListFromServerLock)
            {
                try
                {
                    IsPlateAccessListBusy = true;

                    List<IPR_AccessNumber> accnumList = new List<IPR_AccessNumber>();
                    // The server call finishes before the local list is touched, so a failed fetch
                    // leaves the old list and the edited flag as they were.
                    serverService.Execute(() =>
                    {
                        IPR_GetAccessListParam param = new IPR_GetAccessListParam();
                        accnumList = serverService.GetAccessList(param);
                    });

                    // Clearing drops unsent local edits and entries with NumID -1, which is why
                    // the edited flag is reset right after.
                    PlateAccessList.Clear();
                    IsPlateAccessListEdited = false;
                    foreach (IPR_AccessNumber accnum in accnumList)
                    {
                        // A single bad record is logged and skipped, so one failure does not abort
                        // loading the remaining numbers.
                        try
                        {
                            IPR_AccessNumberVM iprAccessNumberVM = new IPR_AccessNumberVM(accnum, this, false, null);
                            PlateAccessList.Add(iprAccessNumberVM);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Не удалось добавить в PlateAccessList " + ex.Message);
                        }
                    }
                }
                catch (IPR_Exception ex)
                {
                    Log.Warn("Не удалось получить список доступа. Server: " + ex.Mymessage);
                    if (isThrowError) throw ex;
                    this.JournalList.LevelLog(ex.Level, "Не удалось получить список доступа. Server: " + ex.Mymessage, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Не удалось получить список доступа. " + ex.Message);
                    if (isThrowError) throw ex;
                    this.JournalList.Error("Не удалось получить список доступа. " + ex.Message, true);
                }
                finally
                {
                    IsPlateAccessListBusy = false;
                }
            }
        }
        #endregion // AsyncGetPlateAccessListFromServerCommand

        #region AsyncGetPlateAccessTypeListFromServerCommand

        public ICommand AsyncGetPlateAccessTypeListFromServerCommand
        {
            get
            {
                if (_asyncGetPlateAccessTypeListFromServerCommand == null)
                {
                    _asyncGetPlateAccessTypeListFromServerCommand = new DelegateCommand(AsyncGetPlateAccessTypeListFromServer);
                }
                return _asyncGetPlateAccessTypeListFromServerCommand;
            }
        }

        public void AsyncGetPlateAccessTypeListFromServer()
        {
            Thread thread = new Thread(GetPlateAccessTypeListFromServer);
            thread.Start();
        }

        public void GetPlateAccessTypeListFromServer()
        {
            ThriftService service = Server.ThriftServiceManager.CreateNewSession();
            GetPlateAccessTypeListFromServer(service, false);
        }

        /// <summary>
        /// Mirrors GetPlateAccessListFromServer for access types, with the same rethrow or journal
        /// choice driven by isThrowError.
        /// </summary>
        public void GetPlateAccessTypeListFromServer(ThriftService serverService, bool isThrowError)
        {
            lock (_getPlateAccessTypeListFromServerLock)
            {
                try
                {
                    IsPlateAccessTypeListBusy = true;

                    List<IPR_AccessType> typesList = new List<IPR_AccessType>();
                    serverService.Execute(() =>
                    {
                        typesList = serverService.GetAccessTypesList();
                    });

                    PlateAccessTypeList.Clear();
                    IsPlateAccessTypeListEdited = false;
                    foreach (IPR_AccessType type in typesList)
                    {
                        try
                        {
                            IPR_AccessTypeVM iprAccessTypeVM = new IPR_AccessTypeVM(type, this, null);
                            // Each type gets its saved alert settings, or the default built by
                            // GetAlertConfig when none were saved for its ID.
                            iprAccessTypeVM.AlertConfig = GetAlertConfig(_config.AlertConfigList, type.Id);
                            PlateAccessTypeList.Add(iprAccessTypeVM);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Не удалось добавить в PlateAccessList " + ex.Message);
                        }
                    }
                    // Raised so bindings re-read the type list view after the reload.
                    OnPropertyChanged("PlateAccessTypeListCollection");
                }
                catch (IPR_Exception ex)
                {
                    Log.Warn("Не удалось получить список доступа. Server: " + ex.Mymessage);
                    if (isThrowError) throw ex;
                    this.JournalList.LevelLog(ex.Level, "Не удалось получить список доступа. Server: " + ex.Mymessage, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Не удалось получить список доступа. " + ex.Message);
                    if (isThrowError) throw ex;
                    this.JournalList.Error("Не удалось получить список доступа. " + ex.Message, true);
                }
                finally
                {
                    IsPlateAccessTypeListBusy = false;
                }
            }
        }
        #endregion // AsyncGetPlateAccessTypeListFromServerCommand

        #region AsyncAddPlateToAccessListCommand

        public ICommand AsyncAddPlateToAccessListCommand
        {
            get
            {
                if (_asyncAddPlateToAccessListCommand == null)
                {
                    _asyncAddPlateToAccessListCommand = new DelegateCommand(AsyncAddPlateToAccessList);
                }
                return _asyncAddPlateToAccessListCommand;
            }
        }

        public void AsyncAddPlateToAccessList()
        {
            Thread thread = new Thread(AddPlateToAccessList);
            thread.Start();
        }

        public IPR_AccessNumberVM AccessNumberToAdd { get; protected set; }

        /// <summary>
        /// Sends AccessNumberToAdd as a one-item change list. The caller needs
        /// PLATE_ACCESS_LIST_CHANGE; without it the method only warns and returns before setting
        /// the busy flag.
        /// </summary>
        public void AddPlateToAccessList()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_ACCESS_LIST_CHANGE)
                {
                    Log.Warn("Не хватает прав для добавления номера в список доступа");
                    this.JournalList.Warning("Не хватает прав для добавления номера в список доступа", true);
                    return;
                }

                IsPlateAccessListBusy = true;

                ThriftService service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    List<IPR_AccessNumber> addList = new List<IPR_AccessNumber>();
                    addList.Add(AccessNumberToAdd.ToIPR());
                    service.ChangeAccessList(addList);
                    // The input fields are cleared inside the Execute lambda after
                    // ChangeAccessList returns, so a failed send keeps what the user typed.
                    AccessNumberToAdd.SetNumber("");
                    AccessNumberToAdd.SetDescription("");
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время добавления номера в список доступа. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время добавления номера в список доступа. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время добавления номера в список доступа. " + ex.Message);
                this.JournalList.Error("Ошибка во время добавления номера в список доступа. " + ex.Message, true);
            }
            finally
            {
                IsPlateAccessListBusy = false;
            }
        }

        #endregion // AsyncAddPlateToAccessListCommand

        #region AsyncAddPlateToAccessTypeListCommand

        public ICommand AsyncAddPlateToAccessTypeListCommand
        {
            get
            {
                if (_asyncAddPlateToAccessTypeListCommand == null)
                {
                    _asyncAddPlateToAccessTypeListCommand = new DelegateCommand(AsyncAddPlateToAccessTypeList);
                }
                return _asyncAddPlateToAccessTypeListCommand;
            }
        }

        public void AsyncAddPlateToAccessTypeList()
        {
            Thread thread = new Thread(AddPlateToAccessTypeList);
            thread.Start();
        }

        /// <summary>
        /// Same flow as AddPlateToAccessList for AccessTypeToAdd; Clean runs only after the server
        /// call returns without an exception.
        /// </summary>
        public void AddPlateToAccessTypeList()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_ACCESS_LIST_CHANGE)
                {
                    Log.Warn("Не хватает прав для добавления типа доступа в список");
                    this.JournalList.Warning("Не хватает прав для добавления типа доступа в список", true);
                    return;
                }

                IsPlateAccessTypeListBusy = true;

                ThriftService service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    List<IPR_AccessType> addList = new List<IPR_AccessType>();
                    addList.Add(AccessTypeToAdd.ToIPR());
                    service.ChangeAccessTypeList(addList);
                    AccessTypeToAdd.Clean();
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время добавления типа доступа в список. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время добавления типа доступа в список. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время добавления типа доступа в список. " + ex.Message);
                this.JournalList.Error("Ошибка во время добавления типа доступа в список. " + ex.Message, true);
            }
            finally
            {
                IsPlateAccessTypeListBusy = false;
            }
        }
        #endregion // AsyncAddPlateToAccessTypeListCommand

        #region AsyncChangeAccessListCommand

        public ICommand AsyncChangeAccessListCommand
        {
            get
            {
                if (_asyncChangeAccessListCommand == null)
                {
                    _asyncChangeAccessListCommand = new DelegateCommand(AsyncChangeAccessList);
                }
                return _asyncChangeAccessListCommand;
            }
        }

        public void AsyncChangeAccessList()
        {
            Thread thread = new Thread(ChangeAccessList);
            thread.Start();
        }

        /// <summary>
        /// Building the edited list also drops local new entries marked for removal, even when
        /// nothing is then sent.
        /// </summary>
        public void ChangeAccessList()
        {
            this.ChangeAccessList(this.GetPlateAccessListEditedList());
        }

        /// <summary>
        /// An empty list returns before the privilege check, so no warning is logged and no session
        /// is opened. Failures are logged and journaled, never rethrown.
        /// </summary>
        public void ChangeAccessList(List<IPR_AccessNumber> chlist)
        {
            if (chlist.Count == 0) return;

            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_ACCESS_LIST_CHANGE)
                {
                    Log.Warn("Не хватает прав");
                    this.JournalList.Warning("Не хватает прав", true);
                    return;
                }

                IsPlateAccessListBusy = true;

                ThriftService service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                    service.ChangeAccessList(chlist));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения списка доступа номеров. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время изменения списка доступа номеров. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения списка доступа номеров. " + ex.Message);
                this.JournalList.Error("Ошибка во время изменения списка доступа номеров. " + ex.Message, true);
            }
            finally
            {
                IsPlateAccessListBusy = false;
            }
        }
        #endregion // AsyncChangeAccessListCommand

        #region AsyncChangeAccessTypeListCommand

        public ICommand AsyncChangeAccessTypeListCommand
        {
            get
            {
                if (_asyncChangeAccessTypeListCommand == null)
                {
                    _asyncChangeAccessTypeListCommand = new DelegateCommand(AsyncChangeAccessTypeList);
                }
                return _asyncChangeAccessTypeListCommand;
            }
        }

        public void AsyncChangeAccessTypeList()
        {
            Thread thread = new Thread(ChangeAccessTypeList);
            thread.Start();
        }

        /// <summary>
        /// GetPlateAccessTypeListEditedList also removes the types marked ToRemove from the local
        /// list before anything is sent.
        /// </summary>
        public void ChangeAccessTypeList()
        {
            this.ChangeAccessTypeList(this.GetPlateAccessTypeListEditedList());
        }

        /// <summary>
        /// Same contract as ChangeAccessList for access types: empty input does nothing, and errors
        /// are journaled, not thrown.
        /// </summary>
        public void ChangeAccessTypeList(List<IPR_AccessType> chlist)
        {
            if (chlist.Count == 0) return;

            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_ACCESS_LIST_CHANGE)
                {
                    Log.Warn("Не хватает прав");
                    this.JournalList.Warning("Не хватает прав", true);
                    return;
                }

                IsPlateAccessTypeListBusy = true;

                ThriftService service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                    service.ChangeAccessTypeList(chlist));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения списка типов доступа. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время изменения списка типов доступа. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения списка типов доступа. " + ex.Message);
                this.JournalList.Error("Ошибка во время изменения списка типов доступа. " + ex.Message, true);
            }
            finally
            {
                IsPlateAccessTypeListBusy = false;
            }
        }
        #endregion // AsyncChangeAccessTypeListCommand

        #region PlateAccessTypeListCancelToCurrentCommand

        public ICommand PlateAccessListCancelToCurrentCommand
        {
            get
            {
                if (_plateAccessListCancelToCurrentCommand == null)
                {
                    _plateAccessListCancelToCurrentCommand = new DelegateCommand(PlateAccessListCancelToCurrent);
                }
                return _plateAccessListCancelToCurrentCommand;
            }
        }

        /// <summary>
        /// Each entry rolls back to its current values first; entries that still have NumID -1
        /// afterwards never existed on the server, so they are removed.
        /// </summary>
        public void PlateAccessListCancelToCurrent()
        {
            List<IPR_AccessNumberVM> remlist = new List<IPR_AccessNumberVM>();
            PlateAccessList.Lock();
            try
            {
                foreach (IPR_AccessNumberVM an in PlateAccessList)
                {
                    an.CancelToCurrent();
                    if (an.NumID == -1)
                    {
                        remlist.Add(an);
                    }
                }
            }
            finally { PlateAccessList.Unlock(); }

            // Удаляем новые записи с номерами
            foreach (IPR_AccessNumberVM anitem in remlist)
            {
                PlateAccessList.Remove(anitem);
            }
            // Проверяем есть ли в списке не сохраненные записи с номерами
            this.CheckPlateAccessListEdited();
        }

        public ICommand PlateAccessTypeListCancelToCurrentCommand
        {
            get
            {
                if (_plateAccessTypeListCancelToCurrentCommand == null)
                {
                    _plateAccessTypeListCancelToCurrentCommand = new DelegateCommand(PlateAccessTypeListCancelToCurrent);
                }
                return _plateAccessTypeListCancelToCurrentCommand;
            }
        }

        /// <summary>
        /// After CancelToCurrent, a type whose TypeID is empty has no saved identity, so it is
        /// treated as a new local row and removed.
        /// </summary>
        public void PlateAccessTypeListCancelToCurrent()
        {
            List<IPR_AccessTypeVM> remlist = new List<IPR_AccessTypeVM>();
            PlateAccessTypeList.Lock();
            try
            {
                foreach (IPR_AccessTypeVM at in PlateAccessTypeList)
                {
                    at.CancelToCurrent();
                    if (String.IsNullOrEmpty(at.TypeID))
                    {
                        remlist.Add(at);
                    }
                }
            }
            finally { PlateAccessTypeList.Unlock(); }

            // Удаляем новые записи типов
            foreach (IPR_AccessTypeVM attype in remlist)
            {
                PlateAccessTypeList.Remove(attype);
            }

            // Проверяем есть ли в списке не сохраненные записи с типами
            this.CheckPlateAccessTypeListEdited();
        }
        #endregion // PlateAccessTypeListCancelToCurrentCommand

        #region Import

        public ICommand ImportPlateAccessListFromClipBoardCommand
        {
            get
            {
                if (this._importPlateAccessListFromClipBoardCommand == null)
                {
                    this._importPlateAccessListFromClipBoardCommand = new DelegateCommand<string>(ImportPlateAccessListFromClipBoard);
                }

                return this._importPlateAccessListFromClipBoardCommand;
            }
        }

        /// <summary>
        /// Reads rows from the clipboard: column 0 is the number, cut to its first 10 characters,
        /// and column 1, if present, is a trimmed description. For example, "ABC1234567890" becomes
        /// "ABC1234567". All rows get the type passed as the command parameter.
        /// </summary>
        public void ImportPlateAccessListFromClipBoard(string typeID)
        {
            try
            {
                foreach (string[] item in ClipboardHelper2.MySpaceParseClipboardData())
                {
                    if (item.Count() == 0)
                        continue;

                    IPR_AccessNumber accessNumber = new IPR_AccessNumber();
                    accessNumber.Type_id = typeID;
                    accessNumber.Number = item[0].Substring(0, item[0].Length < 10 ? item[0].Length : 10);
                    if (item.Count() > 1)
                    {
                        accessNumber.Description = item[1].Trim();
                    }

                    // Matching goes through GetAccessNumberByNumber, so an existing entry is found
                    // even when the pasted text differs only in case or in what Rus2Lat converts.
                    IPR_AccessNumberVM acc = GetAccessNumberByNumber(accessNumber.Number, null);
                    if (acc != null)
                    {
                        // An existing entry only gets the pasted values as its new, unsent values,
                        // so it shows up as edited rather than being replaced.
                        acc.LoadOnlyInNew(accessNumber);
                    }
                    else
                    {
                        // NumID -1 marks the row as local-only until it is sent, as the cancel and
                        // edited-list methods expect.
                        accessNumber.Numid = -1;
                        acc = new IPR_AccessNumberVM(accessNumber, this, true, null);
                        PlateAccessList.Add(acc);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Runs even after a failed paste, so rows added before the error still set the
                // edited flag.
                this.CheckPlateAccessListEdited();
            }
        }
        #endregion // Import

        #region Функции одного CameraPlate

        /// <summary>
        /// Syncs CameraPlateList with the server's camera list in three passes: reload cameras
        /// already present, remove those the server no longer lists, then add new ones. For
        /// example, local {A,B} and server {B,C} reloads B, removes A and adds C; AddCameraPlate
        /// skips B because it already exists.
        /// </summary>
        public void GetPlateCamListFromServer(ThriftService serverService, bool isThrowError)
        {
            lock (_getPlateCamListFromServerLock)
            {
                try
                {
                    // The server-wide busy flag is reset in finally, so it clears even when the
                    // fetch fails.
                    Server.IsNotBusyServer = false;
                    List<IPR_PlateCam> plateCamList = new List<IPR_PlateCam>();
                    serverService.Execute(() =>
                    {
                        Server.BusyReason = "Получаем список камер с распознанными номерами";
                        plateCamList = serverService.GetPlateCamList();
                    });

                    // Set from the server's answer, before any local list changes, so an empty
                    // reply marks the list empty even while stale cameras are still being removed.
                    IsEmptyCameraPlateList = (plateCamList.Count == 0);

                    foreach (IPR_PlateCam pc in plateCamList)
                    {
                        CameraPlateVM camVM = GetCameraPlateByID(pc.Camid);
                        if (camVM != null)
                        {
                            camVM.Load(pc);
                        }
                    }

                    List<string> oldIDList = new List<string>();
                    List<string> newIDList = plateCamList.Select(item => item.Camid).ToList();
                    CameraPlateList.Lock();
                    try
                    {
                        // IDs are copied under the lock, so the removals below run on a snapshot
                        // and do not walk the live list.
                        oldIDList.AddRange(CameraPlateList.Select(item => item.CamID));
                    }
                    finally
                    {
                        CameraPlateList.Unlock();
                    }
                    IEnumerable<string> needRemoveList = oldIDList.Except(newIDList);
                    foreach (var id in needRemoveList.ToList())
                    {
                        RemoveCameraPlate(id);
                    }

                    foreach (IPR_PlateCam pc in plateCamList)
                    {
                        // A failure adding one camera is logged and journaled, and the loop goes
                        // on with the rest.
                        try
                        {
                            AddCameraPlate(pc);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Не удалось добавить устройство " + pc.Name + " " + pc.Camid + " в список CameraPlateList. " + ex.Message);
                            this.JournalList.Error("Не удалось добавить устройство " + pc.Name + " " + pc.Camid + " в список CameraPlateList. " + ex.Message, true);
                        }
                    }
                }
                catch (IPR_Exception ex)
                {
                    Log.Warn("Не удалось получить список камер с распознанными номерами. Server: " + ex.Mymessage);
                    if (isThrowError) throw ex;
                    this.JournalList.LevelLog(ex.Level, "Не удалось получить список камер с распознанными номерами. Server: " + ex.Mymessage, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Не удалось получить список камер с распознанными номерами. " + ex.Message);
                    if (isThrowError) throw ex;
                    this.JournalList.Error("Не удалось получить список камер с распознанными номерами. " + ex.Message, true);
                }
                finally
                {
                    Server.IsNotBusyServer = true;
                }
            }
        }

        /// <summary>
        /// Ignores null and IDs already present. A new camera goes into both this server's list and
        /// the main window's combined list, so the two stay in step.
        /// </summary>
        public void AddCameraPlate(IPR_PlateCam plateCam)
        {
            if (plateCam == null)
                return;
            if (GetCameraPlateByID(plateCam.Camid) != null) return;

            CameraPlateVM camera = new CameraPlateVM(plateCam, Server, Server.GetDeviceByID(plateCam.Camid));

            CameraPlateList.Add(camera);
            Server.Main.CombinedCameraPlateList.Add(camera);
            Server.Main.PlateReaderViewerVM.CheckCameraPlateReportInOut();
            Server.Main.IsEmptyCombinedCameraPlateList = Server.Main.CombinedCameraPlateList.Count == 0;
            // The first camera that has a device becomes the default in and out camera of the
            // presence-duration report filter, but only while those are still unset.
            if (Server.Main.PlateReaderViewerVM.GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.CamIDIn == null && camera.Device.Target != null)
            {
                Server.Main.PlateReaderViewerVM.GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.CamIDIn = camera.CamID;
            }
            if (Server.Main.PlateReaderViewerVM.GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.CamIDOut == null && camera.Device.Target != null)
            {
                Server.Main.PlateReaderViewerVM.GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.CamIDOut = camera.CamID;
            }
            Server.Main.PlateReaderViewerVM.UpdateCombinedPlateList();
        }

        /// <summary>
        /// Removes from the combined list first and then from this server's list, updating the
        /// report check and the empty flag in between. An unknown ID does nothing; exceptions are
        /// only logged.
        /// </summary>
        protected virtual void RemoveCameraPlate(string id)
        {
            try
            {
                CameraPlateVM cacheVM = GetCameraPlateByID(id);
                if (cacheVM != null)
                {
                    Server.Main.CombinedCameraPlateList.Remove(cacheVM);
                    Server.Main.PlateReaderViewerVM.CheckCameraPlateReportInOut();
                    CameraPlateList.Remove(cacheVM);
                    Server.Main.IsEmptyCombinedCameraPlateList = Server.Main.CombinedCameraPlateList.Count == 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления CameraPlate " + id + " " + ex.Message);
            }
        }
        #endregion // Функции одного CameraPlate

        #region Функции PlateReader

        public IPR_AccessNumberVM GetAccessNumberByNumID(int numid)
        {
            PlateAccessList.Lock();
            try
            {
                return PlateAccessList.FirstOrDefault(an => an.NumID == numid);
            }
            finally { PlateAccessList.Unlock(); }
        }

        public IPR_AccessTypeVM GetAccessTypeByID(string id)
        {
            PlateAccessTypeList.Lock();
            try
            {
                return PlateAccessTypeList.FirstOrDefault(at => at.TypeID == id);
            }
            finally { PlateAccessTypeList.Unlock(); }
        }

        /// <summary>
        /// Both lookups compare against the upper-cased Rus2Lat form, so stored numbers match only
        /// if they are kept in that form. The second lookup, by numberWithoutRegion, runs only when
        /// the full number has no match and that argument is non-null; number itself must not be
        /// null.
        /// </summary>
        public IPR_AccessNumberVM GetAccessNumberByNumber(string number, string numberWithoutRegion)
        {
            PlateAccessList.Lock();
            try
            {
                IPR_AccessNumberVM anvm = null;
                string lat_upper_number = PlateTransliteration.Rus2Lat(number.ToUpper());
                anvm = PlateAccessList.FirstOrDefault(an => an.Number == lat_upper_number);
                if (anvm == null && (numberWithoutRegion != null))
                {
                    string lat_upper_numberWithoutRegion = PlateTransliteration.Rus2Lat(numberWithoutRegion.ToUpper());
                    anvm = PlateAccessList.FirstOrDefault(an => an.Number == lat_upper_numberWithoutRegion);
                }
                return anvm;
            }
            finally
            {
                PlateAccessList.Unlock();
            }
        }

        /// <summary>
        /// Walks the filtered view, not the full list, so only the entries visible under the
        /// current filter are marked or unmarked.
        /// </summary>
        public void PlateAccessListToRemoveCheckUncheck(bool toRemove)
        {
            foreach (var item in PlateAccessListCollection.Cast<IPR_AccessNumberVM>())
            {
                item.ToRemove = toRemove;
            }
        }

        /// <summary>
        /// The entry is looked up under the lock and removed after unlocking. Returns false when no
        /// entry has that NumID, in which case the edited flag is left alone.
        /// </summary>
        public bool RemoveAccessNumber(int numid)
        {
            bool isRemoved = false;
            PlateAccessList.Lock();
            IPR_AccessNumberVM anvm;
            try
            {
                anvm = PlateAccessList.FirstOrDefault(an => an.NumID == numid);
            }
            finally { PlateAccessList.Unlock(); }
            if (anvm != null)
            {
                isRemoved = PlateAccessList.Remove(anvm);
                CheckPlateAccessListEdited();
            }
            return isRemoved;
        }

        /// <summary>
        /// Same pattern as RemoveAccessNumber, keyed by type ID.
        /// </summary>
        public bool RemoveAccessType(string type_id)
        {
            bool isRemoved = false;
            PlateAccessTypeList.Lock();
            IPR_AccessTypeVM anvm;
            try
            {
                anvm = PlateAccessTypeList.FirstOrDefault(at => at.TypeID == type_id);
            }
            finally { PlateAccessTypeList.Unlock(); }
            if (anvm != null)
            {
                isRemoved = PlateAccessTypeList.Remove(anvm);
                CheckPlateAccessTypeListEdited();
            }
            return isRemoved;
        }

        public CameraPlateVM GetCameraPlateByID(string id)
        {
            CameraPlateList.Lock();
            try
            {
                return CameraPlateList.FirstOrDefault(cp => cp.CamID == id);
            }
            finally { CameraPlateList.Unlock(); }
        }

        /// <summary>
        /// Snapshots the IDs first so each RemoveCameraPlate can also drop the camera from the
        /// combined list. The Clear in finally leaves the list empty even if a removal throws.
        /// </summary>
        protected void RemoveAllCameraPlates()
        {
            try
            {
                List<string> oldIDList = new List<string>();
                CameraPlateList.Lock();
                try
                {
                    oldIDList.AddRange(CameraPlateList.Select(item => item.CamID));
                }
                finally
                {
                    CameraPlateList.Unlock();
                }
                foreach (var id in oldIDList)
                {
                    RemoveCameraPlate(id);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления устройств " + ex.Message);
            }
            finally
            {
                CameraPlateList.Clear();
            }
        }

        /// <summary>
        /// Entries with NumID -1 that are marked ToRemove were never on the server, so they are
        /// just dropped locally and not sent. Every other entry whose values differ and that has no
        /// validation error is sent through ToIPR.
        /// </summary>
        protected List<IPR_AccessNumber> GetPlateAccessListEditedList()
        {
            List<IPR_AccessNumberVM> delList = new List<IPR_AccessNumberVM>();
            List<IPR_AccessNumber> editedList = new List<IPR_AccessNumber>();

            PlateAccessList.Lock();
            try
            {
                foreach (IPR_AccessNumberVM an in PlateAccessList)
                {
                    if ((an.NumID == -1) && an.ToRemove)
                    {
                        delList.Add(an);
                    }
                    else if (an.IsNotEqual == true && an.HasError == false)
                    {
                        editedList.Add(an.ToIPR());
                    }
                }
            }
            finally
            {
                PlateAccessList.Unlock();
            }

            // Удаляем в PlateAccessList записи, которые и в TableAccessList не сидели
            foreach (IPR_AccessNumberVM an in delList)
            {
                PlateAccessList.Remove(an);
            }

            return editedList;
        }

        /// <summary>
        /// Types marked ToRemove are dropped locally and sent as a bare type holding only
        /// NewTypeID. Other types are sent in full when they differ and have no validation error.
        /// </summary>
        protected List<IPR_AccessType> GetPlateAccessTypeListEditedList()
        {
            List<IPR_AccessTypeVM> delList = new List<IPR_AccessTypeVM>();
            List<IPR_AccessType> editedList = new List<IPR_AccessType>();

            PlateAccessTypeList.Lock();
            try
            {
                foreach (IPR_AccessTypeVM at in PlateAccessTypeList)
                {
                    if (at.ToRemove)
                    {
                        delList.Add(at);

                        IPR_AccessType type = new IPR_AccessType { Id = at.NewTypeID };
                        editedList.Add(type);
                    }
                    else if (at.IsNotEqual && !at.HasError)
                    {
                        editedList.Add(at.ToIPR());
                    }
                }
            }
            finally
            {
                PlateAccessTypeList.Unlock();
            }

            // Удаляем в ищем записи, так как после удаления не будет активных элементов, выключаем кнопку "Применить изменения"
            foreach (IPR_AccessTypeVM at in delList)
            {
                PlateAccessTypeList.Remove(at);
            }
            // Recomputed here because the removals above can leave no edited types, which clears
            // IsPlateAccessTypeListEdited.
            this.CheckPlateAccessTypeListEdited();

            return editedList;
        }

        /// <summary>
        /// The flag is true as soon as any entry differs from its saved values. The early return
        /// still releases the lock through finally, and the false assignment runs only after a full
        /// pass finds no change.
        /// </summary>
        public void CheckPlateAccessListEdited()
        {
            PlateAccessList.Lock();
            try
            {
                foreach (IPR_AccessNumberVM anvm in PlateAccessList)
                {
                    if (anvm.IsNotEqual)
                    {
                        IsPlateAccessListEdited = true;
                        return;
                    }
                }
            }
            finally { PlateAccessList.Unlock(); }
            IsPlateAccessListEdited = false;
        }

        public void CheckPlateAccessTypeListEdited()
        {
            PlateAccessTypeList.Lock();
            try
            {
                foreach (IPR_AccessTypeVM itvm in PlateAccessTypeList)
                {
                    if (itvm.IsNotEqual)
                    {
                        IsPlateAccessTypeListEdited = true;
                        return;
                    }
                }
            }
            finally { PlateAccessTypeList.Unlock(); }
            IsPlateAccessTypeListEdited = false;
        }

        /// <summary>
        /// Writes one row per entry with number, type and description, separated by semicolons. The
        /// file is encoded as code page 1251 when the main setting says Win1251 and as UTF-8
        /// otherwise. Errors are only logged, so no file or a partial file may result.
        /// </summary>
        public void ExportPlateAccessListToFile(string filename)
        {
            try
            {
                SimpleCsvExport simpleCsvExport = new SimpleCsvExport();

                PlateAccessList.Lock();
                try
                {
                    foreach (IPR_AccessNumberVM an in PlateAccessList)
                    {
                        simpleCsvExport.AddRow();
                        simpleCsvExport["Номер"] = an.Number;
                        simpleCsvExport["Тип"] = an.TypeID;
                        simpleCsvExport["Описание"] = an.Description;
                    }
                }
                finally { PlateAccessList.Unlock(); }
                switch (Server.Main.DefaultCSVEncoding)
                {
                    case EDefaultCSVEncoding.Win1251:
                        {
                            simpleCsvExport.ExportToFile(filename, ";", System.Text.Encoding.GetEncoding(1251));
                        }
                        break;

                    case EDefaultCSVEncoding.UTF8:
                        {
                            simpleCsvExport.ExportToFile(filename, ";", System.Text.Encoding.UTF8);
                        }
                        break;

                    default:
                        {
                            simpleCsvExport.ExportToFile(filename, ";", System.Text.Encoding.UTF8);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// The first line is treated as a header: it is used only to guess the separator and is
        /// never imported. Lines are split on CRLF only, and blank lines or lines that parse to no
        /// fields are skipped.
        /// </summary>
        protected void MyImport(string datastr)
        {
            string[] lines = datastr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[] fields;
            CsvHelper.LineSeparator lineSeparator = CsvHelper.LineSeparator.Unknown;

            if (lines.Any())
            {
                lineSeparator = CsvHelper.GuessCsvSeparator(lines[0]);
            }
            // With no usable first line the separator stays Unknown, and the parser for that key
            // comes from the same dictionary.
            Func<string, string[]> func = CsvHelper.DictionaryOfLineSeparatorAndItsFunc[lineSeparator];

            foreach (var line in lines.Skip(1))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                fields = func.Invoke(line);
                if (fields == null || fields.Count() == 0) continue;

                IPR_AccessNumber accessNumber = new IPR_AccessNumber();
                // Numbers from a file are cut to 20 characters, twice the clipboard limit; column
                // 1 is the type ID and column 2 a trimmed description.
                accessNumber.Number = fields[0].Substring(0, fields[0].Length < 20 ? fields[0].Length : 20);
                if (fields.Count() > 1)
                {
                    accessNumber.Type_id = fields[1];
                }
                if (fields.Count() > 2)
                {
                    accessNumber.Description = fields[2].Trim();
                }

                // Duplicates are merged the same way as in the clipboard import: an existing
                // number receives new values, and an unknown one is added with NumID -1.
                IPR_AccessNumberVM acc = GetAccessNumberByNumber(accessNumber.Number, null);
                if (acc != null)
                {
                    acc.LoadOnlyInNew(accessNumber);
                }
                else
                {
                    accessNumber.Numid = -1;
                    acc = new IPR_AccessNumberVM(accessNumber, this, true, null);
                    PlateAccessList.Add(acc);
                }
            }
        }

        /// <summary>
        /// The Ude detector reads the whole file once to guess its charset, and the file is then
        /// read again as text. Only a charset that UdeHelper reports as UTF-8 is read as UTF-8; any
        /// other detected charset is read as code page 1251.
        /// </summary>
        public void ImportPlateAccessListFromFile(string filename)
        {
            try
            {
                bool isUTF8 = true;
                using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
                {
                    CharsetDetector cdet = new CharsetDetector();
                    cdet.Feed(fs);
                    cdet.DataEnd();
                    if (cdet.Charset != null)
                    {
                        isUTF8 = UdeHelper.IsUTF8(cdet.Charset);
                    }
                    else
                    {
                        // When no charset is detected, isUTF8 keeps its true default, so the file
                        // is read as UTF-8.
                        Log.Warn("Не удалось определить кодировку текста.");
                    }
                }

                if (isUTF8)
                {
                    MyImport(System.IO.File.ReadAllText(filename, System.Text.Encoding.UTF8));
                }
                else
                {
                    MyImport(System.IO.File.ReadAllText(filename, System.Text.Encoding.GetEncoding(1251)));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Runs even after a failed import, so rows added before the failure still set the
                // edited flag.
                this.CheckPlateAccessListEdited();
            }
        }

        #endregion // Функции PlateReader
    }
}
