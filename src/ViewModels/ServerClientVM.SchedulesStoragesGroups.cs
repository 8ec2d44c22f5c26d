/*
 * Sends schedule, storage, storage-group and user-group changes to the server, and applies
 * storage, group and user changes that arrive from it to this view model's lists. Each UI action
 * is a lazily created command whose handler starts a new thread that calls a synchronous method.
 * That method sets IsNotBusyServer to false and builds a Thrift object from the view model's
 * edited values. It then runs the server call inside ChiefService.Execute with a BusyReason text
 * and sets IsNotBusyServer back to true in finally. The event-side methods insert new items at
 * index 0 of their lists and ask the matching add-dialog view model for a new proposed name. The
 * _isWaitAddGroupStorage flag links the two sides: a successful group add sets it, and the next
 * AddGroupStorage consumes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ContinuousLinq;
using NLog;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels;
using Thrift.Protocol;
using Thrift.Transport;
using WPFMediaKit.DirectShow.Controls;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс, описывающий клиент-серверное соединение.
    /// </summary>
    public partial class ServerClientVM : ServerClientBaseVM
    {
        #region Расписания
        /// <summary>
        /// Получить команду асинхронного добавления расписания.
        /// </summary>
        public ICommand AsyncAddScheduleCommand
        {
            get
            {
                // The command is created on first read and cached in _asyncAddScheduleCommand, so
                // every later read returns the same instance. Its ScheduleVM parameter goes to
                // AsyncAddSchedule.
                if (this._asyncAddScheduleCommand == null)
                    this._asyncAddScheduleCommand = new DelegateCommand<ScheduleVM>(AsyncAddSchedule);
                return this._asyncAddScheduleCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда добавления расписания.
        /// </summary>
        /// <param name="schedulevm">parameter</param>
        public void AsyncAddSchedule(ScheduleVM schedulevm)
        {
            // Runs AddSchedule on a new thread so the command returns at once. The try covers only
            // creating and starting the thread, because AddSchedule handles its own exceptions. A
            // thread created this way is a foreground thread, so it keeps the process alive until
            // AddSchedule returns.
            try
            {
                Thread thread = new Thread(() =>
                {
                    AddSchedule(schedulevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда добавления расписания.
        /// </summary>
        /// <param name="schedulevm">parameter</param>
        public void AddSchedule(ScheduleVM schedulevm)
        {
            // A null parameter is only logged. The busy flag is not touched, because this return
            // comes before the try.
            if (schedulevm == null)
            {
                Log.Warn("schedulevm == null");
                return;
            }

            try
            {
                // Cleared here and set back in finally, so the busy state ends on success, on a
                // server error and on any other exception alike.
                IsNotBusyServer = false;
                // The Thrift object is built from the view model's current data, then given a
                // fresh GUID as Id and the edited NewName. Adding therefore always sends a newly
                // generated ID rather than the one GetThrift produced.
                IPR_Schedule iprschedule = schedulevm.GetThrift();
                iprschedule.Id = Guid.NewGuid().ToString();
                iprschedule.Name = schedulevm.NewName;

                // CancelEdit is called only after iprschedule is filled, so whatever it does to
                // the view model does not change the values already copied. The busy and journal
                // texts below read schedulevm.Name after this call.
                schedulevm.CancelEdit();

                // The lambda sets BusyReason and makes the AddSchedule call. An exception that
                // comes out of Execute lands in one of the catch blocks below.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Добавляем расписание " + schedulevm.Name;
                    _thriftServiceManager.ChiefService.AddSchedule(iprschedule);
                });
            }
            catch (IPR_Exception ex)
            {
                // A server-side IPR_Exception carries its own text (Mymessage) and level.
                // JournalList records the entry at that level, while the local log always records
                // a warning.
                Log.Warn("Ошибка добавления расписания " + schedulevm.Name + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка добавления расписания " + schedulevm.Name + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                // Any other failure, for example on the transport, is logged and journaled as an
                // error with the exception's own message.
                Log.Error("Ошибка добавления расписания " + schedulevm.Name + ". " + ex.Message);
                JournalList.Error("Ошибка добавления расписания " + schedulevm.Name + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Получить команду асинхронного удаления расписания.
        /// </summary>
        public ICommand AsyncRemoveScheduleOnServerCommand
        {
            get
            {
                // Same lazy pattern: the first read creates a command bound to
                // AsyncRemoveScheduleOnServer, and later reads return the cached one.
                if (this._asyncRemoveScheduleOnServerCommand == null)
                    this._asyncRemoveScheduleOnServerCommand = new DelegateCommand<ScheduleVM>(AsyncRemoveScheduleOnServer);
                return this._asyncRemoveScheduleOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда удаления расписания (из ScheduleVM).
        /// </summary>
        /// <param name="schedulevm"></param>
        public void AsyncRemoveScheduleOnServer(ScheduleVM schedulevm)
        {
            try
            {
                // Each invocation starts its own thread. Two quick invocations start two threads,
                // and nothing in this method orders their server calls.
                Thread thread = new Thread(() =>
                {
                    RemoveScheduleOnServer(schedulevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда удаления расписания.
        /// </summary>
        /// <param name="schedulevm">schedule for remove</param>
        public void RemoveScheduleOnServer(ScheduleVM schedulevm)
        {
            if (schedulevm == null)
            {
                Log.Warn("schedulevm == null");
                return;
            }

            try
            {
                IsNotBusyServer = false;
                // Only the schedule's ID is sent. This method removes no view model from any local
                // list.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Удаляем расписание " + schedulevm.Name;
                    _thriftServiceManager.ChiefService.RemoveSchedule(schedulevm.ID);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка удаления расписания " + schedulevm.Name + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка удаления расписания " + schedulevm.Name + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка удаления расписания " + schedulevm.Name + ". " + ex.Message);
                JournalList.Error("Ошибка удаления расписания " + schedulevm.Name + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }

        /// <summary>
        /// Получить команду асинхронного изменения расписания.
        /// </summary>
        public ICommand AsyncEditScheduleCommand
        {
            get
            {
                if (this._asyncEditScheduleCommand == null)
                    this._asyncEditScheduleCommand = new DelegateCommand<ScheduleVM>(AsyncEditSchedule);
                return this._asyncEditScheduleCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда изменения расписания.
        /// </summary>
        /// <param name="schedulevm">parameter</param>
        public void AsyncEditSchedule(ScheduleVM schedulevm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    EditSchedule(schedulevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда изменения расписания.
        /// </summary>
        /// <param name="schedulevm">parameter</param>
        public void EditSchedule(ScheduleVM schedulevm)
        {
            if (schedulevm == null)
            {
                Log.Warn("schedulevm == null");
                return;
            }

            try
            {
                IsNotBusyServer = false;
                // NewName is committed into Name before GetThrift, so the object sent carries the
                // edited name. This local change stays even if the server call fails, because the
                // catch blocks do not restore it.
                schedulevm.Name = schedulevm.NewName;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Изменяем расписание " + schedulevm.Name;
                    // Editing uses the same AddSchedule server call as adding. Unlike AddSchedule,
                    // it does not replace the Id produced by GetThrift.
                    _thriftServiceManager.ChiefService.AddSchedule(schedulevm.GetThrift());
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка изменения расписания " + schedulevm.Name + ". Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка изменения расписания " + schedulevm.Name + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка изменения расписания " + schedulevm.Name + ". " + ex.Message);
                JournalList.Error("Ошибка изменения расписания " + schedulevm.Name + ". " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region События сервера
        /// <summary>
        /// Добавить хранилище, пришедшее с сервера, в группу архивов.
        /// </summary>
        /// <param name="storage">хранилище</param>
        /// <param name="groupStorageVM">группа архивов</param>
        /// <param name="isfake">признак фиктивного хранилища</param>
        public void AddStorage(IPR_Storage storage, GroupStorageBaseVM groupStorageVM, bool isfake)
        {
            // A missing group is logged as a warning, while a missing storage is ignored silently.
            // Both checks come before any list is touched.
            if (groupStorageVM == null)
            {
                Log.Warn("groupStorageVM == null");
                return;
            }
            if (storage == null) return;
            // Storages are matched by Disk inside the given group, not by ID. A storage already
            // shown for the same disk is updated in place instead of being added a second time.
            StorageVM existingstoragevm = groupStorageVM.GetStorageByDisk(storage.Disk);
            if (existingstoragevm != null)
            {
                // When a fake entry arrives for a disk that is already shown, only ServerDriveVM
                // is refreshed from GetDriveByDisk. IsFake and the other fields stay as they were.
                if (isfake)
                {
                    existingstoragevm.ServerDriveVM = GetDriveByDisk(existingstoragevm.Disk);
                    return;
                }
                // A real storage for an existing disk clears IsFake, since isfake is false here,
                // and copies the server values through LoadChangeFrom. Example: a fake entry for a
                // disk followed by a real storage for the same disk leaves one entry, with IsFake
                // false.
                existingstoragevm.IsFake = isfake;
                existingstoragevm.LoadChangeFrom(storage);
                return;
            }
            // A storage with no match becomes a new StorageVM tied to this object and the group.
            // It is placed at index 0 of ServerStorageList, so the newest entry comes first.
            StorageVM storagevm = new StorageVM(storage, this, groupStorageVM);
            storagevm.IsFake = isfake;
            ServerStorageList.Insert(0, storagevm);
        }
        /// <summary>
        /// Удалить хранилище из списка.
        /// </summary>
        /// <param name="storageid">ID хранилища</param>
        public void RemoveStorage(string storageid)
        {
            // Unknown IDs are ignored. After removal the storage's GroupStorageVM is set to null,
            // which detaches it from its group.
            StorageVM storagevm = GetStorageByID(storageid);
            if (storagevm == null) return;
            ServerStorageList.Remove(storagevm);
            storagevm.GroupStorageVM = null;
        }
        /// <summary>
        /// Добавить группу архивов, пришедшую с сервера.
        /// </summary>
        /// <param name="groupStorage">группа архивов</param>
        public void AddGroupStorage(IPR_GroupStorage groupStorage)
        {
            if (groupStorage == null) return;
            // Every non-null group becomes a new view model at the top of the list. No lookup by
            // ID is made first.
            GroupStorageVM groupstoragevm = new GroupStorageVM(groupStorage, this);
            ServerGroupStorageList.Insert(0, groupstoragevm);
            // AddGroupStorageOnServer sets _isWaitAddGroupStorage after a successful add. The
            // first group that arrives afterwards is selected and the flag is cleared, so one add
            // selects at most one group. The arriving group's ID is not compared with the ID that
            // was sent.
            if (_isWaitAddGroupStorage)
            {
                _isWaitAddGroupStorage = false;
                groupstoragevm.IsSelected = true;
            }
        }
        /// <summary>
        /// Удалить группу архивов из списка.
        /// </summary>
        /// <param name="storageid">ID группы архивов</param>
        public void RemoveGroupStorage(string storageid)
        {
            // Removes the group found by ID, then lets the storage add dialog react to that ID.
            // The second step runs whether or not a group with that ID was in the list.
            ServerGroupStorageList.Remove(GetGroupStorageByID(storageid));
            CheckRemoveGroupStorageVMStorageAddVM(storageid);
        }
        /// <summary>
        /// Добавить или изменить пользователя.
        /// </summary>
        /// <param name="user">пользователь</param>
        /// <param name="isevent">признак события сервера</param>
        public void AddEditUser(IPR_User user, bool isevent = false)
        {
            // A null user is ignored. Users are matched by Login, not by an ID.
            if (user == null) return;
            IPR_UserVM uservm = GetUserByLogin(user.Login);
            if (uservm == null)
            {
                // For an unknown login a new IPR_UserVM is constructed with this object, and the
                // user's group is looked up by Usergroupid right after.
                uservm = new IPR_UserVM(user, this);
                GetUserGroupByID(user.Usergroupid);
                // Journal entries are written only when isevent is true. Calls that leave it at
                // the default false write nothing to JournalList.
                if (isevent)
                {
                    JournalList.Info("Добавлен пользователь " + user.Login + " на сервере " + DisplayName, false);
                }
            }
            else
            {
                // A known login is updated in place from the incoming Thrift object.
                uservm.LoadChangeFrom(user);
                if (isevent)
                {
                    JournalList.Info("Изменен пользователь " + user.Login + " на сервере " + DisplayName, false);
                }
            }
        }
        /// <summary>
        /// Удалить пользователя из его группы.
        /// </summary>
        /// <param name="login">логин</param>
        public void RemoveUser(string login)
        {
            // User and group are both found by login. The user is removed only from that group's
            // UserVMList, and nothing happens when no group is found for the login.
            IPR_UserVM uservm = GetUserByLogin(login);
            IPR_UserGroupVM usergroupvm = GetUserGroupByUserLogin(login);
            if (usergroupvm != null)
            {
                usergroupvm.UserVMList.Remove(uservm);
            }
        }
        /// <summary>
        /// Добавить или изменить группу пользователей.
        /// </summary>
        /// <param name="usergroup">группа пользователей</param>
        /// <param name="isevent">признак события сервера</param>
        public void AddEditUserGroup(IPR_UserGroup usergroup, bool isevent = false)
        {
            if (usergroup == null) return;
            IPR_UserGroupVM usergroupvm = GetUserGroupByID(usergroup.Id);
            // Groups are matched by ID. For an existing group only the fields whose __isset flag
            // is set are applied, so a partial update from the server leaves the other fields
            // alone.
            if (usergroupvm != null)
            {
                if (usergroup.__isset.name)
                {
                    // Both Name and EditedName are overwritten, so a name the user was editing in
                    // the UI is replaced by the server value.
                    usergroupvm.EditedName = usergroupvm.Name = usergroup.Name;
                }
                if (usergroup.__isset.privilege)
                {
                    // A fresh privilege view model is built around a new object constructed from
                    // the incoming privilege. The existing PrivilegeVM is replaced, not modified.
                    usergroupvm.PrivilegeVM = new IPR_PrivilegeVM(new(usergroup.Privilege), usergroupvm);
                }
                if (isevent)
                {
                    JournalList.Info("Изменена группа пользователей " + usergroup.Name + " на сервере " + DisplayName, false);
                }
            }
            else
            {
                // An unknown ID adds a new group at index 0. The add dialog is then asked for a
                // new proposed name, since the list has changed.
                IPR_UserGroupVM newusergroupvm = new IPR_UserGroupVM(usergroup, this);
                ServerUserGroupList.Insert(0, newusergroupvm);
                if (isevent)
                {
                    JournalList.Info("Добавлена группа пользователей " + usergroup.Name + " на сервере " + DisplayName, false);
                }
                GenerateNewNameUserGroupAddVM();
            }
        }
        /// <summary>
        /// Удалить группу пользователей из списка.
        /// </summary>
        /// <param name="usergroupid">ID группы пользователей</param>
        public void RemoveUserGroup(string usergroupid)
        {
            // After the removal the add dialog is asked for a new proposed name, the same way as
            // when a group is added.
            ServerUserGroupList.Remove(GetUserGroupByID(usergroupid));
            GenerateNewNameUserGroupAddVM();
        }
        #endregion

        #region Хранилища
        /// <summary>
        /// Получить команду асинхронного добавления хранилища.
        /// </summary>
        public ICommand AsyncAddStorageOnServerCommand
        {
            get
            {
                // Bound to StorageAddVM. The handler passes it on to AddStorageOnServer, which
                // accepts any StorageBaseVM.
                if (this._asyncAddStorageOnServerCommand == null)
                    this._asyncAddStorageOnServerCommand = new DelegateCommand<StorageAddVM>(AsyncAddStorageOnServer);
                return this._asyncAddStorageOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда добавления хранилища.
        /// </summary>
        /// <param name="storagevm">parameter</param>
        public void AsyncAddStorageOnServer(StorageAddVM storagevm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    AddStorageOnServer(storagevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда Add Storage.
        /// </summary>
        /// <param name="storageaddvm">parameter</param>
        public void AddStorageOnServer(StorageBaseVM storageaddvm)
        {
            // Shared by the add dialog and by ChangeStorage for fake storages, which is why the
            // parameter has the base type StorageBaseVM. A null argument returns before the busy
            // flag is changed.
            if (storageaddvm == null) return;
            try
            {
                IsNotBusyServer = false;
                IPR_StorageParam storageparam = new IPR_StorageParam();
                IPR_Storage storage = new IPR_Storage();
                // A new ID is generated on the view model before anything is sent. Each call,
                // including a retry after a failure, therefore sends a different storage ID.
                storageaddvm.GenerateNewID();
                // Name, disk, size limit and enabled state all come from the New* edit fields, not
                // from the committed values.
                storage.Id = storageaddvm.ID;
                storage.Name = storageaddvm.NewName;
                storage.Disk = storageaddvm.NewDisk;
                storage.Limitsize = storageaddvm.NewLimitsize;
                storage.Isenabled = storageaddvm.NewIsEnabled;
                storageparam.Storage = storage;
                // The group ID is set only when a group is chosen. With none chosen, Groupid is
                // left unassigned in the parameter.
                if (storageaddvm.NewGroupStorageVM != null)
                {
                    storageparam.Groupid = storageaddvm.NewGroupStorageVM.ID;
                }
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Добавляем хранилище";
                    _thriftServiceManager.ChiefService.AddStorage(storageparam);
                });
                // Gives the dialog a new proposed name for the next entry. This runs only after
                // Execute returns without an exception; on failure it is skipped.
                storageaddvm.GenerateNewName();
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду AddStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду AddStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду AddStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду AddStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Обновить в диалоге добавлении хранилища в списках архивов параметр создания нового архива.
        /// </summary>
        public void GenerateNewNameStorageAddVM()
        {
            // The loop runs between Lock and Unlock. The finally block makes sure Unlock is called
            // even if one group's GenerateNewNameStorageAddVM throws.
            ServerGroupStorageList.Lock();
            try
            {
                foreach (GroupStorageBaseVM gs in ServerGroupStorageList)
                {
                    gs.GenerateNewNameStorageAddVM();
                }
            }
            finally
            {
                ServerGroupStorageList.Unlock();
            }
        }
        /// <summary>
        /// Проверить пришедшее с сервера событие о удалении архива ID в списках архивов.
        /// Если произошло в процессе добавления хранилища, то отменить.
        /// </summary>
        /// <param name="id">ID удаленного архива</param>
        public void CheckRemoveGroupStorageVMStorageAddVM(string id)
        {
            StorageAddVM storageaddvm;
            // Only the first StorageAddVM found in ServerStorageList is checked. The lock is held
            // just for the search and released before CheckRemoveGroupStorageVM runs.
            ServerStorageList.Lock();
            try
            {
                storageaddvm = ServerStorageList.OfType<StorageAddVM>().FirstOrDefault();
            }
            finally
            {
                ServerStorageList.Unlock();
            }
            // When the list holds no StorageAddVM, the removal is only logged as a warning.
            if (storageaddvm != null)
                storageaddvm.CheckRemoveGroupStorageVM(id);
            else
                Log.Warn("Не найдено StorageAddVM");
        }
        /// <summary>
        /// Получить команду асинхронного изменения хранилища.
        /// </summary>
        public ICommand AsyncChangeStorageCommand
        {
            get
            {
                // Same lazy creation as the other commands; the StorageVM parameter is passed to
                // AsyncChangeStorage.
                if (this._asyncChangeStorageCommand == null)
                    this._asyncChangeStorageCommand = new DelegateCommand<StorageVM>(AsyncChangeStorage);
                return this._asyncChangeStorageCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда изменения хранилища.
        /// </summary>
        /// <param name="storagevm">parameter</param>
        public void AsyncChangeStorage(StorageVM storagevm)
        {
            try
            {
                // Each invocation starts its own thread and returns at once. The surrounding catch
                // sees only failures to create or start the thread.
                Thread thread = new Thread(() =>
                {
                    ChangeStorage(storagevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда Change Storage.
        /// </summary>
        /// <param name="storagevm">parameter</param>
        public void ChangeStorage(StorageVM storagevm)
        {
            if (storagevm == null) return;
            // A fake storage is not changed on the server but added: it gets a new name, then goes
            // through AddStorageOnServer, which also gives it a new ID. That method manages
            // IsNotBusyServer itself, so this branch returns before this method's own try.
            if (storagevm.IsFake)
            {
                storagevm.GenerateNewName();
                AddStorageOnServer(storagevm);
                return;
            }
            try
            {
                IsNotBusyServer = false;
                IPR_StorageParam storageparam = new IPR_StorageParam();
                IPR_Storage storage = new IPR_Storage();
                storageparam.Storage = storage;
                // Only the Id is always set. The other fields are assigned only when the edited
                // value differs from the committed one, so just the changes are written. Example:
                // Name and NewName both "Cam", Limitsize 100 and NewLimitsize 200 leaves only Id
                // and Limitsize assigned. Disk is never assigned here.
                storageparam.Storage.Id = storagevm.ID;
                if (storagevm.Name != storagevm.NewName)
                {
                    storageparam.Storage.Name = storagevm.NewName;
                }
                if (storagevm.Limitsize != storagevm.NewLimitsize)
                {
                    storageparam.Storage.Limitsize = storagevm.NewLimitsize;
                }
                if (storagevm.IsEnabled != storagevm.NewIsEnabled)
                {
                    storageparam.Storage.Isenabled = storagevm.NewIsEnabled;
                }
                // The group is compared by reference. If it changed to null, only a warning is
                // logged and no Groupid is set, and the request goes on with the other changed
                // fields.
                if (storagevm.GroupStorageVM != storagevm.NewGroupStorageVM)
                {
                    if (storagevm.NewGroupStorageVM != null)
                    {
                        storageparam.Groupid = storagevm.NewGroupStorageVM.ID;
                    }
                    else
                    {
                        Log.Warn("storagevm.NewGroupStorageVM == null");
                    }
                }
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Меняем параметры хранилища";
                    _thriftServiceManager.ChiefService.ChangeStorage(storageparam);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду ChangeStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду ChangeStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду ChangeStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду ChangeStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Получить команду асинхронного удаления хранилища.
        /// </summary>
        public ICommand AsyncRemoveStorageOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to AsyncRemoveStorageOnServer.
                if (this._asyncRemoveStorageOnServerCommand == null)
                    this._asyncRemoveStorageOnServerCommand = new DelegateCommand<StorageVM>(AsyncRemoveStorageOnServer);
                return this._asyncRemoveStorageOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда удаления хранилища (из StorageVM).
        /// </summary>
        /// <param name="storagevm"></param>
        public void AsyncRemoveStorageOnServer(StorageVM storagevm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    RemoveStorageOnServer(storagevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда Remove Storage.
        /// </summary>
        /// <param name="storagevm">parameter</param>
        public void RemoveStorageOnServer(StorageVM storagevm)
        {
            if (storagevm == null) return;
            try
            {
                IsNotBusyServer = false;
                // The confirm state is cleared before the server call, so it ends whether or not
                // the removal succeeds. This method does not touch ServerStorageList;
                // RemoveStorage is the method that removes an entry from it by ID.
                storagevm.IsNeedRemoveConfirm = false;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Удаляем хранилище";
                    _thriftServiceManager.ChiefService.RemoveStorage(storagevm.ID);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду RemoveStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду RemoveStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду RemoveStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду RemoveStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        #endregion

        #region Группы архивов
        /// <summary>
        /// Получить команду асинхронного добавления архива.
        /// </summary>
        public ICommand AsyncAddGroupStorageOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to AsyncAddGroupStorageOnServer with a
                // GroupStorageAddVM parameter.
                if (this._asyncAddGroupStorageOnServerCommand == null)
                    this._asyncAddGroupStorageOnServerCommand = new DelegateCommand<GroupStorageAddVM>(AsyncAddGroupStorageOnServer);
                return this._asyncAddGroupStorageOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда добавления архива.
        /// </summary>
        /// <param name="groupstoragevm">parameter</param>
        public void AsyncAddGroupStorageOnServer(GroupStorageAddVM groupstoragevm)
        {
            try
            {
                // Runs the add on a new thread; AddGroupStorageOnServer does its own error
                // handling.
                Thread thread = new Thread(() =>
                {
                    AddGroupStorageOnServer(groupstoragevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Выполнить команду Add Group Storage.
        /// </summary>
        public void AddGroupStorageOnServer(GroupStorageAddVM groupstorageaddvm)
        {
            if (groupstorageaddvm == null)
            {
                return;
            }
            try
            {
                IsNotBusyServer = false;
                // The add dialog gets a new ID first. The group sent carries that ID and the
                // dialog's EditedName.
                groupstorageaddvm.GenerateNewID();
                IPR_GroupStorage groupStorage = new IPR_GroupStorage();
                groupStorage.Id = groupstorageaddvm.ID;
                groupStorage.Name = groupstorageaddvm.EditedName;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Добавляем архив";
                    _thriftServiceManager.ChiefService.AddGroupStorage(groupStorage);
                });
                // Set only after Execute returns without an exception, so that AddGroupStorage
                // selects the next group that arrives. A failed add leaves the flag as it was.
                _isWaitAddGroupStorage = true;
                // Prepares the dialog for the next entry; like the flag above, this step is
                // skipped on failure.
                groupstorageaddvm.GenerateNewName();
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду AddGroupStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду AddGroupStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду AddGroupStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду AddGroupStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Обновить в диалоге добавления архива параметр создания нового архива.
        /// </summary>
        public void GenerateNewNameGroupStorageAddVM()
        {
            GroupStorageAddVM groupstorageaddvm;
            // Finds the first GroupStorageAddVM while the lock is held, and calls it only after
            // Unlock. When none exists, it only logs a warning.
            ServerGroupStorageList.Lock();
            try
            {
                groupstorageaddvm = ServerGroupStorageList.OfType<GroupStorageAddVM>().FirstOrDefault();
            }
            finally
            {
                ServerGroupStorageList.Unlock();
            }
            if (groupstorageaddvm != null)
                groupstorageaddvm.GenerateNewName();
            else
                Log.Warn("Не найдено GroupStorageAddVM");
        }
        /// <summary>
        /// Получить команду асинхронного изменения архива.
        /// </summary>
        public ICommand AsyncChangeGroupStorageCommand
        {
            get
            {
                if (this._asyncChangeGroupStorageCommand == null)
                    this._asyncChangeGroupStorageCommand = new DelegateCommand<GroupStorageVM>(AsyncChangeGroupStorage);
                return this._asyncChangeGroupStorageCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда изменения архива.
        /// </summary>
        /// <param name="groupstoragevm">parameter</param>
        public void AsyncChangeGroupStorage(GroupStorageVM groupstoragevm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    ChangeGroupStorage(groupstoragevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Выполнить команду Change Group Storage.
        /// </summary>
        public void ChangeGroupStorage(GroupStorageVM groupstoragevm)
        {
            if (groupstoragevm == null)
            {
                return;
            }
            try
            {
                IsNotBusyServer = false;
                // Edit mode ends before the request, so the editor closes even if the server
                // rejects the change.
                groupstoragevm.IsEditMode = false;
                IPR_GroupStorage groupStorage = new IPR_GroupStorage();
                groupStorage.Id = groupstoragevm.ID;
                // Only the Id is always sent, and Name only when EditedName differs from Name. The
                // view model's own Name is not updated here.
                if (groupstoragevm.Name != groupstoragevm.EditedName)
                {
                    groupStorage.Name = groupstoragevm.EditedName;
                }
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Меняем параметры архива";
                    _thriftServiceManager.ChiefService.ChangeGroupStorage(groupStorage);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду ChangeGroupStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду ChangeGroupStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду ChangeGroupStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду ChangeGroupStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Получить команду асинхронного удаления группы архивов.
        /// </summary>
        public ICommand AsyncRemoveGroupStorageOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to AsyncRemoveGroupStorageOnServer.
                if (this._asyncRemoveGroupStorageOnServerCommand == null)
                    this._asyncRemoveGroupStorageOnServerCommand = new DelegateCommand<GroupStorageVM>(AsyncRemoveGroupStorageOnServer);
                return this._asyncRemoveGroupStorageOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда удаления архива (из GroupStorageVM).
        /// </summary>
        /// <param name="groupstoragevm"></param>
        public void AsyncRemoveGroupStorageOnServer(GroupStorageVM groupstoragevm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    RemoveGroupStorageOnServer(groupstoragevm);
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Команда Remove Group Storage.
        /// </summary>
        /// <param name="groupstoragevm">parameter</param>
        public void RemoveGroupStorageOnServer(GroupStorageVM groupstoragevm)
        {
            if (groupstoragevm == null)
            {
                return;
            }
            try
            {
                IsNotBusyServer = false;
                // Confirm mode is cleared up front, as in RemoveStorageOnServer, and only the
                // group's ID goes to the server. The list entry is removed by RemoveGroupStorage.
                groupstoragevm.IsRemoveConfirmMode = false;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Удаляем архив";
                    _thriftServiceManager.ChiefService.RemoveGroupStorage(groupstoragevm.ID);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду RemoveGroupStorage. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду RemoveGroupStorage. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду RemoveGroupStorage. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду RemoveGroupStorage. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }

        }
        #endregion

        #region Группы пользователей
        /// <summary>
        /// Получить команду асинхронного добавления группы пользователей.
        /// </summary>
        public ICommand AsyncAddUserGroupOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to IPR_UserGroupAddVM and AsyncAddUserGroupOnServer.
                if (this._asyncAddUserGroupOnServerCommand == null)
                    this._asyncAddUserGroupOnServerCommand = new DelegateCommand<IPR_UserGroupAddVM>(AsyncAddUserGroupOnServer);
                return this._asyncAddUserGroupOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда добавления группы пользователей.
        /// </summary>
        /// <param name="usergroupaddvm">parameter</param>
        public void AsyncAddUserGroupOnServer(IPR_UserGroupAddVM usergroupaddvm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    AddUserGroupOnServer(usergroupaddvm);
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Выполнить команду Add User Group.
        /// </summary>
        public void AddUserGroupOnServer(IPR_UserGroupAddVM usergroupaddvm)
        {
            if (usergroupaddvm == null)
            {
                return;
            }
            try
            {
                IsNotBusyServer = false;
                // The add view model gets a new ID, and its EditedName is committed into Name
                // before the request.
                usergroupaddvm.GenerateNewID();
                usergroupaddvm.Name = usergroupaddvm.EditedName;
                // The edited privilege is copied into the Thrift user group only when PrivilegeVM
                // reports an edit. Otherwise the group's current Privilege is sent unchanged.
                if (usergroupaddvm.PrivilegeVM.IsEdited)
                {
                    usergroupaddvm.IPR_UserGroup.Privilege = usergroupaddvm.PrivilegeVM.IPR_PrivilegeEdit;
                }
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Добавляем группу пользователей";
                    // Adding uses AddEditUserGroup, the same server call that
                    // EditUserGroupOnServer uses for changes.
                    _thriftServiceManager.ChiefService.AddEditUserGroup(usergroupaddvm.IPR_UserGroup);
                });
                // The dialog's user is added only after the group call returned without an
                // exception. A failing group add skips this step.
                AddUserOnServer(usergroupaddvm.UserVM);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду AddEditUserGroup. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду AddEditUserGroup. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду AddEditUserGroup. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду AddEditUserGroup. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Обновить в диалоге добавлении пользователя в списках групп пользователей параметр создания новой группы пользователя.
        /// </summary>
        public void GenerateNewNameUserGroupAddVM()
        {
            IPR_UserGroupVMBase userGroupAddVM;
            ServerUserGroupList.Lock();
            try
            {
                // The variable has the base type, but the search picks the first
                // IPR_UserGroupAddVM. The lock covers only the search, and a missing add view
                // model is only logged.
                userGroupAddVM = ServerUserGroupList.OfType<IPR_UserGroupAddVM>().FirstOrDefault();
            }
            finally
            {
                ServerUserGroupList.Unlock();
            }
            if (userGroupAddVM != null)
                userGroupAddVM.GenerateNewName();
            else
                Log.Warn("Не найдено userGroupAddVM");
        }
        /// <summary>
        /// Получить команду асинхронного изменения группы пользователей.
        /// </summary>
        public ICommand AsyncEditUserGroupOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to AsyncEditUserGroupOnServer.
                if (this._asyncEditUserGroupOnServerCommand == null)
                    this._asyncEditUserGroupOnServerCommand = new DelegateCommand<IPR_UserGroupVM>(AsyncEditUserGroupOnServer);
                return this._asyncEditUserGroupOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда изменения группы пользователей.
        /// </summary>
        /// <param name="usergroupvm">parameter</param>
        public void AsyncEditUserGroupOnServer(IPR_UserGroupVM usergroupvm)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    EditUserGroupOnServer(usergroupvm);
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Выполнить команду Edit User Group.
        /// </summary>
        public void EditUserGroupOnServer(IPR_UserGroupVM usergroupvm)
        {
            if (usergroupvm == null)
            {
                return;
            }
            try
            {
                IsNotBusyServer = false;
                // Name takes EditedName only when they differ. The whole IPR_UserGroup object is
                // then sent, not a set of changed fields as in ChangeStorage.
                if (usergroupvm.Name != usergroupvm.EditedName)
                {
                    usergroupvm.Name = usergroupvm.EditedName;
                }
                // As in AddUserGroupOnServer, the edited privilege replaces the current one only
                // when PrivilegeVM reports an edit.
                if (usergroupvm.PrivilegeVM.IsEdited)
                {
                    usergroupvm.IPR_UserGroup.Privilege = usergroupvm.PrivilegeVM.IPR_PrivilegeEdit;
                }
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Меняем параметры группы пользователей";
                    _thriftServiceManager.ChiefService.AddEditUserGroup(usergroupvm.IPR_UserGroup);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось выполнить команду AddEditUserGroup. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось выполнить команду AddEditUserGroup. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось выполнить команду AddEditUserGroup. " + ex.Message);
                JournalList.Error("Не удалось выполнить команду AddEditUserGroup. " + ex.Message, true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }
        /// <summary>
        /// Получить команду асинхронного удаления группы пользователей.
        /// </summary>
        public ICommand AsyncRemoveUserGroupOnServerCommand
        {
            get
            {
                // Same lazy pattern, bound to AsyncRemoveUserGroupOnServer.
                if (this._asyncRemoveUserGroupOnServerCommand == null)
                    this._asyncRemoveUserGroupOnServerCommand = new DelegateCommand<IPR_UserGroupVM>(AsyncRemoveUserGroupOnServer);
                return this._asyncRemoveUserGroupOnServerCommand;
            }
        }
        /// <summary>
        /// Асинхронная команда удаления группы пользователей.
        /// </summary>
        /// <param name="usergroupvm">группа</param>
        public void AsyncRemoveUserGroupOnServer(IPR_UserGroupVM usergroupvm)
        {
            try
            {
                // Runs RemoveUserGroupOnServer on a new thread, following the same pattern as the
                // other Async handlers. The catch sees only failures to create or start the
                // thread.
                Thread thread = new Thread(() =>
                {
                    RemoveUserGroupOnServer(usergroupvm);
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        #endregion
    }
}
