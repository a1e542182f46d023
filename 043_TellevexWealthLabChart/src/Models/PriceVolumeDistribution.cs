/*
 * Holds the up and down volume traded within one price band and formats a tooltip for it;
 * MaxVolume is the reference volume that the glyph scales its width against.
 */
using System;

namespace Tellevex.WealthLab.Chart.Models
{
	public class PriceVolumeDistribution
	{
		public PriceVolumeDistribution(double startPrice, double endPrice)
		{
			StartPrice = startPrice;
			EndPrice = endPrice;
		}

		public double StartPrice { get; private set; }
		public double EndPrice { get; private set; }

		public UInt32 UpVolume { get; set; }
		public UInt32 DownVolume { get; set; }
		public UInt32 MaxVolume { get; set; }

		public UInt32 Volume
		{
			get { return UpVolume + DownVolume; }
		}

		public String Tooltip
		{
			get
			{
				// Volumes of a million or more are shown in millions rounded to two places, e.g.
				// 2,345,678 shows as 2.35M. The upper price is shown one cent below EndPrice.
				if (Volume < 1000000)
				{
					return String.Format("Vol: {0} Range: ${1} - ${2}", Volume,
											StartPrice.ToString("0.00"), (EndPrice - 0.01).ToString("0.00"));
				}

				return String.Format("Vol: {0}M Range: ${1} - ${2}", Math.Round(Volume / 1000000.0, 2),
										StartPrice.ToString("0.00"), (EndPrice - 0.01).ToString("0.00"));
			}
		}
	}
}
