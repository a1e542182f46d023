/*
 * Contract for the upgrade service. It exposes the version collection, flags for whether a local
 * or web package is available, and reminder and stored-date strings. It also starts a BITS
 * transfer that can run on a background thread, starts installation, and reports the end of a
 * download through a bool event.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services
{
    using System;
    using System.Windows;

    public interface IUpgradeService
    {
        UpgradeVersionCollection UpgradeVersionCollection { get; }
        bool IsLocalPackageAvailable { get; set; }
        bool IsWebPackageAvailable { get; set; }
        bool IsPromptToDownload { get; set; }
        bool IsShowDialogInfo { get; }
        string Url { get; }
        void Initialize();
        bool StartBITSTransfer(bool backGroundThread);
        bool StartInstallation();
        string RemindMe { get; set; }
        string StoredDate { get; set; }
        string AtpContent { get; set; }
        event Action<bool> DownloadCompletedEvent;
    }
}
