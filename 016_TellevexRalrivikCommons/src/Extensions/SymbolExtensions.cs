using System.Collections.Generic;
using System.Linq;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// Tells the kind of security from the symbol text.
    /// </summary>
    public static class SymbolExtensions
    {
        /// <summary>
        /// A mutual fund symbol has five letters and ends in X (for example VFINX).
        /// </summary>
        public static bool IsMutualFund(this string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
            {
                return false;
            }

            var normalizedSymbol = symbol.Trim().ToUpperInvariant();
            return normalizedSymbol.Length == 5 && normalizedSymbol.EndsWith("X") && normalizedSymbol.All(char.IsLetter);
        }

        /// <summary>
        /// Option symbols begin with a hyphen.
        /// </summary>
        public static bool IsOption(this string symbol)
        {
            return !string.IsNullOrWhiteSpace(symbol) && symbol.Trim().StartsWith("-");
        }
    }

    public static class StringListExtensions
    {
        /// <summary>
        /// Joins the items with the separator between them.
        /// </summary>
        public static string ToString(this IEnumerable<string> items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items);
        }
    }
}
