namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// Fixed values of the options calculator's service requests.
    /// </summary>
    public static class Constants
    {
        /// <summary>Channel of the calculator's usage records.</summary>
        public const string ApplicationName = "OptionsCalculator";

        /// <summary>The probability cones of the chart: one, two and three standard deviations below and above (the series types of the chart reply).</summary>
        public const string ChartSeriesValues = "-99.73;-95.45;-68.27;68.27;95.45;99.73";

        /// <summary>Days ahead the probability chart covers.</summary>
        public const int Days = 190;

        /// <summary>Days between two points of a probability cone.</summary>
        public const int DaysIncrementChart = 7;

        /// <summary>Days between the dates of the probabilities for expirations.</summary>
        public const int DaysIncrementExpirations = 1;

        // Price history request (daily bars, regular hours).
        public const string Granularity = "3";
        public const string Ytd = "False";
        public const string Intraday = "n";
        public const string IncExtendedHours = "n";
        public const string Dd = "y";
        public const string Origin = ApplicationName;
        public const string ProductIdForActiveQuoteService = "OPTCALC";
        public const string ProductIdForActiveQuoteServiceGetStrikePrices = "OPTCALC";
        public const string ProductIdForOltxService = "OPTCALC";

        // Option chain request: every expiration and strike, no further columns.
        public const string FilterDat = "ALL";
        public const string MoneyFilter = "ALL";
        public const string Additional = "";
    }
}
