using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionChain
{
    /// <summary>
    /// The option chain of a symbol as the program's quote service and the gateway stand-in give
    /// it, in a domain whose configuration names the test's records file.
    /// </summary>
    public class ChainQuotesRunner : QuoteServiceRunner
    {
        /// <summary>The shell's context view model as the chain tool uses it: a plain BaseContext.</summary>
        private class ContextOnly : RealProxy
        {
            private readonly Context _base = new Context();

            public ContextOnly() : base(typeof(IContextViewModel)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object value = call.MethodName == "get_BaseContext" ? _base : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The bid and ask columns and the rows the option chain tool shows once a symbol is
        /// entered, placed where the window host puts it and on the strategy chosen from its menu,
        /// as "expiry strike primary-bid/ask[ secondary-bid/ask]"; docked, also all its columns and
        /// whether an offset strategy's offset menu is in its overflow menu.
        /// </summary>
        public string[] ChainTool(string symbol, OptionStrategy strategy = OptionStrategy.CallsAndPuts, ToolPlacement location = ToolPlacement.Normal)
        {
            var service = Start(null);
            WaitFor(() => service.IsConnected);
            var container = new CompositionContainer(new TypeCatalog(typeof(OptionChainViewModel), typeof(OptionChainPreferences), typeof(OptionChainService), typeof(SequenceUtility)), ClassFactory.Container);
            container.ComposeExportedValue(InertProxy<IExportManager>.Create());
            container.ComposeExportedValue((IContextViewModel)new ContextOnly().GetTransparentProxy());
            ClassFactory.Container = container;
            var tool = (OptionChainViewModel)container.GetExportedValue<IOptionChainViewModel>();
            // The strike rows under the expiration's group row, by strike.
            Func<string[]> rows = () => tool.OptionChainDisplay.Where(row => !(row is GroupingOptionChainItemData)).OrderBy(row => row.StrikePriceSortField).Select(row => string.Format("{0:yyyy-MM-dd} {1} {2}/{3}", row.ExpirationDate, row.StrikePrice,
                row.PrimaryBidPrice, row.PrimaryAskPrice) + (tool.DisplayColumns.Contains("SecondaryOption.BidPrice") ? string.Format(" {0}/{1}", row.SecondaryBidPrice, row.SecondaryAskPrice) : "")).ToArray();
            using (new ImmediateUIThread())
            {
                // Opened as the layout opens a tool, then asked for the symbol.
                tool.LocalContext = new List<Context> { new Context() };
                tool.ActivatePane();
                tool.GoCommand.Execute(symbol);
                WaitFor(() => rows().Length > 0 && !rows().Any(row => row.Contains("--")));
                // Docked as the window host docks a tool, then the strategy chosen from its menu.
                tool.ToolLayoutProperties.Location = location;
                tool.StrategyFilters.SelectStrategy(strategy);
                WaitFor(() => rows().Length > 0 && !rows().Any(row => row.Contains("--")));
                var columns = ((IEnumerable<string>)tool.DisplayColumns ?? new string[0]).Where(column => column.EndsWith("BidPrice") || column.EndsWith("AskPrice"));
                var shown = new[] { string.Join(",", columns) }.Concat(rows()).ToList();
                if (location == ToolPlacement.Normal)
                    return shown.ToArray();
                shown.Add(string.Join(",", tool.DisplayColumns));
                tool.StrategyFilters.SelectStrategy(OptionStrategy.Butterfly);
                shown.Add("offset menu in the overflow menu: " + tool.IsOverflowOffsetFilterVisible);
                return shown.ToArray();
            }
        }
    }

    /// <summary>
    /// The option chain's back end as the chain view model asks it: OptionChainService against
    /// the spread, expiration and P&amp;L chart endpoints, answered by a listener on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class OptionChainTests
    {
        private const string SpreadReply =
            "<optionChain><underlying symbol='SPY'/><strategy name='Vertical' legs='2'/>" +
            "<spreadGroup><spread subtype='Call'>" +
            "<leg contract='SPY 250117C500' subtype='Call' day='17' month='1' year='2025' strike='500' buyRatio='1'/>" +
            "<leg contract='SPY 250117C505' subtype='Call' day='17' month='1' year='2025' strike='505' buyRatio='-1'/>" +
            "</spread></spreadGroup>" +
            "<months selectedDay1='17' selectedMonth1='1' selectedYear1='2025'/>" +
            "<expiration day='17' month='1' year='2025'/><expiration day='21' month='2' year='2025'/>" +
            "<ranges selected='5'><range size='5'/><range size='10'/></ranges><moneyFilters Selected='All'/></optionChain>";

        private const string ChartReply =
            "<chartData><symbol contract='SPY 250117C500' quantity='1'/><symbol contract='SPY 250117C505' quantity='-1'/>" +
            "<chart type='THEOPL'><yAxis value='DELTA' currentYValue='0.21'/><yAxis value='GAMMA' currentYValue='0.02'/>" +
            "<yAxis value='THETA' currentYValue='-0.05'/><yAxis value='VEGA' currentYValue='0.11'/><yAxis value='RHO' currentYValue='0.01'/>" +
            "<series daysToExp='0'><point x='495' y='-200'/><point x='500' y='-200'/><point x='505' y='300'/><point x='510' y='300'/></series>" +
            "<points><point x='502' y='0'/></points></chart></chartData>";

        private static TResult Ask<TParams, TResult>(Func<LocalServer.Call, string> reply, TParams parameters, out List<LocalServer.Call> calls)
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply(call) }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("OptionChainService", server,
                    "OptionChainSpreadDataEndpoint", "spread",
                    "OptionChainExpirationDateEndpoint", "expirations",
                    "OptionChainPLChartDataEndpoint", "plchart");
                setup.Set("Dalbebex", "userId", "trader", "password", "secret");
                // The service's values go into the query, as the program's endpoints name them.
                setup.Set("OptionChainSpreadDataEndpoint", "url", server.BaseUrl + "spread?SYM=@SYM@&STRAT=@STRAT@&XP1=@XP1@&RNG=@RNG@&USRNAME=@USRNAME@",
                    "method", "GET", "responseFilters", "CoreXmlBinding");
                setup.Set("OptionChainPLChartDataEndpoint", "url", server.BaseUrl + "plchart?SYM=@SYM@&SYMTYP=@SYMTYP@&QTY=@QTY@",
                    "method", "GET", "responseFilters", "CoreXmlBinding");
                IService<TParams, TResult> service = (IService<TParams, TResult>)new OptionChainService(setup.Configuration, setup.Log);

                TResult result = default(TResult);
                var done = new ManualResetEvent(false);
                new Request<TParams, TResult>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the option chain service never answered");
                calls = server.Calls.ToList();
                return result;
            }
        }

        private static OptionLeg QuotedLeg(string contract, double bid, double ask)
        {
            return new OptionLeg { Contract = contract, OptionQuote = new Quote { Security = new Security { Symbol = contract }, BidPrice = bid, AskPrice = ask } };
        }

        [Fact]
        public void AVerticalSpreadGivesOneRowWithTheNetBidAndAskOfItsLegs()
        {
            List<LocalServer.Call> calls;
            var request = new SpreadDataRequest { Symbol = "SPY", StrategyName = "Vertical", Exchange = "", StartExpiryDate = "20250117", EndExpiryDate = "20250117", Offset = 5, StrikeFilter = "All" };
            var reply = Ask<SpreadDataRequest, ResponseWrapper<SpreadData>>(c => SpreadReply, request, out calls);

            Assert.Equal(ResponseStatusCode.Success, reply.Status);
            var data = reply.Response;
            Assert.Equal("SPY", data.Symbol);
            Assert.Equal(2, data.LegCount);
            Assert.Equal(new DateTime(2025, 1, 17), data.SelectedExpirationFilter);
            Assert.Equal(new[] { 5.0, 10.0 }, data.OffsetFilters);
            Assert.Contains("SYM=SPY&STRAT=Vertical&XP1=20250117&RNG=5&USRNAME=trader", Uri.UnescapeDataString(calls[0].Path));

            // The chain's legs carry the streamed quotes; the rows built from the spread groups
            // take them by contract.
            var legs = new Dictionary<string, OptionLeg>
            {
                { "-SPY 250117C500", QuotedLeg("-SPY 250117C500", 6.10, 6.30) },
                { "-SPY 250117C505", QuotedLeg("-SPY 250117C505", 3.20, 3.40) },
            };
            var rows = data.SpreadGroupList.ToOptionChainItems(OptionStrategy.Vertical, "", legs, new Quote { LastPrice = 502 });

            var side = rows[0].GetCallSide();
            Assert.Equal(2, side.Legs.Count);
            Assert.Equal(6.10 - 3.40, side.NetBidSpread, 6);
            Assert.Equal(6.30 - 3.20, side.NetAskSpread, 6);
        }

        [Fact]
        public void ARowOfAStrategyWithoutAModelOfItsOwnKeepsThatStrategy()
        {
            // Vertical takes the fallback single-leg model; as a multi-leg row it reports no
            // adjusted option even when a leg is adjusted.
            var leg = QuotedLeg("-SPY 250117C500", 6.10, 6.30);
            leg.IsAdjustedOption = true;
            var row = OptionChainItemDataFactory.GetItemData(OptionStrategy.Vertical, new Quote { LastPrice = 502 });
            row.FirstLeg = leg;

            Assert.Equal(OptionStrategy.Vertical, row.CurrentStrategy);
            Assert.False(row.IsAdjusted);
        }

        [Fact]
        public void AChosenRowGetsItsProfitAndLossPointsAndGreeksFromTheChartEndpoint()
        {
            List<LocalServer.Call> calls;
            var request = new PLChartDataRequest { Contracts = new List<string> { "SPY 250117C500", "SPY 250117C505" }, Strategy = OptionStrategy.Vertical, NumberOfLegs = 2, BuyRatio = "1,-1" };
            var reply = Ask<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>(c => ChartReply, request, out calls);

            Assert.Equal(ResponseStatusCode.Success, reply.Status);
            var data = reply.Response;
            Assert.Equal(0.21, data.Delta);
            Assert.Equal(-0.05, data.Theta);
            Assert.Equal(0.11, data.Vega);
            // The point of interest (the break-even) is merged into the series in price order.
            Assert.Equal(new[] { 495.0, 500, 502, 505, 510 }, data.DataPoints.Select(p => p.X).ToArray());
            Assert.Contains("SYMTYP=O,O&QTY=1,-1", Uri.UnescapeDataString(calls[0].Path));

            data.InitializePlotPoints();
            Assert.True(data.DataPoints.Single(p => p.X == 502).IsBreakeven);
            Assert.True(data.DataPoints.First(p => p.Y == 300).IsMax);
            Assert.True(data.DataPoints.First(p => p.Y == -200).IsMin);
            Assert.Equal("502.00", data.BreakEvenString);
        }

        /// <summary>
        /// IBM and its chain of two strikes, a call and a put each, in one expiry: each option
        /// with its FLI, class, bid and ask, the put's a dollar above the call's.
        /// </summary>
        private static string ChainRecords(DateTime expiry)
        {
            return "IBM,5100,2\nIBM,5203,CS\nIBM,12,151.25\nIBM,0,151.20\nIBM,5,151.30\n" + string.Concat(
                from type in new[] { "C", "P" }
                from strike in new[] { 145, 150 }
                let key = string.Format("IBM@139/IBM/{0:yyMMdd}{1}{2:00000000}.O", expiry, type, strike * 1000)
                select string.Format("{0},5100,5\n{0},5203,OPT\n{0},0,{1}.20\n{0},5,{1}.60\n", key, strike / 10 + (type == "P" ? 1 : 0)));
        }

        private static T OnRecords<T>(string records, Func<ChainQuotesRunner, T> run)
        {
            string file = Path.Combine(Path.GetTempPath(), "quotes-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, records);
            try
            {
                using (var session = QuoteStreamFixture.Session())
                    return run(ConfiguredDomain.Create<ChainQuotesRunner>(ConfiguredDomain.WriteConfig(QuoteStreamFixture.GatewayKeys(file, session))));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [PresentationCoreFact]
        public void TheChainToolAskedForASymbolShowsEachLegsBidAndAsk()
        {
            var expiry = DateTime.Today.AddDays(30);
            var rows = OnRecords(ChainRecords(expiry), runner => runner.ChainTool("IBM"));

            Assert.Equal(new[] { "PrimaryOption.BidPrice,PrimaryOption.AskPrice,SecondaryOption.BidPrice,SecondaryOption.AskPrice",
                expiry.ToString("yyyy-MM-dd") + " 145 14.20/14.60 15.20/15.60", expiry.ToString("yyyy-MM-dd") + " 150 15.20/15.60 16.20/16.60" }, rows);
        }

        [PresentationCoreFact]
        public void TheChainToolOnPutsShowsThePutLegsAndDockedInASideBarItsDockedColumnsAndOffsetMenu()
        {
            var expiry = DateTime.Today.AddDays(30);
            var puts = OnRecords(ChainRecords(expiry), runner => runner.ChainTool("IBM", OptionStrategy.Puts));
            var docked = OnRecords(ChainRecords(expiry), runner => runner.ChainTool("IBM", OptionStrategy.CallsAndPuts, ToolPlacement.RightDock));

            Assert.Equal(new[] { "PrimaryOption.BidPrice,PrimaryOption.AskPrice",
                expiry.ToString("yyyy-MM-dd") + " 145 15.20/15.60", expiry.ToString("yyyy-MM-dd") + " 150 16.20/16.60" }, puts);
            Assert.Equal(new[] { "PrimaryOption.BidPrice,PrimaryOption.AskPrice,SecondaryOption.BidPrice,SecondaryOption.AskPrice",
                expiry.ToString("yyyy-MM-dd") + " 145 14.20/14.60 15.20/15.60", expiry.ToString("yyyy-MM-dd") + " 150 15.20/15.60 16.20/16.60",
                "PrimaryOption.CMenu,PrimaryOption.BidPrice,PrimaryOption.AskPrice,StrikePrice,SecondaryOption.CMenu,SecondaryOption.BidPrice,SecondaryOption.AskPrice",
                "offset menu in the overflow menu: True" }, docked);
        }

        [Fact]
        public void APutsChainBuildsItsRowsFromThePutLegsOnly()
        {
            var call = QuotedLeg("-IBM250117C145", 14.20, 14.60);
            var put = QuotedLeg("-IBM250117P145", 15.20, 15.60);
            call.SubType = "Call";
            put.SubType = "Put";
            var rows = new Dictionary<string, OptionLeg> { { call.Contract, call }, { put.Contract, put } }.ToOptionChainItemDataList(new Quote { LastPrice = 150 }, OptionStrategy.Puts);

            Assert.Equal(new[] { put.Contract }, rows.SelectMany(row => row.OptionSide.Legs).Select(leg => leg.Contract));
        }

        [Fact]
        public void TheChainSettingsWithAStoredUndefinedExpirationFilterShowNextThreeMonthsAndSave()
        {
            // The stored expiration filter 0 is ExpirationDateFilter.Undefined, which no menu item
            // carries.
            var saved = new Dictionary<string, object>();
            var preferences = InertProxy<IOptionChainPreferences>.Create(call =>
            {
                if (call.MethodName.StartsWith("set_"))
                    saved[call.MethodName.Substring(4)] = call.InArgs[0];
                return call.MethodName == "get_PreferenceData" ? new OptionChainPreferencesData() :
                    call.MethodName == "get_DefaultStrategy" ? (object)(int)OptionStrategy.CallsAndPuts : null;
            });
            var settings = new OptionChainSettingsViewModel(preferences, InertProxy<IPreferenceService>.Create(), InertProxy<IOptionChainService>.Create());

            Assert.Equal("Next 3 Months", settings.ExpirationFilters.RootItem.Text);
            Assert.True(settings.UpdatePreference());
            Assert.Equal((int)ExpirationDateFilter.Next3Months, saved["DefaultExpirationFilter"]);
        }

        [Fact]
        public void AnExpirationDateNotWrittenAsYearMonthDayFailsTheWholeReply()
        {
            List<LocalServer.Call> calls;
            var good = Ask<string, ResponseWrapper<List<ExpirationData>>>(
                c => "<expirations><expiration value='20250117' code='M'/><expiration value='20250124' code='W'/></expirations>", "SPY", out calls);
            Assert.Equal(ResponseStatusCode.Success, good.Status);
            Assert.Equal(ExpirationType.Weekly, good.Response[1].Type);

            var bad = Ask<string, ResponseWrapper<List<ExpirationData>>>(
                c => "<expirations><expiration value='2025-01-17' code='M'/></expirations>", "SPY", out calls);
            Assert.Equal(ResponseStatusCode.Failure, bad.Status);
            Assert.Null(bad.Response);
        }
    }
}
