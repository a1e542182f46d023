/*
 * Modal window for the upgrade prompt, exported to MEF as an ATModalWindow under the name
 * DownloadInfoView and created fresh for each import. Its view model arrives through the
 * constructor and becomes the DataContext.
 */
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

        [ImportingConstructor]
        public DownloadInfoView(DownloadInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The view model's OK and Cancel set its DialogResult, which closes the window, as in
            // SettingsContainerView.
            viewModel.PropertyChanged += (o, e) =>
            {
                // The match is on the property name string, so it has to equal the name the view
                // model passes to RaisePropertyChanged.
                if ("DialogResult".Equals(e.PropertyName))
                {
                    DialogResult = viewModel.DialogResult;
                }
            };

        }


        #endregion
    }
}
