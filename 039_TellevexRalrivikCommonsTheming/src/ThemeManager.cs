/*
 * Switches an application between themes by pointing one shared ResourceDictionary, merged into
 * the application resources, at the brush dictionary that a subclass resolves for the theme name.
 * ApplicationResources must be assigned before ApplyTheme, which otherwise throws. The first
 * successful ApplyTheme also merges each control-template dictionary listed for that theme into
 * the application resources, while later calls only swap the brushes. Subclasses supply the URIs
 * and the name validation.
 */
using System;
using System.Windows;

namespace Tellevex.Ralrivik.Commons.Theming
{
    public abstract class ThemeManager : ObservableObject, IThemeManager
    {
        #region Fields & Properties
        private string _currentTheme;
        private ResourceDictionary _themeResources;
        private ResourceDictionary _applicationResources;

        public ResourceDictionary ApplicationResources
        {
            get { return _applicationResources; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                if (_applicationResources != value)
                {
                    _applicationResources = value;
                    // Merging this same instance lets later Source changes in ApplyTheme reach the
                    // application without merging it again.
                    _applicationResources.MergedDictionaries.Add(_themeResources);
                }
            }
        }

        public ResourceDictionary ThemeResources
        {
            get
            {
                return _themeResources;
            }
            set
            {
                _themeResources = value;
                RaisePropertyChanged("ThemeResources");
            }
        }

        public string CurrentTheme
        {
            get
            {
                return _currentTheme;
            }
            private set
            {
                _currentTheme = value;
                RaisePropertyChanged("CurrentTheme");
            }
        }
        #endregion


        public ThemeManager()
        {
            ThemeResources = new ResourceDictionary();
        }

        public void ApplyTheme(string themeName)
        {
            if (_applicationResources == null)
            {
                throw new InvalidOperationException("ApplicationResources must be set before calling ApplyTheme().");
            }

            // Empty names and the theme already current are ignored, so repeated calls do nothing.
            if (string.IsNullOrWhiteSpace(themeName) || themeName.Equals(CurrentTheme))
            {
                return;
            }

            if (!IsThemeNameValid(themeName))
                return;

            var resouceUri = GetThemeBrushesUri(themeName);

            if (resouceUri == null)
            {
                return;
            }

            // Setting Source reloads the already merged dictionary in place, so dynamic lookups
            // pick up the new brushes.
            _themeResources.Source = resouceUri;

            RaisePropertyChanged("ThemeResources");

            // Control templates load only for the first applied theme, and later themes keep using
            // them.
            if (string.IsNullOrWhiteSpace(CurrentTheme))
            {
                InitializeControls(themeName);
            }

            CurrentTheme = themeName;
        }

        private void InitializeControls(string themeName)
        {
            var controlsUri = GetControlTempateUri(themeName);

            if (controlsUri == null)
            {
                return;
            }

            var controlTemplates = new ResourceDictionary { Source = controlsUri };

            // Only the merged dictionaries of the template file are copied, each reloaded from its
            // own Source, so resources defined directly in that file are not added.
            foreach (ResourceDictionary controlTemplate in controlTemplates.MergedDictionaries)
            {
                var controlDictionary = new ResourceDictionary { Source = controlTemplate.Source };
                _applicationResources.MergedDictionaries.Add(controlDictionary);
            }
        }

        protected abstract Uri GetControlTempateUri(string themeName);
        protected abstract Uri GetThemeBrushesUri(string themeName);
        protected abstract bool IsThemeNameValid(string themeName);
    }
}
