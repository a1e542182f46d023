namespace Tellevex.AdvancedChart.Services
{
    using System;
    using Tellevex.AdvancedChart.Models;
    using Tellevex.AdvancedChart.Exceptions;

    /// <summary>
    /// Chart Preferences interface.
    /// </summary>
    public interface IChartPreferencesService
    {
        /// <summary>
        /// Loads chart preferences.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="onCompleted">The on completed.</param>
        /// <param name="onError">The on error.</param>
        void Load(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted, Action<ChartPreferencesException> onError);

        /// <summary>
        /// Saves chart preferences.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="onCompleted">The on completed.</param>
        void Save(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted = null);
    }
}
