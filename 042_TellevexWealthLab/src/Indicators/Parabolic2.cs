using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Parabolic SAR with separate acceleration steps for rising and falling trends. The stop
    /// moves toward the trend's extreme price by the acceleration factor, which starts at the
    /// step and grows by it on each new extreme up to maxAcceleration. A rising stop never goes
    /// above the last two lows (a falling one below the last two highs); a price crossing the
    /// stop reverses the trend and restarts the stop at the old extreme. The first trend follows
    /// the second close against the first.
    /// </summary>
    public class Parabolic2 : DataSeries
    {
        public Parabolic2(Bars bars, double accelerationUp, double accelerationDown, double maxAcceleration, string description)
            : base(bars, description)
        {
            if (accelerationUp <= 0 || accelerationDown <= 0 || maxAcceleration <= 0)
            {
                throw new ArgumentOutOfRangeException("accelerationUp", "The acceleration factors must be positive.");
            }
            FirstValidBar = 1;
            if (bars.Count < 2)
            {
                return;
            }
            bool rising = bars.Close[1] >= bars.Close[0];
            double extreme = rising ? bars.High[0] : bars.Low[0];
            double stop = rising ? bars.Low[0] : bars.High[0];
            double factor = rising ? accelerationUp : accelerationDown;
            for (int bar = 1; bar < bars.Count; bar++)
            {
                stop += factor * (extreme - stop);
                if (rising)
                {
                    stop = Math.Min(stop, Math.Min(bars.Low[bar - 1], bars.Low[Math.Max(bar - 2, 0)]));
                    if (bars.Low[bar] < stop)
                    {
                        rising = false;
                        stop = extreme;
                        extreme = bars.Low[bar];
                        factor = accelerationDown;
                    }
                    else if (bars.High[bar] > extreme)
                    {
                        extreme = bars.High[bar];
                        factor = Math.Min(factor + accelerationUp, maxAcceleration);
                    }
                }
                else
                {
                    stop = Math.Max(stop, Math.Max(bars.High[bar - 1], bars.High[Math.Max(bar - 2, 0)]));
                    if (bars.High[bar] > stop)
                    {
                        rising = true;
                        stop = extreme;
                        extreme = bars.High[bar];
                        factor = accelerationUp;
                    }
                    else if (bars.Low[bar] < extreme)
                    {
                        extreme = bars.Low[bar];
                        factor = Math.Min(factor + accelerationDown, maxAcceleration);
                    }
                }
                this[bar] = stop;
            }
        }

        public static Parabolic2 Series(Bars bars, double accelerationUp, double accelerationDown, double maxAcceleration)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "Parabolic(" + accelerationUp + "," + accelerationDown + "," + maxAcceleration + ")";
            return IndicatorMath.Cached(bars, description, "Parabolic2," + accelerationUp + "," + accelerationDown + "," + maxAcceleration,
                                        () => new Parabolic2(bars, accelerationUp, accelerationDown, maxAcceleration, description));
        }
    }
}
