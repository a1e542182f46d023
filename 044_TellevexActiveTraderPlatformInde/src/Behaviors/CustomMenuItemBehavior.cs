using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// Closes the ATDatePicker drop-downs inside a RadMenuItem so a calendar popup does not stay
    /// open after its menu item hides or the user clicks elsewhere in it.
    /// </summary>
    public class CustomMenuItemBehavior : Behavior<RadMenuItem>
    {
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Preview runs in the tunnelling phase, so the pickers are checked before the menu
            // item or a child handles the click.
            AssociatedObject.PreviewMouseLeftButtonDown += OnMenuItemPreviewMouseLeftButtonDown;
            AssociatedObject.IsVisibleChanged += OnVisiblityChanged;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            // Both handlers are removed here to match OnAttached, so the behavior no longer holds
            // the item's events.
            AssociatedObject.PreviewMouseLeftButtonDown -= OnMenuItemPreviewMouseLeftButtonDown;
            AssociatedObject.IsVisibleChanged -= OnVisiblityChanged;
            base.OnDetaching();
        }

        private void OnVisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the hide transition matters; becoming visible leaves the pickers as they are.
            if (!AssociatedObject.IsVisible)
            {
                var datePickers = AssociatedObject.GetChildObjects<ATDatePicker>();
                foreach (var datePicker in datePickers)
                {
                    datePicker.IsDropDownOpen = false;
                }
            }
        }

        private void OnMenuItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (var datePicker in AssociatedObject.GetChildObjects<ATDatePicker>())
            {
                // The picker under the pointer is left alone, so a click that opens or uses its
                // own calendar is not undone.
                if (!datePicker.IsMouseOver)
                {
                    datePicker.IsDropDownOpen = false;
                }
            }
        }
    }
}
