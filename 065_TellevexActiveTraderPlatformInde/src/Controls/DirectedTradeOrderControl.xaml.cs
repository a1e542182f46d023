/*
 * A WPF user control for entering a directed trade order. In design mode only, the constructor
 * merges theme resources before the XAML loads. When the control loads, it switches to the visual
 * state named after the current trade's order type. When the strike drop-down opens with nothing
 * selected, it scrolls the list toward the strike nearest the quote's last price. Both handlers
 * expect DataContext to be a DirectedTradeViewModel.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using Tellevex.Kali.Common.Util;

    /// <summary>
    /// Interaction logic for DirectedTradeOrderControl.xaml
    /// </summary>
    public partial class DirectedTradeOrderControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectedTradeOrderControl"/> class.
        /// </summary>
        public DirectedTradeOrderControl()
        {
            // if in GUI viewer, and CSS isn't determined yet, load defaults
            UIElement parentWindow = Application.Current.MainWindow;
            // The designer has no application theme, so these dictionaries are merged before
            // InitializeComponent so the XAML's resource references can resolve there.
            if (DesignerProperties.GetIsInDesignMode(parentWindow))
            {
                ResourceDictionary dictionary = new ResourceDictionary();

                dictionary = new ResourceDictionary();
                dictionary.Source = new System.Uri("/Themes;component/BrushResources-WhiteTheme.xaml", System.UriKind.Relative);
                // WPF searches later merged dictionaries first, so this order decides which one
                // wins when keys are duplicated.
                this.Resources.MergedDictionaries.Add(dictionary);

                dictionary = new ResourceDictionary();
                dictionary.Source = new System.Uri("/Themes;component/Controls/AllControls.xaml", System.UriKind.Relative);
                this.Resources.MergedDictionaries.Add(dictionary);

                dictionary = new ResourceDictionary();
                dictionary.Source = new System.Uri("/Commons;component/Themes/Generic.xaml", System.UriKind.Relative);
                this.Resources.MergedDictionaries.Add(dictionary);
            }

            InitializeComponent();
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // If there is no order type, the control stays in its default visual state.
            BusinessObjects.Trade.OrderTypeItem orderTypeItem = (this.DataContext as ViewModels.DirectedTradeViewModel).CurrentTrade.OrderType;
            if (null != orderTypeItem)
            {
                // Update the visual state of the controls based on any available info at load time
                string orderTypeNameKey = orderTypeItem.Key.ToString();
                // The key's string form must match a VisualState name in the XAML, and false
                // switches without transition animations.
                if (false == string.IsNullOrWhiteSpace(orderTypeNameKey))
                {
                    // Go to the state that matches the selected order type item
                    VisualStateManager.GoToState(this, orderTypeNameKey, false);
                }
            }
        }

        private void OnStrikeDropDownOpened(object sender, EventArgs e)
        {
            ATComboBox cb = sender as ATComboBox;
            // This only runs on an open list with items and no selection, so it never overrides a
            // strike the user already picked.
            if (cb.IsDropDownOpen && cb.Items.Count > 0 && cb.SelectedItem == null)
            {
                // Default the value to closest to underlying stock price
                ViewModels.DirectedTradeViewModel vm = this.DataContext as ViewModels.DirectedTradeViewModel;

                // Scroll list to show strike.
                if (null != vm.Quote)
                {
                    // The last price is truncated, so 47.8 becomes 47.
                    int i = (int)vm.Quote.LastPrice;
                    int index = 0;
                    int j = 0;

                    double nearestStrike = Double.MaxValue;
                    // get nearest strike index
                    double parsedStrike;
                    // Items that don't parse are skipped, but j still counts them, so index stays
                    // the item's position in the list.
                    foreach (string strike in cb.ItemsSource)
                    {
                        if (Double.TryParse(strike, out parsedStrike))
                        {
                            double difference = Math.Abs(parsedStrike - i);
                            // Strict less-than keeps the first of tied strikes. For "45", "47.5",
                            // "50" and price 47, the differences are 2, 0.5 and 3, so index
                            // becomes 1.
                            if (difference < nearestStrike)
                            {
                                nearestStrike = difference;
                                index = j;
                            }
                        }
                        j++;
                    }

                    // Scroll to most nearest strike
                    UISync.Post(() =>
                    {
                        // Posting defers the scroll until the opened drop-down has a ScrollViewer
                        // and a layout.
                        if (null != cb.ScrollViewer)
                        {
                            cb.ScrollViewer.UpdateLayout();
                            // Subtracting 4 leaves a few earlier strikes in view above the nearest
                            // one, so index 10 gives offset 6.
                            double strikeButtons = (double)index - 4;
                            cb.ScrollViewer.ScrollToVerticalOffset(strikeButtons);
                        }
                    });
                }
            }
        }
    }
}
