/*
 * Code-behind for a user control that only loads its XAML markup at construction, so any content
 * or behavior it has lives in that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class TATradeContainerControl : System.Windows.Controls.UserControl
    {
        public TATradeContainerControl()
        {
            InitializeComponent();
        }
    }
}
