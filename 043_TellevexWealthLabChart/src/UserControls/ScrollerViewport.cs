/*
 * A range selector drawn on a canvas with a left handle, a right handle and a viewport rectangle
 * between them. Pressing a part captures the mouse and sets one of three hold flags. OnMouseMove
 * moves the handles, or both handles together, and keeps them within Minimum and Maximum.
 * Releasing the button clears every flag and raises SelectedRangeChanged with the handles' canvas
 * positions. Positions are read from Canvas.Left of the handles, so the template must be applied
 * before SelectedStart or SelectedEnd is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tellevex.WealthLab.Chart.UserControls
{
    [TemplatePart(Name = RootCanvasName, Type = typeof(Canvas))]
    [TemplatePart(Name = LeftHandleName, Type = typeof(Rectangle))]
    [TemplatePart(Name = RightHandleName, Type = typeof(Rectangle))]
    [TemplatePart(Name = ViewPortName, Type = typeof(Rectangle))]
    public class ScrollerViewport : Control
    {
        private const string RootCanvasName = "RootCanvas";
        private const string LeftHandleName = "LeftHandle";
        private const string RightHandleName = "RightHandle";
        private const string ViewPortName = "ViewPort";

        /// <summary>
        /// Set by the mouse-down handler of the matching part; all three are cleared together on
        /// left button up.
        /// </summary>
        private bool _rightHandleHeld;
        private bool _leftHandleHeld;
        private bool _viewPortHeld;

        /// <summary>
        /// Nullable so that Maximum and Minimum can fall back to defaults the first time they are
        /// read.
        /// </summary>
        private double? _maximum;
        private double? _minimum;

        private Rectangle LeftHandle { get; set; }
        private Rectangle RightHandle { get; set; }
        private Rectangle ViewPort { get; set; }
        private Canvas RootCanvas { get; set; }

        /// <summary>
        /// The X position from the previous mouse move, used as the base for measuring viewport
        /// drags.
        /// </summary>
        private double MouseLastPosition { get; set; }
        /// <summary>
        /// The smallest gap, in canvas units, that handle drags keep between the two handles; it is
        /// set to 6 in the constructor.
        /// </summary>
        private double MinimumWidth { get; set; }
        public Brush Stroke 
        { 
            get { return (Brush)GetValue(StrokeProperty); } 
            set { SetValue(StrokeProperty, value); } 
        }

        public Brush HandleFill 
        { 
            get { return (Brush)GetValue(HandleFillProperty); } 
            set { SetValue(HandleFillProperty, value); } 
        }

        public Brush ViewportFill 
        { 
            get { return (Brush)GetValue(ViewportFillProperty); } 
            set { SetValue(ViewportFillProperty, value); } 
        }

        public double Maximum
        {
            // On its first read, Maximum caches the ActualWidth at that moment; a width of 400
            // then stays 400 after later resizes unless Maximum is set.
            get 
            {  
                if (_maximum == null) 
                    _maximum = ActualWidth;

                return _maximum.Value;
            }

            set
            {
                _maximum = value;
            }
        }

        public double Minimum
        {
            get 
            {
                if (_minimum == null)
                    _minimum = 0;

                return _minimum.Value;
            }

            set
            {
                _minimum = value;
            }
        }

        /// <summary>
        /// The setter silently ignores values outside Minimum..SelectedEnd and, unlike a handle
        /// drag, does not enforce MinimumWidth.
        /// </summary>
        public double SelectedStart
        {
            get { return Canvas.GetLeft(LeftHandle); }
            set
            {
                if (Minimum <= value && value <= SelectedEnd)
                {
                    Canvas.SetLeft(LeftHandle, value);
                    UpdateViewPort(value, Canvas.GetLeft(RightHandle));
                }
            }
        }

        /// <summary>
        /// The setter silently ignores values outside SelectedStart..Maximum.
        /// </summary>
        public double SelectedEnd
        {
            get { return Canvas.GetLeft(RightHandle); }
            set
            {
                if (SelectedStart <= value && value <= Maximum)
                {
                    Canvas.SetLeft(RightHandle, value);
                    UpdateViewPort(Canvas.GetLeft(LeftHandle), value);
                }
            }
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ScrollerViewport), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty HandleFillProperty =
            DependencyProperty.Register("HandleFill", typeof(Brush), typeof(ScrollerViewport), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        
        public static readonly DependencyProperty ViewportFillProperty =
            DependencyProperty.Register("ViewportFill", typeof(Brush), typeof(ScrollerViewport), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));


        /// <summary>
        /// Raised on every left button up over the control, even when nothing was dragged.
        /// </summary>
        public event EventHandler<RangeChangedEventArgs<double>> SelectedRangeChanged;

        protected void OnRangeChangedEventArgs(RangeChangedEventArgs<double> e)
        {
            var handler = SelectedRangeChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Applying the template on Loaded means the handles exist before the first size change
        /// reads their positions.
        /// </summary>
        public ScrollerViewport()
        {
            DefaultStyleKey = typeof(ScrollerViewport);
            Loaded += ScrollerViewport_Loaded;
            SizeChanged += OnSizeChanged;

            MinimumWidth = 6;
        }

        private void ScrollerViewport_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            if (RightHandle != null)
            {
                RightHandle.MouseLeftButtonDown -= RightHandle_MouseLeftButtonDown;
            }

            if (LeftHandle != null)
            {
                LeftHandle.MouseLeftButtonDown -= LeftHandle_MouseLeftButtonDown;
            }

            if (ViewPort != null)
            {
                ViewPort.MouseLeftButtonDown -= ViewPort_MouseLeftButtonDown;
            }

            base.OnApplyTemplate();

            RootCanvas = GetTemplateChild(RootCanvasName) as Canvas ?? new Canvas();
            LeftHandle = GetTemplateChild(LeftHandleName) as Rectangle ?? new Rectangle();
            RightHandle = GetTemplateChild(RightHandleName) as Rectangle ?? new Rectangle();
            ViewPort = GetTemplateChild(ViewPortName) as Rectangle ?? new Rectangle();
            
            RightHandle.MouseLeftButtonDown += RightHandle_MouseLeftButtonDown;
            LeftHandle.MouseLeftButtonDown += LeftHandle_MouseLeftButtonDown;
            ViewPort.MouseLeftButtonDown += ViewPort_MouseLeftButtonDown;
        }

        /// <summary>
        /// After a resize, the current handles are clamped again into Minimum..Maximum.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateViewportPosition(SelectedStart, SelectedEnd);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var mousePos = e.GetPosition(RootCanvas);

            // The right handle follows the mouse only for X strictly above left + MinimumWidth and
            // no further than Maximum: with the left handle at 100, it moves only for X in (106,
            // Maximum].
            if (_rightHandleHeld)
            {
                var leftHandlePosition = Canvas.GetLeft(LeftHandle);

                if (leftHandlePosition + MinimumWidth < mousePos.X && mousePos.X <= Maximum)
                {
                    Canvas.SetLeft(RightHandle, mousePos.X);
                    UpdateViewPort(leftHandlePosition, mousePos.X);
                }
            }

            if (_leftHandleHeld)
            {
                var rightHandlePosition = Canvas.GetLeft(RightHandle);

                // The left handle mirrors this: it moves for X from Minimum up to, but not
                // including, right - MinimumWidth.
                if (Minimum <= mousePos.X && mousePos.X < rightHandlePosition - MinimumWidth)
                {
                    Canvas.SetLeft(LeftHandle, mousePos.X);
                    UpdateViewPort(mousePos.X, rightHandlePosition);
                }
            }

            // Both handles shift by the distance moved since the last event; the whole move is
            // rejected if either end would leave the range, so the width never changes. With
            // handles at 100 and 200, moving from X = 50 to X = 58 gives 108 and 208 when 208 <=
            // Maximum.
            if (_viewPortHeld)
            {
                var k = mousePos.X - MouseLastPosition;
                var l = Canvas.GetLeft(LeftHandle) + k;
                var r = Canvas.GetLeft(RightHandle) + k;

                if (r <= Maximum && l >= Minimum)
                {
                    UpdateViewportPosition(l, r);
                }
            }

            // Updated on every move, held or not, so the next delta always starts from the latest
            // pointer position.
            MouseLastPosition = mousePos.X;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Releases the capture taken on mouse down, ends any drag and restores the arrow
            // cursor changed by a viewport drag.
            ReleaseMouseCapture();
            _rightHandleHeld = false;
            _leftHandleHeld = false;
            _viewPortHeld = false;
            Cursor = Cursors.Arrow;
            OnRangeChangedEventArgs(new RangeChangedEventArgs<double>(SelectedStart, SelectedEnd));
        }

        private void ViewPort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps OnMouseMove receiving events after the pointer leaves the control
            // during a drag.
            CaptureMouse();
            _viewPortHeld = true;
            Cursor = Cursors.SizeWE;
        }

        private void LeftHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse();
            _leftHandleHeld = true;
        }

        private void RightHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse();
            _rightHandleHeld = true;
        }
        
        /// <summary>
        /// Sizes and positions only the viewport rectangle; the callers are responsible for placing
        /// the handles.
        /// </summary>
        private void UpdateViewPort(double left, double right)
        {
            ViewPort.Width = right - left;
            Canvas.SetLeft(ViewPort, left);
        }

        /// <summary>
        /// Clamps a requested span into Minimum..Maximum. It throws when left is greater than right
        /// and does nothing when both ends lie beyond the same bound. With Minimum 0 and Maximum
        /// 400, (-20, 150) becomes (0, 150), and (410, 450) is ignored.
        /// </summary>
        public void UpdateViewportPosition(double left, double right)
        {
            if (left.CompareTo(right) > 0)
                throw new ArgumentException("The left should be greater than the right.");

            if ((left > Maximum && right > Maximum) || (left < Minimum && right < Minimum))
                return;

            var newLeft = Math.Max(left, Minimum);
            var newRight = Math.Min(right, Maximum);

            Canvas.SetLeft(LeftHandle, newLeft);
            Canvas.SetLeft(RightHandle, newRight);

            UpdateViewPort(newLeft, newRight);
        }
    }
}
