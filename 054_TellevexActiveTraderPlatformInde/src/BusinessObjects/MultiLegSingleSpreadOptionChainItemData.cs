using System;
using com.dratefen.activefix.datalibrary;
using com.dratefen.activefix.datalibrary.messagelisteners;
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
using Telerik.Windows.Controls.GridView;
using com.dratefen.activetrader.fixtuple;
using Tellevex.ActiveTrader.PlatformIndependent.BusinessObjects.Account;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// This derives straight from BaseOptionChainItemData, not the multi-side base. It lists
    /// IDisposable but declares no Dispose, so an inherited member satisfies it.
    /// </summary>
    public class MultiLegSingleSpreadOptionChainItemData : BaseOptionChainItemData, IDisposable
    {
        /// <summary>
        /// Both arguments pass to the base as given, with no checks here.
        /// </summary>
        public MultiLegSingleSpreadOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
            : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
