/*
 * Creates, restores and edits the four-corner diamond drawing for a chart pane. CreateCDO turns a
 * mouse press into a starting diamond spanning up to ten bars and returns its end handle.
 * ReconstituteCDO rebuilds a diamond from a saved pipe-separated token string through the base
 * Detokenize and GetToken readers. The two parameter methods move five settings in and out in one
 * fixed order: color, line style, width, snap, transparency.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class DiamondHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType { get { return typeof(CdoDiamond); } }

        public override string FriendlyName { get { return "Diamond"; } }
        public override ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override Object[] ParamDefaults { get { return _paramDefaults; } }

        /// <summary>
        /// CreateCDO reads these by position, so they must stay index-aligned with _paramLabels and
        /// _paramTypes.
        /// </summary>
        private readonly Object[] _paramDefaults =
        {
           ColorComboBox.Tan,
            LineStyleType.Solid,
            1,
            false,
            50
        };

        private readonly String[] _paramLabels = new String[] 
        { "Color", "Line Style", "Line Thickness", "Snap to Price", "Transparency" };

        private readonly ParameterType[] _paramTypes = new ParameterType[] 
        { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool, ParameterType.Int};

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            var barIdx = Chart.ConvertXToBar(mouseX);
            if (barIdx < 0 || pane == null) return null;

            var ydata1 = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(ydata1)) return null;

            var bars = Chart.Bars;
            var ddata1 = bars.Date[barIdx];

            // With the press on bar 100 of 200 bars, corner 2 lands on bar 105 and corner 3 on bar
            // 110. With 103 bars, both are clamped to the last bar, 102.
            var barIdx2 = barIdx + 5;
            if (barIdx2 >= pane.Chart.Bars.Count) barIdx2 = pane.Chart.Bars.Count - 1;
            var ddata2 = bars.Date[barIdx2];

            // The raised value is read 20 screen units above the press, so the new shape has
            // height at once.
            var ydata3 = pane.ConvertYToValue(mouseY - 20);

            var barIdx3 = barIdx2 + (barIdx2 - barIdx);
            if (barIdx3 >= pane.Chart.Bars.Count) barIdx3 = pane.Chart.Bars.Count - 1;
            var ddata3 = bars.Date[barIdx3];

            var ydata2 = ydata1;
            var ddata4 = ddata2;
            var ydata4 = ydata1 - (ydata1 - ydata3);      // put the 2nd and 4th corners at the same Y value (slope line) 

            // The corners passed are (ddata1, ydata1), (ddata2, ydata3), (ddata3, ydata1) and
            // (ddata2, ydata3), since ydata4 reduces to ydata3; corners 2 and 4 therefore start on
            // the same point.
            var cdo = new CdoDiamond(pane, ddata1, ydata1, ddata2, ydata3, ddata3, ydata2, ddata4, ydata4)
            {
                Color = (Color)ParamDefaults[0],
                LineStyle = (LineStyleType)ParamDefaults[1],
                LineWidth = (int)ParamDefaults[2],
                SnapToPrice = (bool)ParamDefaults[3],
                Transparency = (int)ParamDefaults[4]
            };

            pane.Plot(cdo);

            // We do not want to lock this thing in. The user will click again immediately to finish creation.

            return cdo.EndHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, String s)
        {
            // The old objects used an enum that encoded two values. That enum still works, at least at the moment. 
            // Pass in 1 for the version and let the method know that we are expecting the old data.

            Detokenize(s, 1);

            // Saved layout: 0 is the color as A,R,G,B, 1 the width and 2 the line style. The four
            // corners follow as date-tick/value pairs at 3-4, 5-6, 7-8 and 9-10, then 11 is snap
            // and 12 transparency.
            var color = GetTokenColor(0);
            var lw = GetTokenInt(1);
            var lst = GetTokenLineStyle(2);

            var xaxis = pane.Chart.XAxis;
            var ddata1 = GetTokenDateTime(3);
            var ddata2 = GetTokenDateTime(5);
            var ddata3 = GetTokenDateTime(7);
            var ddata4 = GetTokenDateTime(9);

            // If any one corner date maps to no bar on this chart, the whole diamond is dropped by
            // returning null.
            if (xaxis.ConvertToBar(ddata1) < 0 ||
                xaxis.ConvertToBar(ddata2) < 0 ||
                xaxis.ConvertToBar(ddata3) < 0 ||
                xaxis.ConvertToBar(ddata4) < 0) return null;

            var ydata1 = GetTokenDouble(4);
            var ydata2 = GetTokenDouble(6);
            var ydata3 = GetTokenDouble(8);
            var ydata4 = GetTokenDouble(10);


            return new CdoDiamond(pane, ddata1, ydata1, ddata2, ydata2, ddata3, ydata3, ddata4, ydata4)
                {
                    BeingCreated = false,
                    Color = color,
                    LineWidth = lw,
                    LineStyle = lst,
                    SnapToPrice = GetTokenBool(11),
                    Transparency = GetTokenInt(12)
                };
        }

        public override List<Object> GetParameterValues(ChartDrawingObject cdo)
        {
            // An object that is not a CdoDiamond yields an empty list; otherwise the five values
            // come back in ParameterTypes order.
            var dia = cdo as CdoDiamond;
            var vals = new List<Object>();
            if (dia != null)
            {
                vals.Add(dia.Color);
                vals.Add(dia.LineStyle);
                vals.Add(dia.LineWidth);
                vals.Add(dia.SnapToPrice);
                vals.Add(dia.Transparency);
            }

            return vals;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, Object[] parameters)
        {
            var dia = cdo as CdoDiamond;
            if (dia != null)
            {
                // Values must be in ParameterTypes order and boxed as the exact types cast below,
                // for example an int and not a long for width, or the cast throws.
                if (parameters == null) return;

                dia.Color = (Color)parameters[0];
                dia.LineStyle = (LineStyleType)parameters[1];
                dia.LineWidth = (int)parameters[2];
                dia.SnapToPrice = (bool)parameters[3];
                dia.Transparency = (int)parameters[4];
            }
        }

    }
}
