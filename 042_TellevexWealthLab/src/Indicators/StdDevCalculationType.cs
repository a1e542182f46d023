namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Divisor of the standard deviation: period - 1 for a sample, period for a population.
    /// </summary>
    public enum StdDevCalculationType
    {
        Sample = 0,
        Population = 1
    }
}
