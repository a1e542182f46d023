using System;
using System.Collections.ObjectModel;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The strike prices of one expiration of the underlying.
    /// </summary>
    public class OptionChainElement
    {
        public DateTime Expiration { get; set; }

        public ObservableCollection<double> StrikePrices { get; set; }
    }
}
