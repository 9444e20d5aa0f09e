using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Provides a class for accessing a database.
    /// </summary>
    public class DatabaseAccess : IDatabase
    {
        /// <summary>
        /// Defines the length of time before SQL client command times out (30 minutes).
        /// </summary>
        public static readonly TimeSpan SqlTimeout = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Gets the PSF credentials associated with the database.
        /// </summary>
        public IFinancialsCredentials Credentials { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="DatabaseAccess"/> class.
        /// </summary>
        /// <param name="credentials"></param>
        public DatabaseAccess(IFinancialsCredentials credentials)
        {
            // Credentials supplies the server and default database for every connection, so null
            // is rejected up front.
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        /// <summary>
        /// Executes a SQL query using the application default connection and returns the result set in a data reader.
        /// </summary>
        /// <param name="sql">The SQL command text to issue the database engine.</param>
        /// <param name="databaseName">The name of the database to issue the SQL command text to engine.</param>
        /// <param name="credentials">The credentials to use when connecting to the database, or null to use the default Financials credentials.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to stop the query operation.</param>
        /// <param name="parameters">The series of parameters to send to the SQL command.</param>
        /// <returns>The <see cref="DbDataReader"/> instance pointing to the start of the results of the query.</returns>
        public async Task<DbDataReader> ExecuteReaderAsync(string sql, string databaseName = null, SqlCredentials credentials = null, CancellationToken cancellationToken = default, DbParameter[] parameters = null)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = Credentials.Database;
            }

            if (parameters != null && parameters.Length > 0)
            {
                foreach (DbParameter parameter in parameters)
                {
                    // SqlClient treats a null Value as a parameter that was not supplied;
                    // DBNull.Value sends SQL NULL instead.
                    if (parameter.Value == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                }
                // Traces the parameters as DECLARE lines ahead of the SQL, so the logged text can
                // be run as a script.
                Trace.WriteLine($"SQL QUERY [{databaseName}]: " + string.Join(Environment.NewLine, parameters.Select(GetDeclareSyntax)) + Environment.NewLine + sql);
            }
            else
            {
                Trace.WriteLine($"SQL QUERY [{databaseName}]: {sql}");
            }

            SqlDataReader reader;
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(GetConnectionString(databaseName, credentials));

                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                // Subscribed after opening, so messages raised during the open itself are not
                // traced.
                connection.InfoMessage += OnDbInfoMessage;
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    // 30 minutes gives 1800 seconds.
                    command.CommandTimeout = (int)SqlTimeout.TotalSeconds;
                    if (parameters != null && parameters.Length > 0)
                    {
                        command.Parameters.AddRange(parameters);
                    }
                    // CloseConnection ties the connection to the reader: the caller owns the
                    // reader, and disposing it closes the connection.
                    reader = await command.ExecuteReaderAsync(CommandBehavior.CloseConnection, cancellationToken).ConfigureAwait(false);
                    if (parameters != null && parameters.Length > 0)
                    {
                        // Detaches the caller's parameter objects so they can be added to another
                        // command; a SqlParameter can belong to only one collection at a time.
                        command.Parameters.Clear();
                    }
                }

                // Ownership has passed to the reader, so the finally block must not dispose the
                // connection; any exception before this point disposes it there.
                connection = null;
                return reader;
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
                Trace.WriteLine($"SQL INFO (Line {error.LineNumber}): {error.Message}");
            }
        }

        private string GetConnectionString(string databaseName, SqlCredentials credentials)
        {
            SqlConnectionStringBuilder conn = new SqlConnectionStringBuilder()
            {
                DataSource = Credentials.Server,
                InitialCatalog = string.IsNullOrWhiteSpace(databaseName) ? Credentials.Database : databaseName,
                ApplicationName = "Ledger Deployment Utility",
                PacketSize = 8192,
                MinPoolSize = 5,
            };

            // With no credentials, the password is read from PSFSYSTEM as PSFUSER and the login is
            // PSFDBA. The lookup blocks on .Result, and a null or empty stored value throws at
            // encoded[0].
            if (credentials == null)
            {
                string encoded = this.ExecuteScalarAsync<string>("SELECT TOP 1 [PSFPWD] FROM [PSFCONFIG];", "PSFSYSTEM", new SqlCredentials("PSFUSER"), default(CancellationToken), Array.Empty<DbParameter>()).Result;

                StringBuilder decoded = new StringBuilder(128);
                // The first character is kept as it is and sets the shift; the rest are read from
                // last to second, each moved back shift + 1 places in the 62-character alphabet,
                // so the output is reversed with the first character appended last. E.g. a
                // character code of 81 gives shift 19, and alphabet index 5 becomes 5 - 20 + 62 =
                // 47.
                int shift = encoded[0] % 62;
                for (int i = encoded.Length - 1; i > 0; i--)
                {
                    int n = "QWERTYUIOPASDFGHJKLZXCVBNM1234567890qwertyuiopasdfghjklzxcvbnm".IndexOf(encoded[i]);
                    if (n < 0)
                    {
                        // A character outside the alphabet makes the stored value be used
                        // unchanged as the password.
                        return encoded;
                    }
                    n -= shift + 1;
                    if (n < 0)
                    {
                        n += 62;
                    }
                    decoded.Append("QWERTYUIOPASDFGHJKLZXCVBNM1234567890qwertyuiopasdfghjklzxcvbnm"[n]);
                }
                decoded.Append(encoded[0]);
                conn.UserID = "PSFDBA";
                conn.Password = decoded.ToString();
            }
            else
            {
                conn.IntegratedSecurity = credentials.UseIntegratedSecurity;
                // The user is set only for a non-empty name, and the password only when not null.
                if (!string.IsNullOrEmpty(credentials.UserName))
                {
                    conn.UserID = credentials.UserName;
                    if (credentials.Password != null)
                    {
                        conn.Password = credentials.Password;
                    }
                }
            }

            return conn.ToString();
        }

        /// <summary>
        /// Gets the specified setting value from the database, or null if it does not exist.
        /// </summary>
        /// <param name="databaseName">The name of the database to read the setting from.</param>
        /// <param name="settingClass">The setting class or location, such as 'PSF_MODULES'.</param>
        /// <param name="settingName">The name of the setting.</param>
        /// <param name="companyCode">The financials company code, if required.</param>
        /// <param name="userId">The financials user, if required.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to stop the lookup operation.</param>
        /// <returns></returns>
        public async Task<string> GetSettingAsync(string settingClass, string settingName, string databaseName = null, string companyCode = null, string userId = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = "PSFSYSTEM";
            }
            // The system database has no company scope, so asking it for company settings is
            // rejected rather than silently ignored.
            if (string.Equals(databaseName, "PSFSYSTEM", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(companyCode))
            {
                throw new InvalidOperationException("Cannot access company settings when system database is specified.");
            }

            DbParameter[] parameters = new DbParameter[]
                {
                    new SqlParameter("@SettingClass", SqlDbType.NVarChar, 50) { Value = settingClass },
                    new SqlParameter("@SettingName", SqlDbType.NVarChar, 50) { Value = settingName },
                    new SqlParameter("@CompanyCode", SqlDbType.NVarChar, 12) { Value = companyCode },
                    new SqlParameter("@UserID", SqlDbType.NVarChar, 24) { Value = userId },
                };

            // An identifier cannot be a parameter, so the database name is bracket-quoted, with
            // any ']' doubled.
            string query = $"SELECT TOP 1 [SETTINGVALUE] FROM [{databaseName.Replace("]", "]]")}]..[PSF_SETTINGS] WHERE [SETTINGCLASS]=@SettingClass AND [SETTING]=@SettingName";
            if (!string.Equals(databaseName, "PSFSYSTEM", StringComparison.OrdinalIgnoreCase))
            {
                // No company or user matches rows where the column is NULL or empty, not any row.
                query += string.IsNullOrEmpty(companyCode) ? " AND ([COMPANYCODE] IS NULL OR [COMPANYCODE]='')" : " AND [COMPANYCODE]=@CompanyCode";
            }
            query += string.IsNullOrEmpty(userId) ? " AND ([USERID] IS NULL OR [USERID]='')" : " AND [USERID]=@UserID";


            // Null credentials here select the PSFDBA login in GetConnectionString.
            return await this.ExecuteScalarAsync<string>(query, databaseName, null, cancellationToken, parameters).ConfigureAwait(false);
        }


        #region ExecuteReader Helper Methods

        /// <summary>
        /// Used only for trace output; this text is never executed.
        /// </summary>
        private static string GetDeclareSyntax(DbParameter parameter)
        {
            return $"DECLARE {parameter.ParameterName} AS {GetDataTypeString(parameter)} = {Conversion.QuoteSqlValue(parameter.Value)}";
        }


        private static string GetDataTypeString(DbParameter parameter)
        {
            string typeName = GetSqlDbType(parameter).ToString().ToLowerInvariant();

            // Size takes precedence over precision, e.g. nvarchar(50); decimal gives decimal(p,s)
            // only when both are set.
            if (parameter.Size != 0)
            {
                return typeName + "(" + parameter.Size.ToString() + ")";
            }
            if (parameter.Precision != 0)
            {
                if (parameter.Scale != 0)
                {
                    return typeName + "(" + parameter.Precision.ToString() + "," + parameter.Scale.ToString() + ")";
                }

                return typeName + "(" + parameter.Precision.ToString() + ")";
            }

            return typeName;
        }

        private static SqlDbType GetSqlDbType(DbParameter parameter)
        {
            // If we have a parameter with direct access to a SQL datatype then just return that...
            if (parameter is SqlParameter sqlParam)
            {
                return sqlParam.SqlDbType;
            }

            switch (parameter.DbType)
            {
                case DbType.AnsiString:
                    return SqlDbType.VarChar;
                case DbType.Binary:
                    return SqlDbType.VarBinary;
                case DbType.Byte:
                    return SqlDbType.TinyInt;
                case DbType.Boolean:
                    return SqlDbType.Bit;
                case DbType.Date:
                    return SqlDbType.Date;
                case DbType.DateTime:
                    return SqlDbType.DateTime;
                case DbType.DateTime2:
                    return SqlDbType.DateTime2;
                case DbType.DateTimeOffset:
                    return SqlDbType.DateTimeOffset;
                case DbType.Decimal:
                    return SqlDbType.Decimal;
                case DbType.Double:
                    return SqlDbType.Float;
                case DbType.Guid:
                    return SqlDbType.UniqueIdentifier;
                case DbType.Int16:
                    return SqlDbType.SmallInt;
                case DbType.Int32:
                    return SqlDbType.Int;
                case DbType.Int64:
                    return SqlDbType.BigInt;
                case DbType.Object:
                    return SqlDbType.Variant;
                case DbType.SByte:
                    // SByte, UInt16, UInt32 and UInt64 widen to a larger SQL type so their full
                    // range fits, since tinyint holds only 0..255.
                    return SqlDbType.Int;
                case DbType.Single:
                    return SqlDbType.Real;
                case DbType.String:
                    return SqlDbType.NVarChar;
                case DbType.Time:
                    return SqlDbType.Time;
                case DbType.UInt16:
                    return SqlDbType.Int;
                case DbType.UInt32:
                    return SqlDbType.BigInt;
                case DbType.UInt64:
                    return SqlDbType.Decimal;
                case DbType.AnsiStringFixedLength:
                    return SqlDbType.Char;
                case DbType.StringFixedLength:
                    return SqlDbType.NChar;
                case DbType.Xml:
                    return SqlDbType.Xml;
                case DbType.Currency:
                    return SqlDbType.Decimal;
                case DbType.VarNumeric:
                    return SqlDbType.Decimal;
                default:
                    throw new InvalidOperationException("Unrecognised DbType: " + parameter.DbType);
            }
        }
        #endregion


        /// <summary>
        /// Checks that the specified database exists in the SQL instance and, optionally, that the specified company also exists.
        /// </summary>
        /// <param name="databaseName">The name of the Financials database, or null to use the default in Credentials.</param>
        /// <param name="companyCode">The company to check for existence, or null to skip checking the company.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task EnsureFinancialsDatabaseExistsAsync(string databaseName, string companyCode = null, CancellationToken cancellationToken = default)
        {
            // The database is checked in PSFSYSTEM only when a name is given; an empty name skips
            // this check.
            if (!string.IsNullOrEmpty(databaseName) && !await this.RecordExistsAsync("M_DATABASE", "[NAME]=@DatabaseName", "PSFSYSTEM", null, cancellationToken, new SqlParameter("@DatabaseName", SqlDbType.NVarChar, 128) { Value = databaseName }).ConfigureAwait(false))
            {
                throw new BuildProcessException("The Financials database '" + databaseName + "' does not exist.");
            }

            // An empty databaseName checks the company in the default database, matching the name
            // used in the message.
            if (!string.IsNullOrEmpty(companyCode) && !await this.RecordExistsAsync("M_COMPANY", "[COMPANYCODE]=@CompanyCode", databaseName, null, cancellationToken, new SqlParameter("@CompanyCode", SqlDbType.NVarChar, 12) { Value = companyCode }).ConfigureAwait(false))
            {
                throw new BuildProcessException($"The company '{companyCode}' does not exist in Financials database '{(string.IsNullOrEmpty(databaseName) ? Credentials.Database : databaseName)}'.");
            }
        }
    }
}
