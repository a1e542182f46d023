/*
 * Command that is available only when handed keyboard event arguments: CanExecute returns true for
 * any KeyEventArgs and false for null or any other parameter type.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using System.Windows.Input;
using System.Timers;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class NumericUpDownEnterKeyCommand : BaseCommand
    {  
        public override bool CanExecute(object parameter)
        {
            KeyEventArgs args = parameter as KeyEventArgs;
            return (args != null);
        }

        public override void Execute(object parameter)
        {
        }
    }
}
