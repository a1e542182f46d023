/*
 * XML-serializable model of one event element, where each property maps to a child element and
 * enum values are read through their XmlEnum codes. IsTechnicalEvent and RecogniaEventType are not
 * read from the XML, so they stay at their defaults unless code sets them.
 * EventSpecificEventTypeID gives each Elliott Wave event its own ID, which
 * RecogniaEventType.DescriptionID turns back into a key.
 */
using System;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces.Properties;
using System.Xml.Serialization;
using Tellevex.Ralrivik.Commons.Attributes;
using System.Xml.Schema;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("event")]
    public class RecogniaEvent
    {
        [XmlElement("instrument")]
        public RecogniaInstrument Instrument { get; set; }

        [XmlElement("breakout_price")]
        public double BreakoutPrice { get; set; }

        [XmlElement("class")]
        public RecogniaEventClass Class { get; set; }

        [XmlElement("confirmation_type")]
        public RecogniaEventConfirmationType ConfirmationType { get; set; }

        [XmlElement("consensus_rating")]
        public int ConsensusRating { get; set; }

        [XmlElement("duration")]
        public int Duration { get; set; }

        [XmlElement("end_date")]
        public DateTime EndDate { get; set; }

        [XmlElement("event_type_id")]
        public int EventTypeID { get; set; }

        [XmlElement("event_type_name")]
        public string EventTypeName { get; set; }

        [XmlElement("event_type_specific")]
        public string EventTypeSpecific { get; set; }

        [XmlElement("expected_percentage_move")]
        public double ExpectedPercentageMove { get; set; }

        [XmlElement("expected_price_move")]
        public double ExpectedPriceMove { get; set; }

        [XmlElement("id")]
        public string ID { get; set; }

        [XmlElement("inbound_trend_duration")]
        public int InboundTrendDuration { get; set; }

        [XmlElement("inbound_trend_start_date")]
        public DateTime InboundTrendStartDate { get; set; }

        [XmlElement("latest_event_id")]
        public string LatestEventID { get; set; }

        [XmlElement("markup")]
        public RecogniaEventMarkup Markup { get; set; }

        /// <summary>
        /// The element is is_active, and its T and F values decode to Active and Deactive.
        /// </summary>
        [XmlElement("is_active")]
        public RecogniaEventStatus Status { get; set; }

        [XmlElement("last_active_date")]
        public DateTime LastActiveDate { get; set; }

        [XmlElement("last_possible_active_date")]
        public DateTime LastPossibleActiveDate { get; set; }

        [XmlElement("price_period")]
        public RecogniaEventPricePeriod PricePeriod { get; set; }

        [XmlElement("pricing")]
        public RecogniaEventPricing Pricing { get; set; }

        [XmlElement("start_date")]
        public DateTime StartDate { get; set; }

        [XmlElement("symmetry_rating")]
        public int SymmetryRating { get; set; }

        [XmlElement("target_price_range")]
        public RecogniaEventTargetPriceRange TargetPriceRange { get; set; }

        [XmlElement("trade_type")]
        public RecogniaEventTradeType TradeType { get; set; }

        [XmlElement("trading_horizon")]
        public RecogniaEventTradingHorizon TradingHorizon { get; set; }

        [XmlElement("trend_change_type")]
        public RecogniaEventTrendChangeType TrendChangeType { get; set; }

        [XmlIgnore]
        public bool IsTechnicalEvent { get; set; }

        [XmlElement("threshold_price")]
        public double ThresholdPrice { get; set; }

        [XmlElement("threshold_direction")]
        public RecogniaThresholdDirection Threshold_Direction { get; set; }

        /// <summary>
        /// Not deserialized; it holds the matching event type object when code assigns it.
        /// </summary>
        [XmlIgnore]
        public RecogniaEventType RecogniaEventType { get; set; }

        /// <summary>
        /// For the Elliott Wave type the ID is 77700 plus the wave number, for example
        /// EventTypeSpecific "3" gives 77703 and "b" gives 77707, while any other label falls back
        /// to EventTypeID.
        /// </summary>
        [XmlIgnore]
        public int EventSpecificEventTypeID
        {
            get
            {
                if (EventTypeID == RecogniaEventType.ElliottWavesTypeID)
                {
                    int waveNumber = 0;
                    // Numeric labels are used as the wave number directly; letters A to C continue
                    // the count as 6, 7 and 8.
                    if (!int.TryParse(EventTypeSpecific, out waveNumber))
                    {
                        // Assumes EventTypeSpecific is non-null for Elliott Wave events, since it
                        // is upper-cased whenever it does not parse as a number.
                        string waveLabel = EventTypeSpecific.ToUpper();

                        if (waveLabel == "A")
                            waveNumber = 6;
                        else if (waveLabel == "B")
                            waveNumber = 7;
                        else if (waveLabel == "C")
                            waveNumber = 8;
                        else return EventTypeID;
                    }
                    return 77700 + waveNumber;
                }
                return EventTypeID;
            }
        }
    }
}
