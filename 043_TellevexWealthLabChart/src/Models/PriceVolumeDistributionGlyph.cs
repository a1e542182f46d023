/*
 * Draws one price-volume band as a horizontal bar at the left edge of a chart pane. Its height
 * spans the band's price range, and its width is the pane width scaled by the band's volume
 * relative to MaxVolume. The element and the tooltip are each created on first use and then
 * reused.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.UserControls;
using System.Windows.Controls;
using System.Windows;

namespace Tellevex.WealthLab.Chart.Models
{
	public class PriceVolumeDistributionGlyph: ChartGlyph<PriceVolumeDistribution>
    {
        private ChartToolTip _toolTip;

		private GlyphElement _glyph;

		public PriceVolumeDistributionGlyph(PriceVolumeDistribution data) : base(data) { }

		public override GlyphElement Glyph
		{
			get
			{
				// Created on first access, with this glyph as DataContext so the element can bind
				// to it.
				if (_glyph == null)
				{
					_glyph = new PriceVolumeDistributionElement();
					_glyph.DataContext = this;
				}
				return _glyph;
			}
		}

		public override void Render(int startBar, int endBar, ChartPane pane)
		{
            // A band can be skipped here only when both of its edges lie outside the pane's value
            // range.
            if (Data.StartPrice < pane.MinValue || Data.StartPrice > pane.MaxValue)
            {
                if (Data.EndPrice < pane.MinValue || Data.EndPrice > pane.MaxValue)
                {
                    if (Data.EndPrice < pane.MaxValue || Data.StartPrice > pane.MinValue)
                        return;
                }
            }

			if (Data.Volume > 0 && CanPlot)
			{
				var glyph = Glyph;
				if (glyph != null)
				{
					// The top edge is placed at EndPrice's Y, and the height runs from there to
					// StartPrice's Y, rounded to two decimals.
					double y = pane.ConvertValueToY(Data.EndPrice);
					double height = pane.ConvertValueToY(Data.StartPrice) - y;
                    glyph.Height = Math.Round(height, 2);
			
					// Example: pane width 200, volume 300 and MaxVolume 1200 give a width of 50. A
					// MaxVolume of 0 gives zero width instead of a division by zero.
					glyph.Width = Data.MaxVolume == 0 ? 0 : (pane.PaneWidth * (Data.UpVolume + Data.DownVolume) / Data.MaxVolume);
					Canvas.SetLeft(glyph, 0);
                    Canvas.SetTop(glyph, y);
					// Z-index -1 places the bar behind the pane's other elements.
					Panel.SetZIndex(glyph, -1);                    

					pane.AddElement(glyph);
				}
			}

		}

		public override bool HasToolTip
		{
			get { return true; }
		}

		public override ChartToolTip GetToolTip()
		{
			if (_toolTip == null)
			{
                _toolTip = new PriceVolumeDistributionTooltip(this.Data);
			}

			return _toolTip;
		}


		/// <summary>
		/// Reports NaN as the highest and lowest value for every bar.
		/// </summary>
		public override double GetHighestValue(int bar)
		{
			return double.NaN;
		}

		public override double GetLowestValue(int bar)
		{
			return double.NaN;
		}
    }
}
