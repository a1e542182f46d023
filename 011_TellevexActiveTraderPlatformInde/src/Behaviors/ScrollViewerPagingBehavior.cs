/*
 * Raises a bound command when the attached scroll viewer reaches the bottom of its content, so a
 * view model can load the next page, and scrolls the viewer back to the top on request. There are
 * two triggers. One is a scroll that lands on the maximum vertical offset. The other is the viewer
 * growing taller while nothing is scrollable, which covers a first page too short to fill the
 * viewer, where no scroll can happen. ScrollToTop works as a one-shot flag that clears itself
 * after use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ScrollViewerPagingBehavior : Behavior<ScrollViewer>
    {
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ScrollViewerPagingBehavior), null);

        /// <summary>
        /// Passed unchanged to Command.Execute by ExecuteCommand.
        /// </summary>
        public static DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ScrollViewerPagingBehavior), null);

        public static DependencyProperty ScrollToTopProperty = DependencyProperty.Register(
            "ScrollToTop", 
            typeof(bool), 
            typeof(ScrollViewerPagingBehavior), 
            new PropertyMetadata(false, ScrollToTopPropertyChangedCallback));

        /// <summary>
        /// Height from the previous Loaded or SizeChanged. It stays zero until Loaded runs, which
        /// keeps SizeChanged from raising the command before there is a height to compare against.
        /// </summary>
        private double _originalHeight;
        /// <summary>
        /// Offset from the previous ScrollChanged, so a scroll event that leaves the viewer at the
        /// bottom without moving does not raise the command a second time.
        /// </summary>
        private double _lastVerticalOffset;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.SizeChanged += OnAssociatedObjectSizeChanged;
            AssociatedObject.ScrollChanged += OnAssociatedObjectScrollChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.SizeChanged -= OnAssociatedObjectSizeChanged;
            AssociatedObject.ScrollChanged -= OnAssociatedObjectScrollChanged;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            _originalHeight = AssociatedObject.ActualHeight;
        }

        private void OnAssociatedObjectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: the viewer grows from 300 to 400 while ScrollableHeight is 0, so the
            // content still fits and the next page is requested.
            if (_originalHeight != 0 && AssociatedObject.ActualHeight > _originalHeight && AssociatedObject.ScrollableHeight == 0)
            {
                ExecuteCommand();
            }

            _originalHeight = AssociatedObject.ActualHeight;
        }

        private void OnAssociatedObjectScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The bottom is reached when the offset equals ScrollableHeight.
            if (AssociatedObject.ScrollableHeight == e.VerticalOffset &&
                e.VerticalOffset != _lastVerticalOffset)
            {
                ExecuteCommand();
            }

            _lastVerticalOffset = e.VerticalOffset;
        }
        
        public ICommand Command
        {
            get { return GetValue(CommandProperty) as ICommand; }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool ScrollToTop
        {
            get { return (bool)GetValue(ScrollToTopProperty); }
            set { SetValue(ScrollToTopProperty, value); }
        }

        protected virtual void ExecuteCommand()
        {
            if (Command != null)
            {
                Command.Execute(CommandParameter);
            }
        }

        public static void ScrollToTopPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var behavior = d as ScrollViewerPagingBehavior;
                if (behavior.AssociatedObject != null
                    && behavior.AssociatedObject != null)
                {
                    behavior.AssociatedObject.ScrollToTop();
                }

                // Resetting to false lets a binding set true again later and re-run this callback,
                // which only fires when the value changes.
                behavior.SetValue(ScrollToTopProperty, false);
            }
        }
    }
}
