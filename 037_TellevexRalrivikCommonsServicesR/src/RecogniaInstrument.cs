/*
 * Identifies an event's instrument by its symbol and its exchange symbol, read from XML.
 */
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("instrument")]
    public class RecogniaInstrument
    {
        [XmlElement("exchange_symbol")]
        public string ExchangeSymbol { get; set; }

        [XmlElement("symbol")]
        public string Symbol { get; set; }
    }
}
