/*
 * TextBlock subclass whose default style is looked up by its own type key.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Controls;

public class EditLabel : TextBlock
{
	static EditLabel()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(EditLabel), new FrameworkPropertyMetadata(typeof(EditLabel)));
	}
}
