/*
 * Holds support and resistance levels as plain doubles; setting them raises no change
 * notification.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	using Tellevex.Kali.Common.PAL;

	public class TradeArmorSupportResistance : ObservableObject
	{
		public TradeArmorSupportResistance() { }
		
		public double Support { get; set; }

		public double Resistance { get; set; }
	}
}
