/*
 * Modal window that shows BITS download progress as a percentage. The constructor subscribes to
 * the injected BITSHelper's JobProgressStatus event. Each report is turned into text and posted
 * through UISync before the label is updated.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services;
using Tellevex.Kali.CommonUI.PAL;
using SharpBits.Base;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Views
{
    [Export("DownloadingView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DownloadingView
    {
        [ImportingConstructor]
        public DownloadingView(BITSHelper bitsHelper)
        {
            
            InitializeComponent();
            // Subscribing after InitializeComponent guarantees that lblProgress exists when the
            // first report arrives.
            bitsHelper.JobProgressStatus += OnBitsHelperJobProgressStatus;
        }
        void OnBitsHelperJobProgressStatus(BitsJob job)
        {
            // Example: 512 of 2048 bytes gives 25.0, shown as "25". The "##" format rounds to
            // whole numbers and shows nothing for zero. A zero total goes through double division,
            // so it does not throw.
            string jobStatus = string.Format("Download progress: {0} %", ((double)job.Progress.BytesTransferred / (double)job.Progress.BytesTotal * 100d).ToString("##"));
            UISync.Post(()=>
                { 
                    lblProgress.Text = jobStatus;
                }
            );
        }
    }
}
