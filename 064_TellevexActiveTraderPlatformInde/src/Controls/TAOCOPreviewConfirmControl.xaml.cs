/*
 * Code-behind for a user control whose whole layout comes from its XAML markup; it adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class TAOCOPreviewConfirmControl : System.Windows.Controls.UserControl
    {
        public TAOCOPreviewConfirmControl()
        {
            InitializeComponent();
        }
    }
}
