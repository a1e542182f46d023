namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using BusinessObjects;
    using DataServices;

    /// <summary>
    /// Handles interaction with the Directed Trade view
    /// </summary>
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        #region Constants
        private static string NoAccountSelectedMessage = "Select an account";
        private static string NoSymbolMessage = "Enter a symbol";
        private static string NoExpirationDaeSelectedMessage = "Select an expiration";
        private static string NoStrikePriceSelectedMessage = "Select strike price";
        private static string NoSubTypeSelectedMessage = "Select call or put";

        private static string CurrenciesNotSupported = "Currencies not supported";
        private static string InternationalsNotSupported = "International symbols not supported";
        private static string MFsNotSupported = "Mutual funds not supported";

        private static readonly PropertyChangedEventArgs SymbolChangedEventArgs = new PropertyChangedEventArgs("Symbol");
        private static readonly PropertyChangedEventArgs ExpirationDatesChangedEventArgs = new PropertyChangedEventArgs("ExpirationDates");
        private static readonly PropertyChangedEventArgs AvailableStrikesChangedEventArgs = new PropertyChangedEventArgs("AvailableStrikes");
        private static readonly PropertyChangedEventArgs OptionQuoteItemChangedEventArgs = new PropertyChangedEventArgs("OptionQuoteItem");
        private static readonly PropertyChangedEventArgs ExpirationDateChangedEventArgs = new PropertyChangedEventArgs("ExpirationDate");
        private static readonly PropertyChangedEventArgs StrikeChangedEventArgs = new PropertyChangedEventArgs("Strike");
        private static readonly PropertyChangedEventArgs SubTypeChangedEventArgs = new PropertyChangedEventArgs("SubType");
        private static readonly PropertyChangedEventArgs DTSelectedSecurityTypeChangedEventArgs = new PropertyChangedEventArgs("DTSelectedSecurityType");
        private static readonly PropertyChangedEventArgs OptionLegInfoChangedEventArgs = new PropertyChangedEventArgs("OptionLegInfo");
        private static readonly PropertyChangedEventArgs IsAdjustedOptionChangedEventArgs = new PropertyChangedEventArgs("IsAdjustedOption");
        private static readonly PropertyChangedEventArgs SharesColumnLabelChangedEventArgs = new PropertyChangedEventArgs("SharesColumnLabel");
        private static readonly PropertyChangedEventArgs MarketColumnLabelChangedEventArgs = new PropertyChangedEventArgs("MarketColumnLabel");
        private static readonly PropertyChangedEventArgs CurrentDirectedTradePresetListChangedEventArgs = new PropertyChangedEventArgs("CurrentDirectedTradePresetList");
        private static readonly PropertyChangedEventArgs IsBookSortedByPriceChangedEventArgs = new PropertyChangedEventArgs("IsBookSortedByPrice");
        private static readonly PropertyChangedEventArgs IsEquityResearchEventArgs = new PropertyChangedEventArgs("EquityResearch");
        private static readonly PropertyChangedEventArgs IncrementValueEventArgs = new PropertyChangedEventArgs("IncrementValue");
        private static readonly PropertyChangedEventArgs ShowHTBInfoChangedEventArg = new PropertyChangedEventArgs("ShowHTBInfo");
        private static readonly PropertyChangedEventArgs ShowHTBInfoInPreviewChangedEventArg = new PropertyChangedEventArgs("ShowHTBInfoInPreview");
        private static readonly PropertyChangedEventArgs ShowHTBLabelOrToolTipChangedEventArg = new PropertyChangedEventArgs("ShowHTBLabelOrToolTip");
        private static readonly PropertyChangedEventArgs ShowHTBInfoInReplaceChangedEventArg = new PropertyChangedEventArgs("ShowHTBInfoInReplace");
        private static readonly PropertyChangedEventArgs CanCustomerTradeOptionChangedEventArgs = new PropertyChangedEventArgs("CanCustomerTradeOption");
        private static readonly PropertyChangedEventArgs CurrentContractTypeChangedEventArgs = new PropertyChangedEventArgs("CurrentContractType");
        private static readonly PropertyChangedEventArgs ShowContractTypePropertyChangedEventArgs = new PropertyChangedEventArgs("ShowContractType");

        /// <summary>
        /// variable used to raise the events PropertyChanged of the Symbol, ShowContractType and CurrentContractType properties
        /// </summary>
        private static PropertyChangedEventArgs[] _symbolPropertyEventArgsArray = new[] {
                                                                                          new PropertyChangedEventArgs("Symbol"),
                                                                                          new PropertyChangedEventArgs("ShowContractType"),
                                                                                          new PropertyChangedEventArgs("CurrentContractType") };
        #endregion


        #region IDirectedTradeViewModel Properties

        /// <summary>
        /// IContextViewModel implementation
        /// </summary>
        IContextViewModel IDirectedTradeViewModel.ContextViewModel
        {
            get
            {
                return ContextViewModel;
            }

            set
            {
                ContextViewModel = value;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method sorts the passed orderbook item as per the customer book sorting preferences (user localstore setting)
        /// </summary>
        private void SortTopOfBookAsPerCustomerPreferences()
        {
            // Sorting the BOOK
            switch (DTPreferences.BookSortBy)
            {
                // Price mode sorts asks up and bids down, so the best price of each side is first,
                // then DepthOfBook.UpdateColorGroup sets the highlight groups from that order.
                case BOOK_SORTBY_PRICE:
                    if (_askTopOfBook != null)
                    {
                        _askTopOfBook.Sort(_ascendingPriceSort);
                        DepthOfBook.UpdateColorGroup(_askTopOfBook);
                    }

                    if (_bidTopOfBook != null)
                    {
                        _bidTopOfBook.Sort(_descendingPriceSort);
                        DepthOfBook.UpdateColorGroup(_bidTopOfBook);
                    }
                    break;

                // In exchange mode the rows are sorted by name, so the best price can sit in any
                // row and is found by scanning instead of taking the first item.
                case BOOK_SORTBY_EXCHANGE:

                    // sort BOOK items in ascending order by their exchange names
                    if (_askTopOfBook != null)
                    {
                        // Stays 0 when no ask has a positive price; every row then gets group 5
                        // and none is highlighted.
                        double bestAskPrice = 0D;

                        _askTopOfBook.Sort(_ascendingExchangeNameSort);
                        
                        // find out the best ask from the items having positive price
                        IEnumerable<DepthOfBookItem> itemsWithPositivePrice = _askTopOfBook.Where(item => item.Price > 0);

                        // Zero-priced asks are left out so they can't be taken as the minimum;
                        // e.g. asks 0, 10.05, 10.02 give a best ask of 10.02.
                        if ((null != itemsWithPositivePrice) && (0 < itemsWithPositivePrice.Count()))
                        {
                            // Every row whose price equals this minimum gets group 6, so ties on
                            // several exchanges are all highlighted.
                            bestAskPrice = itemsWithPositivePrice.Min(item => item.Price);
                        }

                        // update color group value of all ask BOOK items
                        _askTopOfBook.ForEach((DepthOfBookItem item) => { item.ColorGroup = (0 < bestAskPrice) ? ((item.Price == bestAskPrice) ? 6 : 5) : 5; });
                    }

                    if (_bidTopOfBook != null)
                    {
                        // Bids need no positive filter because Max already ignores zeros unless
                        // every price is zero, and a best bid of 0 makes every row group 5.
                        double bestBidPrice = 0D;

                        _bidTopOfBook.Sort(_ascendingExchangeNameSort);

                        // find out the best bid 
                        if (_bidTopOfBook.Count > 0)
                        {
                            bestBidPrice = _bidTopOfBook.Max(item => item.Price);
                        }

                        // update color group value of all bid BOOK items
                        _bidTopOfBook.ForEach((DepthOfBookItem item) => { item.ColorGroup = (0 < bestBidPrice) ? ((item.Price == bestBidPrice) ? 6 : 5) : 5; });
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Used to initialze the marketplace list.
        /// </summary>
        /// <param name="exchangeQuoteList"></param>
        private void InitializeMarketPlaceData(List<Quote> exchangeQuoteList)
        {
            // When the quote list is null or empty nothing is added, not even the Auto entry, so
            // the route list stays as it was.
            if (null != exchangeQuoteList && exchangeQuoteList.Count > 0)
                {
                    //Add the Auto marketplace.
                    MarketplaceData md = new MarketplaceData()
                    {
                        MarketplaceFullName = AutoMarketplace
                        , RoutingCode = AutoMarketplace
                        , Marketplace = AutoMarketplace
                        , IsStopLimitAccepted = true
                        , IsAonAvailable = true
                        , IsGoodTilCanceledAvailable = true
                        , IsFokAvailable = true
                        , IsMarketAccepted = true
                        , IsLimitAccepted = true
                        , IsTrailingStopAccepted = true
                        , IsTrailingLimitAccepted = true
                        , IsDayAvailable = true
                        , IsIocAvailable = true
                    };

                    // Auto is added before the exchange routes, so it is always the first route in
                    // the list, and it allows every order type and time-in-force.
                    _marketPlaceList.Add(md);

                        // create a marketplace data list from the given exchangeQuoteList
                        foreach (Quote quote in exchangeQuoteList)
                        {
                            // Each exchange entry carries only its code and short name;
                            // Trade.SetMarketPlaceData then fills in which order types and
                            // time-in-force values that route accepts.
                            md = new MarketplaceData()
                            {
                                RoutingCode = quote.ExchangeCode
                                , Marketplace = quote.ExchangeShortName
                            };

                            // Fill the marketplace permissions
                            Trade.SetMarketPlaceData(md);

                            // Entries are appended, so calling this again without clearing
                            // _marketPlaceList gives duplicate routes.
                            _marketPlaceList.Add(md);
                        }
                }
        }
        #endregion

        /// <summary>
        /// This class is used to sort list of book items having String type strike prices
        /// </summary>
        class SortStrikPrices : IComparer<String>
        {
            #region IComparer<String> Members
            
            /// <summary>
            /// This methos helps to do the sort comparison between two list items which usually are strikePrice values (which are all strings)
            /// </summary>
            /// <param name="firstStrike">first strike value</param>
            /// <param name="secondStrike">second strike value</param>
            /// <returns>value to be used as comparison result</returns>
            public int Compare(String firstStrike, String secondStrike)
            {
                double firstStrikePrice;
                double secondStrikePrice;

                // check if firstStrike is an adjusted option
                int adjustedOptionIndex = firstStrike.IndexOf(" Adj");

                if (adjustedOptionIndex != -1)
                {
                    // TryParse output is not checked; text that won't parse becomes 0 and sorts
                    // ahead of all positive strikes.
                    double.TryParse(firstStrike.Substring(0, adjustedOptionIndex), out firstStrikePrice);
                }
                else
                {
                    double.TryParse(firstStrike, out firstStrikePrice);
                }

                // check if secondStrike is an adjusted option
                adjustedOptionIndex = secondStrike.IndexOf(" Adj");

                if (adjustedOptionIndex != -1)
                {
                    double.TryParse(secondStrike.Substring(0, adjustedOptionIndex), out secondStrikePrice);
                }
                else
                {
                    double.TryParse(secondStrike, out secondStrikePrice);
                }

                // Compared as numbers, not strings, so "5" sorts before "10".
                return firstStrikePrice.CompareTo(secondStrikePrice);
            }
            #endregion
        }

        #region IComparer DepthOfBookItem Methods
        /// <summary>
        /// This class is used to sort list of book items having double type price
        /// </summary>
        class DescendingPriceSort : IComparer<DepthOfBookItem>
        {
            #region IComparer<DepthOfBookItem> Members
            
            /// <summary>
            /// This method helps to do the sort comparison between two list items
            /// </summary>
            /// <param name="firstItem">first book item</param>
            /// <param name="secondItem">second book item</param>
            /// <returns>value to be used as comparison result</returns>
            public int Compare(DepthOfBookItem firstItem, DepthOfBookItem secondItem)
            {
                // Reversed operands give a descending order, so the highest bid comes first;
                // prices are compared with double.CompareTo, which handles equal prices as 0.
                return secondItem.Price.CompareTo(firstItem.Price);
            }
            #endregion
        }

        /// <summary>
        /// This class is used to sort list of book items having double type price
        /// </summary>
        class AscendingPriceSort : IComparer<DepthOfBookItem>
        {
            #region IComparer<DepthOfBookItem> Members

            /// <summary>
            /// This method helps to do the sort comparison between two list items
            /// </summary>
            /// <param name="firstItem">first book item</param>
            /// <param name="secondItem">second book item</param>
            /// <returns>value to be used as comparison result</returns>
            public int Compare(DepthOfBookItem firstItem, DepthOfBookItem secondItem)
            {
                int value = 0;

                // A zero price is pushed to the end of the ascending order, so exchanges with no
                // ask don't sort ahead of the lowest real ask. Two zero prices compare as equal.
                if (firstItem.Price == 0.0D && secondItem.Price == 0.0D)
                {
                    value = 0;
                }
                else if (firstItem.Price == 0.0D)
                {
                    // to put first book item last in the sequence
                    value = 1;
                }
                else if (secondItem.Price == 0.0D)
                {
                    // to put second book item last in the sequence
                    value = -1;
                }
                else
                {
                    // Both prices are non-zero here, so plain numeric order applies; the lowest
                    // ask comes first, e.g. 10.02 before 10.05.
                    value = firstItem.Price.CompareTo(secondItem.Price);
                }

                return value;
            }
            #endregion
        }

        /// <summary>
        /// This class is used to sort list of book items by their market (exchange) name
        /// </summary>
        class AscendingExchangeNameSort : IComparer<DepthOfBookItem>
        {
            #region IComparer<DepthOfBookItem> Members

            /// <summary>
            /// This method helps to do the sort comparison between two list items
            /// </summary>
            /// <param name="firstItem">first book item</param>
            /// <param name="secondItem">second book item</param>
            /// <returns>value to be used as comparison result</returns>
            public int Compare(DepthOfBookItem firstItem, DepthOfBookItem secondItem)
            {
                // String.CompareTo compares by the current culture and throws if the first item's
                // Market is null.
                return firstItem.Market.CompareTo(secondItem.Market);
            }
            #endregion
        }

        /// <summary>
        /// DT VM version of PropertyChangedEventArgs for the Accounts property, flags whether only the account order changed
        /// </summary>
        private class AccountsPropertyChangedEventArgs : PropertyChangedEventArgs
        {
            /// <summary>
            /// The flag lets a listener tell apart a change that only reordered the accounts from
            /// one that changed the set.
            /// </summary>
            public AccountsPropertyChangedEventArgs(Boolean orderChangeOnly) : base("Accounts")
            {
                AccountOrderChangeOnly = orderChangeOnly;
            }

            public Boolean AccountOrderChangeOnly { get; private set; }
        }
        #endregion
    }
}
