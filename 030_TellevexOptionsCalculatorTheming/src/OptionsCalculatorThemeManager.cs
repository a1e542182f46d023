/*
 * Provides one shared, MEF-exported theme manager that works on the running application's
 * resources, accepts three theme names and maps each name to relative pack URIs inside the UI
 * assembly.
 */
namespace Tellevex.OptionsCalculator.Theming
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Tellevex.Ralrivik.Commons.Theming;

    [Export(typeof(IOptionsCalculatorThemeManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionsCalculatorThemeManager : ThemeManager, IOptionsCalculatorThemeManager
    {
        private const string AssemblyShortName = "Tellevex.OptionsCalculator.UI";
        private const string ControlsPath = "Themes";
        private const string ControlsFile = "OptionsCalculatorTheme";

        [ImportingConstructor]
        public OptionsCalculatorThemeManager()
        {
            // This reads Application.Current, so it needs a running WPF Application; if Current is
            // null, this line throws.
            this.ApplicationResources = Application.Current.Resources;
        }

        protected override bool IsThemeNameValid(string themeName)
        {
            // The comparison is ordinal and case-sensitive, so "dark" is rejected.
            return themeName == "Light" || themeName == "Dark" || themeName == "Blue";
        }

        protected override System.Uri GetControlTempateUri(string themeName)
        {
            // themeName is ignored, so every theme shares one control template file:
            // "/Tellevex.OptionsCalculator.UI;component/Themes/OptionsCalculatorTheme.xaml".
            var uri = new System.Uri(string.Format(
                "/{0};component/{1}/{2}.xaml",
                AssemblyShortName,
                ControlsPath,
                ControlsFile),
                System.UriKind.Relative);

            return uri;
        }

        protected override System.Uri GetThemeBrushesUri(string themeName)
        {
            // For example, "Dark" gives
            // "/Tellevex.OptionsCalculator.UI;component/Themes/Brushes/PC_Dark.xaml".
            var uri = new System.Uri(
                string.Format(
                "/{0};component/Themes/Brushes/PC_{1}.xaml", AssemblyShortName, themeName),
                System.UriKind.Relative);
            return uri;
        }
    }
}
