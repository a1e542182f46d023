/*
 * Holds six string attributes of a security, which XmlSerializer maps to the upper-case element
 * names given on each property. The class itself is written under the XML type name Security
 * rather than its class name.
 */
using System.Xml.Serialization;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    /// <summary>
    /// Represents security attributes.
    /// </summary>
    [XmlType("Security")]
    public class SecurityInfo
    {
        [XmlElement("CLASSIFICATION")]
        public string Classification { get; set; }

        [XmlElement("CLASSIFICATION_TYPE")]
        public string Classification_Type { get; set; }

        [XmlElement("CUSIP")]
        public string Cusip { get; set; }

        [XmlElement("ISSUER_CUSIP")]
        public string Issuer_Cusip { get; set; }

        [XmlElement("ISSUER_SYMBOL")]
        public string Issuer_Symbol { get; set; }

        [XmlElement("SYMBOL")]
        public string Symbol { get; set; }
    }
}
