/*
 * Round-trips two chart setting objects through their string forms, and checks that malformed
 * strings give null rather than a partial object.
 */
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Indicators;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLabChart
{
    /// <summary>
    /// Settings that indicators and drawings keep inside their persisted strings: the KST periods
    /// (KSTSMAHelper's custom token) and the Fibonacci retracement levels.
    /// </summary>
    public class SettingStringTests
    {
        [Fact]
        public void KstSettingsSurviveTheirStringForm()
        {
            var settings = new KSTSettingsDto
            {
                KSTType = KSTType.LongTerm,
                KSTParameters = new KSTFormulaParameters { Period1ROC = 9, Period1MA = 6, Period2ROC = 12, Period2MA = 6, Period3ROC = 18, Period3MA = 6, Period4ROC = 24, Period4MA = 9 }
            };

            // The format is the KSTSettings token, then the eight periods as ROC and MA pairs,
            // then the type name, all separated by semicolons.
            string text = settings.ToString();
            var restored = KSTSettingsDto.FromString(text);

            Assert.Equal("KSTSettings;9;6;12;6;18;6;24;9;LongTerm", text);
            Assert.Equal(KSTType.LongTerm, restored.KSTType);
            Assert.Equal(new[] { 9, 6, 12, 6, 18, 6, 24, 9 },
                         new[] { restored.KSTParameters.Period1ROC, restored.KSTParameters.Period1MA, restored.KSTParameters.Period2ROC, restored.KSTParameters.Period2MA,
                                 restored.KSTParameters.Period3ROC, restored.KSTParameters.Period3MA, restored.KSTParameters.Period4ROC, restored.KSTParameters.Period4MA });
            // Only four periods are present, so the whole string is rejected.
            Assert.Null(KSTSettingsDto.FromString("KSTSettings;9;6;12;6;LongTerm"));
        }

        [Fact]
        public void RetracementLevelsSurviveTheirStringForm()
        {
            var settings = new RetracementSettingDto { RetracementLevels = new List<double> { 0.382, 0.5, 0.618 }, IsDisplayValues = true };

            var restored = RetracementSettingDto.FromString(settings.ToString());

            Assert.Equal(new[] { 0.382, 0.5, 0.618 }, restored.RetracementLevels);
            Assert.True(restored.IsDisplayValues);
            // Levels come before a colon and the display flag after it; nothing before the colon
            // gives an empty list.
            Assert.Empty(RetracementSettingDto.FromString(":False").RetracementLevels);
            // Without the colon part, the string is expected to yield null.
            Assert.Null(RetracementSettingDto.FromString("0.382+0.618"));
        }
    }
}
