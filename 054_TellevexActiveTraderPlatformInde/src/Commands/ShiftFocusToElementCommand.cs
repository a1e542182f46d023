/*
 * Moves keyboard focus to the Control passed as the parameter, but only when Shift is the sole
 * modifier held down; with Ctrl+Shift, or with no modifier, nothing happens.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ShiftFocusToElementCommand : BaseCommand
    {
        public override bool CanExecute(object parameter)
        {
            Control targetControl = parameter as Control;
            return (targetControl != null);
        }

        public override void Execute(object parameter)
        {
            Control targetControl = parameter as Control;
            if(Keyboard.Modifiers == ModifierKeys.Shift)
                targetControl.Focus();
        }
    }
}
