/*
 * Checks for a newer version during startup and either forces a download and install or starts a
 * transfer in the background. When the running version is not current and a web package is
 * available, a required upgrade shows the download prompt and then a progress dialog through
 * UISync, installs on success, and makes Invoke return false. An optional upgrade only starts the
 * transfer, and Invoke returns true, as it also does when no upgrade applies or no version data
 * exists.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Documents;
using System.Reflection;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Sequence
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IStartupSequenceItem))]
    [ExportMetadata("Order", 2600)]
    public class UpgradeStartupSequenceItem : IStartupSequenceItem
    {
        private IUpgradeService _upgradeService = null;
        private ILog _logger;

        [ImportingConstructor]
        public UpgradeStartupSequenceItem(ILog logger, IUpgradeService upgradeService)
        {
            _upgradeService = upgradeService;
            _logger = logger;
        }

        public bool Invoke()
        {
            var versionCollection = _upgradeService.UpgradeVersionCollection;
            if (versionCollection != null)
            {

                if (!versionCollection.IsRunningCurrentVersion())
                {
                    // Initialize is called only once the running version is known not to be
                    // current, and before the service's package availability is read.
                    _upgradeService.Initialize();
                    var isRequiredUpgrade = versionCollection.IsRequiredUpgrade();
                    _logger.Debug(MethodBase.GetCurrentMethod(), "IsRequiredUpgrade->" + isRequiredUpgrade.ToString()); 

                    if (_upgradeService.IsWebPackageAvailable)
                    {
                        if (isRequiredUpgrade)
                        {
                            UISync.SimpleSendOrPostDelegate update = () =>
                                      {
                                          var downloadInfoDlg = ClassFactory.CreateInstance<ATModalWindow>("DownloadInfoView");
                                          var version = versionCollection.GetNewUpgradeVersion().ToString();
                                          var context = new Context();
                                          context["Version"] = version;
                                          context["IsOptional"] = false;
                                          var vm = (IViewModel) downloadInfoDlg.DataContext;
                                          vm.LocalContext = new List<Context>() {context};
                                          vm.ActivatePane();
                                          downloadInfoDlg.ShowDialog();

                                          bool? updateResult = downloadInfoDlg.DialogResult;
                                          if (updateResult??false)
                                          {
                                              var downloadingDlg = ClassFactory.CreateInstance<ATModalWindow>("DownloadingView");
                                              // Setting DialogResult on the modal downloading
                                              // window closes it and ends its ShowDialog call, so
                                              // the transfer's completion status becomes
                                              // downloadResult below.
                                              Action<bool> downloadCompleted = (status) =>
                                              {
                                                  downloadingDlg.DialogResult = status;
                                                  _logger.Debug(MethodBase.GetCurrentMethod(), "DownloadAction ->" + status); 
                                              };
                                              // The handler is attached before the transfer
                                              // starts, so that the completion is observed even if
                                              // it is raised right away.
                                              _upgradeService.DownloadCompletedEvent += downloadCompleted;
                                              _upgradeService.StartBITSTransfer(true);
                                              downloadingDlg.ShowDialog();
                                              bool? downloadResult = downloadingDlg.DialogResult;
                                              // A false or null result, such as after a failed
                                              // transfer, skips the installation.
                                              if (downloadResult ?? false)
                                              {
                                                  _upgradeService.StartInstallation();
                                                  Thread.Sleep(3000);
                                              }
                                          }
                                      };
                            UISync.Send(update);
                            // Returns false after the required-upgrade prompt, whatever the user
                            // chose and whatever the download produced.
                            return false; 
                        }
                        else
                        {
                            // An optional upgrade only starts the transfer here, with no dialog,
                            // and Invoke goes on to return true.
                            _upgradeService.StartBITSTransfer(true);
                        }
                    }
                }
                
            }
            return true;
        }
    }
}
