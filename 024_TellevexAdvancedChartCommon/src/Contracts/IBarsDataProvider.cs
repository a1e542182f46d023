/*
 * Callback-based bar loading: a request carries symbol, period, frequency, custom interval and an
 * extended-hours flag, and results come back through onComplete or onError rather than a return
 * value.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Exceptions;
using System;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IBarsDataProvider
    {
        IBarsCache BarsCache { get; set; }

        Bars PreferredBars { get; set; }

        void LoadBars(
            string symbol,
            TimePeriodType period,
            FrequencyScaleType frequency,
            int customFrenquency,
            bool showExtendedHours,
            Action<Bars> onComplete,
            Action<HistoricalDataException> onError);
    }
}
