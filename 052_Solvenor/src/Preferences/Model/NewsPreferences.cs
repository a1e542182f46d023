/*
 * Holds the news panel settings: a list of news bands (ProfileRequest items), saved searches, a
 * linked band index and the selected provider. The two collection setters move a CollectionChanged
 * handler from the old collection to the new one, so adding, removing or replacing items in the
 * held collection sets IsDirty. Assigning a whole new collection does not set it. ProviderSelected
 * sets IsDirty when it changes to a non-null value, while LinkedNewsBandIndex never does.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using Solvenor.Infrastructure.BusinessObject;
using Preferences.Model;
using Solvenor.Infrastructure.Preferences;

namespace Preferences.Model
{
    [DataContract(Name = "News")]
    [KnownType(typeof(ProfileRequest))]
    public class NewsPreferences : Preferences, INewsPreferences
    {
        public NewsPreferences()
        {
            this.Name = "NEWS";
            this.NewsBandList = new ObservableCollection<ProfileRequest>();
            this.SavedSearches = new ObservableCollection<NewsSavedSearches>();
            this.LinkedNewsBandIndex = 0;
            // Cleared after the assignments above, so a freshly built instance reports no unsaved
            // changes even though its collections were just attached.
            this.IsDirty = false;
        }

        /// <summary>
        /// Starts at -1 from the initializer, then the constructor sets it to 0.
        /// </summary>
        int linkedNewsBandIndex = -1;
        [DataMember]
        public int LinkedNewsBandIndex
        {
            get
            {
                return linkedNewsBandIndex;
            }
            set
            {
                // Only stores the new value; unlike ProviderSelected, a change here never marks
                // the preferences dirty.
                if (value != linkedNewsBandIndex)
                {
                    linkedNewsBandIndex = value;
                }
            }
        }

        private static PropertyChangedEventArgs LinkedNewsBandIndexChangedEventArgs = new PropertyChangedEventArgs("LinkedNewsBandIndex");

        private ObservableCollection<ProfileRequest> _NewsBandList;

        [DataMember]
        public ObservableCollection<ProfileRequest> NewsBandList
        {
            get
            {
                return _NewsBandList;
            }
            set
            {
                // Assigning the collection already held does nothing. Otherwise the handler is
                // detached from the old collection first, so a collection no longer held cannot
                // mark this instance dirty. Null is accepted and leaves no handler attached.
                if (!ReferenceEquals(value, _NewsBandList))
                {
                    // Unhook from old event.
                    if (_NewsBandList != null)
                        _NewsBandList.CollectionChanged -= _NewsBandList_CollectionChanged;

                    _NewsBandList = value;

                    // Hook to new event.
                    if (_NewsBandList != null)
                        _NewsBandList.CollectionChanged += _NewsBandList_CollectionChanged;
                }
            }

        }

        /// <summary>
        /// Every kind of collection change (add, remove, replace, move, reset) sets IsDirty. Edits
        /// inside an item that raise no CollectionChanged go unnoticed.
        /// </summary>
        void _NewsBandList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

        private static PropertyChangedEventArgs NewsBandListChangedEventArgs = new PropertyChangedEventArgs("NewsBandList");

        private ObservableCollection<NewsSavedSearches> _SavedSearches;

        [DataMember]
        public ObservableCollection<NewsSavedSearches> SavedSearches
        {
            get
            {
                return _SavedSearches;
            }
            set
            {
                // Same swap pattern as NewsBandList: skip the same reference, detach from the old
                // collection, attach to the new one, and allow null.
                if (!ReferenceEquals(value, _SavedSearches))
                {
                    // Unhook from old event.
                    if (_SavedSearches != null)
                        _SavedSearches.CollectionChanged -= _SavedSearches_CollectionChanged;

                    _SavedSearches = value;

                    // Hook to new event.
                    if (_SavedSearches != null)
                        _SavedSearches.CollectionChanged += _SavedSearches_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any change to the held saved-search collection marks the preferences for saving.
        /// </summary>
        void _SavedSearches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

        private static PropertyChangedEventArgs SavedSearchesChangedEventArgs = new PropertyChangedEventArgs("SavedSearches");

        /// <summary>
        /// property ProviderSelected
        /// </summary>
        private string _ProviderSelected;
        [DataMember]
        public string ProviderSelected
        {
            get
            {
                return _ProviderSelected;
            }
            // Null is ignored, so once a provider is set the property cannot be cleared back to
            // null. Setting the same string again leaves IsDirty as it was.
            set
            {
                //extra check to prevent dirty flag being set when the value actually set is null matching the case of the property not being set
                if ((value != null) && (value != _ProviderSelected))
                {
                    _ProviderSelected = value;
                    this.IsDirty = true;
                }
            }
        }

        private static PropertyChangedEventArgs ProviderSelectedChangedEventArgs = new PropertyChangedEventArgs("ProviderSelected");
    }
}
