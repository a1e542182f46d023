/*
 * Lets the chart create, restore and edit a Fibonacci time zones drawing, which is anchored at a
 * single date and price. A click yields a drawing styled from the three defaults, and a saved
 * token string yields one rebuilt from tokens 0 to 4. The editor exchanges color, line style and
 * width by indexes 0 to 2, matching the parallel default, label and type arrays.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class FibTimeZoneHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CdoFibTimeZone); }
        }

        public override string FriendlyName
        {
            get { return "Fibonacci Time Zones"; }
        }

        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // A click off the bar range, or on a y position that converts to NaN, produces no
            // drawing.
            int bar = Chart.ConvertXToBar(mouseX);

            if (bar < 0)
                return null;

            double yValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(yValue))
                return null;

            DateTime dt = Chart.XAxis.ConvertToDateTime(mouseX);
            var cdo = new CdoFibTimeZone(pane, dt, yValue)
            {
                Color = (Color)ParamDefaults[0],
                LineStyle = (LineStyleType)ParamDefaults[1],
                LineWidth = (int)ParamDefaults[2],
            };

            pane.Plot(cdo);
            // Only one anchor exists, so the base handle is what the caller gets back.
            return cdo.BaseHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            // Tokens read: 0 color, 1 line width, 2 line style, 3 date, 4 price.
            Detokenize(s, 1);

            //input the datetime for the beginning of the range
            DateTime dt = GetTokenDateTime(3);
            // A saved date that no longer maps onto the x axis discards the drawing with null.
            if (pane.Chart.XAxis.ConvertToBar(dt) < 0)
                return null;

            Color c = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);

            double yValue = GetTokenDouble(4);

            var cdo = new CdoFibTimeZone(pane, dt, yValue)
            {
                Color = c,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
            };

            return cdo;
        }

        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var tzCdo = cdo as CdoFibTimeZone;
            // The list order must match the indexes ApplyParameterValues casts: color, then line
            // style, then width.
            var paramValues = new List<object> {tzCdo.Color, tzCdo.LineStyle, tzCdo.LineWidth};
            return paramValues;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            // A drawing of another type is ignored. For a matching one, each slot must hold the
            // exact boxed type its cast expects, so the width must be an int, not a double.
            var tzCdo = cdo as CdoFibTimeZone;
            if (tzCdo != null)
            {
                tzCdo.Color = (Color)parameters[0];
                tzCdo.LineStyle = (LineStyleType)parameters[1];
                tzCdo.LineWidth = (int)parameters[2];
            }
        }

        private readonly object[] _paramDefaults =
        {
            ColorComboBox.Grey,
            LineStyleType.Solid,
            1
        };

        private readonly string[] _paramLabels =
        {
            "Color",
            "Line Style",
            "Line Thickness"
        };

        private readonly ParameterType[] _paramTypes =
        {
            ParameterType.Color,
            ParameterType.LineStyle,
            ParameterType.Int
        };
    }
}
