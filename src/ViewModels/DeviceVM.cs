/*
 * Presents one camera of a server to the client UI. Each editable setting is held twice: once as
 * the value the server last reported and once as a pending *New value. A flag per setting marks a
 * difference, and these flags roll up into IsNotEqualProperties, IsNotEqualConnect and
 * IsNotEqualParam. Bound commands start worker threads that send only the changed parts through
 * _ServerService.Execute, flagging the model busy until the call ends. Server data returns through
 * the Load*From methods, which set committed and pending values together. Live video runs in a
 * MediaArchivePlayerElement that is rebuilt on the dispatcher whenever playback restarts or the
 * first/second stream choice changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NLog;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.Controls.Device.Editor;
using PrideTo.IPRecord.Main.DShow;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.Properties;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using WPFMediaKit.DirectShow.MediaPlayers;
using ICommand = System.Windows.Input.ICommand;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// The settings edited in this class share one scheme: a committed property from the base, a
    /// pending *New property, and a bool flag. The flag is recomputed by comparing the two whenever
    /// either side changes, after which SetIsNotEqualParam refreshes the combined flag. Every
    /// command is created lazily on first access and the same instance is returned afterwards.
    /// </summary>
    public class DeviceVM : DeviceBaseVM
    {
        /// <summary>
        /// State snapshot for the camera. The constructor sets it to a view model over an empty
        /// IPR_CamState, and LoadCamStateFrom later fills that same instance.
        /// </summary>
        protected IPR_CamStateVM _camStateVM;
        DelegateCommand _asyncStartRecordCommand = null;
        DelegateCommand _asyncStopRecordCommand = null;
        protected VisualBrush _vbrushFill;


        /// <summary>
        /// Pending record mode. It is compared with the committed RecordMode to produce
        /// _isRecordModeNew.
        /// </summary>
        protected IPR_DeviceRecordMode _recordModeNew;
        protected bool _isEqualScheduleIDForScheduleControl;
        protected int _frameOnPlateDetector;
        protected IPR_PlateDetectEconomMode _plateDetectEconomMode;

        /// <summary>
        /// Cached result of IsNotEqualProperties || IsNotEqualConnect. Only SetIsNotEqualParam
        /// writes it, so the IsNotEqualParam getter is a plain field read.
        /// </summary>
        protected bool _isNotEqualParam;

        /// <summary>
        /// Change flags. Each is true while its pending value differs from the committed one, and
        /// it is recomputed both in the committed-value override and in the pending setter.
        /// </summary>
        protected bool _isRecordModeNew = false;
        protected bool _isDisplayNameNew = false;

        protected string _displayNameNew;

        protected bool _isConnectStrNew = false;
        protected string _connectStrNew;

        protected bool _isConnectModeNew = false;
        protected IPR_ConnectionMode _connectModeNew;


        /// <summary>
        /// Pending ports. They stay at 0 until CancelChangeParam, CancelChangeConnectParam or an
        /// edit assigns them.
        /// </summary>
        protected int _portNew = 0;
        protected bool _isPortNew = false;

        protected int _RTSPportNew = 0;
        protected bool _isRTSPPortEdited = false;

        /// <summary>
        /// Pending schedule id and the ScheduleVM looked up for it. _schedule is null when the
        /// server list has no schedule with that id.
        /// </summary>
        protected bool _isScheduleIDNew = false;
        protected string _scheduleIDNew;
        protected ScheduleVM _schedule;

        /// <summary>
        /// Pending storage group id and the group looked up for it. _groupStorage is null when no
        /// group with that id is found on the server.
        /// </summary>
        protected string _groupStorageIDNew;
        protected bool _isGroupStorageIDNew;
        protected GroupStorageBaseVM _groupStorage;



        protected bool _isSecondStreamView;// на клиенте включен вывод дополнительного потока
        protected bool _isSecondStreamViewRequest = false;// запрос на вывод дополнительного потока(если не включен вывод дополнительного потока, то идентично _isSecondStreamView)
        protected bool _isSecondStreamViewRequestForce = false;// запрос на вывод дополнительного потока принужденно внешняя информация для рендера, не может быть включен на клиенте, если нет запроса на вывод
        /// <summary>
        /// Current player. CreateElement replaces it on every rebuild and CloseElement closes it;
        /// it is null before the first rebuild.
        /// </summary>
        protected MediaArchivePlayerElement _element;
        protected IPR_DeviceMotionDetectVM _deviceMotionDetectVM;
        protected IPR_FilePropertiesVM _filePropertiesVM;
        protected IPR_DevicePlateDetectVM _devicePlateDetectVM;

        ConfigPath _configPath = new ConfigPath(true);

        /// <summary>
        /// Record modes offered to the UI. The constructor fills it once with OFF_MODE, MOTION_MODE
        /// and SCHEDULE_MODE, in that order.
        /// </summary>
        List<IPR_DeviceRecordMode> _recordModesList;

        /// <summary>
        /// Requested visibility of the plate rectangle. The IsShowPlateRect getter additionally
        /// hides the rectangle while the second stream is shown.
        /// </summary>
        bool _isShowPlateRect;
        /// <summary>
        /// Volume and motion overlay of the last closed player. CloseElement copies them in and
        /// CreateElement applies them to the next player. Because _saveVolume starts at 0, the
        /// first player is created with volume 0.
        /// </summary>
        protected double _saveVolume;
        protected bool _saveIsShowMotion;


        #region UI
        DelegateCommand _saveScreenshotCommand = null;
        DelegateCommand _restartElementCommand = null;
        DelegateCommand _playCommand = null;
        DelegateCommand _pauseCommand = null;
        DelegateCommand _stopCommand = null;
        DelegateCommand _asyncStartStopRecordCommand = null;
        DelegateCommand _muteUnmuteCommand = null;
        DelegateCommand _asyncPingCommand = null;
        DelegateCommand _asyncSetMDetectorModeCommand = null;
        DelegateCommand _asyncSetScheduleModeCommand = null;
        DelegateCommand<bool> _asyncSetIsEnabledOnServerCommand = null;
        DelegateCommand _asyncChangeGeneralParamCommand = null;
        DelegateCommand _asyncChangeConnectParamCommand = null;
        DelegateCommand _asyncChangeMotionDetectCommand = null;
        DelegateCommand _asyncChangePlateDetectCommand = null;
        DelegateCommand _asyncChangePlateRectCommand = null;
        DelegateCommand _asyncChangeParamCommand = null;

        DelegateCommand _сancelChangeParamCommand = null;
        DelegateCommand _сancelChangeGeneralParamCommand = null;
        DelegateCommand _cancelChangeConnectParamCommand = null;
        DelegateCommand _confirmRemoveCommand = null;

        DelegateCommand _showPlateRectEditorWindowCommand = null;
        /// <summary>
        /// The open plate-rectangle editor window, or null. It lets only one editor exist at a time
        /// and is reset to null by the window's Closed handler.
        /// </summary>
        Window _plateRectEditorWindow = null;
        DelegateCommand _closePlateRectEditorWindowCommand = null;
        #endregion

        #region Свойства
        public bool IsDeviceBase { get { return false; } }

        /// <summary>
        /// Created by the constructor through HelperFunc.RunInDispatcher, so the collection belongs
        /// to the UI dispatcher and is changed from there by AddLastPlate.
        /// </summary>
        public ObservableCollection<PlateItemVM> LastPlateList { get; private set; }

        /// <summary>
        /// кеширует добавленные номера, хранит не более 10 последних
        /// </summary>
        /// <param name="pltvm"></param>
        public void AddLastPlate(PlateItemVM pltvm)
        {
            // The newest plate goes to index 0 and the oldest falls off the end. For example, with
            // 10 entries, inserting gives 11, and the entry at index 10 is removed. As long as
            // only this method adds entries, the list stays at 10 or fewer.
            LastPlateList.Insert(0, pltvm);
            var cnt = LastPlateList.Count;
            if (cnt > 10)
            {
                LastPlateList.RemoveAt(cnt -1);
            }
            
        }

        public ClientCameraConfigVM ClientCameraConfigObj { get; protected set; }


        public int FrameOnPlateDetector
        {
            get { return _frameOnPlateDetector; }
            set
            {
                // Setting the same value again raises no PropertyChanged. PlateDetectEconomMode
                // below follows the same rule.
                if (_frameOnPlateDetector == value)
                {
                    return;
                }
                _frameOnPlateDetector = value;
                OnPropertyChanged("FrameOnPlateDetector");
            }
        }

        public IPR_PlateDetectEconomMode PlateDetectEconomMode
        {
            get { return _plateDetectEconomMode; }
            set
            {
                if (_plateDetectEconomMode == value)
                {
                    return;
                }
                _plateDetectEconomMode = value;
                OnPropertyChanged("PlateDetectEconomMode");
            }
        }

        public bool IsNotEqualProperties
        {
            get
            {
                var res = false;
                // Combines the flags of the general settings, including the constant-record flag
                // held by the base.
                res = _isDisplayNameNew || _isRecordModeNew || _isGroupStorageIDNew || _isConstantRecordEdited;
                // A changed schedule counts only while the committed RecordMode is SCHEDULE_MODE.
                // For example, with MOTION_MODE committed, editing ScheduleIDNew alone leaves this
                // false, but switching RecordModeNew to SCHEDULE_MODE sets _isRecordModeNew
                // anyway.
                if (RecordMode == IPR_DeviceRecordMode.SCHEDULE_MODE)
                {
                    res = res || _isScheduleIDNew;
                }
                return res;
            }
        }

        public bool IsNotEqualConnect
        {
            get
            {
                var res = false;
                // Combines the connection flags kept here with those kept by the base for
                // protocol, authentication mode, both RTSP strings and the second-stream switch.
                res = _isConnectStrNew || _isConnectModeNew || _isPortNew || _isRTSPPortEdited || _isProtocolSelectedEdited
                    || _isUseDefaultAuthEdited || _isRtsp1Edited || _isRtsp2Edited || _isIsEnabledSecondOnServerEdited;
                // Login and password edits count only when the pending setting says default
                // authentication will not be used. This matches ChangeConnectParam, which sends
                // the credentials only in that case.
                if (!NewIsUseDefaultAuth)
                {
                    res = res || _isLoginEdited;
                    res = res || _isPassEdited;
                }
                return res;
            }
        }

        protected void SetIsNotEqualParam()
        {           
            // Reads both aggregate getters, so each individual flag must already be updated before
            // this runs. Every setter in this class calls it last for that reason.
            _isNotEqualParam = IsNotEqualProperties || IsNotEqualConnect;
            OnPropertyChanged("IsNotEqualParam");
        }

        public bool IsNotEqualParam
        {
            get { return _isNotEqualParam; }
        }

        /// <summary>
        /// Runs after the base has accepted a new committed record mode; when the base returns
        /// false, nothing is recomputed. Comparing with RecordModeNew means that a server update
        /// equal to the user's pending edit clears the flag.
        /// </summary>
        protected override bool SetRecordMode(IPR_DeviceRecordMode value)
        {
            if (!base.SetRecordMode(value))
            {
                return false;
            }
            _isRecordModeNew = RecordMode != RecordModeNew;
            OnPropertyChanged("IsNotEqualProperties");
            SetIsNotEqualParam();
            return true;
        }

        public IPR_DeviceRecordMode RecordModeNew
        {
            get { return _recordModeNew; }
            set
            {
                if (_recordModeNew == value)
                {
                    return;
                }
                _recordModeNew = value;
                // The flag compares with the committed mode, not the previous pending value.
                // Setting RecordModeNew back to RecordMode therefore clears it.
                _isRecordModeNew = RecordMode != RecordModeNew;
                OnPropertyChanged("RecordModeNew");
                OnPropertyChanged("IsNotEqualProperties");
                SetIsNotEqualParam();
            }
        }
   
        /// <summary>
        /// Fixed at 1. Assignments are accepted and ignored.
        /// </summary>
        public double Weight
        {
            get { return 1; }
            set { }
        }

        protected override bool SetDisplayName(string value)
        {
            if (!base.SetDisplayName(value))
            {
                return false;
            }
            // Same pattern as SetRecordMode. A committed name equal to the pending name clears
            // _isDisplayNameNew.
            _isDisplayNameNew = DisplayName != DisplayNameNew;
            OnPropertyChanged("IsNotEqualProperties");
            SetIsNotEqualParam();
            return true;
        }

        public string DisplayNameNew
        {
            get { return _displayNameNew; }
            set
            {
                if (value == _displayNameNew)
                {
                    return;
                }
                _displayNameNew = value;
                _isDisplayNameNew = DisplayName != DisplayNameNew;
                OnPropertyChanged("DisplayNameNew");
                OnPropertyChanged("IsNotEqualProperties");
                SetIsNotEqualParam();
            }
        }

        protected override bool SetConnectStr(string value)
        {
            if (!base.SetConnectStr(value))
            {
                return false;
            }
            // Besides the change flag, this re-parses the committed string. ConnectStrNew also
            // parses its own value, so IsRTSPConnectStr and IsPortFromUrl follow whichever of the
            // two strings was set last.
            _isConnectStrNew = ConnectStr != ConnectStrNew;
            ParseConnectStr(ConnectStr);
            OnPropertyChanged("IsNotEqualConnect");
            SetIsNotEqualParam();
            return true;
        }

        public string ConnectStrNew
        {
            get { return _connectStrNew; }
            set
            {
                if (value == _connectStrNew)
                {
                    return;
                }
                // Trimming happens after the equality check. A value that differs only by
                // surrounding spaces passes the check and is then stored trimmed, so the change
                // flag compares trimmed text with ConnectStr.
                value = value.Trim();

                _connectStrNew = value;
                _isConnectStrNew = ConnectStr != ConnectStrNew;
                // Parses the pending string, so the connection editor shows RTSP and port state
                // for what the user is typing.
                ParseConnectStr(ConnectStrNew);

                OnPropertyChanged("ConnectStrNew");
                OnPropertyChanged("IsNotEqualConnect");
                SetIsNotEqualParam();
            }
        }

        protected override void ParseConnectStr(string str)
        {
            if (str == null)
            {
                return;
            }
            try
            {
                var url = new Uri(str, UriKind.RelativeOrAbsolute);
                if (url.IsAbsoluteUri)
                {
                    IsRTSPConnectStr = url.Scheme == "rtsp";
                    IsPortFromUrl = url.Port != -1;
                }
                else
                {
                    IsRTSPConnectStr = false;
                    IsPortFromUrl = false;
                }
            }
            catch (Exception e)
            {
                // A string that System.Uri rejects is only logged as a warning; both flags keep
                // their previous values.
                Log.Warn(e.Message);
            }
        }


        public IPR_ConnectionMode ConnectMode
        {
            // Reads and writes _deviceBase directly rather than going through a base Set method,
            // so the change flag and notifications are handled here.
            get { return _deviceBase.ConnectMode; }
            set
            {
                if (value == _deviceBase.ConnectMode)
                {
                    return;
                }
                _deviceBase.ConnectMode = value;
                // Recomputed against the pending mode, so a server value equal to the pending edit
                // clears the flag.
                _isConnectModeNew = ConnectMode != ConnectModeNew;
                OnPropertyChanged("ConnectMode");
                OnPropertyChanged("IsNotEqualConnect");
                SetIsNotEqualParam();
            }
        }

        public IPR_ConnectionMode ConnectModeNew
        {
            get { return _connectModeNew; }
            set
            {
                if (value == _connectModeNew)
                {
                    return;
                }
                _connectModeNew = value;
                _isConnectModeNew = ConnectMode != ConnectModeNew;
                OnPropertyChanged("ConnectModeNew");
                OnPropertyChanged("IsNotEqualConnect");
                SetIsNotEqualParam();
            }
        }

        protected override bool SetPort(int value)
        {
            if (!base.SetPort(value))
            {
                return false;
            }
            // Same pattern for the committed port. A server port equal to PortNew clears
            // _isPortNew.
            _isPortNew = Port != PortNew;
            OnPropertyChanged("IsNotEqualConnect");
            SetIsNotEqualParam();
            return true;
        }

        public int PortNew
        {
            get { return _portNew; }
            set
            {
                if (value == _portNew)
                {
                    return;
                }
                _portNew = value;
                // Compared with the committed Port, so typing the original value back clears the
                // flag.
                _isPortNew = Port != PortNew;

                OnPropertyChanged("PortNew");
                OnPropertyChanged("IsNotEqualConnect");
                SetIsNotEqualParam();
            }
        }

        protected override bool SetRTSPPort(int value)
        {
            if (!base.SetRTSPPort(value))
            {
                return false;
            }
            // Same pattern for the committed RTSP port, using the _isRTSPPortEdited flag.
            _isRTSPPortEdited = RTSPPort != RTSPPortNew;
            OnPropertyChanged("IsNotEqualConnect");
            SetIsNotEqualParam();
            return true;
        }

        public int RTSPPortNew
        {
            get { return _RTSPportNew; }
            set
            {
                if (value == _RTSPportNew)
                {
                    return;
                }
                _RTSPportNew = value;
                // Compared with the committed RTSPPort. Cancelling copies RTSPPort here and clears
                // the flag.
                _isRTSPPortEdited = RTSPPort != RTSPPortNew;

                OnPropertyChanged("RTSPPortNew");
                OnPropertyChanged("IsNotEqualConnect");
                SetIsNotEqualParam();
            }
        }

        protected override bool SetScheduleID(string value)
        {
            if (!base.SetScheduleID(value))
            {
                return false;
            }
            // A changed schedule id only affects IsNotEqualProperties while the committed mode is
            // SCHEDULE_MODE, but the flag is kept current regardless.
            _isScheduleIDNew = ScheduleID != ScheduleIDNew;
            OnPropertyChanged("IsNotEqualProperties");
            SetIsNotEqualParam();
            return true;
        }

        public string ScheduleIDNew
        {
            get { return _scheduleIDNew; }
            set
            {
                if (value == _scheduleIDNew)
                {
                    return;
                }
                _scheduleIDNew = value;
                // Looks up the schedule object immediately, so Schedule always matches the pending
                // id. The result is null when no schedule has that id.
                _schedule = Server.GetScheduleOnID(ScheduleIDNew);
                // A missing schedule is reported to the log and journal unless the device uses the
                // FILE protocol. The pending id is stored either way.
                if (_schedule == null && Protocol != IPR_ProtocolType.FILE)
                {
                    Log.Warn($"Не удалось найти расписание \"{ScheduleIDNew}\" на {Server.DisplayName} для {DisplayName}.");
                    this.JournalList.Warning($"Не удалось найти расписание \"{ScheduleIDNew}\" на {Server.DisplayName} для {DisplayName}.", true);
                }
                
                _isScheduleIDNew = ScheduleID != ScheduleIDNew;
                OnPropertyChanged("ScheduleIDNew");
                OnPropertyChanged("Schedule");
                OnPropertyChanged("IsNotEqualProperties");
                SetIsNotEqualParam();
            }
        }

        public ScheduleVM Schedule
        {
            get { return _schedule; }
            set
            {
                // Null is rejected with a warning and the pending id stays unchanged.
                if (value == null)
                {
                    Log.Warn($"Не удалось установить расписание на {DisplayName} value == null.");
                    return;
                }
                // Goes through ScheduleIDNew, which looks the schedule up again by id. _schedule
                // therefore becomes the server list's instance for that ID, and nothing changes if
                // the id equals the current pending id.
                ScheduleIDNew = value.ID;
                OnPropertyChanged("Schedule");
            }
        }

        protected override bool SetGroupStorageID(string value)
        {
            if (!base.SetGroupStorageID(value))
            {
                return false;
            }
            // Same pattern for the storage group. A server value equal to the pending group id
            // clears the flag.
            _isGroupStorageIDNew = GroupStorageID != GroupStorageIDNew;
            OnPropertyChanged("IsNotEqualProperties");
            SetIsNotEqualParam();
            return true;
        }

        public string GroupStorageIDNew
        {
            get { return _groupStorageIDNew; }
            set
            {
                if (value == _groupStorageIDNew)
                {
                    return;
                }
                _groupStorageIDNew = value;
                // Looks up the group immediately so GroupStorage matches the pending id. Unlike
                // the schedule, a missing group is reported for every protocol.
                _groupStorage = Server.GetGroupStorageByID(GroupStorageIDNew);
                if (_groupStorage == null)
                {
                    Log.Warn($"Не удалось найти архив \"{GroupStorageIDNew}\" на {Server.DisplayName} для {DisplayName}.");
                    this.JournalList.Warning($"Не удалось найти архив \"{GroupStorageIDNew}\" на {Server.DisplayName} для {DisplayName}.", IsEnabledOnServer);
                }
                    
                _isGroupStorageIDNew = GroupStorageID != GroupStorageIDNew;
                OnPropertyChanged("GroupStorageIDNew");
                OnPropertyChanged("GroupStorage");
                OnPropertyChanged("IsNotEqualProperties");
                SetIsNotEqualParam();
            }
        }

        public GroupStorageBaseVM GroupStorage
        {
            get { return _groupStorage; }
            set
            {
                if (value == null)
                {
                    Log.Warn($"Не удалось установить группу хранилищ на {DisplayName} value == null.");
                    return;
                }
                // Routed through GroupStorageIDNew, which looks the group up by ID; a null value
                // is rejected before that with a warning.
                GroupStorageIDNew = value.ID;
                OnPropertyChanged("GroupStorage");
            }
        }

        /// <summary>
        /// На клиенте включен вывод дополнительного потока
        /// </summary>
        public bool IsSecondStreamView
        {
            get { return _isSecondStreamView; }
            protected set
            {
                if (_isSecondStreamView == value)
                {
                    return;
                }
                // Only CreateElement sets this. It also raises IsShowPlateRect because that getter
                // hides the rectangle while the second stream is shown.
                _isSecondStreamView = value;
                OnPropertyChanged("IsSecondStreamView");
                OnPropertyChanged("IsShowPlateRect");
            }
        }


        public bool IsSecondStreamViewRequest
        {
            get { return _isSecondStreamViewRequest; }
            set
            {
                if (_isSecondStreamViewRequest == value)
                {
                    return;
                }

                _isSecondStreamViewRequest = value;
                // A rebuild is queued only when the request differs from what the player currently
                // shows and the translation is visible. Otherwise the value is just stored, and
                // the next ReCreateElementAndPlay picks it up.
                if (IsSecondStreamView != IsSecondStreamViewRequest && IsShowTranslation)
                {
                    SmartReCreateElementAndPlay();
                }
                OnPropertyChanged("IsSecondStreamViewRequest");
            }
        }

        public bool IsSecondStreamViewRequestForce
        {
            get { return _isSecondStreamViewRequestForce; }
            set
            {
                if (_isSecondStreamViewRequestForce == value)
                {
                    return;
                }
                _isSecondStreamViewRequestForce = value;
                // Same rule as the plain request. ReCreateElementAndPlay chooses the second stream
                // when either of the two requests is true.
                if (IsSecondStreamView != IsSecondStreamViewRequestForce && IsShowTranslation)
                {
                    SmartReCreateElementAndPlay();
                }
                OnPropertyChanged("IsSecondStreamViewRequestForce");
            }
        }

        public MediaArchivePlayerElement Element
        {
            get { return _element; }
            protected set
            {
                // No equality check, so every rebuild raises PropertyChanged for Element even when
                // bindings already point to a player.
                _element = value;
                OnPropertyChanged("Element");
            }
        }

        /// <summary>
        /// Filled by GetLiveMetadata2 and read by CheckSecondPhysicalSize. It stays null until the
        /// first successful fetch.
        /// </summary>
        protected List<IPR_GetMetadataResult> LiveMetadataList { get; private set; }

        public IPR_DeviceMotionDetectVM DeviceMotionDetectVM
        {
            get { return _deviceMotionDetectVM; }
            set
            {
                // Compared by reference. Assigning another instance with equal contents still
                // replaces the object and notifies.
                if (ReferenceEquals(value, _deviceMotionDetectVM))
                {
                    return;
                }
                _deviceMotionDetectVM = value;
                OnPropertyChanged("DeviceMotionDetectVM");
            }
        }

        public IPR_FilePropertiesVM FilePropertiesVM
        {
            get { return _filePropertiesVM; }
            set
            {
                if (ReferenceEquals(value, _filePropertiesVM))
                {
                    return;
                }
                _filePropertiesVM = value;
                OnPropertyChanged("FilePropertiesVM");
            }
        }

        public IPR_DevicePlateDetectVM DevicePlateDetectVM
        {
            get { return _devicePlateDetectVM; }
            set
            {
                if (ReferenceEquals(value, _devicePlateDetectVM))
                {
                    return;
                }
                _devicePlateDetectVM = value;
                OnPropertyChanged("DevicePlateDetectVM");
            }
        }

        public IPR_CamStateVM CamStateVM
        {
            get { return _camStateVM; }
            set
            {
                if (ReferenceEquals(value, _camStateVM))
                {
                    return;
                }
                _camStateVM = value;
                OnPropertyChanged("CamStateVM");
            }
        }


        public VisualBrush VbrushFill
        {
            get { return _vbrushFill; }
            protected set
            {

                // CreateElement replaces the brush on each rebuild with one showing the current
                // player stretched to fill.
                _vbrushFill = value;
                OnPropertyChanged("VbrushFill");
            }
        }

        /// <summary>
        /// Exposes the list itself, so callers can modify the same list the constructor filled.
        /// </summary>
        public List<IPR_DeviceRecordMode> RecordModesList
        {
            get { return _recordModesList; }
        }



        public ICommand SaveScreenshotCommand
        {
            get
            {
                if (_saveScreenshotCommand == null)
                {
                    _saveScreenshotCommand = new DelegateCommand(SaveScreenshot);
                }
                return _saveScreenshotCommand;
            }
        }

        protected void SaveScreenshot()
        {
            try
            {
                // The player's current time goes into the file name, formatted as
                // yyyy-MMM-dd_HH-mm-ss after the display name and an underscore. A null Element
                // throws here, and the catch below reports it.
                var dt = Element.CurrentDateTime;
                var filename = string.Format("{0}_{1:yyyy-MMM-dd_HH-mm-ss}", DisplayName, dt);
                var res = HelperFunc.SaveScreenshot(Element, Server.Main.ScreenshotPath, filename, Server.Main.IsScreenshotClipboard);
                // An empty string from HelperFunc.SaveScreenshot means nothing was saved, so
                // nothing is logged. Otherwise the result is reported as the saved snapshot.
                if (res != "")
                {
                    Log.Info($"Сохранен снимок {res}");
                    this.JournalList.Info($"Сохранен снимок {res}", true);
                }
            } catch (Exception e)
            {
                Log.Error(e.Message);
                this.JournalList.Error(e.Message, true);
            }
        }

        public ICommand RestartElementCommand
        {
            get
            {
                if (_restartElementCommand == null)
                {
                    _restartElementCommand = new DelegateCommand(RestartElement);
                }
                return _restartElementCommand;
            }
        }

        public void RestartElement()
        {
            // Перезапуск потока
            if (IsShowTranslation)
            {
                // Play rebuilds the player, so a restart replaces the element rather than resuming
                // it. When the translation is not shown, nothing happens.
                Play();
            }
        }


        public ICommand PlayCommand
        {
            get
            {
                if (_playCommand == null)
                {
                    _playCommand = new DelegateCommand(Play);
                }
                return _playCommand;
            }
        }



        public ICommand PauseCommand
        {
            get
            {
                if (_pauseCommand == null)
                {
                    _pauseCommand = new DelegateCommand(Pause);
                }
                return _pauseCommand;
            }
        }




        public ICommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                {
                    _stopCommand = new DelegateCommand(Stop);
                }
                return _stopCommand;
            }
        }



        public ICommand AsyncStartStopRecordCommand
        {
            get
            {
                if (_asyncStartStopRecordCommand == null)
                {
                    _asyncStartStopRecordCommand = new DelegateCommand(AsyncStartStopRecord);
                }
                return _asyncStartStopRecordCommand;
            }
        }

        public void AsyncStartStopRecord()
        {
            try
            {
                // The toggle follows IsConstantRecord as it is at the moment of the click.
                // StartRecord and StopRecord check the same flag again on the worker thread.
                if (IsConstantRecord)
                {
                    AsyncStopRecord();
                }
                else
                {
                    AsyncStartRecord();
                }
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public ICommand MuteUnmuteCommand
        {
            get
            {
                if (_muteUnmuteCommand == null)
                {
                    _muteUnmuteCommand = new DelegateCommand(MuteUnmute);
                }
                return _muteUnmuteCommand;
            }
        }

        public void MuteUnmute()
        {
            // Выключение/включение звука
            if (Element == null)
            {
                return;
            }
            if (!Element.HasAudio)
            {
                return;
            }
            // A nonzero volume is saved and set to 0; a zero volume is restored from the saved
            // value. For example, volume 0.6 becomes 0 and returns to 0.6 on the next call. A
            // player created with volume 0 is raised to lastMuteVolume, which starts at 1.
            if (Element.Volume != 0)
            {
                lastMuteVolume = Element.Volume;
                Element.Volume = 0;
            }
            else
            {
                Element.Volume = lastMuteVolume;
            }

        }


        public ICommand AsyncPingCommand
        {
            get
            {
                if (_asyncPingCommand == null)
                {
                    _asyncPingCommand = new DelegateCommand(AsyncPing);
                }
                return _asyncPingCommand;
            }
        }

        public void AsyncPing()
        {
            try
            {
                // Calls Ping on the calling thread. The catch here only sees exceptions that
                // escape Ping's own handlers.
                Ping();
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public void Ping()
        {
            try
            {
                // Marks the model busy for the round trip. The finally block clears the mark
                // whether the call succeeds or fails.
                IsNotBusyServer = false;
                BusyReason = "Ping";
                _ServerService.Execute(() => _ServerService.Ping());
            }
            catch (IPR_Exception ee)
            {
                Log.Warn(ee.Mymessage);
                this.JournalList.LevelLog(ee.Level, ee.Mymessage, true);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                this.JournalList.Error(e.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }


        public ICommand AsyncSetMDetectorModeCommand
        {
            get
            {
                if (_asyncSetMDetectorModeCommand == null)
                {
                    _asyncSetMDetectorModeCommand = new DelegateCommand(AsyncSetMDetectorMode);
                }
                return _asyncSetMDetectorModeCommand;
            }
        }

        public void AsyncSetMDetectorMode()
        {
            try
            {
                // The server call runs on a new thread, and this try only covers creating and
                // starting that thread. Errors from the call itself are handled inside
                // SetDeviceRecordMode.
                var thread = new Thread(() => SetDeviceRecordMode(IPR_DeviceRecordMode.MOTION_MODE));
                thread.Start();
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }


        public ICommand AsyncSetScheduleModeCommand
        {
            get
            {
                if (_asyncSetScheduleModeCommand == null)
                {
                    _asyncSetScheduleModeCommand = new DelegateCommand(AsyncSetScheduleMode);
                }
                return _asyncSetScheduleModeCommand;
            }
        }

        public void AsyncSetScheduleMode()
        {
            try
            {
                var thread = new Thread(() => SetDeviceRecordMode(IPR_DeviceRecordMode.SCHEDULE_MODE));
                thread.Start();

            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        void SetDeviceRecordMode(IPR_DeviceRecordMode mode)
        {
            try
            {
                // Skips the request when the committed mode already matches. Because the return
                // sits inside try, finally still runs and sets IsNotBusyServer to true.
                if (RecordMode == mode)
                {
                    return;
                }
                IsNotBusyServer = false;
                BusyReason = "Меняем режим записи камеры";
                // Sends a properties block that carries only Recordmode, so the server sees no
                // other property change.
                var devparam = new IPR_DeviceParam();
                var dprop = new IPR_DeviceProperties();
                devparam.Prop = dprop;
                devparam.Prop.Recordmode = mode;
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));
            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось установить режим {mode} на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось установить режим {mode} на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось установить режим {mode} на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось установить режим {mode} на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }


        public ICommand AsyncSetIsEnabledOnServerCommand
        {
            get
            {
                if (_asyncSetIsEnabledOnServerCommand == null)
                {
                    _asyncSetIsEnabledOnServerCommand = new DelegateCommand<bool>(AsyncSetIsEnabledOnServer);
                }
                return _asyncSetIsEnabledOnServerCommand;
            }
        }

        public void AsyncSetIsEnabledOnServer(bool isEnable)
        {
            try
            {
                // Same pattern as the other Async* methods: the worker thread does the call, and
                // this catch only sees thread start failures.
                var thread = new Thread(() => SetIsEnabledOnServerSend(isEnable));
                thread.Start();
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        void SetIsEnabledOnServerSend(bool isEnable)
        {
            try
            {
                IsNotBusyServer = false;
                if (isEnable)
                {
                    BusyReason = "Включаем устройство на сервере";
                }
                else
                {
                    BusyReason = "Выключаем устройство на сервере";
                }
                var devparam = new IPR_DeviceParam();
                var dprop = new IPR_DeviceProperties();
                devparam.Prop = dprop;
                // Enabling also sends the current IsEnabledSecondOnServer, so the second stream's
                // switch travels with the enable. Disabling sends only Isenabled = false.
                if (isEnable)
                {
                    devparam.Prop.Isenabled = true;
                    devparam.Prop.IsEnableSecond = IsEnabledSecondOnServer;
                }
                else
                {
                    devparam.Prop.Isenabled = false;
                }
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));
            } 
            catch (IPR_Exception ee)
            {
                if (isEnable)
                {
                    Log.Warn($"Не удалось включить {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось включить {DisplayName}. Server: {ee.Mymessage}", true);
                }
                else
                {
                    Log.Warn($"Не удалось выключить {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось выключить {DisplayName}. Server: {ee.Mymessage}", true);
                }
            }
            catch (Exception e)
            {
                if (isEnable)
                {
                    Log.Error($"Не удалось включить {DisplayName}. {e.Message}");
                    this.JournalList.Error($"Не удалось включить {DisplayName}. {e.Message}", true);
                }
                else
                {
                    Log.Error($"Не удалось выключить {DisplayName}. {e.Message}");
                    this.JournalList.Error($"Не удалось выключить {DisplayName}. {e.Message}", true);
                }
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Включает вывод изображения с первого потока, если IsEnabled == false, то изображение не выводится
        /// </summary>
        /// <param name="isEnabled">IsEnabled == false, то изображение не выводится</param>
        public void SetIsEnabledFisrtOnServer(bool isEnabled)
        {
            // Sets only the committed value; no pending copy exists for the first stream.
            IsEnabledFirstOnServer = isEnabled;
        }

        /// <summary>
        ///  Включает вывод изображения со второго потока, если IsEnabled == false, то изображение не выводится
        /// </summary>
        /// <param name="isEnabled">IsEnabled == false, то изображение не выводится</param>
        public void SetIsEnabledSecondOnServer(bool isEnabled)
        {
            // Sets committed and pending values together, so a value coming from the server does
            // not register as a pending user edit.
            IsEnabledSecondOnServer = NewIsEnabledSecondOnServer = isEnabled;
        }

        public void SetIsActiveFirstFromServer(bool isActiveF)
        {
            IsActiveFirst = isActiveF;
        }

        public void SetIsActiveSecondFromServer(bool isActiveS)
        {
            var saveIsActiveSecond = IsActiveSecond;
            IsActiveSecond = isActiveS;
            // Metadata is fetched only on a false-to-true transition. For example, false then true
            // calls GetLiveMetadata2 once, while true then true does not. The fetch runs
            // synchronously on the caller's thread.
            if (isActiveS && !saveIsActiveSecond)
            {
                GetLiveMetadata2();
            }
        }

        protected override void ActionOnChangeIsActive()
        {
            // Leaves plate-rectangle edit mode when the device becomes inactive; becoming active
            // does not re-enter it.
            if (DevicePlateDetectVM!= null && !IsActive)
            {
                DevicePlateDetectVM.IsEditRectMode = false;
            }
        }


        public ICommand AsyncStartRecordCommand
        {
            get
            {
                if (_asyncStartRecordCommand == null)
                {
                    _asyncStartRecordCommand = new DelegateCommand(AsyncStartRecord);
                }
                return _asyncStartRecordCommand;
            }
        }



        public ICommand AsyncStopRecordCommand
        {
            get
            {
                if (_asyncStopRecordCommand == null)
                {
                    _asyncStopRecordCommand = new DelegateCommand(AsyncStopRecord);
                }
                return _asyncStopRecordCommand;
            }
        }


        public ICommand AsyncChangeGeneralParamCommand
        {
            get
            {
                if (_asyncChangeGeneralParamCommand == null)
                {
                    _asyncChangeGeneralParamCommand = new DelegateCommand(AsyncChangeGeneralParam);
                }
                return _asyncChangeGeneralParamCommand;
            }
        }

        public void AsyncChangeGeneralParam()
        {
            try
            {
                // The worker thread runs ChangeGeneralParam; its errors are handled there, not in
                // this catch.
                var thread = new Thread(() => ChangeGeneralParam());
                thread.Start();

            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }
        public virtual void ChangeGeneralParam()
        {
            try
            {
                IsNotBusyServer = false;
                BusyReason = "Меняем основные параметры устройства";
                var devparam = new IPR_DeviceParam();
                var dprop = new IPR_DeviceProperties();

                // Only fields that differ from the committed values are set. The server then
                // receives just those fields inside the properties block.
                if (IsConstantRecord != NewIsConstantRecord)
                {
                    dprop.IsConstantRecord = NewIsConstantRecord;
                }
                if (RecordMode != RecordModeNew)
                {
                    dprop.Recordmode = RecordModeNew;
                }
                // The schedule id is sent whenever the pending mode is SCHEDULE_MODE, even when
                // neither mode nor id changed, so it always accompanies that mode.
                if (RecordModeNew == IPR_DeviceRecordMode.SCHEDULE_MODE)
                {
                    dprop.Schedule_id = ScheduleIDNew;
                }
                if (DisplayName != DisplayNameNew)
                {
                    dprop.Name = DisplayNameNew;
                }
                if (GroupStorageID != GroupStorageIDNew)
                {
                    dprop.Idgroupstorage = GroupStorageIDNew;
                }
                // The properties block is attached only when IsNotEqualProperties is true. If
                // neither it nor the file properties changed, ChangeParam is still called with an
                // empty IPR_DeviceParam.
                if (IsNotEqualProperties)
                {
                    devparam.Prop = dprop;
                }


                // File properties go in the same request, built by the file-properties view model,
                // when it reports a difference.
                if (FilePropertiesVM != null && FilePropertiesVM.IsNotEqual)
                {
                    devparam.FileProp = FilePropertiesVM.ToIPR();
                }
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));

            }
            catch (IPR_Exception ee)
            {
                // The CameraIsNotOnline error code gets a message about starting a recording. Any
                // other server error gets the generic settings message.
                if (ee.ErrorCode == IPR_ErrorCode.CameraIsNotOnline)
                {
                    Log.Warn($"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}", true);
                }
                else
                {
                    Log.Warn($"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}", true);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }


        public ICommand AsyncChangeConnectParamCommand
        {
            get
            {
                if (_asyncChangeConnectParamCommand == null)
                {
                    _asyncChangeConnectParamCommand = new DelegateCommand(AsyncChangeConnectParam);
                }
                return _asyncChangeConnectParamCommand;
            }
        }

        public void AsyncChangeConnectParam()
        {
            // The thread is started without a surrounding try; errors inside the call are handled
            // by ChangeConnectParam.
            var thread = new Thread(() => ChangeConnectParam());
            thread.Start();
        }
        public virtual void ChangeConnectParam()
        {
            try
            {
                IsNotBusyServer = false;
                BusyReason = "Меняем параметры подключения устройства";
                var devparam = new IPR_DeviceParam();
                var dprop = new IPR_DeviceProperties();

                // The properties block is always attached here with the pending second-stream
                // switch, whether or not IsNotEqualConnect is true.
                dprop.IsEnableSecond = NewIsEnabledSecondOnServer;
                var dconn = new IPR_DeviceConnect();

                devparam.Prop = dprop;
                // ONVIF and the default branch send ConnectStrNew as the connection string.
                // ABSTRACT sends NewRtsp1 in its place. All branches send the pending mode and
                // both pending RTSP strings.
                switch (Protocol)
                {
                    case IPR_ProtocolType.ONVIF:
                        {
                            dconn.Connectstr = ConnectStrNew;
                            dconn.Mode = ConnectModeNew;
                            dconn.Rtsp1 = NewRtsp1;
                            dconn.Rtsp2 = NewRtsp2;
                            break;
                        }

                    case IPR_ProtocolType.ABSTRACT:
                        {
                            dconn.Connectstr = NewRtsp1;
                            dconn.Mode = ConnectModeNew;
                            dconn.Rtsp1 = NewRtsp1;
                            dconn.Rtsp2 = NewRtsp2;
                            break;
                        }
                    default:
                        {
                            dconn.Connectstr = ConnectStrNew;
                            dconn.Mode = ConnectModeNew;
                            dconn.Rtsp1 = NewRtsp1;
                            dconn.Rtsp2 = NewRtsp2;
                            break;
                        }
                }
                // Credentials go out only when default authentication is off. Otherwise the server
                // receives just IsUseDefault = true.
                dconn.IsUseDefault = NewIsUseDefaultAuth;
                if (!dconn.IsUseDefault)
                {
                    dconn.Login = NewLogin;
                    dconn.Password = NewPass;
                }



                // The connection block is attached only when some connection flag is set. A
                // request whose only difference is the second-stream switch still reaches the
                // server through the properties block.
                if (IsNotEqualConnect)
                {
                    devparam.Conn = dconn;
                }
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));
            }
            catch (IPR_Exception ee)
            {
                if (ee.ErrorCode == IPR_ErrorCode.CameraIsNotOnline)
                {
                    Log.Warn($"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}", true);
                }
                else
                {
                    Log.Warn($"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}", true);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }


        public ICommand AsyncChangeMotionDetectCommand
        {
            get
            {
                if (_asyncChangeMotionDetectCommand == null)
                {
                    _asyncChangeMotionDetectCommand = new DelegateCommand(AsyncChangeMotionDetect);
                }
                return _asyncChangeMotionDetectCommand;
            }
        }
        public void AsyncChangeMotionDetect()
        {
            // Runs on a worker thread without a try here; ChangeMotionDetect handles its own
            // errors.
            var thread = new Thread(() => ChangeMotionDetect());
            thread.Start();
        }

        public virtual void ChangeMotionDetect()
        {
            try
            {
                // Returns before the busy flag is set when nothing changed. The finally block
                // still sets IsNotBusyServer to true.
                if (!DeviceMotionDetectVM.IsNotEqual)
                {
                    return;
                }
                IsNotBusyServer = false;
                BusyReason = "Меняем параметры детектора движения";
                var devparam = new IPR_DeviceParam();
                var dmotdetect = new IPR_DeviceMotionDetect();
                dmotdetect.Threshold = DeviceMotionDetectVM.NewThreshold;

                dmotdetect.Mode = DeviceMotionDetectVM.NewMode;
                // The mask is sent only to servers whose protocol number is 84 or higher. Older
                // servers receive the threshold and mode alone.
                if (Server.ProtocolVersion.Number >= 84)
                {
                    dmotdetect.MaskBinary = DeviceMotionDetectVM.NewMask.ToArray();
                }
                devparam.Motiondetect = dmotdetect;
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));

            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось изменить параметры детектора движения на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось изменить параметры детектора движения на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить параметры детектора движения на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить параметры детектора движения на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        public ICommand AsyncChangePlateDetectCommand
        {
            get
            {
                if (_asyncChangePlateDetectCommand == null)
                {
                    _asyncChangePlateDetectCommand = new DelegateCommand(AsyncChangePlateDetect);
                }
                return _asyncChangePlateDetectCommand;
            }
        }


        public void AsyncChangePlateDetect()
        {
            var thread = new Thread(() => ChangePlateDetect());
            thread.Start();
        }

        public virtual void ChangePlateDetect()
        {
            // The null check sits before try, so with no plate-detection model the busy flag is
            // never touched.
            if (DevicePlateDetectVM == null)
            {
                return;
            }
            try
            {
                // Nothing is sent when the plate-detection view model reports no difference.
                if (!DevicePlateDetectVM.IsNotEqual)
                {
                    return;
                }
                IsNotBusyServer = false;
                BusyReason = "Меняем параметры распознавания номера автомобиля";
                var devparam = new IPR_DeviceParam();
                // The plate-detection model converts all of its settings into the server type. The
                // rectangle-only request below uses ToIPROnlyRect instead.
                devparam.Platedetect = DevicePlateDetectVM.ToIPR();
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));


            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось изменить параметры распознавания номера автомобиля на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось изменить параметры распознавания номера автомобиля на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить параметры распознавания номера автомобиля на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить параметры распознавания номера автомобиля на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        public virtual void ChangeBoxNumber()
        {
            if (DevicePlateDetectVM == null)
            {
                return;
            }
            try
            {
                // Returns without a request when the pending box number equals the committed one.
                if (DevicePlateDetectVM.BoxNumber == DevicePlateDetectVM.NewBoxNumber)
                {
                    return;
                }
                IsNotBusyServer = false;
                BusyReason = "Меняем настройки бокса на камере";
                var devparam = new IPR_DeviceParam();
                // A fresh plate-detect block carries only BoxNumber, so no other plate setting is
                // sent with it.
                devparam.Platedetect = new IPR_DevicePlateDetect();
                devparam.Platedetect.BoxNumber = DevicePlateDetectVM.NewBoxNumber;
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));


            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось изменить настройки бокса на камере {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось изменить настройки бокса на камере {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить настройки бокса на камере {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить настройки бокса на камере {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }


        public ICommand AsyncChangePlateRectCommand
        {
            get
            {
                if (_asyncChangePlateRectCommand == null)
                {
                    _asyncChangePlateRectCommand = new DelegateCommand(AsyncChangePlateRect);
                }
                return _asyncChangePlateRectCommand;
            }
        }


        public void AsyncChangePlateRect()
        {
            var thread = new Thread(() => ChangePlateRect());
            thread.Start();
        }

        public virtual void ChangePlateRect()
        {
            if (DevicePlateDetectVM == null)
            {
                return;
            }
            try
            {
                // Uses the rectangle-specific difference flag, so changing other plate settings
                // does not trigger this request.
                if (!DevicePlateDetectVM.IsNotEqualRect)
                {
                    return;
                }
                IsNotBusyServer = false;
                BusyReason = "Меняем область распознавания номера автомобиля";
                var devparam = new IPR_DeviceParam();
                // Sends only the rectangle part of the plate settings, leaving the other plate
                // settings out of the request.
                devparam.Platedetect = DevicePlateDetectVM.ToIPROnlyRect();
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));


            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось изменить область распознавания номера автомобиля на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось изменить область распознавания номера автомобиля на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить область распознавания номера автомобиля на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить область распознавания номера автомобиля на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        public ICommand AsyncChangeParamCommand
        {
            get
            {
                if (_asyncChangeParamCommand == null)
                {
                    _asyncChangeParamCommand = new DelegateCommand(AsyncChangeParam);
                }
                return _asyncChangeParamCommand;
            }
        }

        public void AsyncChangeParam()
        {
            try
            {
                var thread = new Thread(() => ChangeParam());
                thread.Start();

            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public virtual void ChangeParam()
        {
            try
            {
                IsNotBusyServer = false;
                BusyReason = "Меняем параметры устройства";
                var devparam = new IPR_DeviceParam();
                var dprop = new IPR_DeviceProperties();

                // Same property handling as ChangeGeneralParam, including the schedule id sent
                // with SCHEDULE_MODE, but without file properties.
                if (IsConstantRecord != NewIsConstantRecord)
                {
                    dprop.IsConstantRecord = NewIsConstantRecord;
                }
                if (RecordMode != RecordModeNew)
                {
                    dprop.Recordmode = RecordModeNew;
                }
                if (RecordModeNew == IPR_DeviceRecordMode.SCHEDULE_MODE)
                {
                    dprop.Schedule_id = ScheduleIDNew;
                }
                if (DisplayName != DisplayNameNew)
                {
                    dprop.Name = DisplayNameNew;
                }
                if (GroupStorageID != GroupStorageIDNew)
                {
                    dprop.Idgroupstorage = GroupStorageIDNew;
                }
                if (IsNotEqualProperties)
                {
                    devparam.Prop = dprop;
                }

                var dconn = new IPR_DeviceConnect();
                // The connection string is sent when the string or either port differs. For
                // example, editing only PortNew still sends ConnectStrNew.
                if (ConnectStr != ConnectStrNew ||
                    Port != PortNew || RTSPPort != RTSPPortNew)
                {
                    dconn.Connectstr = ConnectStrNew;
                }
                // Unlike ChangeConnectParam, authentication fields are compared one by one, and
                // each is sent only when it differs, regardless of IsUseDefault.
                if (IsUseDefaultAuth != NewIsUseDefaultAuth)
                {
                    dconn.IsUseDefault = NewIsUseDefaultAuth;
                }
                if (Login != NewLogin)
                {
                    dconn.Login = NewLogin;
                }
                if (Pass != NewPass)
                {
                    dconn.Password = NewPass;
                }
                // Attached only when IsNotEqualConnect is true. Fields set above are dropped when,
                // say, only a login changed while default authentication is on.
                if (IsNotEqualConnect)
                {
                    devparam.Conn = dconn;
                }
                _ServerService.Execute(() => _ServerService.ChangeParam(ID, devparam));


            }
            catch (IPR_Exception ee)
            {
                if (ee.ErrorCode == IPR_ErrorCode.CameraIsNotOnline)
                {
                    Log.Warn($"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось запустить запись на {DisplayName}. Server: {ee.Mymessage}", true);
                }
                else
                {
                    Log.Warn($"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}");
                    this.JournalList.LevelLog(ee.Level, $"Не удалось изменить настройки на {DisplayName}. Server: {ee.Mymessage}", true);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось изменить настройки на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        public ICommand CancelChangeParamCommand
        {
            get
            {
                if (_сancelChangeParamCommand == null)
                {
                    _сancelChangeParamCommand = new DelegateCommand(CancelChangeParam);
                }
                return _сancelChangeParamCommand;
            }
        }
        public virtual void CancelChangeParam()
        {
            // Each assignment goes through a pending setter, which recomputes that setting's flag
            // against the committed value, so every flag ends false. The explicit notifications
            // after it refresh the aggregates once more.
            DisplayNameNew = DisplayName;
            ConnectStrNew = ConnectStr;
            ConnectModeNew = ConnectMode;
            PortNew = Port;
            RTSPPortNew = RTSPPort;
            NewIsUseDefaultAuth = IsUseDefaultAuth;
            NewLogin = Login;
            NewPass = Pass;
            NewProtocolSelected = ProtocolSelected;
            NewRtsp1 = Rtsp1;
            NewRtsp2 = Rtsp2;
            NewIsEnabledSecondOnServer = IsEnabledSecondOnServer;
            NewIsConstantRecord = IsConstantRecord;
            RecordModeNew = RecordMode;
            // ScheduleIDNew and GroupStorageIDNew also look up their objects again, and log a
            // warning if the committed ids are missing on the server.
            ScheduleIDNew = ScheduleID;
            GroupStorageIDNew = GroupStorageID;
            OnPropertyChanged("IsNotEqualProperties");
            OnPropertyChanged("IsNotEqualConnect");
            SetIsNotEqualParam();
        }

        public ICommand CancelChangeGeneralParamCommand
        {
            get
            {
                if (_сancelChangeGeneralParamCommand == null)
                {
                    _сancelChangeGeneralParamCommand = new DelegateCommand(CancelGeneralParam);
                }
                return _сancelChangeGeneralParamCommand;
            }
        }
        public virtual void CancelGeneralParam()
        {
            // Reverts only the general settings, leaving pending connection edits in place, and
            // lets the file properties cancel their own edits.
            DisplayNameNew = DisplayName;

            NewIsConstantRecord = IsConstantRecord;
            RecordModeNew = RecordMode;
            ScheduleIDNew = ScheduleID;
            GroupStorageIDNew = GroupStorageID;

            if (FilePropertiesVM != null)
            {
                FilePropertiesVM.СancelToCurrent();
            }


            OnPropertyChanged("IsNotEqualProperties");
            SetIsNotEqualParam();
        }

        public ICommand CancelChangeConnectParamCommand
        {
            get
            {
                if (_cancelChangeConnectParamCommand == null)
                {
                    _cancelChangeConnectParamCommand = new DelegateCommand(CancelChangeConnectParam);
                }
                return _cancelChangeConnectParamCommand;
            }
        }
        public virtual void CancelChangeConnectParam()
        {
            // Reverts only the connection settings; general settings and file properties keep
            // their pending edits.
            ConnectStrNew = ConnectStr;
            ConnectModeNew = ConnectMode;
            PortNew = Port;
            RTSPPortNew = RTSPPort;
            NewIsUseDefaultAuth = IsUseDefaultAuth;
            NewLogin = Login;
            NewPass = Pass;
            NewProtocolSelected = ProtocolSelected;
            NewRtsp1 = Rtsp1;
            NewRtsp2 = Rtsp2;
            NewIsEnabledSecondOnServer = IsEnabledSecondOnServer;
            OnPropertyChanged("IsNotEqualConnect");
            SetIsNotEqualParam();
        }

        public ICommand ConfirmRemoveCommand
        {
            get
            {
                if (_confirmRemoveCommand == null)
                {
                    _confirmRemoveCommand = new DelegateCommand(ConfirmRemove);
                }
                return _confirmRemoveCommand;
            }
        }

        public void ConfirmRemove()
        {
            // Shows a confirmation with a checkbox for also deleting recognized plates. Both
            // privilege arguments come from the current user's PLATE_RECOG_REMOVE right.
            var res = ConfirmCheckBoxWindow.Show($"Внимание камера {DisplayName} будет удалена вместе со всеми видео записями!", "Подтверждение",
               "Удалить распознанные автомобильные номера",
               Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_REMOVE,
               Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_REMOVE,
               true);
            // Any result other than OK leaves the camera untouched. On OK, the checkbox state
            // decides whether recognized numbers are removed as well.
            if (res.Result == MessageBoxResult.OK)
            {
                Server.AsyncRemoveDeviceOnServer(new IPR_RemoveDeviceParam { CamID = ID, IsRemoveRecognizedNumbers = res.IsChecked });
            }
        }

        public ICommand ShowPlateRectEditorWindowCommand
        {
            get
            {
                if (_showPlateRectEditorWindowCommand == null)
                {
                    _showPlateRectEditorWindowCommand = new DelegateCommand(ShowPlateRectEditorWindow);
                }
                return _showPlateRectEditorWindowCommand;
            }
        }

        protected void ShowPlateRectEditorWindow()
        {
            // A second request while the editor is open brings the existing window forward instead
            // of opening another one.
            if (_plateRectEditorWindow != null)
            {
                _plateRectEditorWindow.Activate();
                return;
            }
            _plateRectEditorWindow = new Window();
            _plateRectEditorWindow.Title = $"Настройка области распознавания (Выделите левой кнопкой мыши область)";
            try
            {
                // Icon loading failures are logged and the window opens without an icon.
                var uri = new Uri($"pack://application:,,,/Images/mst_Settings-02_20.png");
                _plateRectEditorWindow.Icon = BitmapFrame.Create(uri);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            var plateRectEditor = new PlateRectEditor();
            _plateRectEditorWindow.Content = plateRectEditor;
            // The editor binds to this view model, so it edits DevicePlateDetectVM directly.
            plateRectEditor.DataContext = this;
            _plateRectEditorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _plateRectEditorWindow.WindowState = WindowState.Maximized;
            _plateRectEditorWindow.WindowStyle = WindowStyle.SingleBorderWindow;
            _plateRectEditorWindow.ShowInTaskbar = true;


            // SourceInitialized fires once the window handle exists, which is the earliest point
            // at which the minimize button can be hidden.
            _plateRectEditorWindow.SourceInitialized += (sender, e) => { _plateRectEditorWindow.HideMinimizeButton(); };
            _plateRectEditorWindow.Closing += (sender, e) =>
            {
                var wnd = sender as Window;
                if (wnd != null)
                {
                    // Marks the window as closing through its Tag.
                    wnd.Tag = true;
                }
            };

            _plateRectEditorWindow.KeyDown += (sender, e) =>
            {
                var wnd = sender as Window;
                if (wnd == null)
                    return;
                // Escape closes the editor like the window's close button does.
                if (e.Key == Key.Escape)
                    wnd.Close();
            };
            _plateRectEditorWindow.Closed += ((sender, e) =>
            {
                // Clearing the field lets the next ShowPlateRectEditorWindow build a new window.
                // The current player's rendering is switched back on.
                _plateRectEditorWindow = null;
                if (Element != null)
                {
                   Element.IsRenderingEnabled = true;
                }

            });
            // Modal: the caller blocks until the editor closes.
            _plateRectEditorWindow.ShowDialog();           
        }

        public ICommand ClosePlateRectEditorWindowCommand
        {
            get
            {
                if (_closePlateRectEditorWindowCommand == null)
                {
                    _closePlateRectEditorWindowCommand = new DelegateCommand(ClosePlateRectEditorWindow);
                }
                return _closePlateRectEditorWindowCommand;
            }
        }

        protected void ClosePlateRectEditorWindow()
        {
            // Does nothing when no editor is open.
            if (_plateRectEditorWindow != null)
            {
                _plateRectEditorWindow.Close();
                return;
            }
        }

        #endregion

        protected override void CheckIsShowTranslation()
        {
            base.CheckIsShowTranslation();
            // Each time the base rechecks whether the translation is shown, the stream choice is
            // re-evaluated as well.
            CheckChangeSecondStream();
        }

        /// <summary>
        /// Определяет, нужно ли выводить дополнительный поток исходя из размеров отображения камеры в шаблонах
        /// </summary>
        public void CheckChangeSecondStream()
        {
            var isSecond = false;
            try
            {
                // The early return still runs finally, which sets the request to false. The device
                // editor therefore always uses the first stream.
                if (IsVisibleInDeviceEdit)
                {
                    isSecond = false;
                    return;
                }
                // Only views showing a grid template take part. If none does, isSecond stays
                // false.
                foreach (GeneralViewModel gvm in Server.Main.GeneralViewModelList)
                {
                    if (!gvm.IsShowGridTemplate)
                    {
                        continue;
                    }
                    // A view with a grid template but no local template items for this camera asks
                    // for the second stream.
                    if (LocalGridTemplates.Count == 0)
                    {
                        isSecond = true;
                        continue;
                    }
                    foreach (GridTemplateItemVM item in LocalGridTemplates)
                    {
                        // Any full-size item forces the first stream and ends the whole search.
                        if (item.IsFullSize)
                        {
                            isSecond = false;
                            return;
                        }
                        Rect rect;
                        // The size the item has in this view decides. The first size that needs
                        // the first stream ends the search, and smaller sizes keep checking
                        // further items.
                        if (item.PhysicalSizes.TryGetValue(gvm.ID, out rect))
                        {
                            isSecond = CheckSecondPhysicalSize(rect, item.KeepAspectRatio);
                            if (!isSecond)
                            {
                                return;
                            }
                            continue;
                        }
                        // An item with no recorded size for this view counts as small and asks for
                        // the second stream.
                        isSecond = true;
                    }
                }
            }
            finally
            {
                // The second stream is requested only when the server reports it active. For
                // example, isSecond true with IsActiveSecond false gives a request of false.
                if (isSecond && IsActiveSecond)
                {
                    IsSecondStreamViewRequest = isSecond;
                }
                else
                {
                    IsSecondStreamViewRequest = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the displayed rectangle is small enough for the second stream.
        /// </summary>
        protected bool CheckSecondPhysicalSize(Rect rect, bool keepAspectRatio)
        {
            var res = false;
            // A rectangle with zero width or height counts as small.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return true;
            }
            if (LiveMetadataList != null)
            {
                // Uses the metadata entry for channel 1.
                var meta = LiveMetadataList.FirstOrDefault(i => i.Channel == 1);
                if (meta != null)
                {
                    // Missing or small sizes are raised to at least 640 by 400. This changes the
                    // stored entry itself, so later checks see the raised values.
                    if (meta.Width < 640)
                    {
                        meta.Width = 640;
                    }
                    if (meta.Height < 400)
                    {
                        meta.Height = 400;
                    }
                    if (meta.Width != 0 && meta.Height != 0)
                    {
                        // Small means below the stream size plus one twentieth in either
                        // dimension. For a 1920 by 1080 stream the limits are 2016 and 1134, so
                        // 1900 by 1000 gives true and 2100 by 1200 gives false.
                        return rect.Width < meta.Width + meta.Width / 20 || rect.Height < meta.Height + meta.Height / 20;
                    }
                }
            }
            // Without usable metadata, the fixed limits of 800 by 500 apply. For example, 700 by
            // 600 gives true, and 900 by 600 gives false.
            if (rect.Width < 800 || rect.Height < 500)
            {
                res = true;
            }
            return res;
        }

        public DeviceVM(DeviceBase deviceBase, ClientCameraConfig clientcamconf, ServerClientVM server, PrideTo.IPRecord.IPRThrift.ThriftServiceManager serviceManager, bool isShowPlateRect) :
            base(deviceBase, server, serviceManager)
        {
            // Stores the rectangle visibility directly, without the property setter, so the server
            // is not notified during construction.
            _isShowPlateRect = isShowPlateRect;
            ClientCameraConfigObj = new ClientCameraConfigVM(clientcamconf, this);

            // The plate list is created on the UI dispatcher, so its change notifications belong
            // to that thread.
            HelperFunc.RunInDispatcher(() => {
                LastPlateList = new ObservableCollection<PlateItemVM>();
            }, DispatcherPriority.Input);

            CamStateVM = new IPR_CamStateVM(new IPR_CamState());
            _recordModesList = new List<IPR_DeviceRecordMode>();
            _recordModesList.Add(IPR_DeviceRecordMode.OFF_MODE);
            _recordModesList.Add(IPR_DeviceRecordMode.MOTION_MODE);
            _recordModesList.Add(IPR_DeviceRecordMode.SCHEDULE_MODE);
            // Starts the pending protocol equal to the committed one, so the protocol change flag
            // begins unset.
            NewProtocolSelected = ProtocolSelected;
        }

        protected override void OnDispose(bool disposing)
        {
            // The disposed flag makes a second call do nothing.
            if (!disposed)
            {
                // Если у нас есть плеер, то закрываем и освобождаем его ресурсы
              
                HelperFunc.RunInDispatcher(() => {
                    // The editor window belongs to the UI thread, so it is closed through the
                    // dispatcher.
                    if (_plateRectEditorWindow != null)
                    {
                        _plateRectEditorWindow.Close();
                    }
                }, DispatcherPriority.Input);
                if (DevicePlateDetectVM != null)
                {
                    // Removes the handler that LoadPlateFrom attached, so the main model stops
                    // receiving box-number events from this device.
                    DevicePlateDetectVM.BoxNumberEdited -= Server.Main.OnBoxNumberEdited;
                }
                foreach (var gvm in Server.Main.GeneralViewModelList)
                {
                    // Clears any archive viewer still pointing at this device.
                    if (gvm.ArchiveViewerVM.DeviceView == this)
                    {
                        gvm.ArchiveViewerVM.DeviceView = null;
                    }
                }
                if (_element != null)
                {
                    // Detaches the media-info handler before the player is disposed.
                    _element.MediaInfoChanged -= OnMediaInfoChange;
                    _element.MediaArchivePlayer.Dispose();
                }

                base.OnDispose(disposed);
                disposed = true;

            }

        }

        #region DShow.Net



        /// <summary>
        /// Создание визуального элемента драйвера усройства
        /// </summary>
        protected void CreateElement(bool issecondstream)
        {
            Element = new MediaArchivePlayerElement();
            // The video renderer is set between BeginInit and EndInit so the element starts with
            // the main model's renderer.
            _element.BeginInit();
            _element.VideoRenderer = Server.Main.VideoRenderer;
            _element.EndInit();
           

            // Without a server service, the player gets no filter parameters and
            // IsSecondStreamView keeps its old value.
            if (_ServerService != null)
            {
                // Live mode for this camera on the current session, with audio and video and two
                // buffered frames.
                var view_param = new TArchiveViewParam
                {
                    mode = EFilterMode.E_FMLIVE,
                    authid = _ServerService.SessionParam.AuthID.Str,
                    camid = ID,
                    host = _ServerService.SessionParam.ConnectStr,
                    port = _ServerService.SessionParam.Port,
                    IsOnlyVideo = false,
                    IsOnlyAudio = false,
                    BufferFrames = 2,
                    Archive_viewer_id = ""
                };
                view_param.IsSecondStream = issecondstream;
                _element.FilterParam = view_param;
                // This is the only place IsSecondStreamView changes, so it always reflects the
                // stream requested from the last built player.
                IsSecondStreamView = issecondstream;
            }
            Element.MediaInfoChanged += OnMediaInfoChange;
            // Carries the volume and motion overlay over from the player that CloseElement last
            // closed.
            Element.Volume = _saveVolume;
            Element.IsShowMotion = _saveIsShowMotion;
            // The brush lets other views show the same player as a stretched fill.
            VbrushFill = new VisualBrush();
            VbrushFill.Visual = _element;
            VbrushFill.Stretch = Stretch.Fill;
            // Applies the motion overlay rule for the current record settings to the new player.
            CheckEnableShowMotion();
            // The player follows the plate rectangle and its visibility through bindings, so later
            // edits reach it without code here.
            var bindingIntPlateRect = new System.Windows.Data.Binding("DevicePlateDetectVM.Rect") { Source = this };
            Element.SetBinding(MediaArchivePlayerElement.IntPlateRectProperty, bindingIntPlateRect);
            var bindingIsShowPlateRect = new System.Windows.Data.Binding("IsShowPlateRect") { Source = this };
            Element.SetBinding(MediaArchivePlayerElement.IsShowPlateRectProperty, bindingIsShowPlateRect);
        }

        

        /// <summary>
        /// Разрешено или запрещено отображения прямоугольника детектора номера автомобиля
        /// </summary>
        public bool IsShowPlateRect
        {
            // The rectangle is drawn only over the first stream, even when it is requested.
            get { return _isShowPlateRect && !IsSecondStreamView; }
            set
            {
                if (_isShowPlateRect == value)
                {
                    return;
                }
                _isShowPlateRect = value;
                OnPropertyChanged("IsShowPlateRect");
                // The server model is told which device has the rectangle switched on, whenever
                // the requested value changes.
                Server.SetDeviceWithShowedPlateRect(ID, value);
            }
        }

        /// <summary>
        /// Закрытия и освобождения визуального элемента драйвера устройства
        /// </summary>

        protected void CloseElement()
        {
            if (_element != null)
            {
                // Saves volume and motion overlay before closing, so CreateElement can restore
                // them on the next player.
                _saveVolume = Element.Volume;
                _saveIsShowMotion = Element.IsShowMotion;               
                _element.Close();
            }
        }

        public void GetLiveMetadata2()
        {
            // Servers with a protocol number below 81 are not asked, and LiveMetadataList keeps
            // its previous value.
            if (Server.ProtocolVersion.Number < 81)
            {
                return;
            }
            try
            {
                _ServerService.Execute(() => {
                    var param = new IPR_GetMetadataParam();
                    param.Camid = ID;
                    // The list is replaced as a whole, then the stream choice is re-evaluated with
                    // the new sizes.
                    LiveMetadataList = _ServerService.GetLiveMetadata2(param);
                });
                CheckChangeSecondStream();
            }
            catch (IPR_Exception ee)
            {
                Log.Warn(ee.Mymessage);                
            }
            catch (Exception e)
            {
                Log.Error(e.Message);                
            }
            finally
            {
                // Clears the busy flag on every path; this method does not set it.
                IsNotBusyServer = true;
            }
        }

        protected void ReCreateElementAndPlay()
        {
            try
            {
                // Reads the requests before rebuilding, then closes the old player, builds a new
                // one for that choice, and starts it.
                var save = (IsSecondStreamViewRequest || IsSecondStreamViewRequestForce);
                CloseElement();
                CreateElement(save);
                Element.Play();
                var current = (IsSecondStreamViewRequest || IsSecondStreamViewRequestForce);
                // If a request changed during the rebuild, the player is rebuilt again with the
                // newer choice. This repeats until the choice stays stable across one rebuild.
                if (save != current)
                {
                    ReCreateElementAndPlay();
                }
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        volatile bool _isSmartReCreateInProgress = false;

        protected void SmartReCreateElementAndPlay()
        {
            // Calls made while a rebuild is queued are dropped. The queued rebuild reads the
            // request flags when it runs, so it still uses the newest values.
            if (_isSmartReCreateInProgress)
            {
                return;
            }
            _isSmartReCreateInProgress = true;
            // The rebuild runs on the UI dispatcher, and the flag is cleared there once
            // ReCreateElementAndPlay returns.
            HelperFunc.RunInDispatcher(() => {
                ReCreateElementAndPlay();
                _isSmartReCreateInProgress = false;
            }, DispatcherPriority.Input);          

        }

        #endregion

        public void ChangeRender(VideoRendererType type)
        {
            if (Element == null)
            {
                return;
            }
            // Does nothing without a player. Otherwise the renderer is changed on the current
            // player, which is then restarted.
            Element.VideoRenderer = type;
            RestartElement();
        }

        public virtual void GetInitParamFromServer()
        {
            // Loads parameters first and then the camera state.
            GetParamFromServer();
            GetCamState();
        }

        public override void Play()
        {
            // Play always rebuilds the player rather than resuming the existing one.
            SmartReCreateElementAndPlay();
        }

        public override void Pause()
        {
            // Pause, Stop and Close act on the current player and do nothing when there is none.
            _element?.Pause();
        }

        public override void Stop()
        {
            _element?.Stop();
        }

        public override void Close()
        {
            _element?.Close();
        }

        public void StartRecord()
        {
            try
            {
                // Skips the request when constant recording is already on. The finally block still
                // clears the busy flag.
                if (IsConstantRecord)
                {
                    return;
                }
                IsNotBusyServer = false;
                
                BusyReason = "Включаем запись";
                _ServerService.Execute(() => _ServerService.StartRecord(ID));
            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Не удалось включить запись на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Не удалось включить запись на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось включить запись на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось включить запись на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        public void StopRecord()
        {
            try
            {
                // Skips the request when constant recording is already off.
                if (!IsConstantRecord)
                {
                    return;
                }
                IsNotBusyServer = false;
                
                BusyReason = "Останавливаем запись";
                _ServerService.Execute(() => _ServerService.StopRecord(ID));
            }
            catch (IPR_Exception ee)
            {
                Log.Warn($"Ошибка во время остановки записи на {DisplayName}. Server: {ee.Mymessage}");
                this.JournalList.LevelLog(ee.Level, $"Ошибка во время остановки записи на {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Ошибка во время остановки записи на {DisplayName}. {e.Message}");
                this.JournalList.Error($"Ошибка во время остановки записи на {DisplayName}. {e.Message}", true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        

        protected void CheckAndCreatePath(string path)
        {
            // Creates a missing directory. A failure is only logged, so callers must not assume
            // the path exists afterwards.
            if (!System.IO.Directory.Exists(path))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Log.Error($"Не удалось создать директорию {path}. " + e.Message);
                }
            }

        }
       

        public void AsyncStartRecord()
        {
            try
            {
                // StartRecord and StopRecord run on their own threads, and this catch only covers
                // thread start failures.
                var thread = new Thread(() => StartRecord());
                thread.Start();
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public void AsyncStopRecord()
        {
            try
            {
                var thread = new Thread(() => StopRecord());
                thread.Start();
            } catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        private void OnSelectedRTSPStreamidChange(object sender, EventArgs e)
        {
            // A change of the selected RTSP stream restarts playback through the rebuild path.
            Play();
        }

        #region Функции синхронизации с сервером данных
        public void LoadCamStateFrom(IPR_CamState camstate)
        {
            CamStateVM.LoadCamState(camstate);
        }

        public override void LoadPropFrom(IPR_DeviceProperties devprop)
        {
            if (devprop == null)
            {
                Log.Error("devprop == null");
                return;
            }
            if (devprop.__isset.name)
            {
                // The chained assignment runs right to left: the pending value is set first, then
                // the committed one, so both end equal and the change flag is recomputed.
                DisplayName = DisplayNameNew = devprop.Name;
            }
            // Recording-related fields are taken only from servers that report video recorder
            // capability.
            if (Server.Capabilities.IsVideoRecorder)
            {
                if (devprop.__isset.isConstantRecord)
                {
                    IsConstantRecord = NewIsConstantRecord = devprop.IsConstantRecord;
                }
                if (devprop.__isset.recordmode)
                {
                    RecordMode = RecordModeNew = devprop.Recordmode;
                }
                if (devprop.__isset.schedule_id)
                {
                    ScheduleID = ScheduleIDNew = devprop.Schedule_id;
                }
                // Before switching groups, the device is removed from its old group's member list.
                if (devprop.__isset.idgroupstorage)
                {
                    // перепроверяем связку камер и групп хранилища архивов
                    var groupstorage = Server.GetGroupStorageByID(GroupStorageID);
                    if (groupstorage != null)
                    {
                        // откидываем камеру из группы хранилища к котрой она принадлежала раньше
                        groupstorage.DeviceListInGroup.Remove(this);
                    }
                    // Assigning GroupStorageIDNew first refreshes _groupStorage by id, so
                    // GroupStorage below is the new group and the device joins its member list.
                    GroupStorageID = GroupStorageIDNew = devprop.Idgroupstorage;
                    if (GroupStorage != null)
                    {
                        GroupStorage.DeviceListInGroup.Add(this);
                    }
                }

            }
            
            // The enable and active fields apply on every server type, through the same setters
            // used for direct server updates.
            if (devprop.__isset.isenabled)
            {
                IsEnabledFirstOnServer = devprop.Isenabled;
            }
            if (devprop.__isset.isEnableSecond)
            {
                SetIsEnabledSecondOnServer(devprop.IsEnableSecond);
            }
            if (devprop.__isset.isactive)
            {
                SetIsActiveFirstFromServer(devprop.Isactive);
            }
            if (devprop.__isset.isActiveSecond)
            {
                SetIsActiveSecondFromServer(devprop.IsActiveSecond);
            }
            // The motion overlay is rechecked because the record mode or constant recording may
            // have changed.
            CheckEnableShowMotion();
        }

        protected void CheckEnableShowMotion()
        {
            if (Element == null)
                return;
            // Constant recording disables the overlay. MOTION_MODE and SCHEDULE_MODE enable it,
            // and any other mode disables it. Without a player, nothing happens.
            if (IsConstantRecord)
            {
                Element.ShowMotionDisableDispatcher();
            }
            else if (RecordMode == IPR_DeviceRecordMode.MOTION_MODE || RecordMode == IPR_DeviceRecordMode.SCHEDULE_MODE)
            {
                Element.ShowMotionEnableDispatcher();

            }
            else
            {
                Element.ShowMotionDisableDispatcher();
            }            
        }

        public override void LoadConnFrom(IPR_DeviceConnect devconn)
        {
            if (devconn == null)
            {
                Log.Error("devconn == null");
                return;
            }
            if (devconn.__isset.connectstr)
            {
                // As in LoadPropFrom, the pending value is written first and then the committed
                // one, so each connection flag ends cleared.
                ConnectStr = ConnectStrNew = devconn.Connectstr;
            }
            if (devconn.__isset.mode)
            {
                ConnectMode = ConnectModeNew = devconn.Mode;
            }
            if (devconn.__isset.isUseDefault)
            {
                IsUseDefaultAuth = NewIsUseDefaultAuth = devconn.IsUseDefault;
            }
            if (devconn.__isset.login)
            {
                Login = NewLogin = devconn.Login;
            }
            if (devconn.__isset.password)
            {
                Pass = NewPass = devconn.Password;
            }
            if (devconn.__isset.rtsp1)
            {
                Rtsp1 = NewRtsp1 = devconn.Rtsp1;
            }
            if (devconn.__isset.rtsp2)
            {
                Rtsp2 = NewRtsp2 = devconn.Rtsp2;
            }
        }

        public void LoadDetectFrom(IPR_DeviceMotionDetect devmot)
        {
            // Ignored on servers without video recorder capability.
            if (!Server.Capabilities.IsVideoRecorder)
            {
                return;
            }
            if (devmot == null)
            {
                Log.Error("devmot == null");
                return;
            }
            // The first load builds the view model from the whole server object and returns. Later
            // loads merge only the fields the server set.
            if (DeviceMotionDetectVM == null)
            {
                DeviceMotionDetectVM = new IPR_DeviceMotionDetectVM(devmot);
                return;
            }
            if (devmot.__isset.threshold)
            {
                DeviceMotionDetectVM.Threshold = DeviceMotionDetectVM.NewThreshold = devmot.Threshold;
            }
            if (devmot.__isset.mode)
            {
                DeviceMotionDetectVM.Mode = DeviceMotionDetectVM.NewMode = devmot.Mode;
            }
            if (devmot.__isset.maskBinary)
            {
                // The committed mask and the pending mask are separate copies, so edits to the
                // pending read-only view never touch the committed list.
                DeviceMotionDetectVM.Mask = devmot.MaskBinary.ToList();
                DeviceMotionDetectVM.NewMask = new System.Collections.ObjectModel.ReadOnlyCollection<Byte>(new List<Byte>(devmot.MaskBinary.ToList()));
            }
        }

        public void LoadPlateFrom(IPR_DevicePlateDetect devplate)
        {
            // Ignored on servers without plate reader capability.
            if (!Server.Capabilities.IsPlateReader)
            {
                return;
            }
            if (devplate == null)
            {
                Log.Error("devplate == null");
                return;
            }
            if (DevicePlateDetectVM == null)
            {
                DevicePlateDetectVM = new IPR_DevicePlateDetectVM(devplate, Server.Capabilities);
                // Box-number edits are forwarded to the main model. OnDispose removes this
                // handler.
                DevicePlateDetectVM.BoxNumberEdited += Server.Main.OnBoxNumberEdited;
                return;
            }
            DevicePlateDetectVM.Load(devplate);

        }

        public void LoadFilePropertiesFrom(IPR_FileProperties fileprop)
        {
            if (fileprop == null)
            {
                Log.Error("fileprop == null");
                return;
            }
            // The first load builds the view model; later loads update the existing instance.
            if (FilePropertiesVM == null)
            {
                FilePropertiesVM = new IPR_FilePropertiesVM(fileprop);
                return;
            }

            FilePropertiesVM.Load(fileprop);
        }

        public void LoadParamFrom(IPR_DeviceParam devparam)
        {
            if (devparam == null)
            {
                Log.Error("devparam == null");
                return;
            }
            // Loads only the sections the server marked as set, each through its own loader.
            if (devparam.__isset.prop)
            {
                LoadPropFrom(devparam.Prop);
            }
            if (devparam.__isset.conn)
            {
                LoadConnFrom(devparam.Conn);
            }
            if (devparam.__isset.motiondetect)
            {
                LoadDetectFrom(devparam.Motiondetect);
            }
            if (devparam.__isset.platedetect)
            {
                LoadPlateFrom(devparam.Platedetect);
            }
            if (devparam.__isset.fileProp)
            {
                LoadFilePropertiesFrom(devparam.FileProp);
            }
        }

        protected virtual void GetParamFromServer()
        {
            try
            {
                IPR_DeviceParam devparam = null;
                // The result is captured by the lambda. A null result is logged and nothing is
                // loaded.
                _ServerService.Execute(() => devparam = _ServerService.GetParam(ID));
                if (devparam == null)
                {
                    Log.Error($"{DisplayName} devparam == null");
                    return;
                }
                // Properties and connection are passed on without checking the set flags. Their
                // loaders log and return on null.
                LoadPropFrom(devparam.Prop);
                LoadConnFrom(devparam.Conn);
                if (devparam.__isset.motiondetect)
                {
                    LoadDetectFrom(devparam.Motiondetect);
                }
                if (devparam.__isset.platedetect)
                {
                    LoadPlateFrom(devparam.Platedetect);
                }
                if (devparam.__isset.fileProp)
                {
                    LoadFilePropertiesFrom(devparam.FileProp);
                }

            }
            catch (IPR_Exception ee)
            {
                // The server error level is mapped to an NLog level by its ordinal value, so
                // server and log levels share numbering.
                Log.LevelLog(LogLevel.FromOrdinal((int)ee.Level), $"Не удалось получить параметры устройства {DisplayName}. Server: {ee.Mymessage}"); 
                this.JournalList.LevelLog(ee.Level, $"Не удалось получить параметры устройства {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {                
                Log.Error($"Не удалось получить параметры устройства {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось получить параметры устройства {DisplayName}. {e.Message}", true);
            }
        }

        protected virtual void GetCamState()
        {
            try
            {
                // The state is read and loaded inside the same Execute call.
                _ServerService.Execute(() => LoadCamStateFrom(_ServerService.StatusDevice(ID)));
            }
            catch (IPR_Exception ee)
            {
                Log.LevelLog(LogLevel.FromOrdinal((int)ee.Level), $"Не удалось получить состояние устройства {DisplayName}. Server: {ee.Mymessage}"); 
                this.JournalList.LevelLog(ee.Level, $"Не удалось получить состояние устройства {DisplayName}. Server: {ee.Mymessage}", true);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось получить состояние устройства {DisplayName}. {e.Message}");
                this.JournalList.Error($"Не удалось получить состояние устройства {DisplayName}. {e.Message}", true);
            }
        }
        #endregion

        #region Synchronize PrideTo.IPRecord

        protected void OnMediaInfoChange(object sender, RoutedEventArgs e)
        {
            if (DevicePlateDetectVM == null)
                return;
            var el = Element;
            // Only while the first stream is shown is the plate model given the video width, so
            // rectangle coordinates refer to that stream's frame.
            if (el != null && DevicePlateDetectVM != null && el.MediaInfoVM != null && !IsSecondStreamView)
            {
                //если выводим первый поток 
                DevicePlateDetectVM.ElementVideoWidth = el.MediaInfoVM.Width;
            }
        }

        #endregion

        /// <summary>
        /// Volume restored by MuteUnmute when the current volume is 0. It starts at 1, so unmuting
        /// a player that started at volume 0 sets full volume.
        /// </summary>
        double lastMuteVolume=1;
    }
}
