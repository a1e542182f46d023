/*
 * A WPF user control exported through MEF under the contract "TradeArmorView", with a new instance
 * for each import, whose injected view model becomes its DataContext.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    /// <summary>
    /// The tradearmor view's code behind.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("TradeArmorView", typeof(UserControl))]
    public partial class TradeArmorView : UserControl, IView
    {
        [ImportingConstructor]
        public TradeArmorView(ITradeArmorViewModel tradeArmorViewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent so bindings declared in the markup resolve against the
            // view model.
            DataContext = tradeArmorViewModel;
        }

        public System.Windows.Controls.Control StartupFocusElement
        {
            // Null means the view asks for no element to take initial focus.
            get { return null; }
        }
    }
}
