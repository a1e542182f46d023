/*
 * Holding term from one-letter XML codes; Unknown is the zero default when no term element
 * appears.
 */
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.TLA {

    public enum TaxLotTerm {

        [XmlEnum("U")]
        Unknown,

        [XmlEnum("L")]
        Long,

        [XmlEnum("S")]
        Short,

        [XmlEnum("F")]
        Fractured
    }
}
