/*
 * Exposes two preference entries: the saved workspace layouts and the names of newly added
 * layouts. Both are read and written through the base class indexer under the protect preference
 * type. The class is exported as a single shared instance, so every importer reads and writes the
 * same entries.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [Export(typeof(ILayoutPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LayoutPreferences : BasePreferenceData, ILayoutPreferences
    {
        [ImportingConstructor]
        public LayoutPreferences(IPreferenceDataStore preferenceDataStore, ILog logger)
            : base(preferenceDataStore, logger, true)
        {
        }

        /// <summary>
        /// Collection of locally saved workspace layouts.
        /// </summary>
        public LayoutContents Layouts
        {
            // The as cast yields null when the entry is missing or holds another type, so callers
            // must handle a null collection.
            get { return this[PreferenceType.protect, "Layouts"] as LayoutContents; }

            set { this[PreferenceType.protect, "Layouts"] = value; }
        }

        /// <summary>
        /// Collection of names of newly added workspace layouts.
        /// </summary>
        public ObservableCollection<string> NewlyAddedLayouts
        {
            // Same rule as Layouts: a missing or differently typed entry comes back as null rather
            // than throwing.
            get { return this[PreferenceType.protect, "NewlyAddedLayouts"] as ObservableCollection<string>; }

            set { this[PreferenceType.protect, "NewlyAddedLayouts"] = value; }
        }
    }
}
