// Stands in for Microsoft SQL Server for this project's tests and runs:
// listens on 127.0.0.1, loads the schema (T-SQL DDL) and further SQL files into a fresh SQLite database, serves TDS clients.
// Usage: SqlServer --port 14330 --schema 001_MySqlDAL/sql/schema.sql [--data extra.sql ...]
using System.Net;
using System.Net.Sockets;

int port = 14330;
string schema = null;
var data = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--schema") schema = args[i + 1];
    else if (args[i] == "--data") data.Add(args[i + 1]);
}
string path = Path.Combine(Path.GetTempPath(), $"sqlserver-stub-{port}.db");
void Clean() { foreach (var f in new[] { path, path + "-wal", path + "-shm" }) try { File.Delete(f); } catch { } }
AppDomain.CurrentDomain.ProcessExit += (_, _) => Clean();
using var onTerm = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, _ => Clean());
using var onInt = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGINT, _ => Clean());
Clean();
using (var eng = new Engine(path))
{
    foreach (var f in (schema == null ? Array.Empty<string>() : new[] { schema }).Concat(data))
        eng.Script(File.ReadAllText(f));
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SqlServer stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() => { using (client) new Session(client, path).Run(); }) { IsBackground = true }.Start();
}
