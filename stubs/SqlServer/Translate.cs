// Stand-in for Microsoft SQL Server, used only so the site can run here: T-SQL statement text to PostgreSQL text.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using T = Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType;

partial class Engine
{
    static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
    {
        ["nvarchar"] = "varchar", ["nchar"] = "char", ["ntext"] = "text", ["datetime"] = "timestamp", ["datetime2"] = "timestamp",
        ["smalldatetime"] = "timestamp", ["bit"] = "smallint", ["tinyint"] = "smallint", ["uniqueidentifier"] = "uuid",
        ["money"] = "numeric(19,4)", ["image"] = "bytea", ["varbinary"] = "bytea",
    };
    // name → replacement; one ending in "()" replaces the whole call
    static readonly Dictionary<string, string> Funcs = new(StringComparer.OrdinalIgnoreCase)
    {
        ["getdate"] = "localtimestamp()", ["sysdatetime"] = "localtimestamp()", ["scope_identity"] = "lastval()", ["newid"] = "gen_random_uuid()",
        ["isnull"] = "coalesce", ["len"] = "length", ["object_id"] = "to_regclass",
    };
    static readonly Dictionary<string, string> Styles = new()
    {
        ["120"] = "YYYY-MM-DD HH24:MI:SS", ["20"] = "YYYY-MM-DD HH24:MI:SS", ["121"] = "YYYY-MM-DD HH24:MI:SS.MS",
        ["23"] = "YYYY-MM-DD", ["111"] = "YYYY/MM/DD", ["112"] = "YYYYMMDD", ["108"] = "HH24:MI:SS",
    };
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase) { "nolock", "rowlock", "updlock", "readpast", "holdlock", "tablock", "tablockx", "xlock", "paglock", "readuncommitted" };
    const string SysObjects = "(select table_name::text as name, 'U'::text as type from information_schema.tables where table_schema='public' and table_type='BASE TABLE' and table_name<>'__procs') sysobjects";

    /// <summary>PostgreSQL text of a fragment; its variables become $n with their values in ps.</summary>
    string Tr(TSqlFragment f, out List<object> ps, HashSet<int> skip = null, int from = -1, int to = -1)
    {
        ps = new();
        return Tr(f.ScriptTokenStream, from < 0 ? f.FirstTokenIndex : from, to < 0 ? f.LastTokenIndex + 1 : to, ps, new List<string>(), skip);
    }

    string Tr(IList<TSqlParserToken> t, int from, int to, List<object> ps, List<string> names, HashSet<int> skip = null)
    {
        var sb = new StringBuilder(); string limit = null;
        bool Is(int i, T k) => i < to && t[i].TokenType == k;
        int Next(int i) { for (i++; i < to && t[i].TokenType is T.WhiteSpace or T.SingleLineComment or T.MultilineComment; i++) ; return i; }
        int Close(int i) { for (int d = 0; i < to; i++) if (t[i].TokenType == T.LeftParenthesis) d++; else if (t[i].TokenType == T.RightParenthesis && --d == 0) return i; return to - 1; }
        int Prev(int i) { for (i--; i > from && t[i].TokenType is T.WhiteSpace or T.SingleLineComment or T.MultilineComment; i--) ; return i; }
        static bool IsStr(TSqlParserToken k) => k.TokenType is T.AsciiStringLiteral or T.UnicodeStringLiteral;
        string Sub(int a, int b) => Tr(t, a, b, ps, names);
        for (int i = from; i < to; i++)
        {
            if (skip != null && skip.Contains(i)) continue;
            var x = t[i].Text; var lx = x.ToLowerInvariant(); int n = Next(i);
            if (x.StartsWith('@'))
            {
                if (lx == "@@trancount") x = tx > 0 ? "1" : "0";
                else if (lx == "@@identity") x = "lastval()";
                else if (lx == "@@rowcount") x = rowCount.ToString();
                else if (lx.StartsWith("@@")) x = "null";
                else
                {
                    if (!V.TryGetValue(x, out var v)) throw new Exception($"Must declare the scalar variable \"{x}\".");
                    int k = names.FindIndex(s => s.Equals(x, StringComparison.OrdinalIgnoreCase));
                    if (k < 0) { names.Add(x); ps.Add(v); k = names.Count - 1; }
                    x = "$" + (k + 1);
                }
                sb.Append(x); continue;
            }
            var kind = t[i].TokenType;
            if (kind == T.QuotedIdentifier) { x = x[1..^1]; lx = x.ToLowerInvariant(); kind = T.Identifier; }
            if (lx == "dbo" && Is(n, T.Dot)) { i = n; continue; }
            switch (kind)
            {
                case T.UnicodeStringLiteral: x = x.Substring(1); break;
                case T.Semicolon: case T.Clustered: case T.NonClustered: continue;
                case T.Like: x = "ilike"; break;   // SQL Server's default collation ignores case
                case T.Plus when (n < to && IsStr(t[n])) || IsStr(t[Prev(i)]): x = "||"; break;   // '%'+@key+'%'
                case T.Top:
                    if (Is(n, T.LeftParenthesis)) { i = Close(n); limit = Sub(n + 1, i); } else { limit = t[n].Text; i = n; }
                    continue;
                case T.With when Is(n, T.LeftParenthesis) && Is(Next(n), T.Identifier) && Hints.Contains(t[Next(n)].Text):
                    i = Close(n); continue;
                case T.Identity:
                    x = "generated by default as identity";
                    if (Is(n, T.LeftParenthesis)) i = Close(n);
                    break;
                case T.Convert when Is(n, T.LeftParenthesis):
                    {   // CONVERT(type, expr[, style]) → cast(expr as type), to_char for date styles
                        int c = Close(n); var commas = new List<int>();
                        for (int j = n + 1, d = 0; j < c; j++)
                            if (t[j].TokenType == T.LeftParenthesis) d++; else if (t[j].TokenType == T.RightParenthesis) d--; else if (d == 0 && t[j].TokenType == T.Comma) commas.Add(j);
                        var type = Sub(n + 1, commas[0]); var expr = Sub(commas[0] + 1, commas.Count > 1 ? commas[1] : c);
                        if (commas.Count > 1 && Styles.TryGetValue(Sub(commas[1] + 1, c).Trim(), out var fmt)) expr = $"to_char({expr}, '{fmt}')";
                        x = $"cast({expr} as {type})"; i = c; break;
                    }
                case T.Identifier:
                    if (Is(n, T.LeftParenthesis) && Funcs.TryGetValue(lx, out var fn))
                    {
                        x = fn;
                        if (fn.EndsWith("()")) { i = Close(n); if (fn == "localtimestamp()") x = "localtimestamp"; }
                    }
                    else if (Types.TryGetValue(lx, out var ty))
                    {
                        x = ty;
                        if (Is(n, T.LeftParenthesis) && t[Next(n)].Text.Equals("max", StringComparison.OrdinalIgnoreCase)) i = Close(n);
                    }
                    else if (lx == "sysobjects") x = SysObjects;
                    break;
            }
            sb.Append(x);
        }
        if (limit != null) sb.Append(" limit ").Append(limit);
        return sb.ToString();
    }
}
