// Stand-in for SQL Server (not the real server): a result of one statement and the TDS types of its columns.
namespace SqlServerStandIn;

public enum ColumnType { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar }

public sealed record Column(string Name, ColumnType Type);

/// <summary>Rows of a SELECT (Columns set), or only the count of rows a statement touched.</summary>
public sealed class ResultSet
{
    public List<Column> Columns { get; init; }
    public List<object[]> Rows { get; init; } = new();
    public long Count { get; init; }
    public bool HasCount { get; init; } = true;

    /// <summary>The TDS type of a column: from its declared SQL type, else from the values it holds.</summary>
    public static ColumnType TypeOf(string declared, IEnumerable<object> values)
    {
        string d = (declared ?? "").ToLowerInvariant();
        if (d.StartsWith("bigint")) return ColumnType.BigInt;
        if (d is "int" or "smallint" or "tinyint") return ColumnType.Int;
        if (d == "bit") return ColumnType.Bit;
        if (d is "float" or "double" or "real" && declared != "REAL") return ColumnType.Float;
        if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.StartsWith("money")) return ColumnType.Decimal;
        if (d.Contains("date")) return ColumnType.DateTime;
        if (d.Contains("char") || (d == "text" && declared != "TEXT")) return ColumnType.NVarChar;
        var present = values.Where(v => v is not DBNull && v != null).ToList();
        if (present.Count == 0) return declared == "INTEGER" ? ColumnType.Int : ColumnType.NVarChar;
        if (present.All(v => v is long)) return present.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
        if (present.All(v => v is long or double)) return ColumnType.Float;
        return ColumnType.NVarChar;
    }
}
