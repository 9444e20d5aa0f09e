/*
 * Runs SQL against SQL Server for the build tool and checks that a Financials database and company
 * exist. ExecuteReaderAsync picks the database name, turns null parameter values into DBNull, and
 * traces the query with DECLARE lines built from each parameter. It then opens a connection and
 * returns a reader that owns that connection. Derived classes supply the connection string and the
 * settings lookup. EnsureFinancialsDatabaseExistsAsync looks in M_DATABASE in PSFSYSTEM and then
 * in M_COMPANY in the target database, and throws BuildProcessException when a record is missing.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Core.Execution
{
    public abstract class DatabaseBase : IDatabase
    {
        /// <summary>
        /// Applied to every command as whole seconds: 30 minutes gives a CommandTimeout of 1800.
        /// </summary>
        public static readonly TimeSpan SqlTimeout = TimeSpan.FromMinutes(30);

        public IFinancialsCredentials Credentials { get; }

        protected DatabaseBase(IFinancialsCredentials credentials)
        {
            this.Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        /// <summary>
        /// Called with the database name already resolved, so it never receives a null or empty
        /// name from ExecuteReaderAsync.
        /// </summary>
        protected abstract string GetConnectionString(string databaseName, SqlCredentials credentials);

        public async Task<DbDataReader> ExecuteReaderAsync(string sql, string databaseName = null, SqlCredentials credentials = null, CancellationToken cancellationToken = default, DbParameter[] parameters = null)
        {
            // A null or empty name falls back to the database in Credentials, both for the trace
            // text and for the connection.
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = this.Credentials.Database;
            }

            if (parameters?.Length > 0)
            {
                // Set null values to be DBNull
                foreach (DbParameter parameter in parameters)
                {
                    // ADO.NET treats a parameter whose Value is null as not supplied, so the value
                    // is replaced with DBNull to send SQL NULL instead.
                    if (parameter.Value == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                }

                // The trace is a script that could be pasted and run, for example "DECLARE
                // @DatabaseName AS nvarchar(128) = ..." followed by the SQL. An unmapped DbType
                // throws here, before any connection is opened.
                System.Diagnostics.Trace.WriteLine(
                    $"SQL QUERY [{databaseName}]: " +
                    string.Join(Environment.NewLine, parameters.Select(GetDeclareSyntax)) +
                    Environment.NewLine +
                    sql);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"SQL QUERY [{databaseName}]: " + sql);
            }

            // Ownership handoff. Until the reader exists, the finally block disposes the
            // connection on any failure, including cancellation.
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(this.GetConnectionString(databaseName, credentials));

                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                // Info messages such as PRINT output are written to the trace while the reader is
                // in use.
                connection.InfoMessage += OnDbInfoMessage;

                SqlDataReader dataReader;
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = (int)SqlTimeout.TotalSeconds;
                    if (parameters?.Length > 0)
                    {
                        command.Parameters.AddRange(parameters);
                    }

                    // With CloseConnection, disposing the returned reader closes the connection,
                    // so the caller must dispose the reader.
                    dataReader = await command.ExecuteReaderAsync(CommandBehavior.CloseConnection, cancellationToken).ConfigureAwait(false);

                    if (parameters?.Length > 0)
                    {
                        // A parameter can belong to only one parameter collection, so clearing it
                        // lets the same DbParameter objects be passed to a later call.
                        command.Parameters.Clear();
                    }
                }

                // From here the reader owns the connection, so the finally block must not dispose
                // it.
                connection = null;

                return dataReader;
            }
            finally
            {
                connection?.Dispose();
            }
        }

        private void OnDbInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            foreach (SqlError error in e.Errors)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"SQL INFO (Line {error.LineNumber}): {error.Message}");
            }
        }

        private static string GetDeclareSyntax(DbParameter parameter)
        {
            return "DECLARE " + parameter.ParameterName
                + " AS " + GetDataTypeString(parameter)
                + " = " + Conversion.QuoteSqlValue(parameter.Value);
        }

        private static string GetDataTypeString(DbParameter parameter)
        {
            string name = GetSqlDbType(parameter).ToString().ToLowerInvariant();

            // Size takes priority over precision. A decimal with precision 18 and scale 2 gives
            // "decimal(18,2)", precision alone gives "decimal(18)", and a type with neither gives
            // the bare name.
            if (parameter.Size != 0)
            {
                return name + "(" + parameter.Size.ToString() + ")";
            }
            else if (parameter.Precision != 0)
            {
                if (parameter.Scale != 0)
                {
                    return name + "(" + parameter.Precision.ToString() + "," + parameter.Scale.ToString() + ")";
                }
                else
                {
                    return name + "(" + parameter.Precision.ToString() + ")";
                }
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// A SqlParameter reports its own type. Other parameters are mapped from DbType, and
        /// unsigned types are widened to a larger signed type: UInt16 becomes Int, UInt32 becomes
        /// BigInt, and UInt64 becomes Decimal.
        /// </summary>
        private static SqlDbType GetSqlDbType(DbParameter parameter)
        {
            if (parameter is SqlParameter converted)
            {
                return converted.SqlDbType;
            }

            switch (parameter.DbType)
            {
                case DbType.AnsiString: return SqlDbType.VarChar;
                case DbType.Binary: return SqlDbType.VarBinary;
                case DbType.Byte: return SqlDbType.TinyInt;
                case DbType.Boolean: return SqlDbType.Bit;
                case DbType.Date: return SqlDbType.Date;
                case DbType.DateTime: return SqlDbType.DateTime;
                case DbType.DateTime2: return SqlDbType.DateTime2;
                case DbType.DateTimeOffset: return SqlDbType.DateTimeOffset;
                case DbType.Decimal: return SqlDbType.Decimal;
                case DbType.Double: return SqlDbType.Float;
                case DbType.Guid: return SqlDbType.UniqueIdentifier;
                case DbType.Int16: return SqlDbType.SmallInt;
                case DbType.Int32: return SqlDbType.Int;
                case DbType.Int64: return SqlDbType.BigInt;
                case DbType.Object: return SqlDbType.Variant;
                case DbType.SByte: return SqlDbType.Int;
                case DbType.Single: return SqlDbType.Real;
                case DbType.String: return SqlDbType.NVarChar;
                case DbType.Time: return SqlDbType.Time;
                case DbType.UInt16: return SqlDbType.Int;
                case DbType.UInt32: return SqlDbType.BigInt;
                case DbType.UInt64: return SqlDbType.Decimal;
                case DbType.AnsiStringFixedLength: return SqlDbType.Char;
                case DbType.StringFixedLength: return SqlDbType.NChar;
                case DbType.Xml: return SqlDbType.Xml;
                case DbType.Currency: return SqlDbType.Decimal;
                case DbType.VarNumeric: return SqlDbType.Decimal;
                // Reached for any DbType not listed above. Because this runs while building the
                // trace, such a parameter stops the query from executing.
                default: throw new InvalidOperationException("Unrecognised DbType: " + parameter.DbType.ToString());
            }
        }

        public abstract Task<string> GetSettingAsync(
            string settingClass,
            string settingName,
            string databaseName = null,
            string companyCode = null,
            string userId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Each check is skipped when its argument is null or empty. The database check always
        /// looks in PSFSYSTEM, and the company check looks in databaseName as given.
        /// </summary>
        public async Task EnsureFinancialsDatabaseExistsAsync(string databaseName, string companyCode = null, CancellationToken cancellationToken = default)
        {
            // check database exists
            if (!string.IsNullOrEmpty(databaseName)
                && !await this.RecordExistsAsync(
                    tableName: "M_DATABASE",
                    criteria: "[NAME]=@DatabaseName",
                    databaseName: "PSFSYSTEM",
                    credentials: null,
                    cancellationToken: cancellationToken,
                    parameters: new[] { new SqlParameter("@DatabaseName", SqlDbType.NVarChar, 128) { Value = databaseName } }).ConfigureAwait(false))
            {
                throw new BuildProcessException($"The Financials database '{databaseName}' does not exist.");
            }

            // check company exists
            if (!string.IsNullOrEmpty(companyCode)
                && !await this.RecordExistsAsync(
                    tableName: "M_COMPANY",
                    criteria: "[COMPANYCODE]=@CompanyCode",
                    databaseName: databaseName,
                    credentials: null,
                    cancellationToken: cancellationToken,
                    parameters: new[] { new SqlParameter("@CompanyCode", SqlDbType.NVarChar, 12) { Value = companyCode } }).ConfigureAwait(false))
            {
                // When databaseName is empty, the message names the database from Credentials so
                // that it still says which database was searched.
                throw new BuildProcessException($"The company '{companyCode}' does not exist in Financials database '{(string.IsNullOrEmpty(databaseName) ? this.Credentials.Database : databaseName)}'.");
            }
        }
    }
}
