// Imports a folder of report items, exports the server folder to a zip and renders a report.
// Usage: dotnet run --project examples/ReportsExample -- <server url> <folder> <server folder> <report name> <zip path>
using VelviNex.ReportingServices;

if (args.Length < 5)
{
    Console.Error.WriteLine("Usage: ReportsExample <server url> <folder> <server folder> <report name> <zip path>");
    return 1;
}

var (serverUrl, folder, serverFolder, reportName, zipPath) = (args[0], args[1], args[2], args[3], args[4]);
using var server = ReportServer.Create(serverUrl);
var progress = new Progress<ProgressEvent>(e => Console.WriteLine($"{e.OverallProgress,3}% {e.Message}"));

await new Importer(server, serverFolder).ImportDirectoryAsync(Path.GetFullPath(folder), progress);
await new Exporter(server, serverFolder).ExportAsync(Path.GetFullPath(zipPath));
var rendered = await server.RenderReportAsync(serverFolder.TrimEnd('/') + "/" + reportName, new Dictionary<string, ICollection<string>>(), RenderFormat.Pdf);
Console.WriteLine($"Exported {serverFolder} to {zipPath}; {reportName} rendered to {rendered.Length} byte(s).");
return 0;
