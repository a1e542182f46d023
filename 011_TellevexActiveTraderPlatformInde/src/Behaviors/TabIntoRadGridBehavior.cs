/*
 * Starts editing in a Telerik RadGridView when Tab without Shift is pressed on the attached
 * control. Tabbing from a form field into the grid then puts the grid's current cell into edit
 * mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class TabIntoRadGridBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty RadGridElementProperty = DependencyProperty.Register("RadGridElement", typeof(Control), typeof(TabIntoRadGridBehavior), new FrameworkPropertyMetadata(null));

        public Control RadGridElement
        {
            get { return (Control)GetValue(RadGridElementProperty); }
            set { SetValue(RadGridElementProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += TabPressed;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewKeyDown -= TabPressed;
        }

        private void TabPressed(object sender, KeyEventArgs e)
        {
            // The key is not marked handled, so normal Tab focus movement still happens alongside
            // BeginEdit. Only Shift alone is excluded, so Ctrl+Tab also triggers it.
            if (e.Key == Key.Tab
                && Keyboard.Modifiers != ModifierKeys.Shift
                && RadGridElement != null
                && RadGridElement is RadGridView)
            {
                ExecuteEditCommand();
            }
        }

        /// <summary>
        /// TabPressed calls this only after confirming that RadGridElement is a RadGridView.
        /// </summary>
        public void ExecuteEditCommand()
        {
            var radGrid = RadGridElement as RadGridView;
            radGrid.BeginEdit();
        }
    }
}
