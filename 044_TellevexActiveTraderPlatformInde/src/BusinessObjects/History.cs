/*
 * Models one account history record as a flat set of trade, security and cash fields. Two setters
 * derive extra state when assigned: SecurityCodeID recomputes IsETF, and AssetCategory recomputes
 * SecurityType, reading Symbol and Cusip for one code, so assignment order matters when filling a
 * record. The IsValid properties report whether a field holds a usable value, meaning non-null
 * dates, non-empty strings and non-zero numbers.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class History
    {
        private string _assetCategory;
        /// <summary>
        /// Backing field for SecurityCodeID despite its shorter name.
        /// </summary>
        private string _securityCode;

        #region Constructor

        public History()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Nullable so an absent trade date stays distinct from any real date, which
        /// IsValidTradeDate tests.
        /// </summary>
        public DateTime? TradeDate { get; set; }

        public DateTime? OptionExpirationDate { get; set; }

        public string Description { get; set; }

        public string Symbol { get; set; }

        public string DisplaySymbol { get; set; }

        public double Quantity { get; set; }

        public string Currency { get; set; }

        public double Price { get; set; }

        public double Net { get; set; }

        public double Commission { get; set; }

        public double Fees { get; set; }

        public double Balance { get; set; }

        /// <summary>
        /// The Display strings are stored apart from the numeric fields and are not computed from
        /// them here.
        /// </summary>
        public string DisplayPrice { get; set; }

        public string DisplayNet { get; set; }

        public string DisplayCommission { get; set; }

        public string DisplayFees { get; set; }

        public string DisplayInterest { get; set; }

        public int Type { get; set; }

        public string TypeDescription { get; set; }

        public string SecurityDescription { get; set; }

        public DateTime? SettlementDate { get; set; }

        public double Interest { get; set; }

        public string BasketName { get; set; }

        public string Cusip { get; set; }

        public string OptionType { get; set; }

        public string OptionStrikePrice { get; set; }

        public string KeyCode { get; set; }

        public string MnemonicCode { get; set; }

        public string Category { get; set; }

        public string SubCategory { get; set; }

        public string SEDOL { get; set; }

        public string ISIN { get; set; }

        /// <summary>
        /// Each assignment overwrites IsETF: the three listed codes give true and anything else,
        /// including null, gives false, because a null string falls to the switch's default.
        /// </summary>
        public string SecurityCodeID
        {
            get { return _securityCode; }
            set
            {
                _securityCode = value;
                switch (value)
                {
                    case "SECC":
                    case "SECCT":
                    case "SECCE":
                        IsETF = true;
                        break;
                    default:
                        IsETF = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Only AssetCategory's setter writes this, so it holds the enum's default value until
        /// AssetCategory is first assigned.
        /// </summary>
        public SecurityType SecurityType { get; private set; }

        /// <summary>
        /// Has a public setter, so a direct assignment after SecurityCodeID is set replaces the
        /// derived value until SecurityCodeID is assigned again.
        /// </summary>
        public bool IsETF { get; set; }

        public string AssetCategory
        {
            get { return _assetCategory; }
            set
            {
                _assetCategory = value;
                // Codes are matched as exact two-character strings; for example "5", "05" or null
                // all reach the default and give Other.
                switch (_assetCategory)
                {
                    case "01":
                    case "02":
                        SecurityType = SecurityType.Equity;
                        break;
                    // Symbol and Cusip are read when AssetCategory is assigned "03", so they
                    // should be set first. A symbol equal to
                    // the Cusip counts as Other, not ClosedEndFund.
                    case "03":
                        // The static String.Equals treats two nulls as equal, so a record with
                        // neither Symbol nor Cusip set yet also becomes Other for "03".
                        if (String.Equals(Symbol, Cusip))
                        {
                            SecurityType = SecurityType.Other;
                            break;
                        }
                        SecurityType = SecurityType.ClosedEndFund;
                        break;
                    case "04":
                        SecurityType = SecurityType.Option;
                        break;
                    // Four codes share the MutualFund mapping.
                    case "06":
                    case "07":
                    case "08":
                    case "09":
                        SecurityType = SecurityType.MutualFund;
                        break;
                    case "12":
                        SecurityType = SecurityType.FixedIncome;
                        break;
                    default:
                        SecurityType = SecurityType.Other;
                        break;
                }
            }
        }

        /// <summary>
        /// Plain flags set by whoever builds the record; nothing in this class reads them.
        /// </summary>
        public bool IsJournalingTransaction { get; set; }
        public bool IsIntraDayRecord { get; set; }

        #endregion

        #region Valid Properties

        /// <summary>
        /// Each check below only tests presence: a nullable date counts when it has a value, a
        /// string when it is neither null nor empty, a number when it is not exactly zero.
        /// </summary>
        public bool IsValidTradeDate
        {
            get
            {
                return TradeDate != null;
            }
        }

        public bool IsValidDescription
        {
            get
            {
                return !String.IsNullOrEmpty(Description);
            }
        }

        public bool IsValidSymbol
        {
            get
            {
                return !String.IsNullOrEmpty(Symbol);
            }
        }

        public bool IsValidQuantity
        {
            get
            {
                // Negative quantities count as valid; only exactly zero is rejected.
                return Quantity != 0;
            }
        }

        public bool IsValidCurrency
        {
            get
            {
                return !String.IsNullOrEmpty(Currency);
            }
        }

        public bool IsValidPrice
        {
            get
            {
                return Price != 0;
            }
        }

        public bool IsValidAmount
        {
            get
            {
                return Net != 0;
            }
        }

        public bool IsValidCommission
        {
            get
            {
                return Commission != 0;
            }
        }

        public bool IsValidFees
        {
            get
            {
                return Fees != 0;
            }
        }

        public bool IsValidType
        {
            get
            {
                // A Type of 0 is treated as unset.
                return Type != 0;
            }
        }

        public bool IsValidSecurityDescription
        {
            get
            {
                return !String.IsNullOrEmpty(SecurityDescription);
            }
        }

        public bool IsValidSettlementDate
        {
            get
            {
                return SettlementDate != null;
            }
        }

        public bool IsValidInterest
        {
            get
            {
                return Interest != 0;
            }
        }

        public bool IsValidBasketName
        {
            get
            {
                return !String.IsNullOrEmpty(BasketName);
            }
        }

        public bool IsValidCusip
        {
            get
            {
                return !String.IsNullOrEmpty(Cusip);
            }
        }

        public bool IsValidSEDOL
        {
            get
            {
                return !String.IsNullOrEmpty(SEDOL);
            }
        }

        public bool IsValidISIN
        {
            get
            {
                return !String.IsNullOrEmpty(ISIN);
            }
        }

        /// <summary>
        /// Reads AccountName, which is declared with the other account fields further down.
        /// </summary>
        public bool IsValidAccountName
        {
            get
            {
                return !String.IsNullOrEmpty(AccountName);
            }
        }

        #endregion

        #region New Properties

        /// <summary>
        /// Of these four, only AccountName has an IsValid check above; Principle and Action are
        /// stored without any derived state.
        /// </summary>
        public string AccountNumber { get; set; }

        public string AccountName { get; set; }

        public double Principle { get; set; }

        public string Action { get; set; }

        #endregion
    }
}
