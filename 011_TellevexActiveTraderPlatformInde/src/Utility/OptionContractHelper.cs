/*
 * Classifies option contracts. A static table maps numeric contract-type codes 0 to 19 onto type
 * names. GetOptionType turns a code or a name into an OptionTypes group, IsAdjustedOptionType
 * reads the digits in a symbol to decide whether the contract is adjusted, and
 * GetOptionTypeReplace collapses any type to Mini or Standard. The static constructor fills the
 * table once before any method runs, and afterwards it is only read.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Helper class to determine contract type.
    /// </summary>
    public static class OptionContractHelper
    {
        private const string ContractTypeNormal = "NORMAL";
        private const string ContractTypeAdjustment = "ADJUSTMENT";
        private const string ContractTypeSpinoff = "SPINOFF";
        private const string ContractTypeMerger = "MERGER";
        private const string ContractTypePercentage = "PERCENTAGE";
        private const string ContractTypeCreditDefault = "CREDIT_DEFAULT";
        private const string ContractTypeFixedReturn = "FIXED_RETURN";
        private const string ContractTypeBinary = "BINARY";
        private const string ContractTypeDelayedStart = "DELAYED_START";
        private const string ContractTypeRange = "RANGE";
        private const string ContractTypeMini = "MINI";
        private const string ContractTypeMiniAdjustment = "MINI_ADJUSTMENT";
        private const string ContractTypeMiniSpinoff = "MINI_SPINOFF";
        private const string ContractTypeMiniMerger = "MINI_MERGER";
        private const string ContractTypeMiniPercentage = "MINI_PERCENTAGE";
        private const string ContractTypeJumbo = "JUMBO";
        private const string ContractTypeJumboAdjustment = "JUMBO_ADJUSTMENT";
        private const string ContractTypeJumboSpinoff = "JUMBO_SPINOFF";
        private const string ContractTypeJumboMerger = "JUMBO_MERGER";
        private const string ContractTypeJumboPercentage = "JUMBO_PERCENTAGE";

        /// <summary>
        /// Lookup from code to name; its keys are long, so only a boxed long can match in
        /// GetOptionType.
        /// </summary>
        private static Dictionary<long, string> contractTypes = new Dictionary<long, string>();

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each code must appear once here or the type
        /// fails to initialise.
        /// </summary>
        static OptionContractHelper()
        {
            contractTypes.Add(0, ContractTypeNormal);
            contractTypes.Add(1, ContractTypeAdjustment);
            contractTypes.Add(2, ContractTypeSpinoff);
            contractTypes.Add(3, ContractTypeMerger);
            contractTypes.Add(4, ContractTypePercentage);
            contractTypes.Add(5, ContractTypeCreditDefault);
            contractTypes.Add(6, ContractTypeFixedReturn);
            contractTypes.Add(7, ContractTypeBinary);
            contractTypes.Add(8, ContractTypeDelayedStart);
            contractTypes.Add(9, ContractTypeRange);
            contractTypes.Add(10, ContractTypeMini);
            contractTypes.Add(11, ContractTypeMiniAdjustment);
            contractTypes.Add(12, ContractTypeMiniSpinoff);
            contractTypes.Add(13, ContractTypeMiniMerger);
            contractTypes.Add(14, ContractTypeMiniPercentage);
            contractTypes.Add(15, ContractTypeJumbo);
            contractTypes.Add(16, ContractTypeJumboAdjustment);
            contractTypes.Add(17, ContractTypeJumboSpinoff);
            contractTypes.Add(18, ContractTypeJumboMerger);
            contractTypes.Add(19, ContractTypeJumboPercentage);
        }

        /// <summary>
        /// Get option type
        /// </summary>
        public static OptionTypes GetOptionType(object optType)
        {
            string optTypeString = string.Empty;
            OptionTypes retValue = OptionTypes.Standard;

            // Only a boxed long passes this test; a boxed int 3 skips the table and becomes the
            // string "3", which matches no case and yields Standard.
            if (optType is long)
            {
                contractTypes.TryGetValue((long)optType, out optTypeString);
            }

            // A missed lookup sets optTypeString to null, so an unknown code such as 25L falls
            // through to its text "25" and ends as Standard; a string argument like "JUMBO" is
            // used as is, and null becomes an empty string.
            if (string.IsNullOrEmpty(optTypeString))
            {
                optTypeString = Convert.ToString(optType);
            }

            // Matching is exact and case-sensitive; NORMAL and anything unlisted keep the Standard
            // default. Example: 3L looks up MERGER and returns Adjusted, 16L looks up
            // JUMBO_ADJUSTMENT and returns JumboAdj.
            switch (optTypeString)
            {
                case ContractTypeAdjustment:
                case ContractTypeSpinoff:
                case ContractTypeMerger:
                case ContractTypePercentage:
                case ContractTypeCreditDefault:
                case ContractTypeFixedReturn:
                case ContractTypeBinary:
                case ContractTypeDelayedStart:
                case ContractTypeRange:
                    retValue = OptionTypes.Adjusted;
                    break;
                case ContractTypeMini:
                    retValue = OptionTypes.Mini;
                    break;
                case ContractTypeMiniAdjustment:
                case ContractTypeMiniSpinoff:
                case ContractTypeMiniMerger:
                case ContractTypeMiniPercentage:
                    retValue = OptionTypes.MiniAdj;
                    break;
                case ContractTypeJumbo:
                    retValue = OptionTypes.Jumbo;
                    break;
                case ContractTypeJumboAdjustment:
                case ContractTypeJumboSpinoff:
                case ContractTypeJumboMerger:
                case ContractTypeJumboPercentage:
                    retValue = OptionTypes.JumboAdj;
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Determine if a contract is adjusted or not
        /// </summary>
        public static bool IsAdjustedOptionType(string symbol)
        {
            bool retValue = false;
            if (!string.IsNullOrEmpty(symbol))  
            {
                string pattern = @"([A-Z]+)";
                Regex r = new Regex(pattern);
                // Because the pattern has a capture group, Split keeps the letter runs:
                // "XYZ150117C00100000" gives "", "XYZ", "150117", "C", "00100000", so index 2 is
                // the digit run after the first letters. The symbol must split into at least three
                // pieces for that index to exist.
                string[] resultString = r.Split(symbol);
                string optionString = resultString[2];

                // Exactly six digits means non-adjusted; any other length starts as adjusted, so
                // "XYZ1150117C00100000" with seven digits and prefix 1 stays adjusted.
                retValue = (optionString.Length != 6);
                if (optionString.Length > 6)
                {
                    int prefix = 0;
                    // The prefix is everything before the last six characters, so "7150117" gives
                    // "7". A prefix that does not parse leaves prefix at 0 and so reads as
                    // non-adjusted.
                    int numOfLength = optionString.Length - 6;
                    int.TryParse(optionString.Substring(0, numOfLength), out prefix);
                    // If a contract has a 0 or 7 prefix, then it is non-adjusted.
                    if (prefix.Equals(0) || prefix.Equals(7))
                    {
                        // Example: "07150117" gives the prefix "07", which parses to 7, so it is
                        // non-adjusted; a digit run shorter than six never reaches this check and
                        // stays adjusted.
                        retValue = false;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// If a contract is mini or mini adjusted, then return mini.  Otherwise, return it as standard
        /// to get rid of subtle diff between jumbo and mini
        /// </summary>
        public static OptionTypes GetOptionTypeReplace(OptionTypes optType)
        {
            OptionTypes optionTypes = optType;

            // Only Mini and MiniAdj become Mini; Jumbo, JumboAdj, Adjusted and every other value
            // map to Standard.
            switch(optionTypes) 
            {
                case OptionTypes.Mini:
                case OptionTypes.MiniAdj:
                    return OptionTypes.Mini;
            }

            return OptionTypes.Standard;
        }
        
    }
}
