// Stand-in for the outside library Telerik RadControls for WPF: maps the library's XAML schema to the
// namespaces of this assembly so that the project's XAML finds the telerik: elements.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]
