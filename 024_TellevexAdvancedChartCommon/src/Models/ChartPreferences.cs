/*
 * Groups a user's chart view settings: the default and last-used view names, recent indicator
 * names, the current view and the saved views. The collection and view setters turn a null
 * assignment into an empty value instead of storing null. FindView looks up a saved view by its
 * exact name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tellevex.AdvancedChart.Common.Models
{
    public class ChartPreferences
    {
        public string DefaultViewName { get; set; }
        public string LastUsedViewName { get; set; }

        private List<string> _recentIndicators;
        public List<string> RecentIndicators
        {
            get { return _recentIndicators; }
            set
            {
                // Null clears the existing list instead of replacing it, so anyone holding that
                // list sees it emptied.
                if (value == null)
                {
                    _recentIndicators.Clear();
                    return;
                }
                _recentIndicators = value;
            }
        }

        private ChartPreference _currentView;
        public ChartPreference CurrentView
        {
            get { return _currentView; }
            set
            {
                // Null is replaced with a fresh default ChartPreference, whereas the list setters
                // clear their lists.
                if (value == null)
                {
                    _currentView = new ChartPreference();
                    return;
                }
                _currentView = value;
            }
        }

        private List<ChartPreference> _chartViews;
        public List<ChartPreference> ChartViews
        {
            get { return _chartViews; }
            set
            {
                // Null empties the current saved-view list in place.
                if (value == null)
                {
                    _chartViews.Clear();
                    return;
                }
                _chartViews = value;
            }
        }

        /// <summary>
        /// Drawing objects are not written by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public string DrawingObjects { get; set; }

        /// <summary>
        /// The constructor assigns the lists before anything else, so a later null assignment
        /// clears an existing list.
        /// </summary>
        public ChartPreferences()
        {
            LastUsedViewName = string.Empty;
            DefaultViewName = string.Empty;

            RecentIndicators = new List<string>();
            CurrentView = new ChartPreference();
            ChartViews = new List<ChartPreference>();
        }

        /// <summary>
        /// If not found returns null
        /// </summary>
        public ChartPreference FindView(string name)
        {
            if (string.IsNullOrEmpty(name) || ChartViews == null) return null;
            // Equals compares names ordinally and with case, and the first match wins when several
            // views share a name.
            return ChartViews.FirstOrDefault(view => view.ViewName.Equals(name));
        }
    }
}
