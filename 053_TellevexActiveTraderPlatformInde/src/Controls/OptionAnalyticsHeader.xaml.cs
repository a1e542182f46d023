/*
 * Header user control exported to MEF under a string contract as a UserControl, built fresh for
 * every import, which hands its symbol combo box to IView as the element to focus first.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [Export("OptionAnalyticsHeader", typeof(System.Windows.Controls.UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionAnalyticsHeader : System.Windows.Controls.UserControl, IView
    {
        public OptionAnalyticsHeader()
        {
            // Loads the XAML, which assigns the named SymbolComboBox field that
            // StartupFocusElement returns.
            this.InitializeComponent();
        }

        #region IView

        public System.Windows.Controls.Control StartupFocusElement
        {
            get { return this.SymbolComboBox; }
        }

        #endregion
    }
}
