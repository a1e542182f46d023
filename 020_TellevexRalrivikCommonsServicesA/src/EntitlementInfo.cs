/*
 * Holds entitlement flags and two integer levels that XmlSerializer reads from an element named
 * "entitlementInfo". AccountService finds that element by this type's XmlType name, deserializes
 * it here, and GetUserInfo then copies every property onto the entitlement object of a new
 * UserInfo.
 */
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    /// <summary>
    /// AccountService.GetElementName returns this name to locate the element with
    /// DescendantsAndSelf, so renaming it breaks the lookup.
    /// </summary>
    [XmlType("entitlementInfo")]
    public class EntitlementInfo : IEntitlementInfo
    {
        /// <summary>
        /// XmlSerializer only sets properties whose elements appear, so any missing element keeps
        /// the value set here.
        /// </summary>
        public EntitlementInfo()
        {
            //Initial values
            SOLVENOR = false;
            ATP = false;
            ATPTier = 0;
            CESG = false;
            CharitableGiftFund = false;
            DefinedBenefit = false;
            DefinedContribution = false;
            DirectedTrading = false;
            FILI = false;
            FullView = false;
            NBMigrationStatus = 0;
            Retail = false;
            RTQ = false;
        }

        [XmlElement("ATP")]
        public bool ATP { get; set; }

        [XmlElement("retail")]
        public bool Retail { get; set; }

        [XmlElement("CESG")]
        public bool CESG { get; set; }

        [XmlElement("FILI")]
        public bool FILI { get; set; }

        [XmlElement("definedContribution")]
        public bool DefinedContribution { get; set; }

        [XmlElement("definedBenefit")]
        public bool DefinedBenefit { get; set; }

        [XmlElement("charitableGiftFund")]
        public bool CharitableGiftFund { get; set; }

        [XmlElement("fullView")]
        public bool FullView { get; set; }

        [XmlElement("RTQ")]
        public bool RTQ { get; set; }

        [XmlElement("SOLVENOR")]
        public bool SOLVENOR { get; set; }

        [XmlElement("nbMigrationStatus")]
        public int NBMigrationStatus { get; set; }

        /// <summary>
        /// Element names are case-sensitive; "DT" maps to DirectedTrading.
        /// </summary>
        [XmlElement("DT")]
        public bool DirectedTrading { get; set; }

        [XmlElement("atpTier")]
        public int ATPTier { get; set; }
    }
}
