/*
 * Command exported under the name "ToggleShowVerifiedCancelOrder". Each Execute flips the
 * ShowVerifiedCanceledOrders flag on the shared order settings, and the parameter is ignored.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [Export("ToggleShowVerifiedCancelOrder", typeof(ICommand))]
    public class ToggleShowVerifiedCancelledOrders : BaseCommand
    {
        [Import]
        public Lazy<IOrdersPreferences> OrderPreferences { get; set; }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // Any listeners on the settings object react to this change.
            // SaveOrderPreferencesCommand later copies the current value into the saved settings.
            OrderPreferences.Value.OrderSettings.ShowVerifiedCanceledOrders = !OrderPreferences.Value.OrderSettings.ShowVerifiedCanceledOrders;
        }
    }
}
