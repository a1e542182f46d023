// Stand-in for the outside library Telerik RadControls for WPF: namespaces of the library that project
// files import but take no type from. Each holds one internal marker so that the namespace exists for
// those using directives.
namespace Telerik.Windows.Controls.Input
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    internal static class NamespaceMarker
    {
    }
}
