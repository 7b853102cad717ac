// Stand-in for Microsoft SQL Server, which can't be had here. It speaks TDS 7.4 on 127.0.0.1 as
// Mono's managed SqlClient sends it, and runs the project's T-SQL on SQLite: one SQLite file per
// database under --data, and master.db listing them. Usage: SqlServer --port 1433 --data ./data
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = 1433;
string data = "data";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--data") data = args[i + 1];
}
var engine = new Engine(Path.GetFullPath(data));
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port}, data in {Path.GetFullPath(data)}");
int spid = 50;
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    int id = Interlocked.Increment(ref spid);
    new Thread(() =>
    {
        using var session = new Session(client, engine, id);
        try { session.Run(); }
        catch (Exception ex) { Console.Error.WriteLine($"session {id}: {ex}"); }
        finally { client.Dispose(); }
    }) { IsBackground = true }.Start();
}
