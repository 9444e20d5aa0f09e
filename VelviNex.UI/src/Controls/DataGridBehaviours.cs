/*
 * Two helpers attach to a WPF grid and keep it tied to a collection until their Cleanup is called.
 * The dynamic-columns helper inserts one text column per collection item, reading the header,
 * binding paths, sort paths, width and insert position from properties set on the grid. It
 * remembers the columns it added, and on any change of a notifying collection it removes them all
 * and builds them again. The selected-items helper copies the grid's selection changes into a
 * list, in that direction only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace VelviNex.UI.Controls
{
	/// <summary>
	/// Adds a column to a grid for each item of the DynamicColumns collection, and keeps the
	/// columns in step with the collection until <see cref="Cleanup"/>.
	/// </summary>
	public class DataGridDynamicColumnsBehaviour
	{
		private readonly System.Windows.Controls.DataGrid _grid;
		private readonly IEnumerable _columns;
		/// <summary>
		/// Only these columns are ever removed, so columns declared on the grid itself stay in
		/// place.
		/// </summary>
		private readonly List<DataGridColumn> _addedColumns = new List<DataGridColumn>();

		public DataGridDynamicColumnsBehaviour(System.Windows.Controls.DataGrid grid, IEnumerable columns)
		{
			_grid = grid;
			_columns = columns;
			if (_columns is INotifyCollectionChanged notifyingColumns)
			{
				notifyingColumns.CollectionChanged += OnColumnsChanged;
			}

			AddColumns();
		}

		public void Cleanup()
		{
			if (_columns is INotifyCollectionChanged notifyingColumns)
			{
				notifyingColumns.CollectionChanged -= OnColumnsChanged;
			}

			RemoveColumns();
		}

		/// <summary>
		/// Any change, whatever its kind, rebuilds every added column, so the columns after a
		/// change are new objects.
		/// </summary>
		private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RemoveColumns();
			AddColumns();
		}

		/// <summary>
		/// Column i shows the DynamicColumnsValue of item i of each row's DynamicColumnsValueList,
		/// and sorts on the same element's DynamicColumnsSortValue.
		/// </summary>
		private void AddColumns()
		{
			var header = (string)_grid.GetValue(DataGrid.DynamicColumnsHeaderProperty);
			var valueList = (string)_grid.GetValue(DataGrid.DynamicColumnsValueListProperty);
			var value = (string)_grid.GetValue(DataGrid.DynamicColumnsValueProperty);
			// Sort paths fall back to the display paths when no sort list or sort member is set.
			var sortValueList = (string)_grid.GetValue(DataGrid.DynamicColumnsSortValueListProperty) ?? valueList;
			var sortValue = (string)_grid.GetValue(DataGrid.DynamicColumnsSortValueProperty) ?? value;
			// Clamped to the column count so that Insert never lands past the end. For example, an
			// index of 10 on a grid of 4 columns inserts at 4.
			var insertIndex = System.Math.Min((int)_grid.GetValue(DataGrid.DynamicColumnsInsertIndexProperty), _grid.Columns.Count);
			var index = 0;
			foreach (var column in _columns.Cast<object>())
			{
				var path = Path(valueList, index, value);
				// The header is the item itself when no header member is named. Otherwise it is
				// that member's value read by reflection, or null if the item has no such
				// property.
				var dataGridColumn = new DataGridTextColumn
				{
					Header = string.IsNullOrEmpty(header) ? column : column.GetType().GetProperty(header)?.GetValue(column),
					Binding = new Binding(path),
					SortMemberPath = Path(sortValueList, index, sortValue),
					Width = (DataGridLength)_grid.GetValue(DataGrid.DynamicColumnsWidthProperty)
				};
				_grid.Columns.Insert(insertIndex + index, dataGridColumn);
				_addedColumns.Add(dataGridColumn);
				index++;
			}
		}

		private void RemoveColumns()
		{
			foreach (var column in _addedColumns)
			{
				_grid.Columns.Remove(column);
			}

			_addedColumns.Clear();
		}

		/// <summary>
		/// For list "Cells", index 2 and member "Text", the path is "Cells[2].Text". An empty list
		/// gives "[2].Text", and an empty member gives "Cells[2]".
		/// </summary>
		private static string Path(string list, int index, string member) =>
			(string.IsNullOrEmpty(list) ? "" : list) + "[" + index + "]" + (string.IsNullOrEmpty(member) ? "" : "." + member);
	}

	/// <summary>
	/// Keeps a bound list in step with a grid's selected items until <see cref="Cleanup"/>.
	/// </summary>
	public class DataGridSelectedItemsBehaviour
	{
		private readonly System.Windows.Controls.DataGrid _grid;
		private readonly IList _selectedItems;

		public DataGridSelectedItemsBehaviour(System.Windows.Controls.DataGrid grid, IList selectedItems)
		{
			_grid = grid;
			_selectedItems = selectedItems;
			_grid.SelectionChanged += OnSelectionChanged;
		}

		public void Cleanup()
		{
			_grid.SelectionChanged -= OnSelectionChanged;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Removals go first. The Contains check then keeps an item from being listed twice
			// when it is already there.
			foreach (var item in e.RemovedItems)
			{
				_selectedItems.Remove(item);
			}

			foreach (var item in e.AddedItems)
			{
				if (!_selectedItems.Contains(item))
				{
					_selectedItems.Add(item);
				}
			}
		}
	}
}
