/*
 * Handles events pushed from a server for one ServerClientVM, and keeps the per-server set of
 * devices that show a plate frame. ParseServerEvent switches on the event type and checks that the
 * fields the type needs are set; if one is missing it logs a warning and drops the event,
 * otherwise it updates the matching collections or view models, queuing some option reloads on the
 * UI dispatcher. ParseDeviceEvent looks up a DeviceVM by id and applies stream, activity and
 * enable state, replaying or closing playback when the device's combined state flips. Both methods
 * log exceptions and do not rethrow them. The plate-frame methods edit
 * ServerClient.DevicesWithShowedPlateRect and rewrite the server list XML on each change.
 */
using NLog;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public partial class ServerClientVM : ServerClientBaseVM
    {
        /// <summary>
        /// Dispatches one server event by ev.Type; types not listed fall through the switch and are
        /// ignored. A missing required field returns early, which has the same effect as break
        /// because nothing follows the switch.
        /// </summary>
        private void ParseServerEvent(IPR_ServerEvent ev)
        {
            try
            {
                switch (ev.Type)
                {
                    //WEBMOIKA_INTEGRATION_OPTIONS_CHANGED
                    case IPR_ServerEventType.EV_SERV_WEBMOIKA_INTEGRATION_OPTIONS_CHANGED:
                        {
                            // The Thrift __isset flags report whether a field was sent. The check
                            // comes before the dispatcher call, so an incomplete event never
                            // queues a Load.
                            if (!ev.__isset.webmoikaIntegrationOptions)
                            {
                                Log.Warn("В событии EV_SERV_WEBMOIKA_INTEGRATION_OPTIONS_CHANGED не установлены обязательные параметры (webmoikaIntegrationOptions)");
                                return;
                            }

                            // Load is handed to HelperFunc.RunInDispatcher at Input priority
                            // rather than run here. The null check on the options view model sits
                            // inside the lambda, so it is evaluated when the queued work runs, not
                            // when the event arrives.
                            HelperFunc.RunInDispatcher(() =>
                            {
                                if (WebmoikaIntergationOptionsVM != null)
                                    WebmoikaIntergationOptionsVM.Load(ev.WebmoikaIntegrationOptions);
                            }, System.Windows.Threading.DispatcherPriority.Input);
                            break;
                        }

                    //MOYAMOIKA_INTEGRATION_OPTIONS_CHANGED
                    case IPR_ServerEventType.EV_SERV_MOYAMOIKA_INTEGRATION_OPTIONS_CHANGED:
                        {
                            if (!ev.__isset.moyamoikaIntegrationOptions)
                            {
                                Log.Warn("В событии EV_SERV_MOYAMOIKA_INTEGRATION_OPTIONS_CHANGED не установлены обязательные параметры (moyamoikaIntegrationOptions)");
                                return;
                            }

                            // Same pattern as the Webmoika case: a field check, then a dispatched
                            // Load guarded by a null check.
                            HelperFunc.RunInDispatcher(() =>
                            {
                                if (MoyamoikaIntergationOptionsVM != null)
                                    MoyamoikaIntergationOptionsVM.Load(ev.MoyamoikaIntegrationOptions);
                            }, System.Windows.Threading.DispatcherPriority.Input);
                            break;
                        }

                    //SMTP_OPTIONS_CHANGED
                    case IPR_ServerEventType.EV_SERV_SMTP_OPTIONS_CHANGED:
                        {
                            if (!ev.__isset.smtpOptions)
                            {
                                Log.Warn("В событии EV_SERV_SMTP_OPTIONS_CHANGED не установлены обязательные параметры (smtpOptions)");
                                return;
                            }

                            // Same dispatched pattern for the SMTP options view model.
                            HelperFunc.RunInDispatcher(() =>
                            {
                                if (SMTPClientOptionsVM != null)
                                    SMTPClientOptionsVM.Load(ev.SmtpOptions);
                            }, System.Windows.Threading.DispatcherPriority.Input);
                            break;
                        }                  

                    //EXECUTING_DEVICE_CHANGE
                    case IPR_ServerEventType.EV_SERV_EXECUTING_DEVICE_CHANGE:
                        {
                            if (!ev.__isset.executingDevice)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_DEVICE_CHANGE не установлены обязательные параметры (executingDevice)");
                                return;
                            }

                            // Unlike the option cases, this Load runs on the calling thread. An id
                            // with no known executing device is ignored without a log entry.
                            var vm = GetExecutingDeviceByID(ev.ExecutingDevice.Id);
                            if (vm != null)
                                vm.Load(ev.ExecutingDevice);
                            break;
                        }

                    //EXECUTING_DEVICE_LIST_CHANGED
                    case IPR_ServerEventType.EV_SERV_EXECUTING_DEVICE_LIST_CHANGED:
                        {
                            // This event carries no payload; the whole executing device list is
                            // reloaded through GetExecutingDeviceListFromServer.
                            GetExecutingDeviceListFromServer();
                            break;
                        }

                    //DEVICE_LIST_CHANGED
                    case IPR_ServerEventType.EV_SERV_DEVICE_LIST_CHANGED:
                        {
                            // This event also has no payload; the full device list is reloaded
                            // through GetDeviceListFromServer.
                            GetDeviceListFromServer();
                            break;
                        }

                    //SERVER_NAME_CHANGED
                    case IPR_ServerEventType.EV_SERV_DISPLAY_NAME:
                        {
                            // Strparam is used without an __isset check. DisplayNameNew is reset
                            // to the same value, then Main updates this server's position in its
                            // list and writes the list to XML, so the new name is saved.
                            DisplayName = ev.Strparam;
                            DisplayNameNew = DisplayName;
                            Main.UpdateServerPositionInList(this);
                            Main.SerializeServerClientListToXML();
                            break;
                        }

                    //ADD_FILE_TO_PLAY_LIST
                    case IPR_ServerEventType.EV_SERV_ADD_FILE_TO_PLAY_LIST:
                        {
                            // Strparam is passed as is; an add is refetched from the server, while
                            // a delete below is only removed locally through RemoveSchedule.
                            GetScheduleFromServer(ev.Strparam);
                            break;
                        }

                    //DEL_FILE_FROM_PLAY_LIST
                    case IPR_ServerEventType.EV_SERV_DEL_FILE_FROM_PLAY_LIST:
                        {
                            RemoveSchedule(ev.Strparam);
                            break;
                        }

                    //YOU_CANT_RECORD_STREAM
                    case IPR_ServerEventType.EV_SERV_YOU_CANT_RECORD_STREAM:
                        {
                            // The server's own text is only logged as a warning; no state changes.
                            Log.Warn(ev.Strparam);
                            break;
                        }

                    //MEDIA_SERVER_CHANGE_STATUS
                    case IPR_ServerEventType.EV_MEDIA_SERVER_CHANGE_STATUS:
                        {
                            // Journal entries are written only on a real status change, so a
                            // repeated RUN or STOP event adds nothing to the journal.
                            if (MediaServerStatus != ev.Status)
                            {
                                if (ev.Status == IPR_MediaServerStatus.MEDIA_SERVER_STATUS_RUN)
                                    JournalList.Info("Медиасервер на сервере " + DisplayName + " запущен", true);
                                else
                                    JournalList.Warning("Медиасервер на сервере " + DisplayName + " остановлен", true);
                            }

                            // The previous status must be captured before the assignment below,
                            // because the reconnect test needs to know whether this event is the
                            // transition into RUN.
                            var oldMediaServerStatus = MediaServerStatus;

                            MediaServerStatus = ev.Status;

                            // Devices are replayed only on a transition into RUN. For example,
                            // STOP followed by RUN replays devices, but RUN followed by RUN does
                            // nothing. Only devices with IsShowTranslation set are played again.
                            if (oldMediaServerStatus != ev.Status && ev.Status == IPR_MediaServerStatus.MEDIA_SERVER_STATUS_RUN)
                            {
                                // DeviceList is locked for the loop and released in finally, so an
                                // exception from Play still unlocks it before the outer catch logs
                                // it.
                                DeviceList.Lock();
                                try
                                {
                                    foreach (var vm in DeviceList)
                                        if (vm.IsShowTranslation) //реконнектимся только для тех девайсов, которые показывались до этого
                                            vm.Play();
                                }
                                finally
                                {
                                    DeviceList.Unlock();
                                }
                            }

                            // On STOP every device is closed, whether or not the status changed.
                            // The loop walks a copy of DeviceList that its enumerator takes under the lock.
                            if (ev.Status == IPR_MediaServerStatus.MEDIA_SERVER_STATUS_STOP)
                                foreach (var vm in DeviceList)
                                    vm.Close();

                            break;
                        }

                    //MEDIA_SERVER_LOGOUT
                    case IPR_ServerEventType.EV_MEDIA_SERVER_LOGOUT:
                        {
                            // Logout closes every device, shown or not, under the same Lock and
                            // finally-Unlock pattern. MediaServerStatus is left as it was.
                            JournalList.Warning("Останавливаем просмотр с медиасервера на сервере " + DisplayName + ".", true);
                            DeviceList.Lock();
                            try
                            {
                                foreach (var vm in DeviceList)
                                {
                                    // Close is called even on devices that were not showing video.
                                    vm.Close();
                                }
                            }
                            finally
                            {
                                DeviceList.Unlock();
                            }
                            break;
                        }

                    //SERVER_SHUTDOWN
                    case IPR_ServerEventType.EV_SERV_SHUTDOWN:
                        {
                            JournalList.Warning("Сервер " + DisplayName + " выключен", true);
                            // Shutdown queues Disconnect at Input priority and does not wait for
                            // it. No reconnect is started afterwards.
                            HelperFunc.RunInDispatcher(() =>
                            {
                                Disconnect("Пришла команда SHUTDOWN от сервера.");
                            }, System.Windows.Threading.DispatcherPriority.Input);
                            break;
                        }

                    //SERVER_RESTART
                    case IPR_ServerEventType.EV_SERV_RESTART:
                        {
                            JournalList.Warning("Сервер " + DisplayName + " перезапускается", true);
                            // Restart is the only case here that uses the waiting variant;
                            // StartAutoReconnect is reached only after that call returns.
                            HelperFunc.RunInDispatcherWait(() =>
                            {
                                Disconnect("Пришла команда RESTART от сервера.");
                            }, System.Windows.Threading.DispatcherPriority.Loaded); //обязательно .Loaded иначе рестарт прерывает остановку сервера, которая вызывается из окна бмстартапвм при закрытии
                            StartAutoReconnect();
                            break;
                        }

                    //NEW_STORAGE_CREATED
                    case IPR_ServerEventType.EV_SERV_NEW_STORAGE_CREATED:
                        {
                            // Storage events check Storageparam for null instead of using __isset.
                            // Both the wrapper and its Storage must be present.
                            if (ev.Storageparam == null || ev.Storageparam.Storage == null)
                            {
                                Log.Warn("В событии EV_SERV_NEW_STORAGE_CREATED не установлены обязательные параметры");
                                return;
                            }

                            // The group is resolved from Groupid through GetGroupStorageByID, and
                            // whatever that returns is passed to AddStorage as is.
                            AddStorage(ev.Storageparam.Storage, GetGroupStorageByID(ev.Storageparam.Groupid), false); //без сохранения конфига
                            Log.Info("Добавилось новое хранилище " + ev.Storageparam.Storage.Id + " на сервере " + DisplayName);
                            break;
                        }

                    //STORAGE_CHANGED
                    case IPR_ServerEventType.EV_SERV_STORAGE_CHANGED:
                        {
                            if (ev.Storageparam == null || ev.Storageparam.Storage == null)
                            {
                                Log.Warn("В событии EV_SERV_STORAGE_CHANGED не установлены обязательные параметры");
                                return;
                            }

                            // A storage that is not known locally is skipped, but the info log
                            // below is still written.
                            var stgvm = GetStorageByID(ev.Storageparam.Storage.Id);
                            if (stgvm != null)
                            {
                                // When groupid was sent, the group is passed along with the
                                // storage; otherwise the overload without a group is called.
                                if (ev.Storageparam.__isset.groupid)
                                    stgvm.LoadChangeFrom(ev.Storageparam.Storage, GetGroupStorageByID(ev.Storageparam.Groupid));
                                else
                                    stgvm.LoadChangeFrom(ev.Storageparam.Storage);
                            }
                            Log.Info("Изменились параметры хранилища " + ev.Storageparam.Storage.Id + " на сервере " + DisplayName);
                            break;
                        }

                    //STORAGE_REMOVED
                    case IPR_ServerEventType.EV_SERV_STORAGE_REMOVED:
                        {
                            // Removals carry only the id, in Strparam.
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_STORAGE_REMOVED не установлены обязательные параметры");
                                return;
                            }

                            RemoveStorage(ev.Strparam);
                            Log.Info("Удалилось хранилище " + ev.Strparam + " на сервере " + DisplayName);
                            break;
                        }

                    //GROUPSTORAGE_ADDED
                    case IPR_ServerEventType.EV_SERV_GROUPSTORAGE_ADDED:
                        {
                            if (!ev.__isset.groupstorage)
                            {
                                Log.Warn("В событии EV_SERV_GROUPSTORAGE_ADDED не установлены обязательные параметры");
                                return;
                            }

                            // The whole group storage object from the event is handed to
                            // AddGroupStorage.
                            AddGroupStorage(ev.Groupstorage);
                            Log.Info("EV_SERV_GROUPSTORAGE_ADDED добавилась новая группа хранилищ " + ev.Groupstorage.Id + " на сервере " + DisplayName);
                            break;
                        }

                    //GROUPSTORAGE_CHANGED
                    case IPR_ServerEventType.EV_SERV_GROUPSTORAGE_CHANGED:
                        {
                            if (!ev.__isset.groupstorage)
                            {
                                Log.Warn("В событии EV_SERV_GROUPSTORAGE_CHANGED не установлены обязательные параметры");
                                return;
                            }

                            // Only the name is taken from a change event, and only when name was
                            // sent. The chained assignment sets Name first, then EditedName to the
                            // same value. A group that is not found gets a warning, and the info
                            // line below is still written either way.
                            GroupStorageBaseVM gsvm = GetGroupStorageByID(ev.Groupstorage.Id);
                            if (gsvm != null)
                            {
                                if (ev.Groupstorage.__isset.name)
                                    gsvm.EditedName = gsvm.Name = ev.Groupstorage.Name;
                            }
                            else
                            {
                                Log.Warn("В событии EV_SERV_GROUPSTORAGE_CHANGED не найдена изменяемая группа хранилищ " + ev.Groupstorage.Id);
                            }
                            Log.Info("EV_SERV_GROUPSTORAGE_CHANGED изменились параметры группы хранилищ " + ev.Groupstorage.Id + " на сервере " + DisplayName);
                            break;
                        }

                    //GROUPSTORAGE_REMOVED
                    case IPR_ServerEventType.EV_SERV_GROUPSTORAGE_REMOVED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_GROUPSTORAGE_REMOVED не установлены обязательные параметры");
                                return;
                            }

                            RemoveGroupStorage(ev.Strparam);
                            Log.Info("EV_SERV_GROUPSTORAGE_REMOVED удалено хранилище " + ev.Strparam + " на сервере " + DisplayName);
                            break;
                        }

                    //USERGROUP_ADD_EDIT
                    case IPR_ServerEventType.EV_SERV_USERGROUP_ADD_EDIT:
                        {
                            if (!ev.__isset.usergroup)
                            {
                                Log.Warn("В событии EV_SERV_USERGROUP_ADD_EDIT не установлены обязательные параметры");
                                return;
                            }

                            // One event type covers both adding and editing; AddEditUserGroup
                            // receives the full group object.
                            AddEditUserGroup(ev.Usergroup, true);
                            Log.Info("EV_SERV_USERGROUP_ADD_EDIT " + ev.Usergroup.Id + " сервер " + DisplayName);
                            break;
                        }

                    //USERGROUP_REMOVED
                    case IPR_ServerEventType.EV_SERV_USERGROUP_REMOVED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_USERGROUP_REMOVED не установлены обязательные параметры");
                                return;
                            }

                            // The removal goes to both the log and the journal; the journal entry
                            // passes false as its second argument.
                            RemoveUserGroup(ev.Strparam); //удаляем группу из списка
                            Log.Info("EV_SERV_USERGROUP_REMOVED удалена группа пользователей " + ev.Strparam + " на сервере " + DisplayName);
                            JournalList.Info("Удалена группа пользователей " + ev.Strparam + " на сервере " + DisplayName,false);
                            break;
                        }

                    //USER_ADD_EDIT
                    case IPR_ServerEventType.EV_SERV_USER_ADD_EDIT:
                        {
                            if (!ev.__isset.user)
                            {
                                Log.Warn("В событии EV_SERV_USER_ADD_EDIT не установлены обязательные параметры");
                                return;
                            }

                            // Same add-or-edit shape as user groups, but the log line uses the
                            // user's Login rather than an Id.
                            AddEditUser(ev.User, true);
                            Log.Info("EV_SERV_USER_ADD_EDIT " + ev.User.Login + " сервер " + DisplayName);
                            break;
                        }

                    //USER_REMOVED
                    case IPR_ServerEventType.EV_SERV_USER_REMOVED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_USER_REMOVED не установлены обязательные параметры");
                                return;
                            }

                            RemoveUser(ev.Strparam); //удаляем пользователя из списка
                            Log.Info("EV_SERV_USER_REMOVED удален пользователь " + ev.Strparam + " на сервере " + DisplayName);
                            JournalList.Info("Удален пользователь " + ev.Strparam + " на сервере " + DisplayName,false);
                            break;
                        }

                    //EV_SERV_DRIVE_CHANGE
                    case IPR_ServerEventType.EV_SERV_DRIVE_CHANGE:
                        {
                            // This event has no payload; the drive list is reloaded through
                            // GetListDrivesFromServer(false).
                            GetListDrivesFromServer(false);
                            break;
                        }

                    //EV_SERV_MESSAGE
                    case IPR_ServerEventType.EV_SERV_MESSAGE:
                        {
                            // The whole event is forwarded, so ShowMessageFromServer reads
                            // whichever fields it needs.
                            ShowMessageFromServer(ev);
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_USERS_ONLINE:
                        {
                            // This only triggers a refresh; the online user list is fetched
                            // through AsyncGetOnlineUsers.
                            AsyncGetOnlineUsers();
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_SEARCH_DEVICES_START:
                        {
                            // IsSearchDevicesInProgress brackets a device search: it is set on
                            // START and cleared on END.
                            IsSearchDevicesInProgress = true;
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_SEARCH_DEVICES_END:
                        {
                            // Found devices are fetched before the flag is cleared, so the flag is
                            // still true while GetFindedDevicesFromServer runs.
                            GetFindedDevicesFromServer();
                            IsSearchDevicesInProgress = false;
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_FINDED_DEVICE:
                        {
                            if (!ev.__isset.findedDevice)
                            {
                                Log.Warn("В событии EV_SERV_FINDED_DEVICE не установлены обязательные параметры (findedDevice)");
                                return;
                            }

                            // Each EV_SERV_FINDED_DEVICE event adds one device through
                            // AddFindedDevice.
                            AddFindedDevice(ev.FindedDevice);
                            break;
                        }
                        
                    // Actions, conditions and triggers follow the same three-case shape. Added
                    // objects are built by a factory with this ServerClientVM passed in. Changes
                    // Load into the existing view model found by Id. Removals look up the id in
                    // Strparam. Unknown ids in the change and remove cases are ignored silently.
                    case IPR_ServerEventType.EV_SERV_EXECUTING_ACTION_ADDED:
                        {
                            if (!ev.__isset.action)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_ACTION_ADDED не установлены обязательные параметры (action)");
                                return;
                            }

                            ExecutingActionBaseVM vmAction = ExecutingActionFactory.CreateAction(ev.Action, this, true);
                            AddExecutingAction(vmAction);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_ACTION_CHANGED:
                        {
                            if (!ev.__isset.action)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_ACTION_CHANGED не установлены обязательные параметры (action)");
                                return;
                            }

                            ExecutingActionBaseVM vmAction = GetExecutingActionByID(ev.Action.Id);
                            if (vmAction != null)
                                vmAction.Load(ev.Action);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_ACTION_REMOVEED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_ACTION_REMOVEED не установлены обязательные параметры (strparam)");
                                return;
                            }

                            ExecutingActionBaseVM vmAction = GetExecutingActionByID(ev.Strparam);
                            if (vmAction != null)
                                RemoveExecutingAction(vmAction);
                            break;
                        }
                        
                    // Same shape as actions, using ExecutingConditionFactory and the condition
                    // field.
                    case IPR_ServerEventType.EV_SERV_EXECUTING_CONDITON_ADDED:
                        {
                            if (!ev.__isset.condition)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_CONDITON_ADDED не установлены обязательные параметры (condition)");
                                return;
                            }

                            ExecutingConditionBaseVM vmCondition = ExecutingConditionFactory.CreateCondition(ev.Condition, this, true);
                            AddExecutingCondition(vmCondition);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_CONDITON_CHANGED:
                        {
                            if (!ev.__isset.condition)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_CONDITON_CHANGED не установлены обязательные параметры (condition)");
                                return;
                            }

                            ExecutingConditionBaseVM vmCondition = GetExecutingConditionByID(ev.Condition.Id);
                            if (vmCondition != null)
                                vmCondition.Load(ev.Condition);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_CONDITON_REMOVED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_CONDITON_REMOVED не установлены обязательные параметры (strparam)");
                                return;
                            }

                            ExecutingConditionBaseVM vmCondition = GetExecutingConditionByID(ev.Strparam);
                            if (vmCondition != null)
                                RemoveExecutingCondition(vmCondition);
                            break;
                        }
                        
                    // Same shape as actions, using ExecutingTriggerFactory and the trigger field.
                    case IPR_ServerEventType.EV_SERV_EXECUTING_TRIGGER_ADDED:
                        {
                            if (!ev.__isset.trigger)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_TRIGGER_ADDED не установлены обязательные параметры (trigger)");
                                return;
                            }

                            ExecutingTriggerVM vmTrigger = ExecutingTriggerFactory.CreateTrigger(ev.Trigger, this, true);
                            AddExecutingTrigger(vmTrigger);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_TRIGGER_CHANGED:
                        {
                            if (!ev.__isset.trigger)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_TRIGGER_CHANGED не установлены обязательные параметры (trigger)");
                                return;
                            }

                            ExecutingTriggerVM vmTrigger = GetExecutingTriggerByID(ev.Trigger.Id);
                            if (vmTrigger != null)
                                vmTrigger.Load(ev.Trigger);
                            break;
                        }
                        
                    case IPR_ServerEventType.EV_SERV_EXECUTING_TRIGGER_REMOVED:
                        {
                            if (!ev.__isset.strparam)
                            {
                                Log.Warn("В событии EV_SERV_EXECUTING_TRIGGER_REMOVED не установлены обязательные параметры (strparam)");
                                return;
                            }

                            ExecutingTriggerVM vmTrigger = GetExecutingTriggerByID(ev.Strparam);
                            if (vmTrigger != null)
                                RemoveExecutingTrigger(vmTrigger);
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_STORING_PERIOD_CHANGED:
                        {
                            // The view model is checked before the field. While StoringPeriodVM is
                            // null, the event is dropped with no warning, even if storingPeriod is
                            // missing.
                            if (StoringPeriodVM != null)
                            {
                                if (!ev.__isset.storingPeriod)
                                {
                                    Log.Warn("В событии EV_SERV_STORING_PERIOD_CHANGED не установлены обязательные параметры (StoringPeriod)");
                                    return;
                                }

                                StoringPeriodVM.Load(ev.StoringPeriod);
                            }
                            break;
                        }

                    case IPR_ServerEventType.EV_SERV_HTTPAPISERVER_CHANGED:
                        {
                            // Same order as the storing period case: a null HTTPApiServerOptionsVM
                            // drops the event before the field check.
                            if (HTTPApiServerOptionsVM != null)
                            {
                                if (!ev.__isset.HTTPApiServerOptions)
                                {
                                    Log.Warn("В событии EV_SERV_HTTPAPISERVER_CHANGED не установлены обязательные параметры (HTTPApiServerOptions)");
                                    return;
                                }

                                HTTPApiServerOptionsVM.Load(ev.HTTPApiServerOptions);
                            }
                            break;
                        }
                    case IPR_ServerEventType.EV_SERV_LOG_LEVEL_CHANGED:
                        {
                            if (ev.__isset.logLevel == false)
                            {
                                Log.Warn("В событии EV_SERV_LOG_LEVEL_CHANGED не установлены обязательные параметры (LogLevel)");
                                return;
                            }

                            // The level is applied through SetServerLogLevel only when logLevel
                            // was sent.
                            SetServerLogLevel(ev.LogLevel);
                            break;
                        }

                } //switch
            }
            catch (IPR_Exception ex)
            {
                // An IPR_Exception is logged at its own level: Level's numeric value is read as an
                // NLog ordinal, so 0 logs as Trace, 4 as Error and 5 as Fatal, with Mymessage as
                // the text.
                Log.LevelLog(NLog.LogLevel.FromOrdinal((int)ex.Level), ex.Mymessage);
            }
            catch (Exception ex)
            {
                // Any other exception is logged by message only, without a stack trace, and is not
                // rethrown, so one bad event does not propagate out of this method.
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Applies one device event to the DeviceVM with ev.Id. Ids that are unknown, or whose view
        /// model is not a DeviceVM, are skipped by the as-cast and null check. Event types not
        /// listed are ignored.
        /// </summary>
        private void ParseDeviceEvent(IPR_DeviceEvent ev)
        {
            try
            {
                switch (ev.Type)
                {
                    //DEVICE_PARAM_CHANGED
                    case IPR_DeviceEventType.EV_DEVICE_CHANGED:
                        {
                            // Devparam is passed on without an __isset check.
                            var vm = GetDeviceByID(ev.Id) as DeviceVM;
                            if (vm != null)
                                vm.LoadParamFrom(ev.Devparam);
                            break;
                        }

                    //DEVICE_PLAY_CHANGE
                    case IPR_DeviceEventType.EV_DEVICE_PLAY_CHANGE:
                        {
                            var vm = GetDeviceByID(ev.Id) as DeviceVM;
                            if (vm != null)
                            {
                                // boolparam and boolparam2 refer to the first and second stream.
                                // When either is sent, the device is replayed only if it was shown
                                // and the flag for the stream it is viewing is sent and true. For
                                // example, boolparam true with IsSecondStreamView set plays
                                // nothing. Both Play calls cannot run together, since
                                // IsSecondStreamView selects one.
                                if (ev.__isset.boolparam || ev.__isset.boolparam2)
                                {
                                    if (ev.__isset.boolparam && ev.Boolparam && !vm.IsSecondStreamView && vm.IsShowTranslation)
                                        vm.Play();
                                    if (ev.__isset.boolparam2 && ev.Boolparam2 && vm.IsSecondStreamView && vm.IsShowTranslation)
                                        vm.Play();
                                }
                                else if (vm.IsShowTranslation) //реконнектимся только для тех девайсов, которые показывались до этого
                                    vm.Play();
                            }
                            break;
                        }

                    //DEVICE_STATE_CAM
                    case IPR_DeviceEventType.EV_DEVICE_STATE_CAM:
                        {
                            var vm = GetDeviceByID(ev.Id) as DeviceVM;
                            if (vm != null)
                                vm.LoadCamStateFrom(ev.Camstate);
                            break;
                        }

                    //DEVICE_FILE_TO_PLAY
                    case IPR_DeviceEventType.EV_DEVICE_FILE_TO_PLAY:
                        {
                            // The text is only logged as a warning.
                            Log.Warn(ev.Strparam);
                            break;
                        }

                    //PLAY_BY_USER_ONOFF
                    case IPR_DeviceEventType.EV_DEVICE_PLAY_BY_USER_ONOFF:
                        {
                            var vm = GetDeviceByID(ev.Id) as DeviceVM;
                            if (vm != null)
                            {
                                // The combined enabled state is captured before the per-stream
                                // setters run. A journal line is written once per event, and only
                                // when the combined IsEnabledOnServer flips; a stream flag that
                                // leaves it unchanged logs nothing.
                                bool oldIsEnabledOnServer = vm.IsEnabledOnServer;

                                if (ev.__isset.boolparam)
                                    vm.SetIsEnabledFisrtOnServer(ev.Boolparam);

                                if (ev.__isset.boolparam2)
                                    vm.SetIsEnabledSecondOnServer(ev.Boolparam2);

                                if (oldIsEnabledOnServer != vm.IsEnabledOnServer)
                                {
                                    if (vm.IsEnabledOnServer)
                                    {
                                        Log.Info("Устройство " + vm.DisplayName + " включено пользователем.");
                                        JournalList.Info("Устройство " + vm.DisplayName + " включено пользователем.", false);
                                    }
                                    else
                                    {
                                        Log.Info("Устройство " + vm.DisplayName + " выключено пользователем.");
                                        JournalList.Info("Устройство " + vm.DisplayName + " выключено пользователем.", false);
                                    }
                                }
                            }
                            break;
                        }

                    //DEVICE_ACTIVE //KEEP_ALIVE_STATE
                    case IPR_DeviceEventType.EV_DEVICE_KEEP_ALIVE_STATE:
                        {
                            var vm = GetDeviceByID(ev.Id) as DeviceVM;
                            if (vm != null)
                            {
                                // Same snapshot pattern for IsActive: the combined flag is
                                // compared before and after the per-stream values are applied.
                                bool oldIsActive = vm.IsActive;

                                if (ev.__isset.boolparam)
                                    vm.SetIsActiveFirstFromServer(ev.Boolparam);

                                if (ev.__isset.boolparam2)
                                    vm.SetIsActiveSecondFromServer(ev.Boolparam2);

                                if (oldIsActive != vm.IsActive)
                                {
                                    // A device that becomes active is journaled and replayed if it
                                    // was shown. One that becomes inactive gets a warning in the
                                    // journal and its playback is closed.
                                    if (vm.IsActive)
                                    {
                                        Log.Info("Устройство " + vm.DisplayName + " активно. " + ev.Strparam);
                                        JournalList.Info("Установлена связь с камерой " + vm.DisplayName + ". " + ev.Strparam,false);
                                        if (vm.IsShowTranslation) //реконнектимся только для тех девайсов, которые показывались до этого
                                            vm.Play();
                                    }
                                    else
                                    {
                                        Log.Info("Устройство " + vm.DisplayName + " не активно. " + ev.Strparam);
                                        // Unlike the other journal calls in this method, the
                                        // second argument here comes from
                                        // Main.IsNotShowToastCameraChangeIsActive, inverted.
                                        JournalList.Warning("Потеряна связь с камерой " + vm.DisplayName + ". " + ev.Strparam, !Main.IsNotShowToastCameraChangeIsActive);
                                        vm.Close();
                                    }
                                }

                                // Per-stream lines are logged whenever the flag is sent, even if
                                // the combined state did not change.
                                if (ev.__isset.boolparam)
                                {
                                    if (ev.Boolparam)
                                        Log.Info("Основной поток на устройстве " + vm.DisplayName + " активен. " + ev.Strparam);
                                    else
                                        Log.Info("Основной поток на устройстве " + vm.DisplayName + " не активен. " + ev.Strparam);
                                }

                                if (ev.__isset.boolparam2)
                                {
                                    if (ev.Boolparam2)
                                        Log.Info("Дополнительный поток на устройстве " + vm.DisplayName + " активен. " + ev.Strparam);
                                    else
                                        Log.Info("Дополнительный поток на устройстве " + vm.DisplayName + " не активен. " + ev.Strparam);
                                }
                            }
                            break;
                        }
                }// switch (thrift_device_event.type)
            }
            catch (IPR_Exception ex)
            {
                Log.LevelLog(NLog.LogLevel.FromOrdinal((int)ex.Level), ex.Mymessage);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// включить/выключить показ рамки номера на устройстве
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="isShowPlateRect"></param>
        public void SetDeviceWithShowedPlateRect(string deviceId, bool isShowPlateRect)
        {
            // Membership is checked first, so the set and the XML file are written only when the
            // state actually changes. For example, asking to show a frame for an id already listed
            // does nothing.
            bool isShowed = CheckDeviceWithShowedPlateRect(deviceId);
            if (isShowPlateRect)
            {
                if (!isShowed)
                    AddDeviceWithShowedPlateRect(deviceId);
            }
            else if (isShowed)
                RemoveDeviceWithShowedPlateRect(deviceId);
        }

        private bool CheckDeviceWithShowedPlateRect(string deviceId)
        {
            // This reads the same ServerClient.DevicesWithShowedPlateRect that the add and remove
            // helpers below modify.
            return ServerClient.DevicesWithShowedPlateRect.Contains(deviceId);
        }

        private void AddDeviceWithShowedPlateRect(string deviceId)
        {
            // Each change is followed by Main.SerializeServerClientListToXML, so the set is saved
            // right away.
            ServerClient.DevicesWithShowedPlateRect.Add(deviceId);
            Main.SerializeServerClientListToXML();
        }

        private void RemoveDeviceWithShowedPlateRect(string deviceId)
        {
            // Reached from SetDeviceWithShowedPlateRect only when the id is already in the set.
            ServerClient.DevicesWithShowedPlateRect.Remove(deviceId);
            Main.SerializeServerClientListToXML();
        }
    } // class ServerClientVM
}
