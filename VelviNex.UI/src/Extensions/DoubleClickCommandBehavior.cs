/*
 * Runs the command when its Control is double-clicked, passing the control's DataContext;
 * WeakEventManager keeps the control's event from holding the behavior strongly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelviNex.UI.Extensions;

public class DoubleClickCommandBehavior : CommandBehaviorBase<Control>
{

    public DoubleClickCommandBehavior(Control control) : base(control)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));
        WeakEventManager<Control, MouseButtonEventArgs>.AddHandler(control, Control.MouseDoubleClickEvent.Name,
            new EventHandler<MouseButtonEventArgs>(this.OnMouseDoubleClick));
    }

    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // IsEnabled is recomputed only if DataContext differs from the last parameter; otherwise
        // the earlier result is used.
        this.CommandParameter = this.TargetObject.DataContext;
        this.ExecuteCommand();
    }

}
