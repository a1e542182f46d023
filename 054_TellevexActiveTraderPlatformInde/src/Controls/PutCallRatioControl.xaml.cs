/*
 * Code-behind for a WPF user control whose visuals all come from its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class PutCallRatioControl : UserControl
    {
        public PutCallRatioControl()
        {
            // Builds the elements declared in the XAML.
            this.InitializeComponent();
        }
    }
}
