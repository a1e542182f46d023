using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The settings dialog's Trade page: default ticket, skip preview and confirmation, and the
    /// stock and option order defaults.
    /// </summary>
    [Export("TradeSettingsControl", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TradeSettingsControl : UserControl, IView
    {
        [ImportingConstructor]
        public TradeSettingsControl(TradeSettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public Control StartupFocusElement
        {
            get { return cbDefaultTicket; }
        }
    }
}
