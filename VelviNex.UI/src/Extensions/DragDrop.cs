/*
 * Exposes drag-and-drop settings as attached properties on WPF elements. Changing IsDragEnabled or
 * IsDropEnabled on a UIElement creates, on its first change, one DragBehavior or DropBehavior and
 * stores it in its own attached property on that element. Each later change is forwarded to that
 * same instance. The collection, item, command and effect properties all inherit, so a value set
 * once on a container is seen by the elements beneath it. SourceItems is coerced from SourceItem
 * when no other value exists. IsDropInProgress is the one property here that is neither inherited
 * nor publicly settable.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace VelviNex.UI.Extensions;

/// <summary>
/// Provides Drag and Drop attached properties for a WPF control.
/// </summary>
public static class DragDrop
{
    #region IsDragEnabled Property

    /// <summary>
    /// Defaults to false. The first change creates the element's DragBehavior.
    /// </summary>
    public static readonly DependencyProperty IsDragEnabledProperty =
        DependencyProperty.RegisterAttached("IsDragEnabled", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, OnIsDragEnabledChanged));

    /// <summary>
    /// Returns false on any element where the property was never set, because that is the
    /// registered default.
    /// </summary>
    public static bool GetIsDragEnabled(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (bool) dependencyObject.GetValue(DragDrop.IsDragEnabledProperty);
    }

    /// <summary>
    /// WPF runs the change callback only when the effective value actually changes. Setting false
    /// on a fresh element therefore leaves it at the default false, and no DragBehavior is created
    /// until true is set.
    /// </summary>
    public static void SetIsDragEnabled(DependencyObject dependencyObject, bool value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.IsDragEnabledProperty, value);
    }

    #endregion //IsDragEnabled

    #region SourceCollection Property

    /// <summary>
    /// Inherits, so a value set on a list or tree reaches every item container beneath it.
    /// </summary>
    public static readonly DependencyProperty SourceCollectionProperty =
        DependencyProperty.RegisterAttached("SourceCollection", typeof(IEnumerable), typeof(DragDrop),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// A descendant with no local value returns the nearest ancestor's value through inheritance,
    /// or null if no ancestor set one.
    /// </summary>
    public static IEnumerable GetSourceCollection(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (IEnumerable) dependencyObject.GetValue(DragDrop.SourceCollectionProperty);
    }

    public static void SetSourceCollection(DependencyObject dependencyObject, IEnumerable value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.SourceCollectionProperty, value);
    }

    #endregion //SourceCollection

    #region SourceItem Property

    /// <summary>
    /// Inherits. Each change re-runs the coercion of SourceItems on the same element.
    /// </summary>
    public static readonly DependencyProperty SourceItemProperty =
        DependencyProperty.RegisterAttached("SourceItem", typeof(object), typeof(DragDrop), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnSourceItemChanged));

      /// <summary>
      /// CoerceSourceItems reads SourceItem, so without this re-coercion SourceItems would keep the
      /// array built from the previous item. An inherited change reaching a descendant runs this
      /// callback there too.
      /// </summary>
      private static void OnSourceItemChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) => dependencyObject.CoerceValue(DragDrop.SourceItemsProperty);

      public static object GetSourceItem(DependencyObject dependencyObject)
      {
          if (dependencyObject == null)
              throw new ArgumentNullException(nameof(dependencyObject));
          return dependencyObject.GetValue(DragDrop.SourceItemProperty);
      }

      /// <summary>
      /// Setting null makes the coerced SourceItems null as well, provided SourceItems has no value
      /// of its own.
      /// </summary>
      public static void SetSourceItem(DependencyObject dependencyObject, object value)
      {
          if (dependencyObject == null)
              throw new ArgumentNullException(nameof(dependencyObject));

          dependencyObject.SetValue(DragDrop.SourceItemProperty, value);
      }

    #endregion //SourceItem

    #region SourceItems Property

    /// <summary>
    /// Inherits like the other source properties. The coerce callback, not a default value,
    /// supplies the fallback built from SourceItem.
    /// </summary>
    public static readonly DependencyProperty SourceItemsProperty =
        DependencyProperty.RegisterAttached("SourceItems", typeof(IEnumerable), typeof(DragDrop), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null, DragDrop.CoerceSourceItems));

    /// <summary>
    /// An explicit SourceItems value always wins. Otherwise SourceItem is wrapped in an array of
    /// length 1. A null SourceItem gives null.
    /// </summary>
    private static object CoerceSourceItems(DependencyObject dependencyObject, object baseValue)
    {
        // An empty collection is also non-null, so it is returned as is and suppresses the
        // SourceItem fallback.
        if (baseValue != null)
            return baseValue;
        // Reads the effective value, which may be set locally or inherited from an ancestor.
        object sourceItem = DragDrop.GetSourceItem(dependencyObject);
        Array items;
        if (sourceItem == null)
        {
            items = null;
        }
        else
        {
            Type type = sourceItem.GetType();
            // The element type is the item's runtime type, not object. An item of type T yields
            // T[] holding just that item.
            items = Array.CreateInstance(type, 1);
            // The array's element type is the item's own runtime type, so storing the item at
            // index 0 cannot fail on a type mismatch.
            items.SetValue(sourceItem, 0);
        }

        // Whatever is returned here becomes the effective value that GetSourceItems reports. For
        // example, SourceItem set to a string and no SourceItems gives a string array of length 1.
        return items;
    }

    /// <summary>
    /// Returns the value after coercion. With only SourceItem set, this is the single-item array
    /// rather than null.
    /// </summary>
    public static IEnumerable GetSourceItems(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (IEnumerable) dependencyObject.GetValue(DragDrop.SourceItemsProperty);
    }

    public static void SetSourceItems(DependencyObject dependencyObject, IEnumerable value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.SourceItemsProperty, value);
    }

    #endregion //SourceItems

    #region DragCommand Property

    /// <summary>
    /// Inherits, so the command set on a list reaches every item container, as DropCommand does.
    /// </summary>
    public static readonly DependencyProperty DragCommandProperty =
        DependencyProperty.RegisterAttached("DragCommand", typeof(ICommand), typeof(DragDrop),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static ICommand GetDragCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (ICommand) dependencyObject.GetValue(DragDrop.DragCommandProperty);
    }

    public static void SetDragCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.DragCommandProperty, value);
    }

    #endregion //DragCommand

    #region DragEffects Property

    /// <summary>
    /// By default a drag offers copy, move and link.
    /// </summary>
    public static readonly DependencyProperty DragEffectsProperty =
        DependencyProperty.RegisterAttached("DragEffects", typeof(DragDropEffects), typeof(DragDrop),
            new FrameworkPropertyMetadata(DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link,
                FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Unless this element or an ancestor sets a value, returns Copy, Move and Link combined.
    /// </summary>
    public static DragDropEffects GetDragEffects(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (DragDropEffects) dependencyObject.GetValue(DragDrop.DragEffectsProperty);
    }

    public static void SetDragEffects(DependencyObject dependencyObject, DragDropEffects value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.DragEffectsProperty, value);
    }

    #endregion //DragEffects

    #region DragBehaviour Property

    /// <summary>
    /// Storage for the single DragBehavior of each element. No accessors are provided; it is used
    /// only by OnIsDragEnabledChanged.
    /// </summary>
    public static readonly DependencyProperty DragBehaviourProperty =
        DependencyProperty.RegisterAttached("DragBehaviour", typeof(DragBehavior), typeof(DragDrop));

    #endregion //DragBehaviour

    #region AttachDrag

    /// <summary>
    /// Objects that are not a UIElement are ignored. The behavior is created once and reused.
    /// Turning dragging off keeps it attached and only sets its IsDragEnabled to false.
    /// </summary>
    private static void OnIsDragEnabledChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // Only UIElements get a behavior. Any other DependencyObject stores the value, and nothing
        // acts on it.
        switch (dependencyObject)
        {
            case UIElement _:
                UIElement uiElement = (UIElement) dependencyObject;
                // The stored behavior, not e.OldValue, decides whether to create one, so repeated
                // changes never attach a second DragBehavior.
                switch (uiElement.GetValue(DragDrop.DragBehaviourProperty))
                {
                    case null:
                        uiElement.SetValue(DragDrop.DragBehaviourProperty,
                            new DragBehavior((UIElement) dependencyObject));
                        break;
                }

                // Read back after the possible creation, so the new and the existing path both use
                // the stored instance.
                DragBehavior dragBehaviour =
                    (DragBehavior) uiElement.GetValue(DragDrop.DragBehaviourProperty);
                // The property is registered as bool, so NewValue is always a boxed bool here. For
                // example, true then false then true on one element creates one behavior and sets
                // its flag three times.
                dragBehaviour.IsDragEnabled = (bool) e.NewValue;
                break;
        }
    }

    #endregion // AttachDrag

    #region IsDropEnabled Property

    /// <summary>
    /// Registered as a nullable bool with no default, so its value starts as null. GetIsDropEnabled
    /// reads null as false.
    /// </summary>
    public static readonly DependencyProperty IsDropEnabledProperty =
        DependencyProperty.RegisterAttached("IsDropEnabled", typeof(bool?), typeof(DragDrop),
            new PropertyMetadata(new PropertyChangedCallback(DragDrop.OnIsDropEnabledChanged)));

    /// <summary>
    /// Null and false read the same here, although OnIsDropEnabledChanged passes null through to
    /// the behavior.
    /// </summary>
    public static bool GetIsDropEnabled(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (bool?) dependencyObject.GetValue(DragDrop.IsDropEnabledProperty) ?? false;
    }

    /// <summary>
    /// The initial value is null, so setting false on a fresh element is still a change. The
    /// callback runs and creates the DropBehavior, unlike IsDragEnabled, where false on a fresh
    /// element creates nothing. This setter cannot return the value to null.
    /// </summary>
    public static void SetIsDropEnabled(DependencyObject dependencyObject, bool value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.IsDropEnabledProperty, value);
    }

    #endregion //IsDropEnabled

    #region TargetCollection Property

    /// <summary>
    /// Inherits, so an item container beneath the target list sees the list's collection.
    /// </summary>
    public static readonly DependencyProperty TargetCollectionProperty =
        DependencyProperty.RegisterAttached("TargetCollection", typeof(IEnumerable), typeof(DragDrop),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static IEnumerable GetTargetCollection(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (IEnumerable) dependencyObject.GetValue(DragDrop.TargetCollectionProperty);
    }

    public static void SetTargetCollection(DependencyObject dependencyObject, IEnumerable value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.TargetCollectionProperty, value);
    }

    #endregion //TargetCollection

    #region TargetItem Property

    /// <summary>
    /// Inherits like SourceItem. There is no coerced plural counterpart on the target side.
    /// </summary>
    public static readonly DependencyProperty TargetItemProperty =
        DependencyProperty.RegisterAttached("TargetItem", typeof(object), typeof(DragDrop), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static object GetTargetItem(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return dependencyObject.GetValue(DragDrop.TargetItemProperty);
    }

    public static void SetTargetItem(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.TargetItemProperty, value);
    }

    #endregion //TargetItem

    #region DropCommand Property

    /// <summary>
    /// Inherits like DragCommand, so a single command set on the container serves every item.
    /// </summary>
    public static readonly DependencyProperty DropCommandProperty =
        DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(DragDrop),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Null when neither this element nor an ancestor has a command.
    /// </summary>
    public static ICommand GetDropCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (ICommand) dependencyObject.GetValue(DragDrop.DropCommandProperty);
    }

    public static void SetDropCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.DropCommandProperty, value);
    }

    #endregion //DropCommand

    #region DropEffects Property

    /// <summary>
    /// Drops default to copy only, which is narrower than the default for drags.
    /// </summary>
    public static readonly DependencyProperty DropEffectsProperty =
        DependencyProperty.RegisterAttached("DropEffects", typeof(DragDropEffects), typeof(DragDrop),
            new FrameworkPropertyMetadata(DragDropEffects.Copy, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Unless overridden on this element or an ancestor, returns Copy alone.
    /// </summary>
    public static DragDropEffects GetDropEffects(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (DragDropEffects) dependencyObject.GetValue(DragDrop.DropEffectsProperty);
    }

    public static void SetDropEffects(DependencyObject dependencyObject, DragDropEffects value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.DropEffectsProperty, value);
    }
    #endregion //DropEffects

    #region IsDropInProgress Property

    /// <summary>
    /// Not inherited. Only code in this assembly can set it, through the internal setter; others
    /// can only read it.
    /// </summary>
    public static readonly DependencyProperty IsDropInProgressProperty =
        DependencyProperty.RegisterAttached("IsDropInProgress", typeof(bool), typeof(DragDrop),
            new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Returns false until set. Because it is not inherited, each element reports only its own
    /// flag.
    /// </summary>
    public static bool GetIsDropInProgress(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));
        return (bool) dependencyObject.GetValue(DragDrop.IsDropInProgressProperty);
    }

    /// <summary>
    /// Internal, so code outside this assembly cannot change the flag, though bindings and triggers
    /// can still read it.
    /// </summary>
    internal static void SetIsDropInProgress(DependencyObject dependencyObject, bool value)
    {
        if (dependencyObject == null)
            throw new ArgumentNullException(nameof(dependencyObject));

        dependencyObject.SetValue(DragDrop.IsDropInProgressProperty, value);
    }

    #endregion //IsDropInProgress

    #region DropBehaviour Property

    /// <summary>
    /// Private storage for the single DropBehavior of each element.
    /// </summary>
    private static readonly DependencyProperty DropBehaviourProperty =
        DependencyProperty.RegisterAttached("DropBehaviour", typeof(DropBehavior), typeof(DragDrop));

    #endregion //DropBehaviour

    #region AttachDrop

    /// <summary>
    /// Follows the same pattern as OnIsDragEnabledChanged: create the behavior once, then forward
    /// each new value to it.
    /// </summary>
    private static void OnIsDropEnabledChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // As with drag, only a UIElement gets a behavior. Other objects keep the stored value
        // unused.
        switch (dependencyObject)
        {
            case UIElement _:
                UIElement uiElement = (UIElement) dependencyObject;
                // The drop behavior has its own storage, separate from DragBehaviourProperty, so
                // one element can hold a drag and a drop behavior at the same time.
                switch (uiElement.GetValue(DragDrop.DropBehaviourProperty))
                {
                    case null:
                        uiElement.SetValue(DragDrop.DropBehaviourProperty,
                            new DropBehavior((UIElement) dependencyObject));
                        break;
                }

                DropBehavior dragBehaviour =
                    (DropBehavior) uiElement.GetValue(DragDrop.DropBehaviourProperty);
                // The nullable value, including null, is passed to the behavior unchanged.
                dragBehaviour.IsDropEnabled = (bool?) e.NewValue;
                // Objects that are not UIElements fall through the outer switch and nothing
                // happens.
                break;
        }
    }

    #endregion // AttachDrop
}
