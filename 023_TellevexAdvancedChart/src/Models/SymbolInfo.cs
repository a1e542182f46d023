/*
 * Pairs a ticker symbol with its security name. Both are set by the constructor and stay writable
 * afterward.
 */
namespace Tellevex.AdvancedChart.Models
{
    public class SymbolInfo
    {
        public SymbolInfo(string symbol, string securityName)
        {
            Symbol = symbol;
            SecurityName = securityName;
        }

        public string Symbol { get; set; }
        public string SecurityName { get; set; }
    }
}
