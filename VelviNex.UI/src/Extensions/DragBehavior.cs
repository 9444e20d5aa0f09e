/*
 * Starts a drag-and-drop from a WPF element once the left button is pressed and the mouse moves
 * past the system drag threshold. Turning IsDragEnabled on hooks press, move, release and
 * capture-loss handlers. A press records DragStartPosition and captures the mouse; a move checks
 * the threshold and calls BeginDrag; release or capture loss clears the position. Static class
 * handlers on DataGrid and DataGridCell keep a multi-row selection alive while it is pressed for
 * dragging, and reduce it to one row on a plain click.
 */
namespace VelviNex.UI.Extensions;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

public class DragBehavior
{
    public UIElement Element { get; }
    
    private bool _isDragEnabled;
    public bool IsDragEnabled
    {
        get => _isDragEnabled;
        set
        {
            // The equality guard keeps repeated assignments from adding the same handlers twice.
            if (_isDragEnabled != value)
            {
                _isDragEnabled = value;
                if (_isDragEnabled)
                {
                    // The weak event manager holds this behavior weakly, so the element's events
                    // do not keep it alive.
                    WeakEventManager<UIElement, MouseButtonEventArgs>.AddHandler(Element, "PreviewMouseLeftButtonDown",
                        OnMouseButtonDown);
                    WeakEventManager<UIElement, MouseEventArgs>.AddHandler(Element, "PreviewMouseMove", OnMouseMove);
                    WeakEventManager<UIElement, MouseButtonEventArgs>.AddHandler(Element, "PreviewMouseLeftButtonUp",
                        OnMouseButtonUp);
                    WeakEventManager<UIElement, MouseEventArgs>.AddHandler(Element, "LostMouseCapture",
                        OnMouseCaptureLost);
                }
                else
                {
                    WeakEventManager<UIElement, MouseButtonEventArgs>.RemoveHandler(Element,
                        "PreviewMouseLeftButtonDown", OnMouseButtonDown);
                    WeakEventManager<UIElement, MouseEventArgs>.RemoveHandler(Element, "PreviewMouseMove",
                        OnMouseMove);
                    WeakEventManager<UIElement, MouseButtonEventArgs>.RemoveHandler(Element,
                        "PreviewMouseLeftButtonUp", OnMouseButtonUp);
                    WeakEventManager<UIElement, MouseEventArgs>.RemoveHandler(Element, "LostMouseCapture",
                        OnMouseCaptureLost);
                }
            }
        }
    }

    /// <summary>
    /// Non-null only between an accepted press and the start of a drag, release or capture loss;
    /// OnMouseMove does nothing while it is null.
    /// </summary>
    protected Point? DragStartPosition { get; set; }

    /// <summary>
    /// These class handlers apply to every DataGrid and DataGridCell once this type is first used,
    /// whether or not any behavior is enabled.
    /// </summary>
    static DragBehavior()
    {
        EventManager.RegisterClassHandler(typeof(System.Windows.Controls.DataGrid), UIElement.MouseLeftButtonUpEvent,
            new MouseButtonEventHandler(OnDataGridMouseLeftButtonUp));
        EventManager.RegisterClassHandler(typeof(System.Windows.Controls.DataGridCell), UIElement.PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(OnDataGridCellPreviewMouseLeftButtonDown));
    }

    public DragBehavior(UIElement element)
    {
        Element = element ?? throw new ArgumentNullException(nameof(element));
    }

    private void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Double clicks and presses on buttons that carry a command are left alone so those clicks
        // still work.
        if (e.ClickCount > 1 || (e.OriginalSource as DependencyObject)?.FindVisualParent<ButtonBase>()?.Command != null)
        {
            return;
        }

        // Nested tree items all see the tunnelling press. If the point under the pointer belongs
        // to a deeper item, this outer item backs off so only the innermost item starts the drag.
        if (Element is System.Windows.Controls.TreeViewItem)
        {
            var position = (e.OriginalSource as UIElement)?.TranslatePoint(new Point(), Element);
            if (position != null && Element.InputHitTest(position.Value) is DependencyObject dependencyObject &&
                dependencyObject.FindVisualParent<System.Windows.Controls.TreeViewItem>() is { } parentItem &&
                parentItem != Element)
            {
                return;
            }
        }

        // Window coordinates give press and move positions the same frame of reference.
        DragStartPosition = e.GetPosition(Window.GetWindow(Element));
        // Capture keeps move and release events arriving even after the pointer leaves the
        // element.
        Element.CaptureMouse();
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (DragStartPosition != null)
        {
            var position = e.GetPosition(Window.GetWindow(Element));
            if (MovementTriggersDrag(position, DragStartPosition.Value))
            {
                BeginDrag();
            }
        }
    }

    private void OnMouseButtonUp(object sender, MouseButtonEventArgs e)
    {
        DragStartPosition = null;
        Element.ReleaseMouseCapture();
    }

    private void OnMouseCaptureLost(object sender, MouseEventArgs e)
    {
        DragStartPosition = null;
    }

    private void BeginDrag()
    {
        // The payload is one converted model entry per source item. Any registered drag command
        // may then veto the drag before it starts.
        var dragDropData = new DragDropData(DragDrop.GetDragEffects(Element));
        dragDropData.SetData(ModelDataFactory.Name,
            DragDrop.GetSourceItems(Element)
                .Cast<object>()
                .Select(sourceItem =>
                    ModelDataFactory.FromItem(DragDrop.GetSourceCollection(Element), sourceItem))
                .ToArray());
        var command = DragDrop.GetDragCommand(Element);
        if (command != null && !command.CanExecute(dragDropData))
        {
            DragStartPosition = null;
            return;
        }

        try
        {
            // The start is cleared before the blocking system drag loop runs, so moves during or
            // after the loop cannot start a second drag.
            DragStartPosition = null;
            Element.Dispatcher.Invoke(() => System.Windows.DragDrop.DoDragDrop(Element, dragDropData.DataObject, dragDropData.Effects),
                DispatcherPriority.Background);

            if (command != null)
            {
                // The command runs after DoDragDrop returns and receives the same data object that
                // was offered for the drop.
                command.Execute(dragDropData);
            }
        }
        catch (InvalidOperationException)
        {
            // if something wrong on drag
        }
    }

    private static bool MovementTriggersDrag(Point startPosition, Point currentPosition)
    {
        // Either axis alone can trigger the drag. For example, with a 4-pixel minimum on both
        // axes, a move of 1 right and 4 down starts it.
        return Math.Abs(currentPosition.X - startPosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
               Math.Abs(currentPosition.Y - startPosition.Y) >= SystemParameters.MinimumVerticalDragDistance;
    }

    private static void OnDataGridMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var dataGrid = (System.Windows.Controls.DataGrid) sender;
        // Only multi-row extended selections need collapsing; single selections are already
        // handled by the grid.
        if (dataGrid.SelectionMode != System.Windows.Controls.DataGridSelectionMode.Extended ||
            dataGrid.SelectedItems == null || dataGrid.SelectedItems.Count <= 1)
        {
            return;
        }

        // With Ctrl or Shift held, the user is editing the selection, so it is left as it is.
        if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
        {
            return;
        }

        // Finds the selected item whose row is under the pointer; it is null if no such row is
        // realized.
        var selectedItem = dataGrid.SelectedItems.Cast<object>()
            .Select(si => new {si, dgr = (System.Windows.Controls.DataGridRow) dataGrid.ItemContainerGenerator.ContainerFromItem(si)})
            .Where(c => c.dgr?.IsMouseOver == true).Select(c => c.si)
            .FirstOrDefault();

        // Assigning the current SelectedItem again would change nothing. Switching briefly to
        // another item forces a real change, so the final assignment leaves only the clicked row
        // selected.
        if (dataGrid.SelectedItem == selectedItem)
        {
            dataGrid.SelectedItem = dataGrid.SelectedItems.Cast<object>().FirstOrDefault(si => si != selectedItem);
        }

        dataGrid.SelectedItem = selectedItem;
    }
    
    private static void OnDataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var dataGridCell = (System.Windows.Controls.DataGridCell) sender;
        // Unselected cells keep the grid's normal click selection.
        if (!dataGridCell.IsSelected) return;
        
        if (dataGridCell.GetValue(DragDrop.DragBehaviourProperty) is not DragBehavior
                {IsDragEnabled: true} dragBehaviour)
            return;

        dragBehaviour.DragStartPosition = e.GetPosition(Window.GetWindow(dataGridCell));
        // Marking the press handled stops the grid from replacing the multi-row selection with
        // this cell. That also stops the normal double-click and focus handling, so both are done
        // by hand below.
        e.Handled = true;
        if (e.ClickCount == 2)
        {
            var doubleClickEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton,
                e.StylusDevice) { RoutedEvent = System.Windows.Controls.Control.MouseDoubleClickEvent, Source = e.OriginalSource };
            doubleClickEvent.Source = e.Source;
            dataGridCell.RaiseEvent(doubleClickEvent);
        }

        dataGridCell.Focus();
    }
}
