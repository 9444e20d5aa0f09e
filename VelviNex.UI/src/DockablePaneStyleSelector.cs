/*
 * Picks a style for a docking pane item. A style registered for the item's exact runtime type
 * wins; otherwise the container kind chooses DocumentStyle or AnchorableStyle, and anything else
 * falls back to the base selector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Controls;

namespace VelviNex.UI
{
	public class DockablePaneStyleSelector : StyleSelector
	{
		public Style? DocumentStyle { get; set; }
		public Style? AnchorableStyle { get; set; }

		public override Style? SelectStyle(object? item, DependencyObject container)
		{
			var itemType = item?.GetType();
			if ((itemType != null) && StylesByItemType.Contains(itemType))
			{
				// A null entry is returned as is, without falling back.
				return (Style?)StylesByItemType[itemType];
			}
			if (container is LayoutDocumentItem)
			{
				return DocumentStyle;
			}
			if (container is LayoutAnchorableItem)
			{
				return AnchorableStyle;
			}
			return base.SelectStyle(item, container);
		}

		public IDictionary StylesByItemType { get; } = new Dictionary<Type, Style?>();
	}
}
