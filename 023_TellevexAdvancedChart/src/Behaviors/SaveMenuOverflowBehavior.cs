/*
 * Switches a grid between its named NormalMenu and OverflowMenu on load and on every size change.
 * NormalMenu's width is recorded once, on load. The normal menu stays shown while the grid is at
 * least OptimalSize wide, or while the space beside TabPanel is more than 10 units wider than the
 * menu. Named parts are looked up only on load, so earlier size changes do nothing, and if any
 * part is missing the visibilities are never changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class SaveMenuOverflowBehavior : Behavior<Grid>
    {
        /// <summary>
        /// These parts are resolved by name in OnLoaded and stay null until then.
        /// </summary>
        Panel TabPanel;
        FrameworkElement NormalMenu;
        FrameworkElement OverflowMenu;
        private double _normalMenuWidth;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.SizeChanged += OnSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= OnSizeChanged;
            AssociatedObject.Loaded -= OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            TabPanel = AssociatedObject.FindName("TabPanel") as Panel;
            NormalMenu = AssociatedObject.FindName("NormalMenu") as FrameworkElement;
            OverflowMenu = AssociatedObject.FindName("OverflowMenu") as FrameworkElement;

            // The width is read only here, before any switch; once NormalMenu is collapsed, its
            // ActualWidth would read 0.
            if (NormalMenu != null)
                _normalMenuWidth = NormalMenu.ActualWidth;

            // Applies the rule straight away; the handler ignores both arguments, so nulls are
            // accepted.
            OnSizeChanged(null, null);
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TabPanel != null && NormalMenu != null && OverflowMenu != null)
            {
                // The default of NaN turns this width shortcut off, leaving only the space check
                // below.
                if (!double.IsNaN(OptimalSize) && AssociatedObject.ActualWidth >= OptimalSize)
                {
                    NormalMenu.Visibility = Visibility.Visible;
                    OverflowMenu.Visibility = Visibility.Collapsed;
                }
                else if (HasSpaceForNormalMenu())
                {
                    NormalMenu.Visibility = Visibility.Visible;
                    OverflowMenu.Visibility = Visibility.Collapsed;
                }
                else
                {
                    NormalMenu.Visibility = Visibility.Collapsed;
                    OverflowMenu.Visibility = Visibility.Visible;
                }
            }
        }

        private bool HasSpaceForNormalMenu()
        {
            // For example, a 600-wide grid with a 400-wide TabPanel leaves 200, which keeps a
            // 180-wide menu (200 > 190) but overflows a 195-wide one (200 > 205 is false).
            return (AssociatedObject.ActualWidth - TabPanel.ActualWidth) > _normalMenuWidth + 10;
        }

        public double OptimalSize
        {
            get { return (double)GetValue(OptimalSizeProperty); }
            set { SetValue(OptimalSizeProperty, value); }
        }

        /// <summary>
        /// With the default of NaN there is no fixed width at which the normal menu is always
        /// shown.
        /// </summary>
        private static readonly DependencyProperty OptimalSizeProperty = DependencyProperty.Register("OptimalSize", typeof(double), typeof(SaveMenuOverflowBehavior), new PropertyMetadata(double.NaN));

    }
}
