/*
 * Handles the Return key inside a numeric up-down editor in a menu. It pushes the typed value to
 * the editor's binding source and then collapses the menu's first item. If the editor has a
 * validation error, or no parent menu is found, it puts focus back on the editor and leaves the
 * menu open.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class CloseMenuCommand : BaseCommand
    {
        private IOptionChainViewModel _viewModel;

        public CloseMenuCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is KeyEventArgs;
        }

        public override void Execute(object parameter)
        {
            KeyEventArgs eventArgs = parameter as KeyEventArgs;

            // Every key other than Return is ignored.
            if(eventArgs == null || eventArgs.Key != Key.Return)
                 return;

            PickerTextBox input = eventArgs.OriginalSource as PickerTextBox;

            if (input == null)
                return;

            RadNumericUpDown inputBox = input.ParentOfType<RadNumericUpDown>();

            if (inputBox == null)
                return;

            // The source is updated before the error flag is read, so validation of the value just
            // typed decides whether the menu closes.
            BindingExpression expression = inputBox.GetBindingExpression(RadNumericUpDown.ValueProperty);
            expression.UpdateSource();

            RadMenu parentMenu = inputBox.ParentOfType<RadMenu>();

            if (parentMenu == null || (bool)inputBox.GetValue(Validation.HasErrorProperty))
            {
                inputBox.Focus();
                return;
            }

            // The container at index 0 is taken as the root item, and an automation peer collapses
            // it.
            RadMenuItem root = parentMenu.ItemContainerGenerator.ContainerFromIndex(0) as RadMenuItem;

            RadMenuItemAutomationPeer peer = new RadMenuItemAutomationPeer(root);
            peer.Collapse();
        }
    }
}
