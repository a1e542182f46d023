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
        /// Held per instance, so each ChartPreferences instance keeps its own value.
        /// </summary>
        private string defaultChartView;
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
        /// Also held per instance; the setter stores the reference given, not a
        /// copy.
        /// </summary>
        private Dictionary<string, string> savedChartViews;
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
