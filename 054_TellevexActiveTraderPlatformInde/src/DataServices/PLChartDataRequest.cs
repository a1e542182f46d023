/*
 * Carries the inputs of a chart data request for an option strategy, with its contracts and
 * prices. The constructor defaults ChartType to a comma-separated list of six series and
 * ChartByPos to the string "true", so callers set only what differs.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class PLChartDataRequest
    {
        public PLChartDataRequest()
        {
            ChartType = "THEOPL,DELTA,GAMMA,THETA,VEGA,RHO";
            ChartByPos = "true";
        }

        public List<String> Contracts { get; set; }

        public OptionStrategy Strategy { get; set; }

        public String BuyRatio { get; set; }

        public String ChartType { get; set; }

        public String ChartByPos { get; set; }

        public int NumberOfLegs { get; set; }

        public String Prices { get; set; }
    }
}
