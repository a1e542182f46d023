/*
 * Places order, trade and alert flags and several price indicators on a vertical price slider,
 * turning each price into a canvas top and turning a dragged flag's top back into a price. Bound
 * collections of orders, trades and alert triggers are watched for adds and removes, and each item
 * becomes a flag control stored in one dictionary under the item's key. Flags are positioned from
 * the bar's bottom price, price difference and logical height. After positioning, nearby flags are
 * either nudged apart in pairs or collapsed into a cluster whose item list the details control
 * shows when the pointer enters a clustered order flag. Items priced above or below the bar are
 * listed in top and bottom out-of-range controls, and most work waits until the bar reports that
 * its sections exist.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using MidpointRounding = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions.MidpointRounding;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class PriceSliderControl
    {
        #region Constants
        /// <summary>
        /// Digit count passed to the rounding applied to a dragged price in the mouse-move handler,
        /// so a dragged flag always yields a price with two decimals.
        /// </summary>
        private const int NumberOfDecimalDigits = 2;
        private const int MinClusterCount = 2;
        /// <summary>
        /// Multiplier on FlagControlHeight that gives the pixel distance within which another flag
        /// counts as a cluster neighbour; with the default height of 17 that distance is 25.5
        /// pixels.
        /// </summary>
        private const double ProximityFactor = 1.5;
        /// <summary>
        /// Sentinel that DetailsControlPrice is reset to after each use. The change callback
        /// ignores it, and because the property returns to this value, the next real price counts
        /// as a change even if it repeats the previous one.
        /// </summary>
        private const double DefaultDetailsControlPrice = -1;
        /// <summary>
        /// Property names compared against PropertyChanged notifications from order and trade
        /// items; PropertyNamePrice is also the binding path used when a trade flag's price is
        /// bound to its item.
        /// </summary>
        private const string PropertyNamePrice = "Price";
        private const string PropertyNameDisplayText = "DisplayText";
        private const string PropertyNameTradeAction = "TradeAction";
        private const string PropertyNameStatus = "Status";
        private const string PropertyNameOrderDescription = "OrderDescription";
        /// <summary>
        /// Unit words for cluster text; a single form is chosen only when its count is exactly one
        /// and both trades and alerts are present in the cluster.
        /// </summary>
        private const string SingleAlertString = "Alert";
        private const string MultiAlertsString = "Alerts";
        private const string SingleTradeString = "Trade";
        private const string MultiTradesString = "Trades";
        /// <summary>
        /// "#,###.00" always prints two decimals with group separators, so 1234.5 becomes
        /// "1,234.50"; the 2-to-4 variant adds up to two optional digits, so 12.3456 stays
        /// "12.3456" while 12.3 becomes "12.30".
        /// </summary>
        private const string NumberFormat2Decimal = "#,###.00";
        private const string NumberFormat2To4Decimal = "#,###.00##";
        #endregion

        #region Privates
        /// <summary>
        /// Named XAML parts copied into readonly fields by the default constructor; the unit-test
        /// constructor leaves them all null, which is why many methods check them before use.
        /// </summary>
        private readonly Canvas _priceSliderPanel;
        private readonly PriceSliderBarControl _priceSliderBar;
        private readonly PriceSliderOutOfRangeControl _topPriceOutOfRange;
        private readonly PriceSliderOutOfRangeControl _bottomPriceOutOfRange;
        private readonly TALaunchTradeAndAlertControl _launchTradeAndAlertControl;
        private readonly TADetailsControl _detailsControl;
        /// <summary>
        /// Canvas top, in whole pixels, where clustered flags are stacked; GetControlClusterCount
        /// computes it from the average price of a cluster, and it also serves as the key for the
        /// per-position trade and alert counters.
        /// </summary>
        private double _detailsPosition;
        /// <summary>
        /// Both values are copied from the view model on every AddOrder call and reset to None when
        /// no view model is present; SetProximityForAddedOrder, the drag handler and
        /// RepositionOrder read them to choose between a full proximity pass and bracket spacing.
        /// </summary>
        private BusinessObjects.Trade.Actions _tradeAction;
        private TradeArmorConditionalType _conditionalTradeType;
        /// <summary>
        /// Running totals filled by SetDetailsControlItems while GetControlClusterCount walks the
        /// neighbours; ResetDetailsControlItems zeroes them at the start of each count and
        /// SetTypeBasedCounter saves them per position.
        /// </summary>
        private int _alertCount;
        private int _tradeCount;
        /// <summary>
        /// True from mouse capture until the left button is released, including when AddOrder
        /// captures a new entry flag itself; while set, price notifications, visibility updates,
        /// cluster and placed states are left alone so the dragged flag simply follows the pointer.
        /// </summary>
        private bool _isDraggingOrder;
        /// <summary>
        /// Only the Y components are used: the pointer Y at button down and the flag's computed top
        /// at that moment. The drag handler adds the pointer's travel since button down to the
        /// latter, and both are set to -1 on release.
        /// </summary>
        private Point _mouseLeftButtonDownPositionForOrder;
        private Point _mousePositionForOrder;

        /// <summary>
        /// Every order, trade and alert flag, keyed by its item's Key. Order and trade flags share
        /// the type PriceSliderOrderControl; when the collections are rebuilt, trades are told
        /// apart from orders by OrderState.Entry.
        /// </summary>
        private readonly IDictionary<string, IPriceSliderPositionControl> _priceSliderPositionControls =
            new Dictionary<string, IPriceSliderPositionControl>();

        /// <summary>
        /// Items gathered for the details control, one collection per active key;
        /// ResetDetailsControlItems must create or clear the entry for the current active key
        /// before SetDetailsControlItems adds to it.
        /// </summary>
        private readonly IDictionary<string, ObservableCollection<IPriceSliderItem>> _detailsControlItems =
            new Dictionary<string, ObservableCollection<IPriceSliderItem>>();

        /// <summary>
        /// Key of the flag currently at the centre of proximity work. It is shared state written by
        /// CheckForControlProximity and SetAllControlProximityStates and read by the cluster and
        /// spacing methods, so it must point at the intended flag before those run.
        /// </summary>
        private string _activeKey = string.Empty;
        /// <summary>
        /// Alert and trade counts of the latest cluster computed at each details position, keyed by
        /// that pixel position and read back by SetClusterText through _detailsPosition.
        /// </summary>
        private readonly IDictionary<double, int> _alertsCounterPerPosition = new Dictionary<double, int>();
        private readonly IDictionary<double, int> _tradeCounterPerPosition = new Dictionary<double, int>();
        #endregion

        #region Public Dependency Properties
        /// <summary>
        /// Snap points carry the bar's high and low prices; a change rescales the bar and then
        /// moves every flag, indicator and out-of-range control to match.
        /// </summary>
        public static readonly DependencyProperty SnapPointsProperty = DependencyProperty.Register("SnapPoints",
                                                                                                  typeof (
                                                                                                      PriceSliderBarSnapPoints
                                                                                                      ),
                                                                                                  typeof (
                                                                                                      PriceSliderControl
                                                                                                      ),
                                                                                                  new PropertyMetadata
                                                                                                      (SnapPointsPropertyChanged));


        public PriceSliderBarSnapPoints SnapPoints
        {
            get { return (PriceSliderBarSnapPoints) GetValue(SnapPointsProperty); }
            set { SetValue(SnapPointsProperty, value); }
        }

        #region SnapPointsPropertyChanged

        private static void SnapPointsPropertyChanged(DependencyObject dependencyObject,
                                                      DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            if (sliderControl != null)
            {
                // The snap points reach the bar first so that the repositioning calls that follow
                // convert prices with the bar's new range.
                sliderControl.UpdatePriceSliderBarSnapPoints();
                sliderControl.RepositionOrders();
                sliderControl.RepositionIndicators();
                sliderControl.RepositionAlertPriceTriggers();
                sliderControl.PositionOutOfRangeControls();
            }
        }

        #endregion

        /// <summary>
        /// Bound order collection; replacing the instance moves the CollectionChanged subscription
        /// to the new collection and rebuilds the non-entry order flags from it.
        /// </summary>
        public static readonly DependencyProperty OrdersProperty = DependencyProperty.Register("Orders",
                                                                                                typeof (
                                                                                                    ObservableCollection
                                                                                                        <TradeArmorOrderStatus
                                                                                                        >),
                                                                                                typeof (
                                                                                                    PriceSliderControl),
                                                                                                new PropertyMetadata(
                                                                                                    null,
                                                                                                    OnOrdersChanged));

        public ObservableCollection<TradeArmorOrderStatus> Orders
        {
            get { return (ObservableCollection<TradeArmorOrderStatus>) GetValue(OrdersProperty); }
            set { SetValue(OrdersProperty, value); }
        }

        #region OnOrdersChanged

        private static void OnOrdersChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;

            if (sliderControl != null)
            {
                // Detach from the old collection so it no longer drives this control, then attach
                // to the new one before rebuilding from its current contents.
                if (dependencyPropertyChangedEventArgs.OldValue != null)
                {
                    var tradeArmorOrders = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.OldValue;
                    tradeArmorOrders.CollectionChanged -= sliderControl.OrdersCollectionChanged;
                }
                if (dependencyPropertyChangedEventArgs.NewValue != null)
                {
                    var tradeArmorOrders = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.NewValue;
                    tradeArmorOrders.CollectionChanged += sliderControl.OrdersCollectionChanged;
                }

                // UpdateOrders does nothing until the bar sections exist; PriceSliderControlLoaded
                // calls it again once the control is loaded.
                sliderControl.UpdateOrders();
            }
        }

        #endregion

        /// <summary>
        /// Bound trade collection; every trade is shown as an entry flag that can be dragged, and
        /// replacing the instance rebuilds those flags.
        /// </summary>
        public static readonly DependencyProperty TradesProperty = DependencyProperty.Register("Trades",
                                                                                                typeof (
                                                                                                    ObservableCollection
                                                                                                        <TradeArmorTradeItem
                                                                                                        >),
                                                                                                typeof (
                                                                                                    PriceSliderControl),
                                                                                                new PropertyMetadata(
                                                                                                    null,
                                                                                                    OnTradesChanged));

        public ObservableCollection<TradeArmorTradeItem> Trades
        {
            get { return (ObservableCollection<TradeArmorTradeItem>) GetValue(TradesProperty); }
            set { SetValue(TradesProperty, value); }
        }

        #region OnTradesChanged

        private static void OnTradesChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;

            if (sliderControl != null)
            {
                if (dependencyPropertyChangedEventArgs.OldValue != null)
                {
                    var tradeArmorTrades = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.OldValue;
                    tradeArmorTrades.CollectionChanged -= sliderControl.TradesCollectionChanged;
                }
                if (dependencyPropertyChangedEventArgs.NewValue != null)
                {
                    var tradeArmorTrades = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.NewValue;
                    tradeArmorTrades.CollectionChanged += sliderControl.TradesCollectionChanged;
                }

                // Only entry-state flags are rebuilt here, so order flags built from Orders are
                // left untouched.
                sliderControl.UpdateTrades();
            }
        }

        #endregion

        /// <summary>
        /// Bound alert price triggers; each trigger becomes an alert flag, and replacing the
        /// instance rebuilds all alert flags that are not in the entry state.
        /// </summary>
        public static readonly DependencyProperty AlertPriceTriggersProperty = DependencyProperty.Register("AlertPriceTriggers",
                                                                                                           typeof (
                                                                                                               ObservableCollection
                                                                                                                   <TradeArmorPriceTrigger
                                                                                                                   >),
                                                                                                           typeof (
                                                                                                               PriceSliderControl),
                                                                                                           new
                                                                                                               PropertyMetadata
                                                                                                               (null,
                                                                                                                OnAlertPriceTriggersChanged));

        public ObservableCollection<TradeArmorPriceTrigger> AlertPriceTriggers
        {
            get { return (ObservableCollection<TradeArmorPriceTrigger>) GetValue(AlertPriceTriggersProperty); }
            set { SetValue(AlertPriceTriggersProperty, value); }
        }

        #region OnAlertPriceTriggersChanged

        private static void OnAlertPriceTriggersChanged(DependencyObject dependencyObject,
                                                        DependencyPropertyChangedEventArgs
                                                            dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;

            if (sliderControl != null)
            {
                if (dependencyPropertyChangedEventArgs.OldValue != null)
                {
                    var tradeArmorAlerts = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.OldValue;
                    tradeArmorAlerts.CollectionChanged -= sliderControl.AlertPriceTriggersCollectionChanged;
                }
                if (dependencyPropertyChangedEventArgs.NewValue != null)
                {
                    var tradeArmorAlerts = (INotifyCollectionChanged) dependencyPropertyChangedEventArgs.NewValue;
                    tradeArmorAlerts.CollectionChanged += sliderControl.AlertPriceTriggersCollectionChanged;
                }

                sliderControl.UpdateAlertPriceTriggers();
            }
        }

        #endregion

        /// <summary>
        /// Flag height in pixels, default 17. New flags take it as their height, and it is also the
        /// overlap threshold for pair spacing, the base of the cluster distance and twice the
        /// margin kept from the canvas edges.
        /// </summary>
        public static readonly DependencyProperty FlagControlHeightProperty = DependencyProperty.Register(
            "FlagControlHeight",
            typeof (double),
            typeof (PriceSliderControl),
            new PropertyMetadata(17.0));

        public double FlagControlHeight
        {
            get { return (double) GetValue(FlagControlHeightProperty); }
            set { SetValue(FlagControlHeightProperty, value); }
        }

        /// <summary>
        /// Support price shown by the support indicator; a value of zero or less hides the
        /// indicator.
        /// </summary>
        public static readonly DependencyProperty SupportProperty = DependencyProperty.Register("Support",
                                                                                                typeof (double),
                                                                                                typeof (
                                                                                                    PriceSliderControl),
                                                                                                new PropertyMetadata(0.0,
                                                                                                                     SupportChanged));

        public double Support
        {
            get { return (double) GetValue(SupportProperty); }
            set { SetValue(SupportProperty, value); }
        }

        #region SupportChanged

        private static void SupportChanged(DependencyObject dependencyObject,
                                           DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var support = (double) dependencyPropertyChangedEventArgs.NewValue;

            // Indicators cannot be placed until the bar has sections to convert prices;
            // RepositionIndicators places them later from the stored property values.
            if (sliderControl == null || !sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            if (sliderControl.SupportIndicator != null)
            {
                AdjustIndicator(sliderControl, sliderControl.SupportIndicator, support, "SUPPORT",
                                NumberFormat2Decimal);
            }
        }

        #endregion

        public static readonly DependencyProperty ResistanceProperty = DependencyProperty.Register("Resistance",
                                                                                                   typeof (double),
                                                                                                   typeof (
                                                                                                       PriceSliderControl
                                                                                                       ),
                                                                                                   new PropertyMetadata
                                                                                                       (0.0,
                                                                                                        ResistanceChanged));

        public double Resistance
        {
            get { return (double) GetValue(ResistanceProperty); }
            set { SetValue(ResistanceProperty, value); }
        }

        #region ResistanceChanged

        private static void ResistanceChanged(DependencyObject dependencyObject,
                                              DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var resistance = (double) dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl == null || !sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            if (sliderControl.ResistanceIndicator != null)
            {
                AdjustIndicator(sliderControl, sliderControl.ResistanceIndicator, resistance, "RESISTANCE",
                                NumberFormat2Decimal);
            }
        }

        #endregion

        /// <summary>
        /// Price at which the launch control is placed; only its canvas top changes, never its left
        /// or visibility.
        /// </summary>
        public static readonly DependencyProperty LaunchPriceProperty = DependencyProperty.Register("LaunchPrice", 
                                                                                                   typeof (double),
                                                                                                   typeof (
                                                                                                       PriceSliderControl
                                                                                                       ),
                                                                                                   new PropertyMetadata
                                                                                                       (0.0,
                                                                                                        LaunchPriceChanged));

        public double LaunchPrice
        {
            get { return (double) GetValue(LaunchPriceProperty); }
            set { SetValue(LaunchPriceProperty, value); }
        }

        #region LaunchPriceChanged

        private static void LaunchPriceChanged(DependencyObject dependencyObject,
                                              DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var launchPrice = (double)dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl != null && sliderControl.PriceSliderBarSectionsExist())
            {
                sliderControl.PositionLaunchControl(launchPrice);
            }
        }

        #endregion

        /// <summary>
        /// Used as a one-shot request: setting it to a clustered flag's price fills and positions
        /// the details control, after which the callback sets it back to the sentinel.
        /// </summary>
        public static readonly DependencyProperty DetailsControlPriceProperty = DependencyProperty.Register("DetailsControlPrice",
                                                                                                   typeof(double),
                                                                                                   typeof(
                                                                                                       PriceSliderControl
                                                                                                       ),
                                                                                                   new PropertyMetadata
                                                                                                       (0.0,
                                                                                                        DetailsControlPriceChanged));

        public double DetailsControlPrice
        {
            get { return (double)GetValue(DetailsControlPriceProperty); }
            set { SetValue(DetailsControlPriceProperty, value); }
        }

        #region DetailsControlPriceChanged

        private static void DetailsControlPriceChanged(DependencyObject dependencyObject,
                                              DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var detailsControlPrice = (double)dependencyPropertyChangedEventArgs.NewValue;
            // Runs only for a real price. Setting the sentinel at the end re-enters this callback,
            // and the sentinel test stops it there; because the property goes back to -1, entering
            // the same cluster again still raises a change.
            if (Math.Abs(detailsControlPrice - DefaultDetailsControlPrice) > Double.Epsilon && sliderControl != null && sliderControl.PriceSliderBarSectionsExist())
            {
                sliderControl.SetDetailsControlPositionByPrice(detailsControlPrice);
                sliderControl.DetailsControlPrice = DefaultDetailsControlPrice;
            }
        }

        #endregion

        /// <summary>
        /// 52-week high shown with two to four decimals; zero or less hides the indicator.
        /// </summary>
        public static readonly DependencyProperty YearHighProperty = DependencyProperty.Register("YearHigh",
                                                                                                 typeof (double),
                                                                                                 typeof (
                                                                                                     PriceSliderControl),
                                                                                                 new PropertyMetadata(
                                                                                                     0.0,
                                                                                                     YearHighChanged));

        public double YearHigh
        {
            get { return (double) GetValue(YearHighProperty); }
            set { SetValue(YearHighProperty, value); }
        }

        #region YearHighChanged

        private static void YearHighChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var newValue = (double) dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl == null || !sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            if (sliderControl.YearHighIndicator != null)
            {
                AdjustIndicator(sliderControl, sliderControl.YearHighIndicator, newValue, "52W HIGH",
                                NumberFormat2To4Decimal);
            }
        }

        #endregion

        /// <summary>
        /// 52-week low, handled the same way as the 52-week high.
        /// </summary>
        public static readonly DependencyProperty YearLowProperty = DependencyProperty.Register("YearLow",
                                                                                                typeof (double),
                                                                                                typeof (
                                                                                                    PriceSliderControl),
                                                                                                new PropertyMetadata(
                                                                                                    0.0, YearLowChanged));

        public double YearLow
        {
            get { return (double) GetValue(YearLowProperty); }
            set { SetValue(YearLowProperty, value); }
        }

        #region YearLowChanged

        private static void YearLowChanged(DependencyObject dependencyObject,
                                           DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var newValue = (double) dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl == null || !sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            if (sliderControl.YearLowIndicator != null)
            {
                AdjustIndicator(sliderControl, sliderControl.YearLowIndicator, newValue, "52W LOW",
                                NumberFormat2To4Decimal);
            }
        }

        #endregion

        /// <summary>
        /// Last traded price; it is passed to the bar as a decimal and drives the last-price
        /// indicator.
        /// </summary>
        public static readonly DependencyProperty LastPriceProperty = DependencyProperty.Register("LastPrice",
                                                                                                  typeof (double),
                                                                                                  typeof (
                                                                                                      PriceSliderControl
                                                                                                      ),
                                                                                                  new PropertyMetadata
                                                                                                      (0.0,
                                                                                                       LastPriceChanged));

        public double LastPrice
        {
            get { return (double) GetValue(LastPriceProperty); }
            set { SetValue(LastPriceProperty, value); }
        }

        #region LastPriceChanged

        private static void LastPriceChanged(DependencyObject dependencyObject,
                                             DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var newValue = (double) dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl == null || sliderControl.PriceSliderBar == null)
            {
                return;
            }

            if (!sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            // The bar receives the price whether or not a last-price indicator exists.
            sliderControl.PriceSliderBar.LastPrice = Convert.ToDecimal(newValue);

            if (sliderControl.LastPriceIndicator != null)
            {
                // A price of zero or less collapses the indicator; the positioning that follows
                // may set visibility again from the bar range when no drag is active.
                sliderControl.LastPriceIndicator.Visibility = newValue > 0 ? Visibility.Visible : Visibility.Collapsed;
                sliderControl.PositionControlBasedOnPrice(sliderControl.LastPriceIndicator, newValue);
            }
        }

        #endregion

        /// <summary>
        /// Average cost held as a decimal; the indicator works in doubles while the bar keeps the
        /// decimal value.
        /// </summary>
        public static readonly DependencyProperty AveragePriceProperty = DependencyProperty.Register("AveragePrice",
                                                                                                     typeof (decimal),
                                                                                                     typeof (
                                                                                                         PriceSliderControl
                                                                                                         ),
                                                                                                     new PropertyMetadata
                                                                                                         (new decimal(0),
                                                                                                          AveragePriceChanged));

        public decimal AveragePrice
        {
            get { return (decimal) GetValue(AveragePriceProperty); }
            set { SetValue(AveragePriceProperty, value); }
        }

        #region AveragePriceChanged

        private static void AveragePriceChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sliderControl = dependencyObject as PriceSliderControl;
            var newValue = (decimal) dependencyPropertyChangedEventArgs.NewValue;

            if (sliderControl == null || !sliderControl.PriceSliderBarSectionsExist())
            {
                return;
            }

            if (sliderControl.AvgPriceIndicator != null)
            {
                AdjustIndicator(sliderControl, sliderControl.AvgPriceIndicator, Convert.ToDouble(newValue),
                                "AVG. COST", NumberFormat2Decimal);
                // The bar's average price is updated only when an average-price indicator exists.
                sliderControl._priceSliderBar.AveragePrice = newValue;
            }
        }

        #endregion

        /// <summary>
        /// Position type string forwarded to the bar without waiting for its sections.
        /// </summary>
        public static readonly DependencyProperty PositionTypeProperty = DependencyProperty.Register("PositionType",
                                                                                                     typeof (string),
                                                                                                     typeof (
                                                                                                         PriceSliderControl
                                                                                                         ),
                                                                                                     new PropertyMetadata
                                                                                                         (null,
                                                                                                          PositionTypeChanged));

        public string PositionType
        {
            get { return (string) GetValue(PositionTypeProperty); }
            set { SetValue(PositionTypeProperty, value); }
        }

        #region PositionTypeChanged

        private static void PositionTypeChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var slider = dependencyObject as PriceSliderControl;

            if (slider != null && slider.PriceSliderBar != null)
            {
                // The value is read back from the property rather than from the event arguments;
                // both hold the new value at this point.
                slider.PriceSliderBar.PositionType = slider.PositionType;
            }
        }

        #endregion

        #endregion

        #region Constructors

        public PriceSliderControl()
        {
            // The named parts used below exist only after InitializeComponent has run.
            InitializeComponent();

            _priceSliderBar = PriceSliderBar;
            _priceSliderPanel = PriceSliderPanel;
            _topPriceOutOfRange = TopPriceOutOfRange;
            _bottomPriceOutOfRange = BottomPriceOutOfRange;
            _launchTradeAndAlertControl = LaunchTradeAndAlertControl;
            _detailsControl = DetailsControl;

            // Loaded rebuilds the flags and attaches to the collections; Unloaded detaches from
            // them.
            Loaded += PriceSliderControlLoaded;
            Unloaded += PriceSliderControlUnloaded;
        }

        public PriceSliderControl(bool unitTest)
        {
            // Used only for unit testing
            // Protects against InitializeComponent exceptions which are caused becasue the classes 
            // are mocked and do not correctly implment the Xaml and XamlReader methods. 
        }

        #endregion

        #region Local Event Handlers

        private void PriceSliderControlLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Property callbacks that fired before loading may have returned early because the bar
            // sections did not yet exist, so everything is rebuilt here in the same order as a
            // snap point change.
            UpdatePriceSliderBarSnapPoints();
            UpdateOrders();
            UpdateTrades();
            UpdateAlertPriceTriggers();
            PositionOutOfRangeControls();

            if (Orders != null)
            {
                // Unsubscribing first keeps a handler already attached by a property callback or
                // an earlier load from being added a second time.
                Orders.CollectionChanged -= OrdersCollectionChanged;
                Orders.CollectionChanged += OrdersCollectionChanged;
            }

            if (Trades != null)
            {
                Trades.CollectionChanged -= TradesCollectionChanged;
                Trades.CollectionChanged += TradesCollectionChanged;
            }

            if (AlertPriceTriggers != null)
            {
                AlertPriceTriggers.CollectionChanged -= AlertPriceTriggersCollectionChanged;
                AlertPriceTriggers.CollectionChanged += AlertPriceTriggersCollectionChanged;
            }
        }

        /// <summary>
        /// Detaches the collection handlers only; the flag controls, their drag handlers and the
        /// items' PropertyChanged subscriptions stay in place until the next rebuild.
        /// </summary>
        private void PriceSliderControlUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (Orders != null)
            {
                Orders.CollectionChanged -= OrdersCollectionChanged;
            }

            if (Trades != null)
            {
                Trades.CollectionChanged -= TradesCollectionChanged;
            }

            if (AlertPriceTriggers != null)
            {
                AlertPriceTriggers.CollectionChanged -= AlertPriceTriggersCollectionChanged;
            }
        }

        private void OrdersCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only Add and Remove are handled; Reset, Replace and Move notifications leave the
            // flags unchanged. After each handled batch the proximity state of every flag is
            // recomputed.
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var addedOrders = notifyCollectionChangedEventArgs.NewItems.Cast<object>().Select(item => item as TradeArmorOrderStatus);
                    foreach (var order in addedOrders)
                    {
                        order.PropertyChanged += TradeArmorOrderOnPropertyChanged;
                        // The flag's state comes from the order's internal status, so an order can
                        // start in any state that GetOrderState returns.
                        AddOrder(order, order.InternalOrderStatus.GetOrderState());
                    }
                    SetAllControlProximityStates();
                    break;

                case NotifyCollectionChangedAction.Remove:                    
                    var removedOrders = notifyCollectionChangedEventArgs.OldItems.Cast<object>().Select(item => item as TradeArmorOrderStatus);
                    foreach (var order in removedOrders)
                    {
                        order.PropertyChanged -= TradeArmorOrderOnPropertyChanged;
                        // The out-of-range entry is cleared before the flag is removed so the top
                        // and bottom lists never keep an item without a flag.
                        RemoveOutOfRangeFlag(order);
                        RemoveOrder(order);
                    }
                    SetAllControlProximityStates();
                    break;
            }
        }

        private void AlertPriceTriggersCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:                    
                    var addedAlertPriceTriggers = notifyCollectionChangedEventArgs.NewItems.Cast<object>().Select(item => item as TradeArmorPriceTrigger);
                    foreach (var tradeArmorPriceTrigger in addedAlertPriceTriggers)
                    {
                        AddAlertPriceTrigger(tradeArmorPriceTrigger);
                    }
                    // The shared active key is cleared after adding; the full pass that follows
                    // then sets it to each registered key in turn.
                    _activeKey = string.Empty;
                    SetAllControlProximityStates();
                    break;

                case NotifyCollectionChangedAction.Remove:                    
                    var removedAlertPriceTriggers = notifyCollectionChangedEventArgs.OldItems.Cast<object>().Select(item => item as TradeArmorPriceTrigger);
                    foreach (var tradeArmorPriceTrigger in removedAlertPriceTriggers)
                    {
                        RemoveOutOfRangeFlag(tradeArmorPriceTrigger);
                        RemoveAlertPriceTrigger(tradeArmorPriceTrigger);
                    }
                    SetAllControlProximityStates();
                    break;
            }
        }

        /// <summary>
        /// Maps notifications from an order or trade item onto its flag, found by the item's key.
        /// When no flag is registered under that key, only a Price notification has an effect, and
        /// that only on the out-of-range lists.
        /// </summary>
        private void TradeArmorOrderOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var tradeArmorOrder = sender as TradeArmorOrderBase;
            if (tradeArmorOrder == null)
            {
                return;
            }
            PriceSliderOrderControl priceSliderOrderControl = null;
            IPriceSliderPositionControl priceSliderPositionControl;
            if (_priceSliderPositionControls.TryGetValue(tradeArmorOrder.Key, out priceSliderPositionControl))
            {
                priceSliderOrderControl = priceSliderPositionControl as PriceSliderOrderControl;
            }

            switch (propertyChangedEventArgs.PropertyName)
            {
                case PropertyNamePrice:
                    // A price changed by dragging is ignored because the mouse-move handler has
                    // already positioned the flag; reacting here would move it a second time.
                    if (_isDraggingOrder)
                    {
                        break;
                    }
                    // The old out-of-range listing is cleared first; PositionControl inside
                    // RepositionOrder adds it again if the new price is still outside the bar.
                    RemoveOutOfRangeFlag(tradeArmorOrder);
                    RepositionOrder(tradeArmorOrder);
                    break;
                case PropertyNameDisplayText:
                    if (priceSliderOrderControl != null)
                    {
                        priceSliderOrderControl.DisplayText = tradeArmorOrder.DisplayText;
                    }
                    break;
                case PropertyNameTradeAction:
                    if (priceSliderOrderControl != null)
                    {
                        priceSliderOrderControl.TradeAction = tradeArmorOrder.TradeAction;
                    }
                    break;
                case PropertyNameStatus:
                    // Status only exists on order status items; for a trade item handling stops
                    // here.
                    var tradeArmorOrderStatus = tradeArmorOrder as TradeArmorOrderStatus;
                    if (tradeArmorOrderStatus == null)
                    {
                        return;
                    }
                    if (priceSliderOrderControl != null)
                    {
                        priceSliderOrderControl.OrderState = tradeArmorOrderStatus.InternalOrderStatus.GetOrderState();
                        priceSliderOrderControl.CanReplace = tradeArmorOrderStatus.CanReplace;
                        priceSliderOrderControl.CanCancel = tradeArmorOrderStatus.CanCancel;
                    }
                    break;
                case PropertyNameOrderDescription:
                    if (priceSliderOrderControl != null)
                    {
                        priceSliderOrderControl.OrderDescription = tradeArmorOrder.OrderDescription;
                    }
                    break;
            }

            return;
        }

        private void TradesCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Adds do not run the full proximity pass themselves, although AddOrder may do so
            // through SetProximityForAddedOrder; removes recompute every flag's proximity state.
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:                    
                    var addedTrades = notifyCollectionChangedEventArgs.NewItems.Cast<object>().Select(item => item as TradeArmorTradeItem);
                    foreach (var trade in addedTrades)
                    {
                        trade.PropertyChanged += TradeArmorOrderOnPropertyChanged;
                        AddOrder(trade, OrderState.Entry);
                        // After AddOrder some control is registered under the trade's key, either
                        // the new one or one already present, so the indexer finds it and that
                        // control receives the trade's price step command.
                        var priceSliderOrderControl = _priceSliderPositionControls[trade.Key] as PriceSliderOrderControl;
                        if (priceSliderOrderControl != null)
                        {
                            priceSliderOrderControl.IncrementDecrementCommand = trade.PriceCommand;
                        }
                    }
                    _activeKey = string.Empty;
                    break;

                case NotifyCollectionChangedAction.Remove:                    
                    var removedTrades = notifyCollectionChangedEventArgs.OldItems.Cast<object>().Select(item => item as TradeArmorTradeItem);
                    foreach (var trade in removedTrades)
                    {
                        trade.PropertyChanged -= TradeArmorOrderOnPropertyChanged;
                        RemoveOutOfRangeFlag(trade);
                        RemoveOrder(trade);
                    }
                    SetAllControlProximityStates();
                    break;
            }
        }

        /// <summary>
        /// Starts a drag: records the pointer Y relative to the panel and the flag's top computed
        /// from its order price, then captures the mouse so move and button-up events keep arriving
        /// when the pointer leaves the flag.
        /// </summary>
        private void PriceSliderOrderControlMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {            
            var priceSliderOrderControl = sender as PriceSliderOrderControl;
            if (priceSliderOrderControl != null)
            {
                _mouseLeftButtonDownPositionForOrder.Y = mouseButtonEventArgs.GetPosition(_priceSliderPanel).Y;
                _mousePositionForOrder.Y = CalculatePositionBasedOnPrice(priceSliderOrderControl, priceSliderOrderControl.Order.Price);
                _isDraggingOrder = true;
                priceSliderOrderControl.CaptureMouse();
            }
        }

        /// <summary>
        /// Only a clustered flag opens the details control, through the DetailsControlPrice
        /// property callback.
        /// </summary>
        private void PriceSliderOrderControlMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            var priceSliderOrderControl = sender as PriceSliderOrderControl;
            if (priceSliderOrderControl != null && priceSliderOrderControl.OrderState == OrderState.Clustered)
            {
                DetailsControlPrice = priceSliderOrderControl.Price;
            }
        }        

        private void PriceSliderOrderControlMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // Moves are ignored unless a drag started on button down or on AddOrder capture.
            if (!_isDraggingOrder)
            {
                return;
            }

            var priceSliderOrderControl = sender as PriceSliderOrderControl;
            if (_priceSliderPanel != null && priceSliderOrderControl != null)
            {
                var verticalMousePosition = mouseEventArgs.GetPosition(_priceSliderPanel).Y;
                var positionFromConrolsvertical = verticalMousePosition -
                                              _mouseLeftButtonDownPositionForOrder.Y;
                // Example: a flag at price 125 on a bar from 100 with a difference of 50, logical
                // height 200 and offset 8 starts with top 92; moving the pointer up 40 pixels
                // gives top 52, which CalculatePriceBasedOnPosition turns into 135.25.
                var newMouseverticalPosition = _mousePositionForOrder.Y + positionFromConrolsvertical;
                // Setting Price writes through the two-way binding to the trade item; its Price
                // notification is ignored while dragging, which is why PositionControl is called
                // directly afterwards.
                priceSliderOrderControl.Price = CalculatePriceBasedOnPosition(priceSliderOrderControl,
                                                                             newMouseverticalPosition).Round(NumberOfDecimalDigits, MidpointRounding.AwayFromZero);
                PositionControl(priceSliderOrderControl, priceSliderOrderControl.Order);
                // With a conditional trade, neighbouring flags are spaced around the dragged flag
                // on every move.
                if (_conditionalTradeType != TradeArmorConditionalType.None)
                {
                    SetBracketProximityForOCO(priceSliderOrderControl);
                }
            }
        }

        private void PriceSliderOrderControlMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The flag stays at its last dragged price; the drag flag is cleared even when the
            // sender is not an order flag, and -1 marks that no drag origin is stored.
            _isDraggingOrder = false;
            var priceSliderOrderControl = sender as PriceSliderOrderControl;
            if (priceSliderOrderControl != null)
            {
                priceSliderOrderControl.ReleaseMouseCapture();
                _mouseLeftButtonDownPositionForOrder.Y = -1;
                _mousePositionForOrder.Y = -1;
            }
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// Gate for nearly all positioning: without bar sections the bar cannot convert between
        /// price and pixels.
        /// </summary>
        private bool PriceSliderBarSectionsExist()
        {
            return _priceSliderBar != null && _priceSliderBar.PriceSliderBarSectionsExist; 
        }              

        private void UpdatePriceSliderBarSnapPoints()
        {
            if (_priceSliderBar == null || SnapPoints == null)
            {
                return;
            }

            var highPrice = SnapPoints.HighPrice;
            var lowPrice = SnapPoints.LowPrice;

            // Rejects an empty or inverted range, for example high 50 with low 50 or a low of 0,
            // and leaves the bar's previous snap points in place.
            if (highPrice > 0 && lowPrice > 0 && highPrice > lowPrice)
            {
                _priceSliderBar.SnapPoints = SnapPoints;
            }
        }

        private void RepositionOrders()
        {
            if (!PriceSliderBarSectionsExist() || _priceSliderPositionControls == null)
            {
                return;
            }

            // Recomputes every order and trade flag from its item's current price; alert flags and
            // indicators are moved by their own methods.
            foreach (var priceSliderOrderControl in from priceSliderPositionControl in _priceSliderPositionControls select priceSliderPositionControl.Value into priceSliderPosition where priceSliderPosition is PriceSliderOrderControl select priceSliderPosition as PriceSliderOrderControl)
            {
                PositionControl(priceSliderOrderControl, priceSliderOrderControl.Order);
            }
        }

        private void RepositionAlertPriceTriggers()
        {
            if (!PriceSliderBarSectionsExist() || _priceSliderPositionControls == null)
            {
                return;
            }

            foreach (var priceSliderAlertControl in from priceSliderPositionControl in _priceSliderPositionControls select priceSliderPositionControl.Value into priceSliderPosition where priceSliderPosition is PriceSliderAlertControl select priceSliderPosition as PriceSliderAlertControl)
            {
                PositionControl(priceSliderAlertControl, priceSliderAlertControl.AlertPriceTrigger);
            }
        }

        /// <summary>
        ///     Adjusts the top positions of the indicators for new distributions
        /// </summary>
        private void RepositionIndicators()
        {
            if (!PriceSliderBarSectionsExist())
            {
                return;
            }

            // Each indicator with a price of zero or less is hidden instead of positioned.
            AdjustIndicator(this, YearHighIndicator, YearHigh, "52W HIGH", NumberFormat2To4Decimal);
            AdjustIndicator(this, YearLowIndicator, YearLow, "52W LOW", NumberFormat2To4Decimal);
            AdjustIndicator(this, ResistanceIndicator, Resistance, "RESISTANCE", NumberFormat2Decimal);
            AdjustIndicator(this, SupportIndicator, Support, "SUPPORT", NumberFormat2Decimal);
            AdjustIndicator(this, AvgPriceIndicator, Convert.ToDouble(AveragePrice), "AVG. COST", NumberFormat2Decimal);

            if (LastPriceIndicator != null)
            {
                LastPriceIndicator.Visibility = LastPrice > 0 ? Visibility.Visible : Visibility.Collapsed;
                PositionControlBasedOnPrice(LastPriceIndicator, LastPrice);
            }

            if (PriceSliderBar != null)
            {
                // The unrealized gain or loss is refreshed after the indicators move, so it
                // matches the bar's new range.
                PriceSliderBar.UpdateUnrealizedGainLoss();
            }
        }

        private void UpdateOrders()
        {
            if (!PriceSliderBarSectionsExist())
            {
                return;
            }

            // Non-entry order flags are removed and then every item in Orders is added again;
            // trade flags in the entry state survive this rebuild.
            RemoveOrders();
            AddOrders();
        }

        private void UpdateAlertPriceTriggers()
        {
            if (!PriceSliderBarSectionsExist())
            {
                return;
            }

            // Alert flags not in the entry state are removed and every trigger in
            // AlertPriceTriggers is added again.
            RemoveAlertPriceTriggers();
            AddAlertPriceTriggers();
        }

        private void AddOrders()
        {
            if (Orders == null)
            {
                return;
            }

            foreach (var tradeArmorOrder in Orders)
            {
                // Unsubscribing first keeps an order that is already hooked from receiving the
                // handler twice across rebuilds.
                tradeArmorOrder.PropertyChanged -= TradeArmorOrderOnPropertyChanged;
                tradeArmorOrder.PropertyChanged += TradeArmorOrderOnPropertyChanged;
                AddOrder(tradeArmorOrder, tradeArmorOrder.InternalOrderStatus.GetOrderState());
            }
        }

        private void AddAlertPriceTriggers()
        {
            if (AlertPriceTriggers == null)
            {
                return;
            }

            foreach (var tradeArmorPriceTrigger in AlertPriceTriggers)
            {
                AddAlertPriceTrigger(tradeArmorPriceTrigger);
            }
        }

        private void RemoveOrders()
        {
            if (_priceSliderPositionControls == null || _priceSliderPanel == null)
            {
                return;
            }

            // Only order flags that are on the panel and not in the entry state are removed; a
            // registered flag that never reached the panel stays in the dictionary.
            var keysToRemove = _priceSliderPositionControls
                .Where(priceSliderPositionControl => priceSliderPositionControl.Value is PriceSliderOrderControl)
                .Where(priceSliderOrderControl =>
                       priceSliderOrderControl.Value is PriceSliderOrderControl &&
                       _priceSliderPanel.Children.Contains(
                           priceSliderOrderControl.Value as UIElement))
                .Where(priceSliderOrderControl =>
                       priceSliderOrderControl.Value is PriceSliderOrderControl &&
                       (priceSliderOrderControl.Value as PriceSliderOrderControl).OrderState != OrderState.Entry).
                Select(item => item.Key).ToList();

            // Keys are collected into a list first because removing entries from a dictionary
            // while enumerating it throws.
            foreach (var key in keysToRemove)
            {
                PriceSliderOrderControl priceSliderOrderControl;
                priceSliderOrderControl = _priceSliderPositionControls[key] as PriceSliderOrderControl;
                RemoveUIElementFromPanel(priceSliderOrderControl);
                DisableDragDropForOrder(priceSliderOrderControl);
                _priceSliderPositionControls.Remove(key);
            }
        }

        private void RemoveAlertPriceTriggers()
        {
            if (_priceSliderPositionControls == null || _priceSliderPanel == null)
            {
                return;
            }

            // Alert flags start as Placed and only change to Clustered, so this selects every
            // alert flag currently on the panel.
            var keysToRemove = _priceSliderPositionControls
                .Where(priceSliderPositionControl => priceSliderPositionControl.Value is PriceSliderAlertControl)
                .Where(priceSliderOrderControl =>
                       _priceSliderPanel.Children.Contains(
                           priceSliderOrderControl.Value as UIElement))
                .Where(priceSliderOrderControl =>
                       priceSliderOrderControl.Value is PriceSliderAlertControl &&
                       (priceSliderOrderControl.Value as PriceSliderAlertControl).AlertState != AlertState.Entry).
                Select(item => item.Key).ToList();

            foreach (var key in keysToRemove)
            {
                PriceSliderAlertControl priceSliderAlertControl;
                priceSliderAlertControl = _priceSliderPositionControls[key] as PriceSliderAlertControl;
                RemoveUIElementFromPanel(priceSliderAlertControl);
                _priceSliderPositionControls.Remove(key);
            }
        }

        /// <summary>
        /// Removes the flag only when it is registered and is an order flag; the item's
        /// PropertyChanged handler is detached by the callers, not here.
        /// </summary>
        private void RemoveOrder(TradeArmorOrderBase tradeArmorOrderBase)
        {
            if (tradeArmorOrderBase == null)
            {
                return;
            }

            var key = tradeArmorOrderBase.Key;
            IPriceSliderPositionControl priceSliderPositionControl;
            if (_priceSliderPositionControls == null || _priceSliderPanel == null ||
                !_priceSliderPositionControls.TryGetValue(key, out priceSliderPositionControl))
            {
                return;
            }
            var priceSliderOrderControl = priceSliderPositionControl as PriceSliderOrderControl;
            if (priceSliderOrderControl != null)
            {
                RemoveUIElementFromPanel(priceSliderOrderControl);
                DisableDragDropForOrder(priceSliderOrderControl);
                _priceSliderPositionControls.Remove(key);
            }
        }

        private void RemoveAlertPriceTrigger(TradeArmorPriceTrigger tradeArmorPriceTrigger)
        {
            if (tradeArmorPriceTrigger == null)
            {
                return;
            }

            var key = tradeArmorPriceTrigger.Key;
            IPriceSliderPositionControl priceSliderPositionControl;
            if (_priceSliderPositionControls == null || _priceSliderPanel == null ||
                !_priceSliderPositionControls.TryGetValue(key, out priceSliderPositionControl))
            {
                return;
            }
            var priceSliderAlertControl = priceSliderPositionControl as PriceSliderAlertControl;
            if (priceSliderAlertControl != null)
            {
                RemoveUIElementFromPanel(priceSliderAlertControl);
                _priceSliderPositionControls.Remove(key);
            }
        }

        private void RemoveUIElementFromPanel(UIElement uiElement)
        {
            // Removing only when present keeps a second removal of the same flag harmless.
            if (_priceSliderPanel.Children.Contains(uiElement))
            {
                _priceSliderPanel.Children.Remove(uiElement);
            }
        }

        /// <summary>
        /// Undoes EnableDragDropForOrder; ClearValue drops the bindings so a detached flag stops
        /// writing its price back to the trade item and stops following IncrementDecrementEnabled.
        /// </summary>
        private void DisableDragDropForOrder(PriceSliderOrderControl priceSliderOrderControl)
        {
            priceSliderOrderControl.MouseLeftButtonDown -= PriceSliderOrderControlMouseLeftButtonDown;
            priceSliderOrderControl.MouseLeftButtonUp -= PriceSliderOrderControlMouseLeftButtonUp;
            priceSliderOrderControl.MouseMove -= PriceSliderOrderControlMouseMove;
            priceSliderOrderControl.MouseEnter -= PriceSliderOrderControlMouseEnter;
            priceSliderOrderControl.ClearValue(PriceSliderOrderControl.PriceProperty);
            priceSliderOrderControl.ClearValue(PriceSliderOrderControl.CanIncrementDecrementProperty);
        }

        /// <summary>
        /// Builds a flag from the item, registers it, places it on the canvas and then spaces or
        /// clusters it; for a new entry flag with an internal order status it also starts a drag at
        /// once.
        /// </summary>
        private void AddOrder(TradeArmorOrderBase tradeArmorOrderBase, OrderState state)
        {
            if (tradeArmorOrderBase == null)
            {
                return;
            }

            var priceSliderOrderControl = new PriceSliderOrderControl
            {
                OrderState = state,
                TradeAction = tradeArmorOrderBase.TradeAction,
                Price = tradeArmorOrderBase.Price,
                Height = FlagControlHeight,
                DisplayText = tradeArmorOrderBase.DisplayText,
                Order = tradeArmorOrderBase,
                CanReplace = tradeArmorOrderBase.CanReplace,
                OrderDescription = tradeArmorOrderBase.OrderDescription,
                CanCancel = tradeArmorOrderBase.CanCancel
            };
            // Both fields are reset on every call so that a missing view model leaves them at None
            // instead of a previous item's values.
            _tradeAction = BusinessObjects.Trade.Actions.None;
            _conditionalTradeType = TradeArmorConditionalType.None;
            var viewModel = DataContext as TradeArmorViewModel;
            if (viewModel != null)
            {
                priceSliderOrderControl.CancelCommand = viewModel.CancelOrderCommand;
                _tradeAction = viewModel.TradeItem.TradeAction.Key;
                _conditionalTradeType = viewModel.ConditionalTradeType;
            }

            var key = tradeArmorOrderBase.Key;
            // A duplicate key leaves the existing entry in the dictionary; the new control is not
            // registered and gets no drag handlers.
            if (_priceSliderPositionControls != null && !_priceSliderPositionControls.ContainsKey(key))
            {
                EnableDragDropForOrder(tradeArmorOrderBase, priceSliderOrderControl);
                _priceSliderPositionControls.Add(key, priceSliderOrderControl);
            }

            // Positioning adds the flag to the canvas, sets its visibility and updates the
            // out-of-range lists.
            PositionControl(priceSliderOrderControl, priceSliderOrderControl.Order);

            // Capturing the mouse here lets the new flag be dragged without a separate button
            // press; the drag origin is recorded only when the pointer is directly over the new
            // flag.
            if (priceSliderOrderControl.OrderState == OrderState.Entry && priceSliderOrderControl.Order.InternalOrderStatus != null)
            {
                priceSliderOrderControl.CaptureMouse();
                _isDraggingOrder = true;
                if (Equals(Mouse.DirectlyOver, priceSliderOrderControl))
                {
                    _mouseLeftButtonDownPositionForOrder.Y = Mouse.GetPosition(_priceSliderPanel).Y;
                    _mousePositionForOrder.Y =
                        CalculatePositionBasedOnPrice(priceSliderOrderControl,
                                                      priceSliderOrderControl.Order.Price);
                }
            }

            // Proximity runs last, once the flag has its canvas position.
            SetProximityForAddedOrder(priceSliderOrderControl);
        }

        /// <summary>
        /// Alert flags always start as Placed, show their price with two decimals, and treat every
        /// operator other than GreaterThan as LessThan.
        /// </summary>
        private void AddAlertPriceTrigger(TradeArmorPriceTrigger tradeArmorPriceTrigger)
        {
            if (tradeArmorPriceTrigger == null)
            {
                return;
            }

            var priceSliderAlertControl = new PriceSliderAlertControl
            {
                AlertState = AlertState.Placed,
                Price = tradeArmorPriceTrigger.Price,
                AlertPriceTrigger = tradeArmorPriceTrigger,
                DisplayText = tradeArmorPriceTrigger.Price.ToString(NumberFormat2Decimal),
                Height = FlagControlHeight,
                Description = tradeArmorPriceTrigger.Description,
                PriceTriggerOperator = (tradeArmorPriceTrigger.PriceTrigger.PriceTriggerOperator == PriceTriggerOperators.GreaterThan) ? AlertPriceTriggerOperator.GreaterThan : AlertPriceTriggerOperator.LessThan
            };

            var viewModel = DataContext as TradeArmorViewModel;
            if (viewModel != null)
            {
                priceSliderAlertControl.CancelCommand = viewModel.DeletePriceTriggerCommand;
            }

            var key = tradeArmorPriceTrigger.Key;
            // A duplicate key keeps the existing entry, as for orders.
            if (_priceSliderPositionControls != null && !_priceSliderPositionControls.ContainsKey(key))
            {
                _priceSliderPositionControls.Add(key, priceSliderAlertControl);
            }

            PositionControl(priceSliderAlertControl, priceSliderAlertControl.AlertPriceTrigger);
            // The full pass runs after every alert, so adding n alerts through the collection
            // handler runs it n times and once more afterwards.
            SetAllControlProximityStates();
        }

        private void EnableDragDropForOrder(TradeArmorOrderBase tradeArmorOrderBase, PriceSliderOrderControl priceSliderOrderControl)
        {
            // Only trade items become draggable; order flags built from Orders get no mouse
            // handlers and no bindings.
            if (tradeArmorOrderBase is TradeArmorTradeItem)
            {
                priceSliderOrderControl.MouseLeftButtonDown += PriceSliderOrderControlMouseLeftButtonDown;
                priceSliderOrderControl.MouseLeftButtonUp += PriceSliderOrderControlMouseLeftButtonUp;
                priceSliderOrderControl.MouseMove += PriceSliderOrderControlMouseMove;
                priceSliderOrderControl.MouseEnter += PriceSliderOrderControlMouseEnter;

                // Two-way so that a price set on the flag during a drag flows back to the trade
                // item, and a price set on the item moves the flag.
                var bindingPrice = new Binding(PropertyNamePrice)
                {
                    Source = tradeArmorOrderBase, Mode = BindingMode.TwoWay
                };
                priceSliderOrderControl.SetBinding(PriceSliderOrderControl.PriceProperty, bindingPrice);

                // Need this so that slider control can enable/disable the IncrementDecrement command
                var binding = new Binding("IncrementDecrementEnabled")
                {
                    Source = tradeArmorOrderBase
                };
                priceSliderOrderControl.SetBinding(PriceSliderOrderControl.CanIncrementDecrementProperty, binding);
            }
        }

        /// <summary> 
        /// Convert Price to the actual Pixel position of the control where 0 is top
        /// Finds where the order would be if it was in the middle and uses the offset to position it where the order actually is
        /// Example: Place holder could be in the middle of the energy bar &lt; {{[$$]}} In the UI the bar actually starts in the middle of the flag (PlaceHolderX = 0)
        /// </summary>
        /// <param name="priceSliderPositionControl"></param>
        /// <param name="price"></param>
        /// <returns></returns>
        private double CalculatePositionBasedOnPrice(IPriceSliderPosition priceSliderPositionControl, double price)
        {
            if (!PriceSliderBarSectionsExist() || _priceSliderPanel == null || priceSliderPositionControl == null)
            {
                // Zero is returned when the bar cannot convert prices or the control is missing.
                return default(double);
            }

            var positionPercent = default(double);
            var logicalHeight = _priceSliderBar.LogicalHeight;
            var priceDifference = _priceSliderBar.PriceDifference;
            var bottomPrice = _priceSliderBar.BottomPrice;

            // A zero or negative price difference leaves the percentage at zero, so every price
            // maps to the bottom of the bar.
            if (priceDifference > default(double))
            {
                // Example: bottom 100 and difference 50 give price 125 a percentage of 0.5; with
                // logical height 200 the anchor is (1 - 0.5) * 200 = 100.
                positionPercent = (price - bottomPrice) / priceDifference;
            }

            var positionAnchor = (1 - positionPercent) * logicalHeight;
            var offsetControl = priceSliderPositionControl.PositionIndicatorOffset;
            var halfLogicalHeight = logicalHeight / 2.0;

            // If in top half of pslider then flags centered to right, else left
            if (positionAnchor < halfLogicalHeight || Math.Abs(positionAnchor - default(double)) < Double.Epsilon)
            {
                // Example: price 140 gives percentage 0.8 and anchor 40, which is in the top half,
                // so an offset of 8 becomes 7 and the top is 33; price 125 keeps offset 8 and gets
                // top 92.
                offsetControl--;
            }

            // Subtracting the offset puts the control's indicator point on the anchor rather than
            // its top edge.
            var anchorToControl = positionAnchor - offsetControl;

            return anchorToControl;
        }

        /// <summary>
        /// Convert the actual Pixel position of the control in the price slider where 0 is top to the price depending on the flag position.
        /// If the flag is to the left, then it is the position indicator.
        /// If the flag is up top, then it is the position indicator plus half of the flag height.        
        /// </summary>
        /// <param name="priceSliderPositionControl"></param>
        /// <param name="verticalMousePosition"></param>
        /// <returns></returns>
        public double CalculatePriceBasedOnPosition(IPriceSliderPosition priceSliderPositionControl, double verticalMousePosition)
        {
            if (!PriceSliderBarSectionsExist() || _priceSliderPanel == null || priceSliderPositionControl == null)
            {
                // Zero is returned when the bar cannot convert positions or the control is
                // missing.
                return default(double);
            }

            var logicalHeight = _priceSliderBar.LogicalHeight;
            var priceDifference = _priceSliderBar.PriceDifference;
            var bottomPrice = _priceSliderBar.BottomPrice;
            var topPrice = _priceSliderBar.TopPrice;
            var offsetControl = priceSliderPositionControl.PositionIndicatorOffset;
            var halfLogicalHeight = logicalHeight / 2.0;

            // If in top half of pslider then flags centered to right, else left
            if (verticalMousePosition < halfLogicalHeight || Math.Abs(verticalMousePosition) < Double.Epsilon)
            {
                // Mirrors the top-half adjustment in CalculatePositionBasedOnPrice so a position
                // converted there comes back to the same price here.
                offsetControl--;
            }
            var maxMouseMoveLimit = offsetControl * -1;

            // The position is clamped between minus the offset and the logical height, so the
            // flag's indicator point cannot leave the bar.
            if (verticalMousePosition < maxMouseMoveLimit)
            {
                verticalMousePosition = maxMouseMoveLimit;
            }
            else if (verticalMousePosition > logicalHeight)
            {
                verticalMousePosition = logicalHeight;
            }

            var adjustedHeight = verticalMousePosition + offsetControl;
            var percentageOfPrice = 1 - (adjustedHeight / logicalHeight);
            // Example: height 200, difference 50, bottom 100, offset 8 and position 92 give
            // adjusted height 100, percentage 0.5 and price 125, the inverse of the example in
            // CalculatePositionBasedOnPrice.
            var pricePlacedAtVerticalPosition = (priceDifference * percentageOfPrice) + bottomPrice;

            // The result is also clamped to the bar's bottom and top prices.
            if (pricePlacedAtVerticalPosition < bottomPrice)
            {
                pricePlacedAtVerticalPosition = bottomPrice;
            }
            else if (pricePlacedAtVerticalPosition > topPrice)
            {
                pricePlacedAtVerticalPosition = topPrice;
            }

            return pricePlacedAtVerticalPosition;
        }

        private void PositionControl(IPriceSliderPositionControl priceSliderPositionControl,
                                     IPriceSliderItem priceSliderItem)
        {
            // A control that does not expose an indicator offset is neither positioned nor checked
            // for the out-of-range lists.
            var positionControl = priceSliderPositionControl as IPriceSliderPosition;
            if (positionControl == null)
            {
                return;
            }

            PositionControlBasedOnPrice(positionControl, priceSliderItem.Price);
            AdjustOutOfRangeFlag(priceSliderItem);
        }

        /// <summary>
        /// The comparison is strict, so a price equal to the bar's top price counts as in range.
        /// </summary>
        private bool IsFlagGreaterThanTopPrice(IPriceSliderItem priceSliderItem)
        {
            return PriceSliderBarSectionsExist() && priceSliderItem != null && priceSliderItem.Price > _priceSliderBar.TopPrice;
        }

        /// <summary>
        /// Strict as well: a price equal to the bottom price stays on the bar.
        /// </summary>
        private bool IsFlagLessThanBottomPrice(IPriceSliderItem priceSliderItem)
        {
            return PriceSliderBarSectionsExist() && priceSliderItem != null && priceSliderItem.Price < _priceSliderBar.BottomPrice;
        }

        /// <summary>
        /// Lists an item in the top or bottom out-of-range control when its price lies outside the
        /// bar, and otherwise removes it from both.
        /// </summary>
        private void AdjustOutOfRangeFlag(IPriceSliderItem priceSliderItem)
        {
            if (!PriceSliderBarSectionsExist() || _topPriceOutOfRange == null || _bottomPriceOutOfRange == null)
            {
                return;
            }

            if (IsFlagGreaterThanTopPrice(priceSliderItem))
            {
                AddOutOfRangeFlag(priceSliderItem, _topPriceOutOfRange);
            }
            else if (IsFlagLessThanBottomPrice(priceSliderItem))
            {
                AddOutOfRangeFlag(priceSliderItem, _bottomPriceOutOfRange);
            }
            else
            {
                RemoveOutOfRangeFlag(priceSliderItem);
            }
        }

        private void AddOutOfRangeFlag(IPriceSliderItem priceSliderItem, PriceSliderOutOfRangeControl outOfRangeControl)
        {
            // One last check before we start adding more information to this control
            if (outOfRangeControl == null || outOfRangeControl.ItemsOutOfRange == null)
            {
                return;
            }

            // Removing from both lists first means an item that crosses from one side to the
            // other, or is positioned again, is listed only once.
            RemoveOutOfRangeFlag(priceSliderItem);
            outOfRangeControl.ItemsOutOfRange.Add(priceSliderItem);
            SetOutOfRangeControlVisibility();
        }

        private void RemoveOutOfRangeFlag(IPriceSliderItem priceSliderItem)
        {
            if (priceSliderItem == null || _topPriceOutOfRange == null || _bottomPriceOutOfRange == null)
            {
                return;
            }

            // The item is matched by Key but removed with Remove, which takes the item itself out
            // of the list.
            if (_topPriceOutOfRange.ItemsOutOfRange != null && _topPriceOutOfRange.ItemsOutOfRange.Any(item => item.Key == priceSliderItem.Key))
            {
                _topPriceOutOfRange.ItemsOutOfRange.Remove(priceSliderItem);
            }

            if (_bottomPriceOutOfRange.ItemsOutOfRange != null && _bottomPriceOutOfRange.ItemsOutOfRange.Any(items => items.Key == priceSliderItem.Key))
            {
                _bottomPriceOutOfRange.ItemsOutOfRange.Remove(priceSliderItem);
            }

            SetOutOfRangeControlVisibility();
        }

        /// <summary>
        /// Updates the control visibility for the out of range alert price triggers.
        /// </summary>
        private void SetOutOfRangeControlVisibility()
        {
            if (_topPriceOutOfRange == null || _bottomPriceOutOfRange == null)
            {
                return;
            }

            // Opacity and hit testing hide an empty control while it keeps its layout space, and a
            // non-empty control becomes visible and clickable.
            if (_topPriceOutOfRange.ItemsOutOfRange != null && _topPriceOutOfRange.ItemsOutOfRange.Count > 0)
            {
                _topPriceOutOfRange.Opacity = 1;
                _topPriceOutOfRange.IsHitTestVisible = true;
            }
            else
            {
                _topPriceOutOfRange.Opacity = 0;
                _topPriceOutOfRange.IsHitTestVisible = false;
            }

            if (_bottomPriceOutOfRange.ItemsOutOfRange != null && _bottomPriceOutOfRange.ItemsOutOfRange.Count > 0)
            {
                _bottomPriceOutOfRange.Opacity = 1;
                _bottomPriceOutOfRange.IsHitTestVisible = true;
                return;
            }

            _bottomPriceOutOfRange.Opacity = 0;
            _bottomPriceOutOfRange.IsHitTestVisible = false;
        }

        private void PositionControlBasedOnPrice(IPriceSliderPosition priceSliderPositionControl, double price)
        {
            // The top is rounded to a whole pixel, with midpoints rounded away from zero.
            var positionInPixel = CalculatePositionBasedOnPrice(priceSliderPositionControl, price)
                .Round(0, MidpointRounding.AwayFromZero);
            var positionControl = priceSliderPositionControl as UIElement;
            if (positionControl == null)
            {
                return;
            }

            // Every positioned control sits at the canvas's left edge; this is where controls
            // first join the canvas.
            Canvas.SetLeft(positionControl, 0);
            Canvas.SetTop(positionControl, positionInPixel);
            if (!_priceSliderPanel.Children.Contains(positionControl))
            {
                _priceSliderPanel.Children.Add(positionControl);
            }

            // Example with height 200 and offset 8: price 150 gives top -7 and indicator point 1,
            // which is visible; price 95 gives top 212 and point 220, which is collapsed. During a
            // drag visibility is left unchanged.
            if (!_isDraggingOrder)
            {
                var logicalPosition = positionInPixel + priceSliderPositionControl.PositionIndicatorOffset;
                positionControl.Visibility = logicalPosition > 0 && logicalPosition <= _priceSliderBar.LogicalHeight
                                                 ? Visibility.Visible
                                                 : Visibility.Collapsed;
            }

            // Proximity is checked on every placement, which may reset the shared active key.
            CheckForControlProximity(priceSliderPositionControl, price, positionInPixel);
        }

        /// <summary>
        /// Positions the launch control based on the price.
        /// </summary>
        /// <param name="price">The price.</param>
        private void PositionLaunchControl(double price)
        {
            if (_launchTradeAndAlertControl != null)
            {
                // Uses the same price-to-pixel mapping as the flags, so the launch control lines
                // up with a flag at the same price.
                var positionInPixel = CalculatePositionBasedOnPrice(_launchTradeAndAlertControl, price)
                    .Round(0, MidpointRounding.AwayFromZero);
                
                Canvas.SetTop(_launchTradeAndAlertControl, positionInPixel);
            }            
        }

        private void RepositionOrder(TradeArmorOrderBase tradeArmorOrderBase)
        {
            // Moves an existing flag to its item's current price; nothing happens when no flag is
            // registered under the item's key.
            IPriceSliderPositionControl priceSliderPositionControl;
            if (_priceSliderPositionControls == null ||
                !_priceSliderPositionControls.TryGetValue(tradeArmorOrderBase.Key, out priceSliderPositionControl))
            {
                return;
            }
            var priceSliderOrderControl = priceSliderPositionControl as PriceSliderOrderControl;
            if (priceSliderOrderControl != null)
            {
                PositionControl(priceSliderOrderControl, priceSliderOrderControl.Order);
            }
            // Bracket spacing follows only outside a drag; when the registered control is not an
            // order flag, SetBracketProximityForOCO returns at once.
            if (!_isDraggingOrder && _conditionalTradeType != TradeArmorConditionalType.None)
            {
                SetBracketProximityForOCO(priceSliderOrderControl);
            }
        }

        private void PositionOutOfRangeControls()
        {
            if (!PriceSliderBarSectionsExist() || _priceSliderPanel == null || _topPriceOutOfRange == null || _bottomPriceOutOfRange == null)
            {
                return;
            }

            // The bar height is DefaultHeight unless the bar has no measured ActualHeight yet, in
            // which case its Height is used.
            var priceSliderBarActualHeight = _priceSliderBar.DefaultHeight;
            if (double.IsNaN(_priceSliderBar.ActualHeight) || Math.Abs(_priceSliderBar.ActualHeight - default(double)) < double.Epsilon)
            {
                priceSliderBarActualHeight = _priceSliderBar.Height;
            }
            else if (double.IsNaN(_priceSliderBar.Height) || Math.Abs(_priceSliderBar.Height - default(double)) < double.Epsilon)
            {
                priceSliderBarActualHeight = _priceSliderBar.DefaultHeight;
            }

            // The bottom control's height falls back to its Height until it has been measured.
            var bottomPriceOutOfRangeActualHeight = _bottomPriceOutOfRange.ActualHeight;
            if (double.IsNaN(_bottomPriceOutOfRange.ActualHeight) ||
                Math.Abs(_bottomPriceOutOfRange.ActualHeight - default(double)) < double.Epsilon)
            {
                bottomPriceOutOfRangeActualHeight = _bottomPriceOutOfRange.Height;
            }

            var left = Canvas.GetLeft(_topPriceOutOfRange);
            var top = Canvas.GetTop(_priceSliderBar);
            Canvas.SetLeft(_topPriceOutOfRange, left);
            // The top control keeps its left position and is aligned with the bar's top.
            Canvas.SetTop(_topPriceOutOfRange, top);

            left = Canvas.GetLeft(_bottomPriceOutOfRange);
            // Example: a bar height of 300 and a bottom control 20 high give a top of 280, so the
            // control's lower edge meets the bar's height.
            top = priceSliderBarActualHeight - bottomPriceOutOfRangeActualHeight;
            Canvas.SetLeft(_bottomPriceOutOfRange, left);
            Canvas.SetTop(_bottomPriceOutOfRange, top);
        }

        private void UpdateTrades()
        {
            if (!PriceSliderBarSectionsExist())
            {
                return;
            }

            // Entry flags are removed and then every trade is added again; non-entry order flags
            // are untouched.
            RemoveTrades();
            AddTrades();
        }

        private void AddTrades()
        {
            if (Trades == null)
            {
                return;
            }

            foreach (var tradeArmorOrder in Trades)
            {
                // Unsubscribing first keeps a trade from being hooked twice across rebuilds.
                tradeArmorOrder.PropertyChanged -= TradeArmorOrderOnPropertyChanged;
                tradeArmorOrder.PropertyChanged += TradeArmorOrderOnPropertyChanged;
                AddOrder(tradeArmorOrder, OrderState.Entry);
                // A control is registered under the key after AddOrder, new or existing, so the
                // indexer finds it and that control gets the trade's price step command.
                var priceSliderOrderControl = _priceSliderPositionControls[tradeArmorOrder.Key] as PriceSliderOrderControl;
                if (priceSliderOrderControl != null)
                {
                    priceSliderOrderControl.IncrementDecrementCommand = tradeArmorOrder.PriceCommand;
                }
            }
        }

        private void RemoveTrades()
        {
            if (_priceSliderPositionControls == null || _priceSliderPanel == null)
            {
                return;
            }

            // Selects the entry-state order flags on the panel, that is the trade flags, which is
            // the complement of RemoveOrders.
            var keysToRemove = _priceSliderPositionControls
                .Where(priceSliderPositionControl => priceSliderPositionControl.Value is PriceSliderOrderControl)
                .Where(priceSliderOrderControl =>
                       priceSliderOrderControl.Value is PriceSliderOrderControl &&
                       _priceSliderPanel.Children.Contains(
                           priceSliderOrderControl.Value as UIElement))
                .Where(priceSliderOrderControl =>
                       priceSliderOrderControl.Value is PriceSliderOrderControl &&
                       (priceSliderOrderControl.Value as PriceSliderOrderControl).OrderState == OrderState.Entry).
                Select(item => item.Key).ToList();

            foreach (var key in keysToRemove)
            {
                PriceSliderOrderControl priceSliderOrderControl;
                priceSliderOrderControl = _priceSliderPositionControls[key] as PriceSliderOrderControl;
                if (priceSliderOrderControl != null)
                {
                    RemoveUIElementFromPanel(priceSliderOrderControl);
                    DisableDragDropForOrder(priceSliderOrderControl);
                    _priceSliderPositionControls.Remove(key);
                }
            }
        }

        /// <summary>
        /// Shared by the property callbacks and RepositionIndicators; a missing indicator is
        /// ignored and a price of zero or less collapses it.
        /// </summary>
        private static void AdjustIndicator(PriceSliderControl slider,
                                                PriceSliderIndicatorControl indicatorControl, double newPrice,
                                                string labelPrefix,
                                                string formatString)
        {
            if (indicatorControl == null)
            {
                return;
            }

            if (newPrice <= 0)
            {
                indicatorControl.Visibility = Visibility.Collapsed;
                return;
            }

            // Example: prefix "SUPPORT" with price 1234.5 and the two-decimal format gives
            // "SUPPORT 1,234.50".
            indicatorControl.DisplayText = String.Format("{0} {1}", labelPrefix, newPrice.ToString(formatString));
            // The indicator is not made visible here; positioning sets visibility from the bar
            // range when no drag is active.
            slider.PositionControlBasedOnPrice(indicatorControl, newPrice);
        }

        private void CheckForControlProximity(IPriceSliderPosition priceSliderPositionControl, double price, double position)
        {
            // Only alert, order and indicator controls take part; the launch control and others
            // return here.
            if (!(priceSliderPositionControl is PriceSliderAlertControl) &&
                !(priceSliderPositionControl is PriceSliderOrderControl) &&
                !(priceSliderPositionControl is PriceSliderIndicatorControl))
            {
                return;
            }

            // The active key becomes the first entry-state flag at exactly this price, or empty
            // when none exists; the method then returns unless that key is registered.
            _activeKey = GetActiveControlKeyByPrice(price);
            if (_priceSliderPositionControls.Count <= 0 || !_priceSliderPositionControls.ContainsKey(_activeKey))
            {
                return;
            }

            var activeControl = _priceSliderPositionControls[_activeKey];
            if (activeControl == null)
            {
                return;
            }

            var activeControlAsPositionControl = activeControl as IPriceSliderPosition;
            if (activeControlAsPositionControl != null)
            {
                var offset = activeControlAsPositionControl.PositionIndicatorOffset;
                // The entry flag gets a vertical shift that keeps it inside the canvas edges,
                // starting from no shift.
                activeControl.TransformOffset = GetCanvasEdgePositionForControl(position + offset, 0);
            }
        }

        private void SetAllControlProximityStates()
        {
            // Every registered flag takes a turn as the active key, so each flag's state is
            // computed against all the others.
            foreach (var key in _priceSliderPositionControls.Keys)
            {
                _activeKey = key;
                SetControlProximityState(_priceSliderPositionControls[key]);
            }
        }

        private void SetControlProximityState(IPriceSliderPositionControl priceSliderPositionControl)
        {
            var element = priceSliderPositionControl as UIElement;
            if (element == null)
            {
                return;
            }

            var positionControl = priceSliderPositionControl as IPriceSliderPosition;
            // During a drag no state changes are made, so the dragged flag and its neighbours keep
            // their current look.
            if (positionControl == null || _isDraggingOrder)
            {
                return;
            }

            var offset = positionControl.PositionIndicatorOffset;
            // The current position is the canvas top plus the indicator offset, that is the flag's
            // indicator point on the bar.
            var currentPosition = Canvas.GetTop(element) + offset;
            var clusterCount = GetControlClusterCount(currentPosition);
            // No neighbours clears the shift, one neighbour spaces the pair apart, and two or more
            // collapse the flag into a cluster at the details position.
            switch (clusterCount)
            {
                case 0:                    
                    priceSliderPositionControl.TransformOffset = default(double);
                    break;
                case 1:
                    SetTopAndBottomVisualStateForControl(priceSliderPositionControl);                    
                    break;
                default:
                    SetClusteredVisualStateForControl(priceSliderPositionControl);                    
                    break;
            }
            // The edge adjustment runs last so it can override the shift chosen above near the top
            // or bottom.
            priceSliderPositionControl.TransformOffset = GetCanvasEdgePositionForControl(currentPosition, priceSliderPositionControl.TransformOffset);
        }

        /// <summary>
        /// Keeps a flag of FlagControlHeight inside the canvas. Example with flag height 17 and
        /// logical height 200: position 3 gives shift 5.5 downward, position 196 gives -4.5,
        /// position 210 gives 8.5, and positions in between return the shift passed in.
        /// </summary>
        private double GetCanvasEdgePositionForControl(double pricePosition, double transformOffset)
        {
            var logicalHeight = _priceSliderBar.LogicalHeight;
            var halfHeight = FlagControlHeight / 2;
            if (pricePosition > 0 && pricePosition < halfHeight)
            {
                transformOffset = halfHeight - pricePosition;
            }
            else if (pricePosition > logicalHeight - halfHeight)
            {
                transformOffset = -(halfHeight - (logicalHeight - pricePosition));
                if (transformOffset < -halfHeight)
                {
                    transformOffset = halfHeight;
                }
            }
            return transformOffset;
        }

        private void SetTopAndBottomVisualStateForControl(IPriceSliderPositionControl priceSliderPositionControl, bool setPlaced = true, bool adjustActive = false)
        {
            var priceSliderPosition = priceSliderPositionControl as IPriceSliderPosition;
            if (priceSliderPosition == null)
            {
                return;
            }

            // Spacing needs at least two registered flags.
            if (_priceSliderPositionControls.Count < AppConstants.IntTwo)
            {
                return;
            }

            var offset = priceSliderPosition.PositionIndicatorOffset;
            // The active position comes from the control's price rather than its canvas top, so an
            // earlier shift or cluster move does not affect it.
            var activePosition = CalculatePositionBasedOnPrice(priceSliderPosition, priceSliderPositionControl.Price) + offset;
            foreach (var key in _priceSliderPositionControls.Keys)
            {
                if (key == _activeKey)
                {
                    continue;
                }
                var control = _priceSliderPositionControls[key];
                var secondaryPosition = _priceSliderPositionControls[key] as IPriceSliderPosition;
                
                // In bracket mode, order flags that are not in the entry state are skipped; entry
                // flags and alert flags are still spaced.
                if (priceSliderPositionControl is PriceSliderOrderControl)
                {
                    var priceSliderOrderControl = secondaryPosition as PriceSliderOrderControl;
                    if (priceSliderOrderControl != null && priceSliderOrderControl.OrderState != OrderState.Entry)
                    {
                        if (adjustActive) continue;
                    }
                }
                          
                // check position proximity and adjust
                if (secondaryPosition != null)
                {
                    var targetPosition = CalculatePositionBasedOnPrice(secondaryPosition, control.Price) + secondaryPosition.PositionIndicatorOffset;
                    var delta = Math.Abs(targetPosition - activePosition);
                    // Only flags whose indicator points are less than one flag height apart
                    // overlap.
                    if (!(delta < FlagControlHeight)) continue;
                    if (setPlaced)
                    {
                        // Outside bracket mode both flags return to Placed at their price position
                        // before the shift is applied.
                        SetPlacedVisualStateForControl(priceSliderPositionControl);
                        SetPlacedVisualStateForControl(control);
                    }
                    // Example: indicator points at 100 and 110 with flag height 17 give an overlap
                    // of 7 and a shift of 3.5, rounded to 4; the upper flag moves up 4 and the
                    // lower down 4, leaving them 18 apart.
                    delta = ((FlagControlHeight - delta) / AppConstants.IntTwo).Round(0, MidpointRounding.AwayFromZero);
                    // The flag nearer the top gets the negative shift so the pair moves apart.
                    if (activePosition <= targetPosition)
                    {
                        _priceSliderPositionControls[_activeKey].TransformOffset = delta * -1;
                        _priceSliderPositionControls[key].TransformOffset = delta;
                        priceSliderPositionControl.TransformOffset = delta * -1;
                        control.TransformOffset = delta;
                    }
                    else
                    {
                        _priceSliderPositionControls[key].TransformOffset = delta * -1;
                        _priceSliderPositionControls[_activeKey].TransformOffset = delta;
                        priceSliderPositionControl.TransformOffset = delta;
                        control.TransformOffset = delta * -1;
                    }
                }                
                // Outside bracket mode the loop stops after the first flag that overlaps or has no
                // indicator offset; in bracket mode every other flag is checked.
                if (!adjustActive) break;
            }            
        }

        private void SetClusteredVisualStateForControl(IPriceSliderPositionControl priceSliderPositionControl)
        {
            if (priceSliderPositionControl is PriceSliderOrderControl)
            {
                var priceSliderOrderControl = (PriceSliderOrderControl)priceSliderPositionControl;
                SetClusteredVisualStateForOrder(priceSliderOrderControl);
                return;
            }

            if (priceSliderPositionControl is PriceSliderAlertControl)
            {
                var priceSliderAlertControl = (PriceSliderAlertControl)priceSliderPositionControl;
                SetClusteredVisualStateForAlertPriceTrigger(priceSliderAlertControl);
                return;
            }
        }

        private void SetClusteredVisualStateForOrder(PriceSliderOrderControl priceSliderOrderControl)
        {
            // An entry flag, or any flag while a drag is active, is never clustered.
            if (_isDraggingOrder || priceSliderOrderControl.OrderState == OrderState.Entry)
            {
                return;
            }

            priceSliderOrderControl.OrderState = OrderState.Clustered;
            // Clustered flags stack at the cluster's average-price position with no shift and show
            // a summary of the cluster.
            Canvas.SetTop(priceSliderOrderControl, _detailsPosition);
            priceSliderOrderControl.TransformOffset = default(double);
            priceSliderOrderControl.ClusterText = SetClusterText();
        }

        private void SetClusteredVisualStateForAlertPriceTrigger(PriceSliderAlertControl priceSliderAlertControl)
        {
            // Only a Placed alert becomes clustered, so an entry or already clustered alert is
            // left as it is.
            if (priceSliderAlertControl.AlertState != AlertState.Placed)
            {
                return;
            }

            priceSliderAlertControl.AlertState = AlertState.Clustered;
            Canvas.SetTop(priceSliderAlertControl, _detailsPosition);
            priceSliderAlertControl.TransformOffset = default(double);
            priceSliderAlertControl.ClusterText = SetClusterText();
        }

        /// <summary>
        /// Relies on GetControlClusterCount having stored counts for the current details position.
        /// Example: 2 trades and 1 alert give "2 Trades, 1 Alert"; 3 trades and no alerts give "3
        /// Trades"; no items give an empty string.
        /// </summary>
        private string SetClusterText()
        {
            var clusterText = string.Empty;
            var tradeCount = _tradeCounterPerPosition[_detailsPosition];
            var alertCount = _alertsCounterPerPosition[_detailsPosition];
            if (tradeCount > 0 && alertCount > 0)
            {
                clusterText = string.Format("{0} {1}, {2} {3}", tradeCount, GetTradeStringForCount(tradeCount),
                                            alertCount, GetAlertStringForCount(alertCount));
            }
            else if (tradeCount == 0 && alertCount > 0)
            {
                clusterText = string.Format("{0} {1}", alertCount, MultiAlertsString);
            }
            else if (tradeCount > 0 && alertCount == 0)
            {
                clusterText = string.Format("{0} {1}", tradeCount, MultiTradesString);
            }

            return clusterText;
        }

        private static string GetAlertStringForCount(int alertCount)
        {
            return alertCount == 1 ? SingleAlertString : MultiAlertsString;
        }

        private static string GetTradeStringForCount(int tradeCount)
        {
            return tradeCount == 1 ? SingleTradeString : MultiTradesString;
        }

        private void SetPlacedVisualStateForControl(IPriceSliderPositionControl priceSliderPositionControl)
        {
            if (priceSliderPositionControl is PriceSliderOrderControl)
            {
                var priceSliderOrderControl = (PriceSliderOrderControl)priceSliderPositionControl;
                SetPlacedVisualStateForOrder(priceSliderOrderControl);
                return;
            }

            if (priceSliderPositionControl is PriceSliderAlertControl)
            {
                var priceSliderAlertControl = (PriceSliderAlertControl)priceSliderPositionControl;
                SetPlacedVisualStateForAlertPriceTrigger(priceSliderAlertControl);
            }
        }

        /// <summary>
        /// While dragging, orders keep their clustered or placed state and their position.
        /// </summary>
        private void SetPlacedVisualStateForOrder(PriceSliderOrderControl priceSliderOrderControl)
        {
            if (!_isDraggingOrder)
            {
                // A placed order returns to the top given by its item's price and drops any
                // cluster position.
                priceSliderOrderControl.OrderState = OrderState.Placed;
                var positionInPixel = CalculatePositionBasedOnPrice(priceSliderOrderControl,
                                                                    priceSliderOrderControl.Order.Price);
                Canvas.SetTop(priceSliderOrderControl, positionInPixel);
            }
        }

        private void SetPlacedVisualStateForAlertPriceTrigger(PriceSliderAlertControl priceSliderAlertControl)
        {
            // Alerts always return to Placed at the position given by their trigger's price.
            priceSliderAlertControl.AlertState = AlertState.Placed;
            var positionInPixel = CalculatePositionBasedOnPrice(priceSliderAlertControl,
                                                                priceSliderAlertControl.AlertPriceTrigger.Price);
            Canvas.SetTop(priceSliderAlertControl, positionInPixel);
        }

        /// <summary>
        /// Counts the other flags whose price-derived rounded top lies within 1.5 flag heights of
        /// the given position, excluding the active key, and collects them for the details control.
        /// The returned count leaves out the active flag.
        /// </summary>
        private int GetControlClusterCount(double position)
        {
            var count = 0;
            double totalPrice = 0;            
            // The collected items and the trade and alert counters start empty for each count.
            ResetDetailsControlItems();
            if (_priceSliderPositionControls.Count > 1)
            {
                foreach (var key in _priceSliderPositionControls.Keys)
                {
                    if (key == _activeKey)
                    {
                        continue;
                    }
                    var control = _priceSliderPositionControls[key];                
                    var controlAsPositionControl = _priceSliderPositionControls[key] as IPriceSliderPosition;
                    var controlOffsetPosition = CalculatePositionBasedOnPrice(controlAsPositionControl, control.Price).Round(0, MidpointRounding.AwayFromZero);
                    if (Math.Abs(controlOffsetPosition - position) <= FlagControlHeight * ProximityFactor)
                    {
                        totalPrice += control.Price;
                        count++;
                        SetDetailsControlItems(control);
                    }
                }
            }
            // With two or more neighbours a cluster exists: its position and counters are stored,
            // and the active flag joins the details items.
            if (count > 1)
            {
                var activeControl = _priceSliderPositionControls[_activeKey];
                var activeControlAsPositionControl = _priceSliderPositionControls[_activeKey] as IPriceSliderPosition;
                // The average includes the active flag. Example: neighbours at 10.1 and 10.2 with
                // an active flag at 10 give (20.3 + 10) / 3 = 10.1.
                var averagePrice = (totalPrice + activeControl.Price) / (count + 1);
                _detailsPosition = CalculatePositionBasedOnPrice(activeControlAsPositionControl, averagePrice).Round(0, MidpointRounding.AwayFromZero);
                SetDetailsControlItems(activeControl);
                // Counters are saved only for real clusters, so SetClusterText finds them only
                // after this step.
                SetTypeBasedCounter();
            }
            
            return count;
        }

        private void SetProximityForAddedOrder(PriceSliderOrderControl priceSliderOrderControl)
        {
            // The full proximity pass runs only when the view model's trade action is None or
            // there is no view model.
            if (_tradeAction == BusinessObjects.Trade.Actions.None)
            {
                SetAllControlProximityStates();
            }
            // With a conditional trade the new flag is also spaced as a bracket.
            if (_conditionalTradeType != TradeArmorConditionalType.None)
            {
                SetBracketProximityForOCO(priceSliderOrderControl);
            }
        }

        /// <summary>
        /// Sets the proxmity to top and bottom (simple clustering) where priceSliderPositionControl is where you want to center the cluster
        /// </summary>
        /// <param name="priceSliderPositionControl"></param>
        private void SetBracketProximityForOCO(IPriceSliderPositionControl priceSliderPositionControl)
        {
            var element = priceSliderPositionControl as UIElement;
            if (element == null)
            {
                return;
            }

            var positionControl = priceSliderPositionControl as IPriceSliderPosition;
            if (positionControl == null)
            {
                return;
            }

            var offset = positionControl.PositionIndicatorOffset;
            var currentPosition = Canvas.GetTop(element) + offset;
            // Spaces the flag against every overlapping flag, apart from non-entry orders when the
            // flag is an order, without changing placed or clustered states, and then keeps it
            // inside the canvas edges.
            SetTopAndBottomVisualStateForControl(priceSliderPositionControl, false, true);
            priceSliderPositionControl.TransformOffset = GetCanvasEdgePositionForControl(currentPosition, priceSliderPositionControl.TransformOffset);
        }

        /// <summary>
        /// Adds the control's order or trigger to the details items under the active key and
        /// increments the matching counter; the entry for that key must already exist.
        /// </summary>
        private void SetDetailsControlItems(IPriceSliderPositionControl priceSliderPositionControl)
        {
            if (priceSliderPositionControl is PriceSliderOrderControl)
            {
                var priceSliderOrderControl = priceSliderPositionControl as PriceSliderOrderControl;
                _detailsControlItems[_activeKey].Add(priceSliderOrderControl.Order);
                _tradeCount++;
                return;
            }

            if (priceSliderPositionControl is PriceSliderAlertControl)
            {
                var priceSliderAlertControl = priceSliderPositionControl as PriceSliderAlertControl;
                _detailsControlItems[_activeKey].Add(priceSliderAlertControl.AlertPriceTrigger);
                _alertCount++;
            }
        }

        /// <summary>
        /// Counters are keyed by the rounded details position, so two clusters at the same pixel
        /// share one entry and the later count wins.
        /// </summary>
        private void SetTypeBasedCounter()
        {
            _alertsCounterPerPosition[_detailsPosition] = _alertCount;
            _tradeCounterPerPosition[_detailsPosition] = _tradeCount;
        }


        private void ResetDetailsControlItems()
        {
            // An existing collection is cleared rather than replaced, so a details control already
            // showing it sees the change.
            if (_detailsControlItems.ContainsKey(_activeKey))
            {
                _detailsControlItems[_activeKey].Clear();
            }
            else
            {
                _detailsControlItems[_activeKey] = new ObservableCollection<IPriceSliderItem>();
            }

            _alertCount = 0;
            _tradeCount = 0;
        }             

        /// <summary>
        /// Returns the key of the first entry-state order or alert flag, in dictionary enumeration
        /// order, whose price matches the given price within double epsilon; returns an empty
        /// string when none matches.
        /// </summary>
        private string GetActiveControlKeyByPrice(double price)
        {
            var activeControlKey = string.Empty;
            var controlKeysWithSamePrice = _priceSliderPositionControls.Keys.
                Where(key => Math.Abs(price - _priceSliderPositionControls[key].Price) < double.Epsilon).
                Select(key => new {key, priceSliderPositionControl = _priceSliderPositionControls[key]}).
                Select(
                    control =>
                    new {control, orderControl = control.priceSliderPositionControl as PriceSliderOrderControl}).
                Select(
                    control =>
                    new {control, alertControl = control.control.priceSliderPositionControl as PriceSliderAlertControl}).
                Where(
                    control =>
                    (control.control.orderControl != null && control.control.orderControl.OrderState == OrderState.Entry) ||
                    (control.alertControl != null && control.alertControl.AlertState == AlertState.Entry)).
                Select(control => control.control.control.key);
            foreach (var controlKey in controlKeysWithSamePrice)
            {
                activeControlKey = controlKey;
                break;
            }

            return activeControlKey;
        }

        private void SetDetailsControlPositionByPrice(double price)
        {
            var clusteredKey = string.Empty;
            var top = default(double);

            // Only flags at exactly this price are considered, and the first clustered order or
            // alert among them supplies the key and the canvas top.
            var samePriceDifferentType = _priceSliderPositionControls.Keys.Where(key => Math.Abs(price - _priceSliderPositionControls[key].Price) < Double.Epsilon);
            foreach (var aKey in samePriceDifferentType)
            {
                var priceSliderPositionControl = _priceSliderPositionControls[aKey];
                if (priceSliderPositionControl is PriceSliderOrderControl)
                {
                    var orderControl = (PriceSliderOrderControl)_priceSliderPositionControls[aKey];
                    if (orderControl.OrderState != OrderState.Clustered)
                        continue;
                    clusteredKey = aKey;
                    top = Canvas.GetTop(orderControl);
                    break;
                }

                if (priceSliderPositionControl is PriceSliderAlertControl)
                {
                    var alertControl = (PriceSliderAlertControl)_priceSliderPositionControls[aKey];
                    if (alertControl.AlertState != AlertState.Clustered)
                        continue;
                    clusteredKey = aKey;
                    top = Canvas.GetTop(alertControl);
                    break;
                }
            }

            // The details control shows the collection gathered for that key; when no clustered
            // flag was found, the lookup uses the empty key.
            if (_detailsControlItems.ContainsKey(clusteredKey) && _detailsControl != null)
            {
                _detailsControl.DetailsControlItems = _detailsControlItems[clusteredKey];
                // The control is made visible only for more than two items; otherwise its
                // visibility and position are left as they were.
                if (_detailsControl.DetailsControlItems.Count > AppConstants.IntTwo)
                {
                    var detailsControlHeight = _detailsControl.Height;
                    _detailsControl.Visibility = Visibility.Visible;
                    var detailsTop = default(double);
                    // Example with logical height 200 and a details control 60 high: top 180 pins
                    // it to 140, top 100 centres it at 70, and top 20 places it at 0.
                    if (top > _priceSliderBar.LogicalHeight - detailsControlHeight / AppConstants.IntTwo)
                    {
                        detailsTop = (_priceSliderBar.LogicalHeight - detailsControlHeight).Round(0,
                                                                                                  MidpointRounding.
                                                                                                      AwayFromZero);
                    }
                    else if (top > detailsControlHeight / AppConstants.IntTwo)
                    {
                        detailsTop = (top - detailsControlHeight / AppConstants.IntTwo).Round(0, MidpointRounding.AwayFromZero);                        
                    }
                    Canvas.SetTop(_detailsControl, detailsTop);
                }                
            }            
        }
        #endregion
    }
}
