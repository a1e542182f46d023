/*
 * Regex patterns that classify a symbol string by its shape, plus a 32-character limit. Every
 * pattern is anchored at both ends, and all but the index and mutual fund patterns accept trailing
 * whitespace.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    public sealed class SymbolConstants
    {
        public const string DomesticsRegex = @"^[-./0-9a-zA-Z]+?\s*$";
        public const string CurrencyRegex = @"^[a-zA-Z]+=\s*$";
        public const string OptionRegex = @"^-[.0-9a-zA-Z]+\s*$";
        public const string InternationalRegex = @"^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\s*$";
        public const string IndexRegex = @"^[.][a-zA-Z]+$";
        public const string MutualFundRegex = @"^[a-zA-Z]{4}X$";

        // our internal agreed upon limit
        public const int MaxSymbolChars = 32;

    }
}
