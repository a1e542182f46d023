/*
 * Round-trips a chart preference through its Serialize and Deserialize extensions. Also defines
 * the fact attribute that skips tests needing WPF when they run under Mono.
 */
using System;
using Tellevex.AdvancedChart.Common.Extensions;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.WealthLab.Chart.Enums;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChartCommon
{
    /// <summary>
    /// A test through WPF's presentation assemblies (PresentationCore, PresentationFramework),
    /// which Mono lacks, runs on Windows' .NET Framework and is skipped under Mono. ChartSettings,
    /// for one, keeps its bar colours as System.Windows.Media.Color.
    /// </summary>
    public sealed class PresentationCoreFactAttribute : FactAttribute
    {
        public PresentationCoreFactAttribute()
        {
            // The type Mono.Runtime exists only under Mono, so finding it sets Skip; on other
            // runtimes the test runs normally.
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "needs WPF's presentation assemblies, which Mono does not have";
        }
    }

    public class ChartPreferenceTests
    {
        [PresentationCoreFact]
        public void APreferenceSurvivesTheXmlRoundTrip()
        {
            // The tab sets an int, an enum, a bool and a Color, so the round trip covers each kind
            // of value.
            var tab = new Preference { Name = "1 Year", BarInterval = 5 };
            tab.ChartSettings.PricingAxis = ScaleModeType.Logarithmic;
            tab.ChartSettings.ShowPreviousClose = true;
            tab.ChartSettings.UpBarsBrush = System.Windows.Media.Color.FromArgb(255, 1, 2, 3);
            var preference = new ChartPreference { ViewName = "Mine", Symbol = "ABC" };
            preference.Preferences.Add(tab);

            // The result is a fresh ChartPreference that is checked field by field; GetTabNames
            // lists the tab names in order.
            var back = preference.Serialize().Deserialize();

            Assert.Equal("Mine", back.ViewName);
            Assert.Equal("ABC", back.Symbol);
            Assert.Equal(new[] { "1 Year" }, back.GetTabNames());
            Assert.Equal(5, back[0].BarInterval);
            Assert.Equal(ScaleModeType.Logarithmic, back[0].ChartSettings.PricingAxis);
            Assert.True(back[0].ChartSettings.ShowPreviousClose);
            Assert.Equal(System.Windows.Media.Color.FromArgb(255, 1, 2, 3), back[0].ChartSettings.UpBarsBrush);
        }
    }
}
