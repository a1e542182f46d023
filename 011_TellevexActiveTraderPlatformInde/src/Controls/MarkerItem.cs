/*
 * A WPF control that draws a small triangle whose shape and alignment follow its Orientation, and
 * turns left-button mouse drags into DragStarted, DragDelta and DragCompleted events. A press
 * captures the mouse, records the screen-space origin and raises DragStarted. Each move to a new
 * position raises DragDelta with the step since the last reported point. Mouse up, lost capture or
 * CancelDrag ends the drag and raises DragCompleted with the total offset from the origin. The
 * _translator, _origin and _previousPosition fields are set on the press and read by all later
 * handlers. Value is bound two-way to the DataContext's Value, and any change calls
 * InvalidateParentMeasure and InvalidateParentArrange.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

    #endregion

    public class MarkerItem : Control
    {
        #region Public Events

        public event DragStartedEventHandler DragStarted;
        public event DragDeltaEventHandler DragDelta;
        public event DragCompletedEventHandler DragCompleted;

        #endregion Public Events
        /// <summary>
        /// Every change to Value goes through ValueChanged and then InvalidateLayout.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(MarkerItem), new PropertyMetadata(0.0, ValueChanged));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(MarkerOrientation), typeof(MarkerItem), new PropertyMetadata(MarkerOrientation.Center, OnOrientationChanged));

        public static readonly DependencyProperty IndicatorGeometryProperty = DependencyProperty.Register("IndicatorGeometry", typeof(System.Windows.Media.Geometry), typeof(MarkerItem), new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty IndicatorAlignmentProperty = DependencyProperty.Register("IndicatorAlignment", typeof(HorizontalAlignment), typeof(MarkerItem), new PropertyMetadata((PropertyChangedCallback)null));

        // Ticker Ledge indicator
        private static readonly double[] RightAlignedTrianglePath = new[] { 0.0, 0.0, 7.0, 0.0, 7, 7 };

        /// <summary>
        /// Each path holds three x,y pairs that CreateTriangleGeometry joins into a closed
        /// triangle. This one gives (0,0), (7,0), (0,7), so the right angle sits at the top left.
        /// </summary>
        private static readonly double[] LeftAlignedTrianglePath = new[] { 0.0, 0.0, 7.0, 0.0, 0.0, 7 };

        /// <summary>
        /// This path is twice as wide, (0,0) to (14,0), with its third corner at (7,7), centered
        /// below the top edge.
        /// </summary>
        private static readonly double[] CenterAlignedTrianglePath = new[] { 0.0, 0.0, 14.0, 0.0, 7.0, 7.0 };

        // Variables for Dragging
        private Point _origin;
        /// <summary>
        /// Holds the last screen point reported. DragDelta measures from here, and DragCompleted
        /// measures from _origin to here.
        /// </summary>
        private Point _previousPosition;

        /// <summary>
        /// Guards against starting a second drag while one is in progress.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(MarkerItem), new PropertyMetadata(false));

        public MarkerItem()
        {
            DefaultStyleKey = typeof(MarkerItem);
            // The default Orientation, Center, never triggers OnOrientationChanged, so the
            // geometry is set here; otherwise IndicatorGeometry would stay null. The binding below
            // has no Source, so it binds to the DataContext's Value.
            this.SetIndicators(MarkerOrientation.Center);

            // I can't specify binding in the Xaml because it would be redundant
            SetBinding(MarkerItem.ValueProperty, new Binding()
            {
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Value"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        public bool IsDragging
        {
            get => (bool)GetValue(IsDraggingProperty);
            // The setter is private, so only the drag handlers change it.
            private set => SetValue(IsDraggingProperty, value);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Should only drag once at a time.
            if (e.Handled || IsDragging)
            {
                return;
            }

            e.Handled = true;
            // Capture keeps move and up events arriving even when the pointer leaves the control's
            // bounds.
            CaptureMouse();

            IsDragging = true;

            _translator = new MouseCoordinateTranslator(this);
            // Both points start at the press, so the first DragDelta is measured from the press
            // point.
            _origin = _previousPosition = _translator.TranslateToScreen(e);
            RaiseDragStarted();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The drag ends here only while the control is still in the visual tree, holds capture
            // and is dragging. Otherwise the event passes to base with no DragCompleted.
            if (VisualTreeHelper.GetParent(this) != null && IsMouseCaptured && IsDragging)
            {
                e.Handled = true;
                IsDragging = false;
                this.ReleaseMouseCapture();

                RaiseDragCompleted();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// If a DragStarted handler throws, handled stays false. The finally block then calls
        /// CancelDrag, which releases capture and raises DragCompleted with canceled set, before
        /// the exception propagates.
        /// </summary>
        private void RaiseDragStarted()
        {
            var handled = false;

            try
            {
                var handler = DragStarted;
                if (handler != null)
                {
                    handler(this, new DragStartedEventArgs(_origin.X, _origin.Y));
                }

                // Start drag
                handled = true;
            }
            finally
            {
                if (!handled)
                {
                    CancelDrag();
                }
            }
        }

        /// <summary>
        /// After a normal mouse up, IsDragging is already false, so this returns early. Losing
        /// capture any other way ends the drag, as canceled if the control is disabled and as
        /// completed otherwise.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // When the capture is lost while the control is disabled, the drag is canceled.
            if (!IsDragging)
            {
                return;
            }

            if (!IsEnabled)
            {
                CancelDrag();
                return;
            }

            IsDragging = false;
            this.ReleaseMouseCapture();

            this.RaiseDragCompleted();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsDragging && VisualTreeHelper.GetParent(this) != null)
            {
                var position = _translator.TranslateToScreen(e);

                // Skipping unchanged positions avoids zero-length deltas. The event is raised
                // before _previousPosition is updated because RaiseDragDelta subtracts the old
                // point. For example, previous (100,50) and new (104,48) give a delta of (4,-2).
                if (position != _previousPosition)
                {
                    RaiseDragDelta(position);
                    _previousPosition = position;
                }
            }
        }

        private void RaiseDragDelta(Point point)
        {
            var handler = DragDelta;
            if (handler != null)
            {
                handler(this, new DragDeltaEventArgs(point.X - _previousPosition.X, point.Y - _previousPosition.Y));
            }
        }

        /// <summary>
        /// Does nothing when no drag is in progress, so repeated calls raise DragCompleted only
        /// once.
        /// </summary>
        public void CancelDrag()
        {
            if (IsDragging)
            {
                IsDragging = false;
                this.ReleaseMouseCapture();
                this.RaiseDragCompleted(canceled: true);
            }
        }

        private void RaiseDragCompleted(bool canceled = false)
        {
            var handler = DragCompleted;
            if (handler != null)
            {
                // The offset is the total from the press, for example origin (100,50) and last
                // point (130,45) give (30,-5). It uses the last point seen in OnMouseMove, not the
                // position at release.
                handler(this, new DragCompletedEventArgs(_previousPosition.X - _origin.X, _previousPosition.Y - _origin.Y, canceled));
            }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldOrientation = (MarkerOrientation)e.OldValue;
            var newOrientation = (MarkerOrientation)e.NewValue;
            var tickerLedge = (MarkerItem)d;

            // Returns early when the value is unchanged, so the geometry is not rebuilt
            // needlessly.
            if (newOrientation == oldOrientation)
            {
                return;
            }

            tickerLedge.SetIndicators(newOrientation);
        }

        private void SetIndicators(MarkerOrientation newOrientation)
        {
            // The mapping is mirrored. Left orientation uses the right-aligned path and Right
            // alignment, and Right does the opposite. Any other value, Center included, falls to
            // the centered triangle.
            switch (newOrientation)
            {
                case MarkerOrientation.Left:
                    this.IndicatorGeometry = CreateTriangleGeometry(RightAlignedTrianglePath);
                    this.IndicatorAlignment = HorizontalAlignment.Right;
                    break;

                case MarkerOrientation.Right:
                    this.IndicatorGeometry = CreateTriangleGeometry(LeftAlignedTrianglePath);
                    this.IndicatorAlignment = HorizontalAlignment.Left;
                    break;

                default:
                    this.IndicatorGeometry = CreateTriangleGeometry(CenterAlignedTrianglePath);
                    this.IndicatorAlignment = HorizontalAlignment.Center;
                    break;
            }
        }

        private static Geometry CreateTriangleGeometry(IList<double> path)
        {
            var pathFigure = new PathFigure();

            // With fewer than six numbers the figure stays empty, giving an empty geometry. Any
            // numbers past the sixth are ignored.
            if (path.Count >= 6)
            {
                pathFigure.StartPoint = new Point(path[0], path[1]);
                pathFigure.Segments.Add(new LineSegment { Point = new Point(path[2], path[3]) });
                pathFigure.Segments.Add(new LineSegment { Point = new Point(path[4], path[5]) });
                pathFigure.IsClosed = true;
            }

            return new PathGeometry { Figures = { pathFigure } };
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tickerLedge = (MarkerItem)d;
            tickerLedge.InvalidateLayout();
        }

        internal void InvalidateLayout()
        {
            this.InvalidateParentMeasure();
            this.InvalidateParentArrange();
        }

        /// <summary>
        /// Gets or sets the Value of the MarkerItem This is a dependancy property.
        /// </summary>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            // Outside code can read Value but set it only from derived types or this assembly.
            // Through the two-way binding, each set is pushed back to the source.
            protected internal set => SetValue(ValueProperty, value);
        }

        public MarkerOrientation Orientation
        {
            get => (MarkerOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Geometry IndicatorGeometry
        {
            get => (Geometry)GetValue(IndicatorGeometryProperty);
            private set => SetValue(IndicatorGeometryProperty, value);
        }

        public HorizontalAlignment IndicatorAlignment
        {
            get => (HorizontalAlignment)GetValue(IndicatorAlignmentProperty);
            private set => SetValue(IndicatorAlignmentProperty, value);
        }

        private MouseCoordinateTranslator _translator;

        /// <summary>
        /// Converts mouse positions to screen coordinates for the drag math.
        /// </summary>
        private class MouseCoordinateTranslator
        {
            private readonly MarkerItem _container;

            public MouseCoordinateTranslator(MarkerItem container)
            {
                _container = container;
            }

            public Point TranslateToScreen(MouseEventArgs mouseEventArgs)
            {
                // GetPosition gives a point relative to the control, and PointToScreen maps it to
                // screen pixels. Because of this, deltas are unaffected when the control itself
                // moves in response to the drag.
                return _container.PointToScreen(mouseEventArgs.GetPosition(_container));
            }
        }
    }
}
