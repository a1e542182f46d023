// Stand-in for the outside library Telerik RadControls for WPF: the visual-tree helpers the project calls
// (ChildrenOfType, FindChildByType, ParentOfType).
namespace Telerik.Windows.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Every element of type T below the element in the visual tree, parents before their children
        /// and siblings in tree order. The element itself is not included.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
        {
            return GetDescendants(element).OfType<T>();
        }

        /// <summary>
        /// The first element of type T below the element (the one ChildrenOfType lists first), or null.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject element) where T : class
        {
            return element.ChildrenOfType<T>().FirstOrDefault();
        }

        private static IEnumerable<DependencyObject> GetDescendants(DependencyObject element)
        {
            if (element == null || !(element is Visual || element is Visual3D))
            {
                yield break;
            }

            // Depth-first walk without recursion of iterators; the stack holds the children still to
            // visit, pushed in reverse so that they come out in tree order.
            var pending = new Stack<DependencyObject>();
            PushChildren(element, pending);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                yield return current;
                PushChildren(current, pending);
            }
        }

        private static void PushChildren(DependencyObject element, Stack<DependencyObject> pending)
        {
            if (!(element is Visual || element is Visual3D))
            {
                return;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = count - 1; i >= 0; i--)
            {
                pending.Push(VisualTreeHelper.GetChild(element, i));
            }
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, or null. The walk follows the visual parent, crosses from a
        /// popup's content to the popup that shows it, and falls back to the logical parent and then to
        /// the templated parent where an element has no visual parent.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                T match = parent as T;
                if (match != null)
                {
                    return match;
                }

                parent = GetParent(parent);
            }

            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null && frameworkElement.Parent is Popup)
            {
                return frameworkElement.Parent;
            }

            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }

            if (parent == null && frameworkElement != null)
            {
                parent = frameworkElement.TemplatedParent;
            }

            return parent;
        }
    }
}
