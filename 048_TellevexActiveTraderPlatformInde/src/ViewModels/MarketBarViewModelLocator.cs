/*
 * Exposes a ViewModel property that asks ClassFactory for an IMarketBarViewModel each time it is
 * read.
 */
using System.Diagnostics.CodeAnalysis;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class MarketBarViewModelLocator
    {
        public IMarketBarViewModel ViewModel
        {
            get { return ClassFactory.CreateInstance<IMarketBarViewModel>(); }
        }
    }
}
