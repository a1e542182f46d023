using System.Collections.Generic;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Browser
{
    public class BrowserHostTests
    {
        /// <summary>
        /// What the view locator does with the browser view's DataContext (SeedView, then
        /// ActivateView): it finds it as IActivate, hands it a copy of the context that the browser
        /// command built, and activates it; the page shown is that context's Url.
        /// </summary>
        [Fact]
        public void TheBrowserTakesItsPageAndTitleFromTheSeededContext()
        {
            var viewModel = new BrowserHostViewModel();
            var pane = Assert.IsAssignableFrom<IActivate>((object)viewModel);
            var context = new Context { Url = "http://127.0.0.1:8080/help/alerts.html" };
            context["BrowserTitle"] = "Help";

            pane.LocalContext = new List<Context> { context.Clone() };
            pane.ActivatePane();

            Assert.Equal("http://127.0.0.1:8080/help/alerts.html", viewModel.Url);
            Assert.Equal("Help", viewModel.ToolsInUseName);
        }
    }
}
