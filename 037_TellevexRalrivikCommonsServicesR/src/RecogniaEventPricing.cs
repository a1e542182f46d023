/*
 * Holds the price bar attached to an event: open, high, low and close, plus volume and two date
 * fields, each read from its own child element.
 */
using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaEventPricing
    {
        [XmlElement("close")]
        public double Close { get; set; }

        [XmlElement("date")]
        public DateTime Date { get; set; }

        [XmlElement("high")]
        public double High { get; set; }

        [XmlElement("open")]
        public double Open { get; set; }
      
        [XmlElement("low")]
        public double Low { get; set; }

        [XmlElement("timestamp")]
        public DateTime TimeStamp { get; set; }
      
        /// <summary>
        /// A long here, while markup points hold volume as a nullable uint.
        /// </summary>
        [XmlElement("volume")]
        public long Volume { get; set; }
    }
}
