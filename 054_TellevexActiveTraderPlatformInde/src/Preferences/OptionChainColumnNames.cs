/*
 * Supplies the fixed set of option chain columns offered for selection, parsed once from an
 * embedded XML list into observable column objects. GetAllColumns caches the parsed list in a
 * public static field. Every caller therefore shares the same instances, and selection or enabled
 * state set by one caller is seen by all the others. Each column object implements the shuttle box
 * item contract and raises property change notifications, so bound views follow IsSelected,
 * IsEnabled and Children.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    public static class OptionChainColumnNames
    {
        /// <summary>
        /// Each column element has an id, which becomes ColumnID, and a desc, which becomes the
        /// display text. The element order here is the order of the returned list.
        /// </summary>
        private const string ALL_COLUMNS = @"<columns>
                                            <column id=""Symbol"" desc=""Symbol"" />
                                            <column id=""LastPrice"" desc=""Last"" />
                                            <column id=""NetChange"" desc=""Chg"" />
                                            <column id=""PercentChange"" desc=""%Chg "" />
                                            <column id=""BidPrice"" desc=""Bid"" />
                                            <column id=""AskPrice"" desc=""Ask"" />                                           
                                            <column id=""BidSize"" desc=""Bid Size"" />
                                            <column id=""AskSize"" desc=""Ask Size"" />
                                            <column id=""Volume"" desc=""Volume"" />
                                            <column id=""OpenInterest"" desc=""Open Int"" />
                                            <column id=""DayHighPrice"" desc=""Day High"" />
                                            <column id=""DayLowPrice"" desc=""Day Low"" />
                                            <column id=""LifeOfContractHighPrice"" desc=""Contract High"" />
                                            <column id=""LifeOfContractLowPrice"" desc=""Contract Low"" />
                                            <column id=""OpenPrice"" desc=""Open"" />
                                            <column id=""Delta"" desc=""Delta"" />
                                            <column id=""Gamma"" desc=""Gamma"" />
                                            <column id=""Vega"" desc=""Vega"" />
                                            <column id=""Theta"" desc=""Theta"" />
                                            <column id=""Rho"" desc=""Rho"" />
                                            <column id=""IVBid"" desc=""IV Bid"" />
                                            <column id=""IVAsk"" desc=""IV Ask"" />
                                            <column id=""IVMid"" desc=""IV Mid"" />
                                            <column id=""IntrinsicValue"" desc=""Intrinsic Value"" />
                                            <column id=""TimeValue"" desc=""Time Value"" />
                                            </columns>";

        /// <summary>
        /// Cached on first call. The query is materialized into a list, so every enumeration
        /// returns the same column objects, and selection state is kept between
        /// enumerations.
        /// </summary>
        public static IEnumerable<IOptionChainColumnInfo> _allColumnInfo;
        /// <summary>
        /// The first call parses and stores the list; later calls return the stored list without
        /// parsing again. If the field is set back to null, the next call rebuilds the list with
        /// new objects and any selection state is lost.
        /// </summary>
        public static IEnumerable<IOptionChainColumnInfo> GetAllColumns()
        {
            if (_allColumnInfo == null)
            {
                // Elements with no id attribute, or an empty one, are skipped. Each kept element
                // must also have a desc attribute, because its Value is read without a null check.
                _allColumnInfo = (from c in XElement.Parse(ALL_COLUMNS).Elements("column")
                                 where c.Attribute("id") != null && !string.IsNullOrEmpty(c.Attribute("id").Value)
                                 select new OptionChainColumnInfo
                                 {
                                     ColumnID = c.Attribute("id").Value,
                                     Text = c.Attribute("desc").Value,
                                 } as IOptionChainColumnInfo).ToList();
            }

            return _allColumnInfo;
        }

        /// <summary>
        /// Column contract that combines the shuttle box item members with change notification and
        /// adds the ColumnID key.
        /// </summary>
        public interface IOptionChainColumnInfo : IShuttleBoxItem, INotifyPropertyChanged
        {
            string ColumnID { get; set; }
        }

        public class OptionChainColumnInfo : ObservableObject, IOptionChainColumnInfo
        {
            /// <summary>
            /// ColumnID and Text are plain auto properties that raise no change notification, so
            /// changes to them after binding are not announced.
            /// </summary>
            public string ColumnID { get; set; }

            #region IShuttleBoxItem Members

            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // Raises the event only when the value actually changes, so setting the same
                    // value twice raises it once at most.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }

            private bool _isEnabled;
            public bool IsEnabled
            {
                get
                {
                    return _isEnabled;
                }
                set
                {
                    // Unlike IsSelected, this raises IsEnabled on every set, even when the value
                    // does not change.
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }

            public string Text { get; set; }

            /// <summary>
            /// False for both a null and an empty collection.
            /// </summary>
            public bool HasChildren { get { return Children != null && Children.Count > 0; } }
            private System.Collections.ObjectModel.ObservableCollection<IShuttleBoxItem> _children;
            public System.Collections.ObjectModel.ObservableCollection<IShuttleBoxItem> Children
            {
                get { return _children; }
                set
                {
                    // Only assigning a different collection raises Children. Adding or removing
                    // items in the current collection is reported by that collection's own events
                    // instead.
                    if (_children != value)
                    {
                        _children = value;
                        RaisePropertyChanged("Children");
                    }
                }
            }

            #endregion
        }
    }


}
