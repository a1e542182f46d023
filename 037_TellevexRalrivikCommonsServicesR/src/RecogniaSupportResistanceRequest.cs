/*
 * Request for support and resistance levels of one symbol as of a calculation date, with exchange,
 * horizon and period filters.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaSupportResistanceRequest : RecogniaRequest
    {
        public string Symbol { get; set; }
        public DateTime CalculationDate { get; set; }
        public List<string> Exchanges { get; set; }
        public RecogniaEventTradingHorizon TradingHorizon { get; set; }
        public RecogniaSupportResistancePricePeriod PricePeriod { get; set; }
    }
}
