/*
 * Holds one volatility period entry. Key and Description can only be set through the constructor,
 * while the nullable Value stays writable afterwards.
 */
#region using


#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class VolatilityPeriod
    {
        public VolatilityPeriodKeys Key
        {
            get; private set;
        }
        public double? Value
        {
            get; set;
        }
        public string Description
        {
            get; private set;
        }

        public VolatilityPeriod(VolatilityPeriodKeys key, double? value, string description)
        {
            Key = key;
            Value = value;
            Description = description;
        }
    }
}
