/*
 * Connects the Fibonacci retracement drawing to the chart's drawing-object framework in three
 * ways: it creates one from a mouse click, rebuilds one from a saved token string, and moves its
 * settings to and from a parameter editor. The three private arrays at the bottom are parallel, so
 * index i in each describes the same parameter. CreateCDO, GetParameterValues and
 * ApplyParameterValues use those same five indexes. The fifth slot is not a plain value but a
 * RetracementSettingDto carrying the level list and the display-values flag, and it is edited
 * through its own settings control.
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
    public class FibRetracementHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof (CdoFibRetracement); }
        }

        public override string FriendlyName
        {
            get { return "Fibonacci Retracement"; }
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
            // A negative bar index means the click maps to no bar, so null is returned and nothing
            // is plotted; a y position that converts to NaN has the same result.
            int bar = Chart.ConvertXToBar(mouseX);

            if (bar < 0)
                return null;

            double yValue = pane.ConvertYToValue(mouseY);
            if (Double.IsNaN(yValue))
                return null;

            // Both anchors start at the clicked date and price, so the retracement has zero size
            // when first plotted.
            DateTime dt = Chart.XAxis.ConvertToDateTime(mouseX);
            var cdo = new CdoFibRetracement(pane, dt, yValue, dt, yValue)
            {
                Color = (Color) ParamDefaults[0],
                LineStyle = (LineStyleType) ParamDefaults[1],
                LineWidth = (int)ParamDefaults[2],
                SnapToPrice = (bool)ParamDefaults[3],
            };

            // Using as rather than a direct cast lets a non-DTO value in slot 4 fall through, and
            // the level list and display flag then keep whatever the constructor gave them.
            var settingDto = ParamDefaults[4] as RetracementSettingDto;
            if (settingDto != null)
            {
                cdo.IsDisplayValue = settingDto.IsDisplayValues;
                // The default list is copied, so each new drawing owns its own levels.
                cdo.LevelCollections = new List<double>(settingDto.RetracementLevels);
            }
            pane.Plot(cdo);
            // Returns the handle of the second anchor, the one passed last to the constructor.
            return cdo.EndHandle;
        }

        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            // Tokens read below: 0 color, 1 width, 2 line style, 3 and 4 start date and price, 5
            // and 6 end date and price, 9 snap-to-price, and an optional 10 holding the serialized
            // retracement settings.
            Detokenize(s, 1);

            //input the datetimes for the beginning and the end of the range
            DateTime dt1 = GetTokenDateTime(3);
            DateTime dt2 = GetTokenDateTime(5);
            // If either saved date falls off the current x axis, the drawing is dropped by
            // returning null rather than built.
            if (pane.Chart.XAxis.ConvertToBar(dt1) < 0 || pane.Chart.XAxis.ConvertToBar(dt2) < 0)
                return null;

            Color c = GetTokenColor(0);
            int lineWidth = GetTokenInt(1);
            LineStyleType lineStyle = GetTokenLineStyle(2);

            double yValue1 = GetTokenDouble(4);
            double yValue2 = GetTokenDouble(6);

            var cdo = new CdoFibRetracement(pane, dt1, yValue1, dt2, yValue2)
            {
                Color = c,
                LineWidth = lineWidth,
                LineStyle = lineStyle,
                SnapToPrice = GetTokenBool(9),
            };

            // Exactly eleven tokens means the settings string is present, and its parsed level
            // list is assigned directly; any other count, such as ten, falls back to a copy of the
            // default levels.
            if (_tokens.Length == 11)
            {
                var strDto = GetTokenString(10);
                var settingDto = RetracementSettingDto.FromString(strDto);
                if (settingDto != null)
                {
                    cdo.IsDisplayValue = settingDto.IsDisplayValues;
                    cdo.LevelCollections = settingDto.RetracementLevels;
                }
            }
            else
            {
                var settingDto = ParamDefaults[4] as RetracementSettingDto;
                if (settingDto != null)
                {
                    cdo.IsDisplayValue = settingDto.IsDisplayValues;
                    cdo.LevelCollections = new List<double>(settingDto.RetracementLevels);
                }
            }
            return cdo;
        }

        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var rtCdo = cdo as CdoFibRetracement;
            var paramValues = new List<object>();
            if (rtCdo != null)
            {
                paramValues.Add(rtCdo.Color);
                paramValues.Add(rtCdo.LineStyle);
                paramValues.Add(rtCdo.LineWidth);
                paramValues.Add(rtCdo.SnapToPrice);
                // Slot 4 gets a fresh DTO built from the drawing's current flag and level list,
                // which matches the type GetSettingsPart checks for and the cast
                // ApplyParameterValues uses.
                paramValues.Add(new RetracementSettingDto
                {
                    IsDisplayValues = rtCdo.IsDisplayValue,
                    RetracementLevels = rtCdo.LevelCollections,
                });
            }
            return paramValues;
        }

        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var rtCdo = cdo as CdoFibRetracement;
            if (rtCdo != null)
            {
                rtCdo.Color = (Color)parameters[0];
                rtCdo.LineStyle = (LineStyleType)parameters[1];
                rtCdo.LineWidth = (int)parameters[2];
                rtCdo.SnapToPrice = (bool)parameters[3];
                // Slots 0 to 3 are cast directly and must hold the exact boxed types; a slot 4
                // value that is not a RetracementSettingDto leaves the levels and flag unchanged.
                var settingDto = parameters[4] as RetracementSettingDto;
                if (settingDto != null)
                {
                    rtCdo.IsDisplayValue = settingDto.IsDisplayValues;
                    rtCdo.LevelCollections = settingDto.RetracementLevels;
                }
            }
        }

        public override UserControl GetSettingsPart(object parameter, IndicatorDescriptor indDesc)
        {
            // Only the custom fifth parameter gets a settings control here; any other parameter
            // value gets null.
            if (parameter is RetracementSettingDto)
                return new RetracementLevelsSettings();

            return null;
        }

        /// <summary>
        /// The level list in slot 4 is one object per helper instance. Creation and the fallback in
        /// ReconstituteCDO pass a new List built from it, whereas the eleven-token path and
        /// ApplyParameterValues assign a list straight from their DTO.
        /// </summary>
        private readonly object[] _paramDefaults = 
        {
            ColorComboBox.Purple, 
            LineStyleType.Solid,
            1,
            false,
            new RetracementSettingDto
            {
                IsDisplayValues = true,
                RetracementLevels = new List<double> {100, 61.8, 50, 38.2, 23.6, 0} 
            },
        };

        private readonly string[] _paramLabels =
        {
            "Color",
            "Line Style",
            "Line Thickness",
            "Snap to Price",
            "RetracementSettings"
        };

        private readonly ParameterType[] _paramTypes =
        {
            ParameterType.Color,
            ParameterType.LineStyle,
            ParameterType.Int,
            ParameterType.Bool,
            ParameterType.Custom
        };
    }
}
