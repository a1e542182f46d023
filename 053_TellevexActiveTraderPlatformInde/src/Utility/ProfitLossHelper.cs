/*
 * Maps option strategy names and kinds to the data the profit and loss logic uses, all held in
 * static tables built once when the class is first used. Strategy names from option analytics
 * become either an OptionStrategy value or the local StrategyType through two string-keyed maps,
 * each falling back to Custom for unknown names. A StrategyType gives a leg count and, for
 * multi-leg kinds, a per-leg table of trade actions that keeps the legs' actions consistent when
 * one leg changes. The tables are not changed after initialization, but GetStrategies hands out
 * the shared list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class ProfitLossHelper
    {
        #region Enums & Structs

        /// <summary>
        /// Values count up from 0 in declaration order, so inserting a member shifts the numbers of
        /// all later members; SingleLegStrategy is an alias that shares 0 with CallsAndPuts.
        /// </summary>
        public enum StrategyType
        {
            CallsAndPuts = 0,
            Butterfly,
            BuyWrite,
            Collar,
            Combo,
            Condor,
            Custom,
            Roll,
            Spread,
            Straddle,
            Stock,
            Unpaired,
            // The name callers use for the single-leg (calls and puts) strategy.
            SingleLegStrategy = CallsAndPuts
        }


        /// <summary>
        /// One selectable strategy entry: the enum key, a code string and a description, all three
        /// still settable after construction.
        /// </summary>
        public class StrategyItem
        {
            public StrategyItem(StrategyType key, string code, string desc)
            {
                Key = key;
                Code = code;
                Description = desc;
            }

            public StrategyType Key
            {
                get;
                set;
            }

            public string Code
            {
                get;
                set;
            }

            public string Description
            {
                get;
                set;
            }
        }
        #endregion Enums & Structs

        #region Fields
        /// <summary>
        /// Strategies offered for selection, in list order; Roll and Unpaired have no entry here,
        /// and every Code is empty.
        /// </summary>
        private static List<StrategyItem> _strategies = new List<StrategyItem>() 
        { 
            new StrategyItem(StrategyType.CallsAndPuts,"", "Calls & Puts"), 
            new StrategyItem(StrategyType.Butterfly,"", "Butterfly"), 
            new StrategyItem(StrategyType.BuyWrite,"", "Buy Write") , 
            new StrategyItem(StrategyType.Collar,"", "Collar"), 
            new StrategyItem(StrategyType.Combo,"", "Combo"), 
            new StrategyItem(StrategyType.Condor,"", "Condor"), 
            new StrategyItem(StrategyType.Custom,"", "Custom"), 
            new StrategyItem(StrategyType.Spread,"", "Spread"), 
            new StrategyItem(StrategyType.Straddle,"", "Straddle"), 
            new StrategyItem(StrategyType.Stock, "", "Stock"),
        };

        /// <summary>
        /// Per strategy, the actions each leg may take, keyed by leg index. Within one strategy the
        /// lists line up by position, so position i of every leg forms one set; for Spread,
        /// position 0 pairs leg 0 "Buy to Open" with leg 1 "Sell to Open". All lists of one
        /// strategy must be the same length, or GetLegActionsForStrategy reads past an end.
        /// CallsAndPuts, Custom, Stock, Roll and Unpaired have no table.
        /// </summary>
        static Dictionary<StrategyType, Dictionary<int, List<string>>> StrategyToLegActionMapping = new Dictionary<StrategyType, Dictionary<int, List<string>>>()
        {
            {
                StrategyType.Butterfly, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Sell to Open", "Buy to Close", "Sell to Close"}},
                    {1,new List<string>(){"Sell to Open", "Buy to Open", "Sell to Close", "Buy to Close"}},
                    {2,new List<string>(){"Buy to Open", "Sell to Open", "Buy to Close", "Sell to Close"}}
                }   
            },

            {
                StrategyType.BuyWrite, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Sell", "Buy"}},
                    {1,new List<string>(){"Buy to Close", "Sell to Open"}}
                }   
            },

            {
                StrategyType.Collar, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Close", "Sell to Open"}},
                    {1,new List<string>(){"Sell to Open", "Sell to Close", "Buy to Close", "Buy to Open"}}
                }
            },
                 
            {
                StrategyType.Combo, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Close", "Sell to Open"}},
                    {1,new List<string>(){"Sell to Open", "Sell to Close", "Buy to Close", "Buy to Open"}}
                }
            },
                
            {
                StrategyType.Condor, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Close", "Sell to Open"}},
                    {1,new List<string>(){"Sell to Open", "Sell to Close", "Buy to Close", "Buy to Open"}},
                    {2,new List<string>(){"Sell to Open", "Sell to Close", "Buy to Close", "Buy to Open"}},
                    {3,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Close", "Sell to Open"}}
                }  
            },

            {
                StrategyType.Spread, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Buy to Close"}},
                    {1,new List<string>(){"Sell to Open", "Sell to Close"}}
                }   
            },

            {
                StrategyType.Straddle, new Dictionary<int, List<string>>()
                {
                    {0,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Open", "Sell to Close"}},
                    {1,new List<string>(){"Buy to Open", "Buy to Close", "Sell to Open", "Sell to Close"}}
                }
            }

        };

        /// <summary>
        /// Option analytics names mapped to OptionStrategy; several names collapse onto one value,
        /// such as the three spread names onto CreditSpread. Keys use the default case-sensitive
        /// comparer, and a duplicate key would make the initializer throw when the class is first
        /// touched.
        /// </summary>
        private static Dictionary<string, OptionStrategy> _OAStrategiesToMLOStrategiesMap = new Dictionary<string, OptionStrategy>
        {
            {"Butterfly", OptionStrategy.Butterfly},
            {"Calls & Puts", OptionStrategy.LongCall},
            {"Collar", OptionStrategy.Collar},
            {"Combo", OptionStrategy.Combo},
            {"Custom", OptionStrategy.Custom},
            {"Straddle", OptionStrategy.LongStraddle},
            {"Long Box Spread", OptionStrategy.Custom},
            {"Condor", OptionStrategy.LongCondor},
            {"Spread", OptionStrategy.CreditSpread},            
            {"Credit Spread", OptionStrategy.CreditSpread},            
            {"Debit Spread", OptionStrategy.CreditSpread},
            {"Buy Write", OptionStrategy.CoveredCall},
            {"Long Butterfly Spread", OptionStrategy.Butterfly},
            {"Long Calendar Butterfly Spread", OptionStrategy.Custom},
            {"Long Calendar Condor Spread", OptionStrategy.Custom},
            {"Long Condor Spread", OptionStrategy.LongCondor},
            {"Short Butterfly Spread", OptionStrategy.Butterfly},
            {"Short Calendar Iron Condor Spread", OptionStrategy.Custom},
            {"Short Cal Iron Bfly Spread", OptionStrategy.Custom},
            {"Short Iron Butterfly Spread", OptionStrategy.Custom},
            {"Short Iron Condor Spread", OptionStrategy.LongCondor},
            {"Covered Call", OptionStrategy.CoveredCall}
        };

        /// <summary>
        /// The same kind of names mapped to StrategyType. This map has keys the one above lacks,
        /// such as "Long Call", "Stock" and "Naked Put", which resolve to a specific type here but
        /// to Custom in GetMLOStrategy.
        /// </summary>
        private static Dictionary<string, StrategyType> OAStrategiesToSimulatedStrategiesMap = new Dictionary<string, ProfitLossHelper.StrategyType>
        {
            {"Butterfly", StrategyType.Butterfly},
            {"Calls & Puts", StrategyType.CallsAndPuts},
            {"Long Call", StrategyType.CallsAndPuts},
            {"Long Put", StrategyType.CallsAndPuts},
            {"Collar", StrategyType.Collar},
            {"Combo", StrategyType.Combo},
            {"Custom", StrategyType.Custom},
            {"Straddle", StrategyType.Straddle},
            {"Long Box Spread", StrategyType.Custom},
            {"Condor", StrategyType.Condor},
            {"Spread", StrategyType.Spread},            
            {"Credit Spread", StrategyType.Spread},            
            {"Debit Spread", StrategyType.Spread},
            {"Buy Write", StrategyType.BuyWrite},
            {"Long Butterfly Spread", StrategyType.Butterfly},
            {"Long Calendar Butterfly Spread", StrategyType.Custom},
            {"Long Calendar Condor Spread", StrategyType.Custom},
            {"Long Condor Spread", StrategyType.Condor},
            {"Short Butterfly Spread", StrategyType.Butterfly},
            {"Short Calendar Iron Condor Spread", StrategyType.Custom},
            {"Short Cal Iron Bfly Spread", StrategyType.Custom},
            {"Short Iron Butterfly Spread", StrategyType.Custom},
            {"Short Iron Condor Spread", StrategyType.Condor},
            {"Short Box Spread", StrategyType.Custom},
            {"Covered Call", StrategyType.BuyWrite},
            {"Stock", StrategyType.Stock},
            {"Naked Call", StrategyType.CallsAndPuts},
            {"Naked Put", StrategyType.CallsAndPuts},
            {"Cash Covered Put", StrategyType.CallsAndPuts}
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Given the action chosen for one leg, returns the matching action for every leg of the
        /// strategy, or null when the strategy has no action table, the leg index is absent or the
        /// action is not in that leg's list.
        /// </summary>
        public static List<string> GetLegActionsForStrategy(StrategyType strategy, int legIndex, string selectedAction)
        {
            if (StrategyToLegActionMapping.ContainsKey(strategy))
            {
                Dictionary<int, List<string>> legActionMap = StrategyToLegActionMapping[strategy];
                if (legActionMap.ContainsKey(legIndex))
                {
                    // Position of the chosen action within its leg; the same position is then read
                    // from every leg. Example: Butterfly, leg 1, "Buy to Open" gives position 1,
                    // so the result is "Sell to Open", "Buy to Open", "Sell to Open".
                    int selectedActionIndex = legActionMap[legIndex].IndexOf(selectedAction);
                    if (selectedActionIndex != -1)
                    {
                        List<string> legActions = new List<string>();
                        // Legs are added in the order the dictionary enumerates its keys, and the
                        // chosen leg is included, so the result has one entry per leg rather than
                        // only the other legs.
                        foreach (int idx in legActionMap.Keys)
                        {
                            legActions.Add(legActionMap[idx].ElementAt(selectedActionIndex));
                        }

                        return legActions;
                    }
                }
            }

            // Null rather than an empty list, so callers must check before using the result.
            return null;
        }

        /// <summary>
        /// Returns the static list itself, so any change a caller makes to it is seen by every
        /// later caller.
        /// </summary>
        public static List<StrategyItem> GetStrategies()
        { 
            return _strategies;
        }

        /// <summary>
        /// Leg count per kind: 4 for Condor and Custom, 3 for Butterfly, 1 for CallsAndPuts and
        /// Stock, and 2 for all others, including Roll and Unpaired. A null strategy throws when
        /// Key is read.
        /// </summary>
        public static int GetNumberOfLegsByStrategy(StrategyItem strategy)
        {
            if (StrategyType.Condor.Equals(strategy.Key) || StrategyType.Custom.Equals(strategy.Key))
            {
                return 4;
            }
            else if (StrategyType.Butterfly.Equals(strategy.Key))
            {
                return 3;
            }
            else if (StrategyType.CallsAndPuts.Equals(strategy.Key) || StrategyType.Stock.Equals(strategy.Key))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Returns Custom for any name not in the map, e.g. "Naked Call"; a null name makes
        /// TryGetValue throw ArgumentNullException instead of falling back.
        /// </summary>
        public static OptionStrategy GetMLOStrategy(string strategy)
        {
            OptionStrategy optionStrategy;
            if (!_OAStrategiesToMLOStrategiesMap.TryGetValue(strategy, out optionStrategy))
            {
                optionStrategy = OptionStrategy.Custom;
            }
            return optionStrategy;
        }

        /// <summary>
        /// Resolves the same way against the StrategyType map, with Custom for unknown names and
        /// the same exception for null.
        /// </summary>
        public static StrategyType GetSimulatedStrategy(string strategy)
        {
            StrategyType optionStrategy;
            if (!OAStrategiesToSimulatedStrategiesMap.TryGetValue(strategy, out optionStrategy))
            {
                optionStrategy = StrategyType.Custom;
            }
            return optionStrategy;
        }

        #endregion
    }
}
