/*
 * Builds a macro from two commands so that a text box raising a routed event is focused and then
 * has all its text selected. The focus command is registered before the select-all command. Both
 * commands ignore events whose original source is not a TextBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class TextBoxFocusAndSelectAllCommand : MacroCommand
    {
        public TextBoxFocusAndSelectAllCommand()
        {
            AddCommand(new TextBoxFocusCommand());
            AddCommand(new TextBoxSelectAllCommand());            
        }
    }

    public class TextBoxFocusCommand : BaseCommand
    {
        public override bool CanExecute(object parameter)
        {
            RoutedEventArgs args = parameter as RoutedEventArgs;
            return (args != null);
        }

        public override void Execute(object parameter)
        {
            RoutedEventArgs args = parameter as RoutedEventArgs;
            // OriginalSource is used rather than Source, so the text box that first raised the
            // event is targeted even when a containing element is the handler's source.
            TextBox originalSource = args.OriginalSource as TextBox;
            if (originalSource != null)
            {
                originalSource.Focus();
            }
        }
    }

    public class TextBoxSelectAllCommand : BaseCommand
    {
        public override bool CanExecute(object parameter)
        {
            RoutedEventArgs args = parameter as RoutedEventArgs;
            return (args != null);
        }

        public override void Execute(object parameter)
        {
            RoutedEventArgs args = parameter as RoutedEventArgs;
            // The same OriginalSource check applies here; events from any other element select
            // nothing.
            TextBox originalSource = args.OriginalSource as TextBox;
            if (originalSource != null)
            {
                originalSource.SelectAll();
            }
        }
    }

}
