using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Model;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Classes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commons;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commons.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Modules;
using StockTrader.Infrastructure;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class TATradeContainerControl : System.Windows.Controls.UserControl
    {
        public TATradeContainerControl()
        {
            // Elements named in the XAML stay null until InitializeComponent loads the markup. Any
            // code added to this constructor must come after this call.
            InitializeComponent();
        }
    }
}
