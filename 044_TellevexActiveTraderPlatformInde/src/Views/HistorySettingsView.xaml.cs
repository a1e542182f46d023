/*
 * MEF-exported settings view, created fresh for each import, that receives its view model through
 * constructor injection and uses it as its binding context.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("HistorySettingsView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class HistorySettingsView : UserControl
    {
        [ImportingConstructor]
        public HistorySettingsView(HistorySettingsViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
