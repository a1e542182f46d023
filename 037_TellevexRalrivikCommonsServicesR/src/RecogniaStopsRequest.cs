/*
 * Request for stops on one symbol over a date range, filtered by exchanges, risk factor and price
 * period.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaStopsRequest : RecogniaRequest
    {
        public string Symbol { get; set; }    
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<string> Exchanges { get; set; }
        public RecogniaStopRiskFactor RiskFactor { get; set; }
        public RecogniaStopPricePeriod PricePeriod { get; set; }
    }
}
