/*
 * Holds the settings for drawing an indicator as an oscillator, with overbought and oversold
 * levels and colors, and round-trips them through a semicolon-separated string. Each color is
 * packed as comma-separated A,R,G,B bytes, so one field holds a second delimiter. ParameterLink,
 * defined alongside, only stores a child descriptor and two indexes.
 */
using System;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.Models
{
    public class OscillatorSettingsDto
    {
        public const char Split = ';';
        public const char ColorSplit = ',';
        public const string OscillatorSettings = "OscillatorSettings";
        public bool DrawAsOscillator { get; set; }
        public Color OverboughtColor { get; set; }
        public Color OversoldColor { get; set; }

        public double OverboughtLevel { get; set; }

        public double OversoldLevel { get; set; }

        public double Opacity { get; set; }

        public override string ToString()
        {

            // Writes seven fields: tag, flag, overbought color, overbought level, oversold color,
            // oversold level, opacity. This order must match the indexes that FromString reads.
            return $"{OscillatorSettings}{Split}{DrawAsOscillator}{Split}{ConvertColorToString(OverboughtColor)}{Split}{OverboughtLevel}{Split}{ConvertColorToString(OversoldColor)}{Split}{OversoldLevel}{Split}{Opacity}";
        }
        public static OscillatorSettingsDto FromString(string s)
        {
            var parts = s.Split(Split);
            // A wrong field count gives null. The tag in parts[0] is not checked.
            if (parts.Length != 7) return null;
            // DrawAsOscillator is read back from index 1.
            return new OscillatorSettingsDto
            {
                DrawAsOscillator = Convert.ToBoolean(parts[1]),
                OverboughtColor = ConvertStringToColor(parts[2]),
                OverboughtLevel = Convert.ToDouble(parts[3]),
                OversoldColor = ConvertStringToColor(parts[4]),
                OversoldLevel = Convert.ToDouble(parts[5]),
                Opacity = Convert.ToDouble(parts[6])
            };
        }
        

        private static string ConvertColorToString(Color color)
        {
            return $"{color.A}{ColorSplit}{color.R}{ColorSplit}{color.G}{ColorSplit}{color.B}";
        }
        /// <summary>
        /// Expects the exact A,R,G,B form that ConvertColorToString writes. Fewer than four parts,
        /// or values outside 0–255, throw.
        /// </summary>
        private static Color ConvertStringToColor(string str)
        {
            var parts = str.Split(ColorSplit);
            return new Color
            {
                A = byte.Parse(parts[0]),
                R = byte.Parse(parts[1]),
                G = byte.Parse(parts[2]),
                B = byte.Parse(parts[3])
            };
        }

        /// <summary>
        /// Only the two colors and two levels are compared, so objects that differ in
        /// DrawAsOscillator or Opacity still count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            OscillatorSettingsDto dto = obj as OscillatorSettingsDto;
            if (dto == null) return false;

            return OverboughtColor == dto.OverboughtColor
                && OverboughtLevel == dto.OverboughtLevel
                && OversoldColor == dto.OversoldColor
                && OversoldLevel == dto.OversoldLevel;
        }
    }


    /// <summary>
    /// A plain holder for a Child descriptor with IndexParent and IndexChild values. It has no
    /// behavior of its own.
    /// </summary>
    class ParameterLink
    {
        internal IndicatorDescriptor Child { get; set; }
        internal int IndexParent { get; set; }
        internal int IndexChild { get; set; }
    }
}
