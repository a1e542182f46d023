/*
 * Defines the enums that the parsers in Converter produce. Every enum starts with Unknown, so
 * Unknown has the value 0 and is what an unset field holds. eSeriesType and eChartType share most
 * names but not their order, so their values must be converted by name through
 * Converter.ToChartType.
 */
using System;

namespace DalbeBex.Calculator.Model
{
    public enum eSeriesType
    {
        Unknown,
        TheoPL,
        Delta,
        Gamma,
        Theta,
        Vega,
        Rho,
        Speed,
        Color,
        Charm,
        PercentDelta,
        PercentGamma,
        PercentVega,
        PercentTheta,
        PercentRho,
        Probability,
        Price,
        Date
    }
    public enum eSymbolType
    {
        Unknown,
        Option,
        Stock,
        Index
    }
    public enum eContractType
    {
        Unknown,
        Put,
        Call
    }
    public enum eDivFrequency
    {
        Unknown,
        Daily,
        Monthly,
        Quarterly,
        SemiAnnual,
        Annual
    }

    public enum eChartType
    {
        Unknown,
        TheoPL,
        Delta,
        Gamma,
        Theta,
        Vega,
        Rho,
        Speed,
        Color,
        Charm,
        PercentDelta,
        PercentGamma,
        PercentTheta,
        PercentVega,
        PercentRho,
        PriceProbability,
        Strategy
    }
}
