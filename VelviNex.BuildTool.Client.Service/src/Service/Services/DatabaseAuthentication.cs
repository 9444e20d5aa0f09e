/*
 * Checks credentials by running a trivial query with them and then having DatabaseAccess confirm
 * the database and company. Only database and build-process failures count as a denial.
 */
using System.Data.Common;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Grants access when the credentials' user can open its Financials database and the database and
/// company exist.
/// </summary>
public class DatabaseAuthentication : IAuthentication
{
    public async Task<bool> CheckAccessAsync(IFinancialsCredentials credentials, CancellationToken cancellationToken = default)
    {
        if (credentials == null)
        {
            return false;
        }

        try
        {
            var database = new DatabaseAccess(credentials);
            // SELECT 1 only proves that the SQL user and password can open credentials.Database.
            await database.ExecuteAsync("SELECT 1", credentials.Database, new SqlCredentials(credentials.UserId, credentials.Password), cancellationToken).ConfigureAwait(false);
            await database.EnsureFinancialsDatabaseExistsAsync(credentials.Database, credentials.CompanyCode, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is DbException or BuildProcessException)
        {
            // Exceptions of any other type are not caught and reach the caller.
            return false;
        }
    }
}
