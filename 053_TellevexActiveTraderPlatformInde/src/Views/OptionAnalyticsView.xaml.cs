using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// The Option Analytics tool (contract "OptionAnalyticsView", OptionAnalyticsControlProperties):
    /// the statistics, today's biggest trades, probability calculator and P&amp;L calculator tabs over
    /// one OptionAnalyticsViewModel; the tab shown follows the view model's SelectedTabIndex.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("OptionAnalyticsView", typeof(UserControl))]
    public partial class OptionAnalyticsView : Abstractions.IView
    {
        [ImportingConstructor]
        public OptionAnalyticsView(IOptionAnalyticsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public Control StartupFocusElement
        {
            get { return OptionAnalyticsTabs; }
        }
    }
}
