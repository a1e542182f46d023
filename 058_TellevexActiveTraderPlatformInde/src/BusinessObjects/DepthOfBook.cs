/*
 * Keeps the ask and bid sides of one symbol's order book as observable collections of price-level
 * items, so bound views update as levels change. Initialize fills each side with a given number of
 * blank items, which callers then update in place. Clear empties both sides and sets them to null.
 * UpdateColorGroups ranks each side's items by the first five distinct prices in list order and
 * stores that rank on each item as its color group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class DepthOfBook : ObservableObject
    {
        private const int DEPTH_OF_BOOK_SIZE = 25;

        private ObservableCollection<DepthOfBookItem> _bidDepthOfBook = null;
        private ObservableCollection<DepthOfBookItem> _askDepthOfBook = null;

        public DepthOfBook(string symbol)
        {
            this.Symbol = symbol;

            this.AskDepthOfBook = new ObservableCollection<DepthOfBookItem>();
            this.BidDepthOfBook = new ObservableCollection<DepthOfBookItem>();
        }

        /// <summary>
        /// Appends blank items without removing existing ones, so calling it twice doubles each
        /// side. It needs both collections to exist, and after Clear they do not.
        /// </summary>
        public void Initialize(int askDepthOfBookSize, int bidDepthOfBookSize)
        {
            for (int i = 0; i < askDepthOfBookSize; i++)
            {
                DepthOfBookItem tempDepthOfBookItem = new DepthOfBookItem();
                this.AskDepthOfBook.Add(tempDepthOfBookItem);
            }

            for (int i = 0; i < bidDepthOfBookSize; i++)
            {
                DepthOfBookItem tempDepthOfBookItem = new DepthOfBookItem();
                this.BidDepthOfBook.Add(tempDepthOfBookItem);
            }
        }

        /// <summary>
        /// Event args are built once and reused on each raise; the AskDepthOfBook setter uses this
        /// one.
        /// </summary>
        private static readonly PropertyChangedEventArgs AskDepthOfBookChangedEventArgs = new PropertyChangedEventArgs("AskDepthOfBook");
        public ObservableCollection<DepthOfBookItem> BidDepthOfBook
        {
            get
            {
                return this._bidDepthOfBook;
            }
            set
            {
                this._bidDepthOfBook = value;
                RaisePropertyChanged(BidDepthOfBookChangedEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs BidDepthOfBookChangedEventArgs = new PropertyChangedEventArgs("BidDepthOfBook");
        public ObservableCollection<DepthOfBookItem> AskDepthOfBook
        {
            get
            {
                return this._askDepthOfBook;
            }

            set
            {
                this._askDepthOfBook = value;
                RaisePropertyChanged(AskDepthOfBookChangedEventArgs);
            }
        }

        public string Symbol
        {
            get;
            private set;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        /// <summary>
        /// Each collection is emptied before it is dropped, so a view still holding it sees no
        /// rows. Setting null then raises the property change.
        /// </summary>
        public void Clear()
        {
            this.Symbol = string.Empty;

            if (this.AskDepthOfBook != null)
            {
                this.AskDepthOfBook.Clear();
                this.AskDepthOfBook = null;
            }

            if (this.BidDepthOfBook != null)
            {
                this.BidDepthOfBook.Clear();
                this.BidDepthOfBook = null;
            }
        }

        public void UpdateColorGroups()
        {
            UpdateColorGroup(AskDepthOfBook);
            UpdateColorGroup(BidDepthOfBook);
        }

        /// <summary>
        /// Expects the list already sorted best price first, since rank follows list order. Prices
        /// 10.5, 10.5, 10.4, 10.3, 10.2, 10.1, 10.0 get groups 0, 0, 1, 2, 3, 4, 4. A null list, as
        /// left by Clear, throws.
        /// </summary>
        public static void UpdateColorGroup(IList<DepthOfBookItem> sortedDepthOfBook)
        {
            List<double> top5Prices = new List<double>();
            foreach (DepthOfBookItem depthOfBookItem in sortedDepthOfBook)
            {
                // The first occurrence of a price is only added while there are fewer than 5 entries.
                if (top5Prices.Count < 5 && !top5Prices.Contains(depthOfBookItem.Price))
                {
                    top5Prices.Add(depthOfBookItem.Price);
                }

                // O(n) but small list
                int price = top5Prices.IndexOf(depthOfBookItem.Price);

                // A price past the first five distinct ones is not found, so it shares group 4
                // with the fifth price.
                depthOfBookItem.ColorGroup = (price == -1) ? 4 : price;
            }
        }
    }
}
