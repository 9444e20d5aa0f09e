/*
 * Runs the Install and Import steps end to end through ExecutionPlan and checks their status and
 * log text. The msiexec program that Install starts comes from the repository's stubs/msiexec
 * folder, which the static constructor puts first on PATH.
 */
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;
using Xunit;
using File = System.IO.File;

namespace VelviNex.Tests.Core;

/// <summary>
/// Steps that start Windows programs: Install through the msiexec stand-in, and Import.
/// </summary>
public class WindowsStepTests
{
    /// <summary>
    /// Walks up from the test output folder to the folder holding VelviNex.slnx. Outside a
    /// checkout, GetDirectoryName returns null at the root and Path.Combine throws.
    /// </summary>
    static WindowsStepTests()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "VelviNex.slnx")))
        {
            root = Path.GetDirectoryName(root);
        }

        // PATH belongs to the whole test process, so once this folder is prepended, every test in
        // the run finds this msiexec first.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "msiexec") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// Adds raw bytes to the package contents after creation, for files that are not text.
    /// </summary>
    private static async Task<(StatusResult status, string log)> RunAsync(Step step, string file, byte[] data)
    {
        var process = new Process();
        process.Steps.Add(step);
        using var package = await Packages.CreateAsync(process);
        package.Contents.Files.Add(await VelviNex.BuildTool.Core.Models.File.CreateAsync(file, data));
        using var plan = await Packages.PlanAsync(package, Packages.NoDatabase, new Dictionary<string, object>());
        var results = await plan.ExecuteAsync();
        return (results.Status, plan.Tasks[0].Result.Log);
    }

    private static Install InstallStep(InstallationMode mode)
    {
        var step = new Install { Title = "Install", Path = "setup", Mode = mode };
        // The property name contains a space, and the log shows it as INSTALL_DIR=/opt/app, so the
        // space reaches msiexec as an underscore.
        step.Parameters.Add(new ParameterValue { Name = "INSTALL DIR", Value = "/opt/app" });
        return step;
    }

    [Fact]
    public async Task InstallRunsMsiexecWithItsPropertiesAndFailsForAFileThatIsNoMsi()
    {
        // The first two runs use these same bytes and differ only in mode. The third run uses
        // plain text and must fail with Error 1620 in its log.
        var msi = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 1, 2, 3 };

        var installed = await RunAsync(InstallStep(InstallationMode.Install), "setup/app.msi", msi);
        var removed = await RunAsync(InstallStep(InstallationMode.Uninstall), "setup/app.msi", msi);
        var broken = await RunAsync(InstallStep(InstallationMode.Install), "setup/app.msi", "not an msi"u8.ToArray());

        Assert.Equal(StatusResult.Success, installed.status);
        Assert.Contains("Action: install", installed.log);
        Assert.Contains("Property: INSTALL_DIR=/opt/app", installed.log);
        Assert.Contains("Action: uninstall", removed.log);
        Assert.Equal(StatusResult.Error, broken.status);
        Assert.Contains("Error 1620", broken.log);
        // Linux keeps the low eight bits of an exit code, so 1620 arrives as 84 (0x54).
        Assert.Contains("MSIEXEC finished with exit code 0x54", broken.log);
    }

    [Fact]
    public async Task ImportWithoutItsDttFails()
    {
        // The .dtt file is in the package, so the failure comes from the missing DataTransform.exe
        // program.
        var (status, log) = await RunAsync(new Import { Title = "Import", Definition = "data.dtt" }, "data.dtt", "<Definition />"u8.ToArray());

        Assert.Equal(StatusResult.Error, status);
        Assert.Contains("DataTransform.exe' does not exist", log);
    }
}
