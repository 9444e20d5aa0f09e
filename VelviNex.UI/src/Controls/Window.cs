/*
 * Fluent ribbon window whose default style key is this Window type, so a theme style keyed to it
 * supplies the look. The TemplatePart attributes declare the parts that template should hold: an
 * icon, a content presenter, a ribbon title bar and window commands.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Fluent;

namespace VelviNex.UI.Controls;

[TemplatePart(
	Name = "PART_Icon",
	Type = typeof(UIElement))]
[TemplatePart(
	Name = "PART_ContentPresenter",
	Type = typeof(UIElement))]
[TemplatePart(
	Name = "PART_RibbonTitleBar",
	Type = typeof(RibbonTitleBar))]
[TemplatePart(
	Name = "PART_WindowCommands",
	Type = typeof(WindowCommands))]
public class Window : RibbonWindow
{
	private const string PART_Icon = "PART_Icon";
	private const string PART_ContentPresenter = "PART_ContentPresenter";
	private const string PART_RibbonTitleBar = "PART_RibbonTitleBar";
	private const string PART_WindowCommands = "PART_WindowCommands";

	static Window()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
	}
}
