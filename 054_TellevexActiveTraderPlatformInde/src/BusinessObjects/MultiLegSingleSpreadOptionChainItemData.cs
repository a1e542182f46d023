/*
 * Option chain item for multi-leg, single-spread strategies, built on the common base item rather
 * than the multi-side one, and declared disposable.
 */
using System;
using System.Linq.Expressions;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MultiLegSingleSpreadOptionChainItemData : BaseOptionChainItemData, IDisposable
    {
        /// <summary>
        /// The strategy and underlying quote go straight to the base constructor.
        /// </summary>
        public MultiLegSingleSpreadOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
            : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
