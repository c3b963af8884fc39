// Stand-in for SQL Server (not the real server): one token of a T-SQL text.
namespace SqlServerStandIn;

public enum TokenKind { Word, Quoted, String, Number, Variable, Symbol }

public sealed record Token(TokenKind Kind, string Text)
{
    public bool Is(string word) => Kind == TokenKind.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);

    /// <summary>The name of a word or a [bracketed] identifier, else null.</summary>
    public string Name => Kind == TokenKind.Word ? Text : Kind == TokenKind.Quoted ? Text[1..^1] : null;

    public string Sql => Kind == TokenKind.String ? "'" + Text.Replace("'", "''") + "'" : Text;

    public static string Join(IEnumerable<Token> tokens) => string.Join(" ", tokens.Select(t => t.Sql));

    /// <summary>Splits a T-SQL text into tokens; comments and white space are dropped, N'' is a plain string.</summary>
    public static List<Token> Split(string sql)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
            // A block comment ends at the first closing mark. T-SQL nests block comments, so an
            // inner pair ends the comment early here.
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int end = sql.IndexOf("*/", i + 2); i = end < 0 ? sql.Length : end + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'') { i++; c = '\''; }
            int start = i;
            if (c == '\'')
            {
                var text = new System.Text.StringBuilder();
                i++;
                while (i < sql.Length)
                {
                    if (sql[i] == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'') { text.Append('\''); i += 2; }
                    else if (sql[i] == '\'') { i++; break; }
                    else text.Append(sql[i++]);
                }
                list.Add(new Token(TokenKind.String, text.ToString()));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                // A doubled closing bracket or quote inside an identifier is not taken as an
                // escape here, unlike T-SQL, so the identifier ends at its first one.
                int end = sql.IndexOf(close, i + 1);
                i = end < 0 ? sql.Length : end + 1;
                list.Add(new Token(TokenKind.Quoted, "[" + sql[(start + 1)..(i - 1)] + "]"));
            }
            else if (char.IsDigit(c))
            {
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                list.Add(new Token(TokenKind.Number, sql[start..i]));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                list.Add(new Token(c == '@' ? TokenKind.Variable : TokenKind.Word, sql[start..i]));
            }
            else
            {
                string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
                bool pair = two is "<>" or "<=" or ">=" or "!=" or "||";
                i += pair ? 2 : 1;
                list.Add(new Token(TokenKind.Symbol, sql[start..i]));
            }
        }
        return list;
    }
}
