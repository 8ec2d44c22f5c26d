/*
 * Keeps this client's view-model lists in step with the server over the chief Thrift service. The
 * lists covered are executing conditions, actions and executing devices, cameras, schedules and
 * drives. Most sync methods fetch the server list, snapshot local IDs under the collection's
 * Lock/Unlock, remove local items whose IDs the server no longer returns, then add each server
 * item, and AddExecutingAction and AddExecutingDevice skip IDs already present. Each sync sets
 * IsNotBusyServer to false while working and restores it in finally. Errors are written to Log and
 * JournalList, and an IPR_Exception supplies its own journal level. Disconnect tears down local
 * state, and the Async* methods run work on new threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using NLog;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using Thrift.Transport;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public partial class ServerClientVM : ServerClientBaseVM
    {
        #region ExecutingDevice
        //COM порт

        /// <summary>
        /// Список с добавляемого обнаруженного устройства подключенного к COM порту для arm
        /// </summary>
        public List<IPR_ExecutingDeviceBase> SearchComPortDeviceList { get { return _searchComPortDeviceList; } set { _searchComPortDeviceList = value; OnPropertyChanged("SearchComPortDeviceList"); } }
        /// <summary>
        /// Список с добавляемого обнаруженного GSM устройства
        /// </summary>
        public List<IPR_ExecutingDeviceBase> SearchGSMDeviceList { get { return _searchGSMDeviceList; } set { _searchGSMDeviceList = value; OnPropertyChanged("SearchGSMDeviceList"); } }

        #endregion ExecutingDevice

        #region Methods
        /// <summary>
        /// Получает список условий с сервера
        /// </summary>
        private void GetExecutingConditionListFromServer()
        {
            // A blocking lock, so a second caller waits for the running sync to finish and then
            // repeats it. The COM and GSM searches work differently and skip overlapping calls.
            lock (_getExecutingConditionListFromServerLock)
            {
                try
                {
                    // The busy flag is switched off before any server call and is restored only in
                    // the finally below, so every exit path, including exceptions, re-enables the
                    // UI.
                    IsNotBusyServer = false;

                    // This starts as an empty list and the delegate passed to Execute replaces it.
                    // The code reads it right after Execute returns, so it relies on the delegate
                    // having run by then.
                    List<IPR_ExecutingCondition> execConditionList = new List<IPR_ExecutingCondition>();
                    _thriftServiceManager.ChiefService.Execute(() =>
                    {
                        // BusyReason is set inside the delegate, so the text is tied to the server
                        // call itself.
                        BusyReason = "Получаем список условий";
                        execConditionList = _thriftServiceManager.ChiefService.GetExecutingConditionList();
                    });

                    //получаем список ид условий
                    List<string> idConditionGetFromServer = new List<string>();
                    // Holds the IDs of conditions currently shown on the client. It is filled
                    // under the collection lock so the snapshot is consistent.
                    List<string> idConditionCollect = new List<string>();
                    foreach (IPR_ExecutingCondition cond in execConditionList) { idConditionGetFromServer.Add(cond.Id); }
                    // Only the ID snapshot is taken under the lock. The removals and additions
                    // that follow run after Unlock.
                    ExecutingConditionList.Lock();
                    try
                    {
                        // Example of the difference computed next: local IDs {A,B,C} and server
                        // IDs {B,C,D} give Except = {A}, so A is removed. D is then created and
                        // added, and B and C are offered to AddExecutingCondition again.
                        foreach (ExecutingConditionBaseVM condbase in ExecutingConditionList) { idConditionCollect.Add(condbase.ID); }
                    }
                    finally
                    {
                        // Unlock is in finally so an exception while enumerating cannot leave the
                        // collection locked for other threads.
                        ExecutingConditionList.Unlock();
                    }
                    //получаем разницу
                    IEnumerable<string> condRemove = idConditionCollect.Except(idConditionGetFromServer);
                    //удаляем лишние
                    foreach (string id in condRemove) { RemoveExecutingCondition(GetExecutingConditionByID(id)); }

                    //добавляем условия
                    foreach (IPR_ExecutingCondition condEvn in execConditionList)
                    {
                        // A per-item try, so one condition the factory cannot build is logged and
                        // skipped while the rest of the list is still processed.
                        try
                        {
                            ExecutingConditionBaseVM condbase = ExecutingConditionFactory.CreateCondition(condEvn, this, true);
                            AddExecutingCondition(condbase);
                        }
                        catch (Exception ex)
                        {
                            // The log line carries type, name and ID. The journal line shown to
                            // the user carries only type and message.
                            Log.Error("Не удалось создать условие " + condEvn.Type + " " + condEvn.Name + " " + condEvn.Id + " " + ex.Message);
                            JournalList.Error("Не удалось создать условие " + condEvn.Type + " " + ex.Message, true);
                        }
                    }
                }
                catch (IPR_Exception ed)
                {
                    // IPR_Exception is the server-side error type. Its Mymessage and Level go to
                    // the journal, while the log always gets a warning.
                    Log.Warn("Не удалось получить список условий. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level,"Не удалось получить список условий. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Any other exception, for example from the transport, is logged as an error
                    // with its Message.
                    Log.Error("Не удалось получить список условий. " + e.Message);
                    JournalList.Error("Не удалось получить список условий. " + e.Message, true);
                }
                finally
                {
                    // Restores the busy flag whether the sync succeeded, failed or threw.
                    IsNotBusyServer = true;
                }
            }
        }
        /// <summary>
        /// Добавляет действие в коллекцию
        /// </summary>
        /// <param name="actionadd">Добавляемое действие</param>
        protected void AddExecutingAction(ExecutingActionBaseVM actionadd)
        {
            // A null action is logged and ignored rather than added.
            if (actionadd == null) { Log.Warn("actionadd == null"); return; }
            // The duplicate check means a repeated sync keeps the existing view model for an ID.
            // Changed fields of an action already in the list are not picked up here.
            if (GetExecutingActionByID(actionadd.ID) != null) return; //исли уже есть действие с таким индетификатором ничего не делаем
            ExecutingActionList.Add(actionadd); //в противном случае добавляем действие
        }
        /// <summary>
        /// Удаляет действие из коллекции
        /// </summary>
        /// <param name="actionrem">Удаляемое действие</param>
        protected void RemoveExecutingAction(ExecutingActionBaseVM actionrem)
        {
            if (actionrem == null) { Log.Warn("actionrem == null"); return; }
            // Null is rejected with a warning before Remove is called.
            ExecutingActionList.Remove(actionrem);
        }
        /// <summary>
        /// Поиск действий на сервере
        /// </summary>
        private void GetExecutingActionListFromServer()
        {
            // Same fetch, diff, remove and add sequence as the condition sync, but for executing
            // actions and under its own lock object.
            lock (_getExecutingActionListFromServerLock)
            {
                try
                {
                    IsNotBusyServer = false;

                    // Replaced inside the Execute delegate and read immediately afterwards.
                    List<IPR_ExecutingAction> execActionList = new List<IPR_ExecutingAction>();
                    _thriftServiceManager.ChiefService.Execute(() =>
                    {
                        BusyReason = "Получаем список действий";
                        execActionList = _thriftServiceManager.ChiefService.GetExecutingActionList();
                    });

                    //получаем список ид действий
                    List<string> idActionGetFromServer = new List<string>();
                    List<string> idActionCollect = new List<string>();
                    foreach (IPR_ExecutingAction action in execActionList) { idActionGetFromServer.Add(action.Id); }
                    // The snapshot of local action IDs is taken under the collection lock and
                    // released in finally.
                    ExecutingActionList.Lock();
                    try
                    {
                        foreach (ExecutingActionBaseVM actionbase in ExecutingActionList) { idActionCollect.Add(actionbase.ID); }
                    }
                    finally
                    {
                        ExecutingActionList.Unlock();
                    }
                    //получаем разницу
                    IEnumerable<string> actionRemove = idActionCollect.Except(idActionGetFromServer);
                    //удаляем лишние
                    foreach (string id in actionRemove) { RemoveExecutingAction(GetExecutingActionByID(id)); }

                    //добавляем действия
                    foreach (IPR_ExecutingAction actionEvn in execActionList)
                    {
                        // A factory failure for one action is logged and the loop continues with
                        // the next one.
                        try
                        {
                            ExecutingActionBaseVM actionbase = ExecutingActionFactory.CreateAction(actionEvn, this, true);
                            AddExecutingAction(actionbase);
                        }
                        catch (Exception ex)
                        {
                            // Type, name and ID are logged, while the journal gets only type and
                            // message.
                            Log.Error("Не удалось создать действие " + actionEvn.Type + " " + actionEvn.Name + " " + actionEvn.Id + " " + ex.Message);
                            JournalList.Error("Не удалось создать действие " + actionEvn.Type + " " + ex.Message, true);
                        }
                    }
                }
                catch (IPR_Exception ed)
                {
                    // The server error level decides the journal entry's level.
                    Log.Warn("Не удалось получить список действий. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level, "Не удалось получить список действий. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Non-server exceptions are journaled as errors.
                    Log.Error("Не удалось получить список действий. " + e.Message);
                    JournalList.Error("Не удалось получить список действий. " + e.Message, true);
                }
                finally
                {
                    // The busy flag is always restored.
                    IsNotBusyServer = true;
                }
            }

        }
        /// <summary>
        /// Добавляет исполнительное устройство в коллекцию
        /// </summary>
        /// <param name="execadd">Добавляемое устройство</param>
        protected void AddExecutingDevice(ExecutingDeviceBaseVM execadd)
        {
            // A null device is logged and ignored.
            if (execadd == null) { Log.Warn("execadd == null"); return; }
            // An ID already in the list stops the add, so the existing device view model and its
            // UI state are kept.
            if (GetExecutingDeviceByID(execadd.ID) != null) return; //исли уже есть устройство с таким индетификатором ничего не делаем
            ExecutingDeviceList.Add(execadd); //в противном случае добавляем устройство
            // Refresh runs only after a real add, so derived lists update just when membership
            // changed.
            RefreshExecutingDevice(execadd); //обновляем интерфейс для добавленого устройства
        }
        /// <summary>
        /// Удаляет существующее исполнительное устройство из интерфейса добавленные на сервер
        /// </summary>
        /// <param name="execrem">Удаляемое устройство</param>
        protected void RemoveExecutingDevice(ExecutingDeviceBaseVM execrem)
        {
            // A null device is logged and ignored.
            if (execrem == null) { Log.Warn("execrem == null"); return; }
            ExecutingDeviceList.Remove(execrem);
            // Called after Remove so the derived COM port and relay lists are re-read without this
            // device.
            RefreshExecutingDevice(execrem);
        }
        /// <summary>
        /// Обновляет интерфейс для устройства
        /// </summary>
        /// <param name="exedev">Устройство для которого производится оновление</param>
        protected void RefreshExecutingDevice(ExecutingDeviceBaseVM exedev)
        {
            // Raises PropertyChanged for the derived COM port list so bindings re-query it. The
            // two checks are independent, so one device can trigger both notifications.
            if (exedev is ComPortDeviceVM) { OnPropertyChanged("ExecutingComPortDeviceList"); }
            // The null-conditional makes a device without OptionsVM, or without a relay, raise no
            // relay notification instead of throwing.
            if (exedev.OptionsVM?.Rele != null) { OnPropertyChanged("ExecutingDeviceReleList"); }
        }

        /// <summary>
        /// Synchronizes executing devices with the server using the same fetch, diff, remove and
        /// add pattern. It is skipped entirely for the old executing-device protocol.
        /// </summary>
        private void GetExecutingDeviceListFromServer()
        {
            // With the old protocol the method returns before locking or touching the busy flag,
            // so the device list is left unchanged.
            if (IsOldExecutingDeviceProtocol)
            {
                return;
            }
            // A blocking lock, so concurrent calls run one after another.
            lock (_getExecutingDeviceListFromServerLock)
            {
                try
                {
                    // Busy flag off until the finally below.
                    IsNotBusyServer = false;

                    List<IPR_ExecutingDeviceBase> execDevList = new List<IPR_ExecutingDeviceBase>();
                    //получаем о COM порте - и что они есть
                    _thriftServiceManager.ChiefService.Execute(() =>
                    {
                        BusyReason = "Получаем список исполнительных устройств";
                        execDevList = _thriftServiceManager.ChiefService.GetExecutingDeviceList();
                    });

                    //получаем список ид устройств с COM портом
                    List<string> idDevListGetFromServer = new List<string>();
                    // Local device IDs collected under the collection lock.
                    List<string> idDevListCollect = new List<string>();
                    foreach (IPR_ExecutingDeviceBase dev in execDevList) { idDevListGetFromServer.Add(dev.Id); }
                    // The lock is held only while IDs are copied and is released in finally.
                    ExecutingDeviceList.Lock();
                    try
                    {
                        foreach (ExecutingDeviceBaseVM execbasevm in ExecutingDeviceList) { idDevListCollect.Add(execbasevm.ID); }
                    }
                    finally
                    {
                        ExecutingDeviceList.Unlock();
                    }
                    //получаем разницу
                    IEnumerable<string> devRemove = idDevListCollect.Except(idDevListGetFromServer);
                    //удаляем лишние
                    foreach (string id in devRemove) { RemoveExecutingDevice(GetExecutingDeviceByID(id)); }

                    //добавляем устройства с COM портом
                    foreach (IPR_ExecutingDeviceBase dev in execDevList)
                    {
                        // Declared outside the try so the Add after the catch can use it.
                        ExecutingDeviceBaseVM execbasevm;
                        // Only creation is guarded per item. An exception from AddExecutingDevice
                        // is not caught here; it reaches the outer catch and ends the loop for the
                        // remaining devices.
                        try
                        {
                            execbasevm = ExecutingDeviceFactory.CreateDevice(dev, this);
                        }
                        catch (Exception ex)
                        {
                            // A device the factory cannot build is reported as a warning rather
                            // than an error, and `continue` skips its Add.
                            Log.Warn("Ошибка во время получения списка исполнительных устройств. " + ex.Message);
                            JournalList.Warning("Ошибка во время получения списка исполнительных устройств. " + ex.Message, true);
                            continue;
                        }
                        // Skips IDs already present and refreshes the derived lists for new ones.
                        AddExecutingDevice(execbasevm);
                    }
                }
                catch (IPR_Exception ed)
                {
                    // The server error level is used for the journal entry.
                    Log.Warn("Не удалось получить список исполнительных устройств. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level, "Не удалось получить список исполнительных устройств. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Other exceptions are logged as errors.
                    Log.Error("Не удалось получить список исполнительных устройств. " + e.Message);
                    JournalList.Error("Не удалось получить список исполнительных устройств. " + e.Message, true);
                }
                finally
                {
                    // Restores the busy flag.
                    IsNotBusyServer = true;
                }
            }
        }
        /// <summary>
        /// Поиск устройств подключенных к COM порту на сервере для установки ARM
        /// </summary>
        private void SearchComPortDevicesFromServer()
        {
            // Not available with the old executing-device protocol. The method returns without
            // changing anything.
            if (IsOldExecutingDeviceProtocol)
            {
                return;
            }
            // TryEnter without a timeout returns false at once if a search is already running. The
            // call is then silently skipped rather than queued.
            if (Monitor.TryEnter(_searchComPortDevicesFromServerLock))
            {
                try
                {
                    // Busy flag off until the finally.
                    IsNotBusyServer = false;

                    // Clears NewSystemLocation on the pending device's COM parameters before a new
                    // search result arrives.
                    ExecutingDeviceToAdd.ComPortParamVM.NewSystemLocation = null;

                    //получаем о COM порте - и что они есть
                    _thriftServiceManager.ChiefService.Execute(() =>
                        {
                            BusyReason = "Получаем список устройств с COM портом";
                            // The search result is assigned straight to the property, which raises
                            // PropertyChanged. If the call fails, the previous list stays.
                            SearchComPortDeviceList = _thriftServiceManager.ChiefService.SearchExecutingDevices(new IPR_SearchExecutingDeviceParam { IsCOM = true });
                        });
                }
                catch (IPR_Exception ed)
                {
                    // The server error level decides the journal entry level.
                    Log.Warn("Не удалось получить список устройств с COM портом. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level, "Не удалось получить список устройств с COM портом. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Other exceptions are journaled as errors.
                    Log.Error("Не удалось получить список устройств с COM портом. " + e.Message);
                    JournalList.Error("Не удалось получить список устройств с COM портом. " + e.Message, true);
                }
                finally
                {
                    IsNotBusyServer = true;
                    // Exit is reached only inside the TryEnter branch, so it always matches a
                    // successful enter.
                    Monitor.Exit(_searchComPortDevicesFromServerLock);
                }
            }
        }

        /// <summary>
        /// Поиск GSM устройств на сервере используя чиф сервис
        /// </summary>
        private void SearchGSMDevicesFromServerChief()
        {
            // Wraps the GSM search with busy-flag handling, which the service-taking overload does
            // not do itself.
            try
            {
                IsNotBusyServer = false;
                // The reason is set before the search, unlike the other methods, which set it
                // inside the Execute delegate.
                BusyReason = "Получаем список GSM устройств";

                // Runs the search on the shared chief service connection.
                SearchGSMDevicesFromServer(_thriftServiceManager.ChiefService);
            }
            finally
            {
                // The flag is restored even if the search returned early because of the old
                // protocol or a skipped TryEnter.
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Поиск GSM устройств на сервере, создает новое соединение
        /// </summary>
        private void SearchGSMDevicesFromServer()
        {
            // Runs the GSM search on a session created by _thriftServiceManager.CreateNewSession
            // instead of the chief service, and leaves the busy flag and BusyReason unchanged.
            SearchGSMDevicesFromServer(_thriftServiceManager.CreateNewSession());
        }

        /// <summary>
        /// Поиск GSM устройств на сервере используя нужный сервис
        /// </summary>
        /// <param name="service">Сервис для подключения к серверу</param>
        private void SearchGSMDevicesFromServer(ThriftService service)
        {
            // Old protocol means no search and no change to SearchGSMDeviceList.
            if (IsOldExecutingDeviceProtocol)
            {
                return;
            }
            // Non-blocking guard: an overlapping GSM search returns immediately without running or
            // logging.
            if (Monitor.TryEnter(_searchGSMDevicesFromServerLock))
            {
                try
                {
                    // Resets NewSystemLocation before the new results are assigned.
                    ExecutingDeviceToAdd.ComPortParamVM.NewSystemLocation = null;
                    service.Execute(() =>
                    {
                        // The delegate calls the same service that Execute was invoked on, so the
                        // result always comes from the caller-chosen connection.
                        SearchGSMDeviceList = service.SearchExecutingDevices(new PrideTo.IPRecord.IPRThrift.IPRecordTypes.IPR_SearchExecutingDeviceParam { IsGSM = true });
                    });
                }
                catch (IPR_Exception ed)
                {
                    // The server error level is used for the journal entry.
                    Log.Warn("Не удалось получить список GSM устройств. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level, "Не удалось получить список GSM устройств. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Other exceptions are journaled as errors.
                    Log.Error("Не удалось получить список GSM устройств. " + e.Message);
                    JournalList.Error("Не удалось получить список GSM устройств. " + e.Message, true);
                }
                finally
                {
                    // Released in finally so an exception cannot leave later searches permanently
                    // skipped.
                    Monitor.Exit(_searchGSMDevicesFromServerLock);
                }
            }
        }
        
        /// <summary>
        /// Поиск доступных устройств на сервере
        /// </summary>
        private void GetDeviceListFromServer()
        {
            // Serializes camera list syncs.
            lock (_getDeviceListFromServerLock)
            {
                try
                {
                    // Busy flag off until the finally.
                    IsNotBusyServer = false;

                    // Replaced by the server list inside Execute.
                    List<IPR_DeviceInfo> devInfoList = new List<IPR_DeviceInfo>();
                    _thriftServiceManager.ChiefService.Execute(() =>
                    {
                        BusyReason = "Получаем список устройств";
                        devInfoList = _thriftServiceManager.ChiefService.ListDevices();
                    });

                    //если не отображается ни одного устройства - показываем кнопку добавления устройств
                    IsShowAddDeviceButtonGeneral = devInfoList.Count == 0;

                    //получаем список ид устройств
                    List<string> idListGetFromServer = new List<string>();
                    // Local camera IDs from DeviceVM entries.
                    List<string> idListCollect = new List<string>();
                    foreach (IPR_DeviceInfo dev in devInfoList) { idListGetFromServer.Add(dev.Id); }
                    // The lock covers only the ID snapshot and is released in finally.
                    DeviceList.Lock();
                    try
                    {
                        // OfType<DeviceVM> means only DeviceVM entries are compared. Other entry
                        // types in DeviceList are never removed by this sync.
                        foreach (DeviceVM dev in DeviceList.OfType<DeviceVM>()) { idListCollect.Add(dev.ID); }
                    }
                    finally
                    {
                        DeviceList.Unlock();
                    }
                    //получаем разницу
                    IEnumerable<string> devRemove = idListCollect.Except(idListGetFromServer);
                    //удаляем лишние
                    foreach (string id in devRemove) { RemoveDevice(GetDeviceByID(id)); }
                    //перемонтируем папку записей (т.к. диски могли поменяться)
                    if (devRemove.Count() > 0)
                    {
                        // Reached only when the removal set was non-empty. Count() re-evaluates
                        // the deferred Except over the same two unchanged ID lists, so it matches
                        // the removals just done.
                        Main.SynchronizeGridTemplateListToDevices();
                    }

                    //убираем из списка найденных номеров камеры, если она уже не существует
                    foreach (string id in ServerClient.DevicesWithShowedPlateRect.Except(idListGetFromServer).ToList())
                    {
                        // The ToList above materializes the IDs first, so this loop does not
                        // lazily enumerate DevicesWithShowedPlateRect while each removal runs.
                        // Only IDs the server no longer lists are removed.
                        RemoveDeviceWithShowedPlateRect(id);
                    }

                    //добавляем устройства
                    foreach (IPR_DeviceInfo dev in devInfoList)
                    {
                        // Copies the Thrift device info into a client-side DeviceBase that
                        // AddDevice consumes.
                        DeviceBase devAdd = new DeviceBase();
                        devAdd.ID = dev.Id;
                        devAdd.Manufacturer = dev.Manufacturer;
                        devAdd.Model = dev.Model;
                        devAdd.Macadress = dev.Macadress;
                        devAdd.Version = dev.Version;
                        devAdd.Firmware = dev.Firmware;

                        // Defaults to the old protocol. Thrift's __isset flag tells whether the
                        // server sent the optional protocol field, so a reply without it keeps
                        // Old.
                        devAdd.Protocol = IPR_ProtocolType.Old;
                        if (dev.__isset.protocol)
                        {
                            devAdd.Protocol = dev.Protocol;
                        }
                        try
                        {
                            // MultiDevice 0 adds each device once. A positive value N calls
                            // AddDevice N times with the same devAdd object, so 3 gives three
                            // calls. A negative value never enters the loop and adds nothing.
                            if (Main.MultiDevice == 0)
                            {
                                AddDevice(devAdd);
                            }
                            else
                            {
                                for (int i = 0; i < Main.MultiDevice; i++)
                                {
                                    AddDevice(devAdd);
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            // A failed add is logged with the display name and ID, and the loop
                            // continues with the next device.
                            Log.Error("Не удалось добавить устройство " + devAdd.DisplayName + " " + devAdd.ID + " в список устройств. " + ex.Message);
                            JournalList.Error("Не удалось добавить устройство " + devAdd.DisplayName + " " + devAdd.ID + " в список устройств. " + ex.Message, true);
                        }
                    }
                }
                catch (IPR_Exception ed)
                {
                    // The server error level is used for the journal entry.
                    Log.Warn("Не удалось получить список устройств. Server: " + ed.Mymessage);
                    JournalList.LevelLog(ed.Level, "Не удалось получить список устройств. Server: " + ed.Mymessage, true);
                }
                catch (Exception e)
                {
                    // Other exceptions are journaled as errors.
                    Log.Error("Не удалось получить список устройств. " + e.Message);
                    JournalList.Error("Не удалось получить список устройств. " + e.Message, true);
                }
                finally
                {
                    // Restores the busy flag.
                    IsNotBusyServer = true;
                }
            }

        }
        /// <summary>
        /// Получает расписание с заданным id
        /// </summary>
        public ScheduleVM GetScheduleOnID(string sch_id)
        {
            // The lookup runs under the schedule list lock. It returns null when no schedule has
            // that ID.
            ScheduleList.Lock();
            try
            {
                return ScheduleList.FirstOrDefault(sch => sch.ID == sch_id);
            }
            finally
            {
                // Unlock runs in finally, so the lock is released even after returning.
                ScheduleList.Unlock();
            }
        }
        /// <summary>
        /// Удаляет расписание с заданным id
        /// </summary>
        private void RemoveSchedule(string sch_id)
        {
            // A missing ID yields null here, and that null is passed on to Remove.
            ScheduleVM schRemove = GetScheduleOnID(sch_id);
            ScheduleList.Remove(schRemove);
        }
        /// <summary>
        /// Получает расписание с сервера
        /// </summary>
        /// <param name="sch_id">Идентификатор расписания</param>
        private void GetScheduleFromServer(string sch_id)
        {
            // Not lock-guarded, unlike the list syncs.
            try
            {
                // Busy flag off until the finally.
                IsNotBusyServer = false;
                // Replaced by the server's schedule inside Execute.
                IPR_Schedule iprschedule = new IPR_Schedule();
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Получение расписания от сервера";
                    iprschedule = _thriftServiceManager.ChiefService.GetSchedule(sch_id);
                });

                // The local lookup happens after the server call, so an existing schedule is
                // updated in place through LoadFromThrift and keeps its object identity.
                ScheduleVM existsch = GetScheduleOnID(sch_id);
                if (existsch != null)
                {
                    existsch.LoadFromThrift(iprschedule);
                }
                else
                {
                    // A schedule not yet known locally becomes a new view model.
                    ScheduleVM sch = new ScheduleVM(iprschedule, this);
                    ScheduleList.Add(sch);
                    // Selected right after it is added, so a newly fetched schedule becomes the
                    // selected one.
                    sch.IsSelected = true;
                }
            }
            catch (IPR_Exception e)
            {
                // The server error level decides the journal entry level.
                Log.Warn("Не удалось получить расписание. Server: " + e.Mymessage);
                JournalList.LevelLog(e.Level,"Не удалось получить расписание. Server: " + e.Mymessage, true);
            }
            catch (Exception e)
            {
                // Other exceptions are journaled as errors.
                Log.Error("Не удалось получить расписание. " + e.Message);
                JournalList.Error("Не удалось получить расписание. " + e.Message, true);
            }
            finally
            {
                // Restores the busy flag.
                IsNotBusyServer = true;
            }
        }
        #endregion Methods

        /// <summary>
        /// Отключение сервера и удаление устройств
        /// </summary>
        public ICommand DisconnectCommand
        {
            get
            {
                // Created once on first access and reused afterwards.
                if (_disconnectCommand == null)
                {
                    _disconnectCommand = new DelegateCommand<string>(Disconnect);
                }
                return _disconnectCommand;
            }
        }

        /// <summary>
        /// Command handler. The message is appended to the log and journal lines. Local cleanup
        /// happens only when connected, while the finally always resets the connection flags.
        /// </summary>
        protected void Disconnect(string message)
        {
            try
            {
                // Copies the current DisplayName into DisplayNameNew before anything is cleared.
                DisplayNameNew = DisplayName;
                IsNotBusyServer = false;
                BusyReason = "Отключение сервера";
                // Marks device search as not in progress even when the server was not connected.
                IsSearchDevicesInProgress = false;
                // When not connected, the try block does nothing more and only the finally runs.
                if (IsConnected)
                {
                    // Replaces the licence view model with one built from an empty
                    // IPR_LicenceParam.
                    LicenceParam = new IPR_LicenceParamVM(new IPR_LicenceParam());
                    // Stopped before the lists are cleared. It is stopped again in finally, so it
                    // is off even when IsConnected was false or a step threw.
                    _getListEventsTimer.Stop();
                    DisconnectDevices();
                    ClearExecutingActionList();
                    ClearExecutingConditionList();
                    ClearExecutingTriggerList();
                    ScheduleList.Clear();
                    ServerGroupStorageList.Clear();
                    ServerStorageList.Clear();
                    ServerDriveList.Clear();
                    ServerUserGroupList.Clear();
                    FindedDeviceList.Clear();
                    // The server-side disconnect runs on a new foreground thread, so this method
                    // does not wait for it. Its failures are only logged, never journaled, and
                    // never reach the catch blocks below.
                    Thread threadComplite = new Thread(() => 
                    {
                        try
                        {
                            _thriftServiceManager.ChiefService.Execute(() =>
                            {
                                _thriftServiceManager.ChiefService.Disconnect();
                            });
                            _thriftServiceManager.CloseChiefAndEventService();
                        }
                        catch (Exception ex)
                        {
                            // DisplayName, ConnectStr and Port are read when the failure happens
                            // on the worker thread.
                            Log.Error("Ошибка вызова ChiefService.Disconnect() " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + ex.Message);
                        }
                    });
                    // Started after the local lists are cleared, so the UI is emptied before the
                    // server is told.
                    threadComplite.Start();



                    // The info message is written right after the thread starts, before the server
                    // disconnect has necessarily completed.
                    Log.Info("Отключение от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + message);
                    JournalList.Info("Отключение от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + message, true);
                    // Returning inside try still runs the finally block below.
                    return;
                }
            }catch (IPR_Exception ed)
            {
                // The server error level is used for the journal entry.
                Log.Warn("При отключении от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). Server: " + ed.Mymessage);
                JournalList.LevelLog(ed.Level, "При отключении от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). Server: " + ed.Mymessage, true);
            }
            catch (Exception e)
            {
                // Other exceptions are logged and journaled as errors.
                Log.Error("Ошибка при отключении от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + e.Message);
                JournalList.Error("Ошибка при отключении от сервера " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + e.Message, true);
            }
            finally
            {
                // Runs on every path, so the client ends up not found, not authorized, not
                // connected and not busy.
                _getListEventsTimer.Stop();
                IsFound = false;
                IsAutorized = false;
                IsConnected = false;
                IsNotBusyServer = true;
                // The plate reader is released only if one exists.
                if (PlateReader != null)
                {
                    // Its cameras are removed from the export view's loaded list before Dispose.
                    // ToList copies them first.
                    Main.PlateReaderViewerVM.PlateExport.RemoveLoadedCam(PlateReader.CameraPlateList.ToList());
                    PlateReader.Dispose();
                    // Cleared so later code sees no plate reader.
                    PlateReader = null;
                }
            }
        }

        /// <summary>
        /// Асинхронное обновление списка дисков
        /// </summary>
        public ICommand AsyncUpdateListDrivesCommand
        {
            get
            {
                if (_asyncUpdateListDrivesCommand == null)
                {
                    // Created lazily on first access.
                    _asyncUpdateListDrivesCommand = new DelegateCommand(AsyncUpdateListDrives);
                }
                return _asyncUpdateListDrivesCommand;
            }
        }
        /// <summary>
        /// Асинхронное обновление списка дисков
        /// </summary>
        public void AsyncUpdateListDrives()
        {
            // Создаем поток
            Thread updateListDrivesThread = new Thread(() => { GetListDrivesFromServer(true); });
            // Starts a foreground thread that asks the server to refresh its drive list
            // (whithUpdate = true) and returns at once.
            updateListDrivesThread.Start();
        }
        /// <summary>
        /// Создани(я) или обновление диска из данных на сервере
        /// </summary>
        public void NewOrLoadDriveFrom(IPR_Drive drive)
        {
            // Drives are matched by their Disk string.
            ServerDriveVM oldDrive = GetDriveByDisk(drive.Disk);

            // An existing drive is updated in place and gets no new fake storages.
            if (oldDrive != null) { oldDrive.LoadFrom(drive); return; }

            ServerDriveVM newDrive = new ServerDriveVM(drive);
            // A drive not yet known locally is added.
            ServerDriveList.Add(newDrive);

            // Each storage group receives a fake storage on the new disk.
            AddFakeStorageOnNewDrive(newDrive);
        }

        /// <summary>
        /// For every storage group, builds an IPR_Storage with a fresh GUID, active but disabled,
        /// size limit 0 and name "Fake" on the given disk, and passes it to AddStorage with true.
        /// The group list stays locked for the whole loop and is unlocked in finally.
        /// </summary>
        public void AddFakeStorageOnNewDrive(ServerDriveVM newdrive)
        {
            ServerGroupStorageList.Lock();
            try
            {
                foreach (GroupStorageBaseVM groupbase in ServerGroupStorageList)
                {
                    IPR_Storage storage = new IPR_Storage();

                    // A new GUID per group, so each group's fake storage has a distinct ID.
                    storage.Id = Guid.NewGuid().ToString();
                    storage.Isactive = true;
                    storage.Isenabled = false;
                    storage.Limitsize = 0;
                    storage.Name = "Fake";
                    storage.Disk = newdrive.Disk;
                    AddStorage(storage, groupbase, true);
                }
            }
            finally
            {
                ServerGroupStorageList.Unlock();
            }
        }

        /// <summary>
        /// For each storage group, marks the storage on the removed disk as inactive, but only if
        /// it is a fake one. Real storages on that disk are left untouched.
        /// </summary>
        public void SetInactiveFakeStorageOnRemoveDrive(ServerDriveVM removedDrive)
        {
            ServerGroupStorageList.Lock();
            try
            {
                foreach (GroupStorageBaseVM groupbase in ServerGroupStorageList)
                {
                    // Only the single storage returned by GetStorageByDisk is checked. Null means
                    // the group has nothing on that disk.
                    StorageVM storage = groupbase.GetStorageByDisk(removedDrive.Disk);
                    if(storage != null && storage.IsFake)
                    {
                        storage.IsActive = false;
                    }
                }
            }
            finally
            {
                ServerGroupStorageList.Unlock();
            }
        }
        /// <summary>
        /// Получает список дисков
        /// </summary>
        /// <param name="whithUpdate">Обновить список дисков на сервере</param>
        private void GetListDrivesFromServer(bool whithUpdate)
        {
            // Adds or updates drives from the server, then removes local drives the server no
            // longer reports.
            try
            {
                // Busy flag off until the finally.
                IsNotBusyServer = false;

                // Replaced by the server list inside Execute.
                List<IPR_Drive> getdrivelist = new List<IPR_Drive>();
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Получаем список дисков";
                    getdrivelist = _thriftServiceManager.ChiefService.GetListDrives(whithUpdate);
                });

                // Add and update run first, so the stale check below compares against a list that
                // already contains every server drive.
                foreach (IPR_Drive drive in getdrivelist)
                {
                    NewOrLoadDriveFrom(drive);
                }
                //Удаление устаревших дисков
                List<string> forUnremount = new List<string>();
                // Stale disks are only collected under the lock, and removal happens after the
                // loop, so the collection is not changed while it is enumerated.
                ServerDriveList.Lock();
                try
                {
                    foreach (ServerDriveVM driveVM in ServerDriveList)
                    {
                        // Example: the server returns C: and D: while the local list has C:, D:
                        // and E:. Only E: has no match and is queued for removal.
                        if (getdrivelist.FirstOrDefault(dr => dr.Disk == driveVM.Disk) == null)
                        {
                            forUnremount.Add(driveVM.Disk);
                        }
                    }
                }
                finally
                {
                    ServerDriveList.Unlock();
                }
                foreach (string disk in forUnremount)
                {
                    // Each queued disk is looked up again by its Disk value.
                    ServerDriveVM driveForRemove = GetDriveByDisk(disk);
                    ServerDriveList.Remove(driveForRemove);
                    // Runs after removal and marks that disk's fake storages inactive in every
                    // group.
                    SetInactiveFakeStorageOnRemoveDrive(driveForRemove);
                }
            }
            catch (IPR_Exception ed)
            {
                // The server error level is used for the journal entry.
                Log.Warn("Не удалось получить список дисков. Server: " + ed.Mymessage);
                JournalList.LevelLog(ed.Level, "Не удалось получить список дисков. Server: " + ed.Mymessage, true);
            }
            catch (Exception e)
            {
                // Other exceptions are journaled as errors.
                Log.Error("Не удалось получить список дисков. " + e.Message);
                JournalList.Error("Не удалось получить список дисков. " + e.Message, true);
            }
            finally
            {
                // Restores the busy flag.
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Команда удаления устройства на сервере для настроек
        /// </summary>
        public ICommand AsyncRemoveDeviceOnServerCommand
        {
            get
            {
                if (_asyncRemoveDeviceOnServerCommand == null)
                {
                    // Created lazily and typed for an IPR_RemoveDeviceParam argument.
                    _asyncRemoveDeviceOnServerCommand = new DelegateCommand<IPR_RemoveDeviceParam>(AsyncRemoveDeviceOnServer);
                }
                return _asyncRemoveDeviceOnServerCommand;
            }
        }
        /// <summary>
        /// Удаляет устройство на сервере в отдельном потоке
        /// </summary>
        public void AsyncRemoveDeviceOnServer(IPR_RemoveDeviceParam removedevparam)
        {
            // Создаем поток
            Thread updateListDrivesThread = new Thread(() => { RemoveDeviceOnServer(removedevparam); });
            // Starts a foreground thread for the removal and returns at once. The caller gets no
            // completion signal.
            updateListDrivesThread.Start();
        }
        /// <summary>
        /// Удаляет устройство на сервере
        /// </summary>
        /// <param name="removedevparam">удаляемое устройство</param>
        public void RemoveDeviceOnServer(IPR_RemoveDeviceParam removedevparam)
        {
            // A null parameter is logged and ignored before any server call.
            if (removedevparam == null) { Log.Warn("removedevparam == null"); return; }
            // The local lookup is only for display text and may return null when the camera is not
            // in the local list.
            DeviceBaseVM removedev = GetDeviceByID(removedevparam.CamID);
            try
            {
                IsNotBusyServer = false;
                // The null-conditional on removedev keeps the busy text and messages working when
                // the camera is unknown locally; its name is then just empty.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Удаляем устройство " + removedev?.DisplayName;
                    // Removal is decided by the server from the parameter alone, and the local
                    // device list is not changed here.
                    _thriftServiceManager.ChiefService.RemoveDevice(removedevparam);
                });
                
                // The message mentions recognized numbers only when IsRemoveRecognizedNumbers is
                // set.
                string strlog = "Удалено устройство " + removedev?.DisplayName
                     + ((removedevparam.IsRemoveRecognizedNumbers) ? " и его распознанные номера" : "")
                     + " с сервера " + DisplayName + ".";
                Log.Info(strlog);
                JournalList.Info(strlog, true);
            }
            catch (IPR_Exception ed)
            {
                // The server error level is used for the journal entry.
                Log.Warn("Ошибка во время удаления устройства " + removedev?.DisplayName + ". Server: " + ed.Mymessage);
                JournalList.LevelLog(ed.Level, "Ошибка во время удаления устройства " + removedev?.DisplayName + ". Server: " + ed.Mymessage, true);
            }
            catch (Exception e)
            {
                // Other exceptions are journaled as errors.
                Log.Error("Ошибка во время удаления устройства " + removedev?.DisplayName + ". " + e.Message);
                JournalList.Error("Ошибка во время удаления устройства " + removedev?.DisplayName + ". " + e.Message, true);
            }
            finally
            {
                // Restores the busy flag.
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Calls RemovePlateCamOnServer with the given parameter on a new foreground thread and
        /// returns immediately, with no result or completion signal for the caller.
        /// </summary>
        public void AsyncRemovePlateCamOnServer(IPR_RemovePlateCamParam removeplatecamparam)
        {
            // Создаем поток
            Thread updateListDrivesThread = new Thread(() => { RemovePlateCamOnServer(removeplatecamparam); });
            updateListDrivesThread.Start();
        }
    }
}
