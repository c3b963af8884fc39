// Stand-in for SQL Server (not the real server): how dates are kept in SQLite and the date functions it lacks.
using System.Globalization;

namespace SqlServerStandIn;

public static class Dates
{
    public const string Stored = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] Formats = { Stored, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };

    public static string Store(DateTime value) => value.ToString(Stored, CultureInfo.InvariantCulture);

    /// <summary>Reads a stored date whatever wrote it: a parameter, GETDATE(), CONVERT's style 112 text or a bulk row.</summary>
    public static DateTime? Read(object value)
    {
        if (value is null or DBNull) return null;
        string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        if (DateTime.TryParseExact(text, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date;
        return DateTime.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>CONVERT(VARCHAR(n), x[, style]): style 112 is yyyymmdd.</summary>
    public static string ConvertToText(object value, long? style)
    {
        if (value is null or DBNull) return null;
        if (style == 112) return Read(value)?.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>DATEADD(part, amount, x) for the parts the library writes.</summary>
    public static string Add(string part, long amount, object value)
    {
        DateTime? date = Read(value);
        if (date == null) return null;
        DateTime result = part.ToUpperInvariant() switch
        {
            "MONTH" or "MM" or "M" => date.Value.AddMonths((int)amount),
            "YEAR" or "YY" or "YYYY" => date.Value.AddYears((int)amount),
            "DAY" or "DD" or "D" => date.Value.AddDays(amount),
            _ => throw new InvalidOperationException("DATEADD part not served by the stand-in: " + part)
        };
        return Store(result);
    }
}
