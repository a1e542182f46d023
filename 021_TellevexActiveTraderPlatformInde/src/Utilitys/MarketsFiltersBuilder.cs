/*
 * Filter builder for the Markets tab, declared in the Utilitys namespace, unlike the other
 * builders. It answers contexts named Markets. It loads its primary filter list from FilterHelper
 * once, at construction. GetPrimaryFilters then returns that same list on every call.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilitys
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFiltersBuilder))]
    public class MarketsFiltersBuilder : FiltersBuilderBase
    {
        private IList<FiltersMenuItem> _primaryFilters;

        public MarketsFiltersBuilder()
            : base(new FiltersViewContext(FiltersConstants.TabHeaderNames.Markets))
        {
            InitializePrimaryFilters();
        }

        public override IList<FiltersMenuItem> GetPrimaryFilters()
        {
            return _primaryFilters;
        }

        private void InitializePrimaryFilters()
        {
            _primaryFilters = FilterHelper.PopulateFilters(FiltersConstants.TabHeaderNames.Markets);
        }
    }
}
