/*
 * A WPF header control, exported through MEF as a UserControl named "SymbolHeader" with a new
 * instance per import, that names its symbol combo box as the element to focus at startup.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

    /// <summary>
    /// Interaction logic for SymbolHeader.xaml
    /// </summary>
    [Export("SymbolHeader", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SymbolHeader : UserControl, IView
    {
        public SymbolHeader()
        {
            // The XAML-named SymbolComboBox field is only set once this call has run.
            this.InitializeComponent();
        }

        public Control StartupFocusElement
        {
            get { return this.SymbolComboBox; }
        }
    }
}
