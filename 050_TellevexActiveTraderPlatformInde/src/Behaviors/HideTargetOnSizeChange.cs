/*
 * Collapses a target element while the attached element is narrower than ToggleWidth, and shows it
 * otherwise. Loaded and SizeChanged share one handler, so the check runs on first layout and on
 * every resize, and both subscriptions are removed on detach.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class HideTargetOnSizeChange : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof (UIElement), typeof (HideTargetOnSizeChange), null);

        public UIElement Target
        {
            get { return (UIElement) GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Not a dependency property, so it cannot be bound; left at its default of 0, the target
        /// always stays visible.
        /// </summary>
        public double ToggleWidth { get; set; }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += UpdateTargetVisibility;
            AssociatedObject.SizeChanged += UpdateTargetVisibility;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= UpdateTargetVisibility;
            AssociatedObject.Loaded -= UpdateTargetVisibility;
            base.OnDetaching();
        }

        private void UpdateTargetVisibility(object sender, RoutedEventArgs e)
        {
            if (!double.IsNaN(ToggleWidth) && Target != null)
            {
                // The comparison is strict: with ToggleWidth 300, an ActualWidth of 250 collapses
                // the target and 300 shows it.
                Target.Visibility = AssociatedObject.ActualWidth < ToggleWidth
                                        ? Visibility.Collapsed
                                        : Visibility.Visible;
            }
        }
    }

}
