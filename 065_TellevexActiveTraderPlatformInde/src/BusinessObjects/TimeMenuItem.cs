/*
 * Represents one selectable time in a menu: a date/time value and an enabled flag that notifies
 * bound views when it changes.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using Tellevex.Kali.Common.PAL;

    public class TimeMenuItem : ObservableObject
    {
        private bool _isEnabled;

        public DateTime DateTimeItem { get; set; }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    this.RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public TimeMenuItem(DateTime dateTimeItem, bool isEnabled)
        {
            this.DateTimeItem = dateTimeItem;
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Two items are equal when they are of exactly the same runtime type and hold the same
        /// DateTime, compared by ticks. The enabled flag is ignored, so an enabled and a disabled
        /// item at the same time are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimeMenuItem t = obj as TimeMenuItem;
            if (t == null || GetType() != t.GetType())
            {
                return false;
            }

            return t.DateTimeItem == this.DateTimeItem;
        }

        /// <summary>
        /// Hashes only the date/time, which matches Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.DateTimeItem.GetHashCode();
        }
    }
}
