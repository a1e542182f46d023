// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the reader of US equity option symbols (namespace ActivFinancial.ContentPlatform.ContentGatewayApi).
using System;
using System.Globalization;
using ActivFinancial.Middleware.FieldTypes;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    /// <summary>
    /// Splits a US equity option symbol "ROOT/yyMMddCssssssss.EX" into its parts: the root before
    /// the slash, then the expiration date, C for a call or P for a put, and the strike in
    /// thousandths (as in the OCC option symbol), then the exchange after the last dot.
    /// "IBM/161216C00152500.O" is the IBM call of 16 December 2016 with strike 152.5.
    /// </summary>
    public class UsEquityOptionHelper
    {
        public enum OptionTypeEnum
        {
            OptionTypeCall,
            OptionTypePut
        }

        public UsEquityOptionHelper(string symbol)
        {
            if (symbol == null)
            {
                throw new ArgumentNullException("symbol");
            }

            var slash = symbol.IndexOf('/');
            var dot = symbol.LastIndexOf('.');
            if (slash <= 0 || dot < slash + 9)
            {
                throw new FormatException(string.Format("'{0}' is not a US equity option symbol.", symbol));
            }

            var series = symbol.Substring(slash + 1, dot - slash - 1);
            DateTime expiration;
            long strike;
            var type = series[6];
            if (!DateTime.TryParseExact(series.Substring(0, 6), "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiration)
                || (type != 'C' && type != 'P')
                || !long.TryParse(series.Substring(7), NumberStyles.None, CultureInfo.InvariantCulture, out strike))
            {
                throw new FormatException(string.Format("'{0}' is not a US equity option symbol.", symbol));
            }

            Root = symbol.Substring(0, slash);
            ExpirationDate = new Date(expiration.Year, expiration.Month, expiration.Day);
            OptionType = type == 'P' ? OptionTypeEnum.OptionTypePut : OptionTypeEnum.OptionTypeCall;

            // The strike keeps only the decimals it needs: 152500 thousandths is 1525 / 10.
            long denominator = 1000;
            while (denominator > 1 && strike % 10 == 0)
            {
                strike /= 10;
                denominator /= 10;
            }
            StrikePrice = new Rational(strike, denominator);
        }

        public string Root { get; private set; }

        public Date ExpirationDate { get; private set; }

        public OptionTypeEnum OptionType { get; private set; }

        public Rational StrikePrice { get; private set; }
    }
}
