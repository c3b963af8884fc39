// Stand-in for SQL Server (not the real server): runs the T-SQL of one session on its own SQLite connection.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class SqlEngine : IDisposable
{
    /// <summary>Procedures made by CREATE PROCEDURE, kept by name for every session of the database.</summary>
    public sealed class Database
    {
        public string Path { get; init; }
        public ConcurrentDictionary<string, List<Token>> Procedures { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    readonly Database _database;
    readonly SqliteConnection _db;
    bool _fmtOnly;

    public bool InTransaction { get; private set; }

    /// <summary>Target of the last INSERT BULK, filled by the BULK LOAD message that follows it.</summary>
    public string BulkTable { get; private set; }

    public SqlEngine(Database database)
    {
        _database = database;
        _db = new SqliteConnection("Data Source=" + database.Path + ";Pooling=False");
        _db.Open();
        _db.DefaultTimeout = 60;
        Run("PRAGMA busy_timeout = 60000", null);
        _db.CreateFunction("GETDATE", () => Dates.Store(DateTime.Now));
        _db.CreateFunction<object, string>("TDS_CONVERT", v => Dates.ConvertToText(v, null));
        _db.CreateFunction<object, long?, string>("TDS_CONVERT", (v, style) => Dates.ConvertToText(v, style));
        _db.CreateFunction<string, long, object, string>("DATEADD", Dates.Add);
    }

    public void Dispose() => _db.Dispose();

    public void Begin() { Run("BEGIN IMMEDIATE", null); InTransaction = true; }

    public void Commit() { if (InTransaction) Run("COMMIT", null); InTransaction = false; }

    public void Rollback() { if (InTransaction) Run("ROLLBACK", null); InTransaction = false; }

    /// <summary>Runs a batch or a procedure body; one result a statement.</summary>
    public List<ResultSet> Execute(string sql, IDictionary<string, object> parameters)
    {
        var results = new List<ResultSet>();
        // SQL Server keeps SET FMTONLY ON for the session until a SET FMTONLY OFF; here the
        // finally clears it when each batch ends, even one that left it on.
        try { Execute(Token.Split(sql), parameters, results); }
        finally { _fmtOnly = false; }
        return results;
    }

    public List<ResultSet> ExecuteProcedure(string name, IDictionary<string, object> parameters)
    {
        // Only the last part of the name is looked up, so a schema prefix is ignored here; SQL
        // Server resolves the procedure within the named schema.
        if (!_database.Procedures.TryGetValue(name.Split('.').Last().Trim('[', ']'), out var body))
            throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
        var results = new List<ResultSet>();
        Execute(body, parameters, results);
        return results;
    }

    void Execute(List<Token> tokens, IDictionary<string, object> parameters, List<ResultSet> results)
    {
        foreach (var s in SqlRewriter.Statements(tokens))
            Statement(s, parameters, results);
    }

    void Statement(List<Token> s, IDictionary<string, object> p, List<ResultSet> results)
    {
        // @@trancount becomes only 1 or 0 here, whereas SQL Server counts each nested BEGIN
        // TRANSACTION, so its value can exceed 1.
        int tran = InTransaction ? 1 : 0;
        SqlRewriter.OneValuePerColumn(s);
        int next = s.FindIndex(1, x => x.Is("FMTONLY"));
        if (next > 1 && s[next - 1].Is("SET"))
        {
            Statement(s.GetRange(0, next - 1), p, results);
            Statement(s.GetRange(next - 1, s.Count - next + 1), p, results);
            return;
        }
        if (s[0].Is("CREATE") && (s[1].Is("PROCEDURE") || s[1].Is("PROC")))
        {
            // The parameter list between the name and AS is dropped, so the body later sees
            // whatever parameters the caller sent. No defaults are applied and no names are
            // checked, both of which SQL Server does.
            int body = s.FindIndex(x => x.Is("AS")) + 1;
            // A second CREATE PROCEDURE with the same name replaces the first here; SQL Server
            // refuses it while the procedure exists.
            _database.Procedures[s[2].Name] = Block(s.GetRange(body, s.Count - body));
        }
        else if (s[0].Is("CREATE") && s[1].Is("TABLE"))
            results.Add(Run(SqlRewriter.CreateTable(s), p));
        else if (s[0].Is("IF"))
        {
            // Only IF [NOT] EXISTS (subquery) is read, with no ELSE branch; SQL Server takes any
            // search condition and an ELSE.
            bool not = s[1].Is("NOT");
            int open = not ? 3 : 2, close = SqlRewriter.Close(s, open);
            var test = Run("SELECT EXISTS " + SqlRewriter.Rewrite(s.GetRange(open, close - open + 1), tran), p);
            if ((Convert.ToInt64(test.Rows[0][0]) != 0) != not)
                Execute(Block(s.GetRange(close + 1, s.Count - close - 1)), p, results);
        }
        else if (s[0].Is("BEGIN"))
            Execute(Block(s), p, results);
        else if (s[0].Is("SET") && s[1].Is("FMTONLY"))
        {
            // SqlBulkCopy sends SET FMTONLY ON select * from [t] SET FMTONLY OFF with no semicolons.
            _fmtOnly = s[2].Is("ON");
            if (s.Count > 3) Statement(s.GetRange(3, s.Count - 3), p, results);
        }
        else if (s[0].Is("SET"))
            return;
        else if (s[0].Is("EXEC") || s[0].Is("EXECUTE"))
        {
            string name = string.Concat(s.Skip(1).TakeWhile(x => x.Kind != TokenKind.String && x.Kind != TokenKind.Variable).Select(x => x.Text));
            if (name.EndsWith("sp_tablecollations_100", StringComparison.OrdinalIgnoreCase))
                results.Add(Collations(s.Last().Text));
            else
                results.AddRange(ExecuteProcedure(name, p));
        }
        else if (s[0].Is("INSERT") && s[1].Is("BULK"))
        {
            BulkTable = s[2].Name;
            results.Add(new ResultSet { HasCount = false });
        }
        else if (s[0].Is("UPDATE") && SqlRewriter.Find(s, 0, x => x.Is("FROM")) > 0)
            results.Add(UpdateFrom(s, p, tran));
        else if (s[0].Is("DELETE") && SqlRewriter.Find(s, s[1].Is("FROM") ? 2 : 1, x => x.Is("FROM")) > 0)
            results.Add(DeleteFrom(s, p, tran));
        else
            results.Add(Run(SqlRewriter.Rewrite(s, tran), p));
    }

    /// <summary>The statements inside BEGIN … END, or the tokens as they are.</summary>
    static List<Token> Block(List<Token> t) =>
        t.Count >= 2 && t[0].Is("BEGIN") && t[^1].Is("END") ? t.GetRange(1, t.Count - 2) : t;

    /// <summary>
    /// UPDATE t SET … FROM … WHERE … as SQL Server means it: the rows changed are those of t's reference
    /// in the FROM list (by its alias if it has one), each once, with the values of its first match.
    /// </summary>
    ResultSet UpdateFrom(List<Token> s, IDictionary<string, object> p, int tran)
    {
        int set = SqlRewriter.Find(s, 0, x => x.Is("SET"));
        int from = SqlRewriter.Find(s, set, x => x.Is("FROM"));
        var assignments = SqlRewriter.Commas(s.GetRange(set + 1, from - set - 1));
        var select = new List<Token>();
        foreach (var a in assignments)
        {
            select.Add(new Token(TokenKind.Symbol, ","));
            select.AddRange(a.Skip(a.FindIndex(x => x.Text == "=") + 1));
        }
        var rows = Matches(s[1].Name, s, from, select, p, tran);
        string update = "UPDATE [" + s[1].Name + "] SET " + string.Join(", ", assignments.Select((a, i) => "[" + a[a.FindIndex(x => x.Text == "=") - 1].Name + "] = @__v" + i)) + " WHERE rowid = @__id";
        return Apply(rows, update, "@__v");
    }

    /// <summary>DELETE FROM t FROM … WHERE …: the rows of t's reference in the FROM list that match.</summary>
    ResultSet DeleteFrom(List<Token> s, IDictionary<string, object> p, int tran)
    {
        int target = s[1].Is("FROM") ? 2 : 1;
        int from = SqlRewriter.Find(s, target, x => x.Is("FROM"));
        var rows = Matches(s[target].Name, s, from, new List<Token>(), p, tran);
        return Apply(rows, "DELETE FROM [" + s[target].Name + "] WHERE rowid = @__id", "@__v");
    }

    /// <summary>SELECT ref.rowid, extra… FROM … WHERE … for the target's reference in the FROM list.</summary>
    List<object[]> Matches(string target, List<Token> s, int from, List<Token> extra, IDictionary<string, object> p, int tran)
    {
        var fromList = s.GetRange(from + 1, s.Count - from - 1);
        string reference = null;
        for (int i = 0; i < fromList.Count && reference == null; i++)
        {
            bool starts = i == 0 || fromList[i - 1].Text == "," || fromList[i - 1].Is("JOIN");
            if (!starts || !string.Equals(fromList[i].Name, target, StringComparison.OrdinalIgnoreCase)) continue;
            int a = i + 1 < fromList.Count && fromList[i + 1].Is("AS") ? i + 2 : i + 1;
            bool alias = a < fromList.Count && fromList[a].Kind is TokenKind.Word or TokenKind.Quoted
                && !new[] { "LEFT", "RIGHT", "INNER", "FULL", "CROSS", "JOIN", "ON", "WHERE", "WITH" }.Any(k => fromList[a].Is(k));
            reference = alias ? fromList[a].Name : target;
        }
        if (reference == null)
        {
            reference = target;
            fromList.InsertRange(0, new[] { new Token(TokenKind.Quoted, "[" + target + "]"), new Token(TokenKind.Symbol, ",") });
        }
        var select = Token.Split("SELECT [" + reference + "].rowid");
        select.AddRange(extra);
        select.Add(new Token(TokenKind.Word, "FROM"));
        select.AddRange(fromList);
        var seen = new HashSet<long>();
        return Run(SqlRewriter.Rewrite(select, tran), p).Rows
            .Where(r => r[0] is long id && seen.Add(id)).ToList();
    }

    /// <summary>Runs the statement once a row, in one savepoint: row[0] as @__id, the other values as prefix0, prefix1, ….</summary>
    ResultSet Apply(List<object[]> rows, string sql, string prefix)
    {
        Run("SAVEPOINT tds_from", null);
        try
        {
            foreach (var row in rows)
            {
                var values = new Dictionary<string, object> { ["@__id"] = row[0] };
                for (int i = 1; i < row.Length; i++) values[prefix + (i - 1)] = row[i];
                Run(sql, values);
            }
            Run("RELEASE tds_from", null);
        }
        catch
        {
            Run("ROLLBACK TO tds_from", null);
            Run("RELEASE tds_from", null);
            throw;
        }
        return new ResultSet { Count = rows.Count };
    }

    /// <summary>What sp_tablecollations_100 answers SqlBulkCopy: a row a column, no collation named.</summary>
    ResultSet Collations(string table)
    {
        string name = table.Split('.').Last().Trim('[', ']');
        var info = Run("SELECT cid + 1, name, NULL, NULL FROM pragma_table_info(@t)", new Dictionary<string, object> { ["@t"] = name });
        return new ResultSet
        {
            Columns = new() { new("colid", ColumnType.Int), new("name", ColumnType.NVarChar), new("tds_collation_100", ColumnType.NVarChar), new("collation_100", ColumnType.NVarChar) },
            Rows = info.Rows,
            Count = info.Rows.Count
        };
    }

    /// <summary>Rows of a BULK LOAD into the table of the last INSERT BULK.</summary>
    public long BulkInsert(List<string> columns, List<object[]> rows)
    {
        string sql = "INSERT INTO [" + BulkTable + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES ("
            + string.Join(", ", columns.Select((c, i) => "@b" + i)) + ")";
        Apply(rows.Select(r => new object[] { 0L }.Concat(r).ToArray()).ToList(), sql, "@b");
        return rows.Count;
    }

    /// <summary>Runs one SQLite statement: its rows and column types, or the count of rows it touched.</summary>
    public ResultSet Run(string sql, IDictionary<string, object> parameters)
    {
        using var command = _db.CreateCommand();
        command.CommandText = sql;
        if (parameters != null)
            foreach (var (name, value) in parameters)
                if (sql.Contains(name, StringComparison.OrdinalIgnoreCase))
                    command.Parameters.AddWithValue(name, Sqlite(value));
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
            return new ResultSet { Count = reader.RecordsAffected };
        var declared = new string[reader.FieldCount];
        var rows = new List<object[]>();
        bool first = true;
        while (true)
        {
            bool more = reader.Read();
            if (first)
                for (int i = 0; i < declared.Length; i++)
                    try { declared[i] = reader.GetDataTypeName(i); } catch (InvalidOperationException) { }
            first = false;
            if (!more) break;
            // Under FMTONLY, SQL Server processes no rows and changes no data; here the statement
            // still runs on SQLite, and only the rows it returns are dropped.
            if (_fmtOnly) continue;
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        var columns = Enumerable.Range(0, reader.FieldCount)
            .Select(i => new Column(reader.GetName(i), ResultSet.TypeOf(declared[i], rows.Select(r => r[i])))).ToList();
        return new ResultSet { Columns = columns, Rows = rows, Count = rows.Count };
    }

    /// <summary>A client's value as SQLite keeps it: whole numbers, reals, text, dates as text.</summary>
    static object Sqlite(object value) => value switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        DateTime d => Dates.Store(d),
        decimal m => (double)m,
        int or short or byte or long => Convert.ToInt64(value, CultureInfo.InvariantCulture),
        float f => (double)f,
        _ => value
    };
}
