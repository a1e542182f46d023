/*
 * Keeps lists and dictionaries of WeakReference to DependencyObject instances, so the tracked
 * objects can still be collected. Each scan runs from the last index down and prunes entries whose
 * Target is null as it goes, so Contains, GetTargets, ContainsKey and TryGetValue can shrink the
 * collection as a side effect. Targets are compared with == on object operands, which is reference
 * equality.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class WeakReferenceExtensions
    {
        public static void Add(this IList<System.WeakReference> list, DependencyObject item)
        {
            list.Add(new System.WeakReference(item));
        }

        public static bool Contains(this IList<System.WeakReference> list, DependencyObject item)
        {
            // Walking backwards lets RemoveAt drop a dead entry without shifting the entries still
            // to be visited. A match returns at once, so dead entries at lower indexes stay until
            // a later scan.
            for (var i = list.Count - 1; i > -1; i--)
            {
                if (list[i].Target == null)
                {
                    list.RemoveAt(i);
                }
                else if (list[i].Target == item)
                {
                    return true;
                }
            }
            return false;
        }

        public static void Remove(this IList<System.WeakReference> list, DependencyObject item)
        {
            for (var i = list.Count - 1; i > -1; i--)
            {
                // Every entry pointing at item is removed, along with every dead entry, so
                // duplicates all go.
                if ((list[i].Target == null) || (list[i].Target == item))
                {
                    list.RemoveAt(i);
                }
            }
        }

        public static IList<T> GetTargets<T>(this IList<System.WeakReference> list)
        {
            IList<T> targets = new List<T>();
            // Because the scan runs backwards, targets come back in reverse list order: entries A,
            // B, C yield C, B, A. Each live target is cast to T, which throws InvalidCastException
            // if it is not a T.
            for (var i = list.Count - 1; i > -1; i--)
            {
                var target = list[i].Target;
                if (target == null)
                {
                    list.RemoveAt(i);
                }
                else
                {
                    targets.Add((T) target);
                }
            }
            return targets;
        }

        public static void Add(this Dictionary<System.WeakReference, IList<System.WeakReference>> list, DependencyObject key, IList<DependencyObject> value)
        {
            var items = new List<System.WeakReference>();
            foreach (var item in value)
            {
                items.Add(new System.WeakReference(item));
            }
            // Each call wraps key in a new WeakReference, and WeakReference compares by reference,
            // so adding the same object twice makes two keys instead of throwing.
            list.Add(new System.WeakReference(key), items);
        }

        public static void Remove(this Dictionary<System.WeakReference, IList<System.WeakReference>> list, DependencyObject key)
        {
            // The keys are copied to a list first, because removing from a Dictionary while
            // enumerating its Keys invalidates the enumerator.
            var weakReferences = list.Keys.ToList();
            for (var i = weakReferences.Count - 1; i > -1; i--)
            {
                if (weakReferences[i].Target == null ||
                    weakReferences[i].Target == key)
                {
                    list.Remove(weakReferences[i]);
                }
            }
        }

        public static bool ContainsKey(this Dictionary<System.WeakReference, IList<System.WeakReference>> list, DependencyObject key)
        {
            var weakReferences = list.Keys.ToList();
            for (var i = weakReferences.Count - 1; i > -1; i--)
            {
                if (weakReferences[i].Target == null)
                {
                    list.Remove(weakReferences[i]);
                }
                else if (weakReferences[i].Target == key)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool TryGetValue(this Dictionary<System.WeakReference, IList<System.WeakReference>> list, DependencyObject key, out IList<System.WeakReference> items)
        {
            items = null;
            var weakReferences = list.Keys.ToList();
            for (var i = weakReferences.Count - 1; i > -1; i--)
            {
                if (weakReferences[i].Target == null)
                {
                    list.Remove(weakReferences[i]);
                }
                else if (weakReferences[i].Target == key)
                {
                    // When a matching key stores a null list, the scan goes on. If no later key
                    // matches, false is returned with items left null.
                    items = list[weakReferences[i]];
                    if (items != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
