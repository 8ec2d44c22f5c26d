// Stand-in for the real IPRecord server: serves IPR_Service over TBinaryProtocol on 127.0.0.1:<port> (default 9460) from memory.
using System.Net;
using System.Net.Sockets;
using PrideTo.IPRecord.IPRThrift.IPRecordService;
using PrideTo.IPRecord.StandInServer;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Thrift.Transport.Server;

int port = args.Length > 0 ? int.Parse(args[0]) : 9460;
Console.WriteLine($"IPRecord stand-in server on 127.0.0.1:{port}");
await Serve(new TcpListener(IPAddress.Loopback, port), CancellationToken.None);

public partial class Program
{
    public static Task Serve(TcpListener listener, CancellationToken stop) => new TThreadPoolAsyncServer(new IPR_Service.AsyncProcessor(new Handler()),
        new TServerSocketTransport(listener, new TConfiguration(), 0), new TTransportFactory(), new TBinaryProtocol.Factory()).ServeAsync(stop);
}
