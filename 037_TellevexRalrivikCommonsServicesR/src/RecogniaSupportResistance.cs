/*
 * XML-serializable price level with its weight, touch count and line type. TradingHorizon is not
 * in the XML, so it stays None unless set in code.
 */
using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("support_and_resistance")]
    public class RecogniaSupportResistance
    {
        [XmlElement("price")]
        public double Price { get; set; }

        [XmlElement("weight")]
        public double Weight { get; set; }

        [XmlElement("touches")]
        public double Touches { get; set; }

        [XmlElement("type")]
        public RecogniaTrendLineType Type { get; set; }

        [XmlIgnore]
        public RecogniaEventTradingHorizon TradingHorizon { get; set; }
    }
}
