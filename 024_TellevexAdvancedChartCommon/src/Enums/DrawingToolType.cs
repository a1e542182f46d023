/*
 * Names the drawing tools a chart offers, and attaches a readable text to each one through
 * EnumDescription.
 */
using Tellevex.Ralrivik.Commons.Attributes;

namespace Tellevex.AdvancedChart.Common.Enums
{
    public enum DrawingToolType
    {
        /// <summary>
        /// Members are numbered from 0 in the order they are declared, so Rectangle is 0 and
        /// LinearRegression is 17. Reordering them changes their numeric values.
        /// </summary>
        [EnumDescription("Rectangle")] Rectangle,
        [EnumDescription("Vertical Line")] VerticalLine,
        [EnumDescription("Horizontal Line")] HorizontalLine,
        [EnumDescription("Text Note")] TextNote,
        [EnumDescription("Trend Line")] TrendLine,
        [EnumDescription("Fibonacci Arcs")] FibonacciArcs,
        [EnumDescription("Fibonacci Time Zones")] FibonacciTimeZones,
        [EnumDescription("Resistance Line")] ResistanceLine,
        [EnumDescription("Support Line")] SupportLine,
        [EnumDescription("Fibonacci Retracement")] FibonacciRetracement,
        [EnumDescription("Fibonacci Fan Lines")] FibonacciFanLines,
        [EnumDescription("Triangle")] Triangle,
        [EnumDescription("Diamond")] Diamond,
        [EnumDescription("Ellipse")] Ellipse,
        [EnumDescription("Gann Fan")] GannFan,
        /// <summary>
        /// The member name SpeedResist differs from its description, so code that reads the
        /// description gets "Speed Resistance".
        /// </summary>
        [EnumDescription("Speed Resistance")] SpeedResist,
        [EnumDescription("Regression Channel")] RegressionChannel,
        [EnumDescription("Linear Regression Line")] LinearRegression
    }
}
