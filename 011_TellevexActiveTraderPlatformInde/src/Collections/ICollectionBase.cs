namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// An observable list that keeps its own item order (LiquidQuoteOrderedCollection): items can
    /// be moved, and changed without notification when a batch of changes is followed by a reset.
    /// </summary>
    public interface ICollectionBase<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        int GetCount();

        T GetItem(int index);

        bool RemoveItem(int index);

        void MoveItem(int oldIndex, int newIndex);

        void MoveItemToEnd(T item);

        void Refresh();

        void AddItemSilently(int index, T item);

        bool RemoveItemSilently(int index);

        void ResetItemsSilently();
    }
}
