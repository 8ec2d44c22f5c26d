/*
 * Sends removal and restart requests to a remote server, looks up items in the server-side
 * collections, reloads storage groups, user groups and users, retries lost connections on a timer,
 * and turns polled server events into view-model updates. Each remote call runs through
 * _thriftServiceManager.ChiefService.Execute. Before it, IsNotBusyServer is set to false, and
 * BusyReason names the operation. A finally block sets IsNotBusyServer back to true. Events start
 * at getListEventsTimer_Tick, which fetches a batch on a thread-pool thread. ParseListEvents then
 * routes each event by type, and ParseMediaServerEvent handles media-server events. The lookups
 * take a collection's Lock before searching and call Unlock in a finally, so returning from inside
 * the try still releases the lock.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public partial class ServerClientVM : ServerClientBaseVM
    {
        /// <summary>
        /// Maps plate letters, both Cyrillic and Latin, to the Russian words used to speak them
        /// aloud. The map is built once, on the first Russian plate that is spoken, and is reused
        /// after that. Looking up a letter that has no entry throws KeyNotFoundException. The try
        /// around the speech formatting catches it.
        /// </summary>
        private Dictionary<char, string> _dicRusLetterSpeak;

        /// <summary>
        /// Asks the server to delete the recognised plates of one plate camera. The camera is found
        /// by CamID, and its DeviceDisplayName is used in every message. A null parameter, a
        /// missing PlateReader or an unknown camera only logs a warning. In those cases it returns
        /// before touching the busy flag.
        /// </summary>
        public void RemovePlateCamOnServer(IPR_RemovePlateCamParam removeplatecamparam)
        {
            if (removeplatecamparam == null)
            {
                Log.Warn("removeplatecamparam == null");
                return;
            }
            if (PlateReader == null)
            {
                Log.Warn("PlateReader == null");
                return;
            }
            // The lookup runs before any remote call, so a camera that this client does not know
            // about is never sent to the server.
            var removecamplate = PlateReader.GetCameraPlateByID(removeplatecamparam.CamID);
            if (removecamplate == null)
            {
                Log.Warn("removecamplate == null");
                return;
            }
            try
            {
                // The busy flag is cleared only after all guards pass, so an early return leaves
                // it unchanged.
                IsNotBusyServer = false;
                // BusyReason is set inside the delegate, so the busy text is in place when Execute
                // runs the remote removal.
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Удаляем распознанные номера на " + removecamplate.DeviceDisplayName;
                                                               _thriftServiceManager.ChiefService.RemovePlateCam(removeplatecamparam);
                                                           });
                // This success message is reached only if Execute returned without throwing.
                var message = "Удалены распознанные номера на " + removecamplate.DeviceDisplayName + " с сервера " + DisplayName + ".";
                Log.Info(message);
                JournalList.Info(message, true);
            }
            catch (IPR_Exception ex)
            {
                // Server-side failures arrive as IPR_Exception. Their Level decides the journal
                // severity, and Mymessage carries the server's text. Any other exception is logged
                // as an error below.
                Log.Warn("Ошибка во время удаления распознанных номеров " + removecamplate.DeviceDisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время удаления распознанных номеров " + removecamplate.DeviceDisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время удаления распознанных номеров " + removecamplate.DeviceDisplayName + ". " + ex.Message);
                JournalList.Error("Ошибка во время удаления распознанных номеров " + removecamplate.DeviceDisplayName + ". " + ex.Message, true);
            }
            finally
            {
                // Restores the busy flag on success and on both failure paths, so the client does
                // not stay marked busy.
                IsNotBusyServer = true;
            }
        }

        #region AsyncRemoveExecutingDeviceOnServerCommand

        /// <summary>
        /// Creates the command on the first get and hands back the same instance afterwards. Its
        /// string parameter is the id of the executing device to remove.
        /// </summary>
        public ICommand AsyncRemoveExecutingDeviceOnServerCommand
        {
            get
            {
                if (_asyncRemoveExecutingDeviceOnServerCommand == null)
                {
                    _asyncRemoveExecutingDeviceOnServerCommand = new DelegateCommand<string>(AsyncRemoveExecutingDeviceOnServer);
                }
                return _asyncRemoveExecutingDeviceOnServerCommand;
            }
        }

        /// <summary>
        /// Starts the removal on a new thread, so the remote call does not block the caller. Every
        /// call starts its own thread, and nothing here stops two removals from running at once.
        /// </summary>
        public void AsyncRemoveExecutingDeviceOnServer(string removeid)
        {
            var t = new Thread(() => RemoveExecutingDeviceOnServer(removeid));
            t.Start();
        }

        /// <summary>
        /// Removes one executing device from the server by id. The device is looked up locally
        /// first so that its Name can appear in the busy text and the messages. A null id, or an id
        /// with no local device, logs a warning and returns without a remote call.
        /// </summary>
        public void RemoveExecutingDeviceOnServer(string removeid)
        {
            if (removeid == null)
            {
                Log.Warn("removeid == null");
                return;
            }
            var removeexecdev = GetExecutingDeviceByID(removeid);
            if (removeexecdev == null)
            {
                Log.Warn("removeexecdev == null");
                return;
            }
            try
            {
                // Cleared only after both guards pass; the finally below sets it back to true in
                // every outcome of the call.
                IsNotBusyServer = false;
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Удаляем устройство " + removeexecdev.Name;
                                                               _thriftServiceManager.ChiefService.RemoveExecutingDevice(removeid);
                                                           });
                // Reached only when the server call completed without throwing.
                var message = "Удалено устройство " + removeexecdev.Name + " с сервера " + DisplayName + ".";
                Log.Info(message);
                JournalList.Info(message, true);
            }
            catch (IPR_Exception ex)
            {
                // IPR_Exception is caught before Exception, so server-reported errors keep their
                // own level. Everything else is logged as an error.
                Log.Warn("Ошибка во время удаления устройства " + removeexecdev.Name + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время удаления устройства " + removeexecdev.Name + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время удаления устройства " + removeexecdev.Name + ". " + ex.Message);
                JournalList.Error("Ошибка во время удаления устройства " + removeexecdev.Name + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        #endregion //AsyncRemoveExecutingDeviceOnServerCommand

        /// <summary>
        /// Sets IsForAdd on every found device to the same value, as used for a select-all or
        /// clear-all toggle. The whole loop runs under the list lock.
        /// </summary>
        public void FindedDeviceListIsForAddCheckUncheck(bool check)
        {
            // Holds the lock for the whole loop, and the finally releases it even if a setter
            // throws.
            FindedDeviceList.Lock();
            try
            {
                foreach (var dvm in FindedDeviceList)
                {
                    dvm.IsForAdd = check;
                }
            }
            finally
            {
                FindedDeviceList.Unlock();
            }
        }

        /// <summary>
        /// Counts only StorageVM entries; any other kind of entry in ServerStorageList is skipped.
        /// The count is read under the list lock, and 0 is returned for an empty list.
        /// </summary>
        public int GetStorageCount()
        {
            int res = 0;
            ServerStorageList.Lock();
            try
            {
                res = ServerStorageList.OfType<StorageVM>().Count();
            }
            finally
            {
                ServerStorageList.Unlock();
            }
            return res;
        }

        /// <summary>
        /// Returns the first StorageVM whose ID equals id, or null if none matches. Entries of
        /// other types are filtered out by OfType before the compare.
        /// </summary>
        public StorageVM GetStorageByID(string id)
        {
            ServerStorageList.Lock();
            try
            {
                // Returning from inside the try is fine, because the finally still runs Unlock.
                return ServerStorageList.OfType<StorageVM>().FirstOrDefault(stor => stor.ID == id);
            }
            finally
            {
                ServerStorageList.Unlock();
            }
        }

        /// <summary>
        /// Searches every entry of ServerGroupStorageList by ID, with no type filter, and returns
        /// the first match or null.
        /// </summary>
        public GroupStorageBaseVM GetGroupStorageByID(string id)
        {
            ServerGroupStorageList.Lock();
            try
            {
                return ServerGroupStorageList.FirstOrDefault(grstor => grstor.ID == id);
            }
            finally
            {
                ServerGroupStorageList.Unlock();
            }
        }

        /// <summary>
        /// Only IPR_UserGroupVM entries are searched; other entries in the list are skipped by
        /// OfType.
        /// </summary>
        public IPR_UserGroupVM GetUserGroupByID(string id)
        {
            ServerUserGroupList.Lock();
            try
            {
                return ServerUserGroupList.OfType<IPR_UserGroupVM>().FirstOrDefault(ug => ug.ID == id);
            }
            finally
            {
                ServerUserGroupList.Unlock();
            }
        }

        /// <summary>
        /// Scans groups in list order and then users in each group, returning the first user whose
        /// Login equals login. If the same login appears in two groups, the earlier group wins.
        /// Groups whose UserVMList is null are skipped, and the result is null when nothing
        /// matches.
        /// </summary>
        public IPR_UserVM GetUserByLogin(string login)
        {
            ServerUserGroupList.Lock();
            try
            {
                foreach (var ug in ServerUserGroupList.OfType<IPR_UserGroupVM>())
                {
                    // Skips groups whose user list has not been filled, so iterating does not
                    // throw on null.
                    if (ug.UserVMList != null)
                    {
                        foreach (var u in ug.UserVMList)
                        {
                            if (u.Login == login)
                            {
                                return u;
                            }
                        }
                    }
                }
                return null;
            }
            finally
            {
                ServerUserGroupList.Unlock();
            }
        }

        /// <summary>
        /// Uses the same scan as GetUserByLogin but returns the group that holds the first matching
        /// user instead of the user. The first group in list order wins, and the result is null if
        /// no user has that login.
        /// </summary>
        public IPR_UserGroupVM GetUserGroupByUserLogin(string login)
        {
            ServerUserGroupList.Lock();
            try
            {
                foreach (var ug in ServerUserGroupList.OfType<IPR_UserGroupVM>())
                {
                    if (ug.UserVMList != null)
                    {
                        foreach (var u in ug.UserVMList)
                        {
                            if (u.Login == login)
                            {
                                return ug;
                            }
                        }
                    }
                }
                return null;
            }
            finally
            {
                ServerUserGroupList.Unlock();
            }
        }

        /// <summary>
        /// Finds a drive by exact Disk string under the drive list's lock, and returns null if none
        /// matches.
        /// </summary>
        public ServerDriveVM GetDriveByDisk(string disk)
        {
            ServerDriveList.Lock();
            try
            {
                return ServerDriveList.FirstOrDefault(drive => drive.Disk == disk);
            }
            finally
            {
                ServerDriveList.Unlock();
            }
        }

        /// <summary>
        /// Compares host parts only, using GetAddressHost on both the stored Url and the given
        /// host.
        /// </summary>
        public IPR_FindedDeviceVM GetFindedDeviceByHost(string host)
        {
            FindedDeviceList.Lock();
            try
            {
                // Matches devices by host only, so any port or path difference is ignored. A
                // missing URL throws, and the method then returns null instead of failing.
                return FindedDeviceList.FirstOrDefault(dvm => GetAddressHost(dvm.Url) == GetAddressHost(host));
            }
            catch (Exception ex)
            {
                // The host is written before the message, so the warning shows which lookup
                // failed.
                Log.Warn(host + " " + ex.Message);
                return null;
            }
            finally
            {
                FindedDeviceList.Unlock();
            }
        }

        //---------------------вх. запросы

        private void GetGroupStorageListFromServer()
        {
            // Storage groups are loaded only when the server reports the video-recorder
            // capability. Otherwise the method returns and the current list stays as it is.
            if (!Capabilities.IsVideoRecorder)
            {
                return;
            }
            try
            {
                // This method has no catch, so a failed remote call propagates to the caller. The
                // finally still restores the busy flag.
                IsNotBusyServer = false;
                List<IPR_GroupStorage> groupstorlist = new List<IPR_GroupStorage>();
                // The list is fetched before ServerGroupStorageList is cleared, so a failed fetch
                // leaves the previous contents in place.
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Получаем список групп хранилищ";
                                                               groupstorlist = _thriftServiceManager.ChiefService.GetGroupStorageList();
                                                           });
                ServerGroupStorageList.Clear();
                // The add entry goes in first, so it sits at the top of the list, ahead of the
                // groups from the server.
                var gsavm = new GroupStorageAddVM(this);
                ServerGroupStorageList.Add(gsavm);
                foreach (var gs in groupstorlist)
                {
                    // Each server group is passed to AddGroupStorage in the order the server
                    // returned them.
                    AddGroupStorage(gs);
                }
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Reloads user groups from the server. The fetch comes first, then Clear, then the add
        /// entry at the top, then each group in server order. Failures are logged and written to
        /// the journal, so a failed fetch leaves the old list unchanged.
        /// </summary>
        private void GetUserGroupListFromServer()
        {
            try
            {
                IsNotBusyServer = false;
                List<IPR_UserGroup> usergrouplist = new List<IPR_UserGroup>();
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Получаем список групп пользователей";
                                                               usergrouplist = _thriftServiceManager.ChiefService.GetUserGroupList();
                                                           });
                // Cleared only after a successful fetch; an exception from Execute jumps to a
                // catch before this point.
                ServerUserGroupList.Clear();
                var ugavm = new IPR_UserGroupAddVM(this);
                ServerUserGroupList.Add(ugavm);
                foreach (var ug in usergrouplist)
                {
                    AddEditUserGroup(ug);
                }
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось получить список групп пользователей. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить список групп пользователей. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить список групп пользователей. " + ex.Message);
                JournalList.Error("Не удалось получить список групп пользователей. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Fetches all users and passes each one to AddEditUser. Unlike the group reload, nothing
        /// is cleared here first. Failures are logged and written to the journal rather than
        /// thrown.
        /// </summary>
        private void GetUserListFromServer()
        {
            try
            {
                IsNotBusyServer = false;
                List<IPR_User> userlist = new List<IPR_User>();
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Получаем список пользователей";
                                                               userlist = _thriftServiceManager.ChiefService.GetUserList();
                                                           });
                foreach (var u in userlist)
                {
                    AddEditUser(u);
                }
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось получить список пользователей. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить список пользователей. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить список пользователей. " + ex.Message);
                JournalList.Error("Не удалось получить список пользователей. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        //---------------------Делегаты вызываемых событий---------------------
        //Рестарт сервиса распознавания
        public void AsyncRestartServer()
        {
            try
            {
                // Runs RestartServer on a new thread, so the caller returns at once. The catch
                // covers only creating and starting the thread, not the restart itself, whose
                // errors are handled inside RestartServer.
                var t = new Thread(RestartServer);
                t.Start();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Sends a restart request with the busy flag cleared and BusyReason set. An IPR_Exception
        /// is journalled at its server level, any other exception as an error, and the busy flag is
        /// restored in every case.
        /// </summary>
        public void RestartServer()
        {
            try
            {
                IsNotBusyServer = false;
                _thriftServiceManager.ChiefService.Execute(() =>
                                                           {
                                                               BusyReason = "Перезапуск";
                                                               _thriftServiceManager.ChiefService.RestartServer();
                                                           });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось перезапустить сервер " + DisplayName + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось перезапустить сервер " + DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось перезапустить сервер " + DisplayName + ". " + ex.Message);
                JournalList.Error("Не удалось перезапустить сервер " + DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Returns the first TriggerGateVM with a matching ID, or null. Unlike the other lookups,
        /// this one searches TriggerGateList without taking a lock.
        /// </summary>
        public TriggerGateVM GetGateByID(string id)
        {
            return TriggerGateList.OfType<TriggerGateVM>().FirstOrDefault(dvm => dvm.ID == id);
        }

        #region Авторматическое переподключение

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so bindings are not
        /// notified when the same value is set again.
        /// </summary>
        public bool IsNeedReconnect
        {
            get { return _isNeedReconnect; }
            set
            {
                if (value == _isNeedReconnect)
                {
                    return;
                }
                _isNeedReconnect = value;
                OnPropertyChanged("IsNeedReconnect");
            }
        }

        /// <summary>
        /// The attempt counter is reset before the timer starts, so every new reconnect cycle gets
        /// the full number of attempts.
        /// </summary>
        protected void StartAutoReconnect()
        {
            _reconnectCount = 0;
            _reconnectServerTimer.Start();
            IsNeedReconnect = true;
        }

        /// <summary>
        /// Stops the timer and clears IsNeedReconnect, which ends the current reconnect cycle.
        /// </summary>
        protected void StopAutoReconnect()
        {
            _reconnectServerTimer.Stop();
            IsNeedReconnect = false;
        }

        /// <summary>
        /// Each tick makes one connection attempt while the counter is below _maxReconnectCount.
        /// Once the limit is reached, the tick stops auto-reconnect. For example, with a maximum of
        /// 3, ticks one to three call AsyncConnect and raise the counter to 3, and the fourth tick
        /// stops the timer without another attempt.
        /// </summary>
        private void reconnectServerTimer_Tick(object sender, EventArgs e)//таймер выполняет эту функцию, пока не получит ответ от сервера
        {
            if (_reconnectCount < _maxReconnectCount)
            {
                AsyncConnect();
            }
            else
            {
                // Returns straight away, so the counter is not raised after stopping.
                StopAutoReconnect();
                return;
            }
            _reconnectCount++;
        }

        #endregion Авторматическое переподключение

        /// <summary>
        /// Writes a server message to the journal at the level the server set, with Strparam as its
        /// text.
        /// </summary>
        protected void ShowMessageFromServer(IPR_ServerEvent ev)
        {
            JournalList.LevelLog(ev.Messagelevel, ev.Strparam, true);
        }

        #region Получение событий

        /// <summary>
        /// Polls the event service for a batch of events and parses them on a thread-pool thread,
        /// so the tick itself does not wait on the network.
        /// </summary>
        private void getListEventsTimer_Tick(object sender, EventArgs e)
        {
            // Skips this tick while an earlier fetch is still marked as running, so polls do not
            // pile up.
            if (_isGetListEventsRun)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(delegate
                                         {
                                             List<IPR_EventResult> ListEventResult = null;
                                             try
                                             {
                                                 // Marks the fetch as running, and the finally clears
                                                 // the mark whatever the outcome.
                                                 _isGetListEventsRun = true;
                                                 // InitOpen runs before every ListEvents call.
                                                 _thriftServiceManager.EventService.InitOpen();
                                                 ListEventResult = _thriftServiceManager.EventService.ListEvents();
                                             }
                                             catch (IPR_Exception ex)
                                             {
                                                 // On a server-reported error the batch is dropped
                                                 // and the connection is closed through Disconnect,
                                                 // with the server's text as the reason.
                                                 Log.Warn("Ошибка получения событий от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). Server: " + ex.Mymessage);
                                                 JournalList.LevelLog(ex.Level, "Ошибка получения событий от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). Server: " + ex.Mymessage, true);
                                                 //при этой ошибке, сервер жив, но перестал отвечать, нам нелья продолжать запрашивать события, лучше разорвать соединение
                                                 Disconnect("Ошибка получения событий от сервера. " + ex.Mymessage);
                                             }
                                             catch (Exception ex)
                                             {
                                                 // Any other failure is treated as an unresponsive
                                                 // server, and the client disconnects with a fixed
                                                 // reason.
                                                 Log.Error("Ошибка получения событий от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + ex.Message);
                                                 Disconnect("Сервер не отвечает.");
                                             }
                                             finally
                                             {
                                                 // Cleared before parsing, so the next tick can start
                                                 // a new fetch while this batch is still being
                                                 // handled.
                                                 _isGetListEventsRun = false;
                                             }
                                             // Runs after the try as well, but on either failure
                                             // path ListEventResult is still null, and
                                             // ParseListEvents returns at once.
                                             ParseListEvents(ListEventResult);
                                         });
        }

        /// <summary>
        /// Handles events one at a time in the order received. A null batch does nothing.
        /// </summary>
        private void ParseListEvents(List<IPR_EventResult> evlist)
        {
            if (evlist == null)
            {
                return;
            }
            foreach (var ev in evlist)
            {
                // Only server, device and media-server events are routed. Any other event type
                // falls through the switch and is ignored.
                switch (ev.Type)
                {
                    case IPR_EventType.EV_TYPE_SERVER:
                        ParseServerEvent(ev.Serverevent);
                        break;
                    case IPR_EventType.EV_TYPE_DEVICE:
                        ParseDeviceEvent(ev.Deviceevent);
                        break;
                    case IPR_EventType.EV_TYPE_MEDIASERVER:
                        ParseMediaServerEvent(ev.Msevent);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies a single media-server event to the client view models. Thrift's __isset flags
        /// show whether an optional field was sent, and a required field that is missing only logs
        /// a warning. An IPR_Exception raised while handling the event is logged at its own level,
        /// any other exception as an error, and neither stops later events in the batch.
        /// </summary>
        private void ParseMediaServerEvent(MS_ServerEvent ev)
        {
            try
            {
                switch (ev.Type)
                {
                    case MS_ServerEventType.EV_MS_ECONOMMODE_PLATE_DETECTOR:
                        // Strparam holds a device id here. Both it and EconomMode must be present
                        // before a device is changed.
                        if (!ev.__isset.strparam)
                        {
                            Log.Warn("В событии EV_MS_ECONOMMODE_PLATE_DETECTOR не установлен параметр strparam");
                            break;
                        }
                        else if (!ev.__isset.economMode)
                        {
                            Log.Warn("В событии EV_MS_ECONOMMODE_PLATE_DETECTOR не установлен параметр EconomMode");
                            break;
                        }
                        else
                        {
                            // The id is resolved to a DeviceVM. If no device matches, or it is not
                            // a DeviceVM, the event is ignored.
                            var pddvm = GetDeviceByID(ev.Strparam) as DeviceVM;
                            if (pddvm != null)
                            {
                                pddvm.PlateDetectEconomMode = ev.EconomMode;
                            }
                        }
                        break;

                    // Carries a device id in Strparam and a frame value in I32param, which is
                    // copied to FrameOnPlateDetector.
                    case MS_ServerEventType.EV_MS_SKIP_FRAME_ON_PLATE_DETECTOR:
                        if (!ev.__isset.strparam)
                        {
                            Log.Warn("В событии EV_MS_SKIP_FRAME_ON_PLATE_DETECTOR не установлен параметр strparam");
                            break;
                        }
                        else if (!ev.__isset.i32param)
                        {
                            Log.Warn("В событии EV_MS_SKIP_FRAME_ON_PLATE_DETECTOR не установлен параметр I32param");
                            break;
                        }
                        else
                        {
                            var pddvm = GetDeviceByID(ev.Strparam) as DeviceVM;
                            if (pddvm != null)
                            {
                                pddvm.FrameOnPlateDetector = ev.I32param;
                            }
                        }
                        break;

                    case MS_ServerEventType.EV_MS_PLATE_CAM_ADDED:
                        if (PlateReader != null)
                        {
                            // A new plate camera triggers a reload of the full plate camera list
                            // from the server, then a rebuild of the combined plate list.
                            PlateReader.GetPlateCamListFromServer(_thriftServiceManager.ChiefService, false);
                            //обновлению списка объединённых распознанных номеров, который в плеере справа
                            Main.PlateReaderViewerVM.UpdateCombinedPlateList();
                        }
                        break;

                    // Handles a newly recognised plate. It builds a PlateItemVM bound to the
                    // camera and passes it to the online lists, alerts, car list, export, sound
                    // and speech. It can optionally start loading the plate picture. Strparam
                    // serves both as the camera id and as the device id.
                    case MS_ServerEventType.EV_MS_PLATE_NUMBER_ADDED:
                        if (PlateReader != null)
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_MS_PLATE_NUMBER_ADDED не установлен параметр strparam");
                                break;
                            }
                            else if (!ev.__isset.plate)
                            {
                                Log.Warn("В событии EV_MS_PLATE_NUMBER_ADDED не установлен параметр plate");
                                break;
                            }
                            else
                            {
                                // A plate from a camera that this client does not know is dropped
                                // with a warning.
                                var camplvm = PlateReader.GetCameraPlateByID(ev.Strparam);
                                if (camplvm == null)
                                {
                                    Log.Warn("camplvm == null");
                                    // This exits the whole method, not just the case. Because each
                                    // call handles only one event, nothing else is skipped.
                                    return;
                                }
                                // The device may be null or of another type. Every use below
                                // checks it for null, and without a DeviceVM the car list, sound
                                // and speech are skipped.
                                var devvm = GetDeviceByID(ev.Strparam) as DeviceVM;
                                var pltvm = new PlateItemVM(ev.Plate, camplvm);
                                // Every UI-bound update for the new plate is handed to
                                // HelperFunc.RunInDispatcher at Input priority as one delegate, so
                                // the updates keep their order inside it.
                                HelperFunc.RunInDispatcher(delegate//Добавляем номер в очередь в отдельном потоке, чтобы не зависал главный
                                {
                                    camplvm.AddOnlinePlate(pltvm);
                                    Main.AddLastPlate(pltvm);
                                    devvm?.AddLastPlate(pltvm);
                                    PlateReader.CheckPlateAlert(pltvm);
                                    if (devvm != null && devvm.ClientCameraConfigObj.IsCarMonitoring) Main.CarList.AddNumber(pltvm);
                                    if (Main.PlateReaderViewerVM.PlateExport.IsStarted) Main.PlateReaderViewerVM.PlateExport.AddOnlinePlate(pltvm);
                                    bool isSound, isSpeak;
                                    // The access check on the plate chooses which pair of sound
                                    // and speech settings from Main applies.
                                    switch (camplvm.AccessControlChecker.Check(pltvm))
                                    {
                                        case AccessRightEnum.Allowed:
                                            isSound = Main.IsSoundOnAllowed;
                                            isSpeak = Main.IsSpeakOnAllowed;
                                            break;
                                        case AccessRightEnum.Banned:
                                            isSound = Main.IsSoundOnBanned;
                                            isSpeak = Main.IsSpeakOnBanned;
                                            break;
                                        // Any result other than Allowed or Banned uses the
                                        // settings for unknown plates.
                                        default:
                                            isSound = Main.IsSoundOnUnknown;
                                            isSpeak = Main.IsSpeakOnUnknown;
                                            break;
                                    }
                                    //Воспроизведение звукового сигнала по факту появления нового номера на камере
                                    if (devvm != null && devvm.ClientCameraConfigObj.TriggerSoundNewPlate && isSound)
                                    {
                                        // Plays the sound only when the camera's new-plate sound
                                        // trigger and the setting for this access result are both
                                        // on.
                                        HelperFunc.PlayLocalFileSound(Main.PathLocalToolApp + "\\SoundNewPlate.wav");
                                    }
                                    // Speech needs the camera's speaking trigger, the setting for
                                    // this access result and a synthesizer on Main.
                                    if (devvm != null && devvm.ClientCameraConfigObj.TriggerSpeakingNewPlate && isSpeak)
                                    {
                                        //Озвучание номера
                                        if (Main.SpeechSynthesizer != null)
                                        {
                                            string strspeak;
                                            // This stays empty unless a Russian plate is formatted
                                            // without error. While it is empty, the plain
                                            // ToSpeakStrFormat text is spoken instead.
                                            string numberwithfonema = "";
                                            //Если номер принадлежит России
                                            if (pltvm.NumberCountry == PlateNumberCountry.RUS)
                                            {
                                                // Built only here, the first time a Russian plate is
                                                // spoken, and kept in the field after that.
                                                if (_dicRusLetterSpeak == null)
                                                {
                                                    _dicRusLetterSpeak = new Dictionary<char, string>
                                                                                                       {
                                                                                                       		{'А', "а"},
                                                                                                       		{'В', "в"},
                                                                                                       		{'Е', "е"},
                                                                                                       		{'К', "ка"},
                                                                                                       		{'М', "эм"},
                                                                                                       		{'Н', "эн"},
                                                                                                       		{'О', "о"},
                                                                                                       		{'Р', "эр"},
                                                                                                       		{'С', "эс"},
                                                                                                       		{'Т', "тэ"},
                                                                                                       		{'У', "у"},
                                                                                                       		{'Х', "ха"},
                                                                                                       		{'I', "и"},
                                                                                                       		{'Y', "вай"},
                                                                                                       		{'Z', "зэт"},
                                                                                                       		{'K', "ка"},
                                                                                                       		{'B', "бэ"},
                                                                                                       		{'O', "о"},
                                                                                                       		{'C', "цэ"},
                                                                                                       		{'P', "пэ"},
                                                                                                       		{'T', "тэ"},
                                                                                                       		{'X', "икс"},
                                                                                                       		{'H', "эйч"},
                                                                                                       		{'M', "эм"},
                                                                                                       		{'E', "е"},
                                                                                                       		{'A', "а"}
                                                                                                       };
                                                }
                                                try
                                                {
                                                    // Strings longer than eight characters are spelled
                                                    // out one character at a time, and shorter ones are
                                                    // split at fixed positions.
                                                    if (pltvm.GetPlate(true, true).Length > 8)
                                                    {
                                                        StringBuilder strB = new StringBuilder();
                                                        foreach (char letnum in pltvm.GetPlate(true, true))
                                                        {
                                                            // A letter is replaced by its spoken name plus ". ".
                                                            // Any other character is added as it is, followed by
                                                            // a space. For example, "А123ВС777" becomes "а. 1 2
                                                            // 3 в. эс. 7 7 7 ".
                                                            if (Char.IsLetter(letnum))
                                                            {
                                                                strB.Append(_dicRusLetterSpeak[letnum]).Append(". ");
                                                            }
                                                            else//Если символ - цифра
                                                            {
                                                                strB.Append(letnum).Append(" ");
                                                            }
                                                            // Reassigned after each character, so after the loop
                                                            // it holds the fully spelled plate.
                                                            numberwithfonema = strB.ToString();
                                                        }
                                                    }
                                                    else
                                                    {

                                                        numberwithfonema = pltvm.GetPlate(true, true).Substring(0, 1) + ", " +
                                                                           pltvm.GetPlate(true, true).Substring(1, 3) + ", " +
                                                                           _dicRusLetterSpeak[pltvm.GetPlate(true, true)[4]] + ", " +
                                                                           _dicRusLetterSpeak[pltvm.GetPlate(true, true)[5]];
                                                        if (pltvm.GetPlate(true, true).Length == 9)
                                                        {
                                                            numberwithfonema += ", " + pltvm.GetPlate(true, true)[8];
                                                        }
                                                        else
                                                        {
                                                            numberwithfonema += ", " + pltvm.GetPlate(true, true).Substring(8, 2);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Formatting errors, such as a letter without a map
                                                    // entry or an index past the end of the string, are
                                                    // only logged, and speech still goes ahead with the
                                                    // text prepared below.
                                                    Log.Warn(ex.Message);
                                                }
                                            }
                                            // Uses the spelled-out form only for Russian plates
                                            // that produced text. Otherwise the plate's own speak
                                            // format is added after the camera's spoken prefix.
                                            if (pltvm.NumberCountry == PlateNumberCountry.RUS && numberwithfonema.Length != 0)
                                            {
                                                strspeak = devvm.ClientCameraConfigObj.TriggerSpeekingNewPlateText + numberwithfonema;
                                            }
                                            else
                                            {
                                                strspeak = devvm.ClientCameraConfigObj.TriggerSpeekingNewPlateText + pltvm.ToSpeakStrFormat;
                                            }

                                            // Russian plates are spoken with the synthesizer's
                                            // current voice, and every other plate with the voice
                                            // named in VoiceNameEnglish.
                                            HelperFunc.SpeechSpeak(strspeak, pltvm.NumberCountry == PlateNumberCountry.RUS ? Main.SpeechSynthesizer.Voice.Name : Main.VoiceNameEnglish);
                                        }

                                    }
                                }, DispatcherPriority.Input);
                                //Показ скриншота номера, только распознанного
                                if (Main.IsAutoLoadOnlinePlatePicture)
                                {
                                    // Starts only when automatic loading of online plate pictures
                                    // is on, and passes the same PlateItemVM that the delegate
                                    // above uses.
                                    AsyncLoadPlatePictureFromServer(pltvm);

                                }
                            }
                        }
                        break;

                    // Applies a changed plate to every copy held by the client, matched by plate
                    // Id. It updates the camera's online list, the combined search and report
                    // lists, the alert queue and the car list. A camera that is not found leaves
                    // every copy unchanged.
                    case MS_ServerEventType.EV_MS_PLATE_NUMBER_CHANGED:
                        if (PlateReader != null)
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_MS_PLATE_NUMBER_CHANGED не установлен параметр strparam");
                                break;
                            }
                            else if (!ev.__isset.plate)
                            {
                                Log.Warn("В событии EV_MS_PLATE_NUMBER_CHANGED не установлен параметр plate");
                                break;
                            }
                            else
                            {
                                var camplvm = PlateReader.GetCameraPlateByID(ev.Strparam);
                                if (camplvm != null)
                                {
                                    //Обновили параметры номера у камеры
                                    var newpltvm = camplvm.GetOnlinePlateByID(ev.Plate.Id);
                                    // Only an online copy of the plate is re-checked against the
                                    // running export, together with the raw plate data.
                                    if (newpltvm != null)
                                    {
                                        newpltvm.Load(ev.Plate);
                                        Main.PlateReaderViewerVM.PlateExport.CheckExport(newpltvm, ev.Plate);
                                    }
                                    //Обновили параметры номера в плеере распознанных номеров
                                    newpltvm = Main.PlateReaderViewerVM.GetCombinedSearchPlateByID(ev.Plate.Id);
                                    if (newpltvm != null)
                                    {
                                        newpltvm.Load(ev.Plate);
                                    }
                                    //Обновили параметры номера в плеере распознанных номеров в отчёте
                                    newpltvm = Main.PlateReaderViewerVM.GetCombinedReportPlateByID(ev.Plate.Id);
                                    if (newpltvm != null)
                                    {
                                        newpltvm.Load(ev.Plate);
                                    }

                                    //Обновили параметры номера в списке оповещения
                                    if (PlateReader != null)
                                    {
                                        // Plates waiting in the alert queue are reloaded in place.
                                        newpltvm = PlateReader.GetAlertQueuePlateByID(ev.Plate.Id);
                                        if (newpltvm != null)
                                        {
                                            newpltvm.Load(ev.Plate);
                                        }
                                        // Having a permission value set on the update is what lets
                                        // the alert window be closed for this plate.
                                        if (newpltvm != null && ev.Plate.__isset.permission)//т.е. номер в конце оповещения
                                        {
                                            Main.CheckCloseAlertWindow(newpltvm, true);//Проверим, не пора ли закрыть предупредительное окно
                                        }
                                    }
                                    //Обновим список проездов для смены цвета и выполнения триггеров
                                    newpltvm = Main.CarList.List.FirstOrDefault(carpltvm => carpltvm.ID == ev.Plate.Id);
                                    if (newpltvm != null)
                                    {
                                        // Reloading the car-list entry comes first, so the trigger
                                        // check in AddNumber sees the new values.
                                        newpltvm.Load(ev.Plate);
                                        //Триггеры могут быть выполнены только при определённом количестве распознанных номеров в списке проездов
                                        var damvm = GetDeviceByID(ev.Strparam) as DeviceVM;
                                        // Both names refer to the same DeviceVM, and the null
                                        // check on the first one also covers the second.
                                        var dvm = damvm;
                                        if (damvm != null && dvm.ClientCameraConfigObj.IsCarMonitoring)//Только для стационарных камер
                                        {
                                            Main.CarList.AddNumber(newpltvm);//Просто вызванная эта функция выполнит триггеры, если они есть
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case MS_ServerEventType.EV_MS_PLATE_MIN_WIDTH_CHANGED:
                        if (PlateDetectorOptionsVM != null)
                        {
                            // Reloads the plate detector options from PdOptions whenever the
                            // options view model exists. No __isset check is done for this case.
                            PlateDetectorOptionsVM.Load(ev.PdOptions);
                        }
                        break;
                    // Keeps the access list in sync, using the fields that are set. A known entry
                    // with a number gets reloaded. A known entry without a number gets removed. An
                    // entry that is not found is added as new.
                    case MS_ServerEventType.EV_MS_PLATE_ACCESSLIST_CHANGED:
                        if (PlateReader != null)
                        {
                            if (!ev.__isset.accessNumber)
                            {
                                Log.Warn("В событии EV_MS_PLATE_ACCESSLIST_CHANGED не установлен параметр accessNumber");
                                break;
                            }
                            // Matches by numeric id first, then falls back to the plate number, so
                            // an entry still matches if its id is not yet known locally.
                            var anvm = PlateReader.GetAccessNumberByNumID(ev.AccessNumber.Numid) ?? PlateReader.GetAccessNumberByNumber(ev.AccessNumber.Number, null);
                            if (anvm != null)
                            {
                                // An update that carries no number means the entry is being
                                // removed.
                                if (ev.AccessNumber.__isset.number)
                                {
                                    anvm.Load(ev.AccessNumber);
                                    Main.CarList.ChangeAccessList(anvm);
                                }
                                else//Удаление 
                                {
                                    // The car list drops the entry first, then PlateReader removes
                                    // it by Numid.
                                    Main.CarList.RemoveAccessList(anvm);
                                    PlateReader.RemoveAccessNumber(ev.AccessNumber.Numid);
                                }
                            }
                            else//Добавление в список проездов
                            {
                                // Adds the new entry to PlateReader's list and then to the car
                                // list, so both hold the same object.
                                var anvmadd = new IPR_AccessNumberVM(ev.AccessNumber, PlateReader, true);
                                PlateReader.PlateAccessList.Add(anvmadd);
                                Main.CarList.ChangeAccessList(anvmadd);
                            }
                            //Меняем объекты IPR_AccessNumberVM у IPR_PlateItemVM
                            foreach (var camplvm in PlateReader.CameraPlateList.ToList())
                            {
                                // ToList works on a snapshot, so the loop does not depend on
                                // CameraPlateList staying unchanged while each camera re-links its
                                // plates to the changed entry.
                                camplvm.CheckChangeOnlineAccessNumber(ev.AccessNumber);
                            }
                            Main.PlateReaderViewerVM.CheckChangeCombinedSearchAccessNumber(this, ev.AccessNumber);
                            Main.PlateReaderViewerVM.CheckChangeCombinedReportAccessNumber(this, ev.AccessNumber);
                            if (PlateReader != null)
                            {
                                PlateReader.CheckChangeAlertQueueAccessNumber(this, ev.AccessNumber);
                            }
                        }
                        break;
                    // Keeps access types in sync. A known type with a name is reloaded, and a
                    // known type without a name is removed. An unknown type is added only if both
                    // its name and its color are set; otherwise it is ignored. The same plate
                    // refresh as for access-list changes follows.
                    case MS_ServerEventType.EV_MS_PLATE_ACCESS_TYPE_LIST_CHANGED:
                        if (PlateReader != null)
                        {
                            if (!ev.__isset.accessType)
                            {
                                Log.Warn("В событии EV_MS_PLATE_ACCESS_TYPE_LIST_CHANGED не установлен параметр accessType");
                                break;
                            }
                            var anvmat = PlateReader.GetAccessTypeByID(ev.AccessType.Id);
                            if (anvmat != null)
                            {
                                if (ev.AccessType.__isset.name)
                                {
                                    anvmat.Load(ev.AccessType);
                                }
                                else//Удаление 
                                {
                                    PlateReader.RemoveAccessType(ev.AccessType.Id);
                                }
                            }
                            else if (ev.AccessType.__isset.name && ev.AccessType.__isset.color)
                            {
                                PlateReader.PlateAccessTypeList.Add(new IPR_AccessTypeVM(ev.AccessType, PlateReader));
                            }
                            //Меняем объекты IPR_AccessNumberVM у IPR_PlateItemVM
                            foreach (var camplvm in PlateReader.CameraPlateList.ToList())
                            {
                                camplvm.CheckChangeOnlineAccessNumber(ev.AccessNumber);
                            }
                            Main.PlateReaderViewerVM.CheckChangeCombinedSearchAccessNumber(this, ev.AccessNumber);
                            Main.PlateReaderViewerVM.CheckChangeCombinedReportAccessNumber(this, ev.AccessNumber);
                            if (PlateReader != null)
                            {
                                PlateReader.CheckChangeAlertQueueAccessNumber(this, ev.AccessNumber);
                            }
                        }
                        break;

                    // The server signals that licence parameters changed, and the client reads
                    // them again by calling GetLicenceParam with true.
                    case MS_ServerEventType.EV_MS_NEED_UPADATE_LICENCE_PARAM:
                        GetLicenceParam(true);
                        break;
                    // Loads new API plate-check options only when the view model exists and the
                    // field was sent; otherwise it only logs a warning.
                    case MS_ServerEventType.EV_MS_APISERVER_PLATE_OPTIONS_CHANGED:
                        if (ApiCheckPlateOptionsVM != null)
                        {
                            if (!ev.__isset.apiCheckPlateOptions)
                            {
                                Log.Warn("В событии EV_SERV_HTTPAPISERVER_CHANGED не установлены обязательные параметры (ApiCheckPlateOptions)");
                            }
                            else
                            {
                                ApiCheckPlateOptionsVM.Load(ev.ApiCheckPlateOptions);
                            }
                        }
                        break;
                }
            }
            catch (IPR_Exception ex)
            {
                // The server level is turned into an NLog level by its ordinal value, so the two
                // enums must keep the same order.
                Log.LevelLog((NLog.LogLevel.FromOrdinal((int)ex.Level)), ex.Mymessage);
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and the method returns normally, so the rest of the
                // batch is still parsed.
                Log.Error(ex.Message);
            }
        }

        #endregion //Получение событий
    }
}
