// Stand-in for SQL Server (not the real server): dotnet run --project stubs/SqlServer -- --port PORT --schema db/schema.sql
using SqlServerStandIn;

int port = 1433;
string schema = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--schema") schema = args[i + 1];
}
using var server = new StandInServer(port, schema);
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
Console.Out.Flush();
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
