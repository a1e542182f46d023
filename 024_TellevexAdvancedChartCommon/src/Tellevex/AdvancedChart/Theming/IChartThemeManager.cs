/*
 * Extends the theme manager with the names of the light, dark and blue themes.
 */
using Tellevex.Ralrivik.Commons.Theming;

namespace Tellevex.AdvancedChart.Theming
{
    public interface IChartThemeManager : IThemeManager
    {
        string LightTheme { get;  }
        string DarkTheme { get;  }
        string BlueTheme { get; }
    }
}
