namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    using System.Windows.Controls;

    /// <summary>
    /// A tool view or header hosted in an ATWindow; the window focuses StartupFocusElement when
    /// the tool is shown.
    /// </summary>
    public interface IView
    {
        Control StartupFocusElement { get; }
    }
}
