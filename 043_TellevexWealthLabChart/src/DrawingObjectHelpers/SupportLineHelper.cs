/*
 * Supplies the support line tool as a HorizontalLineHelper. It overrides only the object type,
 * display name, default values (red, solid, width 1) and the create and restore steps, and
 * inherits the parameter labels, types and value exchange. A new line gets its price from the
 * click and its date from the bar at Chart.StartBar.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class SupportLineHelper : HorizontalLineHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOSupportLine); }
        }

        public override string FriendlyName
        {
            get { return "Support Line"; }
        }
		
        private readonly object[] _paramDefaults = new object[] 
            { ColorComboBox.Red, LineStyleType.Solid, 1 };
		
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// The click's x position is ignored: the line is anchored at the date of Chart.StartBar,
        /// so no bar check is made on mouseX. A NaN y value aborts with null. The single-anchor
        /// line hands back its base handle.
        /// </summary>
        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // Mouse click down
            double mouseDownYValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(mouseDownYValue))
                return null;

            DateTime firstDate = Chart.Bars.Date[Chart.StartBar];

            var cdo = new CDOSupportLine(pane, firstDate, mouseDownYValue)
            {
                Color = (Color)ParamDefaults[0],
                LineStyle = (LineStyleType)ParamDefaults[1],
                LineWidth = (int)ParamDefaults[2]
            };

            // Plot the CDO
            pane.Plot(cdo);

            return cdo.BaseHandle;
        }

        /// <summary>
        /// Token layout: 0 color, 1 width, 2 style, 3 anchor date, 4 price. An anchor date with no
        /// bar on the current axis returns null, and the line is not restored.
        /// </summary>
        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            Detokenize(s, 1);

            System.Windows.Media.Color col = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);
            DateTime d1 = GetTokenDateTime(3);
            if (pane.Chart.XAxis.ConvertToBar(d1) < 0)
                return null;
            double y1 = GetTokenDouble(4);
            return new CDOSupportLine(pane, d1, y1)
                {
                    Color = col,
                    LineWidth = lineWidth,
                    LineStyle = lineStyle
                };
        }
    }
}
