/*
 * Installs or uninstalls MSI packages by running msiexec silently. ExecuteAsync resolves the
 * package paths, the mode (Install by default) and a log file path named after the step Id, then
 * handles the packages one at a time. InstallAsync builds the msiexec command line, including any
 * property parameters, and starts it with the "runas" verb. After msiexec exits, its log file is
 * copied into the build log, and any exit code other than the three success codes below raises an
 * error that stops the remaining packages.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps;

/// <summary>
/// Installs or uninstalls the target MSI package.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("Install", "Install", "Install or uninstall an MSI package.")]
public class Install : Step
{
    /// <summary>
    /// These are Windows Installer result codes. Plain success and the two reboot codes (reboot
    /// already started, or reboot needed) are all treated as success.
    /// </summary>
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
    private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

    /// <summary>
    /// Gets or sets the path to the MSI package file to be installed.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Path")]
    [Description("The path to the MSI package.")]
    public ExpressionValue<string> Path { get; set; }
        
    /// <summary>
    /// Gets or sets the installation mode.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Mode")]
    [Description("The installation mode (Install or Uninstall).")]
    public ExpressionValue<InstallationMode> Mode { get; set; }
        
    /// <summary>
    /// Gets the additional installation parameters.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("Parameters")]
    [Description("Additional installation parameters.")]
    public Collection<ParameterValue> Parameters { get; } = new();

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        var msiPaths = await context
            .ResolveFilePathsAsync(nameof(Path), Path, true, "*.msi", cancellationToken)
            .ConfigureAwait(false);
            
        var mode = await context
            .ResolveValueAsync(nameof(Mode), Mode, InstallationMode.Install, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
            
        // The log name depends only on the step Id, so every package in one step is given the same
        // log path.
        var logPath = await context
            .ResolveFilePathAsync($"_log/Step_{Id}.log", false, cancellationToken)
            .ConfigureAwait(false);

        if (msiPaths is null)
        {
            throw new BuildProcessException("MSI file not found.");
        }

        // The log path is checked before the empty-package case, so a missing log path fails even
        // when there is nothing to install.
        if (logPath is null)
        {
            throw new BuildProcessException("Log file not found.");
        }

        if (msiPaths.Count == 0)
        {
            context.Log("MSI directory is empty.");
            return;
        }

        foreach (var msiPath in msiPaths)
        {
            await InstallAsync(context, msiPath, mode, logPath, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Installs the specified MSI package.
    /// </summary>
    /// <param name="context">The build execution context.</param>
    /// <param name="msiPath">The path to the MSI package.</param>
    /// <param name="logPath">The path to the log file.</param>
    /// <param name="installationMode">The installation mode.</param>
    /// <param name="cancellationToken">The cancellation token to stop the operation.</param>
    private async Task InstallAsync(
        BuildContext context, string msiPath, InstallationMode installationMode, string logPath,
        CancellationToken cancellationToken = default)
    {
        // Any mode other than Uninstall, including values added later, maps to the install switch.
        var actionSwitch = installationMode switch
        {
            InstallationMode.Uninstall => 'x',
            _ => 'i'
        };
            
        // With /qn msiexec shows no UI, and /norestart keeps it from rebooting. Uninstalling
        // C:\a.msi gives: /qn /x "C:\a.msi" /norestart /log "<log>".
        var msiArguments = new StringBuilder("/qn", 512);
        msiArguments.Append(" /").Append(actionSwitch).Append(" \"").Append(msiPath).Append('\"');
        msiArguments.Append(" /norestart");
        msiArguments.Append(" /log \"").Append(logPath).Append('\"');

        if (Parameters.Count > 0)
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                var parameter = Parameters[i];

                var parameterName = await context
                    .ResolveValueAsync($"Parameter {i}", parameter.Name, null, false, cancellationToken)
                    .ConfigureAwait(false);

                // msiexec property names may not contain spaces, so "MY PROP" becomes "MY_PROP".
                parameterName = parameterName?.Replace(" ", "_"); //spaces are not allowed. see https://learn.microsoft.com/en-us/windows/win32/msi/command-line-parameters

                var parameterValue = await context
                    .ResolveValueAsync($"Parameter {i} Value", parameter.Value, null, false, cancellationToken)
                    .ConfigureAwait(false);

                    
                // Each parameter is added as a public property assignment, NAME="value", after the
                // log switch.
                msiArguments
                    .Append(' ')
                    .Append(parameterName)
                    .Append("=\"")
                    .Append(parameterValue)
                    .Append('\"');
            }
        }

        // Only the package path is logged, not the full argument string.
        context.Log("Launching MSIEXEC... Path=" + msiPath);

        await Task.Run(async () =>
        {
            int exitCode;
                
            using (var process = new System.Diagnostics.Process())
            {
                // The "runas" verb requests elevation and needs the shell-execute start, which
                // Windows alone has, so output cannot be redirected. The log file is read instead.
                process.StartInfo = new ProcessStartInfo("msiexec.exe", msiArguments.ToString())
                {
                    UseShellExecute = OperatingSystem.IsWindows(),
                    Verb = "runas"
                };
                    
                process.Start();
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                    
                exitCode = process.ExitCode;
            }
                
            // The log is read after the process has exited and the process object has been
            // disposed. If msiexec wrote no log, only the exit code gets logged.
            if (System.IO.File.Exists(logPath))
            {
                var output = await System.IO.File.ReadAllTextAsync(logPath, cancellationToken).ConfigureAwait(false);
                context.Log(output);
            }

            context.Log($"MSIEXEC finished with exit code 0x{exitCode:X}");
                
            // For example, 3010 (0xBC2) passes with a reboot pending, while 1603 (0x643) throws
            // after the log has been copied.
            if (exitCode != ERROR_SUCCESS && exitCode != ERROR_SUCCESS_REBOOT_INITIATED && exitCode != ERROR_SUCCESS_REBOOT_REQUIRED)
            {
                throw new BuildProcessException($"MSIEXEC finished with exit code 0x{exitCode:X}");
            }
        }, cancellationToken).ConfigureAwait(false);
    }
}
