/*
 * Supports the linear regression drawing, which is defined by two date-and-price anchors. A click
 * creates one with both anchors at the same point, a saved token string restores one, and the
 * editor exchanges five values by index. Index 3 is Extend Left and index 4 is Extend Right in the
 * defaults, labels, types, GetParameterValues and ApplyParameterValues alike; the saved token
 * order puts the right flag first.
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
    public class LinearRegressionHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOLinearRegression); }
        }

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // Null is returned, and nothing is plotted, when the click maps to a negative bar or
            // its y value is NaN.
            int bar = Chart.ConvertXToBar(mouseX);

            if (bar < 0)
                return null;

            double yValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(yValue))
                return null;

            DateTime dt = Chart.XAxis.ConvertToDateTime(mouseX);
            // Both anchors start at the clicked point. Slot 2 is read with Convert.ToInt32, which
            // accepts any boxed numeric type, whereas ApplyParameterValues uses an (int) cast that
            // accepts only a boxed int.
            CDOLinearRegression cdo = new CDOLinearRegression(pane, dt, yValue, dt, yValue)
            {
                Color = (Color)ParamDefaults[0],
                LineStyle = (LineStyleType)ParamDefaults[1],
                LineWidth = Convert.ToInt32(ParamDefaults[2]),
                ExtendLeft = (bool)ParamDefaults[3],
                ExtendRight = (bool)ParamDefaults[4],
            };

            pane.Plot(cdo);
            // Returns the handle of the second anchor, the one passed last to the constructor.
            return cdo.EndHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            // ObjectTyp, 
            //DrawingValues<Color, Thickness, Style>, 
            //beginDT, beginPrice,  endDT, endPrice
            Detokenize(s, 1);

            Color c = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);

            var xAxis = pane.Chart.XAxis;

            DateTime dt1 = GetTokenDateTime(3);
            DateTime dt2 = GetTokenDateTime(5);
            // If either date is missing from the current x axis, the whole line is discarded.
            if (xAxis.ConvertToBar(dt1) < 0 || xAxis.ConvertToBar(dt2) < 0)
                return null;

            double yValue1 = GetTokenDouble(4);
            double yValue2 = GetTokenDouble(6);

            // Token 7 sets ExtendRight and token 8 sets ExtendLeft, the reverse of the
            // parameter-array order.
            var cdo = new CDOLinearRegression(pane, dt1, yValue1, dt2, yValue2)
            {
                Color = c,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
                ExtendRight = GetTokenBool(7),
                ExtendLeft = GetTokenBool(8),
            };

            return cdo;
        }

        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var lrCdo = cdo as CDOLinearRegression;
            // The order must follow the indexes cast in ApplyParameterValues, with Extend Left
            // before Extend Right.
            return new List<object>
            {
                lrCdo.Color,
                lrCdo.LineStyle,
                lrCdo.LineWidth,
                lrCdo.ExtendLeft,
                lrCdo.ExtendRight,
            };
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var lrCdo = cdo as CDOLinearRegression;
            // Slots 0 to 4 must hold a Color, a LineStyleType, an int and two bools, in that
            // order.
            lrCdo.Color = (Color)parameters[0];
            lrCdo.LineStyle = (LineStyleType)parameters[1];
            lrCdo.LineWidth = (int)parameters[2];
            lrCdo.ExtendLeft = (bool)parameters[3];
            lrCdo.ExtendRight = (bool)parameters[4];
        }

        public override string FriendlyName
        {
            get { return "Linear Regression Line"; }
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

        /// <summary>
        /// Red, solid, one unit wide, with neither extension on by default.
        /// </summary>
        private readonly object[] _paramDefaults = 
        {
            ColorComboBox.Red,
            LineStyleType.Solid,
            1,
            false,
            false,
        };

        private readonly string[] _paramLabels =
        {
            "Color",
            "Line Style",
            "Line Thickness",
            "Extend Left",
            "Extend Right"
        };

        private readonly ParameterType[] _paramTypes =
        {
            ParameterType.Color,
            ParameterType.LineStyle,
            ParameterType.Int,
            ParameterType.Bool,
            ParameterType.Bool
        };
    }
}
