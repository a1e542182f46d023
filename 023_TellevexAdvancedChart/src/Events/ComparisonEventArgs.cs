using System;
using System.Collections.Generic;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Events;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.Events
{
    /// <summary>
    /// Required arguments for requesting historical data for a symbol to be compared to using the Advanced Chart
    /// </summary>
    public class ComparisonEventArgs : EventArgs
    {
        #region -- Constructors --

        /// <summary>
        /// Only stores the arguments; none is checked for null here, so handlers must expect
        /// whatever the caller passed.
        /// </summary>
        public ComparisonEventArgs(IHistoricalDataService provider, HistoricalDataRequest param, int colorCount,
                                    Action<HistoricalDataResponse> onCompleted,
                                   Action<HistoricalDataException> onError,
                                   Action<List<IndicatorDescriptor>> callback)
        {
            DataProvider = provider;
            ColorCount = colorCount;
            Callback = callback;
            OnCompleted = onCompleted;
            OnError = onError;
            DataParam = param;
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// Void, generic delegate that will be invoked when the data is retrieved.
        /// </summary>
        public Action<HistoricalDataResponse> OnCompleted { get; set; }

        /// <summary>
        /// Void, generic delegate that will be invoked when there is an error processing the request.
        /// </summary>
        public Action<HistoricalDataException> OnError { get; set; }
        
        /// <summary>
        /// Reads through DataParam, so this throws a NullReferenceException if DataParam was passed
        /// or later set to null.
        /// </summary>
        public string Symbol
        {
            get { return DataParam.Symbol; }
        }

        /// <summary>
        /// The required implementation of IDataService to communicate and handle the data retrieval.
        /// </summary>
        public IHistoricalDataService DataProvider { get; set; }

        /// <summary>
        /// Required object to hold all required pieces of data needed for a valid service 
        /// call to RetrieveHistoricalDataAsync
        /// </summary>
        public HistoricalDataRequest DataParam { get; set; }

        /// <summary>
        /// Count of colors handed to the handler along with the request; the handler decides what
        /// it means.
        /// </summary>
        public int ColorCount { get; set; }

        /// <summary>
        /// Separate from OnCompleted and OnError, it receives a list of indicator descriptors
        /// rather than the raw response.
        /// </summary>
        public Action<List<IndicatorDescriptor>> Callback { get; set; }

        #endregion
    }
}
