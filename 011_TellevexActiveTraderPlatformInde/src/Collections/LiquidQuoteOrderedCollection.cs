namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using DataServices;

    /// <summary>
    /// Wrapper for an ObservableCollection of fields to force ordering by position
    /// </summary>
    public class LiquidQuoteOrderedCollection : ICollectionBase<QuoteField>
    {
        private ObservableCollection<QuoteField> _innerCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiquidQuoteOrderedCollection"/> class.
        /// </summary>
        /// 
        /// <param name="innerCollection">
        /// The inner QuoteField collection used for building displayed list
        /// </param>
        public LiquidQuoteOrderedCollection(ObservableCollection<QuoteField> innerCollection)
        {
            _innerCollection = innerCollection;

            // Set the initial position of the fields based on collection index
            for (int i = 0; i < _innerCollection.Count; i++)
            {
                QuoteField field = _innerCollection[i];

                // Positions start as 0..n-1 in list order, which MoveItem relies on.
                field.Position = i;
            }

            // Any change made directly to the inner collection also reaches listeners as a Reset.
            // So each public mutation below raises Reset twice: once from here and once
            // explicitly.
            _innerCollection.CollectionChanged += OnInnerCollectionChanged;
        }

        #region Public Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public QuoteField this[int index]
        {
            get { return this.GetItem(index); }
            set { this.ReplaceItem(index, value); }
        }

        /// <summary>
        /// Gets the count of all fields, hidden ones included; GetCount gives the visible ones
        /// </summary>
        public int Count
        {
            get { return _innerCollection.Count; }
        }

        /// <summary>
        /// Checks if the collection is readonly. Always returns false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// 
        /// <param name="item">
        /// The item.
        /// </param>
        public void Add(QuoteField item)
        {
            _innerCollection.Add(item);

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        /// 
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        public void Insert(int index, QuoteField item)
        {
            QuoteField currentItem = this.GetItem(index);

            if (currentItem == null)
            {
                // ObservableCollection.Insert throws when index is greater than the list count.
                _innerCollection.Insert(index, item);
            }
            else
            {
                // A move right by one sets the current field's Position back to index and leaves
                // the loop empty. Its visible effect is the rebuild and the Reset it raises.
                this.MoveItem(index, index + 1);
                _innerCollection.Insert(index, item);
            }

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes an item in the collection at the specified index.
        /// </summary>
        /// 
        /// <param name="index">
        /// The index of the item to be removed in the collection.
        /// </param>
        /// 
        /// <returns>
        /// True if the item was successfully removed. Otherwise returns False.
        /// </returns>
        public bool RemoveItem(int index)
        {
            QuoteField item = this.GetItem(index);

            // False when no field holds this Position.
            if (item == null) return false;

            _innerCollection.Remove(item);

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            return true;
        }

        /// <summary>
        /// Gets the total count of visible fields
        /// </summary>
        /// 
        /// <returns>
        /// Total count of visible fields
        /// </returns>
        public int GetCount()
        {
            // This scans the whole list on each call. A change to IsVisible alone raises no Count
            // notification.
            return _innerCollection.Where(x => x.IsVisible).Count();
        }

        /// <summary>
        /// Returns the index of the specified item.
        /// </summary>
        /// 
        /// <param name="item">
        /// The item to check.
        /// </param>
        /// 
        /// <returns>
        /// The index of the specified item.
        /// </returns>
        public int IndexOf(QuoteField item)
        {
            return _innerCollection.IndexOf(item);
        }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// 
        /// <param name="index">
        /// The index.
        /// </param>
        /// 
        /// <returns>
        /// The field at the given index. Null if the index is invalid.
        /// </returns>
        public QuoteField GetItem(int index)
        {
            // Looks up by the Position property, not by list index. Null when no field has that
            // Position; if several share it, the first in list order wins.
            return _innerCollection.FirstOrDefault(x => x.Position == index);
        }

        /// <summary>
        /// Moves an item to the end of the collection (last index).
        /// </summary>
        /// 
        /// <param name="item">
        /// The item to be moved.
        /// </param>
        public void MoveItemToEnd(QuoteField item)
        {
            // Passing the full list count puts the field at Count-1. With 5 fields it ends at
            // Position 4.
            this.MoveItem(item.Position, _innerCollection.Count);
        }

        /// <summary>
        /// Moves an item to a different position in the collection.
        /// </summary>
        /// 
        /// <param name="oldIndex">
        /// The index of the item before the move.
        /// </param>
        /// <param name="newIndex">
        /// The new index of the item.
        /// </param>
        public void MoveItem(int oldIndex, int newIndex)
        {
            // Check if old and new indexes are the same. In which case, do nothing
            if (oldIndex == newIndex) return;

            // Null when no field holds oldIndex as its Position; the Position assignments below
            // then throw.
            QuoteField itemToBeMoved = this.GetItem(oldIndex);

            // The snapshot is taken before any Position changes, so items[i] is the field that
            // held Position i. This assumes Positions run from 0 to Count-1 with no gaps or
            // repeats; otherwise items[i] is not the field at Position i and the loops may go past
            // the array.
            QuoteField[] items = _innerCollection.OrderBy(x => x.Position).ToArray();

            // Moving right, newIndex is the slot the field is placed before. With A..E at 0..4,
            // MoveItem(1, 4) gives B Position 3, and C and D drop to 1 and 2, so the order is A C
            // D B E.
            if (newIndex > oldIndex)
            {
                // Moving item to the right. Set the position of the item to be moved first
                itemToBeMoved.Position = newIndex - 1;

                // Decrement subsequent items by one position
                for (int i = oldIndex + 1; i <= (newIndex - 1); i++)
                {
                    QuoteField item = items[i];
                    item.Position--;
                }
            }
            else if (newIndex < oldIndex)
            {
                // Moving item to the left. Set the position of the item to be moved first
                itemToBeMoved.Position = newIndex;

                // Increment subsequent items by one position
                for (int i = newIndex; i < oldIndex; i++)
                {
                    QuoteField item = items[i];
                    item.Position++;
                }
            }

            // Create a new ObservableCollection entirely to negate the issue where the Telerik
            // GridView only accepts drag and drops even numbered indexes. With this implementation,
            // the GridView will now work with odd numbered indexes

            _innerCollection.CollectionChanged -= OnInnerCollectionChanged;
            _innerCollection = new ObservableCollection<QuoteField>(_innerCollection.OrderBy(x => x.Position));
            _innerCollection.CollectionChanged += OnInnerCollectionChanged;

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Remove a specific item in the collection
        /// </summary>
        /// 
        /// <param name="item">
        /// The item to remove
        /// </param>
        /// 
        /// <returns>
        /// Returns true if the item was successfully removed. Otherwise returns false.
        /// </returns>
        public bool Remove(QuoteField item)
        {
            bool result = false;

            // False when the item is absent.
            if (_innerCollection.Contains(item))
            {
                int index = _innerCollection.IndexOf(item);

                RemoveAt(index);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Implementation of GetEnumerator
        /// </summary>
        public IEnumerator<QuoteField> GetEnumerator()
        {
            return _innerCollection.GetEnumerator();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Only PropertyChanged subscribers are detached here. CollectionChanged subscribers
            // stay attached.
            if (this.PropertyChanged != null)
            {
                foreach (Delegate d in this.PropertyChanged.GetInvocationList())
                {
                    this.PropertyChanged -= (PropertyChangedEventHandler)d;
                }
            }

            _innerCollection.CollectionChanged -= OnInnerCollectionChanged;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Adds an item to a specific position in the collection
        /// </summary>
        /// 
        /// <param name="index">
        /// the index of the field to be replaced in the collection.
        /// </param>
        /// <param name="item">
        /// Field to be inserted to collection
        /// </param>
        public void AddItemSilently(int index, QuoteField item)
        {
            // An index equal to Count is ignored, so this cannot append. Out-of-range indexes are
            // dropped without error.
            if (index >= 0 && index < _innerCollection.Count)
            {
                // "Silently" only means no explicit notification. The inner change still raises
                // Reset through OnInnerCollectionChanged.
                _innerCollection.Insert(index, item);
            }
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// 
        /// <param name="index">
        /// The index of the item in the collection.
        /// </param>
        /// 
        /// <returns>
        /// Returns true if the item was successfully removed. Otherwise returns false.
        /// </returns>
        public bool RemoveItemSilently(int index)
        {
            bool result = false;

            // Out-of-range indexes return false instead of throwing.
            if (index >= 0 && index < _innerCollection.Count)
            {
                _innerCollection.RemoveAt(index);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Clears the items in the collection
        /// </summary>
        public void ResetItemsSilently()
        {
            // Clearing the inner collection still raises Reset through OnInnerCollectionChanged.
            _innerCollection.Clear();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// 
        /// <param name="index">
        /// The index of the item to be removed.
        /// </param>
        public void RemoveAt(int index)
        {
            if (index >= 0 && index < _innerCollection.Count)
            {
                _innerCollection.RemoveAt(index);

                this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Clears the items in the collection
        /// </summary>
        public void Clear()
        {
            _innerCollection.Clear();

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Checks if the collection contains the specified item.
        /// </summary>
        /// 
        /// <param name="item">
        /// The item to check.
        /// </param>
        /// 
        /// <returns>
        /// True if the item is found in the collection. Otherwise return False.
        /// </returns>
        public bool Contains(QuoteField item)
        {
            return _innerCollection.Contains(item);
        }

        /// <summary>
        /// Copies elements of the collection to the target array.
        /// </summary>
        /// 
        /// <param name="array">
        /// The target array.
        /// </param>
        /// <param name="arrayIndex">
        /// The index of target array where the copying starts.
        /// </param>
        public void CopyTo(QuoteField[] array, int arrayIndex)
        {
            // Each slot from arrayIndex to the end gets the field whose Position equals the slot's
            // offset from arrayIndex. Slots with no such field are set to null.
            for (int i = arrayIndex; i < array.Length; i++)
            {
                array[i] = this.GetItem(i - arrayIndex);
            }
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        private void ReplaceItem(int index, QuoteField newItem)
        {
            QuoteField oldItem = this.GetItem(index);

            if (index < _innerCollection.Count)
            {
                _innerCollection[index] = newItem;
            }
            else
            {
                this.AddItemSilently(index, newItem);
            }

            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
        }

        private void OnInnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnNotifyCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // Only these actions can change the count. Replace and Move leave it the same.
                    this.OnPropertyChanged("Count");
                    break;
            }

            // "Item[]" is the name WPF bindings use for the indexer, so this refreshes any
            // bindings made through this[int].
            this.OnPropertyChanged("Item[]");

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, args);
            }
        }
    }
}
