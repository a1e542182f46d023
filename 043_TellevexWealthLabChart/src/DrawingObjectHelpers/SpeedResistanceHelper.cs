/*
 * Supplies the speed resistance drawing tool. Parallel arrays describe four settings (color, line
 * style, thickness, snap to price) with their defaults. CreateCDO plots a new object from a click
 * using those defaults, and ReconstituteCDO rebuilds a saved one from tokens. GetParameterValues
 * and ApplyParameterValues move the four settings in and out of the object in array order, so
 * index i means the same setting throughout.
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

    public class SpeedResistanceHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOSpeedResistance); }
        }

        public override string FriendlyName
        {
            get { return "Speed Resistance"; }
        }
		
        /// <summary>
        /// Red, solid, width 1, no snapping, in the same index order as _paramLabels and
        /// _paramTypes.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] 
            { ColorComboBox.Red, LineStyleType.Solid, 1, false };

		public override ParameterType[] ParameterTypes 
        { 
            get { return _paramTypes; }
        }

        private readonly string[] _paramLabels = new string[] { "Color", "Line Style", "Line Thickness", "Snap to Price" };

		public override string[] ParameterLabels 
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        private readonly ParameterType[] _paramTypes = new ParameterType[] 
            { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool };

        /// <summary>
        /// Returns null if the click maps to no bar or its y converts to NaN. Both anchor points
        /// start at the click date and value, so the object has zero extent when first plotted, and
        /// its end handle is returned.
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

            var cdo = new CDOSpeedResistance(pane, mouseDownDate, mouseDownYValue, mouseDownDate, mouseDownYValue)
                                                       {
                                                           Color = (Color)ParamDefaults[0],
                                                           LineStyle = (LineStyleType)ParamDefaults[1],
                                                           LineWidth = Convert.ToInt32(ParamDefaults[2]),
                                                           SnapToPrice = (bool)ParamDefaults[3]
                                                       };

            // Plot the CDO
            pane.Plot(cdo);

            return cdo.EndHandle;
        }


        /// <summary>
        /// Token layout: 0 color, 1 width, 2 style, 3 and 4 first date and value, 5 and 6 second
        /// date and value, 9 snap flag. Tokens 7 and 8 are not read.
        /// </summary>
        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            Detokenize(s, 1);

            System.Windows.Media.Color col = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);
            // Param 3 used to be line extend type (no longer supported)
            IXAxis xAxis = pane.Chart.XAxis;
            DateTime d1 = GetTokenDateTime(3);
            DateTime d2 = GetTokenDateTime(5);
            // Either date lacking a bar on the current axis (ConvertToBar below zero) leaves the
            // object unrestored, and null is returned.
            if (xAxis.ConvertToBar(d1) < 0 || xAxis.ConvertToBar(d2) < 0)
                return null;

            double y1 = GetTokenDouble(4);
            double y2 = GetTokenDouble(6);

            var rect = new CDOSpeedResistance(pane, d1, y1, d2, y2)
                           {
                               Color = col, 
                               LineWidth = lineWidth,
                               LineStyle = lineStyle,
                               SnapToPrice = GetTokenBool(9)
                           };

            // will use defaults if parms missing              
            return rect;
        }

        /// <summary>
        /// Returns an empty list for objects that are not CDOSpeedResistance.
        /// </summary>
        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var htf = cdo as CDOSpeedResistance;
            var plist = new List<object>();
            if (htf != null)
            {
                plist.Add(htf.Color);
                plist.Add(htf.LineStyle);
                plist.Add(htf.LineWidth);
                plist.Add(htf.SnapToPrice);
            }
            return plist;
        }

       
        /// <summary>
        /// Width goes through Convert.ToInt32, so any numeric boxed type converts. Color, style and
        /// snap are unboxed with exact casts and must arrive as those types. Objects of other types
        /// are left unchanged.
        /// </summary>
        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var htf = cdo as CDOSpeedResistance;
            if (htf != null)
            {
                htf.Color = (Color)parameters[0];
                htf.LineStyle = (LineStyleType)parameters[1];
                htf.LineWidth = Convert.ToInt32(parameters[2]);
                htf.SnapToPrice = (bool)parameters[3];
            }
        }
    }
}
