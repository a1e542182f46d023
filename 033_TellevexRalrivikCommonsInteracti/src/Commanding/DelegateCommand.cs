using System;

namespace Tellevex.Ralrivik.Commons.Interactivity.Commanding
{
    /// <summary>
    /// A command without a parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(parameter => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : parameter => canExecuteMethod())
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
        }

        /// <summary>
        /// Runs the command, whether or not it can execute.
        /// </summary>
        public void Execute()
        {
            Execute(null);
        }

        /// <summary>
        /// Tells whether the command can run now.
        /// </summary>
        public bool CanExecute()
        {
            return CanExecute(null);
        }
    }

    /// <summary>
    /// A command taking a parameter of type T (the binding's CommandParameter).
    /// </summary>
    /// <typeparam name="T">type of the parameter</typeparam>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(parameter => executeMethod((T)parameter), canExecuteMethod == null ? (Func<object, bool>)null : parameter => canExecuteMethod((T)parameter))
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
        }

        /// <summary>
        /// Runs the command with the parameter.
        /// </summary>
        public void Execute(T parameter)
        {
            base.Execute(parameter);
        }

        /// <summary>
        /// Tells whether the command can run with the parameter.
        /// </summary>
        public bool CanExecute(T parameter)
        {
            return base.CanExecute(parameter);
        }
    }
}
