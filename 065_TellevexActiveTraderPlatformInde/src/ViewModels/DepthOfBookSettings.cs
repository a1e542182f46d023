/*
 * Holds the depth-of-book settings as properties that a view can bind to. Every setter follows one
 * pattern: it compares the incoming value with its backing field and, only when they differ,
 * stores it. It then raises a change notification through the inherited RaisePropertyChanged, so
 * listeners read the new value. No property depends on another, so they may be set in any order.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class DepthOfBookSettings : ValidatingObservableObject
    {
        private const string ROUTEBYEXCHANGES = "By Exchange";

        public DepthOfBookSettings()
        {
        }

        /// <summary>
        /// Starts at 0, so assigning 0 to a fresh instance raises no notification; assigning 5
        /// twice notifies once, on the first call.
        /// </summary>
        private int _maxBookQuantity;
        public int MaxBookQuantity
        {
            get { return _maxBookQuantity; }
            set
            {
                if (_maxBookQuantity != value)
                {
                    _maxBookQuantity = value;
                    // The string must match the property name exactly; renaming the property
                    // without updating this literal leaves bound views stale.
                    RaisePropertyChanged("MaxBookQuantity");
                }
            }
        }

        private int _optionMaxBookQuantity;
        public int OptionMaxBookQuantity
        {
            get { return _optionMaxBookQuantity; }
            set
            {
                if (_optionMaxBookQuantity != value)
                {
                    _optionMaxBookQuantity = value;
                    RaisePropertyChanged("OptionMaxBookQuantity");
                }
            }
        }

        /// <summary>
        /// Whether two items count as different depends on a != operator defined by BookActionsItem
        /// if there is one, otherwise on reference identity.
        /// </summary>
        private BookActionsItem _selectedBookClickAction;
        public BookActionsItem SelectedBookClickAction
        {
            get { return _selectedBookClickAction; }
            set
            {
                if (_selectedBookClickAction != value)
                {
                    _selectedBookClickAction = value;
                    RaisePropertyChanged("SelectedBookClickAction");
                }
            }
        }

        /// <summary>
        /// String inequality compares contents, so assigning an equal but separate string instance
        /// raises nothing.
        /// </summary>
        private string _selectedBookSortBy;
        public string SelectedBookSortBy
        {
            get { return _selectedBookSortBy; }
            set
            {
                if (_selectedBookSortBy != value)
                {
                    _selectedBookSortBy = value;
                    RaisePropertyChanged("SelectedBookSortBy");
                }
            }
        }

        /// <summary>
        /// Route fields start as null; assigning null before any other value counts as no change
        /// and raises nothing.
        /// </summary>
        private MarketplaceData _defaultRoute;
        public MarketplaceData DefaultRoute
        {
            get { return _defaultRoute; }
            set
            {
                if (_defaultRoute != value)
                {
                    _defaultRoute = value;
                    RaisePropertyChanged("DefaultRoute");
                }
            }
        }

        private MarketplaceData _nasdaqDefaultRoute;
        public MarketplaceData NASDAQDefaultRoute
        {
            get { return _nasdaqDefaultRoute; }
            set
            {
                if (_nasdaqDefaultRoute != value)
                {
                    _nasdaqDefaultRoute = value;
                    RaisePropertyChanged("NASDAQDefaultRoute");
                }
            }
        }

        private MarketplaceData _nyseEDefaultRoute;
        /// <summary>
        /// Backed by _nyseEDefaultRoute, whose name differs from the property's, so edits must keep
        /// "NYSEDefaultRoute" as the notified name.
        /// </summary>
        public MarketplaceData NYSEDefaultRoute
        {
            get { return _nyseEDefaultRoute; }
            set
            {
                if (_nyseEDefaultRoute != value)
                {
                    _nyseEDefaultRoute = value;
                    RaisePropertyChanged("NYSEDefaultRoute");
                }
            }
        }

        private MarketplaceData _amexDefaultRoute;
        public MarketplaceData AmexDefaultRoute
        {
            get { return _amexDefaultRoute; }
            set
            {
                if (_amexDefaultRoute != value)
                {
                    _amexDefaultRoute = value;
                    RaisePropertyChanged("AmexDefaultRoute");
                }
            }
        }
    }
}
