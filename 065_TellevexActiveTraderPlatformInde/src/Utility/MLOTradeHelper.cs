/*
 * Static lookup tables and calculations for multi-leg option strategies. They map a strategy to
 * its type code and ID, leg count, default quantity ratio and related trade strategy, and list the
 * paired actions each leg may take. GetBuyRatioByStrategy reduces leg quantities to their smallest
 * whole-number ratio using a recursive greatest common divisor. SetModelProfitLossParameter
 * separately fills a context with a fixed single-option-leg parameter set taken from a quote. The
 * tables are only read after static initialization, so no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using TradeActionItem = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeActionItem;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class MLOTradeHelper
    {
        /// <summary>
        /// Strategy to type code. Condor, Conversion and FlyCondor all share "CO". Strategies not
        /// listed give an empty string from GetComplexTypeForStrategy.
        /// </summary>
        private static Dictionary<OptionStrategy, string> _strategyToTypeCodeMapping = new Dictionary
            <OptionStrategy, string>
        {
            {OptionStrategy.BuyWrite, "BW"},
            {OptionStrategy.RatioOption, "RO"},
            {OptionStrategy.RatioSpread, "SP"},
            {OptionStrategy.Straddle, "ST"},
            {OptionStrategy.Condor, "CO"},
            {OptionStrategy.Conversion, "CO"},
            {OptionStrategy.BoxFly, "BF"},
            {OptionStrategy.Chris, "CD"},
            {OptionStrategy.FlyCondor, "CO"}
        };

        /// <summary>
        /// Strategy to ID. RatioSpread maps to "RT" here but to "SP" in the type-code table, and
        /// any strategy not listed gives an empty string.
        /// </summary>
        private static Dictionary<OptionStrategy, string> _strategyToTypeIDMapping = new Dictionary<OptionStrategy, string>
        {
            {OptionStrategy.RatioOption, "RO"},
            {OptionStrategy.RatioSpread, "RT"},
            {OptionStrategy.BoxFly, "BF"},
            {OptionStrategy.Chris, "CD"},
        };

        /// <summary>
        /// For each strategy, one row per leg index lists the actions that leg may take. Columns
        /// pair up across rows: position k of one leg goes with position k of every other leg. Rows
        /// of one strategy must be the same length, or GetLegActionsForStrategy throws when it
        /// reads a position past the end of a shorter row.
        /// </summary>
        private static Dictionary<OptionStrategy, Dictionary<int, List<string>>> StrategyToLegActionMapping =
           new Dictionary<OptionStrategy, Dictionary<int, List<string>>>
        {
            {
                OptionStrategy.BoxFly,
                new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "SOPEN", "BCLOSE", "SCLOSE"}},
                    {1, new List<string> {"SOPEN", "BOPEN", "SCLOSE", "BCLOSE"}},
                    {2, new List<string> {"BOPEN", "SOPEN", "BCLOSE", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.RatioOption, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BCLOSE", "SCLOSE"}},
                    {1, new List<string> {"SOPEN", "BOPEN"}}
                }
            },
            {
                OptionStrategy.RatioSpread, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE"}},
                    {1, new List<string> {"SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.Straddle, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SOPEN", "SCLOSE"}},
                    {1, new List<string> {"BOPEN", "BCLOSE", "SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.RevConversion, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE"}},
                    {1, new List<string> {"SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.VirtualStock, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE"}},
                    {1, new List<string> {"SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.Ratio, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE"}},
                    {1, new List<string> {"SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.Synthetic, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE"}},
                    {1, new List<string> {"SOPEN", "SCLOSE"}}
                }
            },
            {
                OptionStrategy.Chris, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}},
                    {1, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}},
                    {2, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}},
                    {3, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}}
                }
            },
            {
                OptionStrategy.Strangle, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}},
                    {1, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}}
                }
            },
            {
                OptionStrategy.IronMan, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}},
                    {1, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}},
                    {2, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}},
                    {3, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}}
                }
            },
            {
                OptionStrategy.Conversion, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}},
                    {1, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}}
                }
            },
            {
                OptionStrategy.BuyWrite, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"S", "B"}},
                    {1, new List<string> {"BCLOSE", "SOPEN"}}
                }
            },
            {
                OptionStrategy.Condor, new Dictionary<int, List<string>>
                {
                    {0, new List<string> {"BOPEN", "BCLOSE", "SCLOSE", "SOPEN"}},
                    {1, new List<string> {"SOPEN", "SCLOSE", "BCLOSE", "BOPEN"}}
                }
            }
        };

        /// <summary>
        /// Describes a single-leg model: the underlying with action "I" and quantity "0", strategy
        /// "SL", and one option leg bought ("B") at quantity "1". Most values are stored as
        /// strings, but OptionLegCount is stored as the int 1.
        /// </summary>
        public static void SetModelProfitLossParameter(Context context, Quote quote)
        {
            context["ulSymbol"] = quote.UnderlyingSymbol;
            context["ulSecurity"] = quote.Security.SCCode;
            context["ulAction"] = "I";
            // ToString with no format uses the current culture, so decimal separators follow the
            // user's locale.
            context["ulLastPrice"] = quote.LastPrice.ToString();
            context["ulChange"] = quote.Change;
            context["ulQuantity"] = "0";
            context["strategy"] = "SL";

            context["optSymbol1"] = quote.Security.TradingSymbol;
            context["optSecurity1"] = "O";
            context["optAction1"] = "B";
            // ExpirationDate.Value throws when the quote has no expiration, so the quote must be
            // an option with a date.
            context["optExp1"] = quote.ExpirationDate.Value.ToShortDateString();
            context["optStrike1"] = quote.StrikePrice.ToString();
            context["optType1"] = quote.CallPutFlag;
            context["optBid1"] = quote.BidPrice.ToString();
            context["optAsk1"] = quote.AskPrice.ToString();
            context["optQuantity1"] = "1";
            context["OptionLegCount"] = 1;
            context["roplc"] = "atpcom";
        }

        /// <summary>
        /// Chris, IronMan and FlyCondor have four legs and BoxFly has three. Every other value
        /// returns 2, including strategies absent from all tables.
        /// </summary>
        public static int GetNumberOfLegsByStrategy(OptionStrategy strategy)
        {
            if (OptionStrategy.Chris.Equals(strategy)
                || OptionStrategy.IronMan.Equals(strategy)
                || OptionStrategy.FlyCondor.Equals(strategy))
            {
                return 4;
            }
            if (OptionStrategy.BoxFly.Equals(strategy))
            {
                return 3;
            }

            return 2;
        }

        /// <summary>
        /// Uses the ContainsKey check instead of the indexer alone, so an unmapped strategy yields
        /// string.Empty rather than a KeyNotFoundException. It never returns null.
        /// </summary>
        public static string GetComplexTypeForStrategy(OptionStrategy strategy)
        {
            if (_strategyToTypeCodeMapping.ContainsKey(strategy))
            {
                return _strategyToTypeCodeMapping[strategy];
            }
            return string.Empty;
        }

        public static string GetComplexIDForStrategy(OptionStrategy strategy)
        {
            if (_strategyToTypeIDMapping.ContainsKey(strategy))
            {
                return _strategyToTypeIDMapping[strategy];
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the position of selectedAction in the chosen leg's row, then takes the action at
        /// that same position from every leg's row, giving one entry per leg. Example: Chris, leg
        /// 1, "BCLOSE" is at position 2, so the result is SCLOSE, BCLOSE, BCLOSE, SCLOSE.
        /// </summary>
        public static List<string> GetLegActionsForStrategy(
            OptionStrategy strategy, int legIndex, string selectedAction)
        {
            if (StrategyToLegActionMapping.ContainsKey(strategy))
            {
                Dictionary<int, List<string>> legActionMapping = StrategyToLegActionMapping[strategy];

                if (legActionMapping.ContainsKey(legIndex))
                {
                    // IndexOf compares strings exactly and case-sensitively, and returns the first
                    // match.
                    int index = legActionMapping[legIndex].IndexOf(selectedAction);
                    if (index != -1)
                    {
                        List<string> legActionsForStrategy = new List<string>();
                        // The leg order follows the enumeration order of the leg dictionary's
                        // keys, not legIndex.
                        foreach (int i in legActionMapping.Keys)
                        {
                            legActionsForStrategy.Add(legActionMapping[i].ElementAt(index));
                        }

                        return legActionsForStrategy;
                    }
                }
            }
            // Null, not an empty list, means the strategy, the leg index or the action was not
            // found.
            return null;
        }

        /// <summary>
        /// Returns a new list on each call, so callers may change it. BoxFly gives 1:2:1, Ratio 1:2
        /// and BuyWrite 10:1 for puts or 100:1 otherwise. Strategies not handled, such as
        /// RatioSpread or FlyCondor, return null.
        /// </summary>
        public static List<int> GetQuantityRatioForStrategy(OptionStrategy strategy, OptionTypes optionType)
        {
            if (strategy == OptionStrategy.BoxFly)
            {
                return new[] {1, 2, 1}.ToList();
            }
            if (strategy == OptionStrategy.Ratio)
            {
                return new[] {1, 2}.ToList();
            }
            if (strategy == OptionStrategy.BuyWrite)
            {
                List<int> result = null;
                if (optionType == OptionTypes.Put)
                {
                    result = new List<int>
                    {
                        10,
                        1
                    };
                }
                else
                {
                    result = new List<int>
                    {
                        100,
                        1
                    };
                }
                return result;
            }
            if (strategy == OptionStrategy.Chris || strategy == OptionStrategy.IronMan)
            {
                return new[] {1, 1, 1, 1}.ToList();
            }

            // Every two-leg strategy listed here uses an equal 1:1 quantity.
            switch (strategy)
            {
                case OptionStrategy.Condor:
                case OptionStrategy.RatioOption:
                case OptionStrategy.Conversion:
                case OptionStrategy.Straddle:
                case OptionStrategy.Strangle:
                    return new[] {1, 1}.ToList();
            }
            return null;
        }

        /// <summary>
        /// Folds several strategies into another one: Ratio, Synthetic, VirtualStock and
        /// RevConversion become RatioSpread, Strangle becomes Straddle, and IronMan becomes Chris.
        /// Any other value is returned unchanged.
        /// </summary>
        public static OptionStrategy GetTradeStrategyFromOptionStrategy(OptionStrategy strategy)
        {
            OptionStrategy tradeStrategy = strategy;
            if (OptionStrategy.Ratio.Equals(tradeStrategy)
                || OptionStrategy.Synthetic.Equals(tradeStrategy)
                || OptionStrategy.VirtualStock.Equals(tradeStrategy)
                || OptionStrategy.RevConversion.Equals(tradeStrategy))
            {
                tradeStrategy = OptionStrategy.RatioSpread;
            }
            else if (OptionStrategy.Strangle.Equals(tradeStrategy))
            {
                tradeStrategy = OptionStrategy.Straddle;
            }
            else if (OptionStrategy.IronMan.Equals(tradeStrategy))
            {
                tradeStrategy = OptionStrategy.Chris;
            }
            return tradeStrategy;
        }

        /// <summary>
        /// Divides leg quantities by their greatest common divisor. legActions is only counted and
        /// non-null filtered, never read for its values. Strategies other than RatioSpread, Ratio
        /// and FlyCondor get an empty list, as does any failed check.
        /// </summary>
        public static List<int> GetBuyRatioByStrategy(OptionStrategy strategy, List<int> legQuantities, List<TradeActionItem> legActions)
        {
            List<int> legBuyRatios = new List<int>();
            switch (strategy)
            {
                case OptionStrategy.RatioSpread:
                    // Needs exactly two quantities and two actions. Example: {4, 6} has divisor 2,
                    // giving {2, 3}. If both quantities are 0 the divisor is 0, and the empty list
                    // is returned instead of dividing by zero.
                    if (legQuantities != null && legQuantities.Count == 2)
                    {
                        int maxDivisor = GetGreatestDivisor(legQuantities[0], legQuantities[1]);
                        if (maxDivisor > 0 && legActions != null && legActions.Count == 2)
                        {
                            for (int i = 0; i < legActions.Count; i++)
                            {
                                legBuyRatios.Add(legQuantities[i] / maxDivisor);
                            }
                        }
                    }
                    break;
                case OptionStrategy.Ratio:
                    if (legQuantities != null && legQuantities.Count == 2)
                    {
                        int maxDivisor = GetGreatestDivisor(legQuantities[0], legQuantities[1]);
                        if (maxDivisor > 0 && legActions != null && legActions.Count == 2)
                        {
                            for (int i = 0; i < legActions.Count; i++)
                            {
                                legBuyRatios.Add(legQuantities[i] / maxDivisor);
                            }
                        }
                    }
                    break;
                case OptionStrategy.FlyCondor:
                    // Legs with quantity 0 or less and null actions are dropped. The number of
                    // remaining quantities must match the number of remaining actions and be at
                    // least two.
                    if (legQuantities != null && legQuantities.Count >= 2 && legActions != null && legActions.Count >= 2)
                    {
                        List<int> activeQuantities = legQuantities.Where(quantity => quantity > 0).ToList();
                        List<TradeActionItem> activeLegActions = legActions.Where(item => item != null).ToList();
                        if (activeQuantities.Count == activeLegActions.Count && activeQuantities.Count >= 2)
                        {
                            int maxDivisor = 0;
                            // Folds the divisor pairwise: replace the first two quantities with
                            // their divisor until one value remains. Example: {2, 4, 6} becomes
                            // {2, 6}, then {2}. The count check above ensures the first pass has
                            // two items.
                            do
                            {
                                maxDivisor = GetGreatestDivisor(activeQuantities[0], activeQuantities[1]);
                                activeQuantities.RemoveRange(0, 2);
                                activeQuantities.Insert(0, maxDivisor);
                            } while (activeQuantities.Count != 1);
                            if (maxDivisor > 0)
                            {
                                // Iterates the original list, including zero legs, so the output
                                // has one entry per input leg. Example: {2, 0, 4, 6} with divisor
                                // 2 gives {1, int.MaxValue, 2, 3}.
                                foreach (int quantity in legQuantities)
                                {
                                    if (quantity != 0)
                                    {
                                        legBuyRatios.Add(quantity / maxDivisor);
                                    }
                                    else
                                    {
                                        // A zero-quantity leg is not divided and gets int.MaxValue
                                        // instead.
                                        legBuyRatios.Add(int.MaxValue);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return legBuyRatios;
        }

        /// <summary>
        /// Euclid's algorithm by recursion. Example: (4, 6) becomes (6, 4), then (4, 2), then (2,
        /// 0), which returns 2. (0, 0) returns 0, which callers reject with their maxDivisor &gt; 0
        /// checks.
        /// </summary>
        private static int GetGreatestDivisor(int numberA, int numberB)
        {
            if (numberB == 0)
            {
                return numberA;
            }
            return GetGreatestDivisor(numberB, numberA%numberB);
        }
    }
}
