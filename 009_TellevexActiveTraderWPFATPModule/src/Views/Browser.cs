using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.Views
{
    /// <summary>
    /// The browser control of BrowserHostView and SimpleBrowserHostView: the IE WebBrowser
    /// (ExtendedWebBrowser) hosted in WPF. Url (bound to the view model's Url) is the page shown.
    /// </summary>
    public class Browser : UserControl, IWebBrowser, IDisposable
    {
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            "Url", typeof(string), typeof(Browser), new PropertyMetadata(null, OnUrlChanged));

        private readonly WindowsFormsHost _host;

        public Browser()
        {
            BrowserCtrl = new ExtendedWebBrowser { ScriptErrorsSuppressed = true };
            BrowserCtrl.Navigating += OnBrowserNavigating;
            BrowserCtrl.DocumentTitleChanged += OnDocumentTitleChanged;
            BrowserCtrl.DocumentCompleted += OnDocumentCompleted;
            _host = new WindowsFormsHost { Child = BrowserCtrl };
            Content = _host;
            SetBinding(UrlProperty, "Url");
        }

        public event Action<BrowserExtendedNavigatingEventArgs> Navigating;
        public event Action<string> TitleChanged;
        public event Action<int> HeightChanged;
        public event Action<int> WidthChanged;
        public event Action<object> LoadCompleted;

        public ExtendedWebBrowser BrowserCtrl { get; private set; }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (Browser)d;
            var url = e.NewValue as string;
            if (browser.BrowserCtrl != null && !string.IsNullOrWhiteSpace(url))
            {
                browser.BrowserCtrl.Navigate(url);
            }
        }

        private void OnBrowserNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            var handler = Navigating;
            if (handler != null)
            {
                var args = new BrowserExtendedNavigatingEventArgs(BrowserCtrl, e.Url.ToString(), e.TargetFrameName, UrlContext.None);
                handler(args);
                e.Cancel = args.Cancel;
            }
        }

        private void OnDocumentTitleChanged(object sender, EventArgs e)
        {
            TitleChanged?.Invoke(BrowserCtrl.DocumentTitle);
        }

        private void OnDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            LoadCompleted?.Invoke(e.Url);
            var body = BrowserCtrl.Document != null ? BrowserCtrl.Document.Body : null;
            if (body != null)
            {
                WidthChanged?.Invoke(body.ScrollRectangle.Width);
                HeightChanged?.Invoke(body.ScrollRectangle.Height);
            }
        }

        public void GoBack() { BrowserCtrl.GoBack(); }

        public void GoForward() { BrowserCtrl.GoForward(); }

        public void Stop() { BrowserCtrl.Stop(); }

        public void Refresh() { BrowserCtrl.Refresh(); }

        public void Print() { BrowserCtrl.ShowPrintDialog(); }

        /// <summary>
        /// Shows the cookies the current page holds.
        /// </summary>
        public void ShowCookies()
        {
            var cookie = BrowserCtrl.Document != null ? BrowserCtrl.Document.Cookie : null;
            MessageBox.Show(string.IsNullOrEmpty(cookie) ? "(no cookies)" : cookie, "Cookies");
        }

        public void Dispose()
        {
            if (BrowserCtrl != null)
            {
                BrowserCtrl.Navigating -= OnBrowserNavigating;
                BrowserCtrl.DocumentTitleChanged -= OnDocumentTitleChanged;
                BrowserCtrl.DocumentCompleted -= OnDocumentCompleted;
                _host.Child = null;
                BrowserCtrl.Dispose();
                _host.Dispose();
            }
        }
    }
}
