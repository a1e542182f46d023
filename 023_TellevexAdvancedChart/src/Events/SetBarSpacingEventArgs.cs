using System;

namespace Tellevex.AdvancedChart.Events
{
    /// <summary>
    /// The required Event Arguments object when requesting data from the service.
    /// </summary>
    public class SetBarSpacingEventArgs : EventArgs
    {
        #region -- Constructors --

        /// <summary>
        /// Constructor that requires all of the information needed for requesting data
        /// to be used for charting.
        /// </summary>
        /// <param name="start">The start time range for the bars to be retrieved</param>
        /// <param name="end">The end time range for the bars to be retrieved</param>
        /// <param name="enforceStart">boolean that determines if the start given should be honored or if it
        /// should be adjusted as needed by the data service.</param>
        public SetBarSpacingEventArgs(DateTime start, DateTime end, bool enforceStart)
        {
            // No check that start is before end; the data service receives the range as given.
            StartTime = start;
            EndTime = end;
            EnforceStart = enforceStart;
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// The DateTime that should be the end of the range used for visualizing data.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The DateTime that should be the beginning of the range used for visualizing data.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// boolean that determines if the start given should be honored or if it
        /// should be adjusted as needed by the data service.
        /// </summary>
        public bool EnforceStart { get; set; }

        #endregion
    }
}
