/*
 * Button subclass that gets its own theme style through its overridden default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Controls;

public class StatusButton : Button
{
	static StatusButton()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(StatusButton), new FrameworkPropertyMetadata(typeof(StatusButton)));
	}
}
