/*
 * Backs a trade settings screen. It loads stored trade preferences into bindable properties: stock
 * and option order defaults, quantities, preset limits, custom time-in-force cancel day and time,
 * ticket type and the skip flags. UpdatePreference copies them back and sends a save request. The
 * constructor builds the cancel-day and half-hour time lists, applies defaults, loads preferences
 * and only then watches the equity trade, so a later switch to a Custom TIF resets the cancel
 * defaults. Turning on skip-preview downloads an agreement text and shows a consent dialog, and
 * declining turns the flag back off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels

{
    /// <summary>
    /// The NonShared policy makes MEF create a new instance for each import, while the static lists
    /// below are shared by all instances.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class TradeSettingsViewModel : ValidatingObservableObject, ISettingsViewModel, IResultAccessor<bool>
    {
        /// <summary>
        /// DateTime.Parse of a time-only string gives today's date at that time, so these two
        /// strings bound the half-hour list from 10:00 AM to 4:00 PM.
        /// </summary>
        private const string DayEndTime = "4:00 PM";
        private const string DayStartTime = "10:00 AM";
        /// <summary>
        /// Cached event args, reused on every change of DefaultCustomTIFCancelDay; the string must
        /// match the property name for bindings to refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs DefaultCustomTIFCancelDayChangedEventArgs =
            new PropertyChangedEventArgs("DefaultCustomTIFCancelDay");

        /// <summary>
        /// Its string names DefaultCancelCustomTIFTime, the property it reports, and must be
        /// changed with it if that property is renamed.
        /// </summary>
        private static readonly PropertyChangedEventArgs DefaultCustomTIFCancelTimeChangedEventArgs =
            new PropertyChangedEventArgs("DefaultCancelCustomTIFTime");

        private bool _skipVerfication;
        private bool _skipConfirmation;
        private Trade _equityTrade;
        private Trade _optionTrade;
        /// <summary>
        /// These hold either an empty string or text that parsed to a non-zero long, as the
        /// quantity setters enforce.
        /// </summary>
        private string _equityQuantity;
        private string _optionQuantity;
        /// <summary>
        /// SetDefaults and InitializeTradePreferences fill these selections, and UpdatePreference
        /// saves them.
        /// </summary>
        private Trade.DefaultCancelDayItem _defaultCustomTIFCancelDay;
        private DateTime _defaultCancelCustomTIFTime;
        private Trade.TradeTicketTypeItem _tradeTicketTypeItem;
        /// <summary>
        /// Each preset item pairs with a free-text limit field; setting an item can clear its
        /// paired text.
        /// </summary>
        private Trade.PresetLimitItem _defaultStockPresetBuyLimitItem;
        private Trade.PresetLimitItem _defaultStockPresetSellLimitItem;
        private string _defaultStockPresetBuyLimit;
        private string _defaultStockPresetSellLimit;
        private Trade.PresetLimitItem _defaultOptionPresetBuyLimitItem;
        private Trade.PresetLimitItem _defaultOptionPresetSellLimitItem;
        private string _defaultOptionPresetBuyLimit;
        private string _defaultOptionPresetSellLimit;
        private ICommand _skipPreviewCommand;

        /// <summary>
        /// _preferences is read when the view model loads and written on save; the two services are
        /// the targets of the outgoing requests.
        /// </summary>
        private IPreferenceService _preferenceService;
        private ITradeService _tradeService;
        private ITradePreferences _preferences;
        private UserConfigurationModel _userConfigModel;

        /// <summary>
        /// Static, so every instance shares them; each constructor call builds new lists and
        /// replaces these.
        /// </summary>
        public static List<Trade.DefaultCancelDayItem> DefaultDayCancelList { get; private set; }
        public static ObservableCollection<DateTime> GTCTimeList { get; private set; }

        [ImportingConstructor]
        public TradeSettingsViewModel(ITradePreferences tradePreferences,
                                      IPreferenceService preferenceService,
                                      ITradeService tradeService,
                                      UserConfigurationModel userConfigModel)
        {
            // RelayCommand<bool> passes its bool parameter to OnSkipPreview; only true can open
            // the agreement dialog.
            _skipPreviewCommand = new RelayCommand<bool>(OnSkipPreview);
            _preferenceService = preferenceService;
            _tradeService = tradeService;
            _preferences = tradePreferences;
            _userConfigModel = userConfigModel;

            // Both template trades use the same category and differ only in security type;
            // bindings edit their OrderType, TIF and Condition, which UpdatePreference reads back.
            _equityTrade = new Trade(Trade.TradeCategoryTypes.EquityOptionETF, true)
            {
                Security = new Security()
                {
                    Type = SecurityType.Equity
                }
            };

            _optionTrade = new Trade(Trade.TradeCategoryTypes.EquityOptionETF, true)
            {
                Security = new Security()
                {
                    Type = SecurityType.Option
                }
            };

            // Ten items ordered from Today to 180 days out; SetDefaults finds its default by the
            // Description "Today", so that lookup and this label have to stay in step.
            var todayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(0.0, "Today");
            var first1DayDefaultCancelDayitem = new Trade.DefaultCancelDayItem(1.0, "1 Day Out");
            var first7DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(7.0, "7 Days Out");
            var first14DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(14.0, "14 Days Out");
            var first30DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(30.0, "30 Days Out");
            var first60DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(60.0, "60 Days Out");
            var first90DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(90.0, "90 Days Out");
            var first120DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(120.0, "120 Days Out");
            var first150DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(150.0, "150 Days Out");
            var first180DayDefaultCancelDayItem = new Trade.DefaultCancelDayItem(180.0, "180 Days Out");

            DefaultDayCancelList =
                new List<Trade.DefaultCancelDayItem>()
                    {
                        todayDefaultCancelDayItem,
                        first1DayDefaultCancelDayitem,
                        first7DayDefaultCancelDayItem,
                        first14DayDefaultCancelDayItem,
                        first30DayDefaultCancelDayItem,
                        first60DayDefaultCancelDayItem,
                        first90DayDefaultCancelDayItem,
                        first120DayDefaultCancelDayItem,
                        first150DayDefaultCancelDayItem,
                        first180DayDefaultCancelDayItem
                    };

            // Order matters: SetDefaults reads GTCTimeList and DefaultDayCancelList, so both must
            // exist first, and InitializeTradePreferences then overwrites those defaults from
            // stored preferences.
            FillGTCTimeList(DateTime.Parse(DayStartTime), DateTime.Parse(DayEndTime));
            SetDefaults();

            InitializeTradePreferences();
            // Subscribing after the load means the TIF assignment in InitializeTradePreferences
            // never reaches OnEquityTradePropertyChanged; only the equity trade is watched, not
            // the option trade.
            EquityTrade.PropertyChanged += OnEquityTradePropertyChanged;
        }

        /// <summary>
        /// Filled by DownloadSOPAgreement's callback, which raises the change itself because this
        /// auto-property does not.
        /// </summary>
        public string SOPAgreement { get; set; }

        public Trade EquityTrade
        {
            get
            {
                return _equityTrade;
            }

            set
            {
                if (value != _equityTrade)
                {
                    _equityTrade = value;
                    RaisePropertyChanged("EquityTrade");
                }
            }
        }

        public Trade OptionTrade
        {
            get
            {
                return _optionTrade;
            }

            set
            {
                if (value != _optionTrade)
                {
                    _optionTrade = value;
                    RaisePropertyChanged("OptionTrade");
                }
            }
        }

        public string EquityQuantity
        {
            get
            {
                return _equityQuantity;
            }

            set
            {
                // Parsing uses long.TryParse's default integer rules. Zero or unparsable text
                // becomes empty, and any other text is kept exactly as typed: "100" stays "100",
                // "-5" stays "-5", while "0", "abc" and "1,000" become empty.
                if (_equityQuantity != value)
                {
                    long quantity = 0;
                    long.TryParse(value, out quantity);
                    _equityQuantity = quantity == 0 ? string.Empty : value;
                    RaisePropertyChanged("EquityQuantity");
                }
            }
        }

        public string OptionQuantity
        {
            get
            {
                return _optionQuantity;
            }

            set
            {
                // This setter allows thousands separators in the current UI culture and stores the
                // number re-formatted invariantly, so under a comma-grouping culture "1,000"
                // becomes "1000"; AllowThousands alone permits no sign or surrounding spaces, so
                // "-5" or " 5" become empty.
                if (_optionQuantity != value)
                {
                    long quantity = 0;
                    long.TryParse(value, NumberStyles.AllowThousands, Thread.CurrentThread.CurrentUICulture, out quantity);
                    _optionQuantity = quantity == 0 ? string.Empty : quantity.ToString(CultureInfo.InvariantCulture);
                    RaisePropertyChanged("OptionQuantity");
                }
            }
        }

        public bool SkipVerification
        {
            get
            {
                return _skipVerfication;
            }

            set
            {
                if (value != _skipVerfication)
                {
                    _skipVerfication = value;
                    RaisePropertyChanged("SkipVerification");
                }
            }
        }

        public bool SkipConfirmation
        {
            get
            {
                return _skipConfirmation;
            }

            set
            {
                if (value != _skipConfirmation)
                {
                    _skipConfirmation = value;
                    RaisePropertyChanged("SkipConfirmation");

                    // Every real change sends this OmnitureSubject, including the one made when
                    // InitializeTradePreferences loads a stored true.
                    var omnitureSubject = new OmnitureSubject
                                              {
                                                  SourceViewname = SourceView.SettingsContainerView,
                                                  Event = OmnitureEvent.Link,
                                                  Source = OmnitureSource.TELLEVEXTrader,
                                                  TargetAction = OmnitureTargetAction.Skip_Confirm
                                              };

                    MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
                }
            }
        }

        /// <summary>
        /// Both preset lists come from static lists on Trade and are shared by the stock and option
        /// selectors.
        /// </summary>
        public List<Trade.PresetLimitItem> BuyPresetList
        {
            get
            {
                return Trade.AllPresetBuyLimitList;
            }
        }

        public List<Trade.PresetLimitItem> SellPresetList
        {
            get
            {
                return Trade.AllPresetSellLimitList;
            }
        }

        /// <summary>
        /// Gets or sets DefaultStockPresetBuyLimitItem.
        /// </summary>
        public Trade.PresetLimitItem DefaultStockPresetBuyLimitItem
        {
            get
            {
                return _defaultStockPresetBuyLimitItem;
            }

            // This setter has no equality check, so each set raises a change. The paired limit
            // text is cleared when the item is null, has a blank key or has one of the two keys
            // named below; for any other item the existing text stays.
            set
            {
                _defaultStockPresetBuyLimitItem = value;
                RaisePropertyChanged("DefaultStockPresetBuyLimitItem");

                if (_defaultStockPresetBuyLimitItem == null || string.IsNullOrWhiteSpace(_defaultStockPresetBuyLimitItem.Key)
                    || _defaultStockPresetBuyLimitItem.Key.Equals("BuyATask")
                    || _defaultStockPresetBuyLimitItem.Key.Equals("BuyATbid"))
                {
                    DefaultStockPresetBuyLimit = string.Empty;
                    RaisePropertyChanged("DefaultStockPresetBuyLimit");
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultStockPresetBuyLimit.
        /// </summary>
        public string DefaultStockPresetBuyLimit
        {
            get
            {
                return _defaultStockPresetBuyLimit;
            }

            set
            {
                _defaultStockPresetBuyLimit = value;
                RaisePropertyChanged("DefaultStockPresetBuyLimit");
            }
        }

        /// <summary>
        /// Gets or sets DefaultStockPresetSellLimitItem.
        /// </summary>
        public Trade.PresetLimitItem DefaultStockPresetSellLimitItem
        {
            get
            {
                return _defaultStockPresetSellLimitItem;
            }

            // Applies the same clearing rule as the buy item, using the two sell keys and the
            // stock sell limit text.
            set
            {
                _defaultStockPresetSellLimitItem = value;
                RaisePropertyChanged("DefaultStockPresetSellLimitItem");

                if (_defaultStockPresetSellLimitItem == null || string.IsNullOrWhiteSpace(_defaultStockPresetSellLimitItem.Key)
                    || _defaultStockPresetSellLimitItem.Key.Equals("SellATask")
                    || _defaultStockPresetSellLimitItem.Key.Equals("SellATbid"))
                {
                    DefaultStockPresetSellLimit = string.Empty;
                    RaisePropertyChanged("DefaultStockPresetSellLimit");
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultStockPresetSellLimit.
        /// </summary>
        public string DefaultStockPresetSellLimit
        {
            get
            {
                return _defaultStockPresetSellLimit;
            }

            set
            {
                _defaultStockPresetSellLimit = value;
                RaisePropertyChanged("DefaultStockPresetSellLimit");
            }
        }

        /// <summary>
        /// Gets or sets DefaultOptionPresetBuyLimitItem.
        /// </summary>
        public Trade.PresetLimitItem DefaultOptionPresetBuyLimitItem
        {
            get
            {
                return _defaultOptionPresetBuyLimitItem;
            }

            // Applies the same keys and clearing rule as the stock buy item, applied to the option
            // buy limit text.
            set
            {
                _defaultOptionPresetBuyLimitItem = value;
                RaisePropertyChanged("DefaultOptionPresetBuyLimitItem");

                if (_defaultOptionPresetBuyLimitItem == null || string.IsNullOrWhiteSpace(_defaultOptionPresetBuyLimitItem.Key)
                    || _defaultOptionPresetBuyLimitItem.Key.Equals("BuyATask")
                    || _defaultOptionPresetBuyLimitItem.Key.Equals("BuyATbid"))
                {
                    DefaultOptionPresetBuyLimit = string.Empty;
                    RaisePropertyChanged("DefaultOptionPresetBuyLimit");
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultOptionPresetBuyLimit.
        /// </summary>
        public string DefaultOptionPresetBuyLimit
        {
            get
            {
                return _defaultOptionPresetBuyLimit;
            }

            set
            {
                _defaultOptionPresetBuyLimit = value;
                RaisePropertyChanged("DefaultOptionPresetBuyLimit");
            }
        }

        public List<Trade.TradeTicketTypeItem> TradeTicketTypeList
        {
            get
            {
                return Trade.TradeTicketTypeList;
            }
        }

        /// <summary>
        /// Gets or sets DefaultOptionPresetSellLimitItem.
        /// </summary>
        public Trade.PresetLimitItem DefaultOptionPresetSellLimitItem
        {
            get
            {
                return _defaultOptionPresetSellLimitItem;
            }

            // Applies the same keys and clearing rule as the stock sell item, applied to the
            // option sell limit text.
            set
            {
                _defaultOptionPresetSellLimitItem = value;
                RaisePropertyChanged("DefaultOptionPresetSellLimitItem");

                if (_defaultOptionPresetSellLimitItem == null || string.IsNullOrWhiteSpace(_defaultOptionPresetSellLimitItem.Key)
                    || _defaultOptionPresetSellLimitItem.Key.Equals("SellATask")
                    || _defaultOptionPresetSellLimitItem.Key.Equals("SellATbid"))
                {
                    DefaultOptionPresetSellLimit = string.Empty;
                    RaisePropertyChanged("DefaultOptionPresetSellLimit");
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultOptionPresetSellLimit.
        /// </summary>
        public string DefaultOptionPresetSellLimit
        {
            get
            {
                return _defaultOptionPresetSellLimit;
            }

            set
            {
                _defaultOptionPresetSellLimit = value;
                RaisePropertyChanged("DefaultOptionPresetSellLimit");
            }
        }

        public Trade.TradeTicketTypeItem SelectedTradeTicketTypeItem
        {
            get
            {
                // Until a value is set, the getter picks the first ticket type and keeps it.
                if (_tradeTicketTypeItem == null)
                {
                    _tradeTicketTypeItem = TradeTicketTypeList[0];
                }

                return _tradeTicketTypeItem;
            }

            set
            {
                // Null is ignored, so a failed lookup in InitializeTradePreferences leaves the
                // current selection in place.
                if (value != null)
                {
                    _tradeTicketTypeItem = value;
                    RaisePropertyChanged("SelectedTradeTicketTypeItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultCustomTIFCancelDay.
        /// </summary>
        public Trade.DefaultCancelDayItem DefaultCustomTIFCancelDay
        {
            get
            {
                return _defaultCustomTIFCancelDay;
            }

            set
            {
                if (_defaultCustomTIFCancelDay != value)
                {
                    _defaultCustomTIFCancelDay = value;
                    RaisePropertyChanged(DefaultCustomTIFCancelDayChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets DefaultCancelCustomTIFTime.
        /// </summary>
        public DateTime DefaultCancelCustomTIFTime
        {
            get
            {
                return _defaultCancelCustomTIFTime;
            }

            set
            {
                // Compares the full DateTime, date part included.
                if (!_defaultCancelCustomTIFTime.Equals(value))
                {
                    _defaultCancelCustomTIFTime = value;
                    RaisePropertyChanged(DefaultCustomTIFCancelTimeChangedEventArgs);
                }
            }
        }

        public ICommand SkipPreviewCommand
        {
            get { return _skipPreviewCommand; }
        }

        private void OnSkipPreview(bool skipOrderPreview)
        {
            // The dialog opens only when skipping is being turned on and the stored preference is
            // not already set; because the check reads _preferences, a user whose skip setting is
            // saved does not see the agreement again.
            if (skipOrderPreview && !_preferences.SkipSLOPreview)
            {
                // The window's DataContext is this view model, so the SOPAgreement change
                // notification shows the text whenever the download callback runs.
                DownloadSOPAgreement();

                var orderPreviewWin = ClassFactory.CreateInstance<ATModalWindow>("SkipOrderPreviewUserAgreementView");
                orderPreviewWin.DataContext = this;

                var modalDialogHelper = new ModalDialogHelper<object, bool>(orderPreviewWin);
                modalDialogHelper.ShowDialog(OnSkipOrderPreviewUserConsent);
            }
        }

        private void DownloadSOPAgreement()
        {
            // The callback cleans the response in order: every CRLF pair is dropped first, so the
            // only line breaks left are the blank lines inserted for each <Paragraph> marker, and
            // those markers become breaks before HTMLParser.RemoveTags strips the remaining tags.
            var request = new Request<object, ResponseWrapper<string>>(requestParams: null, callback: r =>
                {
                    SOPAgreement = r.Result.Response;
                    SOPAgreement = SOPAgreement.Replace("\r\n", string.Empty);
                    SOPAgreement = SOPAgreement.Replace("<Paragraph>", Environment.NewLine + Environment.NewLine);
                    SOPAgreement = HTMLParser.RemoveTags(SOPAgreement);

                    RaisePropertyChanged("SOPAgreement");
                });
            request.Invoke(_tradeService);
        }

        /// <summary>
        /// Consent sends a Skip_Preview OmnitureSubject, and declining resets SkipVerification to
        /// false; the preference itself is written only by UpdatePreference.
        /// </summary>
        private void OnSkipOrderPreviewUserConsent(bool result)
        {
            if (result)
            {
                var omnitureSubject = new OmnitureSubject
                {
                    SourceViewname = SourceView.SettingsContainerView,
                    Event = OmnitureEvent.Link,
                    Source = OmnitureSource.TELLEVEXTrader,
                    TargetAction = OmnitureTargetAction.Skip_Preview
                };

                MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
            }
            else
                SkipVerification = false;
        }

        /// <summary>
        /// Copies stored preferences into the bindable properties, and does nothing when
        /// _preferences is null, which leaves the constructor's defaults. Each lookup uses
        /// FirstOrDefault, so a stored value with no match leaves that property null; the ticket
        /// type is the exception, since its setter ignores null.
        /// </summary>
        protected virtual void InitializeTradePreferences()
        {
            if (_preferences != null)
            {
                // Raises both list properties before their selected items are assigned below.
                RaisePropertyChanged("BuyPresetList");
                RaisePropertyChanged("SellPresetList");

                SkipVerification = _preferences.SkipSLOPreview;
                SkipConfirmation = _preferences.SkipSLOConfirmation;
                // A stored quantity of 0 becomes empty text through the EquityQuantity setter.
                EquityQuantity = _preferences.StockQuantity.ToString();
                EquityTrade.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(_preferences.StockOrderType)).FirstOrDefault();
                EquityTrade.TIF = Trade.AllTIFList.Where(tif => tif.Code.Equals(_preferences.StockTIF)).FirstOrDefault();
                EquityTrade.Condition = Trade.AllConditionList.Where(condition => condition.Code.Equals(_preferences.StockCondition)).FirstOrDefault();
                // The item is set before its value because the item setter may clear the limit
                // text, and the next line then writes the stored number, or empty text when it is
                // 0. For example, a stored 12.5 shows as "12.5" whichever item matched.
                DefaultStockPresetBuyLimitItem = BuyPresetList.Where(presetBuyLimitItem => presetBuyLimitItem.Key.Equals(_preferences.PresetStockBuyLimit)).FirstOrDefault();
                DefaultStockPresetBuyLimit = _preferences.PresetStockBuyLimitValue != 0
                                       ? _preferences.PresetStockBuyLimitValue.ToString()
                                       : string.Empty;
                DefaultStockPresetSellLimitItem =
                    SellPresetList.Where(presetSellLimitItem => presetSellLimitItem.Key.Equals(_preferences.PresetStockSellLimit)).FirstOrDefault();
                DefaultStockPresetSellLimit = _preferences.PresetStockSellLimitValue != 0
                                       ? _preferences.PresetStockSellLimitValue.ToString()
                                       : string.Empty;

                // Matching uses == on Key; with no match this is null, and UpdatePreference then
                // saves 0.
                DefaultCustomTIFCancelDay = DefaultDayCancelList.Where(obj => obj.Key == _preferences.DefaultCustomTIFCancelDay).FirstOrDefault();
                // A stored DateTime.MinValue means no cancel time was saved, so the 4:00 PM entry
                // is used. Otherwise the stored value's time of day must equal a list entry's, the
                // date part ignored. If nothing matches, FirstOrDefault yields DateTime.MinValue.
                DefaultCancelCustomTIFTime = _preferences.DefaultCancelCustomTIFTime == DateTime.MinValue
                    ? GTCTimeList.Where(o => o.Equals(DateTime.Parse(DayEndTime))).FirstOrDefault()
                    : GTCTimeList.Where(obj => obj.TimeOfDay.Equals(_preferences.DefaultCancelCustomTIFTime.TimeOfDay)).FirstOrDefault();

                // As with the stock quantity, a stored 0 becomes empty text here.
                OptionQuantity = _preferences.OptionQuantity.ToString();
                OptionTrade.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(_preferences.OptionOrderType)).FirstOrDefault();
                OptionTrade.TIF = Trade.AllTIFList.Where(tif => tif.Code.Equals(_preferences.OptionTIF)).FirstOrDefault();
                OptionTrade.Condition = Trade.AllConditionList.Where(condition => condition.Code.Equals(_preferences.OptionCondition)).FirstOrDefault();
                DefaultOptionPresetBuyLimitItem = BuyPresetList.Where(presetBuyLimitItem => presetBuyLimitItem.Key.Equals(_preferences.PresetOptionBuyLimit)).FirstOrDefault();
                DefaultOptionPresetBuyLimit = _preferences.PresetOptionBuyLimitValue != 0
                       ? _preferences.PresetOptionBuyLimitValue.ToString()
                       : string.Empty;
                DefaultOptionPresetSellLimitItem =
                    SellPresetList.Where(presetSellLimitItem => presetSellLimitItem.Key.Equals(_preferences.PresetOptionSellLimit)).FirstOrDefault();
                DefaultOptionPresetSellLimit = _preferences.PresetOptionSellLimitValue != 0
                                       ? _preferences.PresetOptionSellLimitValue.ToString()
                                       : string.Empty;

                SelectedTradeTicketTypeItem = TradeTicketTypeList.Where(tradeTicketType => tradeTicketType.Key.Equals(_preferences.DefaultTradeTicket)).FirstOrDefault();
            }
        }

        private void SaveDirectedTradeConsent(bool result)
        {
            if (result)
            {
                _userConfigModel.IsDTEnabled = true;
                _preferences.DirectedTradeUserAgreement = true;
                var request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(_preferenceService);
            }
            else
                SelectedTradeTicketTypeItem = TradeTicketTypeList[0];
        }

        /// <summary>
        /// Builds the list from the end time backwards in 30-minute steps while it is not earlier
        /// than the start. From 10:00 AM to 4:00 PM that gives 13 entries, 4:00 PM first and 10:00
        /// AM last, in a new collection assigned to the static property.
        /// </summary>
        private void FillGTCTimeList(DateTime startTime, DateTime endTime)
        {
            GTCTimeList = new ObservableCollection<DateTime>();
            var timeSpan = new TimeSpan(0, 30, 0);
            while (endTime >= startTime)
            {
                GTCTimeList.Add(endTime);
                endTime = endTime.Subtract(timeSpan);
            }
        }

        /// <summary>
        /// Resets the cancel day to the item described as "Today" and the cancel time to the 4:00
        /// PM entry; it runs from the constructor and whenever the equity trade's TIF turns to
        /// Custom.
        /// </summary>
        private void SetDefaults()
        {
            DefaultCustomTIFCancelDay = DefaultDayCancelList != null ? DefaultDayCancelList.FirstOrDefault(o => o.Description.Equals("Today")) : null;
            DefaultCancelCustomTIFTime = GTCTimeList.FirstOrDefault(o => o.Equals(DateTime.Parse(DayEndTime)));
        }

        /// <summary>
        /// Writes every bound value back into _preferences, then sends a save request through the
        /// preference service and returns true without waiting for a response; it returns false
        /// only when there are no preferences.
        /// </summary>
        public virtual bool UpdatePreference()
        {
            if (_preferences != null)
            {
                var defaultStockPresetBuyLimitvalue = 0.0;
                var defaultStockPresetSellLimitvalue = 0.0;
                var defaultOptionPresetBuyLimitvalue = 0.0;
                var defaultOptionPresetSellLimitvalue = 0.0;

                _preferences.SkipSLOPreview = SkipVerification;
                _preferences.SkipSLOConfirmation = SkipConfirmation;

                // TryParse leaves 0 on failure, so empty quantity text saves as 0 and reloads as
                // empty again; the same variable is reused for the option quantity below.
                long quantity = 0;
                long.TryParse(EquityQuantity, out quantity);

                _preferences.StockQuantity = quantity;
                // Null selections save as empty strings, and the cancel day saves its Key, or 0
                // when none is selected.
                _preferences.StockOrderType = EquityTrade.OrderType != null ? EquityTrade.OrderType.Description : string.Empty;
                _preferences.StockTIF = EquityTrade.TIF != null ? EquityTrade.TIF.Code : string.Empty;
                _preferences.StockCondition = EquityTrade.Condition != null ? EquityTrade.Condition.Code : string.Empty;
                _preferences.PresetStockBuyLimit = DefaultStockPresetBuyLimitItem != null ? DefaultStockPresetBuyLimitItem.Key : string.Empty;
                // If no time entry matched at load, this saves DateTime.MinValue, which the next
                // load treats as unset and maps to 4:00 PM.
                _preferences.DefaultCancelCustomTIFTime = DefaultCancelCustomTIFTime;
                _preferences.DefaultCustomTIFCancelDay = DefaultCustomTIFCancelDay != null ? DefaultCustomTIFCancelDay.Key : 0;
                // Empty or unparsable limit text saves as 0.0, and InitializeTradePreferences
                // shows 0 as empty text, so a blank limit round-trips unchanged.
                double.TryParse(DefaultStockPresetBuyLimit, out defaultStockPresetBuyLimitvalue);
                _preferences.PresetStockBuyLimitValue = defaultStockPresetBuyLimitvalue;
                _preferences.PresetStockSellLimit = DefaultStockPresetSellLimitItem != null ? DefaultStockPresetSellLimitItem.Key : string.Empty;
                double.TryParse(DefaultStockPresetSellLimit, out defaultStockPresetSellLimitvalue);
                _preferences.PresetStockSellLimitValue = defaultStockPresetSellLimitvalue;

                long.TryParse(OptionQuantity, out quantity);

                _preferences.OptionQuantity = quantity;
                _preferences.OptionOrderType = OptionTrade.OrderType != null ? OptionTrade.OrderType.Description : string.Empty;
                _preferences.OptionTIF = OptionTrade.TIF != null ? OptionTrade.TIF.Code : string.Empty;
                _preferences.OptionCondition = OptionTrade.Condition != null ? OptionTrade.Condition.Code : string.Empty;
                _preferences.PresetOptionBuyLimit = DefaultOptionPresetBuyLimitItem != null ? DefaultOptionPresetBuyLimitItem.Key : string.Empty;
                double.TryParse(DefaultOptionPresetBuyLimit, out defaultOptionPresetBuyLimitvalue);
                _preferences.PresetOptionBuyLimitValue = defaultOptionPresetBuyLimitvalue;
                _preferences.PresetOptionSellLimit = DefaultOptionPresetSellLimitItem != null ? DefaultOptionPresetSellLimitItem.Key : string.Empty;
                double.TryParse(DefaultOptionPresetSellLimit, out defaultOptionPresetSellLimitvalue);
                _preferences.PresetOptionSellLimitValue = defaultOptionPresetSellLimitvalue;

                _preferences.DefaultTradeTicket = SelectedTradeTicketTypeItem != null ? SelectedTradeTicketTypeItem.Key : string.Empty;

                // The request carries no parameters or callback, so its outcome is not checked
                // here.
                var request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(_preferenceService);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applying is always allowed; no validation blocks a save.
        /// </summary>
        public bool CanApply()
        {
            return true;
        }

        public bool Result { get; set; }

        /// <summary>
        /// Only a TIF change is handled: when the new TIF's Description equals the text of
        /// Trade.TIFs.Custom, the cancel day and time return to Today and 4:00 PM, replacing any
        /// values loaded from preferences.
        /// </summary>
        protected virtual void OnEquityTradePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case @"TIF":
                    if (EquityTrade.TIF.Description.Equals(Trade.TIFs.Custom.ToString()))
                        SetDefaults();
                    break;
            }
        }
    }
}
