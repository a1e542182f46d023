/*
 * Contract for switching the active theme and exposing its resources.
 */
using System.Windows;

namespace Tellevex.Ralrivik.Commons.Theming
{
    public interface IThemeManager
    {
        string CurrentTheme { get; }
        ResourceDictionary ThemeResources { get; }
        void ApplyTheme(string themeName);
    }
}
