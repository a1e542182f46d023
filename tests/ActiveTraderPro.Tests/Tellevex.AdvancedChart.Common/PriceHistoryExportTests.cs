/*
 * Checks the CSV text that the price-history exporter builds from bars and from price items, and
 * the Excel templates shipped as resources. xUnit creates a new instance for each test, so the
 * constructor switches the thread to the invariant culture and Dispose restores the saved one. The
 * number and date formats in the expected lines depend on that culture. Lines splits the output on
 * Environment.NewLine so rows can be checked by index.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Xml.Linq;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.ExportModels;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChartCommon
{
    public class PriceHistoryExportTests : IDisposable
    {
        /// <summary>
        /// A fixed download stamp makes the last exported line predictable.
        /// </summary>
        private static readonly DateTime Stamp = new DateTime(2024, 3, 7, 16, 0, 0);
        /// <summary>
        /// Captured at construction, before the constructor replaces the culture.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public PriceHistoryExportTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        private static string[] Lines(string text)
        {
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void DailyBarsExportToCsvWithDatesAndTheDownloadStamp()
        {
            // Daily bars produce only a Date column; numbers are written without padding, so 10
            // stays 10 and 10.5 stays 10.5.
            var bars = new Bars("ABC", BarScaleType.Daily, 0);
            bars.Add(new DateTime(2024, 3, 5), 10, 11, 9, 10.5, 1000);
            bars.Add(new DateTime(2024, 3, 6), 10.5, 12, 10, 11.25, 1500);
            bars.Add(new DateTime(2024, 3, 7), 11.25, 11.5, 10.75, 11, 900);

            var lines = Lines(PriceHistoryExportService.CreateExportText(bars, ExportFileType.CSV, Stamp));

            Assert.Equal("Date,Open,High,Low,Close,Volume", lines[0]);
            Assert.Equal("03/05/2024,10,11,9,10.5,1000", lines[1]);
            Assert.Equal("03/06/2024,10.5,12,10,11.25,1500", lines[2]);
            Assert.Equal("03/07/2024,11.25,11.5,10.75,11,900", lines[3]);
            // A quoted disclaimer follows the data rows, and the final line gives the stamp as
            // month/day/year and 12-hour time.
            Assert.StartsWith("\"The data and information", lines[4]);
            Assert.Equal("Date downloaded 03/07/2024 04:00 PM", lines.Last());
        }

        [Fact]
        public void IntradayBarsExportToCsvWithATimeColumn()
        {
            var bars = new Bars("ABC", BarScaleType.Minute, 5);
            bars.Add(new DateTime(2024, 3, 7, 9, 30, 0), 10, 11, 9, 10.5, 100);
            bars.Add(new DateTime(2024, 3, 7, 13, 5, 0), 10.5, 11, 10, 10.75, 200);

            var lines = Lines(PriceHistoryExportService.CreateExportText(bars, ExportFileType.CSV, Stamp));

            Assert.Equal("Date,Time,Open,High,Low,Close,Volume", lines[0]);
            // The hour has no leading zero and AM/PM is added, so 13:05 becomes 1:05 PM.
            Assert.Equal("03/07/2024,9:30 AM,10,11,9,10.5,100", lines[1]);
            Assert.Equal("03/07/2024,1:05 PM,10.5,11,10,10.75,200", lines[2]);
        }

        [Fact]
        public void IndicatorNamesAreQuotedAndTheirValuesFollowVolume()
        {
            var item = new PriceItem { DateTime = new DateTime(2024, 3, 7), Open = 1, High = 2, Low = 0.5, Close = 1.5, Volume = 10 };
            item.IndicatorData = new System.Collections.Generic.List<double> { 1.25, 3 };

            // Indicator values are appended in list order after Volume; their header names are
            // quoted because a name like SMA(20,Close) contains commas.
            var lines = Lines(PriceHistoryExportService.CreateExportText(new[] { item }, false, Stamp, ExportFileType.CSV,
                optionalHeaders: new[] { "SMA(20,Close)", "RSI" }));

            Assert.Equal("Date,Open,High,Low,Close,Volume,\"SMA(20,Close)\",\"RSI\"", lines[0]);
            Assert.Equal("03/07/2024,1,2,0.5,1.5,10,1.25,3", lines[1]);
            // An ExportFileType value the exporter does not handle, 7 here, makes CreateExportText
            // throw.
            Assert.Throws<InvalidOperationException>(() =>
                PriceHistoryExportService.CreateExportText(new[] { item }, false, Stamp, (ExportFileType)7));
        }

        /// <summary>
        /// ExcelExporter reads its template with Application.GetResourceStream, which Mono (no
        /// PresentationFramework) cannot run; WPF serves "component/ExcelTemplate.xml" from the
        /// assembly's .g.resources under the lower-case name, which is read here directly.
        /// </summary>
        [Theory]
        [InlineData("exceltemplate.xml", "Date,Open,High,Low,Close,Volume")]
        [InlineData("excelintradaytemplate.xml", "Date,Time,Open,High,Low,Close,Volume")]
        public void ExcelTemplatesShipWithTheColumnsAndPlaceholdersTheExporterFills(string name, string header)
        {
            // The resource set named here is the assembly's .g resources, where the templates sit
            // under lower-case names.
            var resources = new ResourceManager("Tellevex.AdvancedChart.Common.g", typeof(ExcelExporter).Assembly);
            string template;
            using (var reader = new StreamReader(resources.GetStream(name)))
                template = reader.ReadToEnd();

            // Each of the six placeholders must be present in the template.
            foreach (var placeholder in new[] { "[TABNAME]", "[COLUMNCOUNT]", "[ROWCOUNT]", "[ROWHEADER]", "[ROWDATA]", "[DOWNLOADTIME]" })
                Assert.Contains(placeholder, template);

            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            // Rows are the spreadsheet-namespace Row elements; the first row's cell values, joined
            // with commas, must equal the expected header.
            var rows = XDocument.Parse(template).Descendants(ss + "Row").ToList();
            Assert.Equal(header, string.Join(",", rows[0].Elements(ss + "Cell").Select(cell => cell.Value)));
            // With [ROWDATA] the template holds the four rows beyond the data that ExcelExporter counts.
            Assert.Equal(4, rows.Count);
        }
    }
}
