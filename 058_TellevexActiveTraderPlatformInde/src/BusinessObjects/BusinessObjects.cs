using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Values are signed so a change sign can be cast straight to a state: +1 gain, -1 loss, 0
    /// none.
    /// </summary>
    public enum ChangeState
    {
        NoChange = 0,
        Gain= 1,
        Loss= -1
    } 

    public enum GainLossType
    {
        Fixed,
         UnlimitedGain,
         UnlimitedLoss,
         SubstantialGain,
         SubstantialLoss
    } 

    //Analytics Chart Series
    public enum OptionAnalyticsChartSeriesType
    {
        /// <summary>
        /// Explicit values make these safe to persist or bind as integers; reordering members would
        /// not change them.
        /// </summary>
        Date = 0,
        Symbol = 1,
        Strategy = 2
    }

    //Analytics Charts
    public enum OptionAnalyticsChartType
    {
        /// <summary>
        /// TheoPL and the four greeks other than Delta share names with OptionAnalyticsCalcType
        /// members but not their numbers.
        /// </summary>
        TheoPL=0,
        Delta=1, 
        Gamma=2, 
        Vega=3,
        Theta=4,
        Rho=5
    }


    //Analytics Calculators
    public enum OptionAnalyticsCalcType
    {
        TheoPrice = 0,
        ProbProfit = 1,
        TheoPL = 2,
        Greeks = 3,
        IV=4      
    }

    public enum MarketBreadthIndicator
    {
        Issues=0, 
        HighsLows=1, 
        Volume=2
    }   
}
