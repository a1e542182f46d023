/*
 * Creates, restores and edits the Fibonacci arc drawing, built from two anchor points on a chart
 * pane. CreateCDO places both anchors on the pressed point and returns the end handle.
 * ReconstituteCDO rebuilds an arc from a saved token string through the base Detokenize and
 * GetToken readers. The parameter methods move four settings in the order color, line style,
 * width, snap; there is no transparency setting.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.DrawingObjects;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class FibArcHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType { get { return typeof(CdoFibArc); } }

        public override string FriendlyName { get { return "Fibonacci Arcs"; } }
        public override ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override Object[] ParamDefaults { get { return _paramDefaults; } }

        /// <summary>
        /// These four defaults are index-aligned with _paramLabels and _paramTypes. Their count, 4,
        /// is also the bound below which Detokenize treats a token string as old data.
        /// </summary>
        private readonly Object[] _paramDefaults =
        {
            ColorComboBox.Green,
            LineStyleType.Solid,
            1,
            false
        };

        private readonly String[] _paramLabels = new String[] { "Color", "Line Style", "Line Thickness", "Snap to Price" };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
        { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool};

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // A negative bar index or a NaN value creates nothing and returns null.
            var barIdx = Chart.ConvertXToBar(mouseX);
            if (barIdx < 0) return null;

            var ydata = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(ydata)) return null;

            // Given the mouseX, create the user's time:

            var ddata = Chart.XAxis.ConvertToDateTime(mouseX);
            // The arc starts at zero size: both anchors share the pressed date and value until the
            // returned end handle is moved.
            var cdo = new CdoFibArc(pane, ddata, ydata, ddata, ydata) 
            { 
                Color = (Color)ParamDefaults[0], 
                LineStyle = (LineStyleType)ParamDefaults[1], 
                LineWidth = (int)ParamDefaults[2],
                SnapToPrice = (bool)ParamDefaults[3]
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

            // Saved layout read: 0 is color, 1 width and 2 line style; 3-4 and 5-6 hold the
            // anchors as date ticks and value; 9 is snap. Tokens 7 and 8 are not read. If either
            // anchor date maps to no bar, null is returned before any other token is parsed.
            var ddata1 = GetTokenDateTime(3);
            var ddata2 = GetTokenDateTime(5);
            if (pane.Chart.XAxis.ConvertToBar(ddata1) < 0 ||
                pane.Chart.XAxis.ConvertToBar(ddata2) < 0) return null;

            var color = GetTokenColor(0);
            var lw = GetTokenInt(1);
            var lst = GetTokenLineStyle(2);

            var ydata1 = GetTokenDouble(4);
            var ydata2 = GetTokenDouble(6);

            var cdof = new CdoFibArc(pane, ddata1, ydata1, ddata2, ydata2)
            {
                Color = color,
                LineWidth = lw,
                LineStyle = lst,
                SnapToPrice = GetTokenBool(9)
            };

            return cdof;
        }

        public override List<Object> GetParameterValues(ChartDrawingObject cdo)
        {
            // Returns an empty list for an object that is not a CdoFibArc, and otherwise four
            // values in ParameterTypes order.
            var cdof = cdo as CdoFibArc;
            var vals = new List<Object>();
            if (cdof != null)
            {
                vals.Add(cdof.Color);
                vals.Add(cdof.LineStyle);
                vals.Add(cdof.LineWidth);
                vals.Add(cdof.SnapToPrice);
            }

            return vals;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, Object[] parameters)
        {
            var cdof = cdo as CdoFibArc;
            // Parameters must hold four entries in that order, boxed as the exact types cast
            // below; objects of other types are ignored.
            if (cdof != null)
            {
                cdof.Color = (Color)parameters[0];
                cdof.LineStyle = (LineStyleType)parameters[1];
                cdof.LineWidth = (int)parameters[2];
                cdof.SnapToPrice = (bool)parameters[3];
            }
        }

    }
}
