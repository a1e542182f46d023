/*
 * Declares the option chain header view, which MEF exports as a new UserControl instance for every
 * import.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.OptionChain.Controls
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("OptionChainHeader", typeof(UserControl))]
    public partial class OptionChainHeader : IView
    {
        public OptionChainHeader()
        {
            InitializeComponent();
        }
        #region IView Implementation
        public Control StartupFocusElement
        {
            // SymbolComboBox is created from the XAML markup by InitializeComponent, so hosts
            // asking for startup focus get the symbol picker first.
            get { return SymbolComboBox; }
        }
        #endregion
    }
}
