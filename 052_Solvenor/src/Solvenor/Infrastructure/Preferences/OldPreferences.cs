using System.Collections.Generic;
using Solvenor.Commons.Enums;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Solvenor.Infrastructure.Preferences
{
    #region Option chain preferences
    /// <summary>
    /// Root of Option chain preferences data
    /// </summary>
    [XmlRoot("optionChainPreferences")]
    public class OptionChainPreferencesData
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OptionChainPreferencesData()
        {
            // Lists start empty so a root with no columns or sortedBy element still gives non-null
            // lists.
            Columns = new List<OptionChainColumnPreference>();
            SortedBy = new List<OptionChainSortedColumnPreference>();
        }

        /// <summary>
        /// Returns the preferences for each column
        /// </summary>
        [XmlArray("columns"), XmlArrayItem("column")]
        public List<OptionChainColumnPreference> Columns { get; set; }

        /// <summary>
        /// Returns the preferences for sorting the list
        /// </summary>
        [XmlArray("sortedBy"), XmlArrayItem("column")]
        public List<OptionChainSortedColumnPreference> SortedBy { get; set; }
    }
    /// <summary>
    /// Sorted column preferences for option chain
    /// </summary>
    public class OptionChainSortedColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// List sort order
        /// </summary>
        [XmlAttribute("order")]
        public ListSortDirection SortOrder { get; set; }
    }
    /// <summary>
    /// Column preference for option chain
    /// </summary>
    public class OptionChainColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// Column width
        /// </summary>
        [XmlAttribute("width")]
        public double ColumnWidth { get; set; }
    }
    #endregion

    #region Orders preferences
    /// <summary>
    /// Orders preferences data
    /// </summary>
    [XmlRoot("ordersPreferences")]
    public class OrdersPreferencesData
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OrdersPreferencesData()
        {
            // Settings start with their own defaults, which stay when the XML has no settings
            // element.
            Settings = new OrdersSettingsPreference();
            Columns = new List<OrdersColumnPreference>();
            SortedBy = new List<OrdersSortedColumnPreference>();
        }
        /// <summary>
        /// Return the settings
        /// </summary>
        [XmlElement("settings")]
        public OrdersSettingsPreference Settings { get; set; }
        /// <summary>
        /// Return the preferences for each column
        /// </summary>
        [XmlArray("columns"), XmlArrayItem("column")]
        public List<OrdersColumnPreference> Columns { get; set; }

        /// <summary>
        /// Returns the preferences for sorting the list
        /// </summary>
        [XmlArray("sortedBy"), XmlArrayItem("column")]
        public List<OrdersSortedColumnPreference> SortedBy { get; set; }
    }
    /// <summary>
    /// Orders setting preferences
    /// </summary>
    public class OrdersSettingsPreference
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OrdersSettingsPreference()
        {
            // A missing showVerifiedCanceled attribute leaves true.
            ShowVerifiedCanceledOrders = true;
            // One column is locked unless the XML gives lockedColumns.
            LockedColumnCount = 1;
        }
        /// <summary>
        /// If user wants to show verified canceled orders
        /// </summary>
        [XmlAttribute("showVerifiedCanceled")]
        public bool ShowVerifiedCanceledOrders { get; set; }

        /// <summary>
        /// Number of columsn to lock
        /// </summary>
        [XmlAttribute("lockedColumns")]
        public int LockedColumnCount { get; set; }
    }

    /// <summary>
    /// Sorted column preferences for orders list view
    /// </summary>
    public class OrdersSortedColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// List sort order
        /// </summary>
        [XmlAttribute("order")]
        public ListSortDirection SortOrder { get; set; }
    }

    /// <summary>
    /// Column preference for orders list view
    /// </summary>
    public class OrdersColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// Column width
        /// </summary>
        [XmlAttribute("width")]
        public double ColumnWidth { get; set; }
    }
    #endregion

    #region Watchlist preferences
    /// <summary>
    /// Data class of type WatchListPreferencesData which contains 
    /// items object that contains the preferences for each watch list. 
    /// </summary>
    [XmlRoot("watchListPreferences")]
    public class WatchListPreferencesData
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WatchListPreferencesData()
        {
            // Starts empty so a missing items element gives an empty list, not null.
            PreferenceItems = new List<WatchListPreferenceItem>();
        }

        /// <summary>
        /// Return the list of items associated with the watchlist preferences
        /// </summary>
        [XmlArray("items"), XmlArrayItem("item")]
        public List<WatchListPreferenceItem> PreferenceItems { get; set; }
    }
    /// <summary>
    /// WatchList preference item
    /// </summary>
    public class WatchListPreferenceItem
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WatchListPreferenceItem()
        {
            // Each item gets empty lists so a missing columns or sortedBy element reads as empty.
            Columns = new List<WatchListColumnPreference>();
            SortedBy = new List<WatchListSortedColumnPreference>();
        }

        /// <summary>
        /// Watchlist type
        /// </summary>
        [XmlAttribute("prefType")]
        public WatchListPreferenceTypes PreferenceType { get; set; }

        /// <summary>
        /// Watchlist name
        /// </summary>
        [XmlAttribute("prefKey")]
        public string PreferenceKey { get; set; }

        /// <summary>
        /// Returns the preferences for each column
        /// </summary>
        [XmlArray("columns"), XmlArrayItem("column")]
        public List<WatchListColumnPreference> Columns { get; set; }

        /// <summary>
        /// Returns the preferences for sorting the list
        /// </summary>
        [XmlArray("sortedBy"), XmlArrayItem("column")]
        public List<WatchListSortedColumnPreference> SortedBy { get; set; }

        /// <summary>
        /// Number of columsn to lock
        /// </summary>
        [XmlAttribute("lockedColumns")]
        public int LockedColumnCount { get; set; }
    }

    /// <summary>
    /// Sorted column preferences
    /// </summary>
    public class WatchListSortedColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// List sort order
        /// </summary>
        [XmlAttribute("order")]
        public Solvenor.Commons.Enums.SortType SortOrder { get; set; }
    }

    /// <summary>
    /// Column preference
    /// </summary>
    public class WatchListColumnPreference
    {
        /// <summary>
        /// Column ID
        /// </summary>
        [XmlAttribute("id")]
        public string ColumnID { get; set; }
        /// <summary>
        /// Column width
        /// </summary>
        [XmlAttribute("width")]
        public double ColumnWidth { get; set; }
    }
    #endregion
}
