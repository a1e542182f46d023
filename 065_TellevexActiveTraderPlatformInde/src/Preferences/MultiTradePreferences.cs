using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// Shared part: the Multi-Trade view model and its sort and column commands all change the
    /// same lists, which Update marks for saving.
    /// </summary>
    [Export(typeof(IMultiTradePreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MultiTradePreferences : BasePreferenceData, IMultiTradePreferences
    {
        private const string PREF_COLUMNS = "MultiTradeColumns";
        private const string PREF_TOOLCONTEXT = "MultiTradeToolContext";

        private readonly PreferenceType _defaultType = PreferenceType.Trade;

        [ImportingConstructor]
        public MultiTradePreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
        }

        /// <summary>
        /// An empty list is stored when nothing is, so the callers' additions reach the store.
        /// </summary>
        public List<MultiTradeSortPreferences> ColumnPreferences
        {
            get
            {
                var columns = this[_defaultType, PREF_COLUMNS] as List<MultiTradeSortPreferences>;
                if (columns == null)
                {
                    columns = new List<MultiTradeSortPreferences>();
                    this[_defaultType, PREF_COLUMNS] = columns;
                }
                return columns;
            }
            set { this[_defaultType, PREF_COLUMNS] = value; }
        }

        public List<Context> ToolContext
        {
            get
            {
                var contexts = this[_defaultType, PREF_TOOLCONTEXT] as List<Context>;
                if (contexts == null)
                {
                    contexts = new List<Context>();
                    this[_defaultType, PREF_TOOLCONTEXT] = contexts;
                }
                return contexts;
            }
            set { this[_defaultType, PREF_TOOLCONTEXT] = value; }
        }

        /// <summary>
        /// The lists are changed in place, so the store is told that they changed.
        /// </summary>
        public void Update()
        {
            UpdatePreference(_defaultType);
        }
    }
}
