/*
 * Supplies the resistance line tool as a HorizontalLineHelper. Only the object type, display name,
 * default values and the create and restore steps are overridden, and the parameter labels, types
 * and value exchange are inherited. A new line takes its price from the click and its date from
 * the bar at Chart.StartBar. A restored line takes both from the saved tokens.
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
    public class ResistanceLineHelper : HorizontalLineHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOResistanceLine); }
        }

        public override string FriendlyName
        {
            get { return "Resistance Line"; }
        }

        /// <summary>
        /// Green, solid, width 1; these must line up with the parameter order inherited from
        /// HorizontalLineHelper.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] 
            { ColorComboBox.Green, LineStyleType.Solid, 1 };
		
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Only the y position is used. The line is anchored at the date of Chart.StartBar, so
        /// unlike the two-point tools no bar check is made on mouseX. A NaN y value aborts with
        /// null. The base handle is returned because the line has a single anchor.
        /// </summary>
        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            // Mouse click down
            double mouseDownYValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(mouseDownYValue))
                return null;

            DateTime firstDate = Chart.Bars.Date[Chart.StartBar];

            var cdo = new CDOResistanceLine(pane, firstDate, mouseDownYValue)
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
        /// Token layout: 0 color, 1 width, 2 style, 3 anchor date, 4 price. A date with no bar on
        /// the current axis (ConvertToBar below zero) drops the line by returning null.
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

            var line = new CDOResistanceLine(pane, d1, y1)
            {
                Color = col,
                LineWidth = lineWidth,
                LineStyle = lineStyle
            };

            // will use defaults if parms missing              
            return line;
        }
    }
}
