/*
 * Extension methods that turn option strategy, option type and strike filter enum values into
 * display strings, comma-separated symbol-type codes, leg counts and yes/no classifications.
 * Lookup tables are filled once, by field initializers and the static constructor, and the
 * extension methods only read them. A missing key is handled differently per method: name lookups
 * return null, GetSymType returns an empty string, GetSubType returns the caller's value,
 * GetDalbeBexMoneyFilter falls back to the All entry, and GetLegCount throws. GetEnumDescription
 * works on any enum by reading its DescriptionAttribute through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.ComponentModel;
using System.Reflection;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class EnumExtensions
    {
        #region Variables
        /// <summary>
        /// Only All, AtTheMoney, BelowTheMoney and AboveTheMoney have entries; the All entry also
        /// serves as the fallback in GetDalbeBexMoneyFilter.
        /// </summary>
        private static Dictionary<StrikeFilter, string> _liquidStrikeFilterMap;
        private static Dictionary<OptionStrategy, string> _optionStrategyNameMap;
        private static Dictionary<OptionTypes, string> _optionTypeNameMap;
        /// <summary>
        /// Holds one comma-separated code per leg, so Butterfly's "O,O,O" has three entries and
        /// Condor's "O,O,O,O" has four, matching their leg counts.
        /// </summary>
        private static Dictionary<OptionStrategy, string> _symTypeMap;
        /// <summary>
        /// For the strategies listed here, GetSubType returns this fixed value and ignores the
        /// sub-type the caller passes in.
        /// </summary>
        private static Dictionary<OptionStrategy, string> _subTypeMap;
        /// <summary>
        /// Filled in the static constructor with Calls, Puts and IronCondor, and read by
        /// IsSingleSide.
        /// </summary>
        private static List<OptionStrategy> _singleSideOptionStrategies;
        /// <summary>
        /// Undefined, Roll, Custom and Spread have no entry, so GetLegCount throws for them.
        /// </summary>
        private static Dictionary<OptionStrategy, int> _optionStrategyLegCountMap;
        /// <summary>
        /// Read by IsMLOStrategyWithOffset; Calendar, Combo, Straddle and BuyWrite are not
        /// included.
        /// </summary>
        private static List<OptionStrategy> _strategiesWithOffsetFilter = new List<OptionStrategy> { OptionStrategy.Butterfly, OptionStrategy.Collar, OptionStrategy.Condor, OptionStrategy.Diagonal, OptionStrategy.IronCondor, OptionStrategy.Ratio, OptionStrategy.Strangle, OptionStrategy.Vertical };
        /// <summary>
        /// Read by IsSingleSpreadOptionStrategy.
        /// </summary>
        private static List<OptionStrategy> _strategiesWithSingleSpread = new List<OptionStrategy> { OptionStrategy.BuyWrite, OptionStrategy.Collar, OptionStrategy.Combo, OptionStrategy.IronCondor, OptionStrategy.Straddle, OptionStrategy.Strangle, OptionStrategy.Calls, OptionStrategy.Puts };
        /// <summary>
        /// Read by IsSingleLegStrikeFilter; AtTheMoney, BelowTheMoney and AboveTheMoney are not in
        /// this list.
        /// </summary>
        private static List<StrikeFilter> _singleLegStrikeFilters = new List<StrikeFilter>
        {
            StrikeFilter.All,
            StrikeFilter.Custom,
            StrikeFilter.Five,
            StrikeFilter.Ten,
            StrikeFilter.Twenty
        };
        #endregion
        
        #region Constructors
        /// <summary>
        /// Runs once, before any member is first used. Dictionary.Add throws on a duplicate key, so
        /// adding the same enum value twice here would make type initialization fail and leave
        /// every method of the class unusable.
        /// </summary>
        static EnumExtensions()
        {
            _liquidStrikeFilterMap = new Dictionary<StrikeFilter, string>();
            _liquidStrikeFilterMap.Add(StrikeFilter.All, "All");
            _liquidStrikeFilterMap.Add(StrikeFilter.AtTheMoney, "At");
            _liquidStrikeFilterMap.Add(StrikeFilter.BelowTheMoney, "Below");
            _liquidStrikeFilterMap.Add(StrikeFilter.AboveTheMoney, "Above");

            // These display names are returned by GetStringValue(OptionStrategy); a strategy left
            // out of this map yields null there.
            _optionStrategyNameMap = new Dictionary<OptionStrategy, string>();
            _optionStrategyNameMap.Add(OptionStrategy.Undefined, "Undefined");
            _optionStrategyNameMap.Add(OptionStrategy.CallsAndPuts, "Calls & Puts");
            _optionStrategyNameMap.Add(OptionStrategy.Calls, "Calls");
            _optionStrategyNameMap.Add(OptionStrategy.Puts, "Puts");
            _optionStrategyNameMap.Add(OptionStrategy.Butterfly, "Butterfly");
            _optionStrategyNameMap.Add(OptionStrategy.BuyWrite, "Buy Write");
            _optionStrategyNameMap.Add(OptionStrategy.Calendar, "Calendar");
            _optionStrategyNameMap.Add(OptionStrategy.Collar, "Collar");
            _optionStrategyNameMap.Add(OptionStrategy.Combo, "Combo");
            _optionStrategyNameMap.Add(OptionStrategy.Condor, "Condor");
            _optionStrategyNameMap.Add(OptionStrategy.Diagonal, "Diagonal");
            _optionStrategyNameMap.Add(OptionStrategy.IronCondor, "Iron Condor");
            _optionStrategyNameMap.Add(OptionStrategy.Ratio, "Ratio");
            _optionStrategyNameMap.Add(OptionStrategy.Straddle, "Straddle");
            _optionStrategyNameMap.Add(OptionStrategy.Strangle, "Strangle");
            _optionStrategyNameMap.Add(OptionStrategy.Vertical, "Vertical");
            _optionStrategyNameMap.Add(OptionStrategy.Roll, "Roll");
            _optionStrategyNameMap.Add(OptionStrategy.Custom, "Custom");
            _optionStrategyNameMap.Add(OptionStrategy.Spread, "Spread");

            _singleSideOptionStrategies = new List<OptionStrategy>();
            _singleSideOptionStrategies.Add(OptionStrategy.Calls);
            _singleSideOptionStrategies.Add(OptionStrategy.Puts);
            _singleSideOptionStrategies.Add(OptionStrategy.IronCondor);

            _optionTypeNameMap = new Dictionary<OptionTypes, string>();
            _optionTypeNameMap.Add(OptionTypes.Standard, "Standard");
            _optionTypeNameMap.Add(OptionTypes.Mini, "Mini");
            _optionTypeNameMap.Add(OptionTypes.Jumbo, "Jumbo");

            // Strategies without an entry, such as Roll, Custom or Spread, make GetSymType return
            // String.Empty.
            _symTypeMap = new Dictionary<OptionStrategy, string>();
            _symTypeMap.Add(OptionStrategy.Calls, "O");
            _symTypeMap.Add(OptionStrategy.Puts, "O");
            _symTypeMap.Add(OptionStrategy.CallsAndPuts, "O");
            _symTypeMap.Add(OptionStrategy.BuyWrite, "O,S");
            _symTypeMap.Add(OptionStrategy.Butterfly, "O,O,O");
            _symTypeMap.Add(OptionStrategy.Calendar, "O,O");
            _symTypeMap.Add(OptionStrategy.Collar, "O,O");
            _symTypeMap.Add(OptionStrategy.Combo, "O,O");
            _symTypeMap.Add(OptionStrategy.Condor, "O,O,O,O");
            _symTypeMap.Add(OptionStrategy.Diagonal, "O,O");
            _symTypeMap.Add(OptionStrategy.IronCondor, "O,O,O,O");
            _symTypeMap.Add(OptionStrategy.Ratio, "O,O");
            _symTypeMap.Add(OptionStrategy.Straddle, "O,O");
            _symTypeMap.Add(OptionStrategy.Strangle, "O,O");
            _symTypeMap.Add(OptionStrategy.Vertical, "O,O");


            _subTypeMap = new Dictionary<OptionStrategy, string>();
            _subTypeMap.Add(OptionStrategy.BuyWrite, "Call");
            _subTypeMap.Add(OptionStrategy.Collar, "Call/Put");
            _subTypeMap.Add(OptionStrategy.Combo, "Call/Put");
            _subTypeMap.Add(OptionStrategy.IronCondor, "Call/Put");
            _subTypeMap.Add(OptionStrategy.Straddle, "Call/Put");
            _subTypeMap.Add(OptionStrategy.Strangle, "Call/Put");

            // Entries are grouped by leg count; BuyWrite is given 1 here.
            _optionStrategyLegCountMap = new Dictionary<OptionStrategy, int>();

            //Handle Single leg options
            _optionStrategyLegCountMap.Add(OptionStrategy.Calls, 1);
            _optionStrategyLegCountMap.Add(OptionStrategy.Puts, 1);
            _optionStrategyLegCountMap.Add(OptionStrategy.CallsAndPuts, 1);
            _optionStrategyLegCountMap.Add(OptionStrategy.BuyWrite, 1);

            //Handle 2 leg options
            _optionStrategyLegCountMap.Add(OptionStrategy.Calendar, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Collar, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Combo, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Diagonal, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Ratio, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Straddle, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Strangle, 2);
            _optionStrategyLegCountMap.Add(OptionStrategy.Vertical, 2);

            //Handle 3 leg options
            _optionStrategyLegCountMap.Add(OptionStrategy.Butterfly, 3);

            //Handle 4 leg options
            _optionStrategyLegCountMap.Add(OptionStrategy.Condor, 4);
            _optionStrategyLegCountMap.Add(OptionStrategy.IronCondor, 4);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Finds the enum field whose name matches value.ToString() and returns the text of its
        /// first DescriptionAttribute, or that name when the field has none. A value that is not a
        /// single named member, such as an integer cast to the enum, has no matching field, so fi
        /// is null and the next line throws a NullReferenceException.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // When no attribute is present, GetCustomAttributes returns an empty array rather than
            // null, so the Length check is the test that matters.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Returns null, not an empty string, when the strategy has no display name.
        /// </summary>
        public static string GetStringValue(this OptionStrategy value)
        {
            if (_optionStrategyNameMap.ContainsKey(value) == false)
                return null;

            return _optionStrategyNameMap[value];
        }

        /// <summary>
        /// Any OptionTypes value other than Standard, Mini or Jumbo returns null.
        /// </summary>
        public static string GetStringValue(this OptionTypes value)
        {
            if (_optionTypeNameMap.ContainsKey(value) == false)
                return null;

            return _optionTypeNameMap[value];
        }

        /// <summary>
        /// A new list is built on every call; only CallsAndPuts, Calls and Puts count as
        /// single-leg, so BuyWrite is not single-leg here even though its leg count is 1.
        /// </summary>
        public static Boolean IsSingleLegOptionStrategy(this OptionStrategy strategy)
        {
            List<OptionStrategy> singleLegOptionStrategies = new List<OptionStrategy> { OptionStrategy.CallsAndPuts, OptionStrategy.Calls, OptionStrategy.Puts };

            return singleLegOptionStrategies.Contains(strategy);
        }

        /// <summary>
        /// Every strategy except the three single-leg ones and Undefined counts as multi-leg, so
        /// Roll, Custom and Spread return true as well.
        /// </summary>
        public static Boolean IsMultiLegOptionStrategy(this OptionStrategy strategy)
        {
            return ((IsSingleLegOptionStrategy(strategy) == false) && (strategy != OptionStrategy.Undefined));
        }

        public static Boolean IsMLOStrategyWithOffset(this OptionStrategy strategy)
        {
            return _strategiesWithOffsetFilter.Contains(strategy);
        }

        public static Boolean IsSingleSpreadOptionStrategy(this OptionStrategy strategy)
        {
            return _strategiesWithSingleSpread.Contains(strategy);
        }

        /// <summary>
        /// True only for Calendar and Diagonal.
        /// </summary>
        public static Boolean IsFarNear(this OptionStrategy strategy)
        {
            return ((strategy == OptionStrategy.Calendar) || (strategy == OptionStrategy.Diagonal));
        }

        public static Boolean IsSingleSide(this OptionStrategy strategy)
        {
            return _singleSideOptionStrategies.Contains(strategy);
        }

        /// <summary>
        /// For example, BuyWrite gives "O,S" and Roll gives String.Empty.
        /// </summary>
        public static String GetSymType(this OptionStrategy strategy)
        {
            if (_symTypeMap.ContainsKey(strategy) == false)
                return String.Empty;
            return _symTypeMap[strategy];
        }

        /// <summary>
        /// For example, Straddle with "Put" returns "Call/Put", while Vertical with "Put" returns
        /// "Put" unchanged; a null subType is passed back as null for unmapped strategies.
        /// </summary>
        public static String GetSubType(this OptionStrategy strategy, String subType)
        {
            if (_subTypeMap.ContainsKey(strategy) == false)
                return subType;

            return _subTypeMap[strategy];
        }

        /// <summary>
        /// Starts from the All text and replaces it when the filter has its own entry: AtTheMoney
        /// gives "At", while Five, which has no entry, gives "All".
        /// </summary>
        public static String GetDalbeBexMoneyFilter(this StrikeFilter filter)
        {
            String moneyPostFix = _liquidStrikeFilterMap[StrikeFilter.All];
            if (_liquidStrikeFilterMap.ContainsKey(filter))
                moneyPostFix = _liquidStrikeFilterMap[filter];

            return moneyPostFix;
        }

        public static Boolean IsSingleLegStrikeFilter(this StrikeFilter filter)
        {
            return _singleLegStrikeFilters.Contains(filter);
        }

        /// <summary>
        /// Indexes the map directly, so Butterfly gives 3, while Undefined, Roll, Custom or Spread
        /// throw KeyNotFoundException; callers must pass only strategies that have an entry.
        /// </summary>
        public static Int32 GetLegCount(this OptionStrategy strategy)
        {
            return _optionStrategyLegCountMap[strategy];
        }

        #endregion
    }
}
