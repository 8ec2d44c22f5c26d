/*
 * View model for one server connection. It collects connection state, the command fields, caches
 * and locks, the navigation tree items and the macro lists a user can insert into text. The
 * constructor runs in a fixed order. First a delegate passed to the dispatcher helper creates two
 * dispatcher timers (500 ms and 10 s) and copies the display name. Then come the thread-safe
 * collections, which the tree items need, followed by the tree items, the text-insert lists, the
 * saved client camera config list and finally the activation and export view models. Disposal
 * disconnects from the server before base cleanup and runs only once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels.ServerData;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using System.Windows.Threading;
using System.Windows;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using System.Collections.Concurrent;
using PrideTo.IPRecord.Main.ViewModels.Other;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using System.Threading;
using System.IO.Ports;
using System.Net.Sockets;
using System.Xml.Serialization;
using PrideTo.IPRecord.Main.ViewModels.Activation;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public partial class ServerClientVM : ServerClientBaseVM
    {
        /// <summary>
        /// Protected constants, 20 and 8. A C# const is copied into every place that reads it, so
        /// code in other assemblies must be rebuilt after a change.
        /// </summary>
        protected const int MAX_PLTPIC_CASH_SIZE = 20;
        protected const int MAX_EVENTPIC_CASH_SIZE = 8;

        /// <summary>
        /// Plain instance state. Nothing here synchronises it, unlike the volatile flags and lock
        /// objects below.
        /// </summary>
        private DeviceBaseVM _tempDevice;
        /// <summary>
        /// Both timers are assigned inside the dispatcher delegate in the constructor. They stay
        /// null if that delegate has not yet run.
        /// </summary>
        private DispatcherTimer _getListEventsTimer;
        private DispatcherTimer _reconnectServerTimer;

        protected TriggerGateVM _triggerGateToAdd;
        protected TriggerGeneralVM _triggerGeneralToAdd;
        protected PlateReaderVM _plateReader;
        protected IPR_PlateDetectorOptionsVM _plateDetectorOptionsVM;
        protected IPR_StoringPeriodVM _storingPeriodVM;
        protected IPR_HTTPApiServerOptionsVM _HTTPApiServerOptionsVM;
        protected IPR_ApiCheckPlateOptionsVM _apiCheckPlateOptionsVM;
        protected bool _OBROMEX_IsShowWindowOnlyAccessDeny;
        protected bool _isShowAddDeviceButtonGeneral;
        protected string _displayNameNew;
        protected bool _isNotEqualName;
        protected bool _isSearchDevicesInProgress;
        /// <summary>
        /// Counters declared as long, so ordinary incrementing will not wrap within any realistic
        /// session.
        /// </summary>
        protected long _pltpic_IncCounter;
        protected long _eventpic_IncCounter;
        private DelegateCommand _asyncAddTriggerToServerCommand;
        private DelegateCommand _asyncUpdateSearchComPortDeviceListCommand;
        private DelegateCommand _updateSearchComPortDeviceListCommand;
        private DelegateCommand _asyncUpdateSearchGSMDeviceListCommand;
        private DelegateCommand _updateSearchGSMDeviceListCommand;
        private DelegateCommand _asyncGetSmtpOptionsCommand;
        private DelegateCommand _asyncGetWebmoikaIntegrationCommand;
        private DelegateCommand _asyncGetMoyamoikaIntegrationCommand;
        private DelegateCommand _asyncSetSmtpOptionsCommand;
        private DelegateCommand _asyncSetWebmoikaIntegrationOptionsCommand;
        private DelegateCommand _asyncSetMoyamoikaIntegrationOptionsCommand;
        private DelegateCommand _asyncAddDevicesOnServerCommand;
        protected bool _isAddDevicesOnServerInProcess;
        private DelegateCommand _asyncSearchDevicesCommand;
        private DelegateCommand _asyncGetOnlineUsersCommand;
        private DelegateCommand _asyncChangeNameCommand;
        private DelegateCommand _asyncSetDebugLogLevelCommand;
        private DelegateCommand _asyncChangePlateDetectorOptionsCommand;
        private DelegateCommand _asyncChangeStoringPeriodCommand;
        private DelegateCommand _asyncChangeHTTPApiServerOptionsCommand;
        private DelegateCommand _asyncChangeApiCheckPlateOptionsCommand;
        private DelegateCommand _asyncChangeGeneralOptionsCommand;
        private DelegateCommand _cancelToCurrentGeneralCommand;
        /// <summary>
        /// Generic DelegateCommand fields take the typed item as their parameter, for example a
        /// DeviceBase, ScheduleVM or IPR_UserVM. Non-generic ones take none.
        /// </summary>
        private DelegateCommand<DeviceBase> _addDeviceCommand;
        /// <summary>
        /// Fixed file name for the client camera config list that the constructor loads through
        /// LoadClientCameraConfigList.
        /// </summary>
        private const string _clientCameraConfigListFileName = "camclientlist.xml";
        private DelegateCommand<ScheduleVM> _asyncAddScheduleCommand;
        private DelegateCommand<ScheduleVM> _asyncRemoveScheduleOnServerCommand;
        private DelegateCommand<ScheduleVM> _asyncEditScheduleCommand;
        private DelegateCommand<StorageAddVM> _asyncAddStorageOnServerCommand;
        private DelegateCommand<StorageVM> _asyncChangeStorageCommand;
        private DelegateCommand<StorageVM> _asyncRemoveStorageOnServerCommand;
        private DelegateCommand<GroupStorageAddVM> _asyncAddGroupStorageOnServerCommand;
        /// <summary>
        /// Volatile makes each read see the latest write from any thread. It does not make a check
        /// followed by a set atomic.
        /// </summary>
        protected volatile bool _isWaitAddGroupStorage;
        private DelegateCommand<GroupStorageVM> _asyncChangeGroupStorageCommand;
        private DelegateCommand<GroupStorageVM> _asyncRemoveGroupStorageOnServerCommand;
        private DelegateCommand<IPR_UserGroupAddVM> _asyncAddUserGroupOnServerCommand;
        private DelegateCommand<IPR_UserGroupVM> _asyncEditUserGroupOnServerCommand;
        private DelegateCommand<IPR_UserGroupVM> _asyncRemoveUserGroupOnServerCommand;
        private DelegateCommand<IPR_UserVM> _asyncAddUserOnServerCommand;
        private DelegateCommand<IPR_UserVM> _asyncEditUserOnServerCommand;
        private DelegateCommand<IPR_UserVM> _asyncRemoveUserOnServerCommand;
        private DelegateCommand _asyncConnectCommand;
        private DelegateCommand<string> _disconnectCommand;
        private DelegateCommand _asyncUpdateListDrivesCommand;
        private DelegateCommand<IPR_RemoveDeviceParam> _asyncRemoveDeviceOnServerCommand;
        private DelegateCommand<string> _asyncRemoveExecutingDeviceOnServerCommand;
        /// <summary>
        /// Protected counter paired with _maxReconnectCount further down, which starts at 4.
        /// </summary>
        protected int _reconnectCount;
        private bool _isNeedReconnect;
        /// <summary>
        /// Volatile for the same reason as _isWaitAddGroupStorage: it may be read and written on
        /// different threads without a lock.
        /// </summary>
        protected volatile bool _isGetListEventsRun;

        /// <summary>
        /// Starts as true, so the surveillance-enabled state is on until something clears it.
        /// </summary>
        protected bool _isSurveilanceEnable = true;
        /// <summary>
        /// Each semaphore starts with 5 free slots, so at most five holders can be inside at once.
        /// Plate and event loading use separate instances, so one kind never uses up the other's
        /// slots.
        /// </summary>
        protected SemaphoreSlim _loadPlatePictureFromServerSema = new SemaphoreSlim(5);
        protected SemaphoreSlim _loadEventPictureFromServerSema = new SemaphoreSlim(5);
        /// <summary>
        /// Starts as true, before any change is applied.
        /// </summary>
        private bool _serverLogLevelChangingFromUI = true;
        /// <summary>
        /// Previous and current server log level both start at LL_INFO, so they compare equal until
        /// the level changes.
        /// </summary>
        private IPR_LogLevel _prevServerLogLevel = IPR_LogLevel.LL_INFO;
        private IPR_LogLevel _serverLogLevel = IPR_LogLevel.LL_INFO;
        protected ConfigPath _configPath = new ConfigPath(true);
        /// <summary>
        /// List&lt;T&gt; is not thread-safe. This list has its own lock object on the next line
        /// instead of locking on the list itself.
        /// </summary>
        protected List<ClientCameraConfig> _clientCameraConfigList = new List<ClientCameraConfig>();
        private object _clientCameraConfigListLocker = new object();

        #region CTOR

        /// <summary>
        /// Base construction runs first with the same serverClient and main. The body then assumes
        /// the base has set up DisplayName, which it copies.
        /// </summary>
        public ServerClientVM(ServerClient serverClient, MainViewModel main) : base(serverClient, main)
        {
            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it. The
            // thread this delegate runs on therefore decides where both tick handlers run. The
            // delegate is queued at Loaded priority.
            HelperFunc.RunInDispatcherWait(() =>
            {
                _getListEventsTimer = new DispatcherTimer();
                // 500 milliseconds, so at most two ticks per second once the timer is started.
                _getListEventsTimer.Interval = TimeSpan.FromMilliseconds(500);
                _getListEventsTimer.Tick += new EventHandler(getListEventsTimer_Tick);

                // A new DispatcherTimer is disabled until Start is called or IsEnabled is set. The
                // constructor starts neither timer.
                _reconnectServerTimer = new DispatcherTimer();
                // 10 000 milliseconds, which is 10 seconds between ticks.
                _reconnectServerTimer.Interval = TimeSpan.FromMilliseconds(10000);
                _reconnectServerTimer.Tick += new EventHandler(reconnectServerTimer_Tick);

                // Starts the editable name equal to the current DisplayName, so an unchanged value
                // means no rename.
                DisplayNameNew = DisplayName;
            }, System.Windows.Threading.DispatcherPriority.Loaded);

            // Concurrent dictionaries keyed by long, so pictures can be added and removed from
            // more than one thread without an outside lock.
            PlatePictureDict = new ConcurrentDictionary<long, CamPictureVM>();
            EventPictureDict = new ConcurrentDictionary<long, CamPictureVM>();
            
            // These collections must exist before InitTreeViewItems runs. It passes
            // ServerGroupStorageList and ScheduleList into the archive and schedule tree items,
            // which would get null if this order were reversed.
            ScheduleList = new SafeObservable<ScheduleVM>();
            ServerDriveList = new SafeObservable<ServerDriveVM>();
            ServerStorageList = new SafeObservable<StorageBaseVM>();
            ServerGroupStorageList = new SafeObservable<GroupStorageBaseVM>();
            ServerUserGroupList = new SafeObservable<IPR_UserGroupVMBase>();
            FindedDeviceList= new SafeObservable<IPR_FindedDeviceVM>();
            IsExpanded = true;

            // A plain List of sessions, replaced as a whole rather than observed for changes.
            OnlineUsers = new List<IPR_Session>();

            // Built before the executing-device collections and given this view model as its
            // owner.
            ExecutingDeviceToAdd = new ExecutingDeviceAddVM(this);            
            ExecutingDeviceList = new SafeObservable<ExecutingDeviceBaseVM>();
            ExecutingActionList = new SafeObservable<ExecutingActionBaseVM>();
            ExecutingConditionList = new SafeObservable<ExecutingConditionBaseVM>();
            ExecutingTriggerList = new SafeObservable<ExecutingTriggerVM>();
            CommonDeviceList = new SafeObservable<object>();

            // Tree items first, then the text-insert lists. These depend on Capabilities as it
            // stands at this moment.
            InitTreeViewItems();
            InitTextInserts();
            SendTestEmailAction = CreateSendTestEmailAction();

            // Loads the camera config list inside the constructor, so the list is filled before
            // ActivationVM and ExportServerDataVM are created.
            LoadClientCameraConfigList();

            // Created last, so both receive a view model whose collections and tree items are
            // already set.
            ActivationVM = new ActivationVM(this);
            ExportServerDataVM = new ExportServerDataVM(this);
        }

        #endregion CTOR

        /// <summary>
        /// The disposed check makes a second call do nothing. Disconnect runs before base cleanup,
        /// while base state is still intact. The flag is set only after base.OnDispose returns.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                Disconnect("Удаление (OnDispose)");

                base.OnDispose(disposing);

                disposed = true;
            }
        }
        
        public ExportServerDataVM ExportServerDataVM { get; protected set; }

        public ActivationVM ActivationVM { get; protected set; }

        #region TreeView StartPage (MainViewModel)

                #region NEW Plate Reader

        public ObservableCollection<TreeViewItemVM> PlateReaderTreeViewItemsList { get; protected set; }
        public TreeViewItemAccessListVM TreeViewItemAccessList { get; protected set; }
        public TreeViewAllowWindowVM TreeViewAllowWindow { get; protected set; }
        public TreeViewItemExecutingDevicesVM TreeViewItemExecutingDevices { get; protected set; }
        public TreeViewItemGatesVM TreeViewItemGatesVM { get; protected set; }
        public TreeViewItemGeneralTriggersVM TreeViewItemGeneralTriggers { get; protected set; }

        public TreeViewItemSMTPOptionsVM TreeViewItemSMTPOptions { get; protected set; }
        public TreeViewItemWebmoikaVM TreeViewItemWebMoikaIntergation { get; protected set; }
        public TreeViewItemMoyamoikaVM TreeViewItemMoyaMoikaIntergation { get; protected set; }

        #endregion NEW Plate Reader

        #region NEW Video Surveillance

        public ObservableCollection<TreeViewItemVM> VideoSurveillanceTreeViewItemsList { get; protected set; }
        public TreeViewItemArchivesVM TreeViewItemArchives { get; protected set; }
        public TreeViewItemSchedulesVM TreeViewItemSchedules { get; protected set; }

        #endregion NEW Video Surveillance

        /// <summary>
        /// Builds two separate tree lists, one for video surveillance and one for the plate reader.
        /// The order of the Add calls is the order of the items in each collection.
        /// </summary>
        protected void InitTreeViewItems()
        {
            #region NEW Video Surveillance

            // Receives the ServerGroupStorageList instance itself, so later changes to that
            // collection are visible through this item.
            TreeViewItemArchives = new TreeViewItemArchivesVM("Архивы", "/IPVideoRecord;component/Images/mst_Archive_32.png", this, ServerGroupStorageList);
            TreeViewItemSchedules = new TreeViewItemSchedulesVM("Расписания", "/IPVideoRecord;component/Images/mst_Alarm-Clock_24.png", this, ScheduleList);

            VideoSurveillanceTreeViewItemsList = new ObservableCollection<TreeViewItemVM>();
            VideoSurveillanceTreeViewItemsList.Add(TreeViewItemArchives);
            VideoSurveillanceTreeViewItemsList.Add(TreeViewItemSchedules);

            #endregion NEW Video Surveillance

            #region NEW Plate Reader

            TreeViewItemAccessList = new TreeViewItemAccessListVM("Списки доступа",
            "/IPVideoRecord;component/Images/mst_FileLock-WF_24.png", this);

            TreeViewAllowWindow = new TreeViewAllowWindowVM("Окно проезда",
            "/IPVideoRecord;component/Images/mst_Window-Information_24.png", this);

            TreeViewItemExecutingDevices = new TreeViewItemExecutingDevicesVM("Исполнительные устройства",
            "/IPVideoRecord;component/Images/mst_CPU_1-WF_32.png", this);

            TreeViewItemGatesVM = new TreeViewItemGatesVM("Шлагбаумы",
                        "/IPVideoRecord;component/Images/mst_Barrier-02_24.png", this);

            TreeViewItemGeneralTriggers = new TreeViewItemGeneralTriggersVM("Действия на события",
            "/IPVideoRecord;component/Images/mst_Bullets-02_24.png", this);

            PlateReaderTreeViewItemsList = new ObservableCollection<TreeViewItemVM>();
            PlateReaderTreeViewItemsList.Add(TreeViewItemAccessList);

            // Created inline and added to the list without being kept in a property of its own.
            PlateReaderTreeViewItemsList.Add(new TreeViewItemAccessTypesVM("Типы доступа",
                    "/IPVideoRecord;component/Images/mst_FileLock-WF_24.png", this));

            PlateReaderTreeViewItemsList.Add(TreeViewAllowWindow);
            PlateReaderTreeViewItemsList.Add(TreeViewItemExecutingDevices);
            PlateReaderTreeViewItemsList.Add(TreeViewItemGatesVM);
            PlateReaderTreeViewItemsList.Add(TreeViewItemGeneralTriggers);
            
            #endregion NEW Plate Reader
        }

        /// <summary>
        /// Appends to PlateReaderTreeViewItemsList, so InitTreeViewItems must have run first. Each
        /// call creates a new item. Calling it twice adds a second entry, and the property then
        /// points only to the newer one.
        /// </summary>
        protected void AddSMTPOptionsTreeViewItem()
        {
            TreeViewItemSMTPOptions = new TreeViewItemSMTPOptionsVM("Настройка почты",
            "/IPVideoRecord;component/Images/mst_Mail-03_24.png", this);

            PlateReaderTreeViewItemsList.Add(TreeViewItemSMTPOptions);
        }
        /// <summary>
        /// Same pattern as the SMTP item: needs the plate reader list to exist and appends one new
        /// item per call.
        /// </summary>
        protected void AddWebMoikaIntegrationTreeViewItem()
        {
            TreeViewItemWebMoikaIntergation = new TreeViewItemWebmoikaVM("Вебмойка",
            "/IPVideoRecord;component/Images/mst_Drop-01_24.png", this);

            PlateReaderTreeViewItemsList.Add(TreeViewItemWebMoikaIntergation);
        }
        /// <summary>
        /// Same pattern as the other Add...TreeViewItem methods: needs the plate reader list to
        /// exist and appends one new item per call.
        /// </summary>
        protected void AddMoyaMoikaIntegrationTreeViewItem()
        {
            TreeViewItemMoyaMoikaIntergation = new TreeViewItemMoyamoikaVM("Моя Мойка",
            "/IPVideoRecord;component/Images/mywasher_icon_24.png", this);

            PlateReaderTreeViewItemsList.Add(TreeViewItemMoyaMoikaIntergation);
        }

    
        public SafeObservable<object> CommonDeviceList { get; protected set; }

        #endregion TreeView StartPage (MainViewModel)

        #region SMTP, Webmoyka and Moyamoyka refers to ServerData, ListsAndOptions
        public IPR_SMTPClientOptionsVM SMTPClientOptionsVM { get; protected set; }
        public IPR_WebmoikaIntegrationOptionsVM WebmoikaIntergationOptionsVM { get; protected set; }
        public IPR_MoyamoikaIntegrationOptionsVM MoyamoikaIntergationOptionsVM { get; protected set; }

        #endregion SMTP, Webmoyka and Moyamoyka refers to ServerData, ListsAndOptions

        #region Common TextInserts

        public ReadOnlyCollection<TextInsertVM> TextInsertScriptRunList { get; protected set; }
        public ReadOnlyCollection<TextInsertVM> TextInsertContentList { get; protected set; }
        public ReadOnlyCollection<TextInsertVM> TextInsertDurationAttachmentList { get; protected set; }
        public ReadOnlyCollection<TextInsertVM> TextInsertGateOpenedAttachments { get; protected set; }
        public ReadOnlyCollection<TextInsertVM> TextInsertComPortCommandList { get; protected set; }
        public ReadOnlyCollection<TextInsertVM> TextInsertExportPlateList { get; protected set; }

        /// <summary>
        /// Fills the six read-only text-insert properties, one method each. The properties stay
        /// null until this runs.
        /// </summary>
        private void InitTextInserts()
        {
            InitTextInsertScriptRunList();
            InitTextInsertContentList();
            InitTextInsertComPortCommandList();
            InitTextInsertDurationAttachmentList();
            InitTextInsertExportPlateList();
            InitTextInsertGateOpenedAttachments();
        }
        
        /// <summary>
        /// Each TextInsertVM pairs the text to insert with its Russian description. The insert text
        /// starts with a space. Values that can contain spaces or be empty, such as TIME, COMMENT,
        /// CAMNAME and the file path, are wrapped in double quotes.
        /// </summary>
        protected void InitTextInsertScriptRunList()
        {
            List<TextInsertVM> listTextInsertVM = new List<TextInsertVM>();
            listTextInsertVM.Add(new TextInsertVM(" {ID}", "{ID} - Уникальный идентификатор номера"));
            listTextInsertVM.Add(new TextInsertVM(" {PLATE}", "{PLATE} - Распознанный номер (латиница, верхний регистр, например H877TA18)"));
            // Optional entries appear only if the matching Capabilities flag is set when this
            // method runs. The list is not rebuilt when the flag changes later.
            if (Capabilities.IsPlateRusMacro)
                listTextInsertVM.Add(new TextInsertVM(" {PLATE_RUS}", "{PLATE_RUS} - Распознанный номер (кирилица, верхний регистр, например H877TA18)"));
            listTextInsertVM.Add(new TextInsertVM(" \"{TIME}\"", "{TIME} - Дата и время распознавания (формат 2016-04-26 14:45:16)"));
            listTextInsertVM.Add(new TextInsertVM(" {DIRECTION}", "{DIRECTION} - Направление движения (PD_IN - въезд, PD_OUT - выезд, PD_UNKNOWN - не определено)"));
            listTextInsertVM.Add(new TextInsertVM(" {AUTHENTIC}", "{AUTHENTIC} - Достоверность номера (true - номер достоверный, false - недостоверный)"));
            listTextInsertVM.Add(new TextInsertVM(" {TYPELIST}", "{TYPELIST} - Тип списка доступа (ALT_NONE - не в списке, ALT_WHITE - белый, ALT_VIP - VIP список, ALT_BLACK - черный)"));
            listTextInsertVM.Add(new TextInsertVM(" \"{CHANGETIME}\"", "{CHANGETIME} - Время последнего ручного редактирования номера (либо пустое значение (\") если номер не редактировался)"));
            listTextInsertVM.Add(new TextInsertVM(" \"{COMMENT}\"", "{COMMENT} - Комментарий по событию распознавания номера"));
            if (Capabilities.IsActionTypelistComment)
                listTextInsertVM.Add(new TextInsertVM(" \"{TYPELIST_COMMENT}\"", "{TYPELIST_COMMENT} - Комментарий для номера из списка доступа"));
            listTextInsertVM.Add(new TextInsertVM(" \"{CAMID}\"", "{CAMID} - Идентификатор камеры на которой был распознан номер"));
            listTextInsertVM.Add(new TextInsertVM(" \"{CAMNAME}\"", "{CAMNAME} - Имя камеры на которой был распознан номер"));
            listTextInsertVM.Add(new TextInsertVM(" {PERMISSION}", "{PERMISSION} - Проезд разрешен/запрещен (PP_UNKNOWN - не задано, PP_MANUAL_ALLOW - разрешено вручную, PP_MANUAL_DENY - запрещено вручную, PP_AUTO_ALLOW - разрешено автоматически, PP_AUTO_DENY - запрещено автоматически)"));
            listTextInsertVM.Add(new TextInsertVM(" {RECOGNIZEDCOUNT}", "{RECOGNIZEDCOUNT} - На скольких кадрах определился номер в основном распознавании"));
            listTextInsertVM.Add(new TextInsertVM(" {EXTRECOGNIZEDCOUNT}", "{EXTRECOGNIZEDCOUNT} - На скольких кадрах определился номер в дополнительном распознавании"));
            listTextInsertVM.Add(new TextInsertVM(" {DIFFINTRACK}", "{DIFFINTRACK} - Коэффициент разницы между номерами в треке (чем больше тем хуже)"));
            listTextInsertVM.Add(new TextInsertVM(" \"{PICTURE_FILE_PATH}\"", "{PICTURE_FILE_PATH} - Путь к снимку с номером (на сервере)"));
            listTextInsertVM.Add(new TextInsertVM(" \"{CUR_TIME}\"", "{CUR_TIME} - Текущее время на сервере (формат 2016-04-26 14:45:16)"));
            // ReadOnlyCollection wraps the list rather than copying it. Since the local list is
            // not kept anywhere else, the published collection cannot change after this
            // assignment.
            this.TextInsertScriptRunList = new ReadOnlyCollection<TextInsertVM>(listTextInsertVM);
        }

        #endregion Common TextInserts

        #region Executing Devices, Conditions, Triggers, Actions

        /// <summary>
        /// One lock per list, so fetching triggers, conditions, actions or devices from the server
        /// serialises only with calls for the same list.
        /// </summary>
        protected object _getExecutingTriggerListFromServerLock = new object();
        protected object _getExecutingConditionListFromServerLock = new object();
        protected object _getExecutingActionListFromServerLock = new object();
        protected object _getExecutingDeviceListFromServerLock = new object();

        #region Search COM-Port and GSM-Modem Devices
        
        /// <summary>
        /// Plain lists for COM-port and GSM device search results. Each is paired with its own lock
        /// object below.
        /// </summary>
        protected List<IPR_ExecutingDeviceBase> _searchComPortDeviceList = new List<IPR_ExecutingDeviceBase>();
        protected List<IPR_ExecutingDeviceBase> _searchGSMDeviceList = new List<IPR_ExecutingDeviceBase>();

        /// <summary>
        /// Separate locks let a COM-port search and a GSM search run at the same time.
        /// </summary>
        protected object _searchComPortDevicesFromServerLock = new object();        
        protected object _searchGSMDevicesFromServerLock = new object();

        #endregion Search COM-Port and GSM-Modem Devices

        #endregion Executing Devices, Conditions, Triggers, Actions

        /// <summary>
        /// Lock for the device list fetch, separate from the executing-device locks above.
        /// </summary>
        protected object _getDeviceListFromServerLock = new object();

        /// <summary>
        /// Starts at 4. It is a protected instance field rather than a const, so derived classes
        /// can change it at run time.
        /// </summary>
        protected int _maxReconnectCount = 4;

    }
}
