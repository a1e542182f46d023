using Tellevex.WealthLab.Chart;
using Tellevex.WealthLab.Chart.ChartStyles;
using Tellevex.WealthLab.Chart.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Tellevex.AdvancedChart.Common.Models
{
    /// <summary>
    /// This is the fixed catalogue of six selectable styles, created in display order with Index
    /// matching the position. Point-and-figure has a name constant but no entry here.
    /// </summary>
    public class ChartStylesModelCollection : ObservableCollection<ChartStylesModel>
    {
        #region Constants for chart style name displayed on the UI
        /// <summary>
        /// Name of the "Candlestick (Standard)" chart style
        /// </summary>
        public const string CandlestickStandardChartStyleName = "Candlestick (Standard)";

        /// <summary>
        /// Name of the "Candlestick (Hollow)" chart style
        /// </summary>
        public const string CandlestickHollowChartStyleName = "Candlestick (Hollow)";

        /// <summary>
        /// Name of the "Candlestick (Filled)" chart style
        /// </summary>
        public const string CandlestickFilledChartStyleName = "Candlestick (Filled)";

        /// <summary>
        /// Name of the "Line" chart style
        /// </summary>
        public const string LineChartStyleName = "Line";

        /// <summary>
        /// Name of the "Mountain" chart style
        /// </summary>
        public const string MountainChartStyleName = "Mountain";

        /// <summary>
        /// Name of the "OHLC" chart style
        /// </summary>
        public const string OHLCChartStyleName = "OHLC";

        /// <summary>
        /// Name of the "Point and Figure (PnF)" chart style
        /// </summary>
        public const string PnFChartStyleName = "Point and Figure (PnF)";
        #endregion

        /// <summary>
        /// Returns the default chartstyle name for the chart.
        /// </summary>
        public static string DefaultChartStyleName
        {
            // OHLC is the fallback used by the ChartSettings constructor, by the point-and-figure
            // substitution, and for unknown legacy names.
            get
            {
                return OHLCChartStyleName;
            }
        }

        /// <summary>
        /// Returns the chart style name for miniature chart.
        /// </summary>
        public static string MiniatureChartStyle
        {
            get
            {
                return MountainChartStyleName;
            }
        }

        /// <summary>
        /// Returns the chartstyle name for the mutual fund chart.
        /// </summary>
        public static string DefaultMutualFundChartStyleName
        {
            get
            {
                return MountainChartStyleName;
            }
        }

        /// <summary>
        /// Every instance builds its own ChartStyle objects and brush, so separate collections
        /// never share style instances.
        /// </summary>
        public ChartStylesModelCollection()
        {
            // The vertical gradient for the mountain fill runs from a semi-transparent colour at
            // the top (alpha 120 of 255, about 47%) to the same colour fully transparent at the
            // bottom.
            var brushAreaMiniatureChart = new LinearGradientBrush
            {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)
            };

            var gradientStop = new GradientStop
            {
                Color = Color.FromArgb(120, 15, 87, 194),
                Offset = 0.0
            };

            brushAreaMiniatureChart.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop
            {
                Color = Color.FromArgb(0, 15, 87, 194),
                Offset = 1.0
            };

            brushAreaMiniatureChart.GradientStops.Add(gradientStop);
            
            // Data holds geometry path markup for the style's icon. Name must match one of the
            // constants above for lookups by name and for validation to work.
            Add(new ChartStylesModel
            {
                Data = @"M 9,1L 12,1L 12,-3.17891e-007L 13,-3.17891e-007L 13,1L 16,1L 16,7L 13,7L 13,9L 12,9L 12,7L 9,7L 9,1 Z M 0,3L 3,3L 3,1L 4,1L 4,3L 7,3L 7,9L 4,9L 4,10L 3,10L 3,9L 0,9L 0,3 Z M 1,4L 1,8L 6,8L 6,4L 1,4 Z ",
                Name = CandlestickStandardChartStyleName,
                ChartStyle = new CandleChartStyle(),
                Index = 0,
            });

            Add(new ChartStylesModel
            {
                Data = @"M 9,1L 12,1L 12,-3.17891e-007L 13,-3.17891e-007L 13,1L 16,1L 16,7L 13,7L 13,9L 12,9L 12,7L 9,7L 9,1 Z M 0,3L 3,3L 3,1L 4,1L 4,3L 7,3L 7,9L 4,9L 4,10L 3,10L 3,9L 0,9L 0,3 Z M 1,4L 1,8L 6,8L 6,4L 1,4 Z M 10,2L 15,2L 15,6L 10,6L 10,2 Z ",
                Name = CandlestickHollowChartStyleName,
                ChartStyle = new CandleChartStyle(CandleStyleType.Hollow),
                Index = 1,
            });

            Add(new ChartStylesModel
            {
                Data = @"M 9,1L 12,1L 12,-3.17891e-007L 13,-3.17891e-007L 13,1L 16,1L 16,7L 13,7L 13,9L 12,9L 12,7L 9,7L 9,1 Z M 0,3L 3,3L 3,1L 4,1L 4,3L 7,3L 7,9L 4,9L 4,10L 3,10L 3,9L 0,9L 0,3 Z ",
                Name = CandlestickFilledChartStyleName,
                ChartStyle = new CandleChartStyle(CandleStyleType.Filled),
                Index = 2,
            });

            Add(new ChartStylesModel
            {
                Data = @"M 12.0281,4.39238L 18,0.0535733L 18,1.28964L 12.0281,5.62845L 5.98255,1.23607L 0,5.58264L 0,4.34657L 5.98255,-3.57628e-007L 12.0281,4.39238 Z ",
                Name = LineChartStyleName,
                ChartStyle = new LineChartStyle { StrokeColor = Colors.Blue },
                Index = 3,
            });

            Add(new ChartStylesModel
            {
                Data = @"M 0,9L 0,4L 6,-2.98023e-007L 12,4L 18,2L 18,9L 0,9 Z ",
                Name = MountainChartStyleName,
                ChartStyle = new MountainChartStyle { Fill = brushAreaMiniatureChart },
                Index = 4,
            });

            Add(new ChartStylesModel
            {
                Data = @"M 12,-3.17891e-007L 13,-3.17891e-007L 13,6L 16,6L 16,7L 13,7L 13,9L 12,9L 12,3L 9,3L 9,2L 12,2L 12,-3.17891e-007 Z M 3,1L 4,1L 4,7L 7,7L 7,8L 4,8L 4,10L 3,10L 3,4L 0,4L 0,3L 3,3L 3,1 Z ",
                Name = OHLCChartStyleName,
                ChartStyle = new BarChartStyle(),
                Index = 5,
            });
        }

        /// <summary>
        /// Find the Collection item according to the style name
        /// </summary>
        /// <param name="styleName">The indicator object</param>
        /// <returns>The found Collection item</returns>
        public ChartStylesModel Find(string styleName)
        {
            // This is an exact, case-sensitive match. It returns null when no entry has that name,
            // including the point-and-figure name.
            return this.Where(model => (model.Name == styleName))
                                     .FirstOrDefault();
        }

        /// <summary>
        /// Maps legacy lower-case style keys to the current display names. Any unrecognised key,
        /// including null, falls back to the default style, so the result always passes
        /// IsChartStyleNameValid.
        /// </summary>
        public static string ConvertToNewStyleName(string oldName)
        {
            switch (oldName)
            {
                case "line":
                    return LineChartStyleName;
                case "mountain":
                    return MountainChartStyleName;
                case "bar":
                    return OHLCChartStyleName;
                case "candle":
                    return CandlestickStandardChartStyleName;
                case "hollow":
                    return CandlestickHollowChartStyleName;
                case "solid":
                    return CandlestickFilledChartStyleName;
                default:
                    return DefaultChartStyleName;
            }
        }

        /// <summary>
        /// Check whether the chart style is valid for mutual fund chart or not.
        /// </summary>
        /// <param name="styleName">Name of the chart style.</param>
        /// <returns>True if the chart style is valid</returns>
        public static bool IsChartStyleNameValid(string styleName)
        {           
            // This accepts the point-and-figure name even though the catalogue has no entry for
            // it. The check is an exact, case-sensitive comparison, and null is rejected.
            if (CandlestickStandardChartStyleName == styleName ||
                CandlestickHollowChartStyleName == styleName ||
                CandlestickFilledChartStyleName == styleName ||
                LineChartStyleName == styleName ||
                MountainChartStyleName == styleName ||
                OHLCChartStyleName == styleName ||
                PnFChartStyleName == styleName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Find the Collection item according to the chart style.
        /// </summary>
        /// <param name="style">The chart style object</param>
        /// <returns>The found Collection item</returns>
        public ChartStylesModel Find(ChartStyle style)
        {
            // Matching is by style kind rather than by reference, so a ChartStyle created
            // elsewhere can still be mapped back to its catalogue entry.
            return this.Where(model => (IsSameStyle(model.ChartStyle, style)))
                                     .FirstOrDefault();
        }

        public static bool IsSameStyle(ChartStyle lhs, ChartStyle rhs)
        {
            // Both arguments must be non-null. A different runtime type is never the same style.
            if (lhs.GetType() != rhs.GetType())
            {
                return false;
            }

            // All candle variants share one type, so the candle style type is what tells Standard,
            // Hollow and Filled apart. Any other type counts as a match on type alone.
            if (lhs is CandleChartStyle)
            {
                return (((CandleChartStyle)lhs).CandleStyle == ((CandleChartStyle)rhs).CandleStyle);
            }

            return true;
        }
    }
}
