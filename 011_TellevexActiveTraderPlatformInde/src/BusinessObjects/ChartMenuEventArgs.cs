/*
 * Carries the chart view name a user picked from the chart menu to SelectChart handlers.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ChartMenuEventArgs : EventArgs
    {
        public ChartMenuEventArgs(string chartViewName)
        {
            ChartViewName = chartViewName;
        }

        public string ChartViewName { get; set; }
    }
}
