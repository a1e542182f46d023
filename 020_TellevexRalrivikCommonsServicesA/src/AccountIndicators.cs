using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    /// <summary>
    /// Represents the account indicator of each individual account
    /// </summary>
    public class AccountIndicators : IAccountIndicators
    {
        /// <summary>
        /// Gets or sets the indicator map of the account
        /// </summary>
        [XmlElement(ElementName = "indicatorMap")]
        public string IndicatorMap { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a mutual fund account
        /// </summary>
        [XmlElement(ElementName = "isMutualFundAccount")]
        public bool IsMutualFundAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a college investment trust account
        /// </summary>
        [XmlElement(ElementName = "isCollegeInvestmentTrustAccount")]
        public bool IsCollegeInvestmentTrustAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a retirement account
        /// </summary>
        [XmlElement(ElementName = "isRetirementAccount")]
        public bool IsRetirementAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a small business ira account
        /// </summary>
        [XmlElement(ElementName = "isSmallBusinessIRA")]
        public bool IsSmallBusinessIRA { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a retirement income account
        /// </summary>
        [XmlElement(ElementName = "isRetirementIncomeAccount")]
        public bool IsRetirementIncomeAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a income management account
        /// </summary>
        [XmlElement(ElementName = "isIncomeManagementAccount")]
        public bool IsIncomeManagementAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a cash account
        /// </summary>
        [XmlElement(ElementName = "isCashAccount")]
        public bool IsCashAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a friag account
        /// </summary>
        [XmlElement(ElementName = "isFriagAccount")]
        public bool IsFriagAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a individual friag account
        /// </summary>
        [XmlElement(ElementName = "isIndividualFriagAccount")]
        public bool IsIndividualFriagAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a trade restricted account
        /// </summary>
        [XmlElement(ElementName = "isTradeRestrictedFriagAccount")]
        public bool IsTradeRestrictedFriagAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a portfolio advisory account
        /// </summary>
        [XmlElement(ElementName = "isPortfolioAdvisoryServicesAccount")]
        public bool IsPortfolioAdvisoryServicesAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a linked brokerage account
        /// </summary>
        [XmlElement(ElementName = "isLinkedBrokerageAccount")]
        public bool IsLinkedBrokerageAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a brokerage flex account
        /// </summary>
        [XmlElement(ElementName = "isBrokerageFlexAccount")]
        public bool IsBrokerageFlexAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a cesg brokerage account
        /// </summary>
        [XmlElement(ElementName = "isCesgBrokerageAccount")]
        public bool IsCesgBrokerageAccount { get; set; }

        /// <summary>
        /// Gets or sets whether cesg plan
        /// </summary>
        [XmlElement(ElementName = "isCesgPlanAccount")]
        public bool IsCesgPlanAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a rsa cesg account
        /// </summary>
        [XmlElement(ElementName = "isRSACesgAccount")]
        public bool IsRSACesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a sar cesg account
        /// </summary>
        [XmlElement(ElementName = "isSARCesgAccount")]
        public bool IsSARCesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a psar cesg account
        /// </summary>
        [XmlElement(ElementName = "isPSARCesgAccount")]
        public bool IsPSARCesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a spp cesg account
        /// </summary>
        [XmlElement(ElementName = "isSPPCesgAccount")]
        public bool IsSPPCesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a sop cesg account
        /// </summary>
        [XmlElement(ElementName = "isSOPCesgAccount")]
        public bool IsSOPCesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether it is a rsu cesg account
        /// </summary>
        [XmlElement(ElementName = "isRSUCesgAccount")]
        public bool IsRSUCesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a hsa cesg account
        /// </summary>
        [XmlElement(ElementName = "isHSACesgAccount")]
        public bool IsHSACesgAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a authorized account
        /// </summary>
        [XmlElement(ElementName = "isAuthorizedAccount")]
        public bool IsAuthorizedAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a health savings account
        /// </summary>
        [XmlElement(ElementName = "isHealthSavingsAccount")]
        public bool IsHealthSavingsAccount { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a hidden account
        /// </summary>
        [XmlElement(ElementName = "isHidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a certified account
        /// </summary>
        [XmlElement(ElementName = "isCertified")]
        public bool IsCertified { get; set; }

        /// <summary>
        /// Gets or sets whether the account is a uncertified account
        /// </summary>
        [XmlElement(ElementName = "isUncertifiedCit")]
        public bool IsUncertifiedCit { get; set; }
    }
}
