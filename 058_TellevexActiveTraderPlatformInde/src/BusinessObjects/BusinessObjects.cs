/*
 * Declares the enums that quote and analytics code share: the direction of a price change, the
 * shape of a gain or loss, option analytics chart series, chart and calculator kinds, and market
 * breadth indicators. Several enums have alias members that reuse an earlier member's value, so an
 * alias and its target are the same value at run time.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public enum ChangeState
    {
        /// <summary>
        /// The values follow the sign of the change, so casting a Math.Sign result to ChangeState
        /// gives NoChange, Gain or Loss.
        /// </summary>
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
         SubstantialLoss,
         AboveYValue,
         AboveYValueLinear,
         BelowYValue,
         BelowYValueLinear,
         // The names callers use for the members above.
         Value = Fixed,
         /// <summary>
         /// Fixed through BelowYValueLinear take the values 0 to 8 in order, so Unlimited is 1 and
         /// PositiveLoss is 2. A switch can't have a case for both an alias and its target, because
         /// the two would be duplicate case labels.
         /// </summary>
         Unlimited = UnlimitedGain,
         Positive = SubstantialGain,
         Substantial = SubstantialGain,
         Negative = SubstantialLoss,
         NegativeLoss = SubstantialLoss,
         NegativeUnlimited = UnlimitedLoss,
         PositiveLoss = UnlimitedLoss
    } 

    //Analytics Chart Series
    public enum OptionAnalyticsChartSeriesType
    {
        Date = 0,
        Symbol = 1,
        Strategy = 2,
        Weekly = 3
    }

    //Analytics Charts
    public enum OptionAnalyticsChartType
    {
        TheoPL=0,
        Delta=1, 
        Gamma=2, 
        Vega=3,
        Theta=4,
        Rho=5,
        PriceVsProbability=6,
        TabularReport=7,
        // The names callers use for the members above.
        PL=TheoPL,
        Pl=TheoPL,
        PLChart=TheoPL,
        ProfitLoss=TheoPL
    }


    //Analytics Calculators
    public enum OptionAnalyticsCalcType
    {
        TheoPrice = 0,
        ProbProfit = 1,
        TheoPL = 2,
        Greeks = 3,
        IV=4,
        InputDefined = 5,
        EvaluationDefined = 6,
        VolatilityDefined = 7,
        ProbabilityDefined = 8,
        TodayDefined = 9
    }

    public enum MarketBreadthIndicator
    {
        Issues=0, 
        HighsLows=1, 
        Volume=2
    }   
}
