// The stand-in server's IPR_Service methods: each works on the memory in State.cs and reports its changes as events.
using System.Runtime.CompilerServices;
using System.Text;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using static PrideTo.IPRecord.IPRThrift.IPRecordEvents.IPR_ServerEventType;
using static PrideTo.IPRecord.IPRThrift.IPRecordEvents.IPR_DeviceEventType;
using static PrideTo.IPRecord.IPRThrift.IPRecordEvents.MS_ServerEventType;
using static PrideTo.IPRecord.IPRThrift.IPRecordTypes.IPR_ServerJournalEventType;
using CT = System.Threading.CancellationToken;

namespace PrideTo.IPRecord.StandInServer
{
    public partial class Handler : IPR_Service.IAsync
    {
        const IPR_ExeptionLevel Warning = IPR_ExeptionLevel.Warning;

        public Task<IPR_AuthID> Authenticate(IPR_AuthParam p, CT c) => Do(null, () =>
        {
            if (p?.Login == null || !_users.TryGetValue(p.Login, out var u) || u.Password != (p.Password ?? ""))
                throw Err("Неверное имя пользователя или пароль", Warning);
            var id = NewId();
            _sessions[id] = _cur = new Session { Login = u.Login };
            Sev(new() { Type = EV_SERV_USERS_ONLINE });
            return new IPR_AuthID { Str = id };
        }, true);

        public Task Disconnect(IPR_AuthID a, CT c) => Do(a, () => { _sessions.Remove(a.Str); Sev(new() { Type = EV_SERV_USERS_ONLINE }); });
        public Task Ping(IPR_AuthID a, CT c) => Do(a, () => { });
        public Task<List<IPR_EventResult>> ListEvents(IPR_AuthID a, CT c) => Do(a, () => { var l = _cur.Events; _cur.Events = new(); return l; });

        public Task<IPR_ServerInfo> GetServerInfo(IPR_AuthID a, CT c) => Do(a, () => new IPR_ServerInfo
        {
            Id = _id, Name = _name, Protocol = new IPR_VersionProtocolEx(), ServerVersion = "1.0 (stand-in)",
            Mediaserverinfo = new() { Status = IPR_MediaServerStatus.MEDIA_SERVER_STATUS_RUN },
            Capabilities = new() { IsVideoRecorder = true, IsPlateReader = true, IsPlateAccesList = true, IsExecutingDevice = true, IsActionReaction = true },
            PlateDetectorOptions = Copy(_pdo), StoringPeriod = Copy(_storing), HTTPApiServerOptions = Copy(_http), ApiCheckPlateOptions = Copy(_apiCheck),
            OBROMEX_IsShowWindowOnlyAccessDeny = false
        }, true);

        public Task ChangeServerName(IPR_AuthID a, string name, CT c) => Do(a, () => { _name = name; Sev(new() { Type = EV_SERV_DISPLAY_NAME, Strparam = name }); });
        public Task RestartServer(IPR_AuthID a, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_RESTART }));
        public Task<IPR_LogLevel> GetLogLevel(IPR_AuthID a, CT c) => Do(a, () => _logLevel);
        public Task SetLogLevel(IPR_AuthID a, IPR_LogLevel level, CT c) => Do(a, () => { _logLevel = level; Sev(new() { Type = EV_SERV_LOG_LEVEL_CHANGED, LogLevel = level }); });
        public Task SetServerPlateDetectorParam(IPR_AuthID a, IPR_PlateDetectorOptions o, CT c) => Do(a, () => MsEv(new() { Type = EV_MS_PLATE_MIN_WIDTH_CHANGED, PdOptions = Copy(Merge(_pdo, o)) }));
        public Task SetServerStoringPeriodParam(IPR_AuthID a, IPR_StoringPeriod p, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_STORING_PERIOD_CHANGED, StoringPeriod = Copy(Merge(_storing, p)) }));
        public Task SetHTTPApiServerOptions(IPR_AuthID a, IPR_HTTPApiServerOptions o, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_HTTPAPISERVER_CHANGED, HTTPApiServerOptions = Copy(Merge(_http, o)) }));
        public Task SetApiCheckPlateOptions(IPR_AuthID a, IPR_ApiCheckPlateOptions o, CT c) => Do(a, () => MsEv(new() { Type = EV_MS_APISERVER_PLATE_OPTIONS_CHANGED, ApiCheckPlateOptions = Copy(Merge(_apiCheck, o)) }));
        public Task<IPR_SMTPClientOptions> GetSmtpOptions(IPR_AuthID a, CT c) => Do(a, () => Copy(_smtp));
        public Task SetSmtpOptions(IPR_AuthID a, IPR_SMTPClientOptions o, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_SMTP_OPTIONS_CHANGED, SmtpOptions = Copy(Merge(_smtp, o)) }));
        public Task<IPR_WebmoikaIntegrationOptions> GetWebmoikaIntergationOptions(IPR_AuthID a, CT c) => Do(a, () => Copy(_webmoika));
        public Task SetWebmoikaIntegrationOptions(IPR_AuthID a, IPR_WebmoikaIntegrationOptions o, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_WEBMOIKA_INTEGRATION_OPTIONS_CHANGED, WebmoikaIntegrationOptions = Copy(Merge(_webmoika, o)) }));
        public Task<IPR_MoyamoikaIntegrationOptions> GetMoyamoikaIntergationOptions(IPR_AuthID a, CT c) => Do(a, () => Copy(_moyamoika));
        public Task SetMoyamoikaIntegrationOptions(IPR_AuthID a, IPR_MoyamoikaIntegrationOptions o, CT c) => Do(a, () => Sev(new() { Type = EV_SERV_MOYAMOIKA_INTEGRATION_OPTIONS_CHANGED, MoyamoikaIntegrationOptions = Copy(Merge(_moyamoika, o)) }));

        // Licence: none is installed here, and none can be made.
        public Task<IPR_LicenceParam> GetLicenceParam(IPR_AuthID a, CT c) => Do(a, () => new IPR_LicenceParam { MaxDeviceCount = 0, MaxPlateReaderCount = 0, DaysLeftDemo = 0, IsDemoMode = false }, true);
        public Task<string> GetHWCode(IPR_AuthID a, IPR_LicenceActivationParams p, CT c) => Do(a, () =>
            string.Join("-", Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 10).Chunk(4).Select(x => new string(x))));
        public Task<IPR_LicenceActivationResult> GenerateLicenceFile(IPR_AuthID a, string code, CT c) => Do<IPR_LicenceActivationResult>(a, () =>
            throw Err("Активация невозможна: стенд-сервер не создаёт файлов лицензии"));

        public Task<IPR_ESD_PartOptions> ExportServerData(IPR_AuthID a, IPR_ESD_Param p, CT c) => Do(a, () =>
        {
            bool In(long t) => (!Set(p.TimeFrom) || t >= p.TimeFrom) && (!Set(p.TimeTo) || t < p.TimeTo + TimeSpan.TicksPerDay); // dates are whole days, as the client takes its own logs
            var files = new (bool On, string Name, IEnumerable<object> Items)[]
            {
                (p.Configs?.Server == true, "config/server.txt", [_name, _logLevel, _pdo, _storing, _http, _apiCheck, _webmoika, Strip(_moyamoika, x => x.__isset.password = false)]),
                (p.Configs?.Storage == true, "config/storages.txt", _groupStorages.Values),
                (p.Configs?.Mediadevice == true, "config/devices.txt", _cams.Values.SelectMany(x => new object[] { x.Info, x.Param, x.State }).Concat(_schedules.Values)),
                (p.Configs?.Executingdevice == true, "config/executing.txt", _execDevices.Values.Concat<object>(_actions.Values).Concat(_conditions.Values).Concat(_triggers.Values)),
                (p.Configs?.Smtp == true, "config/smtp.txt", [Strip(_smtp, x => x.__isset.password = false)]),
                (p.Configs?.Users == true, "config/users.txt", _groups.Values.Concat<object>(_users.Values.Select(NoPass))),
                (p.Bases?.Plate == true, "base/plates.txt", _plates.Where(x => In(x.Time))),
                (p.Bases?.Nuberlist == true, "base/accesslist.txt", _accessTypes.Values.Concat<object>(_accessNumbers.Values)),
                (p.Bases?.Journal == true, "base/journal.txt", _journal.Where(x => In(x.Time))),
                (p.Logs?.Server == true, "logs/server.log", _log.Where(x => In(x.Time)).Select(x => x.Text)),
            };
            _cur.Export = files.Where(f => f.On).SelectMany(f =>
            {
                var data = Encoding.UTF8.GetBytes(string.Join("\n", f.Items));
                return data.Chunk(65536).DefaultIfEmpty([]).Select(d => (f.Name, d));
            }).ToList();
            return new IPR_ESD_PartOptions { TotalSize = _cur.Export.Sum(x => (long)x.Data.Length), TotalFiles = _cur.Export.Count, FirstPart = new() { FileIndex = 0 } };
        });

        public Task<IPR_ESD_PartResult> GetExportServerDataPart(IPR_AuthID a, IPR_ESD_Part part, CT c) => Do(a, () =>
        {
            var parts = _cur.Export;
            int i = part?.FileIndex ?? -1;
            if (parts == null || i < 0 || i >= parts.Count)
                return new IPR_ESD_PartResult { Status = IPR_ESD_Status.ERROR, ErrorMessage = parts == null || parts.Count == 0 ? "Нет подготовленных данных для экспорта" : $"Нет части {i}" };
            return new IPR_ESD_PartResult { Status = i + 1 < parts.Count ? IPR_ESD_Status.IN_PROGRESS : IPR_ESD_Status.COMPLETE, Part = new() { Filename = parts[i].Name, Data = parts[i].Data }, NextPart = new() { FileIndex = i + 1 } };
        });

        public Task<List<IPR_Session>> GetOnlineUsers(IPR_AuthID a, CT c) => Do(a, () => _sessions.Values.Select(s => new IPR_Session()).ToList());

        public Task<List<IPR_User>> GetUserList(IPR_AuthID a, CT c) => Do(a, () => _users.Values.Select(NoPass).ToList());
        public Task AddEditUser(IPR_AuthID a, IPR_User u, CT c) => Do(a, () =>
        {
            if (string.IsNullOrEmpty(u?.Login)) throw Err("Не задано имя пользователя", Warning);
            if (u.__isset.usergroupid) Find(_groups, u.Usergroupid, "Группа пользователей");
            if (_users.TryGetValue(u.Login, out var cur))
            {
                var pass = cur.Password;
                Merge(cur, u);
                if (string.IsNullOrEmpty(u.Password)) cur.Password = pass;
            }
            else
            {
                if (!u.__isset.usergroupid) throw Err("Не задана группа пользователя", Warning);
                _users[u.Login] = cur = Copy(u);
                cur.Password ??= "";
            }
            Sev(new() { Type = EV_SERV_USER_ADD_EDIT, User = NoPass(cur) });
        });
        public Task RemoveUser(IPR_AuthID a, string login, CT c) => Remove(a, _users, login, "Пользователь", new() { Type = EV_SERV_USER_REMOVED, Strparam = login });

        public Task<List<IPR_UserGroup>> GetUserGroupList(IPR_AuthID a, CT c) => Do(a, () => _groups.Values.Select(Copy).ToList());
        public Task AddEditUserGroup(IPR_AuthID a, IPR_UserGroup g, CT c) => Add(a, _groups, g, x => new() { Type = EV_SERV_USERGROUP_ADD_EDIT, Usergroup = x }, x => x.Privilege ??= new());
        public Task RemoveUserGroup(IPR_AuthID a, string id, CT c) => Remove(a, _groups, id, "Группа пользователей", new() { Type = EV_SERV_USERGROUP_REMOVED, Strparam = id },
            () => { if (_users.Values.Any(u => u.Usergroupid == id)) throw Err("В группе есть пользователи: сначала удалите их", Warning); });

        public Task<List<IPR_DeviceInfo>> ListDevices(IPR_AuthID a, CT c) => Do(a, () => _cams.Values.Select(x => Copy(x.Info)).ToList());
        public Task<IPR_DeviceInfo> AddDevice(IPR_AuthID a, IPR_AddDeviceParam p, CT c) => Do(a, () =>
        {
            if (string.IsNullOrWhiteSpace(p?.Devconn?.Connectstr)) throw Err("Не задан адрес устройства", Warning);
            var cam = new Cam
            {
                Info = new() { Id = NewId(), Manufacturer = "", Model = "", Macadress = "", Version = "", Firmware = "", Protocol = p.Protocol },
                Param = new()
                {
                    Prop = new() { Name = p.Devconn.Connectstr, Isenabled = true, Isactive = false, IsEnableSecond = !string.IsNullOrEmpty(p.Devconn.Rtsp2), IsActiveSecond = false, IsConstantRecord = false, Recordmode = IPR_DeviceRecordMode.OFF_MODE, Schedule_id = _schedules.Keys.FirstOrDefault() ?? "", Idgroupstorage = _groupStorages.Keys.FirstOrDefault() ?? "" },
                    Conn = Copy(p.Devconn),
                    Motiondetect = new() { Threshold = 50, Mode = IPR_DetectorMode.EVERY_FRAME, MaskBinary = [] },
                    Platedetect = new()
                    {
                        IsEnable = false, MinPlateSize = 0.05, MaxPlateSize = 0.5, Rect = new() { X = 0.05, Y = 0.05, Width = 0.9, Height = 0.9 }, MinAuthenticCount = 3, DetectCount = 3, NoDetectCount = 10,
                        RemoveFromWorkTime = 3000, DiffCount = 1, TwinsCount = 2, IsSingleCarEnable = false, SingleCarRange = 0, BoxNumber = 0,
                        TakingDirections = [IPR_PlateDirection.In, IPR_PlateDirection.Out, IPR_PlateDirection.Unknown],
                        ExtDetectParam = new() { IsEnable = false, Margin = 0, Factor = 1, MinAuthenticCount = 3 },
                        EconomDetectParam = new() { IsEnable = false, NumberFramesToIdleMode = 100, NumberSkipFrameInIdle = 5, NumberSkipFrameInWork = 0 },
                        IsPlateCommentFromAccessList = false
                    },
                    FileProp = new() { Fps = 25, IsEnabledFPS = false, IsFileLoop = p.IsFileLoop }
                }
            };
            _cams[cam.Info.Id] = cam;
            Sev(new() { Type = EV_SERV_DEVICE_LIST_CHANGED });
            return Copy(cam.Info);
        });
        public Task RemoveDevice(IPR_AuthID a, IPR_RemoveDeviceParam p, CT c) => Do(a, () =>
        {
            Find(_cams, p?.CamID, "Камера");
            var before = string.Join(";", PlateCams());
            _cams.Remove(p.CamID);
            if (p.IsRemoveRecognizedNumbers) _plates.RemoveAll(x => x.Camid == p.CamID);
            Sev(new() { Type = EV_SERV_DEVICE_LIST_CHANGED });
            PlateCamsChanged(before);
        });
        public Task<IPR_DeviceParam> GetParam(IPR_AuthID a, string camid, CT c) => Do(a, () => Copy(Find(_cams, camid, "Камера").Param));
        public Task ChangeParam(IPR_AuthID a, string camid, IPR_DeviceParam p, CT c) => Do(a, () =>
        {
            var cam = Find(_cams, camid, "Камера");
            var (before, onoff, state) = (string.Join(";", PlateCams()), (cam.Param.Prop.Isenabled, cam.Param.Prop.IsEnableSecond), cam.State.ToString());
            Merge(cam.Param, p);
            cam.State.IsMotionDetection = cam.Param.Prop.Recordmode == IPR_DeviceRecordMode.MOTION_MODE;
            cam.State.IsSchedule = cam.Param.Prop.Recordmode == IPR_DeviceRecordMode.SCHEDULE_MODE;
            DevEv(new() { Type = EV_DEVICE_CHANGED, Id = camid, Devparam = Copy(cam.Param) });
            if (onoff != (cam.Param.Prop.Isenabled, cam.Param.Prop.IsEnableSecond))
                DevEv(new() { Type = EV_DEVICE_PLAY_BY_USER_ONOFF, Id = camid, Boolparam = cam.Param.Prop.Isenabled, Boolparam2 = cam.Param.Prop.IsEnableSecond });
            if (state != cam.State.ToString()) DevEv(new() { Type = EV_DEVICE_STATE_CAM, Id = camid, Camstate = Copy(cam.State) });
            PlateCamsChanged(before);
        });
        public Task<IPR_CamState> StatusDevice(IPR_AuthID a, string camid, CT c) => Do(a, () => Copy(Find(_cams, camid, "Камера").State));
        public Task StartRecord(IPR_AuthID a, string camid, CT c) => Record(a, camid, true);
        public Task StopRecord(IPR_AuthID a, string camid, CT c) => Record(a, camid, false);
        Task Record(IPR_AuthID a, string camid, bool on, [CallerMemberName] string m = "") => Do(a, () =>
        {
            var cam = Find(_cams, camid, "Камера");
            if (on && !cam.State.IsRecord) cam.Records.Add(new() { Recnumber = cam.Records.Count + 1, Start = DateTime.Now.Ticks, Stop = 0, Reason = MS_DeviceRecordMode.RECORD_BY_SCHEDULER, Isactive = true });
            else if (!on && cam.State.IsRecord) cam.Records[^1].Stop = DateTime.Now.Ticks;
            cam.State.IsRecord = on;
            DevEv(new() { Type = EV_DEVICE_STATE_CAM, Id = camid, Camstate = Copy(cam.State) });
            cam.Param.Prop.IsConstantRecord = on;
            DevEv(new() { Type = EV_DEVICE_CHANGED, Id = camid, Devparam = new() { Prop = new() { IsConstantRecord = on } } });
        }, m);
        // No camera answers on this machine's network: a search starts, ends and finds none.
        public Task SearchDevices(IPR_AuthID a, CT c) => Do(a, () => { Sev(new() { Type = EV_SERV_SEARCH_DEVICES_START }); Sev(new() { Type = EV_SERV_SEARCH_DEVICES_END }); });
        public Task<List<IPR_FindedDevice>> GetFindedDevices(IPR_AuthID a, CT c) => Do(a, () => new List<IPR_FindedDevice>());
        // No streams: cameras give no frames, no metadata and no recordings.
        public Task<IPR_GetPictureResult> GetLivePicture(IPR_AuthID a, IPR_GetPictureParam p, CT c) => Do(a, () =>
        {
            Find(_cams, p?.Camid, "Камера");
            return new IPR_GetPictureResult { Pictures = new(), Nextframe = p.Number };
        });
        public Task<List<IPR_GetMetadataResult>> GetLiveMetadata2(IPR_AuthID a, IPR_GetMetadataParam p, CT c) => Do(a, () => { Find(_cams, p?.Camid, "Камера"); return new List<IPR_GetMetadataResult>(); });
        public Task<List<IPR_ArchiveRecord>> ArchiveSearch(IPR_AuthID a, IPR_ArchiveSearchParam p, CT c) => Do(a, () => Find(_cams, p?.Id, "Камера").Records
            .Where(r => r.Start <= p.ToTime && (r.Stop == 0 || r.Stop >= p.FromTime))
            .Select(r => { var x = Copy(r); if (x.Stop == 0) x.Stop = DateTime.Now.Ticks; return x; }).ToList());

        public Task<List<IPR_Schedule>> ListSchedules(IPR_AuthID a, CT c) => Do(a, () => _schedules.Values.Select(Copy).ToList());
        public Task<IPR_Schedule> GetSchedule(IPR_AuthID a, string id, CT c) => Do(a, () => Copy(Find(_schedules, id, "Расписание")));
        public Task AddSchedule(IPR_AuthID a, IPR_Schedule s, CT c) => Do(a, () =>
        {
            s = Copy(s) ?? throw Err("Не задано расписание", Warning);
            if (string.IsNullOrEmpty(s.Id)) s.Id = NewId();
            _schedules[s.Id] = s;
            Sev(new() { Type = EV_SERV_ADD_FILE_TO_PLAY_LIST, Strparam = s.Id });
        });
        public Task RemoveSchedule(IPR_AuthID a, string id, CT c) => Remove(a, _schedules, id, "Расписание", new() { Type = EV_SERV_DEL_FILE_FROM_PLAY_LIST, Strparam = id });

        public Task AddStorage(IPR_AuthID a, IPR_StorageParam p, CT c) => Do(a, () =>
        {
            var s = Copy(p?.Storage) ?? throw Err("Не задано хранилище", Warning);
            var g = p.__isset.groupid ? Find(_groupStorages, p.Groupid, "Архив") : _groupStorages.Values.FirstOrDefault() ?? throw Err("На сервере нет архива для хранилища", Warning);
            if (g.Storagelist.Any(x => x.Disk == s.Disk)) throw Err($"Хранилище на диске {s.Disk} уже есть в архиве", Warning);
            if (string.IsNullOrEmpty(s.Id)) s.Id = NewId();
            FillSpace(s);
            g.Storagelist.Add(s);
            Sev(new() { Type = EV_SERV_NEW_STORAGE_CREATED, Storageparam = new() { Groupid = g.Id, Storage = Copy(s) } });
        });
        public Task ChangeStorage(IPR_AuthID a, IPR_StorageParam p, CT c) => Do(a, () =>
        {
            var g = StorageGroup(p?.Storage?.Id);
            var to = p.__isset.groupid ? Find(_groupStorages, p.Groupid, "Архив") : g;
            var s = g.Storagelist.First(x => x.Id == p.Storage.Id);
            FillSpace(Merge(s, p.Storage));
            g.Storagelist.Remove(s);
            to.Storagelist.Add(s);
            Sev(new() { Type = EV_SERV_STORAGE_CHANGED, Storageparam = new() { Groupid = to.Id, Storage = Copy(s) } });
        });
        public Task RemoveStorage(IPR_AuthID a, string id, CT c) => Do(a, () =>
        {
            StorageGroup(id).Storagelist.RemoveAll(x => x.Id == id);
            Sev(new() { Type = EV_SERV_STORAGE_REMOVED, Strparam = id });
        });
        IPR_GroupStorage StorageGroup(string id) => _groupStorages.Values.FirstOrDefault(g => g.Storagelist.Any(s => s.Id == id)) ?? throw Err($"Хранилище {id} не найдено на сервере");

        public Task<List<IPR_GroupStorage>> GetGroupStorageList(IPR_AuthID a, CT c) => Do(a, () =>
        {
            foreach (var s in _groupStorages.Values.SelectMany(g => g.Storagelist)) FillSpace(s);
            return _groupStorages.Values.Select(Copy).ToList();
        });
        public Task AddGroupStorage(IPR_AuthID a, IPR_GroupStorage g, CT c) => Add(a, _groupStorages, g, x => new() { Type = EV_SERV_GROUPSTORAGE_ADDED, Groupstorage = x }, x => x.Storagelist ??= new());
        public Task ChangeGroupStorage(IPR_AuthID a, IPR_GroupStorage g, CT c) => Change(a, _groupStorages, g, "Архив", x => new() { Type = EV_SERV_GROUPSTORAGE_CHANGED, Groupstorage = x });
        public Task RemoveGroupStorage(IPR_AuthID a, string id, CT c) => Remove(a, _groupStorages, id, "Архив", new() { Type = EV_SERV_GROUPSTORAGE_REMOVED, Strparam = id },
            () => { if (_groupStorages[id].Storagelist.Count > 0) throw Err("В архиве есть хранилища: сначала удалите их", Warning); });
        public Task<List<IPR_Drive>> GetListDrives(IPR_AuthID a, bool withUpdate, CT c) => Do(a, Drives);

        public Task<List<IPR_PlateCam>> GetPlateCamList(IPR_AuthID a, CT c) => Do(a, PlateCams);
        public Task RemovePlateCam(IPR_AuthID a, IPR_RemovePlateCamParam p, CT c) => Do(a, () =>
        {
            var before = string.Join(";", PlateCams());
            if (!PlateCams().Any(x => x.Camid == p?.CamID)) throw Err($"Камера распознавания {p?.CamID} не найдена на сервере");
            _plates.RemoveAll(x => x.Camid == p.CamID);
            PlateCamsChanged(before);
        });
        public Task<List<IPR_PlateItem>> GetPlateList(IPR_AuthID a, IPR_GetPlateListParam p, CT c) => Do(a, () => _plates
            .Where(x => (string.IsNullOrEmpty(p.Camid) || p.Camid.Split(',').Contains(x.Camid)) && (!Set(p.FromTime) || x.Time >= p.FromTime) && (!Set(p.ToTime) || x.Time <= p.ToTime)
                && (!Set(p.Period) || x.Time >= DateTime.Now.Ticks - p.Period) && (string.IsNullOrEmpty(p.Plate) || x.Plate.Contains(p.Plate, StringComparison.OrdinalIgnoreCase))
                && (p.IsLoadNotAuthentic || x.IsAuthentic))
            .OrderByDescending(x => x.Time).Take(p.Limit > 0 ? p.Limit : int.MaxValue)
            .Select(x => { var r = Copy(x); if (p.IsSmallPic) r.Smallpic = Png; return r; }).ToList());
        public Task ChangePlateNumber(IPR_AuthID a, IPR_PlateItem plate, string camid, CT c) => Do(a, () =>
        {
            var x = Merge(Plate(plate?.Id ?? 0, camid), plate);
            x.IsEdited = true;
            x.ChangeTime = DateTime.Now.Ticks;
            MsEv(new() { Type = EV_MS_PLATE_NUMBER_CHANGED, Strparam = camid, Plate = Copy(x) });
        });
        public Task ChangePlatePermission(IPR_AuthID a, long id, string camid, IPR_PlatePermission permission, CT c) => Do(a, () =>
        {
            var x = Plate(id, camid);
            x.Permission = permission;
            x.ChangeTime = DateTime.Now.Ticks;
            MsEv(new() { Type = EV_MS_PLATE_NUMBER_CHANGED, Strparam = camid, Plate = Copy(x) });
        });
        public Task<IPR_GetPlateNumberPictureResult> GetPlateNumberPicture(IPR_AuthID a, IPR_GetPlateNumberPictureParam p, CT c) => Do(a, () =>
        {
            Plate(p?.PlateID ?? 0, p?.Camid);
            return new IPR_GetPlateNumberPictureResult { Picture = Png, ExtraPictures = new() };
        });
        IPR_PlateItem Plate(long id, string camid) => _plates.FirstOrDefault(x => x.Id == id && x.Camid == camid) ?? throw Err($"Номер {id} камеры {camid} не найден на сервере");

        public Task<List<IPR_AccessNumber>> GetAccessList(IPR_AuthID a, IPR_GetAccessListParam p, CT c) => Do(a, () => _accessNumbers.Values.OrderBy(x => x.Numid).Select(Copy).ToList());
        // An item with only numid set removes that number; one with a known numid changes it; any other is added under a new numid.
        public Task ChangeAccessList(IPR_AuthID a, List<IPR_AccessNumber> items, CT c) => Do(a, () =>
        {
            foreach (var item in items ?? new())
            {
                IPR_AccessNumber x;
                if (!item.__isset.number)
                {
                    Find(_accessNumbers, item.Numid, "Номер списка доступа");
                    _accessNumbers.Remove(item.Numid);
                    x = new() { Numid = item.Numid };
                }
                else if (string.IsNullOrWhiteSpace(item.Number)) throw Err("Не задан номер", Warning);
                else if (_accessNumbers.Values.Any(n => n.Numid != item.Numid && string.Equals(n.Number, item.Number, StringComparison.OrdinalIgnoreCase))) throw Err($"Номер {item.Number} уже есть в списке доступа", Warning);
                else if (item.__isset.numid && _accessNumbers.TryGetValue(item.Numid, out var cur)) x = Merge(cur, item);
                else
                {
                    x = Copy(item);
                    x.Numid = _nextNumId++;
                    _accessNumbers[x.Numid] = x;
                }
                MsEv(new() { Type = EV_MS_PLATE_ACCESSLIST_CHANGED, AccessNumber = Copy(x) });
            }
        });
        public Task<List<IPR_AccessType>> GetAccessTypesList(IPR_AuthID a, CT c) => Do(a, () => _accessTypes.Values.Select(Copy).ToList());
        // An item with only its id set removes that type; any other is added or changed by id.
        public Task ChangeAccessTypeList(IPR_AuthID a, List<IPR_AccessType> items, CT c) => Do(a, () =>
        {
            foreach (var item in items ?? new())
            {
                IPR_AccessType x;
                if (!item.__isset.name)
                {
                    Find(_accessTypes, item.Id, "Тип доступа");
                    _accessTypes.Remove(item.Id);
                    x = new() { Id = item.Id };
                }
                else if (item.Id != null && _accessTypes.TryGetValue(item.Id, out var cur)) x = Merge(cur, item);
                else
                {
                    x = Copy(item);
                    if (string.IsNullOrEmpty(x.Id)) x.Id = NewId();
                    _accessTypes[x.Id] = x;
                }
                MsEv(new() { Type = EV_MS_PLATE_ACCESS_TYPE_LIST_CHANGED, AccessType = Copy(x) });
            }
        });

        public Task<List<IPR_ExecutingDeviceBase>> GetExecutingDeviceList(IPR_AuthID a, CT c) => Do(a, () => _execDevices.Values.Select(Copy).ToList());
        // No executing device answers on a COM port or over GSM here.
        public Task<List<IPR_ExecutingDeviceBase>> SearchExecutingDevices(IPR_AuthID a, IPR_SearchExecutingDeviceParam p, CT c) => Do(a, () => new List<IPR_ExecutingDeviceBase>());
        // The client sends the connection parameters; the server adds the device data: a Laurent board with its 4 relays, a COM port by its location.
        public Task AddExecutingDevice(IPR_AuthID a, IPR_ExecutingDeviceBase d, CT c) => Add(a, _execDevices, d, x => new() { Type = EV_SERV_EXECUTING_DEVICE_LIST_CHANGED }, x =>
        {
            if (x.Network != null) { x.Network.Info ??= new() { Model = x.Network.Model.ToString() }; x.Options ??= new() { Rele = new() { ReleCount = 4 } }; }
            if (x.Comport != null) x.Comport.Info ??= new() { PortName = x.Comport.Param?.SystemLocation };
            x.Name ??= x.Network?.Param?.IpAddress ?? x.Comport?.Param?.SystemLocation;
        });
        public Task ChangeExecutingDevice(IPR_AuthID a, IPR_ExecutingDeviceBase d, CT c) => Change(a, _execDevices, d, "Исполнительное устройство", x => new() { Type = EV_SERV_EXECUTING_DEVICE_CHANGE, ExecutingDevice = x });
        public Task RemoveExecutingDevice(IPR_AuthID a, string id, CT c) => Remove(a, _execDevices, id, "Исполнительное устройство", new() { Type = EV_SERV_EXECUTING_DEVICE_LIST_CHANGED });

        public Task<List<IPR_ExecutingAction>> GetExecutingActionList(IPR_AuthID a, CT c) => Do(a, () => _actions.Values.Select(Copy).ToList());
        public Task AddExecutingAction(IPR_AuthID a, IPR_ExecutingAction x, CT c) => Add(a, _actions, x, y => new() { Type = EV_SERV_EXECUTING_ACTION_ADDED, Action = y });
        public Task ChangeExecutingAction(IPR_AuthID a, IPR_ExecutingAction x, CT c) => Change(a, _actions, x, "Действие", y => new() { Type = EV_SERV_EXECUTING_ACTION_CHANGED, Action = y });
        public Task RemoveExecutingAction(IPR_AuthID a, string id, CT c) => Remove(a, _actions, id, "Действие", new() { Type = EV_SERV_EXECUTING_ACTION_REMOVEED, Strparam = id });
        // Commands to devices are written to the journal; actions that need outside services are refused.
        public Task ExecuteAction(IPR_AuthID a, IPR_ExecutingAction x, CT c) => Do(a, () =>
        {
            switch (x?.Type)
            {
                case IPR_ExecutingActionType.GateOpen:
                    var g = x.GateOpenStruct;
                    Journal(ED_GATE_OPENED_REMOTELY, $"Открыт шлагбаум \"{x.Name}\": устройство {Find(_execDevices, g?.DeviceId, "Исполнительное устройство").Name}, реле {g.OpenRele}, {g.MsOpenDuration} мс, пользователь {_cur.Login}");
                    break;
                case IPR_ExecutingActionType.RELE_SWITCH:
                    var r = x.ReleSwitchStruct;
                    Journal(ED_RELE_SWICH, $"Переключены реле \"{x.Name}\": устройство {Find(_execDevices, r?.DeviceId, "Исполнительное устройство").Name}, {string.Join(", ", (r.StateList ?? new()).Select(s => $"{s.Number}: {s.State}"))}");
                    break;
                case IPR_ExecutingActionType.SET_CAM_PICTURE:
                    foreach (var id in (x.GetCamPicture?.Camid ?? "").Split(','))
                        Journal(IPR_SJET_ALARM, $"Снимок камеры {Find(_cams, id, "Камера").Param.Prop.Name} (\"{x.Name}\")");
                    break;
                default:
                    throw Err($"Стенд-сервер не выполняет действия типа {x?.Type}", Warning);
            }
        });

        public Task<List<IPR_ExecutingCondition>> GetExecutingConditionList(IPR_AuthID a, CT c) => Do(a, () => _conditions.Values.Select(Copy).ToList());
        public Task AddExecutingCondition(IPR_AuthID a, IPR_ExecutingCondition x, CT c) => Add(a, _conditions, x, y => new() { Type = EV_SERV_EXECUTING_CONDITON_ADDED, Condition = y });
        public Task ChangeExecutingCondition(IPR_AuthID a, IPR_ExecutingCondition x, CT c) => Change(a, _conditions, x, "Условие", y => new() { Type = EV_SERV_EXECUTING_CONDITON_CHANGED, Condition = y });
        public Task RemoveExecutingCondition(IPR_AuthID a, string id, CT c) => Remove(a, _conditions, id, "Условие", new() { Type = EV_SERV_EXECUTING_CONDITON_REMOVED, Strparam = id });

        public Task<List<IPR_ExecutingTrigger>> GetExecutingTriggerList(IPR_AuthID a, CT c) => Do(a, () => _triggers.Values.Select(Copy).ToList());
        public Task AddExecutingTrigger(IPR_AuthID a, IPR_ExecutingTrigger x, CT c) => Add(a, _triggers, x, y => new() { Type = EV_SERV_EXECUTING_TRIGGER_ADDED, Trigger = y });
        public Task ChangeExecutingTrigger(IPR_AuthID a, IPR_ExecutingTrigger x, CT c) => Change(a, _triggers, x, "Триггер", y => new() { Type = EV_SERV_EXECUTING_TRIGGER_CHANGED, Trigger = y });
        public Task RemoveExecutingTrigger(IPR_AuthID a, string id, CT c) => Remove(a, _triggers, id, "Триггер", new() { Type = EV_SERV_EXECUTING_TRIGGER_REMOVED, Strparam = id });

        public Task<List<IPR_ServerJournalEvent>> ServerJournalEventsList(IPR_AuthID a, IPR_ServerJournalSearchParams p, CT c) => Do(a, () => _journal
            .Where(e => (!Set(p.StartTime) || e.Time >= p.StartTime) && (!Set(p.FinishTime) || e.Time <= p.FinishTime) && (p.TypeList == null || p.TypeList.Count == 0 || p.TypeList.Contains(e.Type) || e.Type == IPR_SJET_ALARM))
            .Select(Copy).ToList());
        public Task<IPR_GetJournalCamPictureResult> GetJournalCamPicture(IPR_AuthID a, IPR_GetJournalCamPictureParam p, CT c) => Do(a, () =>
            _journal.Any(e => e.IdEvent == p?.IdEvent && e.Type == IPR_SJET_ALARM) ? new IPR_GetJournalCamPictureResult { Picture = Png } : throw Err($"У события {p?.IdEvent} нет снимка"));

        // Add (or change, for a known id), change (the fields set in x only) and remove for the lists kept by string id.
        Task Add<T>(IPR_AuthID a, Dictionary<string, T> d, T x, Func<T, IPR_ServerEvent> ev, Action<T> init = null, [CallerMemberName] string m = "") => Do(a, () =>
        {
            dynamic o = x ?? throw Err("Не заданы параметры", Warning);
            string id = string.IsNullOrEmpty((string)o.Id) ? NewId() : o.Id;
            if (d.TryGetValue(id, out var cur)) x = Merge(cur, x);
            else
            {
                o = x = Copy(x);
                o.Id = id;
                init?.Invoke(x);
                d[id] = x;
            }
            Sev(ev(Copy(x)));
        }, m);
        Task Change<T>(IPR_AuthID a, Dictionary<string, T> d, T x, string what, Func<T, IPR_ServerEvent> ev, [CallerMemberName] string m = "") => Do(a, () =>
            Sev(ev(Copy(Merge(Find(d, x == null ? null : (string)((dynamic)x).Id, what), x)))), m);
        Task Remove<T>(IPR_AuthID a, Dictionary<string, T> d, string id, string what, IPR_ServerEvent ev, Action check = null, [CallerMemberName] string m = "") => Do(a, () =>
        {
            Find(d, id, what);
            check?.Invoke();
            d.Remove(id);
            Sev(ev);
        }, m);

        static T Strip<T>(T x, Action<T> f) { x = Copy(x); f(x); return x; }
        static IPR_User NoPass(IPR_User u) => Strip(u, x => x.__isset.password = false);
    }
}
