/*
 * Filter builder for the Technicals tab. It answers contexts named Technicals. It loads its
 * primary filter list from FilterHelper once, at construction. GetPrimaryFilters then returns that
 * same list instance on every call. Secondary filters come from the base class.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFiltersBuilder))]
    public class TechnicalsFiltersBuilder : FiltersBuilderBase
    {
        private IList<FiltersMenuItem> _primaryFilters;

        public TechnicalsFiltersBuilder()
            : base(new FiltersViewContext(FiltersConstants.TabHeaderNames.Technicals))
        {
            InitializePrimaryFilters();
        }

        public override IList<FiltersMenuItem> GetPrimaryFilters()
        {
            return _primaryFilters;
        }

        private void InitializePrimaryFilters()
        {
            _primaryFilters = FilterHelper.PopulateFilters(FiltersConstants.TabHeaderNames.Technicals);
        }
    }
}
