using System.Windows;

// The default styles of the chart's templated controls (tooltips, glyphs, scroller viewport) are
// in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
