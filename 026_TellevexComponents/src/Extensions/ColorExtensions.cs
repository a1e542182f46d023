using System.Windows.Media;

namespace Tellevex.Components.Extensions
{
    /// <summary>
    /// Color helpers of the chart's margin markers and tooltips.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Perceived brightness from 0 (black) to 255 (white), weighting red, green and blue as
        /// the eye does (0.299, 0.587, 0.114). Alpha is not taken into account.
        /// </summary>
        public static double Luminance(this Color color)
        {
            return 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
        }

        /// <summary>
        /// The same color with red, green and blue cut by a fifth (alpha kept), so repeated calls
        /// reach black.
        /// </summary>
        public static Color Darker(this Color color)
        {
            return Color.FromArgb(color.A, (byte)(color.R * 0.8), (byte)(color.G * 0.8), (byte)(color.B * 0.8));
        }
    }
}
