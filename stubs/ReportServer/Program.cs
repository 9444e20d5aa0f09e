// Stand-in for SQL Server Reporting Services: serves reportservice2010.asmx and
// reportexecution2005.asmx over an in-memory catalog (see ReportCatalog.cs).
// Usage: dotnet run --project stubs/ReportServer --urls http://127.0.0.1:<port>
namespace VelviNex.Stubs.ReportServer;

internal static class Program
{
    public static void Main(string[] args) => ReportServerHost.Create(args).Run();
}
