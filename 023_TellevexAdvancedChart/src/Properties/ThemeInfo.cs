using System.Windows;

// The default styles of the chart's Recognia and tax-lot elements are in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
