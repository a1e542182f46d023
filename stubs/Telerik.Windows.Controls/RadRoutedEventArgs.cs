// Stand-in for the outside library Telerik RadControls for WPF: the routed event arguments its menus raise.
namespace Telerik.Windows
{
    using System.Windows;

    /// <summary>
    /// Routed event arguments of the menu events (ItemClick, Opening). OriginalSource is the element the
    /// event started from, e.g. the clicked RadMenuItem.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}
