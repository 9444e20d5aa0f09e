/*
 * Runs one or more PowerShell script files inside a single in-process PowerShell instance and
 * turns what they output into data tables. ExecuteAsync resolves the .ps1 files and loads an
 * embedded init script. It exposes the build context, credentials, task, database and package as
 * session variables, then queues the init script followed by a directory change and the text of
 * each file. After adding parameters and forwarding every diagnostic stream to the build log, it
 * invokes everything together and throws if the run fails or reports errors. SetResults then
 * groups the output objects into a DataSet and stores the set, its table result and its scalar
 * result as step outputs.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps;

/// <summary>
/// Executes a PowerShell script.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("PowerShell", "PowerShell", "Run a PowerShell script.")]
public class PowerShell : Step
{
    /// <summary>
    /// Gets or sets the path to the PowerShell script file to be executed.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Path")]
    [Description("The path to the PowerShell script file.")]
    public ExpressionValue<string> Path { get; set; }

    /// <summary>
    /// Gets the parameters passed into the script.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Parameters")]
    [Description("The list of parameters to pass into the script.")]
    public Collection<ParameterValue> Parameters { get; private set; } = new();

    /// <summary>
    /// Gets the result of the executed script.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("Results")]
    [Description("The full data set returned from the script.")]
    [Output(true)]
    public ExpressionValue<DataSet> Results { get; set; }

    /// <summary>
    /// Gets the first DataTable result from the executed script.
    /// </summary>
    [DataMember(Order = 103)]
    [DisplayName("Table Result")]
    [Description("The first table returned from the script.")]
    [Output(true)]
    public ExpressionValue<DataTable> TableResult { get; set; }

    /// <summary>
    /// Gets the first result value from the executed script.
    /// </summary>
    [DataMember(Order = 104)]
    [DisplayName("Scalar Result")]
    [Description("The first result value returned from the script.")]
    [Output(true)]
    public ExpressionValue<object> ScalarResult { get; set; }

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        var paths = await context
            .ResolveFilePathsAsync(nameof(Path), Path, true, "*.ps1", cancellationToken)
            .ConfigureAwait(false);
            
        if (paths is null)
        {
            throw new BuildProcessException("PowerShell script file not found.");
        }

        if (paths.Count == 0)
        {
            context.Log("PowerShell script directory is empty.");
            return;
        }

        string psInit;
            
        // The embedded resource name is scoped to the namespace of the PowerShell type, so
        // PowerShellInit.ps1 has to be embedded beside this class.
        using (var psInitStream = typeof(PowerShell).Assembly.GetManifestResourceStream(typeof(PowerShell), "PowerShellInit.ps1"))
        using (var psInitReader = new StreamReader(psInitStream))
        {
            psInit = await psInitReader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
        }

        using (var powershell = System.Management.Automation.PowerShell.Create())
        {
            // The variables are set on the runspace before any script is added or run, so the init
            // script and every user script can read $context, $credentials, $task, $database and
            // $package.
            powershell.Runspace.SessionStateProxy.SetVariable("context", context);
            powershell.Runspace.SessionStateProxy.SetVariable("credentials", context.Credentials);
            powershell.Runspace.SessionStateProxy.SetVariable("task", context.CurrentTask?.Definition);
            powershell.Runspace.SessionStateProxy.SetVariable("database", context.Database);
            powershell.Runspace.SessionStateProxy.SetVariable("package", context.Package);

            // Each AddScript call appends to the same pipeline, so the init script comes first and
            // every script file follows it in the resolved order.
            powershell.AddScript(psInit);

            foreach (var path in paths)
            {
                string script;

                using (var reader = new StreamReader(path))
                {
                    script = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
                }

                // Each script runs from its own directory, taken literally. Embedded single quotes
                // are doubled so the quoted path stays valid PowerShell.
                powershell.AddScript("Set-Location -LiteralPath '" + System.IO.Path.GetDirectoryName(path).Replace("'", "''") + "'");
                // The script text is read from the file and added as an inline script, not run as
                // a file path.
                powershell.AddScript(script);
            }

            // AddParameter attaches to the most recently added command, which is the last script
            // file queued above. Earlier files and the init script do not receive these
            // parameters.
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

                    powershell.AddParameter(parameterName, parameterValue);
                }
            }

            // The handlers are attached before invocation, so every record written during the run
            // is logged as it arrives. Each handler reads the new record by e.Index from its own
            // stream.
            powershell.Streams.Error.DataAdded += (s, e) => context.Log(powershell.Streams.Error[e.Index].ToString());
            powershell.Streams.Warning.DataAdded += (s, e) => context.Log(powershell.Streams.Warning[e.Index].ToString());
            powershell.Streams.Debug.DataAdded += (s, e) => context.Log(powershell.Streams.Debug[e.Index].ToString());
            powershell.Streams.Information.DataAdded += (s, e) => context.Log(powershell.Streams.Information[e.Index].ToString());
            powershell.Streams.Verbose.DataAdded += (s, e) => context.Log(powershell.Streams.Verbose[e.Index].ToString());

            var result = new PSDataCollection<PSObject>();
            // Output goes into the supplied collection, and the awaited call also returns a
            // collection. Both are considered below.
            var resultCollection = await powershell.InvokeAsync<PSObject, PSObject>(null, result).ConfigureAwait(false);

            // Any state other than Completed, such as Failed or Stopped, is raised with
            // PowerShell's recorded reason as the inner exception.
            if (powershell.InvocationStateInfo.State != PSInvocationState.Completed)
            {
                throw new BuildProcessException("PowerShell script failed. (see Inner Exception for details)", powershell.InvocationStateInfo.Reason);
            }

            // A run can complete and still report errors. In that case the exception of each error
            // record is gathered into one AggregateException.
            if (powershell.HadErrors)
            {
                throw new BuildProcessException("PowerShell script failed. (see Inner Exception for details)", new AggregateException(powershell.Streams.Error.Select((e) => e.Exception).ToArray()));
            }

            // The returned collection is used when it has items. Otherwise the collection passed
            // into InvokeAsync is used.
            SetResults(context, resultCollection?.Count > 0 ? resultCollection : result);
        }
    }

    /// <summary>
    /// Sets the result of the PowerShell script.
    /// </summary>
    /// <param name="context">The build execution context.</param>
    /// <param name="resultCollection">The collection of objects returned from the script.</param>
    private void SetResults(BuildContext context, PSDataCollection<PSObject> resultCollection)
    {
        // The invariant culture keeps the set's formatting and comparisons independent of the
        // machine's locale.
        var resultSet = new DataSet
        {
            Locale = CultureInfo.InvariantCulture
        };
        
        if (resultCollection.Count > 0)
        {
            // resultTable is the table currently collecting row-like items. Consecutive items with
            // the same column count share it, and a count change starts a new table.
            DataTable resultTable = null;

            foreach (var outputItem in resultCollection)
            {
                // Items that Conversion.IsNull reports as null are skipped without ending the
                // current table, so rows on either side of them can still share one table.
                if (Conversion.IsNull(outputItem?.BaseObject))
                    continue;
                    
                switch (outputItem.BaseObject)
                {
                    case DataSet resultDataSet:
                        // A DataTable can belong to only one DataSet, so the tables of a returned
                        // set are copied and renamed into the result set.
                        foreach (DataTable resultDataTable in resultDataSet.Tables)
                        {
                            var tableCopy = resultDataTable.Copy();
                
                            tableCopy.TableName = resultSet.GetUniqueTableName();
                            resultSet.Tables.Add(tableCopy);
                        }
                        // Resetting here means any row-like items that follow start a fresh table
                        // instead of joining one from before this set.
                        resultTable = null;
                        continue;
                        
                    case DataTable resultDataTable:
                        // A table that already belongs to another DataSet, or whose name is
                        // already taken in the result set, is copied under a unique name. A table
                        // with neither problem is added as-is and keeps its name.
                        if (resultDataTable.DataSet != null || (!string.IsNullOrEmpty(resultDataTable.TableName) && resultSet.Tables.Contains(resultDataTable.TableName)))
                        {
                            var tableCopy = resultDataTable.Copy();
                
                            tableCopy.TableName = resultSet.GetUniqueTableName();
                            resultSet.Tables.Add(tableCopy);
                        }
                        else
                        {
                            resultSet.Tables.Add(resultDataTable);
                        }
                        resultTable = null;
                        continue;
                        
                    case DataRow resultDataRow:
                        // Tables are matched by column count only. DataRows have no usable column
                        // names here, so columns are named "0", "1" and so on by position.
                        if (resultTable?.Columns.Count != resultDataRow.ItemArray.Length)
                        {
                            resultTable = resultSet.Tables.Add();

                            for (int j = 0; j < resultDataRow.ItemArray.Length; j++)
                            {
                                resultTable.Columns.Add(j.ToString());
                            }
                        }
                        resultTable.Rows.Add(resultDataRow.ItemArray);
                        continue;
                        
                    case PSCustomObject _:
                        // Objects with the same property count join the same table even if their
                        // property names differ, and values are placed by position. For example,
                        // {A=1;B=2} then {X=3;Y=4} give one table with columns A and B and two
                        // rows.
                        if (resultTable?.Columns.Count != outputItem.Properties.Count())
                        {
                            resultTable = resultSet.Tables.Add();
                                
                            foreach (var property in outputItem.Properties)
                            {
                                resultTable.Columns.Add(property.Name);
                            }
                        }
                        resultTable.Rows.Add(outputItem.Properties.Select((p) => p.Value).ToArray());
                        continue;
                        
                    case Hashtable resultHashTable:
                        if (resultTable?.Columns.Count != resultHashTable.Keys.Count)
                        {
                            resultTable = resultSet.Tables.Add();
                                
                            foreach (var column in resultHashTable.Keys)
                            {
                                resultTable.Columns.Add(column.ToString());
                            }
                        }
                        // A Hashtable lists its Values in the same order as its Keys, so each
                        // value lands under its key's column.
                        resultTable.Rows.Add(resultHashTable.Values.Cast<object>().ToArray());
                        continue;
                        
                    default:
                        // Any other value goes into a single-column table whose column is named
                        // "1". Two strings in a row give one table with two rows, while a string
                        // after a two-column object starts a new table.
                        if (resultTable?.Columns.Count != 1)
                        {
                            resultTable = resultSet.Tables.Add();
                            resultTable.Columns.Add("1");
                        }
                        resultTable.Rows.Add(new object[] { outputItem.BaseObject });
                        continue;
                }
            }
        }

        // The three outputs are always set, even when the script produced nothing and the set has
        // no tables.
        context.SetValue(Results, resultSet);
        context.SetValue(TableResult, resultSet.ScalarTable());
        context.SetValue(ScalarResult, resultSet.ScalarValue());
    }
}
