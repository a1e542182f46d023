using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Models
{
    /// <summary>
    /// Security details of the symbol held by Bars: its type and the number of decimals its
    /// prices are shown with.
    /// </summary>
    public class SymbolInfo
    {
        public SymbolInfo()
        {
            this.SecurityType = SecurityType.Undefined;
            this.Decimals = 2;
        }

        public SecurityType SecurityType { get; set; }

        /// <summary>
        /// Two unless the loaded prices carry more places (up to four), e.g. 0.1234 gives 4.
        /// </summary>
        public int Decimals { get; set; }
    }
}
