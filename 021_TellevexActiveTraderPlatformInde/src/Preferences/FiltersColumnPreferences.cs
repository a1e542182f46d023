/*
 * One shared preference object holds the filter grid's column list, stored in Local preferences
 * under the FiltersColumns key through the base class indexer. Setting the list writes it and
 * raises a change notification under that same key, and the load command listens for it. Update
 * skips the write, and so the notification, when handed the very list already stored, compared by
 * reference.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [DataContract(Name = "filtersPreferences", Namespace = "")]
    [Export(typeof(IFiltersPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FiltersColumnPreferences : BasePreferenceData, IFiltersPreferences
    {
        #region [Private Members]

        private const string PREF_COLUMNS = "FiltersColumns";

        private PreferenceType _defaultType;
        private ILog _logger;
        #endregion [Private Members]


        [ImportingConstructor]
        public FiltersColumnPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
            _defaultType = PreferenceType.Local;
            _logger = logger;
        }
        [DataMember]
        public System.Collections.Generic.List<FiltersColumnPreference> FiltersColumns
        {
            // The as cast yields null when the stored value is not a list of this type, so readers
            // check for null.
            get { return this[_defaultType, PREF_COLUMNS] as System.Collections.Generic.List<FiltersColumnPreference>; }
            set
            {
                this[_defaultType, PREF_COLUMNS] = value;
                base.RaisePropertyChanged(PREF_COLUMNS);
            }
        }

        public void Update(System.Collections.Generic.List<FiltersColumnPreference> columnPreferences)
        {
            if (this.FiltersColumns != columnPreferences)
            {
                this.FiltersColumns = columnPreferences;
            }
        }
    }
}
