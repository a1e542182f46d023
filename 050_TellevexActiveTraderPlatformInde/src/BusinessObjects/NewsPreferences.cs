/*
 * Stores the user's news preferences as a shared MEF export, keeping saved searches, open bands
 * and a providers string as user-generated data through the base class indexer under fixed string
 * keys. The constructor assigns an empty SavedSearches collection when the getter returns null.
 * OpenBands gets no such default.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [Export(typeof(INewsPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NewsPreferences : BasePreferenceData, INewsPreferences
    {
        [ImportingConstructor]
        public NewsPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
            if (SavedSearches == null)
            {
                SavedSearches = new ObservableCollection<NewsPreferenceData>();
            }
        }

        public ObservableCollection<NewsPreferenceData> SavedSearches
        {
            // The as cast yields null when the stored value is missing or has another type, and
            // that is the case the constructor's null check covers.
            get => this[PreferenceType.UserGeneratedData, "SavedSearches"] as ObservableCollection<NewsPreferenceData>;
            set => this[PreferenceType.UserGeneratedData, "SavedSearches"] = value;
        }

        public ObservableCollection<NewsPreferenceData> OpenBands
        {
            get => this[PreferenceType.UserGeneratedData, "OpenBands"] as ObservableCollection<NewsPreferenceData>;
            set => this[PreferenceType.UserGeneratedData, "OpenBands"] = value;
        }
        public string ProvidersInPreferences
        {
            get => this[PreferenceType.UserGeneratedData, "ProvidersInPreferences"] as string;
            set => this[PreferenceType.UserGeneratedData, "ProvidersInPreferences"] = value;
        }
    }
}
