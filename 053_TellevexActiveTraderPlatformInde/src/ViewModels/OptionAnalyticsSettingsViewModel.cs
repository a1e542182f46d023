/*
 * Settings view model exported through MEF with a new instance per import; it holds no state, and
 * both ISettingsViewModel methods return true unconditionally.
 */
using Tellevex.Kali.Common.PAL;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export()]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OptionAnalyticsSettingsViewModel : ObservableObject, ISettingsViewModel
    {
        public bool UpdatePreference()
        {
            return true;
        }

        public bool CanApply()
        {
            return true;
        }
    }
}
