/*
 * Holds one symbol's quote item and the tick callback, and turns trade prints on that item's quote
 * into Tick objects passed to the callback. Setting QuoteItemData moves the PropertyChanged
 * handlers from the old item to the new one. It listens to the quote directly when one is present.
 * Otherwise it listens to the item, so it can attach to the quote once the item's Quote property
 * is raised. Clean detaches by setting the item to null and drops the callback, so no further
 * ticks are delivered.
 */
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;
using Tellevex.WealthLab.Models;
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Streaming data such as Quote object and callback
    /// </summary>
    public class StreamingData
    {
        #region Private Properties

        /// <summary>
        /// Quote Item object
        /// </summary>
        private QuoteItem _quoteItem;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets callback require by WealthLab to request realtime data
        /// </summary>
        public Action<Tick> Callback { get; set; }

        /// <summary>
        /// Gets or sets Quote Item Data
        /// </summary>
        public QuoteItem QuoteItemData
        {
            get
            {
                return _quoteItem;
            }
            set
            {
                // Assigning the same item again does nothing, so an item never gets a second set
                // of handlers from a repeated assignment.
                if (_quoteItem != value)
                {
                    // Both handlers are removed from the old item because either one may have been
                    // attached, depending on whether its quote existed when it was assigned;
                    // removing a handler that was never added has no effect.
                    if (_quoteItem != null)
                    {
                        if (_quoteItem.Quote != null)
                        {
                            _quoteItem.Quote.PropertyChanged -= new PropertyChangedEventHandler(OnQuotePropertyChanged);
                        }
                        _quoteItem.PropertyChanged -= new PropertyChangedEventHandler(OnQuoteItemPropertyChanged);
                    }

                    _quoteItem = value;
                    if (_quoteItem != null)
                    {
                        // With no quote yet, only the item is watched; OnQuoteItemPropertyChanged
                        // hooks the quote when it arrives.
                        if (_quoteItem.Quote != null)
                        {
                            _quoteItem.Quote.PropertyChanged += new PropertyChangedEventHandler(OnQuotePropertyChanged);
                        }
                        else
                        {
                            _quoteItem.PropertyChanged += new PropertyChangedEventHandler(OnQuoteItemPropertyChanged);
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clean Up Quote Item for quitting application should terminate quite fast
        /// </summary>
        public void Clean()
        {
            // Going through the property setter runs its unhook path, so the old item and quote
            // stop calling into this object.
            QuoteItemData = null;
            Callback = null;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Handler when Quote Item has changed
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event Arguement</param>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Removing before adding keeps a single OnQuotePropertyChanged subscription on the
            // quote even if "Quote" is raised more than once.
            if (e.PropertyName.Equals("Quote") && 
                QuoteItemData != null && 
                QuoteItemData.Quote != null)
            {
                QuoteItemData.Quote.PropertyChanged -= new PropertyChangedEventHandler(OnQuotePropertyChanged);
                QuoteItemData.Quote.PropertyChanged += new PropertyChangedEventHandler(OnQuotePropertyChanged);
            }
        }

        /// <summary>
        /// Handler when Quote Item's Quote has changed
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event Arguement</param>
        private void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only time-and-sale changes produce ticks; other quote property changes are ignored.
            if (e.PropertyName.Equals("TimeAndSaleInfo"))
            {
                var quote = sender as Quote;
                var timeAndSaleInfo = e as Quote.TimeAndSalePropertyChangedEventArgs;
                // A tick is built only for a print that is not a trade correction and has both a
                // price and a date, and only while a callback is set, so nothing fires after
                // Clean.
                if (Callback != null &&
                    quote != null &&
                    timeAndSaleInfo != null &&
                    timeAndSaleInfo.Value.IsTradeCorrectionTick == false &&
                    timeAndSaleInfo.Value.Price.HasValue &&
                    timeAndSaleInfo.Value.Date.HasValue)
                {
                    // Price and timestamp come from the print itself, while Volume is read from
                    // the quote's own Volume property and cast to double.
                    var tick = new Tick()
                    {
                        Symbol = quote.Security.Symbol,
                        TickValue = timeAndSaleInfo.Value.Price.Value,
                        TimeStamp = timeAndSaleInfo.Value.Date.Value,
                        Volume = (double)quote.Volume
                    };

                    // The callback runs synchronously inside the PropertyChanged notification that
                    // raised the print.
                    Callback(tick);
                }
            }
        }
        #endregion
    }
}
