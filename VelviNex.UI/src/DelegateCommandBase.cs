using System;
using System.Windows.Input;

namespace VelviNex.UI
{
	/// <summary>
	/// Base of the delegate commands: implements <see cref="ICommand"/> over the derived class's
	/// own execute and can-execute methods.
	/// </summary>
	public abstract class DelegateCommandBase : ICommand
	{
		public event EventHandler? CanExecuteChanged;

		bool ICommand.CanExecute(object? parameter) => CanExecuteInternal(parameter!);

		void ICommand.Execute(object? parameter) => ExecuteInternal(parameter!);

		/// <summary>
		/// Tells the command's sources to query CanExecute again.
		/// </summary>
		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		protected abstract bool CanExecuteInternal(object parameter);

		protected abstract void ExecuteInternal(object parameter);
	}
}
