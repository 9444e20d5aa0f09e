using System.IO.Compression;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Models;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models;
using VelviNex.Stubs.SqlServer;
using Xunit;

namespace VelviNex.Tests;

/// <summary>
/// The SQL Server stand-in, seeded in a folder of its own and listening on a free loopback port.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    private readonly TdsServer _server;

    public SqlServerFixture()
    {
        var folder = Path.Combine(Path.GetTempPath(), "velvinex-sql-" + Guid.NewGuid().ToString("N"));
        _server = new TdsServer(folder);
        _server.Seed(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
        Port = _server.Start(0);
    }

    public int Port { get; }

    public FinancialsCredentials Credentials(string password = "Fin-Pass1", string companyCode = "DEMO", string database = "FINANCIALS") =>
        new() { Server = "127.0.0.1," + Port, Database = database, CompanyCode = companyCode, UserId = "FINUSER", Password = password };

    public void Dispose() => _server.Dispose();
}

/// <summary>
/// The service, hosted in memory with its package and job folders in a folder of their own.
/// </summary>
public sealed class ServiceFixture : Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Program>
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "velvinex-service-" + Guid.NewGuid().ToString("N"));

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("Service:PackageFolder", Path.Combine(_folder, "packages"));
        builder.UseSetting("Service:JobFolder", Path.Combine(_folder, "jobs"));
    }
}

[CollectionDefinition("sql")]
public class SqlCollection : ICollectionFixture<SqlServerFixture>, ICollectionFixture<ServiceFixture>
{
}

internal static class Packages
{
    /// <summary>
    /// A package holding the given process and text files.
    /// </summary>
    public static async Task<BuildPackage> CreateAsync(Process process, params (string name, string text)[] files)
    {
        var package = new BuildPackage();
        package.Process.Name = process.Name ?? "Demo";
        package.Process.Version = "1.0";
        foreach (var parameter in process.Parameters)
        {
            package.Process.Parameters.Add(parameter);
        }

        foreach (var step in process.Steps)
        {
            package.Process.Steps.Add(step);
        }

        foreach (var (name, text) in files)
        {
            package.Contents.Files.Add(await VelviNex.BuildTool.Core.Models.File.CreateAsync(name, System.Text.Encoding.UTF8.GetBytes(text)));
        }

        return package;
    }

    public static async Task<byte[]> SaveAsync(BuildPackage package)
    {
        using var stream = new MemoryStream();
        await package.SaveAsync(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Rewrites one entry of a saved package, or removes it when change gives null.
    /// </summary>
    public static byte[] Rewrite(byte[] package, string entryName, Func<string, string> change)
    {
        using var stream = new MemoryStream();
        stream.Write(package);
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, true))
        {
            var entry = archive.GetEntry(entryName);
            string text;
            using (var reader = new StreamReader(entry.Open()))
            {
                text = reader.ReadToEnd();
            }

            entry.Delete();
            var changed = change(text);
            if (changed != null)
            {
                using var writer = new StreamWriter(archive.CreateEntry(entryName).Open());
                writer.Write(changed);
            }
        }

        return stream.ToArray();
    }

    /// <summary>
    /// Builds the plan of a package as the service does, with the given parameter values.
    /// </summary>
    public static Task<ExecutionPlan> PlanAsync(BuildPackage package, FinancialsCredentials credentials, Dictionary<string, object> values) =>
        ExecutionPlan.BuildAsync(package, new ServiceEnvironment(values, new DatabaseAccess(credentials), credentials));

    public static FinancialsCredentials NoDatabase => new() { Server = "127.0.0.1,1", Database = "NONE", CompanyCode = "NONE", UserId = "NONE" };
}
