using System;
using System.Windows.Media;
using Tellevex.WealthLab.Models;
using Tellevex.WealthLab.Contracts;

namespace Tellevex.AdvancedChart.Events
{
    /// <summary>
    /// The required Arguments when a symbol is to be compared to another in the advanced chart.
    /// </summary>
    public class ExternalSymbolEventArgs : EventArgs
    {
        #region -- Constructors --

        /// <summary>
        /// Only stores the arguments; description and friendly name may be null since they are
        /// optional.
        /// </summary>
        public ExternalSymbolEventArgs(Color color, HistoricalDataRequest dataParams, 
            string description, string friendlyName, IHistoricalDataService provider)
        {
            Color = color;
            DataParams = dataParams;
            Description = description;
            FriendlyName = friendlyName;
            Provider = provider;
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// Required object to hold all required pieces of data needed for a valid service 
        /// call to RetrieveHistoricalDataAsync
        /// </summary>
        public HistoricalDataRequest DataParams { get; set; }

        /// <summary>
        /// Reads through DataParams, so it throws if DataParams is null; it always reflects the
        /// current request, not a copy taken at construction.
        /// </summary>
        public string Symbol
        {
            get { return DataParams.Symbol; }
        }
        
        /// <summary>
        /// Optional fully qualified description of the symbol to be compared
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Optional friendly name of the symbol to be compared
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// The required implementation of the data services that is passed in
        /// used for making the asynchronous calls for requesting the symbol data
        /// </summary>
        public IHistoricalDataService Provider { get; set; }

        /// <summary>
        /// Required parameter containing color information for the symbol to be visually differentiated from the
        /// initial symbol in the chart
        /// </summary>
        public Color Color { get; set; }

        #endregion
    }
}
