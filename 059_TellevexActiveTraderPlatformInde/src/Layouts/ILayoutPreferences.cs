using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// The layouts kept with the user's preferences, and the names of the built-in layouts that
    /// have already been added to them.
    /// </summary>
    public interface ILayoutPreferences
    {
        LayoutContents Layouts { get; set; }

        ObservableCollection<string> NewlyAddedLayouts { get; set; }
    }
}
