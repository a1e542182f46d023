/*
 * Toolbar user control that exposes back, forward, stop, refresh and print buttons as plain
 * events. It holds the navigation state and the typed address as dependency properties. Each
 * private click handler re-raises its event with the original sender and arguments, and does
 * nothing when no handler is attached. The address box is normalised and published to AddressText
 * only when Return is released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.Views
{
    /// <summary>
    /// Interaction logic for BrowserToolbar.xaml
    /// </summary>
    public partial class BrowserToolbar : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the default is false and a change runs no callback.
        /// </summary>
        public static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register(
            "CanGoBack", typeof(bool), typeof(BrowserToolbar), null);

        public static readonly DependencyProperty CanGoForwardProperty = DependencyProperty.Register(
            "CanGoForward", typeof(bool), typeof(BrowserToolbar), null);

        public static readonly DependencyProperty AddressTextProperty = DependencyProperty.Register(
            "AddressText", typeof(string), typeof(BrowserToolbar), null);

        public BrowserToolbar()
        {
            InitializeComponent();
            // Makes bindings in the control's own XAML resolve against its dependency properties.
            DataContext = this;
        }

        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackProperty); }
            set { SetValue(CanGoBackProperty, value); }
        }

        public event Action<object, RoutedEventArgs> BackButtonClicked;
        /// <summary>
        /// The null check stops a click from throwing when nobody has subscribed.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (BackButtonClicked != null)
                BackButtonClicked(sender, e);
        }

        public bool CanGoForward
        {
            get { return (bool)GetValue(CanGoForwardProperty); }
            set { SetValue(CanGoForwardProperty, value); }
        }

        public event Action<object, RoutedEventArgs> ForwardButtonClicked;
        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (ForwardButtonClicked != null)
                ForwardButtonClicked(sender, e);
        }

        public event Action<object, RoutedEventArgs> StopButtonClicked;
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (StopButtonClicked != null)
                StopButtonClicked(sender, e);
        }

        public event Action<object, RoutedEventArgs> RefreshButtonClicked;
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (RefreshButtonClicked != null)
                RefreshButtonClicked(sender, e);
        }
        public event Action<object, RoutedEventArgs> PrintButtonClicked;
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintButtonClicked != null)
                PrintButtonClicked(sender, e);
        }

        public string AddressText
        {
            get { return (string)GetValue(AddressTextProperty); }
            set { SetValue(AddressTextProperty, value); }
        }

        private void UpdateAddress()
        {
            if (!addressTxt.Text.StartsWith("http://") && !addressTxt.Text.StartsWith("https://"))
                addressTxt.Text = "http://" + addressTxt.Text;

            AddressText = addressTxt.Text;
        }

        /// <summary>
        /// Uses KeyUp for Return, so AddressText changes once per key release and not on each
        /// keystroke.
        /// </summary>
        private void addressTxt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                UpdateAddress();
        }
    }
}
