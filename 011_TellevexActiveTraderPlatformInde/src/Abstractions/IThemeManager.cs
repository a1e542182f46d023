namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    /// <summary>
    /// The program's theme manager (Themes' ThemeManager): the Ralrivik theme contract, so the
    /// charting and calculator parts can use the same instance, plus the names of the three themes
    /// and the lock that serializes theme changes.
    /// </summary>
    public interface IThemeManager : Tellevex.Ralrivik.Commons.Theming.IThemeManager
    {
        string WhiteTheme { get; }

        string BlackTheme { get; }

        string BlueTheme { get; }

        object ThemeChangeSyncObj { get; }
    }
}
