// Stands in for Microsoft SQL Server for this project's tests and runs:
// one client connection: login, SQL batches, RPC (sp_executesql and the schema's procedures), transactions, all run on SQLite.
using System.Data;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

/// <summary>Runs T-SQL statements on one SQLite connection and writes their results as TDS tokens.</summary>
class Engine : IDisposable
{
    public readonly SqliteConnection Db;

    public Engine(string path)
    {
        Db = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=60");
        Db.CreateCollation("DT", (a, b) => Dates.Compare(a, b));
        Db.Open();
        Raw("PRAGMA journal_mode=WAL; PRAGMA synchronous=OFF;");
    }

    public void Dispose() => Db.Dispose();

    public void Raw(string sql)
    {
        using var c = Db.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    /// <summary>Loads a T-SQL script (batches split at GO): DDL is translated, everything else runs as a batch.</summary>
    public void Script(string text)
    {
        foreach (var batch in Ddl.Batches(text))
        {
            var toks = Lexer.Lex(batch);
            if (toks.Count > 1 && toks[0].Is("CREATE") && (toks[1].Is("VIEW") || toks[1].Is("PROCEDURE") || toks[1].Is("PROC")))
            {
                var sql = Ddl.Translate(toks, batch);
                try { if (sql != null) Raw(sql); }
                catch (Exception e) { throw new Exception($"{e.Message}\n  in: {sql}", e); }
                continue;
            }
            foreach (var st in Ddl.Statements(toks))
            {
                try
                {
                    if (st[0].Is("CREATE") && st[1].Is("TABLE")) Raw(Ddl.Translate(st, null));
                    else Run(st, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), new Writer(), 0xFD);
                }
                catch (Exception e) { throw new Exception($"{e.Message}\n  in: {string.Join(" ", st.Select(x => x.T))}", e); }
            }
        }
    }

    /// <summary>Runs the statements of a batch; stops at the first error (sent as an ERROR token). Returns false on error.</summary>
    public bool Batch(string sql, IDictionary<string, object> pars, Writer w, int doneToken)
    {
        try
        {
            foreach (var st in Ddl.Statements(Lexer.Lex(sql))) Run(st, pars, w, doneToken);
            return true;
        }
        catch (SqlError e) { w.Message(true, e.Number, e.Message); }
        catch (SqliteException e)
        {
            Log(sql, e.Message);
            // Error numbers are guessed from SQLite's message text, and every constraint failure
            // becomes 2627. SQL Server instead gives 515 for NULL in a NOT NULL column and 547 for
            // a foreign key conflict.
            var m = Regex.Match(e.Message, @"no such table: (?:main\.)?([^']+)|no such column: ([^']+)|has no column named ([^']+)");
            if (m.Groups[1].Success) w.Message(true, 208, $"Invalid object name '{m.Groups[1].Value}'.");
            else if (m.Success) w.Message(true, 207, $"Invalid column name '{(m.Groups[2].Success ? m.Groups[2] : m.Groups[3]).Value}'.");
            else w.Message(true, e.Message.Contains("constraint") ? 2627 : 102, e.Message);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { Log(sql, e.Message); w.Message(true, 245, "Conversion failed: " + e.Message); }
        catch (Exception e) { Log(sql, e.ToString()); w.Message(true, 50000, e.Message); }
        return false;
    }

    static void Log(string sql, string msg) => Console.Error.WriteLine($"[SqlServer stub] {msg}\n  in: {sql}");

    public void Run(List<Tok> st, IDictionary<string, object> pars, Writer w, int doneToken)
    {
        // Unlike SQL Server, these options take no effect; with NOCOUNT ON, the DONE tokens here
        // still carry row counts.
        if (st[0].Is("SET") && st.Count > 1 && st[1].K == K.Ident) return; // SET NOCOUNT / options: nothing to do here
        var rw = new Rewriter(st, pars);
        string sql = rw.Rewrite();
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, v) in pars)
            cmd.Parameters.AddWithValue("@" + name.TrimStart('@').ToUpperInvariant(), Bind(v));
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0)
        {
            int curCmd = st[0].Is("INSERT") ? 0xC3 : st[0].Is("UPDATE") ? 0xC5 : st[0].Is("DELETE") ? 0xC4 : 0;
            w.Done(doneToken, Writer.More | (r.RecordsAffected >= 0 ? Writer.Count : 0), curCmd, Math.Max(0, r.RecordsAffected));
            return;
        }
        var schema = r.GetSchemaTable();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            rows.Add(row);
        }
        var hints = rw.Hints();
        var tables = Rewriter.Tables(st);
        var cols = new List<Column>();
        for (int i = 0; i < r.FieldCount; i++)
        {
            string name = r.GetName(i), ty = null;
            var sr = schema.Rows[i];
            if (sr["BaseTableName"] is string bt && sr["BaseColumnName"] is string bc && Catalog.Objects.TryGetValue(bt, out var tc)) tc.TryGetValue(bc, out ty);
            if (ty == null) hints.TryGetValue(name, out ty);
            if (ty == null) ty = tables.Select(t => Catalog.Objects.TryGetValue(t, out var oc) && oc.TryGetValue(name, out var x) ? x : null).FirstOrDefault(x => x != null);
            cols.Add(new Column { Name = name, Type = Wire(ty, rows.Select(x => x[i])) });
        }
        w.Metadata(cols);
        foreach (var row in rows)
            w.Row(cols, row.Select((v, i) => Convert(v, cols[i].Type)).ToArray());
        w.Done(doneToken, Writer.More | Writer.Count, 0xC1, rows.Count);
    }

    /// <summary>
    /// Decimals are bound as double and can lose digits, unlike SQL Server's exact decimal
    /// parameters.
    /// </summary>
    static object Bind(object v) => v switch
    {
        null => DBNull.Value,
        string s => Dates.Normalize(s) ?? s,
        DateTime d => Dates.Format(d),
        bool b => b ? 1L : 0L,
        decimal d => (double)d,
        _ => v
    };

    /// <summary>The wire type for a column from its SQL Server type, or from its values when none is known.</summary>
    static string Wire(string ty, IEnumerable<object> vals)
    {
        var vs = vals.Where(v => v != null && v is not DBNull).ToList();
        if (ty != null)
        {
            ty = Types.Normalize(ty);
            if (ty is "int" or "bigint" or "smallint" or "tinyint" or "bit" or "float" or "real") 
                return ty == "int" && vs.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? "bigint" : ty;
            if (ty.StartsWith("decimal")) return ty;
            if (Types.IsDate(ty)) return "datetime";
            if (ty.Contains("binary") || ty == "image") return "varbinary";
        }
        else
        {
            if (vs.Count > 0 && vs.All(v => v is long)) return vs.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? "int" : "bigint";
            if (vs.Count > 0 && vs.All(v => v is long or double)) return "float";
            if (vs.Count > 0 && vs.All(v => v is byte[])) return "varbinary";
        }
        return vs.Any(v => v is string s && s.Length > 4000) ? "nvarchar(max)" : "nvarchar";
    }

    static object Convert(object v, string ty)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (ty)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
                return v switch { long l => l, double d => (long)Math.Truncate(d), string s when s.Trim() == "" => 0L, string s => (long)decimal.Parse(s, inv), _ => System.Convert.ToInt64(v) };
            case "bit":
                return v switch { long l => l != 0, double d => d != 0, string s => s.Trim() is "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase), _ => false };
            case "float": case "real":
                return v switch { string s when s.Trim() == "" => 0d, string s => double.Parse(s, inv), _ => System.Convert.ToDouble(v) };
            case "datetime":
                if (v is string ds)
                {
                    if (ds.Trim() == "") return new DateTime(1900, 1, 1);
                    if (Dates.TryParse(ds, out var dt) || DateTime.TryParse(ds, inv, DateTimeStyles.None, out dt)) return dt;
                }
                throw new FormatException("Conversion failed when converting date and/or time from character string.");
            case "varbinary":
                return v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
            case "nvarchar": case "nvarchar(max)":
                return v switch { string s => s, double d => d.ToString("R", inv), byte[] b => System.Convert.ToHexString(b), _ => System.Convert.ToString(v, inv) };
            default: // decimal
                return v switch { long l => (decimal)l, double d => (decimal)d, string s when s.Trim() == "" => 0m, string s => decimal.Parse(s, NumberStyles.Float, inv), _ => System.Convert.ToDecimal(v) };
        }
    }
}

/// <summary>One TDS client connection.</summary>
class Session
{
    readonly TdsStream io;
    readonly Engine eng;
    bool inTran;
    static long tranIds;
    long tranId;

    public Session(TcpClient c, string dbPath)
    {
        io = new TdsStream(c.GetStream());
        eng = new Engine(dbPath);
    }

    public void Run()
    {
        try
        {
            Message m;
            while ((m = io.Read()) != null)
            {
                // A reset only rolls back an open transaction; SQL Server also resets other
                // session state, such as SET options.
                if ((m.Status & 0x08) != 0 && inTran) { eng.Raw("ROLLBACK"); inTran = false; } // reset connection
                var w = new Writer();
                switch (m.Type)
                {
                    case 0x12: io.Write(0x04, PreLogin()); continue;
                    case 0x10: Login(m.Data, w); break;
                    case 0x01:
                        var rd = new Reader(m.Data);
                        rd.SkipAllHeaders();
                        bool ok = eng.Batch(Encoding.Unicode.GetString(m.Data, rd.P, m.Data.Length - rd.P), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, 0xFD);
                        w.Done(0xFD, ok ? 0 : Writer.Error, 0, 0);
                        break;
                    case 0x03: Rpc(m.Data, w); break;
                    case 0x0E: Transaction(m.Data, w); break;
                    case 0x06: w.Done(0xFD, Writer.Attn, 0, 0); break;
                    default: w.Message(true, 50000, $"Request type {m.Type} is not carried by this stand-in."); w.Done(0xFD, Writer.Error, 0, 0); break;
                }
                io.Write(0x04, w.ToArray());
            }
        }
        catch (IOException) { }
        finally { eng.Dispose(); }
    }

    static byte[] PreLogin()
    {
        // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data
        var opts = new (byte Id, byte[] Data)[] { (0, new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        var b = new List<byte>();
        int off = opts.Length * 5 + 1;
        foreach (var (id, data) in opts) { b.Add(id); b.Add((byte)(off >> 8)); b.Add((byte)off); b.Add((byte)(data.Length >> 8)); b.Add((byte)data.Length); off += data.Length; }
        b.Add(0xFF);
        foreach (var (_, data) in opts) b.AddRange(data);
        return b.ToArray();
    }

    void Login(byte[] d, Writer w)
    {
        var r = new Reader(d, 4);
        uint version = r.U32();
        // User name and password are never read, so any login succeeds, unlike SQL Server. Every
        // session opens the same SQLite file whatever database it names.
        int dbOff = BitConverter.ToUInt16(d, 68), dbLen = BitConverter.ToUInt16(d, 70);
        string db = dbLen > 0 ? Encoding.Unicode.GetString(d, dbOff, dbLen * 2) : "master";
        w.EnvChange(1, db, "master");
        w.EnvChange(2, "us_english", "");
        w.LoginAck(version == 0 ? 0x74000004 : version switch { >= 0x74000004 => 0x74000004, _ => version });
        w.Done(0xFD, 0, 0, 0);
    }

    void Rpc(byte[] d, Writer w)
    {
        var r = new Reader(d);
        r.SkipAllHeaders();
        int nameLen = r.U16();
        // A procedure sent by ID is recognised only for 10, which is sp_executesql; other IDs
        // become "?" and fail below with 2812.
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Ucs2(nameLen);
        r.U16();
        var vals = new List<(string Name, object Value, bool Missing)>();
        while (!r.End && r.B[r.P] != 0x80 && r.B[r.P] != 0xFF)
        {
            object v;
            try { v = r.Value(out var n, out var miss); vals.Add((n, v, miss)); }
            catch (SqlError e) { w.Message(true, e.Number, e.Message); w.Done(0xFE, Writer.Error, 0, 0); return; }
        }
        var pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string sql;
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            sql = (string)vals[0].Value;
            string decl = vals.Count > 1 ? (string)vals[1].Value ?? "" : "";
            foreach (var p in vals.Skip(2))
            {
                if (p.Missing)
                {
                    w.Message(true, 8178, $"The parameterized query '({decl})' expects the parameter '{p.Name}', which was not supplied.");
                    Finish(w, false);
                    return;
                }
                pars[p.Name] = p.Value;
            }
        }
        else if (Catalog.Procedures.TryGetValue(proc.Split('.').Last().Trim('[', ']'), out var pr))
        {
            sql = pr.Body;
            foreach (var (n, ty, def) in pr.Params)
            {
                var p = vals.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase) && !x.Missing);
                if (p.Name == null && def == null)
                {
                    w.Message(true, 201, $"Procedure or function '{pr.Name}' expects parameter '{n}', which was not supplied.");
                    Finish(w, false);
                    return;
                }
                pars[n] = p.Name != null ? p.Value : def.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : def;
            }
        }
        else
        {
            w.Message(true, 2812, $"Could not find stored procedure '{proc}'.");
            Finish(w, false);
            return;
        }
        Finish(w, eng.Batch(sql, pars, w, 0xFF));
    }

    static void Finish(Writer w, bool ok)
    {
        // Only 0 or -6 is sent back. Unlike SQL Server, a procedure's own RETURN value and output
        // parameters are never returned.
        w.ReturnStatus(ok ? 0 : -6);
        w.Done(0xFE, ok ? 0 : Writer.Error, 0, 0);
    }

    void Transaction(byte[] d, Writer w)
    {
        var r = new Reader(d);
        r.SkipAllHeaders();
        int type = r.U16();
        var id = BitConverter.GetBytes(tranId);
        if (type == 5)
        {
            // A begin inside an open transaction neither nests nor counts, unlike SQL Server's
            // @@TRANCOUNT. BEGIN IMMEDIATE also takes SQLite's database-wide write lock.
            if (!inTran) { eng.Raw("BEGIN IMMEDIATE"); inTran = true; tranId = Interlocked.Increment(ref tranIds); }
            w.EnvChange(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
        }
        else if (type is 7 or 8)
        {
            if (!inTran)
            {
                w.Message(true, 3902, $"The {(type == 7 ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                w.Done(0xFD, Writer.Error, 0, 0);
                return;
            }
            eng.Raw(type == 7 ? "COMMIT" : "ROLLBACK");
            inTran = false;
            w.EnvChange(type == 7 ? 9 : 10, Array.Empty<byte>(), id);
        }
        else { w.Message(true, 50000, $"Transaction request {type} is not carried by this stand-in."); w.Done(0xFD, Writer.Error, 0, 0); return; }
        w.Done(0xFD, 0, 0, 0);
    }
}
