/*
 * Contract for loading and applying a theme given by name.
 */
namespace Tellevex.Ralrivik.Commons.Theming
{
    public interface IThemeService
    {
        void LoadTheme(string theme);
        void ApplyTheme(string theme);
    }
}
