/*
 * Picks an inner template in the same order as the style selector: the item's exact runtime type
 * first, then a document or anchorable container, then the base selector. It then wraps that
 * choice in a newly built template, a Border with the themed window background around a
 * non-focusable ContentControl that shows the item through the chosen template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VelviNex.UI.Theming;
using Xceed.Wpf.AvalonDock.Controls;

namespace VelviNex.UI
{
	public class DockablePaneTemplateSelector : DataTemplateSelector
	{
		public DataTemplate? DocumentTemplate { get; set; }
		public DataTemplate? AnchorableTemplate { get; set; }

		public override DataTemplate SelectTemplate(object? item, DependencyObject container)
		{
			DataTemplate? contentTemplate;
			var itemType = item?.GetType();
			if ((itemType != null) && TemplatesByItemType.Contains(itemType))
			{
				contentTemplate = (DataTemplate?)TemplatesByItemType[itemType];
			}
			else if (container is LayoutDocumentItem)
			{
				contentTemplate = DocumentTemplate;
			}
			else if (container is LayoutAnchorableItem)
			{
				contentTemplate = AnchorableTemplate;
			}
			else
			{
				contentTemplate = base.SelectTemplate(item, container);
			}

			var contentPresenter = new FrameworkElementFactory(typeof(ContentControl));
			// Binding to "." in OneTime mode sets the content to the item once, when the element
			// is created, so later data context changes are not picked up.
			contentPresenter.SetBinding(ContentControl.ContentProperty, new Binding(".") { Mode = BindingMode.OneTime });
			contentPresenter.SetValue(UIElement.FocusableProperty, false);
			contentPresenter.SetValue(ContentControl.ContentTemplateProperty, contentTemplate);

			var border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BackgroundProperty, new ThemeResourceExtension("Theme.Window.Background"));
			border.AppendChild(contentPresenter);

			var template = new DataTemplate
			{
				VisualTree = border
			};

			return template;
		}

		public IDictionary TemplatesByItemType { get; } = new Dictionary<Type, DataTemplate?>();
	}
}
