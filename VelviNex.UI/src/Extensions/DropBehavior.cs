/*
 * Wires drag-and-drop handling onto one UIElement, turning its drag events into checks against
 * settings read from the DragDrop attached properties and, on drop, into a run of the element's
 * drop command. Setting IsDropEnabled switches the element's AllowDrop and subscribes or
 * unsubscribes the four drag handlers through WeakEventManager. Each handler wraps the event data
 * in a DragDropData and passes it to CheckDataObject, which fills in effects and targets and asks
 * the command whether it can run.
 */
using System;
using System.Windows;

namespace VelviNex.UI.Extensions;

public class DropBehavior
{
    #region MEMBERS

    /// <summary>
    /// Three states: null leaves handlers unsubscribed, false keeps them subscribed but rejects
    /// drops, true accepts.
    /// </summary>
    private bool? _isDropEnabled;

    public UIElement Element { get; }
    public bool? IsDropEnabled
    {
        get => _isDropEnabled;
        set
        {
            if (_isDropEnabled == value) { return; }

            var changedSubscription = _isDropEnabled.HasValue;

            _isDropEnabled = value;
            Element.AllowDrop = _isDropEnabled.GetValueOrDefault();

            // Handlers change only when moving between null and a value; true to false updates
            // AllowDrop alone.
            if (changedSubscription == _isDropEnabled.HasValue) { return; }

            if (_isDropEnabled.HasValue)
            {
                WeakEventManager<UIElement, DragEventArgs>.AddHandler(Element, nameof(UIElement.Drop), OnDrop);
                WeakEventManager<UIElement, DragEventArgs>.AddHandler(Element, nameof(UIElement.DragEnter), OnDragEnter);
                WeakEventManager<UIElement, DragEventArgs>.AddHandler(Element, nameof(UIElement.DragOver), OnDragOver);
                WeakEventManager<UIElement, DragEventArgs>.AddHandler(Element, nameof(UIElement.DragLeave), OnDragLeave);
            }
            else
            {
                WeakEventManager<UIElement, DragEventArgs>.RemoveHandler(Element, nameof(UIElement.Drop), OnDrop);
                WeakEventManager<UIElement, DragEventArgs>.RemoveHandler(Element, nameof(UIElement.DragEnter), OnDragEnter);
                WeakEventManager<UIElement, DragEventArgs>.RemoveHandler(Element, nameof(UIElement.DragOver), OnDragOver);
                WeakEventManager<UIElement, DragEventArgs>.RemoveHandler(Element, nameof(UIElement.DragLeave), OnDragLeave);
            }
        }
    }

    #endregion

    #region CONSTRUCTORS

    public DropBehavior(UIElement element)
    {
        Element = element ?? throw new ArgumentNullException(nameof(element));
    }

    #endregion

    #region METHODS: EVENT HANDLERS

    private void OnDragEnter(object? sender, DragEventArgs e)
    {
        DragDropData dataObject = new(e.Data, e.AllowedEffects);
        e.Effects = CheckDataObject(dataObject);
        // Marks a drop in progress only when the returned effects overlap the source's allowed
        // effects.
        DragDrop.SetIsDropInProgress(Element, (e.AllowedEffects & e.Effects) is not DragDropEffects.None);
        e.Handled = true;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        DragDropData dataObject = new(e.Data, e.AllowedEffects);
        e.Effects = CheckDataObject(dataObject);
        DragDrop.SetIsDropInProgress(Element, (e.AllowedEffects & e.Effects) is not DragDropEffects.None);
        e.Handled = true;
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        DragDrop.SetIsDropInProgress(Element, false);
        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // Cleared before the command runs, so the flag is already off when the command executes.
        DragDrop.SetIsDropInProgress(Element, false);

        DragDropData dataObject = new(e.Data, e.AllowedEffects);
        if (CheckDataObject(dataObject) is not DragDropEffects.None)
        {
            DragDrop.GetDropCommand(Element)?.Execute(dataObject);
        }

        // Reports the effects stored on the data object, which CheckDataObject filled in before
        // the command ran.
        e.Effects = dataObject.Effects;
        e.Handled = true;
    }

    #endregion

    #region METHODS

    private DragDropEffects CheckDataObject(IDragDropData dataObject)
    {
        // Null cannot reach here, because the handlers are unsubscribed while IsDropEnabled is
        // null.
        if (IsDropEnabled is false) { return DragDropEffects.None; }

        dataObject.Effects = DragDrop.GetDropEffects(Element);
        dataObject.TargetCollection = DragDrop.GetTargetCollection(Element);
        dataObject.TargetItem = DragDrop.GetTargetItem(Element);

        // A missing command does not block the drop; only a CanExecute result of false does.
        if (DragDrop.GetDropCommand(Element)?.CanExecute(dataObject) is false)
        {
            return DragDropEffects.None;
        }

        return dataObject.Effects;
    }

    #endregion
}
