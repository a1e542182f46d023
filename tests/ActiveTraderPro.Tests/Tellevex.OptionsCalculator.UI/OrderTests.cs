/*
 * Checks how a simulated option order prices its cost. A buy at the ask is a debit, shown with
 * "dr" and a negative CostNumeric; a sell at the bid is a credit, shown with "cr". The test runs
 * against its own global service container and afterwards restores the previous one.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.OptionsCalculator.BusinessLogic.Models;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Reactive;
using Xunit;

namespace ActiveTraderPro.Tests.OptionsCalculator
{
    public class OrderTests
    {
        private static Order Simulated(string buyOrSell)
        {
            // Quantity is a string; 3 contracts at bid 2 and ask 2.5 give the 7.5 and 6 checked
            // below.
            return new Order { RowType = StrategyRowType.SimulatedOption, BuyOrSell = buyOrSell, Bid = 2, Ask = 2.5, Quantity = "3" };
        }

        [Fact]
        public void SimulatedSellIsACreditAndBuyADebit()
        {
            // ServiceManager.Container is global, so the previous container is kept and put back
            // in finally, even when an assertion fails.
            var previous = ServiceManager.Container;
            var container = new CompositionContainer(new TypeCatalog(typeof(SubjectSubscriptionService)), true);
            container.ComposeExportedValue(InertProxy<IConfigurationService>.Create());
            ServiceManager.Container = container;
            try
            {
                // Buy 3 at Ask 2.5 debits 7.5; sell 3 at Bid 2 credits 6, so the two sum to -1.5.
                var buy = Simulated("Buy");
                Assert.Equal(-7.5, buy.CostNumeric);
                Assert.EndsWith("dr", buy.Cost);
                var sell = Simulated("Sell");
                Assert.Equal(6, sell.CostNumeric);
                Assert.Equal("$6cr", sell.Cost);
                Assert.Equal(-1.5, buy.CostNumeric + sell.CostNumeric);
            }
            finally
            {
                ServiceManager.Container = previous;
            }
        }
    }
}
