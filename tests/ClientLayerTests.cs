// The client layer (ThriftService, ThriftServiceManager) against a Thrift server on 127.0.0.1 that answers from the test.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using Thrift.Transport.Server;
using Xunit;

namespace Tests
{
    public class ClientLayerTests : IDisposable
    {
        // Serves IPR_Service by method name: Answer(name, arguments) gives the result or throws.
        public class Handler : DispatchProxy
        {
            public Func<string, object[], object> Answer;
            protected override object Invoke(MethodInfo m, object[] a) => typeof(Handler).GetMethod(nameof(Run), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(m.ReturnType.IsGenericType ? m.ReturnType.GetGenericArguments()[0] : typeof(object))
                .Invoke(null, new object[] { (Func<object>)(() => Answer(m.Name, a)) });
            private static Task<T> Run<T>(Func<object> f) => Task.Run(() => (T)f());
        }

        private readonly TServerSocketTransport _server = new TServerSocketTransport(new TcpListener(IPAddress.Loopback, 0), new TConfiguration());
        private readonly List<TTransport> _accepted = new List<TTransport>();
        private readonly ThriftServiceManager _manager = new ThriftServiceManager();
        private Func<string, object[], object> _answer;

        public ClientLayerTests()
        {
            var handler = DispatchProxy.Create<IPR_Service.IAsync, Handler>();
            ((Handler)(object)handler).Answer = (n, a) => _answer(n, a);
            var processor = new IPR_Service.AsyncProcessor(handler);
            _server.Listen();
            Task.Run(async () =>
            {
                while (true)
                {
                    var t = await _server.AcceptAsync();
                    lock (_accepted) _accepted.Add(t);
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

        private int Accepted { get { lock (_accepted) return _accepted.Count; } }

        // Authenticate admin/admin gives "t1"; other calls answer with the authid they were sent.
        private object Answer(string name, object[] a)
        {
            if (name == "Authenticate")
                return ((IPR_AuthParam)a[0]).Login == "admin" && ((IPR_AuthParam)a[0]).Password == "admin" ? new IPR_AuthID { Str = "t1" }
                    : throw new IPR_Exception { Mymessage = "Неверный логин или пароль", Level = IPR_ExeptionLevel.Warning };
            var auth = ((IPR_AuthID)a[0])?.Str;
            switch (name)
            {
                case "GetServerInfo": return new IPR_ServerInfo { Name = "server of " + auth };
                case "Ping": return null;
                case "ListEvents": return new List<IPR_EventResult> { new IPR_EventResult { Type = IPR_EventType.EV_TYPE_SERVER, Serverevent = new IPR_ServerEvent { Strparam = auth } } };
                default: throw new IPR_Exception { Mymessage = "no " + name, Level = IPR_ExeptionLevel.Error };
            }
        }

        [Fact]
        public void SessionAuthenticatesAndLaterCallsCarryTheAuthentication()
        {
            _answer = Answer;
            var chief = _manager.ChiefService;
            IPR_ServerInfo info = null;
            chief.Execute(() => info = chief.GetServerInfo());
            Assert.Equal("server of ", info.Name);
            chief.Execute(() => chief.Authenticate(new IPR_AuthParam { Login = "admin", Password = "admin" }));
            chief.Execute(() => info = chief.GetServerInfo());
            Assert.Equal("server of t1", info.Name);
            Assert.Equal("t1", chief.SessionParam.AuthID.Str);
        }

        [Fact]
        public void DeclaredExceptionReachesTheCallerWithMessageAndLevel()
        {
            _answer = Answer;
            var chief = _manager.ChiefService;
            var ex = Assert.Throws<IPR_Exception>(() => chief.Execute(() => chief.Authenticate(new IPR_AuthParam { Login = "admin", Password = "x" })));
            Assert.Equal("Неверный логин или пароль", ex.Mymessage);
            Assert.Equal(IPR_ExeptionLevel.Warning, ex.Level);
            Assert.Equal("no GetParam", Assert.Throws<IPR_Exception>(() => chief.Execute(() => chief.GetParam("cam1"))).Mymessage);
        }

        [Fact]
        public void NewSessionIsItsOwnConnectionWithTheSameAuthentication()
        {
            _answer = Answer;
            var chief = _manager.ChiefService;
            chief.InitOpen();
            chief.Authenticate(new IPR_AuthParam { Login = "admin", Password = "admin" });
            var session = _manager.CreateNewSession();
            IPR_ServerInfo info = null;
            session.Execute(() => info = session.GetServerInfo());
            Assert.Equal("server of t1", info.Name);
            Assert.Equal(2, Accepted);
            chief.Ping();
            Assert.Equal(2, Accepted);
        }

        [Fact]
        public void EventConnectionPollsOnOneConnection()
        {
            _answer = Answer;
            _manager.ChiefService.Execute(() => _manager.ChiefService.Authenticate(new IPR_AuthParam { Login = "admin", Password = "admin" }));
            for (int i = 0; i < 3; i++)
            {
                _manager.EventService.InitOpen();
                var events = _manager.EventService.ListEvents();
                Assert.Equal(IPR_EventType.EV_TYPE_SERVER, events.Single().Type);
                Assert.Equal("t1", events.Single().Serverevent.Strparam);
            }
            Assert.Equal(2, Accepted);
        }

        [Fact]
        public void ExecuteOnABrokenConnectionClosesItAndTheNextExecuteReconnects()
        {
            _answer = Answer;
            var session = _manager.CreateNewSession();
            session.InitOpen();
            Assert.True(SpinWait.SpinUntil(() => Accepted == 1, 5000));
            lock (_accepted) _accepted[0].Close();
            var dropped = Record.Exception(() => session.Execute(() => session.Ping()));
            Assert.True(dropped is IOException || dropped is TTransportException, dropped?.ToString());
            session.InitOpen();
            Assert.True(SpinWait.SpinUntil(() => Accepted == 2, 5000));
            lock (_accepted) { _accepted[1].WriteAsync(new byte[8], default).Wait(); _accepted[1].FlushAsync(default).Wait(); }
            Assert.IsAssignableFrom<TException>(Record.Exception(() => session.Execute(() => session.Ping())));
            session.Execute(() => session.Ping());
            Assert.Equal(3, Accepted);
        }
    }
}
