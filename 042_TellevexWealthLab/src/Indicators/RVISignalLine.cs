namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Signal line of the relative vigor index: (RVI + 2 * RVI[1] + 2 * RVI[2] + RVI[3]) / 6.
    /// The period is that of the RVI it follows and names the line.
    /// </summary>
    public class RVISignalLine : SourceIndicator
    {
        public RVISignalLine(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = source.FirstValidBar + 3;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = (source[bar] + 2.0 * source[bar - 1] + 2.0 * source[bar - 2] + source[bar - 3]) / 6.0;
            }
        }

        public int Period { get; private set; }

        public static RVISignalLine Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "RVISignal(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "RVISignalLine" + IndicatorMath.Id(source) + "," + period,
                                        () => new RVISignalLine(source, period, description));
        }
    }
}
