/*
 * Stops the attached element from showing its context menu by marking right-button-up handled
 * during the preview phase. It can also block the Copy, Cut and Paste commands, so their keyboard
 * shortcuts do nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class SuppressContextMenuBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty DisableKeyboardTextCommandsProperty = DependencyProperty.Register("DisableKeyboardTextCommands", typeof(bool), typeof(SuppressContextMenuBehavior), null);

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewMouseRightButtonUp += OnPreviewMouseRightButtonUp;

            // Read once at attach time. The CanExecute handler is registered only if the flag is
            // already true at that point.
            if (DisableKeyboardTextCommands)
            {
                CommandManager.AddPreviewCanExecuteHandler(AssociatedObject, PreviewKeyboardShortcutHandler);
            }
        }

        private void PreviewKeyboardShortcutHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // Checked again here, so turning the flag off after attaching lets the commands
            // through.
            if (DisableKeyboardTextCommands)
            {
                if (e.Command == ApplicationCommands.Paste
                    || e.Command == ApplicationCommands.Copy
                    || e.Command == ApplicationCommands.Cut)
                {
                    // Marking the query handled with CanExecute false stops it from reaching the
                    // element's own handlers, so the command is reported as unavailable.
                    e.CanExecute = false;
                    e.Handled = true;
                }
            }
        }

        private void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public bool DisableKeyboardTextCommands
        {
            get { return (bool)GetValue(DisableKeyboardTextCommandsProperty); }
            set { SetValue(DisableKeyboardTextCommandsProperty, value); }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseRightButtonUp -= OnPreviewMouseRightButtonUp;

            // Removal happens regardless of the flag. Removing a handler that was never added has
            // no effect.
            CommandManager.RemovePreviewCanExecuteHandler(AssociatedObject, PreviewKeyboardShortcutHandler);
        }
    }
}
