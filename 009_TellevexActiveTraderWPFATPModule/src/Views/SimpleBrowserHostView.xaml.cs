/*
 * Variant of the browser host view that also resizes its tool to fit the page. The width change,
 * height change and load-completed events write a new ToolSize into the view model's layout
 * properties, adding 26 to every height taken from the browser. Title changes update
 * ToolsInUseName, and a navigation to a window-close script URL removes the view through the
 * layout service. Unloading calls Dispose, which removes each handler added in the constructor and
 * drops the browser and the view model.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ViewModels;
using Tellevex.Kali.CommonUI.Services;


namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.Views
{
    /// <summary>
    /// Interaction logic for SimpleBrowserHostView.xaml
    /// </summary>
    [Export("SimpleBrowserHost", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SimpleBrowserHostView 
    {
        /// <summary>
        /// Set by Dispose, so repeated calls skip the cleanup.
        /// </summary>
        private bool _disposed;
        private BrowserHostViewModel _viewModel;
        private ILayoutService _layoutService;

        [ImportingConstructor]
        public SimpleBrowserHostView(BrowserHostViewModel viewModel, ILayoutService LayoutService)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _layoutService = LayoutService;
            DataContext = viewModel;
            Unloaded += BrowserHostView_Unloaded;
            browserCtrl.Navigating += browser_Navigating;
            browserCtrl.HeightChanged += browserCtrl_HeightChanged;
            browserCtrl.WidthChanged += browserCtrl_WidthChanged;
            browserCtrl.TitleChanged += browserCtrl_TitleChanged;
            browserCtrl.LoadCompleted += browserCtrl_LoadCompleted;
        }

        /// <summary>
        /// Sizes the tool from the browser control's bounds after a load, so bounds of 800 by 600
        /// give a ToolSize of 800 by 626. Does nothing once Dispose has cleared DataContext, or
        /// when DataContext is not an IViewModel.
        /// </summary>
        void browserCtrl_LoadCompleted(object url)
        {
            if (DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel)
            {
                var viewModel = DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;
                viewModel.ToolLayoutProperties.ToolSize = new System.Windows.Size(browserCtrl.BrowserCtrl.Bounds.Width, browserCtrl.BrowserCtrl.Bounds.Height + 26);
            }
        }

        void BrowserHostView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Unloaded -= BrowserHostView_Unloaded;
            Dispose();
        }

        void browser_Navigating(BrowserExtendedNavigatingEventArgs args)
        {
            if (args.Url.ToString().Contains("javascript:window.close()"))
            {
                args.Cancel = true;
                _layoutService.DeleteUIComponent(this);
            }
        }

        /// <summary>
        /// Keeps the current width and replaces only the height, with the same 26 added, so a
        /// height of 400 gives a ToolSize height of 426.
        /// </summary>
        void browserCtrl_HeightChanged(int height)
        {
            if (DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel)
            {
                var viewModel = DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;
                viewModel.ToolLayoutProperties.ToolSize = new System.Windows.Size(viewModel.ToolLayoutProperties.ToolSize.Width, height + 26);
            }
        }

        /// <summary>
        /// Replaces only the width, taken as reported with no offset, and keeps the current height.
        /// </summary>
        void browserCtrl_WidthChanged(int width)
        {
            if (DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel)
            {
                var viewModel = DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;
                viewModel.ToolLayoutProperties.ToolSize = new System.Windows.Size(width, viewModel.ToolLayoutProperties.ToolSize.Height);
            }
        }

        /// <summary>
        /// Reads the _viewModel field and not DataContext. After Dispose the field is null, so a
        /// late title event is ignored.
        /// </summary>
        void browserCtrl_TitleChanged(string newTitle)
        {
            if (_viewModel != null)
            {
                _viewModel.ToolsInUseName = newTitle;
            }
        }

        /// <summary>
        /// Detaches all five browser handlers before disposing the control, then clears
        /// DataContext, which also makes the size handlers' IViewModel check fail.
        /// </summary>
        public new void Dispose()
        {
            if (!_disposed)
            {
                if (browserCtrl != null)
                {
                    browserCtrl.Navigating -= browser_Navigating;
                    browserCtrl.HeightChanged -= browserCtrl_HeightChanged;
                    browserCtrl.WidthChanged -= browserCtrl_WidthChanged;
                    browserCtrl.TitleChanged -= browserCtrl_TitleChanged;
                    browserCtrl.LoadCompleted -= browserCtrl_LoadCompleted;
                    browserCtrl.Dispose();
                    browserCtrl = null;
                }

                if (_viewModel != null)
                {
                    _viewModel = null;
                    DataContext = null;
                }
                
            }
            _disposed = true;
        }
    }
}
