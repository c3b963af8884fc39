using System.Data.SqlClient;
using SqlServerStandIn;
using WELVAVEX.AccesoTablas;

namespace ActivosFijos.Tests;

/// <summary>
/// The SQL Server stand-in, started in-process on a free loopback port with db/schema.sql, shared by
/// every test; each test works in companies of its own.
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

    public void Dispose() => Server.Dispose();
}

[CollectionDefinition("hosts")]
public sealed class HostsCollection : ICollectionFixture<Hosts> { }
