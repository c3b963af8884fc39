// Stand-in for SQL Server (not the real server): listens on loopback, one SQLite connection a client session.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public sealed class StandInServer : IDisposable
{
    readonly TcpListener _listener;
    readonly SqlEngine.Database _database;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>The connection string a client of this stand-in passes to SqlClient.</summary>
    public string ConnectionString => "Server=127.0.0.1," + Port + ";Database=standin;User Id=sa;Password=standin;Pooling=true";

    /// <summary>A fresh database with the schema's batches (split on GO) run into it, served on the port (0: any free one).</summary>
    public StandInServer(int port, string schemaPath)
    {
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".db");
        _database = new SqlEngine.Database { Path = path };
        using (var engine = new SqlEngine(_database))
        {
            engine.Run("PRAGMA journal_mode = WAL", null);
            if (schemaPath != null)
                foreach (var batch in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(schemaPath), @"^\s*GO\s*$",
                    System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    engine.Execute(batch, new Dictionary<string, object>());
        }
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    void Accept()
    {
        while (true)
        {
            TcpClient client;
            try { client = _listener.AcceptTcpClient(); }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }
            client.NoDelay = true;
            new Thread(() =>
            {
                using (client)
                    new TdsSession(client.GetStream(), new SqlEngine(_database)).Run();
            }) { IsBackground = true }.Start();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        foreach (var suffix in new[] { "", "-wal", "-shm" })
            try { File.Delete(_database.Path + suffix); } catch (IOException) { }
    }
}
