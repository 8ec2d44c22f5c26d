// Synchronous client layer: one session (connection) to the server over the generated IPR_Service client.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using Thrift.Transport.Client;

namespace PrideTo.IPRecord.IPRThrift
{
    /// <summary>
    /// Server address and authentication, shared by all sessions of one ThriftServiceManager.
    /// </summary>
    public class SessionParam
    {
        /// <summary>
        /// Host name or address handed to TSocketTransport; ThriftServiceManager writes it together
        /// with Port for every session sharing this object.
        /// </summary>
        public string ConnectStr { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Null until Authenticate stores the server's reply here; because the sessions of one
        /// manager share this object, one successful Authenticate gives every session the ID its
        /// later calls send.
        /// </summary>
        public IPR_AuthID AuthID { get; set; }
    }

    public class ThriftService
    {
        /// <summary>
        /// Guards _transport and _client in InitOpen, Close and Execute; C# locks are reentrant, so
        /// Execute can call InitOpen and Close while holding it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null after Close, so InitOpen builds a new transport instead of reusing a closed one.
        /// </summary>
        private TTransport _transport;
        /// <summary>
        /// Replaced with every new transport and left in place by Close; the call wrappers use it
        /// without checks, so InitOpen or Execute must have run before the first call.
        /// </summary>
        private IPR_Service.Client _client;

        public SessionParam SessionParam { get; }

        /// <summary>
        /// Read on every call, not cached, so a call made after Authenticate on any session sharing
        /// SessionParam sends the new ID.
        /// </summary>
        private IPR_AuthID Auth => SessionParam.AuthID;

        /// <summary>
        /// Keeps the reference, not a copy, so address and AuthID changes made through the shared
        /// SessionParam reach this session.
        /// </summary>
        public ThriftService(SessionParam sessionParam)
        {
            SessionParam = sessionParam;
        }

        /// <summary>
        /// Connects to SessionParam's address unless the connection is open.
        /// </summary>
        public void InitOpen()
        {
            // Held so a concurrent Close or Execute cannot change _transport between the IsOpen
            // check and its replacement.
            lock (_lock)
            {
                // A transport that exists but is closed falls through and is replaced, together
                // with the client bound to it.
                if (_transport != null && _transport.IsOpen)
                    return;
                // Address and port are read now, so a change made by InitSessionParam takes effect
                // with the next transport built here.
                _transport = new TSocketTransport(SessionParam.ConnectStr, SessionParam.Port, new TConfiguration());
                _client = new IPR_Service.Client(new TBinaryProtocol(_transport));
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                // Does nothing on a session that was never opened or is already closed, so Execute
                // can close twice on one failure.
                _transport?.Close();
                // Clearing the field, not only closing the transport, is what makes InitOpen and
                // Execute treat this session as closed.
                _transport = null;
            }
        }

        /// <summary>
        /// Drops the connection after a failed call; the next InitOpen opens a new one.
        /// </summary>
        public void Reset() => Close();

        /// <summary>
        /// Runs the calls in action on this session, one caller at a time: opens the connection if
        /// it is closed and closes it again afterwards. Any failure but the server's IPR_Exception
        /// leaves the connection closed and goes to the caller.
        /// </summary>
        public void Execute(Action action)
        {
            lock (_lock)
            {
                // Taken before InitOpen to record whether this call owns the connection. Example:
                // on a closed session opened is true, and the finally closes the connection after
                // action; a connection left open by an earlier InitOpen stays open.
                bool opened = _transport == null || !_transport.IsOpen;
                // Does nothing when the connection is already open; re-entering _lock is allowed
                // because this thread already holds it.
                InitOpen();
                try
                {
                    // Runs while the lock is held; the wrappers below take no lock themselves, so
                    // only calls made inside Execute are kept to one thread at a time.
                    action();
                }
                catch (Exception ex) when (!(ex is IPR_Exception))
                {
                    // Closed before rethrowing, so even a connection that was open before this
                    // call is dropped; an IPR_Exception skips this and keeps an already open
                    // connection.
                    Close();
                    throw;
                }
                finally
                {
                    // Closes only a connection this call created; after the catch above it runs
                    // Close a second time, which does nothing.
                    if (opened)
                        Close();
                }
            }
        }

        // The generated client resumes on the caller's context: waited for on a UI thread, it would
        // block that thread for good, so each call starts without one.
        private static T Wait<T>(Func<Task<T>> call)
        {
            // Saved so the finally puts it back, and the caller's thread keeps its context whether
            // the call succeeds or throws.
            var context = SynchronizationContext.Current;
            // With no context, awaits inside the generated client resume on thread pool threads,
            // so GetResult below does not wait for this blocked thread to come free.
            SynchronizationContext.SetSynchronizationContext(null);
            // GetAwaiter().GetResult() rethrows the task's own exception instead of an
            // AggregateException, so Execute's filter sees an IPR_Exception by its type.
            try { return call().GetAwaiter().GetResult(); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        /// <summary>
        /// Adapts a void call to the generic Wait with a dummy result of 0; the lambda starts
        /// inside Wait&lt;T&gt;, after the context is cleared, so its await resumes without a
        /// context as well.
        /// </summary>
        private static void Wait(Func<Task> call) => Wait(async () => { await call(); return 0; });

        /// <summary>
        /// The only call sent without Auth: its result goes into the shared SessionParam, and until
        /// then every wrapper below sends a null AuthID.
        /// </summary>
        public void Authenticate(IPR_AuthParam param) => SessionParam.AuthID = Wait(() => _client.Authenticate(param));
        /// <summary>
        /// Each wrapper from here on passes Auth and its own arguments to the client method of the
        /// same name, and blocks the calling thread until the reply arrives or an exception is
        /// thrown.
        /// </summary>
        public void Disconnect() => Wait(() => _client.Disconnect(Auth));
        public void Ping() => Wait(() => _client.Ping(Auth));
        public List<IPR_EventResult> ListEvents() => Wait(() => _client.ListEvents(Auth));
        public IPR_ServerInfo GetServerInfo() => Wait(() => _client.GetServerInfo(Auth));
        public void ChangeServerName(string name) => Wait(() => _client.ChangeServerName(Auth, name));
        public void RestartServer() => Wait(() => _client.RestartServer(Auth));
        public IPR_LogLevel GetLogLevel() => Wait(() => _client.GetLogLevel(Auth));
        public void SetLogLevel(IPR_LogLevel level) => Wait(() => _client.SetLogLevel(Auth, level));
        public void SetServerPlateDetectorParam(IPR_PlateDetectorOptions options) => Wait(() => _client.SetServerPlateDetectorParam(Auth, options));
        public void SetServerStoringPeriodParam(IPR_StoringPeriod period) => Wait(() => _client.SetServerStoringPeriodParam(Auth, period));
        public void SetHTTPApiServerOptions(IPR_HTTPApiServerOptions options) => Wait(() => _client.SetHTTPApiServerOptions(Auth, options));
        public void SetApiCheckPlateOptions(IPR_ApiCheckPlateOptions options) => Wait(() => _client.SetApiCheckPlateOptions(Auth, options));
        public IPR_SMTPClientOptions GetSmtpOptions() => Wait(() => _client.GetSmtpOptions(Auth));
        public void SetSmtpOptions(IPR_SMTPClientOptions options) => Wait(() => _client.SetSmtpOptions(Auth, options));
        public IPR_WebmoikaIntegrationOptions GetWebmoikaIntergationOptions() => Wait(() => _client.GetWebmoikaIntergationOptions(Auth));
        public void SetWebmoikaIntegrationOptions(IPR_WebmoikaIntegrationOptions options) => Wait(() => _client.SetWebmoikaIntegrationOptions(Auth, options));
        public IPR_MoyamoikaIntegrationOptions GetMoyamoikaIntergationOptions() => Wait(() => _client.GetMoyamoikaIntergationOptions(Auth));
        public void SetMoyamoikaIntegrationOptions(IPR_MoyamoikaIntegrationOptions options) => Wait(() => _client.SetMoyamoikaIntegrationOptions(Auth, options));
        public IPR_LicenceParam GetLicenceParam() => Wait(() => _client.GetLicenceParam(Auth));
        public string GetHWCode(IPR_LicenceActivationParams param) => Wait(() => _client.GetHWCode(Auth, param));
        public IPR_LicenceActivationResult GenerateLicenceFile(string activationCode) => Wait(() => _client.GenerateLicenceFile(Auth, activationCode));
        public IPR_ESD_PartOptions ExportServerData(IPR_ESD_Param param) => Wait(() => _client.ExportServerData(Auth, param));
        public IPR_ESD_PartResult GetExportServerDataPart(IPR_ESD_Part part) => Wait(() => _client.GetExportServerDataPart(Auth, part));
        public List<IPR_Session> GetOnlineUsers() => Wait(() => _client.GetOnlineUsers(Auth));
        public List<IPR_User> GetUserList() => Wait(() => _client.GetUserList(Auth));
        public void AddEditUser(IPR_User user) => Wait(() => _client.AddEditUser(Auth, user));
        public void RemoveUser(string login) => Wait(() => _client.RemoveUser(Auth, login));
        public List<IPR_UserGroup> GetUserGroupList() => Wait(() => _client.GetUserGroupList(Auth));
        public void AddEditUserGroup(IPR_UserGroup group) => Wait(() => _client.AddEditUserGroup(Auth, group));
        public void RemoveUserGroup(string id) => Wait(() => _client.RemoveUserGroup(Auth, id));
        public List<IPR_DeviceInfo> ListDevices() => Wait(() => _client.ListDevices(Auth));
        public IPR_DeviceInfo AddDevice(IPR_AddDeviceParam param) => Wait(() => _client.AddDevice(Auth, param));
        public void RemoveDevice(IPR_RemoveDeviceParam param) => Wait(() => _client.RemoveDevice(Auth, param));
        public IPR_DeviceParam GetParam(string camid) => Wait(() => _client.GetParam(Auth, camid));
        public void ChangeParam(string camid, IPR_DeviceParam param) => Wait(() => _client.ChangeParam(Auth, camid, param));
        public IPR_CamState StatusDevice(string camid) => Wait(() => _client.StatusDevice(Auth, camid));
        public void StartRecord(string camid) => Wait(() => _client.StartRecord(Auth, camid));
        public void StopRecord(string camid) => Wait(() => _client.StopRecord(Auth, camid));
        public void SearchDevices() => Wait(() => _client.SearchDevices(Auth));
        public List<IPR_FindedDevice> GetFindedDevices() => Wait(() => _client.GetFindedDevices(Auth));
        public IPR_GetPictureResult GetLivePicture(IPR_GetPictureParam param) => Wait(() => _client.GetLivePicture(Auth, param));
        public List<IPR_GetMetadataResult> GetLiveMetadata2(IPR_GetMetadataParam param) => Wait(() => _client.GetLiveMetadata2(Auth, param));
        public List<IPR_ArchiveRecord> ArchiveSearch(IPR_ArchiveSearchParam param) => Wait(() => _client.ArchiveSearch(Auth, param));
        public List<IPR_Schedule> ListSchedules() => Wait(() => _client.ListSchedules(Auth));
        public IPR_Schedule GetSchedule(string id) => Wait(() => _client.GetSchedule(Auth, id));
        public void AddSchedule(IPR_Schedule schedule) => Wait(() => _client.AddSchedule(Auth, schedule));
        public void RemoveSchedule(string id) => Wait(() => _client.RemoveSchedule(Auth, id));
        public void AddStorage(IPR_StorageParam param) => Wait(() => _client.AddStorage(Auth, param));
        public void ChangeStorage(IPR_StorageParam param) => Wait(() => _client.ChangeStorage(Auth, param));
        public void RemoveStorage(string id) => Wait(() => _client.RemoveStorage(Auth, id));
        public List<IPR_GroupStorage> GetGroupStorageList() => Wait(() => _client.GetGroupStorageList(Auth));
        public void AddGroupStorage(IPR_GroupStorage group) => Wait(() => _client.AddGroupStorage(Auth, group));
        public void ChangeGroupStorage(IPR_GroupStorage group) => Wait(() => _client.ChangeGroupStorage(Auth, group));
        public void RemoveGroupStorage(string id) => Wait(() => _client.RemoveGroupStorage(Auth, id));
        /// <summary>
        /// withUpdate goes to the server unchanged; what it refreshes is decided there.
        /// </summary>
        public List<IPR_Drive> GetListDrives(bool withUpdate) => Wait(() => _client.GetListDrives(Auth, withUpdate));
        public List<IPR_PlateCam> GetPlateCamList() => Wait(() => _client.GetPlateCamList(Auth));
        public void RemovePlateCam(IPR_RemovePlateCamParam param) => Wait(() => _client.RemovePlateCam(Auth, param));
        public List<IPR_PlateItem> GetPlateList(IPR_GetPlateListParam param) => Wait(() => _client.GetPlateList(Auth, param));
        public void ChangePlateNumber(IPR_PlateItem plate, string camid) => Wait(() => _client.ChangePlateNumber(Auth, plate, camid));
        public void ChangePlatePermission(long id, string camid, IPR_PlatePermission permission) => Wait(() => _client.ChangePlatePermission(Auth, id, camid, permission));
        public IPR_GetPlateNumberPictureResult GetPlateNumberPicture(IPR_GetPlateNumberPictureParam param) => Wait(() => _client.GetPlateNumberPicture(Auth, param));
        public List<IPR_AccessNumber> GetAccessList(IPR_GetAccessListParam param) => Wait(() => _client.GetAccessList(Auth, param));
        public void ChangeAccessList(List<IPR_AccessNumber> items) => Wait(() => _client.ChangeAccessList(Auth, items));
        public List<IPR_AccessType> GetAccessTypesList() => Wait(() => _client.GetAccessTypesList(Auth));
        public void ChangeAccessTypeList(List<IPR_AccessType> items) => Wait(() => _client.ChangeAccessTypeList(Auth, items));
        public List<IPR_ExecutingDeviceBase> GetExecutingDeviceList() => Wait(() => _client.GetExecutingDeviceList(Auth));
        public List<IPR_ExecutingDeviceBase> SearchExecutingDevices(IPR_SearchExecutingDeviceParam param) => Wait(() => _client.SearchExecutingDevices(Auth, param));
        public void AddExecutingDevice(IPR_ExecutingDeviceBase device) => Wait(() => _client.AddExecutingDevice(Auth, device));
        public void ChangeExecutingDevice(IPR_ExecutingDeviceBase device) => Wait(() => _client.ChangeExecutingDevice(Auth, device));
        public void RemoveExecutingDevice(string id) => Wait(() => _client.RemoveExecutingDevice(Auth, id));
        public List<IPR_ExecutingAction> GetExecutingActionList() => Wait(() => _client.GetExecutingActionList(Auth));
        public void AddExecutingAction(IPR_ExecutingAction action) => Wait(() => _client.AddExecutingAction(Auth, action));
        public void ChangeExecutingAction(IPR_ExecutingAction action) => Wait(() => _client.ChangeExecutingAction(Auth, action));
        public void RemoveExecutingAction(string id) => Wait(() => _client.RemoveExecutingAction(Auth, id));
        public void ExecuteAction(IPR_ExecutingAction action) => Wait(() => _client.ExecuteAction(Auth, action));
        public List<IPR_ExecutingCondition> GetExecutingConditionList() => Wait(() => _client.GetExecutingConditionList(Auth));
        public void AddExecutingCondition(IPR_ExecutingCondition condition) => Wait(() => _client.AddExecutingCondition(Auth, condition));
        public void ChangeExecutingCondition(IPR_ExecutingCondition condition) => Wait(() => _client.ChangeExecutingCondition(Auth, condition));
        public void RemoveExecutingCondition(string id) => Wait(() => _client.RemoveExecutingCondition(Auth, id));
        public List<IPR_ExecutingTrigger> GetExecutingTriggerList() => Wait(() => _client.GetExecutingTriggerList(Auth));
        public void AddExecutingTrigger(IPR_ExecutingTrigger trigger) => Wait(() => _client.AddExecutingTrigger(Auth, trigger));
        public void ChangeExecutingTrigger(IPR_ExecutingTrigger trigger) => Wait(() => _client.ChangeExecutingTrigger(Auth, trigger));
        public void RemoveExecutingTrigger(string id) => Wait(() => _client.RemoveExecutingTrigger(Auth, id));
        public List<IPR_ServerJournalEvent> ServerJournalEventsList(IPR_ServerJournalSearchParams param) => Wait(() => _client.ServerJournalEventsList(Auth, param));
        public IPR_GetJournalCamPictureResult GetJournalCamPicture(IPR_GetJournalCamPictureParam param) => Wait(() => _client.GetJournalCamPicture(Auth, param));
    }
}
