/*
 * Routes raising, subscribing and unsubscribing of routed events to whichever WPF element base
 * class the target derives from, since UIElement and ContentElement each declare these members
 * separately rather than on DependencyObject.
 */
using System;
using System.Windows;

namespace VelviNex.BuildTool.Client.Tray.NotifyIcon
{
    /// <summary>
    /// Helper static class to encapsulate the processing required to unwrap the
    /// UIElement / ContentElement paradigm.
    /// </summary>
    static class RoutedEventHelper
    {
        /// <summary>
        /// A target that is neither a UIElement nor a ContentElement is silently ignored, so no
        /// event is raised and no error is reported; AddHandler and RemoveHandler below follow the
        /// same rule.
        /// </summary>
        internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            if (target is UIElement uiElement) uiElement.RaiseEvent(args);
            else
            {
                if (!(target is ContentElement contentElement)) return;
                contentElement.RaiseEvent(args);
            }
        }

        internal static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            if (element is UIElement uiElement) uiElement.AddHandler(routedEvent, handler);
            else
            {
                if (!(element is ContentElement contentElement)) return;
                contentElement.AddHandler(routedEvent, handler);
            }
        }

        internal static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            if (element is UIElement uiElement) uiElement.RemoveHandler(routedEvent, handler);
            else
            {
                if (!(element is ContentElement contentElement)) return;
                contentElement.RemoveHandler(routedEvent, handler);
            }
        }
    }
}
