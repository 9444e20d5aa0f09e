// Stand-in for the Financials SQL Server: see TdsServer.cs.
// Usage: dotnet run --project stubs/SqlServer -- <port> <data folder>
using VelviNex.Stubs.SqlServer;

var port = args.Length > 0 ? int.Parse(args[0]) : 14330;
var dataFolder = args.Length > 1 ? args[1] : "sqldata";
using var server = new TdsServer(dataFolder);
server.Seed(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
port = server.Start(port);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port} with data in {Path.GetFullPath(dataFolder)}");
await Task.Delay(Timeout.Infinite);
