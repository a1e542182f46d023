namespace Tellevex.OptionsCalculator.Common.Services
{
    /// <summary>
    /// What the page hosting the calculator says about its layout.
    /// </summary>
    public interface IJavaScriptService
    {
        /// <summary>
        /// Gets whether the calculator shows its own symbol search box.
        /// </summary>
        bool SearchBoxVisibility();
    }
}
