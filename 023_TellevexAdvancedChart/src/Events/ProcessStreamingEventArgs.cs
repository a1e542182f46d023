using System;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.Events
{
    /// <summary>
    /// The Event Arguments for beginning and processing the display of streaming data in the chart
    /// </summary>
    public class ProcessStreamingEventArgs : EventArgs
    {
        #region -- Constructors --

        /// <summary>
        /// The constructor for the Event Arguments
        /// </summary>
        /// <param name="symbol">string symbol that the streaming data references</param>
        /// <param name="bar">Bar that contains the data streaming to be added to the data services bars</param>
        public ProcessStreamingEventArgs(string symbol, Bar bar)
        {
            // Symbol and bar are set only here because both setters are private, so handlers
            // cannot swap them while the event is being raised.
            Symbol = symbol;
            Bar = bar;
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// The Bar that contains the data streaming to be added to the data services bars
        /// </summary>
        public Bar Bar { get; private set; }
    
        /// <summary>
        /// The symbol of the incoming data that should be processed
        /// </summary>
        public string Symbol { get; private set; }

        #endregion
    }
}
