/*
 * A news view that gets its own view model from ClassFactory rather than from MEF, binds to it,
 * and watches it until it asks to close.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// The News tool (NewsViewControlProperties.ContractName): its news bands with their headlines.
    /// </summary>
    [Export("NewsView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class NewsView : UserControl
    {
        private readonly INewsViewModel _viewModel;

        public NewsView()
        {
            InitializeComponent();
            // Each new view gets a view model from ClassFactory, and this view alone ends that
            // view model's life.
            _viewModel = ClassFactory.CreateInstance<INewsViewModel>();
            DataContext = _viewModel;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs once on Close: the handler is unhooked first so later notifications are
            // ignored, then the view model is deactivated and DataContext cleared so the bindings
            // let go of it.
            if (e.PropertyName == "NeedViewAction" && _viewModel.NeedViewAction == ViewAction.Close)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.Deactivate();
                DataContext = null;
            }
        }
    }
}
