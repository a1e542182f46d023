/*
 * Option chain item for multi-leg, multi-spread strategies; all of its state and behaviour come
 * from the multi-side base class.
 */
using System.Linq.Expressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MultiLegMultiSpreadOptionChainItemData : MultiSideOptionChainItemData
    {
        public MultiLegMultiSpreadOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
                : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
