namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System.Collections.Generic;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    
    /// <summary>
    /// Abstracts the build of a filter view.
    /// </summary>
    public interface IFiltersBuilder : ISupports<FiltersViewContext>
    {
        /// <summary>
        /// Get Primary Filters
        /// </summary>
        /// <returns>
        /// List of Primary Filters
        /// </returns>
        IList<FiltersMenuItem> GetPrimaryFilters();

        /// <summary>
        /// Get Secondary Filters
        /// </summary>
        /// <param name="primaryFilter">
        /// Primary Filter Type
        /// </param>
        /// <returns>
        /// List of Secondary Filters.
        /// </returns>
        IList<FiltersMenuItem> GetSecondaryFilters(FiltersMenuItem primaryFilter);
    }
}
