/*
 * Stores which option chain columns are shown, with their widths and sort columns, as a
 * serializable preference. When the stored list is null or empty, the Columns getter returns one
 * static list of seven default columns, so reading Columns never gives null.
 * UpdateOptionChainPreference rebuilds the stored list from a selection and keeps known widths.
 * RestoreToDefault drops the stored list so the defaults show again. The copy constructor builds
 * new entry objects, so edits to the copy's entries don't reach the source.
 */
using System.Collections.Generic;
using System.Linq;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class OptionChainPreferencesData
    {
        public const string DefaultColumnID = "StrikePrice";
        public const string Bid = "BidPrice";
        public const string Ask = "AskPrice";

        [System.ComponentModel.Composition.ImportingConstructor]
        public OptionChainPreferencesData()
        {
            Columns = new List<OptionChainColumnPreference>();
            SortedBy = new List<OptionChainSortedColumnPreference > ();
        }
        /// <summary>
        /// Built once and shared by every instance; the getter hands out this same list object, so
        /// a change made through Columns while no list is stored is seen everywhere.
        /// </summary>
        private static List<OptionChainColumnPreference> _defaultColumnPreferences;
        static OptionChainPreferencesData()
        {
            _defaultColumnPreferences = new List<OptionChainColumnPreference>();
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = "CMenu" });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = "LastPrice" });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = "NetChange" });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = Bid });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = Ask });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = "Volume" });
            _defaultColumnPreferences.Add(new OptionChainColumnPreference { ColumnID = "OpenInterest" });
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<OptionChainColumnPreference> Columns { 
            get
            {
                // An empty stored list counts as none: storing an empty list, or null as
                // RestoreToDefault does, makes this return the defaults.
                return (_columnPreferences != null && _columnPreferences.Count > 0) ? _columnPreferences : _defaultColumnPreferences;
            }
            set
            {
                _columnPreferences = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<OptionChainSortedColumnPreference> SortedBy { get; set; }

        private List<OptionChainColumnPreference> _columnPreferences;
        public OptionChainPreferencesData(OptionChainPreferencesData prefData)
        {
            // If the source has no stored list, the defaults are copied, so the new instance gets
            // its own seven entries.
            Columns = prefData.Columns.Select(c => new OptionChainColumnPreference{ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth}).ToList();
            SortedBy = prefData.SortedBy.Select(s => new OptionChainSortedColumnPreference{ColumnID = s.ColumnID, SortOrder = s.SortOrder}).ToList();
        }

        public void UpdateOptionChainPreference(IEnumerable<string> selectedColumns)
        {
            // The width lookup runs inside ToList, before the assignment, so it reads the old
            // columns, and an ID not found gets width 0. Example: old CMenu 20 and LastPrice 50,
            // selection Volume then LastPrice, gives Volume 0 and LastPrice 50.
            Columns = selectedColumns.Select(c => new OptionChainColumnPreference { ColumnID = c, ColumnWidth = Columns.Where(o => o.ColumnID == c).Select(o => o.ColumnWidth).FirstOrDefault()}).ToList();
            // CMenu is forced to the front with width 0, so the example becomes CMenu 0, Volume 0,
            // LastPrice 50. An empty selection stores an empty list, so Columns reads as the
            // defaults, which already hold CMenu.
            if (Columns.Any(c => c.ColumnID == "CMenu") == false)
            {
                Columns.Insert(0, new OptionChainColumnPreference() { ColumnID = "CMenu", ColumnWidth = 0 });
            }
        }

        public void RestoreToDefault()
        {
            Columns = null; // this will cause Columns getter to return the default columns
            SortedBy.Clear();
        }
    }
}
