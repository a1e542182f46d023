/*
 * XML-serializable description of one kind of event. It carries the event's trend indication,
 * trade type, default chart, class and a name with an optional abbreviation. ID constants mark the
 * types that get special handling, and ElliottWavesTypeID is what RecogniaEvent checks. FullName
 * and DescriptionID are computed rather than read, and Description is kept out of the XML so code
 * can fill it in later.
 */
using System;
using System.Xml.Serialization;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces.Properties;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("event_type")]
    public class RecogniaEventType
    {
        /// <summary>
        /// Elliott Wave events with this ID get wave-specific IDs of 77700 plus the wave number in
        /// RecogniaEvent.
        /// </summary>
        public const int ElliottWavesTypeID = 2000;

        // IDs of the indicator and oscillator event types that the chart plots with an indicator
        // of its own (see RecogniaEventTypes.xml).
        public const int RSI = 101;
        public const int MACD = 102;
        public const int StandardMomentum = 103;
        public const int KSTWeeklyContrarian = 104;
        public const int KSTDailyReversal = 105;
        public const int KSTWeeklyIdentity = 106;
        public const int WilliamsRange = 107;
        public const int CCI = 108;
        public const int Stochastics = 109;
        public const int SlowStochastics = 110;
        public const int SMA50 = 111;
        public const int SMA100 = 112;
        public const int SMA200 = 113;
        public const int BollingerBand = 114;
        public const int ElliottWaves = ElliottWavesTypeID;

        /// <summary>
        /// Gives Description a fallback text for types that never get one assigned.
        /// </summary>
        public RecogniaEventType()
        {
            Description = "No description available.";
        }

        [XmlElement("trend_indication")]
        public RecogniaEventTrendIndications TrendIndication { get;set; }

        [XmlElement("trade_type")]
        public RecogniaEventTradeType TradeType { get; set; }

        [XmlElement("default_chart_type")]
        public RecogniaEventChartType DefaultChartType { get; set; }

        [XmlElement("class")]
        public RecogniaEventClass Class { get; set; }

        [XmlElement("id")]
        public int ID { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("abbreviation")]
        public string Abbreviation { get; set; }

        [XmlIgnore]
        public string FullName 
        {
            get
            {
                // Joins the two parts with a dash, so Name "X" and Abbreviation "Y" give "X-Y"; a
                // blank or whitespace abbreviation gives just Name.
                return string.IsNullOrWhiteSpace(Abbreviation) ? Name : string.Format("{0}-{1}",Name,Abbreviation);
            } 
        }

        [XmlElement("trend_change_type")]
        public RecogniaEventTrendChangeType TrendChangeType { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlIgnore]
        public string DescriptionID
        {
            get
            {
                // Turns a wave-specific ID back into a type and wave key, so 77703 becomes 20003
                // and then "2000_3". Any other ID, or one that does not start with 777, gives its
                // plain number.
                if (this.ID.ToString().StartsWith("777") )
                {
                    int specificeID = this.ID - 57700;
                    return specificeID.ToString().Insert(4, "_");
                }

                return ID.ToString();
            }
        }
    }
}
