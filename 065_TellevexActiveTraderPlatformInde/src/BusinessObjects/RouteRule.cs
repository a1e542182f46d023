/*
 * Holds one order routing rule as four string properties: an ID, an exchange, a primary route and
 * an alternate route. Each property raises a change notification only when its value actually
 * changes, so bound views refresh just for real edits.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using Tellevex.Kali.Common.PAL;

    public class RouteRule : ObservableObject
    {
        private string _id;
        private string _exchange;
        private string _primary;
        private string _alternate;

        /// <summary>
        /// All four properties start as null.
        /// </summary>
        public RouteRule()
        {
        }

        public string RouteID
        {
            get { return this._id; }
            set
            {
                // String inequality is ordinal, and null equals null, so assigning the same text
                // or null again raises nothing.
                if (this._id != value)
                {
                    this._id = value;
                    this.RaisePropertyChanged("RouteID");
                }
            }
        }

        public string RouteExchange
        {
            get { return this._exchange; }
            set
            {
                // The exchange, primary and alternate setters follow the same compare-then-notify
                // rule as the ID.
                if (this._exchange != value)
                {
                    this._exchange = value;
                    this.RaisePropertyChanged("RouteExchange");
                }
            }
        }

        public string PrimaryRoute
        {
            get { return this._primary; }
            set
            {
                if (this._primary != value)
                {
                    this._primary = value;
                    this.RaisePropertyChanged("PrimaryRoute");
                }
            }
        }

        public string AlternateRoute
        {
            get { return this._alternate; }
            set
            {
                if (this._alternate != value)
                {
                    this._alternate = value;
                    this.RaisePropertyChanged("AlternateRoute");
                }
            }
        }
    }
}
