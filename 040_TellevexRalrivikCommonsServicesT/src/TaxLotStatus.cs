/*
 * Open or closed lot state, mapped to XML codes O and C.
 */
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.TLA {

    public enum TaxLotStatus {

        [XmlEnum("O")]
        Open,

        [XmlEnum("C")]
        Closed,
    }
}
