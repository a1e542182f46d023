using System.Collections.Generic;
using System.Runtime.Serialization;
using Solvenor.Infrastructure.Preferences;

namespace Preferences.Model
{
    [DataContract(Name="Chart")]
    public class ChartPreferences : Preferences, IChartPreferences
    {
        public ChartPreferences()
        {
            Name = "CHART";
            IsDirty = false;
        }

        /// <summary>
        /// Static, so every ChartPreferences instance shares one value, and reading one instance
        /// changes all of them.
        /// </summary>
        private static string defaultChartView;
        [DataMember]
        public string DefaultChartView
        {
            get
            {
                return defaultChartView;
            }
            set
            {
                if (value != defaultChartView)
                {
                    defaultChartView = value;
                }
            }
        }

        /// <summary>
        /// Also static and shared across instances; the setter stores the reference given, not a
        /// copy.
        /// </summary>
        private static Dictionary<string, string> savedChartViews;
        [DataMember]
        public Dictionary<string, string> SavedChartViews
        {
            get
            {
                return savedChartViews;
            }
            set
            {
                savedChartViews = value;
            }
        }
    }
}
