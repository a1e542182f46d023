using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionChain
{
    /// <summary>
    /// The option chain's put/call ratio as the chain view model fills it from its legs (Mono cannot
    /// load the view model itself: its ErrorTextVisibility is a PresentationCore type).
    /// </summary>
    public class PutCallRatioTests
    {
        private static OptionLeg Leg(string subType, long volume, double openInterest)
        {
            return new OptionLeg { SubType = subType, OptionQuote = new Quote { Volume = volume, OpenInterest = openInterest } };
        }

        [Fact]
        public void TheRatioIsPutsOverCallsSummedOverTheQuotedLegs()
        {
            var ratio = new PutCallRatio();
            ratio.SetTotals(new Dictionary<string, OptionLeg>
            {
                { "XYZ 250117C100", Leg("Call", 300, 1000) },
                { "XYZ 250117C105", Leg("Call", 100, 1000) },
                { "XYZ 250117P100", Leg("Put", 500, 2500) },
                { "XYZ 250117P105", Leg("Put", 100, 500) },
                // Not quoted yet: left out.
                { "XYZ 250117P110", new OptionLeg { SubType = "Put" } },
            });

            Assert.Equal(400, ratio.CallVolume);
            Assert.Equal(600, ratio.PutVolume);
            Assert.Equal(1.5, ratio.VolumeRatio);
            Assert.Equal(1.5, ratio.OpenInterestRatio);

            // With no call traded there is no ratio.
            ratio.SetTotals(new Dictionary<string, OptionLeg> { { "XYZ 250117P100", Leg("Put", 500, 2500) } });
            Assert.Equal(0, ratio.VolumeRatio);
            Assert.Equal(0, ratio.OpenInterestRatio);
        }
    }
}
