/*
 * Looks up the trade actions offered for a strategy or position type in a fixed table that is
 * built once per process. The static constructor fills the table before first use. getMenu scans
 * it without regard to case and hands back a fresh copy of the matching action list, so callers
 * can change what they receive without touching the shared table. A name that matches nothing
 * yields an empty list rather than null.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Tellevex.Ralrivik.Commons.Composition;
    using Tellevex.Ralrivik.Commons.Services.Logging;

    public class TradeTicket
    {
        /// <summary>
        /// The trade menu items available for each strategy.
        /// </summary>
        private static List<TradeMenu> TradeMenuList { get; set; }

        /// <summary>
        /// Initializes static members of the <see cref="TradeTicket"/> class
        /// </summary>
        static TradeTicket()
        {
            // Entries are searched in this order and the first matching name wins, so a duplicate
            // added further down would never be reached. Names are matched ignoring case but
            // otherwise exactly, spaces included, so "LongStock" and "Long Straddle" are separate
            // keys. "Short vs Box" has an empty list, which a caller cannot tell apart from an
            // unknown strategy.
            TradeMenuList = new List<TradeMenu>
            {
                new TradeMenu { Strategy = "Cash Covered Put", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Collar", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Conversion", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Convertible Hedge", MenuItems = new ObservableCollection<string> { "Roll" } },
                new TradeMenu { Strategy = "Covered Call", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Covered Put", MenuItems = new ObservableCollection<string> { "Close Option", "Cover Stock", "Roll" } },
                new TradeMenu { Strategy = "Credit Spread", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Debit Spread", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Hedge Call", MenuItems = new ObservableCollection<string> { "Close Option", "Roll" } },
                new TradeMenu { Strategy = "Long Box Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Long Butterfly Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Long Calendar Butterfly Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Long Calendar Condor Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Long Call", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Long Condor Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Long Put", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Naked Call", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Naked Put", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Protective Put", MenuItems = new ObservableCollection<string> { "Roll" } },
                new TradeMenu { Strategy = "Reverse Conversion", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Box Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Butterfly Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Calendar Iron Butterfly Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Calendar Iron Condor Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Iron Butterfly Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short Iron Condor Spread", MenuItems = new ObservableCollection<string> { "Close Strategy" } },
                new TradeMenu { Strategy = "Short vs Box", MenuItems = new ObservableCollection<string> {} },
                new TradeMenu { Strategy = "Straddle", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },
                new TradeMenu { Strategy = "Long Straddle", MenuItems = new ObservableCollection<string> { "Close Strategy", "Roll" } },

                new TradeMenu { Strategy = "LongStock", MenuItems = new ObservableCollection<string> { "Buy", "Sell" } },
                new TradeMenu { Strategy = "ShortStock", MenuItems = new ObservableCollection<string> { "Buy To Cover", "Sell Short" } },

                new TradeMenu { Strategy = "LongOption", MenuItems = new ObservableCollection<string> { "Buy", "Sell" } },
                new TradeMenu { Strategy = "ShortOption", MenuItems = new ObservableCollection<string> { "Buy To Cover", "Sell Short" } },
                new TradeMenu { Strategy = "Stock", MenuItems = new ObservableCollection<string> { "Buy", "Sell" } },
                new TradeMenu { Strategy = "Option", MenuItems = new ObservableCollection<string> { "Buy", "Sell" } }
            };
        }

        /// <summary>
        /// The strategy argument must not be null: ToLower is called on it at the first comparison,
        /// and the table is never empty.
        /// </summary>
        public static ObservableCollection<string> getMenu(string strategy)
        {
            foreach (TradeMenu menu in TradeMenuList)
            {
                // Both sides are lowered before comparing, so "covered call" or "COVERED CALL"
                // finds the "Covered Call" entry and returns Close Strategy and Roll.
                if (menu.Strategy.ToLower() == strategy.ToLower())
                {
                    // A new collection is built from the stored items, so adding to or clearing
                    // the returned menu leaves the table entry intact for later calls.
                    return new ObservableCollection<string>(menu.MenuItems); 
                }
            }
            // Reached when no entry matches; the caller gets an empty, modifiable collection
            // instead of null.
            return new ObservableCollection<string>();
        }
    }
}
