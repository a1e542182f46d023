/*
 * Declares a Params enum inside each of several partial indicator helper classes, so helper code
 * can name a parameter position instead of using a bare number. Every enum starts with line color,
 * thickness and style at 0 to 2, and puts the indicator's own settings after them.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    // The parameter positions of the helpers that address their parameters by name: each enum
    // follows the order of the helper's _paramDefaults, _paramLabels and _paramTypes arrays.

    public partial class ADXHelper
    {
        /// <summary>
        /// Changing a value here without moving the matching array entries would make the helper
        /// read the wrong parameter.
        /// </summary>
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            Period = 3
        }
    }

    partial class ADXRHelper
    {
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            Period = 3
        }
    }

    public partial class APOHelper
    {
        /// <summary>
        /// APO keeps its source series at 3 and its two periods at 4 and 5.
        /// </summary>
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            DataSeries = 3,
            Period1 = 4,
            Period2 = 5
        }
    }

    public partial class ATRHelper
    {
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            Period = 3
        }
    }

    public partial class ATRPHelper
    {
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            Period = 3
        }
    }

    public partial class AVHelper
    {
        public enum Params
        {
            Color = 0,
            LineThickness = 1,
            LineStyle = 2,
            Period = 3
        }
    }

    public partial class AroonHelper
    {
        /// <summary>
        /// Aroon has two lines, up and down, each with its own group of four settings. The single
        /// Period comes last, at 8.
        /// </summary>
        public enum Params
        {
            AroonUpColor = 0,
            AroonUpLineThickness = 1,
            AroonUpLineStyle = 2,
            AroonUpDataSeries = 3,
            AroonDownColor = 4,
            AroonDownLineThickness = 5,
            AroonDownLineStyle = 6,
            AroonDownDataSeries = 7,
            Period = 8
        }
    }
}
