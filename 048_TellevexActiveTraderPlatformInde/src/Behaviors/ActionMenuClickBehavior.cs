/*
 * Attaches to a RadContextMenu and, each time the menu raises Opening, asks the SymbolTicker bound
 * through TemplatedParentControl to set its context menu. While no ticker is bound, nothing
 * happens. The Opening handler is subscribed in OnAttached and removed in OnDetaching, so after
 * detach the menu no longer reaches the ticker through this behavior.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ActionMenuClickBehavior : Behavior<RadContextMenu>
    {
        /// <summary>
        /// Registered with no change callback, so binding a different ticker has no immediate
        /// effect; the new ticker is only used at the next Opening.
        /// </summary>
        public static readonly DependencyProperty TemplatedParentControlProperty
            = DependencyProperty.Register("TemplatedParentControl", typeof(SymbolTicker), typeof(ActionMenuClickBehavior),
                                            new PropertyMetadata((PropertyChangedCallback)null));
        
        public SymbolTicker TemplatedParentControl
        {
            get { return (SymbolTicker) GetValue(TemplatedParentControlProperty); }
            set { SetValue(TemplatedParentControlProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Opening += AssociatedObject_Opening;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.Opening -= AssociatedObject_Opening;
            }
        }

        private void AssociatedObject_Opening(object sender, RadRoutedEventArgs e)
        {
            // Runs on every opening, not just the first, so the ticker is asked again each time
            // the menu is shown.
            if (TemplatedParentControl != null) TemplatedParentControl.SetContextMenu();  
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            if(TemplatedParentControl != null) TemplatedParentControl.SetContextMenu();
        }
    }
}
