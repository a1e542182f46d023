using System;
using System.Xml.Serialization;
using Tellevex.Ralrivik.Commons.Attributes;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    /// <summary>
    /// The single-letter codes are the values used in the XML and must not be changed, or parsing
    /// fails.
    /// </summary>
    public enum RecogniaEventChartType
    {
        [XmlEnum("B")]
        Bar,

        [XmlEnum("C")]
        Candlestick,

        [XmlEnum("R")]
        RSI,

        [XmlEnum("M")]
        Momentum,

        [XmlEnum("D")]
        MACD,

        [XmlEnum("P")]
        PriceOscillator
    }

    public enum RecogniaEventClass
    {
        [XmlEnum("I")]
        Indicator,

        [XmlEnum("S")]
        Candlestick,

        [XmlEnum("C")]
        Classic,

        [XmlEnum("O")]
        Oscillator,

        [XmlEnum("W")]
        ElliottWaves,

        // The classes below are those the chart's event filters and detail views group by.
        Breakout,
        TrendChanged,
        TrendGeneric,
        UpBounceCandidate,
        UpPullbackCandidate,
        DownBounceCandidate,
        DownPullbackCandidate,
        TechnicalCategory,
        SwingStudies,
        PatternStudies,
        MajorTrendStudies,
        Indicator2,
        ShortTermPattern,
        Overlay
    }  

    public enum RecogniaEventClosePosition
    {
        [XmlEnum("BEFORE")]
        Before,

        [XmlEnum("WITHIN")]
        Within,

        [XmlEnum("BEYOND")]
        Beyond
    }

    public enum RecogniaEventConfirmationType
    {
        [XmlEnum("C")]
        ClosePrice,

        /// <summary>
        /// The XML value is the digit "3".
        /// </summary>
        [XmlEnum("3")]
        PenetrationOver3Percent,

        [XmlEnum("P")]
        Penetration,

        [XmlEnum("D")]
        Date,               

        [XmlEnum("N")]
        None,
    }

    public enum RecogniaEventMarkupLineChartType
    {
        [XmlEnum("price")]
        Price,

        [XmlEnum("volume")]
        Volume,

        [XmlEnum("macd")]
        MACD,

        [XmlEnum("rsi")]
        RSI,
        
        [XmlEnum("momentum")]
        Momentum
    } 

    public enum RecogniaEventMarkupLineType
    {
        [XmlEnum("pattern")]
        Pattern,
        
        [XmlEnum("trend")]
        Trend,

        [XmlEnum("boundary")]
        Boundary
    }

    public enum RecogniaEventMarkupRangeType
    {
        [XmlEnum("date")]
        Date,

        [XmlEnum("price")]
        Price,
    }

    public enum RecogniaEventPricePeriod
    {
        [XmlEnum("D")]
        Daily,

        [XmlEnum("W")]
        Weekly,

        Real_Time
    }

    public enum RecogniaEventStatus
    {
        [XmlEnum("T")]
        Active,

        [XmlEnum("F")]
        Deactive,
    }

    public enum RecogniaEventTradeType
    {
        [XmlEnum("L")]
        [EnumDescription("Bullish")]
        Long,

        [XmlEnum("S")]
        [EnumDescription("Bearish")]
        Short,
        
        [XmlEnum("U")]
        [EnumDescription("Other")]
        Undefined,

        // Other names of the three trade types, as the chart's views use them.
        Bullish = Long,
        Bearish = Short,
        Neutral = Undefined,

        // No trade type known.
        None
    }

    /// <summary>
    /// Flags, so horizons can be ORed together. None has no XML value and is only used in code.
    /// </summary>
    [Flags]
    public enum RecogniaEventTradingHorizon
    {
        None = 0,
        [XmlEnum("S")]
        ShortTerm = 1,
        
        [XmlEnum("I")]
        IntermediateTerm = 2,
        
        [XmlEnum("L")]
        LongTerm = 4,

        // Other names of the three horizons, as the chart's views and preferences use them.
        Short = ShortTerm,
        Intermediate = IntermediateTerm,
        MidTerm = IntermediateTerm,
        Long = LongTerm,
        ALL = ShortTerm | IntermediateTerm | LongTerm
    }

    public enum RecogniaEventTrendChangeType
    {
        [XmlEnum("R")]
        Reversal,

        [XmlEnum("C")]
        Continuation,

        [XmlEnum("E")]
        End,

        [XmlEnum("U")]
        Undefined,
    }

    /// <summary>
    /// All is Bearish | Bullish | Other (1 + 2 + 4 = 7). Keep it in step when adding members.
    /// </summary>
    [Flags]
    public enum RecogniaEventTrendIndications
    {
        None = 0,

        [XmlEnum("bear")]
        Bearish = 1,

        [XmlEnum("bull")]
        Bullish = 2,

        [XmlEnum("others")]
        Other = 4,

        All = 7,

        // Other names, as the chart's event filters use them.
        Both = Bearish | Bullish,
        Others = Other,
        Neutral = Other
    }

    /// <summary>
    /// No XML mapping exists; these values are only used in requests.
    /// </summary>
    public enum RecogniaStopPricePeriod
    {
        FiveMinutes,
        FifteenMinutes,
        Daily,
        Weekly,
        Monthy,

        // The name callers use for the member above.
        Monthly = Monthy
    }

    public enum RecogniaStopRiskFactor
    {
        Tight,
        Medium,
        Loose,

        // The stop that allows the largest move against the position.
        HighRisk = Loose
    } 

    public enum RecogniaSupportResistancePricePeriod
    {
        Daily,
        Weekly,
        Monthy,

        // The name callers use for the member above.
        Monthly = Monthy
    }

    public enum RecogniaThresholdDirection
    {
        [XmlEnum("A")]
        [EnumDescription("Above")]
        Above,

        [XmlEnum("B")]
        [EnumDescription("Below")]
        Below,

        /// <summary>
        /// Has no XML value, so an unknown direction cannot be read from XML.
        /// </summary>
        [EnumDescription("UnDefined")]
        UnDefined
    }

    public enum RecogniaTrendLineType
    {
        [XmlEnum("S")]
        Support,

        /// <summary>
        /// The spelling is kept as it is, since code refers to this member by name.
        /// </summary>
        [XmlEnum("R")]
        Resistnace,
        /// <summary>
        /// Stop has no XML value; it is only set in code by RecogniaStop.
        /// </summary>
        Stop,

        // The line drawn for a stop on the chart; no XML value either.
        Pivot,

        // The name callers use for Resistnace.
        Resistance = Resistnace
    }
}
