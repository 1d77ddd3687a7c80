// Stand-in for Microsoft SQL Server, used only so the site can run here: runs T-SQL on PostgreSQL.
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;
using T = Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType;

/// <summary>One session's PostgreSQL connection, transaction and batch state.</summary>
partial class Engine : IDisposable
{
    public NpgsqlConnection Conn; public string Db;
    long tx, txId; string bulkTable; bool fmtOnly; long rowCount;
    Dictionary<string, object> Vars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, DataTypeReference> VarTypes = new(StringComparer.OrdinalIgnoreCase);
    TdsWriter Out = new();

    public void Dispose() => Conn?.Dispose();

    public void Open(string db) { Conn?.Dispose(); Conn = Program.Connect(db); Db = db; tx = 0; }

    public void Reset(string loginDb)
    {
        if (tx > 0) { Sql("rollback"); tx = 0; }
        if (!Db.Equals(loginDb, StringComparison.OrdinalIgnoreCase)) Open(loginDb);
    }

    /// <summary>Runs a batch (or a stored procedure when proc is set); on an error writes ERROR and DONE and returns the message.</summary>
    public string Batch(string sql, TdsWriter w, Dictionary<string, object> vars = null, string proc = null, List<(string, object)> args = null)
    {
        Out = w ?? new TdsWriter(); Vars = vars ?? new(StringComparer.OrdinalIgnoreCase); fmtOnly = false; VarTypes.Clear();
        try
        {
            if (proc != null) Exec(proc, args);
            else Text(sql);
            if (Out.Buffer.Length == 0) Out.Done(0);
            return null;
        }
        catch (Exception e)
        {
            var msg = e is PostgresException p ? p.MessageText : e.Message;
            Out.Error(msg); Out.Done(2);
            return msg;
        }
    }

    void Text(string sql)
    {
        var m = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+?)\s*\(", RegexOptions.IgnoreCase);
        if (m.Success) { bulkTable = Plain(m.Groups[1].Value); Out.Done(0); return; }
        m = Regex.Match(sql, @"exec\s+\S*sp_tablecollations_\d+\s+N?'([^']*)'\s*$", RegexOptions.IgnoreCase);
        if (m.Success) sql = sql.Substring(0, m.Index);
        Script(sql);
        if (m.Success) Collations(Plain(m.Groups[1].Value));
    }

    /// <summary>Last part of a possibly bracketed multi-part name, lower case.</summary>
    static string Plain(string n) => n.Split('.')[^1].Trim('[', ']', '"', ' ').ToLowerInvariant();

    void Script(string sql)
    {
        var f = new TSql160Parser(true).Parse(new StringReader(sql), out var errs) as TSqlScript;
        if (errs.Count > 0) throw new Exception($"Incorrect syntax near line {errs[0].Line}: {errs[0].Message}");
        foreach (var b in f.Batches) foreach (var s in b.Statements) Run(s);
    }

    void Run(TSqlStatement s)
    {
        switch (s)
        {
            case BeginEndBlockStatement b: foreach (var x in b.StatementList.Statements) Run(x); break;
            case IfStatement i:
                if (Convert.ToInt32(Scalar("select case when " + ToPostgres(i, out var ps, from: i.FirstTokenIndex + 1, to: i.ThenStatement.FirstTokenIndex) + " then 1 else 0 end", ps)) == 1) Run(i.ThenStatement);
                else if (i.ElseStatement != null) Run(i.ElseStatement);
                break;
            case DeclareVariableStatement d:
                foreach (var x in d.Declarations) { VarTypes[x.VariableName.Value] = x.DataType; Vars[x.VariableName.Value] = x.Value == null ? null : Eval(x.Value, x.DataType); }
                break;
            case SetVariableStatement sv: Vars[sv.Variable.Name] = Eval(sv.Expression, VarTypes.GetValueOrDefault(sv.Variable.Name)); break;
            case PredicateSetStatement p: if ((p.Options & SetOptions.FmtOnly) != 0) fmtOnly = p.IsOn; break;
            // These SET statements, such as NOCOUNT, ROWCOUNT and TEXTSIZE, are accepted and
            // ignored, while SQL Server applies them; with NOCOUNT ON it would stop sending row
            // counts.
            case SetOnOffStatement or SetCommandStatement or SetTransactionIsolationLevelStatement or SetRowCountStatement or SetTextSizeStatement: break;
            case UseStatement u: var old = Db; Open(u.DatabaseName.Value); Out.Env(1, Db, old); Out.Done(0); break;
            // BACKUP DATABASE here runs pg_dump into the first device path and produces a
            // PostgreSQL plain SQL script, not a SQL Server backup that RESTORE DATABASE can read;
            // backup options are ignored.
            case BackupDatabaseStatement bk: Backup(bk.DatabaseName.Value, ((StringLiteral)bk.Devices[0].PhysicalDevice).Value); Out.Done(0); break;
            case ProcedureStatementBody p: SaveProc(p); break;
            case DropProcedureStatement dp:
                EnsureProcs();
                foreach (var o in dp.Objects) Sql("delete from __procs where name=$1", o.BaseIdentifier.Value.ToLowerInvariant());
                Out.Done(0); break;
            case ExecuteStatement ex when ex.ExecuteSpecification.ExecutableEntity is ExecutableProcedureReference pr:
                Exec(pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value,
                    pr.Parameters.Select(a => (a.Variable?.Name, Eval(a.ParameterValue, null))).ToList());
                break;
            case SelectStatement sel when sel.QueryExpression is QuerySpecification q && q.SelectElements.Any(e => e is SelectSetVariable):
                var skip = new Dictionary<int, string>();
                foreach (SelectSetVariable e in q.SelectElements)
                    for (int k = e.FirstTokenIndex; k < e.Expression.FirstTokenIndex; k++) skip[k] = "";
                object[] last = null;
                using (var rd = Cmd(ToPostgres(s, out var sp, skip), sp).ExecuteReader())
                    while (rd.Read()) { last = new object[rd.FieldCount]; for (int k = 0; k < last.Length; k++) last[k] = Val(rd, k); }
                if (last != null) for (int k = 0; k < last.Length; k++) Vars[((SelectSetVariable)q.SelectElements[k]).Variable.Name] = last[k];
                break;
            case TruncateTableStatement: Query(ToPostgres(s, out var tp) + " restart identity", tp); break;
            default:
                var sql = ToPostgres(s, out var qp, EmptyToZero(s));
                if (fmtOnly && s is SelectStatement) sql += " limit 0";
                Query(sql, qp);
                break;
        }
    }

    object Eval(ScalarExpression e, DataTypeReference type)
    {
        var x = ToPostgres(e, out var ps);
        return Scalar("select " + (type == null ? x : "cast((" + x + ") as " + ToPostgres(type, out _) + ")"), ps);
    }

    NpgsqlCommand Cmd(string sql, List<object> ps)
    {
        var c = new NpgsqlCommand(sql, Conn);
        foreach (var v in ps)
        {
            var p = new NpgsqlParameter { Value = v ?? DBNull.Value };
            switch (v)
            {
                case null: case string: p.NpgsqlDbType = NpgsqlDbType.Unknown; break;
                case bool b: p.Value = b ? 1 : 0; break;
                case byte u: p.Value = (short)u; break;
                case DateTime d: p.Value = DateTime.SpecifyKind(d, DateTimeKind.Unspecified); p.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
            }
            c.Parameters.Add(p);
        }
        return c;
    }

    void Sql(string sql, params object[] ps) { using var c = Cmd(sql, ps.ToList()); c.ExecuteNonQuery(); }

    object Scalar(string sql, List<object> ps)
    {
        using var rd = Cmd(sql, ps).ExecuteReader();
        return rd.Read() ? Val(rd, 0) : null;
    }

    static object Val(NpgsqlDataReader rd, int i)
    {
        if (rd.IsDBNull(i)) return null;
        try
        {
            var v = rd.GetValue(i);
            return v switch
            {
                DateTime d when d.Kind == DateTimeKind.Utc => d.ToLocalTime(),
                DateTimeOffset o => o.LocalDateTime,
                DateOnly o => o.ToDateTime(TimeOnly.MinValue),
                _ => v
            };
        }
        catch (InvalidCastException) { return rd.GetFieldValue<string>(i); }
    }

    /// <summary>Runs one translated statement and writes its result sets or row count.</summary>
    void Query(string sql, List<object> ps)
    {
        using var rd = Cmd(sql, ps).ExecuteReader();
        bool sets = false;
        do
        {
            if (rd.FieldCount == 0) continue;
            sets = true;
            var rows = new List<object[]>();
            while (rd.Read()) { var a = new object[rd.FieldCount]; for (int i = 0; i < a.Length; i++) a[i] = Val(rd, i); rows.Add(a); }
            var cols = new Col[rd.FieldCount];
            for (int i = 0; i < cols.Length; i++)
            {
                var n = rd.GetName(i);
                cols[i] = ColFor(n == "?column?" ? "" : n, rd.GetFieldType(i), rows, i);
            }
            Out.Rows(cols, rows); Out.Done(0x10, 0xC1, rowCount = rows.Count);
        } while (rd.NextResult());
        if (!sets)
        {
            if (rd.RecordsAffected >= 0) Out.Done(0x10, 0xC5, rowCount = rd.RecordsAffected);
            else Out.Done(0);
        }
    }

    /// <summary>TDS column for a PostgreSQL column: INTN, BITN, FLTN, DATETIMN or NVARCHAR(4000|MAX); values made to fit.</summary>
    static Col ColFor(string name, Type t, List<object[]> rows, int i)
    {
        // decimal and numeric values go out as an 8-byte float, unlike SQL Server's DECIMAL, so
        // clients read a double and lose digits beyond its precision.
        var c = new Col { Name = name };
        if (t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte))
        { c.Type = 0x26; c.Len = rows.Any(r => r[i] != null && Convert.ToInt64(r[i]) is > int.MaxValue or < int.MinValue) ? 8 : 4; }
        else if (t == typeof(bool)) { c.Type = 0x68; c.Len = 1; }
        else if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) { c.Type = 0x6D; c.Len = 8; }
        else if (t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(DateOnly)) { c.Type = 0x6F; c.Len = 8; }
        else
        {
            c.Type = 0xE7;
            foreach (var r in rows) if (r[i] != null) r[i] = r[i] is byte[] b ? Convert.ToHexString(b) : Convert.ToString(r[i], System.Globalization.CultureInfo.InvariantCulture);
            c.Len = rows.Any(r => r[i] is string s && s.Length > 4000) ? 0xFFFF : 8000;
        }
        return c;
    }

    /// <summary>
    /// Unlike SQL Server, a missing argument becomes NULL instead of taking its declared default or
    /// raising an error, an unknown named argument becomes an extra variable, and OUTPUT values and
    /// return codes are not sent back.
    /// </summary>
    void Exec(string name, List<(string, object)> args)
    {
        if (name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase)) { Collations(Plain((string)args[0].Item2)); return; }
        EnsureProcs();
        string pars, body;
        using (var rd = Cmd("select params, body from __procs where name=$1", new() { name.ToLowerInvariant() }).ExecuteReader())
        {
            if (!rd.Read()) throw new Exception($"Could not find stored procedure '{name}'.");
            pars = rd.GetString(0); body = rd.GetString(1);
        }
        var names = pars.Split(',', StringSplitOptions.RemoveEmptyEntries);
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var n in names) vars[n] = null;
        for (int k = 0; k < args.Count; k++)
        {
            var (n, v) = args[k];
            if (string.IsNullOrEmpty(n)) { if (k < names.Length) vars[names[k]] = v; }
            else vars[n] = v;
        }
        var saved = Vars; Vars = vars;
        try { Script(body); } finally { Vars = saved; }
    }

    void EnsureProcs() => Sql("create table if not exists __procs(name text primary key, params text, body text)");

    void SaveProc(ProcedureStatementBody p)
    {
        var st = p.StatementList.Statements; var t = p.ScriptTokenStream;
        var body = string.Concat(Enumerable.Range(st[0].FirstTokenIndex, st[^1].LastTokenIndex - st[0].FirstTokenIndex + 1).Select(k => t[k].Text));
        EnsureProcs();
        Sql("insert into __procs values($1,$2,$3) on conflict (name) do update set params=excluded.params, body=excluded.body",
            p.ProcedureReference.Name.BaseIdentifier.Value.ToLowerInvariant(), string.Join(",", p.Parameters.Select(x => x.VariableName.Value)), body);
        Out.Done(0);
    }

    /// <summary>The third result of SqlBulkCopy's first batch: one row per column of the table.</summary>
    void Collations(string table)
    {
        var rows = new List<object[]>();
        using (var rd = Cmd("select ordinal_position::int, column_name::text from information_schema.columns where table_schema='public' and table_name=$1 order by 1", new() { table }).ExecuteReader())
            while (rd.Read()) rows.Add(new object[] { rd.GetInt32(0), rd.GetString(1), null, null });
        var cols = new[] { new Col { Name = "colid", Type = 0x26, Len = 4 }, new Col { Name = "name", Type = 0xE7, Len = 8000 },
            new Col { Name = "tds_collation", Type = 0xE7, Len = 8000 }, new Col { Name = "collation_name", Type = 0xE7, Len = 8000 } };
        Out.Rows(cols, rows); Out.Done(0x10, 0xC1, rows.Count);
    }

    void Backup(string db, string path)
    {
        var b = new NpgsqlConnectionStringBuilder(Program.Pg);
        var psi = new ProcessStartInfo("pg_dump") { RedirectStandardError = true };
        foreach (var a in new[] { "-h", b.Host, "-p", b.Port.ToString(), "-U", b.Username, "-f", path, (Program.Prefix + db).ToLowerInvariant() }) psi.ArgumentList.Add(a);
        psi.Environment["PGPASSWORD"] = b.Password;
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEnd(); p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception("backup failed: " + err);
    }

    /// <summary>Transaction manager request: begin (5), commit (7), rollback (8).</summary>
    public void TxRequest(TdsReader r, TdsWriter w)
    {
        int kind = r.U16();
        // The isolation level in a begin request is ignored, and other request kinds, such as save
        // points, get only DONE, whereas SQL Server carries them out.
        if (kind == 5) { Sql("begin"); tx = ++txId; w.EnvTx(8, tx); }
        else if (kind == 7 || kind == 8)
        {
            if (tx > 0) { Sql(kind == 7 ? "commit" : "rollback"); w.EnvTx(kind == 7 ? 9 : 10, tx); tx = 0; }
            if (r.More) { r.BVar(); if (r.More && r.U8() == 1) { Sql("begin"); tx = ++txId; w.EnvTx(8, tx); } }
        }
        w.Done(0);
    }

    /// <summary>BulkLoad packet after `insert bulk T (...)`: COLMETADATA, ROWs, DONE; inserts the rows into T.</summary>
    public void BulkLoad(TdsReader r, TdsWriter w)
    {
        if (r.U8() != 0x81) throw new Exception("bulk load without COLMETADATA");
        var cols = new Col[r.U16()];
        for (int i = 0; i < cols.Length; i++) { r.I32(); r.U16(); cols[i] = r.TypeInfo(); cols[i].Name = r.BVar(); }
        var sql = $"insert into {bulkTable} ({string.Join(",", cols.Select(c => c.Name))}) values ({string.Join(",", cols.Select((c, i) => "$" + (i + 1)))})";
        long n = 0;
        while (r.More && r.U8() == 0xD1)
        {
            var vals = cols.Select(c => r.Value(c)).ToList();
            using var c = Cmd(sql, vals); c.ExecuteNonQuery(); n++;
        }
        w.Done(0x10, 0, n);
    }
}
