/*
 * Turns a comma-separated option type string into a list of distinct OptionTypes values, returning
 * null for blank input.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OptionTypesHelper
    {
        public static List<OptionTypes> ParseOptionTypeList(string optTypeList)
        {
            if (string.IsNullOrWhiteSpace(optTypeList))
            {
                return null;
            }

            var optTypes = new List<OptionTypes>();
            foreach (var type in optTypeList.Split(','))
            {
                // Matching ignores case but tokens are not trimmed, so " mini" after a comma
                // matches nothing and is skipped like any unknown token.
                var lowerType = type.ToLower();
                OptionTypes? result = null;
                if ("std".Equals(lowerType) || "adj".Equals(lowerType))
                {
                    result = OptionTypes.Standard;
                }
                else if ("mini".Equals(lowerType) || "mini adj".Equals(lowerType))
                {
                    result = OptionTypes.Mini;
                }

                // Keeps first-seen order without repeats: "std,ADJ,mini" yields Standard, Mini.
                if (result.HasValue && !optTypes.Contains(result.Value))
                {
                    optTypes.Add(result.Value);
                }
            }

            // A non-blank string with no recognised tokens yields an empty list, not null.
            return optTypes;
        }
    }
}
