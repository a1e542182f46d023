/*
 * Pairs a line style type with a dash-array string. Both values are set once in the constructor
 * and can only be read from outside.
 */
using Tellevex.WealthLab.Chart.Enums;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LineStyleInfo
    {
        private DoubleCollection _dashArray;
        public LineStyleType LineStyle { get; private set; }
        /// <summary>
        /// Stored as the raw string it was given. Nothing here parses it into a dash pattern.
        /// </summary>
        public string DashArray { get; private set; }
        public LineStyleInfo( LineStyleType lineStyle, string dashArray)
        {
            LineStyle = lineStyle;
            DashArray = dashArray;
            
        }
    }
}
