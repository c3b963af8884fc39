// Stand-in for SQL Server (not the real server): rewrites the T-SQL that SQLite does not take, outside string literals.
namespace SqlServerStandIn;

public static class SqlRewriter
{
    static readonly HashSet<string> CharTypes = new(StringComparer.OrdinalIgnoreCase) { "char", "varchar", "nchar", "nvarchar", "text", "ntext" };

    /// <summary>Index of the token that closes the parenthesis opened at <paramref name="open"/>.</summary>
    public static int Close(List<Token> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Text == "(" && t[i].Kind == TokenKind.Symbol) depth++;
            else if (t[i].Text == ")" && t[i].Kind == TokenKind.Symbol && --depth == 0) return i;
        }
        throw new InvalidOperationException("Incorrect syntax: unclosed parenthesis");
    }

    /// <summary>First index from <paramref name="from"/> on, outside parentheses, where the test holds; -1 if none.</summary>
    public static int Find(List<Token> t, int from, Func<Token, bool> test)
    {
        int depth = 0;
        for (int i = from; i < t.Count; i++)
        {
            if (t[i].Kind == TokenKind.Symbol && t[i].Text == "(") depth++;
            else if (t[i].Kind == TokenKind.Symbol && t[i].Text == ")") depth--;
            else if (depth == 0 && test(t[i])) return i;
        }
        return -1;
    }

    /// <summary>Splits on commas outside parentheses.</summary>
    public static List<List<Token>> Commas(List<Token> t)
    {
        var parts = new List<List<Token>>();
        int start = 0;
        while (true)
        {
            int comma = Find(t, start, x => x.Kind == TokenKind.Symbol && x.Text == ",");
            parts.Add(t.GetRange(start, (comma < 0 ? t.Count : comma) - start));
            if (comma < 0) return parts;
            start = comma + 1;
        }
    }

    /// <summary>Splits a batch on semicolons outside parentheses and BEGIN … END blocks.</summary>
    public static List<List<Token>> Statements(List<Token> t)
    {
        var list = new List<List<Token>>();
        var current = new List<Token>();
        int depth = 0, block = 0;
        foreach (var token in t)
        {
            if (token.Kind == TokenKind.Symbol && token.Text == "(") depth++;
            if (token.Kind == TokenKind.Symbol && token.Text == ")") depth--;
            if (token.Is("BEGIN")) block++;
            if (token.Is("END")) block--;
            // SQL Server needs no semicolon between statements; here, tokens not split by one run
            // as a single statement, apart from the SET FMTONLY case that SqlEngine handles.
            if (depth == 0 && block == 0 && token.Kind == TokenKind.Symbol && token.Text == ";")
            {
                if (current.Count > 0) list.Add(current);
                current = new List<Token>();
                continue;
            }
            current.Add(token);
        }
        if (current.Count > 0) list.Add(current);
        return list;
    }

    /// <summary>SQLite text of a statement: TOP n, WITH (NOLOCK), CONVERT, DATEADD, sys.objects, SCOPE_IDENTITY and @@trancount rewritten.</summary>
    public static string Rewrite(List<Token> source, int tranCount)
    {
        var t = new List<Token>(source);
        string limit = null;
        for (int i = 0; i < t.Count; i++)
        {
            // WITH (NOLOCK) is dropped, so reads take SQLite's usual isolation; under that hint,
            // SQL Server reads uncommitted data.
            if (t[i].Is("WITH") && i + 3 < t.Count && t[i + 1].Text == "(" && t[i + 2].Is("NOLOCK") && t[i + 3].Text == ")")
                t.RemoveRange(i--, 4);
            else if (i == 1 && t[0].Is("SELECT") && t[i].Is("TOP"))
            {
                limit = t[i + 1].Text;
                t.RemoveRange(i--, 2);
            }
            else if (t[i].Is("CONVERT") && i + 3 < t.Count && t[i + 1].Text == "(" && CharTypes.Contains(t[i + 2].Text))
            {
                // The target type and its length are removed, so CONVERT(VARCHAR(8), …) is not cut
                // to 8 characters here as SQL Server would cut it.
                int comma = i + 3;
                if (t[comma].Text == "(") comma = Close(t, comma) + 1;
                t.RemoveRange(i + 2, comma - i - 1);
                t[i] = new Token(TokenKind.Word, "TDS_CONVERT");
            }
            else if (t[i].Is("DATEADD") && i + 2 < t.Count && t[i + 1].Text == "(" && t[i + 2].Kind == TokenKind.Word)
                t[i + 2] = new Token(TokenKind.String, t[i + 2].Text);
            else if (t[i].Is("sys") && i + 2 < t.Count && t[i + 1].Text == "." && t[i + 2].Is("objects"))
            {
                // Only tables are listed, with a single Name column; SQL Server's sys.objects also
                // holds procedures, views and constraints, with many more columns.
                t.RemoveRange(i, 3);
                t.InsertRange(i, Token.Split("(SELECT name AS Name FROM sqlite_master WHERE type = 'table')"));
            }
            else if (t[i].Is("SCOPE_IDENTITY"))
                t[i] = new Token(TokenKind.Word, "last_insert_rowid");
            else if (t[i].Kind == TokenKind.Variable && t[i].Text.Equals("@@trancount", StringComparison.OrdinalIgnoreCase))
                t[i] = new Token(TokenKind.Number, tranCount.ToString());
        }
        string sql = Token.Join(t);
        return limit == null ? sql : sql + " LIMIT " + limit;
    }

    /// <summary>Refuses, as SQL Server does, an INSERT column list or an UPDATE SET that names a column twice.</summary>
    public static void OneValuePerColumn(List<Token> s)
    {
        IEnumerable<string> names = null;
        if (s[0].Is("INSERT") && s.Count > 3 && s[1].Is("INTO") && s[3].Text == "(")
            names = Commas(s.GetRange(4, Close(s, 3) - 4)).Select(c => c.Count > 0 ? c[0].Name : null);
        else if (s[0].Is("UPDATE"))
        {
            int set = Find(s, 0, x => x.Is("SET"));
            int end = Find(s, set, x => x.Is("FROM") || x.Is("WHERE"));
            names = Commas(s.GetRange(set + 1, (end < 0 ? s.Count : end) - set - 1))
                .Select(a => a.FindIndex(x => x.Text == "=") is int eq and > 0 ? a[eq - 1].Name : null);
        }
        var twice = names?.Where(n => n != null).GroupBy(n => n, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (twice != null)
            throw new InvalidOperationException("The column name '" + twice.Key + "' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause.");
    }

    /// <summary>CREATE TABLE for SQLite: IDENTITY(1,1) as an autoincrement key, text compared case-insensitively.</summary>
    public static string CreateTable(List<Token> t)
    {
        int open = t.FindIndex(x => x.Text == "(");
        int close = Close(t, open);
        var columns = new List<string>();
        foreach (var def in Commas(t.GetRange(open + 1, close - open - 1)))
        {
            var d = def.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList();
            bool constraint = d[0].Is("PRIMARY") || d[0].Is("CONSTRAINT") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK");
            if (!constraint && d.Count > 1)
            {
                int typeEnd = d.Count > 2 && d[2].Text == "(" ? Close(d, 2) : 1;
                int identity = d.FindIndex(x => x.Is("IDENTITY"));
                if (identity > 0)
                {
                    // The seed and increment of IDENTITY(seed, increment) are dropped, so
                    // numbering follows SQLite's AUTOINCREMENT rather than the seed and step SQL
                    // Server would use.
                    d.RemoveRange(identity, (identity + 1 < d.Count && d[identity + 1].Text == "(" ? Close(d, identity + 1) : identity) - identity + 1);
                    d.RemoveRange(1, typeEnd);
                    d.InsertRange(1, Token.Split("INTEGER PRIMARY KEY AUTOINCREMENT"));
                }
                else if (CharTypes.Contains(d[1].Text))
                {
                    if (typeEnd > 1 && d[3].Is("max")) { d.RemoveRange(2, typeEnd - 1); typeEnd = 1; }
                    d.InsertRange(typeEnd + 1, Token.Split("COLLATE NOCASE"));
                }
            }
            columns.Add(Token.Join(d));
        }
        return Token.Join(t.GetRange(0, open)) + " (" + string.Join(", ", columns) + ")";
    }
}
