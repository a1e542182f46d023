/*
 * Holds a tax lot's cost basis as mapped by XmlSerializer: total and per-share amounts, basis type
 * text and acquisition basis amount.
 */
using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.TLA {
    public class CostBasisData {

        [XmlElement("basisAmount")]
        public double Amount { get; set; }

        [XmlElement("basisPerShare")]
        public double CostPerShare { get; set; }

        [XmlElement("basisType")]
        public string Type { get; set; }

        [XmlElement("acquisitionBasisAmount")]
        public double AcquisitionAmount { get; set; }

    }
}
