// The client layer's connections (ThriftService, ThriftServiceManager) against the stand-in's handler behind an accept loop the test counts and breaks.
using System.Net;
using System.Net.Sockets;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.StandInServer;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using Thrift.Transport.Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own listener, accept loop and
    /// manager, torn down in Dispose.
    /// </summary>
    public class ClientLayerTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, which GetPort reads back for the
        /// manager.
        /// </summary>
        private readonly TServerSocketTransport _server = new TServerSocketTransport(new TcpListener(IPAddress.Loopback, 0), new TConfiguration());
        /// <summary>
        /// Server-side transports in the order accepted; locked because the accept loop adds to it
        /// while test threads read it.
        /// </summary>
        private readonly List<TTransport> _accepted = new List<TTransport>();
        private readonly ThriftServiceManager _manager = new ThriftServiceManager();

        public ClientLayerTests()
        {
            var processor = new IPR_Service.AsyncProcessor(new Handler());
            _server.Listen();
            Task.Run(async () =>
            {
                // The loop is not awaited and goes on accepting until the listener is closed in
                // Dispose.
                while (true)
                {
                    var t = await _server.AcceptAsync();
                    lock (_accepted) _accepted.Add(t);
                    // Each connection is served on its own task through the shared processor; the
                    // catch swallows the error a dropped connection raises, so other connections
                    // and the accept loop go on.
                    _ = Task.Run(async () => { var p = new TBinaryProtocol(t); try { while (await processor.ProcessAsync(p, p)) { } } catch (Exception) { } });
                }
            });
            _manager.InitSessionParam("127.0.0.1", _server.GetPort());
        }

        public void Dispose()
        {
            _manager.CloseChiefAndEventService();
            _server.Close();
        }

        /// <summary>
        /// Counting accepted connections is how the tests tell whether a call reused a connection
        /// or opened a new one.
        /// </summary>
        private int Accepted { get { lock (_accepted) return _accepted.Count; } }

        /// <summary>
        /// The password goes as the Base64 SHA1 hash of the password text, not the plain text.
        /// </summary>
        private static void SignIn(ThriftService s) => s.Authenticate(new IPR_AuthParam { Login = "admin", Password = User.GetBase64SHA1Hash("admin") });

        [Fact]
        public void NewSessionIsItsOwnConnectionWithTheSameAuthentication()
        {
            var chief = _manager.ChiefService;
            chief.InitOpen();
            SignIn(chief);
            var session = _manager.CreateNewSession();
            List<IPR_User> users = null;
            session.Execute(() => users = session.GetUserList());
            Assert.Equal("admin", users.Single().Login);
            // Two connections: the chief's and the new session's; the chief's Ping afterwards adds
            // none.
            Assert.Equal(2, Accepted);
            chief.Ping();
            Assert.Equal(2, Accepted);
        }

        [Fact]
        public void EventConnectionPollsOnOneConnection()
        {
            _manager.ChiefService.Execute(() => SignIn(_manager.ChiefService));
            for (int i = 0; i < 3; i++)
            {
                _manager.EventService.InitOpen();
                var events = _manager.EventService.ListEvents();
                // The first poll returns the users-online event and later polls return none, while
                // the count stays at two: the chief and the event connection.
                Assert.Equal(i == 0 ? IPR_ServerEventType.EV_SERV_USERS_ONLINE : null, events.SingleOrDefault()?.Serverevent.Type);
            }
            Assert.Equal(2, Accepted);
        }

        // A UI thread's context runs posted work only when the thread is free, never while it waits on a call.
        private sealed class BlockedUiContext : SynchronizationContext
        {
            /// <summary>
            /// Dropping posted work means any continuation posted to this context never runs;
            /// Execute must finish without it or the join below times out.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void ExecuteOnAUiThreadDoesNotWaitOnItsOwnContext()
        {
            var manager = new ThriftServiceManager(); // its own, so that a blocked call holds no lock the other tests wait on
            manager.InitSessionParam("127.0.0.1", _server.GetPort());
            var ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedUiContext());
                manager.ChiefService.Execute(() => SignIn(manager.ChiefService));
            }) { IsBackground = true };
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task ExecuteOnABrokenConnectionClosesItAndTheNextExecuteReconnects()
        {
            _manager.ChiefService.Execute(() => SignIn(_manager.ChiefService));
            var session = _manager.CreateNewSession();
            session.InitOpen();
            // SpinUntil waits for the accept loop to record the session's connection, index 1
            // after the chief's at 0.
            Assert.True(SpinWait.SpinUntil(() => Accepted == 2, 5000));
            lock (_accepted) _accepted[1].Close();
            var dropped = Record.Exception(() => session.Execute(() => session.Ping()));
            Assert.True(dropped is IOException || dropped is TTransportException, dropped?.ToString());
            session.InitOpen();
            Assert.True(SpinWait.SpinUntil(() => Accepted == 3, 5000));
            TTransport third;
            lock (_accepted) third = _accepted[2];
            // Eight unrequested zero bytes written from the server side make the next Execute fail
            // with a TException; the Execute after it succeeds on a fourth connection.
            await third.WriteAsync(new byte[8], default);
            await third.FlushAsync(default);
            Assert.IsAssignableFrom<TException>(Record.Exception(() => session.Execute(() => session.Ping())));
            session.Execute(() => session.Ping());
            Assert.Equal(4, Accepted);
        }
    }
}
