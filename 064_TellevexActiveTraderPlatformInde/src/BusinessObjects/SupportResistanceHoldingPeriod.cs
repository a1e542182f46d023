/*
 * Pairs a holding-period length in days with a long and a short description. The constructor fills
 * all three, and each stays settable afterwards.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class SupportResistanceHoldingPeriod
    {
        public SupportResistanceHoldingPeriod(int numberOfDays, string description, string shortDescription)
        {
            NumberOfDays = numberOfDays;
            Description = description;
            ShortDescription = shortDescription;
        }

        public int NumberOfDays { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
    }
}
