/*
 * Draws a chart marker for a dividend, split or earnings item and reports the price range the
 * marker covers at its bar. The constructor sets the size from the item type. The shape and
 * tooltip are created on first access and then cached, and Width and Height push later changes
 * into a shape that already exists. GetHighestValue and GetLowestValue convert the marker's extent
 * above and below its location back into price values, and they return NaN for any other bar.
 */
using System.Windows;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Extensions;

namespace Tellevex.WealthLab.Chart.Models
{
	/// <summary>
	/// FundamentalItemGlyph
	/// </summary>
	public class FundamentalItemGlyph : ChartGlyph<FundamentalItem>
	{
		private FundamentalToolTip _toolTip;
		private GlyphElement _glyph;
		/// <summary>
		/// Stays NaN until SetDefaultSizeForGlyph runs, and item types other than the three handled
		/// ones keep NaN.
		/// </summary>
		private double _width = double.NaN;
		private double _height = double.NaN;

		/// <summary>
		/// FundamentalItemGlyph constructor
		/// </summary>
		public FundamentalItemGlyph(FundamentalItem data) : base(data)
		{
			SetDefaultSizeForGlyph(data.Type);
		}

		public double Width
		{
			get { return _width; }
			set
			{
				// Skips the assignment when the value is unchanged; before the shape exists only
				// the field is set, and the Glyph getter copies it later.
				if (_width != value)
				{
					_width = value;
					if (_glyph != null)
					{
						_glyph.Width = _width;
					}
				}
			}
		}

		public double Height
		{
			get { return _height; }
			set
			{
				if (_height != value)
				{
					_height = value;
					if (_glyph != null)
					{
						_glyph.Height = _height;
					}
				}
			}
		}

		private void SetDefaultSizeForGlyph(FundamentalItemType type)
		{
			// For example, an earnings item gets a width of 18 and a height of 15; the other two
			// types are square.
			switch (type)
			{
				case (FundamentalItemType.Dividend):
					{
						Width = 14;
						Height = 14; ;
						break;
					}
				case (FundamentalItemType.Split):
					{
						Width = 15;
						Height = 15;
						break;
					}
				case FundamentalItemType.Earning:
					{
						Width = 18;
						Height = 15;
						break;
					}
			}
		}

		public override GlyphElement Glyph
		{
			get
			{
				// The shape is built once, so later changes to Data.Type or ChangeFromLastYear do
				// not replace it.
				if (_glyph == null)
				{
					switch (Data.Type)
					{
						case (FundamentalItemType.Dividend):
							{
								_glyph = new DividendElement { Width = Width, Height = Height };
								break;
							}
						case (FundamentalItemType.Split):
							{
								_glyph = new SplitElement { Width = Width, Height = Height };
								break;
							}
						case FundamentalItemType.Earning:
							{
								// A change of exactly zero counts as an up marker.
								_glyph = (Data.ChangeFromLastYear >= 0) ? (GlyphElement)new EarningsUpElement { Width = Width, Height = Height } :
																		  (GlyphElement)new EarningsDownElement { Width = Width, Height = Height };
								break;
							}
						default:
							{
								// Any other item type throws on first access to the shape.
								throw new System.InvalidOperationException();
							}

					}
				}
				return _glyph;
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
				// Only the same three types get a tooltip, and any other type throws, as the Glyph
				// getter does.
				switch (Data.Type)
				{
					case (FundamentalItemType.Dividend):
					case (FundamentalItemType.Split):
					case FundamentalItemType.Earning:
						{
							_toolTip = new FundamentalToolTip(Data);
							break;
						}
					default:
						{
							throw new System.InvalidOperationException();
						}

				}
			}
			return _toolTip;
		}

		public override double GetHighestValue(int bar)
		{
			if (ChartHost != null && ChartHost.BaseBars != null)
			{
				var barData = ChartHost.BaseBars;
				// Only the bar whose date matches the item's ExecutedDate reports a value.
				if (bar == barData.ConvertDateToBar(Data.ExecutedDate))
				{
					// Screen y grows downward, so subtracting the marker's height from the anchor
					// pixel plus the offset gives its top edge, which is then converted back to a
					// price.
					var yCoord = Pane.ConvertToY(bar, Location.Y) + Location.YOffset - DesiredSize.Height;
					return Pane.ConvertYToValue(yCoord, false);

				}
			}
			return double.NaN;
		}

		public override double GetLowestValue(int bar)
		{
			if (ChartHost != null && ChartHost.BaseBars != null)
			{
				var barData = ChartHost.BaseBars;
				// Unlike GetHighestValue, this method also checks that bar lies within BaseBars
				// before converting the date.
				if (bar >= 0 && barData.Count > bar && bar == barData.ConvertDateToBar(Data.ExecutedDate))
				{
					var shape = Glyph;
					// Adding the height gives the marker's bottom edge.
					var yCoord = Pane.ConvertToY(bar, Location.Y) + Location.YOffset + DesiredSize.Height ;
					return Pane.ConvertYToValue(yCoord, false);
				}
			}
			return double.NaN;
		}
	}
}
