/*
 * Moves keyboard focus to the attached control whenever the bindable Condition is true, both when
 * the behavior is attached and on later changes. The static property callback routes to an
 * instance method that waits until a control is attached, and SetFocus ignores false, so focus is
 * never taken away.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.Kali.Common.Util;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class FocusElementOnConditionBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty ConditionProperty =
            DependencyProperty.Register("Condition", typeof (bool), typeof (FocusElementOnConditionBehavior),
                                        new PropertyMetadata(false, OnConditionChanged));

        public bool Condition
        {
            get { return (bool) GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }

        private static void OnConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FocusElementOnConditionBehavior)d).OnConditionChanged(e);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice focuses once;
        /// it must go false and back to true to refocus.
        /// </summary>
        private void OnConditionChanged(DependencyPropertyChangedEventArgs e)
        {
            var element = AssociatedObject;
            var newValue = (bool) e.NewValue;

            // Before attachment there is no control, so OnAttached applies the current value
            // instead.
            if (element != null)
            {
                SetFocus(newValue);
            }
        }

        protected override void OnAttached()
        {
            SetFocus(Condition);
            base.OnAttached();
        }

        private void SetFocus(bool condition)
        {
            if (condition)
            {
                UISync.Post(() => AssociatedObject.Focus());
            }
        }
    }
}
