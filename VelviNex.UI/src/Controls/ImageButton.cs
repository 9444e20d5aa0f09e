using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Controls;

public class ImageButton : Button
{
	static ImageButton()
	{
		// Looks up the theme style keyed by ImageButton, not Button's.
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
	}
}
