/*
 * Hooks the Gann fan drawing into the chart: a click creates a fan at one date and price, a saved
 * token string rebuilds one, and the parameter editor reads and writes eight values by index.
 * Seven of those are plain values. Slot 7 holds a TimePriceRatios collection that ParamDefaults
 * fills lazily on first access and that is edited through a TimePriceRatioSettings control. Every
 * read of the defaults goes through the ParamDefaults property rather than the field, so the
 * collection exists before slot 7 is cast.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class GannFanHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOGannFan); }
        }

        public override string FriendlyName
        {
            get { return "Gann Fan"; }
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
            get
            {
                // Slot 7 starts null in the field initializer. The first call fills the helper's
                // _tpr with nine ratios from (1, 8) to (8, 1) and stores it; after that the slot
                // is non-null and the list is never appended to again.
                if (_paramDefaults[7] == null)
                {
                    _tpr.Add(new TimePriceRatio(1, 8));
                    _tpr.Add(new TimePriceRatio(1, 4));
                    _tpr.Add(new TimePriceRatio(1, 3));
                    _tpr.Add(new TimePriceRatio(1, 2));
                    _tpr.Add(new TimePriceRatio(1, 1));
                    _tpr.Add(new TimePriceRatio(2, 1));
                    _tpr.Add(new TimePriceRatio(3, 1));
                    _tpr.Add(new TimePriceRatio(4, 1));
                    _tpr.Add(new TimePriceRatio(8, 1));
                    _paramDefaults[7] = _tpr;
                }
                return _paramDefaults;
            }
        }

        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            int bar = Chart.ConvertXToBar(mouseX);

            if (bar < 0)
                return null;

            double yValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(yValue))
                return null;

            DateTime dt = Chart.XAxis.ConvertToDateTime(mouseX);
            // Slot 7 is cast to TimePriceRatios, so the helper's single _tpr object is passed to
            // the Ratios setter of each fan created here. Slot 6 must be a boxed double such as
            // 1.0, not an int.
            var cdo = new CDOGannFan(pane, dt, yValue)
            {
                Color = (Color)ParamDefaults[0],
                LineStyle = (LineStyleType)ParamDefaults[1],
                LineWidth = (int)ParamDefaults[2],
                SnapToPrice = (bool)ParamDefaults[3],
                UpFan = (bool)ParamDefaults[4],
                DownFan = (bool)ParamDefaults[5],
                TimePriceRatio = (double)ParamDefaults[6],
                Ratios = (TimePriceRatios)ParamDefaults[7],
            };

            pane.Plot(cdo);
            return cdo.BaseHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            // Tokens read: 0 color, 1 width, 2 line style, 3 date, 4 price, 5 snap-to-price, 6
            // ratio text, 7 up fan, 8 down fan, 9 time/price ratio.
            Detokenize(s, 1);

            DateTime dt = GetTokenDateTime(3);
            if (pane.Chart.XAxis.ConvertToBar(dt) < 0)
                return null;

            Color c = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);

            double yValue = GetTokenDouble(4);

            var cdo = new CDOGannFan(pane, dt, yValue)
            {
                Color = c,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
                SnapToPrice = GetTokenBool(5),
            };

            var ratios = GetTokenString(6);
            // The ratio text is parsed into the fan's own Ratios collection; unlike CreateCDO,
            // this path never reads ParamDefaults.
            cdo.Ratios.Parse(ratios);
            cdo.UpFan = GetTokenBool(7);
            cdo.DownFan = GetTokenBool(8);
            cdo.TimePriceRatio = GetTokenDouble(9);
            return cdo;
        }

        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var gfCdo = cdo as CDOGannFan;
            // Returns null, not an empty list, when the object is not a Gann fan; for a fan, the
            // order matches the casts in ApplyParameterValues.
            if (gfCdo != null)
            {
                var paramValues = new List<object>
                {
                    gfCdo.Color, 
                    gfCdo.LineStyle, 
                    gfCdo.LineWidth, 
                    gfCdo.SnapToPrice,
                    gfCdo.UpFan,
                    gfCdo.DownFan,
                    gfCdo.TimePriceRatio,
                    gfCdo.Ratios,
                };
                return paramValues;
            }
            return null;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var gfCdo = cdo as CDOGannFan;
            if (gfCdo != null)
            {
                // Each slot must hold the exact boxed type cast here, such as int for the width
                // and double for the ratio in slot 6.
                gfCdo.Color = (Color) parameters[0];
                gfCdo.LineStyle = (LineStyleType) parameters[1];
                gfCdo.LineWidth = (int) parameters[2];
                gfCdo.SnapToPrice = (bool) parameters[3];
                gfCdo.UpFan = (bool) parameters[4];
                gfCdo.DownFan = (bool) parameters[5];
                gfCdo.TimePriceRatio = (double) parameters[6];
                gfCdo.Ratios = (TimePriceRatios)parameters[7];
            }
        }

        public override UserControl GetSettingsPart(object parameter, IndicatorDescriptor indDesc)
        {
            // Any parameter other than the ratio collection gets null. The collection gets an
            // editor bound to this helper's Chart, with its Ratios set to that same object.
            if (!(parameter is TimePriceRatios))
                return null;

            var ratios = parameter as TimePriceRatios;
            return new TimePriceRatioSettings(Chart) {Ratios = ratios};
        }

        /// <summary>
        /// Parallel to _paramLabels and _paramTypes: index 6 is the Double-typed time/price ratio,
        /// and index 7 is the Custom-typed Gann lines, left null until ParamDefaults is read.
        /// </summary>
        private readonly object[] _paramDefaults =
        {
            ColorComboBox.Green,
            LineStyleType.Solid,
            1,
            false,
            true,
            true,
            1.0,
            null
        };

        private readonly string[] _paramLabels =
        {
            "Color",
            "Line Style",
            "Line Thickness",
            "Snap to Price",
            "Up Fan",
            "Down Fan",
            "Time/Price Ratio",
            "Gann Lines"
        };

        private readonly ParameterType[] _paramTypes =
        {
            ParameterType.Color,
            ParameterType.LineStyle,
            ParameterType.Int,
            ParameterType.Bool,
            ParameterType.Bool,
            ParameterType.Bool,
            ParameterType.Double,
            ParameterType.Custom
        };

        /// <summary>
        /// Backing list for default slot 7, filled once by the ParamDefaults getter.
        /// </summary>
        private readonly TimePriceRatios _tpr = new TimePriceRatios();
    }
}
