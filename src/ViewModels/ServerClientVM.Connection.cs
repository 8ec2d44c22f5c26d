/*
 * Drives one server entry through its connection lifecycle, and sends user and user-group changes
 * to the server over the Thrift chief service. Connect runs the fixed sequence: Search (address,
 * server info, capability flags), AuthorizeConnect, CheckCompatibleVersion, then loading each
 * server list the capabilities allow. Failures are logged and journaled rather than rethrown. The
 * user operations and AsyncConnect each run their blocking call on a new thread. IsNotBusyServer
 * is the busy flag every operation clears on entry and restores in a finally block. The trigger
 * and condition helpers keep the client-side collections in step with the server by ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using NLog;

namespace PrideTo.IPRecord.Main.ViewModels
{
  public partial class ServerClientVM : ServerClientBaseVM
  {
    #region Auth and Profile commands

    /// <summary>
    /// Асинхронное добавление пользователя
    /// </summary>
    public ICommand AsyncAddUserOnServerCommand
    {
      get
      {
        // The command is created on first access and cached, so every binding shares one
        // DelegateCommand that forwards the bound IPR_UserVM to AsyncAddUserOnServer.
        if (_asyncAddUserOnServerCommand == null)
          _asyncAddUserOnServerCommand = new DelegateCommand<IPR_UserVM>(AsyncAddUserOnServer);

        return _asyncAddUserOnServerCommand;
      }
    }

    /// <summary>
    /// Асинхронное добавление пользователя
    /// </summary>
    /// <param name="uservm"></param>
    public void AsyncAddUserOnServer(IPR_UserVM uservm)
    {
      try
      {
        // Each call starts a new thread so the UI stays responsive. The surrounding catch only
        // covers creating and starting the thread. Errors inside AddUserOnServer are handled by
        // that method itself.
        var thr = new Thread(() =>
        {
          AddUserOnServer(uservm);
        }
        );
        thr.Start();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Добавление пользователя
    /// </summary>
    /// <param name="uservm"></param>
    public void AddUserOnServer(IPR_UserVM uservm)
    {
      // A null view-model is ignored silently. This also covers a command invoked without a
      // parameter, since the async wrapper passes the value through unchecked.
      if (uservm == null)
        return;

      try
      {
        IsNotBusyServer = false;

        // The group chosen in the editor is copied into the Thrift user object before sending,
        // because the server only receives IPR_User.
        uservm.IPR_User.Usergroupid = uservm.UserGroupVMEdit.ID;

        // Execute wraps the remote call. BusyReason is set inside it so the busy text is shown
        // only while the server call is actually in progress.
        _thriftServiceManager.ChiefService.Execute(() =>
        {
          BusyReason = "Добавляем пользователя";

          _thriftServiceManager.ChiefService.AddEditUser(uservm.IPR_User);
        });
      }
      catch (IPR_Exception gex)
      {
        Log.Warn("Не удалось выполнить команду AddEditUser. Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, "Не удалось выполнить команду AddEditUser. Server: " + gex.Mymessage);
      }
      catch (Exception ex)
      {
        Log.Error("Не удалось выполнить команду AddEditUser. " + ex.Message);
        JournalList.Error("Не удалось выполнить команду AddEditUser. " + ex.Message);
      }
      finally
      {
        // The typed password is cleared whether the call succeeded or failed, so it does not stay
        // in the view-model after the attempt.
        uservm.Password = "";
        IsNotBusyServer = true;
      }
    }
    /// <summary>
    /// Удаление группы пользователей на сервере
    /// </summary>
    /// <param name="usergroupvm"></param>
    public void RemoveUserGroupOnServer(IPR_UserGroupVM usergroupvm)
    {
      if (usergroupvm == null)
        return;

      try
      {
        IsNotBusyServer = false;
        // Confirmation mode is left before the remote call, so the confirm prompt closes even if
        // the removal then fails.
        usergroupvm.IsRemoveConfirmMode = false;
        _thriftServiceManager.ChiefService.Execute(() =>
                                                     {
                                                       BusyReason = "Удаляем группу пользователей";

                                                       _thriftServiceManager.ChiefService.RemoveUserGroup(usergroupvm.ID);
                                                     });
      }
      catch (IPR_Exception gex)
      {
        Log.Warn("Не удалось выполнить команду RemoveUserGroup. Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, "Не удалось выполнить команду RemoveUserGroup. Server: " + gex.Mymessage);
      }
      catch (Exception ex)
      {
        Log.Error("Не удалось выполнить команду RemoveUserGroup. " + ex.Message);
        JournalList.Error("Не удалось выполнить команду RemoveUserGroup. " + ex.Message);
      }
      finally
      {
        IsNotBusyServer = true;
      }
    }

    /// <summary>
    /// Асинхронное редактирование пользователя
    /// </summary>
    public ICommand AsyncEditUserOnServerCommand
    {
      get
      {
        if (_asyncEditUserOnServerCommand == null)
          _asyncEditUserOnServerCommand = new DelegateCommand<IPR_UserVM>(AsyncEditUserOnServer);

        return _asyncEditUserOnServerCommand;
      }
    }

    /// <summary>
    /// Асинхронное редактирование пользователя
    /// </summary>
    /// <param name="uservm"></param>
    public void AsyncEditUserOnServer(IPR_UserVM uservm)
    {
      try
      {
        var thr = new Thread(() =>
        {
          EditUserOnServer(uservm);
        }
        );
        thr.Start();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Редактирование пользователя
    /// </summary>
    /// <param name="uservm"></param>
    public void EditUserOnServer(IPR_UserVM uservm)
    {
      if (uservm == null)
        return;

      try
      {
        IsNotBusyServer = false;

        // Unlike adding, editing only rewrites the group ID when the group was actually changed.
        // Otherwise the user's existing Usergroupid is sent unchanged.
        if (uservm.IsEditedUserGroup)
          uservm.IPR_User.Usergroupid = uservm.UserGroupVMEdit.ID;

        _thriftServiceManager.ChiefService.Execute(() =>
                                                     {
                                                       BusyReason = "Меняем параметры пользователя";

                                                       _thriftServiceManager.ChiefService.AddEditUser(uservm.IPR_User);
                                                     });
      }
      catch (IPR_Exception gex)
      {
        Log.Warn("Не удалось выполнить команду AddEditUser. Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, "Не удалось выполнить команду AddEditUser. Server: " + gex.Mymessage);
      }
      catch (Exception ex)
      {
        Log.Error("Не удалось выполнить команду AddEditUser. " + ex.Message);
        JournalList.Error("Не удалось выполнить команду AddEditUser. " + ex.Message);
      }
      finally
      {
        IsNotBusyServer = true;
      }
    }
    /// <summary>
    /// Асинхронное удаление пользователя на сервере
    /// </summary>
    public ICommand AsyncRemoveUserOnServerCommand
    {
      get
      {
        if (_asyncRemoveUserOnServerCommand == null)
          _asyncRemoveUserOnServerCommand = new DelegateCommand<IPR_UserVM>(AsyncRemoveUserOnServer);

        return _asyncRemoveUserOnServerCommand;
      }
    }

    /// <summary>
    /// Same threading pattern as the add and edit commands: one new thread per invocation, with a
    /// null user ignored by RemoveUserOnServer.
    /// </summary>
    public void AsyncRemoveUserOnServer(IPR_UserVM uservm)
    {
      try
      {
        var thr = new Thread(() =>
        {
          RemoveUserOnServer(uservm);
        }
        );
        thr.Start();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Удаление пользователя
    /// </summary>
    /// <param name="uservm"></param>
    public void RemoveUserOnServer(IPR_UserVM uservm)
    {
      if (uservm == null)
        return;

      try
      {
        IsNotBusyServer = false;
        _thriftServiceManager.ChiefService.Execute(() =>
                                                     {
                                                       BusyReason = "Удаляем пользователя";

                                                       // The user is identified to the server by login
                                                       // rather than by an ID.
                                                       _thriftServiceManager.ChiefService.RemoveUser(uservm.Login);
                                                     });
      }
      catch (IPR_Exception gex)
      {
        Log.Warn("Не удалось выполнить команду RemoveUser. Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, "Не удалось выполнить команду RemoveUser. Server: " + gex.Mymessage);
      }
      catch (Exception ex)
      {
        Log.Error("Не удалось выполнить команду RemoveUser. " + ex.Message);
        JournalList.Error("Не удалось выполнить команду RemoveUser. " + ex.Message);
      }
      finally
      {
        IsNotBusyServer = true;
      }

    }

    #endregion
    #region Privates

    protected void UpdateCapabilitiesUI()
    {
      // Each capability only switches page and editor abilities on and never switches any off. A
      // server that is both recorder and plate reader gets the union of both sets.
      if (Capabilities.IsVideoRecorder)
      {
        Main.IsSurveillancePageAbility = true;
        Main.IsArchiveViewPageAbility = true;
        Main.IsGridTemplateEditAbility = true;
        Main.IsScheduleEditAbility = true;
        Main.IsStorageEditAbility = true;
      }
      if (Capabilities.IsPlateReader)
      {
        Main.IsSurveillancePageAbility = true;
        Main.IsPlateReaderPageAbility = true;
        Main.IsGridTemplateEditAbility = true;
      }
    }

    #endregion
    #region Connect to Server

    /// <summary>
    /// Connect Command
    /// </summary>
    public ICommand AsyncConnectCommand
    {
      get
      {
        if (_asyncConnectCommand == null)
          _asyncConnectCommand = new DelegateCommand(AsyncConnect);

        return _asyncConnectCommand;
      }
    }
    public void AsyncConnect(bool isShowToast)
    {
      // A new connection attempt is refused while any server operation has the busy flag cleared,
      // which also covers a Connect already running on another thread.
      if (!IsNotBusyServer)
        return;

      try
      {
        var thr = new Thread(() =>
                               {
                                 Connect(isShowToast);
                               }
        );
        thr.Start();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }

    }
    /// <summary>
    /// Parameterless overload for the command binding; it always shows toasts.
    /// </summary>
    public void AsyncConnect()
    {
      AsyncConnect(true);
    }

    public override void Search()
    {
      Search(true);
    }

    /// <summary>
    /// Resets all three search-state flags before starting. IsFoundNotInProcess stays false until
    /// the finally block, so the UI can tell that a search is in progress.
    /// </summary>
    public void Search(bool isShowToast = true)
    {
      IsFound = false;
      IsFoundError = false;
      IsFoundNotInProcess = false;

      // An empty or whitespace address falls back to "localhost", and the fallback is written back
      // into ConnectStr.
      if (string.IsNullOrWhiteSpace(ConnectStr))
        ConnectStr = "localhost";

      try
      {
        // Properties cannot be passed by ref, so IP, Host and IsLocal are copied into locals,
        // resolved by InitSessionParamFindIP and then written back.
        var lip = IP;
        var lhost = Host;
        var lislocal = IsLocal;

        _thriftServiceManager.InitSessionParamFindIP(ConnectStr, Port, ref lip, ref lhost, ref lislocal);

        IP = lip;
        Host = lhost;
        IsLocal = lislocal;

        var si = new IPR_ServerInfo();
        _thriftServiceManager.ChiefService.Execute(() =>
        {
          si = _thriftServiceManager.ChiefService.GetServerInfo();
        });

        // new Guid throws FormatException if the server ID is not a valid GUID string. That lands
        // in the general catch and marks the search as failed.
        ID = new Guid(si.Id);
        ProtocolVersion = si.Protocol;
        DisplayName = si.Name;
        DisplayNameNew = DisplayName;
        // The __isset checks copy only the fields the server actually sent, so older servers that
        // omit them keep the previous or default values.
        if (si.__isset.serverVersion)
        {
          ServerVersion = si.ServerVersion;
        }
        MediaServerStatus = si.Mediaserverinfo.Status;
        if (si.__isset.capabilities)
          Capabilities = new IPR_ServerCapabilitiesVM(si.Capabilities);

        // This must run after Capabilities is assigned, because it writes flags onto that object.
        // If the server sent no capabilities, the object from an earlier search, or the default one, is used.
        SetupCapabilitiesByVersion(ProtocolVersion);

        if (si.__isset.plateDetectorOptions)
          PlateDetectorOptionsVM = new IPR_PlateDetectorOptionsVM(si.PlateDetectorOptions, this);

        if (si.__isset.storingPeriod)
          StoringPeriodVM = new IPR_StoringPeriodVM(si.StoringPeriod, this);

        if (si.__isset.HTTPApiServerOptions)
        {
          HTTPApiServerOptionsVM = new IPR_HTTPApiServerOptionsVM(si.HTTPApiServerOptions, this);
        }
        if (si.__isset.apiCheckPlateOptions)
        {
          ApiCheckPlateOptionsVM = new IPR_ApiCheckPlateOptionsVM(si.ApiCheckPlateOptions, this);
        }

        if (si.__isset.OBROMEX_IsShowWindowOnlyAccessDeny)
          OBROMEX_IsShowWindowOnlyAccessDeny = si.OBROMEX_IsShowWindowOnlyAccessDeny;

        // Licence parameters are fetched only after the server info has been read successfully.
        // Any exception here also fails the whole search.
        GetLicenceParam(false);

        IsFoundError = false;
        IsFound = true;
        Log.Info(string.Concat(new string[] { "Поиск сервера ", ConnectStr, ":", Port.ToString(), " ", DisplayName, " ", ID.ToString(), " IP=", IP, " Host=", Host }));
        JournalList.Info("Поиск сервера " + ConnectStr + ":" + Port.ToString(), false);
      }
      catch (IPR_Exception gex)
      {
        // Any failed search also clears authorization, so a server that became unreachable is not
        // left marked as authorized.
        IsAutorized = false;
        IsFoundError = true;
        Log.Warn(string.Concat(new string[] { "Ошибка при поиске сервера ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), ". Server: ", gex.Mymessage }));
        JournalList.LevelLog(gex.Level, string.Concat(new string[] { "Ошибка при поиске сервера ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), ". Server: ", gex.Mymessage }), isShowToast);
      }
      catch (Exception ex)
      {
        IsAutorized = false;
        IsFoundError = true;

        // While the reconnect timer runs, the warning reports attempts left. For example,
        // _maxReconnectCount 5 and _reconnectCount 2 give "Осталось 3".
        if (_reconnectServerTimer.IsEnabled)
        {
          Log.Warn(string.Concat(new object[] { "Попытка авто подключения к серверу ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), " не удалась. ", ex.Message, " Осталось ", _maxReconnectCount - _reconnectCount, " ." }));
          JournalList.Warning(string.Concat(new object[] { "Попытка авто подключения к серверу ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), " не удалась. Осталось ", _maxReconnectCount - _reconnectCount, " ." }), isShowToast);
        }
        else
        {
          Log.Warn(string.Concat(new string[] { "Сервер ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), " не запущен или недоступен. Укажите верный адрес сервера, либо запустите службу сервера.", ex.Message }));
          JournalList.Warning(string.Concat(new string[] { "Сервер ", DisplayName, " по адресу ", ConnectStr, ":", Port.ToString(), " не запущен или недоступен. Укажите верный адрес сервера, либо запустите службу сервера.", ex.Message }), isShowToast);
        }
      }
      finally
      {

        // Set in finally so the in-progress state ends on success and on every error path.
        IsFoundNotInProcess = true;
      }
    }



    public void Connect(bool isShowToast = true)
    {
      // process names the current step. It is reassigned before each stage, so the catch blocks
      // can report which stage failed.
      var process = "Подключение сервера";

      // Re-entry guards: a second call while connected or mid-connect only logs and returns,
      // leaving the running attempt untouched.
      if (IsConnected)
      {
        Log.Warn("Подключение уже подключенного сервера (IsConnected==true) - выходим из процедуры.");
        return;
      }

      if (InConnecting)
      {
        Log.Warn("Сервер уже в процессе подключения (InConnecting==true) - выходим из процедуры.");
        return;
      }

      try
      {
        // InConnecting and the busy flag are both reset in finally, including the early returns
        // after a failed search or authorization.
        InConnecting = true;
        IsNotBusyServer = false;
        IsConnected = false;
        process = "Поиск сервера";
        Search(isShowToast);

        // Search does not throw; it reports failure through IsFound. Connect stops here without
        // calling Disconnect.
        if (!IsFound)
          return;

        process = "Авторизация на сервере";
        if (!AuthorizeConnect())
          return;

        // The server list is saved to XML only after authorization succeeds.
        Main.SerializeServerClientListToXML();

        process = "Проверка совместимости версии";
        // An incompatible server version is turned into an exception, so it follows the same error
        // path as any other connection failure, ending in Disconnect.
        string err = CheckCompatibleVersion(ProtocolVersion);
        if (!String.IsNullOrEmpty(err))
        {
          throw new Exception(err);
        }
        
        InitTextInserts();
        
        process = "Добавляем \"серверный Вид\"";
        // The server grid template is added on the UI dispatcher because this method runs on a
        // worker thread started by AsyncConnect.
        HelperFunc.RunInDispatcher(() => { Main.GridTemplateList.AddServerGridTemplate(this); }, DispatcherPriority.Input);

        process = "Загружаем список групп пользователей с сервера";
        GetUserGroupListFromServer();

        process = "Загружаем список пользователей с сервера";
        GetUserListFromServer();

        UserVM.UpdateServerUser();

        process = "UpdateCapabilitiesUI";
        UpdateCapabilitiesUI();

        // The schedule list is cleared even when the server is not a video recorder, so schedules
        // from an earlier connection do not remain.
        ScheduleList.Clear();
        if ((Capabilities != null) && (Capabilities.IsVideoRecorder))
        {
          process = "Получаем список расписаний";
          _thriftServiceManager.ChiefService.Execute(() =>
          {
            BusyReason = "Получаем список расписаний";

            _thriftServiceManager.ChiefService.ListSchedules().ForEach(s =>
              ScheduleList.Add(new ScheduleVM(s, this)));
          });
        }

        process = "Загружаем список дисков";
        GetListDrivesFromServer(false);

        if (PlateDetectorOptionsVM?.PictureDiskPath != null)
        {
          PlateDetectorOptionsVM.PictureDiskPath.OnUpdateDriveList();
        }

        process = "Загружаем список групп хранилищ";
        GetGroupStorageListFromServer();

        // A placeholder DeviceBaseVM over an empty DeviceBase is added to both device lists before
        // the real devices are loaded, and is kept in _tempDevice.
        var _tempDev = new DeviceBase();
        _tempDevice = new DeviceBaseVM(_tempDev, this, _thriftServiceManager);
        DeviceList.Add(_tempDevice);
        CommonDeviceList.Add(_tempDevice);
        
        
        process = "Загружаем список устройств";
        GetDeviceListFromServer();

        if ((Capabilities != null) && (Capabilities.IsExecutingDevice))
        {
          Log.Info("Сервер " + DisplayName + " поддерживает управление исполнительными устройствами.");
          process = "Загружаем список исполнительных устройств";
          GetExecutingDeviceListFromServer();
        }

        // Later features are requested only from servers whose protocol number reaches the given
        // threshold. For example, Number 104 gets SMTP options and the first integration, but not
        // the second, which needs 113.
        if (ProtocolVersion.Number >= 89)
        {
          process = "Получение SmtpOptions";
          GetSmtpOptionsFromServer();
        }
        if (ProtocolVersion.Number >= 104)
        {
          process = "Получение WebMoikaIntergations";
          GetWebmoikaIntegration();
        }

        if (ProtocolVersion.Number >= 113)
        {
          process = "Получение MoyaMoikaIntergations";
          GetMoyamoikaIntegration();
        }
        

        // The busy flag is cleared again before the remaining steps. Nested loaders that manage
        // the flag themselves, as GetExecutingTriggerListFromServer does, set it back to true when
        // they finish.
        IsNotBusyServer = false;
        _getListEventsTimer.Start();

        if ((Capabilities != null) && (Capabilities.IsPlateReader))
        {
          Log.Info("Сервер " + DisplayName + " поддерживает распознавание номеров, создаем объект PlateReaderVM.");
          PlateReader = new PlateReaderVM(this);

          process = "Получаем список камер с распознанными номерами";
          PlateReader.GetPlateCamListFromServer(_thriftServiceManager.ChiefService, true);

          // A plate export that is already running is re-run once the plate camera list has been
          // loaded from this server.
          if (Main.PlateReaderViewerVM.PlateExport.IsStarted)
          {
            process = "Экспорт автомобильных номеров";
            Main.PlateReaderViewerVM.PlateExport.Export();
          }

          process = "Получаем список доступа номеров";
          // The access list and its types are requested only when the server reports access-list
          // support on top of plate reading.
          if (Capabilities.IsPlateAccesList)
          {
            PlateReader.GetPlateAccessListFromServer(_thriftServiceManager.ChiefService, true);
            PlateReader.GetPlateAccessTypeListFromServer(_thriftServiceManager.ChiefService, true);
          }
        }

        if ((Capabilities != null) && (Capabilities.IsActionReaction))
        {
          Log.Info("Сервер " + DisplayName + " поддерживает реакции.");
          process = "Загружаем список действий";
          GetExecutingActionListFromServer();

          process = "Загружаем список условий";
          GetExecutingConditionListFromServer();

          process = "Загружаем список триггеров";
          GetExecutingTriggerListFromServer();

          process = "Создаем триггер для добавления шлагбаума";
          // The "to add" gate and general triggers are created only after the trigger list has
          // been loaded.
          TriggerGateToAdd = ExecutingTriggerFactory.CreateTriggerGateToAdd(this);

          process = "Создаем триггер для добавления General";
          TriggerGeneralToAdd = ExecutingTriggerFactory.CreateTriggerGeneralToAdd(this);
        }

        // IsGetServerLogLevel was set by SetupCapabilitiesByVersion during Search and is true for
        // protocol numbers of 107 and above.
        if (Capabilities.IsGetServerLogLevel)
        {
          process = "Получаем уровень выводимых логов сервера";
          _thriftServiceManager.ChiefService.Execute(() =>
          {
            BusyReason = "Получаем уровень выводимых логов сервера";
            SetServerLogLevel(_thriftServiceManager.ChiefService.GetLogLevel());
          });
        }

        // IsConnected becomes true only after every loading step has succeeded. Any exception
        // before this line goes to a catch block instead.
        IsConnected = true;


        // When the user did not ask to remember the password, the password and its base64-hash
        // marker are wiped once it has been used to authorize.
        if (!UserVM.IsRememberPass)
        {
          UserVM.User.IsBase64HashPass = false;
          UserVM.Pass = "";
        }

        // A successful connection ends any automatic reconnect cycle.
        StopAutoReconnect();

        Log.Info("Сервер " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + ") подключен");
        JournalList.Info("Сервер " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + ") подключен", true);
      }
      catch (IPR_Exception gex)
      {
        Log.Warn(process + ". Ошибка подключения к серверу " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + ").  Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, process + ". Ошибка подключения к серверу " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + ").  Server: " + gex.Mymessage, isShowToast);
        // Both catch blocks mark the state as CONNECTERROR and then call Disconnect with a reason,
        // so the partial connection set up by the earlier steps is torn down.
        ConnectedState = EConnectedState.CONNECTERROR;
        IsConnected = true;
        Disconnect("Ошибка при подключении.");
      }
      catch (Exception ex)
      {
        Log.Error(process + ". Ошибка подключения к серверу " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + ex.Message);
        JournalList.Error(process + ". Ошибка подключения к серверу " + DisplayName + " (" + ConnectStr + ":" + Port.ToString() + "). " + ex.Message, isShowToast);
        ConnectedState = EConnectedState.CONNECTERROR;
        IsConnected = true;
        Disconnect("Ошибка при подключении.");
      }
      finally
      {
        InConnecting = false;
        IsNotBusyServer = true;
      }
    }

    /// <summary>
    /// Авторизация на сервере
    /// </summary>
    /// <returns></returns>
    protected Boolean AuthorizeConnect()
    {
      try
      {
        // The event service is opened before authentication. Both failure paths close it again, so
        // a failed login leaves no open event channel.
        _thriftServiceManager.EventService.InitOpen();
        IsAutorized = false;

        var ClientVersion = new IPR_VersionProtocolEx();

        var ipr_authparam = new IPR_AuthParam
        {
          Login = UserVM.Login,
          Password = UserVM.Pass,
          Clientversion = ClientVersion
        };

        ipr_authparam.Clientversion.Version = ClientVersion.Version;
        ipr_authparam.Clientversion.Number = ClientVersion.Number;

        // Authenticate signals a rejected login by throwing. Reaching the next line therefore
        // means the server accepted the credentials.
        _thriftServiceManager.ChiefService.Execute(() =>
        {
          BusyReason = "Авторизуемся на сервере";
          _thriftServiceManager.ChiefService.Authenticate(ipr_authparam);
        });
        IsAutorized = true;
        Log.Info("Авторизация на сервере " + ConnectStr + ":" + Port.ToString());
        JournalList.Info("Авторизация на сервере " + ConnectStr + ":" + Port.ToString(), false);
      }
      catch (IPR_Exception gex)
      {
        ConnectedState = EConnectedState.CONNECTERROR;
        IsAutorized = false;
        Log.Warn("Ошибка авторизации на сервере " + ConnectStr + ":" + Port.ToString() + ". Server: " + gex.Mymessage);
        JournalList.LevelLog(gex.Level, "Ошибка авторизации на сервере " + ConnectStr + ":" + Port.ToString() + ". Server: " + gex.Mymessage);
        // On either failure the error is logged and journaled but not rethrown. The caller learns
        // of it only through the false return value.
        _thriftServiceManager.EventService.Close();
      }
      catch (Exception ex)
      {
        ConnectedState = EConnectedState.CONNECTERROR;
        IsAutorized = false;
        Log.Error("Ошибка авторизации на сервере " + ConnectStr + ":" + Port.ToString() + ". " + ex.Message);
        JournalList.Error("Ошибка авторизации на сервере " + ConnectStr + ":" + Port.ToString() + ". " + ex.Message);
        _thriftServiceManager.EventService.Close();
      }

      // Returns the flag rather than a local value, so the result also reflects IsAutorized as set
      // by this method.
      return IsAutorized;
    }




    #endregion

    #region Version

    private void SetupCapabilitiesByVersion(IPR_VersionProtocolEx version)
    {
      // Each flag is derived only from the protocol number. For example, Number 111 enables every
      // flag up to IsPlateRusMacro, but not IsServerExportPlateList (112) or the plate detector
      // flags (115, 117).
      Capabilities.IsActivationFromClient = version.Number >= 103;
      // This is the only strict comparison in the list: Number 104 gives false and 105 gives true.
      Capabilities.IsExportServerData = version.Number > 104;
      Capabilities.IsServerVersion = version.Number >= 107;
      Capabilities.IsGetServerLogLevel = version.Number >= 107;
      Capabilities.IsPlateCommentFromAccessList = version.Number >= 108;
      Capabilities.IsActionTypelistComment = version.Number >= 109;
      Capabilities.IsOBROMEX_IsShowWindowOnlyAccessDeny = version.Number >= 110;
      Capabilities.IsExecutingActionEmailAttachmentDuration = version.Number >= 111;
      Capabilities.IsPlateRusMacro = version.Number >= 111;
      Capabilities.IsServerExportPlateList = version.Number >= 112;
      Capabilities.IsPlateDetectorOptionsRangeElements = version.Number >= 115;
      Capabilities.IsPlateDetectorTakingDirections = version.Number >= 117;

    }

    /// <summary>
    /// Проверка версии клиента на совместимость с сервером
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    protected string CheckCompatibleVersion(IPR_VersionProtocolEx version)
    {
      DateTime excepversion = new DateTime(2015, 02, 26);

      try
      {
        string format = "dd.MM.yyyy";
        // Both the server version string and the client's built-in version string must be in
        // dd.MM.yyyy form. The client value is only used inside the error text.
        var sdd = DateTime.ParseExact(version.Version, format, System.Globalization.CultureInfo.CurrentCulture);
        var cdd = DateTime.ParseExact(new IPR_VersionProtocolEx().Version, format, System.Globalization.CultureInfo.CurrentCulture);

        // A server whose version date is older than the fixed cutoff gets a non-empty message,
        // which Connect turns into a connection failure.
        if (sdd < excepversion)
        {
          return "Версия сервера " + sdd.ToShortDateString() + " не соответствует версии клиента " + cdd.ToShortDateString() + ". Обновите сервер (http://vendor.example/)";
        }

        // Protocol numbers below 101 mark the server as using the older executing-device protocol.
        IsOldExecutingDeviceProtocol = version.Number < 101;
      }
      catch (Exception ex)
      {
        // A version string that fails to parse is only logged. The method then returns an empty
        // string, so the server is treated as compatible and IsOldExecutingDeviceProtocol keeps
        // its previous value.
        Log.Error(ex.Message);
      }

      return "";
    }
    #endregion

    #region Trigger stuff
    protected void RefreshTriggerGateToAddNewName()
    {
      if (TriggerGateToAdd == null)
        return;

      // The suggested name numbers one past the current gate triggers. With two gates present the
      // new name ends in 3.
      TriggerGateToAdd.NewName = "Шлагбаум " + (TriggerGateList.Count() + 1);
    }

    protected void RefreshTriggerGeneralToAddNewName()
    {
      if (TriggerGeneralToAdd == null)
        return;

      TriggerGeneralToAdd.NewName = "Действие " + (TriggerGeneralList.Count() + 1);
    }

    protected void AddExecutingTrigger(ExecutingTriggerVM triggeradd)
    {
      if (triggeradd == null)
      {
        Log.Warn("triggeradd == null");
        return;
      }

      // Duplicates are skipped by ID. Re-adding a trigger the list already holds neither replaces
      // it nor updates its data.
      if (GetExecutingTriggerByID(triggeradd.ID) != null)
        return;

      ExecutingTriggerList.Add(triggeradd);

      // Only the filtered gate or general list matching the trigger's runtime type is rebuilt
      // after the main list changes.
      if (triggeradd is TriggerGateVM)
        RefreshTriggerGateList();

      if (triggeradd is TriggerGeneralVM)
        RefreshTriggerGeneralList();
    }

    protected void RemoveExecutingTrigger(ExecutingTriggerVM triggerrem)
    {
      if (triggerrem == null)
      {
        Log.Warn("triggerrem == null");
        return;
      }

      // A trigger that is not in the list is a no-op for Remove, but the filtered lists are still
      // refreshed.
      ExecutingTriggerList.Remove(triggerrem);

      if (triggerrem is TriggerGateVM)
        RefreshTriggerGateList();

      if (triggerrem is TriggerGeneralVM)
        RefreshTriggerGeneralList();
    }

    private void GetExecutingTriggerListFromServer()
    {
      // The lock keeps two refreshes from interleaving their remove and add passes on the same
      // lists.
      lock (_getExecutingTriggerListFromServerLock)
      {
        try
        {
          IsNotBusyServer = false;

          // execTriggerList is captured by the lambda and replaced inside Execute. It starts
          // empty, so a failed call leaves nothing to iterate.
          var execTriggerList = new List<IPR_ExecutingTrigger>();
          _thriftServiceManager.ChiefService.Execute(() =>
          {
            BusyReason = "Получаем список триггеров";

            execTriggerList = _thriftServiceManager.ChiefService.GetExecutingTriggerList();
          });

          var execTriggerServerIDList = new List<string>();
          var execTriggerClientIDList = new List<string>();

          //List테이블에 있는 ID만 모으기
          foreach (var etr in execTriggerList)
          {
            execTriggerServerIDList.Add(etr.Id);
          }

          // The client IDs are copied into a plain list while the collection is locked. The
          // removal loop below then iterates that copy, not ExecutingTriggerList, which
          // RemoveExecutingTrigger modifies.
          ExecutingTriggerList.Lock();

          try
          {
            // Client에 있는 ID만 모으기
            foreach (var etr in ExecutingTriggerList)
            {
              execTriggerClientIDList.Add(etr.ID);
            }
          }
          finally
          {
            ExecutingTriggerList.Unlock();
          }

          // Clint에 남아있고 서버에는 없는 항목을 얻음
          var executriggerIDListRemove = execTriggerClientIDList.Except(execTriggerServerIDList);
          //바로 얻은 ID촋아서 Remove
          foreach (var id in executriggerIDListRemove)
          {
            // Example: client holds A and B, server returns B and C. A is removed here, B is
            // skipped by the ID check in AddExecutingTrigger, and C is added below.
            RemoveExecutingTrigger(GetExecutingTriggerByID(id));
          }

          //추가하기
          foreach (var etr in execTriggerList)
          {
            // A view-model is built for every server trigger, including ones already present.
            // AddExecutingTrigger then discards those it already holds by ID.
            var triggeradd = ExecutingTriggerFactory.CreateTrigger(etr, this, true);

            AddExecutingTrigger(triggeradd);
          }
        }
        catch (IPR_Exception gex)
        {
          Log.Warn("Не удалось получить список триггеров. Server: " + gex.Mymessage);
          JournalList.LevelLog(gex.Level, "Не удалось получить список триггеров. Server: " + gex.Mymessage);
        }
        catch (Exception ex)
        {
          Log.Error("Не удалось получить список триггеров. " + ex.Message);
          JournalList.Error("Не удалось получить список триггеров. " + ex.Message);
        }
        finally
        {
          IsNotBusyServer = true;
        }
      }
    }

    /// <summary>
    /// Добавление условия для тригера
    /// </summary>
    /// <param name="conditionadd"></param>
    protected void AddExecutingCondition(ExecutingConditionBaseVM conditionadd)
    {
      if (conditionadd == null)
      {
        Log.Warn("conditionadd == null");
        return;
      }

      // As with triggers, an ID already in the list keeps the existing condition and drops the new
      // one.
      if (GetExecutingConditionByID(conditionadd.ID) != null)
      {
        return;
      }

      ExecutingConditionList.Add(conditionadd);
    }

    /// <summary>
    /// Удаление условия для тригера
    /// </summary>
    /// <param name="conditionrem"></param>
    protected void RemoveExecutingCondition(ExecutingConditionBaseVM conditionrem)
    {
      if (conditionrem == null)
      {
        Log.Warn("conditionrem == null");
        return;
      }
      // Conditions have no derived lists, so removal is just the collection Remove, which does
      // nothing if the item is absent.
      ExecutingConditionList.Remove(conditionrem);
    }


    #endregion
  }
}
