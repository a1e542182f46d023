/*
 * Exports the multi-trade view model with non-shared creation, so each import gets a new instance.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IMultiTradeViewModel))]
    public class MultiTradeViewModel : BaseMultiTradeViewModel
    {
        /// <summary>
        /// MEF supplies ITradePreferences, which is passed straight to the base class.
        /// </summary>
        [ImportingConstructor]
        public MultiTradeViewModel(ITradePreferences tradePreferences) : base(tradePreferences)
        {
        }
    }
}
