/*
 * Abstract ICommand base: subclasses supply CanExecute and Execute, while CanExecuteChanged is
 * routed to CommandManager.RequerySuggested, so WPF asks CanExecute again whenever the command
 * manager suggests it, without subclasses raising the event.
 */
using System;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public abstract class BaseCommand : ICommand
    {
        public BaseCommand()
        {
        }

        #region ICommand Members
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion


    }
}
