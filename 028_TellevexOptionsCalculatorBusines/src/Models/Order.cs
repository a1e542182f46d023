/*
 * Order is a bindable row model for an options strategy grid, holding quotes, Greeks, profit
 * figures, account and cost-basis fields. Simulated option and stock rows recompute Cost and
 * CostNumeric whenever BuyOrSell, Quantity, Bid or Ask changes. On a simulated option row,
 * choosing an expiration picks its strikes out of ExpirationsStrikePricesList. Setting UserAction
 * or running LinkCommand goes through OnLink, which publishes an analytics event and builds either
 * a P/L calculator address or a trade ticket address from the "Option" configuration container.
 * Several setters read RowType when they run, so RowType should be assigned before Quantity,
 * prices or expirations.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tellevex.OptionsCalculator.BusinessLogic.Subjects;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Services.Logging;
using Tellevex.Ralrivik.Commons.Services.Omniture;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    public class Order : ViewModelValidationBase
    {
        private string _accountNumber;
        private string _accountTypeCode;
        private string _action;
        private double _ask;
        private string _basisType;
        private double _bid;
        private string _buyOrSell;
        private string _cbUnavail;
        private string _cbaIdStatusCode;
        private string _cbaMatchCode;
        private string _costBasisData;
        private string _costBasisInd;

        /// <summary>
        /// The Greek, profit and IV strings are set to "--" in the constructor, so a row shows
        /// placeholder text rather than null before real values are assigned.
        /// </summary>
        private string _delta;
        private DateTime _evaluationDate;
        private DateTime _expiration;
        private ObservableCollection<DateTime> _expirationsForUnderlying; // List of Expirations
        private string _formatFlag;
        private string _gamma;
        private string _iV;
        private bool _isPaired;
        private bool _isSimulated;
        private string _legIntraInd;
        private ObservableCollection<Order> _legs;
        private ObservableCollection<OptionChainElement> _listOfStrikePrices;
        public ObservableCollection<string> _menu;
        private string _optionType;
        private string _positionBasis;
        private string _positionNigo;
        private string _profitProbability;
        private string _quantity;
        private string _rho;
        private int _rowNumber;
        private StrategyRowType _rowType;
        private string _strategyFullName;
        private string _strategyName;
        private double _strike;
        private ObservableCollection<double> _strikePrices;
        private string _symbol;
        private string _targetDate;
        private string _tasConversionStatus;
        private string _thProfitForTarget1;
        private string _thProfitForTarget2;
        private string _theta;
        private string _ulSecType;
        private string _uniqueKey;
        private string _vega;

        public Order()
        {
            _symbol = string.Empty;
            CostBasisInd = "0";
            CbUnavail = "0";
            _delta = "--";
            _gamma = "--";
            _theta = "--";
            _vega = "--";
            _rho = "--";
            _thProfitForTarget1 = "--";
            _thProfitForTarget2 = "--";
            _profitProbability = "--";
            _iV = "--";
            FormatFlag = string.Empty;
            // The collections start empty. Because of that, the ExpirationsForUnderlying setter
            // finds no first entry and leaves Expiration at its default.
            ExpirationsStrikePricesList = new ObservableCollection<OptionChainElement>();
            ExpirationsForUnderlying = new ObservableCollection<DateTime>();
            StrikePricesForUnderlying = new ObservableCollection<double>();
            // The can-execute predicate always returns true, so the command is never disabled. Its
            // string parameter becomes the action passed to OnLink.
            LinkCommand = new DelegateCommand<string>(OnLink, action => true);
            // Both services are resolved through ServiceManager when the object is built.
            // LogOmniture and OnLink rely on ConfigurationService being set.
            ConfigurationService = ServiceManager.GetExport<IConfigurationService>().Value;
            SubjectSubscriptionService = ServiceManager.GetExport<ISubjectSubscriptionService>().Value;
        }

        /// <summary>
        /// This is a static logger shared by every Order. RecalculateValues writes to it when its
        /// calculation throws.
        /// </summary>
        [Import(typeof (IApplicationLogger))]
        public static IApplicationLogger IsolatedStorageLogger { get; set; }

        private IConfigurationService ConfigurationService { get; set; }

        [Import(typeof (ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        /// <summary>
        /// Scans the chain list for the first element whose Expiration equals this row's
        /// Expiration, takes that element's StrikePrices and selects its first strike. For example,
        /// with chains for two expirations and Expiration equal to the second, the row gets the
        /// second chain's strikes and Strike becomes its first value. If no chain matches, both
        /// StrikePricesForUnderlying and Strike are left unchanged. If the matching chain has no
        /// strikes, Strike keeps its old value.
        /// </summary>
        private void LoadStrikes()
        {
            foreach (var optionChain in ExpirationsStrikePricesList)
            {
                if (optionChain.Expiration == Expiration)
                {
                    StrikePricesForUnderlying = optionChain.StrikePrices;
                    if (StrikePricesForUnderlying.Count > 0)
                    {
                        Strike = StrikePricesForUnderlying[0];
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Handles a menu or link action. The exact text "Go to P/L Calculator" takes the
        /// profit-and-loss path. Every other non-null action is treated as a trade, and a trade
        /// ticket request is built from this row.
        /// </summary>
        private void OnLink(string action)
        {
            if (action == "Go to P/L Calculator")
            {
                var detail = string.Format("{0} | {1}", action, "View P/L Calculation");
                LogOmniture(detail, "ROP Portfolio Summary Interaction");

                var pnlCalc = new ProfitAndLoss();
                var requestData = pnlCalc.CreateRequest(this, action);
                if (!string.IsNullOrEmpty(requestData))
                {
                    // The configured "pnllink" base and the request text are joined with a slash.
                    // If the base comes back null, string.Format renders it as empty and gives a
                    // relative string, and the Uri constructor rejects that with an exception.
                    var uriPnL = ConfigurationService.GetContainer("Option").GetValue<string>("pnllink", null);
                    var urlPnL = string.Format("{0}/{1}", uriPnL, requestData);
                    var uriToGo = new Uri(urlPnL);
                }
            }
            else
            {
                // Rows that match neither block below still reach CreateRequest, with a
                // TradeRequest whose fields this method has not filled in.
                var tradeRequest = new TradeRequest();

                // Single-contract rows, whether existing or simulated, stock, option or custom
                // option, send the row's own account, strategy, action, symbol and quantity.
                if (RowType == StrategyRowType.ExistingOption || RowType == StrategyRowType.SimulatedOption ||
                    RowType == StrategyRowType.ExistingStock || RowType == StrategyRowType.SimulatedStock ||
                    RowType == StrategyRowType.ExistingCustomOption || RowType == StrategyRowType.SimulatedCustomOption)
                {
                    var detail = string.Format("{0} | {1}", action, "Trade Contract");
                    LogOmniture(detail, "ROP Portfolio Summary Interaction");
                    tradeRequest.AccountNumber = AccountNumber;
                    tradeRequest.Strategy = StrategyFullName;
                    tradeRequest.StrategyAction = action;
                    tradeRequest.SecuritySymbol = Symbol;
                    tradeRequest.Quantity = Quantity;
                }

                // Existing strategy rows copy their legs instead of a single symbol. The
                // "unpaired" check ignores case because of ToLower. A null StrategyFullName would
                // throw here, and so would a null StrategyLegs in the loop below.
                if (RowType == StrategyRowType.ExistingStrategy && StrategyFullName.ToLower() != "unpaired")
                {
                    var detail = string.Format("{0} | {1}", action, "Trade Strategy");
                    LogOmniture(detail, "ROP Portfolio Summary Interaction");
                    tradeRequest.AccountNumber = AccountNumber;
                    tradeRequest.Strategy = StrategyFullName;
                    tradeRequest.StrategyAction = action;
                    // Only the first four legs are copied, into slots 0 to 3. Later legs are
                    // passed over while the loop keeps running, so with six legs LegCount ends at
                    // 4.
                    var legIndex = 0;
                    foreach (var leg in StrategyLegs)
                    {
                        if (legIndex <= 3)
                        {
                            tradeRequest.Legs[legIndex] = leg;
                            legIndex++;
                            tradeRequest.LegCount = legIndex;
                        }
                    }
                }

                var requestData = tradeRequest.CreateRequest(this, action);
                if (!string.IsNullOrEmpty(requestData))
                {
                    // The same joining as on the P/L path is used here, but with the "tradeticket"
                    // configuration key.
                    var uriTicket = ConfigurationService.GetContainer("Option").GetValue<string>("tradeticket", null);
                    var urlTicket = string.Format("{0}/{1}", uriTicket, requestData);
                    var uriToGo = new Uri(urlTicket);
                }
            }
        }

        /// <summary>
        /// This is run from the RowType setter when a row becomes a simulated option, so a new
        /// simulated row starts as a call. The value goes through the OptionType setter, which
        /// raises a change only if the type was different.
        /// </summary>
        private void SetDefaultsForSimulatedOrder()
        {
            OptionType = "C";
        }

        /// <summary>
        /// Cost for a simulated row: a buy debits Ask times quantity, a sell credits Bid times
        /// quantity. The sign of the typed quantity is ignored. Example: buy 3 at Ask 2.5 gives
        /// CostNumeric -7.5 and Cost "$7.5dr"; sell 3 at Bid 2 gives CostNumeric 6 and Cost
        /// "$6cr".
        /// </summary>
        private void RecalculateValues()
        {
            // Other row types are left alone. If BuyOrSell is neither "Buy" nor "Sell" (compared
            // case-sensitively), or Quantity does not parse as a number, Cost and CostNumeric keep
            // their previous values.
            if (RowType == StrategyRowType.SimulatedOption || RowType == StrategyRowType.SimulatedStock)
            {
                try
                {
                    double boughtQuantity;
                    if (BuyOrSell == "Buy" &&
                        double.TryParse(Quantity, out boughtQuantity))
                    {
                        boughtQuantity = Math.Abs(boughtQuantity);
                        CostNumeric = -(Ask*boughtQuantity);
                        Cost = string.Format("${0}dr", Math.Abs(CostNumeric));
                    }

                    double soldQuantity;
                    if (BuyOrSell == "Sell" &&
                        double.TryParse(Quantity, out soldQuantity))
                    {
                        soldQuantity = Math.Abs(soldQuantity);
                        // soldQuantity is positive here, so CostNumeric for a sell is positive,
                        // the opposite sign to a buy.
                        CostNumeric = Bid*soldQuantity;
                        Cost = string.Format("${0}cr", Math.Abs(CostNumeric));
                    }
                }
                catch (Exception exc)
                {
                    IsolatedStorageLogger.Log(LogSeverity.Error, "Order.RecalculateValues", exc);
                }
            }
        }

        /// <summary>
        /// Publishes an analytics record only when a subscription service is available. The URL is
        /// read from the "omniture" key of the "Option" configuration container on every call. The
        /// page is fixed, and the event type defaults to Interaction.
        /// </summary>
        private void LogOmniture(string description, string module, OmnitureEventType omnitureEvent = OmnitureEventType.Interaction)
        {
            if (SubjectSubscriptionService != null)
            {
                SubjectSubscriptionService.Publish(new OmnitureSubject
                    {
                        OmnitureRecord = new OmnitureRecord
                            {
                                Url = ConfigurationService.GetContainer("Option").GetValue<string>("omniture", null),
                                Page = "rop_probability_calculator",
                                Module = module,
                                Event = omnitureEvent,
                                Description = description,
                                Channel = Constants.ApplicationName
                            }
                    });
            }
        }

        public DelegateCommand<string> LinkCommand { get; set; }


        /// <summary>
        /// Most properties below follow the same pattern: they store the value and raise
        /// PropertyChanged only when the new value differs from the old one, so assigning the
        /// current value again is silent.
        /// </summary>
        public string UniqueKey
        {
            get { return _uniqueKey; }
            set
            {
                if (_uniqueKey != value)
                {
                    _uniqueKey = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => UniqueKey));
                }
            }
        }

        /// <summary>
        /// These underlying-quote auto-properties raise no change notification, so bound views are
        /// not refreshed when they are assigned.
        /// </summary>
        public string UlSymbol { get; set; }

        public double UlBid { get; set; }

        public double UlAsk { get; set; }

        public double UlLast { get; set; }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                if (_accountNumber != value)
                {
                    _accountNumber = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => AccountNumber));
                }
            }
        }

        public string StrategyName
        {
            get { return _strategyName; }
            set
            {
                if (_strategyName != value)
                {
                    _strategyName = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => StrategyName));
                }
            }
        }

        public string StrategyFullName
        {
            get { return _strategyFullName; }
            set
            {
                if (_strategyFullName != value)
                {
                    _strategyFullName = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => StrategyFullName));
                }
            }
        }

        public string FormatFlag
        {
            get { return _formatFlag; }
            set
            {
                if (_formatFlag != value)
                {
                    _formatFlag = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => FormatFlag));
                }
            }
        }

        public string CbUnavail
        {
            get { return _cbUnavail; }
            set
            {
                if (_cbUnavail != value)
                {
                    _cbUnavail = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => CbUnavail));
                }
            }
        }

        public string CostBasisInd
        {
            get { return _costBasisInd; }
            set
            {
                if (_costBasisInd != value)
                {
                    _costBasisInd = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => CostBasisInd));
                }
            }
        }

        public bool IsPaired
        {
            get { return _isPaired; }
            set
            {
                if (_isPaired != value)
                {
                    _isPaired = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => IsPaired));
                }
            }
        }

        /// <summary>
        /// On simulated rows, changing the side immediately reprices the row, for example turning a
        /// debit Cost into a credit Cost.
        /// </summary>
        public string BuyOrSell
        {
            get { return _buyOrSell; }
            set
            {
                if (_buyOrSell != value)
                {
                    _buyOrSell = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => BuyOrSell));
                    if (RowType == StrategyRowType.SimulatedOption || RowType == StrategyRowType.SimulatedStock)
                    {
                        RecalculateValues();
                    }
                }
            }
        }

        /// <summary>
        /// Only simulated option rows reload strikes, and simulated stock rows do not. LoadStrikes
        /// can in turn change Strike, which raises its own notification after this one.
        /// </summary>
        public DateTime Expiration
        {
            get { return _expiration; }
            set
            {
                if (_expiration != value)
                {
                    _expiration = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Expiration));

                    if (RowType == StrategyRowType.SimulatedOption)
                    {
                        LoadStrikes();
                    }
                }
            }
        }

        public double Strike
        {
            get { return _strike; }
            set
            {
                if (_strike != value)
                {
                    _strike = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Strike));
                }
            }
        }

        /// <summary>
        /// Input is uppercased, and only "C" or "P" is stored; any other text is dropped silently
        /// and the old type is kept. The inequality check runs before uppercasing, so setting "c"
        /// while the type is "C" stores "C" again and still raises a change. A null value throws in
        /// ToUpper whenever the current type is not null.
        /// </summary>
        public string OptionType
        {
            get { return _optionType; }
            set
            {
                if (_optionType != value)
                {
                    value = value.ToUpper();
                    if (value == "C" || value == "P")
                    {
                        _optionType = value;
                        RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => OptionType));
                    }
                }
            }
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Symbol));
                }
            }
        }

        /// <summary>
        /// The notification is raised under "Qty", not the property name, so listeners must watch
        /// "Qty". The change check uses the raw input, so entering "-5" over "5" still counts as a
        /// change.
        /// </summary>
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                if (_quantity != value)
                {
                    // Every "-" is removed, not just a leading one, so "-5" becomes "5". The
                    // RowType in effect at the moment of assignment decides this, so a quantity
                    // set before the row becomes simulated keeps its sign.
                    if (RowType == StrategyRowType.SimulatedStock || RowType == StrategyRowType.SimulatedOption)
                    {
                        // Quantity is always positive for simulated order
                        _quantity = value.Replace("-", string.Empty);
                    }
                    else
                    {
                        _quantity = value;
                    }

                    RaisePropertyChanged("Qty");
                    if (RowType == StrategyRowType.SimulatedOption || RowType == StrategyRowType.SimulatedStock)
                    {
                        RecalculateValues();
                    }
                }
            }
        }

        /// <summary>
        /// This placeholder stays until a simulated buy or sell is priced by RecalculateValues.
        /// </summary>
        private string _cost = "--";

        public string Cost
        {
            get { return _cost; }
            set
            {
                if (_cost != value)
                {
                    _cost = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Cost));
                }
            }
        }

        /// <summary>
        /// NaN marks a cost that has not been computed. Because NaN never equals itself, assigning
        /// NaN while the value is already NaN still passes the inequality check and raises a
        /// change.
        /// </summary>
        private double _costNumeric = Double.NaN;

        public double CostNumeric
        {
            get { return _costNumeric; }
            set
            {
                if (_costNumeric != value)
                {
                    _costNumeric = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => CostNumeric));
                }
            }
        }

        /// <summary>
        /// This group of account and cost-basis fields, running through BasisType, stores values
        /// without raising PropertyChanged, so bound views do not refresh when these fields change.
        /// </summary>
        public string AccountTypeCode
        {
            get { return _accountTypeCode; }
            set
            {
                if (_accountTypeCode != value)
                {
                    _accountTypeCode = value;
                }
            }
        }

        public string PositionBasis
        {
            get { return _positionBasis; }
            set
            {
                if (_positionBasis != value)
                {
                    _positionBasis = value;
                }
            }
        }

        public string UnerlyingSecurityType
        {
            get { return _ulSecType; }
            set
            {
                if (_ulSecType != value)
                {
                    _ulSecType = value;
                }
            }
        }

        public string TasConversionStatus
        {
            get { return _tasConversionStatus; }
            set
            {
                if (_tasConversionStatus != value)
                {
                    _tasConversionStatus = value;
                }
            }
        }

        public string LegIntradayIndicator
        {
            get { return _legIntraInd; }
            set
            {
                if (_legIntraInd != value)
                {
                    _legIntraInd = value;
                }
            }
        }

        public string CbaIdStatusCode
        {
            get { return _cbaIdStatusCode; }
            set
            {
                if (_cbaIdStatusCode != value)
                {
                    _cbaIdStatusCode = value;
                }
            }
        }

        public string CostBasisDataAvaliable
        {
            get { return _costBasisData; }
            set
            {
                if (_costBasisData != value)
                {
                    _costBasisData = value;
                }
            }
        }

        public string PositionNigo
        {
            get { return _positionNigo; }
            set
            {
                if (_positionNigo != value)
                {
                    _positionNigo = value;
                }
            }
        }

        public string CbaMatchCode
        {
            get { return _cbaMatchCode; }
            set
            {
                if (_cbaMatchCode != value)
                {
                    _cbaMatchCode = value;
                }
            }
        }

        public string BasisType
        {
            get { return _basisType; }
            set
            {
                if (_basisType != value)
                {
                    _basisType = value;
                }
            }
        }

        /// <summary>
        /// On simulated rows, a new Bid reprices sells, and a new Ask reprices buys.
        /// </summary>
        public double Bid
        {
            get { return _bid; }
            set
            {
                if (_bid != value)
                {
                    _bid = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Bid));
                    if (RowType == StrategyRowType.SimulatedOption || RowType == StrategyRowType.SimulatedStock)
                    {
                        RecalculateValues();
                    }
                }
            }
        }

        public double Ask
        {
            get { return _ask; }
            set
            {
                if (_ask != value)
                {
                    _ask = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Ask));
                    if (RowType == StrategyRowType.SimulatedOption || RowType == StrategyRowType.SimulatedStock)
                    {
                        RecalculateValues();
                    }
                }
            }
        }

        public string TargetDate
        {
            get { return _targetDate; }
            set
            {
                if (_targetDate != value)
                {
                    _targetDate = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => TargetDate));
                }
            }
        }

        /// <summary>
        /// A date in year 1, which includes default(DateTime), counts as unset and clears
        /// TargetDate. Any other year is formatted as two-digit month, day and year. The "/" in the
        /// format is the current culture's date separator. TargetDate raises its change before
        /// EvaluationDate does.
        /// </summary>
        public DateTime EvaluationDate
        {
            get { return _evaluationDate; }
            set
            {
                if (_evaluationDate != value)
                {
                    _evaluationDate = value;
                    if (_evaluationDate.Year != default(DateTime).Year)
                    {
                        TargetDate = _evaluationDate.ToString("MM/dd/yy");
                    }
                    else
                    {
                        TargetDate = string.Empty;
                    }
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => EvaluationDate));
                }
            }
        }

        /// <summary>
        /// The notification name "IV" differs from the property name Iv.
        /// </summary>
        public string Iv
        {
            get { return _iV; }

            set
            {
                if (_iV != value)
                {
                    _iV = value;
                    RaisePropertyChanged("IV");
                }
            }
        }

        public string Delta
        {
            get { return _delta; }

            set
            {
                if (_delta != value)
                {
                    _delta = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Delta));
                }
            }
        }

        public string Gamma
        {
            get { return _gamma; }

            set
            {
                if (_gamma != value)
                {
                    _gamma = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Gamma));
                }
            }
        }

        public string Theta
        {
            get { return _theta; }

            set
            {
                if (_theta != value)
                {
                    _theta = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Theta));
                }
            }
        }

        public string Vega
        {
            get { return _vega; }

            set
            {
                if (_vega != value)
                {
                    _vega = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Vega));
                }
            }
        }

        public string Rho
        {
            get { return _rho; }

            set
            {
                if (_rho != value)
                {
                    _rho = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Rho));
                }
            }
        }

        /// <summary>
        /// The change is raised as "ThProfitForTarget1", not under this property's name. The
        /// Target2 property below behaves the same way.
        /// </summary>
        public string TheroticalProfitForTarget1
        {
            get { return _thProfitForTarget1; }

            set
            {
                if (_thProfitForTarget1 != value)
                {
                    _thProfitForTarget1 = value;
                    RaisePropertyChanged("ThProfitForTarget1");
                }
            }
        }

        public string TheroticalProfitForTarget2
        {
            get { return _thProfitForTarget2; }

            set
            {
                if (_thProfitForTarget2 != value)
                {
                    _thProfitForTarget2 = value;
                    RaisePropertyChanged("ThProfitForTarget2");
                }
            }
        }

        public string ProfitProbability
        {
            get { return _profitProbability; }

            set
            {
                if (_profitProbability != value)
                {
                    _profitProbability = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => ProfitProbability));
                }
            }
        }

        /// <summary>
        /// Equality is by reference, so adding or removing legs inside the same collection raises
        /// nothing here. The change is announced as "Legs". OnLink reads these legs when building a
        /// strategy trade.
        /// </summary>
        public ObservableCollection<Order> StrategyLegs
        {
            get { return _legs; }
            set
            {
                if (!ReferenceEquals(_legs, value))
                {
                    _legs = value;
                    RaisePropertyChanged("Legs");
                }
            }
        }

        public bool IsSimulated
        {
            get { return _isSimulated; }

            set
            {
                if (_isSimulated != value)
                {
                    _isSimulated = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => IsSimulated));
                }
            }
        }

        public int RowNumber
        {
            get { return _rowNumber; }

            set
            {
                if (_rowNumber != value)
                {
                    _rowNumber = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => RowNumber));
                }
            }
        }

        /// <summary>
        /// Switching to SimulatedOption defaults the option type to a call. Switching to any other
        /// type changes no other field, and values set earlier, such as Quantity, are not
        /// normalized again.
        /// </summary>
        public StrategyRowType RowType
        {
            get { return _rowType; }

            set
            {
                if (_rowType != value)
                {
                    _rowType = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => RowType));
                    if (_rowType == StrategyRowType.SimulatedOption)
                    {
                        SetDefaultsForSimulatedOrder();
                    }
                }
            }
        }

        public ObservableCollection<OptionChainElement> ExpirationsStrikePricesList
        {
            get { return _listOfStrikePrices; }
            set
            {
                if (!ReferenceEquals(_listOfStrikePrices, value))
                {
                    _listOfStrikePrices = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => ExpirationsStrikePricesList));
                }
            }
        }

        /// <summary>
        /// Selecting a new list also selects its first expiration, before this property's own
        /// notification is raised. On simulated option rows that runs LoadStrikes, so
        /// ExpirationsStrikePricesList should be assigned before this list. A null value throws
        /// when Count is read.
        /// </summary>
        public ObservableCollection<DateTime> ExpirationsForUnderlying
        {
            get { return _expirationsForUnderlying; }
            set
            {
                if (!ReferenceEquals(_expirationsForUnderlying, value))
                {
                    _expirationsForUnderlying = value;
                    if (_expirationsForUnderlying.Count > 0)
                    {
                        {
                            Expiration = _expirationsForUnderlying[0];
                        }
                    }
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => ExpirationsForUnderlying));
                }
            }
        }

        /// <summary>
        /// The notification name here is "StrikePrices".
        /// </summary>
        public ObservableCollection<double> StrikePricesForUnderlying
        {
            get { return _strikePrices; }
            set
            {
                if (!ReferenceEquals(_strikePrices, value))
                {
                    _strikePrices = value;
                    RaisePropertyChanged("StrikePrices");
                }
            }
        }

        public ObservableCollection<string> OptionTypes
        {
            // A new two-item list of "C" and "P" is built on every read. These are the only values
            // the OptionType setter accepts.
            get { return new ObservableCollection<string> {"C", "P"}; }
        }

        public ObservableCollection<string> Menu
        {
            get { return _menu; }
            set
            {
                if (!ReferenceEquals(_menu, value))
                {
                    _menu = value;
                    RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => Menu));
                }
            }
        }

        /// <summary>
        /// Any non-null value is stored and passed straight to OnLink. There is no equality check,
        /// so assigning the same action again runs it again. Null is ignored and changes nothing.
        /// No PropertyChanged is raised.
        /// </summary>
        public string UserAction
        {
            get { return _action; }
            set
            {
                if (value != null)
                {
                    _action = value;
                    OnLink(value);
                }
            }
        }
    }
}
