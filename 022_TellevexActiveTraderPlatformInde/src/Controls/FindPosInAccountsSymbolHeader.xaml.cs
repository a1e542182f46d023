/*
 * Defines a view that MEF exports under the name "FindPosInAccountsSymbolHeader" as a UserControl,
 * creating a new instance for each import. It reports the symbol combo box as the element to focus
 * first.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors;
using System.Windows.Media.Effects;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("FindPosInAccountsSymbolHeader", typeof(UserControl))]
    public partial class FindPosInAccountsSymbolHeader : UserControl, IView {
        public FindPosInAccountsSymbolHeader() {
            // Loads the XAML markup and assigns named elements such as SymbolComboBox; until this
            // runs, StartupFocusElement would return null.
            InitializeComponent();
        }

        public System.Windows.Controls.Control StartupFocusElement {
            get { return SymbolComboBox; }
        }
    }
}
