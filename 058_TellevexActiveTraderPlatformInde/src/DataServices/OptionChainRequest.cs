using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Wrapper around the request structure passed to OptionChainService.
    /// </summary>
    public class OptionChainRequest
    {
        private const string RequestKeySeperator = "_";

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionChainRequest"/> class.
        /// </summary>
        /// <param name="requestSymbol">The request symbol.</param>
        /// <param name="optionType">Type of the option.</param>
        public OptionChainRequest(string requestSymbol, OptionTypes optionType = OptionTypes.Call)
        {
            this.RequestSymbol = requestSymbol;
            this.OptionType = optionType;
            // The key combines the symbol and option type, such as "IBM_Call", so calls and puts
            // for one symbol stay distinct. RequestSymbol is settable, but changing it later does
            // not update this key.
            this.RequestKey = this.RequestSymbol + RequestKeySeperator + this.OptionType.ToString();
        }

        /// <summary>
        /// Gets or sets the request symbol.
        /// </summary>
        /// <value>
        /// The request symbol.
        /// </value>
        public string RequestSymbol { get; set; }

        /// <summary>
        /// Gets the type of the option.
        /// </summary>
        /// <value>
        /// The type of the option.
        /// </value>
        public OptionTypes OptionType { get; private set; }

        /// <summary>
        /// Gets the request key.
        /// </summary>
        /// <value>
        /// The request key.
        /// </value>
        internal string RequestKey { get; private set; } 
    }
}
