/*
 * Modal window showing mutual fund load and fee details, exported to MEF by name as a fresh
 * ATModalWindow for each import.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("MutualFundLoadAndFeeInfoView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MutualFundLoadAndFeeInfoView : ATModalWindow
    {
        public MutualFundLoadAndFeeInfoView()
        {
            InitializeComponent();
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            // The OK button only acknowledges, so it always reports true.
            DialogResult = true;
        }
    }
}
