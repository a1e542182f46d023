/*
 * Holds one saved chart view: its name, symbol, tab-header flag, save options and an ordered list
 * of per-tab Preference objects. XmlSerializer writes everything except Version, the indexer and
 * Count. CopyFrom resizes this object's tab list to the source's length by copying matching tabs
 * in place, appending new ones and trimming extras. It then sets every tab's ShowChartTabs to the
 * header flag. CompareVersion orders version strings numerically when it can and falls back to
 * string comparison.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml.Serialization;
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Common.Models
{
    public class ChartPreference : ObservableObject
    {
        public static string SystemDefaltViewName
        {
            // The constructor assigns this fixed identifier as ViewName, so a new instance carries
            // it until it is renamed.
            get { return "5CEDF102-E961-4BFE-BEFC-C24B8DE398C3"; }
        }

        private string _viewName;
        private string _symbol;
        private bool _showTabHeader;

        /// <summary>
        /// Comparable Version of the this object
        /// </summary>
        [XmlIgnore]
        public string Version { get; set; }

        public string ViewName
        {
            get { return _viewName; }
            set { _viewName = value; }
        }

        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        /// <summary>
        /// The save options are serialized with the view. CopyFrom overwrites them through
        /// SaveOptions.CopyFrom.
        /// </summary>
        public SaveOptions SaveOptions { get; set; }

        public bool ShowTabHeader
        {
            get { return _showTabHeader; }
            // A change notification is raised only when the value actually changes. ViewName and
            // Symbol raise none.
            set { if (_showTabHeader != value) { _showTabHeader = value; RaisePropertyChanged("ShowTabHeader"); } }
        }

        /// <summary>
        /// Tab order matters, because CopyFrom pairs tabs with the source's tabs by index.
        /// </summary>
        public List<Preference> Preferences { get; set; }

        /// <summary>
        /// Every reference property is set non-null here, so Count, the indexer and CopyFrom work
        /// on a fresh instance.
        /// </summary>
        public ChartPreference()
        {
            ShowTabHeader = true;
            Version = string.Empty;
            ViewName = SystemDefaltViewName;
            Symbol = string.Empty;
            SaveOptions = new SaveOptions();
            Preferences = new List<Preference>();
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public ChartPreference(ChartPreference src) : this()
        {
            // The chained this() runs first, so Preferences and SaveOptions exist before copying
            // starts.
            CopyFrom(src);
        }

        /// <summary>
        /// Copies everything from the source, then takes over the source's save options.
        /// </summary>
        public void CopyFrom(ChartPreference src)
        {
            // Tabs are copied with all four save flags set to true, regardless of what the
            // source's own options say.
            CopyFrom(src, new SaveOptions
            {
                SaveChartSettings = true,
                SaveEvents = true,
                SaveIndicators = true,
                SaveTimeFrequency = true
            });

            // After the copy, the all-true options stored by the inner call are replaced with the
            // source's options.
            SaveOptions.CopyFrom(src.SaveOptions);
        }

        /// <summary>
        /// This is a one direectional copy act. I am copying information from source into the target.
        /// </summary>
        /// <param name="src">Source</param>
        /// <param name="saveOptions">Options selecting what is copied</param>
        public void CopyFrom(ChartPreference src, SaveOptions saveOptions)
        {
            // These fields are copied unconditionally. Only the per-tab copies receive
            // saveOptions.
            ViewName = src.ViewName;
            Symbol = src.Symbol;
            ShowTabHeader = src.ShowTabHeader;
            // The options used for this copy are stored on this object.
            SaveOptions.CopyFrom(saveOptions);

            // Copying runs up to the shorter list. For example, with 3 source tabs and 5 here,
            // tabs 0 to 2 are copied and tabs 3 and 4 are removed below.
            for (int i = 0; i < src.Count && i < this.Count; i++)
            {
                this[i].CopyFrom(src[i], saveOptions);
            }
            // Add tabs if necessary
            if (src.Count > Count)
            {
                // New tabs are added for source indexes beyond this list. With 4 source tabs and 2
                // here, indexes 2 and 3 are appended.
                for (int i = Count; i < src.Count; i++)
                {
                    var preference = new Preference();
                    preference.CopyFrom(src[i], saveOptions);
                    Preferences.Add(preference);
                }
            }
                // Remove tabs if necessary
            else if (src.Count < Count)
            {
                int minCount = src.Count;
                while (Count > minCount)
                {
                    // Removing at minCount each time takes off the first surplus tab until the
                    // count matches the source.
                    Preferences.RemoveAt(minCount);
                }
            }

            // This runs after resizing, so appended tabs get the header flag as well.
            Preferences.ForEach(preference => { preference.ChartSettings.ShowChartTabs = ShowTabHeader; });
        }

        /// <summary>
        /// Compares two versions.  Examples: 5.3.115.15188 vs 5.3.116.16254
        /// </summary>
        public static int CompareVersion(string version1, string version2)
        {
            // Identical strings, including two nulls, return 0 before any parsing.
            if (version1 == version2)
            {
                return 0;
            }

            double v1 = 0;
            double v2 = 0;

            // Strings that parse as plain numbers are compared as doubles. For example, 5.3
            // against 5.10 gives 1, because 5.10 parses as 5.1.
            if (Double.TryParse(version1, out v1) && Double.TryParse(version2, out v2))
            {
                if (v1 > v2)
                {
                    return 1;
                }
                else if (v1 == v2)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }

            System.Version ver1;
            System.Version ver2;
            // Strings with four parts, such as 5.3.115.15188, fail the double parse and come here.
            // They compare part by part, so against 5.3.116.16254 the third parts 115 and 116 make
            // the result negative.
            if (System.Version.TryParse(version1, out ver1) && System.Version.TryParse(version2, out ver2))
            {
                return ver1.CompareTo(ver2);
            }

            // When neither parse succeeds, the strings are compared by the current culture, and
            // null sorts before any string.
            return String.Compare(version1, version2);
        }

        /// <summary>
        /// The indexer is excluded from XML and reads and writes Preferences directly. An index out
        /// of range throws as List does.
        /// </summary>
        [XmlIgnore]
        public Preference this[int index]
        {
            get { return Preferences[index]; }
            set { Preferences[index] = value; }
        }

        /// <summary>
        /// Count is excluded from XML and always reflects the current size of Preferences.
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return Preferences.Count; }
        }
    }
}
