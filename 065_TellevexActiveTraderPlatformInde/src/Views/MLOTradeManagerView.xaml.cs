/*
 * Hosts a trade entry view that binds the injected view model as its data context and moves an
 * indicator along a slider track to show where the net amount sits between the net bid and the net
 * ask. View-model property changes drive the pointer position, the Preview/Place button text, the
 * parent window's dialog result and closing through the layout service. The Loaded handler
 * attaches the view-model and indicator handlers again and the Unloaded handler detaches them, so
 * a view that is unloaded and loaded again keeps one subscription per event. Opening the strike
 * drop-down scrolls it near the strike closest to the last price.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.Services;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    /// <summary>
    /// Interaction logic for MLOTradeManagerView.xaml
    /// </summary>
    [Export("MLOTradeManagerView", typeof(UserControl)),
    PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MLOTradeManagerView : UserControl, IView
    {
        /// <summary>
        /// The as cast leaves this null when the injected object is not an MLOTradeViewModel, which
        /// is why the subscription code checks it before attaching handlers.
        /// </summary>
        private MLOTradeViewModel _viewModel;
        private Trade _trade;
        /// <summary>
        /// Used only to remove this view when the view model asks for a close.
        /// </summary>
        private readonly ILayoutService _layoutService;

        [ImportingConstructor]
        public MLOTradeManagerView(ILayoutService layoutService, IMLOTradeViewModel mLOTradeViewModel)
        {
            _viewModel = mLOTradeViewModel as MLOTradeViewModel;
            _layoutService = layoutService;

            InitializeComponent();
            this.accountBalancesControl.TabIndex = 0; // reset accountBalancesControl.TabIndex to 0, since setting to "0" in Xaml is could be reset to "1" during nested composition.
            Initialize();
        }

        public Control StartupFocusElement
        {
            get
            {
                return this.accountBalancesControl.cboAccountsList;
            }
        }

        private void Initialize()
        {
            DataContext = _viewModel;
            // The quote control is given the same view model explicitly rather than relying on
            // inherited context.
            quoteControl.DataContext = _viewModel;
            Loaded += OnMLOTradeManagerViewLoaded;
            Unloaded += OnMLOTradeManagerViewUnLoaded;

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            if (indicator != null)
            {
                indicator.SizeChanged += OnIndicatorSizeChanged;
            }
        }

        private double CalculatePixelValue()
        {
            double pix, amt, pixDiv, pixTxtPos;
            // All three prices are nullable; if any is missing the indicator is hidden and the
            // position is 0.
            if (_viewModel.NetAsk != null && _viewModel.NetBid != null && _viewModel.NetAmount != null)
            {
                // A zero spread would divide by zero below, so the pointer is centered instead.
                if (_viewModel.NetAsk - _viewModel.NetBid == 0)
                {
                    pix = amountSliderContainer.ActualWidth / 2;
                }
                else
                {
                    // Fraction of the way from bid to ask, e.g. bid 10, ask 12, amount 11 gives
                    // 0.5, and on a 200 pixel track that gives 100, minus half the indicator
                    // width.
                    amt = (double)(_viewModel.NetAmount - _viewModel.NetBid) / (double)(_viewModel.NetAsk - _viewModel.NetBid);
                    pixDiv = amt;
                    txtAmount.Margin = new Thickness(0);

                    // Amounts past either end by more than 1% are pinned to a fixed fraction just
                    // outside the track, e.g. amount 13 with bid 10 and ask 12 gives 1.5, which
                    // becomes 1.055, or 211 pixels on a 200 pixel track, and the amount text is
                    // shifted by half its width.
                    if (pixDiv < -0.01)
                    {
                        pixDiv = -0.055;
                        pixTxtPos = txtAmount.ActualWidth / 2;
                        txtAmount.Margin = new Thickness(pixTxtPos, 0, 0, 0);
                    }
                    else if (pixDiv > 1.01)
                    {
                        pixDiv = 1.055;
                        pixTxtPos = txtAmount.ActualWidth / 2;
                        txtAmount.Margin = new Thickness(0, 0, pixTxtPos, 0);
                    }

                    pix = pixDiv * amountSliderContainer.ActualWidth;
                }

                indicator.Visibility = System.Windows.Visibility.Visible;
                // Subtracting half the indicator width centers the indicator on the computed point
                // rather than aligning its left edge there.
                return pix - (indicator.ActualWidth / 2);
            }

            indicator.Visibility = System.Windows.Visibility.Collapsed;
            return 0;
        }

        private void MovePointer()
        {
            // Layout widths are checked for NaN and infinity before being used in the position
            // calculation.
            if (!Double.IsNaN(amountSliderContainer.ActualWidth) && !Double.IsInfinity(amountSliderContainer.ActualWidth) && !Double.IsNaN(indicator.ActualWidth) && !Double.IsInfinity(indicator.ActualWidth))
            {
                double position = CalculatePixelValue();
                Canvas.SetLeft(indicator, position);
            }
        }

        private void OnIndicatorSizeChanged(object sender, SizeChangedEventArgs e)
        {
            MovePointer();
        }

        private void OnStrikeDropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as ATComboBox;
            // Only acts when nothing is selected yet, so an existing selection keeps its own
            // scroll position.
            if (cb.IsDropDownOpen && cb.Items.Count > 0 && cb.SelectedItem == null)
            {
                // The last price is truncated to an int before comparing, e.g. 101.7 becomes 101.
                int lastPrice = (int)_viewModel.Quote.LastPrice;
                int index = 0, i = 0;
                double minDiff = Double.MaxValue;
                foreach (var item in cb.ItemsSource)
                {
                    // Each item's text must start with a number followed by a space, or
                    // double.Parse throws; with items 95, 100, 105 and last price 101 the diffs
                    // are 6, 1, 4, so index is 1.
                    string[] s = Regex.Split(item.ToString(), " ");
                    double n = double.Parse(s[0]);
                    double diff = Math.Abs(n - lastPrice);
                    if (diff < minDiff)
                    {
                        minDiff = diff;
                        index = i;
                    }
                    i++;
                }

                // Scrolling is posted so it runs after the drop-down has been laid out, and the
                // offset places the closest strike about four rows below the top.
                UISync.Post(() =>
                {
                    if (cb.ScrollViewer != null)
                    {
                        cb.ScrollViewer.UpdateLayout();
                        double offset = index - 4;
                        cb.ScrollViewer.ScrollToVerticalOffset(offset);
                    }
                });
            }
        }

        private void OnMLOTradeManagerViewLoaded(object sender, RoutedEventArgs e)
        {
            // Initialize our pointer.
            Canvas.SetLeft(indicator, amountSliderContainer.ActualWidth / 2);
            // Initial caption only; the ShowPlace handler can later switch it to Replace Order.
            btnPreviewPlace.Content = _viewModel.ShowPlace ? "Place" : "Preview";

            // Background priority defers focusing until layout finishes, then moves focus to the
            // element after the button.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.btnPreviewPlace.Focus();
                this.btnPreviewPlace.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }),
            System.Windows.Threading.DispatcherPriority.Background);

            if (_viewModel != null)
            {
                // Removing before adding keeps a single handler when the constructor has already
                // subscribed or the view is reloaded after Unloaded.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;

                // The Replace visual state is used only when an existing order is being replaced
                // and the preview step can be skipped.
                if (_viewModel.TradeItem.IsReplace && _viewModel.CanSkipPreview)
                {
                    VisualStateManager.GoToState(this, "Replace", false);
                }
            }

            if (indicator != null)
            {
                indicator.SizeChanged -= OnIndicatorSizeChanged;
                indicator.SizeChanged += OnIndicatorSizeChanged;
            }

            // The proxy resource receives the current data context so bindings that use it resolve
            // against the view model.
            if (Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)Resources["dataContextProxy"]).DataSource = DataContext;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to the three price inputs repositions the indicator.
            if (e.PropertyName == "NetAmount" || e.PropertyName == "NetBid" || e.PropertyName == "NetAsk")
            {
                MovePointer();
            }
            else if (e.PropertyName == "DialogResult")
            {
                ((ATModalWindowWithView)Parent).DialogResult = _viewModel.DialogResult;
            }
            else if (e.PropertyName == "TradeItem")
            {
                if (_trade != null)
                {
                    _trade.PropertyChanged -= OnTradePropertyChanged;
                }
                else
                {
                    _trade = _viewModel.TradeItem;
                    _trade.PropertyChanged += OnTradePropertyChanged;
                }
            }
            else if (e.PropertyName == "ShowPlace")
            {
                btnPreviewPlace.Content = _viewModel.ShowPlace ? _viewModel.TradeItem.IsReplace ? "Replace Order" : "Place" : "Preview";
            }
            else if (e.PropertyName == "NeedViewAction")
            {
                // The view removes itself through the layout service only when the view model is
                // not deactivating.
                if (ViewAction.Close == _viewModel.NeedViewAction && !_viewModel.IsDeactivating)
                {
                    _layoutService.DeleteUIComponent(this);
                }
            }
        }

        /// <summary>
        /// Detaching here mirrors the Loaded handler, so the view model and trade do not keep
        /// calling into an unloaded view.
        /// </summary>
        private void OnMLOTradeManagerViewUnLoaded(object sender, RoutedEventArgs e)
        {
            if (_trade != null)
            {
                _trade.PropertyChanged -= OnTradePropertyChanged;
            }

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            if (indicator != null)
            {
                indicator.SizeChanged -= OnIndicatorSizeChanged;
            }
        }

        private void OnTradePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void FocusOnElement(Control control)
        {
            UISync.Post(() =>
            {
                control.Focus();
            });
        }
    }
}
