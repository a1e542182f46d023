/*
 * A data contract, written under the element name newsPreferenceData with an empty namespace,
 * holding one news band's or saved search's text, filters, date range and layout. Every member is
 * optional, so stored data lacking a member still reads, leaving that member at its type's
 * default.
 */
using System;
using System.Runtime.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// A saved news search or an open news band as the News tool keeps it in the preferences
    /// (NewsPreferences.SavedSearches / OpenBands); Type holds the band's NewsBandType name.
    /// </summary>
    [DataContract(Namespace = "", Name = "newsPreferenceData")]
    public class NewsPreferenceData
    {
        /// <summary>
        /// A public field where the others are properties; the serializer still reads and writes it
        /// under the name isQuickSearch.
        /// </summary>
        [DataMember(Name = "isQuickSearch", IsRequired = false)]
        public bool _isQuickSearch;

        [DataMember(Name = "type", IsRequired = false)]
        public string Type { get; set; }

        [DataMember(Name = "displayName", IsRequired = false)]
        public string DisplayName { get; set; }

        [DataMember(Name = "displaySearchText", IsRequired = false)]
        public string DisplaySearchText { get; set; }

        [DataMember(Name = "searchText", IsRequired = false)]
        public string SearchText { get; set; }

        [DataMember(Name = "saveSearchKeyName", IsRequired = false)]
        public string SaveSearchKeyName { get; set; }

        /// <summary>
        /// Providers, NewsTypes and Sectors are each kept as a single string.
        /// </summary>
        [DataMember(Name = "providers", IsRequired = false)]
        public string Providers { get; set; }

        [DataMember(Name = "newsTypes", IsRequired = false)]
        public string NewsTypes { get; set; }

        [DataMember(Name = "sectors", IsRequired = false)]
        public string Sectors { get; set; }

        [DataMember(Name = "isFilterOn", IsRequired = false)]
        public bool IsFilterOn { get; set; }

        [DataMember(Name = "filterTimeFrame", IsRequired = false)]
        public TimeFrame FilterTimeFrame { get; set; }

        /// <summary>
        /// When absent, FromDate and ToDate read as DateTime.MinValue, and a missing
        /// FilterTimeFrame takes its enum's zero value.
        /// </summary>
        [DataMember(Name = "fromDate", IsRequired = false)]
        public DateTime FromDate { get; set; }

        [DataMember(Name = "toDate", IsRequired = false)]
        public DateTime ToDate { get; set; }

        /// <summary>
        /// A missing DisplayOrder or BandHeight reads as 0, so several entries can share order 0
        /// and a band can load with zero height.
        /// </summary>
        [DataMember(Name = "displayOrder", IsRequired = false)]
        public int DisplayOrder { get; set; }

        [DataMember(Name = "bandHeight", IsRequired = false)]
        public double BandHeight { get; set; }

        [DataMember(Name = "isCollapsed", IsRequired = false)]
        public bool IsCollapsed { get; set; }

        [DataMember(Name = "isLinked", IsRequired = false)]
        public bool IsLinked { get; set; }
    }
}
