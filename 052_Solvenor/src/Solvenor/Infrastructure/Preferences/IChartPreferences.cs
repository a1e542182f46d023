/*
 * Chart preferences: a default chart view and saved views keyed by string.
 */
using System.Collections.Generic;

namespace Solvenor.Infrastructure.Preferences
{
    public interface IChartPreferences : IPreferences
    {
        string DefaultChartView { get; set; }
        Dictionary<string, string> SavedChartViews { get; set; }
    }
}
