/*
 * Draws a Recognia event with a lazily built element bound to its view model. The drawing always
 * runs from the start bar to the last bar of the chart, and the glyph reports a fixed value range
 * of 0 to 50.
 */
using Tellevex.AdvancedChart.UserControls;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.AdvancedChart.Models
{
    public class RecogniaEventGlyph : ChartGlyph<RecogniaEventViewModel>
    {
        //
        // Methods
        //
        public RecogniaEventGlyph(RecogniaEventViewModel data)
            : base(data)
        {

        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            Glyph.DataContext = base.Data;
            // endBar is ignored, and passing Bars.Count - 1 stretches rendering to the last loaded
            // bar; for example, 500 bars gives 499.
            base.Render(startBar, pane.Chart.Bars.Count - 1, pane);
        }

        //
        // Properties
        //
        public override GlyphElement Glyph
        {
            get
            {
                if (_glyph == null)
                {
                    _glyph = new RecogniaEventElement();
                }
                return _glyph;
            }
        }

        public override bool HasToolTip
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 50 for every bar, and together with GetLowestValue's 0 this gives a constant
        /// range whatever the bar.
        /// </summary>
        public override double GetHighestValue(int bar)
        {
            return Convert.ToDouble(50);
        }

        public override double GetLowestValue(int bar)
        {
            return Convert.ToDouble(0);
        }

        //
        // Fields
        //
        GlyphElement _glyph;
    }
}
