using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// Symbol text helpers of the option tools: the exchange suffix of a symbol ("IBM.X") and the
    /// option exchange codes, which the quote feed names differently from the FPS codes users type
    /// (the feed's exchange table, ExchangeCode_Mapping.xml of the Quotes assembly, pairs them).
    /// </summary>
    public static class StringExtensions
    {
        private const string ExchangeMappingResource = "Tellevex.ActiveTrader.WPF.ATP.Modules.Quotes.Services.ExchangeCode_Mapping.xml";
        private static readonly Lazy<Dictionary<string, string>> FpsToActivCodes = new Lazy<Dictionary<string, string>>(LoadExchangeCodes);

        /// <summary>
        /// "IBM.N" gives "IBM"; a leading dot (an index such as ".SPX") is not a suffix.
        /// </summary>
        public static string RemoveExchangeCode(this string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return symbol;
            }
            var index = symbol.LastIndexOf('.');
            return index > 0 ? symbol.Substring(0, index) : symbol;
        }

        public static string AppendExchangeCode(this string symbol, string exchangeCode)
        {
            return string.IsNullOrEmpty(exchangeCode) ? symbol : string.Format("{0}.{1}", symbol, exchangeCode);
        }

        public static string RemoveTrailingDelimiter(this string text, string delimiter)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(delimiter) || !text.EndsWith(delimiter, StringComparison.Ordinal))
            {
                return text;
            }
            return text.Substring(0, text.Length - delimiter.Length);
        }

        /// <summary>
        /// Whether the code is an exchange code of the feed's exchange table (its FPS code).
        /// </summary>
        public static bool IsValidFPSExchangeCode(this string exchangeCode)
        {
            return !string.IsNullOrEmpty(exchangeCode) && FpsToActivCodes.Value.ContainsKey(exchangeCode.ToUpperInvariant());
        }

        /// <summary>
        /// The feed's code for an FPS exchange code ("X" gives "XO"); an unknown code is returned
        /// as it is.
        /// </summary>
        public static string GetActivOptionExchangeCode(this string exchangeCode)
        {
            string activCode;
            if (!string.IsNullOrEmpty(exchangeCode) && FpsToActivCodes.Value.TryGetValue(exchangeCode.ToUpperInvariant(), out activCode))
            {
                return activCode;
            }
            return exchangeCode;
        }

        private static Dictionary<string, string> LoadExchangeCodes()
        {
            var codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var stream = typeof(QuoteService).Assembly.GetManifestResourceStream(ExchangeMappingResource))
            {
                if (stream == null)
                {
                    return codes;
                }
                XNamespace beans = "http://www.springframework.org/schema/beans";
                foreach (var entry in XDocument.Load(stream).Descendants(beans + "entry"))
                {
                    var key = (string)entry.Attribute("key");
                    var fmdCode = entry.Descendants(beans + "property")
                        .Where(p => (string)p.Attribute("name") == "fmdCode")
                        .Select(p => (string)p.Attribute("value"))
                        .FirstOrDefault();
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(fmdCode) && !codes.ContainsKey(fmdCode))
                    {
                        codes.Add(fmdCode, key);
                    }
                }
            }
            return codes;
        }
    }
}
