/*
 * Holds an event's target price bounds and the close position decoded from BEFORE, WITHIN or
 * BEYOND.
 */
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaEventTargetPriceRange
    {
        [XmlElement("close_position")]
        public RecogniaEventClosePosition ClosePosition { get; set; }

        [XmlElement("lower")]
        public double Lower { get; set; }

        [XmlElement("upper")]
        public double Upper { get; set; }
    }
}
