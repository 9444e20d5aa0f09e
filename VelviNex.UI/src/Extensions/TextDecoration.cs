/*
 * Lets four boolean attached properties switch strikethrough, underline, baseline and overline on
 * a TextBox or TextBlock. Each property's change callback passes the matching built-in decoration
 * set and the new value to one shared routine, which adds those decorations to the element's own
 * collection or removes them from it. The flags therefore combine: turning on underline and then
 * strikethrough leaves both in place, and turning one off removes only its entries. On any other
 * element type the flags are stored but change nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Extensions;

public static class TextDecoration
{
    /// <summary>
    /// The defaults are false, and the callbacks run only when a value actually changes, so setting
    /// false on a fresh element does nothing and setting true twice adds the decoration once.
    /// </summary>
    public static readonly DependencyProperty HasStrikethroughProperty = DependencyProperty.RegisterAttached("HasStrikethrough", typeof(bool), typeof(TextDecoration), new PropertyMetadata(OnHasStrikethroughChanged));
    public static readonly DependencyProperty HasUnderlineProperty = DependencyProperty.RegisterAttached("HasUnderline", typeof(bool), typeof(TextDecoration), new PropertyMetadata(OnHasUnderlineChanged));
    public static readonly DependencyProperty HasBaselineProperty = DependencyProperty.RegisterAttached("HasBaseline", typeof(bool), typeof(TextDecoration), new PropertyMetadata(OnHasBaselineChanged));
    public static readonly DependencyProperty HasOverLineProperty = DependencyProperty.RegisterAttached("HasOverLine", typeof(bool), typeof(TextDecoration), new PropertyMetadata(OnHasOverLineChanged));

    public static void SetHasStrikethrough(DependencyObject dependencyObject, bool value) => dependencyObject.SetValue(HasStrikethroughProperty, value);
    public static bool GetHasStrikethrough(DependencyObject dependencyObject) => (bool)dependencyObject.GetValue(HasStrikethroughProperty);

    public static void SetHasUnderline(DependencyObject dependencyObject, bool value) => dependencyObject.SetValue(HasUnderlineProperty, value);
    public static bool GetHasUnderline(DependencyObject dependencyObject) => (bool)dependencyObject.GetValue(HasUnderlineProperty);

    public static void SetHasBaseline(DependencyObject dependencyObject, bool value) => dependencyObject.SetValue(HasBaselineProperty, value);
    public static bool GetHasBaseline(DependencyObject dependencyObject) => (bool)dependencyObject.GetValue(HasBaselineProperty);

    public static void SetHasOverLine(DependencyObject dependencyObject, bool value) => dependencyObject.SetValue(HasOverLineProperty, value);
    public static bool GetHasOverLine(DependencyObject dependencyObject) => (bool)dependencyObject.GetValue(HasOverLineProperty);

    private static void OnHasStrikethroughChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) => EnableDecorations(dependencyObject, System.Windows.TextDecorations.Strikethrough, (bool)e.NewValue);
    private static void OnHasUnderlineChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) => EnableDecorations(dependencyObject, System.Windows.TextDecorations.Underline, (bool)e.NewValue);
    private static void OnHasBaselineChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) => EnableDecorations(dependencyObject, System.Windows.TextDecorations.Baseline, (bool)e.NewValue);
    private static void OnHasOverLineChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) => EnableDecorations(dependencyObject, System.Windows.TextDecorations.OverLine, (bool)e.NewValue);

    /// <summary>
    /// decorations is one of the static TextDecorations sets; enable chooses between adding all of
    /// its entries and removing each of them.
    /// </summary>
    private static void EnableDecorations(DependencyObject dependencyObject, IEnumerable<System.Windows.TextDecoration> decorations, bool enable)
    {
        TextDecorationCollection textDecorationCollection;

        if (dependencyObject is System.Windows.Controls.TextBox textBox)
        {
            // The collection is edited rather than replaced, which keeps decorations that other
            // flags or styles have already added.
            textDecorationCollection = textBox.TextDecorations;
        }
        else if (dependencyObject is TextBlock textBlock)
        {
            textDecorationCollection = textBlock.TextDecorations;
        }
        else
        {
            // Elements that are neither a TextBox nor a TextBlock have no decoration collection to
            // edit.
            return;
        }

        // Decorations set by markup or a style are frozen, so a copy of them is edited and set on
        // the element instead.
        if (textDecorationCollection.IsFrozen)
        {
            textDecorationCollection = textDecorationCollection.Clone();
            // The clone is installed before it is edited, so the Add or Remove calls below change
            // the collection the element actually uses; the property is picked by element type to
            // match the branch above.
            dependencyObject.SetValue(dependencyObject is TextBlock ? TextBlock.TextDecorationsProperty : System.Windows.Controls.TextBox.TextDecorationsProperty, textDecorationCollection);
        }

        if (enable)
        {
            // Add with a sequence appends every decoration in the set.
            textDecorationCollection.Add(decorations);
        }
        else
        {
            // Removal goes entry by entry, and a decoration that is not in the collection is
            // simply not found.
            foreach (var decoration in decorations)
            {
                textDecorationCollection.Remove(decoration);
            }
        }
    }
}
