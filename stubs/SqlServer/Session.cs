// A stand-in for SQL Server that forwards to PostgreSQL: one TDS client connection, served by its own
// PostgreSQL connection. Logs in anyone, runs SQL batches, sp_executesql calls and transaction requests.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

sealed class Session(TcpClient client, NpgsqlDataSource pg, string database)
{
    readonly Stream net = client.GetStream();
    NpgsqlConnection conn;
    int packetSize = 4096;
    bool inTx;
    long txId;
    static int savepointNo;

    public void Run()
    {
        try
        {
            while (Tds.ReadMessage(net, out var type, out var status, out var payload))
            {
                switch (type)
                {
                    case Tds.PreLogin: Send(PreLoginReply()); break;
                    // The database named in the login request is not read, so every client lands
                    // in the one database; SQL Server would switch to the database the client asks
                    // for.
                    case Tds.Login7: Login(payload); break;
                    case Tds.SqlBatch: Reset(status); Batch(payload); break;
                    case Tds.Rpc: Reset(status); Rpc(payload); break;
                    case Tds.TransMgr: Reset(status); TransMgr(payload); break;
                    case Tds.Attention: { var w = new TokenWriter(); w.Done(0xFD, Tds.DoneAttn, 0, 0); Send(w); break; }
                    default: throw new IOException($"unexpected TDS message type 0x{type:X2}");
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("session ended: " + e); }
        finally { conn?.Dispose(); client.Dispose(); }
    }

    void Send(TokenWriter w) => Tds.Send(net, Tds.Reply, w.ToArray(), packetSize);

    static TokenWriter PreLoginReply()
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator
        var opts = new (byte token, byte[] data)[] {
            (0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (3, [0, 0, 0, 0]), (4, [0]) };
        var w = new TokenWriter();
        int off = opts.Length * 5 + 1;
        foreach (var (token, data) in opts)
        {
            w.B(token); w.B((byte)(off >> 8)); w.B((byte)off); w.B(0); w.B((byte)data.Length);
            off += data.Length;
        }
        w.B(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
        return w;
    }

    void Login(byte[] p)
    {
        int requested = BinaryPrimitives.ReadInt32LittleEndian(p.AsSpan(8));
        var w = new TokenWriter();
        try
        {
            conn = pg.OpenConnection();
        }
        catch (Exception e)
        {
            w.Message(true, 4060, 11, "Cannot open database \"" + database + "\" requested by the login: " + e.Message);
            w.Done(0xFD, Tds.DoneError, 0, 0);
            Send(w);
            return;
        }
        int newSize = requested >= 512 && requested <= 32767 ? requested : 4096;
        w.EnvChange(1, database, "master");
        w.Message(false, 5701, 0, $"Changed database context to '{database}'.");
        w.EnvChange(7, Tds.Collation, []);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, newSize.ToString(), packetSize.ToString());
        w.Done(0xFD, 0, 0, 0);
        Send(w);
        packetSize = newSize;
    }

    /// <summary>Status 0x08 (reset connection) comes on the first request after the client pool hands
    /// the connection out again: an open transaction is rolled back.</summary>
    bool resetPending;
    void Reset(byte status)
    {
        // Only an open transaction is undone. SQL Server's connection reset also drops temporary
        // tables and restores SET options, but here those stay on the same PostgreSQL connection.
        resetPending = (status & 0x18) != 0;
        if ((status & 0x08) != 0 && inTx)
        {
            try { Exec("ROLLBACK"); } catch (Exception) { }
            inTx = false;
        }
    }

    TokenWriter Start()
    {
        // a PostgreSQL connection that broke is opened again (its transaction is gone with it)
        if (conn != null && conn.FullState.HasFlag(System.Data.ConnectionState.Broken))
        {
            conn.Dispose();
            conn = pg.OpenConnection();
            inTx = false;
        }
        var w = new TokenWriter();
        if (resetPending) { w.EnvChange(18, [], []); resetPending = false; }
        return w;
    }

    void Exec(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    void Batch(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        var text = Encoding.Unicode.GetString(p, r.Pos, p.Length - r.Pos);
        var w = Start();
        Run(w, text, null, false);
        Send(w);
    }

    void Rpc(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        var w = Start();
        string text = null;
        var pars = new Dictionary<string, Node>();
        try
        {
            int nameLen = r.U16();
            // A procedure sent by ID is understood only as sp_executesql. Other IDs, such as the
            // sp_prepare and sp_execute family that SQL Server accepts, become an empty name and
            // are rejected below.
            string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Str(nameLen);
            r.U16();
            bool exec = proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            if (!exec && proc.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) || proc == "")
                throw new SqlError($"Could not find stored procedure '{proc}'.");
            var args = new List<string>();
            int k = 0;
            while (r.More && r.Peek != 0x80 && r.Peek != 0xFF && r.Peek != 0xFE)
            {
                var name = r.BVarchar();
                // The status flags are skipped, so output parameters are never sent back; SQL
                // Server returns their values after the call.
                r.B();
                var v = r.Param();
                if (!exec) { name = name == "" ? "@p" + k : name; pars[name.ToLowerInvariant()] = v; args.Add(name); }
                else if (k == 0) text = v.Kind == K.Str ? v.Text : "";
                else if (k > 1 || !name.Equals("@params", StringComparison.OrdinalIgnoreCase)) pars[name.ToLowerInvariant()] = v;
                k++;
            }
            // any other procedure is a PostgreSQL function of the same name that returns its rows
            if (!exec) text = $"select * from {proc}({string.Join(", ", args)})";
        }
        catch (SqlError e)
        {
            w.Message(true, 2812, 16, e.Message);
            w.Done(0xFE, Tds.DoneError, 0, 0);
            Send(w);
            return;
        }
        Run(w, text ?? "", pars, true);
        Send(w);
    }

    void TransMgr(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        int type = r.U16();
        var w = Start();
        try
        {
            switch (type)
            {
                case 5: Begin(w); break;
                case 7: { r.B(); var name = r.Str(r.B() / 2); End(w, true, name); if (r.More && r.B() == 1) Begin(w); break; }
                case 8: { r.B(); var name = r.Str(r.B() / 2); End(w, false, name); if (r.More && r.B() == 1) Begin(w); break; }
                case 9: { var name = r.Str(r.B() / 2); Exec("SAVEPOINT " + Translator.Quote(name)); break; }
                default: throw new SqlError("Distributed transactions are not supported by the stand-in.");
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) when (e is SqlError or PostgresException)
        {
            w.Message(true, 3902, 16, e is PostgresException pe ? pe.MessageText : e.Message);
            w.Done(0xFD, Tds.DoneError, 0, 0);
        }
        Send(w);
    }

    byte[] TxBytes() => BitConverter.GetBytes(txId);

    void Begin(TokenWriter w)
    {
        // A nested BEGIN does nothing here, and the first COMMIT ends the whole transaction. SQL
        // Server counts nesting in @@TRANCOUNT and commits only at the outermost COMMIT.
        if (inTx) return;
        Exec("BEGIN");
        inTx = true;
        txId++;
        w.EnvChange(8, TxBytes(), []);
    }

    void End(TokenWriter w, bool commit, string savepoint)
    {
        if (!commit && !string.IsNullOrEmpty(savepoint) && inTx)
        {
            Exec("ROLLBACK TO SAVEPOINT " + Translator.Quote(savepoint));
            return;
        }
        if (!inTx) throw new SqlError($"The {(commit ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        inTx = false;
        Exec(commit ? "COMMIT" : "ROLLBACK");
        w.EnvChange(commit ? (byte)9 : (byte)10, [], TxBytes());
    }

    // ---------------------------------------------------------------- statements

    /// <summary>Runs a batch: each statement's result set or row count, stopping at the first error.</summary>
    void Run(TokenWriter w, string text, Dictionary<string, Node> pars, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        List<Stmt> stmts;
        try { stmts = Translator.Translate(text, pars); }
        catch (SqlError e)
        {
            Console.Error.WriteLine($"-- stand-in could not translate: {e.Message}\n{text}");
            w.Message(true, 102, 15, e.Message);
            Finish(w, rpc, true);
            return;
        }
        bool error = false;
        // SQL Server compiles the whole batch before it runs any of it: a statement that PostgreSQL
        // cannot parse fails the batch before its first statement runs (a later run-time error
        // still leaves the statements before it done)
        if (stmts.Count(st => st.Kind is not ("noop" or "begin" or "commit" or "rollback")) > 1 && Unparsable(stmts) is (var bad, var syntax))
        {
            Console.Error.WriteLine($"-- stand-in error: {syntax.MessageText}\n-- T-SQL: {bad.Source}\n-- PostgreSQL: {bad.Sql}");
            w.Message(true, ErrorNumber(syntax.SqlState), 16, syntax.MessageText);
            Finish(w, rpc, true);
            return;
        }
        foreach (var st in stmts)
        {
            try
            {
                switch (st.Kind)
                {
                    case "noop": continue;
                    case "begin": Begin(w); w.Done(done, Tds.DoneMore, 0, 0); continue;
                    case "commit": End(w, true, null); w.Done(done, Tds.DoneMore, 0, 0); continue;
                    case "rollback": End(w, false, null); w.Done(done, Tds.DoneMore, 0, 0); continue;
                }
                Statement(w, st, done);
            }
            catch (Exception e)
            {
                var (num, msg) = e is PostgresException pe ? (ErrorNumber(pe.SqlState), pe.MessageText) : (50000, e.Message);
                Console.Error.WriteLine($"-- stand-in error: {msg}\n-- T-SQL: {st.Source}\n-- PostgreSQL: {st.Sql}");
                w.Message(true, num, 16, msg);
                error = true;
                // Any failing statement ends the batch here. In SQL Server, many statement errors,
                // such as a duplicate key, end only that statement, and the batch goes on unless
                // XACT_ABORT is set.
                break;
            }
        }
        Finish(w, rpc, error);
    }

    /// <summary>The first statement of the batch with a syntax error, found by having PostgreSQL parse
    /// each one without running it (other errors, such as a table that an earlier statement creates,
    /// are left to run time).</summary>
    (Stmt, PostgresException)? Unparsable(List<Stmt> stmts)
    {
        if (inTx) Exec("SAVEPOINT tds_parse");
        try
        {
            foreach (var st in stmts)
            {
                if (st.Kind is "noop" or "begin" or "commit" or "rollback") continue;
                try { using var cmd = new NpgsqlCommand(st.Sql, conn); using var rd = cmd.ExecuteReader(System.Data.CommandBehavior.SchemaOnly); }
                catch (PostgresException e)
                {
                    if (inTx) Exec("ROLLBACK TO SAVEPOINT tds_parse");
                    if (e.SqlState == "42601") return (st, e);
                }
            }
            return null;
        }
        finally { if (inTx) Exec("RELEASE SAVEPOINT tds_parse"); }
    }

    void Finish(TokenWriter w, bool rpc, bool error)
    {
        if (rpc)
        {
            w.B(0x79); w.I32(error ? -6 : 0);
            w.Done(0xFE, error ? Tds.DoneError : (ushort)0, 0, 0);
        }
        else w.Done(0xFD, error ? Tds.DoneError : (ushort)0, 0, 0);
    }

    static int ErrorNumber(string state) => state switch
    {
        "23505" => 2627, "23503" => 547, "23502" => 515, "22001" => 8152, "42P01" => 208, "42703" => 207,
        "42601" => 102, "22P02" => 245, "22012" => 8134, "40P01" => 1205, "22003" => 8115, "42883" => 4121,
        _ => 50000
    };

    void Statement(TokenWriter w, Stmt st, byte done)
    {
        // inside a transaction every statement gets a savepoint, so a failing one leaves the rest in place
        string sp = inTx ? "tds_sp" + Interlocked.Increment(ref savepointNo) : null;
        if (sp != null) Exec("SAVEPOINT " + sp);
        try
        {
            using var cmd = new NpgsqlCommand(st.Sql, conn);
            using var rd = cmd.ExecuteReader();
            if (rd.FieldCount > 0)
            {
                var rows = new List<object[]>();
                while (rd.Read())
                {
                    var vals = new object[rd.FieldCount];
                    rd.GetValues(vals);
                    rows.Add(vals);
                }
                var cols = Columns(rd, st, rows);
                w.ColMetadata(cols);
                foreach (var row in rows) w.Row(cols, row);
                w.Done(done, Tds.DoneMore | Tds.DoneCount, Tds.CmdSelect, rows.Count);
            }
            else
            {
                ushort cmdKind = st.Kind switch { "insert" => Tds.CmdInsert, "update" => Tds.CmdUpdate, "delete" => Tds.CmdDelete, _ => (ushort)0 };
                if (cmdKind != 0) w.Done(done, Tds.DoneMore | Tds.DoneCount, cmdKind, Math.Max(0, rd.RecordsAffected));
                else w.Done(done, Tds.DoneMore, 0, 0);
            }
        }
        catch (Exception) when (sp != null)
        {
            try { Exec("ROLLBACK TO SAVEPOINT " + sp); Exec("RELEASE SAVEPOINT " + sp); } catch (Exception) { }
            throw;
        }
        if (sp != null) Exec("RELEASE SAVEPOINT " + sp);
    }

    static List<Column> Columns(NpgsqlDataReader rd, Stmt st, List<object[]> rows)
    {
        var names = Names(rd, st);
        var cols = new List<Column>();
        for (int i = 0; i < rd.FieldCount; i++)
        {
            var c = new Column { Name = names[i] };
            var t = rd.GetFieldType(i);
            var pgType = rd.GetDataTypeName(i);
            // The reported type follows the .NET type that Npgsql gives, not the declared column
            // type: smallint comes out as bit, date as datetime, and any unlisted type (time, for
            // one) as nvarchar. SQL Server sends each column's own type.
            if (t == typeof(int)) c.Type = ColType.Int;
            else if (t == typeof(long)) c.Type = ColType.BigInt;
            else if (t == typeof(short) || t == typeof(bool)) c.Type = ColType.Bit;
            else if (t == typeof(double)) c.Type = ColType.Float;
            else if (t == typeof(float)) c.Type = ColType.Real;
            else if (t == typeof(DateTime)) c.Type = ColType.DateTime;
            else if (t == typeof(Guid)) c.Type = ColType.Guid;
            else if (t == typeof(byte[])) c.Type = ColType.Binary;
            else if (t == typeof(decimal))
            {
                c.Type = ColType.Decimal;
                int scale = 0, intDigits = 1;
                var m = System.Text.RegularExpressions.Regex.Match(pgType, @",\s*(\d+)\)");
                if (m.Success) scale = int.Parse(m.Groups[1].Value);
                foreach (var row in rows)
                    if (row[i] is decimal d)
                    {
                        scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                        intDigits = Math.Max(intDigits, Math.Truncate(Math.Abs(d)).ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
                    }
                // The scale is the larger of the declared scale and the scale the values carry,
                // capped so that the integer digits still fit in 28. SQL Server sends the declared
                // precision and scale, up to 38 digits.
                c.Scale = Math.Min(scale, Math.Max(0, 28 - intDigits));
            }
            else
            {
                c.Type = ColType.NVarChar;
                foreach (var row in rows)
                    if (row[i] != null && row[i] is not DBNull && Column.Text(row[i]).Length > 4000) { c.Max = true; break; }
            }
            cols.Add(c);
        }
        return cols;
    }

    /// <summary>Result column names as the query spells them (PostgreSQL returns them folded to lower case).</summary>
    static string[] Names(NpgsqlDataReader rd, Stmt st)
    {
        int n = rd.FieldCount;
        var res = new string[n];
        string Spell(string pgName)
        {
            if (pgName == "?column?") return "";
            if (st.Aliases != null && st.Aliases.TryGetValue(pgName, out var a)) return a;
            return Translator.Spellings.TryGetValue(pgName, out var s) ? s : pgName;
        }
        for (int i = 0; i < n; i++) res[i] = Spell(rd.GetName(i));
        var names = st.Names;
        if (names == null) return res;
        int stars = names.Count(x => x == "*");
        if (stars == 0 && names.Count == n)
        {
            for (int i = 0; i < n; i++) res[i] = names[i] ?? "";
        }
        else if (stars == 1 && n >= names.Count - 1)
        {
            int si = names.IndexOf("*"), after = names.Count - si - 1;
            for (int i = 0; i < si; i++) res[i] = names[i] ?? "";
            for (int i = 0; i < after; i++) res[n - after + i] = names[si + 1 + i] ?? "";
        }
        return res;
    }
}
