/*
 * Supplies the regression channel tool. Its settings are color, line thickness and left and right
 * extension flags, described by three index-aligned arrays. CreateCDO plots a new channel at the
 * click with the defaults, and ReconstituteCDO rebuilds a saved one from its tokens.
 * GetParameterValues and ApplyParameterValues exchange the four settings in that same array order,
 * which is what lets the settings dialog map its fields back onto the channel.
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
    public class RegressionChannelHelper : DrawingObjectHelper 
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDORegressionChannel); }
        }

        public override string FriendlyName
        {
            get { return "Regression Channel"; }
        }
		
        /// <summary>
        /// Red, width 1, and no extension on either side, in the same order as _paramLabels and
        /// _paramTypes.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Red, 1, false, false };
		
		public override ParameterType[] ParameterTypes 
        { 
            get { return _paramTypes; }
        }
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Extend Line Left", "Extend Line Right" };
		public override string[] ParameterLabels 
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }


        private readonly ParameterType[] _paramTypes = new ParameterType[] 
            { ParameterType.Color, ParameterType.Int, ParameterType.Bool, ParameterType.Bool };

        /// <summary>
        /// Returns null when the click has no bar (index below zero) or the y position converts to
        /// NaN. Otherwise both anchors start at the click point, so the new channel spans no bars
        /// when first plotted, and its end handle is returned.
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

            var cdo = new CDORegressionChannel(pane, mouseDownDate, mouseDownYValue, mouseDownDate, mouseDownYValue)
                                                      {
                                                          Color = (Color)ParamDefaults[0],
                                                          LineWidth = Convert.ToInt32(ParamDefaults[1]),
                                                          ExtendLeft = (bool)ParamDefaults[2],
                                                          ExtendRight = (bool)ParamDefaults[3]
                                                      };

            // Plot the CDO
            pane.Plot(cdo);

            return cdo.EndHandle;
        }


        /// <summary>
        /// Reads token 0 as color, 1 as width, 3 and 4 as the first date and value, 5 and 6 as the
        /// second, 7 as the right-extension flag and 8 as the left one. Token 2 is not read.
        /// TrendLineHelper uses the same 7-right, 8-left layout.
        /// </summary>
        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            Detokenize(s, 1);

            System.Windows.Media.Color col = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            IXAxis xAxis = pane.Chart.XAxis;
            DateTime d1 = GetTokenDateTime(3);
            DateTime d2 = GetTokenDateTime(5);
            // A saved date with no bar on the current axis (ConvertToBar below zero) means the
            // channel is not restored, and null is returned.
            if (xAxis.ConvertToBar(d1) < 0 || xAxis.ConvertToBar(d2) < 0)
                return null;

            double y1 = GetTokenDouble(4);
            double y2 = GetTokenDouble(6);

            var rect = new CDORegressionChannel(pane, d1, y1, d2, y2)
                           {
                               Color = col, 
                               LineWidth = lineWidth,
                               ExtendLeft = GetTokenBool(8),
                               ExtendRight = GetTokenBool(7)
                           };

            // will use defaults if parms missing              
            return rect;
        }

        /// <summary>
        /// Order is color, width, extend left, extend right, matching _paramLabels. An object of
        /// another type yields an empty list.
        /// </summary>
        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var htf = cdo as CDORegressionChannel;
            var plist = new List<object>();
            if (htf != null)
            {
                plist.Add(htf.Color);
                plist.Add(htf.LineWidth);
                plist.Add(htf.ExtendLeft);
                plist.Add(htf.ExtendRight);
            }
            return plist;
        }

       
        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var htf = cdo as CDORegressionChannel;
            if (htf != null)
            {
                htf.Color = (Color)parameters[0];
                // Convert.ToInt32 accepts any IConvertible, so a width boxed as int, long, double
                // or numeric string converts, whereas an unboxing cast accepts only a boxed int.
                // The other three entries still use exact casts.
                htf.LineWidth = Convert.ToInt32(parameters[1]);
                htf.ExtendLeft = (bool)parameters[2];
                htf.ExtendRight = (bool)parameters[3];
            }
        }
    }
}
