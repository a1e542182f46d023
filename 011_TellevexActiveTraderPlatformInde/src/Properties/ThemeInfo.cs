using System.Windows;

// The control templates of CommonUI (ATModalWindow, MessageWindow, WaitIndicator, ToolWindowHost)
// are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
