/*
 * Tests the Reporting Services client and the Report build step against a report server that
 * ReportServerFixture starts in process, once per test class. Step tests package .rdl, .rds and
 * .rsd files from the Reporting/Data output folder, run one Report step through ExecutionPlan, and
 * then read the server back to check item paths and data-source links. Library tests call
 * Importer, Exporter, parameter loading and rendering directly. The last test checks the Folder,
 * Report and DataSource models without a server.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using VelviNex.BuildTool.Core.Models;
using VelviNex.ReportingServices;
using VelviNex.ReportingServices.Models;
using VelviNex.Stubs.ReportServer;
using Xunit;
using File = System.IO.File;
using DataSet = VelviNex.ReportingServices.Models.DataSet;
using DataSource = VelviNex.ReportingServices.Models.DataSource;
using Folder = VelviNex.ReportingServices.Models.Folder;
using Report = VelviNex.ReportingServices.Models.Report;
using ReportStep = VelviNex.BuildTool.Core.Models.Steps.Report;

namespace VelviNex.Tests.Reporting;

/// <summary>
/// The Reporting Services stand-in, listening on a free loopback port.
/// </summary>
public sealed class ReportServerFixture : IDisposable
{
    private readonly WebApplication _app;

    public ReportServerFixture()
    {
        // Port 0 lets the OS choose a free port. The real address is read from Urls after start,
        // and /reportserver is appended to it. The constructor blocks on StartAsync because
        // constructors cannot await.
        _app = ReportServerHost.Create(new[] { "--urls", "http://127.0.0.1:0" });
        _app.StartAsync().GetAwaiter().GetResult();
        Url = _app.Urls.First() + "/reportserver";
    }

    public string Url { get; }

    /// <summary>
    /// Stops the host synchronously, since Dispose cannot await.
    /// </summary>
    public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
}

public class ReportingTests : IClassFixture<ReportServerFixture>
{
    /// <summary>
    /// Holds the sample report files copied next to the test assembly; both the step tests and the
    /// direct Importer calls read them.
    /// </summary>
    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Reporting", "Data");
    private readonly ReportServerFixture _server;

    public ReportingTests(ReportServerFixture server)
    {
        _server = server;
    }

    /// <summary>
    /// Creates the folder on the server and then a shared data source from Main.rds. AddItem first
    /// places the data source in the folder, so it is created at a path such as /Sales/Warehouse.
    /// </summary>
    private static async Task CreateDataSourceAsync(IReportServer server, string folderPath, string name)
    {
        var folder = new Folder();
        folder.SetPath(folderPath);
        await server.CreateReportItemAsync(folder);
        var dataSource = new DataSource { Name = name };
        ((ReportItemBase)dataSource).Definition = File.ReadAllBytes(Path.Combine(DataFolder, "Main.rds"));
        folder.AddItem(dataSource);
        await server.CreateReportItemAsync(dataSource);
    }

    /// <summary>
    /// Runs one Report step whose Path can be a package folder, a zip entry, or a path outside the
    /// package. The step uploads into target and links shared data sources from sharedFolder.
    /// </summary>
    private async Task<(StatusResult status, string log)> RunStepAsync(string path, string target, string sharedFolder, params (string name, byte[] data)[] files)
    {
        var process = new Process();
        process.Steps.Add(new ReportStep { Title = "Reports", Server = _server.Url, Path = path, TargetFolderPath = target, SharedDataSourceFolder = sharedFolder });
        using var package = await Packages.CreateAsync(process);
        foreach (var (name, data) in files)
        {
            package.Contents.Files.Add(await VelviNex.BuildTool.Core.Models.File.CreateAsync(name, data));
        }

        using var plan = await Packages.PlanAsync(package, Packages.NoDatabase, new Dictionary<string, object>());
        var results = await plan.ExecuteAsync();
        return (results.Status, plan.Tasks[0].Result.Log);
    }

    /// <summary>
    /// Returns the three sample files under folder, for example reports/Summary.rdl.
    /// </summary>
    private static (string, byte[])[] ReportFiles(string folder) =>
        new[] { "Summary.rdl", "Main.rds", "Orders.rsd" }.Select(f => (folder + "/" + f, File.ReadAllBytes(Path.Combine(DataFolder, f)))).ToArray();

    [Fact]
    public async Task ReportStepUploadsAFolderOrZipAndLinksSharedDataSources()
    {
        using var server = ReportServer.Create(_server.Url);
        await CreateDataSourceAsync(server, "/Sales", "Warehouse");
        await CreateDataSourceAsync(server, "/Shared", "Central");
        using var zip = new MemoryStream();
        // leaveOpen keeps zip usable after the archive is disposed. Disposing writes the zip's
        // central directory, which must happen before ToArray.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var (name, data) in ReportFiles("nested"))
            {
                using var entry = archive.CreateEntry(name).Open();
                entry.Write(data);
            }
        }

        // The runs use a package folder, a zip whose entries sit under nested/, a real but empty
        // temporary directory on disk, and a path found nowhere. Only the path found nowhere must
        // fail.
        var uploaded = await RunStepAsync("reports", "/Sales", "/Shared", ReportFiles("reports"));
        var zipped = await RunStepAsync("reports.zip", "/Zipped", "/Shared", ("reports.zip", zip.ToArray()));
        var empty = await RunStepAsync(Directory.CreateTempSubdirectory().FullName, "/Empty", "/Shared");
        var missing = await RunStepAsync("no/such/folder", "/Missing", "/Shared");
        // An empty shared folder setting still succeeds.
        var unshared = await RunStepAsync("reports", "/Unshared", "", ReportFiles("reports"));

        Assert.Equal((StatusResult.Success, StatusResult.Success, StatusResult.Success, StatusResult.Error, StatusResult.Success), (uploaded.status, zipped.status, empty.status, missing.status, unshared.status));
        var report = await server.LoadItemAsync<Report>("/Sales/Summary", includeDataSourceReferences: true);
        // Summary's references come back in this order: the uploaded Main in the target folder,
        // the already existing Warehouse beside it, and Central from the shared folder.
        Assert.Equal(new[] { "/Sales/Main", "/Sales/Warehouse", "/Shared/Central" }, report.DataSourceReferences.Select(d => d.SharedDataSourceName));
        var dataSet = await server.LoadItemAsync<DataSet>("/Sales/Orders");
        await server.LoadDefinitionAsync(dataSet);
        // The uploaded Orders data set is relinked to the uploaded Main, and the log line checked
        // next confirms this.
        Assert.Equal("/Sales/Main", dataSet.DataSourceReference);
        Assert.Contains("Linked data set '/Sales/Orders' to '/Sales/Main'", uploaded.log);
        // Zip entries keep their folders, so the report lands under /Zipped/nested.
        Assert.Equal("/Zipped/nested/Summary", (await server.LoadItemAsync<Report>("/Zipped/nested/Summary")).Path);
        Assert.Contains("Report folder is empty.", empty.log);
        Assert.Contains("does not exist", missing.log);
    }

    [Fact]
    public async Task LibraryImportsReadsBackExportsAndRenders()
    {
        using var server = ReportServer.Create(_server.Url);
        // Imports every file in the data folder under /Library, then reads the folder back
        // recursively with parameters and permissions.
        await new Importer(server, "/Library").ImportDirectoryAsync(DataFolder);

        var folder = await server.LoadReportFolderAsync("/Library", recursive: true, includeParameters: true, includePermissions: true);
        var report = folder.Children.OfType<Report>().Single();
        var parameters = await server.LoadReportParametersAsync("/Library/Summary");
        var loaded = await server.LoadItemAsync<Report>("/Library/Summary", includeDataSourceReferences: true);
        // The standard value South is set for Region, but the call's own North wins in the
        // rendered CSV, and the Unknown parameter does not appear in the output.
        server.StandardParameterValues["Region"] = new[] { "South" };
        var rendered = System.Text.Encoding.UTF8.GetString(await server.RenderReportAsync("/Library/Summary", new Dictionary<string, ICollection<string>> { ["Region"] = new[] { "North" }, ["Unknown"] = new[] { "x" } }, RenderFormat.Csv));
        using var export = new MemoryStream();
        // Exporter writes the folder as a zip whose entries carry each item's file extension.
        await new Exporter(server, "/Library").ExportAsync(export);
        using var archive = new ZipArchive(new MemoryStream(export.ToArray()));

        Assert.Equal(new[] { "Main", "Orders", "Summary" }, folder.Children.Select(c => c.Name).OrderBy(n => n));
        Assert.Equal("Region", Assert.Single(report.Parameters).Name);
        Assert.Equal("Region", Assert.Single(parameters).DisplayText);
        Assert.Contains(report.Permissions, p => p.Item.GroupUserName == @"BUILTIN\Administrators");
        Assert.Equal("/Library/Main", loaded.DataSourceReferences.First().SharedDataSourceName);
        Assert.Equal("/Library/Summary\nCSV\nRegion=North\n", rendered);
        Assert.Equal(new[] { "Main.rds", "Orders.rsd", "Summary.rdl" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
    }

    /// <summary>
    /// Collects reports synchronously. Progress&lt;T&gt; would post them to a captured context, so
    /// they might arrive after the await has completed.
    /// </summary>
    private sealed class ProgressEvents : List<ProgressEvent>, IProgress<ProgressEvent>
    {
        public void Report(ProgressEvent value) => Add(value);
    }

    [Fact]
    public async Task ImportBelowTheRootCountsItsParentFolders()
    {
        using var server = ReportServer.Create(_server.Url);
        var events = new ProgressEvents();

        // Importing two levels below the root must still raise progress to 100 while it creates
        // the parent folders.
        await new Importer(server, "/Nested/Library").ImportDirectoryAsync(DataFolder, events);

        Assert.Equal(100, events.Max(e => e.CurrentProgress));
        Assert.NotNull(await server.LoadItemAsync<Report>("/Nested/Library/Summary"));
    }

    [Fact]
    public async Task ItemModelsKeepTheirPathsDefinitionsAndFlags()
    {
        var root = new Folder();
        root.SetPath("/Reports");
        // Passing true creates Sales under /Reports. Later, "./Sales" resolves relative to root to
        // the same instance, while /ReportsOld/Sales throws even though it shares the /Reports
        // prefix.
        var sales = root.GetFolder("Sales", true);
        var report = new Report();
        ((ReportItemBase)report).Definition = File.ReadAllBytes(Path.Combine(DataFolder, "Summary.rdl"));
        var dataSource = new DataSource();
        dataSource.Definition.UseOriginalConnectString = false;
        dataSource.Definition.OriginalConnectStringExpressionBased = true;
        var large = new DataSource();
        ((ReportItemBase)large).Definition = System.Text.Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(DataFolder, "Main.rds")).Replace("<Extension>", new string(' ', ReportItemBase.LargeDefinitionSize) + "<Extension>"));
        var buffer = new byte[700];

        ((ReportItemBase)report).Definition = "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2016/01/reportdefinition\" />"u8.ToArray();
        dataSource.IsConnectionStringExpressionBased = true;
        large.UpdateDefinition();
        // Reads into buffer from offset 100 for at most 500 bytes; the 600-byte source has enough
        // data, so the call returns 500.
        var read = await new MemoryStream(new byte[600]).ReadAllBytesAsync(buffer, 100, 500);

        Assert.Same(sales, root.GetFolder("./Sales"));
        Assert.Throws<InvalidOperationException>(() => root.GetFolder("/ReportsOld/Sales"));
        Assert.Empty(report.DataSourceReferences);
        Assert.True(dataSource.IsConnectionStringExpressionBased);
        Assert.False(large.IsDefinitionLarge);
        Assert.Equal(500, read);
    }
}
