/*
 * Turns an AccountFilterRequest value into a predicate over Account for filtering account lists. A
 * value with no case throws ArgumentOutOfRangeException.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public static class AccountFilterRequestExtensions
    {
        public static Func<Account, bool> GetFilterAction(this AccountFilterRequest request)
        {
            switch (request)
            {
                case AccountFilterRequest.All:
                    return ac => true;

                case AccountFilterRequest.NonHidden:
                    // This filter and the three after it read Indicators, so each account must
                    // have Indicators set; All and ExcludeNB read no indicators.
                    return ac => !ac.Indicators.IsHidden;
                    
                case AccountFilterRequest.Tradable:
                    return ac => ac.IsTradable && !ac.Indicators.IsHidden;

                case AccountFilterRequest.OptionTradable:
                    return ac => ac.IsTradable && !ac.Indicators.IsHidden && ac.Indicators.IsOptionAgree;

				case AccountFilterRequest.MarginAgree:
					return ac => !ac.Indicators.IsHidden && ac.Indicators.IsMarginAgree;

                case AccountFilterRequest.ExcludeNB:
                    // Keeps every account whose type string is anything other than "5", including
                    // one with a null type.
                    return ac => ac.AccountType != "5";

                default:
                    throw new ArgumentOutOfRangeException("AccountFilterRequest", "'GetFilterAction' is not defined for this enum value.");
            }
        }
    }
}
