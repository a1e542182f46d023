/*
 * Provides the balances screen as a MEF export that gives each import a new instance. The control
 * gets its view model through the importing constructor, uses it as its data context, and passes
 * its rendered width back to it.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export( "BalancesView", typeof (UserControl) )]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public partial class BalancesView : UserControl
    {
        private readonly IBalancesViewModel _balancesViewModel;

        [ImportingConstructor]
        public BalancesView( IBalancesViewModel balancesViewModel)
        {
            this.InitializeComponent();
            
            this._balancesViewModel = balancesViewModel;
            // Bindings in the XAML resolve against this view model.
            this.DataContext = _balancesViewModel;
            
        }
        
        /// <summary>
        /// Only the new width is passed on, as the view model's RealWidth; height changes are not
        /// forwarded.
        /// </summary>
        private void LayoutRoot_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            _balancesViewModel.RealWidth = e.NewSize.Width;
        }
    }
}
