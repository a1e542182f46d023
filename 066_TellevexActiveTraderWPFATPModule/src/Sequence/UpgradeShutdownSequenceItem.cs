/*
 * Offers an optional upgrade while the application shuts down. Confirm checks with the upgrade
 * service whether a newer, non-required version is already downloaded locally and, if so, shows
 * the download information dialog through UISync and starts the installer when the user accepts.
 * Invoke does no work, and Confirm returns true on every path, whatever the user chooses.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Threading;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Sequence
{
    [ExportMetadata("Order", 3501)]
    [Export(typeof(IShutdownSequenceItem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpgradeShutdownSequenceItem: IShutdownSequenceItem
    {
        private IUpgradeService _upgradeService;
        private ILog _logger;

        [ImportingConstructor]
        public UpgradeShutdownSequenceItem(IUpgradeService upgradeservice, ILog logger)
        {
            _upgradeService = upgradeservice;
            _logger = logger;
        }

        public void Invoke()
        {
          
        }

        public bool Confirm()
        {
            if (_upgradeService.IsShowDialogInfo)
            {
                UISync.SimpleSendOrPostDelegate update = null;
                var versionCollection = _upgradeService.UpgradeVersionCollection;
                // All four conditions must hold: a required upgrade is handled by the startup item
                // instead, and without a local package there is nothing to install.
                if (versionCollection != null && !versionCollection.IsRunningCurrentVersion() && !versionCollection.IsRequiredUpgrade() &&
                    _upgradeService.IsLocalPackageAvailable )
                {
                    update = () =>
                    {
                        var version = string.Format("{0}", versionCollection.GetNewUpgradeVersion().ToString());
                        var downloadInfoDlg = ClassFactory.CreateInstance<ATModalWindow>("DownloadInfoView");
                        var context = new Context();
                        context["Version"] = version;
                        // Marks this prompt as optional, unlike the startup item's prompt for a
                        // required upgrade.
                        context["IsOptional"] = true;
                        var vm = (IViewModel)downloadInfoDlg.DataContext;
                        vm.LocalContext = new List<Context>() {context};
                        vm.ActivatePane();
                        downloadInfoDlg.ShowDialog();
                        var updateResult = downloadInfoDlg.DialogResult;
                        // A null DialogResult, as when the window is closed without a choice,
                        // counts as declined.
                        if (updateResult ?? false)
                        {
                            _upgradeService.StartInstallation();
                            // Pauses this delegate for three seconds after the installer is
                            // started, before it returns.
                            Thread.Sleep(3000);
                        }
                    };
                    UISync.Send(update);
                }
            }
            return true;
        }
    }
}
