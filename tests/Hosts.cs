using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;
using WELVAVEX.AccesoTablas;

namespace ActivosFijos.Tests;

/// <summary>
/// The SQL Server stand-in, started in-process on a free loopback port with db/schema.sql, and
/// Azurite (node_modules, installed by npm) on another, shared by every test; each test works in
/// companies and containers of its own.
/// </summary>
public sealed class Hosts : IDisposable
{
    static int _empresa = 100;
    public StandInServer Server { get; }

    public Hosts()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "db", "schema.sql"))) dir = Path.GetDirectoryName(dir);
        Root = dir;
        Server = new StandInServer(0, Path.Combine(dir, "db", "schema.sql"));
        int port = FreePort();
        _azurite = Process.Start(new ProcessStartInfo(Path.Combine(dir, "node_modules", ".bin", "azurite-blob"),
            "--blobHost 127.0.0.1 --blobPort " + port + " --skipApiVersionCheck --silent --location " + _blobs)
            { RedirectStandardOutput = true, RedirectStandardError = true });
        _azurite.OutputDataReceived += (_, _) => { };
        _azurite.ErrorDataReceived += (_, _) => { };
        _azurite.BeginOutputReadLine();
        _azurite.BeginErrorReadLine();
        BlobConnectionString = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:" + port + "/devstoreaccount1;";
        for (var until = DateTime.Now.AddSeconds(60); ; Thread.Sleep(200))
        {
            try { using var probe = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (DateTime.Now < until && !_azurite.HasExited) { }
        }
    }

    readonly Process _azurite;
    readonly string _blobs = Directory.CreateTempSubdirectory("azurite-").FullName;

    /// <summary>Azurite's development account on its loopback port.</summary>
    public string BlobConnectionString { get; }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public string Root { get; }

    public Acceso_Generico Conexion() => new Acceso_Generico(Server.ConnectionString);

    /// <summary>A company number no other test uses.</summary>
    public static int NuevaEmpresa() => Interlocked.Increment(ref _empresa);

    /// <summary>Seeds a row the library has no call for: INSERT INTO table (columns) VALUES (@v0, …).</summary>
    public void Insertar(string table, string columns, params object[] values)
    {
        using var cn = new SqlConnection(Server.ConnectionString);
        cn.Open();
        using var cmd = new SqlCommand("INSERT INTO " + table + " (" + columns + ") VALUES (" + string.Join(", ", values.Select((v, i) => "@v" + i)) + ")", cn);
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@v" + i, values[i] ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    /// <summary>The first value of a query the library has no call for, its values as @v0, @v1, ….</summary>
    public object Valor(string sql, params object[] values)
    {
        using var cn = new SqlConnection(Server.ConnectionString);
        cn.Open();
        using var cmd = new SqlCommand(sql, cn);
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@v" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    public void Dispose()
    {
        Server.Dispose();
        _azurite.Kill(true);
        _azurite.WaitForExit();
        Directory.Delete(_blobs, true);
    }
}

[CollectionDefinition("hosts")]
public sealed class HostsCollection : ICollectionFixture<Hosts> { }
