using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The multi-leg ticket opened from the option chain's Net Bid or Net Ask cell. (Its pane
    /// activation needs the shell's context view model, so the test flags the seed as the
    /// activation does and runs the seeding itself.)
    /// </summary>
    [Collection("Kali class factory")]
    public class MultiLegTicketSeedingTests
    {
        private static Context ChainLeg(double strike, string callPut)
        {
            var leg = new Context();
            leg["MLOStrike"] = strike;
            leg["MLOExpiration"] = new DateTime(2025, 1, 17);
            leg["CallPut"] = callPut;
            return leg;
        }

        [PresentationCoreFact]
        public void TheOptionChainsLegContextsSeedATwoLegTicket()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(QuotePreference), typeof(QuoteTestPreferenceStore), typeof(Context)), true);
            container.ComposeExportedValue<ILog>(new RecordingLog());
            container.ComposeExportedValue(InertProxy<IQuoteService>.Create());
            container.ComposeExportedValue(InertProxy<IContextViewModel>.Create());
            ClassFactory.Container = container;
            var ticket = new MLOTradeViewModel(InertProxy<IAccountService>.Create(), null, InertProxy<IBalancesService>.Create(),
                InertProxy<ITradeService>.Create(), InertProxy<IOptionChainService>.Create(), new RecordingLog());

            // A vertical call spread's Net Ask cell: the underlying and strategy, then one context a leg.
            var chain = new Context { Symbol = "SPY" };
            chain["MLOSeedBidOrAsk"] = "Ask";
            chain["MLOAction"] = "BuyToOpen";
            chain["ContextAction"] = OptionStrategy.Vertical.GetStringValue();
            chain["SeedOptionsIntoMLO"] = true;
            ticket.LocalContext = new List<Context> { chain, ChainLeg(500, "C"), ChainLeg(505, "C") };
            typeof(MLOTradeViewModel).GetField("_seedingOptions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ticket, true);
            typeof(MLOTradeViewModel).GetMethod("SeedTicket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ticket, null);

            Assert.Equal("SPY", ticket.Symbol);
            Assert.Equal(new[] { "Call 2025-01-17 500", "Call 2025-01-17 505" },
                ticket.TradeLegs.Select(l => l.CallPut + " " + l.ExpirationDate.Value.ToString("yyyy-MM-dd") + " " + l.Strike).ToArray());
        }
    }
}
