namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The UI service the watch list view model keeps a field of (WatchListViewModel._uiService);
    /// nothing of it is called.
    /// </summary>
    public class UIService
    {
    }
}
