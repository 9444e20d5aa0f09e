/*
 * Runs SQL through Execution.IDatabase.ExecuteReaderAsync and turns the returned DbDataReader into
 * nothing, a single value, a DataSet or an existence flag. Every method gets its reader the same
 * way, passing the database name, credentials, token and parameters straight through, and disposes
 * that reader before returning. ExecuteScalarAsync<T> and the boolean RecordExistsAsync build on a
 * sibling: the generic scalar converts the untyped scalar, and the boolean check calls the generic
 * check with the literal field 1.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace VelviNex.BuildTool.Core;

/// <summary>
///     Provides extension methods for <see cref="Execution.IDatabase"/>.
/// </summary>
public static class DatabaseExtensionMethods
{
    /// <summary>
    /// Reads and discards every row of every result set, so the whole batch is consumed before the
    /// task completes; nothing is returned.
    /// </summary>
    public static async Task ExecuteAsync(
        this Execution.IDatabase database,
        string sql,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null,
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        DbDataReader reader = await database
            .ExecuteReaderAsync(sql, databaseName, credentials, cancellationToken, parameters)
            .ConfigureAwait(false);

        try
        {
            do
            {
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The token is also checked once per row here, in addition to being passed to
                    // ReadAsync.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            while (await reader.NextResultAsync(cancellationToken).ConfigureAwait(false));
        }
        finally
        {
            // ReSharper disable once ConstantConditionalAccessQualifier
            // ReSharper disable once ConstantNullCoalescingCondition
            (reader as IDisposable)?.Dispose();
        }
    }

    public static async Task<object> ExecuteScalarAsync(
        this Execution.IDatabase database,
        string sql,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null,
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        // gotValue, not a null test on value, marks that the first row was seen, because that row
        // can itself yield null when it has no columns.
        object? value = null;
        bool gotValue = false;
        
        DbDataReader reader = await database
            .ExecuteReaderAsync(sql, databaseName, credentials, cancellationToken, parameters)
            .ConfigureAwait(false);

        try
        {
            do
            {
                // Only the first row of the first result set that has rows is kept, yet every
                // later row and result set is still read; for "SELECT 5; SELECT 7" the result is
                // 5.
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    if (!gotValue)
                    {
                        gotValue = true;
                        // A database NULL arrives here as DBNull.Value, not null.
                        value = reader.FieldCount > 0 ? reader[0] : null;
                    }
                }
            }
            while (await reader.NextResultAsync(cancellationToken).ConfigureAwait(false));
        }
        finally
        {
            // ReSharper disable once ConstantConditionalAccessQualifier
            // ReSharper disable once ConstantNullCoalescingCondition
            (reader as IDisposable)?.Dispose();
        }

        // When no result set has any rows, null is returned despite the non-nullable return type.
        return value!;
    }
    
    public static async Task<T> ExecuteScalarAsync<T>(
        this Execution.IDatabase database,
        string sql,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null,
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        // Passes the untyped scalar to Conversion.To with default(T) as its second argument.
        return Conversion.To<T>(await ExecuteScalarAsync(database, sql, databaseName, credentials, cancellationToken, parameters).ConfigureAwait(false), default(T)!)!;
    }
    
    /// <summary>
    /// Gets the results of a SQL statement from a database connection and
    /// converts it to an <see cref="DataSet"/> instance.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <param name="sql">The SQL.</param>
    /// <param name="credentials">Optional credentials to be applied to the connection string.</param>
    /// <param name="cancellationToken">When cancelled, cancels the underlying database connection or statement execution.</param>
    /// <param name="parameters">An array of parameters to be applied to the SQL command.</param>
    /// <returns>
    /// A <see cref="DataSet"/> instance containing the results.
    /// </returns>
    public static async Task<DataSet> ExecuteDataSetAsync(
        this Execution.IDatabase database,
        string sql,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null,
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        // The invariant locale keeps string comparison in the loaded tables independent of the
        // current culture.
        DataSet results = new DataSet
        {
            Locale = CultureInfo.InvariantCulture
        };

        DbDataReader reader = await database
            .ExecuteReaderAsync(sql, databaseName, credentials, cancellationToken, parameters)
            .ConfigureAwait(false);

        try
        {
            // DataSet.Load reads one result set per table it is given and advances the reader,
            // closing it after the last set, so each pass adds one table named by Tables.Add
            // (Table1, Table2, and so on). A result set with no rows ends the loop, so it and any
            // later sets produce no table.
            while (!reader.IsClosed && reader.HasRows)
            {
                results.Load(reader, LoadOption.OverwriteChanges, results.Tables.Add());
            }
        }
        finally
        {
            reader.Dispose();
        }

        return results;
    }
    
    public static async Task<(bool, T)> RecordExistsAsync<T>(
        this Execution.IDatabase database, 
        string tableName, 
        string criteria, 
        string field,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null, 
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        // All three strings are checked before any query is sent; null and empty both throw
        // ArgumentException.
        if (string.IsNullOrEmpty(tableName))
            throw new ArgumentException("Table name cannot be empty.", nameof(tableName));
        if (string.IsNullOrEmpty(criteria))
            throw new ArgumentException("Criteria cannot be empty.", nameof(criteria));
        if (string.IsNullOrEmpty(field))
            throw new ArgumentException("Field cannot be empty.", nameof(field));

        using DbDataReader reader = await database
            .ExecuteReaderAsync($"SELECT TOP 1 {field} FROM {tableName.QuoteSqlAlias()} WITH(NOLOCK) WHERE {criteria}", databaseName, credentials, cancellationToken, parameters)
            .ConfigureAwait(false);
        // field and criteria are placed into the SQL text as given, and only the table name goes
        // through QuoteSqlAlias; parameters are handed to the command unchanged. TOP 1 limits the
        // read to one row, and no row means the record is absent, returned as (false, default).
        if (!await reader.ReadAsync(cancellationToken)
                .ConfigureAwait(false))
            return (false, default!);

        // Only column 0 of that single row is converted, with default(T) as the second argument to
        // Conversion.To.
        return (true, Conversion.To<T>(reader[0], default(T)!)!);
    }

    public static async Task<bool> RecordExistsAsync(
        this Execution.IDatabase database, 
        string tableName, 
        string criteria,
        string? databaseName = null,
        Execution.SqlCredentials? credentials = null,
        CancellationToken cancellationToken = default,
        params DbParameter[] parameters)
    {
        if (string.IsNullOrEmpty(tableName))
            throw new ArgumentException("Table name cannot be empty.", nameof(tableName));
        if (string.IsNullOrEmpty(criteria))
            throw new ArgumentException("Criteria cannot be empty.", nameof(criteria));

        // Selects the literal 1 as the field, so no real column name is needed, and keeps only the
        // existence flag.
        return (await RecordExistsAsync<int>(database,  tableName, criteria, "1", databaseName, credentials, cancellationToken, parameters).ConfigureAwait(false)).Item1;
    }
}
