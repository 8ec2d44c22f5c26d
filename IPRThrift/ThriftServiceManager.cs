// The sessions of one server: the chief session, the event session and new sessions, all sharing one SessionParam.
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace PrideTo.IPRecord.IPRThrift
{
    public class ThriftServiceManager
    {
        private readonly SessionParam _sessionParam = new SessionParam();

        public ThriftService ChiefService { get; }
        public ThriftService EventService { get; }

        public ThriftServiceManager()
        {
            ChiefService = new ThriftService(_sessionParam);
            EventService = new ThriftService(_sessionParam);
        }

        /// <summary>
        /// A separate connection to the same server with the same authentication.
        /// </summary>
        public ThriftService CreateNewSession() => new ThriftService(_sessionParam);

        /// <summary>
        /// Points every session at the address; open chief and event connections to another
        /// address are closed, so the next calls reach this one.
        /// </summary>
        public void InitSessionParam(string connectStr, int port)
        {
            if (connectStr != _sessionParam.ConnectStr || port != _sessionParam.Port)
                CloseChiefAndEventService();
            _sessionParam.ConnectStr = connectStr;
            _sessionParam.Port = port;
        }

        /// <summary>
        /// Resolves connectStr to its IPv4 address, host name and whether it is this machine, and
        /// points the sessions at that address. Unresolved, connectStr itself is used.
        /// </summary>
        public void InitSessionParamFindIP(string connectStr, int port, ref string ip, ref string host, ref bool isLocal)
        {
            ip = connectStr.Trim();
            try
            {
                IPHostEntry entry = Dns.GetHostEntry(ip);
                ip = GetIP(ref entry, ip);
                host = entry.HostName;
                IPAddress[] own = Dns.GetHostAddresses(Dns.GetHostName());
                isLocal = entry.AddressList.Any(a => IPAddress.IsLoopback(a) || own.Contains(a));
            }
            catch (SocketException)
            {
            }
            InitSessionParam(ip, port);
        }

        /// <summary>
        /// ip when it is an address, else the entry's first IPv4 address, else ip.
        /// </summary>
        public static string GetIP(ref IPHostEntry entry, string ip)
        {
            if (IPAddress.TryParse(ip, out _))
                return ip;
            return entry.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? ip;
        }

        public void CloseChiefAndEventService()
        {
            ChiefService.Close();
            EventService.Close();
        }
    }
}
