using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The multi-leg ticket opened from the option chain's Net Bid or Net Ask cell. The ticket's
    /// Trade holds WPF collection views, which Mono cannot load; the leg actions a strategy ties
    /// together load there.
    /// </summary>
    [Collection("Kali class factory")]
    public class MultiLegTicketSeedingTests
    {
        /// <summary>An object of interface T that answers each call through the test's function (a default for null).</summary>
        private class Answering<T> : RealProxy
        {
            private readonly Func<IMethodCallMessage, object> _answer;

            private Answering(Func<IMethodCallMessage, object> answer) : base(typeof(T)) { _answer = answer; }

            public static T Create(Func<IMethodCallMessage, object> answer) { return (T)new Answering<T>(answer).GetTransparentProxy(); }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                var value = _answer(call) ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly List<Request<QuoteRequest, List<QuoteItem>>> _legQuotes = new List<Request<QuoteRequest, List<QuoteItem>>>();
        private Request<OptionChainRequest, List<OptionLeg>> _chainRequest;

        /// <summary>A quote service that keeps the option chain request and each quote subscription it is given.</summary>
        private IQuoteService RecordingQuoteService()
        {
            return Answering<IQuoteService>.Create(call =>
            {
                _chainRequest = call.InArgs.OfType<Request<OptionChainRequest, List<OptionLeg>>>().FirstOrDefault() ?? _chainRequest;
                _legQuotes.AddRange(call.MethodName == "Subscribe" ? call.InArgs.OfType<Request<QuoteRequest, List<QuoteItem>>>() : new Request<QuoteRequest, List<QuoteItem>>[0]);
                return null;
            });
        }

        /// <summary>IBM's chain: calls and puts at 145 and 150 for two expirations.</summary>
        private static List<OptionLeg> Chain()
        {
            return (from expiration in new[] { new DateTime(2027, 1, 15), new DateTime(2028, 1, 21) }
                    from subType in new[] { "Call", "Put" }
                    from strike in new[] { 145.0, 150.0 }
                    select new OptionLeg { ExpirationDate = expiration, SubType = subType, Strike = strike,
                        Contract = "IBM" + expiration.ToString("yyMMdd") + subType[0] + strike }).ToList();
        }

        /// <summary>
        /// The Net Ask cell of IBM's 2027 vertical call spread (calls and puts at 145 and 150 for
        /// two expirations) opens the ticket, as the chain builds its contexts: the underlying and
        /// strategy, then one context a leg of the row; then the chain arrives.
        /// </summary>
        private MLOTradeViewModel OpenTicketFromTheChainsNetAsk()
        {
            var chain = Chain();
            var shellContext = new Context();
            var container = new CompositionContainer(new TypeCatalog(typeof(QuotePreference), typeof(QuoteTestPreferenceStore), typeof(Context)), true);
            container.ComposeExportedValue<ILog>(new RecordingLog());
            container.ComposeExportedValue(RecordingQuoteService());
            container.ComposeExportedValue(Answering<IContextViewModel>.Create(call => call.MethodName == "get_BaseContext" ? shellContext : null));
            ClassFactory.Container = container;
            var ticket = new MLOTradeViewModel(InertProxy<IAccountService>.Create(), null, InertProxy<IBalancesService>.Create(),
                InertProxy<ITradeService>.Create(), InertProxy<IOptionChainService>.Create(), new RecordingLog());

            var seed = new Context { Symbol = "IBM" };
            seed["ContractName"] = "Option Chain";
            seed["MLOSeedBidOrAsk"] = "Ask";
            seed["MLOAction"] = "BuyToOpen";
            seed["ContextAction"] = OptionStrategy.Vertical.GetStringValue();
            seed["SeedOptionsIntoMLO"] = true;
            var contexts = new List<Context> { seed };
            foreach (var leg in chain.Where(l => l.SubType == "Call" && l.ExpirationDate.Year == 2027))
            {
                var legContext = new Context();
                legContext["MLOStrike"] = leg.Strike;
                legContext["MLOExpiration"] = leg.ExpirationDate;
                legContext["CallPut"] = leg.SubType == "Call" ? "C" : "P";
                contexts.Add(legContext);
            }
            ticket.LocalContext = contexts;
            ticket.ActivatePane();
            _chainRequest.InvokeComplete(chain);
            return ticket;
        }

        [PresentationCoreFact]
        public void TheChainsNetAskOpensATicketWhoseLegsKeepTheirStrikesOnceTheChainArrives()
        {
            MLOTradeViewModel ticket = OpenTicketFromTheChainsNetAsk();

            Assert.Equal("IBM", ticket.Symbol);
            Assert.Equal(new[] { "Call 2027-01-15 145 IBM270115C145", "Call 2027-01-15 150 IBM270115C150" },
                ticket.TradeLegs.Select(l => l.CallPut + " " + l.ExpirationDate.Value.ToString("yyyy-MM-dd") + " " + l.Strike + " " +
                    (l.OptionLeg == null ? "no contract" : l.OptionLeg.Contract)).ToArray());
        }

        [PresentationCoreFact]
        public void ALegsQuoteThatComesInAfterItsSubscriptionAnsweredPricesTheLeg()
        {
            MLOTradeViewModel ticket = OpenTicketFromTheChainsNetAsk();
            // Each leg's contract is streamed; the feed answers before it has a quote.
            var items = _legQuotes.Select(request =>
            {
                var item = new QuoteItem(request.RequestParams.SymbolList.Single());
                request.InvokeComplete(new List<QuoteItem> { item });
                return item;
            }).ToList();
            QuoteItem item150 = items.Last(item => item.Symbol == "IBM270115C150");

            item150.Quote = new Quote { BidPrice = 1.2, AskPrice = 1.4 };

            MLOTradeLeg leg150 = ticket.TradeLegs.Single(l => l.OptionLeg != null && l.OptionLeg.Contract == "IBM270115C150");
            Assert.Same(item150.Quote, leg150.OptionLeg.OptionQuote);
        }

        private static double?[] Net(MLOTradeViewModel ticket)
        {
            return new[] { ticket.NetBid, ticket.NetAsk }.Select(price => price.HasValue ? Math.Round(price.Value, 2) : price).ToArray();
        }

        [PresentationCoreFact]
        public void ALegsLaterBidAndAskMoveTheNet()
        {
            MLOTradeViewModel ticket = OpenTicketFromTheChainsNetAsk();
            // Buy 1 C145, sell 2 C150, then the legs' quotes stream in.
            MLOTradeLeg leg145 = ticket.TradeLegs.Single(l => l.OptionLeg.Contract == "IBM270115C145");
            MLOTradeLeg leg150 = ticket.TradeLegs.Single(l => l.OptionLeg.Contract == "IBM270115C150");
            leg145.Action = leg145.TradeActions.First(a => a.Code == "BOPEN");
            leg145.Quantity = 1;
            leg150.Action = leg150.TradeActions.First(a => a.Code == "SOPEN");
            leg150.Quantity = 2;
            var quotes = new Dictionary<string, Quote>
            {
                { "IBM270115C145", new Quote { BidPrice = 7.10, AskPrice = 7.40 } },
                { "IBM270115C150", new Quote { BidPrice = 4.20, AskPrice = 4.45 } }
            };
            // The underlying's own subscription (IBM) is left unanswered.
            foreach (var request in _legQuotes.Where(r => quotes.ContainsKey(r.RequestParams.SymbolList.Single())))
            {
                string contract = request.RequestParams.SymbolList.Single();
                request.InvokeComplete(new List<QuoteItem> { new QuoteItem(contract) { Quote = quotes[contract] } });
            }
            Assert.Equal(new double?[] { 1.00, 1.80 }, Net(ticket));

            // C145's new bid and ask, delivered as Quote.Dispose hands them to the UI thread (no
            // WPF application runs here).
            Quote quote145 = quotes["IBM270115C145"];
            quote145.BidPrice = 7.50;
            quote145.AskPrice = 7.80;
            var publish = (PropertyChangedEventHandler)typeof(Quote).GetField("_propertyChangedEventHandlerValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(quote145);
            publish(quote145, new PropertyChangedEventArgs("Bid"));
            publish(quote145, new PropertyChangedEventArgs("Ask"));

            Assert.Equal(new double?[] { 0.60, 1.40 }, Net(ticket));
        }

        private readonly List<Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>> _profitLossRequests =
            new List<Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>>();

        /// <summary>The login's account list: one tradable account of option level C, with the given indicators.</summary>
        private static string AccountList(string accountIndicators)
        {
            return "<accountList xmlns='http://xmlns.example/ralrivik/at/accountlist/2009/11' xmlns:p='http://xmlns.example/ralrivik/at/cdm/person/2009/11'" +
                " xmlns:a='http://xmlns.example/ralrivik/at/cdm/accounts/2009/11'><timestamp>2025-07-01T09:00:00</timestamp>" +
                "<p:entitlementInfo><p:ATP>true</p:ATP></p:entitlementInfo><p:account><a:number>X12345678</a:number><a:OLTXType>0</a:OLTXType>" +
                "<a:tradable>true</a:tradable><a:optionLevel>C</a:optionLevel>" + accountIndicators + "</p:account></accountList>";
        }

        /// <summary>
        /// The ticket composed as the program does, after the login: its account list and MLO verify
        /// endpoint (filling the given template) on the server; the P/L chart requests are kept.
        /// </summary>
        private MLOTradeViewModel ComposeTicket(LocalServer server, string verifyTemplate)
        {
            var setup = new CoreServiceSetup(typeof(MLOTradeViewModel), typeof(ContextViewModel), typeof(AccountService), typeof(TradeService),
                typeof(UserConfigurationModel), typeof(SessionModel), typeof(QuotePreference), typeof(QuoteTestPreferenceStore), typeof(Context));
            setup.Endpoints("AccountService", server, "AccountListEndpoint", "atp/accounts");
            setup.Set("TradeService", "endpoints", "MLOVerifyEndpoint");
            setup.Set("MLOVerifyEndpoint", "url", server.BaseUrl + "MLOVerifyEndpoint", "method", "POST", "responseFilters", "CoreXmlBinding", "template", verifyTemplate);
            setup.Container.ComposeExportedValue(RecordingQuoteService());
            setup.Container.ComposeExportedValue(Answering<IOptionChainService>.Create(call =>
            {
                _profitLossRequests.AddRange(call.InArgs.OfType<Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>>());
                return null;
            }));
            setup.Container.ComposeExportedValue(InertProxy<IGlobalPreferences>.Create());
            setup.Container.ComposeExportedValue(InertProxy<ITradePreferences>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IBalancesService>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IPositionsService>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IWatchListService>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IChartPreferences>.Create());
            setup.Container.ComposeExportedValue(InertProxy<ILayoutService>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IViewLocator>.Create());
            setup.Container.ComposeExportedValue(InertProxy<IOpenBrowserCommand>.Create());
            // The login's account list.
            CoreServiceSetup.Complete<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(
                (IService<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>)setup.Container.GetExportedValue<IAccountService>(), null);
            return (MLOTradeViewModel)setup.Container.GetExportedValue<IMLOTradeViewModel>();
        }

        /// <summary>The ticket activated on its contexts; then IBM's chain and quote (naming the security the order trades) come in.</summary>
        private void Activate(MLOTradeViewModel ticket, List<Context> contexts)
        {
            ticket.LocalContext = contexts;
            ticket.ActivatePane();
            _chainRequest.InvokeComplete(Chain());
            _legQuotes.First(request => request.RequestParams.SymbolList.Single() == "IBM").InvokeComplete(new List<QuoteItem>
                { new QuoteItem("IBM") { Quote = new Quote { Security = new Security { Symbol = "IBM", TradingSymbol = "IBM", Type = SecurityType.Equity, SCCode = "E" } } } });
        }

        private static string PostedVerify(LocalServer server)
        {
            for (int i = 0; i < 200 && server.Calls.Count(c => c.Path.EndsWith("MLOVerifyEndpoint")) == 0; i++)
                Thread.Sleep(100);
            return Uri.UnescapeDataString(server.Calls.Single(c => c.Path.EndsWith("MLOVerifyEndpoint")).Body);
        }

        /// <summary>
        /// A margin account of option level C (straddles) logs in; the ticket, composed as the
        /// program does, is seeded with IBM's 2027 straddle at 150, one contract of each leg
        /// bought to open. It offers the strategies of the account's level (the context menu's
        /// list, which holds the vertical spread), and Preview posts the multi-leg request.
        /// </summary>
        [PresentationCoreFact]
        public void AStraddleOnTheTicketPreviewsThroughTheMultiLegRequest()
        {
            string accounts = AccountList("<a:accountIndicators><a:isMarginAgreementSigned>true</a:isMarginAgreementSigned></a:accountIndicators>");
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("accounts") ? accounts : "<x/>" }))
            using (new ImmediateUIThread())
            {
                MLOTradeViewModel ticket = ComposeTicket(server,
                    "ACCT_TYPE=@ACCT_TYPE@&ACTION_1=@ACTION_1@&SYMBOL_1=@SYMBOL_1@&QTY_1=@QTY_1@&ACTION_2=@ACTION_2@&SYMBOL_2=@SYMBOL_2@&QTY_2=@QTY_2@&COMPLEX_TYPE=@COMPLEX_TYPE@");
                var seed = new Context { Symbol = "IBM" };
                seed["ContractName"] = "Option Chain";
                seed["ContextAction"] = OptionStrategy.Straddle.GetStringValue();
                var contexts = new List<Context> { seed };
                foreach (string callPut in new[] { "C", "P" })
                {
                    var legContext = new Context();
                    legContext["MLOStrike"] = 150.0;
                    legContext["MLOExpiration"] = new DateTime(2027, 1, 15);
                    legContext["CallPut"] = callPut;
                    legContext["MLOAction"] = "BOPEN";
                    legContext["MLOQuantity"] = 1;
                    contexts.Add(legContext);
                }
                Activate(ticket, contexts);

                Assert.Contains(OptionStrategy.VerticalSpread, ticket.AvailableStrategies);

                ticket.TradeItem.OrderType = Trade.AllOrderTypeList.First(o => o.Key == Trade.OrderTypes.NetDebit);
                ticket.AbsNetAmount = "7.30";
                ticket.TradeOrderCommand.Execute(null);
                Assert.Equal("ACCT_TYPE=M&ACTION_1=BOPEN&SYMBOL_1=IBM270115C150&QTY_1=1&ACTION_2=BOPEN&SYMBOL_2=IBM270115P150&QTY_2=1&COMPLEX_TYPE=ST", PostedVerify(server));
            }
        }

        /// <summary>
        /// On the ticket opened alone for IBM, a cash account of level C picks Vertical Spread from
        /// its list: the legs come up as a locked call and put. With the legs filled in, Net Debit
        /// is chosen from the ticket's order types and the amount typed, then corrected; Preview
        /// posts the debit, and each P/L chart reply is taken, though the strategy has no buy ratio.
        /// </summary>
        [PresentationCoreFact]
        public void AVerticalSpreadPickedFromTheListPreviewsItsDebitAndTakesItsProfitLossReplies()
        {
            string accounts = AccountList("<a:accountIndicators/>");
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("accounts") ? accounts : "<x/>" }))
            using (new ImmediateUIThread())
            {
                MLOTradeViewModel ticket = ComposeTicket(server, "ACCT_TYPE=@ACCT_TYPE@&ACTION_1=@ACTION_1@&SYMBOL_1=@SYMBOL_1@&QTY_1=@QTY_1@" +
                    "&ACTION_2=@ACTION_2@&SYMBOL_2=@SYMBOL_2@&QTY_2=@QTY_2@&DB_CR_EV_IND=@DB_CR_EV_IND@&NET_AMOUNT=@NET_AMOUNT@");
                Activate(ticket, new List<Context> { new Context { Symbol = "IBM" } });

                ticket.CurrentStrategy = ticket.AvailableStrategies.Single(s => s == OptionStrategy.VerticalSpread);
                Assert.Equal(new[] { "Call False", "Put False" }, ticket.TradeLegs.Select(l => l.CallPut + " " + l.CanChangeCallPut).ToArray());
                foreach (MLOTradeLeg leg in ticket.TradeLegs)
                {
                    leg.ExpirationDate = new DateTime(2027, 1, 15);
                    leg.Strike = leg.LegIndex == 0 ? "145" : "150";
                    leg.Action = leg.TradeActions.First(a => a.Code == (leg.LegIndex == 0 ? "BOPEN" : "SOPEN"));
                    leg.Quantity = 1;
                }
                var orderTypes = ticket.TradeItem.OrderTypeList.View.Cast<Trade.OrderTypeItem>().ToList();
                Assert.Equal(new[] { "DB", "CR", "EV" }, orderTypes.Select(o => o.Code).ToArray());
                ticket.TradeItem.OrderType = orderTypes.First(o => o.Key == Trade.OrderTypes.NetDebit);
                ticket.AbsNetAmount = "2.90";
                ticket.AbsNetAmount = "2.95";
                ticket.TradeOrderCommand.Execute(null);
                Assert.Equal("ACCT_TYPE=C&ACTION_1=BOPEN&SYMBOL_1=IBM270115C145&QTY_1=1&ACTION_2=SOPEN&SYMBOL_2=IBM270115P150&QTY_2=1" +
                    "&DB_CR_EV_IND=DB&NET_AMOUNT=2.95", PostedVerify(server));

                // Each amount asked for the P/L chart; the replies match the latest request.
                Assert.Equal(2, _profitLossRequests.Count);
                foreach (var request in _profitLossRequests)
                {
                    request.InvokeComplete(new ResponseWrapper<PLDiagramAndGreeksData>
                    {
                        Response = new PLDiagramAndGreeksData
                        {
                            Contracts = request.RequestParams.Contracts,
                            BuyRatio = request.RequestParams.BuyRatio.Split(',').ToList(),
                            DataPoints = new List<PLDiagramDataPoint> { new PLDiagramDataPoint(145, -295), new PLDiagramDataPoint(150, 205) }
                        }
                    });
                }
            }
        }

        [Fact]
        public void TheActionChosenOnOneLegPicksTheSameColumnOnEveryLegOfItsStrategy()
        {
            // A box fly's middle leg bought to open: the wings are sold to open.
            Assert.Equal(new[] { "SOPEN", "BOPEN", "SOPEN" }, MLOTradeHelper.GetLegActionsForStrategy(OptionStrategy.BoxFly, 1, "BOPEN"));
            // An action the leg does not offer, or a strategy whose legs are not tied, sets no other leg.
            Assert.Null(MLOTradeHelper.GetLegActionsForStrategy(OptionStrategy.BuyWrite, 0, "BOPEN"));
            Assert.Null(MLOTradeHelper.GetLegActionsForStrategy(OptionStrategy.Vertical, 0, "BOPEN"));
        }
    }
}
