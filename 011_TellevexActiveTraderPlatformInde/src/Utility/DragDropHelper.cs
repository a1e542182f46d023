namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// The arguments of a drag started from a DragSource: what is dragged, from where, and where it
    /// was dropped.
    /// </summary>
    public class DragDropEventArgs : EventArgs
    {
        public object Data { get; set; }

        public DataTemplate DragTemplate { get; set; }

        /// <summary>The element that was pressed to start the drag.</summary>
        public UIElement DragSource { get; set; }

        /// <summary>The element that first received the press (DragSource or one of its children).</summary>
        public object OriginalDragSource { get; set; }

        /// <summary>The element the DragSource is attached to.</summary>
        public UIElement DragSourceHost { get; set; }

        /// <summary>The registered drop target under the pointer when the drag ended, else null.</summary>
        public UIElement DropTarget { get; set; }
    }

    /// <summary>
    /// Makes an element (AssociatedObject) a source of drags: a press followed by a move of the
    /// system drag distance starts a drag, which DragDropHelper tracks until the button is
    /// released. While dragging near the top or bottom edge of the element it raises ScrollUp or
    /// ScrollDown; at the release it raises DragEnd with the drop target under the pointer.
    /// </summary>
    public class DragSource : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>Distance from the host's top or bottom edge, in pixels, that scrolls while dragging.</summary>
        private const double ScrollEdge = 10.0;

        private UIElement _associatedObject;
        private Point _pressPoint;
        private DragDropEventArgs _pending;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DragDropEventArgs> DragStart;

        public event EventHandler<DragDropEventArgs> DragEnd;

        public event EventHandler<DragDropEventArgs> ScrollUp;

        public event EventHandler<DragDropEventArgs> ScrollDown;

        public UIElement AssociatedObject
        {
            get { return _associatedObject; }
            set
            {
                if (_associatedObject == value)
                {
                    return;
                }
                if (_associatedObject != null)
                {
                    _associatedObject.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                    _associatedObject.PreviewMouseMove -= OnMouseMove;
                    _associatedObject.PreviewMouseLeftButtonUp -= OnMouseLeftButtonUp;
                }
                _associatedObject = value;
                if (_associatedObject != null)
                {
                    _associatedObject.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                    _associatedObject.PreviewMouseMove += OnMouseMove;
                    _associatedObject.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
                }
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("AssociatedObject"));
                }
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressPoint = e.GetPosition(_associatedObject);
            var pressed = e.OriginalSource as DependencyObject;
            while (pressed != null && !(pressed is UIElement))
            {
                pressed = VisualTreeHelper.GetParent(pressed);
            }
            _pending = new DragDropEventArgs
            {
                DragSource = pressed as UIElement ?? _associatedObject,
                OriginalDragSource = e.OriginalSource,
                DragSourceHost = _associatedObject,
                Data = (pressed as FrameworkElement) != null ? ((FrameworkElement)pressed).DataContext : null
            };
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_pending == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point position = e.GetPosition(_associatedObject);
            DragDropHelper helper = DragDropHelper.Instance;
            if (!helper.IsDragging)
            {
                if (Math.Abs(position.X - _pressPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(position.Y - _pressPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }
                helper.IsDragging = true;
                _associatedObject.CaptureMouse();
                Raise(DragStart, _pending);
            }

            double height = _associatedObject.RenderSize.Height;
            if (position.Y < ScrollEdge)
            {
                Raise(ScrollUp, _pending);
            }
            else if (height > 0 && position.Y > height - ScrollEdge)
            {
                Raise(ScrollDown, _pending);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragDropEventArgs args = _pending;
            _pending = null;
            DragDropHelper helper = DragDropHelper.Instance;
            if (args == null || !helper.IsDragging)
            {
                return;
            }

            helper.IsDragging = false;
            _associatedObject.ReleaseMouseCapture();
            args.DropTarget = helper.FindDropTarget(_associatedObject, e.GetPosition(_associatedObject));
            Raise(DragEnd, args);
        }

        private void Raise(EventHandler<DragDropEventArgs> handler, DragDropEventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    /// <summary>
    /// Keeps the elements registered as drop targets (DropTarget.IsDropTarget) and whether a drag
    /// from a DragSource is in progress.
    /// </summary>
    public class DragDropHelper
    {
        private static readonly DragDropHelper _instance = new DragDropHelper();

        private readonly List<WeakReference> _dropTargets = new List<WeakReference>();

        public static DragDropHelper Instance
        {
            get { return _instance; }
        }

        public bool IsDragging { get; internal set; }

        public static void RegisterDropTarget(UIElement element)
        {
            if (element != null && !_instance.Targets.Contains(element))
            {
                _instance._dropTargets.Add(new WeakReference(element));
            }
        }

        public static void UnregisterDropTarget(UIElement element)
        {
            _instance._dropTargets.RemoveAll(reference => !reference.IsAlive || reference.Target == element);
        }

        private IEnumerable<UIElement> Targets
        {
            get { return _dropTargets.Select(reference => reference.Target as UIElement).Where(target => target != null); }
        }

        /// <summary>
        /// The registered drop target at the point (relative to the element), or the nearest
        /// registered ancestor of the element hit there; null when there is none.
        /// </summary>
        internal UIElement FindDropTarget(UIElement relativeTo, Point point)
        {
            var root = PresentationSource.FromVisual(relativeTo) != null ? PresentationSource.FromVisual(relativeTo).RootVisual as UIElement : null;
            if (root == null)
            {
                return null;
            }

            Point rootPoint = relativeTo.TranslatePoint(point, root);
            var hit = root.InputHitTest(rootPoint) as DependencyObject;
            var targets = Targets.ToList();
            while (hit != null)
            {
                var element = hit as UIElement;
                if (element != null && targets.Contains(element))
                {
                    return element;
                }
                hit = VisualTreeHelper.GetParent(hit);
            }
            return null;
        }
    }
}
