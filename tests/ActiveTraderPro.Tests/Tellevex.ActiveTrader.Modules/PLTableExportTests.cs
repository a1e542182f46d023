using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.CommonUI;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.Ralrivik.Commons.Composition;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionAnalytics
{
    /// <summary>
    /// The P/L calculator's CSV export: the option analytics tool fills a table of columns C1,
    /// C2 … row by row (header rows that set only their first cells, blank rows, the P/L rows),
    /// binds it to an auto-generating grid and hands that to the ExportManager.
    /// </summary>
    [Collection("CommonUI")]
    public class PLTableExportTests
    {
        /// <summary>
        /// The grid stand-in is a WPF control, which Mono cannot load; under Mono this is the level
        /// the grid's generated columns come from: the properties of the rows the table hands out.
        /// </summary>
        [Fact]
        public void EveryRowShowsEveryColumnOfItsTable()
        {
            var table = new DataTable();
            for (int i = 1; i <= 3; i++)
                table.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = "C" + i });
            DataRow title = table.NewRow();
            title["C1"] = "P/L Calculator";
            table.Rows.Add(title);
            table.Rows.Add(table.NewRow());

            foreach (object row in table)
                Assert.Equal(new[] { "C1", "C2", "C3" }, TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().Select(property => property.Name));
        }

        /// <summary>
        /// The tool composed as the program composes it, on its P/L calculator tab with a P/L
        /// table of two strikes, runs its Export to CSV command.
        /// </summary>
        [PresentationCoreFact]
        public void ThePLCalculatorsCsvExportHoldsEveryColumnOfEachRow()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            ExportManagerTests.OnStaThread(() =>
            {
                var setup = new CommonUISetup(typeof(ExportManager), typeof(OptionAnalyticsViewModel), typeof(PLCalculatorPreferences),
                    typeof(QuotePreference), typeof(QuoteTestPreferenceStore), typeof(QuoteTestPreferences), typeof(Context));
                setup.Container.ComposeExportedValue(InertProxy<IOptionAnalyticsService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IPositionsService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IContextViewModel>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IProbCalculatorPreferences>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IPreferenceService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IAccountService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IQuoteService>.Create());
                setup.Container.ComposeExportedValue(new OptionsCalculatorAtpViewModel());
                ServiceManager.Container = setup.Container;
                var analytics = (OptionAnalyticsViewModel)setup.Container.GetExportedValue<IOptionAnalyticsViewModel>();
                // The tool's own context, an account and no positions graphed.
                analytics.LocalContext = new List<Context> { new Context() };
                analytics.FlattenedList = new ObservableCollection<BaseOptionPositionItemData>();
                analytics.SelectedAccount = new Account { Number = "X12345678", Nickname = "Joint" };
                analytics.SelectedTabIndex = 3;
                analytics.ProfitLossItems.Add(new ProfitLossTableStrikeItem { StrikePrice = 145, TodayProfitLoss = 1 });
                analytics.ProfitLossItems.Add(new ProfitLossTableStrikeItem { StrikePrice = 150, TodayProfitLoss = -2 });

                new Thread(() => ExportManagerTests.AnswerSaveDialog(file)) { IsBackground = true }.Start();
                analytics.ExportCommand.Execute("ExportToCSV");
            });

            try
            {
                string[] lines = File.ReadAllLines(file + ".csv");
                int columns = lines[0].Split(',').Length;
                Assert.All(lines, line => Assert.Equal(columns, line.Split(',').Length));
                Assert.Equal("P/L Calculator", lines[1].Split(',')[0]);
                Assert.Contains(lines, line => line.StartsWith("Profit/Loss at,145.00,150.00"));
            }
            finally
            {
                File.Delete(file + ".csv");
            }
        }
    }
}
