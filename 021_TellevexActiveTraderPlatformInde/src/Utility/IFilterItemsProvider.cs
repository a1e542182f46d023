namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

    /// <summary>
    /// Abstracts the fetching of items to filter upon.
    /// </summary>
    public interface IFilterItemsProvider : ISupports<FiltersViewContext>
    {
        /// <summary>
        /// Subscribe to filter data associated with the provider.
        /// </summary>
        void SubscribeFiltersData(string requestSymbol, 
           Action<ReadOnlyObservableCollection<FilterQuoteItem>> callbackOnSuccess,
           Action callbackOnFailure, CustomScan customScan = null);

        /// <summary>
        /// Unsubscribe from data already subscribed to.
        /// </summary>
        void UnsubscribeFilterData();
    }
}
