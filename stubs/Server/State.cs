// The stand-in server's memory: its data, sessions with their event queues, journal, log and helpers.
using System.Runtime.CompilerServices;
using System.Text;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Thrift.Protocol;

namespace PrideTo.IPRecord.StandInServer
{
    public partial class Handler
    {
        class Session { public string Login; public List<IPR_EventResult> Events = new(); public List<(string Name, byte[] Data)> Export; }
        class Cam { public IPR_DeviceInfo Info; public IPR_DeviceParam Param; public IPR_CamState State = new() { IsRecord = false, IsMotionDetection = false, IsSchedule = false }; public List<IPR_ArchiveRecord> Records = new(); }

        readonly object _lock = new();
        readonly Dictionary<string, Session> _sessions = new();
        Session _cur;
        readonly string _id = Guid.NewGuid().ToString();
        string _name = Environment.MachineName;
        IPR_LogLevel _logLevel = IPR_LogLevel.IPR_LL_INFO;
        readonly List<(long Time, string Text)> _log = new();
        IPR_PlateDetectorOptions _pdo = new() { Mode = 0, IsSaveNotautenticPicture = false, IsUseDefaultAccessType = false, DefaultAccessTypeID = "", PicturePath = new() { Disk = Drives().FirstOrDefault()?.Disk ?? "", Path = "plates" }, RangeElements = new() };
        IPR_StoringPeriod _storing = new() { PlateDays = 90, EventDays = 90 };
        IPR_HTTPApiServerOptions _http = new() { IsLaunch = false, Port = 8080 };
        IPR_ApiCheckPlateOptions _apiCheck = new() { IsCheck = false, Address = "" };
        IPR_SMTPClientOptions _smtp = new() { Host = "", Port = 25, User = "", Password = "", Sender = "" };
        IPR_WebmoikaIntegrationOptions _webmoika = new() { IsEnabled = false, Clientid = "", Officeid = "", Url = "" };
        IPR_MoyamoikaIntegrationOptions _moyamoika = new() { IsEnabled = false, User = "", Password = "", Url = "" };
        readonly Dictionary<string, IPR_UserGroup> _groups = new();
        readonly Dictionary<string, IPR_User> _users = new();
        readonly Dictionary<string, Cam> _cams = new();
        readonly Dictionary<string, IPR_Schedule> _schedules = new();
        readonly Dictionary<string, IPR_GroupStorage> _groupStorages = new();
        readonly List<IPR_PlateItem> _plates = new();
        readonly Dictionary<int, IPR_AccessNumber> _accessNumbers = new();
        readonly Dictionary<string, IPR_AccessType> _accessTypes = new();
        readonly Dictionary<string, IPR_ExecutingDeviceBase> _execDevices = new();
        readonly Dictionary<string, IPR_ExecutingAction> _actions = new();
        readonly Dictionary<string, IPR_ExecutingCondition> _conditions = new();
        readonly Dictionary<string, IPR_ExecutingTrigger> _triggers = new();
        readonly List<IPR_ServerJournalEvent> _journal = new();
        int _nextNumId = 1;
        long _lastEventId;
        // A 16x16 black greyscale PNG.
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAAAAAA6mKC9AAAADUlEQVR42mNgGAXIAAABEAABf80DtQAAAABJRU5ErkJggg==");

        public Handler()
        {
            var admins = new IPR_UserGroup { Id = "43b73404-753e-4454-b25a-384eceb9fb13", Name = "Администраторы", Privilege = new HashSet<IPR_PrivilegeRights>(Enum.GetValues<IPR_PrivilegeRights>()) };
            _groups[admins.Id] = admins;
            _users["admin"] = new IPR_User { Login = "admin", Password = Hash("admin"), Usergroupid = admins.Id };
            var archive = new IPR_GroupStorage { Id = NewId(), Name = "Архив", Storagelist = new() };
            _groupStorages[archive.Id] = archive;
            var always = new IPR_Schedule { Id = NewId(), Name = "Постоянная запись", Week = Enumerable.Range(0, 7).Select(_ => Enumerable.Repeat(IPR_RecordState.IPR_RECORD_STATE_ALWAYS, 24).ToList()).ToList() };
            _schedules[always.Id] = always;
        }

        static string NewId() => Guid.NewGuid().ToString();
        static string Hash(string s) => Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(s)));
        static T Copy<T>(T x) => x == null ? x : (T)((dynamic)x).DeepCopy();
        static IPR_Exception Err(string message, IPR_ExeptionLevel level = IPR_ExeptionLevel.Error) => new() { Mymessage = message, Level = level };
        static T Find<TK, T>(Dictionary<TK, T> d, TK id, string what) => id != null && d.TryGetValue(id, out var x) ? x : throw Err($"{what} {id} не найдено на сервере");
        static bool Set(long v) => v != 0;

        /// <summary>Copies the fields src has set into dst; nested structs set on both sides are merged the same way.</summary>
        static T Merge<T>(T dst, T src)
        {
            var isset = src?.GetType().GetField("__isset")?.GetValue(src);
            if (isset == null) return dst;
            foreach (var f in isset.GetType().GetFields().Where(f => (bool)f.GetValue(isset)))
            {
                var p = src.GetType().GetProperty(char.ToUpper(f.Name[0]) + f.Name[1..]);
                if (p == null) continue;
                object v = p.GetValue(src), d = p.GetValue(dst);
                p.SetValue(dst, v is TBase && d != null ? Merge(d, v) : v);
            }
            return dst;
        }

        Task<T> Do<T>(IPR_AuthID a, Func<T> f, bool open = false, [CallerMemberName] string m = "")
        {
            lock (_lock)
            {
                _cur = a?.Str != null && _sessions.TryGetValue(a.Str, out var s) ? s : open ? null : throw Err("Сеанс не авторизован на сервере");
                bool read = m.StartsWith("Get") || m.StartsWith("List") || m is "Ping" or "StatusDevice" or "ServerJournalEventsList" or "ArchiveSearch";
                try
                {
                    var r = f();
                    Log(read ? IPR_LogLevel.IPR_LL_TRACE : IPR_LogLevel.IPR_LL_INFO, $"{_cur?.Login}: {m}");
                    return Task.FromResult(r);
                }
                catch (IPR_Exception ex)
                {
                    Log(IPR_LogLevel.IPR_LL_WARN, $"{_cur?.Login}: {m}: {ex.Mymessage}");
                    throw;
                }
            }
        }

        Task Do(IPR_AuthID a, Action f, [CallerMemberName] string m = "") => Do(a, () => { f(); return 0; }, false, m);

        void Log(IPR_LogLevel level, string text)
        {
            if (level < _logLevel) return;
            _log.Add((DateTime.Now.Ticks, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {text}"));
            Console.WriteLine(_log[^1].Text);
        }

        IPR_ServerJournalEvent Journal(IPR_ServerJournalEventType type, string message, IPR_LogLevel level = IPR_LogLevel.IPR_LL_INFO)
        {
            if (_storing.EventDays > 0) _journal.RemoveAll(x => x.Time < DateTime.Now.AddDays(-_storing.EventDays).Ticks);
            var e = new IPR_ServerJournalEvent { IdEvent = ++_lastEventId, ParentIdEvent = 0, Time = DateTime.Now.Ticks, Type = type, LogLevel = level, Message = message };
            _journal.Add(e);
            return e;
        }

        void Push(IPR_EventResult e) { foreach (var s in _sessions.Values) s.Events.Add(e); }
        void Sev(IPR_ServerEvent e) => Push(new() { Type = IPR_EventType.EV_TYPE_SERVER, Serverevent = e });
        void DevEv(IPR_DeviceEvent e) => Push(new() { Type = IPR_EventType.EV_TYPE_DEVICE, Deviceevent = e });
        void MsEv(MS_ServerEvent e) => Push(new() { Type = IPR_EventType.EV_TYPE_MEDIASERVER, Msevent = e });

        /// <summary>Cameras with plate detection on, and cameras that plates were recognised on.</summary>
        List<IPR_PlateCam> PlateCams() => _cams.Values.Where(c => c.Param.Platedetect.IsEnable).Select(c => c.Info.Id)
            .Concat(_plates.Select(p => p.Camid)).Distinct()
            .Select(id => _cams.TryGetValue(id, out var c) ? new IPR_PlateCam { Camid = id, Name = c.Param.Prop.Name, BoxNumber = c.Param.Platedetect.BoxNumber } : new IPR_PlateCam { Camid = id, Name = _plates.First(p => p.Camid == id).CamName, BoxNumber = 0 }).ToList();

        /// <summary>Reports the plate camera list as changed when it differs from before.</summary>
        void PlateCamsChanged(string before)
        {
            if (string.Join(";", PlateCams()) != before) MsEv(new() { Type = MS_ServerEventType.EV_MS_PLATE_CAM_ADDED });
        }

        static List<IPR_Drive> Drives() => DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed && d.TotalSize > 0)
            .Select(d => new IPR_Drive { Disk = d.Name, Uri = new Uri(d.Name).AbsoluteUri, Freespace = d.AvailableFreeSpace, Totalspace = d.TotalSize }).ToList();

        static void FillSpace(IPR_Storage s)
        {
            s.Freespace = Drives().FirstOrDefault(d => d.Disk == s.Disk)?.Freespace ?? 0;
            s.Usedspace = 0;
            s.Isactive = s.Isenabled && s.Freespace > 0;
        }
    }
}
