/*
 * Holds the client-side state of one media server connection and publishes it to WPF bindings.
 * Most properties write through to a Models.ServerClient record and raise a change notification
 * only when the value really changes. A few setters also push effects outward: into the owning
 * MainViewModel, into the grid template, or by clearing the found flags. Search, usually started
 * on its own thread, opens a Thrift session from ConnectStr and Port, copies the server info into
 * these properties, starts an asynchronous DNS lookup and then loads licence data. The class also
 * keeps a per-instance palette of marker colours and a locked device list that can be searched by
 * ID, host or index.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Windows.Media;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Base view model for one server entry; the constructor needs both the model record and the
    /// MainViewModel, because several setters call back into Main.
    /// </summary>
    public class ServerClientBaseVM : ViewModelBase
    {
        #region Public Property
        /// <summary>
        /// Backing store for most properties below; it is assigned once in the constructor and is
        /// never null afterwards, so the getters read it without checks.
        /// </summary>
        private Models.ServerClient _serverClient;
        /// <summary>
        /// Exposes the Thrift session manager created in the constructor; Search and
        /// GetLicenceParam make all their remote calls through it.
        /// </summary>
        public ThriftServiceManager ThriftServiceManager
        {
            get { return _thriftServiceManager; }
        }

        private bool _isFoundNotInProcess;
        private bool _isFoundError;
        
        /// <summary>
        /// Starts as a wrapper around an empty licence record, so bindings have an object before
        /// GetLicenceParam replaces it; the setter notifies even when the same instance is assigned
        /// again.
        /// </summary>
        private IPR_LicenceParamVM _licenceParam = new IPR_LicenceParamVM(new IPRecordTypes.IPR_LicenceParam());
        public IPR_LicenceParamVM LicenceParam
        {
            get { return _licenceParam; }
            set 
            { 
                _licenceParam = value;
                OnPropertyChanged("LicenceParam");
            
            }
        }

        EConnectedState _connectedState;
        protected ThriftServiceManager _thriftServiceManager;
        string _busyReason;
        /// <summary>
        /// Text shown while the server is busy; GetLicenceParam sets it, and IsNotBusyServer clears
        /// it to an empty string when the busy state ends.
        /// </summary>
        public string BusyReason
        {
            get
            {
                return _busyReason;
            }
            set
            {
                if (value == _busyReason)
                    return;
                _busyReason = value;
                OnPropertyChanged("BusyReason");
            }
        }

        protected bool _isNotBusyServer;

        public bool IsNotBusyServer
        {
            get
            {
                return _isNotBusyServer;
            }
            set
            {
                if (value == _isNotBusyServer)
                    return;
                // While a connection attempt is in progress, a request to become not busy is
                // ignored. For example, if InConnecting is still true when GetLicenceParam's
                // finally block runs, the flag stays false.
                if (InConnecting & value)
                    return;
                _isNotBusyServer = value;
                if (value)
                {
                    // Leaving the busy state wipes the reason, so an old message does not stay
                    // visible.
                    BusyReason = "";
                }
                OnPropertyChanged("IsNotBusyServer");
            }
        }

        protected MainViewModel _main;
        public MainViewModel Main
        {
            get
            {
                return _main;
            }
        }

        /// <summary>
        /// Shared by all instances; NewRandomColor draws from it once an instance's mark palette is
        /// empty.
        /// </summary>
        private static readonly System.Random Rand = new Random();
        public GridTemplateBaseVM OwnGridTemplateVM { get; set; }


        private bool _isOldExecutingDeviceProtocol;

        public SafeObservable<DeviceBaseVM> DeviceList
        {
            get;
            private set;
        }

        public Models.ServerClient ServerClient
        {
            get
            {
                return _serverClient;
            }
        }

        /// <summary>
        /// Derived from IsConnected and InConnecting, so both of their setters also raise this
        /// property's notification.
        /// </summary>
        public bool IsShowInGeneralList
        {
            get
            {
                return IsConnected || InConnecting;
            }
        }
        //вычисляется при поиске сервера - совпадение IP-адреса с текущим ПК.
        public bool IsLocal
        {
            get
            {
                return _serverClient.IsLocal;
            }
            protected set
            {
                if (value == _serverClient.IsLocal)
                    return;
                _serverClient.IsLocal = value;
                OnPropertyChanged("IsLocal");
            }
        }

        /// <summary>
        /// истина, когда подключен к серверу. 
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _serverClient.IsConnected;
            }
            protected set
            {
                if (value == _serverClient.IsConnected)
                    return;
                _serverClient.IsConnected = value;
                // ConnectedState follows the flag here, switching only between CONNECTED and
                // DISCONNECTED; other values can be set only through its protected setter.
                if (value)
                {
                    ConnectedState = EConnectedState.CONNECTED;
                }
                else
                {
                    ConnectedState = EConnectedState.DISCONNECTED;
                }
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("IsShowInGeneralList");
                // Main rebuilds its list of connected servers after every real change, so this
                // setter relies on Main being non-null, which the constructor enforces.
                Main.RefreshServerClientListOnlyConnected();
            }
        }

        /// <summary>
        /// истина в процессе подключения к серверу. Не нужно дублировать подключения !
        /// </summary>
        public bool InConnecting
        {
            get
            {
                return _serverClient.InConnecting;
            }
            protected set
            {
                if (value == _serverClient.InConnecting)
                    return;
                // Besides this property's own notification, IsShowInGeneralList changes with the
                // flag, and IsNotBusyServer refuses to become true while the flag is set.
                _serverClient.InConnecting = value;
                OnPropertyChanged("InConnecting");
                OnPropertyChanged("IsShowInGeneralList");
            }
        }

        public EConnectedState ConnectedState
        {
            get
            {
                return _connectedState;
            }
            protected set
            {
                if (value == _connectedState)
                    return;
                _connectedState = value;
                OnPropertyChanged("ConnectedState");
            }
        }

        public bool IsFound
        {
            get
            {
                return _serverClient.IsFound;
            }
            set
            {
                if (value == _serverClient.IsFound)
                    return;
                _serverClient.IsFound = value;
                OnPropertyChanged("IsFound");
            }

        }

        /// <summary>
        /// Set to false when Search starts and back to true in its finally block, whether the
        /// search succeeded or failed; the constructor starts it as true.
        /// </summary>
        public bool IsFoundNotInProcess
        {
            get
            {
                return _isFoundNotInProcess;
            }
            protected set
            {
                if (value == _isFoundNotInProcess)
                    return;
                _isFoundNotInProcess = value;
                OnPropertyChanged("IsFoundNotInProcess");
            }
        }

        /// <summary>
        /// Set by Search when a lookup fails, and reset by Search, Port and ConnectStr, so a
        /// changed address never shows the previous error.
        /// </summary>
        public bool IsFoundError
        {
            get
            {
                return _isFoundError;
            }
            protected set
            {
                if (value == _isFoundError)
                    return;
                _isFoundError = value;
                OnPropertyChanged("IsFoundError");
            }
        }

        /// <summary>
        /// This class only ever sets the flag to false, on any failure in Search or
        /// GetLicenceParam.
        /// </summary>
        public bool IsAutorized
        {
            get
            {
                return _serverClient.IsAutorized;
            }
            protected set
            {
                if (value == _serverClient.IsAutorized)
                    return;
                _serverClient.IsAutorized = value;
                OnPropertyChanged("IsAutorized");
            }
        }

        //Предопределенные Colors (Цвета из трасс и треков). Использовать их в первую очередь для новых устройств и команд 
        protected List<System.Windows.Media.Color> MarkedColors = new List<System.Windows.Media.Color>() 
        {   
            System.Windows.Media.Color.FromRgb(105, 155, 155),
            System.Windows.Media.Color.FromRgb(155, 105, 155),
            System.Windows.Media.Color.FromRgb(155, 155, 105),
            System.Windows.Media.Colors.DarkViolet,
            System.Windows.Media.Colors.DarkSeaGreen,
            System.Windows.Media.Colors.DarkOrchid,
            System.Windows.Media.Colors.DarkSlateBlue,
            System.Windows.Media.Colors.DarkTurquoise,
            System.Windows.Media.Colors.DarkBlue ,
            System.Windows.Media.Colors.DarkGreen,
            System.Windows.Media.Colors.DarkCyan,
            System.Windows.Media.Colors.DarkGoldenrod,
            System.Windows.Media.Colors.DarkGray,
            System.Windows.Media.Colors.DarkKhaki,
            System.Windows.Media.Colors.DarkMagenta,
            System.Windows.Media.Colors.DarkOliveGreen,
            System.Windows.Media.Colors.DarkSalmon ,
            System.Windows.Media.Colors.DodgerBlue,
            System.Windows.Media.Colors.Indigo,
            System.Windows.Media.Colors.Brown ,
            System.Windows.Media.Colors.Firebrick,
            System.Windows.Media.Colors.BlueViolet,
            System.Windows.Media.Colors.IndianRed ,
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFED7D31"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA5A5A5"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF70AD47"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF255E91"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF43682B"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF636363"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF997300"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF9E480E"),
            System.Windows.Media.Colors.DarkRed ,
            System.Windows.Media.Colors.ForestGreen
        };


        /// <summary>
        /// A new brush is built from the stored colour on each read, so two reads never return the
        /// same object; the setter compares colours, not brushes.
        /// </summary>
        public SolidColorBrush BrushColor
        {
            get
            {
                return new SolidColorBrush(_serverClient.Color);
            }
            set
            {
                if (value.Color == _serverClient.Color)
                    return;
                _serverClient.Color = value.Color;
                OnPropertyChanged("BrushColor");
            }
        }


        public Models.EServerReconnectType ServerReconnectType
        {
            get
            {
                return _serverClient.ServerReconnectType;
            }
            set
            {
                if (value == _serverClient.ServerReconnectType)
                    return;
                _serverClient.ServerReconnectType = value;
                // Every real change is written at once to the saved server list through Main,
                // before bindings are notified.
                Main.SerializeServerClientListToXML();
                OnPropertyChanged("ServerReconnectType");
            }
        }

        public int Port
        {
            get
            {
                return _serverClient.Port;
            }
            set
            {
                if (value == _serverClient.Port)
                    return;
                _serverClient.Port = value;
                // A new port means the earlier search result no longer describes this address, so
                // both found flags are cleared.
                IsFound = false;
                IsFoundError = false;
                OnPropertyChanged("Port");
            }
        }

        public string IP
        {
            get
            {
                return _serverClient.IP;
            }
            protected set
            {
                if (value == _serverClient.IP)
                    return;
                _serverClient.IP = value;
                OnPropertyChanged("IP");
            }
        }

        public string Host
        {
            get
            {
                return _serverClient.Host;
            }
            protected set
            {
                if (value == _serverClient.Host)
                    return;
                _serverClient.Host = value;
                OnPropertyChanged("Host");
            }
        }

        /// <summary>
        /// Строка подключения. Предполагается, что здесь IP, но может быть имя
        /// </summary>
        public string ConnectStr
        {
            get
            {
                return _serverClient.ConnectStr;
            }
            set
            {
                if (value == _serverClient.ConnectStr)
                    return;
                _serverClient.ConnectStr = value;
                // Same reset as for Port: the found state belonged to the old address.
                IsFound = false;
                IsFoundError = false;
                OnPropertyChanged("ConnectStr");
            }
        }


        /// <summary>
        /// Raised from the DisplayName setter with the new name, after the grid template has been
        /// updated.
        /// </summary>
        public event EventHandler<StringEventArgs> DisplayNameChanged;
        protected void OnDisplayNameChanged(StringEventArgs e)
        {
            if (DisplayNameChanged != null)
            {
                DisplayNameChanged(this, e);
            }
        }

        public string DisplayName
        {
            get
            {
                return _serverClient.DisplayName;
            }
            set
            {
                if (value == _serverClient.DisplayName)
                    return;
                _serverClient.DisplayName = value;
                // The grid template is optional; when one is attached, its caption is kept equal
                // to the server name.
                if (OwnGridTemplateVM != null)
                {
                    OwnGridTemplateVM.DisplayName = value;
                }
                OnDisplayNameChanged(new StringEventArgs(DisplayName));
                OnPropertyChanged("DisplayName");
            }
        }

        public Guid ID
        {
            get
            {
                return _serverClient.ID;
            }
            protected set
            {
                if (value == _serverClient.ID)
                    return;
                _serverClient.ID = value;
                OnPropertyChanged("ID");
            }
        }

        public bool IsOldExecutingDeviceProtocol
        {
            get
            {
                return _isOldExecutingDeviceProtocol;
            }
            set
            {
                if (value == _isOldExecutingDeviceProtocol)
                    return;
                _isOldExecutingDeviceProtocol = value;
                OnPropertyChanged("IsOldExecutingDeviceProtocol");
            }
        }

        /// <summary>
        /// Until a search succeeds, the version is a placeholder with Number 0, which is below the
        /// threshold of 107 that Search uses for IsServerVersion.
        /// </summary>
        protected IPRecordTypes.IPR_VersionProtocolEx _protocolVersion = new IPRecordTypes.IPR_VersionProtocolEx() { Version = "Незадано", Number = 0 };
        public IPRecordTypes.IPR_VersionProtocolEx ProtocolVersion
        {
            get
            {
                return _protocolVersion;
            }
            set
            {
                // A null version is ignored, so ProtocolVersion is never null and Search can read
                // its Number without a check.
                if (value == null)
                    return;
                if (value == _protocolVersion)
                    return;
                _protocolVersion = value;
                OnPropertyChanged("ProtocolVersion");
            }
        }

        protected IPRecordTypes.IPR_MediaServerStatus _msstatus;
        public IPRecordTypes.IPR_MediaServerStatus MediaServerStatus
        {
            get
            {
                return _msstatus;
            }
            protected set
            {
                if (value == _msstatus)
                    return;
                _msstatus = value;
                OnPropertyChanged("MediaServerStatus");
            }
        }

        /// <summary>
        /// Defaults used before any server reply: a video recorder without plate reading. Search
        /// replaces this object only when the server info carries capabilities.
        /// </summary>
        protected IPR_ServerCapabilitiesVM _capabilities = new IPR_ServerCapabilitiesVM(
            new IPRecordTypes.IPR_Capabilities()
            {
                IsVideoRecorder = true,
                IsPlateReader = false,
            }
        );
        public IPR_ServerCapabilitiesVM Capabilities
        {
            get
            {
                return _capabilities;
            }

            protected set
            {
                if (value == _capabilities)
                    return;
                _capabilities = value;
                OnPropertyChanged("Capabilities");
            }
        }

        public UserVM UserVM { get; protected set;}

        protected string _serverVersion = "Нет версии";
        public string ServerVersion
        {
            get
            {
                return _serverVersion;
            }
            // Unlike most setters here, this one has no equality check, so every assignment raises
            // a notification.
            set
            {
                _serverVersion = value;
                OnPropertyChanged("ServerVersion");
            }
        }

        #endregion

        #region Public Command
        private ICommand _asyncSearchCommand;
        public ICommand AsyncSearchCommand
        {
            get
            {
                if (_asyncSearchCommand == null)
                {
                    // Created on first read and reused afterwards.
                    _asyncSearchCommand = new DelegateCommand(AsyncSearch);
                }
                return _asyncSearchCommand;
            }
        }

        /// <summary>
        /// Each call starts its own thread running Search and returns at once, so the caller does
        /// not wait for network calls.
        /// </summary>
        public void AsyncSearch()
        {
            System.Threading.Thread thr = new System.Threading.Thread(
              new System.Threading.ThreadStart(
              () =>
              {
                  Search();
              }));
            thr.Start();
        }


        public virtual void Search()
        {
            // All three flags are cleared first, so bindings show a search in progress with no old
            // result or error.
            IsFound = false;
            IsFoundError = false;
            IsFoundNotInProcess = false;
            // A blank connection string falls back to localhost. The fallback is written back
            // through ConnectStr, whose setter clears the found flags again.
            if (String.IsNullOrWhiteSpace(ConnectStr))
            {
                ConnectStr = "localhost";
            }
            try
            {
                // The session must point at the current address and port before any call on
                // ChiefService.
                _thriftServiceManager.InitSessionParam(ConnectStr, Port);
                IPRecordTypes.IPR_ServerInfo si = new IPRecordTypes.IPR_ServerInfo();
                // The server info is captured into si from inside the delegate, and the fields
                // below are read from it afterwards.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    si = _thriftServiceManager.ChiefService.GetServerInfo();
                });
                // si.Id is parsed as a Guid; a malformed or missing id throws and lands in the
                // general catch below, which marks the search as failed.
                ID = new Guid(si.Id);
                ProtocolVersion = si.Protocol;
                DisplayName = si.Name;
                MediaServerStatus = si.Mediaserverinfo.Status;
                // Capabilities are replaced only when the server sent them; otherwise the previous
                // or default object is kept and only its IsServerVersion is updated.
                if (si.__isset.capabilities)
                {
                    Capabilities = new IPR_ServerCapabilitiesVM(si.Capabilities);
                }
                // IsServerVersion is true from protocol number 107 up. For example, Number 106
                // gives false and ServerVersion keeps its old text, while 107 with serverVersion
                // set copies the string.
                Capabilities.IsServerVersion = ProtocolVersion.Number >= 107;
                if (Capabilities.IsServerVersion == true && si.__isset.serverVersion == true)
                {
                    ServerVersion = si.ServerVersion;
                }

                // The DNS resolution starts asynchronously and is not awaited, so IP, Host and
                // IsLocal may change after IsFound is already true.
                AsyncFillIPv4Host(ConnectStr);
                // Licence data is fetched on this same thread without a toast; GetLicenceParam
                // catches its own failures, so they do not make the search fail.
                GetLicenceParam(false);
                IsFoundError = false;
                IsFound = true;

                Log.Info("Поиск сервера " + ConnectStr + ":" + Port.ToString() + " " + DisplayName + " " + ID.ToString());
                JournalList.Info("Сервер " + ConnectStr + ":" + Port.ToString() + " найден.", true);
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                // A server-side error carries its own level and message, which are used for the
                // journal entry. Either kind of failure clears IsAutorized and sets IsFoundError,
                // while IsFound stays false.
                IsAutorized = false;
                IsFoundError = true;
                Log.Warn("Ошибка при поиске сервера " + DisplayName + " по адресу " + ConnectStr + ":" + Port.ToString() + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка при поиске сервера " + DisplayName + " по адресу " + ConnectStr + ":" + Port.ToString() + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                IsAutorized = false;
                IsFoundError = true;
                Log.Warn("Сервер " + DisplayName + " по адресу " + ConnectStr + ":" + Port.ToString() + " не найден. " + ex.Message);
                JournalList.Warning("Сервер " + DisplayName + " по адресу " + ConnectStr + ":" + Port.ToString() + " не найден.", true);
            }
            finally
            {
                // Runs on success and on failure alike, marking the search as finished.
                IsFoundNotInProcess = true;
            }
        }

        private ICommand _asyncGetLicenceParamCommand;

        public ICommand AsyncGetLicenceParamCommand
        {
            get
            {
                if (_asyncGetLicenceParamCommand == null)
                {
                    _asyncGetLicenceParamCommand = new DelegateCommand(AsyncGetLicenceParam);
                }
                return _asyncGetLicenceParamCommand;
            }
        }

        /// <summary>
        /// Fetches licence data on a new thread with toasts enabled, unlike the silent call made
        /// from Search.
        /// </summary>
        public void AsyncGetLicenceParam()
        {
            System.Threading.Thread thr = new System.Threading.Thread(
              new System.Threading.ThreadStart(
              () =>
              {
                  GetLicenceParam(true);
              }));
            thr.Start();
        }

        public virtual void GetLicenceParam(bool showtoast)
        {
            try
            {
                // The server is marked busy for the whole request; the finally block ends that
                // state even when the request fails.
                IsNotBusyServer = false;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    // The reason is set inside the delegate, just before the remote call.
                    BusyReason = "Получаем информацию о лицензии";
                    LicenceParam = new IPR_LicenceParamVM(_thriftServiceManager.ChiefService.GetLicenceParam());
                });
                // Every general view refreshes its window title afterwards; this loop runs only
                // when the licence call did not throw.
                foreach (var item in Main.GeneralViewModelList)
                {
                    item.RefreshWindowTitle();
                }
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                // A licence failure also clears IsAutorized; showtoast decides whether the journal
                // entry pops up.
                IsAutorized = false;
                Log.Warn("Ошибка при получении информации о лицензии " + DisplayName  + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка при получении информации о лицензии " + DisplayName  + ". Server: " + ex.Mymessage, showtoast);
            }
            catch (Exception ex)
            {
                IsAutorized = false;
                Log.Warn("Ошибка при получении информации о лицензии " + DisplayName + ". " + ex.Message);
                JournalList.Warning("Ошибка при получении информации о лицензии " + DisplayName + ". " + ex.Message, showtoast);
            }
            finally
            {
                // If a connection attempt is in progress, the IsNotBusyServer setter ignores this
                // call and the server stays marked busy.
                IsNotBusyServer = true;
            }
        }

        #endregion

        /// <summary>
        /// Both arguments are required; each null is rejected with an ArgumentNullException before
        /// any state is set up.
        /// </summary>
        public ServerClientBaseVM(Models.ServerClient serverClient, MainViewModel main)
        {
            if (serverClient == null)
            {
                throw new ArgumentNullException("serverClient");
            }
            _serverClient = serverClient;

            if (main == null)
            {
                throw new ArgumentNullException("main");
            }
            _main = main;

            // These setters must run after _serverClient is assigned, because IsNotBusyServer
            // reads InConnecting from the model. If the record is already marked as connecting,
            // IsNotBusyServer stays false.
            IsFoundNotInProcess = true;
            IsNotBusyServer = true;
            DeviceList = new SafeObservable<DeviceBaseVM>();
            _thriftServiceManager = new ThriftServiceManager();
            // Created last, once every other member has been set up.
            UserVM = new UserVM(this); 
        }

        /// <summary>
        /// Only logs and sets the disposed flag; it releases nothing of its own.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            Log.Debug("param disposing=" + disposing.ToString());
            if (!disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Hands out colours from the end of MarkedColors, so the first call returns ForestGreen,
        /// the next DarkRed, and so on backwards through the list. Once the list is empty, every
        /// call returns a random colour instead. The list belongs to the instance, so each server
        /// has its own palette, and the lock serialises callers on different threads.
        /// </summary>
        protected System.Windows.Media.Color GetNextMarkColor()
        {
            System.Windows.Media.Color resultcolor;
            lock (MarkedColors)
            {
                if (MarkedColors.Count == 0)
                {
                    return NewRandomColor();
                }
                // LastOrDefault cannot fall back to its default here, because the count was
                // checked above under the same lock.
                resultcolor = MarkedColors.LastOrDefault();
                MarkedColors.RemoveAt(MarkedColors.Count - 1);
            }
            return resultcolor;
        }
        
        protected System.Windows.Media.Color NewRandomColor()
        {
            // Random.Next(155) yields 0 to 154 for each channel, so a random colour never has a
            // component above 154; for example, a draw might give (12, 154, 80).
            return System.Windows.Media.Color.FromRgb((byte)Rand.Next(155), (byte)Rand.Next(155), (byte)Rand.Next(155));
        }

        /// <summary>
        /// List.Remove drops only the first equal entry, so a colour taken this way is no longer
        /// offered by GetNextMarkColor; removing a colour that is not in the list does nothing.
        /// </summary>
        protected void RemoveMarkColor(System.Windows.Media.Color color)
        {
            lock (MarkedColors)
            {
                MarkedColors.Remove(color);
            }
        }

        /// <summary>
        /// A returned colour goes to the end of the list, so the next GetNextMarkColor call hands
        /// it out first; a colour already in the list gets a second entry.
        /// </summary>
        protected void RestoreMarkColor(System.Windows.Media.Color color)
        {
            lock (MarkedColors)
            {
                MarkedColors.Add(color);
            }
        }

        /// <summary>
        /// Searches only DeviceVM entries and holds the list lock for the whole scan; returns null
        /// when no device has this ID.
        /// </summary>
        public DeviceBaseVM GetDeviceByID(string id)
        {
            DeviceList.Lock();
            try
            {
                return DeviceList.OfType<DeviceVM>().FirstOrDefault(dvm => dvm.ID == id);
            }
            finally
            {
                DeviceList.Unlock();
            }
        }

        public DeviceBaseVM GetDeviceByHost(string host)
        {
            DeviceList.Lock();
            try
            {
                return DeviceList.OfType<DeviceVM>().Where(dvm => dvm.Protocol != IPRecordTypes.IPR_ProtocolType.E_ONVIF_G
                    && !String.IsNullOrWhiteSpace(dvm.ConnectStr)).FirstOrDefault(dvm => GetAddressHost(dvm.ConnectStr)
                    == GetAddressHost(host));
            }
            finally
            {
                DeviceList.Unlock();
            }
        }

        protected static string GetAddressHost(string address)
        {
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && !String.IsNullOrEmpty(uri.Host))
                return uri.Host;
            if (Uri.TryCreate("http://" + address.Trim(), UriKind.Absolute, out uri))
                return uri.Host;
            return address.Trim();
        }

        /// <summary>
        /// The index counts only DeviceVM entries, in list order; an index out of range, including
        /// a negative one, returns null instead of throwing.
        /// </summary>
        public DeviceVM GetDeviceByIndex(int index)
        {
            DeviceList.Lock();
            try
            {
                return DeviceList.OfType<DeviceVM>().ElementAtOrDefault(index);
            }
            finally
            {
                DeviceList.Unlock();
            }
        }
        
        /// <summary>
        /// A null item is only logged. Failures while disposing the item or returning its colour
        /// are logged and swallowed, and the item is still removed from DeviceList because that
        /// call comes after the try block.
        /// </summary>
        protected virtual void RemoveDevice(DeviceBaseVM item)
        {
            try
            {
                if (item == null)
                {
                    Log.Warn("item == null");
                    return;
                }
                item.Dispose();
                // Only DeviceVM entries give their colour back to the palette and are taken out of
                // Main's combined list.
                if (item is DeviceVM)
                {
                    RestoreMarkColor(item.BrushColor.Color);
                    Main.CombinedDeviceList.Remove(item as DeviceVM);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления устройства " + ex.Message);
            }
            DeviceList.Remove(item);
        }

        /// <summary>
        /// Заполняем host и ip данного объекта
        /// </summary>
        /// <param name="connstr">connstr может содержать ip или host</param>
        protected void FillIPv4Host(string connstr)
        {
            try
            {
                // IP is first set to the trimmed input, so it keeps a usable value if the DNS
                // lookup throws; that value is then passed to GetIP together with the lookup
                // result.
                IP = connstr.Trim();
                // This lookup blocks the calling thread; any failure, including an unknown name,
                // is logged and leaves Host and IsLocal as they were.
                IPHostEntry iphoste = Dns.GetHostEntry(connstr);
                IP = ThriftServiceManager.GetIP(ref iphoste, IP);
                Host = iphoste.HostName;
                IsLocal = IsLocalIpAddress(iphoste);

            }
            catch (Exception e)
            {
                Log.Warn(connstr + ". " + e.Message);
            }
        }


        /// <summary>
        /// The non-blocking variant, used by Search: only the trimmed input is stored now, and
        /// StopGetHostEntry finishes the work when the lookup completes.
        /// </summary>
        protected void AsyncFillIPv4Host(string connstr)
        {
            try
            {
                IP = connstr.Trim();
                // Errors raised while starting the lookup are caught here; errors from the lookup
                // itself surface from EndGetHostEntry inside the callback.
                Dns.BeginGetHostEntry(connstr, new AsyncCallback(StopGetHostEntry), null);
            }
            catch (Exception e)
            {
                Log.Warn(connstr + ". " + e.Message);
            }


        }

        /// <summary>
        /// Callback of BeginGetHostEntry, run on a thread-pool thread; it updates IP, Host and
        /// IsLocal the same way FillIPv4Host does, and only logs if the lookup failed.
        /// </summary>
        public void StopGetHostEntry(IAsyncResult ar)
        {
            try
            {
                IPHostEntry iphoste = Dns.EndGetHostEntry(ar);
                IP = ThriftServiceManager.GetIP(ref iphoste, IP);
                Host = iphoste.HostName;
                IsLocal = IsLocalIpAddress(iphoste);
            }
            catch (Exception e)
            {
                Log.Warn(e.Message);
            }
        }


        protected bool IsLocalIpAddress(IPHostEntry iphoste)
        {
            try
            {
                // This machine's own addresses are looked up once per call, before the loop.
                IPAddress[] hostIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // тут нашли локальный IP-адрес хоста
                foreach (IPAddress ip in iphoste.AddressList)
                {
                    if (IPAddress.IsLoopback(ip))
                    {
                        return true;
                    }
                    //check if local ip
                    foreach (IPAddress localIP in hostIPs)
                    {
                        // Compare with local IP-address only
                        if (ip.Equals(localIP))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

    }
}
