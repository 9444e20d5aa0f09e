/*
 * Control that pairs an image with a text, both held in dependency properties so styles and
 * bindings can set them, and whose look comes from a theme style keyed to TreeItemLabel.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Controls;

public class TreeItemLabel : Control
{
	public static readonly DependencyProperty ImageSourceProperty;

	public static readonly DependencyProperty TextProperty;

	/// <summary>
	/// Typed object, so the property accepts any value, not only an image source.
	/// </summary>
	public object ImageSource
	{
		get
		{
			return GetValue(ImageSourceProperty);
		}
		set
		{
			SetValue(ImageSourceProperty, value);
		}
	}

	public string Text
	{
		get
		{
			return (string)GetValue(TextProperty);
		}
		set
		{
			SetValue(TextProperty, value);
		}
	}

	static TreeItemLabel()
	{
		// Registered with no metadata, so both properties start as null.
		ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(object), typeof(TreeItemLabel));
		TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TreeItemLabel));
		DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeItemLabel), new FrameworkPropertyMetadata(typeof(TreeItemLabel)));
	}
}
