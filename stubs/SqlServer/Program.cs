// A stand-in for SQL Server that forwards to PostgreSQL. At start it drops and creates the database,
// creates the compatibility functions, runs the schema's *.sql files (T-SQL DDL, through the same
// translator), then listens for TDS connections and prints "ready".
//   dotnet SqlServerStandIn.dll --listen 127.0.0.1:14333 --pg "Host=...;Port=...;Username=..." \
//          --database mirovia --schema MIROVIA.Services.YN.DAL/sql
//   dotnet SqlServerStandIn.dll --translate < file.sql     (prints the PostgreSQL translation)
using System.Net;
using System.Net.Sockets;
using Npgsql;
using SqlServerStandIn;

AppContext.SetSwitch("Npgsql.EnableSqlRewriting", false);
var opt = new Dictionary<string, string>();
for (int i = 0; i < args.Length; i++)
    if (args[i].StartsWith("--")) opt[args[i][2..]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";

if (opt.ContainsKey("translate"))
{
    foreach (var st in Translator.Translate(Console.In.ReadToEnd()))
        Console.WriteLine($"-- {st.Kind}{(st.Names != null ? " [" + string.Join(", ", st.Names.Select(n => n ?? "")) + "]" : "")}\n{st.Sql};");
    return 0;
}

var listen = opt.GetValueOrDefault("listen", "127.0.0.1:14333");
var pgConn = opt.GetValueOrDefault("pg", "Host=127.0.0.1;Port=54329;Username=postgres");
var database = opt.GetValueOrDefault("database", "mirovia");
var schema = opt.GetValueOrDefault("schema", "");

try
{
    var admin = new NpgsqlConnectionStringBuilder(pgConn) { Database = "postgres", Pooling = false };
    using (var c = new NpgsqlConnection(admin.ConnectionString))
    {
        c.Open();
        foreach (var sql in new[] { $"DROP DATABASE IF EXISTS {Translator.Quote(database)} WITH (FORCE)",
                                    $"CREATE DATABASE {Translator.Quote(database)} TEMPLATE template0 ENCODING 'UTF8'" })
            using (var cmd = new NpgsqlCommand(sql, c)) cmd.ExecuteNonQuery();
    }
    var csb = new NpgsqlConnectionStringBuilder(pgConn) { Database = database, Pooling = false, CommandTimeout = 300 };
    using (var c = new NpgsqlConnection(csb.ConnectionString))
    {
        c.Open();
        foreach (var sql in Compat.Statements)
            using (var cmd = new NpgsqlCommand(sql, c)) cmd.ExecuteNonQuery();
        if (schema != "")
        {
            // Every statement of every file, in name order. A statement that fails (say, a view over a
            // table that a later file creates) is tried again after the others, until no more succeed;
            // what still fails is reported on stderr and the server starts without it.
            var todo = new List<(string file, Stmt st)>();
            foreach (var file in Directory.GetFiles(schema, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                try { todo.AddRange(Translator.Translate(File.ReadAllText(file)).Select(st => (Path.GetFileName(file), st))); }
                catch (SqlError e) { Console.Error.WriteLine($"schema {Path.GetFileName(file)}: {e.Message}"); }
            }
            var failed = new List<(string file, Stmt st, string error)>();
            while (true)
            {
                failed.Clear();
                foreach (var (file, st) in todo)
                {
                    if (st.Kind is "noop" or "begin" or "commit" or "rollback") continue;
                    try { using var cmd = new NpgsqlCommand(st.Sql, c); cmd.ExecuteNonQuery(); }
                    catch (PostgresException e) { failed.Add((file, st, e.MessageText)); }
                }
                if (failed.Count == 0 || failed.Count == todo.Count) break;
                todo = failed.Select(f => (f.file, f.st)).ToList();
            }
            foreach (var (file, st, error) in failed)
                Console.Error.WriteLine($"schema {file}: {error}\n-- T-SQL: {st.Source}\n-- PostgreSQL: {st.Sql}");
        }
    }
    var dataSource = NpgsqlDataSource.Create(csb.ConnectionString);
    var hp = listen.Split(':');
    var listener = new TcpListener(IPAddress.Parse(hp[0]), int.Parse(hp[1]));
    listener.Start();
    Console.WriteLine("ready");
    Console.Out.Flush();
    while (true)
    {
        var client = listener.AcceptTcpClient();
        client.NoDelay = true;
        var session = new Session(client, dataSource, database);
        new Thread(session.Run) { IsBackground = true }.Start();
    }
}
catch (Exception e) when (e is NpgsqlException or SqlError or IOException or SocketException)
{
    Console.Error.WriteLine("SqlServerStandIn: " + e.Message);
    return 1;
}
