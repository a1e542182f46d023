/*
 * Presents several source lists as one read-only IList<T>, joined end to end in the order
 * AddCollection received them. It subscribes to each source's CollectionChanged and keeps Count
 * equal to the sum of the source counts. Each source change is raised again with its indices
 * shifted by the sizes of the lists before it, so bound views see one flat sequence. The indexer,
 * IndexOf, CopyTo and enumeration walk the sources in that same order with a running offset.
 * Direct edits throw NotSupportedException, so contents change only through the sources,
 * AddCollection or Clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections
{
    public class MergedCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private List<IList<T>> _collections = new List<IList<T>>();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region IList<T> Members
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Cached total of the source counts: set in AddCollection, zeroed in Clear and recomputed
        /// on every source change, each time followed by a PropertyChanged for "Count".
        /// </summary>
        public int Count
        {
            get;
            private set;
        }

        public void Clear()
        {
            // Handlers are detached from the removed lists, so their later changes no longer
            // reach OnCollectionChanged.
            foreach(IList<T> collection in _collections)
            {
                INotifyCollectionChanged notifier = collection as INotifyCollectionChanged;
                if(notifier != null)
                {
                    notifier.CollectionChanged -= OnCollectionChanged;
                }
            }
            _collections.Clear();

            // Count and the reset are raised only after the lists are dropped, so listeners that
            // read the collection then see it empty.
            Count = 0;
            NotifyPropertyChanged("Count");
            OnCollectionReset();
        }

        /// <summary>
        /// Adds the collection.
        /// </summary>
        /// <typeparam name="TC">The type of the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        public void AddCollection<TC>(TC collection) where TC : IList<T>, INotifyCollectionChanged
        {
            // The list is appended, so its items take merged indices starting at the old Count,
            // and subscribing here forwards its later changes from now on.
            _collections.Add(collection);
            collection.CollectionChanged += OnCollectionChanged;
            int previousCount = Count;
            Count += collection.Count;
            NotifyPropertyChanged("Count");

            // reloading collections triggers a lot of collection changed messages; if we have too many
            // to update just handle it as a reset
            if (collection.Count > 5)
            {
                OnCollectionReset();
            }
            else
            {
                // some listeners might not be able to deal with a list change, so fire new item added events
                for (int i = 0; i < collection.Count; i++)
                {
                    OnItemAddedToCollection(collection[i], previousCount + i);
                }
            }
        }

        public bool Contains(T item)
        {
            foreach(IList<T> collection in _collections)
            {
                if(collection.Contains(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the merged index of the first match, scanning sources in order and adding the
        /// counts of earlier lists. With lists of 3 and 2 items, a match at index 1 of the second
        /// list gives 4; no match gives -1.
        /// </summary>
        public int IndexOf(T item)
        {
            int offset = 0;
            foreach(IList<T> collection in _collections)
            {
                int index = collection.IndexOf(item);
                if(index >= 0)
                {
                    return offset + index;
                }

                offset += collection.Count;
            }
            
            return -1;
        }

        public T this[int index]
        {
            get
            {
                // Indices at or past Count return default(T) instead of throwing. Otherwise each
                // earlier list's count is subtracted until the index falls inside a list: with
                // lists of 3 and 2 items, index 4 becomes index 1 of the second list.
                if(index < Count)
                {
                    foreach(IList<T> collection in _collections)
                    {
                        if(index < collection.Count)
                        {
                            return collection[index];
                        }

                        index -= collection.Count;
                    }
                }

                return default(T);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            foreach (IList<T> coll in _collections)
            {
                foreach (T item in coll)
                {
                    yield return item;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Each source copies its items starting at the running arrayIndex, which then advances by
        /// that source's count, so the array receives the merged order.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach(IList<T> collection in _collections)
            {
                collection.CopyTo(array, arrayIndex);
                arrayIndex += collection.Count;
            }
        }

        #endregion

        #region IList<T> Members

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Handles CollectionChanged from every source list. Count is refreshed first; then, only
        /// if someone listens, the event is rebuilt with the same action and items but with indices
        /// shifted by the combined size of the lists before the sender.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset carries no item lists, so recount from the merged collections.
            Count = _collections.Sum(collection => collection.Count);
            NotifyPropertyChanged("Count");

            if(CollectionChanged == null)
            {
                return;
            }

            // Update the indices
            int offset = 0;
            // Only lists before the sender add to the offset, and the sender's change leaves their
            // counts untouched, so working this out after the recount is consistent.
            foreach(IList<T> collection in _collections)
            {
                if(collection == sender)
                {
                    break;
                }

                offset += collection.Count;
            }

            // A position of -1 means the source gave none and stays -1. Example: a Remove at index
            // 0 in a list that follows lists of 3 and 2 items is reported at 5.
            int newStartingIndex = e.NewStartingIndex == -1 ? -1 : e.NewStartingIndex + offset;
            int oldStartingIndex = e.OldStartingIndex == -1 ? -1 : e.OldStartingIndex + offset;


            // Fire a change indicating the total collection is getting updated.
            NotifyCollectionChangedEventArgs args = null;
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    break;
                case NotifyCollectionChangedAction.Add:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems, newStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems, oldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, e.NewItems, e.OldItems, newStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Move:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, e.NewItems, newStartingIndex, oldStartingIndex);
                    break;
            }

            CollectionChanged(this, args);
        }

        /// <summary>
        /// Raises a Reset with no items, telling listeners to read the whole collection again;
        /// Clear uses it, and so does AddCollection for lists of more than five items.
        /// </summary>
        private void OnCollectionReset()
        {
            if(CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnItemAddedToCollection(T item, int index)
        {
            if(CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
        }

        private void OnItemRemovedFromCollection(T item, int index)
        {
            if(CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
