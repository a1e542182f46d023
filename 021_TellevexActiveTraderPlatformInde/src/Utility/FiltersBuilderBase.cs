/*
 * Common base for filter builders. Each builder is bound at construction to one view context, and
 * Supports matches a requested context against it. The derived class supplies the primary filter
 * list. Secondary filters are built from the chosen primary filter's FilterValue through
 * FilterHelper.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Defines common properties for Filter Builder
    /// </summary>
    public abstract class FiltersBuilderBase : IFiltersBuilder
    {
        private readonly FiltersViewContext _viewContext;

        public abstract IList<FiltersMenuItem> GetPrimaryFilters();

        protected FiltersBuilderBase(FiltersViewContext viewContext)
        {
            _viewContext = viewContext;
        }

        public virtual IList<FiltersMenuItem> GetSecondaryFilters(FiltersMenuItem primaryFilter)
        {
            IList<FiltersMenuItem> secondaryFilters = null;

            // A null primary filter gives null, not an empty list.
            if (primaryFilter != null)
            {
                secondaryFilters = FilterHelper.PopulateSubFilters(primaryFilter.FilterValue);
            }
            return secondaryFilters;
        }

        public bool Supports(FiltersViewContext criteria)
        {
            var result = false;
            if (criteria != null)
            {
                // Matching relies on FiltersViewContext.Equals, so a builder whose context has an
                // empty name supports nothing.
                result = criteria.Equals(_viewContext);
            }
            return result;
        }
    }
}
