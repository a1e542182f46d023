// Stand-in for an outside library: the Infragistics WPF data chart (see SeriesViewer.cs).
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Provides the values at which an axis draws its ticks. The axis calls Initialize with the
    /// visible range and viewport before it asks for the values.
    /// </summary>
    public abstract class TickmarkValues
    {
        public virtual void Initialize(TickmarkValuesInitializationParameters initializationParameters)
        {
        }

        public virtual IEnumerable<double> MajorValues()
        {
            return Enumerable.Empty<double>();
        }

        public virtual IEnumerable<double> MinorValues()
        {
            return Enumerable.Empty<double>();
        }
    }

    public class TickmarkValuesInitializationParameters
    {
        /// <summary>
        /// Pixel area of the chart.
        /// </summary>
        public Rect Viewport { get; set; }

        /// <summary>
        /// Lowest value in view.
        /// </summary>
        public double VisibleMinimum { get; set; }

        /// <summary>
        /// Highest value in view.
        /// </summary>
        public double VisibleMaximum { get; set; }
    }

    public enum AxisOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// A pair of bounds; two ranges with the same bounds are equal.
    /// </summary>
    public class AxisRange
    {
        public AxisRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as AxisRange;
            // double.Equals treats NaN as equal to NaN, so two unknown ranges compare equal.
            return other != null && Minimum.Equals(other.Minimum) && Maximum.Equals(other.Maximum);
        }

        public override int GetHashCode()
        {
            return Minimum.GetHashCode() ^ (Maximum.GetHashCode() * 397);
        }
    }
}
