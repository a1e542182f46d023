using System;
using System.Collections.Generic;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The option chain rows of one expiration.
    /// </summary>
    public class OptionLayerElement
    {
        public DateTime Expiration { get; set; }

        public List<OpChainRow> OpChainRowElement { get; set; }
    }
}
