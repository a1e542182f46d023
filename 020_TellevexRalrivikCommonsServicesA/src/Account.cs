using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    /// <summary>
    /// Represents the account serialized from the xml file
    /// </summary>
    [XmlType(TypeName = "account")]
    public class Account : IAccount
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build each account element.
        /// </summary>
        public Account()
        {
            // The indicators start non-null so the explicit IAccount view never returns null when
            // the reply omits accountIndicators; deserialization replaces this instance when the
            // element is present.
            AccountIndicators = new AccountIndicators();
        }

        /// <summary>
        /// Gets or sets the id of the account
        /// </summary>
        [XmlAttribute("id")]
        public int ID{get;set;}
        
        /// <summary>
        /// Gets or sets the number of the account
        /// </summary>
        [XmlElement(ElementName = "number")]
        public string Number{get;set;}

        /// <summary>
        /// Gets or sets the account name of the account
        /// </summary>
        [XmlElement(ElementName = "accountName")]
        public string AccountName{get;set;}

        /// <summary>
        /// Gets or sets the account type name of the account
        /// </summary>
        [XmlElement(ElementName = "accountTypeName")]
        public string AccountTypeName{get;set;}
        
        /// <summary>
        /// Gets or sets the cost basis of the account
        /// </summary>
        [XmlElement(ElementName = "costBasis")]
        public string CostBasis{get;set;}

        /// <summary>
        /// Gets or sets whether the account is tradable
        /// </summary>
        [XmlElement(ElementName = "tradable")]
        public bool Tradable{get;set;}

        /// <summary>
        /// Gets or sets whether balance is enabled in the account
        /// </summary>
        [XmlElement(ElementName = "isBalaceEnabled")]
        public bool IsBalaceEnabled{get;set;}

        /// <summary>
        /// Gets or sets whether the history is enabled in the account
        /// </summary>
        [XmlElement(ElementName = "isHistoryEnabled")]
        public bool IsHistoryEnabled{get;set;}

        /// <summary>
        /// Gets or sets whether the performance is enabled in the account
        /// </summary>
        [XmlElement(ElementName = "isPerformanceEnabled")]
        public bool IsPerformanceEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether pending txn is enabled in the account
        /// </summary>
        [XmlElement(ElementName = "mmPendingTxnEnabled")]
        public bool MmPendingTxnEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the account is cit account
        /// </summary>
        [XmlElement(ElementName = "CIT")]
        public bool CIT { get; set; }

        /// <summary>
        /// Gets or sets the account indicators
        /// </summary>
        [XmlElement(ElementName = "accountIndicators")]
        public AccountIndicators AccountIndicators { get; set; }

        /// <summary>
        /// Gets the account indicator
        /// </summary>
        [XmlIgnore]
        IAccountIndicators IAccount.AccountIndicators
        {
            // Exposes the same concrete instance through the interface, so changes made through
            // either view are seen by both.
            get { return AccountIndicators; }
        }

        /// <summary>
        /// Gets the description text of the account
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                // With AccountName "Joint" and Number "X123" this yields "Joint (X123)"; a missing
                // name or number becomes an empty part, e.g. " (X123)".
                return String.Format("{0} ({1})", AccountName, Number);
            }
        }
    }
}
