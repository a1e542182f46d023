using System.Windows;

// The default styles of the controls in this assembly (MessageBox) stand in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
