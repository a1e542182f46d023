/*
 * A header user control exported through MEF as a UserControl named SetAlertHeader, with a new
 * instance per import, that also implements IView to tell its host which control should take focus
 * first.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls;
using Key = System.Windows.Input.Key;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("SetAlertHeader", typeof (UserControl))]
    public partial class SetAlertHeader : UserControl, IView
    {
        public SetAlertHeader()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the symbol combo box declared in the markup, which InitializeComponent assigns;
        /// the constructor always makes that call.
        /// </summary>
        public Control StartupFocusElement
        {
            get { return this.SymbolComboBox; }
        }
    }
}
