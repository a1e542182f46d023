using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The panel of the History tool's filter bar (HistoryView.xaml): its children flow left to
    /// right and wrap onto the next line when the tool is too narrow.
    /// </summary>
    public class ATWrapPanel : WrapPanel
    {
    }
}
