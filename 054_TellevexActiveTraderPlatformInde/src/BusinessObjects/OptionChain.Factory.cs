/*
 * Builds the option-chain item model for a given strategy and underlying quote. A static
 * dictionary maps each known strategy to a lambda that calls one of four model constructors,
 * passing the same strategy value on; GetItemData looks the strategy up and invokes that lambda.
 * Strategies not in the map get a single-leg model.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public static class OptionChainItemDataFactory
    {

        /// <summary>
        /// Filled once by the static constructor and only read afterwards; each entry builds a new
        /// object on every call, so callers never share instances. Dictionary.Add throws on a
        /// duplicate key, so listing a strategy twice would make the type initializer fail and the
        /// whole class unusable.
        /// </summary>
        private static Dictionary<OptionStrategy, Func<Quote, BaseOptionChainItemData>> _initializationMap =
            new Dictionary<OptionStrategy, Func<Quote, BaseOptionChainItemData>>();

        static OptionChainItemDataFactory()
        {
            // The model type comes from this table, not from the strategy name: for example
            // LongButterfly maps to the single-spread model while ShortButterfly maps to the
            // multi-spread one, so check the table before relying on a strategy's model type.
            _initializationMap.Add(OptionStrategy.PutCall, quote => new PutCallOptionChainItemData(OptionStrategy.PutCall, quote));
            _initializationMap.Add(OptionStrategy.CallsOnly, quote => new SingleLegOptionChainItemData(OptionStrategy.CallsOnly, quote));
            _initializationMap.Add(OptionStrategy.PutsOnly, quote => new SingleLegOptionChainItemData(OptionStrategy.PutsOnly, quote));
            _initializationMap.Add(OptionStrategy.Premium, quote => new SingleLegOptionChainItemData(OptionStrategy.Premium, quote));
            _initializationMap.Add(OptionStrategy.Delta, quote => new SingleLegOptionChainItemData(OptionStrategy.Delta, quote));
            _initializationMap.Add(OptionStrategy.IronCondor, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.IronCondor, quote));
            _initializationMap.Add(OptionStrategy.LongButterfly, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.LongButterfly, quote));
            _initializationMap.Add(OptionStrategy.ShortButterfly, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.ShortButterfly, quote));
            _initializationMap.Add(OptionStrategy.ShortCustomButterfly, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.ShortCustomButterfly, quote));
            _initializationMap.Add(OptionStrategy.LongCustomButterfly, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.LongCustomButterfly, quote));
            _initializationMap.Add(OptionStrategy.ShortCondor, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.ShortCondor, quote));
            _initializationMap.Add(OptionStrategy.ShortStrap, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.ShortStrap, quote));
            _initializationMap.Add(OptionStrategy.LongCustomCondor, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.LongCustomCondor, quote));
            _initializationMap.Add(OptionStrategy.ShortStrip, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.ShortStrip, quote));
            _initializationMap.Add(OptionStrategy.ShortCustomCondor, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.ShortCustomCondor, quote));
            _initializationMap.Add(OptionStrategy.ShortCustomStrap, quote => new MultiLegSingleSpreadOptionChainItemData(OptionStrategy.ShortCustomStrap, quote));
            _initializationMap.Add(OptionStrategy.LongCollar, quote => new MultiLegMultiSpreadOptionChainItemData(OptionStrategy.LongCollar, quote));
        }

        public static BaseOptionChainItemData GetItemData(OptionStrategy strategy, Quote underlyingQuote)
        {
            // Unmapped strategies fall back to a single-leg model tagged with the requested
            // strategy, so callers can read it back from the result.
            if (!_initializationMap.ContainsKey(strategy))
            {
                return new SingleLegOptionChainItemData(strategy, underlyingQuote);
            }

            // The quote is handed to the constructor unchanged, including null.
            return _initializationMap[strategy].Invoke(underlyingQuote);
        }
    }
}
