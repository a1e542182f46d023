/*
 * A non-tab-stop control that moves keyboard focus to its TargetElement whenever its SetFocus
 * property is set to true. It then resets SetFocus to false, so the next true assignment is again
 * a change and fires the callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class FocusHelper : Control
    {
        public static readonly DependencyProperty TargetElementProperty = DependencyProperty.Register("TargetElement",
            typeof (Control), typeof (FocusHelper), null);

        public static readonly DependencyProperty SetFocusProperty = DependencyProperty.Register("SetFocus",
            typeof (bool), typeof (FocusHelper),
            new PropertyMetadata(false, FocusChanged));

        public FocusHelper()
        {
            // The helper only relays focus to another control, so Tab navigation skips it.
            IsTabStop = false;
        }

        public Control TargetElement
        {
            get { return (Control) GetValue(TargetElementProperty); }
            set { SetValue(TargetElementProperty, value); }
        }

        public bool SetFocus
        {
            get { return (bool) GetValue(SetFocusProperty); }
            set { SetValue(SetFocusProperty, value); }
        }

        private static void FocusChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var target = d.GetValue(TargetElementProperty) as Control;
            // With no target, SetFocus stays true. A later true assignment is then no change and
            // does not refocus until the flag goes back to false.
            if (target == null) return;
            if (e.NewValue == null || (bool) e.NewValue == false) return;

            target.Focus();
            // This reset re-enters FocusChanged with a false NewValue, which exits at the check
            // above.
            d.SetValue(SetFocusProperty, false);
        }
    }
}
