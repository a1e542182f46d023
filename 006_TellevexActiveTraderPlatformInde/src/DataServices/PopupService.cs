/*
 * Turns alert and news messages from the messaging service into desktop toast popups and chimes,
 * and opens the matching tool when a popup is clicked. Subscribe, called from the constructor,
 * registers one handler per alert subject. Each handler queues Show or ShowNewsPopup through
 * UISync.Post and then calls Play directly. Show and ShowNewsPopup share one lazily created
 * UltraDesktopAlert and a static dictionary of trackers keyed by popup key. Once four or more
 * trackers exist, further alerts collapse into one special popup that counts them. The control's
 * link-click handler opens a tool from a tracker, and its close handler removes that tracker.
 */
#pragma warning disable 618
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Media;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Input;
    using Commands;
    using global::Microsoft.Win32;
    using global::System.Windows;
    using Infragistics.Win;
    using Infragistics.Win.Misc;
    using Kali.Common.Abstractions;
    using Kali.Common.Services;
    using Kali.Common.Util;
    using Abstractions;
    using BusinessObjects;
    using Extensions;
    using MessageSubject;
    using Color = System.Drawing.Color;
    using Size = System.Drawing.Size;
    using ViewModels;
    using Properties = Tellevex.ActiveTrader.WPF.ATP.Modules.Alerts.Properties;

    /// <summary>
    ///     PopupService is responsible for notifying in the form of a popup window
    /// </summary>
    [Export(typeof(IInitializeDataService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PopupService : IMessagingListener, IInitializeDataService, IDisposable
    {
        /// <summary>
        ///     Context Vms.
        /// </summary>
        [Import]
        public Lazy<IContextViewModel> ContextViewModel { get; set; }            

        #region Delegate

        public delegate void PopupOptionClickHandler(string optionKey, AlertTrackerBase popupTracker);

        #endregion

        /// <summary>
        ///     Logger
        /// </summary>
        [Import]
        public Lazy<ILog> Logger { get; set; }

        /// <summary>
        ///     Alert Preferences.
        /// </summary>
        public IAlertPreferences AlertPreferences { get; set; }

        /// <summary>
        ///     Launch Browser
        /// </summary>
        [ Import(typeof(IOpenBrowserCommand)) ]
        public ICommand LaunchBrowser { get; set; }

        /// <summary>
        /// Used when a news popup is clicked, with the tracker's StoryId as the argument. Dispose
        /// disposes it and sets it to null.
        /// </summary>
        [Import]
        public IOpenNewsStoryCommand OpenNewsStoryCommand { get; set; }

		/// <summary>
		/// Longest popup body kept before truncation. A 150-character message becomes its first 107
		/// characters plus "...", so 110 characters in all.
		/// </summary>
		private const int MaxPopupText = 107;
        /// <summary>
        /// Longest news caption kept before truncation. It applies to the whole "News - headline"
        /// string, so a 60-character headline (67 with the prefix) is cut to 45 characters plus
        /// "...".
        /// </summary>
        private const int MaxPopupHeadlineText = 45;

        /// <summary>
        /// Tool names are stored as a tracker's OpenToolName. OpenToolFromPopup switches on them
        /// and passes them to OpenTool.Execute.
        /// </summary>
        private const string AlertsCenterTool = "AlertsCenterView";
        private const string AccountBrowserTool = "AccountBrowserView";
        private const string NewsTool = "NewsView";
        private const string OrdersTool = "OrderStatusView";

        /// <summary>
        /// Endpoint names are returned by GetToolType for some account message types. They are sent
        /// to LaunchBrowser under the "endpoint" context key instead of opening a tool.
        /// </summary>
        private const string IPOAlertEndpoint = "IPO";
        private const string FixedIncomeAlertEndpoint = "FixedIncomeAlert";
        private const string CorporateActionAlertEndpoint = "CorpActionAlert";
		#region [--- FIELDS ---]

        /// <summary>
        /// Set once Dispose has run, so repeated Dispose calls skip the release work.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// While true, every subscription handler returns at once. FinalizeService sets it and
        /// Initialize clears it.
        /// </summary>
        private bool _isFinalized = false;
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor replaces it with a new
        /// empty dictionary. Keys are popup window keys: an order number, a message key, a news key
        /// or SpecialPopupKey. The close handler removes entries when their popups close.
        /// </summary>
        private static Dictionary<string, AlertTrackerBase> _popupAlertTracker;

        /// <summary>
        /// Order numbers already counted toward the special popup's total. Repeated trade updates
        /// for one order therefore add only one to the count. The close handler empties it once no
        /// popups are counted as active.
        /// </summary>
        private List<string> _tradeOrderTrackerList = new List<string>();

        //Alert Notification Popup Window 
        private UltraDesktopAlert _desktopAlert;
        
        //Max number of popups over which the special popup will appear
        private int _maxNumOfPopups = 4;
        
        
        //Extra popups count
        private int _extraPopupCount = 0;

        //current num of active popups
        private int _numActivePopups = 0;

        /// <summary>
        /// Popup auto-close delay in milliseconds, that is 10 seconds, applied in InitPopupStyles.
        /// </summary>
        private int _lngdelay = 10000;

        /// <summary>
        /// Tab indexes stored in a tracker's SelectedTabId. They are written to
        /// BaseContext.TabIndex when the Alerts Center is opened from a popup.
        /// </summary>
        private const int TradeTabId = 0;
        private const int PriceTabId = 1;
        private const int AccountTabId = 2;
        private const int EducationTabId = 3;
        private const int SystemTabId = 4;
        /// <summary>
        /// Window key and dictionary key of the single overflow popup. SetHeader also uses it to
        /// choose the "more alerts" caption.
        /// </summary>
        private const string SpecialPopupKey = "SPPOPUP";

        //Controlling the number of alert chime by time
        private bool _canPlaySound = true;
        /// <summary>
        /// Minimum gap in milliseconds between chimes; Play arms the timer with it.
        /// </summary>
        private int _soundDelay = 2000;
        /// <summary>
        /// A one-shot timer that re-enables sound when it fires. It is created with infinite due
        /// time, so it stays idle until Play arms it.
        /// </summary>
        private Timer _soundDelayTimer;

        //Sound player
        private SoundPlayer _soundPlayer;

        //Popup Transparency
        private int _popupTransparency = 187;

        //Sleep Mode
        private bool _isInSleepMode = false;

        #endregion

        #region [--- PROPERTY ---]

        /// <summary>
        /// SetHeader matches these against the display category's enum name. The names must stay
        /// equal to the AlertDisplayCategories member names, or headings fall back to "Alert - ".
        /// </summary>
        private const string TradeAlert = "Trade";
        private const string PriceAlert = "Price";
        private const string AccountAlert = "Account";
        private const string EducationAlert = "Education";
        private const string UnknownAlert = "Unknown";
        private const string SystemAlert = "System";
        private const string NewsAlert = "NewsAlert";

        /// <summary>
        /// Titles appended after "Alert - " by SetHeader. The Unknown and News titles replace the
        /// prefix instead of following it.
        /// </summary>
        private const string NewsAlertTitle = "News";

        private const string AccountMarginTitle = "Margin/Call/Option Assignments";
        private const string AccountActivityTitle = "Account Activity";
        private const string AccountCorporateActionTitle = "Corporate Actions";
        private const string AccountMETitle = "Material Events";
        private const string AccountNewIssuesTitle = "New Issue Offerings / IPOs";
        private const string AccountCashManagementTitle = "Cash Management";
        private const string AccountFixedIncomeTitle = "Fixed Income";

        private const string TradeTitle = "Trade and Order Status";
        private const string PriceTitle = "Price Trigger";
        private const string EducationTitle = "Education";
        private const string SystemTitle = "System";
        private const string UnknownAlertTitle = "Alert";
        

        /// <summary>
        /// Fixed popup size in pixels, passed to FixedSize as width 330 and height 70.
        /// </summary>
        private const int Height = 70;
        private const int Width = 330;

        #endregion

        #region [--- FUNCTIONALITY ---]

        #region [--- CONSTRUCTOR, DESTRUCTOR ---]

        /// <summary>
        ///     Constructor
        /// </summary>
        [ImportingConstructor]
        public PopupService([Import] IAlertPreferences alertPreferences)
        {
            // Stored before Subscribe runs. The handlers read the per-category settings from this
            // object each time an alert arrives, not once here.
            this.AlertPreferences = alertPreferences;

            //Popup Window
			_popupAlertTracker = new Dictionary<string, AlertTrackerBase>();

            //Sound Player
            _soundPlayer = new SoundPlayer();

            //Sound Timer
            _soundDelayTimer = new Timer((state) =>
            {
                // Runs on a thread-pool thread when the delay armed by Play expires. It reopens
                // the sound gate for the next alert.
                _canPlaySound = true;
            }, null, Timeout.Infinite, Timeout.Infinite);

            //Subscribe Message
            Subscribe();
        }

    

        #endregion

        #region [--- METHODS ---]

        /// <summary>
        /// Called from the constructor, so the handlers are live as soon as the instance exists,
        /// before Initialize is called. Each handler drops messages once the service is finalized.
        /// The UnknownAlertSubject handler also keeps alerts of the Unknown display category, which
        /// the other alert handlers drop.
        /// </summary>
        public void Subscribe()
        {
            MessagingService<TradeAlertSubject>.Instance.Subscribe(subject =>
            {
                // Checked first so alerts published after FinalizeService never reach the popup or
                // sound code.
                if (this._isFinalized)
                {
                    return;
                }

                var alert = subject.State as Alert;
                if (alert == null || alert.DisplayCategory == AlertDisplayCategories.Unknown)
                {
                    return;
                }

                // Show is queued through UISync.Post while Play runs at once on the subscriber's
                // thread. Play therefore reads the active popup count left by whichever Show has
                // already run.
                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.TradeAlertSettings, OrdersTool)));
                Play(AlertPreferences.TradeAlertSettings);
            });

            MessagingService<PriceAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                var alert = subject.State as Alert;
                if (alert == null || alert.DisplayCategory == AlertDisplayCategories.Unknown)
                {
                    return;
                }

                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.PriceAlertSettings, AlertsCenterTool)));
                Play(AlertPreferences.PriceAlertSettings);
            });

            MessagingService<SystemAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                var alert = subject.State as Alert;
                if (alert == null || alert.DisplayCategory == AlertDisplayCategories.Unknown)
                {
                    return;
                }

                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.SystemAlertSettings, AlertsCenterTool)));
                Play(AlertPreferences.SystemAlertSettings);
            });

            MessagingService<EducationAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                // Only the education handler logs on arrival.
                this.Logger.Value.Debug("PopupService: Education alert received");

                var alert = subject.State as Alert;
                if (alert == null || alert.DisplayCategory == AlertDisplayCategories.Unknown)
                {
                    return;
                }

                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.EducationAlertSettings, AlertsCenterTool)));
                Play(AlertPreferences.EducationAlertSettings);
            });

            MessagingService<UnknownAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                var alert = subject.State as Alert;
                if (alert == null )
                {
                    return;
                }

                // Unknown alerts reuse the education settings and the Alerts Center tool. In Show
                // the Unknown category selects the education tab.
                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.EducationAlertSettings, AlertsCenterTool)));
                Play(AlertPreferences.EducationAlertSettings);
            });

            MessagingService<NewsAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                // News headlines without a synopsis produce neither a popup nor a sound, because
                // the synopsis is the popup body.
                var newsHeadline = subject.State as NewsHeadLine;
                if (newsHeadline != null && !string.IsNullOrEmpty(newsHeadline.Synopsis))
                {
                    UISync.Post(new UISync.SimpleSendOrPostDelegate(() => ShowNewsPopup(newsHeadline, this.AlertPreferences.NewsAlertSettings, NewsTool)));
                    Play(AlertPreferences.NewsAlertSettings);
                }
            });

            MessagingService<AccountAlertSubject>.Instance.Subscribe(subject =>
            {
                if (this._isFinalized)
                {
                    return;
                }

                var alert = subject.State as Alert;
                if (alert == null || alert.DisplayCategory == AlertDisplayCategories.Unknown)
                {
                    return;
                }

                // Resolved before posting, so the closure captures the tool name. The popup click
                // later opens either a browser endpoint or the account browser.
                var targetTool = this.GetToolType(alert.MessageType);

                UISync.Post(new UISync.SimpleSendOrPostDelegate(() => Show(alert, this.AlertPreferences.AccountAlertSettings, targetTool)));
                Play(AlertPreferences.AccountAlertSettings);
            });
            
            //Subscribing to power mode changed event
            SystemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
        }

        /// <summary>
        /// Notifies when power mode changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend and Resume change the flag; other power modes leave it as it was.
            if (e.Mode == PowerModes.Suspend)
            {
                // While set, Show and ShowNewsPopup return before creating anything. Alerts that
                // arrive during sleep are dropped, not queued for later.
                _isInSleepMode = true;
                Logger.Value.Debug("In sleep mode");
            }
            else if (e.Mode == PowerModes.Resume)
            {
                _isInSleepMode = false;
                Logger.Value.Debug("In resume mode");
            }
        }

        /// <summary>
        /// Show News Toast popup
        /// </summary>
        private void ShowNewsPopup(NewsHeadLine newsHeadline, AlertNotificationPreferenceData settingsData, string newsTool)
        {
            // Everything after the setting checks runs inside this try. Failures from the popup
            // control or the tracker dictionary are logged and the headline is dropped.
            try
            {
                //Check whether popup selected
                if (!settingsData.IsPopUpSelected || _isInSleepMode)
                {
                    return;
                }

                string popupMessage = newsHeadline.Synopsis;
                string popupHeading = string.Empty;

                //Setting up Popup properties
                if (!SetupPopupHandlers())
                {
                    Logger.Value.Debug(MethodBase.GetCurrentMethod(), "PopupService:{0} - SetupPopupHandlers failed.");
                    return;
                }

                //Setting up popup display message text
                if (popupMessage.Length > MaxPopupText)
                {
                    popupMessage = string.Format("{0}...", popupMessage.Substring(0, MaxPopupText));
                }

                // Reapplies the full style set to the shared control before every popup.
                InitPopupStyles(newsTool, true);

                // A count of 0 stays 0; any other count is raised by one to include the popup
                // about to be shown. With 4 trackers this gives 5, which is over the limit of 4,
                // so the special popup is used. With 3 trackers it gives 4, and a normal popup is
                // shown.
                if (_popupAlertTracker.Count > 0)
                    _numActivePopups = _popupAlertTracker.Count +1;
                else
                    _numActivePopups = _popupAlertTracker.Count;

                if (_numActivePopups > _maxNumOfPopups)
                {
                    //Handling when user has no option for popup selction
                    //We will simply fetch SpecialPopupKey kind of popup notification 
                    //which will basically eat up all news popups.
                    var specialWindowInfo = new UltraDesktopAlertShowWindowInfo
                    {
                        Text = "Open the Message Center",
                        ScreenPosition = ScreenPosition.BottomRight,
                        Key = SpecialPopupKey
                    };

                    //If already there any special news popup, dismiss that and show updated one.
                    if (_popupAlertTracker.ContainsKey(SpecialPopupKey))
                    {
                        // ContainsKey above guarantees TryGetValue finds the tracker. The old
                        // overflow window is closed so only one overflow popup is on screen at a
                        // time.
                        AlertTrackerBase popup;
                        _popupAlertTracker.TryGetValue(SpecialPopupKey, out popup);
                        popup.PopupHandle.Close();

                        //Update Popup properties
                        SetHeader(ref popupHeading, SpecialPopupKey);
                        specialWindowInfo.Caption = popupHeading;

                        var specialPopupHandle = this._desktopAlert.Show(specialWindowInfo);
                        var specialPopupTracker = new PopupAlertTracker
                        {
                            OpenToolName = AlertsCenterTool,
                            PopupHandle = specialPopupHandle
                        };

                        //Update tracker with new popup
                        _popupAlertTracker.Add(SpecialPopupKey, specialPopupTracker);

                    }
                    else //Handling first special news popup
                    {
                        // The count starts at 1 on the first overflow, so that popup reads "Alerts
                        // - 1 More Alerts Have Come In". The increment after this branch then
                        // leaves 2 for the next overflow caption.
                        _extraPopupCount = 1;

                        SetHeader(ref popupHeading, SpecialPopupKey);
                        specialWindowInfo.Caption = popupHeading;

                        var specialPopupHandle = this._desktopAlert.Show(specialWindowInfo);
                        var specialPopupTracker = new PopupAlertTracker
                        {
                            OpenToolName = AlertsCenterTool,
                            PopupHandle = specialPopupHandle
                        };

                        _popupAlertTracker.Add(SpecialPopupKey, specialPopupTracker);
                    }
                    
                    // Runs for every overflowing headline, with no per-story deduplication like
                    // the one trades get in Show.
                    _extraPopupCount++;
                }
                else
                {
                    // Leaving overflow resets the count, so a later overflow starts again from
                    // this value.
                    _extraPopupCount = 1;
                    
                    // Search key and story id together identify a news popup, for example
                    // "abc|123". The click handler uses the same key to find the StoryId for
                    // OpenNewsStoryCommand.
                    var key = string.Format("{0}|{1}", newsHeadline.SearchKey, newsHeadline.StoryId);

                    SetHeader(ref popupHeading, NewsAlert);
                    // Gives "News - " followed by the headline text; the length cap applies to
                    // this combined string.
                    popupHeading = string.Format("{0} - {1}", popupHeading, newsHeadline.Text);
                    if (popupHeading.Length > MaxPopupHeadlineText)
                    {
                        popupHeading = string.Format("{0}...", popupHeading.Substring(0, MaxPopupHeadlineText));
                    }

                    //Updating already existing tracker if needed and showing news popup
                    var windowInfo = new UltraDesktopAlertShowWindowInfo
                    {
                        Caption = System.Net.WebUtility.HtmlEncode(GetEncodedString(popupHeading)),
                        Text = System.Net.WebUtility.HtmlEncode(GetEncodedString(popupMessage)),
                        ScreenPosition = ScreenPosition.BottomRight,
                        Key = key
                    };

                    // Show returns the window handle. The tracker keeps it so a click or a later
                    // replacement can close the window.
                    var popupHandle = _desktopAlert.Show(windowInfo);
                    var popupTracker = new PopupAlertTracker
                    {
                        OpenToolName = newsTool,
                        PopupHandle = popupHandle,
                        StoryId = newsHeadline.StoryId
                    };

                    _popupAlertTracker.Add(key, popupTracker);
                }

            }
            catch (Exception ex)
            {
                // Logged with the calling method so failures from any step above are traced to
                // this method.
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        ///     Unsubscribes alert preferences.
        /// </summary>
        public void Unsubscribe()
        {
        }

        /// <summary>
        ///     Finalize the handler
        /// </summary>
        public void FinalizeService()
        {
            // The handlers stop at their finalized check. The trackers and the order list are
            // emptied so tracking restarts from nothing. _numActivePopups is recomputed from the
            // tracker count at the next Show.
            this._isFinalized = true;
            this._tradeOrderTrackerList.Clear();
            _popupAlertTracker.Clear();
        }

        /// <summary>
        ///     Initialize the handler
        /// </summary>
        /// <returns>Whether it initialized successful or not</returns>
        public bool Initialize(ConfigurationDictionary properties)
        {
            // The properties argument is not read, and the method reports success every time.
            this._isFinalized = false;

            return true;
        }

        /// <summary>
        ///     Show Popup notification
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="toolType"></param>
        private void Show(Alert alert, AlertNotificationPreferenceData settingsData, string toolType)
        {
            //Check whether popup selected
            if (!settingsData.IsPopUpSelected || this._isInSleepMode)
            {
                // A disabled popup setting or sleep mode ends the call before any control or
                // tracker work.
                return;
            }

            string popupMessage = string.Empty;
            string popupHeading = string.Empty;
            // The trade tab is the default when the display category matches no case of the switch
            // below.
            int selectedTabId = TradeTabId;

            string orderNumber = string.Empty;

            // The order number is read only for trade alerts. It becomes the popup key and the
            // deduplication entry for the overflow count.
            if (alert.AlertType == AlertTypes.Trade)
            {
                orderNumber = alert.OrderAlertData.OrderNumber;
            }

            try
            {
                //Setting up Popup properties
                if (!SetupPopupHandlers())
                {
                    // The message carries a "{0}" placeholder; the logger is handed the current
                    // method alongside it.
                    Logger.Value.Debug(MethodBase.GetCurrentMethod(), "PopupService:{0} - SetupPopupHandlers failed. ");
                    return;
                }

                //Setting up popup display message text
                popupMessage = alert.DisplayData;
                // Same truncation rule as for news: over 107 characters keeps the first 107 and
                // appends "...".
                if (popupMessage.Length > MaxPopupText)
                {
                    popupMessage = string.Format("{0}...", popupMessage.Substring(0, MaxPopupText));
                }

                InitPopupStyles(toolType);

                // Maps the alert's display category to the Alerts Center tab that opens when the
                // popup is clicked.
                switch (alert.DisplayCategory)
                {
                    case AlertDisplayCategories.Price:
                    {
                        selectedTabId = PriceTabId;
                        break;
                    }
                    case AlertDisplayCategories.Account:
                    {
                        selectedTabId = AccountTabId;
                        break;
                    }
                    case AlertDisplayCategories.Education:
                    // Unknown arrives here only through unknown alerts, because the other
                    // subscriptions drop it.
                    case AlertDisplayCategories.Unknown:
                    {
                        selectedTabId = EducationTabId;
                        break;
                    }
                    case AlertDisplayCategories.Trade:
                    {
                        selectedTabId = TradeTabId;
                        break;
                    }
                    case AlertDisplayCategories.System:
                    {
                        selectedTabId = SystemTabId;
                        break;
                    }
                }

                //Setting number of active popups
                if (_popupAlertTracker.Count > 0)
                    _numActivePopups = _popupAlertTracker.Count + 1;
                else
                    _numActivePopups = _popupAlertTracker.Count;                

                // Overflow mode begins once four trackers exist. It also covers trackers belonging
                // to news popups, since both paths share the dictionary.
                if (_numActivePopups > _maxNumOfPopups)
                {
                    //Handling when user has no option for popup selction
                    //We will simply fetch SpecialPopupKey kind of popup notification 
                    //which will basically eat up all other popups.
                    var specialWindowInfo = new UltraDesktopAlertShowWindowInfo
                    {
                        Text = "Open the Message Center",
                        ScreenPosition = ScreenPosition.BottomRight,
                        Key = SpecialPopupKey
                    };

                    //Update Extra Popup Count
                    if (alert.AlertType == AlertTypes.Trade && !this._tradeOrderTrackerList.Contains(orderNumber))
                    {
                        this._tradeOrderTrackerList.Add(orderNumber);
                        this._extraPopupCount++;
                    }
                    else if (alert.AlertType != AlertTypes.Trade)
                    {
                        this._extraPopupCount++;
                    }

                    //If already there any special popup, dismiss that and show updated one.
                    if (_popupAlertTracker.ContainsKey(SpecialPopupKey))
                    {
                        // The key was found just above, so popup is not null here. The existing
                        // overflow window is closed before the refreshed one is shown.
                        AlertTrackerBase popup;
                        _popupAlertTracker.TryGetValue(SpecialPopupKey, out popup);
                        popup.PopupHandle.Close();

                        //Update Popup properties
                        SetHeader(ref popupHeading, SpecialPopupKey);
                        // The overflow caption shows the count after this alert's increment, for
                        // example "Alerts - 5 More Alerts Have Come In".
                        specialWindowInfo.Caption = System.Net.WebUtility.HtmlEncode(popupHeading);

                        var specialPopupHandle = this._desktopAlert.Show(specialWindowInfo);
                        // Carries this alert's details, but a click opens the Alerts Center on the
                        // trade tab whatever the alert's category.
                        var specialPopupTracker = new PopupAlertTracker
                        {
                            MessageID = alert.MessageId,
                            MessageType = alert.AlertType.ToString(),
                            DateAndTime = alert.PublisherTimeStamp.ToShortDateString(),
                            AccountNumber = alert.AccountNumber,
                            OpenToolName = AlertsCenterTool,
                            PopupHandle = specialPopupHandle,
                            ExecutionSequenceNumber = alert.OrderAlertData.ExecutionSequenceNumber,
                            SelectedTabId = TradeTabId
                        };

                        //Update tracker with new popup
                        _popupAlertTracker.Add(SpecialPopupKey, specialPopupTracker);

                    }
                    else //Handling first special popup
                    {
                        //Update Popup properties
                        SetHeader(ref popupHeading, SpecialPopupKey);
                        specialWindowInfo.Caption = System.Net.WebUtility.HtmlEncode(popupHeading);

                        var specialPopupHandle = this._desktopAlert.Show(specialWindowInfo);
                        var specialPopupTracker = new PopupAlertTracker
                        {
                            MessageID = alert.MessageId,
                            MessageType = alert.AlertType.ToString(),
                            DateAndTime = alert.PublisherTimeStamp.ToShortDateString(),
                            AccountNumber = alert.AccountNumber,
                            OpenToolName = AlertsCenterTool,
                            PopupHandle = specialPopupHandle,
                            ExecutionSequenceNumber = alert.OrderAlertData.ExecutionSequenceNumber,
                            SelectedTabId = TradeTabId
                        };

                        _popupAlertTracker.Add(SpecialPopupKey, specialPopupTracker);
                    }
                }
                else
                {
                     // Back under the limit, the overflow count restarts at zero.
                     _extraPopupCount = 0;

                    //Generate Popup Key
                    string key = string.Empty;
                    // Trade popups are keyed by order number, so updates to one order share one
                    // popup. Other alerts are keyed by message id, publish date and account
                    // number, as in "42|1/2/2024|ACC1"-style strings.
                    if (alert.AlertType == AlertTypes.Trade)
                    {
                        key = orderNumber;
                    }
                    else
                    {
                        key = string.Format("{0}|{1}|{2}", alert.MessageId, alert.PublisherTimeStamp.ToShortDateString(), alert.AccountNumber);
                    }

                    //Update caption
                    SetHeader(ref popupHeading, alert.DisplayCategory.ToString(), alert.MessageType);

                    //Updating already existing tracker if needed and showing popup
                    UltraDesktopAlertShowWindowInfo windowInfo = new UltraDesktopAlertShowWindowInfo
                    {
                        Caption = System.Net.WebUtility.HtmlEncode(popupHeading),
                        Text = System.Net.WebUtility.HtmlEncode(popupMessage),
                        ScreenPosition = ScreenPosition.BottomRight,
                        Key = key
                    };

                    // Only a trade whose execution sequence number is higher than the tracked one
                    // replaces the popup. If the tracker holds 3, an alert with 5 replaces it,
                    // while 3 or 2 shows nothing. A non-trade alert with an existing key also
                    // shows nothing, because neither branch matches.
                    if (alert.AlertType == AlertTypes.Trade && 
                        _popupAlertTracker.ContainsKey(key) && 
                        ((PopupAlertTracker)_popupAlertTracker[key]).ExecutionSequenceNumber != alert.OrderAlertData.ExecutionSequenceNumber &&
                        ((PopupAlertTracker)_popupAlertTracker[key]).ExecutionSequenceNumber < alert.OrderAlertData.ExecutionSequenceNumber)
                    {
                        //Update existing popup with new message
                        AlertTrackerBase popup;
                        // The key was checked above, so the tracker exists. Its window is closed
                        // before the updated one is shown under the same key.
                        _popupAlertTracker.TryGetValue(key, out popup);
                        popup.PopupHandle.Close();

                        //Update Popup properties
                        SetHeader(ref popupHeading, alert.DisplayCategory.ToString());
                        windowInfo.Caption = System.Net.WebUtility.HtmlEncode(popupHeading);
                                              
                        var popupHandle = this._desktopAlert.Show(windowInfo);
                        // Stores the new sequence number so the next update for this order is
                        // compared against it.
                        var popupTracker = new PopupAlertTracker
                        {
                            MessageID = alert.MessageId,
                            MessageType = alert.AlertType.ToString(),
                            DateAndTime = alert.PublisherTimeStamp.ToShortDateString(),
                            AccountNumber = alert.AccountNumber,
                            OpenToolName = toolType,
                            PopupHandle = popupHandle,
                            ExecutionSequenceNumber = alert.OrderAlertData.ExecutionSequenceNumber,
                            SelectedTabId = selectedTabId
                        };

                        //Update tracker with new popup                       
                        _popupAlertTracker.Add(key, popupTracker);
                    }
                    else if (!_popupAlertTracker.ContainsKey(key))
                    {
                        // First popup for this key: show it and start tracking it for clicks and
                        // closing.
                        var popupHandle = this._desktopAlert.Show(windowInfo);
                        var popupTracker = new PopupAlertTracker
                        {
                            MessageID = alert.MessageId,
                            MessageType = alert.AlertType.ToString(),
                            DateAndTime = alert.PublisherTimeStamp.ToShortDateString(),
                            AccountNumber = alert.AccountNumber,
                            OpenToolName = toolType,
                            PopupHandle = popupHandle,
                            SelectedTabId = selectedTabId
                        };

                        _popupAlertTracker.Add(key, popupTracker);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in building or showing the popup is logged here, and the alert
                // produces no popup.
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Plays audio alerts
        /// </summary>
        /// <param name="settingsData"></param>
        private void Play(AlertNotificationPreferenceData settingsData)
        {
            try
            {
                //Check whether sound selected or not
                if (_soundPlayer == null || !this._canPlaySound || this._numActivePopups > this._maxNumOfPopups ||
                    !settingsData.IsSoundSelected)
                {
                    return;
                }

                // Maps the tone name to an embedded resource. A name matching no case leaves the
                // player's previous stream in place.
                switch (settingsData.SelectedTone)
                {
                    case "Ding":
                        _soundPlayer.Stream = Properties.Resources.Ding;
                        break;
                    case "Buzzer":
                        _soundPlayer.Stream = Properties.Resources.Buzzer;
                        break;
                    case "Chime":
                        _soundPlayer.Stream = Properties.Resources.Chimes;
                        break;
                    case "Gong":
                        _soundPlayer.Stream = Properties.Resources.Gong;
                        break;
                    case "Whistle":
                        _soundPlayer.Stream = Properties.Resources.Whistle;
                        break;
                }

                //Play alert in async/queued
                ThreadPool.QueueUserWorkItem(state => _soundPlayer.PlaySync());

                //Lock sound playback for certain period of time. 
                this._canPlaySound = false;
                this._soundDelayTimer.Change(this._soundDelay, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                // Errors from loading or queuing the sound are logged and do not reach the alert
                // handler.
                Logger.Value.Error("Error playing sound", ex);
            }
        }

        /// <summary>
        /// Builds the popup caption into heading from the category name and, for account alerts,
        /// the message type. A category or message type matching no case yields "Alert - ". For
        /// example, "Price" gives "Alert - Price Trigger". An account alert with "LS" gives "Alert
        /// - Account Activity".
        /// </summary>
        private void SetHeader(ref string heading, string displayCategory, string messageType = "")
        {
            // Cleared first so the caller's earlier value never survives into the result.
            heading = string.Empty;

            string popupHeading = "Alert - ";

            switch (displayCategory)
            {
                case TradeAlert:
                {
                    popupHeading = string.Format("{0}{1}", popupHeading, TradeTitle);
                    break;
                }
                case PriceAlert:
                {
                    popupHeading = string.Format("{0}{1}", popupHeading, PriceTitle);
                    break;
                }
                case SystemAlert:
                {
                    popupHeading = string.Format("{0}{1}", popupHeading, SystemTitle);
                    break;
                }
                case EducationAlert:
                {
                    popupHeading = string.Format("{0}{1}", popupHeading, EducationTitle);
                    break;
                }
                case UnknownAlert:
                {
                    // Unknown and news captions omit the "Alert - " prefix.
                    popupHeading = string.Format("{0}", UnknownAlertTitle);
                    break;
                }
                case NewsAlert:
                {
                    popupHeading = string.Format("{0}", NewsAlertTitle);
                    break;
                }
                case SpecialPopupKey:
                {
                    // Reads the shared overflow count at call time, so callers update the count
                    // before or after this call depending on the caption they want.
                    popupHeading = string.Format("Alerts - {0} More Alerts Have Come In", this._extraPopupCount);
                    break;
                }
                case AccountAlert:
                {
                    // Groups of account message types share a subtitle. A type in no group keeps
                    // the bare "Alert - " prefix.
                    switch (messageType)
                    {
                        case "MFCOP":
                        case "MFCMC":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountMarginTitle);
                            break;
                        }
                        case "ME":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountMETitle);
                            break;
                        }
                        case "CAMAT":
                        case "CAFCL":
                        case "CAPCL":
                        case "CARSC":
                        case "CAINL":
                        case "CAREM":
                        case "CASHL":
                        case "REONT":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountCorporateActionTitle);
                            break;
                        }
                        case "MFCNI":
                        case "IPOPAT":
                        case "IPOPAE":
                        case "IPOPAN":
                        case "IPODUT":
                        case "IPODUE":
                        case "IPODUN":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountNewIssuesTitle);
                            break;
                        }
                        case "REOAD":
                        case "REOFC":
                        case "REOPC":
                        case "REOPY":
                        case "REOMT":
                        case "REOMP":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountFixedIncomeTitle);
                            break;
                        }
                        case "LS":
                        case "LP":
                        case "LA":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountActivityTitle);
                            break;
                        }
                        case "AADPR":
                        case "AACKP":
                        case "MFCASCA":
                        case "MFCHKRD":
                        case "MFCASES":
                        case "MFCASRR":
                        case "MFCASRD":
                        case "MFCOPFL":
                        case "MFCOPCL":
                        case "MFCOPOV":
                        {
                            popupHeading = string.Format("{0}{1}", popupHeading, AccountCashManagementTitle);
                            break;
                        }
                    }

                    break;
                }
            }

            heading = popupHeading;
        }

        /// <summary>
        ///     Initialize popup styles. Popup Width, Height, Background, Foreground, Font etc.
        /// </summary>
        /// <param name="toolType"></param>
        /// <param name="isNews"></param>
        private void InitPopupStyles(string toolType, bool isNews = false)
        {
            // Errors while styling are logged and the popup is still shown with the control's
            // current styles.
            try
            {
                // Null only if SetupPopupHandlers did not create the control. Both callers run
                // that first and return when it fails.
                if (this._desktopAlert != null)
                {
                    //Style
                    this._desktopAlert.Style = DesktopAlertStyle.Office2007;
                    this._desktopAlert.AnimationStyleAutoClose = AnimationStyle.Fade;
                    this._desktopAlert.AutoClose = DefaultableBoolean.True;
                    this._desktopAlert.AutoCloseDelay = this._lngdelay;
                    // Alpha 187 out of 255 makes the popup partly transparent.
                    this._desktopAlert.Appearance.AlphaLevel = (short)this._popupTransparency;
                    this._desktopAlert.Appearance.ImageBackgroundAlpha = Alpha.Opaque;

                    //Font
                    this._desktopAlert.CaptionAppearance.FontData.Name = "Verdana";
                    this._desktopAlert.CaptionAppearance.FontData.SizeInPoints = 8;
                    this._desktopAlert.TextAppearance.FontData.Name = "Verdana";
                    this._desktopAlert.TextAppearance.FontData.SizeInPoints = 8;

                    //Popup Size
                    this._desktopAlert.FixedSize = new Size(Width, Height);

                    //Font color
                    this._desktopAlert.Appearance.ForeColor = Color.FromArgb(0, 0, 0);
                    this._desktopAlert.Appearance.TextHAlign = HAlign.Left;
                    this._desktopAlert.Appearance.TextVAlign = VAlign.Bottom;

                    //Popup Behavior
                    this._desktopAlert.MultipleWindowDisplayStyle = MultipleWindowDisplayStyle.Tiled;
                    this._desktopAlert.CloseButtonVisible = DefaultableBoolean.True;
                    // Makes the caption a link, so clicking it raises the link-click event with
                    // the Caption link type.
                    this._desktopAlert.TreatCaptionAsLink = DefaultableBoolean.True;

                    //Background color
                    this._desktopAlert.Appearance.BackColor = Color.FromArgb(237, 247, 238);

                    //No Image
                    this._desktopAlert.ImageSize = Size.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        ///     Popup link click event - opens the tool belonging to the clicked popup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesktopAlert_DesktopAlertLinkClicked(object sender, DesktopAlertLinkClickedEventArgs e)
        {
            //When link is clicked opening respective tool.
            try
            {
                // Clicks on the caption or the body open the tool. Other link types are ignored.
                if (e.LinkType == DesktopAlertLinkType.Caption || e.LinkType == DesktopAlertLinkType.Text)
                {
                    AlertTrackerBase popupTracker;
                    // Finds the tracker by the window key used when the popup was shown. A missing
                    // key, such as after FinalizeService, leaves it null and nothing opens.
                    _popupAlertTracker.TryGetValue(e.WindowInfo.Key, out popupTracker);
                    
                    if (popupTracker != null)
                    {
                        OpenToolFromPopup(popupTracker);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        ///     Open tool when clicked on respective popups.
        /// </summary>
        /// <param name="alertTracker"></param>
        private void OpenToolFromPopup(AlertTrackerBase alertTracker)
        {
            try
            {
                // Defaults used only by the account browser case, which opens the balances view.
                Context context = new Context();
                string viewName = "Balances";
                string contractName = "BalancesView";

                // Only PopupAlertTracker instances are acted on. Any other tracker type is left
                // open and unchanged.
                if (alertTracker is PopupAlertTracker)
                {
                    var popupTracker = alertTracker as PopupAlertTracker;

                    context.AccountNumber = popupTracker.AccountNumber;

                    Context msgContext = new Context();

                    switch (alertTracker.OpenToolName)
                    {
                        case AlertsCenterTool:
                        {
                            // Sets the tab before opening, so the Alerts Center shows the tab
                            // chosen from the alert's display category.
                            this.ContextViewModel.Value.BaseContext.TabIndex = popupTracker.SelectedTabId;
                            this.ContextViewModel.Value.OpenTool.Execute(alertTracker.OpenToolName);
                            break;
                        }
                        case OrdersTool:
                        {
                            this.ContextViewModel.Value.OpenTool.Execute(alertTracker.OpenToolName);
                            break;
                        }
                        case NewsTool:
                        {
                            // News popups open the story by id instead of a tool.
                            this.OpenNewsStoryCommand.Execute(popupTracker.StoryId);
                            break;
                        }
                        case AccountBrowserTool:
                        {
                            // BaseContext tells the account browser which view to show.
                            this.ContextViewModel.Value.BaseContext["ViewName"] = viewName;
                            this.ContextViewModel.Value.BaseContext["ContractName"] = contractName;
                            this.ContextViewModel.Value.OpenTool.Execute(alertTracker.OpenToolName);
                            break;
                        }
                        case IPOAlertEndpoint:
                        case FixedIncomeAlertEndpoint:
                        case CorporateActionAlertEndpoint:
                        {
                            // The endpoint name chosen by GetToolType is passed to the browser
                            // command.
                            msgContext["endpoint"] = alertTracker.OpenToolName;
                            this.LaunchBrowser.Execute(msgContext);
                            break;
                        }
                    }

                    // Closing the window raises the close event, which removes the tracker.
                    alertTracker.PopupHandle.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        ///     Routing account alert to proper target tool -> IPO/New Issue / Fixed Income / Corporate Actions / Material Events
        /// </summary>
        private string GetToolType(string messageType)
        {
            string toolType = string.Empty;

            // Maps account message types to a browser endpoint. Any type not listed, including the
            // margin, activity and cash management codes, opens the account browser.
            switch (messageType)
            {
                case "MFCNI":
                case "IPOPAT":
                case "IPOPAE":
                case "IPOPAN":
                case "IPODUT":
                case "IPODUE":
                case "IPODUN":
                    {
                        toolType = IPOAlertEndpoint;
                        break;
                    }
                case "REOAD":
                case "REOFC":
                case "REOPC":
                case "REOPY":
                case "REOMT":
                case "REOMP":
                    {
                        toolType = FixedIncomeAlertEndpoint;
                        break;
                    }
                case "CAMAT":
                case "CAFCL":
                case "CAPCL":
                case "CARSC":
                case "CAINL":
                case "CAREM":
                case "CASHL":
                case "REONT":
                // "ME" routes to the corporate action endpoint, though SetHeader gives it its own
                // Material Events title.
                case "ME":
                    {
                        toolType = CorporateActionAlertEndpoint;
                        break;
                    }
                default:
                    {
                        toolType = AccountBrowserTool;
                        break;
                    }
            }

            return toolType;
        }
        
        /// <summary>
        ///     Popup close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesktopAlert_DesktopAlertClosed(object sender, DesktopAlertClosedEventArgs e)
        {
            try
            {
                // Removes the tracker and lowers the active count only for a known key. Popups
                // already dropped from the dictionary leave the count unchanged.
                if (_popupAlertTracker.ContainsKey(e.WindowInfo.Key))
                {
                    _popupAlertTracker.Remove(e.WindowInfo.Key);
                    this._numActivePopups--;
                }

                // Once no popups are counted as active, order numbers are forgotten. A later
                // overflow then counts each order anew.
                if (this._numActivePopups <= 0)
                {
                    this._tradeOrderTrackerList.Clear();
                }

                // Disposes the window info after closing, unless the control has already done so.
                if (!e.WindowInfo.Disposed)
                {
                    e.WindowInfo.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        ///     Setup all popup handlers
        /// </summary>
        private bool SetupPopupHandlers()
        {
            // The result is false only if creating the control or wiring its events throws. The
            // callers then abandon that popup.
            bool popupHandlersSet = true;

            try
            {
                //We have only one popup, for subsequent popups we are not again setting the handler.
                if (this._desktopAlert == null)
                {
                    // Created once and reused for every popup. Later calls skip creation, so the
                    // handlers are attached a single time.
                    this._desktopAlert = new UltraDesktopAlert();

                    if (this._desktopAlert != null)
                    {
                        this._desktopAlert.DesktopAlertLinkClicked += DesktopAlert_DesktopAlertLinkClicked;
                        this._desktopAlert.DesktopAlertClosed += DesktopAlert_DesktopAlertClosed;
                    }
                }
            }
            catch (Exception ex)
            {
                popupHandlersSet = false;
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }

            return popupHandlersSet;
        }

        public string GetEncodedString(string input)
        {
            // Converts the text to Windows-1252 bytes and decodes those bytes as UTF-8. ASCII
            // characters are the same single bytes in both encodings and pass through unchanged.
            // Bytes above 127 are read under UTF-8 rules instead.
            Encoding defaultEncoding = Encoding.UTF8;
            Encoding customEncoding = Encoding.GetEncoding(1252);
            return defaultEncoding.GetString(customEncoding.GetBytes(input));
        }

        #region IDisposible

        /// <summary>
        /// Runs the full release path and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases everything only when called with true. In either case the instance is marked
        /// disposed, so later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Release managed resources.
                    if (this._desktopAlert != null)
                    {
                        // Handlers are detached before the control is disposed, so no click or
                        // close callback reaches this instance afterwards.
                        this._desktopAlert.DesktopAlertLinkClicked -= DesktopAlert_DesktopAlertLinkClicked;
                        this._desktopAlert.DesktopAlertClosed -= DesktopAlert_DesktopAlertClosed;
                        this._desktopAlert.Dispose();
                    }

                    if (_popupAlertTracker != null)
                    {
                        _popupAlertTracker.Clear();
                        // The dictionary is static, so setting it to null here affects every
                        // instance that shares it.
                        _popupAlertTracker = null;
                    }

                    if (this.OpenNewsStoryCommand != null)
                    {
                        this.OpenNewsStoryCommand.Dispose();
                        this.OpenNewsStoryCommand = null;
                    }

                    //Unsubscribing to power mode changed event
                    SystemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;
                }
            }
            _disposed = true;
        }

        #endregion

        #endregion
        #endregion
    }
}
