/*
 * Scrolls a text box to its end whenever its text changes, but only for boxes whose AutoScroll
 * attached property is true.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Extensions;

// Text box attached properties
public static class TextBox
{
    /// <summary>
    /// Defaults to false, so boxes that never set the property keep their scroll position.
    /// </summary>
    public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(TextBox));
    static TextBox()
    {
        // One class-level handler serves every TextBox, with no subscription per box; it is
        // registered when this type is first used, which setting the property in XAML causes.
        EventManager.RegisterClassHandler(typeof(System.Windows.Controls.TextBox), System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
    }

    public static bool GetAutoScroll(System.Windows.Controls.Primitives.TextBoxBase textBox)
    {
        return (bool)textBox.GetValue(AutoScrollProperty);
    }

    public static void SetAutoScroll(System.Windows.Controls.Primitives.TextBoxBase textBox, bool value)
    {
        textBox.SetValue(AutoScrollProperty, value);
    }

    private static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is System.Windows.Controls.Primitives.TextBoxBase textBox && GetAutoScroll(textBox))
        {
            textBox.ScrollToEnd();
        }
    }
}
