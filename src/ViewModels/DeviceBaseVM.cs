/*
 * Wraps a DeviceBase model for WPF binding. Most properties read and write straight through to the
 * wrapped model and raise PropertyChanged only when the value really changes. Several connection
 * and record settings come as a current value plus a "New" value; either setter recomputes an
 * edited flag by comparing the two, then notifies IsNotEqualConnect or IsNotEqualProperties.
 * AddDevice, usually started on its own thread by AsyncAddDeviceCommand, marks the device busy and
 * builds a protocol-specific add request from these fields. It sends the request through the
 * Thrift session and feeds the reply back through LoadInfoFrom. Grid-template and edit-view
 * visibility decide IsShowTranslation, which calls the virtual Play or Close hooks that subclasses
 * fill in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading;
using WrapRecordCommand = PrideTo.IPRecord.Main.Commands.DelegateCommand;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.IPRThrift;
using IPRecordError = PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using NLog;
using System.Windows;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// The constructor rejects a null model or server, so every member can read _deviceBase and
    /// _server without a null check.
    /// </summary>
    public class DeviceBaseVM : ViewModelBase
    {
        /// <summary>
        /// Returns true for every instance; nothing in this class reads it.
        /// </summary>
        public bool IsDeviceBase { get { return true; } }
        public DeviceBase DeviceBase { get { return _deviceBase; } }

        // Server property
        public ServerClientVM Server { get { return _server; } }

        #region NewProperty ==========================================

        /// <summary>
        /// Raised by SetDisplayName with the new name, before the PropertyChanged notification for
        /// DisplayName.
        /// </summary>
        public event EventHandler<StringEventArgs> DisplayNameChanged;
        protected void OnDisplayNameChanged(StringEventArgs e)
        {
            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot leave a null delegate to invoke.
            EventHandler<StringEventArgs> handler = DisplayNameChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Only the colour is stored. Each read builds a fresh SolidColorBrush from _color, so any
        /// opacity or transform on a brush that is set here is not kept, and a brush with the same
        /// Color is ignored.
        /// </summary>
        public SolidColorBrush BrushColor
        {           
            get { return new SolidColorBrush(_color); }
            set 
            {
                if (value.Color == _color) return;

                _color = value.Color;
                OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>
        /// Set once in the constructor to ONVIF, RTSP and MULTI, in that order; DAHUA_TCP and NONE
        /// are not offered for selection.
        /// </summary>
        public List<IPRecordTypes.IPR_ProtocolType> ProtocolList { get; protected set; }
        public IPRecordTypes.IPR_ProtocolType Protocol
        {
            get { return _deviceBase.Protocol; }
            set
            {
                if (value == _deviceBase.Protocol) return;

                _deviceBase.Protocol = value;
                // IsChangeQualityEnabled depends on Protocol, so its notification is raised here
                // as well.
                OnPropertyChanged("Protocol");
                OnPropertyChanged("IsChangeQualityEnabled");
            }
        }      
        /// <summary>
        /// ProtocolSelected and NewProtocolSelected form a pair; a change to either half recomputes
        /// _isProtocolSelectedEdited.
        /// </summary>
        public IPRecordTypes.IPR_ProtocolType ProtocolSelected
        {
            get { return _protocolSelected; }
            set 
            {
                if (value == _protocolSelected) return;

                _protocolSelected = value;
                // Computed after the field is assigned, so the comparison uses the new value.
                // Example: NewProtocolSelected is NONE and this is set to RTSP, giving true.
                _isProtocolSelectedEdited = (ProtocolSelected != NewProtocolSelected);
                OnPropertyChanged("ProtocolSelected");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public IPRecordTypes.IPR_ProtocolType NewProtocolSelected
        { 
            get { return _newProtocolSelected; }
            set
            {
                if (_newProtocolSelected == value) return;

                _newProtocolSelected = value;
                _isProtocolSelectedEdited = (ProtocolSelected != NewProtocolSelected);
                OnPropertyChanged("NewProtocolSelected");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }

        /// <summary>
        /// True only for a DAHUA_TCP device that is active on at least one stream and enabled on
        /// the server for at least one.
        /// </summary>
        public bool IsChangeQualityEnabled{ get { return (Protocol == IPRecordTypes.IPR_ProtocolType.DAHUA_TCP) && IsActive && IsEnabledOnServer; }}

        public string DisplayName 
        { 
            get { return _deviceBase.DisplayName; }
            set { SetDisplayName(value); }
        }
        /// <summary>
        /// Returns whether the name changed, so overrides can run their own work only on a real
        /// change. The event goes out before PropertyChanged.
        /// </summary>
        protected virtual bool SetDisplayName(string value)
        {
            if (value == _deviceBase.DisplayName) return false;

            _deviceBase.DisplayName = value;
            OnDisplayNameChanged(new StringEventArgs(DisplayName));
            OnPropertyChanged("DisplayName");
            return true;
        }        
        /// <summary>
        /// Manufacturer, Model, Version and Firmware have protected setters and are filled from
        /// server data by LoadInfoFrom.
        /// </summary>
        public string Manufacturer 
        {
            get { return _deviceBase.Manufacturer; }
            protected set
            {
                if (value == _deviceBase.Manufacturer) return;

                _deviceBase.Manufacturer = value;
                OnPropertyChanged("Manufacturer");
            }
        }
        public string Model
        {
            get { return _deviceBase.Model; }
            protected set
            {
                if (value == _deviceBase.Model) return;

                _deviceBase.Model = value;
                OnPropertyChanged("Model");
            }
        }
        public string Version
        {
            get { return _deviceBase.Version; }
            protected set
            {
                if (value == _deviceBase.Version) return;

                _deviceBase.Version = value;
                OnPropertyChanged("Version");
            }
        }
        public string Firmware
        {
            get { return _deviceBase.Firmware; }
            protected set
            {
                if (value == _deviceBase.Firmware) return;

                _deviceBase.Firmware = value;
                OnPropertyChanged("Firmware");
            }
        }

        /// <summary>
        /// Login and NewLogin form a pair; either setter sets _isLoginEdited to whether they differ
        /// after the assignment.
        /// </summary>
        public string Login
        {
            get { return _deviceBase.Login; }
            set
            {
                if (value == _deviceBase.Login) return;

                _deviceBase.Login = value;
                _isLoginEdited = (Login != NewLogin); 
                OnPropertyChanged("Login");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public string NewLogin
        {
            get { return _newLogin; }
            set
            {
                if (_newLogin == value) return;

                _newLogin = value;
                _isLoginEdited = (Login != NewLogin);
                OnPropertyChanged("NewLogin");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public string Pass
        {
            get { return _deviceBase.Pass; }
            set
            {
                if (value == _deviceBase.Pass) return;

                _deviceBase.Pass = value;
                _isPassEdited = (Pass != NewPass);
                OnPropertyChanged("Pass");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public string NewPass
        {
            get { return _newPass; }
            set
            {
                if (_newPass == value) return;

                _newPass = value;
                _isPassEdited = (Pass != NewPass);
                OnPropertyChanged("NewPass");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        /// <summary>
        /// NewIsUseDefaultAuth starts as true. Example: the model holds true and the user sets
        /// NewIsUseDefaultAuth to false, so _isUseDefaultAuthEdited becomes true; setting it back
        /// to true clears the flag.
        /// </summary>
        public bool IsUseDefaultAuth
        { 
            get { return _deviceBase.IsUseDefaultAuth; }
            set
            {
                if (value == _deviceBase.IsUseDefaultAuth) return;

                _deviceBase.IsUseDefaultAuth = value;
                _isUseDefaultAuthEdited = !(IsUseDefaultAuth == NewIsUseDefaultAuth); 
                OnPropertyChanged("IsUseDefaultAuth");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public bool NewIsUseDefaultAuth
        { 
            get { return _newIsUseDefaultAuth; }
            set
            {
                if (_newIsUseDefaultAuth == value) return;

                _newIsUseDefaultAuth = value;
                _isUseDefaultAuthEdited = !(IsUseDefaultAuth == NewIsUseDefaultAuth); 
                OnPropertyChanged("NewIsUseDefaultAuth");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        /// <summary>
        /// Macadress and ID have protected setters and are filled by LoadInfoFrom from the server's
        /// reply.
        /// </summary>
        public string Macadress
        {
            get { return _deviceBase.Macadress; }
            protected set
            {
                if (value == _deviceBase.Macadress) return;

                _deviceBase.Macadress = value;
                OnPropertyChanged("Macadress");
            }

        }
        public string ID
        {
            get { return _deviceBase.ID; }
            protected set
            {
                if (value == _deviceBase.ID) return;

                _deviceBase.ID = value;
                OnPropertyChanged("ID");
            }

        }

        // for files
        public bool IsFileLoop
        {
            // AddDevice sends this flag only for the MULTI protocol.
            get { return _deviceBase.IsFileLoop; }
            set
            {
                if (value == _deviceBase.IsFileLoop) return;

                _deviceBase.IsFileLoop = value;
                OnPropertyChanged("IsFileLoop");
            }

        }

        public string ConnectStr
        {
            get { return _deviceBase.ConnectStr; }
            set { SetConnectStr(value); }
        }
        /// <summary>
        /// The value is compared with the stored string before it is trimmed. Example: stored "abc"
        /// and value "abc " differ, so the trimmed "abc" is stored again, ParseConnectStr runs, the
        /// notification is raised and true is returned.
        /// </summary>
        protected virtual bool SetConnectStr(string value)
        {
            if (value == _deviceBase.ConnectStr) return false;
            value = value.Trim();
            _deviceBase.ConnectStr = value;

            // Parsing runs on the stored, trimmed string, so the RTSP and port flags follow what
            // was actually saved.
            ParseConnectStr(ConnectStr);
            OnPropertyChanged("ConnectStr");
            return true;
        }
        public IPRecordTypes.IPR_ConnectionMode ConnectMode
        {
            get { return _deviceBase.ConnectMode; }
            set
            {
                if (value == _deviceBase.ConnectMode) return;

                _deviceBase.ConnectMode = value;
                OnPropertyChanged("ConnectMode");
            }
        }

        /// <summary>
        /// Sets the RTSP and explicit-port flags from the connection string. An absolute URI with
        /// scheme "rtsp" and an explicit port such as 554 sets both flags to true. A string that
        /// parses only as relative clears both. If Uri construction throws, the message is logged
        /// as a warning and both flags keep their previous values. A null string leaves them
        /// untouched.
        /// </summary>
        protected virtual void ParseConnectStr(string str)
        {
            if (null == str) return;
            
            try
            {
                Uri uri  = new Uri(str, UriKind.RelativeOrAbsolute);
                
                if (uri.IsAbsoluteUri)
                {
                    IsRTSPConnectStr = uri.Scheme == "rtsp";
                    IsPortFromUrl = uri.Port != -1;
                }
                else
                {
                    IsRTSPConnectStr = false;
                    IsPortFromUrl = false;
                }
            }
            catch(Exception ex)
            {
                Log.Warn(ex.Message);
            }

        }
        public bool IsRTSPConnectStr
        {
            get { return _isRTSPConnectStr; }
            set
            {
                if (value == _isRTSPConnectStr) return;

                _isRTSPConnectStr = value;
                OnPropertyChanged("IsRTSPConnectStr");
                // IsRTSPPortFromUrl is derived from this flag, so it is notified as well.
                OnPropertyChanged("IsRTSPPortFromUrl");

            }
        }
        public bool IsPortFromUrl
        {
            get { return _isPortFromUrl; }
            set
            {
                if (value == _isPortFromUrl) return;

                _isPortFromUrl = value;
                OnPropertyChanged("IsPortFromUrl");
                OnPropertyChanged("IsRTSPPortFromUrl");
            }
        }
        /// <summary>
        /// True only when the connection string is an absolute rtsp URI that carries its own port.
        /// Both input setters raise its notification.
        /// </summary>
        public bool IsRTSPPortFromUrl 
        {
            get { return IsRTSPConnectStr && IsPortFromUrl; } 
        }
        
        public int Port 
        {
            get { return _deviceBase.Port; }
            set { SetPort(value); }
        }
        /// <summary>
        /// Returns whether the port changed; overrides can use this to react only to real changes.
        /// SetRTSPPort follows the same rule.
        /// </summary>
        protected virtual bool SetPort(int value)
        {
            if (value == _deviceBase.Port) return false;

            _deviceBase.Port = value;
            OnPropertyChanged("Port");
            return true;
        }

        public int RTSPPort
        {
            get { return _deviceBase.RTSPPort; }
            set { SetRTSPPort(value); }
        }
        protected virtual bool SetRTSPPort(int value)
        {
            if (value == _deviceBase.RTSPPort) return false;

            _deviceBase.RTSPPort = value;
            OnPropertyChanged("RTSPPort");
            return true;
        }

        /// <summary>
        /// Rtsp1 maps to the model's RtspUrl and is paired with NewRtsp1 through _isRtsp1Edited.
        /// </summary>
        public string Rtsp1
        {
            get { return _deviceBase.RtspUrl; }
            set
            {
                if (value == _deviceBase.RtspUrl) return;

                _deviceBase.RtspUrl = value;
                _isRtsp1Edited = (Rtsp1 != NewRtsp1);
                OnPropertyChanged("Rtsp1");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public string NewRtsp1
        {
            get { return _newRtsp1; }
            set
            {
                if (_newRtsp1 == value) return;

                _newRtsp1 = value;
                _isRtsp1Edited = (Rtsp1 != NewRtsp1);
                OnPropertyChanged("NewRtsp1");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }

        /// <summary>
        /// No "New" counterpart exists for this value, but a change still notifies
        /// IsNotEqualConnect. AddDevice sends it as the second stream only for ONVIF.
        /// </summary>
        public string OnvifRtsp2
        {
            get { return _deviceBase.OnvifRtspUrl_2; }
            set
            {
                if (value == _deviceBase.OnvifRtspUrl_2) return;

                _deviceBase.OnvifRtspUrl_2 = value;
                OnPropertyChanged("OnvifRtsp2");
                OnPropertyChanged("IsNotEqualConnect");
            }

        }


        /// <summary>
        /// Rtsp2 maps to RtspUrl_2. AddDevice sends it as the second stream for RTSP and DAHUA_TCP.
        /// </summary>
        public string Rtsp2
        {
            get { return _deviceBase.RtspUrl_2; }
            set
            {
                if (value == _deviceBase.RtspUrl_2) return;

                _deviceBase.RtspUrl_2 = value;
                _isRtsp2Edited = (Rtsp2 != NewRtsp2);
                OnPropertyChanged("Rtsp2");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public string NewRtsp2
        {
            get { return _newRtsp2; }
            set
            {
                if (_newRtsp2 == value) return;

                _newRtsp2 = value;
                _isRtsp2Edited = (Rtsp2 != NewRtsp2);
                OnPropertyChanged("NewRtsp2");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }

        /// <summary>
        /// AddDevice sets this to false before contacting the server and to true only after the add
        /// call returns without an exception.
        /// </summary>
        public bool IsFound 
        {
            get { return _deviceBase.IsFound; }
            protected set
            {
                if (value == _deviceBase.IsFound) return;

                _deviceBase.IsFound = value;
                OnPropertyChanged("IsFound");
            }
        }
        
        /// <summary>
        /// True when either stream is enabled on the server. Both stream setters raise its
        /// notification.
        /// </summary>
        public bool IsEnabledOnServer { get { return this.IsEnabledFirstOnServer || this.IsEnabledSecondOnServer; } }
        public bool IsEnabledFirstOnServer
        {
            get { return _deviceBase.IsEnabledFirstOnServer; }
            // Protected, so outside code cannot set the first stream's flag; LoadPropFrom fills it
            // from the server's isenabled field.
            protected set
            {
                if (value == _deviceBase.IsEnabledFirstOnServer) return;

                _deviceBase.IsEnabledFirstOnServer = value;
                OnPropertyChanged("IsEnabledFirstOnServer");
                OnPropertyChanged("IsEnabledOnServer");
            }
        }
        public bool IsEnabledSecondOnServer 
        {
            get { return _deviceBase.IsEnabledSecondOnServer; }
            // Unlike the first-stream flag, this setter is public and paired with
            // NewIsEnabledSecondOnServer through _isIsEnabledSecondOnServerEdited.
            set
            {
                if (value == _deviceBase.IsEnabledSecondOnServer) return;

                _deviceBase.IsEnabledSecondOnServer = value;
                _isIsEnabledSecondOnServerEdited = (IsEnabledSecondOnServer != NewIsEnabledSecondOnServer); 
                OnPropertyChanged("IsEnabledSecondOnServer");
                OnPropertyChanged("IsEnabledOnServer");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }
        public bool NewIsEnabledSecondOnServer
        {
            get { return _newIsEnabledSecondOnServer; }
            set
            {
                if (_newIsEnabledSecondOnServer == value) return;

                _newIsEnabledSecondOnServer = value;
                _isIsEnabledSecondOnServerEdited = (IsEnabledSecondOnServer != NewIsEnabledSecondOnServer); 
                OnPropertyChanged("NewIsEnabledSecondOnServer");
                OnPropertyChanged("IsNotEqualConnect");
            }
        }

        /// <summary>
        /// True when either stream is active. Both stream setters raise its notification.
        /// </summary>
        public bool IsActive { get { return IsActiveFirst || IsActiveSecond; } }
        public bool IsActiveFirst 
        {
            get { return _deviceBase.IsActiveFirst; }
            protected set
            {
                if (value == _deviceBase.IsActiveFirst) return;

                _deviceBase.IsActiveFirst = value;

                // The hook runs after the model is updated and before the notifications, so an
                // override already sees the new value.
                ActionOnChangeIsActive();
                OnPropertyChanged("IsActiveFirst");
                OnPropertyChanged("IsActive");
            }
        }
        public bool IsActiveSecond
        {
            get { return _deviceBase.IsActiveSecond; }
            protected set
            {
                if (value == _deviceBase.IsActiveSecond) return;

                _deviceBase.IsActiveSecond = value;
                ActionOnChangeIsActive();
                OnPropertyChanged("IsActiveSecond");
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Called on every change of either active flag; the base version does nothing.
        /// </summary>
        protected virtual void ActionOnChangeIsActive(){ }

       
        /// <summary>
        /// The backing field starts as false, and the constructor sets it to true. Setting it to
        /// true also clears BusyReason to an empty string, so a finished operation does not leave a
        /// stale reason showing.
        /// </summary>
        public bool IsNotBusyServer 
        {
            get { return _isNotBusyServer; }
            protected set
            {
                if (value == _isNotBusyServer) return;

                _isNotBusyServer = value;
                if (value)
                {
                    BusyReason = "";
                }

                OnPropertyChanged("IsNotBusyServer");
            }
        }

        // Reasonn of busy Device in server
        public string BusyReason 
        {
            get { return _busyReason;  }
            set
            {
                // AddDevice fills this with a message that includes the connection string while
                // the add request runs.
                if (value == _busyReason) return;
                
                _busyReason = value;
                OnPropertyChanged("BusyReason");
            }                    
        }

        /// <summary>
        /// Returns whether the mode changed, so an override can skip extra work on an unchanged
        /// value.
        /// </summary>
        protected virtual bool SetRecordMode(IPRecordTypes.IPR_DeviceRecordMode value)
        {
            if (value == _deviceBase.RecordMode) return false;

            _deviceBase.RecordMode = value;
            OnPropertyChanged("RecordMode");
            return true;
        }

        /// <summary>
        /// IsConstantRecord and NewIsConstantRecord form a pair that notifies IsNotEqualProperties
        /// rather than IsNotEqualConnect.
        /// </summary>
        public bool IsConstantRecord
        { 
            get { return _deviceBase.IsConstantRecord; }
            set
            {
                if (value == _deviceBase.IsConstantRecord) return;

                _deviceBase.IsConstantRecord = value;
                _isConstantRecordEdited = (IsConstantRecord != NewIsConstantRecord);

                OnPropertyChanged("IsConstantRecord");
                OnPropertyChanged("IsNotEqualProperties");
            }
        }

        bool _newIsConstantRecord;
        public bool NewIsConstantRecord
        { 
            get { return _newIsConstantRecord; }
            set
            {
                if (_newIsConstantRecord == value) return;

                _newIsConstantRecord = value;
                _isConstantRecordEdited = (IsConstantRecord != NewIsConstantRecord);
                OnPropertyChanged("NewIsConstantRecord");
                OnPropertyChanged("IsNotEqualProperties");
            }
        }

        public IPRecordTypes.IPR_DeviceRecordMode RecordMode 
        { 
            get { return _deviceBase.RecordMode; }
            set 
            {
                SetRecordMode(value);
            }
        }

        /// <summary>
        /// A change also raises a notification for "Schedule", so bindings on that name refresh
        /// together with the id.
        /// </summary>
        protected virtual bool SetScheduleID(string value)
        {
            if (value == _deviceBase.ScheduleID) return false;

            _deviceBase.ScheduleID = value;
            OnPropertyChanged("ScheduleID");
            OnPropertyChanged("Schedule");
            return true;
        }

        public virtual string ScheduleID
        {
            get { return _deviceBase.ScheduleID; }
            set { SetScheduleID(value); }
        }

        /// <summary>
        /// A change also raises a notification for "GroupStorage", so bindings on that name refresh
        /// together with the id.
        /// </summary>
        protected virtual bool SetGroupStorageID(string value)
        {
            if (value == _deviceBase.GroupStorageID) return false;

            _deviceBase.GroupStorageID = value;
            OnPropertyChanged("GroupStorageID");
            OnPropertyChanged("GroupStorage");
            return true;
        }
        public virtual string GroupStorageID
        {
            get { return _deviceBase.GroupStorageID; }
            set { SetGroupStorageID(value); }
        }
        
        public int Priority
        {
            get { return _deviceBase.Priority; }
            set
            {
                if (value == _deviceBase.Priority) return;

                _deviceBase.Priority = value;
                OnPropertyChanged("Priority");
            }
        }
        
        // Count of LocalGridTemplate - if > 0 then is show in CommonGridTemplateList        
        int _isVisibleInGridTemplateCount = 0;

        // Local pages for out devices
        public List<GridTemplateItemVM> LocalGridTemplates { get; }
        /// <summary>
        /// LocalGridTemplates is a plain List, so the change is announced as a property
        /// notification on the list's name. Duplicates are allowed, and Remove takes out only the
        /// first match while notifying even when nothing was removed.
        /// </summary>
        public void AddLocalGridTemplate(GridTemplateItemVM gtvm)
        {
            LocalGridTemplates.Add(gtvm);
            OnPropertyChanged("LocalGridTemplates");
        }
        public void RemoveLocalGridTemplate(GridTemplateItemVM gtvm)
        {
            LocalGridTemplates.Remove(gtvm);
            OnPropertyChanged("LocalGridTemplates");
        }
        public void ClearLocalGridTemplates()
        {
            LocalGridTemplates.Clear();
            OnPropertyChanged("LocalGridTemplates");
        }

        // IsVisibleInGridTemplateCount
        public int IsVisibleInGridTemplateCount
        {
            get { return _isVisibleInGridTemplateCount; }
            set
            {
                // Negative counts are rejected with a warning, and the stored count stays
                // unchanged.
                if (value < 0)
                { 
                    Log.Warn("IsVisibleInGridTemplateCount value < 0 return");
                    return; 
                }

                if (value == _isVisibleInGridTemplateCount) return;

                // Dropping to zero clears the local grid templates before the count is stored.
                if (value == 0)
                {
                    ClearLocalGridTemplates();
                }

                // Visibility is recomputed only when the count crosses zero. Example: 0→1 turns
                // translation on, 1→2 only notifies the count, and 2→0 clears the templates and
                // turns translation off.
                bool isChange = (value == 0) || (_isVisibleInGridTemplateCount == 0);
                
                _isVisibleInGridTemplateCount = value;

                if (isChange)
                {
                    CheckIsShowTranslation();
                    OnPropertyChanged("IsVisibleInGridTemplate");
                }

                OnPropertyChanged("IsVisibleInGridTemplateCount");
            }
        }
        
        // IsVisibleInGridTemplate
        public bool IsVisibleInGridTemplate { get { return _isVisibleInGridTemplateCount > 0; } }


        bool _isVisibleInDeviceEdit;
        /// <summary>
        /// The second input to CheckIsShowTranslation; a change here re-evaluates it at once.
        /// </summary>
        public bool IsVisibleInDeviceEdit
        {
            get { return _isVisibleInDeviceEdit; }
            set
            {
                if (value == _isVisibleInDeviceEdit) return;

                _isVisibleInDeviceEdit = value;
                CheckIsShowTranslation();
                OnPropertyChanged("IsVisibleInDeviceEdit");
            }
        }
        /// <summary>
        /// Translation is shown when the device is visible in any grid template or in the device
        /// edit view.
        /// </summary>
        protected virtual void CheckIsShowTranslation()
        {
            this.IsShowTranslation = IsVisibleInGridTemplate || IsVisibleInDeviceEdit;
        }

        // IsShowTranslation
        bool _isShowTranslation;
        public bool IsShowTranslation
        {
            get { return _isShowTranslation; }
            set
            {
                // Play or Close runs only on a real change, so repeated equal values never restart
                // or close the stream twice.
                if (value == _isShowTranslation) return;
                _isShowTranslation = value;

                // Both hooks are empty in this class. Subclasses supply the actual start and stop
                // behaviour, and it runs before the notification is raised.
                if (_isShowTranslation)
                {
                    Play();
                }
                else
                {
                    Close();
                }

                OnPropertyChanged("IsShowTranslation");
            }
        }
        #endregion =======================================================

        #region ICommand

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        WrapRecordCommand _asyncAddDeviceCommand;
        public ICommand AsyncAddDeviceCommand
        {
            get
            {
                if (_asyncAddDeviceCommand == null)
                {
                    _asyncAddDeviceCommand = new WrapRecordCommand(AsyncAddDevice);
                }

                return _asyncAddDeviceCommand;
            }
        }
        /// <summary>
        /// Each call starts a new foreground thread. AddDevice handles its own exceptions, so this
        /// catch only sees failures to create or start the thread. Property changes made by
        /// AddDevice are raised on that worker thread.
        /// </summary>
        public void AsyncAddDevice()
        {
            try
            {
                Thread thDevice = new Thread(()=>{
                    AddDevice();
                });
                thDevice.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        public void AddDevice()
        {
            // The device is marked not found and busy before the server is contacted, so the view
            // can block input until the finally block sets IsNotBusyServer back to true.
            this.IsFound = false;
            this.IsNotBusyServer = false;
            this.BusyReason = "Добавление устройства по адресу " + ConnectStr;
            try
            {
                // The request is built and sent inside the session's Execute call. When no service
                // manager was given to the constructor, _ServerService is null, and the resulting
                // exception is caught below and logged as an add failure.
                _ServerService.Execute(() =>
                {
                    IPRecordTypes.IPR_AddDeviceParam param = new IPRecordTypes.IPR_AddDeviceParam();
                    param.Protocol = this.ProtocolSelected;
                    // Each protocol fills a different set of connection fields. For any other
                    // value, including NONE, Devconn is left unset and the request carries only
                    // the protocol.
                    switch (this.ProtocolSelected)
                    {
                        case IPRecordTypes.IPR_ProtocolType.MULTI:
                            {
                                param.Devconn = new IPRecordTypes.IPR_DeviceConnect
                                {
                                    Connectstr = this.ConnectStr,
                                };

                                param.IsFileLoop = this.IsFileLoop;
                            }
                            break;
                        case IPRecordTypes.IPR_ProtocolType.RTSP:
                            {
                                // For RTSP the first stream URL is the connection string itself,
                                // not the Rtsp1 property.
                                param.Devconn = new IPRecordTypes.IPR_DeviceConnect
                                {
                                    Connectstr = this.ConnectStr,
                                    Rtsp1 = this.ConnectStr,
                                    Rtsp2 = this.Rtsp2,
                                    Mode = this.ConnectMode
                                };
                            }
                            break;
                        case IPRecordTypes.IPR_ProtocolType.DAHUA_TCP:
                            {
                                param.Devconn = new IPRecordTypes.IPR_DeviceConnect
                                {
                                    Connectstr = this.ConnectStr,
                                    IsUseDefault = this.IsUseDefaultAuth,
                                    Rtsp1 = this.Rtsp1,
                                    Rtsp2 = this.Rtsp2
                                };
                                // Login and password are sent only when default authentication is
                                // off.
                                if (!this.IsUseDefaultAuth)
                                {
                                    param.Devconn.Login = this.Login;
                                    param.Devconn.Password = this.Pass;
                                }
                            }
                            break;
                        case IPRecordTypes.IPR_ProtocolType.ONVIF:
                            {
                                // ONVIF always sends the credentials with IsUseDefault false, and
                                // it takes its second stream from OnvifRtsp2.
                                param.Devconn = new IPRecordTypes.IPR_DeviceConnect
                                {
                                    Connectstr = this.ConnectStr,
                                    IsUseDefault = false,
                                    Rtsp1 = this.Rtsp1,
                                    Rtsp2 = this.OnvifRtsp2,
                                    Mode = this.ConnectMode,
                                    Login = this.Login,
                                    Password = this.Pass
                                };
                            }
                            break;
                        default:
                            break;
                    }

                    IPRecordTypes.IPR_DeviceInfo devinfo = _ServerService.AddDevice(param);
                    // LoadInfoFrom also resets ProtocolSelected from the protocol the server
                    // reports. Example: a reply of DAHUA_TCP leaves ProtocolSelected as NONE.
                    this.LoadInfoFrom(devinfo);
                });

                this.IsFound = true;

                Log.Info("Добавлено устройство по адресу " + this.ConnectStr + " " + this.ID.ToString());
                this.JournalList.Info("Добавлено устройство по адресу " + this.ConnectStr, true);

            }
            catch (IPRecordError.IPR_Exception ex)
            {
                this.IsFound = false;
                // The server's level number is used directly as the NLog ordinal. Example: a level
                // of 4 logs as Error.
                Log.LevelLog(LogLevel.FromOrdinal((int)ex.Level), "Ошибка добавления устройства " + this.ConnectStr + ". Server: " + ex.Mymessage);

                this.JournalList.LevelLog(ex.Level, "Ошибка добавления устройства " + this.ConnectStr + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                // Any other failure, including one from a null session, is logged as an error in
                // both the log and the journal.
                this.IsFound = false;
                Log.Error("Ошибка добавления устройства " + this.ConnectStr + ". " + ex.Message);

                this.JournalList.Error("Ошибка добавления устройства " + this.ConnectStr + ". " + ex.Message, true);
            }
            finally
            {
                // на этом месте возвращаем доступность интерфейса
                this.IsNotBusyServer = true;
                
            }
        }
        #endregion

        #region Load info, prop from info,prop. Create records element. Play, Pause, Stop. Close
        
        /// <summary>
        /// Maps the device's protocol to one of the selectable values. DAHUA_TCP maps to NONE
        /// because the selection list does not contain it. Any value not listed falls back to ONVIF
        /// with a warning.
        /// </summary>
        protected IPRecordTypes.IPR_ProtocolType GetFilterProtocolSelected(IPRecordTypes.IPR_ProtocolType protocol)
        {
            switch (protocol)
            {
                case IPRecordTypes.IPR_ProtocolType.NONE:
                    return IPRecordTypes.IPR_ProtocolType.NONE;
                
                case IPRecordTypes.IPR_ProtocolType.DAHUA_TCP:
                    return IPRecordTypes.IPR_ProtocolType.NONE;
                
                case IPRecordTypes.IPR_ProtocolType.ONVIF:
                    return IPRecordTypes.IPR_ProtocolType.ONVIF;
                
                case IPRecordTypes.IPR_ProtocolType.RTSP: 
                    return IPRecordTypes.IPR_ProtocolType.RTSP;
                
                case IPRecordTypes.IPR_ProtocolType.MULTI: 
                    return IPRecordTypes.IPR_ProtocolType.MULTI;
                
                default:
                    Log.Warn("Не указана реакция на протокол " + protocol + " выбираем " + IPRecordTypes.IPR_ProtocolType.ONVIF);
                    return IPRecordTypes.IPR_ProtocolType.ONVIF;
            }
        }

        /// <summary>
        /// Null input is logged and ignored. Protocol must be assigned before ProtocolSelected
        /// because the filter reads the Protocol property.
        /// </summary>
        public virtual void LoadInfoFrom(IPRecordTypes.IPR_DeviceInfo devinfo)
        {
            if (devinfo == null)
            {
                Log.Error("devinfo == null");
                return;
            }
            this.ID = devinfo.Id;
            this.Manufacturer = devinfo.Manufacturer;
            this.Model = devinfo.Model;
            this.Macadress = devinfo.Macadress;
            this.Version = devinfo.Version;
            this.Firmware = devinfo.Firmware;
            this.Protocol = devinfo.Protocol;
            this.ProtocolSelected = this.GetFilterProtocolSelected(this.Protocol);                
        }

        /// <summary>
        /// Only fields whose isset flag is on are copied, so a partial reply leaves the other
        /// values as they were. Because the values go through the setters, the active flags also
        /// trigger ActionOnChangeIsActive.
        /// </summary>
        public virtual void LoadPropFrom(IPRecordTypes.IPR_DeviceProperties devprop)
        {
            if (devprop == null)
            {
                Log.Error("devprop == null");
                return;
            }

            if (devprop.__isset.name) this.DisplayName = devprop.Name;

            if (devprop.__isset.isConstantRecord) this.IsConstantRecord = devprop.IsConstantRecord;
            if (devprop.__isset.recordmode) this.RecordMode = devprop.Recordmode;
            if (devprop.__isset.schedule_id) this.ScheduleID = devprop.Schedule_id;
            if (devprop.__isset.isenabled) this.IsEnabledFirstOnServer = devprop.Isenabled;
            if (devprop.__isset.isEnableSecond) this.IsEnabledSecondOnServer = devprop.IsEnableSecond;

            if (devprop.__isset.isactive) this.IsActiveFirst = devprop.Isactive;

            if (devprop.__isset.isActiveSecond) this.IsActiveSecond = devprop.IsActiveSecond;
        }

        /// <summary>
        /// Fields not marked as set are left unchanged, and null input is logged and ignored.
        /// </summary>
        public virtual void LoadConnFrom(IPRecordTypes.IPR_DeviceConnect devconn)
        {
            if (devconn == null)
            {
                Log.Error("devconn == null");
                return;
            }
            if (devconn.__isset.connectstr) this.ConnectStr = devconn.Connectstr;
            if (devconn.__isset.isUseDefault) this.IsUseDefaultAuth = devconn.IsUseDefault;
            if (devconn.__isset.login) this.Login = devconn.Login;
            if (devconn.__isset.password) this.Pass = devconn.Password;

            // The chained assignment sets NewRtsp1 first and then Rtsp1 to the same value, so when
            // either of them changes, _isRtsp1Edited ends up false. Login and password do not get
            // this treatment; their New fields are not touched.
            if (devconn.__isset.rtsp1) this.Rtsp1 = this.NewRtsp1 = devconn.Rtsp1;
            if (devconn.__isset.rtsp2) this.Rtsp2 = this.NewRtsp2 = devconn.Rtsp2;
        }

        /// <summary>
        /// CreateElement, Play, Pause, Stop and Close are empty hooks. This class itself calls only
        /// Play and Close, from IsShowTranslation.
        /// </summary>
        public virtual void CreateElement()
        {
        }
        public virtual void Play()
        {
        }
        public virtual void Pause()
        {
        }
        public virtual void Stop()
        {
        }
        public virtual void Close()
        {
        }
        #endregion
        // construct ----
        protected bool _newIsUseDefaultAuth = true;
        /// <summary>
        /// The server and model are required, while the service manager may be null. In that case
        /// no session is created and AddDevice cannot reach the server.
        /// </summary>
        public DeviceBaseVM(DeviceBase deviceBase, ServerClientVM server, ThriftServiceManager serviceManager)
        {
            if (deviceBase == null)
            {
                throw new ArgumentNullException("deviceBase");
            }

            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            // Only after the model is stored can ProtocolSelected be derived, because Protocol
            // reads _deviceBase.
            this.IsNotBusyServer = true;
            this._deviceBase = deviceBase;
            this._server = server;

            // Нужен для создания элементов DAHUA или ONVIF на виртуальном рабочем пространстве для сервера, при создании устройства                
            if (serviceManager != null)
            {
                _ServerService = serviceManager.CreateNewSession();
            } 

            //-- Создаем IPRProtocolList in constructor and init selected protocol
            this.ProtocolList = new List<IPRecordTypes.IPR_ProtocolType>()
            {                     
                 IPRecordTypes.IPR_ProtocolType.ONVIF,
                 IPRecordTypes.IPR_ProtocolType.RTSP,
                 IPRecordTypes.IPR_ProtocolType.MULTI
            };
            // Seeds the selection from the model's protocol. NewProtocolSelected stays NONE, so
            // _isProtocolSelectedEdited becomes true whenever the filtered value is not NONE.
            this.ProtocolSelected = this.GetFilterProtocolSelected(this.Protocol);
            
            //-- Создаем GridTemplateVM in constructor
            this.LocalGridTemplates = new List<GridTemplateItemVM>();

        }     
        /// <summary>
        /// Only records that disposal happened; the Thrift session and grid-template list are not
        /// released here.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        // === Private =========================================================

        #region Fields        
        protected DeviceBase _deviceBase = null;
        ServerClientVM _server = null;


        /// <summary>
        /// The constructor sets this to true, so a new device starts as not busy.
        /// </summary>
        protected bool _isNotBusyServer = false;
        /// <summary>
        /// Both halves of the protocol pair start as NONE, so the edited flag stays false until one
        /// of them changes.
        /// </summary>
        protected IPRecordTypes.IPR_ProtocolType _protocolSelected = IPRecordTypes.IPR_ProtocolType.NONE;
        protected bool _isProtocolSelectedEdited = false;
        protected IPRecordTypes.IPR_ProtocolType _newProtocolSelected = IPRecordTypes.IPR_ProtocolType.NONE;

        protected bool _isLoginEdited = false;
        protected string _newLogin;
        protected bool _isPassEdited = false;
        protected string _newPass;
        protected bool _isUseDefaultAuthEdited = false;
        protected bool _isRTSPConnectStr = false;
        protected bool _isPortFromUrl = false;

        protected bool _isRtsp1Edited = false;
        protected string _newRtsp1;

        protected bool _isRtsp2Edited = false;
        protected string _newRtsp2;

        protected bool _isIsEnabledSecondOnServerEdited = false;
        protected bool _newIsEnabledSecondOnServer = false;

        // Reason of busy Device in server
        string _busyReason;
        protected bool _isConstantRecordEdited = false; 

        /// <summary>
        /// A separate session created per device by the constructor; it stays null when no service
        /// manager is given.
        /// </summary>
        protected ThriftService _ServerService = null;

        /// <summary>
        /// Backing value for BrushColor; it is written directly only here and through the
        /// BrushColor setter.
        /// </summary>
        public Color _color;
        #endregion
    }
}
