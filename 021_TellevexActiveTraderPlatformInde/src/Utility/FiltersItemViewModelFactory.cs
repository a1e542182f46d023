/*
 * Builds a filters item view model from two picks. The first imported builder that supports the
 * view context supplies the builder. The first imported provider that supports the provider
 * context supplies the item source. The view model also gets the view context's name. Returns null
 * when the view context is null or either import set was not filled.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFiltersItemViewModelFactory))]
    public class FiltersItemViewModelFactory : IFiltersItemViewModelFactory
    {
        [ImportMany(typeof(IFiltersBuilder))]
        public IEnumerable<IFiltersBuilder> Builders { get; set; }

        [ImportMany(typeof(IFilterItemsProvider))]
        public IEnumerable<IFilterItemsProvider> FilterItemsProviders { get; set; }

        public IFiltersItemViewModel Create(FiltersViewContext viewContext, FiltersViewContext provider)
        {
            IFiltersItemViewModel filtersViewModel = null;
            if (viewContext != null && Builders != null && FilterItemsProviders != null)
            {
                // When no builder or provider matches, FirstOrDefault gives null, and that null is
                // passed into the view model as is.
                var builder = Builders.FirstOrDefault(x => x.Supports(viewContext));
                var filterItemsProvider = FilterItemsProviders.FirstOrDefault(x => x.Supports(provider));
                filtersViewModel = new FiltersItemViewModel(builder, filterItemsProvider, viewContext.ViewName);
            }

            return filtersViewModel;
        }
    }
}
