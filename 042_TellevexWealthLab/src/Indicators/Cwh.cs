namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Cup-with-handle finder. A cup starts at a left lip (a high above the highs of the
    /// LipSpan bars on each side), falls 12% to 35% and comes back to within 5% of the lip after
    /// at least MinCupBars bars, with its lowest low in the middle half. The handle is the
    /// pullback after the right lip: at most 15% deep, in the upper half of the cup, and over
    /// within MaxHandleBars bars or when a high passes the right lip. The bars of a found pattern
    /// hold their low, so the chart draws the cup and handle along the lows; all other bars are 0.
    /// </summary>
    public class Cwh : DataSeries
    {
        private const int LipSpan = 3;
        private const int MinCupBars = 7;
        private const int MaxHandleBars = 15;

        public Cwh(Bars bars, string description)
            : base(bars, description)
        {
            int count = bars.CountActual;
            int left = LipSpan;
            while (left < count - LipSpan)
            {
                int end = FindPattern(bars, left, count);
                if (end < 0)
                {
                    left++;
                    continue;
                }
                for (int bar = left; bar <= end; bar++)
                {
                    this[bar] = bars.Low[bar];
                }
                left = end + 1;
            }
        }

        /// <summary>
        /// The last bar of a cup with handle starting at the left lip, or -1.
        /// </summary>
        private static int FindPattern(Bars bars, int left, int count)
        {
            double lip = bars.High[left];
            for (int n = 1; n <= LipSpan; n++)
            {
                if (bars.High[left - n] >= lip || bars.High[left + n] > lip)
                {
                    return -1;
                }
            }
            int bottom = left;
            int right = -1;
            for (int bar = left + 1; bar < count; bar++)
            {
                if (bars.High[bar] > lip)
                {
                    break;
                }
                if (bars.Low[bar] < bars.Low[bottom])
                {
                    bottom = bar;
                }
                if (bar - left >= MinCupBars && bars.High[bar] >= 0.95 * lip)
                {
                    right = bar;
                    break;
                }
            }
            if (right < 0)
            {
                return -1;
            }
            double low = bars.Low[bottom];
            double depth = (lip - low) / lip;
            int quarter = (right - left) / 4;
            if (depth < 0.12 || depth > 0.35 || bottom < left + quarter || bottom > right - quarter)
            {
                return -1;
            }
            double rightLip = bars.High[right];
            double handleLow = rightLip;
            int end = -1;
            for (int bar = right + 1; bar < count && bar <= right + MaxHandleBars; bar++)
            {
                if (bars.High[bar] > rightLip)
                {
                    break;
                }
                handleLow = System.Math.Min(handleLow, bars.Low[bar]);
                end = bar;
            }
            if (end < 0 || handleLow >= rightLip || (rightLip - handleLow) / rightLip > 0.15 || handleLow < low + (lip - low) / 2.0)
            {
                return -1;
            }
            return end;
        }

        public static Cwh Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "CWH";
            return IndicatorMath.Cached(bars, description, "Cwh", () => new Cwh(bars, description));
        }
    }
}
