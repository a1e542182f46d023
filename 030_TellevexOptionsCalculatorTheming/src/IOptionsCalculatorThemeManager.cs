using Tellevex.Ralrivik.Commons.Theming;

namespace Tellevex.OptionsCalculator.Theming
{
    /// <summary>
    /// The theme manager of the options calculator's brushes and control templates.
    /// </summary>
    public interface IOptionsCalculatorThemeManager : IThemeManager
    {
    }
}
