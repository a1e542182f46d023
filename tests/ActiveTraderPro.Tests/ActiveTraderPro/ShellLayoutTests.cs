/*
 * Composes the layout service, the tool window layout and Context with a recording log and inert
 * proxies for the remaining services, then shows the shell on an STA thread. It runs the layout
 * menu's new-layout command, answers the name prompt from a queued dispatcher callback, and checks
 * that the named layout becomes current, takes a tool and logs no error.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.CommonUI;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Start
{
    /// <summary>The shell window with the program's layout service, on a storage that holds no layouts.</summary>
    [Collection("Kali class factory")]
    public class ShellLayoutTests
    {
        [PresentationCoreFact]
        public void ANewLayoutFromTheLayoutMenuIsCurrentAndTakesTools()
        {
            // OnStaThread runs the body on a background STA thread with the invariant culture,
            // fails if it takes over a minute, and rethrows the body's exception here.
            ExportManagerTests.OnStaThread(NewLayoutFromTheLayoutMenu);
        }

        /// <summary>
        /// Static, with the shell handed on as an object: the test assembly's types and signatures
        /// are read under Mono too, where none may name a WPF window.
        /// </summary>
        private static void NewLayoutFromTheLayoutMenu()
        {
            var log = new RecordingLog();
            var container = new CompositionContainer(new TypeCatalog(typeof(LayoutService), typeof(ToolWindowLayout), typeof(Context)), true);
            container.ComposeExportedValue<ILog>(log);
            container.ComposeExportedValue(InertProxy<IViewLocator>.Create());
            container.ComposeExportedValue(InertProxy<ILayoutStorageService>.Create());
            container.ComposeExportedValue(InertProxy<ILayoutPreferences>.Create());
            container.ComposeExportedValue(InertProxy<IGlobalPreferences>.Create());
            // Assigned before the shell is built, so the class factory already hands out this
            // container's parts; the shared xUnit collection keeps tests that set this static from
            // running in parallel.
            ClassFactory.Container = container;
            var shell = new ShellView(new SequenceRunner(() => { }, () => { }));
            shell.Show();

            // Queued before the command, because the command blocks in the prompt's modal loop;
            // that loop runs this Background callback once the prompt is up.
            shell.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action<object>(NameTheLayout), shell);
            // Reads the private field by reflection; if it is renamed, GetField returns null and
            // GetValue throws.
            var menu = (LayoutMenuItems)typeof(ShellView).GetField("_layoutMenuItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shell);
            menu.OnCreateNewLayout();

            var layouts = (ILayoutService)shell.DataContext;
            Assert.Equal("Mine", layouts.CurrentLayout.Properties.Name);
            var tool = new UserControl();
            layouts.AddUIComponent(tool, new HistoryControlProperties());
            // A parent shows the new layout placed the tool inside an element.
            Assert.NotNull(tool.Parent);
            Assert.Empty(log.Errors);
        }

        /// <summary>The name prompt opens over the shell; it is given a name and OK.</summary>
        private static void NameTheLayout(object shell)
        {
            // Assumes the prompt is the only window the shell owns, and that its TextBox is the
            // first child of its StackPanel.
            Window prompt = ((Window)shell).OwnedWindows[0];
            ((TextBox)((StackPanel)prompt.Content).Children[0]).Text = "Mine";
            // Setting DialogResult closes the modal prompt and lets OnCreateNewLayout go on.
            prompt.DialogResult = true;
        }
    }
}
