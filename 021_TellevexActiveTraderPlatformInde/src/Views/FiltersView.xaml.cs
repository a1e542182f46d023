/*
 * Code-behind that binds the filters view to a view model obtained from ClassFactory and releases
 * it when the view model asks the view to close. The constructor sets the view model as
 * DataContext and, when the XAML declares a dataContextProxy resource, as the proxy's DataSource,
 * then listens to PropertyChanged; a NeedViewAction of Closed triggers CloseView, which undoes
 * each of those links.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Tellevex.Kali.Common.Util;

    /// <summary>
    ///     FiltersView
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("FiltersView", typeof(UserControl))]
    public partial class FiltersView : IView
    {
        private IFiltersViewModel _viewModel;

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes, and NeedViewAction values other than Closed, are ignored.
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                switch (_viewModel.NeedViewAction)
                {
                    case ViewAction.Closed:
                        CloseView();
                        break;
                }
            }
        }

        private void CloseView()
        {
            // clear the datasource proxy
            if (Resources.Contains("dataContextProxy"))
            {
                var dataContextProxy = (DataContextProxy)Resources["dataContextProxy"];
                // The binding source on the proxy is cleared before the resource is removed, so
                // the proxy no longer references the view model.
                dataContextProxy.ClearValue(DataContextProxy.DataSourceProperty);
                Resources.Remove("dataContextProxy");
            }

            // clear the viewmodel
            if (_viewModel != null)
            {
                // Unsubscribing removes the view model's reference to this view through the
                // handler; nulling the field also makes later calls to CloseView skip this block.
                _viewModel.PropertyChanged -= new PropertyChangedEventHandler(OnViewModelPropertyChanged);
                _viewModel = null;
                DataContext = null;
            }
        }

        public Control StartupFocusElement
        {
            get { return filtersTabControl; }
        }

        #region Contructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="FiltersView" /> class.
        /// </summary>
        public FiltersView()
        {
            InitializeComponent();

            _viewModel = ClassFactory.CreateInstance<IFiltersViewModel>();

            DataContext = _viewModel;
            if (Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)Resources["dataContextProxy"]).DataSource = _viewModel;
            }

            _viewModel.PropertyChanged += new PropertyChangedEventHandler(OnViewModelPropertyChanged);
        }

        #endregion
    }
}
