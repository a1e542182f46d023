/*
 * Provides a lazily created shared helper whose SessionModel is filled by MEF, and uses that model
 * to find a market close time about 180 days ahead.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Util;
using System;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class TradeArmorHelper
    {
        private static TradeArmorHelper _instance;
        public const int GTCExpiryDays = 181;

        public static TradeArmorHelper Instance
        {
            get
            {

                // On first access the instance is created and its imports are satisfied from
                // ClassFactory.Container; later calls return the same object.
                if (_instance == null)
                {
                    _instance = new TradeArmorHelper();

                    AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, _instance);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Starts at currentDate plus 180 days and walks back one day at a time until
        /// SessionModelData returns a close time: if day 180 has none, day 179 is tried, then 178.
        /// The loop ends only when a value comes back.
        /// </summary>
        public DateTime GetTradingDayCloseto180Day(DateTime currentDate)
        {
            DateTime? close180Day = currentDate.AddDays(180);
            DateTime? closeDateTime;
            do
            {
                closeDateTime = SessionModelData.GetMarketCloseDateTime(close180Day);
                close180Day = close180Day.Value.AddDays(-1);

            } while (!closeDateTime.HasValue);

            return closeDateTime.Value;
        }

        #region DataImports
        [Import]
        public SessionModel SessionModelData
        {
            get;
            set;
        }

        #endregion DataImports
    }
}
