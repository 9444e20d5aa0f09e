using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace VelviNex.UI.Extensions;

/// <summary>
///     Provides convenience properties that can be used when binding the
///     <see cref="Xceed.Wpf.Toolkit.Wizard"/> and <see cref="WizardPage"/> controls to commands.
/// </summary>
public static class Wizard
{
    /// <summary>
    ///     Identifies the HasDynamicNavigation attached property.
    /// </summary>
    public static readonly DependencyProperty HasDynamicNavigationProperty =
        DependencyProperty.RegisterAttached(
            "HasDynamicNavigation",
            typeof(bool),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnHasDynamicNavigationChanged));

    #region FinishCommand dependency properties

    /// <summary>
    ///     Identifies the FinishCommand attached property.
    /// </summary>
    public static readonly DependencyProperty FinishCommandProperty =
        DependencyProperty.RegisterAttached(
            "FinishCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnFinishCommandChanged));

    /// <summary>
    ///     Identifies the FinishCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty FinishCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "FinishCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnFinishCommandChanged));

    /// <summary>
    ///     Identifies the FinishButtonContent attached property.
    /// </summary>
    public static readonly DependencyProperty FinishButtonContentProperty =
        DependencyProperty.RegisterAttached(
            "FinishButtonContent",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnFinishCommandChanged));

    #endregion

    #region CancelCommand dependency properties

    /// <summary>
    ///     Identifies the CancelCommand attached property.
    /// </summary>
    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.RegisterAttached(
            "CancelCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnCancelCommandChanged));

    /// <summary>
    ///     Identifies the CancelCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty CancelCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "CancelCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnCancelCommandChanged));

    /// <summary>
    ///     Identifies the CancelButtonContent attached property.
    /// </summary>
    public static readonly DependencyProperty CancelButtonContentProperty =
        DependencyProperty.RegisterAttached(
            "CancelButtonContent",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnCancelCommandChanged));

    #endregion

    #region HelpCommand dependency properties

    /// <summary>
    ///     Identifies the HelpCommand attached property.
    /// </summary>
    public static readonly DependencyProperty HelpCommandProperty =
        DependencyProperty.RegisterAttached(
            "HelpCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnHelpCommandChanged));

    /// <summary>
    ///     Identifies the HelpCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty HelpCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "HelpCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnHelpCommandChanged));

    /// <summary>
    ///     Identifies the HelpButtonContent attached property.
    /// </summary>
    public static readonly DependencyProperty HelpButtonContentProperty =
        DependencyProperty.RegisterAttached(
            "HelpButtonContent",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnHelpCommandChanged));

    #endregion

    #region NextCommand dependency properties

    /// <summary>
    ///     Identifies the NextCommand attached property.
    /// </summary>
    public static readonly DependencyProperty NextCommandProperty =
        DependencyProperty.RegisterAttached(
            "NextCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnNextCommandChanged));

    /// <summary>
    ///     Identifies the NextCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty NextCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "NextCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnNextCommandChanged));

    /// <summary>
    ///     Identifies the NextButtonContent attached property.
    /// </summary>
    public static readonly DependencyProperty NextButtonContentProperty =
        DependencyProperty.RegisterAttached(
            "NextButtonContent",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnNextCommandChanged));

    #endregion

    #region PreviousCommand dependency properties

    /// <summary>
    ///     Identifies the PreviousCommand attached property.
    /// </summary>
    public static readonly DependencyProperty PreviousCommandProperty =
        DependencyProperty.RegisterAttached(
            "PreviousCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnPreviousCommandChanged));

    /// <summary>
    ///     Identifies the PreviousCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty PreviousCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "PreviousCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnPreviousCommandChanged));

    /// <summary>
    ///     Identifies the BackButtonContent attached property.
    /// </summary>
    public static readonly DependencyProperty BackButtonContentProperty =
        DependencyProperty.RegisterAttached(
            "BackButtonContent",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnPreviousCommandChanged));

    #endregion

    // Identifies the IsCurrentPage attached property.
    public static readonly DependencyProperty IsCurrentPageProperty =
        DependencyProperty.RegisterAttached(
            "IsCurrentPage",
            typeof(bool),
            typeof(Wizard),
            new FrameworkPropertyMetadata(false, OnIsCurrentPageChanged));

    #region Miscellaneous dependency properties

    /// <summary>
    ///     Identifies the InitialiseCommand attached property.
    /// </summary>
    public static readonly DependencyProperty InitialiseCommandProperty =
        DependencyProperty.RegisterAttached(
            "InitialiseCommand",
            typeof(ICommand),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnInitializeCommandChanged));

    /// <summary>
    ///     Identifies the InitialiseCommandParameter attached property.
    /// </summary>
    public static readonly DependencyProperty InitialiseCommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "InitialiseCommandParameter",
            typeof(object),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnInitializeCommandChanged));

    /// <summary>
    ///     Identifies the DisableAutomaticNavigation attached property.
    /// </summary>
    public static readonly DependencyProperty DisableAutomaticNavigationProperty =
        DependencyProperty.RegisterAttached(
            "DisableAutomaticNavigation",
            typeof(bool?),
            typeof(Wizard),
            new FrameworkPropertyMetadata(OnDisableAutomaticNavigationChanged));

    #endregion

    #region Internal dependency properties

    /// <summary>
    ///     Identifies the WizardButtonCommandBehaviour internal attached property.
    /// </summary>
    private static readonly DependencyProperty WizardButtonCommandBehaviourProperty =
        DependencyProperty.RegisterAttached(
            nameof(WizardButtonCommandBehavior),
            typeof(WizardButtonCommandBehavior),
            typeof(Wizard));

    #endregion

    #region HasDynamicNavigation convenience property methods

    /// <summary>
    ///     Sets the <see cref="HasDynamicNavigationProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="HasDynamicNavigationProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="HasDynamicNavigationProperty"/> attached property to.
    /// </param>
    public static void SetHasDynamicNavigation(DependencyObject dependencyObject, bool value)
    {
        // Every accessor rejects null with ArgumentNullException instead of letting SetValue fail
        // with a NullReferenceException.
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // Setting this on a Wizard or a WizardPage starts or stops watching its navigation
        // properties. On any other element the value is only stored.
        dependencyObject.SetValue(HasDynamicNavigationProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="HasDynamicNavigationProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="HasDynamicNavigationProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="HasDynamicNavigationProperty"/> attached property.</returns>
    public static bool GetHasDynamicNavigation(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // The property was registered without a default value, so it takes the default for bool,
        // false. The cast cannot meet null.
        return (bool)dependencyObject.GetValue(HasDynamicNavigationProperty);
    }

    #endregion

    #region FinishCommand convenience property methods

    /// <summary>
    ///     Sets the <see cref="FinishCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="FinishCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="FinishCommandProperty"/> attached property to.
    /// </param>
    public static void SetFinishCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // Changing the command triggers behaviour creation. This throws InvalidOperationException
        // unless the target is a Wizard or a page parented by one.
        dependencyObject.SetValue(FinishCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="FinishCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="FinishCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="FinishCommandProperty"/> attached property.</returns>
    public static ICommand GetFinishCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(FinishCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="FinishCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="FinishCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="FinishCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetFinishCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(FinishCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="FinishCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="FinishCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="FinishCommandParameterProperty"/> attached property.</returns>
    public static object GetFinishCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(FinishCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="FinishButtonContentProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="FinishButtonContentProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="FinishButtonContentProperty"/> attached property to.
    /// </param>
    public static void SetFinishButtonContent(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(FinishButtonContentProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="FinishButtonContentProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="FinishButtonContentProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="FinishButtonContentProperty"/> attached property.</returns>
    public static object GetFinishButtonContent(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(FinishButtonContentProperty);
    }

    #endregion

    #region CancelCommand convenience property methods

    /// <summary>
    ///     Sets the <see cref="CancelCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="CancelCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="CancelCommandProperty"/> attached property to.
    /// </param>
    public static void SetCancelCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(CancelCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="CancelCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="CancelCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="CancelCommandProperty"/> attached property.</returns>
    public static ICommand GetCancelCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(CancelCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="CancelCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="CancelCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="CancelCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetCancelCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(CancelCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="CancelCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="CancelCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="CancelCommandParameterProperty"/> attached property.</returns>
    public static object GetCancelCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(CancelCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="CancelButtonContentProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="CancelButtonContentProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="CancelButtonContentProperty"/> attached property to.
    /// </param>
    public static void SetCancelButtonContent(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(CancelButtonContentProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="CancelButtonContentProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="CancelButtonContentProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="CancelButtonContentProperty"/> attached property.</returns>
    public static object GetCancelButtonContent(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(CancelButtonContentProperty);
    }

    #endregion

    #region PreviousCommand convenience property methods

    /// <summary>
    ///     Sets the <see cref="PreviousCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="PreviousCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="PreviousCommandProperty"/> attached property to.
    /// </param>
    public static void SetPreviousCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(PreviousCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="PreviousCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="PreviousCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="PreviousCommandProperty"/> attached property.</returns>
    public static ICommand GetPreviousCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(PreviousCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="PreviousCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="PreviousCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="PreviousCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetPreviousCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(PreviousCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="PreviousCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="PreviousCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="PreviousCommandParameterProperty"/> attached property.</returns>
    public static object GetPreviousCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(PreviousCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="BackButtonContentProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="BackButtonContentProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="BackButtonContentProperty"/> attached property to.
    /// </param>
    public static void SetBackButtonContent(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(BackButtonContentProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="BackButtonContentProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="BackButtonContentProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="BackButtonContentProperty"/> attached property.</returns>
    public static object GetBackButtonContent(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(BackButtonContentProperty);
    }

    #endregion

    #region NextCommand convenience property methods

    /// <summary>
    ///     Sets the <see cref="NextCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="NextCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="NextCommandProperty"/> attached property to.
    /// </param>
    public static void SetNextCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(NextCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="NextCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="NextCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="NextCommandProperty"/> attached property.</returns>
    public static ICommand GetNextCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(NextCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="NextCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="NextCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="NextCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetNextCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(NextCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="NextCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="NextCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="NextCommandParameterProperty"/> attached property.</returns>
    public static object GetNextCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(NextCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="NextButtonContentProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="NextButtonContentProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="NextButtonContentProperty"/> attached property to.
    /// </param>
    public static void SetNextButtonContent(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(NextButtonContentProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="NextButtonContentProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="NextButtonContentProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="NextButtonContentProperty"/> attached property.</returns>
    public static object GetNextButtonContent(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(NextButtonContentProperty);
    }

    #endregion

    #region HelpCommand convenience property methods

    /// <summary>
    ///     Sets the <see cref="HelpCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="HelpCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="HelpCommandProperty"/> attached property to.
    /// </param>
    public static void SetHelpCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(HelpCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="HelpCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="HelpCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="HelpCommandProperty"/> attached property.</returns>
    public static ICommand GetHelpCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(HelpCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="HelpCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="HelpCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="HelpCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetHelpCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(HelpCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="HelpCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="HelpCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="HelpCommandParameterProperty"/> attached property.</returns>
    public static object GetHelpCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(HelpCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="HelpButtonContentProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="HelpButtonContentProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="HelpButtonContentProperty"/> attached property to.
    /// </param>
    public static void SetHelpButtonContent(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(HelpButtonContentProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="HelpButtonContentProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="HelpButtonContentProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="HelpButtonContentProperty"/> attached property.</returns>
    public static object GetHelpButtonContent(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(HelpButtonContentProperty);
    }

    #endregion

    #region Miscellaneous convenience property methods

    /// <summary>
    ///     Sets the <see cref="InitialiseCommandProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="InitialiseCommandProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="InitialiseCommandProperty"/> attached property to.
    /// </param>
    public static void SetInitialiseCommand(DependencyObject dependencyObject, ICommand value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(InitialiseCommandProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="InitialiseCommandProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="InitialiseCommandProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="InitialiseCommandProperty"/> attached property.</returns>
    public static ICommand GetInitialiseCommand(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (ICommand)dependencyObject.GetValue(InitialiseCommandProperty);
    }

    /// <summary>
    ///     Sets the <see cref="InitialiseCommandParameterProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="InitialiseCommandParameterProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="InitialiseCommandParameterProperty"/> attached property to.
    /// </param>
    public static void SetInitialiseCommandParameter(DependencyObject dependencyObject, object value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(InitialiseCommandParameterProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="InitialiseCommandParameterProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="InitialiseCommandParameterProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="InitialiseCommandParameterProperty"/> attached property.</returns>
    public static object GetInitialiseCommandParameter(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return dependencyObject.GetValue(InitialiseCommandParameterProperty);
    }

    /// <summary>
    ///     Sets the <see cref="DisableAutomaticNavigationProperty"/> attached property on the
    ///     specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="DisableAutomaticNavigationProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="DisableAutomaticNavigationProperty"/> attached property to.
    /// </param>
    public static void SetDisableAutomaticNavigation(DependencyObject dependencyObject, bool? value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(DisableAutomaticNavigationProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="DisableAutomaticNavigationProperty"/> attached
    ///     property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="DisableAutomaticNavigationProperty"/>
    ///     attached property.
    /// </param>
    /// <returns>The value of the <see cref="DisableAutomaticNavigationProperty"/> attached property.</returns>
    public static bool? GetDisableAutomaticNavigation(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // The default is null, which is distinct from false. Callers should treat null as "not
        // specified".
        return (bool?)dependencyObject.GetValue(DisableAutomaticNavigationProperty);
    }

    #endregion

    #region IsCurrentPage convenience methods

    /// <summary>
    ///     Sets the <see cref="IsCurrentPageProperty"/> attached property on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object to set the <see cref="IsCurrentPageProperty"/> attached property on.
    /// </param>
    /// <param name="value">
    ///     The value to set the <see cref="IsCurrentPageProperty"/> attached property to.
    /// </param>
    public static void SetIsCurrentPage(DependencyObject dependencyObject, bool value)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }
        
        // Only true has an effect. The target must be a WizardPage inside a Wizard.
        dependencyObject.SetValue(IsCurrentPageProperty, value);
    }

    /// <summary>
    ///     Gets the value of the <see cref="IsCurrentPageProperty"/> attached property
    ///     on the specified object.
    /// </summary>
    /// <param name="dependencyObject">
    ///     The object from which to read the <see cref="IsCurrentPageProperty"/> attached property.
    /// </param>
    /// <returns>The value of the <see cref="IsCurrentPageProperty"/> attached property.</returns>
    public static bool GetIsCurrentPage(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        // The default is false, as set in the registration metadata.
        return (bool) dependencyObject.GetValue(IsCurrentPageProperty);
    }
    #endregion

    #region Helper methods

    /// <summary>
    /// Subscribes to, or unsubscribes from, the five Can* navigation properties on a wizard or a
    /// page, so that a change to any of them triggers a command requery. Elements that are neither
    /// a Wizard nor a WizardPage are ignored without error.
    /// </summary>
    private static void OnHasDynamicNavigationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is Xceed.Wpf.Toolkit.Wizard wiz)
        {
            // True adds the handlers and false removes them. Setting true twice adds the handler
            // twice, because AddValueChanged does not de-duplicate, and one later false then
            // removes only one of the two.
            if ((bool) e.NewValue)
            {
                // AddValueChanged holds a strong reference to the wizard, so it stays reachable
                // until the handlers are removed by setting the property back to false.
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanHelpProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).AddValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanSelectNextPageProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).AddValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanSelectPreviousPageProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).AddValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanCancelProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).AddValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanFinishProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).AddValueChanged(wiz, OnNavigationPropertyChanged);
            }
            else
            {
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanHelpProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).RemoveValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanSelectNextPageProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).RemoveValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanSelectPreviousPageProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).RemoveValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanCancelProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).RemoveValueChanged(wiz, OnNavigationPropertyChanged);
                DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Toolkit.Wizard.CanFinishProperty, typeof(Xceed.Wpf.Toolkit.Wizard)).RemoveValueChanged(wiz, OnNavigationPropertyChanged);
            }
        }
        else
        {
            // Pages carry their own Can* properties, separate from the wizard's, so they need
            // their own subscriptions.
            if (dependencyObject is WizardPage page)
            {
                if ((bool)e.NewValue)
                {
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanHelpProperty, typeof(WizardPage)).AddValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanSelectNextPageProperty, typeof(WizardPage)).AddValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanSelectPreviousPageProperty, typeof(WizardPage)).AddValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanCancelProperty, typeof(WizardPage)).AddValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanFinishProperty, typeof(WizardPage)).AddValueChanged(page, OnNavigationPropertyChanged);
                }
                else
                {
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanHelpProperty, typeof(WizardPage)).RemoveValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanSelectNextPageProperty, typeof(WizardPage)).RemoveValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanSelectPreviousPageProperty, typeof(WizardPage)).RemoveValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanCancelProperty, typeof(WizardPage)).RemoveValueChanged(page, OnNavigationPropertyChanged);
                    DependencyPropertyDescriptor.FromProperty(WizardPage.CanFinishProperty, typeof(WizardPage)).RemoveValueChanged(page, OnNavigationPropertyChanged);
                }
            }
        }
    }

    /// <summary>
    /// Any Can* change asks WPF to re-evaluate CanExecute on all commands. Bound buttons then
    /// enable or disable without waiting for the next input event.
    /// </summary>
    private static void OnNavigationPropertyChanged(object sender, EventArgs e)
    {
        // This requery is global, so every command in the application re-evaluates CanExecute, not
        // just the wizard's.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// The command, its parameter and the button content all share this callback, so a change to
    /// any one of the three re-applies the whole finish button configuration.
    /// </summary>
    private static void OnFinishCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // Throws when the property is set on an element that is not a wizard and not a page
        // parented by a wizard.
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateFinishCommand();
    }

    // Invoked when the CancelCommand dependency property changes.
    private static void OnCancelCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateCancelCommand();
    }

    // Invoked when the PreviousCommand dependency property changes.
    private static void OnPreviousCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdatePreviousCommand();
    }

    // Invoked when the NextCommand dependency property changes.
    private static void OnNextCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateNextCommand();
    }

    // Invoked when the HelpCommand dependency property changes.
    private static void OnHelpCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateHelpCommand();
    }

    // Invoked when the InitialiseCommand dependency property changes.
    private static void OnInitializeCommandChanged(DependencyObject dependencyObject
        , DependencyPropertyChangedEventArgs e)
    {
        // The command and its parameter share this callback. Changing either one re-applies the
        // initialise command.
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateInitialiseCommand();
    }

    /// <summary>
    /// A nullable bool is passed through to the behaviour. A change between null, true and false
    /// re-applies the automatic navigation setting.
    /// </summary>
    private static void OnDisableAutomaticNavigationChanged(DependencyObject dependencyObject
        , DependencyPropertyChangedEventArgs e)
    {
        WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(dependencyObject);

        behaviour.UpdateAutomaticNavigation();
    }

    /// <summary>
    /// Only a transition to true is acted on. Setting a page to false does not clear the current
    /// page, so the last page set to true stays current until another page takes over.
    /// </summary>
    private static void OnIsCurrentPageChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // IsCurrentPage set on anything other than a WizardPage is stored but has no effect.
        if (dependencyObject is WizardPage page)
        {
            if ((bool)e.NewValue)
            {
                // The behaviour is resolved through the page's parent wizard, so the page must
                // already be inside the wizard when the flag turns true.
                WizardButtonCommandBehavior behaviour = GetWizardButtonCommandBehaviour(page);
                behaviour.CurrentPage = page;
            }
        }
    }

    /// <summary>
    /// Finds or lazily creates the single behaviour object shared by a wizard and all its pages. A
    /// page resolves to its wizard through its logical Parent, so page properties only work once
    /// the page sits directly inside a Wizard. Any other object type, or a page with no wizard
    /// parent, throws InvalidOperationException.
    /// </summary>
    private static WizardButtonCommandBehavior GetWizardButtonCommandBehaviour(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        var wizard = dependencyObject as Xceed.Wpf.Toolkit.Wizard;
        if (wizard == null)
        {
            if (dependencyObject is WizardPage page)
            {
                // Parent is the logical parent. A page nested inside another container gives null
                // here and falls through to the exception below.
                wizard = page.Parent as Xceed.Wpf.Toolkit.Wizard;
            }

            if (wizard == null)
            {
                // Raised from a property-changed callback, so setting any command property on an
                // unsupported element fails at the moment the value is applied, such as when XAML
                // is loaded.
                throw new InvalidOperationException(
                    "Cannot retrieve wizard command behaviour for object type '" + dependencyObject.GetType().Name
                    + "'.");
            }
        }
        
        // The behaviour is stored on the wizard, not on the page, so every page of one wizard
        // updates the same instance.
        var behaviour =
            (WizardButtonCommandBehavior) wizard.GetValue(WizardButtonCommandBehaviourProperty);

        // The first attached property that changes creates the behaviour; later ones reuse it.
        // Creation and storage are kept together so that a second lookup never builds a second
        // instance.
        if (behaviour == null)
        {
            behaviour = new WizardButtonCommandBehavior(wizard);
            wizard.SetValue(WizardButtonCommandBehaviourProperty, behaviour);
        }

        return behaviour;
    }

    #endregion
}
