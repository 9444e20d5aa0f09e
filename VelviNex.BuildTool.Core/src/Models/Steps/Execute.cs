using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps;

/// <summary>
/// Executes the target executable file.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("Execute", "Execute", "Run an executable file.")]
public class Execute : Step
{
    /// <summary>
    /// Gets or sets the file path of the executable.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Path")]
    [Description("The path to the executable.")]
    public ExpressionValue<string> Path { get; set; }
        
    /// <summary>
    /// Gets or sets the command-line arguments passed to the executable.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Arguments")]
    [Description("The command-line arguments for the executable.")]
    public ExpressionValue<string> Arguments { get; set; }
        
    /// <summary>
    /// Gets or sets the value indicating whether the executable will be launched with administrator privileges.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("Run As Administrator")]
    [Description("Enable this option to launch the executable with administrator privileges.")]
    public ExpressionValue<bool> RunAsAdministrator { get; set; }

    /// <summary>
    /// Gets or sets the exit code of the executed file.
    /// </summary>
    [DataMember(Order = 103)]
    [DisplayName("Exit Code")]
    [Description("The executable's exit code.")]
    [Output(true)]
    public ExpressionValue<int> ExitCode { get; set; }

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        // Each resolved path runs in turn, and a wildcard filter of "*.exe" is used when the path
        // points to a directory.
        var executablePaths = await context
            .ResolveFilePathsAsync(nameof(Path), Path, true, "*.exe", cancellationToken)
            .ConfigureAwait(false);

        var arguments = await context
            .ResolveValueAsync(nameof(Arguments), Arguments, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var runAsAdministrator = await context
            .ResolveValueAsync("Run As Admin", RunAsAdministrator, false, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // A null list means the path could not be resolved at all, which fails the step; an empty
        // list only skips it.
        if (executablePaths is null)
        {
            throw new BuildProcessException("Executable file not found.");
        }

        if (executablePaths.Count == 0)
        {
            context.Log("Executable directory is empty.");
            return;
        }

        // Executables run one after another rather than in parallel. With several matches,
        // ExitCode holds the last one's code, because each run overwrites it.
        await Task.Run(async () =>
        {
            foreach (var executablePath in executablePaths)
            {
                using var process = new System.Diagnostics.Process();

                // Nothing is redirected here, so the shell-execute start is used where Windows has
                // it. That is what lets the "runas" verb below request elevation.
                process.StartInfo = new ProcessStartInfo(executablePath, arguments) { UseShellExecute = OperatingSystem.IsWindows() };

                if (runAsAdministrator)
                    process.StartInfo.Verb = "runas";

                process.Start();
                // Cancellation stops only the wait; the started process is not killed. A non-zero
                // exit code does not fail this step.
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);

                var exitCode = process.ExitCode;

                // The code is logged in hex, so 1641 appears as 0x669.
                context.Log($"Executable finished with exit code 0x{exitCode:X}");
                context.SetValue(ExitCode, exitCode);
            }
        }, cancellationToken).ConfigureAwait(false);
    }
}
