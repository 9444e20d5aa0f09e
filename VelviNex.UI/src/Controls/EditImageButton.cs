/*
 * ImageButton subclass that takes its default look from a theme style keyed to EditImageButton.
 */
using System.Windows.Controls;
using System.Windows;


namespace VelviNex.UI.Controls;

public class EditImageButton : ImageButton
{
	static EditImageButton()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(EditImageButton), new FrameworkPropertyMetadata(typeof(EditImageButton)));
	}
}
