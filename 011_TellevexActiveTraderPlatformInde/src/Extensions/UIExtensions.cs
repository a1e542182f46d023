namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Visual-tree helpers of the controls: finding ancestors and descendants, positions,
    /// snapshots, focus, and copying a property (value or binding) between elements.
    /// </summary>
    public static class UIExtensions
    {
        /// <summary>The nearest visual (else logical) ancestor of type T, or null.</summary>
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>The element itself when it is a T, else its nearest ancestor of type T, or null.</summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            T self = element as T;
            return self ?? (element == null ? null : element.FindParent<T>());
        }

        /// <summary>The nearest ancestor of type T with the given Name, or null.</summary>
        public static T FindNamedParent<T>(this DependencyObject element, string name) where T : FrameworkElement
        {
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null && found.Name == name)
                {
                    return found;
                }
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>The first visual descendant of type T with the given Name (breadth first), or null.</summary>
        public static T FindVisualDecendantElement<T>(this DependencyObject element, string name) where T : FrameworkElement
        {
            if (element == null)
            {
                return null;
            }

            var pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T found = child as T;
                    if (found != null && found.Name == name)
                    {
                        return found;
                    }
                    pending.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>The first visual descendant of type T (breadth first), or null.</summary>
        public static T FindVisualDecendant<T>(this DependencyObject element) where T : DependencyObject
        {
            foreach (T found in element.GetChildObjects<T>())
            {
                return found;
            }
            return null;
        }

        /// <summary>
        /// All visual descendants of the element that are FrameworkElements (the elements whose
        /// attached behaviours a reused cell clears).
        /// </summary>
        public static IEnumerable<FrameworkElement> GetChildBehaviors(this DependencyObject element)
        {
            var result = new List<FrameworkElement>();
            if (element == null)
            {
                return result;
            }

            var pending = new Stack<DependencyObject>();
            pending.Push(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Pop();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        result.Add(frameworkElement);
                    }
                    pending.Push(child);
                }
            }
            return result;
        }

        /// <summary>All visual descendants of type T, parents before their children (breadth first).</summary>
        public static IEnumerable<T> GetChildObjects<T>(this DependencyObject element) where T : DependencyObject
        {
            var result = new List<T>();
            if (element == null)
            {
                return result;
            }

            var pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T found = child as T;
                    if (found != null)
                    {
                        result.Add(found);
                    }
                    pending.Enqueue(child);
                }
            }
            return result;
        }

        /// <summary>The element's top-left corner in the coordinates of its window (or root visual).</summary>
        public static Point GetTopLeft(this UIElement element)
        {
            Visual root = Window.GetWindow(element);
            if (root == null)
            {
                DependencyObject current = element;
                while (current != null && GetParent(current) != null)
                {
                    current = GetParent(current);
                }
                root = current as Visual;
            }

            if (root == null || root == element || !root.IsAncestorOf(element))
            {
                return new Point(0, 0);
            }
            return element.TransformToAncestor(root).Transform(new Point(0, 0));
        }

        /// <summary>A snapshot of the element rendered at the given size through the transform.</summary>
        public static Image GetImageFromUIElement(this FrameworkElement element, double width, double height, Transform transform)
        {
            int pixelWidth = System.Math.Max(1, (int)System.Math.Ceiling(width));
            int pixelHeight = System.Math.Max(1, (int)System.Math.Ceiling(height));
            var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                if (transform != null)
                {
                    context.PushTransform(transform);
                }
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }
            bitmap.Render(visual);

            return new Image { Source = bitmap, Width = width, Height = height, Stretch = Stretch.None };
        }

        /// <summary>Focuses the control now, or once it has loaded.</summary>
        public static void SetFocus(this Control control)
        {
            if (control == null)
            {
                return;
            }

            if (control.IsLoaded)
            {
                control.Focus();
                return;
            }

            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                control.Loaded -= onLoaded;
                control.Focus();
            };
            control.Loaded += onLoaded;
        }

        /// <summary>
        /// Gives the target the source's binding of the property, else the source's local value;
        /// a property the source does not set is left alone.
        /// </summary>
        public static void CopyValue(this DependencyObject target, DependencyObject source, DependencyProperty property)
        {
            BindingBase binding = BindingOperations.GetBindingBase(source, property);
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
                return;
            }

            object value = source.ReadLocalValue(property);
            if (value != DependencyProperty.UnsetValue)
            {
                target.SetValue(property, value);
            }
        }

        /// <summary>Asks the element's visual parent to measure again.</summary>
        public static void InvalidateParentMeasure(this UIElement element)
        {
            var parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
        }

        /// <summary>Asks the element's visual parent to arrange again.</summary>
        public static void InvalidateParentArrange(this UIElement element)
        {
            var parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent != null)
            {
                parent.InvalidateArrange();
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }
            DependencyObject parent = (element is Visual || element is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
