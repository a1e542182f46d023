/*
 * Hosts an embedded browser control inside a MEF-exported user control and links its events to the
 * layout service and the view model. Page title changes are copied onto the view model's
 * ToolsInUseName. A navigation to a window-close script URL, or the browser's Quit event, removes
 * this view through the layout service. The click handlers pass straight through to the browser
 * control. Unloading triggers Dispose, which detaches each handler subscribed in the constructor
 * and then disposes and drops the browser and the view model.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ViewModels;
using Tellevex.Kali.CommonUI.Services;


namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.Views
{
    /// <summary>
    /// Interaction logic for BrowserHostView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("BrowserHost", typeof(UserControl))]
    public partial class BrowserHostView
    {
        /// <summary>
        /// Set once Dispose has run, so a second call skips the cleanup.
        /// </summary>
        private bool _disposed;
        private BrowserHostViewModel _viewModel;
        private ILayoutService _layoutService;


        [ImportingConstructor]
        public BrowserHostView(BrowserHostViewModel viewModel, ILayoutService layoutService)
        {
            InitializeComponent();
            _viewModel = viewModel;            
            this.DataContext = viewModel;
            _layoutService = layoutService;
            DataContext = _viewModel;
            // Each subscription made here is undone in Dispose, so any new subscription needs a
            // matching removal there.
            Unloaded += BrowserHostView_Unloaded;
            browserCtrl.Navigating += browser_Navigating;
            browserCtrl.TitleChanged += browserCtrl_TitleChanged;
            browserCtrl.BrowserCtrl.Quit += OnBrowserCtrlQuit;
        }

        void browserCtrl_TitleChanged(string newTitle)
        {
            if (_viewModel != null)
            {
                _viewModel.ToolsInUseName = newTitle;
            }
        }

        void BrowserHostView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaches itself first, so a later Unloaded cannot call Dispose again through this
            // handler.
            Unloaded -= BrowserHostView_Unloaded;
            Dispose();
        }

        private void OnBrowserCtrlQuit(object sender, EventArgs e)
        {
            _layoutService.DeleteUIComponent(this);
        }

        void browser_Navigating(BrowserExtendedNavigatingEventArgs args)
        {
            // Matches anywhere in the URL text, so the navigation is cancelled and the view is
            // closed whenever the script close call appears in it.
            if (args.Url.ToString().Contains("javascript:window.close()"))
            {
                args.Cancel = true;
                _layoutService.DeleteUIComponent(this);
            }
        }

        void GoBackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.GoBack();
        }

        void GoForwardClick(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.GoForward();
        }
        void StopButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.Stop();
        }

        void RefreshButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.Refresh();
        }

        void PrintButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.Print();
        }

        /// <summary>
        /// Unsubscribes the browser events before disposing the control, so that no handler runs
        /// against a torn-down view.
        /// </summary>
        public new void Dispose()
        {
            if (!_disposed)
            {
                if (browserCtrl != null)
                {
                    browserCtrl.Navigating -= browser_Navigating;
                    browserCtrl.TitleChanged -= browserCtrl_TitleChanged;
                    browserCtrl.BrowserCtrl.Quit -= OnBrowserCtrlQuit;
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

        private void ShowCookieButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            browserCtrl.ShowCookies();
        }
    }
}
