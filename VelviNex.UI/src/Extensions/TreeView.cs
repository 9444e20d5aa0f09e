/*
 * Adds two behaviors to tree view items through attached properties: focusing an item on
 * right-click, and running a command when a selected item is double-clicked. Both attach their
 * event handling lazily and record on the item that this was done. The double-click command is
 * inherited, so setting it once on the tree reaches every item. Each item gets its own behavior
 * object, which holds the command and passes the item's DataContext as the command parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelviNex.UI.Extensions;

// Tree view attached properties
public static class TreeView
{
    public static readonly DependencyProperty FocusOnRightClickProperty = DependencyProperty.RegisterAttached("FocusOnRightClick", typeof(bool), typeof(TreeView), new FrameworkPropertyMetadata(OnFocusOnRightClickChanged));
    /// <summary>
    /// Private per-item flag recording that the right-click handler has already been attached.
    /// </summary>
    private static readonly DependencyProperty HasMouseRightButtonDownEvent = DependencyProperty.RegisterAttached("HasMouseRightButtonDownEvent", typeof(bool), typeof(TreeView), new PropertyMetadata(false));

    public static void SetFocusOnRightClick(DependencyObject dependencyObject, bool value)
    {
        dependencyObject.SetValue(FocusOnRightClickProperty, value);
    }

    public static bool GetFocusOnRightClick(DependencyObject dependencyObject)
    {
        return (bool)dependencyObject.GetValue(FocusOnRightClickProperty);
    }

    private static void OnFocusOnRightClickChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is not TreeViewItem treeViewItem)
        {
            return;
        }

        // The new value is not read, so any change, to true or false, leads here; the flag makes
        // the handler be attached at most once per item, and it stays attached afterwards.
        bool hasAddedMouseRightButtonDown = (bool)dependencyObject.GetValue(HasMouseRightButtonDownEvent);

        if (!hasAddedMouseRightButtonDown)
        {
            treeViewItem.MouseRightButtonDown += (s, ee) =>
            {
                treeViewItem.Focus();
                ee.Handled = true;
            };
            dependencyObject.SetValue(HasMouseRightButtonDownEvent, true);
        }
    }

    // Double click command attached property for TreeView
    private static readonly DependencyProperty DoubleClickItemCommandBehaviorProperty = DependencyProperty.RegisterAttached("DoubleClickItemCommandBehavior", typeof(TreeViewItemDoubleClickItemCommandBehavior), typeof(TreeView));
    /// <summary>
    /// Inherits makes a value set on the TreeView flow down to each TreeViewItem, and the change
    /// callback then runs on each item whose inherited value changes.
    /// </summary>
    public static readonly DependencyProperty DoubleClickItemCommandProperty = DependencyProperty.RegisterAttached("DoubleClickItemCommand", typeof(ICommand), typeof(TreeView), new FrameworkPropertyMetadata(default(ICommand), FrameworkPropertyMetadataOptions.Inherits, OnDoubleClickItemCommandChanged));

    public static ICommand GetDoubleClickItemCommand(DependencyObject dependencyObject) => (ICommand)dependencyObject.GetValue(DoubleClickItemCommandProperty);
    public static void SetDoubleClickItemCommand(DependencyObject dependencyObject, ICommand value) => dependencyObject.SetValue(DoubleClickItemCommandProperty, value);

    private static void OnDoubleClickItemCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is TreeViewItem treeViewItem)
        {
            // Replacing the command on an existing behavior keeps its single event subscription,
            // and a null new value is stored as the command as well.
            GetDoubleClickItemCommandBehavior(treeViewItem).Command = (ICommand)e.NewValue;
        }
    }

    private static TreeViewItemDoubleClickItemCommandBehavior GetDoubleClickItemCommandBehavior(TreeViewItem control)
    {
        if (control is null)
        {
            throw new ArgumentNullException(nameof(control));
        }

        // The behavior is created once per item and cached in a private attached property, so
        // later calls return the same instance.
        if (control.GetValue(DoubleClickItemCommandBehaviorProperty) is not TreeViewItemDoubleClickItemCommandBehavior behavior)
        {
            behavior = new TreeViewItemDoubleClickItemCommandBehavior(control);
            control.SetValue(DoubleClickItemCommandBehaviorProperty, behavior);
        }

        return behavior;
    }
}

// Tree view command behavior
public class TreeViewItemDoubleClickItemCommandBehavior : CommandBehaviorBase<TreeViewItem>
{
    public TreeViewItemDoubleClickItemCommandBehavior(TreeViewItem control) : base(control)
    {
        if (control is null)
        {
            throw new ArgumentNullException(nameof(control));
        }

        // The subscription goes through WeakEventManager by the event's name, so the item does not
        // hold a strong reference to this handler.
        WeakEventManager<TreeViewItem, MouseButtonEventArgs>.AddHandler(control, Control.MouseDoubleClickEvent.Name, OnMouseDoubleClick);
    }

    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click on a nested item also reaches the handlers of its ancestor items, so
        // checking IsSelected lets only the selected item run the command.
        if (TargetObject.IsSelected)
        {
            // The parameter is read from the item's current DataContext on every double-click.
            CommandParameter = TargetObject.DataContext;
            ExecuteCommand();
        }
    }
}
