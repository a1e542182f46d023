/*
 * Supplies the fixed choices for a price alert dialog: a static list of price alert types, each
 * with a wire code and display text, and a list of broader alert categories. The public list
 * properties build a new filtered list on every read, keeping only entries whose IsValid is true.
 * Constructors set IsValid to true and its setter is internal, so every entry appears unless code
 * in the same assembly clears the flag. The description lookup searches the unfiltered list by
 * code. Both enums pair descriptive names with uppercase aliases that share the same values.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System.Collections.Generic;
    using System.Linq;
    using Kali.Common.PAL;

    /// <summary>
    /// Helper class for Price Alert Dialog.
    /// </summary>
    public class SetAlertHelper : ObservableObject
    {
        /// <summary>
        /// Each read allocates a fresh list, so adding to or removing from it leaves the static
        /// list unchanged. The items themselves are the shared static objects, though.
        /// </summary>
        public List<AlertConstant> AlertConstantList => _alertConstantList.Where(t => t.IsValid).ToList();
        public List<PriceAlertType> PriceAlertTypeList => _priceAlertTypeList.Where(t => t.IsValid).ToList();

        /// <summary>
        /// Searches every entry, including ones marked invalid, using case-sensitive string
        /// equality. "lt" returns "Falls Below". An unknown or null code finds no entry, and the
        /// null-conditional access then returns null.
        /// </summary>
        public string GetPriceAlertDescription(string priceAlertType) => _priceAlertTypeList.Where(t => t.Code == priceAlertType).FirstOrDefault()?.Description;

        /// <summary>
        /// Static, so every SetAlertHelper instance shares it. The codes match the keys of
        /// PriceTrigger's operator map.
        /// </summary>
        private static List<PriceAlertType> _priceAlertTypeList = new List<PriceAlertType>
        {
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.GreaterThanValue, "gt", "Rises Above"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.LessThanValue, "lt", "Falls Below"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.PercentGreaterThanValue, "gt_perc", "% Increase:"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.PercentLessThanValue, "lt_perc", "% Decrease:"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.FiftyTwoWeekHighLow, "trgr_52wk_hi_lo", "New 52-wk Hi/Lo"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.TwentyDayMovingAvg, "trgr_20mva_prc", "Crosses 20-Day EMA"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.FiftyDayMovingAvg, "trgr_50mva_prc", "Crosses 50-Day EMA"),
            new PriceAlertType(SetAlertHelper.PriceAlertTypes.TwoHundredDayMovingAvg, "trgr_200mva_prc", "Crosses 200-Day EMA")
        };

        /// <summary>
        /// Every entry's Code is empty, so only Key and Description tell the categories apart.
        /// </summary>
        private static List<AlertConstant> _alertConstantList = new List<AlertConstant>
        {
            new AlertConstant(SetAlertHelper.AlertConstants.PriceMovement, string.Empty, "Price Movement"),
            new AlertConstant(SetAlertHelper.AlertConstants.PercentageChangeSinceClose, string.Empty, "% Change Since Close"),
            new AlertConstant(SetAlertHelper.AlertConstants.ExponentialMovingAvg, string.Empty, "Exponential Moving Average"),
            new AlertConstant(SetAlertHelper.AlertConstants.FiftyTwoWkHiLow, string.Empty,"52 Wk Hi/Lo"),
        };

        /// <summary>
        /// Values run from 0 in declaration order, so the numbers do not follow the list order
        /// above. FiftyDayMovingAvg is 2, PercentGreaterThanValue is 5 and FiftyTwoWeekHighLow is
        /// 7.
        /// </summary>
        public enum PriceAlertTypes
        {
            GreaterThanValue = 0,
            LessThanValue,
            FiftyDayMovingAvg,
            TwentyDayMovingAvg,
            TwoHundredDayMovingAvg,
            PercentGreaterThanValue,
            PercentLessThanValue,
            FiftyTwoWeekHighLow,

            // names callers use
            RISES_ABOVE = GreaterThanValue,
            FALLS_BELOW = LessThanValue,
            BEFORE_PRICE_INCREASE = PercentGreaterThanValue,
            BEFORE_PRICE_DECREASE = PercentLessThanValue,
            AVERAGE_FIFTY_DAY_CROSSES = FiftyDayMovingAvg,
            AVERAGE_TWENTY_DAY_CROSSES = TwentyDayMovingAvg,
            AVERAGE_TWO_HUNDRED_DAY_CROSSES = TwoHundredDayMovingAvg,

            /// <summary>
            /// Works out to 8, one past the last real type. No PriceAlertType entry uses it.
            /// </summary>
            PROVIDE_NEWS_ALERT = FiftyTwoWeekHighLow + 1
        }

        /// <summary>
        /// The four categories are 0 through 3. FiftyTwoWkHiLow has no uppercase alias, and
        /// PROVIDE_NEWS_ALERT works out to 4.
        /// </summary>
        public enum AlertConstants
        {
            PriceMovement,
            PercentageChangeSinceClose,
            ExponentialMovingAvg,
            FiftyTwoWkHiLow,

            // names callers use
            PRICE_MOVEMENT = PriceMovement,
            PERCENTAGE_CHANGE_SINCE_CLOSE = PercentageChangeSinceClose,
            EXPONENTIAL_MOVING_AVG_CODE = ExponentialMovingAvg,

            PROVIDE_NEWS_ALERT = FiftyTwoWkHiLow + 1
        }

        public class AlertConstant
        {
            public AlertConstants Key { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// Internal, so only code in this assembly can hide an entry from the filtered list.
            /// </summary>
            internal bool IsValid { get; set; }

            public AlertConstant(AlertConstants key, string code, string desc)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
                this.IsValid = true;
            }
        }

        public class PriceAlertType
        {
            public PriceAlertTypes Key { get; set; }

            public string Code { get; set; }

            internal bool IsValid { get; set; }

            public string Description { get; set; }

            public PriceAlertType(PriceAlertTypes key, string code, string desc)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
                this.IsValid = true;
            }
        }
    }
}
