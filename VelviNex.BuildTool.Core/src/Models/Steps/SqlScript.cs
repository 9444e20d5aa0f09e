/*
 * A workflow step that runs every .sql file its Path resolves to against one database. It gathers
 * each table the scripts return into one DataSet and stores it in Results. A missing path fails
 * the step, an empty directory is logged and ends the step, and the database defaults to the
 * credentials' database.
 */
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps;

/// <summary>
/// Runs SQL script files against a database.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("SqlScript", "SQL Script", "Run a SQL script.")]
public class SqlScript : Step
{
    /// <summary>
    /// Gets or sets the path to the SQL script file(s) to be executed.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Path")]
    [Description("The path to the SQL script file.")]
    public ExpressionValue<string> Path { get; set; }

    /// <summary>
    /// Gets or sets the name of the database the scripts run against.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Database")]
    [Description("The database to run the script against.")]
    public ExpressionValue<string> Database { get; set; }

    /// <summary>
    /// Gets the result of the executed scripts.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("Results")]
    [Description("The full data set returned from the script.")]
    [Output(true)]
    public ExpressionValue<DataSet> Results { get; set; }

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        // Paths are resolved with the *.sql pattern, so a directory yields its SQL files.
        var paths = await context
            .ResolveFilePathsAsync(nameof(Path), Path, true, "*.sql", cancellationToken)
            .ConfigureAwait(false);

        if (paths is null)
        {
            throw new BuildProcessException("SQL script file not found.");
        }

        if (paths.Count == 0)
        {
            context.Log("SQL script directory is empty.");
            // Returns before Results is set.
            return;
        }

        var databaseName = await context
            .ResolveValueAsync(nameof(Database), Database, context.Credentials.Database, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // The invariant culture keeps the data set's string comparisons independent of the
        // machine's culture.
        var resultSet = new DataSet
        {
            Locale = System.Globalization.CultureInfo.InvariantCulture
        };

        foreach (var path in paths)
        {
            // Scripts run one after another in the order of paths. A failing script throws, and
            // then no Results are set.
            var script = await System.IO.File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
            var scriptResults = await context.Database
                .ExecuteDataSetAsync(script, databaseName, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            foreach (DataTable table in scriptResults.Tables)
            {
                // A DataTable can belong to only one DataSet, so each table is copied. The copy is
                // renamed so that tables of the same name from two scripts do not clash.
                var tableCopy = table.Copy();
                tableCopy.TableName = resultSet.GetUniqueTableName();
                resultSet.Tables.Add(tableCopy);
            }
        }

        context.SetValue(Results, resultSet);
    }
}
