using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CommandManager = System.Windows.Input.CommandManager;

namespace VelviNex.UI.Controls
{
	/// <summary>
	/// Grid whose added features are attached properties registered on this type, so each one also
	/// works when set on a plain framework DataGrid. The CLR properties below are typed wrappers
	/// over the same values.
	/// </summary>
	public class DataGrid : System.Windows.Controls.DataGrid
	{
		public static readonly DependencyProperty IsSelectionScrolledIntoViewProperty;
		public static readonly DependencyProperty FocusSelectionProperty;
		public static readonly DependencyProperty PreventNoSelectionProperty;
		private static readonly DependencyProperty MonitorSelectionChangedEventProperty;
		private static readonly DependencyProperty DoubleClickItemCommandBehaviorProperty;
		public static readonly DependencyProperty DoubleClickItemCommandProperty;
		public static readonly DependencyProperty LastColumnFillProperty;
		public static readonly DependencyProperty NoItemsContentProperty;
		public static readonly DependencyProperty NoItemsCommandProperty;
		public static readonly DependencyProperty DynamicColumnsProperty;
		public static readonly DependencyProperty DynamicColumnsHeaderProperty;
		public static readonly DependencyProperty DynamicColumnsWidthProperty;
		public static readonly DependencyProperty DynamicColumnsValueProperty;
		public static readonly DependencyProperty DynamicColumnsValueListProperty;
		public static readonly DependencyProperty DynamicColumnsSortValueProperty;
		public static readonly DependencyProperty DynamicColumnsSortValueListProperty;
		private static readonly DependencyProperty DynamicDataGridColumnsBehaviourProperty;
		public static readonly DependencyProperty DynamicColumnsInsertIndexProperty;
		public static readonly DependencyProperty SelectedItemsProperty;
		private static readonly DependencyProperty SelectedItemsBehaviourProperty;
		public static readonly DependencyProperty AllowDragRowsProperty;

		public bool IsSelectionScrolledIntoView
		{
			get { return (bool) GetValue(IsSelectionScrolledIntoViewProperty); }
			set { SetValue(IsSelectionScrolledIntoViewProperty, value); }
		}

		public bool FocusSelection
		{
			get { return (bool) GetValue(FocusSelectionProperty); }
			set { SetValue(FocusSelectionProperty, value); }
		}

		public bool PreventNoSelection
		{
			get { return (bool) GetValue(PreventNoSelectionProperty); }
			set { SetValue(PreventNoSelectionProperty, value); }
		}

		public ICommand DoubleClickItemCommand
		{
			get { return (ICommand) GetValue(DoubleClickItemCommandProperty); }
			set { SetValue(DoubleClickItemCommandProperty, value); }
		}

		public bool LastColumnFill
		{
			get { return (bool) GetValue(LastColumnFillProperty); }
			set { SetValue(LastColumnFillProperty, value); }
		}

		public string NoItemsContent
		{
			get { return (string) GetValue(NoItemsContentProperty); }
			set { SetValue(NoItemsContentProperty, value); }
		}

		public ICommand NoItemsCommand
		{
			get { return (ICommand) GetValue(NoItemsCommandProperty); }
			set { SetValue(NoItemsCommandProperty, value); }
		}

		public IEnumerable DynamicColumns
		{
			get { return (IEnumerable) GetValue(DynamicColumnsProperty); }
			set { SetValue(DynamicColumnsProperty, value); }
		}

		public string DynamicColumnsHeader
		{
			get { return (string) GetValue(DynamicColumnsHeaderProperty); }
			set { SetValue(DynamicColumnsHeaderProperty, value); }
		}
		public DataGridLength DynamicColumnsWidth
		{
			get { return (DataGridLength) GetValue(DynamicColumnsWidthProperty); }
			set { SetValue(DynamicColumnsWidthProperty, value); }
		}

		public string DynamicColumnsValueList
		{
			get { return (string) GetValue(DynamicColumnsValueListProperty); }
			set { SetValue(DynamicColumnsValueListProperty, value); }
		}

		public string DynamicColumnsValue
		{
			get { return (string) GetValue(DynamicColumnsValueProperty); }
			set { SetValue(DynamicColumnsValueProperty, value); }
		}

		public string DynamicColumnsSortValueList
		{
			get { return (string) GetValue(DynamicColumnsSortValueListProperty); }
			set { SetValue(DynamicColumnsSortValueListProperty, value); }
		}

		public string DynamicColumnsSortValue
		{
			get { return (string) GetValue(DynamicColumnsSortValueProperty); }
			set { SetValue(DynamicColumnsSortValueProperty, value); }
		}

		public int DynamicColumnsInsertIndex
		{
			get { return (int)GetValue(DynamicColumnsInsertIndexProperty); }
			set { SetValue(DynamicColumnsInsertIndexProperty, value); }
		}

		/// <summary>
		/// This hides the base SelectedItems. Code that holds the grid as a framework DataGrid
		/// still reads the framework's live selection, while this property is the bound list that
		/// the selection is mirrored into.
		/// </summary>
		public IList SelectedItems
		{
			get { return (IList)GetValue(SelectedItemsProperty); }
			set { SetValue(SelectedItemsProperty, value); }
		}

		public bool AllowDragRows
		{
			get { return (bool) GetValue(AllowDragRowsProperty); }
			set { SetValue(AllowDragRowsProperty, value); }
		}

		/// <summary>
		/// Every attached property is registered once here. The change callbacks are static and
		/// receive the target object, so one set of handlers serves every grid.
		/// </summary>
		static DataGrid()
		{
			IsSelectionScrolledIntoViewProperty = DependencyProperty.RegisterAttached("IsSelectionScrolledIntoView",
				typeof(bool),
				typeof(DataGrid),
				new UIPropertyMetadata(false, OnIsSelectionScrolledIntoViewChanged));

			FocusSelectionProperty = DependencyProperty.RegisterAttached("FocusSelection",
				typeof(bool),
				typeof(DataGrid),
				new UIPropertyMetadata(false, OnFocusSelectionChanged));

			// Defaults to true, so a grid that opts out of the feature has to set it to false
			// explicitly.
			PreventNoSelectionProperty = DependencyProperty.RegisterAttached("PreventNoSelection",
				typeof(bool),
				typeof(DataGrid),
				new UIPropertyMetadata(true, OnPreventNoSelectionChanged));

			// This property only has a coerced value. It becomes true when any feature that needs
			// selection events is active, so all of them share a single SelectionChanged
			// subscription.
			MonitorSelectionChangedEventProperty = DependencyProperty.RegisterAttached("MonitorSelectionChangedEvent",
				typeof(bool),
				typeof(DataGrid),
				new PropertyMetadata(false, OnMonitorSelectionChangedEventChanged, CoerceMonitorSelectionChangedEvent));

			DoubleClickItemCommandBehaviorProperty = DependencyProperty.RegisterAttached("DoubleClickItemCommandBehavior", typeof(DataGridCellDoubleClickItemCommandBehaviour), typeof(DataGrid));
			// Inherits flows the command from the grid down to its cells. Only DataGridCell
			// targets act on it, in OnDoubleClickItemCommandChanged.
			DoubleClickItemCommandProperty = DependencyProperty.RegisterAttached("DoubleClickItemCommand", typeof(ICommand), typeof(DataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnDoubleClickItemCommandChanged));
			LastColumnFillProperty = DependencyProperty.RegisterAttached("LastColumnFill", typeof(bool), typeof(DataGrid), new PropertyMetadata(false, OnLastColumnFillChanged));
			NoItemsContentProperty = DependencyProperty.RegisterAttached("NoItemsContent", typeof(string), typeof(DataGrid), new PropertyMetadata("No Items"));
			NoItemsCommandProperty = DependencyProperty.RegisterAttached("NoItemsCommand", typeof(ICommand), typeof(DataGrid));
			DynamicColumnsProperty = DependencyProperty.RegisterAttached("DynamicColumns",
				typeof(IEnumerable),
				typeof(DataGrid),
				new PropertyMetadata(null, OnDynamicColumnsChanged));
			DynamicColumnsHeaderProperty = DependencyProperty.RegisterAttached("DynamicColumnsHeader",
				typeof(string),
				typeof(DataGrid),
				new PropertyMetadata());
			// Auto is the default width for generated columns when no width is given.
			DynamicColumnsWidthProperty = DependencyProperty.RegisterAttached("DynamicColumnsWidth",
				typeof(DataGridLength),
				typeof(DataGrid),
				new PropertyMetadata(DataGridLength.Auto));
			DynamicColumnsValueProperty = DependencyProperty.RegisterAttached("DynamicColumnsValue",
				typeof(string),
				typeof(DataGrid),
				new PropertyMetadata());
			DynamicColumnsValueListProperty = DependencyProperty.RegisterAttached("DynamicColumnsValueList",
				typeof(string),
				typeof(DataGrid),
				new PropertyMetadata());
			DynamicColumnsSortValueProperty = DependencyProperty.RegisterAttached("DynamicColumnsSortValue",
				typeof(string),
				typeof(DataGrid),
				new PropertyMetadata());
			DynamicColumnsSortValueListProperty = DependencyProperty.RegisterAttached("DynamicColumnsSortValueList",
				typeof(string),
				typeof(DataGrid),
				new PropertyMetadata());
			DynamicDataGridColumnsBehaviourProperty = DependencyProperty.RegisterAttached("DynamicDataGridColumnsBehaviour",
				typeof(DataGridDynamicColumnsBehaviour),
				typeof(DataGrid));
			// Registered without metadata, so an int default of 0 applies.
			DynamicColumnsInsertIndexProperty = DependencyProperty.RegisterAttached("DynamicColumnsInsertIndex",
				typeof(int),
				typeof(DataGrid));
			SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems",
				typeof(IList),
				typeof(DataGrid),
				new PropertyMetadata(null, OnSelectedItemsChanged));
			SelectedItemsBehaviourProperty = DependencyProperty.RegisterAttached("SelectedItemsBehaviour",
				typeof(DataGridSelectedItemsBehaviour),
				typeof(DataGrid));

			// Inherits lets rows and cells read the grid's setting without a binding.
			AllowDragRowsProperty = DependencyProperty.RegisterAttached("AllowDragRows",
				typeof(bool),
				typeof(DataGrid),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

			// Re-coercing the add and delete flags on every enable change keeps them in step with
			// IsEnabled.
			IsEnabledProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(true, OnIsEnabledChanged));
			// MeasureCore clamps the available size to the Max values. Inside a container that
			// offers unlimited space, the grid is therefore still measured against at most the
			// virtual screen size.
			MaxHeightProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(SystemParameters.VirtualScreenHeight));
			MaxWidthProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(SystemParameters.VirtualScreenWidth));
		}

		/// <summary>
		/// If there is a selection forces a scroll to the first element so the selection is visible if it is offscreen
		/// </summary>
		public void FocusSelectedItem()
		{
			// Focus is requested first. The CurrentCell update is queued at Input priority so that
			// it runs after the focus change has been processed.
			Focus();

			if (SelectedIndex >= 0)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					// State can change before the queued work runs. Both focus and the selected
					// index are checked again, so a grid that lost focus or its selection is left
					// alone.
					if (!IsKeyboardFocusWithin) return;

					if (SelectedIndex >= 0)
					{
						// Making a cell of the selected row current moves keyboard focus onto that
						// row. The first column is used as the anchor.
						CurrentCell = new DataGridCellInfo(Items[SelectedIndex], Columns[0]);
					}
				}), System.Windows.Threading.DispatcherPriority.Input);
			}
		}

		/// <summary>
		///   Gets the value of the DataGrid.FocusSelection attached dependency property.
		/// </summary>
		/// <returns>
		///   The value of the FocusSelection property.
		/// </returns>
		/// <param name="dependencyObject">The dependency object instance to get the property value from.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static bool GetFocusSelection(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			return (bool)dependencyObject.GetValue(FocusSelectionProperty);
		}

		/// <summary>
		///   Sets the value of the DataGrid.FocusSelection attached dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance to set the property value on.</param>
		/// <param name="value">The new property value.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static void SetFocusSelection(DependencyObject dependencyObject, bool value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			dependencyObject.SetValue(FocusSelectionProperty, value);
		}

		/// <summary>
		///   Handles changes to the FocusSelection dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the FocusSelection dependency property value has changed.</param>
		/// <param name="e">The event data.</param>
		private static void OnFocusSelectionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// trigger the monitoring of the selection changed event
			dependencyObject.CoerceValue(MonitorSelectionChangedEventProperty);
		}

		/// <summary>
		///   Gets the value of the DataGrid.IsSelectionScrolledIntoView attached dependency property.
		/// </summary>
		/// <returns>
		///   The value of the IsSelectionScrolledIntoView property.
		/// </returns>
		/// <param name="dependencyObject">The dependency object instance to get the property value from.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static bool GetIsSelectionScrolledIntoView(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			return (bool)dependencyObject.GetValue(IsSelectionScrolledIntoViewProperty);
		}

		/// <summary>
		///   Sets the value of the DataGrid.IsSelectionScrolledIntoView attached dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance to set the property value on.</param>
		/// <param name="value">The new property value.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static void SetIsSelectionScrolledIntoView(DependencyObject dependencyObject, bool value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			dependencyObject.SetValue(IsSelectionScrolledIntoViewProperty, value);
		}

		/// <summary>
		///   Handles changes to the IsSelectionScrolledIntoView dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the IsSelectionScrolledIntoView dependency property value has changed.</param>
		/// <param name="e">The event data.</param>
		private static void OnIsSelectionScrolledIntoViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// trigger the monitoring of the selection changed event
			dependencyObject.CoerceValue(MonitorSelectionChangedEventProperty);
		}

		/// <summary>
		///   Gets the value of the DataGrid.PreventNoSelection attached dependency property.
		/// </summary>
		/// <returns>
		///   The value of the PreventNoSelection property.
		/// </returns>
		/// <param name="dependencyObject">The dependency object instance to get the property value from.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static bool GetPreventNoSelection(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			return (bool)dependencyObject.GetValue(PreventNoSelectionProperty);
		}

		/// <summary>
		///   Sets the value of the DataGrid.PreventNoSelection attached dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance to set the property value on.</param>
		/// <param name="value">The new property value.</param>
		/// <exception cref="T:System.ArgumentNullException">dependencyObject is null</exception>
		public static void SetPreventNoSelection(DependencyObject dependencyObject, bool value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			dependencyObject.SetValue(PreventNoSelectionProperty, value);
		}

		/// <summary>
		///   Handles changes to the PreventNoSelection dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the PreventNoSelection dependency property value has changed.</param>
		/// <param name="e">The event data.</param>
		private static void OnPreventNoSelectionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// trigger the monitoring of the selection changed event
			dependencyObject.CoerceValue(MonitorSelectionChangedEventProperty);
		}

		/// <summary>
		///   Handles changes to the MonitorSelectionChangedEvent dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the MonitorSelectionChangedEvent dependency property value has changed.</param>
		/// <param name="e">The event data.</param>
		private static void OnMonitorSelectionChangedEventChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// A changed callback fires only when the coerced value actually flips. The handler is
			// therefore added once on false to true and removed once on true to false, never
			// doubled.
			var grid = dependencyObject as System.Windows.Controls.DataGrid;
			if (grid == null) return;

			if ((bool)e.NewValue)
			{
				// The weak event manager holds the grid weakly, so this subscription does not keep
				// the grid alive.
				WeakEventManager<System.Windows.Controls.DataGrid, SelectionChangedEventArgs>.AddHandler(grid, Selector.SelectionChangedEvent.Name, OnGridSelectionChanged);
			}
			else
			{
				WeakEventManager<System.Windows.Controls.DataGrid, SelectionChangedEventArgs>.RemoveHandler(grid, Selector.SelectionChangedEvent.Name, OnGridSelectionChanged);
			}
		}

		/// <summary>
		///   Coerces the MonitorSelectionChangedEvent value based on the values of other dependency properties.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the MonitorSelectionChangedEvent dependency property value is being coerced.</param>
		/// <param name="baseValue">The base value of the MonitorSelectionChangedEvent dependency property.</param>
		/// <returns>
		///   true if the selection changed event should be monitored; otherwise, false.
		/// </returns>
		private static object CoerceMonitorSelectionChangedEvent(DependencyObject dependencyObject, object baseValue)
		{
			// Any one of the four features is enough to keep the handler attached. With all of
			// them off, the handler is removed.
			return DataGrid.GetIsSelectionScrolledIntoView(dependencyObject)
					 || DataGrid.GetFocusSelection(dependencyObject)
					 || DataGrid.GetPreventNoSelection(dependencyObject)
					 || DataGrid.GetSelectedItems(dependencyObject) != null;
		}

		public static ICommand GetDoubleClickItemCommand(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (ICommand)dependencyObject.GetValue(DoubleClickItemCommandProperty);
		}

		public static void SetDoubleClickItemCommand(DependencyObject dependencyObject, ICommand value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DoubleClickItemCommandProperty, value);
		}

		private static void OnDoubleClickItemCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var cell = dependencyObject as DataGridCell;
			if (cell != null)
			{
				// One behaviour is kept per cell. Later command changes only swap its Command and
				// do not add another double-click handler.
				GetDoubleClickItemCommandBehavior(cell).Command = (ICommand)e.NewValue;
			}
		}

		private static DataGridCellDoubleClickItemCommandBehaviour GetDoubleClickItemCommandBehavior(DataGridCell control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			// The behaviour is stored in a private attached property, which is what makes repeat
			// lookups for the same cell return the same instance.
			var behavior = control.GetValue(DoubleClickItemCommandBehaviorProperty) as DataGridCellDoubleClickItemCommandBehaviour;
			if (behavior == null)
			{
				behavior = new DataGridCellDoubleClickItemCommandBehaviour(control);
				control.SetValue(DoubleClickItemCommandBehaviorProperty, behavior);
			}
			return behavior;
		}

		public static bool GetLastColumnFill(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (bool)dependencyObject.GetValue(LastColumnFillProperty);
		}

		public static void SetLastColumnFill(DependencyObject dependencyObject, bool value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(LastColumnFillProperty, value);
		}

		private static void OnLastColumnFillChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var grid = dependencyObject as System.Windows.Controls.DataGrid;
			if (grid == null) return;

			if ((bool)e.NewValue)
			{
				// Stretching happens only on Loaded. Columns added after the grid has loaded are
				// not adjusted until the next Loaded.
				WeakEventManager<System.Windows.Controls.DataGrid, RoutedEventArgs>.AddHandler(grid, FrameworkElement.LoadedEvent.Name, OnGridLoaded);
			}
			else
			{
				WeakEventManager<System.Windows.Controls.DataGrid, RoutedEventArgs>.RemoveHandler(grid, FrameworkElement.LoadedEvent.Name, OnGridLoaded);
			}
		}

		public static string GetNoItemsContent(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(NoItemsContentProperty);
		}

		public static void SetNoItemsContent(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(NoItemsContentProperty, value);
		}

		public static ICommand GetNoItemsCommand(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (ICommand)dependencyObject.GetValue(NoItemsCommandProperty);
		}

		public static void SetNoItemsCommand(DependencyObject dependencyObject, ICommand value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(NoItemsCommandProperty, value);
		}

		public static IEnumerable GetDynamicColumns(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (IEnumerable)dependencyObject.GetValue(DynamicColumnsProperty);
		}

		public static void SetDynamicColumns(DependencyObject dependencyObject, IEnumerable value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsProperty, value);
		}

		public static string GetDynamicColumnsHeader(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(DynamicColumnsHeaderProperty);
		}

		public static void SetDynamicColumnsHeader(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsHeaderProperty, value);
		}

		public static DataGridLength GetDynamicColumnsWidth(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (DataGridLength)dependencyObject.GetValue(DynamicColumnsWidthProperty);
		}

		public static void SetDynamicColumnsWidth(DependencyObject dependencyObject, DataGridLength value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsWidthProperty, value);
		}

		public static string GetDynamicColumnsValue(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(DynamicColumnsValueProperty);
		}

		public static void SetDynamicColumnsValue(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsValueProperty, value);
		}

		public static string GetDynamicColumnValueList(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(DynamicColumnsValueListProperty);
		}

		public static void SetDynamicColumnsValueList(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsValueListProperty, value);
		}

		public static string GetDynamicColumnSortValueList(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(DynamicColumnsSortValueListProperty);
		}

		public static void SetDynamicColumnsSortValueList(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsSortValueListProperty, value);
		}

		public static string GetDynamicColumnSortValue(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (string)dependencyObject.GetValue(DynamicColumnsSortValueProperty);
		}

		public static void SetDynamicColumnsSortValue(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsSortValueProperty, value);
		}

		public static int GetDynamicColumnsInsertIndex(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (int)dependencyObject.GetValue(DynamicColumnsInsertIndexProperty);
		}

		public static void SetDynamicColumnsInsertIndex(DependencyObject dependencyObject, int value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(DynamicColumnsInsertIndexProperty, value);
		}

		private static void OnDynamicColumnsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var grid = dependencyObject as System.Windows.Controls.DataGrid;
			if (grid == null) return;

			DataGridDynamicColumnsBehaviour behaviour = (DataGridDynamicColumnsBehaviour)dependencyObject.GetValue(DynamicDataGridColumnsBehaviourProperty);
			if (behaviour != null)
			{
				// The previous behaviour is cleaned up before it is replaced, so two behaviours
				// never act on the same grid at once.
				behaviour.Cleanup();
			}

			var newValue = (IEnumerable)e.NewValue;
			if (newValue != null)
			{
				// A new behaviour is created for every new non-null collection. Assigning null
				// removes the behaviour entirely.
				dependencyObject.SetValue(DynamicDataGridColumnsBehaviourProperty, new DataGridDynamicColumnsBehaviour(grid, newValue));
			}
			else
			{
				dependencyObject.ClearValue(DynamicDataGridColumnsBehaviourProperty);
			}
		}

		public static IList GetSelectedItems(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (IList)dependencyObject.GetValue(SelectedItemsProperty);
		}

		public static void SetSelectedItems(DependencyObject dependencyObject, IList value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(SelectedItemsProperty, value);
		}

		private static void OnSelectedItemsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var grid = dependencyObject as System.Windows.Controls.DataGrid;
			if (grid == null) return;

			DataGridSelectedItemsBehaviour behaviour = (DataGridSelectedItemsBehaviour)dependencyObject.GetValue(SelectedItemsBehaviourProperty);
			if (behaviour != null)
			{
				// The old behaviour is cleaned up first, so the previously bound list stops being
				// managed before a new one is attached.
				behaviour.Cleanup();
			}

			var newValue = (IList)e.NewValue;
			if (newValue != null)
			{
				dependencyObject.SetValue(SelectedItemsBehaviourProperty, new DataGridSelectedItemsBehaviour(grid, newValue));
			}
			else
			{
				dependencyObject.ClearValue(SelectedItemsBehaviourProperty);
			}
		}

		public static bool GetAllowDragRows(DependencyObject dependencyObject)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			return (bool)dependencyObject.GetValue(AllowDragRowsProperty);
		}

		public static void SetAllowDragRows(DependencyObject dependencyObject, bool value)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}
			dependencyObject.SetValue(AllowDragRowsProperty, value);
		}

		/// <summary>
		///   Handles the GridLoaded event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		private static void OnGridLoaded(object sender, RoutedEventArgs e)
		{
			var grid = sender as System.Windows.Controls.DataGrid;
			// A grid with no columns has nothing to stretch.
			if (grid == null || grid.Columns.Count <= 0) return;

			if (GetLastColumnFill(grid))
			{
				var col = grid.Columns[grid.Columns.Count - 1];
				// An existing star width is kept, so a column that already has a weight such as 2*
				// keeps it.
				if (!col.Width.IsStar)
				{
					// 1* gives the last column all the width left over after the other columns.
					// For example, on a 600 px grid with columns of 200 and 150, the last column
					// gets 250.
					col.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
			}
		}

		/// <summary>
		///   Handles the grid SelectionChanged event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		private static void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var grid = sender as System.Windows.Controls.DataGrid;
			// The work is deferred so that it runs after the selection change and any mouse-driven
			// focus have finished. The checks below then see the settled state.
			grid?.Dispatcher.BeginInvoke(new Action(() =>
			{
				// only scroll the view if we should focus in it and preview mouse down hasn't focused it
				bool focusChanged = GetFocusSelection(grid) && !grid.IsKeyboardFocusWithin;

				// trigger focus if requested
				if (focusChanged)
				{
					(grid as DataGrid)?.FocusSelectedItem();
				}

				// only scroll the view if we should scroll into view and preview mouse down hasn't focused it
				bool scrollChanged = GetIsSelectionScrolledIntoView(grid) || focusChanged;

				// scroll the selection into view
				if (scrollChanged && grid.SelectedIndex >= 0)
				{
					// This is queued at Input priority after any CurrentCell update that
					// FocusSelectedItem queued at the same priority. Both run in order, so the
					// scroll follows the focus move. The index is read and checked when the operation
					// runs, since the selection or the items may have changed by then.
					grid.Dispatcher.BeginInvoke(new Action(() => { var index = grid.SelectedIndex; if (index >= 0 && index < grid.Items.Count) grid.ScrollIntoView(grid.Items[index]); }),
					  System.Windows.Threading.DispatcherPriority.Input);
				}

				// select the first item if there is no selection
				if ((e.RemovedItems.Count == 0 || e.AddedItems.Count == 0) && GetPreventNoSelection(grid) && grid.Items.Count > 0 && grid.SelectedIndex < 0)
				{
					// Setting the index raises SelectionChanged again and re-enters this handler.
					// By then SelectedIndex is 0, so the reselect does not repeat. For example,
					// deselecting the only selected row gives 1 removed, 0 added and index -1, so
					// row 0 is selected again.
					grid.SelectedIndex = 0;
				}

				// synchronize the selected items if requested
				if (GetSelectedItems(grid) is IList selectedItems)
				{
					// The bound list is rebuilt in full on every change rather than patched, so it
					// always ends up holding the grid's current selection in the grid's order.
					selectedItems.Clear();

					// The framework's selection is copied to a list first, so the loop does not
					// enumerate the grid's live collection while the bound list is being filled.
					var items = grid.SelectedItems.Cast<object>().ToList();
					foreach (var item in items)
					{
						selectedItems.Add(item);
					}
				}
			}));
		}

		/// <summary>
		///   Handles changes to the IsEnabled dependency property.
		/// </summary>
		/// <param name="dependencyObject">The dependency object instance on which the value has changed.</param>
		/// <param name="args">The event data.</param>
		private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (dependencyObject == null)
			{
				throw new ArgumentNullException("dependencyObject");
			}

			// fix a bug where the grid can add / remove rows even when the enabled property was false
			dependencyObject.CoerceValue(System.Windows.Controls.DataGrid.CanUserAddRowsProperty);
			dependencyObject.CoerceValue(System.Windows.Controls.DataGrid.CanUserDeleteRowsProperty);

			// finally inform the command manager that something has maybe changed and we want to query our active commands
			CommandManager.InvalidateRequerySuggested();
		}
	}

	/// <summary>
	/// Runs the cell's command on double-click, passing the row item that the cell is bound to.
	/// </summary>
	public class DataGridCellDoubleClickItemCommandBehaviour : VelviNex.UI.Extensions.CommandBehaviorBase<DataGridCell>
	{
		public DataGridCellDoubleClickItemCommandBehaviour(DataGridCell cell) : base(cell)
		{
			if (cell == null)
			{
				throw new ArgumentNullException("cell");
			}
			// The weak subscription does not keep the cell alive through the event manager.
			WeakEventManager<DataGridCell, MouseButtonEventArgs>.AddHandler(cell, Control.MouseDoubleClickEvent.Name, OnMouseDoubleClick);
			// This initial parameter lets the command's can-execute state be evaluated before any
			// click.
			CommandParameter = cell.DataContext;
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var cell = sender as DataGridCell;
			if (cell != null)
			{
				// The DataContext is read again at click time, because the item bound to a cell
				// can change after the behaviour was created.
				CommandParameter = cell.DataContext;
				ExecuteCommand();
			}
		}
	}
}
