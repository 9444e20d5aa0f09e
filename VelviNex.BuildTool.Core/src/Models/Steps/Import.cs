/*
 * Runs DTT for an import step: it resolves the target database, company, definition files and
 * import files through the build context, then starts the bundled DataTransform.exe once for every
 * definition and import-file pairing. ExecuteAsync settles which files to use and applies the
 * system-database override. ImportAsync fills in missing database and company values from the
 * context credentials, builds a quoted command line, logs it, runs the tool with its standard
 * output captured, and throws when the tool exits with a nonzero code. Any failing run stops the
 * remaining pairings.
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
/// Imports data using the Data Transformation Tool.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("Import", "Import Data", "Import data using the Data Transformation Tool.")]
[Dependency("dtt")]
public class Import : Step
{
    /// <summary>
    /// The embedded resource path to DTT.
    /// </summary>
    public const string DttResourcePath = "_deps\\dtt";

    /// <summary>
    /// Gets or sets the name of the target database.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Database")]
    [Description("The database to import into.")]
    public ExpressionValue<string> Database { get; set; }
        
    /// <summary>
    /// Gets or sets the code of the target company.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Company")]
    [Description("The company to import into.")]
    public ExpressionValue<string> Company { get; set; }
        
    /// <summary>
    /// Gets or sets the value indicating whether data will be imported into the system database.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("System Database")]
    [Category("Backwards Compatibility")]
    [Description("Enable this option to import data into the system database.\r\nUse Database property instead.")]
    public ExpressionValue<bool> SystemDatabase { get; set; } = false;
        
    /// <summary>
    /// Gets or sets the path to the import definition file.
    /// </summary>
    [DataMember(Order = 103)]
    [DisplayName("Definition")]
    [Description("The path to the import definition file (.dtt).")]
    public ExpressionValue<string> Definition { get; set; }
        
    /// <summary>
    /// Gets or sets the path to the file to be imported.
    /// </summary>
    [DataMember(Order = 104)]
    [DisplayName("Path")]
    [Description("The path to the file to be imported.")]
    public ExpressionValue<string> Path { get; set; }
        
    /// <summary>
    /// Gets the additional import parameters.
    /// </summary>
    [DataMember(Order = 105)]
    [DisplayName("Parameters")]
    [Description("Additional import parameters.")]
    public Collection<ParameterValue> Parameters { get; private set; } = new();

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        var databaseName = await context
            .ResolveValueAsync(nameof(Database), Database, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var companyCode = await context
            .ResolveValueAsync(nameof(Company), Company, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // The tool is looked up under the embedded dependency folder, which is why this step also
        // carries the "dtt" Dependency attribute.
        var dttPath = await context
            .ResolveFilePathAsync(System.IO.Path.Combine(DttResourcePath, "DataTransform.exe"), true, cancellationToken)
            .ConfigureAwait(false);

        var definitions = await context
            .ResolveFilePathsAsync(nameof(Definition), Definition, true, "*.dtt", cancellationToken)
            .ConfigureAwait(false);

        // The "*" pattern accepts any file type here, unlike the ".dtt" filter used for
        // definitions.
        var paths = await context
            .ResolveFilePathsAsync(nameof(Path), Path, true, "*", cancellationToken)
            .ConfigureAwait(false);

        var systemDatabase = await context
            .ResolveValueAsync("System Database", SystemDatabase, false, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // This flag is checked only after Database has been resolved, so when it is true it
        // replaces any Database value. ImportAsync then sees "PSFSYSTEM" and drops the company
        // code.
        if (systemDatabase)
        {
            databaseName = "PSFSYSTEM";
        }
        
        // Only null counts as "not found". An empty definition list is logged and ends the step
        // without an error.
        if (dttPath is null)
        {
            throw new BuildProcessException("DTT executable not found.");
        }

        if (definitions is null)
        {
            throw new BuildProcessException("DTT configuration file not found.");
        }

        if (definitions.Count == 0)
        {
            context.Log("Definitions directory is empty.");
            return;
        }

        // Every definition is paired with every import path in order. With 2 definitions and 3
        // paths, DTT runs 6 times: def1 with p1, p2 and p3, then def2 with p1, p2 and p3.
        foreach (string definition in definitions)
        {
            // A null path list means no import file was resolved. DTT then runs once per
            // definition without an /importfile switch.
            if (paths is null)
            {
                await ImportAsync(context, dttPath, definition, null, databaseName, companyCode, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // This return exits the whole step while handling the first definition, so an
                // empty import folder means no definition runs at all.
                if (paths.Count == 0)
                {
                    context.Log("Import directory is empty.");
                    return;
                }
                    
                foreach (string path in paths)
                {
                    await ImportAsync(context, dttPath, definition, path, databaseName, companyCode, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Imports data.
    /// </summary>
    /// <param name="context">The build execution context.</param>
    /// <param name="dttPath">The path to the DTT executable.</param>
    /// <param name="definition">The path to the import definition file.</param>
    /// <param name="importPath">The path to the import file.</param>
    /// <param name="databaseName">The database name.</param>
    /// <param name="companyCode">The company code.</param>
    /// <param name="cancellationToken">The cancellation token to stop the operation.</param>
    private async Task ImportAsync(
        BuildContext context, string dttPath, string definition, string? importPath,
        string? databaseName, string? companyCode,
        CancellationToken cancellationToken)
    {
        // A null or empty database falls back to the database in the context credentials. This
        // happens before the company rule below, so a fallback that names "PSFSYSTEM" also clears
        // the company.
        if (string.IsNullOrEmpty(databaseName))
            databaseName = context.Credentials.Database;

        // The system database never gets a company, whatever Company resolved to. Any other
        // database fills in a missing company from the credentials. For example, database "Sales"
        // with no company uses Credentials.CompanyCode.
        if (string.Equals(databaseName, "PSFSYSTEM", StringComparison.OrdinalIgnoreCase))
            companyCode = null;
        else if (string.IsNullOrEmpty(companyCode))
            companyCode = context.Credentials.CompanyCode;

        // Each value is wrapped in double quotes so paths and names that contain spaces reach DTT
        // as single arguments. The 512 is only the builder's starting capacity.
        var dttArguments = new StringBuilder("/quiet", 512);
        dttArguments.Append(" /config \"").Append(definition).Append('\"');
        dttArguments.Append(" /server \"").Append(context.Credentials.Server).Append('\"');
        dttArguments.Append(" /database \"").Append(databaseName).Append('\"');

        if (!string.IsNullOrEmpty(companyCode))
        {
            dttArguments.Append(" /company \"").Append(companyCode).Append('\"');
        }

        dttArguments.Append(" /username \"").Append(context.Credentials.UserId).Append('\"');
        dttArguments.Append(" /password \"");
            
        // The offset is taken after the opening quote and before the password is appended, so it
        // marks exactly where the password text starts. The masked log line below depends on this.
        int dttArgumentsPasswordPosition = dttArguments.Length;
        dttArguments.Append(context.Credentials.Password).Append('\"');

        if (!string.IsNullOrEmpty(importPath))   
        {
            dttArguments.Append(" /importfile \"").Append(importPath).Append('\"');
        }

        // Parameter names and values are resolved again on every call, so they are evaluated once
        // per DTT run. Each pair is appended as /param "name" "value".
        if (Parameters.Count > 0)
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                var parameter = Parameters[i];

                var parameterName = await context
                    .ResolveValueAsync($"Parameter {i}", parameter.Name, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                var parameterValue = await context
                    .ResolveValueAsync($"Parameter {i} Value", parameter.Value, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                dttArguments.Append(" /param \"").Append(parameterName).Append("\" \"").Append(parameterValue).Append('\"');
            }
        }

        // Replace gets the recorded password offset, the password's length and eight asterisks,
        // and only its result goes to the log. The process itself receives the unmodified argument
        // string.
        context.Log("Launching DTT... Path=" + dttPath + "; Args=" + dttArguments.ToString().Replace(dttArgumentsPasswordPosition, context.Credentials.Password.Length, new string('*', 8)));

        await Task.Run(async () =>
        {
            string output;
                
            using (var process = new System.Diagnostics.Process())
            {
                // Standard output can only be redirected when UseShellExecute is false.
                process.StartInfo = new ProcessStartInfo(dttPath, dttArguments.ToString())
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                    
                process.Start();

                // All output is read before waiting for exit, so the child cannot stall on a full
                // output pipe while this code waits for it to finish.
                output = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
                    
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                    
                var exitCode = process.ExitCode;
                    
                context.Log(output);
                context.Log($"DTT finished with exit code 0x{exitCode:X}");
                
                // The output and exit code are logged before the throw, so a failed run still
                // leaves DTT's own messages in the build log.
                if (exitCode != 0)
                {
                    throw new BuildProcessException($"DTT finished with exit code 0x{exitCode:X}");
                }
            }
        }, cancellationToken).ConfigureAwait(false);
    }
}
