/*
 * Composite command that runs its registered commands in the order AddCommand added them and can
 * execute only when every one of them can; with no commands, CanExecute is true and Execute does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public abstract class MacroCommand : BaseCommand
    {
        private List<ICommand> _commands;

        public MacroCommand()
        { 
            _commands = new List<ICommand>();
        }

        protected void AddCommand(ICommand command)
        {
            _commands.Add(command);
        }

        public override bool CanExecute(object parameter)
        {
            return _commands.All(cmd => cmd.CanExecute(parameter));
        }

        public override void Execute(object parameter)
        {
            foreach (ICommand cmd in _commands)
            {
                cmd.Execute(parameter);
            }
        }
    }
}
