/*
 * Gathers preference names as string constants, each equal to its own identifier. The system,
 * quick-trade and watch-list preference constructors assign the same text, SYSTEM, QUICKTRADE and
 * WATCHLIST, to their Name.
 */
namespace Solvenor.Infrastructure
{
    public static class PreferenceNames
    {
        public const string MESSAGECENTER = "MESSAGECENTER";
        public const string NEWS = "NEWS";
        public const string QUICKTRADE = "QUICKTRADE";
        public const string SETALERT = "SETALERT";
        public const string SYSTEM = "SYSTEM";
        public const string WATCHLIST = "WATCHLIST";
        public const string LAYOUT = "LAYOUT";
        public const string CHART = "CHART";
        public const string ALL = "ALL";
        public const string MARKETBAR = "MARKETBAR";
        public const string TOOL = "TOOL";
        public const string ORDERS = "ORDERS";
        public const string OPTIONCHAIN = "OPTIONCHAIN";
    }
}
