using System.Collections;
using System.Windows;

namespace VelviNex.UI
{
	/// <summary>
	/// The data of a drag and drop operation, with the target it is being dropped on.
	/// </summary>
	public interface IDragDropData
	{
		IDataObject DataObject { get; }

		DragDropEffects Effects { get; set; }

		IEnumerable? TargetCollection { get; set; }

		object? TargetItem { get; set; }
	}
}
