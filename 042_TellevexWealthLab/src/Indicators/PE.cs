using System.Linq;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Price/earnings ratio: the source divided by the sum of the last four earnings reported on
    /// or before each bar (the earnings items of the bars). 0 before four earnings are known or
    /// while their sum is not positive, so a symbol without earnings data gives an all-zero series.
    /// </summary>
    public class PE : SourceIndicator
    {
        public PE(DataSeries source, string description)
            : base(source, description)
        {
            var bars = source.Bars;
            var earnings = bars == null
                               ? new FundamentalItem[0]
                               : bars.FundamentalItems.Where(item => item.Type == FundamentalItemType.Earnings)
                                     .OrderBy(item => item.ExecutedDate).ToArray();
            var dates = source.Date;
            int known = 0;
            for (int bar = source.FirstValidBar; bar < source.Count && bar < dates.Count; bar++)
            {
                while (known < earnings.Length && earnings[known].ExecutedDate.Date <= dates[bar].Date)
                {
                    known++;
                }
                if (known >= 4)
                {
                    double trailing = 0.0;
                    for (int n = known - 4; n < known; n++)
                    {
                        trailing += earnings[n].Rate;
                    }
                    this[bar] = trailing > 0.0 ? source[bar] / trailing : 0.0;
                }
            }
        }

        public static PE Series(DataSeries source)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "PE(" + source.Description + ")";
            return IndicatorMath.Cached(source.Bars, description, "PE" + IndicatorMath.Id(source),
                                        () => new PE(source, description));
        }
    }
}
