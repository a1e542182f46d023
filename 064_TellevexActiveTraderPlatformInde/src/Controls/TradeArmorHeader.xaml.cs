/*
 * A header view that MEF exports as a UserControl under the contract name TradeArmorHeader,
 * creating a new instance for each import, and that offers its symbol combo box as the element to
 * focus first.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("TradeArmorHeader", typeof(UserControl))]
    public partial class TradeArmorHeader : System.Windows.Controls.UserControl, IView
    {
        public TradeArmorHeader()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Control StartupFocusElement
        {
            // SymbolComboBox is the element named in the XAML, so it is set only once
            // InitializeComponent has run in the constructor.
            get { return SymbolComboBox; }
        }
    }
}
