/*
 * Bridges the client view model to a recording server over Thrift for device management and server
 * options. Most operations come as an ICommand built on first access, an Async method that starts
 * a new thread, and a worker that sets IsNotBusyServer false, runs the server call through
 * ChiefService.Execute with a BusyReason, logs failures to both Log and JournalList, and sets
 * IsNotBusyServer true again in a finally block. Device discovery fills FindedDeviceList and keeps
 * each entry's IsAlreadyAdded flag in step with DeviceList as devices are added and removed.
 * Per-camera client settings are kept in an XML file named after this server's ID, read into
 * _clientCameraConfigList and written back from the live DeviceVM entries. The Clear and
 * Disconnect methods empty the device and executing-object lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using PrideTo.IPRecord.IPRThrift;
using System.Linq;
using PrideTo.IPRecord.Main.Models;
using System.Xml.Serialization;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.IO;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels
{
	public partial class ServerClientVM : ServerClientBaseVM
    {
        /// <summary>
        /// Asks the server to register a device found by discovery, using a one-off Thrift session
        /// rather than ChiefService. Nothing is added to DeviceList here; the method only sends the
        /// request and logs the outcome, and any failure is logged instead of thrown.
        /// </summary>
        public void AddDeviceOnServer(IPR_FindedDeviceVM findeddevvm)
        {
            try
            {
                IPRecordTypes.IPR_AddDeviceParam parm = new IPRecordTypes.IPR_AddDeviceParam();                              

                // Type 0 sends an RTSP device with explicit login and password and IsUseDefault
                // false. Any other Type value sends an Android device with only the connect string
                // and the two stream URLs, so its credentials are not sent.
                if (findeddevvm.Type==0)//чекбокс телефон не отмечен
                {
                    parm.Protocol = IPRecordTypes.IPR_ProtocolType.IPR_RTSP;

                    parm.Devconn = new IPRecordTypes.IPR_DeviceConnect()
                    {
                        Connectstr = findeddevvm.Url,
                        IsUseDefault = false,
                        Rtsp1 = findeddevvm.RtspUrl,
                        Rtsp2 = findeddevvm.RtspUrl_2,
                        Login = findeddevvm.Login,
                        Password = findeddevvm.Password
                    };
                }
                else
                {                   
                    parm.Protocol = IPRecordTypes.IPR_ProtocolType.IPR_ANDROID_DEVICE;

                    parm.Devconn = new IPRecordTypes.IPR_DeviceConnect()
                    {
                        Connectstr = findeddevvm.Url,                                              
                        Rtsp1 = findeddevvm.RtspUrl,
                        Rtsp2 = findeddevvm.RtspUrl_2                      
                    };
                }

                // A fresh session is opened and closed for this one call. Close sits in finally,
                // so it runs even when InitOpen or AddDevice throws.
                ThriftService lservice = _thriftServiceManager.CreateNewSession();
                IPR_DeviceInfo devinfo;
                try
                {
                    lservice.InitOpen();
                    devinfo = lservice.AddDevice(parm);
                }
                finally
                {
                    lservice.Close();
                }

                // Reached only when AddDevice returned, so devinfo is always assigned here; the
                // debug log gets the server-assigned Id and the journal gets only the URL.
                Log.Info("Добавлено устройство по адресу " + findeddevvm.Url + " " + devinfo.Id.ToString());
                JournalList.Info("Добавлено устройство по адресу " + findeddevvm.Url, true);
            }

            catch (IPR_Exception ex)
            {
                // The server's IPR_Exception carries its own severity. Its integer value is passed
                // to NLog's LogLevel.FromOrdinal, so the log level follows the server's level by
                // number, and the journal entry uses the same level.
                Log.LevelLog(NLog.LogLevel.FromOrdinal((int)ex.Level), "Ошибка добавления устройства " + findeddevvm.Url + ". " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка добавления устройства " + findeddevvm.Url + ". " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                // Errors outside the server's own exception type, such as transport failures, are
                // always logged at Error level.
                Log.Error("Ошибка добавления устройства " + findeddevvm.Url + ". " + ex.Message);
                JournalList.Error("Ошибка добавления устройства " + findeddevvm.Url + ". " + ex.Message, true);
            }
        }

        /// <summary>
        /// Built on first read and cached in the field, so bindings keep getting the same command
        /// instance.
        /// </summary>
        public ICommand AsyncSearchDevicesCommand
        {
            get
            {
                if (_asyncSearchDevicesCommand == null)
                {
                    _asyncSearchDevicesCommand = new DelegateCommand(AsyncSearchDevicesOnServer);
                }
                return _asyncSearchDevicesCommand;
            }
        }
        /// <summary>
        /// Runs the search on a new thread so the UI thread is not blocked while the server call
        /// runs. A plain Thread is a foreground thread by default, so it can keep the process alive
        /// until the call returns.
        /// </summary>
        public void AsyncSearchDevicesOnServer()
        {
            Thread searchThread = new Thread(() =>
            {
                SearchDevicesOnServer();
            });
            searchThread.Start();
        }
        /// <summary>
        /// Starts discovery on the server. Results are not returned here; they reach the client
        /// through AddFindedDevice.
        /// </summary>
        public void SearchDevicesOnServer()
        {
            try
            {
                // Users without the DEVICE_ADD privilege get a silent no-op. The return is inside
                // try, so the finally still sets IsNotBusyServer true.
                if (!UserVM.ServerUser.UserGroupVM.PrivilegeVM.DEVICE_ADD)
                    return;

                // Old results are dropped before the new search starts, so the list only shows
                // devices found by this search.
                FindedDeviceList.Clear();
                IsNotBusyServer = false;
                _thriftServiceManager.ChiefService.Execute(new Action(() =>
                {
                    BusyReason = "Поиск камер";
                    _thriftServiceManager.ChiefService.SearchDevices();
                }));

            }
            catch (IPR_Exception ex)
            {
                // A search already running on the server is not logged as an error. The flag is
                // set instead, so results from the running search are still accepted by
                // AddFindedDevice.
                if (ex.ErrorCode == IPRecordErrors.IPR_ErrorCode.SearchInProgress)
                {
                    IsSearchDevicesInProgress = true;
                }
                else
                {
                    Log.Warn("Ошибка во время старта поиска камер. Server: " + ex.Mymessage);
                    JournalList.LevelLog(ex.Level, "Ошибка во время старта поиска камер. Server: " + ex.Mymessage, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время старта поиска камер. " + ex.Message);
                JournalList.Error("Ошибка во время старта поиска камер. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Adds one discovered device to FindedDeviceList. It drops the device when no search is
        /// flagged as in progress, when it is null, or when an entry with the same Url is already
        /// listed.
        /// </summary>
        public void AddFindedDevice(IPR_FindedDevice findeddev)
        {   
            if (!IsSearchDevicesInProgress) return;

            if (findeddev != null)
            {

                // The duplicate check runs under the list's lock. The lock is released before the
                // Add below, and the early return inside try still unlocks through finally.
                FindedDeviceList.Lock();   
                try
                {
                    var item = FindedDeviceList.FirstOrDefault(fd => fd.Url == findeddev.Url);
                    if (item != null)
                        return;
                }
                finally
                {
                    FindedDeviceList.Unlock();
                }

                IPR_FindedDeviceVM findeddevvm = new IPR_FindedDeviceVM(findeddev);
                // Marks the entry as already added when the client already has a device whose host
                // matches this Url. For example, a camera found at an address that DeviceList
                // already holds shows as added.
                findeddevvm.IsAlreadyAdded = (GetDeviceByHost(findeddev.Url) != null);
                
                FindedDeviceList.Add(findeddevvm);
            }
        }

        /// <summary>
        /// Fetches the server's current discovery results and passes each one through
        /// AddFindedDevice, so the same in-progress gate, null check and Url de-duplication apply.
        /// </summary>
        public void GetFindedDevicesFromServer()
        {
            try {
                if (!UserVM.ServerUser.UserGroupVM.PrivilegeVM.DEVICE_ADD)
                    return;

                IsNotBusyServer = false;           

                // Starts empty, so when the server returns no devices the loop simply does
                // nothing.
                List<IPR_FindedDevice> findeddevlist = new List<IPR_FindedDevice>();
                _thriftServiceManager.ChiefService.Execute(new Action(() => {
                    BusyReason = "Получение списка найденных камер";
                    findeddevlist = _thriftServiceManager.ChiefService.GetFindedDevices();
                }));

                foreach (IPR_FindedDevice findeddev in findeddevlist)
                {
                    AddFindedDevice(findeddev);                    
                }

            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время получения списка найденных камер. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время получения списка найденных камер. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время получения списка найденных камер. " + ex.Message);
                JournalList.Error("Ошибка во время получения списка найденных камер. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
     
        }

        /// <summary>
        /// Holds the last session list fetched from the server; the setter raises no change
        /// notification itself.
        /// </summary>
        private List<IPR_Session> onlineUsers;

        public List<IPR_Session> OnlineUsers
        {
            get
            {
                return onlineUsers;
            }

            set
            {
                onlineUsers = value;
            }
        }

        public ICommand AsyncGetOnlineUsersCommand
        {
            get
            {
                if (_asyncGetOnlineUsersCommand == null)
                {
                    _asyncGetOnlineUsersCommand = new DelegateCommand(AsyncGetOnlineUsers);
                }
                return _asyncGetOnlineUsersCommand;
            }
        }
        public void AsyncGetOnlineUsers()
        {
            Thread getUsersThread = new Thread(() =>
            {
                GetOnlineUsers();
            });
            getUsersThread.Start();
        }
        /// <summary>
        /// Needs the SERVER_CHANGE privilege and otherwise returns quietly. The list is replaced
        /// inside Execute, and the change notification is raised only after Execute returns without
        /// throwing, so on failure the UI keeps the old list.
        /// </summary>
        public void GetOnlineUsers()
        {
            try
            {
                if (!UserVM.ServerUser.UserGroupVM.PrivilegeVM.SERVER_CHANGE)
                    return;

                IsNotBusyServer = false;

                _thriftServiceManager.ChiefService.Execute(new Action(() => {
                    BusyReason = "Получение списка подключенных клиентов";
                    OnlineUsers = _thriftServiceManager.ChiefService.GetOnlineUsers();
                }));
                // Raised by hand because the OnlineUsers setter does not notify.
                OnPropertyChanged("OnlineUsers");
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время получения списка подключенных клиентов. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время получения списка подключенных клиентов. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время получения списка подключенных клиентов. " + ex.Message);
                JournalList.Error("Ошибка во время получения списка подключенных клиентов. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        #region ChangeName
        public ICommand AsyncChangeNameCommand
        {
            get
            {
                if (_asyncChangeNameCommand == null)
                {
                    _asyncChangeNameCommand = new DelegateCommand(AsyncChangeName);
                }
                return _asyncChangeNameCommand;
            }
        }
        public void AsyncChangeName()
        {
            Thread changeNameThread = new Thread(() =>
            {
                ChangeName();
            });
            changeNameThread.Start();
        }
        /// <summary>
        /// Sends DisplayNameNew to the server as the new server name. No privilege is checked here,
        /// and no local name is changed on success.
        /// </summary>
        public void ChangeName()
        {
            try
            {
                IsNotBusyServer = false;

                _thriftServiceManager.ChiefService.Execute(new Action(() => {
                    BusyReason = "Изменение имени сервера";
                    _thriftServiceManager.ChiefService.ChangeServerName(DisplayNameNew);
                }));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось сменить имя сервера. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось сменить имя сервера. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось сменить имя сервера. " + ex.Message);
                JournalList.Error("Не удалось сменить имя сервера. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region SetDebugLogLevel
        public ICommand AsyncSetDebugLogLevelCommand
        {
            get
            {
                if (_asyncSetDebugLogLevelCommand == null)
                {
                    _asyncSetDebugLogLevelCommand = new DelegateCommand(AsyncSetDebugLogLevel);
                }
                return _asyncSetDebugLogLevelCommand;
            }
        }
        /// <summary>
        /// Fixed shortcut that requests the debug level through the general path below.
        /// </summary>
        public void AsyncSetDebugLogLevel()
        {
            AsyncSetServerLogLevel(IPRecordTypes.IPR_LogLevel.IPR_DEBUG);
        }

        /// <summary>
        /// Captures level in the closure, so the new thread uses the value passed in even if the
        /// caller moves on.
        /// </summary>
        public void AsyncSetServerLogLevel(IPRecordTypes.IPR_LogLevel level)
        {
            Thread setLevelThread = new Thread(() =>
            {
                SetDebugLogLevel(level);
            });
            setLevelThread.Start();
        }
        /// <summary>
        /// Sets the server log level to whatever level is passed in, not only debug.
        /// </summary>
        public void SetDebugLogLevel(IPRecordTypes.IPR_LogLevel level)
        {
            try
            {
                IsNotBusyServer = false;

                _thriftServiceManager.ChiefService.Execute(new Action(() => {
                    BusyReason = "Изменение уровня логов сервера на " + level;
                    _thriftServiceManager.ChiefService.SetLogLevel(level);
                }));
            }
            catch (IPR_Exception ex)
            {
                // On any failure the rollback runs before logging, on both catch paths, so the
                // local log-level state is restored whatever kind of error occurred.
                SetServerLogLevelRollBack();
                Log.Warn("Не удалось сменить уровень логов сервера. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось сменить уровень логов сервера. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                SetServerLogLevelRollBack();
                Log.Error("Не удалось сменить уровень логов сервера. " + ex.Message);
                JournalList.Error("Не удалось сменить уровень логов сервера. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region ChangePlateDetectorOptions
        public ICommand AsyncChangePlateDetectorOptionsCommand
        {
            get
            {
                if (_asyncChangePlateDetectorOptionsCommand == null)
                {
                    _asyncChangePlateDetectorOptionsCommand = new DelegateCommand(AsyncChangePlateDetectorOptions);
                }
                return _asyncChangePlateDetectorOptionsCommand;
            }
        }
        public void AsyncChangePlateDetectorOptions()
        {
            Thread cppathread = new Thread(() =>
            {
                ChangePlateDetectorOptions();
            });
            cppathread.Start();
        }
        /// <summary>
        /// Sends the edited plate detector options to the server. Nothing is sent when the options
        /// view model is missing or its IsNotEqual is false; that early return still runs the
        /// finally.
        /// </summary>
        public void ChangePlateDetectorOptions()
        {
            try
            {
                if (PlateDetectorOptionsVM == null || !PlateDetectorOptionsVM.IsNotEqual)
                    return;

                IsNotBusyServer = false;

                // Converted on the calling thread before Execute, so the lambda sends a snapshot
                // taken at this point.
                IPR_PlateDetectorOptions pltopt = PlateDetectorOptionsVM.ToIPR();
                _thriftServiceManager.ChiefService.Execute(new Action(() =>
                {
                    BusyReason = "Меняем опции распознавания номера автомобиля на сервере";
                    _thriftServiceManager.ChiefService.SetServerPlateDetectorParam(pltopt);
                }));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось изменить опции распознавания номера автомобиля на " + DisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось изменить опции распознавания номера автомобиля на " + DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось изменить опции распознавания номера автомобиля на " + DisplayName + ". " + ex.Message);
                JournalList.Error("Не удалось изменить опции распознавания номера автомобиля на " + DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region ChangeStoringPeriod
        public ICommand AsyncChangeStoringPeriodCommand
        {
            get
            {
                if (_asyncChangeStoringPeriodCommand == null)
                {
                    _asyncChangeStoringPeriodCommand = new DelegateCommand(AsyncChangeStoringPeriod);
                }
                return _asyncChangeStoringPeriodCommand;
            }
        }
        public void AsyncChangeStoringPeriod()
        {
            Thread cppathread = new Thread(() =>
            {
                ChangeStoringPeriod();
            });
            cppathread.Start();
        }
        /// <summary>
        /// Sends the edited record storing period to the server. It uses the same guard, snapshot
        /// and logging pattern as the plate options: it is skipped when StoringPeriodVM is null or
        /// IsNotEqual is false.
        /// </summary>
        public void ChangeStoringPeriod()
        {
            try
            {
                if (StoringPeriodVM == null || !StoringPeriodVM.IsNotEqual)
                    return;

                IsNotBusyServer = false;

                IPR_StoringPeriod storopt = StoringPeriodVM.ToIPR();
                _thriftServiceManager.ChiefService.Execute(new Action(() =>
                {
                    BusyReason = "Меняем настройки времени хранения записей на сервере";
                    _thriftServiceManager.ChiefService.SetServerStoringPeriodParam(storopt);
                }));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось изменить настройки времени хранения записей на " + DisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось изменить настройки времени хранения записей на " + DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось изменить настройки времени хранения записей на " + DisplayName + ". " + ex.Message);
                JournalList.Error("Не удалось изменить настройки времени хранения записей на " + DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region ChangeHTTPApiServerOptions
        public ICommand AsyncChangeHTTPApiServerOptionsCommand
        {
            get
            {
                if (_asyncChangeHTTPApiServerOptionsCommand == null)
                {
                    _asyncChangeHTTPApiServerOptionsCommand = new DelegateCommand(AsyncChangeHTTPApiServerOptions);
                }
                return _asyncChangeHTTPApiServerOptionsCommand;
            }
        }
        public void AsyncChangeHTTPApiServerOptions()
        {
            Thread cppathread = new Thread(() =>
            {
                ChangeHTTPApiServerOptions();
            });
            cppathread.Start();
        }
        /// <summary>
        /// Sends the built-in HTTP API server options. It is skipped when HTTPApiServerOptionsVM is
        /// null or reports no difference through IsNotEqual.
        /// </summary>
        public void ChangeHTTPApiServerOptions()
        {
            try
            {
                if (HTTPApiServerOptionsVM == null || !HTTPApiServerOptionsVM.IsNotEqual)
                    return;

                IsNotBusyServer = false;

                // The options are taken before the busy reason is set, so they reflect the
                // editor's state when this method starts.
                IPR_HTTPApiServerOptions options = HTTPApiServerOptionsVM.ToIPR();
                _thriftServiceManager.ChiefService.Execute(new Action(() =>
                {
                    BusyReason = "Меняем настройки встроенного HTTP сервера";
                    _thriftServiceManager.ChiefService.SetHTTPApiServerOptions(options);
                }));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось изменить настройки встроенного HTTP сервера на " + DisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось изменить настройки встроенного HTTP сервера на " + DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось изменить настройки встроенного HTTP сервера на " + DisplayName + ". " + ex.Message);
                JournalList.Error("Не удалось изменить настройки встроенного HTTP сервера на " + DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region ChangeApiCheckPlateOptions
        public ICommand AsyncChangeApiCheckPlateOptionsCommand
        {
            get
            {
                if (_asyncChangeApiCheckPlateOptionsCommand == null)
                {
                    _asyncChangeApiCheckPlateOptionsCommand = new DelegateCommand(AsyncChangeApiCheckPlateOptions);
                }
                return _asyncChangeApiCheckPlateOptionsCommand;
            }
        }
        public void AsyncChangeApiCheckPlateOptions()
        {
            Thread cppathread = new Thread(() =>
            {
                ChangeApiCheckPlateOptions();
            });
            cppathread.Start();
        }
        /// <summary>
        /// Sends the external plate access-list request options. This runs only through its own
        /// command; ChangeGeneralOptions does not call it.
        /// </summary>
        public void ChangeApiCheckPlateOptions()
        {
            try
            {
                if (ApiCheckPlateOptionsVM == null || !ApiCheckPlateOptionsVM.IsNotEqual)
                    return;

                IsNotBusyServer = false;
                
                IPR_ApiCheckPlateOptions options = ApiCheckPlateOptionsVM.ToIPR();
                _thriftServiceManager.ChiefService.Execute(new Action(() =>
                {
                    BusyReason = "Меняем настройки запроса, списка доступа для номера, из внешнего сервера";                    
                    _thriftServiceManager.ChiefService.SetApiCheckPlateOptions(options);
                }));
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось изменить настройки запроса, списка доступа для номера, из внешнего сервера на " + DisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось изменить настройки запроса, списка доступа для номера, из внешнего сервера на " + DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось изменить настройки запроса, списка доступа для номера, из внешнего сервера на " + DisplayName + ". " + ex.Message);
                JournalList.Error("Не удалось изменить настройки запроса, списка доступа для номера, из внешнего сервера на " + DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region ChangeGeneralOptions
        public ICommand AsyncChangeGeneralOptionsCommand
        {
            get
            {
                if (_asyncChangeGeneralOptionsCommand == null)
                {
                    _asyncChangeGeneralOptionsCommand = new DelegateCommand(AsyncChangeGeneralOptions);
                }
                return _asyncChangeGeneralOptionsCommand;
            }
        }
        public void AsyncChangeGeneralOptions()
        {
            Thread acgoThread = new Thread(() =>
            {
                ChangeGeneralOptions();
            });
            acgoThread.Start();
        }
        /// <summary>
        /// Applies the three general option groups one after another on the same thread: HTTP API,
        /// then plate detector, then storing period. Each call catches and logs its own errors, so
        /// a failure in one does not stop the next. Each call also sets IsNotBusyServer back to
        /// true in its finally, so the flag is briefly true between steps.
        /// </summary>
        public void ChangeGeneralOptions()
        {
            ChangeHTTPApiServerOptions();

            ChangePlateDetectorOptions();

            ChangeStoringPeriod();
            
        }
        #endregion

        #region CancelToCurrentGeneral
        public ICommand CancelToCurrentGeneralCommand
        {
            get
            {
                if (_cancelToCurrentGeneralCommand == null)
                {
                    _cancelToCurrentGeneralCommand = new DelegateCommand(CancelToCurrentGeneral);
                }
                return _cancelToCurrentGeneralCommand;
            }
        }
        /// <summary>
        /// Tells each general options editor that exists to go back to its current values, so
        /// editors that are null are skipped. ApiCheckPlateOptionsVM is not reset here.
        /// </summary>
        public void CancelToCurrentGeneral()
        {
            if (PlateDetectorOptionsVM != null)
                PlateDetectorOptionsVM.CancelToCurrent();
            if (StoringPeriodVM != null)
                StoringPeriodVM.CancelToCurrent();
            if (HTTPApiServerOptionsVM != null)
                HTTPApiServerOptionsVM.CancelToCurrent();
        }
        #endregion

        /// <summary>
        /// Typed command: the bound parameter must be a DeviceBase, which is passed to AddDevice.
        /// </summary>
        public ICommand AddDeviceCommand
        {
            get
            {
                if (_addDeviceCommand == null)
                {
                    _addDeviceCommand = new DelegateCommand<DeviceBase>(AddDevice);
                }
                return _addDeviceCommand;
            }
        }

        /// <summary>
        /// Loads saved per-camera client settings for this server from an XML file named after ID.
        /// </summary>
        public void LoadClientCameraConfigList()
        {
            try
            {
                // The same locker guards loading, saving and lookup, so
                // GetLoadedClientCameraConfig never sees the list while it is being replaced.
                lock (_clientCameraConfigListLocker)
                {
                    XmlSerializer x = new XmlSerializer(typeof(List<ClientCameraConfig>));
                    // With no file, the method returns and any list already in memory is kept.
                    if (!File.Exists(_configPath.FullConfigName(ID + "_camclientlist.xml")))
                        return;

                    // Use the Deserialize method to restore the object's state.
                    using (TextReader reader = new StreamReader(_configPath.FullConfigName(ID + "_camclientlist.xml")))
                        _clientCameraConfigList = (List<ClientCameraConfig>)x.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is journaled and logged, and the in-memory list stays as
                // it was, because the assignment only happens after Deserialize succeeds.
                JournalList.Warning("Не удалось загрузить конфигурацию " + ID + "camclientlist.xml. " + ex.Message, true);
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Writes the client settings of every DeviceVM now in DeviceList to this server's XML
        /// file. The in-memory _clientCameraConfigList is not updated. Errors are only logged.
        /// </summary>
        public void SaveClientCameraConfigList()
        {
            try
            {
                List<ClientCameraConfig> camconfiglist = new List<ClientCameraConfig>();
                // The configs are copied while DeviceList is locked, and the file is written after
                // that lock is released, so slow disk I/O does not hold up other users of
                // DeviceList.
                DeviceList.Lock();
                try
                {
                    // Only DeviceVM entries have a ClientCameraConfigObj; other entries in
                    // DeviceList are skipped by OfType.
                    foreach (DeviceVM devvm in DeviceList.OfType<DeviceVM>())
                    {
                        camconfiglist.Add(devvm.ClientCameraConfigObj.Config);
                    }
                }
                finally
                {
                    DeviceList.Unlock();
                }

                lock (_clientCameraConfigListLocker)
                {
                    XmlSerializer writer = new XmlSerializer(typeof(List<ClientCameraConfig>));

                    TextWriter writerf = new StreamWriter(_configPath.FullConfigName(ID + "_camclientlist.xml"));
                    writer.Serialize(writerf, camconfiglist);
                    writerf.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Looks up saved settings by camera ID under the config lock. When nothing matches, it
        /// returns a new ClientCameraConfig for that ID, so callers always get a config object.
        /// </summary>
        public ClientCameraConfig GetLoadedClientCameraConfig(string id)
        {
            ClientCameraConfig item;
            lock (_clientCameraConfigListLocker)
            {
                item = _clientCameraConfigList.FirstOrDefault(i => i.CamID == id);
            }
            if (item != null)
                return item;

            return new ClientCameraConfig(id);
        }

        /// <summary>
        /// Wraps a server device in a DeviceVM, adds it to both device lists, and updates discovery
        /// flags and this server's grid template. A null device does nothing.
        /// </summary>
        public void AddDevice(DeviceBase device)
        {
            // When MultiDevice is 0, a device whose ID is already present is ignored. With any
            // other MultiDevice value, the same ID can be added again.
            if (device!=null && this.Main.MultiDevice==0 && GetDeviceByID(device.ID) != null)
                return;

            if (device != null)
                    {
                // The new view model gets the saved client config for its ID, a fresh config when
                // none was saved, and whether its plate rectangle is shown.
                DeviceVM devvm = new DeviceVM(device, GetLoadedClientCameraConfig(device.ID), this, _thriftServiceManager, CheckDeviceWithShowedPlateRect(device.ID));
                devvm.BrushColor = new SolidColorBrush(GetNextMarkColor());
                // Initial parameters are fetched from the server before the device appears in
                // DeviceList and CommonDeviceList.
                devvm.GetInitParamFromServer();
                DeviceList.Add(devvm);
                CommonDeviceList.Add(devvm);

                //найденное устройство на котором запустили сервер делаем AlreadyAdded
                if (devvm.Protocol != IPR_ProtocolType.IPR_ANDROID_DEVICE)
                {
                    // Android devices are not matched against discovery results. Other devices
                    // look up the found entry by their connect string so discovery shows them as
                    // added.
                    IPR_FindedDeviceVM findevm = GetFindedDeviceByHost(devvm.ConnectStr);
                    if (findevm != null)
                        findevm.IsAlreadyAdded = true;
                }
               
                // Grid template changes run on the UI dispatcher at Input priority, because this
                // method can be called from worker threads.
                HelperFunc.RunInDispatcher(() =>
                    {
                        // The template is looked up by this server's ID. A template marked removed
                        // is restored when a device arrives for it.
                        GridTemplateVM gridTemplate = Main.GridTemplateList.GetOnID(ID);
                        if (gridTemplate != null)
                        {
                            if (gridTemplate.IsRemoved)
                            {
                                gridTemplate.IsRemoved = false;
                            }

                            if (!gridTemplate.ExistDevice(devvm))
                            {
                                // Android devices are placed in the grid only when this server is
                                // local; other devices are always placed, unless the template
                                // already holds them.
                                if (devvm.Protocol != IPR_ProtocolType.IPR_ANDROID_DEVICE || IsLocal)
                                {
                                    gridTemplate.AddGridTemplateItemMy(devvm);                                    
                                }
                            }
                    
                        }
                    }, System.Windows.Threading.DispatcherPriority.Input);


                   
               
            }
        }

        /// <summary>
        /// Undoes what AddDevice set up: it clears the discovery flag and detaches the plate
        /// reader's camera from this device. Those steps are in try, so an error in them is logged,
        /// but the removal from CommonDeviceList and the base list still runs afterwards.
        /// </summary>
        protected override void RemoveDevice(DeviceBaseVM item)
        {
            
            try
            {
                if (item.Protocol != IPR_ProtocolType.IPR_ANDROID_DEVICE)
                {
                    // Same host match as in AddDevice, used here to clear the flag so discovery
                    // shows the camera as addable again.
                    IPR_FindedDeviceVM findevm = GetFindedDeviceByHost(item.ConnectStr);
                    if (findevm != null)
                        findevm.IsAlreadyAdded = false;
                }

                if (PlateReader !=null)
                {
                    CameraPlateVM cempleteVM = PlateReader.GetCameraPlateByID(item.ID);
                    if (cempleteVM != null)
                    {
                        // Replaced with an empty weak reference, so the plate view model no longer
                        // reaches the removed device.
                        cempleteVM.Device = new WeakReference(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления устройства " + ex.Message);
            }
            CommonDeviceList.Remove(item);            
            base.RemoveDevice(item);
        }
               
        /// <summary>
        /// Removes every executing device. IDs are collected under the lock first, and the removals
        /// run after the lock is released, so each removal does not run while the list is being
        /// enumerated.
        /// </summary>
        protected void ClearExecutingDeviceList()
        {
            try
            {
                List<string> executingDevicesDeleted = new List<string>();
                ExecutingDeviceList.Lock();

                try
                {
                    foreach (var execdev in ExecutingDeviceList)
                    {
                        executingDevicesDeleted.Add(execdev.ID);
                    }
                }
                finally
                {
                    ExecutingDeviceList.Unlock();
                }
                foreach (var execdevid in executingDevicesDeleted)
                {
                    // Each item is looked up again by ID, because earlier removals may already
                    // have changed the list.
                    RemoveExecutingDevice(GetExecutingDeviceByID(execdevid));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления исполнительных устройств " + ex.Message);
            }
            finally
            {
                // Runs even when a removal throws, so the list is always empty when the method
                // returns.
                ExecutingDeviceList.Clear();
            }
        }       

        /// <summary>
        /// Same pattern for executing actions: snapshot the IDs under the lock, remove each by ID,
        /// then clear the list in finally so it ends empty.
        /// </summary>
        protected void ClearExecutingActionList()
        {
            try
            {
                List<string> executingActionDeleted = new List<string>();
                ExecutingActionList.Lock();

                try
                {
                    foreach (var execaction in ExecutingActionList)
                    {
                        executingActionDeleted.Add(execaction.ID);
                    }
                }
                finally
                {
                    ExecutingActionList.Unlock();
                }
                foreach (var execactionid in executingActionDeleted)
                {
                    RemoveExecutingAction(GetExecutingActionByID(execactionid));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления действий" + ex.Message);
            }
            finally
            {
                ExecutingActionList.Clear();
            }
        }

        /// <summary>
        /// Same pattern for executing conditions: snapshot the IDs under the lock, remove each by
        /// ID outside the lock, and always clear the list at the end.
        /// </summary>
        protected void ClearExecutingConditionList()
        {          

            try
            {
                List<string> executingConditionDeleted = new List<string>();
                ExecutingConditionList.Lock();

                try
                {
                    foreach (var execcondition in ExecutingConditionList)
                    {
                        executingConditionDeleted.Add(execcondition.ID);
                    }
                }
                finally
                {
                    ExecutingConditionList.Unlock();
                }
                foreach (var execconditionid in executingConditionDeleted)
                {
                    RemoveExecutingCondition(GetExecutingConditionByID(execconditionid));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления условия" + ex.Message);
            }
            finally
            {
                ExecutingConditionList.Clear();
            }
        }

        /// <summary>
        /// Same pattern for executing triggers, with one extra step at the end.
        /// </summary>
        protected void ClearExecutingTriggerList()
        {
            try
            {
                List<string> executingTriggerDeleted = new List<string>();
                ExecutingTriggerList.Lock();

                try
                {
                    foreach (var exectrigger in ExecutingTriggerList)
                    {
                        executingTriggerDeleted.Add(exectrigger.ID);
                    }
                }
                finally
                {
                    ExecutingTriggerList.Unlock();
                }
                foreach (var exectriggerid in executingTriggerDeleted)
                {
                    RemoveExecutingTrigger(GetExecutingTriggerByID(exectriggerid));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления триггера" + ex.Message);
            }
            finally
            {
                ExecutingTriggerList.Clear();
                // A pending trigger-gate selection is also dropped, so no trigger being added
                // outlives the cleared list.
                TriggerGateToAdd = null;
            }
        }

        /// <summary>
        /// Takes down all client-side devices of this server. Settings are saved first because
        /// SaveClientCameraConfigList reads from DeviceList, and after the removals below there
        /// would be nothing to save.
        /// </summary>
        protected void DisconnectDevices()
        {
            try
            {
                SaveClientCameraConfigList();
                List<string> devicesDeleted = new List<string>();
                DeviceList.Lock();
                try
                {
                    foreach (var device in DeviceList.OfType<DeviceVM>())
                    {
                        devicesDeleted.Add(device.ID);
                    }
                }
                finally
                {
                    DeviceList.Unlock();
                }
                // Each device goes through RemoveDevice so its discovery flag, plate reader link
                // and CommonDeviceList entry are cleaned up, not only the list entry.
                foreach (var devid in devicesDeleted)
                {
                    RemoveDevice(GetDeviceByID(devid));
                }

            }
            catch (Exception ex)
            {
                Log.Error("Исключение во время удаления устройств " + ex.Message);
            }
            finally
            {                
                // Empties DeviceList even if a removal threw, including any entries that are not
                // DeviceVM and were skipped above.
                DeviceList.Clear();
            }

            // Runs outside the try above, so executing devices and the common list are cleared
            // even when removing devices failed.
            ClearExecutingDeviceList();

            CommonDeviceList.Clear();           
           
        }

    }
}
