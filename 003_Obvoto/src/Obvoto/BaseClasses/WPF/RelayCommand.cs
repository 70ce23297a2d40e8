using System;

namespace Obvoto.BaseClasses.WPF
{
	/// <summary>
	/// Command that runs the given action; it can always execute.
	/// </summary>
	public class RelayCommand : System.Windows.Input.ICommand
	{
		private readonly Action execute;

		public RelayCommand(Action execute)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		// Nothing changes whether the command can run, so no handler is ever called.
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => execute();
	}

	/// <summary>
	/// Command that runs the given action with the command parameter.
	/// </summary>
	public class RelayCommand<T> : System.Windows.Input.ICommand
	{
		private readonly Action<T> execute;

		public RelayCommand(Action<T> execute)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		// Nothing changes whether the command can run, so no handler is ever called.
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => parameter == null || parameter is T;

		public void Execute(object parameter) => execute(parameter == null ? default(T) : (T)parameter);
	}
}
