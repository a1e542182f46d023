/*
 * Drives the account browser's Watch Lists menu through a real WatchListService against a
 * LocalServer. The server answers list fetches with one list and every modify call with an
 * acceptance. The browser loads the menu when its pane activates, then an add and a delete are
 * sent through the service alone. The test expects the menu to follow each change without any call
 * on the browser itself. Menu updates arrive asynchronously, so every check polls through
 * WaitForMenu.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Accounts
{
    /// <summary>
    /// The account browser's Watch Lists menu against WatchListService and a server on 127.0.0.1
    /// that holds the list "Tech" and accepts every change.
    /// </summary>
    [Collection("Kali class factory")]
    public class AccountBrowserWatchListTests
    {
        /// <summary>
        /// List fetches get this body, which holds the single list "Tech".
        /// </summary>
        private const string Lists = "<Watchlists xmlns='http://xmlns.example/ralrivik/at/watchlist/2009/12'>" +
                                     "<Watchlist><sequenceId>77</sequenceId><name>Tech</name></Watchlist></Watchlists>";
        /// <summary>
        /// Modify calls get this reply, whatever the operation.
        /// </summary>
        private const string Accepted = "<WatchlistResp ERROR='0'><Account><acctName>Growth</acctName><acctId>78</acctId></Account></WatchlistResp>";

        private static void WaitForMenu(AccountBrowserViewModel browser, params string[] names)
        {
            Func<string[]> shown = () => browser.AccountBrowserMenuItems.CustomWatchListsMenuItems.Items.Select(item => item.Text).ToArray();
            // This polls up to 400 × 50 ms = 20 seconds. The comparison is order-sensitive, so the
            // menu must show the names exactly in the order given.
            for (int i = 0; i < 400 && !shown().SequenceEqual(names); i++)
                Thread.Sleep(50);
            Assert.Equal(names, shown());
        }

        private static void Change(IWatchListService service, WatchListOperationType operation, WatchList list)
        {
            // No callback is passed, so the test sees the result only through the menu changing.
            new Request<WatchListRequest, ResponseWrapper<bool>>(new WatchListRequest { Operation = operation, WatchList = list }, null).Invoke(service);
        }

        [PresentationCoreFact]
        public void AListCreatedThenDeletedComesAndGoesInTheMenu()
        {
            // The server chooses its reply by path: paths ending in "modify" get Accepted, and all
            // others get Lists.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("modify") ? Accepted : Lists }))
            using (new ImmediateUIThread())
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("WatchListService", server, "WatchListEndpoint", "watchlists", "WatchListModifyEndpoint", "watchlists/modify");
                var service = new WatchListService(setup.Configuration, setup.Log);
                // Only the watch-list service and the configuration are real. The account service
                // is an inert proxy and the other two arguments are null.
                var browser = new AccountBrowserViewModel(null, null, InertProxy<IAccountService>.Create(), service, setup.Configuration);
                browser.ActivatePane();
                WaitForMenu(browser, "Tech");

                var growth = new WatchList { Name = "Growth", WatchListItems = new ObservableCollection<WatchListItem> { new WatchListItem { Symbol = "IBM" } } };
                Change(service, WatchListOperationType.Add, growth);
                // After the add, the menu is expected to show both lists, with "Growth" ahead of
                // "Tech".
                WaitForMenu(browser, "Growth", "Tech");

                // Deleting the same list object should return the menu to the single list from the
                // server.
                Change(service, WatchListOperationType.Delete, growth);
                WaitForMenu(browser, "Tech");
            }
        }
    }
}
