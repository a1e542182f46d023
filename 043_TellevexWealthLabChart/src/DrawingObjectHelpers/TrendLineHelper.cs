/*
 * Supplies the trend line tool. Three parallel arrays describe six settings: color, style,
 * thickness, extend left, extend right and snap to price. CreateCDO plots a new two-point line at
 * a click with the defaults, and ReconstituteCDO rebuilds one from a saved token string that uses
 * every token from 0 to 9. GetParameterValues and ApplyParameterValues move the six settings in
 * label order, which the settings dialog relies on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class TrendLineHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOTrendLine); }
        }

        public override string FriendlyName
        {
            get { return "Trend Line"; }
        }
		
        /// <summary>
        /// Blue, solid, width 1, then three false flags, in the same index order as _paramLabels
        /// and _paramTypes.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] 
            { ColorComboBox.Blue, LineStyleType.Solid, 1, false, false, false  };
		
		public override ParameterType[] ParameterTypes 
        { 
            get { return _paramTypes; }
        }

        private readonly string[] _paramLabels = new string[] { "Color", "Line Style", "Line Thickness", "Extend Left", "Extend Right", "Snap to Price" };

		public override string[] ParameterLabels 
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        private readonly ParameterType[] _paramTypes = new ParameterType[] 
            { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool, ParameterType.Bool, ParameterType.Bool };

        /// <summary>
        /// Returns null when the click maps to no bar or its y converts to NaN, so no line is
        /// plotted.
        /// </summary>
        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // Mouse click down
            int mouseDownBarIndex = Chart.ConvertXToBar(mouseX);
            if (mouseDownBarIndex < 0)
                return null;

            double mouseDownYValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(mouseDownYValue))
                return null;

            DateTime mouseDownDate = Chart.XAxis.ConvertToDateTime(mouseX);

            // Start and end both sit at the click point, so the line has zero length when plotted,
            // and the end handle is returned.
            var cdo = new CDOTrendLine(pane, mouseDownDate, mouseDownYValue, mouseDownDate, mouseDownYValue);
            cdo.Color = (Color)ParamDefaults[0];
            cdo.LineStyle = (LineStyleType)ParamDefaults[1];
            cdo.LineWidth = (int)ParamDefaults[2];
            cdo.ExtendRight = (bool)ParamDefaults[3];
            cdo.ExtendLeft = (bool)ParamDefaults[4];
            cdo.SnapToPrice = (bool)ParamDefaults[5];

            // Plot the CDO
            pane.Plot(cdo);

            return cdo.EndHandle;
        }

        /// <summary>
        /// Token layout: 0 color, 1 width, 2 style, 3 and 4 first date and value, 5 and 6 second
        /// date and value, 7 extend-right flag, 8 extend-left flag, 9 snap flag.
        /// </summary>
        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            Detokenize(s, 1);

            System.Windows.Media.Color col = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);
            IXAxis xAxis = pane.Chart.XAxis;
            DateTime d1 = GetTokenDateTime(3);
            DateTime d2 = GetTokenDateTime(5);
            // If either date has no bar on the current axis, the line is not restored and null is
            // returned.
            if (xAxis.ConvertToBar(d1) < 0 || xAxis.ConvertToBar(d2) < 0)
                return null;

            double y1 = GetTokenDouble(4);
            double y2 = GetTokenDouble(6);
            return new CDOTrendLine(pane, d1, y1, d2, y2)
                       {
                           Color = col, 
                           LineWidth = lineWidth,
                           LineStyle = lineStyle,
                           ExtendRight = GetTokenBool(7),
                           ExtendLeft = GetTokenBool(8),
                           SnapToPrice = GetTokenBool(9)
                       };
        }

        /// <summary>
        /// No type check is made, so cdo must be a CDOTrendLine; otherwise htf is null and the
        /// first property read throws NullReferenceException.
        /// </summary>
        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var htf = cdo as CDOTrendLine;
            var plist = new List<object>();
            plist.Add(htf.Color);
            plist.Add(htf.LineStyle);
            plist.Add(htf.LineWidth);
            plist.Add(htf.ExtendLeft);
            plist.Add(htf.ExtendRight);
            plist.Add(htf.SnapToPrice);
            return plist;
        }

       
        /// <summary>
        /// Same precondition as GetParameterValues. Values must come in label order with exact
        /// boxed types, since each cast unboxes.
        /// </summary>
        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
             var htf = cdo as CDOTrendLine;
             htf.Color = (Color)parameters[0];
             htf.LineStyle = (LineStyleType)parameters[1];
             htf.LineWidth = (int)parameters[2];
             htf.ExtendLeft = (bool)parameters[3];
             htf.ExtendRight = (bool)parameters[4];
             htf.SnapToPrice = (bool)parameters[5];
        }
    }
}
