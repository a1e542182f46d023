/*
 * Supplies the rectangle drawing tool. Three parallel arrays give the settings dialog the label,
 * editor kind and default value of five settings. CreateCDO builds and plots a new rectangle at a
 * mouse click using those defaults, and ReconstituteCDO rebuilds one from a saved token string.
 * GetParameterValues and ApplyParameterValues move the same five settings between a rectangle and
 * a plain object list in the array order, so index i names the same setting in all of them.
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

    public class RectangleHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDORectangle); }
        }

        public override string FriendlyName
        {
            get { return "Rectangle"; }
        }
		
        /// <summary>
        /// Index-aligned with _paramLabels and _paramTypes: Tan, Solid, width 1, no snapping,
        /// transparency 50. CreateCDO unboxes these with exact casts, so each entry must stay the
        /// boxed type its setter expects; a boxed long for the width would throw
        /// InvalidCastException.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] 
            { ColorComboBox.Tan, LineStyleType.Solid, 1, false, 50 };
		
		public override ParameterType[] ParameterTypes 
        { 
            get { return _paramTypes; }
        }

        private readonly string[] _paramLabels = new string[] { "Color", "Line Style", "Line Thickness", "Snap to Price", "Transparency" };
		public override string[] ParameterLabels 
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        private readonly ParameterType[] _paramTypes = new ParameterType[] 
            { ParameterType.Color, ParameterType.LineStyle, ParameterType.Int, ParameterType.Bool, ParameterType.Int };

        /// <summary>
        /// Returns null and creates nothing when the click maps to no bar (index below zero) or its
        /// y position converts to NaN.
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

            // Both corners start at the click date and value, so the rectangle has zero size when
            // first plotted, and the end handle is what the caller receives.
            var cdo = new CDORectangle(pane, mouseDownDate, mouseDownYValue, mouseDownDate, mouseDownYValue)
                          {
                              Color = (Color)ParamDefaults[0],
                              LineStyle = (LineStyleType)ParamDefaults[1],
                              LineWidth = (int)ParamDefaults[2],
                              SnapToPrice = (bool)ParamDefaults[3],
                              Transparency = (int)ParamDefaults[4]
                          };

            // Plot the CDO
            pane.Plot(cdo);


            return cdo.EndHandle;
        }


        /// <summary>
        /// Token layout read here: 0 color, 1 line width, 2 line style, 3 and 4 first date and
        /// value, 5 and 6 second date and value, 9 snap flag, 10 transparency. Tokens 7 and 8 are
        /// not read.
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
            // If either saved date has no bar on the current axis, so that ConvertToBar gives
            // below zero, the rectangle is not rebuilt and null is returned.
            if (xAxis.ConvertToBar(d1) < 0 || xAxis.ConvertToBar(d2) < 0)
                return null;

            double y1 = GetTokenDouble(4);
            double y2 = GetTokenDouble(6);

            var rect = new CDORectangle(pane, d1, y1, d2, y2)
                           {
                               Color = col, 
                               LineWidth = lineWidth,
                               LineStyle = lineStyle,
                               SnapToPrice = GetTokenBool(9),
                               Transparency = GetTokenInt(10)
                           };
            // will use defaults if parms missing              
            return rect;
        }


        /// <summary>
        /// An object that is not a CDORectangle yields an empty list rather than null.
        /// </summary>
        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var htf = cdo as CDORectangle;
            var plist = new List<object>();
            if (htf != null)
            {
                plist.Add(htf.Color);
                plist.Add(htf.LineStyle);
                plist.Add(htf.LineWidth);
                plist.Add(htf.SnapToPrice);
                plist.Add(htf.Transparency);
            }
            return plist;
        }

       
        /// <summary>
        /// Expects the five values in ParamDefaults order. Each cast unboxes, so an entry of
        /// another boxed type throws. Objects of other types are left unchanged.
        /// </summary>
        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var htf = cdo as CDORectangle;
            if (htf != null)
            {
                htf.Color = (Color)parameters[0];
                htf.LineStyle = (LineStyleType)parameters[1];
                htf.LineWidth = (int)parameters[2];
                htf.SnapToPrice = (bool)parameters[3];
                htf.Transparency = (int)parameters[4];
            }
        }
    }
}
