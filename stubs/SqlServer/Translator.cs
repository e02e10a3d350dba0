// Stands in for Microsoft SQL Server for this project's tests and runs:
// turns the T-SQL the code sends (and the schema's DDL) into SQLite SQL, and works out the SQL Server type of result columns.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

enum K { Ident, Str, Num, Param, Op, LP, RP, Comma, Semi, Dot }

record Tok(K K, string T)
{
    public string U => T.ToUpperInvariant();
    public bool Is(string word) => K == K.Ident && string.Equals(T, word, StringComparison.OrdinalIgnoreCase);
}

class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            // A bracketed name ends at the first ], so a name holding ]] as an escaped ] is cut
            // there. SQL Server reads ]] inside brackets as one ].
            int st = i;
            if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (At(s, i + 1) == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(K.Str, sb.ToString()));
            }
            else if (c == '[') { int e = s.IndexOf(']', i); i = e < 0 ? s.Length : e + 1; r.Add(new Tok(K.Ident, s.Substring(st + 1, i - st - 2))); }
            else if (c == '"') { int e = s.IndexOf('"', i + 1); i = e < 0 ? s.Length : e + 1; r.Add(new Tok(K.Ident, s.Substring(st + 1, i - st - 2))); }
            else if (c == '@')
            {
                i++;
                bool sys = At(s, i) == '@';
                if (sys) i++;
                while (i < s.Length && IdChar(s[i])) i++;
                r.Add(new Tok(sys ? K.Ident : K.Param, s.Substring(st, i - st)));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                r.Add(new Tok(K.Num, s.Substring(st, i - st)));
            }
            else if (IdChar(c) || c == '#') { while (i < s.Length && (IdChar(s[i]) || s[i] == '#')) i++; r.Add(new Tok(K.Ident, s.Substring(st, i - st))); }
            else if (c == '(') { i++; r.Add(new Tok(K.LP, "(")); }
            else if (c == ')') { i++; r.Add(new Tok(K.RP, ")")); }
            else if (c == ',') { i++; r.Add(new Tok(K.Comma, ",")); }
            else if (c == ';') { i++; r.Add(new Tok(K.Semi, ";")); }
            else if (c == '.') { i++; r.Add(new Tok(K.Dot, ".")); }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" or "==") i += 2; else i++;
                r.Add(new Tok(K.Op, s.Substring(st, i - st)));
            }
        }
        return r;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';
    static bool IdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c > 127;

    public static int Match(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++;
            else if (t[i].K == K.RP && --d == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Ranges [a,b) of the comma separated items between a and b at depth 0.</summary>
    public static List<(int, int)> Split(List<Tok> t, int a, int b, K sep = K.Comma)
    {
        var r = new List<(int, int)>();
        int s = a;
        for (int i = a; i < b; i++)
        {
            if (t[i].K == K.LP) i = Match(t, i);
            else if (t[i].K == sep) { r.Add((s, i)); s = i + 1; }
        }
        if (b > s) r.Add((s, b));
        return r;
    }

    public static string Quote(string v) => "'" + v.Replace("'", "''") + "'";
}

static class Dates
{
    static readonly Regex Ymd = new(@"^(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?:[ T](\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?)?$");
    static readonly Regex Mdy = new(@"^(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{1,2})(?::(\d{1,2}))?(?: ?([AaPp][Mm]))?)?$");

    public static string Format(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>A date text in one of the forms the code sends, in the stored form; null when it is not a date.</summary>
    public static string Normalize(string s)
    {
        if (s == null || s.Length < 8 || s.Length > 30 || !char.IsDigit(s[0])) return null;
        var m = Ymd.Match(s);
        int y, mo, d;
        string h, mi, sec, frac = null, ampm = null;
        if (m.Success) { y = int.Parse(m.Groups[1].Value); mo = int.Parse(m.Groups[2].Value); d = int.Parse(m.Groups[3].Value); h = m.Groups[4].Value; mi = m.Groups[5].Value; sec = m.Groups[6].Value; frac = m.Groups[7].Value; }
        else
        {
            m = Mdy.Match(s);
            if (!m.Success) return null;
            mo = int.Parse(m.Groups[1].Value); d = int.Parse(m.Groups[2].Value); y = int.Parse(m.Groups[3].Value); h = m.Groups[4].Value; mi = m.Groups[5].Value; sec = m.Groups[6].Value; ampm = m.Groups[7].Value;
        }
        if (mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo)) return null;
        if (h == "") return $"{y:0000}-{mo:00}-{d:00}";
        int hh = int.Parse(h);
        if (ampm != null && ampm != "") { hh %= 12; if (char.ToUpperInvariant(ampm[0]) == 'P') hh += 12; }
        int ms = frac == null || frac == "" ? 0 : int.Parse((frac + "000").Substring(0, 3));
        return $"{y:0000}-{mo:00}-{d:00} {hh:00}:{int.Parse(mi):00}:{(sec == "" ? 0 : int.Parse(sec)):00}.{ms:000}";
    }

    public static bool TryParse(string s, out DateTime d)
    {
        d = default;
        var n = Normalize(s.Trim());
        if (n == null) return false;
        return DateTime.TryParseExact(n, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
    }

    /// <summary>Collation of date columns: 'yyyy-MM-dd' equals 'yyyy-MM-dd 00:00:00.000', as SQL Server converts it.</summary>
    public static int Compare(string a, string b) => string.CompareOrdinal(Pad(a), Pad(b));

    static string Pad(string s) => s.Length == 10 && s[4] == '-' ? s + " 00:00:00.000" : s.Length == 19 && s[4] == '-' ? s + ".000" : s;
}

/// <summary>Column types of the schema's tables and views (name → SQL Server type text), shared by all sessions.</summary>
static class Catalog
{
    public static readonly Dictionary<string, Dictionary<string, string>> Objects = new(StringComparer.OrdinalIgnoreCase);
    public static readonly Dictionary<string, Procedure> Procedures = new(StringComparer.OrdinalIgnoreCase);

    public static string Column(string col, IEnumerable<string> tables)
    {
        foreach (var t in tables)
            if (Objects.TryGetValue(t, out var cols) && cols.TryGetValue(col, out var ty)) return ty;
        foreach (var cols in Objects.Values)
            if (cols.TryGetValue(col, out var ty)) return ty;
        return null;
    }
}

record Procedure(string Name, List<(string Name, string Type, string Default)> Params, string Body);

/// <summary>Rewrites one T-SQL statement into SQLite SQL.</summary>
class Rewriter
{
    readonly List<Tok> t;
    readonly IDictionary<string, object> pars;
    readonly List<string> tables;

    public Rewriter(List<Tok> tokens, IDictionary<string, object> parameters)
    {
        t = tokens;
        pars = parameters;
        tables = Tables(tokens);
    }

    public static List<string> Tables(List<Tok> t)
    {
        var r = new List<string>();
        for (int i = 0; i + 1 < t.Count; i++)
            if ((t[i].Is("FROM") || t[i].Is("JOIN") || t[i].Is("UPDATE") || t[i].Is("INTO") || t[i].Is("INSERT")) && t[i + 1].K == K.Ident)
                r.Add(t[i + 1].T);
        return r;
    }

    public string Rewrite() => Rw(0, t.Count);

    string Rw(int a, int b)
    {
        var o = new StringBuilder();
        string limit = null;
        for (int i = a; i < b; i++)
        {
            var k = t[i];
            string u = k.U;
            if (k.K == K.Ident && i + 1 < b && t[i + 1].K == K.LP && u != "OFFSET")
            {
                int c = Lexer.Match(t, i + 1);
                string f = Func(u, Lexer.Split(t, i + 2, c));
                if (f != null) { Add(o, f); i = c; continue; }
                if (u == "TOP") { limit = Rw(i + 2, c); i = c; continue; }
                Add(o, k.T + "(" + Rw(i + 2, c) + ")");
                i = c;
                continue;
            }
            switch (k.K)
            {
                case K.LP:
                    int c = Lexer.Match(t, i);
                    Add(o, "(" + Rw(i + 1, c) + ")");
                    i = c;
                    continue;
                case K.Str:
                    // Every string literal that parses as a date is rewritten to the stored form,
                    // even where SQL Server would keep it as text: SELECT '2020-1-5' returns
                    // '2020-01-05' here. A slash date is always read month first, whereas SQL
                    // Server follows the session's DATEFORMAT.
                    Add(o, Lexer.Quote(Dates.Normalize(k.T) ?? k.T));
                    continue;
                case K.Param:
                    if (!pars.ContainsKey(k.T)) throw new SqlError(137, $"Must declare the scalar variable \"{k.T}\".");
                    Add(o, "@" + k.T.Substring(1).ToUpperInvariant());
                    continue;
                case K.Op when k.T == "+":
                    Add(o, IsText(i - 1, a) && !IsNumber(i + 1) || IsText(i + 1, a) && !IsNumber(i - 1) ? "||" : "+");
                    continue;
            }
            if (u == "TOP" && i + 1 < b && t[i + 1].K == K.Num) { limit = t[++i].T; continue; }
            if (u == "OFFSET" && k.K == K.Ident)
            {
                int r1 = Find(i + 1, b, "ROWS", "ROW");
                string off = Rw(i + 1, r1), next = "-1";
                i = r1;
                if (i + 2 < b && t[i + 1].Is("FETCH"))
                {
                    int r2 = Find(i + 3, b, "ROWS", "ROW");
                    next = Rw(i + 3, r2);
                    i = r2 + (r2 + 1 < b && t[r2 + 1].Is("ONLY") ? 1 : 0);
                }
                Add(o, $"LIMIT {next} OFFSET {off}");
                continue;
            }
            if (u == "INSERT" && i + 1 < b && t[i + 1].K == K.Ident && !t[i + 1].Is("INTO")) { Add(o, "INSERT INTO"); continue; }
            // last_insert_rowid() is the rowid of the latest insert into any rowid table, and 0
            // before any insert. So it also changes after inserts into tables without an identity
            // column. SQL Server's @@IDENTITY is NULL until an identity value is generated and
            // ignores inserts into tables without one.
            if (u is "@@IDENTITY") { Add(o, "last_insert_rowid()"); continue; }
            // changes() counts only the rows changed by the latest INSERT, UPDATE or DELETE. SQL
            // Server's @@ROWCOUNT also counts the rows a SELECT returned and is reset by other
            // statements.
            if (u is "@@ROWCOUNT") { Add(o, "changes()"); continue; }
            if (k.K == K.Dot) { o.Append('.'); continue; }
            if (i > a && t[i - 1].K == K.Dot) { o.Append(k.K == K.Ident ? "[" + k.T + "]" : k.T); continue; }
            Add(o, k.K == K.Ident && !Keyword(k.T) && !k.T.StartsWith("@@") ? "[" + k.T + "]" : k.T);
        }
        if (limit != null) Add(o, "LIMIT " + limit);
        return o.ToString();
    }

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select","from","where","and","or","not","as","on","join","inner","left","right","full","outer","cross","group","by","order","asc","desc",
        "having","union","all","distinct","insert","into","values","update","set","delete","case","when","then","else","end","in","is","null",
        "like","between","exists","create","table","view","drop","primary","key","default","unique","check","constraint","references","foreign",
        "index","limit","offset","collate","nocase","begin","commit","rollback","transaction","immediate","escape","if","replace","ignore","with",
        "except","intersect","cast","integer","real","text","blob","rows","row","current_timestamp","current_date","autoincrement","natural","using"
    };

    // Identifiers are bracketed so that names SQLite reserves (e.g. Rows, Columns) still work, and an unknown name stays an error; keywords are not.
    public static bool Keyword(string w) => Keywords.Contains(w);

    void Add(StringBuilder o, string s)
    {
        if (o.Length > 0 && o[^1] != '.' && o[^1] != '(') o.Append(' ');
        o.Append(s);
    }

    int Find(int a, int b, params string[] words)
    {
        for (int i = a; i < b; i++)
        {
            if (t[i].K == K.LP) { i = Lexer.Match(t, i); continue; }
            if (words.Any(w => t[i].Is(w))) return i;
        }
        throw new SqlError(102, "Incorrect syntax near 'OFFSET'.");
    }

    bool IsText(int i, int a)
    {
        if (i < 0 || i >= t.Count) return false;
        var k = t[i];
        if (k.K == K.Str) return true;
        if (k.K == K.Param) return pars.TryGetValue(k.T, out var v) && v is string;
        if (k.K == K.Ident) { var ty = Catalog.Column(k.T, tables); return ty != null && Types.IsText(ty); }
        return false;
    }

    bool IsNumber(int i)
    {
        if (i < 0 || i >= t.Count) return false;
        var k = t[i];
        if (k.K == K.Num) return true;
        if (k.K == K.Param) return pars.TryGetValue(k.T, out var v) && v is long or int or decimal or double or bool;
        if (k.K == K.Ident) { var ty = Catalog.Column(k.T, tables); return ty != null && !Types.IsText(ty); }
        return false;
    }

    string Arg(List<(int, int)> args, int n) => Rw(args[n].Item1, args[n].Item2);

    string Func(string name, List<(int, int)> args)
    {
        switch (name)
        {
            case "ISNULL": return $"IFNULL({Arg(args, 0)}, {Arg(args, 1)})";
            case "GETDATE": return "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
            case "LEN": return $"length(rtrim({Arg(args, 0)}))";
            case "RIGHT": return $"substr({Arg(args, 0)}, -({Arg(args, 1)}))";
            case "DATEDIFF":
                string part = t[args[0].Item1].U;
                if (part is "DAY" or "DD" or "D")
                    return $"CAST(julianday(date({Arg(args, 2)})) - julianday(date({Arg(args, 1)})) AS INTEGER)";
                // Only the day part is carried here; every other DATEDIFF part fails with error
                // 50000, whereas SQL Server supports them all.
                throw new SqlError(50000, "DATEDIFF(" + part + ") is not carried by this stand-in.");
            case "CONVERT":
                string ty = string.Concat(t.GetRange(args[0].Item1, args[0].Item2 - args[0].Item1).Select(x => x.T)).ToUpperInvariant();
                string e = Arg(args, 1);
                // Exact types are cast to SQLite REAL. So CONVERT(decimal(10,2), x) yields a
                // binary float, neither limited to the target's scale nor rounded to it. SQL
                // Server returns an exact decimal rounded to the scale.
                if (ty.StartsWith("FLOAT") || ty.StartsWith("REAL") || ty.StartsWith("DECIMAL") || ty.StartsWith("NUMERIC") || ty.StartsWith("MONEY")) return $"CAST({e} AS REAL)";
                if (ty.EndsWith("INT") || ty == "BIT") return $"CAST({e} AS INTEGER)";
                if (ty == "DATE") return $"date({e})";
                if (ty.StartsWith("DATETIME") || ty == "SMALLDATETIME") return $"strftime('%Y-%m-%d %H:%M:%f', {e})";
                if (ty.Contains("CHAR"))
                {
                    // The declared length is ignored, so CONVERT(varchar(10), d, 120) returns the
                    // full 'yyyy-MM-dd HH:mm:ss' text; SQL Server cuts it to 10 characters. Only
                    // styles 20, 21, 23, 120 and 121 are known here, and any other fails with
                    // error 50000.
                    string style = args.Count > 2 ? t[args[2].Item1].T : null;
                    return style switch
                    {
                        null => $"CAST({e} AS TEXT)",
                        "23" => $"strftime('%Y-%m-%d', {e})",
                        "120" or "20" => $"strftime('%Y-%m-%d %H:%M:%S', {e})",
                        "121" or "21" => $"strftime('%Y-%m-%d %H:%M:%f', {e})",
                        _ => throw new SqlError(50000, "CONVERT style " + style + " is not carried by this stand-in.")
                    };
                }
                throw new SqlError(50000, "CONVERT to " + ty + " is not carried by this stand-in.");
        }
        return null;
    }

    /// <summary>SQL Server types of the named items of the statement's first select list (alias → type).</summary>
    public Dictionary<string, string> Hints() => Items(false);

    Dictionary<string, string> Items(bool firstOnly)
    {
        var r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int s = -1;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K == K.LP) { i = Lexer.Match(t, i); continue; }
            if (t[i].Is("SELECT")) { s = i + 1; break; }
        }
        if (s < 0) return r;
        if (s < t.Count && t[s].Is("DISTINCT")) s++;
        if (s < t.Count && t[s].Is("TOP")) s += t[s + 1].K == K.LP ? Lexer.Match(t, s + 1) - s + 1 : 2;
        int e = s;
        for (; e < t.Count; e++)
        {
            if (t[e].K == K.LP) { e = Lexer.Match(t, e); continue; }
            if (t[e].K == K.Semi || t[e].Is("FROM") || t[e].Is("WHERE") || t[e].Is("UNION") || t[e].Is("ORDER") || t[e].Is("GROUP") || t[e].Is("INTO")) break;
        }
        foreach (var (a, b) in Lexer.Split(t, s, e))
        {
            int end = b;
            string alias = null;
            if (b - a >= 2 && t[b - 1].K is K.Ident or K.Str && t[b - 2].Is("AS")) { alias = t[b - 1].T; end = b - 2; }
            else if (b - a >= 2 && t[b - 1].K == K.Ident && !t[b - 1].Is("END") && t[b - 2].K is K.RP or K.Str or K.Ident or K.Num) { alias = t[b - 1].T; end = b - 1; }
            else if (t[b - 1].K == K.Ident && (b - a == 1 || t[b - 2].K == K.Dot)) alias = t[b - 1].T;
            if (firstOnly) { r[""] = Infer(a, end); break; }
            if (alias == null) continue;
            var ty = Infer(a, end);
            if (ty != null) r[alias] = ty;
        }
        return r;
    }

    string Infer(int a, int b)
    {
        if (b <= a) return null;
        var k = t[a];
        if (b - a == 1)
        {
            if (k.K == K.Str) return "nvarchar";
            if (k.K == K.Num) return k.T.Contains('.') ? $"decimal(18,{k.T.Length - k.T.IndexOf('.') - 1})" : "int";
            if (k.K == K.Param) return pars.TryGetValue(k.T, out var v) ? Types.OfValue(v) : null;
            if (k.U == "@@IDENTITY") return "decimal(38,0)";
            if (k.K == K.Ident) return Catalog.Column(k.T, tables);
        }
        if (b - a == 3 && t[a + 1].K == K.Dot) return Catalog.Column(t[a + 2].T, tables);
        // top-level arithmetic: the widest operand type
        var ops = new List<(int, int)>();
        int s = a; bool mul = false, plus = false;
        for (int i = a; i < b; i++)
        {
            if (t[i].K == K.LP) { i = Lexer.Match(t, i); continue; }
            if (t[i].Is("CASE")) { while (i < b && !t[i].Is("END")) i++; continue; }
            if (t[i].K == K.Op && t[i].T is "+" or "-" or "*" or "/" or "%" && i > s) { ops.Add((s, i)); mul |= t[i].T == "*"; plus |= t[i].T == "+"; s = i + 1; }
        }
        if (ops.Count > 0)
        {
            ops.Add((s, b));
            var tys = ops.Select(x => Infer(x.Item1, x.Item2)).ToList();
            if (plus && tys.Any(x => x != null && Types.IsText(x))) return "nvarchar";
            if (tys.Any(x => x != null && x.StartsWith("float"))) return "float";
            var dec = tys.Where(x => x != null && x.StartsWith("decimal")).ToList();
            if (dec.Count > 0)
            {
                int sc = mul ? Math.Min(dec.Sum(Types.Scale), 10) : dec.Max(Types.Scale);
                return $"decimal(38,{sc})";
            }
            return tys.FirstOrDefault(x => x != null);
        }
        if (k.K == K.LP && Lexer.Match(t, a) == b - 1)
        {
            if (t[a + 1].Is("SELECT"))
            {
                var h = new Rewriter(t.GetRange(a + 1, b - a - 2), pars).Items(true);
                return h.Count == 1 ? h.Values.First() : null;
            }
            return Infer(a + 1, b - 1);
        }
        if (k.Is("CASE"))
        {
            for (int i = a; i < b; i++)
                if (t[i].Is("THEN"))
                {
                    int j = i + 1;
                    while (j < b && !(t[j].Is("WHEN") || t[j].Is("ELSE") || t[j].Is("END"))) { if (t[j].K == K.LP) j = Lexer.Match(t, j); j++; }
                    return Infer(i + 1, j);
                }
        }
        if (k.K == K.Ident && a + 1 < b && t[a + 1].K == K.LP && Lexer.Match(t, a + 1) == b - 1)
        {
            var args = Lexer.Split(t, a + 2, b - 1);
            switch (k.U)
            {
                case "CONVERT":
                case "CAST":
                    string ty = k.U == "CAST" ? string.Join("", t.GetRange(args[0].Item1, args[0].Item2 - args[0].Item1).SkipWhile(x => !x.Is("AS")).Skip(1).Select(x => x.T))
                                              : string.Join("", t.GetRange(args[0].Item1, args[0].Item2 - args[0].Item1).Select(x => x.T));
                    return Types.Normalize(ty);
                case "COUNT": case "LEN": case "DATEDIFF": case "CHARINDEX": return "int";
                case "GETDATE": return "datetime";
                case "SUM": case "MAX": case "MIN": case "AVG": case "ISNULL": case "ABS": case "ROUND":
                    return args.Count > 0 ? Infer(args[0].Item1, args[0].Item2) : null;
                case "RIGHT": case "LEFT": case "REPLACE": case "SUBSTRING": case "UPPER": case "LOWER": case "LTRIM": case "RTRIM":
                    return "nvarchar";
            }
        }
        return null;
    }
}

static class Types
{
    public static bool IsText(string ty) => ty.Contains("char") || ty.Contains("text") || ty == "uniqueidentifier" || ty == "xml";
    public static bool IsDate(string ty) => ty.StartsWith("date") || ty == "smalldatetime";

    public static int Scale(string ty)
    {
        var m = Regex.Match(ty, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
        return m.Success ? int.Parse(m.Groups[1].Value) : 0;
    }

    public static string Normalize(string ty)
    {
        ty = ty.Trim().ToLowerInvariant().Replace(" ", "");
        if (ty == "integer") return "int";
        if (ty.StartsWith("decimal") || ty.StartsWith("numeric")) return ty.Contains('(') ? "decimal" + ty.Substring(ty.IndexOf('(')).Replace("numeric", "") : "decimal(18,0)";
        if (ty == "money" || ty == "smallmoney") return "decimal(19,4)";
        return ty;
    }

    public static string OfValue(object v) => v switch
    {
        string => "nvarchar",
        int => "int",
        long => "bigint",
        decimal d => $"decimal(38,{(decimal.GetBits(d)[3] >> 16) & 0xFF})",
        double => "float",
        DateTime => "datetime",
        bool => "bit",
        byte[] => "varbinary",
        _ => null
    };
}

/// <summary>Translates the schema's T-SQL DDL (create table / view / procedure) for SQLite.</summary>
static class Ddl
{
    /// <summary>Splits a script into batches at lines holding only GO.</summary>
    public static IEnumerable<string> Batches(string script) =>
        Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(x => x.Trim().Length > 0);

    public static List<List<Tok>> Statements(List<Tok> t)
    {
        var r = new List<List<Tok>>();
        int s = 0;
        for (int i = 0; i <= t.Count; i++)
        {
            if (i < t.Count && t[i].K == K.LP) { i = Lexer.Match(t, i); continue; }
            bool starter = i < t.Count && i > s && (t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE")) && !t[i - 1].Is("ON");
            if (i == t.Count || t[i].K == K.Semi || starter)
            {
                if (i > s) r.Add(t.GetRange(s, i - s));
                s = starter ? i : i + 1;
            }
        }
        return r;
    }

    /// <summary>Returns SQLite DDL for a create statement (null for a procedure, which is kept in the catalog).</summary>
    public static string Translate(List<Tok> t, string text)
    {
        if (t.Count > 2 && t[0].Is("CREATE") && t[1].Is("TABLE")) return Table(t);
        if (t.Count > 2 && t[0].Is("CREATE") && t[1].Is("VIEW")) return View(t);
        if (t.Count > 2 && t[0].Is("CREATE") && (t[1].Is("PROCEDURE") || t[1].Is("PROC"))) { Proc(t, text); return null; }
        return null;
    }

    static string Table(List<Tok> t)
    {
        string name = t[2].T;
        int open = 3;
        if (t[3].K == K.Dot) { name = t[4].T; open = 5; }
        int close = Lexer.Match(t, open);
        var cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var defs = new List<string>();
        var items = Lexer.Split(t, open + 1, close);
        bool hasIdentity = items.Any(x => Enumerable.Range(x.Item1, x.Item2 - x.Item1).Any(i => t[i].Is("IDENTITY")));
        foreach (var (a, b) in items)
        {
            if (t[a].Is("CONSTRAINT") || t[a].Is("PRIMARY") || t[a].Is("UNIQUE") || t[a].Is("FOREIGN") || t[a].Is("CHECK"))
            {
                // When any column is an IDENTITY, every PRIMARY KEY clause is dropped, because the
                // identity column becomes SQLite's INTEGER PRIMARY KEY. A key declared on other
                // columns is then not enforced, unlike in SQL Server.
                if (hasIdentity && Enumerable.Range(a, b - a).Any(i => t[i].Is("PRIMARY"))) continue;
                defs.Add(string.Join(" ", t.GetRange(a, b - a).Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).Select(x => x.K == K.Ident && !Rewriter.Keyword(x.T) ? "\"" + x.T + "\"" : x.T)));
                continue;
            }
            string col = t[a].T;
            int i = a + 1;
            var ty = new StringBuilder(t[i++].T);
            if (i < b && t[i].K == K.LP) { int c = Lexer.Match(t, i); ty.Append(string.Concat(t.GetRange(i, c - i + 1).Select(x => x.T))); i = c + 1; }
            string tsql = Types.Normalize(ty.ToString().Replace("(max)", "", StringComparison.OrdinalIgnoreCase).Replace("(MAX)", ""));
            cols[col] = tsql;
            bool identity = false, pk = false;
            var rest = new StringBuilder();
            for (; i < b; i++)
            {
                // The seed and increment of IDENTITY(seed, increment) are skipped, so numbering
                // follows SQLite AUTOINCREMENT. SQL Server starts at the seed and steps by the
                // increment.
                if (t[i].Is("IDENTITY")) { identity = true; if (i + 1 < b && t[i + 1].K == K.LP) i = Lexer.Match(t, i + 1); continue; }
                if (t[i].Is("PRIMARY")) { pk = true; i++; continue; }
                if (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) continue;
                // A declared collation is dropped. Text columns get NOCASE and date columns get DT
                // below, whatever collation the script named.
                if (t[i].Is("COLLATE")) { i++; continue; }
                if (t[i].Is("DEFAULT"))
                {
                    int e = i + 1;
                    if (t[e].K == K.LP) e = Lexer.Match(t, e) + 1;
                    else if (t[e].K == K.Ident && e + 1 < b && t[e + 1].K == K.LP) e = Lexer.Match(t, e + 1) + 1;
                    else e += t[e].K == K.Op ? 2 : 1;
                    rest.Append(" DEFAULT (" + new Rewriter(t.GetRange(i + 1, e - i - 1), new Dictionary<string, object>()).Rewrite() + ")");
                    i = e - 1;
                    continue;
                }
                rest.Append(' ').Append(t[i].T);
            }
            string decl;
            // SQLite does not enforce declared lengths such as nvarchar(50), so longer values are
            // stored where SQL Server raises a truncation error. NOCASE folds only ASCII letters,
            // so comparisons of other letters stay case-sensitive, unlike SQL Server's
            // case-insensitive collations.
            if (identity) { decl = "INTEGER PRIMARY KEY AUTOINCREMENT"; cols[col] = "int"; }
            else decl = tsql.Replace("(max)", "") + (Types.IsText(tsql) ? " COLLATE NOCASE" : Types.IsDate(tsql) ? " COLLATE DT" : "") + (pk && !hasIdentity ? " PRIMARY KEY" : "");
            defs.Add($"\"{col}\" {decl}{rest}");
        }
        Catalog.Objects[name] = cols;
        return $"CREATE TABLE \"{name}\" ({string.Join(", ", defs)})";
    }

    static string View(List<Tok> t)
    {
        string name = t[2].T;
        int asAt = 3;
        if (t[3].K == K.Dot) { name = t[4].T; asAt = 5; }
        var body = t.GetRange(asAt + 1, t.Count - asAt - 1);
        var rw = new Rewriter(body, new Dictionary<string, object>());
        string sql = rw.Rewrite();
        Catalog.Objects[name] = rw.Hints();
        return $"CREATE VIEW \"{name}\" AS {sql}";
    }

    static void Proc(List<Tok> t, string text)
    {
        string name = t[2].T;
        int i = 3;
        if (t[3].K == K.Dot) { name = t[4].T; i = 5; }
        var ps = new List<(string, string, string)>();
        int asAt = i;
        while (asAt < t.Count && !t[asAt].Is("AS")) asAt++;
        int a = i, b = asAt;
        if (a < b && t[a].K == K.LP && Lexer.Match(t, a) == b - 1) { a++; b--; }
        foreach (var (s, e) in Lexer.Split(t, a, b))
        {
            int j = s + 1;
            var ty = new StringBuilder(t[j++].T);
            if (j < e && t[j].K == K.LP) { int c = Lexer.Match(t, j); ty.Append(string.Concat(t.GetRange(j, c - j + 1).Select(x => x.T))); j = c + 1; }
            string def = j + 1 < e && t[j].K == K.Op && t[j].T == "=" ? t[j + 1].T : null;
            ps.Add((t[s].T, Types.Normalize(ty.ToString()), def));
        }
        var body = t.GetRange(asAt + 1, t.Count - asAt - 1);
        if (body.Count > 1 && body[0].Is("BEGIN") && body[^1].Is("END")) body = body.GetRange(1, body.Count - 2);
        Catalog.Procedures[name] = new Procedure(name, ps, string.Join(" ", body.Select(x => x.K == K.Str ? Lexer.Quote(x.T) : x.T)));
    }
}
