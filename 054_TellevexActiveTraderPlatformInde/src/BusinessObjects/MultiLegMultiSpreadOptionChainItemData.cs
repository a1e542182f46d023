using com.dratefen.activefix.datalibrary;
using com.dratefen.activefix.datalibrary.marketdata.support;
using com.dratefen.activetrader.datalayer.quotes;
using com.dratefen.activetrader.framework;
using com.dratefen.activefix.datalibrary.preferences;
using com.dratefen.activetrader.datalayer.common;
using System.Linq.Expressions;
using Tellevex.ActiveTrader.PlatformIndependent.Utils;
using Tellevex.ActiveTrader.PlatformIndependent.BusinessObjects;
using com.dratefen.activetrader.framework.preferences.persistence;
using com.dratefen.activetrader.datalayer.support;
using com.dratefen.activetrader.fixtuple;
using Tellevex.ActiveTrader.PlatformIndependent.BusinessObjects.Account;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Multi-spread rows add nothing of their own; every column and update rule comes from
    /// MultiSideOptionChainItemData.
    /// </summary>
    public class MultiLegMultiSpreadOptionChainItemData : MultiSideOptionChainItemData
    {
        /// <summary>
        /// Strategy and quote go to the base unchanged, with no checks here.
        /// </summary>
        public MultiLegMultiSpreadOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
                : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
