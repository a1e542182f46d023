/*
 * Serializes eight KST period settings and a KST type into one semicolon-separated string, and
 * parses that string back. ToString writes a fixed tag, then the ROC and MA periods for stages one
 * to four in pairs, then the type name, which makes ten fields. FromString reads the same
 * positions.
 */
using System;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.Models
{
    public class KSTSettingsDto
    {
        public const char Split = ';';
        public const string KSTSettings = "KSTSettings";
        public KSTType KSTType { get; set; }
        public KSTFormulaParameters KSTParameters { get; set; }

        public override string ToString()
        {
            return $"{KSTSettings}{Split}{KSTParameters.Period1ROC}{Split}{KSTParameters.Period1MA}{Split}{KSTParameters.Period2ROC}{Split}{KSTParameters.Period2MA}{Split}{KSTParameters.Period3ROC}{Split}{KSTParameters.Period3MA}{Split}{KSTParameters.Period4ROC}{Split}{KSTParameters.Period4MA}{Split}{KSTType}";
        }
        public static KSTSettingsDto FromString(string s)
        {
            var parts = s.Split(Split);
            // Any other field count gives null instead of an exception. The tag in parts[0] is
            // never checked.
            if (parts.Length != 10) return null;
            var type = KSTType.ShortTerm;
            // If the name does not parse, TryParse sets type to the enum's default (zero) value.
            Enum.TryParse(parts[9], out type);
            // The periods are read with Convert.ToInt32, so a non-numeric field throws a
            // FormatException instead of returning null.
            return new KSTSettingsDto
            {
                KSTParameters = new KSTFormulaParameters
                {
                    Period1ROC = Convert.ToInt32(parts[1]),
                    Period1MA = Convert.ToInt32(parts[2]),
                    Period2ROC = Convert.ToInt32(parts[3]),
                    Period2MA = Convert.ToInt32(parts[4]),
                    Period3ROC = Convert.ToInt32(parts[5]),
                    Period3MA = Convert.ToInt32(parts[6]),
                    Period4ROC = Convert.ToInt32(parts[7]),
                    Period4MA = Convert.ToInt32(parts[8]),
                },
                KSTType = type
            };
        }
    }
}
