#pragma warning disable 1591

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    
    
    /// <summary>
    /// QuoteSymbolHeader
    /// </summary>
    [global::System.ComponentModel.Composition.ExportAttribute("QuoteSymbolHeader", typeof(System.Windows.Controls.UserControl))]
    [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public partial class QuoteSymbolHeader : System.Windows.Controls.UserControl, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IView, System.Windows.Markup.IComponentConnector {
        
        public QuoteSymbolHeader() {
            InitializeComponent();
        }
        
        public System.Windows.Controls.Control StartupFocusElement {
            get {
                return SymbolComboBox;
            }
        }
    }
}

#pragma warning restore 1591
