// Starts the stand-ins that ValdeRel needs on this machine: SQL Server (TDS over SQLite) and the bank's virtual POS.
// Settings: --sql-port, --db, --schema, --pos-port, --client-id, --store-key.
using ValdeRel.Stubs;

string Ayar(string ad, string varsayilan)
{
    int i = Array.IndexOf(args, "--" + ad);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : varsayilan;
}

SqlServerStandIn sql = new(int.Parse(Ayar("sql-port", "14333")), Ayar("db", "valderel.db"),
    Ayar("schema", Path.Combine("src", "WebApp", "Database", "schema.sql")));
SanalPosStandIn pos = new(int.Parse(Ayar("pos-port", "5099")), Ayar("client-id", "190100000"), Ayar("store-key", "TEST1234"));
Console.WriteLine($"SQL Server stand-in: 127.0.0.1,{sql.Port}  sanal POS stand-in: http://127.0.0.1:{pos.Port}/");
await Task.Delay(Timeout.Infinite);
