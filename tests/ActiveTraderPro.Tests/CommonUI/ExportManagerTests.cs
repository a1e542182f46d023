using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Automation;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Xunit;

namespace ActiveTraderPro.Tests.CommonUI
{
    /// <summary>
    /// ExportManager taken from the class factory and called as the views call it; its save dialog
    /// is answered, as a user would, with a file name without extension, so the file gets the
    /// extension of the dialog's filter.
    /// </summary>
    [Collection("CommonUI")]
    public class ExportManagerTests
    {
        public class Trade
        {
            public string Symbol { get; set; }
            public int Quantity { get; set; }
        }

        /// <summary>RadGridView and the save dialog are WPF's: they run on an STA thread.</summary>
        internal static void OnStaThread(Action action)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            }) { IsBackground = true, CurrentCulture = CultureInfo.InvariantCulture };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "a dialog was not answered");
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Types the file name into this process's "Export" dialog and presses Save.</summary>
        internal static void AnswerSaveDialog(string fileName)
        {
            var ours = new AndCondition(new PropertyCondition(AutomationElement.ProcessIdProperty, Process.GetCurrentProcess().Id),
                                        new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window),
                                        new PropertyCondition(AutomationElement.NameProperty, "Export"));
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
            {
                // The dialog (owned by a hidden window WPF makes for it), its file name box and Save
                // button, once it has built them.
                AutomationElement dialog = AutomationElement.RootElement.FindFirst(TreeScope.Descendants, ours);
                AutomationElement name = dialog == null ? null : dialog.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "1001"));
                AutomationElement save = dialog == null ? null : dialog.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.AutomationIdProperty, "1"));
                if (name != null && save != null)
                {
                    try
                    {
                        ((ValuePattern)name.GetCurrentPattern(ValuePattern.Pattern)).SetValue(fileName);
                        ((InvokePattern)save.GetCurrentPattern(InvokePattern.Pattern)).Invoke();
                        return;
                    }
                    catch (ElementNotEnabledException)
                    {
                    }
                }
            }
        }

        private static string Write(ExportFormat format, string[] headers, bool displayDatetime, string extension)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var grid = new RadGridView { ItemsSource = new[] { new Trade { Symbol = "IBM", Quantity = 100 }, new Trade { Symbol = "MSFT", Quantity = 25 } } };
            new Thread(() => AnswerSaveDialog(file)) { IsBackground = true }.Start();
            ClassFactory.CreateInstance<IExportManager>().Export(grid, format, headers, null, displayDatetime, true);
            try
            {
                return File.ReadAllText(file + extension);
            }
            finally
            {
                File.Delete(file + extension);
            }
        }

        [PresentationCoreFact]
        public void AGridExportedAsTextAndAsHtmlWritesItsRowsUnderTheHeaderLines()
        {
            OnStaThread(() =>
            {
                var setup = new CommonUISetup(typeof(ExportManager));
                setup.Session.ConfigTime = new DateTime(2024, 3, 14, 14, 5, 9);

                // The watch list's export: its title and the time above the tab-separated rows.
                string text = Write(ExportFormat.Text, new[] { "Watch List: Tech" }, true, ".txt");
                Assert.Matches(@"^Watch List: Tech\r\n03/14/2024 02:05:\d\d PM ET\r\n\r\nSymbol\tQuantity\r\nIBM\t100\r\nMSFT\t25\r\n$", text);

                // The filters' print: the two filter lines above the HTML page of the rows.
                string html = Write(ExportFormat.Html, new[] { "Filters: Options", "Filter Name: Volume:Calls" }, false, ".html");
                Assert.StartsWith("Filters: Options\r\nFilter Name: Volume:Calls\r\n\r\n<html>", html);
                Assert.Contains("<tr><th>Symbol</th><th>Quantity</th></tr>\r\n<tr><td>IBM</td><td>100</td></tr>\r\n<tr><td>MSFT</td><td>25</td></tr>\r\n</table>", html);
            });
        }
    }
}
