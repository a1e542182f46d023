/*
 * WPF user control exported as "ChartView", with its own ChartViewModel injected on each creation.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Charts.Views
{
    /// <summary>
    /// Interaction logic for ChartView.xaml
    /// </summary>
    [Export("ChartView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ChartView : UserControl
    {
        #region Constructors

        [ImportingConstructor]
        public ChartView(ChartViewModel viewModel)
        {
            // The DataContext is set before InitializeComponent, so bindings resolve immediately.
            this.DataContext = viewModel;

            InitializeComponent();
        }
        #endregion
    }
}
