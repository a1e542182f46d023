using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.CommonUI;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionAnalytics
{
    /// <summary>
    /// The P/L calculator's CSV and Excel export: a table of columns C1, C2 … filled row by row as
    /// the option analytics view model fills it (a title row that sets only C1, a blank row, a P/L
    /// row under every column), bound to an auto-generating grid and handed to the ExportManager.
    /// </summary>
    [Collection("CommonUI")]
    public class PLTableExportTests
    {
        private static DataTable PLTable()
        {
            var table = new DataTable();
            for (int i = 1; i <= 3; i++)
                table.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "C" + i });
            DataRow title = table.NewRow();
            title["C1"] = "P/L Calculator";
            table.Rows.Add(title);
            table.Rows.Add(table.NewRow());
            DataRow profitLoss = table.NewRow();
            profitLoss["C1"] = "Profit/Loss at";
            profitLoss["C2"] = "1.00";
            profitLoss["C3"] = "-2.00";
            table.Rows.Add(profitLoss);
            return table;
        }

        /// <summary>
        /// The grid stand-in is a WPF control, which Mono cannot load; under Mono this is the level
        /// the grid's generated columns come from: the properties of the rows the table hands out.
        /// </summary>
        [Fact]
        public void EveryRowOfThePLTableShowsEveryColumnOfTheTable()
        {
            foreach (object row in PLTable())
                Assert.Equal(new[] { "C1", "C2", "C3" }, TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().Select(property => property.Name));
        }

        [PresentationCoreFact]
        public void ThePLTableExportedAsCsvHoldsEveryColumnOfEachRow()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            ExportManagerTests.OnStaThread(() =>
            {
                new CommonUISetup(typeof(ExportManager));
                var grid = new RadGridView { AutoGenerateColumns = true, ShowColumnHeaders = true };
                grid.ItemsSource = PLTable();
                grid.Rebind();
                new Thread(() => ExportManagerTests.AnswerSaveDialog(file)) { IsBackground = true }.Start();
                ClassFactory.CreateInstance<IExportManager>().Export(grid, ExportFormat.Csv);
            });

            try
            {
                Assert.Equal("C1,C2,C3\r\nP/L Calculator,,\r\n,,\r\nProfit/Loss at,1.00,-2.00\r\n", File.ReadAllText(file + ".csv"));
            }
            finally
            {
                File.Delete(file + ".csv");
            }
        }
    }
}
