// Stand-in for the outside library Telerik RadControls for WPF: the drag-and-drop manager and its events.
namespace Telerik.Windows.Controls.DragDrop
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>The step of a drag that a query or info event reports.</summary>
    public enum DragStatus
    {
        /// <summary>Asked of the source: may this element be dragged?</summary>
        DragQuery,
        /// <summary>Asked of the source once a destination accepted: may it drop there?</summary>
        DropSourceQuery,
        /// <summary>Asked of the element under the pointer: may the drag be dropped here?</summary>
        DropDestinationQuery,
        DropPossible,
        DropImpossible,
        /// <summary>Told the destination after the source (DragComplete): the drop happened.</summary>
        DropComplete,
        /// <summary>Told the source first when the drop happens.</summary>
        DragComplete,
        /// <summary>Told the last destination when the button is released where no drop is possible.</summary>
        DropCancel
    }

    /// <summary>When a press turns into a drag.</summary>
    public enum DragExecutionMode
    {
        /// <summary>The source is queried as soon as the button is pressed.</summary>
        Legacy,
        /// <summary>The source is queried only once the pointer has moved the system drag distance.</summary>
        Deferred
    }

    /// <summary>The state of the drag in progress, shared by all its events.</summary>
    public class DragDropOptions
    {
        public DragStatus Status { get; set; }

        /// <summary>The element being dragged: the item container (list box item, tab item) that was pressed.</summary>
        public FrameworkElement Source { get; set; }

        /// <summary>The element under the pointer: the item container there, else the items control, else the element hit.</summary>
        public FrameworkElement Destination { get; set; }

        /// <summary>What the drag carries; set by the source's handler.</summary>
        public object Payload { get; set; }

        /// <summary>What is shown under the pointer while dragging; set by the source's handler.</summary>
        public object DragCue { get; set; }

        /// <summary>Where the button was pressed, in the window's coordinates.</summary>
        public Point MouseClickPoint { get; set; }

        /// <summary>Where the pointer is, in the window's coordinates.</summary>
        public Point CurrentDragPoint { get; set; }

        /// <summary>Where the pointer is, relative to the destination.</summary>
        public Point RelativeDragPoint { get; set; }
    }

    public class DragDropEventArgs : RoutedEventArgs
    {
        public DragDropEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source)
        {
            Options = options;
        }

        public DragDropOptions Options { get; private set; }
    }

    /// <summary>A question to the source or destination; a handler answers by setting QueryResult.</summary>
    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source, options)
        {
        }

        public bool QueryResult { get; set; }
    }

    /// <summary>
    /// Runs drags with the mouse inside a window. A press on an item container starts a drag once the
    /// DragQuery raised on it is answered yes. While the pointer moves, the element under it gets a
    /// DropQuery (DropDestinationQuery) and, if it accepts, the source a DragQuery (DropSourceQuery);
    /// both get DropInfo/DragInfo with DropPossible or DropImpossible. On release where the drop is
    /// possible, the source gets DragInfo(DragComplete) and then the destination DropInfo(DropComplete);
    /// elsewhere the last destination gets DropInfo(DropCancel). All four events bubble from the
    /// element they are raised on, so handlers sit on that element or any element above it.
    /// </summary>
    public static class RadDragAndDropManager
    {
        public static readonly RoutedEvent DragQueryEvent =
            EventManager.RegisterRoutedEvent("DragQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));

        public static readonly RoutedEvent DropQueryEvent =
            EventManager.RegisterRoutedEvent("DropQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));

        public static readonly RoutedEvent DragInfoEvent =
            EventManager.RegisterRoutedEvent("DragInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));

        public static readonly RoutedEvent DropInfoEvent =
            EventManager.RegisterRoutedEvent("DropInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));

        private static Window _window;
        private static FrameworkElement _pressedSource;
        private static Point _pressPoint;
        private static DragDropOptions _options;
        private static bool _dropPossible;
        private static Popup _cuePopup;

        static RadDragAndDropManager()
        {
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown), true);
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnPreviewMouseMove), true);
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp), true);
        }

        public static DragExecutionMode ExecutionMode { get; set; }

        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            AsElement(target).AddHandler(DragQueryEvent, handler);
        }

        public static void RemoveDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            AsElement(target).RemoveHandler(DragQueryEvent, handler);
        }

        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            AsElement(target).AddHandler(DropQueryEvent, handler);
        }

        public static void RemoveDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            AsElement(target).RemoveHandler(DropQueryEvent, handler);
        }

        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            AsElement(target).AddHandler(DragInfoEvent, handler);
        }

        public static void RemoveDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            AsElement(target).RemoveHandler(DragInfoEvent, handler);
        }

        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            AsElement(target).AddHandler(DropInfoEvent, handler);
        }

        public static void RemoveDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            AsElement(target).RemoveHandler(DropInfoEvent, handler);
        }

        private static UIElement AsElement(DependencyObject target)
        {
            var element = target as UIElement;
            if (element == null)
            {
                throw new ArgumentException("Drag and drop handlers go on a UIElement.", "target");
            }

            return element;
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EndDrag();
            _window = (Window)sender;
            _pressPoint = e.GetPosition(_window);
            _pressedSource = FindContainer(e.OriginalSource as DependencyObject);
            if (_pressedSource != null && ExecutionMode == DragExecutionMode.Legacy)
            {
                TryStartDrag(_pressPoint);
            }
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_window != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point point = e.GetPosition(_window);
            if (_options == null)
            {
                if (_pressedSource != null
                    && (Math.Abs(point.X - _pressPoint.X) >= SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(point.Y - _pressPoint.Y) >= SystemParameters.MinimumVerticalDragDistance))
                {
                    TryStartDrag(point);
                }

                return;
            }

            if (Mouse.Captured != _window)
            {
                Mouse.Capture(_window, CaptureMode.SubTree);
            }

            QueryDrop(point);
            MoveCue(point);
        }

        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_window != sender)
            {
                return;
            }

            if (_options != null)
            {
                QueryDrop(e.GetPosition(_window));
                if (_dropPossible)
                {
                    _options.Status = DragStatus.DragComplete;
                    _options.Source.RaiseEvent(new DragDropEventArgs(DragInfoEvent, _options.Source, _options));
                    _options.Status = DragStatus.DropComplete;
                    _options.Destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, _options.Destination, _options));
                }
                else if (_options.Destination != null)
                {
                    _options.Status = DragStatus.DropCancel;
                    _options.Destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, _options.Destination, _options));
                }
            }

            EndDrag();
        }

        private static void TryStartDrag(Point point)
        {
            var options = new DragDropOptions
            {
                Status = DragStatus.DragQuery,
                Source = _pressedSource,
                MouseClickPoint = _pressPoint,
                CurrentDragPoint = point
            };
            var query = new DragDropQueryEventArgs(DragQueryEvent, _pressedSource, options);
            _pressedSource.RaiseEvent(query);
            _pressedSource = null;
            if (!query.QueryResult)
            {
                return;
            }

            _options = options;
            ShowCue(point);
        }

        private static void QueryDrop(Point point)
        {
            _options.CurrentDragPoint = point;
            var hit = _window.InputHitTest(point) as DependencyObject;
            FrameworkElement destination = FindContainer(hit) ?? FindItemsControl(hit) ?? FindFrameworkElement(hit);
            _options.Destination = destination;
            _dropPossible = false;
            if (destination == null)
            {
                return;
            }

            _options.RelativeDragPoint = _window.TranslatePoint(point, destination);
            _options.Status = DragStatus.DropDestinationQuery;
            var destinationQuery = new DragDropQueryEventArgs(DropQueryEvent, destination, _options);
            destination.RaiseEvent(destinationQuery);
            if (destinationQuery.QueryResult)
            {
                _options.Status = DragStatus.DropSourceQuery;
                var sourceQuery = new DragDropQueryEventArgs(DragQueryEvent, _options.Source, _options);
                _options.Source.RaiseEvent(sourceQuery);
                _dropPossible = sourceQuery.QueryResult;
            }

            _options.Status = _dropPossible ? DragStatus.DropPossible : DragStatus.DropImpossible;
            destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, destination, _options));
            _options.Source.RaiseEvent(new DragDropEventArgs(DragInfoEvent, _options.Source, _options));
        }

        private static void EndDrag()
        {
            if (_cuePopup != null)
            {
                _cuePopup.IsOpen = false;
                _cuePopup.Child = null;
                _cuePopup = null;
            }

            if (_options != null && _window != null && Mouse.Captured == _window)
            {
                _window.ReleaseMouseCapture();
            }

            _options = null;
            _pressedSource = null;
            _dropPossible = false;
        }

        private static void ShowCue(Point point)
        {
            if (_options.DragCue == null)
            {
                return;
            }

            _cuePopup = new Popup
            {
                AllowsTransparency = true,
                IsHitTestVisible = false,
                Placement = PlacementMode.Relative,
                PlacementTarget = _window,
                Child = _options.DragCue as UIElement ?? new ContentControl { Content = _options.DragCue }
            };
            MoveCue(point);
            _cuePopup.IsOpen = true;
        }

        private static void MoveCue(Point point)
        {
            if (_cuePopup != null)
            {
                _cuePopup.HorizontalOffset = point.X + 8;
                _cuePopup.VerticalOffset = point.Y + 8;
            }
        }

        /// <summary>The nearest item container (an element an items control made for an item) at or above the element.</summary>
        private static FrameworkElement FindContainer(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = ParentOfTypeExtensions.GetParent(current))
            {
                var frameworkElement = current as FrameworkElement;
                if (frameworkElement != null && ItemsControl.ItemsControlFromItemContainer(frameworkElement) != null)
                {
                    return frameworkElement;
                }
            }

            return null;
        }

        private static FrameworkElement FindItemsControl(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = ParentOfTypeExtensions.GetParent(current))
            {
                if (current is ItemsControl)
                {
                    return (FrameworkElement)current;
                }
            }

            return null;
        }

        private static FrameworkElement FindFrameworkElement(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = ParentOfTypeExtensions.GetParent(current))
            {
                if (current is FrameworkElement)
                {
                    return (FrameworkElement)current;
                }
            }

            return null;
        }
    }
}
