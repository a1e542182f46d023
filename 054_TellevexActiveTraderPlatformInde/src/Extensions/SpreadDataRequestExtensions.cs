/*
 * Checks and fills the expiration fields of a spread data request. Far-near strategies use both a
 * start and an end expiry. Other strategies use only a start expiry, taken from the first filter
 * date.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class SpreadDataRequestExtensions
    {
        public static bool IsValidParameterList(this SpreadDataRequest request)
        {
            bool isValid = false;
            // Symbol and strategy name are always required. The strategy name is compared
            // case-sensitively with the enum names FarNear and PCFarNear, and only those two names
            // also need both dates.
            if (!String.IsNullOrEmpty(request.Symbol) && !String.IsNullOrEmpty(request.StrategyName))
            {
                isValid = true;
                if (request.StrategyName.Equals(OptionStrategy.FarNear.ToString()) ||
                    request.StrategyName.Equals(OptionStrategy.PCFarNear.ToString()))
                {
                    if (String.IsNullOrEmpty(request.StartExpiryDate) || String.IsNullOrEmpty(request.EndExpiryDate))
                    {
                        //Far near strategy requires 2 dates
                        isValid = false;
                    }
                }
            }
            return isValid;
        }

        public static void SetExpirationDateRange(
            this SpreadDataRequest request,
            List<DateTime> filterDates,
            DateTime? nearExpiration,
            DateTime? farExpiration,
            OptionStrategy strategy)
        {
            if (strategy.IsFarNear())
            {
                // Dates are written as eight digits: year, then month, then day. A missing date
                // becomes null, which fails the date check in IsValidParameterList for far-near
                // names.
                request.StartExpiryDate = nearExpiration.HasValue ? nearExpiration.Value.ToString("yyyyMMdd") : null;
                request.EndExpiryDate = farExpiration.HasValue ? farExpiration.Value.ToString("yyyyMMdd") : null;
            }
            else if(filterDates != null && filterDates.Count > 0)
            {
                // Only the first date is used, and EndExpiryDate keeps its current value. Null or
                // empty filter dates leave the request unchanged.
                request.StartExpiryDate = filterDates[0].ToString("yyyyMMdd");
            }
        }
    }
}
