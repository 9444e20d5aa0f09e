/*
 * Applies a named text style to an element by setting its font family, weight, size and line
 * height from a fixed table of classes. Each value goes through a theme resource lookup that falls
 * back to the table entry. Setting the Class attached property triggers the whole update: the
 * callback finds the table row for the class and then writes six properties on the element.
 * Trimming and line stacking are set to fixed values and are not looked up.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using VelviNex.UI.Theming;

namespace VelviNex.UI.Extensions;

public static class Typography
{
    /// <summary>
    /// One font family is shared by every class; the table below varies only weight, size and line
    /// height.
    /// </summary>
    private static readonly FontFamily FontFamily = new("Segoe UI");
    /// <summary>
    /// Rows are found by class; for example, Title gives a thin 24-unit font on 28-unit lines. Base
    /// and Body share size and line height and differ only in weight.
    /// </summary>
    private static readonly (TypographyClass Class,
                             FontWeight FontWeight,
                             double FontSize,
                             double LineHeight)[] Classes =
        {
             ( TypographyClass.Header,      FontWeights.Light,  46,   56),
             ( TypographyClass.Subheader,   FontWeights.Light,  34,   40),
             ( TypographyClass.Title,       FontWeights.Thin,   24,   28),
             ( TypographyClass.Subtitle,    FontWeights.Normal, 20,   24),
             ( TypographyClass.Base,        FontWeights.SemiBold, 14, 20),
             ( TypographyClass.Body,        FontWeights.Normal, 14,   20),
             ( TypographyClass.Caption,     FontWeights.Normal, 12,   14)
        };

    public static readonly DependencyProperty ClassProperty =
        DependencyProperty.RegisterAttached("Class", typeof(TypographyClass?), typeof(Typography),
                                            new FrameworkPropertyMetadata(null, OnClassChanged));

    /// <summary>
    /// An unset property reads as the enum's default value, not as null.
    /// </summary>
    public static TypographyClass GetClass(DependencyObject dependencyObject) =>
        ((TypographyClass?)dependencyObject.GetValue(ClassProperty)) ?? default;

    public static void SetClass(DependencyObject dependencyObject, TypographyClass value) =>
        dependencyObject.SetValue(ClassProperty, value);

    private static void OnClassChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // Clearing the property to null still applies the default class and does not remove the
        // styling.
        var typographyClass = ((TypographyClass?)e.NewValue) ?? default;
        // Array.Find returns the default tuple when no row matches, which gives fallbacks of zero
        // for size and line height.
        var props = Array.Find(Classes, c => c.Class == typographyClass);
        // Each value comes from a theme resource keyed by class and property name, with the table
        // entry as the fallback, and is provided for the property it is set on.
        dependencyObject.SetValue(TextElement.FontFamilyProperty,
            new TypographyThemeResourceExtension(typographyClass,
                nameof(FontFamily), FontFamily).ProvideValue(new MarkupExtensionServiceProvider(dependencyObject, TextElement.FontFamilyProperty)));
        dependencyObject.SetValue(TextElement.FontWeightProperty,
            new TypographyThemeResourceExtension(typographyClass,
                nameof(FontWeight), props.FontWeight).ProvideValue(new MarkupExtensionServiceProvider(dependencyObject, TextElement.FontWeightProperty)));
        dependencyObject.SetValue(TextElement.FontSizeProperty,
            new TypographyThemeResourceExtension(typographyClass,
                "FontSize", props.FontSize).ProvideValue(new MarkupExtensionServiceProvider(dependencyObject, TextElement.FontSizeProperty)));
        dependencyObject.SetValue(System.Windows.Controls.TextBlock.LineHeightProperty,
            new TypographyThemeResourceExtension(typographyClass,
                nameof(System.Windows.Controls.TextBlock.LineHeight), props.LineHeight).ProvideValue(new MarkupExtensionServiceProvider(dependencyObject, System.Windows.Controls.TextBlock.LineHeightProperty)));
        // With trimming off, text is not cut short with an ellipsis.
        dependencyObject.SetValue(System.Windows.Controls.TextBlock.TextTrimmingProperty,
            TextTrimming.None);
        // With MaxHeight stacking, each line is at least LineHeight tall and grows for taller
        // inline content.
        dependencyObject.SetValue(System.Windows.Controls.TextBlock.LineStackingStrategyProperty,
            LineStackingStrategy.MaxHeight);
    }
}
