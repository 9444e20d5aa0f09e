/*
 * Async database contract for running SQL into a reader, reading a setting and ensuring a
 * financials database exists.
 */
using System.Data.Common;

using VelviNex.BuildTool.Core;
using System.Threading;

namespace VelviNex.BuildTool.Core.Execution
{
    public interface IDatabase
    {
        /// <summary>
        /// Parameters is a params array and must come last, so callers use named arguments to skip
        /// the optional database name, credentials or token.
        /// </summary>
        Task<DbDataReader> ExecuteReaderAsync(string sql, string databaseName = null, SqlCredentials credentials = null, CancellationToken cancellationToken = default, params DbParameter[] parameters);
        Task<string> GetSettingAsync(string settingClass, string settingName, string databaseName = null, string companyCode = null, string userId = null, CancellationToken cancellationToken = default);
        Task EnsureFinancialsDatabaseExistsAsync(string databaseName, string companyCode = null, CancellationToken cancellationToken = default);
    }
}
