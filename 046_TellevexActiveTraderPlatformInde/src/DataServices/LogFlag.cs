namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using Tellevex.Kali.Common.PAL;

    /// <summary>
    /// Implementation of Model to handle the IsChecked property
    /// </summary>
    public class LogFlag : ObservableObject
    {
        /// <summary>
        /// The log type.
        /// </summary>
        private string _logType;

        /// <summary>
        /// The is checked.
        /// </summary>
        private bool _isChecked;

        /// <summary>
        /// Gets or sets the log type.
        /// </summary>
        /// <value>
        /// The log type.
        /// </value>
        public string LogType
        {
            get
            {
                // The backing field is returned as is; the constructor sets it without a change
                // notification.
                return this._logType;
            }

            set
            {
                // Every set raises PropertyChanged, even when the value is the same, so bound
                // views refresh on each assignment.
                this._logType = value;
                this.RaisePropertyChanged("LogType");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }

            set
            {
                // This is the flag a settings screen checkbox binds to; every set notifies, with
                // no equality check.
                this._isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFlag"/> class.
        /// </summary>
        /// <param name="logType">Type of the log.</param>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        public LogFlag(string logType, bool isChecked)
        {
            // Fields are assigned directly so no notifications fire before any view has bound to
            // the object.
            this._logType = logType;
            this._isChecked = isChecked;
        }
    }
}
