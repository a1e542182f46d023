using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	/// <summary>
	/// This is the data contract object WatchListPreferenceItem  
	/// </summary>
	[DataContract]
	public class WatchListPreferenceItem
	{
		/// <summary>
		/// Columns and SortedBy are rebuilt item by item so edits to the copy leave the source
		/// lists untouched; a null source or null list in it throws.
		/// </summary>
		public WatchListPreferenceItem(WatchListPreferenceItem copyFrom) : this()
		{
			PreferenceType = copyFrom.PreferenceType;
			PreferenceKey = copyFrom.PreferenceKey;
			LockedColumnCount = copyFrom.LockedColumnCount;
			IsUpdated = copyFrom.IsUpdated;
			IsRestoredToDefault = copyFrom.IsRestoredToDefault;
			Columns = copyFrom.Columns.Select(c => new WatchListColumnPreference() { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth}).ToList();
			SortedBy = copyFrom.SortedBy.Select(s => new WatchListSortedColumnPreference() { ColumnID = s.ColumnID, SortOrder = s.SortOrder}).ToList();
		}
		/// <summary>
		/// Kept out of the XML form, so a reloaded item always starts with IsUpdated false.
		/// </summary>
		[XmlIgnore]
		public bool IsUpdated { get; set; }
		//This is only set when users change to user preference from default preference, in that case
		//we need to force update the user preference even if user has made no changes to the default
		//settings that is saved in the user preferences.
		[XmlIgnore]
		internal bool IsRestoredToDefault { get; set; }

		/// <summary>
		/// Both lists start empty rather than null so callers and the copy constructor can
		/// enumerate them without a null check.
		/// </summary>
		public WatchListPreferenceItem()
		{
			Columns = new List<WatchListColumnPreference>();
			SortedBy = new List<WatchListSortedColumnPreference>();
		}

		[DataMember]
		public WatchListPreferenceTypes PreferenceType { get; set; }

		[DataMember]
		public string PreferenceKey { get; set; }

		[DataMember]
		public List<WatchListColumnPreference> Columns { get; set; }

		[DataMember]
		public List<WatchListSortedColumnPreference> SortedBy { get; set; }

		/// <summary>
		/// Has no range check here; zero is the default after construction.
		/// </summary>
		[DataMember]
		public int LockedColumnCount { get; set; }
	}
}
