/*
 * Imports UDI definition files into a financials database by turning each CSV-style file into one
 * SQL batch and running it. ExecuteAsync resolves the database, the file path(s) and an optional
 * form name, then hands each file to ImportUdiAsync. ImportUdiAsync first deletes every existing
 * element and journal-format row for the form name. It then streams the file rows through
 * AddTableRowSql, which appends one INSERT per row, and runs the whole script in a single call.
 * The two static column lists fix the order in which row values are read.
 */
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Serialization;

namespace VelviNex.BuildTool.Core.Models.Steps
{
    /// <summary>
    /// A build step that imports UDI configuration to the database.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    [StepInfo(name: "Udi", displayName: "Import UDI", description: "Import a UDI definition file.")]
    public class Udi : Step
    {
        private static readonly string[] ElementFields = new string[]
        {
            "FORMNAME",
            "TITLE", "INTORDER", "ELEMENTNAME", "PARENTNAME",
            "LEFTPOS", "TOPPOS", "WIDTH", "HEIGHT",
            "FUNCTION", "READONLY", "TABSTOP", "VISIBLE",
            "BCOLUMN", "REQUIRED", "TYPE", "JUSTIFICATION", "BACKCOLOUR",
            "ELEMENTCOLOUR", "TEXTLIMIT",
            "BORDER", "PROMPT",
            "LFELEMHEIGHT", "LFELEMWEIGHT", "LFELEMFACENAME",
            "LFELEMITALIC", "LFVARHEIGHT",
            "LFVARWEIGHT", "LFVARFACENAME", "LFVARITALIC",
            "LFELEMUNDERLINE", "LFELEMSTRIKETHRU"
        };

        /// <summary>
        /// Column order for rows in the journal-format section, under the same one-value-per-name
        /// rule as the element columns.
        /// </summary>
        private static readonly string[] JournalFields = new string[]
        {
            "FORMNAME", "ROWNAME", "ROWORDER", "INTORDER", "TYPE", "FORMATTYPE",
            "NOMINAL", "ACCOUNT", "VALUE", "QUANTITY", "DESCRIPTION",
            "USERFIELD1", "USERFIELD2", "USERFIELD3",
            "TAXTYPE", "TRANSACTIONTYPE"
        };

        /// <summary>
        /// Gets or sets the database the UDI will be imported into.
        /// </summary>
        [DataMember(Order = 100)]
        [DisplayName("Database")]
        [Description("The database to import the UDI into.")]
        public ExpressionValue<string> Database { get; set; } = null;

        /// <summary>
        /// Gets or sets the path to the UDI.
        /// </summary>
        [DataMember(Order = 101)]
        [DisplayName("Path")]
        [Description("The path to the UDI to be imported.")]
        public ExpressionValue<string> Path { get; set; } = null;

        /// <summary>
        /// Gets or sets the name of the UDI.
        /// </summary>
        [DataMember(Order = 102)]
        [DisplayName("UDI Name")]
        [Description("The name of the UDI to import as.")]
        public ExpressionValue<string> Name { get; set; } = null;

        /// <summary>
        /// Executes the step.
        /// </summary>
        /// <param name="context">The build execution context.</param>
        /// <param name="cancellationToken">The optional cancellation token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the base import operation.</returns>
        [SuppressMessage("Performance", "CA1506", Justification = "Complexity wont be addressed")]
        public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
        {
            string databaseName = await context.ResolveValueAsync<string>(nameof(this.Database), this.Database, cancellationToken: cancellationToken).ConfigureAwait(false);
            // Folder paths are expanded to the *.udf files they contain; a null result and an
            // empty result are handled differently below.
            ICollection<string> udiPaths = await context.ResolveFilePathsAsync(nameof(this.Path), this.Path, expansionFilter: "*.udf", cancellationToken: cancellationToken).ConfigureAwait(false);
            string? udiName = await context.ResolveValueAsync<string?>("UDI Name", this.Name, cancellationToken: cancellationToken).ConfigureAwait(false);

            // The database is checked before the paths are, so this runs even when no UDI file is
            // found or the folder is empty.
            await context!.Database.EnsureFinancialsDatabaseExistsAsync(databaseName, cancellationToken: cancellationToken).ConfigureAwait(false);

            // A null result is a hard failure, while an empty collection only logs and ends the
            // step successfully.
            if (udiPaths is null)
            {
                throw new BuildProcessException("UDI file not found.");
            }
            else if (udiPaths.Count == 0)
            {
                context.Log("UDI directory is empty.");
                return;
            }

            // Each file is a separate delete-and-insert batch, so when an explicit name is given
            // for several files, each one replaces the form written by the one before and only the
            // last file's rows remain.
            foreach (string path in udiPaths)
            {
                await ImportUdiAsync(context, databaseName, path, udiName, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds and runs one SQL script per file, so the old rows for the form are removed and
        /// the new ones inserted in the same execution.
        /// </summary>
        private static async Task ImportUdiAsync(BuildContext context, string databaseName, string udiPath, string? udiName, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(udiName))
            {
                udiName = System.IO.Path.GetFileNameWithoutExtension(udiPath);
            }

            var sql = new StringBuilder();

            // The variable is sized to the name exactly, e.g. "Orders" gives VARCHAR(6).
            sql.Append("DECLARE @FormName AS VARCHAR(").Append(udiName.Length).AppendLine(");");
            sql.Append("SET @FormName=").Append(StringExtensionMethods.QuoteSqlValue(udiName, false)).AppendLine(";");
            // These deletes run ahead of every INSERT in the script, so the import replaces the
            // form's definition rather than adding to it.
            sql.AppendLine("DELETE FROM [D_UDIELEMENT] WHERE [FORMNAME]=@FormName;");
            sql.AppendLine("DELETE FROM [D_UDIJNLFMT] WHERE [FORMNAME]=@FormName;");

            context.Log("Loading UDI definition.");

            int elementCount = 0;
            int journalCount = 0;

            // The whole file is read into the script before the database is touched, so a bad row
            // stops the import before any delete runs.
            using (var fs = new FileStream(udiPath, FileMode.Open, FileAccess.Read))
            using (var reader = new CsvReader(fs))
            {
                IReadOnlyList<string>? row;
                bool journalFields = false;

                while ((row = reader.Read()) is not null)
                {
                    // A blank row separates the sections: the first one switches to journal-format
                    // rows and the second one stops reading. A blank row that comes before any
                    // element row starts the journal section at once.
                    if (row.Count == 0)
                    {
                        if (journalFields)
                        {
                            break;
                        }

                        journalFields = true;
                    }
                    else if (journalFields)
                    {
                        AddTableRowSql(sql, "D_UDIJNLFMT", JournalFields, row);
                        journalCount++;
                    }
                    else
                    {
                        AddTableRowSql(sql, "D_UDIELEMENT", ElementFields, row);
                        elementCount++;
                    }
                }
            }

            context.Log($"Importing UDI definition with {elementCount} elements and {journalCount} format fields.");

            // The deletes and all of the INSERTs are sent together as one script against the
            // resolved database.
            await context.Database.ExecuteAsync(sql.ToString(), databaseName, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Appends one INSERT statement for a row. It quotes the table and column names as aliases
        /// and quotes the values as SQL literals.
        /// </summary>
        private static void AddTableRowSql(StringBuilder sql, string tableName, IReadOnlyList<string> fieldNames, IReadOnlyList<string?> fieldValues)
        {
            if (sql is null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            if (tableName is null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            if (fieldNames is null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            if (fieldValues is null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            // Rows whose column count differs from the field list throw here, which aborts the
            // whole file's import.
            if (fieldNames.Count != fieldValues.Count)
            {
                throw new ArgumentException("Number of fields and values do not match", nameof(fieldValues));
            }

            sql.Append("INSERT INTO ").Append(StringExtensionMethods.QuoteSqlAlias(tableName)).Append('(');
            sql.Append(StringExtensionMethods.QuoteSqlAlias(fieldNames[0]));

            for (int i = 1; i < fieldNames.Count; i++)
            {
                sql.Append(',').Append(StringExtensionMethods.QuoteSqlAlias(fieldNames[i]));
            }

            // The first column always gets @FormName, so fieldValues[0] is ignored. For example, a
            // row ("X", "Title", "1", …) inserts the form name, then 'Title', then '1'.
            sql.Append(") VALUES(@FormName");

            for (int f = 1; f < fieldNames.Count; f++)
            {
                sql.Append(',').Append(StringExtensionMethods.QuoteSqlValue(fieldValues[f], true));
            }

            sql.AppendLine(");");
        }
    }
}
