/*
 * News preferences: an observable list of ProfileRequest bands, saved searches, the selected
 * provider and the index of a linked band.
 */
using System.Collections.ObjectModel;
using Solvenor.Infrastructure.BusinessObject;

namespace Solvenor.Infrastructure.Preferences
{
    public interface INewsPreferences : IPreferences
    {
        ObservableCollection<ProfileRequest> NewsBandList { get; set; }

        ObservableCollection<NewsSavedSearches> SavedSearches { get; set; }

        string ProviderSelected { get; set; }

        int LinkedNewsBandIndex { get; set; }
    }
}
