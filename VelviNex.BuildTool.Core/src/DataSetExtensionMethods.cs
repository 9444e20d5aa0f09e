using System.Data;

namespace VelviNex.BuildTool.Core;

/// <summary>
///     Provides extension methods for <see cref="DataSet"/>.
/// </summary>
public static class DataSetExtensionMethods
{
    /// <summary>
    /// Gets the first table in the dataset.
    /// </summary>
    /// <param name="dataSet">The data set.</param>
    /// <returns>The first table in the dataset, if any. Otherwise, <see langword="null"/>.</returns>
    public static DataTable? ScalarTable(this DataSet dataSet)
    {
        // Returns null for an empty data set instead of throwing on Tables[0].
        return dataSet.Tables.Count <= 0 ? null : dataSet.Tables[0];
    }

    /// <summary>
    /// Gets the first row in the first table of the dataset.
    /// </summary>
    /// <param name="dataSet">The data set.</param>
    /// <returns>The first row in the first table of the dataset, if any. Otherwise, <see langword="null"/>.</returns>
    public static DataRow? ScalarRow(this DataSet dataSet)
    {
        DataTable? scalarTable = dataSet.ScalarTable();

        return scalarTable?.ScalarRow();
    }

    /// <summary>
    /// Gets the first row in the specified datatable.
    /// </summary>
    /// <param name="dataTable">The data table.</param>
    /// <returns>The first row in the data table, if any. Otherwise, <see langword="null"/>.</returns>
    public static DataRow? ScalarRow(this DataTable dataTable)
    {
        return dataTable.Rows.Count <= 0 ? null : dataTable.Rows[0];
    }

    /// <summary>
    /// Gets the first value of the first column of the first row in the dataset.
    /// </summary>
    /// <param name="dataSet">The data set.</param>
    /// <returns>The first value of the first column of the first row in the dataset, if any. Otherwise, <see langword="null"/>.</returns>
    public static object? ScalarValue(this DataSet dataSet)
    {
        DataTable? scalarTable = dataSet.ScalarTable();

        return scalarTable?.ScalarValue();
    }

    /// <summary>
    /// Gets the first value of the first column of the first row of the specified datatable.
    /// </summary>
    /// <param name="dataTable">The data table.</param>
    /// <returns>The first value of the first column in the first row data table, if any. Otherwise, <see langword="null"/>.</returns>
    public static object? ScalarValue(this DataTable dataTable)
    {
        // A table without columns yields null even when it has rows, because indexing column 0
        // would throw.
        return dataTable.Columns.Count <= 0 ? null : dataTable.ScalarRow()?[0];
    }

    /// <summary>
    /// Gets the first value of the first column of the specified datarow.
    /// </summary>
    /// <param name="dataRow">The data row.</param>
    /// <returns>The first value of the first column in the first row data table, if any. Otherwise, <see langword="null"/>.</returns>
    public static object? ScalarValue(this DataRow dataRow)
    {
        // Throws if the row has no columns; DBNull is returned as is.
        return dataRow[0];
    }
    
    /// <summary>
    /// Starts at the current table count and counts upward until no table has the name, e.g. with
    /// Table0 and Table1 present it tries Table2 first.
    /// </summary>
    public static string GetUniqueTableName(this DataSet dataSet)
    {
        int number = dataSet.Tables.Count;
        string tableName = "Table" + number;
        while (dataSet.Tables.Contains(tableName))
        {
            tableName = "Table" + ++number;
        }

        return tableName;
    }
}
