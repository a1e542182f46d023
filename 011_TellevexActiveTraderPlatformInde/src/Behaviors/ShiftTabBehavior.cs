/*
 * Sends Shift+Tab from the attached control to a chosen element instead of the default previous
 * focus stop. The handler runs on PreviewKeyDown, so it acts before the control's own key
 * handling. It marks the key handled, so normal tab navigation does not also move focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ShiftTabBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty PreviousElementProperty = DependencyProperty.Register("PreviousElement", typeof(Control), typeof(ShiftTabBehavior), new PropertyMetadata(null));

        public Control PreviousElement
        {
            get { return (Control)GetValue(PreviousElementProperty); }
            set { SetValue(PreviousElementProperty, value); }
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifier match is exact, so Ctrl+Shift+Tab is not intercepted. With no
            // PreviousElement set, default navigation proceeds.
            if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift && PreviousElement != null)
            {
                PreviousElement.Focus();
                e.Handled = true;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        }
    }
}
