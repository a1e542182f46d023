/*
 * Tests the watch list edit dialog's view model and the watch list settings pane. Open builds the
 * edit model with a context naming the list to edit (null for a new list) and one row per symbol,
 * then activates it. Save runs a command and waits for IsBusy to fall back to false. Service
 * points the list and modify endpoints of WatchListService at the local server, whose canned reply
 * is Lists. ListsOnly implements both service interfaces but answers only the watch list request,
 * so the settings pane runs without a server.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Accounts
{
    /// <summary>
    /// The create/edit watch list dialog's view model against WatchListService and a server on
    /// 127.0.0.1 that answers the list and modify calls.
    /// </summary>
    [Collection("Kali class factory")]
    public class WatchListEditTests
    {
        /// <summary>
        /// The canned reply holds one list, Tech, with id 77, and the server returns it for every
        /// call.
        /// </summary>
        private const string Lists = "<WatchlistResp ERROR='0'><Account><acctName>Tech</acctName><acctId>77</acctId></Account></WatchlistResp>";

        private static WatchListEditViewModel Open(IWatchListService service, WatchList toEdit, params string[] symbols)
        {
            // Each row has quantity 0 and a false flag; ActivatePane reads the list and rows from
            // the two context keys, so LocalContext must be set before activation.
            var vm = new WatchListEditViewModel(service, null, new UserConfigurationModel());
            var rows = symbols.Select(s => new CustomWatchListItemData(null, new WatchListItem { Symbol = s, Quantity = 0 }, false)).ToList();
            vm.LocalContext = new List<Context> { new Context { ["WatchListToEdit"] = toEdit, ["WatchListEditItems"] = rows } };
            vm.ActivatePane();
            return vm;
        }

        private static void Save(WatchListEditViewModel vm, System.Windows.Input.ICommand command)
        {
            var done = new ManualResetEvent(false);
            // Subscribing before Execute means the change from busy to idle made by the command is
            // caught, even if it happens quickly.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBusy" && !vm.IsBusy) done.Set(); };
            command.Execute(null);
            Assert.True(done.WaitOne(20000), "the save never finished");
        }

        private static IWatchListService Service(LocalServer server)
        {
            var setup = new CoreServiceSetup();
            // Endpoints takes name/path pairs: WatchListEndpoint at "watchlists" and
            // WatchListModifyEndpoint at "watchlists/modify".
            setup.Endpoints("WatchListService", server, "WatchListEndpoint", "watchlists", "WatchListModifyEndpoint", "watchlists/modify");
            return new WatchListService(setup.Configuration, setup.Log);
        }

        /// <summary>
        /// The save the dialog makes once the name is accepted: a new list goes out as an add with
        /// its rows, an edited list as an edit of its id without the row whose symbol was cleared.
        /// (The server's answer is applied on the UI thread (UISync), which Mono cannot provide, so
        /// the requests are what is seen.)
        /// </summary>
        [Fact]
        public void AListCreatedWithTwoSymbolsThenOneClearedSendsAddThenEditXml()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = Lists }))
            {
                IWatchListService service = Service(server);

                var create = Open(service, null, "AAPL", "MSFT");
                // The name is padded with spaces; the add request carries it trimmed.
                create.WatchListName = " Growth ";
                Save(create, create.UpdateWatchListCommand);

                var edit = Open(service, new WatchList { SequenceId = "77", Name = "Growth" }, "AAPL", "MSFT");
                // Clearing the symbol, without removing the row, is enough to drop that row from
                // the edit request.
                edit.WatchListItems.First(i => i.Symbol == "MSFT").Symbol = string.Empty;
                Save(edit, edit.UpdateWatchListCommand);

                // Only modify calls are kept; each body is form data starting "XMLDATA=", and the
                // prefix is cut off to leave the XML.
                var modify = server.Calls.Where(c => c.Path.EndsWith("modify")).Select(c => c.Body.Substring("XMLDATA=".Length)).ToList();
                Assert.Equal(2, modify.Count);
                Assert.StartsWith("<EditWatchlist tran=\"add\"><acctName>Growth</acctName>", modify[0]);
                // Splitting on "<position>" yields one more piece than there are occurrences, so a
                // result of 2 means both rows went into the add.
                Assert.Equal(2, modify[0].Split(new[] { "<position>" }, System.StringSplitOptions.None).Length - 1);
                Assert.StartsWith("<EditWatchlist tran=\"edit\"><acctId>77</acctId><acctName>Growth</acctName>", modify[1]);
                Assert.Contains("<symbol>AAPL</symbol>", modify[1]);
                Assert.DoesNotContain("MSFT", modify[1]);
            }
        }

        [Fact]
        public void AnEmptyNameOrNoSymbolIsRefusedWithoutAskingTheServer()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = Lists }))
            {
                var vm = Open(Service(server), null, "AAPL");
                // A name made only of spaces counts as no name.
                vm.WatchListName = "  ";
                Save(vm, vm.TryUpdateWatchListCommand);
                Assert.Equal(WatchListError.NoWatchListNameEntered, vm.SaveError);

                // Passing no symbols leaves the row list empty.
                var empty = Open(Service(server), null);
                empty.WatchListName = "Growth";
                Save(empty, empty.TryUpdateWatchListCommand);
                Assert.Equal(WatchListError.NoSymbolEntered, empty.SaveError);
                // Neither refusal reached the server, not even the list endpoint.
                Assert.Empty(server.Calls);
            }
        }

        /// <summary>
        /// Answers the list request at once with the given lists and leaves the rest unanswered.
        /// </summary>
        private class ListsOnly : IWatchListService, IAccountService
        {
            /// <summary>
            /// The lists are fixed at construction and returned on every watch list request.
            /// </summary>
            private readonly ReadOnlyObservableCollection<WatchList> _lists;
            public ListsOnly(params WatchList[] lists) { _lists = new ReadOnlyObservableCollection<WatchList>(new ObservableCollection<WatchList>(lists)); }
            /// <summary>
            /// The event accessors do nothing, so handlers are never stored or raised.
            /// </summary>
            public event System.EventHandler WatchListsChangedEvent { add { } remove { } }
            public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> request)
            {
                // Completes the request synchronously with success; the other Execute overloads
                // never complete their requests.
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<WatchList>> { Status = ResponseStatusCode.Success, Response = _lists });
            }
            public void Execute(Request<WatchListRequest, ResponseWrapper<bool>> request) { }
            public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> request) { }
            public void Execute(Request<AccountFilterRequest, ResponseWrapper<System.ComponentModel.ICollectionView>> request) { }
            public void Execute(Request<string, ResponseWrapper<Account>> request) { }
            public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> request) { }
        }

        /// <summary>
        /// The column settings pane opened for a custom list that has since been renamed or
        /// deleted opens with nothing selected.
        /// </summary>
        [Fact]
        public void TheSettingsPaneOpensWithNothingSelectedForAListThatIsGone()
        {
            var setup = new CoreServiceSetup();
            var service = new ListsOnly(new WatchList { SequenceId = "77", Name = "Tech" });
            // The same object is composed into the container as IAccountService and also passed to
            // the pane's constructor as the watch list service.
            setup.Container.ComposeExportedValue<IAccountService>(service);
            var settings = new WatchlistSettingsViewModel(null, null, service, null);
            // The context asks for a custom list named Growth, which is not among the service's
            // lists.
            settings.LocalContext = new List<Context> { new Context { ["AccountBrowserItemType"] = WatchListType.CustomList, ["SelectedWatchListName"] = "Growth" } };

            settings.ActivatePane();

            // With no list matching the name, the pane is disabled and its menu root shows the
            // selection prompt.
            Assert.False(settings.IsEnabled);
            Assert.Equal("Select Account / Watch List", settings.WatchListMenuItems.RootItem.Text);
        }
    }
}
