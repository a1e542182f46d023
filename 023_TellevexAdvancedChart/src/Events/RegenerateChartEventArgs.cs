using System;

namespace Tellevex.AdvancedChart.Events
{
    /// <summary>
    /// Used internally when the chart needs to be redrawn because the data has changed due to new bars are added
    /// or the collection changes.  Not meant to be edited by third party developers.
    /// </summary>
    public class RegenerateChartEventArgs : EventArgs
    {
        #region -- Constructors --

        /// <summary>
        /// The constructor requires that each member is set
        /// </summary>
        public RegenerateChartEventArgs(bool streamingRegenerate, bool newBarAdded, DateTime lastTimestamp)
        {
            // Fields are set only in the constructors, so the event cannot be altered after it is
            // raised.
            _streamingRegenerate = streamingRegenerate;
            _newBarAdded = newBarAdded;
            _lastTimestamp = lastTimestamp;
        }

        /// <summary>
        /// A plain redraw: not streaming, no new bar, and DateTime.MinValue stands for no known
        /// last timestamp.
        /// </summary>
        public RegenerateChartEventArgs() : this(false, false, DateTime.MinValue)
        {
            
        }

        #endregion

        #region -- Properties --

        private bool _streamingRegenerate;

        /// <summary>
        /// True if regenerating is invoked because the chart is streaming; otherwise; false
        /// </summary>
        public bool StreamingRegenerate
        {
            get { return _streamingRegenerate; }
        }

        private bool _newBarAdded;

        /// <summary>
        /// True if regenerating is invoked because a new bar has been passed to data services for chart drawing, otherwise false.
        /// </summary>
        public bool NewBarAdded
        {
            get { return _newBarAdded; }
        }

        private DateTime _lastTimestamp;

        /// <summary>
        /// Timestamp supplied by the raiser; MinValue when built with the parameterless
        /// constructor.
        /// </summary>
        public DateTime LastTimestamp
        {
            get { return _lastTimestamp; }
        }

        #endregion
    }
}
