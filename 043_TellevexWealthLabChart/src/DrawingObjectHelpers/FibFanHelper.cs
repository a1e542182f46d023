/*
 * Creates, restores and edits the Fibonacci fan drawing, built from two anchor points on a chart
 * pane. CreateCDO drops both anchors on the pressed point and hands back the end handle.
 * ReconstituteCDO rebuilds a fan from a saved token string via the base Detokenize and GetToken
 * readers. The parameter methods move four settings, color, line style, width and snap, in that
 * order; there is no transparency.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class FibFanHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType { get { return typeof(CdoFibFan); } }

        public override string FriendlyName { get { return "Fibonacci Fan Lines"; } }
        public override ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override Object[] ParamDefaults { get { return _paramDefaults; } }

        /// <summary>
        /// These defaults are read by position in CreateCDO and align with _paramLabels and
        /// _paramTypes. Their count, 4, is what Detokenize compares a token count against to spot
        /// old data.
        /// </summary>
        private readonly Object[] _paramDefaults =
        {
            ColorComboBox.Pink,
            LineStyleType.Solid,
            1,
            false
        };

        private readonly String[] _paramLabels = new String[] { "Color", "Line Style", "Line Thickness", "Snap to Price" };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
        { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool};

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // A negative bar index or a NaN value means nothing is created, and null is returned.
            var barIdx = Chart.ConvertXToBar(mouseX);
            if (barIdx < 0) return null;

            var ydata = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(ydata)) return null;

            // Given the mouseX, create the user's time:

            var ddata = Chart.XAxis.ConvertToDateTime(mouseX);
            // The fan starts collapsed onto one point: both anchors hold the pressed date and
            // value until the end handle is dragged.
            var cdo = new CdoFibFan(pane, ddata, ydata, ddata, ydata) 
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

            // Tokens read: 0 is color, 1 width and 2 line style; 3-4 and 5-6 are the anchors as
            // date ticks and value; 9 is snap. Tokens 7 and 8 are skipped. An anchor date with no
            // matching bar makes the method return null before anything else is parsed.
            var ddata1 = GetTokenDateTime(3);
            var ddata2 = GetTokenDateTime(5);
            if (pane.Chart.XAxis.ConvertToBar(ddata1) < 0 ||
                pane.Chart.XAxis.ConvertToBar(ddata2) < 0) return null;

            var color = GetTokenColor(0);
            var lw = GetTokenInt(1);
            var lst = GetTokenLineStyle(2);

            var ydata1 = GetTokenDouble(4);
            var ydata2 = GetTokenDouble(6);

            var cdof = new CdoFibFan(pane, ddata1, ydata1, ddata2, ydata2)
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
            // Non-fan objects give an empty list; a CdoFibFan gives four values in ParameterTypes
            // order.
            var cdof = cdo as CdoFibFan;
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
            var cdof = cdo as CdoFibFan;
            // Entries must arrive in that same order as the exact boxed types cast below; an
            // object that is not a CdoFibFan is left untouched.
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
