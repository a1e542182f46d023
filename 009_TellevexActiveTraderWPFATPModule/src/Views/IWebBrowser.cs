/*
 * Contract for a browser-like component that can print its current content.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.Views
{
    public interface IWebBrowser
    {
        void Print();
    }
}
