/*
 * Lets the user drag the edges and corners of a tool window to resize it, either docked inside the
 * layout host's container grid or floating in its own window. On load the behavior finds the
 * parent tool window and the layout host's grid, and detaches itself if either is missing. While
 * the pointer hovers, it works out which edge or corner is underneath, sets the matching cursor
 * and arms the press handler only over a resize zone. A press starts a captured drag whose moves
 * resize through either the docked or the floating path. Release pins the origin, snaps position
 * and size to a 3-unit grid and raises the window's change event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Interactivity;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Util;

using Tellevex.Kali.CommonUI.Services;
using Point = System.Windows.Point;
using MidpointRounding = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions.MidpointRounding;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ResizeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Grid step, in units, for snapping the floating drag offset and, on release, the final
        /// position and size; e.g. 104 / 3 = 34.67, rounded to 35, gives 105.
        /// </summary>
        private const double WindowPixelSnap = 3;

        #region Resize modes

        /// <summary>
        /// The value is cast to int and passed to the floating window's ResizeWindow, so member
        /// order (None = 0 through RightBottom = 8) is part of that call and must not be
        /// rearranged.
        /// </summary>
        private enum ResizeParts
        {
            None,
            Left,
            Right,
            Top,
            LeftTop,
            RightTop,
            Bottom,
            LeftBottom,
            RightBottom,
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Lower height limit; a smaller result is clamped up to it (default 50).
        /// </summary>
        [Description("Set the minimum resize height")]
        [Category("Size")]
        public double MinHeight
        {
            get { return (double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }

        /// <summary>
        /// Upper height limit; 0, the default, means none. A drag past a nonzero limit keeps the
        /// previous height and top instead of clamping.
        /// </summary>
        [Category("Size")]
        [Description("Set the maximum resize height")]
        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        /// <summary>
        /// Lower width limit; a smaller result is clamped up to it (default 50).
        /// </summary>
        [Category("Size")]
        [Description("Set the minimum resize width")]
        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        /// <summary>
        /// Upper width limit; 0, the default, means none. A drag past a nonzero limit keeps the
        /// previous width and left instead of clamping.
        /// </summary>
        [Description("Set the maximum resize width")]
        [Category("Size")]
        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        /// <summary>
        /// Depth of the band along each edge that counts as a resize zone (default 7);
        /// GetResizePart also limits each band to its half of the tool.
        /// </summary>
        [Category("Appearance")]
        [Description("Set the space from border for start resize mode")]
        public double DragSpace
        {
            get { return (double)GetValue(DragSpaceProperty); }
            set { SetValue(DragSpaceProperty, value); }
        }

        /// <summary>
        /// When false (the default), left and right zones are never found, and corners are not
        /// found either.
        /// </summary>
        [Description("Sets the horizontal resizing capability of the window.")]
        [Category("Resize")]
        public bool CanResizeHorizontally
        {
            get { return (bool)GetValue(CanResizeHorizontallyProperty); }
            set { SetValue(CanResizeHorizontallyProperty, value); }
        }

        /// <summary>
        /// When false (the default), top and bottom zones are never found, and corners are not
        /// found either.
        /// </summary>
        [Category("Resize")]
        [Description("Sets the vertical resizing capability of the window.")]
        public bool CanResizeVertically
        {
            get { return (bool)GetValue(CanResizeVerticallyProperty); }
            set { SetValue(CanResizeVerticallyProperty, value); }
        }

        /// <summary>
        /// Corners are offered only when both directions are enabled.
        /// </summary>
        public bool CanResizeDiagonally
        {
            get { return CanResizeHorizontally && CanResizeVertically; }
        }

        /// <summary>
        /// Set from a press in a resize zone until release; while set, mouse moves resize instead
        /// of updating the cursor.
        /// </summary>
        private bool _isResizing;
        /// <summary>
        /// Snapped pointer offset from the last floating resize step, compared to skip repeated
        /// moves; (-1,-1) means no step yet and is restored on release.
        /// </summary>
        private Point _lastWindowOffset = new Point(-1, -1);
        private ATWindow _associatedWindow;
        /// <summary>
        /// The layout host's container grid; docked drags read pointer coordinates relative to it.
        /// </summary>
        private Panel _containerPanel;
        /// <summary>
        /// Edge or corner chosen at press time; it stays fixed for the whole drag even if the
        /// pointer leaves that zone.
        /// </summary>
        private ResizeParts _resizePart;
        /// <summary>
        /// Width of the container grid's first column, read at each press and subtracted from
        /// container X during docked drags.
        /// </summary>
        private double _sideBarOffset;

        /// <summary>
        /// Filled by MEF in the constructor and read on load to find the current layout host.
        /// </summary>
        [Import]
        public ILayoutService LayoutService;

        #endregion

        #region Constructor

        public ResizeBehavior()
        {
            // Composes imports such as LayoutService from the shared container at construction,
            // before the Loaded handler dereferences it.
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
        }

        #endregion

        #region Overriden methods

        protected override void OnAttached()
        {
            base.OnAttached();

            _resizePart = ResizeParts.None;

            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removes every handler this behavior may have added; removing a handler that was
            // never added leaves the event unchanged.
            AssociatedObject.MouseMove -= OnAssociatedObjectMouseMove;
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.MouseLeftButtonDown -= OnAssociatedObjectMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnAssociatedObjectMouseLeftButtonUp;
        }

        #endregion

        #region Control events

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // MouseMove is hooked before the checks below, so on the failure path Detach removes
            // it again through OnDetaching.
            AssociatedObject.MouseMove += OnAssociatedObjectMouseMove;
            _associatedWindow = AssociatedObject.FindParent<ATWindow>();

            if (_associatedWindow != null && LayoutService.CurrentLayout.Layout != null && (LayoutService.CurrentLayout.Layout is ToolWindowHost))
            {
                _containerPanel = (LayoutService.CurrentLayout.Layout as ToolWindowHost).ContainerGrid;
            }
            else
            {
                // With no tool window or no ToolWindowHost layout there is nothing to resize
                // against, so the behavior removes itself.
                Detach();
            }
        }

        private void OnAssociatedObjectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The release handler lives for one drag only and removes itself on release.
            AssociatedObject.MouseLeftButtonUp += OnAssociatedObjectMouseLeftButtonUp;

            if (_containerPanel is Grid)
            {
                // Read at every press so a changed first-column width is taken into account.
                _sideBarOffset = (_containerPanel as Grid).ColumnDefinitions[0].ActualWidth;
            }

            _isResizing = true;
            Point windowOffset = e.GetPosition(_associatedWindow);
            // Recomputing the part also re-arms this press handler, because GetResizePart
            // unsubscribes it first and adds it back for any part other than None.
            _resizePart = GetResizePart(windowOffset);

            // Capture keeps moves and the release coming to this element even when the pointer
            // leaves it during the drag.
            AssociatedObject.CaptureMouse();
        }

        private void OnAssociatedObjectMouseMove(object sender, MouseEventArgs e)
        {
            if (_isResizing)
            {
                Point windowOffset = e.GetPosition(_associatedWindow);
                Point containerOffset = e.GetPosition(_containerPanel);

                // Floating windows are resized through the floating window in screen coordinates,
                // and the docked path below is skipped.
                if (_associatedWindow.Location == ToolPlacement.Floating)
                {
                    // Skips a move whose offset equals the stored snapped offset. The stored value
                    // is rounded to a multiple of 3; e.g. X 10 gives 10 / 3 = 3.33, rounded to 3,
                    // stored as 9.
                    if (_lastWindowOffset != windowOffset)
                    {
                        _associatedWindow.FloatingWindow.ResizeWindow((int)_resizePart);
                        ResizeFloatingWindow(windowOffset);
                        double x = (windowOffset.X / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
                        double y = (windowOffset.Y / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
                        _lastWindowOffset = new Point(x, y);
                    }
                    // Marks the move handled so it does not travel further as a routed event.
                    e.Handled = true;
                    return;
                }
                // Shifts container X by the first column's width, the coordinate space
                // ResizeWindow compares with Position.
                containerOffset.X = containerOffset.X - this._sideBarOffset;
                ResizeWindow(windowOffset, containerOffset);

                return;
            }

            #region Cursor setting

            // When not dragging, only the cursor is updated; this call also arms or disarms the
            // press handler.
            Point offset = e.GetPosition(_associatedWindow);
            ResizeParts resizePart = GetResizePart(offset);

            // Windows placed at the top or bottom show only the vertical cursor; their side and
            // corner zones show the arrow.
            if (_associatedWindow.Location == ToolPlacement.Top || _associatedWindow.Location == ToolPlacement.Bottom)
            {
                if (resizePart != ResizeParts.Top && resizePart != ResizeParts.Bottom)
                    resizePart = ResizeParts.None;
            }

            SetCursor(resizePart);

            #endregion
        }

        private void OnAssociatedObjectMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears drag state and restores the sentinel, so the next floating drag does not
            // compare against this one.
            _isResizing = false;
            _resizePart = ResizeParts.None;
            _lastWindowOffset = new Point(-1, -1);

            AssociatedObject.ReleaseMouseCapture();
            AssociatedObject.MouseLeftButtonUp -= OnAssociatedObjectMouseLeftButtonUp;

            // The origin is pinned first and then snapped to the grid, before listeners are
            // notified.
            CheckResizePosition();
            RoundPositionAndSize();
            _associatedWindow.RaiseSizeOrPositionChangedEvent();
        }

        #endregion

        #region Private methods

        private ResizeParts GetResizePart(Point windowOffset)
        {
            // Drops the press handler on every call and adds it back only for a real zone, so a
            // press outside any zone starts no drag.
            AssociatedObject.MouseLeftButtonDown -= OnAssociatedObjectMouseLeftButtonDown;

            Size toolSize = _associatedWindow.ToolSize;
            // Half sizes keep opposite zones apart on small tools. With width 10 and DragSpace 7,
            // right needs X > 5 and X > 3, and left needs X < 5 and X < 7, so each side gets its
            // half and the two do not overlap.
            Point toolHalfSize = new Point(toolSize.Width / 2, toolSize.Height / 2);

            ResizeParts resizePart = ResizeParts.None;

            // Corners are tested before edges, so a point in both bands resolves to the corner
            // when diagonal resizing is allowed. Otherwise it falls through to the horizontal
            // edge, then to the vertical one.
            if (windowOffset.X > toolHalfSize.X && windowOffset.X > toolSize.Width - DragSpace && windowOffset.Y < toolHalfSize.Y
                && windowOffset.Y < DragSpace && CanResizeDiagonally)
            {
                resizePart = ResizeParts.RightTop;
            }
            else if (windowOffset.X > toolHalfSize.X && windowOffset.X > toolSize.Width - DragSpace && windowOffset.Y > toolHalfSize.Y
                && windowOffset.Y > toolSize.Height - DragSpace && CanResizeDiagonally)
            {
                resizePart = ResizeParts.RightBottom;
            }
            else if (windowOffset.X < toolHalfSize.X && windowOffset.X < DragSpace && windowOffset.Y < toolHalfSize.Y
                && windowOffset.Y < DragSpace && CanResizeDiagonally)
            {
                resizePart = ResizeParts.LeftTop;
            }
            else if (windowOffset.X < toolHalfSize.X && windowOffset.X < DragSpace && windowOffset.Y > toolHalfSize.Y
                && windowOffset.Y > toolSize.Height - DragSpace && CanResizeDiagonally)
            {
                resizePart = ResizeParts.LeftBottom;
            }
            else if (windowOffset.X > toolHalfSize.X && windowOffset.X > toolSize.Width - DragSpace && CanResizeHorizontally)
            {
                resizePart = ResizeParts.Right;
            }
            else if (windowOffset.X < toolHalfSize.X && windowOffset.X < DragSpace && CanResizeHorizontally)
            {
                resizePart = ResizeParts.Left;
            }
            else if (windowOffset.Y < toolHalfSize.Y && windowOffset.Y < DragSpace && CanResizeVertically)
            {
                resizePart = ResizeParts.Top;
            }
            else if (windowOffset.Y > toolHalfSize.Y && windowOffset.Y > toolSize.Height - DragSpace && CanResizeVertically)
            {
                resizePart = ResizeParts.Bottom;
            }

            if (resizePart != ResizeParts.None)
            {
                AssociatedObject.MouseLeftButtonDown += OnAssociatedObjectMouseLeftButtonDown;
            }

            return resizePart;
        }

        /// <summary>
        /// Opposite corners share a cursor: right-top and left-bottom use SizeNESW, and left-top
        /// and right-bottom use SizeNWSE.
        /// </summary>
        private void SetCursor(ResizeParts resizePart)
        {
            switch (resizePart)
            {
                case ResizeParts.None:
                    AssociatedObject.Cursor = Cursors.Arrow;
                    break;
                case ResizeParts.Top:
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    break;
                case ResizeParts.Bottom:
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    break;
                case ResizeParts.RightTop:
                    AssociatedObject.Cursor = Cursors.SizeNESW;
                    break;
                case ResizeParts.LeftTop:
                    AssociatedObject.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeParts.Left:
                    AssociatedObject.Cursor = Cursors.SizeWE;
                    break;
                case ResizeParts.LeftBottom:
                    AssociatedObject.Cursor = Cursors.SizeNESW;
                    break;
                case ResizeParts.RightBottom:
                    AssociatedObject.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeParts.Right:
                    AssociatedObject.Cursor = Cursors.SizeWE;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Right and bottom edges take the pointer offset inside the window as the new size. Left
        /// and top edges move the origin to the pointer in container coordinates and change the
        /// size by the same distance; e.g. left 100, width 200 and pointer X 80 give width 220 and
        /// left 80.
        /// </summary>
        private void ResizeWindow(Point windowOffset, Point canvasOffset)
        {
            double calcWidth = _associatedWindow.ToolSize.Width, calcHeight = _associatedWindow.ToolSize.Height;

            double calcLeft = _associatedWindow.Position.X;
            double calcTop = _associatedWindow.Position.Y;
            switch (_resizePart)
            {
                case ResizeParts.RightTop:
                    calcWidth = windowOffset.X;
                    calcHeight -= canvasOffset.Y - calcTop;
                    calcTop = canvasOffset.Y;
                    break;
                case ResizeParts.RightBottom:
                    calcWidth = windowOffset.X;
                    calcHeight = windowOffset.Y;
                    break;
                case ResizeParts.LeftTop:
                    calcWidth -= canvasOffset.X - calcLeft;
                    calcLeft = canvasOffset.X;
                    calcHeight -= canvasOffset.Y - calcTop;
                    calcTop = canvasOffset.Y;
                    break;
                case ResizeParts.LeftBottom:
                    calcWidth -= canvasOffset.X - calcLeft;
                    calcLeft = canvasOffset.X;
                    calcHeight = windowOffset.Y;
                    break;
                case ResizeParts.Right:
                    calcWidth = windowOffset.X;
                    break;
                case ResizeParts.Left:
                    calcWidth += calcLeft - canvasOffset.X;
                    calcLeft = canvasOffset.X;
                    break;
                case ResizeParts.Top:
                    calcHeight -= canvasOffset.Y - calcTop;
                    calcTop = canvasOffset.Y;
                    break;
                case ResizeParts.Bottom:
                    calcHeight = windowOffset.Y;
                    break;
            }

            // Below the minimum, the width is clamped and, for left-side drags, the left edge is
            // recomputed so the right edge stays put: left 100, width 60 and MinWidth 50 give left
            // 100 - (50 - 60) = 110, keeping the right edge at 160.
            if (calcWidth < MinWidth)
            {
                calcWidth = MinWidth;
                if (_resizePart == ResizeParts.Left || _resizePart == ResizeParts.LeftBottom || _resizePart == ResizeParts.LeftTop)
                {
                    calcLeft = _associatedWindow.Position.X - (calcWidth - _associatedWindow.ToolSize.Width);
                }
            }

            if (calcHeight < MinHeight)
            {
                calcHeight = MinHeight;
                if (_resizePart == ResizeParts.Top || _resizePart == ResizeParts.LeftTop || _resizePart == ResizeParts.RightTop)
                {
                    calcTop = _associatedWindow.Position.Y - (calcHeight - _associatedWindow.ToolSize.Height);
                }
            }

            // Starts from the current values, so any dimension rejected below is left unchanged.
            Size size = new Size(_associatedWindow.ToolSize.Width, _associatedWindow.ToolSize.Height);
            Point position = new Point(_associatedWindow.Position.X, _associatedWindow.Position.Y);

            // A width above a nonzero MaxWidth is dropped rather than clamped, and docked width
            // changes apply only to windows placed on the left.
            if (MaxWidth == 0 || calcWidth <= MaxWidth)
            {
                if (_associatedWindow.Location == ToolPlacement.Left)
                {
                    size.Width = calcWidth;
                    position.X = calcLeft;
                }
            }

            if (calcHeight >= MinHeight)
            {
                if (MaxHeight == 0 || calcHeight <= MaxHeight)
                {
                    size.Height = calcHeight;
                    position.Y = calcTop;
                }
            }

            _associatedWindow.ToolSize = size;
            _associatedWindow.Position = position;
        }

        /// <summary>
        /// Follows ResizeWindow for a floating window. Left and top edges compare the pointer,
        /// converted to screen coordinates, with the floating window's Left and Top. Width changes
        /// apply at any placement, and the result is written to the floating window's Left and Top.
        /// </summary>
        private void ResizeFloatingWindow(Point windowOffset)
        {
            Point offset = _associatedWindow.FloatingWindow.PointToScreen(windowOffset);
            double calcWidth = _associatedWindow.ToolSize.Width, calcHeight = _associatedWindow.ToolSize.Height;

            double calcLeft = _associatedWindow.FloatingWindow.Left;
            double calcTop = _associatedWindow.FloatingWindow.Top;
            switch (_resizePart)
            {
                case ResizeParts.RightTop:
                    calcWidth = windowOffset.X;
                    calcHeight += _associatedWindow.FloatingWindow.Top - offset.Y;
                    calcTop = offset.Y;
                    break;
                case ResizeParts.RightBottom:
                    calcWidth = windowOffset.X;
                    calcHeight = windowOffset.Y;
                    break;
                case ResizeParts.LeftTop:
                    calcWidth += _associatedWindow.FloatingWindow.Left - offset.X;
                    calcLeft = offset.X;
                    calcHeight += _associatedWindow.FloatingWindow.Top - offset.Y;
                    calcTop = offset.Y;
                    break;
                case ResizeParts.LeftBottom:
                    calcWidth += _associatedWindow.FloatingWindow.Left - offset.X;
                    calcLeft = offset.X;
                    calcHeight = windowOffset.Y;
                    break;
                case ResizeParts.Right:
                    calcWidth = windowOffset.X;
                    break;
                case ResizeParts.Left:
                    calcWidth += _associatedWindow.FloatingWindow.Left - offset.X;
                    calcLeft = offset.X;
                    break;
                case ResizeParts.Top:
                    calcHeight += _associatedWindow.FloatingWindow.Top - offset.Y;
                    calcTop = offset.Y;
                    break;
                case ResizeParts.Bottom:
                    calcHeight = windowOffset.Y;
                    break;
            }

            if (calcWidth < MinWidth)
            {
                calcWidth = MinWidth;
                if (_resizePart == ResizeParts.Left || _resizePart == ResizeParts.LeftBottom || _resizePart == ResizeParts.LeftTop)
                {
                    calcLeft = _associatedWindow.FloatingWindow.Left - (calcWidth - _associatedWindow.ToolSize.Width);
                }
            }

            if (calcHeight < MinHeight)
            {
                calcHeight = MinHeight;
                if (_resizePart == ResizeParts.Top || _resizePart == ResizeParts.LeftTop || _resizePart == ResizeParts.RightTop)
                {
                    calcTop = _associatedWindow.FloatingWindow.Top - (calcHeight - _associatedWindow.ToolSize.Height);
                }
            }

            Size size = new Size(_associatedWindow.ToolSize.Width, _associatedWindow.ToolSize.Height);
            Point position = new Point(_associatedWindow.FloatingWindow.Left, _associatedWindow.FloatingWindow.Top);

            if (MaxWidth == 0 || calcWidth <= MaxWidth)
            {
                size.Width = calcWidth;
                position.X = calcLeft;
            }

            if (calcHeight >= MinHeight)
            {
                if (MaxHeight == 0 || calcHeight <= MaxHeight)
                {
                    size.Height = calcHeight;
                    position.Y = calcTop;
                }
            }

            _associatedWindow.ToolSize = size;
            _associatedWindow.FloatingWindow.Left = position.X;
            _associatedWindow.FloatingWindow.Top = position.Y;
        }

        /// <summary>
        /// Pins Position to 0 on each axis where the tool window's margin is zero or negative.
        /// </summary>
        private void CheckResizePosition()
        {
            if (_associatedWindow.Margin.Left <= 0)
            {
                _associatedWindow.Position = new Point(0, _associatedWindow.Position.Y);
            }
            if (_associatedWindow.Margin.Top <= 0)
            {
                _associatedWindow.Position = new Point(_associatedWindow.Position.X, 0);
            }
        }

        /// <summary>
        /// Snaps position and size to multiples of WindowPixelSnap; e.g. width 100 gives 100 / 3 =
        /// 33.33, rounded to 33, which becomes 99.
        /// </summary>
        private void RoundPositionAndSize()
        {
            double x = (_associatedWindow.Position.X / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
            double y = (_associatedWindow.Position.Y / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
            _associatedWindow.Position = new Point(x, y);

            double width = (_associatedWindow.ToolSize.Width / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
            double height = (_associatedWindow.ToolSize.Height / WindowPixelSnap).Round(0, MidpointRounding.AwayFromZero) * WindowPixelSnap;
            _associatedWindow.ToolSize = new Size(width, height);
        }

        #endregion

        #region Dependency Property

        /// <summary>
        /// Minimum height and width both default to 50 when not set.
        /// </summary>
        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register("MinHeight", typeof(double), typeof(ResizeBehavior), new PropertyMetadata(50.0));

        /// <summary>
        /// A maximum of 0, the default, means no upper limit.
        /// </summary>
        public static readonly DependencyProperty MaxHeightProperty =
            DependencyProperty.Register("MaxHeight", typeof(double), typeof(ResizeBehavior), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register("MinWidth", typeof(double), typeof(ResizeBehavior), new PropertyMetadata(50.0));

        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.Register("MaxWidth", typeof(double), typeof(ResizeBehavior), new PropertyMetadata(0.0));

        public static readonly DependencyProperty DragSpaceProperty =
            DependencyProperty.Register("DragSpace", typeof(double), typeof(ResizeBehavior), new PropertyMetadata(7.0));

        /// <summary>
        /// Both flags default to false, so a behavior with neither set never finds a resize zone.
        /// </summary>
        public static readonly DependencyProperty CanResizeHorizontallyProperty =
            DependencyProperty.Register("CanResizeHorizontally", typeof(bool), typeof(ResizeBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty CanResizeVerticallyProperty =
            DependencyProperty.Register("CanResizeVertically", typeof(bool), typeof(ResizeBehavior), new PropertyMetadata(false));

        #endregion
    }
}
