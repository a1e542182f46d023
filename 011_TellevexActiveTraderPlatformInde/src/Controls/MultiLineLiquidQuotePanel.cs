/*
 * Lays out visible children either as a vertical stack or, when IsMultiLine is true, as a
 * horizontal row, with optional fixed widths and padding that depends on the column count.
 * MeasureOverride decides on each pass whether movement should be animated, stores the constraint
 * and visible-child count it will compare against next time, and measures the children.
 * ArrangeOverride then hands off to the vertical or the horizontal arranger. With animation on,
 * each child is placed a quarter of the way from its last position, kept in the CurrentPosition
 * attached property, toward its target, and a 50 ms dispatcher timer keeps invalidating arrange so
 * later passes close the gap. Loaded, Unloaded and IsVisibleChanged control whether the timer's
 * tick handler is attached and whether the timer runs.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Threading;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The Multi-Line Liquid Quote Panel
    /// </summary>
    public class MultiLineLiquidQuotePanel : Panel
    {
        /// <summary>
        /// Time of the previous arrange pass, shared by both arrangers; it starts at MinValue, so
        /// the first elapsed time is very large.
        /// </summary>
        private DateTime _lastArrange = DateTime.MinValue;
        /// <summary>
        /// The one delegate that calls InvalidateArrange, kept in a field so the same instance can
        /// be removed from and re-added to the timer's Tick event.
        /// </summary>
        private readonly EventHandler _invalidateArrangeHandler;
        /// <summary>
        /// Vertical Padding
        /// </summary>
        public double VerticalPadding { get; set; }
        /// <summary>
        /// Horizontal Padding
        /// </summary>
        public double HorizontalPadding { get; set; }
        /// <summary>
        /// CurrentPosition Property
        /// </summary>
        public static DependencyProperty CurrentPositionProperty = DependencyProperty.RegisterAttached("CurrentPosition", typeof(Point), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(default(Point)));
        /// <summary>
        /// IsMultiLineProperty
        /// </summary>
        public static DependencyProperty IsMultiLineProperty = DependencyProperty.Register("IsMultiLine", typeof(bool), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(false));
        /// <summary>
        /// NumberOfColumnsProperty
        /// </summary>
        public static DependencyProperty NumberOfColumnsProperty = DependencyProperty.RegisterAttached("NumberOfColumns", typeof(int), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(0, OnNumberOfColumnsChanged));
        /// <summary>
        /// SingleLineFixedWidth Property
        /// </summary>
        public static DependencyProperty SingleLineFixedWidthProperty = DependencyProperty.Register("SingleLineFixedWidth", typeof(double), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(0d));
        /// <summary>
        /// MultiLineFixedWidth Property
        /// </summary>
        public static DependencyProperty MultiLineFixedWidthProperty = DependencyProperty.Register("MultiLineFixedWidth", typeof(double), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(0d));
        /// <summary>
        /// ResizeBasedOnColumnChangeProperty
        /// </summary>
        public static DependencyProperty ResizeBasedOnColumnChangeProperty = DependencyProperty.Register("ResizeBasedOnColumnChange", typeof(bool), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(false));
        /// <summary>
        /// ItemsSourceInitialized Property
        /// </summary>
        public static DependencyProperty ItemsSourceInitializedProperty = DependencyProperty.Register("ItemsSourceInitialized", typeof(bool), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(false));
        /// <summary>
        /// SingleColumnPadding Property
        /// </summary>
        public static DependencyProperty SingleColumnPaddingProperty = DependencyProperty.Register("SingleColumnPadding", typeof(double), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(0d));
        /// <summary>
        /// MultiColumnPadding Property
        /// </summary>
        public static DependencyProperty MultiColumnPaddingProperty = DependencyProperty.Register("MultiColumnPadding", typeof(double), typeof(MultiLineLiquidQuotePanel), new PropertyMetadata(0d));
        /// <summary>
        /// Ticks every 50 ms at Render priority, and each tick forces another arrange so animated
        /// children keep easing toward their targets. It is created in the constructor, so it
        /// exists before any layout pass.
        /// </summary>
        private DispatcherTimer _animationTimer;

        /// <summary>
        /// Set by every MeasureOverride and read by both arrangers and by the visibility handler;
        /// true means children snap straight to their targets.
        /// </summary>
        private bool _disableAnimation;
        /// <summary>
        /// Cleared by the first Loaded event; until then every measure turns animation off.
        /// </summary>
        private bool _isInitialLoad = true;
        /// <summary>
        /// IsMultiLine Property
        /// </summary>
        public bool IsMultiLine
        {
            // False stacks visible children top to bottom; true lays them out left to right.
            get => (bool)GetValue(IsMultiLineProperty);
            set => SetValue(IsMultiLineProperty, value);
        }

        /// <summary>
        /// NumberOfColumns Property
        /// </summary>
        public int NumberOfColumns
        {
            get => (int)GetValue(NumberOfColumnsProperty);
            // Changing this runs OnNumberOfColumnsChanged, which may set ResizeBasedOnColumnChange
            // and always invalidates measure. Zero selects SingleColumnPadding; any other value
            // selects MultiColumnPadding.
            set => SetValue(NumberOfColumnsProperty, (value));
        }

        /// <summary>
        /// SingleLineFixedWidth Property
        /// </summary>
        public double SingleLineFixedWidth
        {
            get => (double)GetValue(SingleLineFixedWidthProperty);
            set => SetValue(SingleLineFixedWidthProperty, (value));
        }


        /// <summary>
        /// ItemsSourceInitialized Property
        /// </summary>
        public bool ItemsSourceInitialized
        {
            // While this is true, every measure pass turns animation off regardless of the other
            // checks.
            get => (bool)GetValue(ItemsSourceInitializedProperty);
            set => SetValue(ItemsSourceInitializedProperty, (value));
        }

        /// <summary>
        /// MultiLineFixedWidth Property
        /// </summary>
        public double MultiLineFixedWidth
        {
            get => (double)GetValue(MultiLineFixedWidthProperty);
            set => SetValue(MultiLineFixedWidthProperty, (value));
        }

        /// <summary>
        /// ResizeBasedOnColumnChange Property
        /// </summary>
        public bool ResizeBasedOnColumnChange
        {
            get => (bool)GetValue(ResizeBasedOnColumnChangeProperty);
            set => SetValue(ResizeBasedOnColumnChangeProperty, (value));
        }

        /// <summary>
        /// SingleColumnPadding Property
        /// </summary>
        public double SingleColumnPadding
        {
            get => (double)GetValue(SingleColumnPaddingProperty);
            set => SetValue(SingleColumnPaddingProperty, (value));
        }

        /// <summary>
        /// MultiColumnPadding Property
        /// </summary>
        public double MultiColumnPadding
        {
            get => (double)GetValue(MultiColumnPaddingProperty);
            set => SetValue(MultiColumnPaddingProperty, (value));
        }

        /// <summary>
        /// Decides whether the change counts as a drop in columns. For example, 3 to 2, 2 to 1 and
        /// 0 to 1 give true, while 1 to 0, 2 to 3 and 0 to 2 give false.
        /// </summary>
        private static void OnNumberOfColumnsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var sender = dependencyObject as MultiLineLiquidQuotePanel;
            var oldValue = 0;
            var newValue = 0;
            var columnChange = false;
            // Both values go through ToString and TryParse, so a missing or unparsable value is
            // treated as 0.
            if (e.OldValue != null)
                int.TryParse(e.OldValue.ToString(), out oldValue);
            if (e.NewValue != null)
                int.TryParse(e.NewValue.ToString(), out newValue);

            if (oldValue >= 2 && newValue <= oldValue - 1)
                columnChange = true;
            else if (oldValue == 0 && newValue == 1)
                columnChange = true;

            sender.ForceMeasureOnNumberColumnsChanged(columnChange);
        }

        /// <summary>
        /// This only ever raises ResizeBasedOnColumnChange to true and never resets it. Measure is
        /// invalidated either way, so the new column count changes the padding chosen in the next
        /// layout pass.
        /// </summary>
        internal void ForceMeasureOnNumberColumnsChanged(bool columnChange)
        {
            if (columnChange)
                ResizeBasedOnColumnChange = columnChange;
            InvalidateMeasure();
        }

        /// <summary>
        /// Constraint from the last measure that had children. A 0 by 0 pair marks a container that
        /// was just shown or never measured, and it turns animation off.
        /// </summary>
        private double _previousHeight;
        private double _previousWidth;
        /// <summary>
        /// Number of visible children at the last measure without fixed widths; any count other
        /// than 0 or 3 turns animation off in the next measure.
        /// </summary>
        private int _previousVisibleChildrenCount;

        /// <summary>
        /// MeasureOverride.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // If we know the contents are not changing, don't animate the initial render.   Skip only
            // when our constraints change enough
            if (ItemsSourceInitialized)
            {
                _disableAnimation = true;
            }

            // Before the panel has loaded, don't animate
            else if (_isInitialLoad)
            {
                _disableAnimation = true;
            }

            // When the liquid quote cell is not visible and become visble,
            // it triggers layout process for size (0, 0) then (500, 20) in most cases: 278, 20; 212, 20.
            // In this case, the multi-line is over laid on the single-line.
            // To avoid such 'overlaid' problem, disable the animation when the container became visible
            else if (_previousWidth == 0 && _previousHeight == 0)
            {
                _disableAnimation = true;
            }

            // When our constraints change, don't animate either
            else if (!double.IsInfinity(_previousWidth)
                && !double.IsInfinity(_previousHeight)
                && _previousWidth > 0
                && _previousHeight > 0

                && (Math.Abs(availableSize.Width - _previousWidth) >= 1e-05
                || Math.Abs(availableSize.Height - _previousHeight) >= 1e-05))
            {
                // Example: a previous constraint of 278 by 20 followed by 212 by 20 differs by 66
                // in width, so this branch runs. Infinite or zero previous sizes skip this test.
                _disableAnimation = true;
            }

            // no animation for a limit update
            else if (_previousVisibleChildrenCount > 0
                    // quantity in 5-line activetrader depth display (dd-7187)
                    && _previousVisibleChildrenCount != 3)
            {
                // Reached only when the constraint has not changed; with exactly 3 visible
                // children last time, the else branch below may enable animation.
                _disableAnimation = true;
            }

            else
            {
                // When everything the same enough, don't disable animation
                _disableAnimation = false;
                // Animation is enabled only when every check above fails. The timer starts here
                // only if the panel is visible; otherwise the visibility handler starts it later.
                if (IsVisible)
                    _animationTimer.Start();
            }

            // An empty panel keeps its previous constraint and child count and asks for no space.
            if (Children.Count > 0)
            {
                List<FrameworkElement> visibleChildren;
                // The count is refreshed only when neither fixed width is set, so with fixed
                // widths the value from an earlier pass stays.
                if (SingleLineFixedWidth == 0 && MultiLineFixedWidth == 0)
                {
                    visibleChildren = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).ToList();
                    _previousVisibleChildrenCount = visibleChildren.Count;
                }

                // Stored before the children are measured so the next pass can compare against
                // this constraint.
                _previousHeight = availableSize.Height;
                _previousWidth = availableSize.Width;

                var containerSize = new Size();

                if (SingleLineFixedWidth > 0 || MultiLineFixedWidth > 0)
                {
                    // When not multi-line, MultiLineFixedWidth is used; in multi-line mode,
                    // SingleLineFixedWidth is used. The chosen value applies even when it is zero
                    // and only the other width is set.
                    if (!IsMultiLine)
                        containerSize = new Size(MultiLineFixedWidth, availableSize.Height);
                    else
                        containerSize = new Size(SingleLineFixedWidth, availableSize.Height);
                }
                else
                {
                    containerSize = availableSize;
                }

                // Every FrameworkElement child is measured against the same size, collapsed ones
                // included, so DesiredSize is current before the sums below.
                Children.OfType<FrameworkElement>().ToList().ForEach(x => x.Measure(containerSize));

                var width = 0d;
                var height = 0d;
                // Max over an empty sequence throws, so it falls back to zero when every child is
                // collapsed while Children is non-empty; the padding count would still go to minus one.
                if (IsMultiLine)
                {
                    // Example: visible widths 50, 60 and 70 with HorizontalPadding 4 give 180 + 2
                    // × 4 = 188 wide, and the height is that of the tallest child.
                    width = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Sum(x => x.DesiredSize.Width) + ((Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Count() - 1) * HorizontalPadding);
                    height = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Select(x => x.DesiredSize.Height).DefaultIfEmpty(0d).Max();
                }
                else
                {
                    // This mirrors the row case, with the width taken from the widest visible
                    // child. Example: heights 20, 20 and 20 with VerticalPadding 4 give 60 + 8 =
                    // 68.
                    width = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Select(x => x.DesiredSize.Width).DefaultIfEmpty(0d).Max();
                    height = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Sum(x => x.DesiredSize.Height);
                    height += ((Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).Count() - 1) * VerticalPadding);
                }

                // Padding is added both above and below. Example: a stacked height of 68 with
                // SingleColumnPadding 3 and no columns becomes 74.
                if (NumberOfColumns == 0)
                {
                    height += SingleColumnPadding * 2;
                }
                else
                {
                    height += MultiColumnPadding * 2;
                }

                // The reported width follows the same fixed-width choice as the measure constraint
                // above, so arrange receives that width.
                if (SingleLineFixedWidth > 0 || MultiLineFixedWidth > 0)
                {
                    if (!IsMultiLine)
                        return new Size(MultiLineFixedWidth, height);
                    return new Size(SingleLineFixedWidth, height);
                }
                else
                {
                    // With a finite width the panel claims all of it; only under an infinite width
                    // does it report the content width.
                    if (!double.IsInfinity(availableSize.Width))
                    {
                        return new Size(availableSize.Width, height);
                    }
                    return new Size(width, height);
                }
            }
            else
            {
                var desiredSize = new Size(0, 0);
                return desiredSize;
            }
        }

        /// <summary>
        /// ArrangeOverride.
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var arrangeSize = new Size();

            // This is a stackpanel, we know that we can just stack next to eachother
            if (Children.Count > 0)
            {

                // Same width choice as in MeasureOverride, so arrange uses the width the panel was
                // measured with; the height always comes from finalSize.
                if (SingleLineFixedWidth > 0 || MultiLineFixedWidth > 0)
                {
                    if (!IsMultiLine)
                        arrangeSize = new Size(MultiLineFixedWidth, finalSize.Height);
                    else
                        arrangeSize = new Size(SingleLineFixedWidth, finalSize.Height);
                }
                else
                {
                    arrangeSize = finalSize;
                }

                // When not multi-line the children are stacked vertically; in multi-line mode they
                // form a row.
                if (!IsMultiLine)
                    return ArrangeChildrenVertically(arrangeSize);

                return ArrangeChildrenHorizontally(arrangeSize);
            }
            // With no children, the panel takes the whole final size.
            arrangeSize = finalSize;
            return arrangeSize;
        }

        private Size ArrangeChildrenVertically(Size arrangeSize)
        {
            // Seconds since the last arrange in either orientation, floored at zero if the clock
            // moves backward; the stamp is reset so the next pass counts from now.
            var elapsedTime = Math.Max(0d, (DateTime.Now - _lastArrange).TotalSeconds);
            _lastArrange = DateTime.Now;

            // Here xPosition is the vertical offset and yPosition the horizontal one, as the Point
            // built below shows. The stack starts one column padding down from the top.
            var xPosition = 0d;
            var yPosition = 0d;
            var actualWidth = 0d;
            if (NumberOfColumns == 0)
            {
                xPosition = SingleColumnPadding;
            }
            else
            {
                xPosition = MultiColumnPadding;
            }

            var visibleChildren = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).ToList();
            for (var i = 0; i < visibleChildren.Count; i++)
            {
                var child = visibleChildren[i];
                // A positive left margin sets the horizontal offset for this child and for every
                // later one until another positive margin replaces it; margins are not added up.
                if (!double.IsNaN(child.Margin.Left))
                {
                    if (child.Margin.Left > 0)
                        yPosition = child.Margin.Left;
                }
                var desiredPosition = new Point(yPosition, xPosition);
                var desiredSize = child.DesiredSize;

                // The last top-left given to this child, defaulting to (0, 0), so the first
                // animated pass moves the child in from the panel's origin.
                var currentPosition = (Point)child.GetValue(CurrentPositionProperty);
                var currentSize = child.DesiredSize;
                var arrangeRect = new Rect();
                var newPosition = new Point();

                // With animation on, the child moves a quarter of the way from its stored
                // position; otherwise it lands directly at its target.
                if (!_disableAnimation)
                    arrangeRect = ArrangeChild(elapsedTime, desiredPosition, desiredSize, currentPosition, currentSize);
                else
                    arrangeRect = new Rect(desiredPosition, child.DesiredSize);

                newPosition = arrangeRect.TopLeft;

                // Stored so the next animated pass continues from where this one left the child.
                child.SetValue(CurrentPositionProperty, newPosition);

                child.Arrange(arrangeRect);
                if (child.Visibility == Visibility.Visible)
                {
                    // Example: column padding 2, heights 20 and 20 and VerticalPadding 4 place the
                    // first child at 2 and the second at 26; the last child then adds the bottom
                    // padding, giving 48.
                    xPosition += child.DesiredSize.Height;
                    if (i < visibleChildren.Count - 1)
                    {
                        xPosition += VerticalPadding;
                        actualWidth = xPosition;
                    }
                    else
                    {
                        if (NumberOfColumns == 0)
                        {
                            actualWidth = xPosition + SingleColumnPadding;
                        }
                        else
                        {
                            actualWidth = xPosition + MultiColumnPadding;
                        }
                    }
                }
            }
            // Returns the stacked height measured from the top, both paddings included, or 0 when
            // no child is visible.
            return new Size(arrangeSize.Width, actualWidth);
        }

        private Size ArrangeChildrenHorizontally(Size arrangeSize)
        {
            // Shares _lastArrange with the vertical arranger, so switching orientation keeps a
            // single clock.
            var elapsedTime = Math.Max(0d, (DateTime.Now - _lastArrange).TotalSeconds);
            _lastArrange = DateTime.Now;

            // In the row, yPosition is the horizontal offset and xPosition the vertical one; the
            // top edge starts at the column padding.
            var yPosition = 0d;
            var xPosition = 0d;
            var width = 0d;
            if (NumberOfColumns == 0)
            {
                xPosition = SingleColumnPadding;
            }
            else
            {
                xPosition = MultiColumnPadding;
            }

            var visibleChildren = Children.OfType<FrameworkElement>().Where(x => x.Visibility == Visibility.Visible).ToList();
            for (var i = 0; i < visibleChildren.Count; i++)
            {
                var child = visibleChildren[i];
                if (child.Visibility == Visibility.Visible)
                {
                    // Only the first child's positive left margin is applied, and it shifts the
                    // whole row right by that amount.
                    if (i == 0)
                    {
                        if (!double.IsNaN(child.Margin.Left))
                        {
                            if (child.Margin.Left > 0)
                                yPosition += child.Margin.Left;
                        }
                    }
                    var childSize = child.DesiredSize;
                    // A centered child gets a top of (arrangeSize.Height - child height) / 2, e.g.
                    // (30 - 20) / 2 = 5. That value carries over to later children that are not
                    // centered.
                    if (child.VerticalAlignment == VerticalAlignment.Center)
                    {
                        xPosition = (arrangeSize.Height - childSize.Height) / 2;
                    }
                    var desiredPosition = new Point(yPosition, xPosition);
                    var currentPosition = (Point)child.GetValue(CurrentPositionProperty);
                    var currentSize = child.DesiredSize;
                    var arrangeRect = new Rect();
                    var newPosition = new Point();

                    if (!_disableAnimation)
                        arrangeRect = ArrangeChild(elapsedTime, desiredPosition, childSize, currentPosition, currentSize);
                    else
                        arrangeRect = new Rect(desiredPosition, child.DesiredSize);

                    newPosition = arrangeRect.TopLeft;
                    child.SetValue(CurrentPositionProperty, newPosition);
                    child.Arrange(arrangeRect);

                    if (i < visibleChildren.Count - 1)
                    {
                        // The next child starts after this child's width, rounded to a whole
                        // pixel, plus the padding. For example, a width of 50.4 with padding 4
                        // puts the next child at 54.
                        yPosition += Math.Round(child.DesiredSize.Width, 0) + HorizontalPadding;
                        width += child.DesiredSize.Width + HorizontalPadding;
                    }
                    else
                    {
                        width += child.DesiredSize.Width;
                    }
                }
            }

            // The row reports the full arrange size whether or not a fixed width is set.
            if (SingleLineFixedWidth > 0 || MultiLineFixedWidth > 0)
                return arrangeSize;
            return new Size(arrangeSize.Width, arrangeSize.Height);
        }

        /// <param name="elapsedTime"></param>
        /// <param name="desiredPosition"></param>
        /// <param name="desiredSize"></param>
        /// <param name="currentPosition"></param>
        /// <param name="currentSize"></param>
        /// <returns></returns>
        private Rect ArrangeChild(double elapsedTime, Point desiredPosition, Size desiredSize, Point currentPosition, Size currentSize)
        {
            // Each coordinate closes 25% of the gap between the current and the desired value.
            // Example: a current X of 0 and a desired X of 100 give 25, and the following ticks
            // give 43.75 and then about 57.8, so the child approaches the target step by step.
            var xDifference = (desiredPosition.X - currentPosition.X) * .25;
            var yDifference = (desiredPosition.Y - currentPosition.Y) * .25;
            // Width and height follow the same quarter-step rule between the two sizes passed in.
            var widthDifference = (desiredSize.Width - currentSize.Width) * .25;
            var heightDifference = (desiredSize.Height - currentSize.Height) * .25;
            var rect = new Rect(currentPosition.X + xDifference, currentPosition.Y + yDifference,
                                currentSize.Width + widthDifference, currentSize.Height + heightDifference);

            return rect;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _isInitialLoad = false;
            // Loaded can fire again after the panel is re-added to the visual tree, so the handler
            // is removed before it is added, keeping exactly one subscription on Tick.
            this._animationTimer.Tick -= this._invalidateArrangeHandler;
            this._animationTimer.Tick += this._invalidateArrangeHandler;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the tick handler so ticks no longer invalidate this panel; the timer itself
            // is not stopped here, and Loaded reattaches the handler.
            this._animationTimer.Tick -= this._invalidateArrangeHandler;
        }

        private void InitializeAnimationTimer()
        {
            // Bound to the panel's own Dispatcher at Render priority, so ticks run on the UI
            // thread alongside rendering work.
            this._animationTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
            // An interval of 0.05 seconds gives up to twenty arrange passes per second while the
            // timer runs.
            this._animationTimer.Interval = TimeSpan.FromSeconds(.05);
            // Subscribed here already, so the remove-then-add in OnLoaded leaves one handler
            // rather than two.
            this._animationTimer.Tick += this._invalidateArrangeHandler;
            // The timer starts when the panel becomes visible with animation enabled, or when a
            // measure enables animation while visible; it stops on hiding or when animation is
            // disabled at a visibility change.
            this.IsVisibleChanged += (s, e) =>
            {
                if (!this._disableAnimation)
                {
                    if ((bool)e.NewValue)
                        this._animationTimer.Start();
                    else
                        this._animationTimer.Stop();
                }
                else
                    this._animationTimer.Stop();
            };
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MultiLineLiquidQuotePanel()
        {
            // Assigned before InitializeAnimationTimer because that method subscribes this
            // delegate to Tick, and subscribing it before assignment would add nothing.
            this._invalidateArrangeHandler = (s, e) =>
            {
                this.InvalidateArrange();
            };
            // Loaded clears the initial-load flag that keeps animation off and hooks up the tick
            // handler; Unloaded unhooks it.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            InitializeAnimationTimer();
        }
    }
}
