/*
 * Drives two account view models through real services against a local HTTP server. The positions
 * service first loads a portfolio reply into its cache, and the summary view model then reads one
 * account's positions from that cache. The balances view model gets a proxy context and the real
 * balances service, and its reaction to a failed reply is checked. Each test blocks on a
 * ManualResetEvent, set either by a completion callback or by a PropertyChanged handler. The wait
 * is capped at 20 seconds, so a service that never answers fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Accounts
{
    /// <summary>
    /// The account tools' view models as their services drive them: the account summary's positions
    /// from the positions cache, the balances tool on a failed balances reply. (The account browser's
    /// view model holds the view locator, whose WPF types Mono cannot load.)
    /// </summary>
    [Collection("Kali class factory")]
    public class AccountSummaryAndBalancesTests
    {
        /// <summary>A context view model whose BaseContext is a plain Context; every other member answers its default.</summary>
        private class ContextOnly : RealProxy
        {
            /// <summary>
            /// The one Context returned for every BaseContext read, so the view model sees the same
            /// instance on every call.
            /// </summary>
            private readonly Context _base = new Context();

            /// <summary>
            /// Passing the interface type lets GetTransparentProxy yield an object castable to
            /// IContextViewModel, with every call on it routed to Invoke.
            /// </summary>
            public ContextOnly() : base(typeof(IContextViewModel)) { }

            public override IMessage Invoke(IMessage msg)
            {
                // Calls through the transparent proxy arrive as method-call messages, and property
                // reads appear under their accessor names, which is why the getter is matched as
                // get_BaseContext.
                var call = (IMethodCallMessage)msg;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                // Value-typed members answer a fresh default instance rather than null, while void
                // and reference-typed members answer null: a bool getter gives false and a string
                // getter gives null.
                object value = call.MethodName == "get_BaseContext" ? _base
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // The ReturnMessage hands the value back as the intercepted call's result, with no
                // out arguments.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheAccountSummaryShowsTheAccountsPositionsFromThePositionsCache()
        {
            // Two accounts with one position each; the second account holds IBM at quantity -5,
            // and the summary must pick it out by account number.
            const string reply =
                "<positions xmlns='http://xmlns.tellevex.com/ralrivik/at/position/2009/11/config'>" +
                "<account><number>X10000001</number>" +
                "<position><financialInstrument><symbol>AAPL</symbol></financialInstrument><quantity>100</quantity></position></account>" +
                "<account><number>X10000002</number>" +
                "<position><financialInstrument><symbol>IBM</symbol></financialInstrument><quantity>-5</quantity></position></account>" +
                "</positions>";
            // Every request gets this same body, and the server records each call it receives.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("PositionsService", server, "PortfolioPositionsEndPoint", "portfolio");
                IPositionsService positions = new PositionsService(setup.Configuration, setup.Log);
                var loaded = new ManualResetEvent(false);
                // Requests the whole portfolio once so the service caches it; the callback only
                // signals completion, and the test reads the cache through the view model
                // afterwards.
                new Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(null, r => loaded.Set()).Invoke(positions);
                Assert.True(loaded.WaitOne(20000), "the portfolio never loaded");

                // Only the configuration, the positions service and the log are supplied, so the
                // summary must find positions through the positions service alone.
                var summary = new AccountSnapshotViewModel(null, null, setup.Configuration, positions, null, setup.Log);
                summary.ToolLayoutProperties.ToolContext = new Context();
                // Assigning AccountData chooses which cached account the summary shows; with the
                // second account chosen, only the IBM position should appear.
                summary.AccountData = new Account { Number = "X10000002", Nickname = "Brokerage" };

                Assert.Equal("IBM", summary.Positions.Single().Symbol);
                // A single recorded call shows that the summary read the cached portfolio instead
                // of asking the server again.
                Assert.Single(server.Calls);
            }
        }

        /// <summary>
        /// A failed balances reply hands back the account's empty cache entry: the tool reports the
        /// data error instead of showing its zeros.
        /// </summary>
        [Fact]
        public void AFailedBalancesReplyShowsTheDataErrorNotEmptyBalances()
        {
            // A reply carrying only a status and no balance data, which this test treats as the
            // failed case.
            const string reply = "<PSL36XR_RESPONSE><PSL_RESPONSE><PSL_STATUS>2</PSL_STATUS></PSL_RESPONSE></PSL36XR_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup(typeof(QuoteTestConfigLog));
                // Routes the balances service through one POST endpoint on the local server; the
                // template wraps the request XML in a REQUEST_XML form field, and replies pass
                // through the CoreXmlBinding filter.
                setup.Set("BalancesService", "endpoints", "MauiPassthroughEndpoint");
                setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                    "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                // SessionModelData is lazy, so the session model is built from the same
                // configuration only when the service first reads it.
                var service = new BalancesService(setup.Configuration, setup.Log, new UserConfigurationModel())
                {
                    SessionModelData = new Lazy<SessionModel>(() => new SessionModel(setup.Configuration))
                };
                // The view model gets the proxy context, an inert trading profile service and one
                // local Context, and receives its services wrapped in Lazy.
                var balances = new BalancesViewModel((IContextViewModel)new ContextOnly().GetTransparentProxy(), new UserConfigurationModel())
                {
                    BalanceService = new Lazy<IBalancesService>(() => service),
                    TradingProfileService = new Lazy<ITradingProfileService>(() => InertProxy<ITradingProfileService>.Create()),
                    LocalContext = new List<Context> { new Context() }
                };
                var answered = new ManualResetEvent(false);
                // Either property change counts as the reply having been handled. The handler is
                // attached before SelectedAccount is set, so the change cannot be missed.
                balances.PropertyChanged += (s, e) => { if (e.PropertyName == "ShowDataError" || e.PropertyName == "Balances") answered.Set(); };

                // Selecting an account is what starts the balances request.
                balances.SelectedAccount = new Account { Number = "X12345678", AccountType = "0", Indicators = new AccountIndicators() };

                Assert.True(answered.WaitOne(20000), "the balances never came back");
                // The failed reply must raise the data error and leave Balances null instead of
                // showing an empty set of zero values.
                Assert.True(balances.ShowDataError);
                Assert.Null(balances.Balances);
            }
        }
    }
}
