using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Ralrivik.Commons.Theming;

namespace Tellevex.AdvancedChart.Theming
{
    /// <summary>
    /// Exposes functionality for loading the specified themes
    /// </summary>
	[Export(typeof(IChartThemeManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ChartThemeManager : ThemeManager, IChartThemeManager
	{
        #region Member Variables
        /// <summary>
        /// Used in the pack URIs, so it must match the assembly holding the XAML files.
        /// </summary>
        private const string AssemblyShortName = "Tellevex.AdvancedChart.Theming";
        // The sub-directory in which the controls file is located
        private const string ControlsPath = "Themes";
        // The name of the file with the controls definitions
        private const string ControlsFile = "ChartingTheme";
        
        #endregion Member Variables

        #region Constructor
		/// <summary>
        /// Initializes a new instance of the <see cref="ChartThemeManager"/> class.
        /// </summary>
        [ImportingConstructor]
		public ChartThemeManager()
            :base()
        {

			// Loaded themes go into the application-wide resources, so this instance needs a
			// running WPF Application when MEF creates it.
			ApplicationResources = Application.Current.Resources;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Gets the name of the 'light' theme
        /// </summary>
		public string LightTheme
		{
			get { return "Light"; }
		}

        /// <summary>
        /// Gets the name of the 'dark' theme
        /// </summary>
		public string DarkTheme
		{
			get { return "Dark"; }
		}

        /// <summary>
        /// Gets the name of the 'blue' theme
        /// </summary>
		public string BlueTheme
		{
			get { return "Blue"; }
		}
        #endregion Properties

        /// <summary>
        /// Determines if a given theme name is valid.
        /// </summary>
        /// <param name="themeName">The theme name to validate</param>
        /// <returns>True if the given theme name is valid, false otherwise.</returns>
        protected override bool IsThemeNameValid(string themeName)
        {
            // The comparison is ordinal and case-sensitive, so "dark" or null is rejected. A new
            // theme must be added here as well as given a brushes file.
            return (themeName == LightTheme || themeName == DarkTheme || themeName == BlueTheme);
        }
        /// <summary>
        /// Gets a URI representing the location of the controls template file 
        /// that corresponds to the given theme name.
        /// </summary>
        /// <param name="themeName">The name of the theme for which to find the control template file</param>
        protected override Uri GetControlTempateUri(string themeName) 
        {
            // Every theme name yields the same controls file, so the shared control styles are
            // independent of the theme and only the brushes differ. Example: any name gives
            // "/Tellevex.AdvancedChart.Theming;component/Themes/ChartingTheme.xaml".
            return new Uri(string.Format("/{0};component/{1}/{2}.xaml", AssemblyShortName, ControlsPath, ControlsFile), UriKind.Relative);
        }

        /// <summary>
        /// Gets a URI representing the location of the theme brushes file 
        /// that corresponds to the given theme name.
        /// </summary>
        /// <param name="themeName">The name of the theme for which to find the brushes template file</param>
        protected override Uri GetThemeBrushesUri(string themeName) 
        {
            // The theme name becomes the file name, so each accepted name needs a matching XAML
            // file under Themes/Brushes. Example: "Dark" gives
            // "/Tellevex.AdvancedChart.Theming;component/Themes/Brushes/Dark.xaml".
            return new Uri(string.Format("/{0};component/Themes/Brushes/{1}.xaml", AssemblyShortName, themeName), UriKind.Relative);
        }
	}
}
