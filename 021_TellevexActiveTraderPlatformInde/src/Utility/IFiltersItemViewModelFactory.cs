namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    /// <summary>
    /// Selects IFiltersItemViewModel objects based upon a filter context.
    /// </summary>
    public interface IFiltersItemViewModelFactory
    {
        /// <summary>
        /// Create an IFilterItemViewModel
        /// </summary>
        /// <param name="viewContext">
        /// View Context
        /// </param>
        /// <param name="filterDataProviders">
        /// Filter Data Providers
        /// </param>
        /// <returns>
        /// IFilterItemViewModel
        /// </returns>
        IFiltersItemViewModel Create(FiltersViewContext viewContext, FiltersViewContext filterDataProviders);
    }
}
