/*
 * Turns delegates into commands: a non-generic form takes no parameter, and a generic form casts
 * the object parameter to T. The base class's internal hooks forward to the public CanExecute and
 * Execute, which call the stored delegates. A missing can-execute delegate means the command is
 * always enabled.
 */
using System;
using System.Threading.Tasks;

namespace VelviNex.UI
{
	public class DelegateCommand : DelegateCommandBase
	{
		private readonly Action _executeAction;
		private readonly Func<bool>? _canExecuteAction;

		public DelegateCommand(Action executeAction, Func<bool>? canExecuteAction = null)
		{
			// A null execute delegate is rejected here, so Execute can call it without a check.
			_executeAction = executeAction ?? throw new ArgumentNullException(nameof(executeAction));
			_canExecuteAction = canExecuteAction;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			return CanExecute();
		}

		protected override void ExecuteInternal(object parameter)
		{
			Execute();
		}

		public bool CanExecute()
		{
			return (_canExecuteAction == null) || _canExecuteAction();
		}

		public void Execute()
		{
			_executeAction();
		}

		public static DelegateCommand FromAsyncHandler(Func<Task> executeAction, Func<bool>? canExecuteAction = null)
		{
			// The async lambda becomes an Action, so Execute returns once the task first yields
			// and nothing awaits its completion; ConfigureAwait(false) lets the remainder run off
			// the captured context.
			return new DelegateCommand(async () => await executeAction().ConfigureAwait(false), canExecuteAction);
		}
	}

	public class DelegateCommand<T> : DelegateCommandBase
	{
		private readonly Action<T> _executeAction;
		private readonly Func<T, bool>? _canExecuteAction;

		public DelegateCommand(Action<T> executeAction, Func<T, bool>? canExecuteAction = null)
		{
			_executeAction = executeAction ?? throw new ArgumentNullException(nameof(executeAction));
			_canExecuteAction = canExecuteAction;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			// The parameter is cast to T, so a parameter of another type makes the cast throw.
			return CanExecute((T)parameter);
		}

		protected override void ExecuteInternal(object parameter)
		{
			Execute((T)parameter);
		}

		public bool CanExecute(T parameter)
		{
			return (_canExecuteAction == null) || _canExecuteAction(parameter);
		}

		public void Execute(T parameter)
		{
			_executeAction(parameter);
		}

		public static DelegateCommand<T> FromAsyncHandler(Func<T, Task> executeAction, Func<T, bool>? canExecuteAction = null)
		{
			return new DelegateCommand<T>(async o => await executeAction(o).ConfigureAwait(false), canExecuteAction);
		}
	}
}
