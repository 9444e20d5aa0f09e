/*
 * Base for behaviors that tie an ICommand to a UIElement. The Command, CommandParameter and
 * AutoEnable setters, and the command's CanExecuteChanged event, each recompute IsEnabled, and
 * when AutoEnable is on the result is pushed to the target's IsEnabled. The target is held through
 * a WeakReference, so TargetObject can return null once the element is collected.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace VelviNex.UI.Extensions;

public abstract class CommandBehaviorBase<T> where T : UIElement
{
    private ICommand _command;
    private object _commandParameter;
    private bool _autoEnable;
    private readonly WeakReference _targetObject;

    public ICommand Command
    {
        get => this._command;
        set
        {
            // The equality check prevents subscribing twice to the same command; the old command
            // is unsubscribed before the new one is hooked.
            if (object.Equals(this._command, value))
                return;
            if (this._command != null)
                this._command.CanExecuteChanged -= this.OnCanExecuteChanged;
            this._command = value;
            if (this._command != null)
                this._command.CanExecuteChanged += this.OnCanExecuteChanged;
            this.UpdateEnabledState();
        }
    }

    public object CommandParameter
    {
        get => this._commandParameter;
        set
        {
            if (object.Equals(this._commandParameter, value))
                return;
            this._commandParameter = value;
            this.UpdateEnabledState();
        }
    }

    public bool AutoEnable
    {
        get => this._autoEnable;
        set
        {
            if (this._autoEnable == value)
                return;
            this._autoEnable = value;
            this.UpdateEnabledState();
        }
    }

    public bool IsEnabled { get; private set; }

    protected T TargetObject => (T) this._targetObject.Target;

    protected CommandBehaviorBase(T targetObject)
    {
      this._targetObject = targetObject != null ? new WeakReference(targetObject) : throw new ArgumentNullException(nameof(targetObject));
    }

    private void OnCanExecuteChanged(object sender, EventArgs e) => this.UpdateEnabledState();

    protected virtual void UpdateEnabledState()
    {
        // With no command IsEnabled is true; otherwise it is CanExecute for the current parameter.
        // AutoEnable starts false, so the target is untouched unless a caller turns it on.
        this.IsEnabled = this.Command?.CanExecute(this.CommandParameter) ?? true;
        if (!this.AutoEnable)
            return;
        switch ((UIElement)this.TargetObject)
        {
            case null:
                break;
            case UIElement target:
                target.IsEnabled = this.IsEnabled;
                break;
        }
    }

    /// <summary>
    /// Uses the IsEnabled cached by the last UpdateEnabledState instead of calling CanExecute
    /// again.
    /// </summary>
    protected void ExecuteCommand()
    {
      if (!this.IsEnabled)
        return;
      this.Command?.Execute(this.CommandParameter);
    }

    protected virtual void ExecuteCommand(object parameter)
    {
      // A null Command yields null, which ?? turns into true, so it returns without executing.
      if (!this.Command?.CanExecute(parameter) ?? true)
        return;
      this.Command?.Execute(parameter);
    }
}
