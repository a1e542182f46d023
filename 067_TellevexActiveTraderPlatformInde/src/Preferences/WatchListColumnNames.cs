/*
 * Supplies the catalogue of selectable watch-list columns as shuttle-box items. An embedded XML
 * string lists each column's id and display text. GetAllColumns parses it on first use and keeps
 * the resulting query in a static field. The Symbol column comes back selected and disabled, and
 * all others come back enabled and unselected. WatchlistColumnInfo raises change notifications
 * through ObservableObject so bound views follow IsSelected, IsEnabled and Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    public static class WatchListColumnNames
    {
        /// <summary>
        /// Element order here is the order in which GetAllColumns yields columns. The id is the key
        /// and desc becomes Text verbatim, so ids containing spaces such as "IV Bid" and the
        /// trailing space in "%Chg " are kept. Every column needs a desc attribute, because the
        /// projection reads it without a null check.
        /// </summary>
        const string ALL_COLUMNS = @"<columns>
                                            <column id=""Symbol"" desc=""Symbol"" />
                                            <column id=""Description"" desc=""Description"" />
                                            <column id=""Last"" desc=""Last"" />
                                            <column id=""LastSize"" desc=""Last Size"" />
                                            <column id=""LastExchange"" desc=""Last Exch"" />
                                            <column id=""Tick"" desc=""Tick"" />
                                            <column id=""Change"" desc=""Chg"" />
                                            <column id=""PercentChange"" desc=""%Chg "" />
                                            <column id=""Bid"" desc=""Bid"" />
                                            <column id=""BidSize"" desc=""Bid Size"" />
                                            <column id=""BidExchange"" desc=""Bid Exch"" />
                                            <column id=""Ask"" desc=""Ask"" />
                                            <column id=""AskSize"" desc=""Ask Size"" />
                                            <column id=""AskExchange"" desc=""Ask Exch"" />
                                            <column id=""Volume"" desc=""Volume"" />
                                            <column id=""VWAP"" desc=""VWAP"" />
                                            <column id=""10DayVolume"" desc=""10-Day Vol"" />
                                            <column id=""90DayVolume"" desc=""90-Day Vol"" />
                                            <column id=""News"" desc=""News"" />
                                            <column id=""OpenPrice"" desc=""Open"" />
                                            <column id=""DayRange"" desc=""Day Range"" />
                                            <column id=""ClosePrice"" desc=""Prev Close"" />
                                            <column id=""CloseDate"" desc=""Close Date"" />
                                            <column id=""YearRange"" desc=""52 Wk Range"" />
                                            <column id=""YearHighDate"" desc=""52 Hi Date"" />
                                            <column id=""YearLoDate"" desc=""52 Lo Date"" />
                                            <column id=""PERatio"" desc=""P/E"" />
                                            <column id=""EPS"" desc=""EPS"" />
                                            <column id=""Dividend"" desc=""Dividend"" />
                                            <column id=""DividendDate"" desc=""Div Date"" />
                                            <column id=""ExDividendDate"" desc=""Div Ex Date"" />
                                            <column id=""DividendNative"" desc=""Local Div"" />
                                            <column id=""Yield"" desc=""Yield"" />
                                            <column id=""SplitFactor"" desc=""Split"" />
                                            <column id=""BlockTrades"" desc=""Block Trades"" />
                                            <column id=""BlockTradeVolume"" desc=""Block Vol"" />
                                            <column id=""StrikePrice"" desc=""Strike Price"" />
                                            <column id=""ExpirationDate"" desc=""Expiration"" />
                                            <column id=""CallPutFlag"" desc=""Call/Put"" />
                                            <column id=""ContractRange"" desc=""Contract Range"" />
                                            <column id=""OpenInterest"" desc=""Open Int"" />
                                            <column id=""Quantity"" desc=""Quantity"" />
                                            <column id=""PurchasePrice"" desc=""Purchase Price"" />
                                            <column id=""PositionCostBasis"" desc=""Basis"" />
                                            <column id=""MarketValue"" desc=""Value"" />
                                            <column id=""CloseQuantity"" desc=""Close Qty"" />
                                            <column id=""CloseValue"" desc=""Close Value"" />
                                            <column id=""TodaysGainLoss"" desc=""Tdy G/L"" />
                                            <column id=""TodaysGainLossPercentage"" desc=""Tdy % G/L"" />
                                            <column id=""GainLoss"" desc=""G/L"" />
                                            <column id=""GainLossPercentage"" desc=""% G/L"" />
                                            <column id=""AccountType"" desc=""Type"" />
                                            <column id=""AccountName"" desc=""Account"" />
                                            <column id=""BasketIndicator"" desc=""Basket"" />
                                            <column id=""PrimaryExchange"" desc=""Primary"" />
                                            <column id=""Currency"" desc=""Currency"" />
                                            <column id=""HouseRequirementPercentage"" desc=""Margin Req"" />
                                            <column id=""Condition"" desc=""Cond"" />
                                            <column id=""UPC"" desc=""UPC"" />
                                            <column id=""FinancialStat"" desc=""FSI"" />
                                            <column id=""FactorAmount"" desc=""Current Factor"" />
                                            <column id=""FaceAmount"" desc=""Current Face"" />
                                            <column id=""Notes"" desc=""Notes"" />
                                            <column id=""LastActivityTime"" desc=""As of Trade Date/Time"" />
                                            <column id=""Delta"" desc=""Delta"" />
                                            <column id=""Gamma"" desc=""Gamma"" />
                                            <column id=""Vega"" desc=""Vega"" />
                                            <column id=""Theta"" desc=""Theta"" />
                                            <column id=""Rho"" desc=""Rho"" />
                                            <column id=""IV Bid"" desc=""IV Bid"" />
                                            <column id=""IV Ask"" desc=""IV Ask"" />
                                            <column id=""IV Mid"" desc=""IV Mid"" />
                                            <column id=""IntrinsicValue"" desc=""Intrinsic Value"" />
                                            <column id=""TimeValue"" desc=""Time Value"" />
                                            <column id=""Sector"" desc=""Sector"" />
                                            <column id=""IndustryGroup"" desc=""Industry Group"" />
                                            <column id=""Industry"" desc=""Industry"" />
                                            <column id=""SubIndustry"" desc=""Sub-Industry"" />                                           
                                            </columns>";


        /// <summary>
        /// A null value means the catalogue has not been built yet. The field is public and
        /// writable, so assigning it elsewhere replaces what GetAllColumns returns. Access to it
        /// has no locking.
        /// </summary>
        public static IEnumerable<IWatchlistColumnInfo> _allColumnInfo;
        public static IEnumerable<IWatchlistColumnInfo> GetAllColumns()
        {
            if ( _allColumnInfo == null )
            {
                // XElement.Parse runs once, here, but Elements, Where and Select are deferred.
                // Each enumeration of the cached value therefore creates fresh WatchlistColumnInfo
                // objects, and an IsSelected change made on objects from one enumeration is not
                // seen in the next.
                _allColumnInfo =
                    XElement.Parse(ALL_COLUMNS)
                        .Elements("column")
                            .Where(c => { return c.Attribute("id") != null && !String.IsNullOrEmpty(c.Attribute("id").Value); } )
                                .Select(c => 
                                    new WatchlistColumnInfo()
                                    {
                                        ColumnID = c.Attribute("id").Value,
                                        Text = c.Attribute("desc").Value,
                                        IsEnabled = c.Attribute("id").Value != "Symbol",
                                        IsSelected = c.Attribute("id").Value == "Symbol"
                                    }).Cast<IWatchlistColumnInfo>();
            }

            return _allColumnInfo;
        }

        /// <summary>
        /// A column entry usable by shuttle-box controls. ColumnID and Text are plain
        /// auto-properties and raise no notification when set.
        /// </summary>
        public class WatchlistColumnInfo : Tellevex.Kali.Common.PAL.ObservableObject, IWatchlistColumnInfo
        {
            public String ColumnID { get; set; }

            private bool _isSelected = false;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // Raises IsSelected only when the value actually changes, which avoids
                    // redundant refreshes.
                    if ( _isSelected != value )
                    {
                        _isSelected = value;
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }

            private bool _isEnabled = false;
            public bool IsEnabled
            {
                get
                {
                    return _isEnabled;
                }
                set
                {
                    // Unlike IsSelected, this setter notifies on every assignment, even when the
                    // value is unchanged.
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }

            public string Text
            {
                get;
                set;
            }

            public bool HasChildren
            {
                // HasChildren is computed on each read. Setting Children raises only "Children",
                // and adding items to the collection raises nothing on this object, so bindings to
                // HasChildren are not refreshed by this class.
                get { return Children != null && Children.Count > 0; }
            }

			/// <summary>
			/// Starts null. GetAllColumns never sets it, so columns from the catalogue report
			/// HasChildren as false.
			/// </summary>
			private System.Collections.ObjectModel.ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.IShuttleBoxItem> _children;
			public System.Collections.ObjectModel.ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.IShuttleBoxItem> Children
			{
                get { return _children; }
                set
                {
                    if ( _children != value )
                    {
                        _children = value;
                        RaisePropertyChanged("Children");
                    }
                }
			}
        }

        /// <summary>
        /// Adds the column key to the shuttle-box item contract. GetAllColumns exposes its objects
        /// through this interface.
        /// </summary>
        public interface IWatchlistColumnInfo : Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.IShuttleBoxItem
        {
            String ColumnID { get; set; }
        } 
    }
}
