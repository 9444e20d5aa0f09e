/*
 * Declares four attached properties that carry a tooltip title, text and image and a default
 * command parameter through the element tree. Each is registered with the Inherits option, so a
 * value set on a container reaches every descendant that has no value of its own, and a descendant
 * can still override it locally. The static Get and Set pairs are the accessors XAML uses for
 * these properties, and each pair throws ArgumentNullException for a null target before it touches
 * the property system. Nothing here reads the values; they are only stored.
 */
using System;
using System.Windows;

namespace VelviNex.UI.Extensions;

public static class Ribbon
{
    /// <summary>
    /// Title and text are typed string and default to null, so an element with no value set on it
    /// or above it gets null from the getter.
    /// </summary>
    public static readonly DependencyProperty ToolTipTitleProperty = DependencyProperty.RegisterAttached("ToolTipTitle", typeof(string), typeof(Ribbon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.RegisterAttached("ToolTipText", typeof(string), typeof(Ribbon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    /// <summary>
    /// Image and command parameter are typed object, so any content or value is accepted, and the
    /// getters return it without a cast.
    /// </summary>
    public static readonly DependencyProperty ToolTipImageProperty = DependencyProperty.RegisterAttached("ToolTipImage", typeof(object), typeof(Ribbon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    public static readonly DependencyProperty DefaultCommandParameterProperty = DependencyProperty.RegisterAttached("DefaultCommandParameter", typeof(object), typeof(Ribbon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetToolTipTitle(DependencyObject dependencyObject, string value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // Passing null stores null as a local value, which hides any inherited value instead of
        // restoring it; only clearing the local value lets the element inherit again.
        dependencyObject.SetValue(ToolTipTitleProperty, value);
    }

    public static string GetToolTipTitle(DependencyObject dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (string)dependencyObject.GetValue(ToolTipTitleProperty);
    }

    public static void SetToolTipText(DependencyObject dependencyObject, string value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(ToolTipTextProperty, value);
    }


    public static string GetToolTipText(DependencyObject dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (string)dependencyObject.GetValue(ToolTipTextProperty);
    }

    public static void SetToolTipImage(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(ToolTipImageProperty, value);
    }

    public static object GetToolTipImage(DependencyObject dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(ToolTipImageProperty);
    }

    public static void SetDefaultCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(DefaultCommandParameterProperty, value);
    }

    public static object GetDefaultCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(DefaultCommandParameterProperty);
    }
}
