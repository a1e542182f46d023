namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// The directional movement lines of one period over one set of bars. The chart keeps one
    /// instance for the ADX, DI+ and DI- (and ADXR) of a group, sets Bars and Period, and reads
    /// the lines, which are computed (or taken from the bars cache) on each read.
    /// </summary>
    public class DirectionalMovement
    {
        public DirectionalMovement(Bars bars, int period)
        {
            this.Bars = bars;
            this.Period = period;
        }

        public Bars Bars { get; set; }

        public int Period { get; set; }

        public Adx ADX
        {
            get { return Adx.Series(Bars, Period); }
        }

        public Adxr ADXR
        {
            get { return Adxr.Series(Bars, Period); }
        }

        public DIPlus DIPlus
        {
            get { return DIPlus.Series(Bars, Period); }
        }

        public DIMinus DIMinus
        {
            get { return DIMinus.Series(Bars, Period); }
        }
    }
}
