/*
 * Gives each SecurityType its own ordered collection of quote fields, held in one dictionary.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public interface IQuoteFieldsContext
    {
        Dictionary<SecurityType, LiquidQuoteOrderedCollection> QuoteFields { get; }
    }
}
