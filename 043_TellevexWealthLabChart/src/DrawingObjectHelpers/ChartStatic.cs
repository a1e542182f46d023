/*
 * Two helpers describe chart drawing objects to the chart framework: one for a triangle and one
 * for a vertical line. Each keeps three parallel arrays of defaults, labels and parameter types,
 * and their index positions must stay aligned. CreateCDO reads the defaults by index,
 * GetParameterValues returns values in that order, and ApplyParameterValues casts incoming values
 * by the same index. CreateCDO turns a mouse click into a new object plotted on the pane.
 * ReconstituteCDO rebuilds an object from a tokenized string and returns null when a stored date
 * does not map to a bar on the chart.
 */
using System.Collections.Generic;

using Tellevex.Components;
using Tellevex.WealthLab.Chart.Extensions;

using WLChart = Tellevex.WealthLab.Chart;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class TriangleHelper : WLChart.Models.DrawingObjectHelper
    {
        /// <summary>
        /// Index 0 holds a Color, 1 a LineStyleType, 2 the line thickness as an int, 3 the snap
        /// flag and 4 the transparency as an int; the unboxing casts in CreateCDO and
        /// ApplyParameterValues depend on these runtime types.
        /// </summary>
        readonly object[] _paramDefaults = { ColorComboBox.LightBlue, WLChart.Enums.LineStyleType.Solid, 1, false, 50 };
        readonly string[] _paramLabels = { "Color", "Line Style", "Line Thickness", "Snap to Price", "Transparency" };
        readonly WLChart.Enums.ParameterType[] _paramTypes = {
                WLChart.Enums.ParameterType.Color,
                WLChart.Enums.ParameterType.LineStyle,
                WLChart.Enums.ParameterType.Int,
                WLChart.Enums.ParameterType.Bool,
                WLChart.Enums.ParameterType.Int };

        #region Public Class Override Methods
        public override System.Type DrawingObjectType { get { return typeof(WLChart.DrawingObjects.CdoTriangle); } }
        public override string FriendlyName { get { return "Triangle"; } }
        public override WLChart.Enums.ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override object[] ParamDefaults { get { return _paramDefaults; } }

        public override WLChart.Models.ChartDrawingObjectHandle CreateCDO(WLChart.UserControls.ChartPane pane, double mouseX, double mouseY)
        {
            // A click that does not map to a bar produces no object.
            int bar = Chart.ConvertXToBar(mouseX);
            if (bar < 0)
                return null;

            var bars = Chart.Bars;
            var firstDate = bars.Date[bar];

            // A NaN value means the y position could not be converted to a price value, so no
            // triangle is made.
            var firstValue = pane.ConvertYToValue(mouseY, false);
            if (double.IsNaN(firstValue))
                return null;

            // The apex sits five bars right of the click, and the last corner sits the same
            // distance further on; both are clamped to the final bar. For example, with 103 bars
            // and a click on bar 100, endBar becomes 102, and lastBar 102 + 2 = 104 is clamped to
            // 102, so the apex and last corner share a date.
            int endBar = bar + 5;
            if (endBar >= pane.Chart.Bars.Count)
                endBar = pane.Chart.Bars.Count - 1;

            var middleDate = bars.Date[endBar];
            // The apex is placed 20 pixels above the click, and the last corner reuses the first
            // value so the base of the triangle is level.
            var middleValue = pane.ConvertYToValue(mouseY - 20, false);

            int lastBar = endBar + (endBar - bar);
            if (lastBar >= pane.Chart.Bars.Count)
                lastBar = pane.Chart.Bars.Count - 1;

            var lastDate = bars.Date[lastBar];
            var lastValue = firstValue;

            var cdo = new WLChart.DrawingObjects.CdoTriangle(pane, firstDate, firstValue, middleDate, middleValue, lastDate, lastValue);

            // New objects always start from the defaults; changed values arrive later through
            // ApplyParameterValues.
            cdo.Color = (System.Windows.Media.Color)ParamDefaults[0];
            cdo.LineStyle = (WLChart.Enums.LineStyleType)ParamDefaults[1];
            cdo.LineWidth = (int)ParamDefaults[2];
            cdo.SnapToPrice = (bool)ParamDefaults[3];
            cdo.Transparency = (int)ParamDefaults[4];
            pane.Plot(cdo);

            return cdo.EndHandle;
        }

        public override WLChart.Models.ChartDrawingObject ReconstituteCDO(WLChart.UserControls.ChartPane pane, string s)
        {
            Detokenize(s, 1); // already have the type
            // Token order after the type is color, width and style, then date/value pairs at 3-4,
            // 5-6 and 7-8, then snap at 9 and transparency at 10. Width comes before style here,
            // unlike in the parameter arrays.
            var color = GetTokenColor(0);
            var lineWidth = GetTokenInt(1);
            var lineStyle = GetTokenLineStyle(2);

            var xAxis = pane.Chart.XAxis;
            var date1 = GetTokenDateTime(3);
            var date2 = GetTokenDateTime(5);
            var date3 = GetTokenDateTime(7);

            // If any corner's date cannot be mapped to a bar on this chart, the saved triangle is
            // dropped rather than drawn in part.
            if (xAxis.ConvertToBar(date1) < 0 || xAxis.ConvertToBar(date2) < 0 || xAxis.ConvertToBar(date3) < 0)
                return null;

            var value1 = GetTokenDouble(4);
            var value2 = GetTokenDouble(6);
            var value3 = GetTokenDouble(8);

            // BeingCreated is set false here, whereas CreateCDO leaves that flag as the
            // constructor set it.
            var cdo = new WLChart.DrawingObjects.CdoTriangle(pane, date1, value1, date2, value2, date3, value3)
            {
                BeingCreated = false,
                Color = color,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
                SnapToPrice = GetTokenBool(9),
                Transparency = GetTokenInt(10)
            };

            return cdo;
        }

        public override List<object> GetParameterValues(WLChart.Models.ChartDrawingObject cdo)
        {
            // The cast expects a CdoTriangle, and the list order matches _paramLabels so each
            // value lines up with its label and type.
            var triangle = cdo as WLChart.DrawingObjects.CdoTriangle;
            var result = new List<object>
            {
                triangle.Color,
                triangle.LineStyle,
                triangle.LineWidth,
                triangle.SnapToPrice,
                triangle.Transparency
            };

            return result;
        }

        public override void ApplyParameterValues(WLChart.Models.ChartDrawingObject cdo, object[] parameters)
        {
            var triangle = cdo as WLChart.DrawingObjects.CdoTriangle;
            // parameters must follow the same index order and runtime types as _paramDefaults,
            // otherwise the unboxing casts throw InvalidCastException.
            triangle.Color = (System.Windows.Media.Color)parameters[0];
            triangle.LineStyle = (WLChart.Enums.LineStyleType)parameters[1];
            triangle.LineWidth = (int)parameters[2];
            triangle.SnapToPrice = (bool)parameters[3];
            triangle.Transparency = (int)parameters[4];
        }
        #endregion
    }

    /// <summary>
    /// Describes a single-anchor vertical line with color, style and thickness parameters.
    /// </summary>
    public class VerticalLineHelper : WLChart.Models.DrawingObjectHelper
    {
        readonly object[] _paramDefaults = { ColorComboBox.Teal, WLChart.Enums.LineStyleType.Solid, 1 };
        readonly string[] _paramLabels = { "Color", "Line Style", "Line Thickness" };
        readonly WLChart.Enums.ParameterType[] _paramTypes = {
                WLChart.Enums.ParameterType.Color,
                WLChart.Enums.ParameterType.LineStyle,
                WLChart.Enums.ParameterType.Int
            };

        #region Public Class Override Properties
        public override System.Type DrawingObjectType { get { return typeof(WLChart.DrawingObjects.CDOVerticalLine); } }
        public override string FriendlyName { get { return "Vertical Line"; } }
        public override WLChart.Enums.ParameterType[] ParameterTypes { get { return _paramTypes; } }
        public override string[] ParameterLabels { get { return _paramLabels; } }
        public override object[] ParamDefaults { get { return _paramDefaults; } }
        #endregion

        #region Public Class Override Methods
        public override WLChart.Models.ChartDrawingObjectHandle CreateCDO(WLChart.UserControls.ChartPane pane, double mouseX, double mouseY)
        {
            int bar = Chart.ConvertXToBar(mouseX);
            if (bar < 0)
                return null;

            var point = pane.ConvertYToValue(mouseY, false);
            if (double.IsNaN(point))
                return null;

            // The line's date comes from the exact x position; the bar found above only serves to
            // reject clicks that fall off the bars.
            var xPoint = Chart.XAxis.ConvertToDateTime(mouseX);
            var vertLine = new WLChart.DrawingObjects.CDOVerticalLine(pane, xPoint, point);

            vertLine.Color = (System.Windows.Media.Color)ParamDefaults[0];
            vertLine.LineStyle = (WLChart.Enums.LineStyleType)ParamDefaults[1];
            vertLine.LineWidth = (int)ParamDefaults[2];
            pane.Plot(vertLine);

            // The base handle is returned because a vertical line has only one anchor.
            return vertLine.BaseHandle;
        }

        public override WLChart.Models.ChartDrawingObject ReconstituteCDO(WLChart.UserControls.ChartPane pane, string s)
        {
            Detokenize(s, 1); // already have the type
            var color = GetTokenColor(0);
            var lineWidth = GetTokenInt(1);
            var lineStyle = GetTokenLineStyle(2);

            var xAxis = pane.Chart.XAxis;
            // Only tokens 0-4 are read: color, width and style, then the anchor date and value.
            var date = GetTokenDateTime(3);

            if (xAxis.ConvertToBar(date) < 0)
                return null;

            var value = GetTokenDouble(4);
            var vertLine = new WLChart.DrawingObjects.CDOVerticalLine(pane, date, value)
            {
                Color = color,
                LineWidth = lineWidth,
                LineStyle = lineStyle
            };

            return vertLine;
        }

        public override List<object> GetParameterValues(WLChart.Models.ChartDrawingObject cdo)
        {
            // Values follow the Color, LineStyle, LineWidth order of _paramLabels, which differs
            // from the token order used by ReconstituteCDO.
            var vertLine = cdo as WLChart.DrawingObjects.CDOVerticalLine;
            var result = new List<object>
            {
                vertLine.Color,
                vertLine.LineStyle,
                vertLine.LineWidth
            };

            return result;
        }

        public override void ApplyParameterValues(WLChart.Models.ChartDrawingObject cdo, object[] parameters)
        {
            var vertLine = cdo as WLChart.DrawingObjects.CDOVerticalLine;
            vertLine.Color = (System.Windows.Media.Color)parameters[0];
            vertLine.LineStyle = (WLChart.Enums.LineStyleType)parameters[1];
            vertLine.LineWidth = (int)parameters[2];
        }
        #endregion

    }
}
