/*
 * Supports a horizontal line drawing anchored at one date and price. It creates one from a click,
 * restores one from a saved token string, and swaps color, line style and width with the parameter
 * editor through three parallel default, label and type arrays.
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
    public class HorizontalLineHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof (CDOHorizontalLine); }
        }

        public override string FriendlyName
        {
            get { return "Horizontal Line"; }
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
            // Unlike the other click handlers, no bar check is made; only a y position that
            // converts to NaN stops creation, and the date is still taken from mouseX.
            double yValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(yValue))
                return null;

            DateTime dt = Chart.XAxis.ConvertToDateTime(mouseX);
            var cdo = new CDOHorizontalLine(pane, dt, yValue)
            {
                Color = (Color) ParamDefaults[0],
                LineStyle = (LineStyleType) ParamDefaults[1],
                LineWidth = (int) ParamDefaults[2],
            };

            pane.Plot(cdo);
            return cdo.BaseHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            // Tokens read: 0 color, 1 line width, 2 line style, 3 date, 4 price.
            Detokenize(s, 1);
            Color c = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);

            DateTime dt = GetTokenDateTime(3);
            // The style tokens are read first, but a date that no longer maps onto the x axis
            // still yields null and no drawing.
            if (pane.Chart.XAxis.ConvertToBar(dt) < 0)
                return null;

            double yValue = GetTokenDouble(4);

            var cdo = new CDOHorizontalLine(pane, dt, yValue)
            {
                Color = c,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
            };

            return cdo;
        }

        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var hlCdo = cdo as CDOHorizontalLine;
            // A non-matching object yields null rather than an empty list; otherwise the three
            // values follow the index order used by ApplyParameterValues.
            if (hlCdo != null)
            {
                var paramValues = new List<object> {hlCdo.Color, hlCdo.LineStyle, hlCdo.LineWidth,};
                return paramValues;
            }
            return null;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var hlCdo = cdo as CDOHorizontalLine;
            if (hlCdo != null)
            {
                // The casts require an exact boxed Color, LineStyleType and int; other drawing
                // types are left untouched.
                hlCdo.Color = (Color) parameters[0];
                hlCdo.LineStyle = (LineStyleType) parameters[1];
                hlCdo.LineWidth = (int) parameters[2];
            }
        }

        /// <summary>
        /// A green, solid line one unit wide, using the same indexes as the labels and types below.
        /// </summary>
        private readonly object[] _paramDefaults =
        {
            ColorComboBox.Green,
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
