/*
 * Makes a Telerik RadContextMenu select the ListBoxItem it was opened on. Each Opening event asks
 * the menu for the clicked ListBoxItem and sets IsSelected on it when it is not yet selected. The
 * handler is added in OnAttached and removed in OnDetaching.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using Telerik.Windows;
    using Telerik.Windows.Controls;

    public class ListBoxContextMenuBehavior : Behavior<RadContextMenu>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Opening += this.OnRadContextMenuOpening;
        }

        private void OnRadContextMenuOpening(object sender, RadRoutedEventArgs e)
        {
            // When no ListBoxItem is found under the click, the current selection is left as it
            // is.
            ListBoxItem listBoxItemClicked = this.AssociatedObject.GetClickedElement<ListBoxItem>();

            // select the ListBoxItem if it is not already selected.
            if (listBoxItemClicked != null && !listBoxItemClicked.IsSelected)
            {
                listBoxItemClicked.IsSelected = true;
            }
        }

        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.Opening -= this.OnRadContextMenuOpening;
            }

            base.OnDetaching();
        }
    }
}
