/*
 * Carries the parameters of a historical bar request: endpoint, identifiers, symbol, bar scale and
 * interval, date range, extended flag, bar limit and partial flag, with no validation.
 */
using Tellevex.WealthLab.Enums;
using System;

namespace Tellevex.WealthLab.Models
{
    public class HistoricalDataRequest
    {
        public string EndPoint { get; set; }

        public string ProductId { get; set; }

        public string OriginId { get; set; }

        public string Symbol { get; set; }

        public BarScaleType Scale { get; set; }

        public int BarInterval { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool Extended { get; set; }

        public int MaxBars { get; set; }

        public bool Partial { get; set; }
    }
}
