/*
 * A header user control exported through MEF as a UserControl under the contract name
 * AlertsCenterHeader; the NonShared policy gives each import its own new instance.
 */
using System.ComponentModel.Composition;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Key = System.Windows.Input.Key;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("AlertsCenterHeader", typeof (UserControl))]
    public partial class AlertsCenterHeader : UserControl
    {

        public AlertsCenterHeader()
        {
            // Builds the content declared in the XAML markup, so named elements from the markup
            // exist only after this call.
            this.InitializeComponent();
        }


    }
}
