// Base of the tests against the stand-in server (stubs/Server): started on a free loopback port, signed in as admin the way ServerClientVM connects.
using System.Net;
using System.Net.Sockets;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Models;

// The WPF type of ServerClient.Color, which Linux lacks; the server list's XML holds it as an empty element.
namespace System.Windows.Media { public struct Color { } }

namespace Tests
{
    public abstract class StandInTests : IDisposable
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        protected readonly int Port;
        protected readonly ThriftServiceManager Manager;

        protected StandInTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Program.Serve(listener, _stop.Token);
            Manager = SignIn("admin", Hash("admin"));
        }

        // UserVM and IPR_UserVM send the SHA1 of what the user typed.
        protected static string Hash(string pass) => User.GetBase64SHA1Hash(pass);

        // ServerClientVM.AuthorizeConnect: Authenticate through Execute on the chief session.
        protected ThriftServiceManager SignIn(string login, string pass, string host = "127.0.0.1", int port = 0)
        {
            var m = new ThriftServiceManager();
            m.InitSessionParam(host, port == 0 ? Port : port);
            m.ChiefService.Execute(() => m.ChiefService.Authenticate(new IPR_AuthParam { Login = login, Password = pass, Clientversion = new IPR_VersionProtocolEx() }));
            return m;
        }

        protected void Run(Action<ThriftService> call) => Manager.ChiefService.Execute(() => call(Manager.ChiefService));
        protected T Get<T>(Func<ThriftService, T> call) { T r = default; Run(s => r = call(s)); return r; }
        // The Add/Change/Remove commands that open a session of their own.
        protected void OnNewSession(Action<ThriftService> call) { var s = Manager.CreateNewSession(); s.Execute(() => call(s)); }
        // ServerClientVM's event timer: InitOpen and ListEvents on the event session.
        protected List<IPR_EventResult> Events() { Manager.EventService.InitOpen(); return Manager.EventService.ListEvents(); }
        // ServerClientVM.AddDeviceOnServer: AddDevice on a session of its own, opened and closed around the call.
        protected string AddCamera(string url)
        {
            var s = Manager.CreateNewSession();
            try
            {
                s.InitOpen();
                return s.AddDevice(new IPR_AddDeviceParam { Protocol = IPR_ProtocolType.RTSP, Devconn = new IPR_DeviceConnect { Connectstr = url, Rtsp1 = url, Rtsp2 = "" } }).Id;
            }
            finally { s.Close(); }
        }

        protected IPR_ServerEvent ServerEvent(IPR_ServerEventType type) => Events().Last(e => e.Serverevent?.Type == type).Serverevent;

        public void Dispose()
        {
            Manager.CloseChiefAndEventService();
            _stop.Cancel();
        }
    }
}
