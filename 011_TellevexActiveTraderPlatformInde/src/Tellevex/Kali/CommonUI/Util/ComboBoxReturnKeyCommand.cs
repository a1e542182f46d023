/*
 * Attached property that lets markup give an element an ICommand to run when Return is pressed.
 * The change callback subscribes to KeyDown when a command is first set and unsubscribes when it
 * is cleared. On Return, the handler passes the combo box's current text to CanExecute and then
 * Execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tellevex.Kali.CommonUI.Util
{
    public class ComboBoxReturnKeyCommand
    {
        public static DependencyProperty ReturnKeyCommandProperty = DependencyProperty.RegisterAttached("ReturnKey", typeof(ICommand), typeof(ComboBoxReturnKeyCommand), new PropertyMetadata(default(ICommand), ReturnKeyChanged));

        public static void SetReturnKey(DependencyObject target, ICommand value)
        {
            target.SetValue(ReturnKeyCommandProperty, value);
        }

        public static ICommand GetReturnKey(DependencyObject target)
        {
            return (ICommand)target.GetValue(ReturnKeyCommandProperty);
        }

        static void ReturnKeyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                // Replacing one command with another leaves the single subscription in place,
                // because the handler reads the current property value on each key press.
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.KeyDown += new KeyEventHandler(element_KeyDown);
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.KeyDown -= new KeyEventHandler(element_KeyDown);
                }
            }
        }

        private static void element_KeyDown(object sender, System.EventArgs eventArgs)
        {
            var keyArgs = eventArgs as KeyEventArgs;
            if (keyArgs.Key == Key.Return)
            {
                var comboBox = (ComboBox)sender;
                var cmd = (ICommand)comboBox.GetValue(ReturnKeyCommandProperty);
                if (cmd.CanExecute(comboBox.Text))
                {
                    cmd.Execute(comboBox.Text);
                }
            }
        }
    }
}
