/*
 * Shows one tax lot on a chart as a glyph. Its visual element and its tooltip are picked from the
 * lot's state, created on first access and then reused, each with the lot as its data context. At
 * the bar matching the lot's acquisition date, the highest and lowest value overrides turn the
 * glyph's on-screen top and bottom edges back into chart values. All other bars report NaN.
 */
using System.Windows;
using Tellevex.AdvancedChart.UserControls;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons.Services.TLA;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Extensions;

namespace Tellevex.AdvancedChart.Models
{
    public class TLAGlyph : ChartGlyph<TaxLot>
    {
        private GlyphElement _glyph;
        private ChartToolTip _toolTip;

        public TLAGlyph(TaxLot data)
            : base(data)
        {
        }

        public override GlyphElement Glyph
        {
            get
            {
                // Built only once, so later changes to the lot's fields do not change the chosen
                // element.
                if (_glyph == null)
                {
                    // For open lots, position type "S" chooses between two sell-side elements
                    // depending on whether the account type is 3. Every other position type gets
                    // the open-buy element.
                    if (Data.IsOpen)
                    {
                        if (Data.PositionType == "S")
                        {
                            if (Data.AccountType == 3)
                            {
                                _glyph = new OpenShortSaleTaxLotElement();
                            }
                            else
                            {
                                _glyph = new OpenSellTaxLotElement();
                            }
                        }
                        else
                        {
                            _glyph = new OpenBuyTaxLotElement();
                        }
                    }
                    else
                    {
                        // A zero realized result counts as a gain. After that, position type "S"
                        // or account type 3 selects the buy-styled closed element and everything
                        // else the sell-styled one.
                        if (Data.NetRealizedGainLoss >= 0)
                        {
                            if (Data.PositionType == "S" || Data.AccountType == 3)
                            {
                                _glyph = new ClosedBuyGainTaxLotElement();
                            }
                            else
                            {
                                _glyph = new ClosedSellGainTaxLotElement();
                            }
                        }
                        else
                        {
                            if (Data.PositionType == "S" || Data.AccountType == 3)
                            {
                                _glyph = new ClosedBuyLossTaxLotElement();
                            }
                            else
                            {
                                _glyph = new ClosedSellLossTaxLotElement();
                            }
                        }
                    }

                    _glyph.DataContext = Data;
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
            // The tooltip is chosen only by whether the lot is open or closed and is cached like
            // the glyph.
            if (_toolTip == null)
            {
                if (Data.IsOpen)
                {
                    _toolTip = new OpenTaxLotToolTip();
                }
                else
                {
                    _toolTip = new ClosedTaxLotToolTip();
                }

                _toolTip.DataContext = Data;
            }

            return _toolTip;
        }

        public override double GetHighestValue(int bar)
        {
            if (ChartHost != null && ChartHost.BaseBars != null)
            {
                var bars = ChartHost.BaseBars;

                // Only the bar that the acquisition date converts to reports a value.
                if (bar == bars.ConvertDateToBar(Data.AcquisitionDate))
                {
                    // WPF screen Y grows downward. Subtracting the glyph height from the anchor's
                    // pixel position plus its offset therefore gives the top edge, which is
                    // converted back to a value.
                    double offset = Pane.ConvertToY(bar, Location.Y) + Location.YOffset - DesiredSize.Height;
                    return Pane.ConvertYToValue(offset);
                }
            }

            return double.NaN;
        }

        public override double GetLowestValue(int bar)
        {
            if (ChartHost != null && ChartHost.BaseBars != null)
            {
                var bars = ChartHost.BaseBars;

                // Unlike GetHighestValue, this first checks that the bar index lies within the
                // bars before comparing it with the acquisition bar.
                if (bar >= 0 && bars.Count > bar && bar == bars.ConvertDateToBar(Data.AcquisitionDate))
                {
                    var glyph = Glyph;
                    // Adding the height gives the bottom edge, which is the lowest value the glyph
                    // covers.
                    var yLoc = Pane.ConvertToY(bar, Location.Y) + Location.YOffset + DesiredSize.Height;
                    return Pane.ConvertYToValue(yLoc);
                }
            }

            return double.NaN;
        }
    }
}
