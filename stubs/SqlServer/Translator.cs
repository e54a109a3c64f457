// A stand-in for SQL Server that forwards to PostgreSQL: this file turns T-SQL text into PostgreSQL
// statements. It tokenizes, nests the tokens by parentheses, splits statements and rewrites the
// dialect differences on the token tree (no regexes on whole statements). Functions that PostgreSQL
// lacks (datediff, stuff, patindex, ...) are created at start by Compat.cs, so many calls pass as they are.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum K { Word, QName, Str, Num, Var, Op, Group, Raw }

sealed class Node
{
    public K Kind; public string Text; public List<Node> Kids;
    public Node(K k, string t) { Kind = k; Text = t; }
    public static Node G(List<Node> kids) => new(K.Group, "") { Kids = kids };
    public static Node R(string t) => new(K.Raw, t);
    public static Node S(string t) => new(K.Str, t);
    public bool Is(string w) => Kind == K.Word && string.Equals(w, Text, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => Kind == K.Op && Text == o;
    public bool IsName => Kind == K.Word || Kind == K.QName;
}

/// <summary>One translated statement. Names: output column names in the query's spelling ("*" for a
/// star, null for an unnamed expression), or null when the statement returns no rows.</summary>
sealed class Stmt
{
    public string Kind = "other", Sql = "", Source = "";
    public List<string> Names;
    public Dictionary<string, string> Aliases;
}

sealed class SqlError(string msg) : Exception(msg);

sealed class Translator
{
    /// <summary>Column spellings seen in the schema's DDL (lower case to spelling), for "select *".</summary>
    public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Spellings = new();
    /// <summary>PostgreSQL type of each column the DDL created ("table.column" in lower case).</summary>
    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> ColumnTypes = new();

    /// <summary>T-SQL turns '' (or blanks) assigned to a number into 0 and to a datetime into 1900-01-01:
    /// the same for a blank string literal (or parameter) set into such a column by INSERT or UPDATE.</summary>
    static void Blank(List<Node> val, string table, Node col)
    {
        if (val.Count != 1 || val[0].Kind != K.Str || !string.IsNullOrWhiteSpace(val[0].Text) || !col.IsName) return;
        if (!ColumnTypes.TryGetValue(table.ToLowerInvariant() + "." + col.Text.ToLowerInvariant(), out var t)) return;
        if (t.StartsWith("timestamp") || t == "date") val[0] = Node.S("1900-01-01");
        else if (t is "integer" or "bigint" or "smallint" or "real" or "double precision" || t.StartsWith("numeric")) val[0] = new Node(K.Num, "0");
    }

    static readonly HashSet<string> PgReserved = new(StringComparer.OrdinalIgnoreCase) {
        "all","analyse","analyze","and","any","array","as","asc","asymmetric","both","case","cast","check","collate",
        "column","constraint","create","current_catalog","current_date","current_role","current_time","current_timestamp",
        "current_user","default","deferrable","desc","distinct","do","else","end","except","false","fetch","for",
        "foreign","from","grant","group","having","in","initially","intersect","into","lateral","leading","limit",
        "localtime","localtimestamp","not","null","offset","on","only","or","order","placing","primary","references",
        "returning","select","session_user","some","symmetric","table","then","to","trailing","true","union","unique",
        "user","using","variadic","when","where","window","with","authorization","binary","collation","concurrently",
        "cross","current_schema","freeze","full","ilike","inner","is","isnull","join","left","like","natural","notnull",
        "outer","overlaps","right","similar","tablesample","verbose" };
    static readonly HashSet<string> ClauseWords = new(StringComparer.OrdinalIgnoreCase) {
        "from","into","where","group","having","order","for","option","union","except","intersect","window","offset" };
    static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase) {
        "end","null","asc","desc","distinct","all","on","where","from","join","inner","left","right","full","cross",
        "outer","group","order","having","union","with","option","set","values","select","and","or","not","then","else","when" };
    static readonly HashSet<string> Dangling = new(StringComparer.OrdinalIgnoreCase) {
        "and","or","not","then","else","when","select","distinct","all","on","where","from","as","in","is","like",
        "between","case","by","top","set","values","exists" };
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase) {
        "nolock","readuncommitted","readcommitted","updlock","rowlock","holdlock","readpast","tablock","tablockx",
        "xlock","paglock","nowait","serializable","repeatableread","index","forceseek" };

    readonly Dictionary<string, string> aliases = new();

    // ---------------------------------------------------------------- entry points

    public static List<Stmt> Translate(string sql, Dictionary<string, Node> pars = null) => new Translator().Run(sql, pars);

    List<Stmt> Run(string sql, Dictionary<string, Node> pars)
    {
        var flat = Lex(sql);
        var t = new List<Node>();
        for (int i = 0; i < flat.Count; i++)
        {
            var n = flat[i];
            if (n.Kind == K.Var)
            {
                var key = n.Text.ToLowerInvariant();
                // @@IDENTITY is read as scope_identity() here, so the two always agree; in SQL
                // Server @@IDENTITY also sees identity values that triggers create.
                if (key == "@@identity") { t.Add(Node.R("scope_identity()")); continue; }
                if (key == "@@rowcount") { t.Add(Node.R("tsql_rowcount()")); continue; }
                // @@ERROR is always 0 in this stub; SQL Server gives the error number of the last
                // statement.
                if (key == "@@error") { t.Add(new Node(K.Num, "0")); continue; }
                if (pars != null && pars.TryGetValue(key, out var v)) { t.Add(v); continue; }
                if (!key.StartsWith("@@")) throw new SqlError($"Must declare the scalar variable \"{n.Text}\".");
            }
            // db..name and dbo. prefixes go: tables live in PostgreSQL's public schema
            if (n.IsName && i + 2 < flat.Count && flat[i + 1].IsOp(".") && flat[i + 2].IsOp(".")) { i += 2; continue; }
            if (n.IsName && n.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < flat.Count && flat[i + 1].IsOp("."))
            {
                // A database name written before "dbo." goes with it, so a table named in another
                // database is the same table as in the current one, unlike in SQL Server.
                if (t.Count >= 2 && t[^1].IsOp(".") && t[^2].IsName) t.RemoveRange(t.Count - 2, 2);
                i++; continue;
            }
            t.Add(n);
        }
        var res = new List<Stmt>();
        foreach (var s in Split(Nest(t)))
        {
            var st = Statement(s);
            st.Aliases = aliases;
            res.Add(st);
        }
        return res;
    }

    // ---------------------------------------------------------------- tokens

    static bool IdStart(char c) => char.IsLetter(c) || c == '_' || c == '#' || c > 127;
    static bool IdPart(char c) => IdStart(c) || char.IsDigit(c) || c == '$' || c == '@';

    static List<Node> Lex(string s)
    {
        var r = new List<Node>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c) || c == '\0') { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; } else { i++; break; } }
                    else sb.Append(s[i++]);
                }
                r.Add(Node.S(sb.ToString()));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (i >= n) throw new SqlError("Unclosed quoted identifier.");
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; } else { i++; break; } }
                    else sb.Append(s[i++]);
                }
                r.Add(new Node(K.QName, sb.ToString()));
                continue;
            }
            if (c == '$' && i + 1 < n && (s[i + 1] == '$' || IdStart(s[i + 1])))
            {
                // a PostgreSQL dollar-quoted body ($$ ... $$ or $tag$ ... $tag$) passes through whole
                int t = s.IndexOf('$', i + 1);
                var tag = t > 0 ? s[i..(t + 1)] : "";
                int end = tag.Length > 1 && tag[1..^1].All(IdPart) ? s.IndexOf(tag, t + 1, StringComparison.Ordinal) : -1;
                if (end > 0) { r.Add(Node.R(s[i..(end + tag.Length)])); i = end + tag.Length; continue; }
            }
            if (c == '@')
            {
                int j = i + 1;
                if (j < n && s[j] == '@') j++;
                while (j < n && IdPart(s[j])) j++;
                r.Add(new Node(K.Var, s[i..j]));
                i = j; continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int j = i;
                if (c == '0' && j + 1 < n && (s[j + 1] == 'x' || s[j + 1] == 'X'))
                {
                    j += 2;
                    while (j < n && Uri.IsHexDigit(s[j])) j++;
                    r.Add(Node.R("'\\x" + s[(i + 2)..j] + "'::bytea"));
                    i = j; continue;
                }
                while (j < n && char.IsDigit(s[j])) j++;
                if (j < n && s[j] == '.') { j++; while (j < n && char.IsDigit(s[j])) j++; }
                if (j + 1 < n && (s[j] == 'e' || s[j] == 'E') && (char.IsDigit(s[j + 1]) || ((s[j + 1] == '-' || s[j + 1] == '+') && j + 2 < n && char.IsDigit(s[j + 2]))))
                {
                    j += 2;
                    while (j < n && char.IsDigit(s[j])) j++;
                }
                r.Add(new Node(K.Num, s[i..j]));
                i = j; continue;
            }
            if (IdStart(c))
            {
                int j = i;
                while (j < n && IdPart(s[j])) j++;
                r.Add(new Node(K.Word, s[i..j]));
                i = j; continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "::" or "||" or "+=" or "-=" or "*=" or "/=" or "%=" or "&=" or "|=" or "^=")
            {
                r.Add(new Node(K.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                i += 2; continue;
            }
            r.Add(new Node(K.Op, c.ToString()));
            i++;
        }
        return r;
    }

    static List<Node> Nest(List<Node> flat)
    {
        var stack = new Stack<List<Node>>();
        var cur = new List<Node>();
        foreach (var t in flat)
        {
            if (t.IsOp("(")) { stack.Push(cur); cur = new List<Node>(); }
            else if (t.IsOp(")"))
            {
                if (stack.Count == 0) throw new SqlError("Incorrect syntax near ')'.");
                var g = Node.G(cur);
                cur = stack.Pop();
                cur.Add(g);
            }
            else cur.Add(t);
        }
        if (stack.Count > 0) throw new SqlError("Incorrect syntax: a '(' is not closed.");
        return cur;
    }

    public static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static bool Plain(string s) => s.Length > 0 && (char.IsAsciiLetter(s[0]) || s[0] == '_') && s.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '_');

    static string NameSql(string s) => Plain(s) && !PgReserved.Contains(s) ? s : Quote(s);

    public static string Render(List<Node> seq)
    {
        var sb = new StringBuilder();
        Render(seq, sb);
        return sb.ToString();
    }

    static void Render(List<Node> seq, StringBuilder sb)
    {
        Node prev = null;
        foreach (var n in seq)
        {
            if (prev != null && !(n.IsOp(",") || n.IsOp(".") || prev.IsOp(".") || (n.Kind == K.Group && (prev.IsName || prev.Kind == K.Raw))))
                sb.Append(' ');
            switch (n.Kind)
            {
                case K.Word: sb.Append(prev != null && prev.IsOp(".") && PgReserved.Contains(n.Text) ? Quote(n.Text) : n.Text); break;
                case K.QName: sb.Append(NameSql(n.Text)); break;
                case K.Str: sb.Append('\'').Append(n.Text.Replace("'", "''")).Append('\''); break;
                case K.Group: sb.Append('('); Render(n.Kids, sb); sb.Append(')'); break;
                default: sb.Append(n.Text); break;
            }
            prev = n;
        }
    }

    // ---------------------------------------------------------------- helpers on node lists

    static List<List<Node>> SplitCommas(List<Node> seq)
    {
        var r = new List<List<Node>> { new() };
        foreach (var n in seq) { if (n.IsOp(",")) r.Add(new List<Node>()); else r[^1].Add(n); }
        return r;
    }

    static List<Node> Join(IEnumerable<List<Node>> parts, string sep = ",")
    {
        var r = new List<Node>();
        foreach (var p in parts) { if (r.Count > 0) r.Add(new Node(K.Op, sep)); r.AddRange(p); }
        return r;
    }

    static int Find(List<Node> q, int from, params string[] words)
    {
        for (int i = from; i < q.Count; i++)
            foreach (var w in words) if (q[i].Is(w)) return i;
        return -1;
    }

    static string NameText(Node n) => n.Kind is K.Word or K.QName or K.Str ? n.Text : null;

    static List<Node> L(params Node[] ns) => new(ns);

    static List<Node> Call(string fn, params List<Node>[] args) => L(Node.R(fn), Node.G(Join(args)));

    // ---------------------------------------------------------------- statements

    static IEnumerable<List<Node>> Split(List<Node> tree)
    {
        var cur = new List<Node>();
        string kind = null;
        bool insertHasBody = false;
        for (int i = 0; i < tree.Count; i++)
        {
            var n = tree[i];
            // GO ends a statement here, while SQL Server itself rejects GO: only client tools such
            // as sqlcmd treat it as a batch separator.
            if (n.IsOp(";") || (n.Is("go") && (cur.Count == 0 || !cur[^1].IsOp("."))))
            {
                if (cur.Count > 0) yield return cur;
                cur = new List<Node>(); kind = null; insertHasBody = false;
                continue;
            }
            if (cur.Count > 0 && n.Kind == K.Word && StartsStatement(n, tree, i, kind, insertHasBody, cur))
            {
                yield return cur;
                cur = new List<Node>(); kind = null; insertHasBody = false;
            }
            if (cur.Count == 0) kind = n.Kind == K.Word ? n.Text.ToLowerInvariant() : "";
            else if (kind == "insert" && (n.Is("values") || n.Is("select") || n.Is("default"))) insertHasBody = true;
            cur.Add(n);
        }
        if (cur.Count > 0) yield return cur;
    }

    static bool StartsStatement(Node n, List<Node> tree, int i, string kind, bool insertHasBody, List<Node> cur)
    {
        var prev = cur[^1];
        var next = i + 1 < tree.Count ? tree[i + 1] : null;
        switch (n.Text.ToLowerInvariant())
        {
            case "insert": case "truncate": case "merge": case "declare": case "exec": case "execute": case "print":
            case "commit": case "use":
                return true;
            case "update": case "delete":
                return !prev.Is("on") && !prev.Is("for");
            case "drop": case "alter": case "create":
                return true;
            case "rollback":
                return !prev.Is("on");
            case "begin":
                return next != null && (next.Is("tran") || next.Is("transaction"));
            case "set":
                return kind != "update" && kind != "merge" && next != null && next.Kind == K.Word && !prev.Is("on");
            case "select":
                if (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect") || prev.Is("as")) return false;
                if (kind == "insert") return insertHasBody;
                // WITH name AS (...) SELECT: the query after the last common table expression
                if (kind == "with" && prev.Kind == K.Group && cur.Count >= 2 && cur[^2].Is("as")) return false;
                if (kind is "create" or "alter") return false;
                return true;
        }
        return false;
    }

    Stmt Statement(List<Node> s)
    {
        var w = s[0].Kind == K.Word ? s[0].Text.ToLowerInvariant() : "";
        var st = new Stmt { Source = Render(s) };
        switch (w)
        {
            case "set" when s.Count == 4 && s[1].Is("identity_insert") && s[3].Is("off") && s[2].IsName:
                // explicit ids went in: the identity continues after the highest, as SQL Server's does
                st.Kind = "other"; st.Sql = $"CALL tsql_reseed_identity('{s[2].Text.Replace("'", "''")}')"; return st;
            case "set": case "use": case "print":
                // SET options, USE and PRINT do nothing in this stub: no session option changes,
                // the database stays the same, and PRINT sends the client no message as SQL Server
                // does; SET IDENTITY_INSERT ON lands here too, as identity columns here take
                // explicit values anyway.
                st.Kind = "noop"; return st;
            case "begin":
                st.Kind = "begin"; return st;
            case "commit":
                st.Kind = "commit"; return st;
            case "rollback":
                st.Kind = "rollback"; return st;
            case "create":
                return Create(s, st);
            case "alter":
                return Alter(s, st);
            case "insert":
                return Insert(s, st);
            case "update":
                return Update(s, st);
            case "delete":
                return Delete(s, st);
        }
        st.Kind = w is "select" or "with" || (s[0].Kind == K.Group && s[0].Kids.Exists(x => x.Is("select"))) ? "select" : w;
        var names = Rewrite(s, true);
        if (st.Kind == "select") st.Names = names;
        st.Sql = Render(s);
        return st;
    }

    // ---------------------------------------------------------------- generic rewriting

    /// <summary>Rewrites one level (a statement or a parenthesized group) in place, then its groups.
    /// Returns the output names of its first select when top is set.</summary>
    List<string> Rewrite(List<Node> q, bool top)
    {
        List<string> names = null;
        if (q.Exists(n => n.Is("select"))) names = Selects(q, top);
        Exprs(q);
        foreach (var n in q.ToList()) if (n.Kind == K.Group) Rewrite(n.Kids, false);
        return names;
    }

    List<string> Selects(List<Node> q, bool top)
    {
        var cores = new List<(int s, int e)>();
        int start = -1;
        for (int i = 0; i < q.Count; i++)
        {
            if (q[i].Is("select") && start < 0) start = i;
            else if ((q[i].Is("union") || q[i].Is("except") || q[i].Is("intersect")) && start >= 0) { cores.Add((start, i)); start = -1; }
        }
        if (start >= 0) cores.Add((start, q.Count));
        if (cores.Count > 1) UnionBlanks(q, cores);
        List<string> names = null;
        for (int k = cores.Count - 1; k >= 0; k--)
        {
            var (s, e) = cores[k];
            var core = q.GetRange(s, e - s);
            var n = Core(core, cores.Count > 1, k == 0 && top);
            if (k == 0) names = n;
            q.RemoveRange(s, e - s);
            q.InsertRange(s, core);
        }
        return top ? names : null;
    }

    /// <summary>A blank literal that one UNION branch selects where another branch selects a table column
    /// of a number or datetime type takes that type as T-SQL converts it ('' is 0 or 1900-01-01);
    /// PostgreSQL would refuse '' as a number.</summary>
    static void UnionBlanks(List<Node> q, List<(int s, int e)> cores)
    {
        var branches = new List<(List<List<Node>> items, List<Node> from)>();
        foreach (var (s, e) in cores)
        {
            int i = s + 1;
            if (i < e && (q[i].Is("distinct") || q[i].Is("all"))) i++;
            if (i + 1 < e && q[i].Is("top")) i += 2;
            int le = i;
            while (le < e && !(q[le].Kind == K.Word && ClauseWords.Contains(q[le].Text))) le++;
            int fe = le + 1;
            while (fe < e && !(q[fe].Is("where") || q[fe].Is("group") || q[fe].Is("order") || q[fe].Is("having") || q[fe].Is("option"))) fe++;
            var from = le < e && q[le].Is("from") ? q.GetRange(le + 1, fe - le - 1) : [];
            branches.Add((SplitCommas(q.GetRange(i, le - i)).Select(it => Item(it).expr).ToList(), from));
        }
        for (int k = 0; k < branches[0].items.Count; k++)
        {
            string type = null;
            foreach (var (items, from) in branches)
            {
                if (k >= items.Count || type != null) continue;
                var x = items[k];
                string col = x.Count == 1 && x[0].IsName ? x[0].Text : x.Count == 3 && x[0].IsName && x[1].IsOp(".") && x[2].IsName ? x[2].Text : null;
                if (col == null) continue;
                var tables = x.Count == 3 ? [FindTarget(from, x[0].Text).table?[^1].Text] : from.Where(n => n.IsName).Select(n => n.Text);
                foreach (var t in tables)
                    if (t != null && type == null && ColumnTypes.TryGetValue(t.ToLowerInvariant() + "." + col.ToLowerInvariant(), out var ct)) type = ct;
            }
            if (type == null) continue;
            foreach (var (items, _) in branches)
                if (k < items.Count && items[k] is [{ Kind: K.Str } blank] && string.IsNullOrWhiteSpace(blank.Text))
                {
                    if (type.StartsWith("timestamp") || type == "date") blank.Text = "1900-01-01";
                    else if (type is "integer" or "bigint" or "smallint" or "real" or "double precision" || type.StartsWith("numeric")) { blank.Kind = K.Num; blank.Text = "0"; }
                }
        }
    }

    /// <summary>One SELECT ... up to a set operator: TOP, the select list (aliases), FOR XML PATH,
    /// OFFSET/FETCH. Changes c in place.</summary>
    List<string> Core(List<Node> c, bool multi, bool wantNames)
    {
        int i = 1;
        bool distinct = false;
        if (i < c.Count && (c[i].Is("distinct") || c[i].Is("all"))) { distinct = c[i].Is("distinct"); i++; }
        List<Node> limit = null;
        if (i < c.Count && c[i].Is("top"))
        {
            int cnt = 2;
            limit = i + 1 < c.Count ? L(c[i + 1]) : null;
            // TOP n PERCENT drops the limit altogether, so all rows come back rather than that
            // share of them.
            if (i + cnt < c.Count && c[i + cnt].Is("percent")) { cnt++; limit = null; }
            // WITH TIES is dropped: exactly n rows come back, without the further rows that tie
            // with the last one, which SQL Server adds.
            if (i + cnt + 1 < c.Count && c[i + cnt].Is("with") && c[i + cnt + 1].Is("ties")) cnt += 2;
            c.RemoveRange(i, cnt);
        }
        int le = i;
        while (le < c.Count && !(c[le].Kind == K.Word && ClauseWords.Contains(c[le].Text))) le++;
        var items = SplitCommas(c.GetRange(i, le - i));
        var names = new List<string>();
        var exprs = new List<List<Node>>();
        var outItems = new List<List<Node>>();
        foreach (var item in items)
        {
            if (item.Count == 0) throw new SqlError("Incorrect syntax near ','.");
            var (expr, alias, name) = Item(item);
            names.Add(name);
            exprs.Add(expr);
            if (alias != null) aliases.TryAdd(alias.ToLowerInvariant(), alias);
            outItems.Add(alias != null ? [.. expr, Node.R("AS"), Node.R(Quote(alias))] : expr);
        }
        var tail = c.GetRange(le, c.Count - le);
        // FOR XML PATH('') turns the rows into one string: string_agg over the (single) item
        int fx = -1;
        for (int j = 0; j + 1 < tail.Count; j++) if (tail[j].Is("for") && tail[j + 1].Is("xml")) { fx = j; break; }
        if (fx >= 0)
        {
            int ob = -1;
            for (int j = 0; j + 1 < fx; j++) if (tail[j].Is("order") && tail[j + 1].Is("by")) { ob = j; break; }
            var agg = new List<Node>();
            if (distinct) agg.Add(Node.R("DISTINCT"));
            var one = exprs.Count == 1 ? exprs[0] : Call("concat", exprs.ToArray());
            int gb = Find(tail.GetRange(0, fx), 0, "group");
            if (gb >= 0)
            {
                // with GROUP BY the groups' rows (in group order unless ordered) are joined into one string
                var inner = L(c[0]);
                inner.AddRange([.. one, Node.R("AS v"), .. tail.GetRange(0, fx)]);
                int he = Find(tail.GetRange(0, fx), gb, "having");
                if (ob < 0) inner.AddRange([Node.R("ORDER BY"), .. tail.GetRange(gb + 2, (he >= 0 ? he : fx) - gb - 2)]);
                one = L(Node.R("v"));
                tail = L(Node.R("FROM"), Node.G(inner), Node.R("g"));
                fx = tail.Count;
                ob = -1;
            }
            agg.AddRange(L(Node.R("CAST"), Node.G([.. one, Node.R("AS text")]), new Node(K.Op, ","), Node.S("")));
            if (ob >= 0) { agg.Add(Node.R("ORDER BY")); agg.AddRange(tail.GetRange(ob + 2, fx - ob - 2)); }
            tail = ob >= 0 ? tail.GetRange(0, ob) : tail.GetRange(0, fx);
            outItems = [L(Node.R("string_agg"), Node.G(agg))];
            distinct = false;
            names = [null];
        }
        // OFFSET x ROWS FETCH NEXT y ROWS ONLY: PostgreSQL wants single values, so expressions get parentheses
        for (int j = 0; j < tail.Count; j++)
        {
            if (!(tail[j].Is("offset") || (tail[j].Is("fetch") && j + 1 < tail.Count && (tail[j + 1].Is("next") || tail[j + 1].Is("first"))))) continue;
            int a = tail[j].Is("fetch") ? j + 2 : j + 1, b = a;
            while (b < tail.Count && !tail[b].Is("rows") && !tail[b].Is("row")) b++;
            if (b - a > 1) { var g = Node.G(tail.GetRange(a, b - a)); tail.RemoveRange(a, b - a); tail.Insert(a, g); }
        }
        int opt = Find(tail, 0, "option");
        // OPTION (...) query hints are removed and have no effect here.
        if (opt >= 0 && opt + 1 < tail.Count && tail[opt + 1].Kind == K.Group) tail.RemoveRange(opt, 2);
        var res = new List<Node> { c[0] };
        if (distinct) res.Add(Node.R("DISTINCT"));
        res.AddRange(Join(outItems));
        res.AddRange(tail);
        if (limit != null) res.AddRange([Node.R("LIMIT"), .. limit]);
        c.Clear();
        if (limit != null && multi) c.Add(Node.G(res)); else c.AddRange(res);
        return wantNames ? names : null;
    }

    /// <summary>Splits a select item into expression and alias; name is what SQL Server would call the column.</summary>
    static (List<Node> expr, string alias, string name) Item(List<Node> it)
    {
        if (it.Count >= 3 && (it[0].IsName || it[0].Kind == K.Str) && it[1].IsOp("="))
            return (it.GetRange(2, it.Count - 2), it[0].Text, it[0].Text);
        if (it.Count >= 3 && it[^2].Is("as") && NameText(it[^1]) != null)
            return (it.GetRange(0, it.Count - 2), it[^1].Text, it[^1].Text);
        if (it.Count >= 2 && (it[^1].Kind is K.QName or K.Str || (it[^1].Kind == K.Word && !NotAlias.Contains(it[^1].Text)))
            && it[^2].Kind != K.Op && !(it[^2].Kind == K.Word && Dangling.Contains(it[^2].Text)))
            return (it.GetRange(0, it.Count - 1), it[^1].Text, it[^1].Text);
        if (it[^1].IsOp("*")) return (it, null, "*");
        bool colref = it.Count % 2 == 1;
        for (int k = 0; k < it.Count && colref; k++) colref = k % 2 == 0 ? it[k].IsName : it[k].IsOp(".");
        return (it, null, colref ? it[^1].Text : null);
    }

    /// <summary>Function calls and words inside one level.</summary>
    void Exprs(List<Node> q)
    {
        for (int i = 0; i < q.Count; i++)
        {
            var n = q[i];
            if (n.Kind == K.Group)
            {
                // A bare (NOLOCK) hint is dropped, so reads do not see uncommitted rows as NOLOCK
                // lets them in SQL Server.
                if (n.Kids.Count == 1 && n.Kids[0].Is("nolock")) { q.RemoveAt(i--); continue; }
                // (select ... for xml path(''), type).value('.', 'nvarchar(max)')
                if (i + 3 < q.Count && q[i + 1].IsOp(".") && q[i + 2].Is("value") && q[i + 3].Kind == K.Group) q.RemoveRange(i + 1, 3);
                continue;
            }
            // a blank string compared with something is typed text, so that the operators of Compat.cs
            // convert it as T-SQL does: 0 next to a number, 1900-01-01 next to a datetime
            if (n.Kind == K.Str && string.IsNullOrWhiteSpace(n.Text) && (Cmp(q, i - 1) || Cmp(q, i + 1))) { q[i] = Node.R($"'{n.Text}'::text"); continue; }
            if (n.Kind != K.Word) continue;
            var w = n.Text.ToLowerInvariant();
            // T-SQL compares strings without regard to case (the usual _CI_ collations): LIKE becomes ILIKE
            if (w == "like") { q[i] = Node.R("ILIKE"); continue; }
            // An explicit COLLATE is removed, so a case- or accent-sensitive collation asked for
            // in a query has no effect here.
            if (w == "collate" && i + 1 < q.Count) { q.RemoveRange(i--, 2); continue; }
            bool call = i + 1 < q.Count && q[i + 1].Kind == K.Group && !(i > 0 && q[i - 1].IsOp("."));
            if (!call)
            {
                if (w == "current_timestamp") q[i] = Node.R("getdate()");
                continue;
            }
            var args = q[i + 1].Kids;
            var a = SplitCommas(args);
            List<Node> rep = null;
            switch (w)
            {
                case "isnull":
                    // ISNULL's result has the first argument's type: the second one is converted to it
                    // ('' becomes 0 for a number, 1900-01-01 for a datetime, 0 becomes '0' for a string)
                    if (a.Count != 2) throw new SqlError("The isnull function requires 2 arguments.");
                    rep = Call("coalesce", a[0], Call("tsql_as", L(Node.R("CAST"), Node.G([.. a[1], Node.R("AS text")])), a[0]));
                    break;
                case "newid": rep = Call("gen_random_uuid"); break;
                case "count_big": case "count":
                    {
                        int end = i + 2;
                        var inner = new List<Node> { Node.R("count"), q[i + 1] };
                        if (end + 1 < q.Count && q[end].Is("over") && q[end + 1].Kind == K.Group) { inner.Add(q[end]); inner.Add(q[end + 1]); end += 2; }
                        if (w == "count_big") { q.RemoveRange(i, end - i); q.InsertRange(i, inner); }
                        else { q.RemoveRange(i, end - i); q.InsertRange(i, L(Node.R("CAST"), Node.G([.. inner, Node.R("AS integer")]))); }
                        i++;
                        continue;
                    }
                case "convert": case "try_convert":
                    if (a.Count < 2) throw new SqlError("The convert function requires 2 to 3 arguments.");
                    rep = Cast(a[1], a[0], a.Count > 2 ? a[2] : null, w == "try_convert");
                    break;
                case "cast": case "try_cast":
                    {
                        int asAt = args.FindLastIndex(x => x.Is("as"));
                        if (asAt < 0) throw new SqlError("Incorrect syntax near 'cast'.");
                        rep = Cast(args.GetRange(0, asAt), args.GetRange(asAt + 1, args.Count - asAt - 1), null, w == "try_cast");
                        break;
                    }
                case "datediff": case "datediff_big":
                    rep = Call("datediff", Unit(a[0]), Dt(a[1]), Dt(a[2])); break;
                case "dateadd":
                    rep = Call("dateadd", Unit(a[0]), a[1], Dt(a[2])); break;
                case "datepart":
                    rep = Call("tsql_datepart", Unit(a[0]), Dt(a[1])); break;
                case "datename":
                    rep = Call("tsql_datename", Unit(a[0]), Dt(a[1])); break;
                case "year": case "month": case "day":
                    rep = Call("tsql_datepart", L(Node.S(w)), Dt(a[0])); break;
                case "eomonth":
                    rep = Call("eomonth", Dt(a[0])); break;
                case "format":
                    rep = Call("tsql_format", a.ToArray()); break;
                case "iif":
                    rep = [Node.R("CASE WHEN"), .. a[0], Node.R("THEN"), .. a[1], Node.R("ELSE"), .. a[2], Node.R("END")]; break;
                case "char": case "nchar": rep = Call("chr", a.ToArray()); break;
                case "log": rep = Call(a.Count == 2 ? "tsql_log" : "ln", a.ToArray()); break;
                case "log10": rep = Call("log", a.ToArray()); break;
                // Any seed given to RAND is dropped, so RAND(seed) does not start a repeatable
                // sequence as in SQL Server.
                case "rand": rep = Call("random"); break;
                case "getdate": case "sysdatetime": case "current_timestamp": rep = L(Node.R("getdate()")); break;
                case "getutcdate": case "sysutcdatetime": rep = L(Node.R("getutcdate()")); break;
                // OBJECT_ID always gives NULL here, so a test such as OBJECT_ID('t') IS NOT NULL
                // is false even when the object exists, unlike in SQL Server.
                case "object_id": rep = L(Node.R("NULL::integer")); break;
                case "string_agg":
                    {
                        // string_agg(x, sep) within group (order by ...)
                        int e2 = i + 2;
                        var agg = new List<Node>(args);
                        if (e2 + 2 < q.Count && q[e2].Is("within") && q[e2 + 1].Is("group") && q[e2 + 2].Kind == K.Group)
                        { agg.AddRange(q[e2 + 2].Kids); q.RemoveRange(e2, 3); }
                        rep = L(Node.R("string_agg"), Node.G(agg));
                        break;
                    }
                case "with" when args.Count > 0 && args[0].Kind == K.Word && Hints.Contains(args[0].Text):
                    // Table hints in WITH (...) are removed and take no effect on locking.
                    q.RemoveRange(i--, 2); continue;
            }
            if (rep == null) continue;
            q.RemoveRange(i, 2);
            q.InsertRange(i, rep);
            i += rep.Count - 1;
        }
    }

    static bool Cmp(List<Node> q, int i) => i >= 0 && i < q.Count && q[i].Kind == K.Op && q[i].Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=";

    static List<Node> Unit(List<Node> u) => L(Node.S(u.Count == 1 && NameText(u[0]) != null ? u[0].Text.ToLowerInvariant() : Render(u)));

    static List<Node> Dt(List<Node> x) => L(Node.R("tsql_dt"), Node.G(x));

    static bool IsCharType(string t) => t.ToLowerInvariant() is "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "sysname" or "character";

    /// <summary>CAST/CONVERT: character targets go through convert_style (datetime styles, T-SQL's
    /// default formats), bit becomes smallint (sent back as bit), TRY_ forms yield null on failure.</summary>
    static List<Node> Cast(List<Node> x, List<Node> type, List<Node> style, bool tryIt)
    {
        if (type.Count == 0 || !type[0].IsName) throw new SqlError("Incorrect syntax near 'convert'.");
        var tname = type[0].Text;
        var targs = type.Count > 1 && type[1].Kind == K.Group ? type[1].Kids : null;
        var pg = MapType(tname, targs, false);
        List<Node> inner = x;
        if (IsCharType(tname)) inner = Call("convert_style", x, style ?? L(new Node(K.Num, "0")));
        if (tryIt) return Call("try_cast_to", L(Node.R("CAST"), Node.G([.. inner, Node.R("AS text")])), L(Node.R("NULL::" + pg)));
        return L(Node.R("CAST"), Node.G([.. inner, Node.R("AS " + pg)]));
    }

    /// <summary>SQL Server type name to PostgreSQL. bit is smallint here: smallint and tinyint become
    /// integer, so a smallint result column always means bit.</summary>
    public static string MapType(string t, List<Node> args, bool ddl)
    {
        var a = args == null ? null : Render(args).Replace(" ", "");
        bool max = a != null && a.Equals("max", StringComparison.OrdinalIgnoreCase);
        switch (t.ToLowerInvariant())
        {
            case "varchar": case "nvarchar": case "sysname": case "character":
                return a == null || max ? "text" : $"varchar({a})";
            case "char": case "nchar":
                // Outside DDL a cast to char(n) becomes varchar(n), so the value is not padded
                // with blanks to n characters as SQL Server pads it.
                return a == null || max ? "text" : ddl ? $"char({a})" : $"varchar({a})";
            case "text": case "ntext": case "xml": case "sql_variant": return "text";
            case "int": case "integer": return "integer";
            case "bigint": return "bigint";
            // smallint and tinyint columns take any integer here; SQL Server refuses values
            // outside their ranges, such as 300 or -1 in a tinyint.
            case "smallint": case "tinyint": return "integer";
            case "bit": return "smallint";
            case "decimal": case "numeric": case "dec": return a == null ? "numeric(18,0)" : $"numeric({a})";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return a != null && int.TryParse(a, out var p) && p <= 24 ? "real" : "double precision";
            case "real": return "real";
            // datetime keeps whole milliseconds here, while SQL Server rounds datetime to steps of
            // 1/300 second.
            case "datetime": return "timestamp(3)";
            // datetime2 precision is capped at 6 digits, PostgreSQL's limit, so the seventh digit
            // that SQL Server keeps is lost.
            case "datetime2": return a == null ? "timestamp" : $"timestamp({Math.Min(6, int.Parse(a))})";
            case "smalldatetime": return "timestamp(0)";
            case "date": return "date";
            case "time": return "time";
            // datetimeoffset becomes timestamptz, which keeps the instant but not the offset the
            // value was given with.
            case "datetimeoffset": return "timestamptz";
            case "uniqueidentifier": return "uuid";
            // rowversion and timestamp become a plain bytea column that nothing fills or updates,
            // unlike SQL Server, which sets a new value on each change of the row.
            case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "bytea";
        }
        return NameSql(t) + (a == null ? "" : $"({a})");
    }

    // ---------------------------------------------------------------- DML

    Stmt Insert(List<Node> s, Stmt st)
    {
        st.Kind = "insert";
        int i = 1;
        if (i < s.Count && s[i].Is("into")) i++; else s.Insert(i++, Node.R("INTO"));
        int cl = s.FindIndex(i, x => x.Kind == K.Group);
        int vl = Find(s, i, "values");
        if (cl > 0 && vl > cl && s[cl - 1].IsName)
        {
            var cols = SplitCommas(s[cl].Kids);
            for (int v = vl + 1; v < s.Count && s[v].Kind == K.Group; v += 2)
            {
                var vals = SplitCommas(s[v].Kids);
                for (int k = 0; k < vals.Count && k < cols.Count; k++) if (cols[k].Count == 1) Blank(vals[k], s[cl - 1].Text, cols[k][0]);
                s[v] = Node.G(Join(vals));
                if (v + 1 >= s.Count || !s[v + 1].IsOp(",")) break;
            }
        }
        // OUTPUT inserted.x ... becomes RETURNING x ...
        int o = Find(s, i, "output");
        if (o >= 0)
        {
            int e = Find(s, o + 1, "values", "select", "default");
            if (e < 0) e = s.Count;
            var items = SplitCommas(s.GetRange(o + 1, e - o - 1));
            s.RemoveRange(o, e - o);
            var outItems = new List<List<Node>>();
            st.Names = [];
            foreach (var it in items)
            {
                var x = it.ToList();
                if (x.Count >= 3 && x[0].Is("inserted") && x[1].IsOp(".")) x.RemoveRange(0, 2);
                var (expr, alias, name) = Item(x);
                st.Names.Add(name);
                outItems.Add(alias != null ? [.. expr, Node.R("AS"), Node.R(Quote(alias))] : expr);
            }
            Rewrite(s, false);
            s.Add(Node.R("RETURNING"));
            s.AddRange(Join(outItems));
            st.Kind = "select";
        }
        else Rewrite(s, false);
        st.Sql = Render(s);
        return st;
    }

    /// <summary>Finds the FROM item that an UPDATE/DELETE target names (by alias, else by table name).
    /// Returns the table name nodes and the name that refers to that item in the query.</summary>
    static (List<Node> table, string refName) FindTarget(List<Node> from, string target)
    {
        (List<Node>, string) byName = (null, null);
        int i = 0;
        while (i < from.Count)
        {
            int s = i;
            if (from[i].Kind == K.Group) { i++; }
            else if (from[i].IsName)
            {
                i++;
                while (i + 1 < from.Count && from[i].IsOp(".") && from[i + 1].IsName) i += 2;
                var table = from.GetRange(s, i - s);
                if (i < from.Count && from[i].Is("as")) i++;
                string alias = null;
                if (i < from.Count && (from[i].Kind == K.QName || (from[i].Kind == K.Word && !NotAlias.Contains(from[i].Text)))) alias = from[i++].Text;
                if (alias != null && alias.Equals(target, StringComparison.OrdinalIgnoreCase)) return (table, alias);
                if (byName.Item1 == null && table[^1].Text.Equals(target, StringComparison.OrdinalIgnoreCase)) byName = (table, alias ?? table[^1].Text);
            }
            // on to the next item: after JOIN or a comma
            while (i < from.Count && !from[i].Is("join") && !from[i].IsOp(",") && !from[i].Is("apply")) i++;
            i++;
        }
        return byName;
    }

    /// <summary>True when a value refers to no column (literals, parameters, getdate(), ...).</summary>
    static bool Constant(List<Node> v) => v.All(n => n.Kind == K.Group ? Constant(n.Kids) : !n.IsName || n.Is("null"));

    static List<Node> Tid(string refName) => L(Node.R(NameSql(refName) + ".ctid = __t.ctid"));

    Stmt Update(List<Node> s, Stmt st)
    {
        st.Kind = "update";
        int i = 1;
        if (i + 1 < s.Count && s[i].Is("top") && s[i + 1].Kind == K.Group) throw new SqlError("UPDATE TOP is not supported by the stand-in.");
        int ts = i;
        i++;
        while (i + 1 < s.Count && s[i].IsOp(".") && s[i + 1].IsName) i += 2;
        var target = s.GetRange(ts, i - ts);
        if (i + 1 < s.Count && s[i].Is("with") && s[i + 1].Kind == K.Group) i += 2;
        if (i >= s.Count || !s[i].Is("set")) throw new SqlError("Incorrect syntax near the UPDATE target.");
        int set = i;
        int from = Find(s, set + 1, "from"), where = Find(s, set + 1, "where");
        int setEnd = from >= 0 ? from : where >= 0 ? where : s.Count;
        var cols = new List<List<Node>>();
        var vals = new List<List<Node>>();
        foreach (var asg in SplitCommas(s.GetRange(set + 1, setEnd - set - 1)))
        {
            int eq = asg.FindIndex(x => x.Kind == K.Op && x.Text is "=" or "+=" or "-=" or "*=" or "/=" or "%=");
            if (eq < 1) throw new SqlError("Incorrect syntax near 'SET'.");
            var col = L(asg[eq - 1]);
            var val = asg.GetRange(eq + 1, asg.Count - eq - 1);
            if (asg[eq].Text != "=") val = [asg[eq - 1], new Node(K.Op, asg[eq].Text[..1]), Node.G(val)];
            Rewrite(val, false);
            cols.Add(col); vals.Add(val);
        }
        var fromList = from >= 0 ? s.GetRange(from + 1, (where > from ? where : s.Count) - from - 1) : null;
        var cond = where >= 0 ? s.GetRange(where + 1, s.Count - where - 1) : null;
        if (fromList != null) Rewrite(fromList, false);
        if (cond != null) Rewrite(cond, false);
        var (table, refName) = fromList != null ? FindTarget(fromList, target[^1].Text) : (null, null);
        for (int k = 0; k < cols.Count; k++) Blank(vals[k], (table ?? target)[^1].Text, cols[k][0]);
        var r = new List<Node> { Node.R("UPDATE") };
        if (table == null)
        {
            r.AddRange(target);
            r.Add(Node.R("SET"));
            r.AddRange(Join(cols.Select((c, k) => (List<Node>)[.. c, new Node(K.Op, "="), .. vals[k]])));
            if (fromList != null) { r.Add(Node.R("FROM")); r.AddRange(fromList); }
            if (cond != null) { r.Add(Node.R("WHERE")); r.AddRange(cond); }
        }
        else
        {
            // UPDATE a SET ... FROM T a JOIN ...: each target row takes its values from the joined row
            // with the same ctid, which keeps T-SQL's meaning for every kind of join.
            // Constants are set directly (PostgreSQL types them by the column); the other values come out
            // of the subquery, cast to the column's type when the DDL gave one.
            var match = Tid(refName);
            if (cond != null) match.AddRange([Node.R("AND"), Node.G(cond)]);
            var sets = new List<List<Node>>();
            var subCols = new List<List<Node>>();
            var subVals = new List<List<Node>>();
            for (int k = 0; k < cols.Count; k++)
            {
                if (Constant(vals[k])) { sets.Add([.. cols[k], new Node(K.Op, "="), .. vals[k]]); continue; }
                subCols.Add(cols[k]);
                var key = table[^1].Text.ToLowerInvariant() + "." + cols[k][0].Text.ToLowerInvariant();
                subVals.Add(ColumnTypes.TryGetValue(key, out var t) && !t.StartsWith("varchar") && !t.StartsWith("char") && t != "text"
                    ? L(Node.R("CAST"), Node.G([.. vals[k], Node.R("AS " + t)])) : vals[k]);
            }
            if (subCols.Count > 0)
            {
                var sub = new List<Node> { Node.R("SELECT") };
                sub.AddRange(Join(subVals));
                sub.Add(Node.R("FROM")); sub.AddRange(fromList); sub.Add(Node.R("WHERE")); sub.AddRange(match); sub.Add(Node.R("LIMIT 1"));
                sets.Add(subCols.Count == 1 ? [.. subCols[0], new Node(K.Op, "="), Node.G(sub)] : [Node.G(Join(subCols)), new Node(K.Op, "="), Node.G(sub)]);
            }
            r.AddRange(table); r.Add(Node.R("AS __t SET"));
            r.AddRange(Join(sets));
            r.Add(Node.R("WHERE EXISTS"));
            r.Add(Node.G([Node.R("SELECT 1 FROM"), .. fromList, Node.R("WHERE"), .. match]));
        }
        st.Sql = Render(r);
        return st;
    }

    Stmt Delete(List<Node> s, Stmt st)
    {
        st.Kind = "delete";
        int i = 1;
        if (i < s.Count && s[i].Is("top")) throw new SqlError("DELETE TOP is not supported by the stand-in.");
        if (i < s.Count && s[i].Is("from")) i++;
        int ts = i;
        i++;
        while (i + 1 < s.Count && s[i].IsOp(".") && s[i + 1].IsName) i += 2;
        var target = s.GetRange(ts, i - ts);
        var r = new List<Node> { Node.R("DELETE FROM") };
        if (i < s.Count && s[i].Is("from"))
        {
            int where = Find(s, i + 1, "where");
            var fromList = s.GetRange(i + 1, (where >= 0 ? where : s.Count) - i - 1);
            var cond = where >= 0 ? s.GetRange(where + 1, s.Count - where - 1) : null;
            Rewrite(fromList, false);
            if (cond != null) Rewrite(cond, false);
            var (table, refName) = FindTarget(fromList, target[^1].Text);
            if (table == null)
            {
                r.AddRange(target); r.Add(Node.R("USING")); r.AddRange(fromList);
                if (cond != null) { r.Add(Node.R("WHERE")); r.AddRange(cond); }
            }
            else
            {
                var match = Tid(refName);
                if (cond != null) match.AddRange([Node.R("AND"), Node.G(cond)]);
                r.AddRange(table);
                r.Add(Node.R("AS __t WHERE EXISTS"));
                r.Add(Node.G([Node.R("SELECT 1 FROM"), .. fromList, Node.R("WHERE"), .. match]));
            }
        }
        else
        {
            var rest = s.GetRange(i, s.Count - i);
            Rewrite(rest, false);
            r.AddRange(target); r.AddRange(rest);
        }
        st.Sql = Render(r);
        return st;
    }

    // ---------------------------------------------------------------- DDL

    Stmt Create(List<Node> s, Stmt st)
    {
        st.Kind = "ddl";
        int i = 1;
        bool unique = false;
        while (i < s.Count && (s[i].Is("unique") || s[i].Is("clustered") || s[i].Is("nonclustered")))
        { unique |= s[i].Is("unique"); s.RemoveAt(i); }
        if (i < s.Count && s[i].Is("table")) return CreateTable(s, st);
        if (i < s.Count && s[i].Is("index") && i + 3 < s.Count)
        {
            // CREATE [UNIQUE] [NON]CLUSTERED INDEX n ON t (cols) [INCLUDE (...)] [WHERE ...] [WITH (...)] [ON fg]
            var name = s[i + 1].Text;
            int on = Find(s, i + 2, "on");
            var table = s[on + 1].Text;
            var rest = s.GetRange(on + 1, s.Count - on - 1);
            int w = Find(rest, 1, "with");
            // WITH (...) index options and an ON filegroup clause are dropped.
            if (w >= 0 && w + 1 < rest.Count && rest[w + 1].Kind == K.Group) rest.RemoveRange(w, rest.Count - w);
            int fg = rest.FindIndex(2, x => x.Is("on"));
            if (fg >= 0) rest.RemoveRange(fg, rest.Count - fg);
            Rewrite(rest, false);
            // The index is created under the name name_table rather than its own name, so it is
            // known by a different name than in SQL Server.
            var r = new List<Node> { Node.R(unique ? "CREATE UNIQUE INDEX" : "CREATE INDEX"), Node.R(Quote(name + "_" + table)), Node.R("ON") };
            r.AddRange(rest);
            st.Sql = Render(r);
            return st;
        }
        if (i < s.Count && s[i].Is("view"))
        {
            int asAt = Find(s, i + 1, "as");
            var body = s.GetRange(asAt + 1, s.Count - asAt - 1);
            var names = Rewrite(body, true);
            if (names != null) foreach (var n in names) if (n != null && n != "*") Spellings.TryAdd(n.ToLowerInvariant(), n);
            // A view that already exists is replaced, where SQL Server's CREATE VIEW fails on an
            // existing name.
            var r = new List<Node> { Node.R("CREATE OR REPLACE VIEW") };
            r.AddRange(s.GetRange(i + 1, asAt - i - 1));
            r.Add(Node.R("AS"));
            r.AddRange(body);
            st.Sql = Render(r);
            return st;
        }
        // CREATE FUNCTION in PostgreSQL's own syntax (a stored procedure's stand-in): the column
        // spellings of RETURNS TABLE (...) name its result columns
        int rt = Find(s, 1, "returns");
        if (rt >= 0 && rt + 2 < s.Count && s[rt + 1].Is("table") && s[rt + 2].Kind == K.Group)
            foreach (var col in SplitCommas(s[rt + 2].Kids))
                if (col.Count > 0 && col[0].IsName) Spellings.TryAdd(col[0].Text.ToLowerInvariant(), col[0].Text);
        Rewrite(s, false);
        st.Sql = Render(s);
        return st;
    }

    Stmt CreateTable(List<Node> s, Stmt st)
    {
        int g = s.FindIndex(x => x.Kind == K.Group);
        if (g < 0) throw new SqlError("Incorrect syntax in CREATE TABLE.");
        var head = s.GetRange(0, g);
        bool temp = head[^1].Text.StartsWith('#');
        var items = SplitCommas(s[g].Kids).Select(it => TableItem(it, head[^1].Text)).ToList();
        // Global ## tables become TEMP tables as well, seen only by the session that made them,
        // while SQL Server shares a ## table with other sessions.
        var r = new List<Node> { Node.R(temp ? "CREATE TEMP TABLE" : "CREATE TABLE") };
        r.AddRange(head.GetRange(2, head.Count - 2));
        r.Add(Node.G(Join(items)));
        st.Sql = Render(r);
        return st;
    }

    /// <summary>A column definition or table constraint of CREATE TABLE / ALTER TABLE ADD.</summary>
    List<Node> TableItem(List<Node> it, string table)
    {
        var f = it[0];
        if (f.Is("constraint") || f.Is("primary") || f.Is("unique") || f.Is("foreign") || f.Is("check") || f.Is("index"))
            return Constraint(it);
        Spellings.TryAdd(f.Text.ToLowerInvariant(), f.Text);
        var r = new List<Node> { f.Kind == K.Word && PgReserved.Contains(f.Text) ? Node.R(Quote(f.Text)) : f };
        int i = 1;
        if (i < it.Count && it[i].IsName)
        {
            var targs = i + 1 < it.Count && it[i + 1].Kind == K.Group ? it[i + 1].Kids : null;
            var pgType = MapType(it[i].Text, targs, true);
            ColumnTypes[table.ToLowerInvariant() + "." + f.Text.ToLowerInvariant()] = pgType;
            r.Add(Node.R(pgType));
            i += targs != null ? 2 : 1;
        }
        var rest = new List<Node>();
        for (; i < it.Count; i++)
        {
            var n = it[i];
            if (n.Is("identity"))
            {
                // Identity columns here accept explicit values without SET IDENTITY_INSERT ON,
                // which SQL Server requires for them.
                rest.Add(Node.R("GENERATED BY DEFAULT AS IDENTITY"));
                if (i + 1 < it.Count && it[i + 1].Kind == K.Group)
                {
                    var sa = SplitCommas(it[++i].Kids);
                    if (sa.Count == 2) rest.Add(Node.R($"(START WITH {Render(sa[0])} INCREMENT BY {Render(sa[1])})"));
                }
            }
            else if (n.Is("constraint") && i + 1 < it.Count) i++;
            else if (n.Is("clustered") || n.Is("nonclustered") || n.Is("rowguidcol") || n.Is("sparse")) { }
            else if (n.Is("collate") && i + 1 < it.Count) i++;
            else rest.Add(n);
        }
        Rewrite(rest, false);
        r.AddRange(rest);
        return r;
    }

    List<Node> Constraint(List<Node> it)
    {
        var r = new List<Node>();
        for (int i = 0; i < it.Count; i++)
        {
            var n = it[i];
            if (n.Is("constraint") && i + 1 < it.Count) { i++; continue; }
            if (n.Is("clustered") || n.Is("nonclustered")) continue;
            if (n.Is("with") && i + 1 < it.Count && it[i + 1].Kind == K.Group) { i++; continue; }
            if (n.Is("on") && r.Count > 0 && r[^1].Kind == K.Group && !r.Exists(x => x.Is("references"))) { i++; continue; }
            if (n.Kind == K.Group && r.Count > 0 && (r[^1].Is("key") || r[^1].Is("unique")))
                n = Node.G(n.Kids.Where(x => !x.Is("asc") && !x.Is("desc")).ToList());
            r.Add(n);
        }
        Rewrite(r, false);
        return r;
    }

    Stmt Alter(List<Node> s, Stmt st)
    {
        st.Kind = "ddl";
        if (s.Count < 4 || !s[1].Is("table")) { Rewrite(s, false); st.Sql = Render(s); return st; }
        var table = s[2];
        var r = new List<Node> { Node.R("ALTER TABLE"), table };
        var verb = s[3];
        var rest = s.GetRange(4, s.Count - 4);
        if (verb.Is("add"))
        {
            // ADD CONSTRAINT DF_x DEFAULT (expr) FOR col
            int d = Find(rest, 0, "default"), fo = Find(rest, 0, "for");
            if (d >= 0 && fo > d)
            {
                var expr = rest.GetRange(d + 1, fo - d - 1);
                Rewrite(expr, false);
                r.AddRange([Node.R("ALTER COLUMN"), rest[fo + 1], Node.R("SET DEFAULT"), .. expr]);
            }
            else r.AddRange(Join(SplitCommas(rest).Select(it => (List<Node>)[Node.R("ADD"), .. TableItem(it, table.Text)])));
        }
        else if (verb.Is("alter") && rest.Count >= 3 && rest[0].Is("column"))
        {
            var col = rest[1];
            var targs = rest.Count > 3 && rest[3].Kind == K.Group ? rest[3].Kids : null;
            r.AddRange([Node.R("ALTER COLUMN"), col, Node.R("TYPE " + MapType(rest[2].Text, targs, true))]);
            int nn = Find(rest, 3, "null");
            if (nn >= 0) r.AddRange([new Node(K.Op, ","), Node.R("ALTER COLUMN"), col, Node.R(rest[nn - 1].Is("not") ? "SET NOT NULL" : "DROP NOT NULL")]);
        }
        else { r.Add(verb); Rewrite(rest, false); r.AddRange(rest); }
        st.Sql = Render(r);
        return st;
    }
}
