using Tellevex.ActiveTrader.PlatformIndependent.Common.Helpers;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Common;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.ViewModels;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("DownloadInfoView", typeof(ATModalWindow))]
    public partial class DownloadInfoView
    {
        #region Constructor

        /// <summary>
        /// The view model arrives through the container, so each view is bound to its own
        /// non-shared instance.
        /// </summary>
        [ImportingConstructor]
        public DownloadInfoView(DownloadInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

        }


        #endregion
    }
}
