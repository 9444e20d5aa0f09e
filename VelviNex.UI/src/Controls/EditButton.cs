/*
 * Button subclass that takes its look from a theme style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Controls;

public class EditButton : Button
{
	static EditButton()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(EditButton), new FrameworkPropertyMetadata(typeof(EditButton)));
	}
}
