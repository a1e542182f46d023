/*
 * Sets KeyboardNavigation.TabNavigation on the attached control from the behavior's own
 * TabNavigation property and keeps the two in step. OnAttached applies the current value, the
 * change callback applies later changes, and OnDetaching clears the attached property.
 * ApplyTabNavigation ignores changes made before the behavior is attached, and OnAttached then
 * picks them up.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    public class NavigationBehavior : Behavior<Control>
    {
        private static readonly DependencyProperty TabNavigationProperty;

        static NavigationBehavior()
        {
            // Registered in the static constructor with Local as the default, so an attached
            // control gets Local tab navigation unless another mode is set.
            TabNavigationProperty = DependencyProperty.Register("TabNavigation", typeof(KeyboardNavigationMode), typeof(NavigationBehavior), new PropertyMetadata(KeyboardNavigationMode.Local, OnTabNavigationChanged));
        }

        public KeyboardNavigationMode TabNavigation
        {
            get { return (KeyboardNavigationMode)this.GetValue(TabNavigationProperty); }
            set { this.SetValue(TabNavigationProperty, value); }
        }

        /// <summary>
        /// The callback receives the behavior as dependencyObject, so the cast is to
        /// NavigationBehavior, not to the control.
        /// </summary>
        private static void OnTabNavigationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var navigationMode = (KeyboardNavigationMode)args.NewValue;
            ((NavigationBehavior)dependencyObject).ApplyTabNavigation(navigationMode);
        }

        protected override void OnAttached()
        {
            this.ApplyTabNavigation(this.TabNavigation);
            base.OnAttached();
        }

        private void ApplyTabNavigation(KeyboardNavigationMode navigationMode)
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SetValue(KeyboardNavigation.TabNavigationProperty, navigationMode);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                // ClearValue removes the local value, so the control falls back to its style or
                // default navigation mode rather than to any local value it had before attaching.
                this.AssociatedObject.ClearValue(KeyboardNavigation.TabNavigationProperty);
            }

            base.OnDetaching();
        }
    }
}
