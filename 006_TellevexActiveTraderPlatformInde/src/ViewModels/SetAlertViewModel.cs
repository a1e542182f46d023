/*
 * Drives a form for setting price alerts on one symbol: the user picks an alert type, fills in
 * dollar, percentage or moving-average options, and submits. SetAlert checks the symbol and the
 * chosen type, then sends one asynchronous request per filled-in value through SetPriceAlert.
 * OnSetAlertComplete counts each reply, and when the last outstanding reply arrives,
 * DisplayResults either fills the confirmation fields or shows a message box. Every input setter
 * also writes its value into ToolLayoutProperties.ToolContext, so UsePersistedData can restore the
 * form when ActivatePane runs. ActivatePane also fetches the alert destinations, whose selection
 * flags SetupPriceAlertDestinations refreshes from the user's alert preferences before each
 * request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// NonShared tells MEF to build a fresh instance for every import, so each alert tool gets its
    /// own form state, counters and response dictionary.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ISetAlertViewModel))]
    public class SetAlertViewModel : BaseQuoteViewModel, ISetAlertViewModel
    {
        #region Private Data Members

        /// <summary>
        /// Matched against the Address of configured preference destinations, not their Name, when
        /// deciding whether the platform destinations are selected.
        /// </summary>
        private const string ActiveTraderPlatformDestination = "Active Trader Pro/ActiveTraderPro.com";
        /// <summary>
        /// This and the next two names are matched against AlertDestination.Name; any of them
        /// counts as a platform destination.
        /// </summary>
        private const string ActiveTraderDestination = "Active Trader Pro and Active Trader Pro.com";
        private const string ActiveTraderProDestination = "Active Trader Pro";
        private const string ActiveTraderWebDestination = "ActiveTraderPro.com";

        private IAlertService _alertService;
        private UserConfigurationModel _userConfigModel;
        private SetAlertHelper _setAlertHelper;
        /// <summary>
        /// Null means no alert type is chosen; SetAlert refuses to submit in that state.
        /// </summary>
        private SetAlertHelper.AlertConstant _selectedAlertType;
        /// <summary>
        /// Visible once every request of a submission has succeeded; its setter also drives
        /// IsSymbolComboBoxVisible.
        /// </summary>
        private Visibility _alertConfirm;
        private Visibility _isSymbolComboBoxVisible;

        private AlertSubscriptionConfirmation _alertSubscriptionConfirmation;

        private ICommand _setAlertOptionsUpdateCommand;
        private ICommand _setAlertCommand;
        private ICommand _clearAllCommand;
        private ICommand _navigateToManageAlerts;
        private ICommand _openHelpCommand;

        private IAlertPreferences _alertPreferences;
        private string _symbolConfirm;

        private string _risesAbove;
        private string _fallsBelow;
        private bool _crossesTwentyDays;
        private bool _crossesFiftyDays;
        private bool _crossesTwoHundredDays;
        private string _percentIncrease;
        private string _percentDecrease;
        /// <summary>
        /// Holds the description of the type last submitted; the numbered fields below hold up to
        /// three confirmed alert descriptions and values.
        /// </summary>
        private string _alertType;
        private string _alertType1;
        private string _alertType2;
        private string _alertType3;
        private string _alertValue1;
        private string _alertValue2;
        private string _alertValue3;

        /// <summary>
        /// Shown beside a single field whose text fails ValidateDollarFormat.
        /// </summary>
        private static string DollarFormatError = "Invalid dollar amount";
        private static string PercentageFormatError = "Invalid percentage";
        private static string AlertTypeRequiredMessage = "Please select an alert type.";

        /// <summary>
        /// Used on both price fields at once, when both are blank at submit time.
        /// </summary>
        private string PriceMovementBlankEntry = "Please enter valid dollar amounts.";
        private string PercentageChangeSinceCloseBlankEntry = "Please enter valid percentage values.";
        private int _setAlertsAwaitingResults; // number of set alert calls waiting for results
        /// <summary>
        /// Together with the field above, reset at the start of each SetAlert and counted up in
        /// OnSetAlertComplete until no request is awaiting a result.
        /// </summary>
        private int _failedSetAlerts;
        private int _successfulSetAlerts;

        /// <summary>
        /// Maps the description of each confirmed alert type to its confirmed value; cleared per
        /// submission and read by DisplayResults. Dictionary.Add throws if two confirmations
        /// produce the same description.
        /// </summary>
        private Dictionary<string, string> _alertResponses;
        /// <summary>
        /// Starts empty and is replaced by the list from OnGetAlertDestinationComplete;
        /// SetupPriceAlertDestinations changes only the IsSelected flag on its items.
        /// </summary>
        private List<AlertDestination> _alertDestinations;

        #endregion

        #region Imports/Constructor

        /// <summary>
        /// MEF supplies every argument. The three commands built here live until Deactivate clears
        /// them.
        /// </summary>
        [ImportingConstructor]
        public SetAlertViewModel(UserConfigurationModel userConfigModel, IAlertService alertService, IAlertPreferences alertPreferences, ILog logger, IOpenBrowserCommand launchBrowser)
        {
            _setAlertOptionsUpdateCommand = new RelayCommand<string>(ExecuteApplyCommand);
            _setAlertCommand = new RelayCommand<UserControl>(SetAlert);
            _clearAllCommand = new RelayCommand<object>(ClearAll);

            _alertService = alertService;
            _userConfigModel = userConfigModel;
            _alertPreferences = alertPreferences;

            Logger = logger;
            LaunchBrowser = launchBrowser;

            _alertResponses = new Dictionary<string, string>();

            _setAlertHelper = new SetAlertHelper();
            _alertResponses = new Dictionary<string, string>();
            _alertDestinations = new List<AlertDestination>();
            // Assigns the field directly rather than the property, because the AlertConfirm setter
            // would also copy the old value into IsSymbolComboBoxVisible.
            _alertConfirm = Visibility.Collapsed;
            IsSymbolComboBoxVisible = Visibility.Visible;

            // Name of the tool as set on the base view model.
            ToolsInUseName = "Set Price Alert";
        }

        #endregion

        #region Public Properties

        #region Commands

        /// <summary>
        /// Opens the settings dialog at the view named by the command parameter; see
        /// ExecuteApplyCommand.
        /// </summary>
        public ICommand SetAlertOptionsUpdateCommand
        {
            get { return _setAlertOptionsUpdateCommand; }
        }

        public ICommand SetAlertCommand
        {
            get { return _setAlertCommand; }
        }

        public ICommand ClearAllCommand
        {
            get { return _clearAllCommand; }
        }

        /// <summary>
        /// Built on first access and cached. The command parameter becomes the "endpoint" entry of
        /// a Context handed to the browser launcher.
        /// </summary>
        public ICommand NavigateToManageAlerts
        {
            get
            {
                return _navigateToManageAlerts ?? (_navigateToManageAlerts = new RelayCommand<string>(
                        (endPoint) =>
                        {
                            Context launch = new Context();
                            launch["endpoint"] = endPoint;
                            LaunchBrowser.Execute(launch);
                        })
                    );
            }
        }

        /// <summary>
        /// Also lazily cached. The command parameter is ignored; the help key passed to the shared
        /// launch command is fixed.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<string>(
                        (o) =>
                        {
                            ContextViewModel.LaunchBrowserCommand.Execute("HelpAlert");
                        })
                    );
            }
        }

        #endregion

        #region Misc. properties

        public ILog Logger { get; set; }

        public IOpenBrowserCommand LaunchBrowser { get; set; }
        /// <summary>
        /// Supplies the alert type list and the descriptions used as keys in _alertResponses.
        /// </summary>
        public SetAlertHelper SetAlertHelperObject
        {
            get { return _setAlertHelper; }
            set
            {
                if (_setAlertHelper != value)
                {
                    _setAlertHelper = value;
                    RaisePropertyChanged("SetAlertHelperObject");
                }
            }
        }

        /// <summary>
        /// Switching from one chosen type to another wipes every input and its persisted value
        /// through ClearAlertDetails; the first choice from null keeps them. The type's description
        /// is stored under "ContextAction", the key UsePersistedData reads back.
        /// </summary>
        public SetAlertHelper.AlertConstant SelectedAlertType
        {
            get { return _selectedAlertType; }
            set
            {
                if (_selectedAlertType != value)
                {
                    ClearError("SelectedAlertType");

                    if (_selectedAlertType != null)
                    {
                        // Completely reset the details
                        ClearAlertDetails();
                    }
                    _selectedAlertType = value;
                    // A null type stores an empty string, which matches no description when
                    // UsePersistedData runs again.
                    ToolLayoutProperties.ToolContext["ContextAction"] = _selectedAlertType != null ? _selectedAlertType.Description : string.Empty;
                    RaisePropertyChanged("SelectedAlertType");
                }
            }
        }


        /// <summary>
        /// Raises a change notification even when the value is unchanged.
        /// </summary>
        public Visibility IsSymbolComboBoxVisible
        {
            get { return _isSymbolComboBoxVisible; }
            set
            {
                if (_isSymbolComboBoxVisible != value)
                {
                    _isSymbolComboBoxVisible = value;
                }
                RaisePropertyChanged("IsSymbolComboBoxVisible");
            }
        }

        /// <summary>
        /// Before the new value is stored, the old value is copied into IsSymbolComboBoxVisible, so
        /// the two swap. For example, going from Collapsed to Visible hides the symbol combo box,
        /// and ClearAll going back to Collapsed shows it again.
        /// </summary>
        public Visibility AlertConfirm
        {
            get { return _alertConfirm; }
            set
            {
                if (_alertConfirm != value)
                {
                    IsSymbolComboBoxVisible = _alertConfirm;

                    _alertConfirm = value;
                    RaisePropertyChanged("AlertConfirm");
                }
            }
        }

        /// <summary>
        /// Trim is called on the incoming value, so it must not be null. Valid text is reformatted,
        /// for example "1234.5" becomes "1,234.50" under a culture whose currency symbol is "$".
        /// Invalid text gets an error but is still stored, so the user sees what they typed.
        /// </summary>
        public string RisesAbove
        {
            get { return _risesAbove; }
            set
            {
                value = value.Trim();
                if (_risesAbove != value)
                {
                    if (ValidateDollarFormat(value) || string.IsNullOrEmpty(value))
                    {
                        ClearError("RisesAbove");

                        value = FormatDollarString(value);

                        // One filled price field is enough, so while the other field is empty its
                        // error is cleared and it is told to refresh.
                        if (string.IsNullOrEmpty(_fallsBelow))
                        {
                            ClearError("FallsBelow");
                            RaisePropertyChanged("FallsBelow");
                        }
                    }
                    else
                    {
                        SetError("RisesAbove", DollarFormatError);
                    }
                }
                // Runs whether or not the value changed, so the persisted value and the
                // notification always follow the latest text.
                _risesAbove = value;
                ToolLayoutProperties.ToolContext["RisesAbove"] = _risesAbove;
                RaisePropertyChanged("RisesAbove");
            }
        }


        /// <summary>
        /// Mirrors RisesAbove, with the same trimming, formatting and persistence, except that its
        /// own error is cleared after formatting rather than before.
        /// </summary>
        public string FallsBelow
        {
            get { return _fallsBelow; }
            set
            {
                value = value.Trim();
                if (_fallsBelow != value)
                {
                    if (ValidateDollarFormat(value) || string.IsNullOrEmpty(value))
                    {
                        value = FormatDollarString(value);
                        
                        ClearError("FallsBelow");
                        if (string.IsNullOrEmpty(_risesAbove))
                        {
                            ClearError("RisesAbove");
                            RaisePropertyChanged("RisesAbove");
                        }
                    }
                    else
                    {
                        SetError("FallsBelow", DollarFormatError);
                    }
                }
                _fallsBelow = value;
                ToolLayoutProperties.ToolContext["FallsBelow"] = _fallsBelow;
                RaisePropertyChanged("FallsBelow");
            }
        }

        /// <summary>
        /// Any one checked box is enough for a moving-average alert, so each of the three setters
        /// clears the errors on all three. This setter raises the three notifications even when the
        /// value is unchanged; the other two raise them only on a change.
        /// </summary>
        public bool CrossesTwentyDays
        {
            get { return _crossesTwentyDays; }
            set
            {
                if (_crossesTwentyDays != value)
                {
                    _crossesTwentyDays = value;
                    // The ToolContext keys use digits ("Crosses20Days"), while the property names
                    // use words; UsePersistedData reads the digit keys.
                    ToolLayoutProperties.ToolContext["Crosses20Days"] = _crossesTwentyDays;
                    ClearError("CrossesFiftyDays");
                    ClearError("CrossesTwentyDays");
                    ClearError("CrossesTwoHundredDays");
                }
                
                RaisePropertyChanged("CrossesFiftyDays");
                RaisePropertyChanged("CrossesTwentyDays");
                RaisePropertyChanged("CrossesTwoHundredDays");
            }
        }
        
        public bool CrossesFiftyDays
        {
            get { return _crossesFiftyDays; }
            set
            {
                if (_crossesFiftyDays != value)
                {
                    _crossesFiftyDays = value;
                    ToolLayoutProperties.ToolContext["Crosses50Days"] = _crossesFiftyDays;
                    ClearError("CrossesFiftyDays");
                    ClearError("CrossesTwentyDays");
                    ClearError("CrossesTwoHundredDays");
                    RaisePropertyChanged("CrossesFiftyDays");
                    RaisePropertyChanged("CrossesTwentyDays");
                    RaisePropertyChanged("CrossesTwoHundredDays");
                }
           }
        }
        
        public bool CrossesTwoHundredDays
        {
            get { return _crossesTwoHundredDays; }
            set
            {
                if (_crossesTwoHundredDays != value)
                {
                    _crossesTwoHundredDays = value;
                    ToolLayoutProperties.ToolContext["Crosses200Days"] = _crossesTwoHundredDays;
                    ClearError("CrossesFiftyDays");
                    ClearError("CrossesTwentyDays");
                    ClearError("CrossesTwoHundredDays");
                    RaisePropertyChanged("CrossesFiftyDays");
                    RaisePropertyChanged("CrossesTwentyDays");
                    RaisePropertyChanged("CrossesTwoHundredDays");
                }
            }
        }

        /// <summary>
        /// Validated like the dollar fields but with ValidatePercentFormat, and stored without any
        /// reformatting, so "2.5" is sent as "2.5".
        /// </summary>
        public string PercentIncrease
        {
            get { return _percentIncrease; }
            set
            {
                value = value.Trim();
                if (_percentIncrease != value)
                {
                    if (ValidatePercentFormat(value) || string.IsNullOrEmpty(value))
                    {
                        ClearError("PercentIncrease");
                        if (string.IsNullOrEmpty(_percentDecrease))
                        {
                            ClearError("PercentDecrease");
                            RaisePropertyChanged("PercentDecrease");
                        }
                    }
                    else
                    {
                        SetError("PercentIncrease", PercentageFormatError);
                    }
                }
                _percentIncrease = value;
                ToolLayoutProperties.ToolContext["PercentIncrease"] = _percentIncrease;
                RaisePropertyChanged("PercentIncrease");
            }
        }

        /// <summary>
        /// Mirrors PercentIncrease: an empty PercentIncrease has its error cleared because one
        /// percentage is enough.
        /// </summary>
        public string PercentDecrease
        {
            get { return _percentDecrease; }
            set
            {
                value = value.Trim();
                if (_percentDecrease != value)
                {
                    if (ValidatePercentFormat(value) || string.IsNullOrEmpty(value))
                    {
                        ClearError("PercentDecrease");
                        if (string.IsNullOrEmpty(_percentIncrease))
                        {
                            ClearError("PercentIncrease");
                            RaisePropertyChanged("PercentIncrease");
                        }
                    }
                    else
                    {
                        SetError("PercentDecrease", PercentageFormatError);
                    }
                }
                _percentDecrease = value;
                ToolLayoutProperties.ToolContext["PercentDecrease"] = _percentDecrease;
                RaisePropertyChanged("PercentDecrease");
            }
        }

        /// <summary>
        /// Set to the uppercased display symbol when the user submits, because SetPriceAlert sends
        /// it as the request symbol. After a fully successful submission it is replaced by the
        /// symbol from the confirmation.
        /// </summary>
        public string SymbolConfirm
        {
            get { return _symbolConfirm; }
            set
            {
                if (_symbolConfirm != value)
                {
                    _symbolConfirm = value;
                    RaisePropertyChanged("SymbolConfirm");
                }
            }
        }

        public string AlertType
        {
            get { return _alertType; }
            set
            {
                if (_alertType != value)
                {
                    _alertType = value;
                    RaisePropertyChanged("AlertType");
                }
            }
        }

        public string AlertType1
        {
            get { return _alertType1; }
            set
            {
                if (_alertType1 != value)
                {
                    _alertType1 = value;
                    RaisePropertyChanged("AlertType1");
                }
            }
        }

        public string AlertType2
        {
            get { return _alertType2; }
            set
            {
                if (_alertType2 != value)
                {
                    _alertType2 = value;
                    RaisePropertyChanged("AlertType2");
                }
            }
        }

        public string AlertType3
        {
            get { return _alertType3; }
            set
            {
                if (_alertType3 != value)
                {
                    _alertType3 = value;
                    RaisePropertyChanged("AlertType3");
                }
            }
        }

        public string AlertValue1
        {
            get { return _alertValue1; }
            set
            {
                if (_alertValue1 != value)
                {
                    _alertValue1 = value;
                    RaisePropertyChanged("AlertValue1");
                }
            }
        }

        public string AlertValue2
        {
            get { return _alertValue2; }
            set
            {
                if (_alertValue2 != value)
                {
                    _alertValue2 = value;
                    RaisePropertyChanged("AlertValue2");
                }
            }
        }

        public string AlertValue3
        {
            get { return _alertValue3; }
            set
            {
                if (_alertValue3 != value)
                {
                    _alertValue3 = value;
                    RaisePropertyChanged("AlertValue3");
                }
            }
        }

        /// <summary>
        /// Bid/ask seeding is turned off for symbols that IsInternationalSymbol reports as
        /// international.
        /// </summary>
        public override bool SeedBidAsk
        {
            get
            {
                return !IsInternationalSymbol(DisplaySymbol);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the settings container window and, when its DataContext is an IViewModel, gives
        /// it a one-entry local context whose "ViewName" selects the settings view, then activates
        /// it before showing it modally.
        /// </summary>
        private void ExecuteApplyCommand(string viewName)
        {
            ATModalWindow atModalWindow = ClassFactory.CreateInstance<ATModalWindow>("SettingsContainerView");
            if (atModalWindow != null && atModalWindow.DataContext != null && atModalWindow.DataContext is IViewModel) 
            {
                List<Context> localContext = new List<Context>();
                Context settingViewContext = new Context();
                settingViewContext["ViewName"] = viewName;
                localContext.Add(settingViewContext);

                ((IViewModel)atModalWindow.DataContext).LocalContext = localContext;
                ((IViewModel)atModalWindow.DataContext).ActivatePane();
    
            }
            atModalWindow.ShowDialog();
        }

        /// <summary>
        /// Submits alerts for the current symbol. The order of checks matters: symbol and quote
        /// validity first, then international symbols (those containing ':'), then the alert type.
        /// SymbolConfirm is set before any request is built because SetPriceAlert reads it.
        /// </summary>
        private void SetAlert(UserControl view)
        {
            // The counters are reset before the checks, so a rejected submission leaves them at
            // zero.
            _setAlertsAwaitingResults = 0;
            _successfulSetAlerts = 0;
            _failedSetAlerts = 0;
            if (string.IsNullOrEmpty(DisplaySymbol) || Quote == null || !Quote.IsValidQuote)
            {
                SetError("DisplaySymbol", "Please enter a valid symbol.");
                RaisePropertyChanged("DisplaySymbol");
            }
            else if (Quote != null && Quote.IsValidQuote && Quote.Security.Symbol.Contains(":"))
            {
                DisplayErrorMessage(AlertErrorType.INVALID_INT_SYMBOL, view);
            }
            else
            {
                SymbolConfirm = DisplaySymbol.ToUpper();

                if (_alertResponses == null)
                {
                    _alertResponses = new Dictionary<string, string>();
                }
                else
                {
                    _alertResponses.Clear();
                }

                // Checked after SymbolConfirm and the response dictionary have been reset, so a
                // missing type still leaves those cleared.
                if (SelectedAlertType == null)
                {
                    SetError("SelectedAlertType", AlertTypeRequiredMessage);
                    return;
                }

                AlertErrorType errorType = AlertErrorType.INVALID_SYMBOL;
                // Each branch issues zero or more SetPriceAlert calls. A news alert always sends
                // one request with an empty value.
                switch (SelectedAlertType.Key)
                {
                    case SetAlertHelper.AlertConstants.PRICE_MOVEMENT:
                        PriceMovementValidator();
                        break;

                    case SetAlertHelper.AlertConstants.PERCENTAGE_CHANGE_SINCE_CLOSE:
                        PercentageChangeSinceCloseValidator();
                        break;

                    case SetAlertHelper.AlertConstants.EXPONENTIAL_MOVING_AVG_CODE:
                        ExponentialMovingAvgCodeValidator(view);
                        break;

                    case SetAlertHelper.AlertConstants.PROVIDE_NEWS_ALERT:
                        SetPriceAlert(SetAlertHelper.PriceAlertTypes.PROVIDE_NEWS_ALERT, string.Empty);
                        break;

                }
                switch (errorType)
                {
                    case AlertErrorType.INVALID_OPTIONS:
                    case AlertErrorType.INVALID_DOLLAR_AMOUNT:
                    case AlertErrorType.INVALID_PERCENTAGE:
                        DisplayErrorMessage(errorType, view);
                        break;
                }

                // Set as soon as the requests are sent, before any reply arrives.
                AlertType = SelectedAlertType.Description;
            }
        }

        /// <summary>
        /// The values are accepted when both are valid, or when one is valid and the other is
        /// empty. For example, RisesAbove "1,234.50" with FallsBelow empty sends one RISES_ABOVE
        /// request whose value is "1234.50" once the commas are stripped.
        /// </summary>
        private void PriceMovementValidator()
        {
            bool risesAboveIsValid = ValidateDollarFormat(RisesAbove);
            bool fallsBelowIsValid = ValidateDollarFormat(FallsBelow);

            if ((risesAboveIsValid && fallsBelowIsValid != false) 
                || (risesAboveIsValid && string.IsNullOrEmpty(FallsBelow))
                || (fallsBelowIsValid && string.IsNullOrEmpty(RisesAbove)) )
            {
                if (risesAboveIsValid)
                {
                    // Assigning through the property also refreshes the persisted value and the
                    // displayed text before the commas are stripped for the request.
                    RisesAbove = FormatDollarString(RisesAbove);
                    SetPriceAlert(SetAlertHelper.PriceAlertTypes.RISES_ABOVE, StripCommas(RisesAbove));
                }

                if (fallsBelowIsValid)
                {
                    FallsBelow = FormatDollarString(FallsBelow);
                    SetPriceAlert(SetAlertHelper.PriceAlertTypes.FALLS_BELOW, StripCommas(FallsBelow));
                }
            }
            else
            {
                // Blank on both sides marks both fields. If only one side is blank, the other side
                // must be invalid, so that side gets the format error. When both are filled and
                // one is invalid, this method adds no error; the setters flag invalid text when it
                // is entered.
                if (string.IsNullOrEmpty(FallsBelow) && string.IsNullOrEmpty(RisesAbove))
                {
                    SetError("RisesAbove", PriceMovementBlankEntry);
                    SetError("FallsBelow", PriceMovementBlankEntry);
                    return;
                }
                if (string.IsNullOrEmpty(FallsBelow))
                {
                    SetError("RisesAbove", DollarFormatError);
                    return;
                }
                if (string.IsNullOrEmpty(RisesAbove))
                {
                    SetError("FallsBelow", DollarFormatError);
                }
            }
        }

        /// <summary>
        /// Same acceptance rule as PriceMovementValidator, but the percentages are sent exactly as
        /// stored, with no comma stripping or formatting.
        /// </summary>
        private void PercentageChangeSinceCloseValidator()
        {
            bool percIncreaseNumeric = ValidatePercentFormat(PercentIncrease);
            bool percDecreaseNumeric = ValidatePercentFormat(PercentDecrease);
            if ((percIncreaseNumeric && percDecreaseNumeric != false) 
                || (percIncreaseNumeric && string.IsNullOrEmpty(PercentDecrease))
                || (percDecreaseNumeric && string.IsNullOrEmpty(PercentIncrease)))
            {
                if (percIncreaseNumeric)
                {
                    SetPriceAlert(SetAlertHelper.PriceAlertTypes.BEFORE_PRICE_INCREASE, PercentIncrease);
                }

                if (percDecreaseNumeric)
                {
                    SetPriceAlert(SetAlertHelper.PriceAlertTypes.BEFORE_PRICE_DECREASE, PercentDecrease);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(PercentDecrease) && string.IsNullOrEmpty(PercentIncrease))
                {
                    SetError("PercentDecrease", PercentageChangeSinceCloseBlankEntry);
                    SetError("PercentIncrease", PercentageChangeSinceCloseBlankEntry);
                    return;
                }
                if (string.IsNullOrEmpty(PercentDecrease))
                {
                    SetError("PercentIncrease", PercentageFormatError);
                    return;
                }
                if (string.IsNullOrEmpty(PercentIncrease))
                {
                    SetError("PercentDecrease", PercentageFormatError);
                }
            }
        }

        /// <summary>
        /// Sends one request per checked box, in the order 50-, 20- and 200-day. If no box is
        /// checked, no request is sent and a modal error dialog opens instead.
        /// </summary>
        private void ExponentialMovingAvgCodeValidator(UserControl view)
        {
            if (CrossesFiftyDays)
            {
                SetPriceAlert(SetAlertHelper.PriceAlertTypes.AVERAGE_FIFTY_DAY_CROSSES, string.Empty);
            }

            if (CrossesTwentyDays)
            {
                SetPriceAlert(SetAlertHelper.PriceAlertTypes.AVERAGE_TWENTY_DAY_CROSSES, string.Empty);
            }

            if (CrossesTwoHundredDays)
            {
                SetPriceAlert(SetAlertHelper.PriceAlertTypes.AVERAGE_TWO_HUNDRED_DAY_CROSSES, string.Empty);
            }

            if (!CrossesFiftyDays && !CrossesTwentyDays && !CrossesTwoHundredDays)
            {
                DisplayErrorMessage(AlertErrorType.INVALID_OPTIONS, view);
            }
        }

        /// <summary>
        /// Empty input returns "". Callers pass only empty or validated text, so Double.Parse gets
        /// a number after the commas are removed. The currency format inserts group separators and
        /// two decimals, then any leading '$' is trimmed off.
        /// </summary>
        private string FormatDollarString(string dollarStr)
        {
            if (string.IsNullOrEmpty(dollarStr))
            {
                return "";
            }

            dollarStr = StripCommas(dollarStr);
            double amount = Double.Parse(dollarStr);
            return amount.ToString("C").TrimStart(new char[] { '$' });
        }
        
        /// <summary>
        /// Joins the pieces between commas, so "1,234,567.00" becomes "1234567.00"; text without a
        /// comma is returned as is.
        /// </summary>
        private string StripCommas(string dollarStr)
        {
            string strippedStr = "";

            if (!dollarStr.Contains(","))
            {
                return dollarStr;
            }

            string[] parts = dollarStr.Split(new char[] { ',' });

            foreach (string part in parts)
            {
                strippedStr += part;
            }
            return strippedStr;
        }

        /// <summary>
        /// Returns exactly what ValidateDollarFormat returns.
        /// </summary>
        private bool IsValidDollarFormat(string dollarStr)
        {

            return ValidateDollarFormat(dollarStr);
        }

        /// <summary>
        /// Accepts only text that parses as a double, contains nothing but digits, '.' and ',', and
        /// is greater than zero. So "-5", "1e3" and "0" fail, and "1,000" passes because the
        /// default parse style allows thousands separators.
        /// </summary>
        private bool ValidateDollarFormat(string dollarStr)
        {
            double amount = 0;

            if (double.TryParse(dollarStr, out amount) == false)
            {
                return false;
            }
            for (int i = 0; i < dollarStr.Length; i++)
            {
                if (!Char.IsDigit(dollarStr[i]) && dollarStr[i] != '.' && dollarStr[i] != ',')
                {
                    return false;
                }
            }
            double.TryParse(dollarStr, out amount);
            if (amount > 0)
                return true;

            
            return false;
        }

        /// <summary>
        /// Same rules as ValidateDollarFormat except that commas are rejected, so "1,000" fails
        /// here while "12.5" passes.
        /// </summary>
        private bool ValidatePercentFormat(string percentStr)
        {
            double percent = 0;

            if (double.TryParse(percentStr, out percent) == false)
            {
                return false;
            }
            for (int i = 0; i < percentStr.Length; i++)
            {
                if (!Char.IsDigit(percentStr[i]) && percentStr[i] != '.')
                {
                    return false;
                }
            }
            
            double.TryParse(percentStr, out percent);
            if (percent > 0)
                return true;


            return false;
        }
        
        /// <summary>
        /// The awaiting count is raised before the request is invoked, so it is already correct if
        /// the callback fires before Invoke returns. Destination flags are refreshed on every call
        /// because the preferences can change between submissions.
        /// </summary>
        private void SetPriceAlert(SetAlertHelper.PriceAlertTypes setPriceAlertType, string setAlertValue)
        {
            _setAlertsAwaitingResults++;
            SetAlertRequest settingRequest = new SetAlertRequest
            {
                Symbol = SymbolConfirm,
                AlertType = setPriceAlertType,
                AlertValue = setAlertValue
            };

            SetupPriceAlertDestinations();
            Request<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>> request = new Request<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>>(settingRequest, OnSetAlertComplete);
            request.Invoke(_alertService);
        }

        /// <summary>
        /// A reply counts as a success only when the response, its Result and the confirmation are
        /// present, the status is not INTERNAL_ERROR, and requests are still awaited. Any other
        /// reply counts as a failure. When the awaiting count reaches zero, the whole submission is
        /// reported at once.
        /// </summary>
        private void OnSetAlertComplete(Response<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>> response)
        {
            if (response != null && response.Result != null && response.Result.Status != ResponseStatusCode.INTERNAL_ERROR)
            {
                _alertSubscriptionConfirmation = response.Result.Response;
                
                if (_alertSubscriptionConfirmation != null && _setAlertsAwaitingResults > 0)
                {
                    string message = string.Empty;
                    ++_successfulSetAlerts;
                    --_setAlertsAwaitingResults;
                    // The key is the description of the type the server confirmed, not the type
                    // that was requested.
                    _alertResponses.Add(SetAlertHelperObject.GetPriceAlertDescription(_alertSubscriptionConfirmation.Type), _alertSubscriptionConfirmation.Value);

                    if (_setAlertsAwaitingResults == 0)
                    {
                        if (_failedSetAlerts == 0)
                        {   
                            // Showing the confirmation also hides the symbol combo box through the
                            // AlertConfirm setter.
                            AlertConfirm = Visibility.Visible;
                            SymbolConfirm = _alertSubscriptionConfirmation.Symbol;

                        }
                        else
                        {
                            // For example, two successes and one failure give "Set 2 alerts
                            // successfully, 1 failed"; the plural follows the success count only.
                            message = string.Format("Set {0} alert{1} successfully, {2} failed", _successfulSetAlerts.ToString(),
                                _successfulSetAlerts > 1 ? "s" : string.Empty, _failedSetAlerts.ToString()); 
                        }

                        DisplayResults(_failedSetAlerts == 0, message);
                    }
                }
            }
            else
            {
                // Failure path: the failure is counted and the awaiting count lowered, so a
                // submission still finishes when a request fails.
                string message = string.Empty;
                ++_failedSetAlerts;
                --_setAlertsAwaitingResults;

                if (_setAlertsAwaitingResults == 0)
                {
                    if (_successfulSetAlerts == 0)
                    {
                        // One failure and no successes gives "Set 1 alert failed"; with two
                        // failures it reads "Set 2 alerts failed".
                        message = string.Format("Set {0} alert{1} failed", _failedSetAlerts.ToString(), _failedSetAlerts > 1 ? "s" : string.Empty);
                    }
                    else
                    {
                        message = string.Format("Set {0} alert{1} successfully, {2} failed", _successfulSetAlerts.ToString(),
                            _successfulSetAlerts > 1 ? "s" : string.Empty, _failedSetAlerts.ToString());
                    }

                    DisplayResults(false, message);
                }
            }
        }
        
        /// <summary>
        /// Resets the whole form. Setting AlertConfirm back to Collapsed makes the symbol combo box
        /// visible again through the swap in its setter.
        /// </summary>
        private void ClearAll(object param)
        {
            DisplaySymbol = null;
            ClearAlertDetails();
            SelectedAlertType = null;
            AlertConfirm = Visibility.Collapsed;
            SymbolConfirm = string.Empty;
        }

        /// <summary>
        /// Uses the property setters, not the fields, so each cleared value is also cleared in
        /// ToolContext and notified. Empty strings pass validation, so no new error is raised.
        /// </summary>
        private void ClearAlertDetails()
        {
            ClearErrorMsgs();
            RisesAbove = string.Empty;
            FallsBelow = string.Empty;
            CrossesTwentyDays = false;
            CrossesFiftyDays = false;
            CrossesTwoHundredDays = false;
            PercentIncrease = String.Empty;
            PercentDecrease = String.Empty;
            AlertType = String.Empty;
            AlertType1 = String.Empty;
            AlertType2 = String.Empty;
            AlertType3 = String.Empty;
            AlertValue1 = String.Empty;
            AlertValue2 = String.Empty;
            AlertValue3 = String.Empty;

        }

        /// <summary>
        /// Covers every input and the alert type; the DisplaySymbol error is not among them.
        /// </summary>
        private void ClearErrorMsgs()
        {
            ClearError("RisesAbove");
            ClearError("FallsBelow");
            ClearError("PercentIncrease");
            ClearError("PercentDecrease");
            ClearError("CrossesFiftyDays");
            ClearError("CrossesTwentyDays");
            ClearError("CrossesTwoHundredDays");
            ClearError("SelectedAlertType");
        }

        /// <summary>
        /// Takes the destination list from any reply whose status is not INTERNAL_ERROR. Otherwise
        /// only a debug line is logged and the earlier list, initially empty, stays in use.
        /// </summary>
        private void OnGetAlertDestinationComplete(Response<object, ResponseWrapper<List<AlertDestination>>> response)
        {
            if(response.Result.Status != ResponseStatusCode.INTERNAL_ERROR)
            {
                _alertDestinations = response.Result.Response;
                Logger.Debug("Price alert destinations fetched successfully.");
            }
            else
            {
                Logger.Debug("Price alert destinations not received.");
            }
        }

        /// <summary>
        /// With no configured preferences, the platform destinations are selected and the others
        /// are left as they are. With preferences, the platform destinations are selected only if
        /// some preference has the combined platform address, and every other destination is
        /// selected only if a preference has the same Name (ordinal string comparison).
        /// </summary>
        private void SetupPriceAlertDestinations()
        {
            var configuredDestinations = _alertPreferences.AlertDestinations;
            //Configured destinations are null then we use the default destination of Active Trader Pro and Active Trader Pro.com
            if (configuredDestinations == null)
            {
                foreach (var destination in _alertDestinations)
                {
                    if (destination.Name.Equals(ActiveTraderDestination) || destination.Name.Equals(ActiveTraderProDestination) || destination.Name.Equals(ActiveTraderWebDestination))
                    {
                        destination.IsSelected = true;
                    }
                }
            }
            else //We pull the configured settings for the destinations
            {
                foreach (var destination in _alertDestinations)
                {
                    if (destination.Name.Equals(ActiveTraderDestination) || destination.Name.Equals(ActiveTraderProDestination) || destination.Name.Equals(ActiveTraderWebDestination))
                    {
                        destination.IsSelected = configuredDestinations.Any(d => d.Address.Equals(ActiveTraderPlatformDestination));
                    }
                    else
                    {
                        destination.IsSelected = configuredDestinations.Any(d => d.Name.Equals(destination.Name));
                    }
                }
            }
        }

        /// <summary>
        /// On success, the first three entries of _alertResponses fill the numbered type and value
        /// pairs in enumeration order, and any further entries are not shown. On failure, the
        /// message is shown in a message box.
        /// </summary>
        private void DisplayResults(bool status, string message)
        {
            if (status)
            {
                RaisePropertyChanged("SelectedAlertType");
                RaisePropertyChanged("AlertConfirm");
                RaisePropertyChanged("SymbolConfirm");
                RaisePropertyChanged("AlertType");

                int count = 0;
                foreach (KeyValuePair<string, string> entry in _alertResponses)
                {
                    switch (count)
                    {
                        case 0:
                            AlertType1 = entry.Key;
                            AlertValue1 = entry.Value;
                            RaisePropertyChanged("AlertType1");
                            RaisePropertyChanged("AlertValue1");
                            break;
                        case 1:
                            AlertType2 = entry.Key;
                            AlertValue2 = entry.Value;
                            RaisePropertyChanged("AlertType2");
                            RaisePropertyChanged("AlertValue2");
                            break;
                        case 2:
                            AlertType3 = entry.Key;
                            AlertValue3 = entry.Value;
                            RaisePropertyChanged("AlertType3");
                            RaisePropertyChanged("AlertValue3");
                            break;
                    }
                    count++;
                }
            }
            else
            {
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Opens a modal error dialog for the given error type. It is owned by the floating window
        /// only when the view's parent is an ATWindow; otherwise it opens without an owner.
        /// </summary>
        private void DisplayErrorMessage(AlertErrorType alertErrorType, UserControl view)
        {
            ATWindow topWindowView = null;
            if (view != null)
            {
                topWindowView = view.Parent as ATWindow;
            }
            SetAlertErrorModalWindow dialog = new SetAlertErrorModalWindow(MessageIconType.Error);
            dialog.ErrorType = alertErrorType;
            if (topWindowView != null)
            {
                dialog.Owner = topWindowView.FloatingWindow;
            }
            dialog.ShowDialog();

        }
        #endregion

        #region Base overrides

        /// <summary>
        /// While a confirmation is visible, global symbol changes are ignored, so the confirmed
        /// symbol on screen is not replaced.
        /// </summary>
        protected override void GlobalSymbolChanged()
        {
            if (AlertConfirm == Visibility.Collapsed)
            {
                base.GlobalSymbolChanged();
            }
        }

        /// <summary>
        /// Restores the form from the ToolContext values the setters wrote. The alert type goes
        /// first: its setter clears details only when switching away from a different non-null
        /// type, and "ContextAction" mirrors the current type, so the restored values are not
        /// wiped. An unknown description yields a null type and nothing else is restored.
        /// </summary>
        private void UsePersistedData()
        {
            if (ToolLayoutProperties.ToolContext.ContainsKey("ContextAction"))
            {
                SelectedAlertType = SetAlertHelperObject.AlertConstantList.FirstOrDefault(type => type.Description.Equals(ToolLayoutProperties.ToolContext["ContextAction"]));
                if (SelectedAlertType != null)
                {
                    if (SelectedAlertType.Key == SetAlertHelper.AlertConstants.PRICE_MOVEMENT)
                    {
                        // A missing key restores an empty string.
                        RisesAbove = ToolLayoutProperties.ToolContext.ContainsKey("RisesAbove") ? ToolLayoutProperties.ToolContext["RisesAbove"] as string : string.Empty;
                        FallsBelow = ToolLayoutProperties.ToolContext.ContainsKey("FallsBelow") ? ToolLayoutProperties.ToolContext["FallsBelow"] as string : string.Empty;
                    }
                    else if (SetAlertHelper.AlertConstants.EXPONENTIAL_MOVING_AVG_CODE == SelectedAlertType.Key)
                    {
                        if (ToolLayoutProperties.ToolContext.ContainsKey("Crosses20Days"))
                        {
                            // These values were stored as bools by the checkbox setters.
                            CrossesTwentyDays = Convert.ToBoolean(ToolLayoutProperties.ToolContext["Crosses20Days"]);
                        }

                        if (ToolLayoutProperties.ToolContext.ContainsKey("Crosses50Days"))
                        {
                            CrossesFiftyDays = Convert.ToBoolean(ToolLayoutProperties.ToolContext["Crosses50Days"]);
                        }

                        if (ToolLayoutProperties.ToolContext.ContainsKey("Crosses200Days"))
                        {
                            CrossesTwoHundredDays = Convert.ToBoolean(ToolLayoutProperties.ToolContext["Crosses200Days"]);
                        }
                    }
                    else if (SetAlertHelper.AlertConstants.PERCENTAGE_CHANGE_SINCE_CLOSE == SelectedAlertType.Key)
                    {
                        if (ToolLayoutProperties.ToolContext.ContainsKey("PercentIncrease"))
                        {
                            PercentIncrease = ToolLayoutProperties.ToolContext["PercentIncrease"] as string;
                        }

                        if (ToolLayoutProperties.ToolContext.ContainsKey("PercentDecrease"))
                        {
                            PercentDecrease = ToolLayoutProperties.ToolContext["PercentDecrease"] as string;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the asynchronous destination fetch before base activation and then restores
        /// persisted inputs. A submission made before the fetch completes uses the earlier
        /// destination list.
        /// </summary>
        public override void ActivatePane()
        {
            Request<object, ResponseWrapper<List<AlertDestination>>> request = new Request<object, ResponseWrapper<List<AlertDestination>>>(null, OnGetAlertDestinationComplete);
            request.Invoke(_alertService);
            base.ActivatePane();
            UsePersistedData();
        }

        /// <summary>
        /// When the tool is linked, the typed symbol is pushed to the global context first, so
        /// linked tools follow it before this tool requests its quote.
        /// </summary>
        public override void RequestQuote()
        {
            if (ToolLayoutProperties.IsLinked)
            {
                GlobalContext.Symbol = DisplaySymbol;
            }
            base.RequestQuote();
        }
        /// <summary>
        /// Drops the commands and the browser launcher before base teardown. Afterwards the three
        /// commands built in the constructor are null, while the two lazily built commands would be
        /// rebuilt on their next access.
        /// </summary>
        public override void Deactivate()
        {
            _setAlertOptionsUpdateCommand = null;
            _setAlertCommand = null;
            _clearAllCommand = null;
            _navigateToManageAlerts = null;
            _openHelpCommand = null;
            LaunchBrowser = null;
            base.Deactivate();
        }

        #endregion
    }
}
