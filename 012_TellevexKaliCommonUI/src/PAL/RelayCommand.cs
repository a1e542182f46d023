/*
 * Thin subclasses of the MvvmFoundation relay commands, generic and parameterless. Their
 * constructors pass the execute action and optional can-execute check straight to the base class.
 */
using System;

namespace Tellevex.Kali.CommonUI.PAL
{
	public class RelayCommand<T> : MvvmFoundation.Wpf.RelayCommand<T>
	{
		// Methods
		public RelayCommand(Action<T> execute) : base(execute) { }

		public RelayCommand(Action<T> execute, Predicate<T> canExecute) : base(execute, canExecute) { }
	}

	public class RelayCommand : MvvmFoundation.Wpf.RelayCommand
	{
		// Methods
		public RelayCommand(Action execute) : base(execute) { }

		public RelayCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute) { }
	}
}
