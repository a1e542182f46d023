/*
 * Shared, exported service that switches the application's theme at runtime. The constructor
 * merges one empty dictionary into the application resources. Each ApplyTheme call then repoints
 * that dictionary's Source to a brush file named after the theme. It also maps the theme name onto
 * a chart theme for the two imported chart and options-calculator managers. On the first
 * successful call, it merges every dictionary listed in AllControls.xaml. Calls are serialized
 * through a static lock, and failures are only logged, never rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.WPF.ATP.Themes.ThemeManager
{
    /// <summary>
    /// ThemeManager is responsible for managing and applying themes    
    /// </summary>
    [Export(typeof(IThemeManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ThemeManager:ObservableObject, IThemeManager
    {
        /// <summary>
        /// Application.Current must exist when this runs. The dictionary added here stays the same
        /// object for the service's lifetime. Later theme changes only swap its Source, so its
        /// place among the merged dictionaries is kept.
        /// </summary>
        [ImportingConstructor]
        public ThemeManager(Lazy<ILog> logger)
        {
            _logger = logger;
            _themeResources = new ResourceDictionary();            
            Application.Current.Resources.MergedDictionaries.Add(_themeResources);
        }

        string _currentTheme;        
        readonly Lazy<ILog> _logger;

        /// <summary>
        /// Static, so every instance shares this lock. It is exposed through ThemeChangeSyncObj so
        /// outside code can hold the same lock while a theme changes.
        /// </summary>
        private static readonly object _themeChangeSyncObj = new object();

        [Import]
        public Lazy<Tellevex.AdvancedChart.Theming.IChartThemeManager> ChartThemeManager { get; set; }

        [Import]
        public Lazy<Tellevex.OptionsCalculator.Theming.IOptionsCalculatorThemeManager> OptionsCalculatorThemeManager { get; set; }

        /// <summary> 
        /// Gets the Theme Names
        /// </summary> 
        public string WhiteTheme
        {
            get
            {
                return "WhiteTheme";
            }
        }

        public string BlackTheme
        {
            get
            {
                return "BlackTheme";
            }
        }

        public string BlueTheme
        {
            get
            {
                return "BlueTheme";
            }
        }        

        /// <summary> 
        /// Gets the current Theme
        /// </summary> 
        public string CurrentTheme 
        {
            get { return _currentTheme; }
            private set
            {
                _currentTheme = value;
                RaisePropertyChanged("CurrentTheme");
            }
        }

        ResourceDictionary _themeResources;
        public ResourceDictionary ThemeResources
        {
            get { return _themeResources; }
            private set
            {
                _themeResources = value;
                RaisePropertyChanged("ThemeResources");
            }
        }                        

        public object ThemeChangeSyncObj => _themeChangeSyncObj;
        
        /// <summary>
        /// Applies the given theme
        /// </summary>
        /// <param name="themeName"></param>
        public void ApplyTheme(string themeName)
        {
            lock (ThemeChangeSyncObj)
            {
                // A null or whitespace name, or the name already applied, returns at once. The
                // message is logged only if the lazy logger was already created, so this path
                // never forces its creation.
                if (string.IsNullOrWhiteSpace(themeName) || themeName.Equals(CurrentTheme))
                    {
                        if (_logger.IsValueCreated)
                        {
                            _logger.Value.Info("Theme name empty or already set: " + themeName);
                        }
                        return;
                    }

                try
                {                    
                    // For example, "BlueTheme" gives
                    // "/Themes;component/BrushResources-BlueTheme.xaml". The name is not checked
                    // against the three known themes, so an unknown name fails while loading and
                    // lands in the catch below.
                    string theme = string.Format("/Themes;component/BrushResources-{0}.xaml", themeName);
                    _themeResources.Source = new Uri(theme, UriKind.Relative);

                    // Raise Property Changed epxlicitly to insure appropriate dependent xaml is rendered.
                    RaisePropertyChanged("ThemeResources");                    

                    // Maps WhiteTheme to "Light" and BlueTheme to "Blue". Any other name,
                    // BlackTheme included, gets "Dark".
                    string chartingTheme ="";
                    if (themeName.Equals("WhiteTheme"))
                    {
                        chartingTheme = "Light";
                    }
                    else if(themeName.Equals("BlueTheme"))
                    {
                        chartingTheme = "Blue";
                    }
                    else
                    { chartingTheme = "Dark"; }
                    
                    ChartThemeManager.Value.ApplyTheme(chartingTheme);

                    OptionsCalculatorThemeManager.Value.ApplyTheme(chartingTheme);

                    // CurrentTheme is still empty only until the first call that reaches this
                    // point. That is why the control dictionaries are loaded just once.
                    if (string.IsNullOrWhiteSpace(CurrentTheme))
                    {
                        //initialize all the controls
                        InitializeControls();
                    }

                    // This is set last, so if any earlier step throws, the old name remains. A
                    // retry with the same name is then not skipped by the early return, although
                    // the brush Source may already have changed.
                    CurrentTheme = themeName;                    
                    
                }
                catch (Exception ex)
                {
                    // The exception is swallowed. It is logged only if the logger's value was
                    // already created.
                    if (_logger.IsValueCreated)
                    {
                        _logger.Value.Error("Attempt to Apply Theme " + themeName + " failed.", ex);
                    }
                }
            }
        }        

        /// <summary>
        /// Loads AllControls.xaml only to read the Source of each of its merged dictionaries. Each
        /// one is then reloaded from that URI into the application resources. Calling this twice
        /// would add every dictionary again.
        /// </summary>
        private void InitializeControls() 
        {
            string allControls = string.Format("/Themes;component/Controls/AllControls.xaml");
            var resDict = new ResourceDictionary() { Source = new Uri(allControls, UriKind.Relative) };

            //iterating all the thmemd dictionaries
            foreach (ResourceDictionary dict in resDict.MergedDictionaries)
            {
                var themedResDict = new ResourceDictionary() { Source = dict.Source };

                //add the themed dictionaies to application
                Application.Current.Resources.MergedDictionaries.Add(themedResDict);
            }            
        }        
    }
}
