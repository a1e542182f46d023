/*
 * Exported through MEF under a contract name as a non-shared control, so each import gets a new
 * instance that reports its symbol combo box as the startup focus element.
 */
using System.Reactive.Disposables;
using System.ComponentModel.Composition;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [Export("TimeAndSalesHeader", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TimeAndSalesHeader : UserControl, IView
    {
        public TimeAndSalesHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a XAML-named field that is set by InitializeComponent.
        /// </summary>
        public Control StartupFocusElement { get { return SymbolComboBox; } }
    }
}
