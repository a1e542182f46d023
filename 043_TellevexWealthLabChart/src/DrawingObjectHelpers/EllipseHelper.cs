/*
 * Creates, restores and edits the two-corner ellipse drawing for a chart pane. CreateCDO starts an
 * ellipse with both corners on the pressed point and returns its end handle. ReconstituteCDO
 * rebuilds one from a saved token string through the base Detokenize and GetToken readers. The
 * parameter methods copy five settings in the order color, line style, width, snap, transparency.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class EllipseHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType { get { return typeof(CdoEllipse); } }

        public override string FriendlyName { get { return "Ellipse"; } }
        public override ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override Object[] ParamDefaults { get { return _paramDefaults; } }

        /// <summary>
        /// CreateCDO reads these by position, so they must stay index-aligned with _paramLabels and
        /// _paramTypes.
        /// </summary>
        private readonly Object[] _paramDefaults =
        {
            ColorComboBox.Green,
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
            if (barIdx < 0) return null;

            var ydata = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(ydata)) return null;

            // Only the bar index is checked; the corner date comes from the axis position of
            // mouseX itself, not from that bar's date.
            var ddata = Chart.XAxis.ConvertToDateTime(mouseX);

            // Both corners start on the pressed point, so the ellipse has zero size until its
            // returned end handle moves.
            var cdo = new CdoEllipse(pane, ddata, ydata, ddata, ydata)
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

            // Saved layout read: 0 is color, 1 width and 2 line style; 3-4 and 5-6 hold the two
            // corners as date ticks and value; 9 is snap and 10 transparency. Tokens 7 and 8 are
            // not read. Dates are checked first, so an ellipse outside this chart's bars returns
            // null.
            var ddata1 = GetTokenDateTime(3);
            var ddata2 = GetTokenDateTime(5);
            if (pane.Chart.XAxis.ConvertToBar(ddata1) < 0 ||
                pane.Chart.XAxis.ConvertToBar(ddata2) < 0) return null;

            var color = GetTokenColor(0);
            var lw = GetTokenInt(1);
            var lst = GetTokenLineStyle(2);

            var ydata1 = GetTokenDouble(4);
            var ydata2 = GetTokenDouble(6);

            return new CdoEllipse(pane, ddata1, ydata1, ddata2, ydata2)
                {
                    Color = color,
                    LineWidth = lw,
                    LineStyle = lst,
                    SnapToPrice = GetTokenBool(9),
                    Transparency = GetTokenInt(10)
                };
        }

       public override List<Object> GetParameterValues(ChartDrawingObject cdo)
       {
           // No type check is made here, so cdo must be a CdoEllipse; the values come back in
           // ParameterTypes order.
           var dia = cdo as CdoEllipse;

           return new List<Object> { dia.Color, dia.LineStyle, dia.LineWidth, dia.SnapToPrice, dia.Transparency };
      }

        public override void ApplyParameterValues(ChartDrawingObject cdo, Object[] parameters)
        {
            var dia = cdo as CdoEllipse;
            // Parameters take the same order and exact boxed types that GetParameterValues
            // returns; an object of another type is left unchanged.
            if (dia != null)
            {
                dia.Color = (Color)parameters[0];
                dia.LineStyle = (LineStyleType)parameters[1];
                dia.LineWidth = (int)parameters[2];
                dia.SnapToPrice = (bool)parameters[3];
                dia.Transparency = (int)parameters[4];
            }
        }

    }
}
