using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Common;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Model;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors;
using System.Windows.Media.Effects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Messages;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.View.Modules;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("FindPosInAccountsSymbolHeader", typeof(UserControl))]
    public partial class FindPosInAccountsSymbolHeader : UserControl, IView {
        public FindPosInAccountsSymbolHeader() {
            InitializeComponent();
        }

        public System.Windows.Controls.Control StartupFocusElement {
            get { return SymbolComboBox; }
        }
    }
}
