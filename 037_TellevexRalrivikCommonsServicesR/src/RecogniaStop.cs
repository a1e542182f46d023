/*
 * XML-serializable stop level for a date, with upper and lower prices and a risk value. RiskFactor
 * and PricePeriod are not read from the XML and stay at their defaults unless set in code.
 */
using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("stop")]
    public class RecogniaStop
    {
        public RecogniaStop()
        {
            // Type always reads Stop, since only this constructor sets it.
            Type = RecogniaTrendLineType.Stop;
        }

        [XmlElement("date")]
        public DateTime Date { get; set; }

        [XmlElement("upper")]
        public double Upper { get; set; }

        [XmlElement("lower")]
        public double Lower { get; set; }

        [XmlElement("risk")]
        public double Risk { get; set; }

        [XmlIgnore]
        public RecogniaStopRiskFactor RiskFactor { get; set; }

        [XmlIgnore]
        public RecogniaStopPricePeriod PricePeriod { get; set; }

        [XmlIgnore]
        public RecogniaTrendLineType Type { get; private set; }
    }
}
