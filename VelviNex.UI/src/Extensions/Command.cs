/*
 * Attached properties that let XAML attach commands to elements. Setting DynamicCommandParameter
 * copies the value into the command-parameter properties of several command source types, then
 * asks a DelegateCommandBase command to raise CanExecuteChanged. Setting DoubleClickCommand on a
 * Control finds or lazily creates one DoubleClickCommandBehavior for that control, stores it in a
 * private attached property, and hands it the command, which the behavior runs on mouse
 * double-click.
 */
using System;
using Fluent;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shell;
using Xceed.Wpf.Toolkit;
using Control = System.Windows.Controls.Control;

namespace VelviNex.UI.Extensions;

public static class Command
{

    /// <summary>
    /// The default is null, so setting null on an element that has never had a value raises no
    /// change callback.
    /// </summary>
    public static DependencyProperty DynamicCommandParameterProperty = DependencyProperty.RegisterAttached(
        "DynamicCommandParameter", typeof(object), typeof(Command),
        new FrameworkPropertyMetadata(null, OnDynamicCommandParameterChanged));

    /// <summary>
    /// Keeps one behavior per control, reachable for as long as the control holds this value.
    /// </summary>
    private static readonly DependencyProperty DoubleClickCommandBehaviorProperty = DependencyProperty.RegisterAttached(
        "DoubleClickCommandBehavior", typeof(DoubleClickCommandBehavior), typeof(Command));

    public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.RegisterAttached(
        "DoubleClickCommand", typeof(ICommand), typeof(Command),
        new PropertyMetadata(null, OnDoubleClickCommandChanged));

    /// <summary>
    /// The argument must be both an ICommandSource and a DependencyObject because of the cast; null
    /// throws ArgumentNullException.
    /// </summary>
    public static void SetDynamicCommandParameter(ICommandSource dependencyObject, object value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        ((DependencyObject) dependencyObject).SetValue(Command.DynamicCommandParameterProperty, value);
    }

    public static object GetDynamicCommandParameter(ICommandSource dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return ((DependencyObject) dependencyObject).GetValue(Command.DynamicCommandParameterProperty);
    }

    private static void OnDynamicCommandParameterChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // The same value is written into each known parameter property, so whichever one the
        // element's type actually reads receives it.
        dependencyObject.SetValue(Hyperlink.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(System.Windows.Controls.MenuItem.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(System.Windows.Controls.Primitives.ButtonBase.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(Xceed.Wpf.Toolkit.DropDownButton.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(ThumbButtonInfo.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(GalleryItem.CommandParameterProperty, e.NewValue);
        dependencyObject.SetValue(RibbonGroupBox.LauncherCommandParameterProperty, e.NewValue);
        // RaiseCanExecuteChanged is called only when the element is an ICommandSource whose
        // command is a DelegateCommandBase, so that bound controls re-query CanExecute with the
        // new parameter.
        switch (dependencyObject is ICommandSource commandSource ? commandSource.Command : null)
        {
            case DelegateCommandBase command:
                command.RaiseCanExecuteChanged();
                break;
        }
    }

    public static ICommand GetDoubleClickCommand(DependencyObject dependencyObject) =>
        (ICommand) dependencyObject.GetValue(Command.DoubleClickCommandProperty);

    public static void SetDoubleClickCommand(DependencyObject dependencyObject, ICommand value) =>
        dependencyObject.SetValue(Command.DoubleClickCommandProperty, value);

    private static void OnDoubleClickCommandChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // Elements that are not a Control are ignored, and setting null passes null to the
        // behavior, which drops its CanExecuteChanged subscription.
        switch (dependencyObject)
        {
            case Control control:
                Command.GetDoubleClickCommandBehavior(control).Command = (ICommand) e.NewValue;
                break;
        }
    }

    private static DoubleClickCommandBehavior GetDoubleClickCommandBehavior(Control control)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));
        // The first call creates and stores the behavior, and later calls return the stored one,
        // so reassigning the command never adds a second double-click handler.
        var doubleClickCommandBehavior = control.GetValue(Command.DoubleClickCommandBehaviorProperty) as DoubleClickCommandBehavior;
        if (doubleClickCommandBehavior == null)
        {
            doubleClickCommandBehavior = new DoubleClickCommandBehavior(control);
            control.SetValue(Command.DoubleClickCommandBehaviorProperty, doubleClickCommandBehavior);
        }
        return doubleClickCommandBehavior;
    }
}
