/*
 * Holds one account's inputs and its options positions, and fills them through a chain of
 * callbacks from remote services. The inputs are the underlying symbol and quote, two target
 * prices, a volatility change and an evaluation date. GetOptionsSummury stores a caller callback
 * and requests the account's summary XML. Its reply, UpdateOptionSummury, moves the parsed
 * strategy rows and their legs into Pairings, works out display cost text per leg, per strategy
 * and for an appended Total row, then sends the analytics, quote and menu requests. The analytics
 * and quote replies come back as XML, are parsed, and are matched onto legs and strategy rows by
 * symbol, quantity and invested text. Pairings, Cost and _hasCostAvailable are shared by these
 * steps, so GetOptionsSummury has to start the chain before the other methods have rows to work
 * on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

using Tellevex.OptionsCalculator.BusinessLogic.Services;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.OptionsCalculator.Services.Interface;

using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Services.Logging;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    /// <summary>
    /// Represents a single account of Account Table
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Account : ViewModelValidationBase
    {
        #region Properties

        /// <summary>
        /// MEF-injected logger, used in this class only by UpdateQuote to record an exception
        /// raised while matching quotes to a leg.
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        [Import(typeof(OptionsCalculatorViewModel))]
        public OptionsCalculatorViewModel OptionsCalculatorViewModel { get; set; }

        /// <summary>
        /// Takes the analytics requests built by GetAnalytics and GetAnalyticsForAccount and
        /// replies asynchronously through UpdateAnalytics and UpdateAnalyticsForTotal.
        /// </summary>
        [Import(typeof(IDalbeBexServices))]
        public IDalbeBexServices DalbeBexServices { get; set; }

        /// <summary>
        /// Supplies the options summary XML for AccountNumber; the reply goes to
        /// UpdateOptionSummury.
        /// </summary>
        [Import(typeof(IOltxServices))]
        public IOltxServices OltxServices { get; set; }

        /// <summary>
        /// Parses every XML reply this class receives: the options summary, both kinds of
        /// analytics, and quotes.
        /// </summary>
        [Import(typeof(IXmlDataExtractor))]
        public IXmlDataExtractor XmlDataExtractor { get; set; }

        /// <summary>
        /// Receives the comma-separated symbol list from GetQuote and replies into UpdateQuote.
        /// </summary>
        [Import(typeof(IActiveQuoteServices))]
        public IActiveQuoteServices ActiveQuoteServices { get; set; }

        public int OrderNumber { get; set; }
        /// <summary>
        /// Key sent to the options summary service in GetOptionsSummury.
        /// </summary>
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }

        public string Type { get; set; }
        public double NetWorth { get; set; }
        /// <summary>
        /// Passed to the summary parser and stamped on every order and leg as UlSymbol; in
        /// GetQuote, legs whose Symbol equals it take this account's Bid and Ask instead of being
        /// quoted.
        /// </summary>
        public string Underlying { get; set; }
        /// <summary>
        /// Target price 1
        /// </summary>
        public double Target1 { get; set; }

        /// <summary>
        /// Target price 2
        /// </summary>
        public double Target2 { get; set; }

        /// <summary>
        /// Vol change by %
        /// </summary>
        public double PercentageChangeInVolatility { get; set; }

        /// <summary>
        /// Evaluation date
        /// </summary>
        public DateTime EvaluationDate { get; set; }

        /// <summary>
        /// Underlying's bid
        /// </summary>
        public double Bid { get; set; }

        /// <summary>
        /// Underlying's ask
        /// </summary>
        public double Ask { get; set; }

        /// <summary>
        /// Underlying's last
        /// </summary>
        public double Last { get; set; }

        /// <summary>
        /// Cost
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// SecurityType
        /// </summary>
        public string SecurityType { get; set; }

        /// <summary>
        /// Set by UpdateOptionSummury just before each call to the stored callback: true when the
        /// summary could not be parsed or held no pairings, false otherwise, so the caller can
        /// decide whether to drop the account.
        /// </summary>
        public bool Delete { get; set; }
        public bool Processed { get; set; }
        /// <summary>
        /// False after construction; GetAnalytics sets it true as soon as it starts building a
        /// request, even if no request ends up being sent.
        /// </summary>
        public bool IsUpdatedAnalytics { get; set; }

        /// <summary>
        /// When false, the constructor seeds Pairings with a sample strategy row.
        /// </summary>
        private bool _enableSimulatedPositions = true;

        private bool _isExpandedInitially;
        /// <summary>
        /// Raises the change notification on every set, including when the value is unchanged.
        /// </summary>
        public bool IsExpandedInitially {
            get { return _isExpandedInitially; }
            set {
                _isExpandedInitially = value;
                RaisePropertyChanged("IsExpandedInitially");
            }
        }

        /// <summary>
        /// Top-level rows of the account: each strategy Order keeps its legs in StrategyLegs, and
        /// UpdateOptionSummury appends a Total row after them. The setter notifies only when a
        /// different collection is assigned; adding rows is reported by the collection itself.
        /// </summary>
        private ObservableCollection<Order> _pairings;
        public ObservableCollection<Order> Pairings {
            get { return _pairings; }
            set {
                if(_pairings != value) {
                    _pairings = value;
                    RaisePropertyChanged("Pairings");
                }
            }
        }
        /// <summary>
        /// Account-wide flag cleared by the first leg without a usable cost. Nothing in this class
        /// sets it back to true once it is false, so it stays false for the life of this instance.
        /// </summary>
        private bool _hasCostAvailable = true;
        #endregion

        #region Constructor
        /// <summary>
        /// NonShared MEF creation gives each account its own instance, so Pairings, Cost and the
        /// flags are never shared between accounts.
        /// </summary>
        public Account()
        {
            //Initially this must be NaN & then after calling GetOptionsSummury we will decide what has to be shown in "Cost" screen.
            Cost = double.NaN;
            IsUpdatedAnalytics = false;
            Pairings = new ObservableCollection<Order>();

            //Just for testing purpose only.
            if(!_enableSimulatedPositions) {
                // Sample strategy row holding one SubTotal leg and a single menu entry.
                var strategyOrder = new Order {
                    StrategyName = "Simulated Strategy",
                    StrategyFullName = "Simulated Strategy",
                    RowType = StrategyRowType.Strategy,
                    IsPaired = true,
                    StrategyLegs = new ObservableCollection<Order>(),
                    Menu = new ObservableCollection<String> {
                    "Go to P/L Calculator"
                }
                };

                var subTotalOrder = new Order {
                    RowType = StrategyRowType.SubTotal,
                    IsPaired = false
                };
                strategyOrder.StrategyLegs.Add(subTotalOrder);
                Pairings.Add(strategyOrder);
            }

        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds one comma-joined symbol list from the legs of every strategy row, skipping Total,
        /// SubTotal and LinkID rows. Example: legs "A", the underlying, and "B" give "A,B", and the
        /// underlying leg gets the account's Bid and Ask directly.
        /// </summary>
        public void GetQuote()
        {
            string quoteSymbols = string.Empty;
            foreach(Order element in Pairings) {
                if(element.RowType != StrategyRowType.Total && element.RowType != StrategyRowType.SubTotal && element.RowType != StrategyRowType.LinkID) {
                    foreach(Order leg in element.StrategyLegs) {
                        if(leg.Symbol != Underlying) {
                            if(string.IsNullOrEmpty(quoteSymbols)) {
                                quoteSymbols = leg.Symbol;
                            } else {
                                if((quoteSymbols != leg.Symbol ||
                                   quoteSymbols != string.Format("{0},", leg.Symbol) ||
                                   quoteSymbols != string.Format(",{0},", leg.Symbol))) {
                                    quoteSymbols = string.Format("{0},{1}", quoteSymbols, leg.Symbol);
                                }
                            }
                        } else {
                            leg.Bid = Bid;
                            leg.Ask = Ask;
                        }
                    }
                }
            }
            // No request is sent when there are no legs or every leg is the underlying.
            if(!string.IsNullOrEmpty(quoteSymbols)) {
                var parameters = new Parameters {
                    Symbols = quoteSymbols
                };
                // Asynchronous; the quotes arrive in UpdateQuote.
                ActiveQuoteServices.GetScriptData(UpdateQuote, parameters);
            }
        }

        /// <summary>
        /// Gives each row a context menu from TradeTicket.getMenu by strategy name, adds "Go to P/L
        /// Calculator", then removes entries that do not apply to that strategy. It reads leg
        /// counts and row types, so it needs all rows and legs in place.
        /// </summary>
        public void GetMenu()
        {
            foreach(Order element in Pairings) {
                ObservableCollection<string> strategyMenu = TradeTicket.getMenu(element.StrategyName);
                strategyMenu.Add("Go to P/L Calculator");
                // Unpaired, Convertible Hedge and Short vs Box rows lose the calculator entry that
                // was just added.
                if(element.StrategyName == "Unpaired") {
                    if(strategyMenu.Contains("Go to P/L Calculator")) {
                        strategyMenu.Remove("Go to P/L Calculator");
                    }
                }
                if(element.StrategyName == "Convertible Hedge") {
                    if(strategyMenu.Contains("Go to P/L Calculator")) {
                        strategyMenu.Remove("Go to P/L Calculator");
                    }
                    // Reads StrategyLegs[1], so a Convertible Hedge row must have at least two
                    // legs. "Roll" survives only when that second leg is a Spread with OptionType
                    // "C".
                    if(element.StrategyLegs[1].RowType == StrategyRowType.Spread && element.StrategyLegs[1].OptionType != "C" || element.StrategyLegs[1].RowType != StrategyRowType.Spread) {
                        if(strategyMenu.Contains("Roll")) {
                            strategyMenu.Remove("Roll");
                        }
                    }
                }
                if(element.StrategyName == "Covered Call") {
                    // "Close Strategy" is removed when the legs are not exactly two with a UL
                    // first and, in addition, there are at most two legs or the first leg is UL.
                    // Example: three legs with UL first removes it; three legs with an option
                    // first keeps it; two legs with an option first removes it.
                    if(element.StrategyLegs.Count != 2 || element.StrategyLegs[0].RowType != StrategyRowType.UL) {
                        if(element.StrategyLegs.Count <= 2 || element.StrategyLegs[0].RowType == StrategyRowType.UL) {
                            if(strategyMenu.Contains("Close Strategy")) {
                                strategyMenu.Remove("Close Strategy");
                            }
                        }
                    }
                }
                if(element.StrategyName == "Covered Put") {
                    // "Cover Stock" is kept only when the row has exactly two legs and the first
                    // is UL.
                    if(element.StrategyLegs.Count != 2 || element.StrategyLegs[0].RowType != StrategyRowType.UL) {
                        if(strategyMenu.Contains("Cover Stock"))
                            strategyMenu.Remove("Cover Stock");
                    }
                }
                if(element.StrategyName == "Short vs Box") {
                    if(strategyMenu.Contains("Go to P/L Calculator")) {
                        strategyMenu.Remove("Go to P/L Calculator");
                    }
                }
                element.Menu = strategyMenu;
                // Every method here that walks StrategyLegs either skips the Total row or requires
                // IsPaired, which the Total row lacks; the Total row is built without StrategyLegs
                // being set.
                if(element.RowType != StrategyRowType.Total) {
                    foreach(Order leg in element.StrategyLegs) {
                        if(leg.RowType == StrategyRowType.Option || leg.RowType == StrategyRowType.Stock) {
                            if(!string.IsNullOrEmpty(leg.Quantity)) {
                                // A "-" anywhere in the quantity text marks a short position.
                                // Example: "-2" on an option leg gives the ShortOption menu; "3"
                                // on a stock leg gives LongStock.
                                if(leg.Quantity.IndexOf("-") >= 0) {
                                    if(leg.RowType == StrategyRowType.Option) {
                                        leg.Menu = TradeTicket.getMenu("ShortOption");
                                        leg.Menu.Add("Go to P/L Calculator");
                                    } else {
                                        leg.Menu = TradeTicket.getMenu("ShortStock");
                                        leg.Menu.Add("Go to P/L Calculator");
                                    }
                                } else {
                                    if(leg.RowType == StrategyRowType.Option) {
                                        leg.Menu = TradeTicket.getMenu("LongOption");
                                        leg.Menu.Add("Go to P/L Calculator");
                                    } else {
                                        leg.Menu = TradeTicket.getMenu("LongStock");
                                        leg.Menu.Add("Go to P/L Calculator");
                                    }
                                }
                            }
                        } else {
                            // Other legs, such as spreads, get the menu for their own StrategyName
                            // and no calculator entry; legs with no name keep their current menu.
                            if(!string.IsNullOrEmpty(leg.StrategyName))
                                leg.Menu = TradeTicket.getMenu(leg.StrategyName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums CostNumeric over every non-SubTotal leg of every non-Total row and writes the sum
        /// to each Total row. One NaN leg makes the whole sum NaN, which shows as "--".
        /// </summary>
        public void ReCalculateCost()
        {
            double accountCost = 0;
            foreach(Order order in Pairings) {
                if(order.RowType == StrategyRowType.Total)
                    continue;
                foreach(Order leg in order.StrategyLegs) {
                    if(leg.RowType == StrategyRowType.SubTotal)
                        continue;
                    accountCost = accountCost + leg.CostNumeric;
                }
            }
            foreach(Order order in Pairings) {
                if(order.RowType == StrategyRowType.Total) {
                    order.CostNumeric = accountCost;
                    if(double.IsNaN(order.CostNumeric)) {
                        order.Cost = "--";
                    } else if(order.CostNumeric == 0) {
                        order.Cost = "--";
                    } else {
                        if(accountCost > 0) {
                            // A positive sum is shown as credit and a negative one as debit. No
                            // number format is applied here, so 1234.5 shows as "$1234.5cr".
                            order.Cost = string.Format("${0}cr", Math.Abs(accountCost));
                        } else if(accountCost < 0) {
                            order.Cost = string.Format("${0}dr", Math.Abs(accountCost));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one analytics request from parallel comma-separated lists. Each slot of calcTypes
        /// lines up with a slot of evalDates, volChanges and ulPrices: IV and Greeks use today with
        /// no vol change, ProbProfit uses the evaluation date with the vol change, and TheoPL uses
        /// the evaluation date at a target price.
        /// </summary>
        public void GetAnalytics()
        {
            IsUpdatedAnalytics = true;
            var symbols = string.Empty;
            var quantity = string.Empty;
            var invested = string.Empty;
            var calcTypes = "IV,Greeks,ProbProfit,TheoPL";
            var evalDates = string.Format("Today,Today,{0},{0}", EvaluationDate.ToString("MM/dd/yyyy"));
            // Invariant culture keeps "." as the decimal mark, so commas act only as list
            // separators.
            var volChanges = string.Format("0,0,{0},0", PercentageChangeInVolatility.ToString(CultureInfo.InvariantCulture));
            var ulPrices = string.Empty;
            // With only one target set, the single TheoPL slot uses whichever target is set.
            // Example: Target1 0 and Target2 60 give "Last,Last,Last,60". With both at zero the
            // slot gets 0.
            if(Target1 == 0 || Target2 == 0) {
                if(Target1 > 0) {
                    ulPrices = string.Format("Last,Last,Last,{0}", Target1.ToString(CultureInfo.InvariantCulture));
                } else {
                    ulPrices = string.Format("Last,Last,Last,{0}", Target2.ToString(CultureInfo.InvariantCulture));
                }

            } else {
                // With both targets set, a fifth slot is added: a second TheoPL at Target2 with no
                // vol change.
                calcTypes = "IV,Greeks,ProbProfit,TheoPL,TheoPL";
                evalDates = string.Format("Today,Today,{0},{0},{0}", EvaluationDate.ToString("MM/dd/yyyy"));
                volChanges = string.Format("0,0,{0},0,0", PercentageChangeInVolatility.ToString(CultureInfo.InvariantCulture));
                ulPrices = string.Format("Last,Last,Last,{0},{1}", Target1.ToString(CultureInfo.InvariantCulture), Target2.ToString(CultureInfo.InvariantCulture));
            }
            // Each usable leg of a paired row is added twice: alone, as a comma item, and again
            // inside a pipe-joined item for the whole strategy. Example: legs A qty "1" cost -100
            // and B qty "-1" cost 40 give symbols "A,B,A|B", quantity "1,-1,1|-1" and invested
            // "100,-40,100|-40".
            foreach(Order order in Pairings) {
                if(order.RowType == StrategyRowType.Total)
                    continue;
                // Every non-Total row gets the evaluation date, paired or not.
                order.EvaluationDate = EvaluationDate;
                if(order.IsPaired) {
                    var legSymbols = string.Empty;
                    var legQuantity = string.Empty;
                    var legCost = string.Empty;
                    foreach(Order leg in order.StrategyLegs) {
                        // Stamped before the SubTotal check, so SubTotal legs also receive the
                        // date.
                        leg.EvaluationDate = EvaluationDate;
                        if(leg.RowType == StrategyRowType.SubTotal)
                            continue;
                        // Legs without a symbol or a quantity appear in neither the single items
                        // nor the strategy item.
                        if(string.IsNullOrEmpty(leg.Symbol) || string.IsNullOrEmpty(leg.Quantity))
                            continue;
                        if(symbols == string.Empty) {
                            symbols = leg.Symbol;
                            quantity = leg.Quantity;
                            // Invested is the cost with its sign flipped. A NaN cost leaves an
                            // empty slot in the single-leg list but becomes "0" in the pipe-joined
                            // strategy list; UpdateAnalytics builds the same two forms when
                            // matching.
                            if (!double.IsNaN(leg.CostNumeric))
                            {
                                var cost = -1 * leg.CostNumeric;
                                invested = cost.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                invested = string.Empty;
                            }
                        } else {
                            symbols = symbols + "," + leg.Symbol;
                            quantity = quantity + "," + leg.Quantity;
                            if (!double.IsNaN(leg.CostNumeric))
                            {
                                invested = string.Format("{0},{1}", invested, (-1 * leg.CostNumeric).ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                invested = string.Format("{0},{1}", invested, string.Empty);
                            }
                        }

                        if(legSymbols == string.Empty) {
                            legSymbols = leg.Symbol;
                            legQuantity = leg.Quantity;
                            legCost = !double.IsNaN(leg.CostNumeric) ? (-1 * leg.CostNumeric).ToString(CultureInfo.InvariantCulture) : "0";
                        } else {
                            legSymbols = string.Format("{0}|{1}", legSymbols, leg.Symbol);
                            legQuantity = string.Format("{0}|{1}", legQuantity, leg.Quantity);
                            legCost = string.Format("{0}|{1}", legCost, (!double.IsNaN(leg.CostNumeric) ? (-1 * leg.CostNumeric).ToString(CultureInfo.InvariantCulture) : "0"));
                        }

                    }
                    // The strategy's pipe-joined item is appended after that strategy's single-leg
                    // items.
                    if(!string.IsNullOrEmpty(legSymbols) && !string.IsNullOrEmpty(legQuantity)) {
                        if(symbols == string.Empty) {
                            symbols = legSymbols;
                            quantity = legQuantity;
                            if(!string.IsNullOrEmpty(legCost)) {
                                invested = legCost;
                            } else {
                                invested = "0";
                            }
                        } else {
                            symbols = symbols + "," + legSymbols;
                            quantity = quantity + "," + legQuantity;
                            invested = string.Format("{0},{1}", invested, (!string.IsNullOrEmpty(legCost) ? legCost : "0"));
                        }
                    }
                }
            }
            // Nothing is sent unless all three lists are non-empty.
            if(!string.IsNullOrEmpty(symbols) && !string.IsNullOrEmpty(quantity) && !string.IsNullOrEmpty(invested)) {
                var parameters = new Parameters {
                    Symbols = symbols.Replace("-", string.Empty),
                    QuantityForAnalytics = quantity,
                    InvestedForAnalytics = invested,
                    CalcTypeForAnalytics = calcTypes,
                    EvalDateForAnalytics = evalDates,
                    VolatilitiesForAnalytics = volChanges,
                    UlPricesForAnalytics = ulPrices
                };
                // The reply arrives in UpdateAnalytics, which fills the legs and strategy rows.
                DalbeBexServices.GetAnalytics(UpdateAnalytics, parameters);
            }
        }

        /// <summary>
        /// Same settings as GetAnalytics, but the request holds only the pipe-joined item of each
        /// paired strategy, and the reply goes to UpdateAnalyticsForTotal, which fills only the
        /// Total row. It does not touch IsUpdatedAnalytics or the legs' dates.
        /// </summary>
        public void GetAnalyticsForAccount()
        {
            var symbols = string.Empty;
            var quantity = string.Empty;
            var invested = string.Empty;
            var calcTypes = "IV,Greeks,ProbProfit,TheoPL";
            var evalDates = string.Format("Today,Today,{0},{0}", EvaluationDate.ToString("MM/dd/yyyy"));
            var volChanges = string.Format("0,0,{0},0", PercentageChangeInVolatility.ToString(CultureInfo.InvariantCulture));
            var ulPrices = string.Empty;
            if(Target1 == 0 || Target2 == 0) {
                // Same target choice as in GetAnalytics: Target1 if it is positive, otherwise
                // Target2.
                ulPrices = string.Format("Last,Last,Last,{0}", Target1 > 0 ? Target1.ToString(CultureInfo.InvariantCulture) : Target2.ToString(CultureInfo.InvariantCulture));
            } else {
                calcTypes = "IV,Greeks,ProbProfit,TheoPL,TheoPL";
                evalDates = string.Format("Today,Today,{0},{0},{0}", EvaluationDate.ToString("MM/dd/yyyy"));
                volChanges = string.Format("0,0,{0},0,0", PercentageChangeInVolatility.ToString(CultureInfo.InvariantCulture));
                ulPrices = string.Format("Last,Last,Last,{0},{1}", Target1.ToString(CultureInfo.InvariantCulture), Target2.ToString(CultureInfo.InvariantCulture));
            }
            foreach(Order order in Pairings) {
                if(order.RowType == StrategyRowType.Total) {
                    order.EvaluationDate = EvaluationDate;
                    continue;
                }
                if(order.IsPaired) {
                    var legSymbols = string.Empty;
                    var legQuantity = string.Empty;
                    var legCost = string.Empty;
                    foreach(Order leg in order.StrategyLegs) {
                        if(leg.RowType == StrategyRowType.SubTotal)
                            continue;
                        if(string.IsNullOrEmpty(leg.Symbol) || string.IsNullOrEmpty(leg.Quantity))
                            continue;
                        if(legSymbols == string.Empty) {
                            legSymbols = leg.Symbol;
                            legQuantity = leg.Quantity;
                            legCost = !double.IsNaN(leg.CostNumeric) ? (-1 * leg.CostNumeric).ToString(CultureInfo.InvariantCulture) : "0";

                        } else {
                            legSymbols = string.Format("{0}|{1}", legSymbols, leg.Symbol);
                            legQuantity = string.Format("{0}|{1}", legQuantity, leg.Quantity);
                            legCost = string.Format("{0}|{1}", legCost, (!double.IsNaN(leg.CostNumeric) ? (-1 * leg.CostNumeric).ToString(CultureInfo.InvariantCulture) : "0"));

                        }

                    }
                    if(!string.IsNullOrEmpty(legSymbols) && !string.IsNullOrEmpty(legQuantity)) {
                        if(symbols == string.Empty) {
                            symbols = legSymbols;
                            quantity = legQuantity;
                            invested = !string.IsNullOrEmpty(legCost) ? legCost : "0";
                        } else {
                            symbols = symbols + "," + legSymbols;
                            quantity = quantity + "," + legQuantity;
                            invested = string.Format("{0},{1}", invested, (!string.IsNullOrEmpty(legCost) ? legCost : "0"));
                        }
                    }
                }
            }
            if(!string.IsNullOrEmpty(symbols) && !string.IsNullOrEmpty(quantity) && !string.IsNullOrEmpty(invested)) {
                var parameters = new Parameters {
                    Symbols = symbols.Replace("-", string.Empty),
                    QuantityForAnalytics = quantity,
                    InvestedForAnalytics = invested,
                    CalcTypeForAnalytics = calcTypes,
                    EvalDateForAnalytics = evalDates,
                    VolatilitiesForAnalytics = volChanges,
                    UlPricesForAnalytics = ulPrices
                };
                DalbeBexServices.GetAnalytics(UpdateAnalyticsForTotal, parameters);
            }
        }

        /// <summary>
        /// Caller callback stored by GetOptionsSummury. UpdateOptionSummury invokes it with this
        /// account on each outcome: success, empty summary, or unparseable reply.
        /// </summary>
        private Action<Account> _updateAccounts;

        /// <summary>
        /// Starts the whole chain. The callback is stored before the request goes out, so it is in
        /// place when the reply arrives.
        /// </summary>
        public void GetOptionsSummury(Action<Account> update)
        {
            _updateAccounts = update;
            OltxServices.GetOptionsSummuryForAccount(UpdateOptionSummury, AccountNumber);
        }

        /// <summary>
        /// Clears every analytics text on each row, and on the legs of paired rows, so stale values
        /// disappear before new replies arrive. Costs and quotes are left as they are.
        /// </summary>
        public void ResetAnalytics()
        {
            foreach(Order order in Pairings) {
                order.Delta = string.Empty;
                order.Gamma = string.Empty;
                order.Vega = string.Empty;
                order.Rho = string.Empty;
                order.Theta = string.Empty;
                order.TheroticalProfitForTarget1 = string.Empty;
                order.TheroticalProfitForTarget2 = string.Empty;
                order.ProfitProbability = string.Empty;
                order.Iv = string.Empty;
                if(order.IsPaired) {
                    foreach(Order leg in order.StrategyLegs) {
                        leg.Delta = string.Empty;
                        leg.Gamma = string.Empty;
                        leg.Vega = string.Empty;
                        leg.Rho = string.Empty;
                        leg.Theta = string.Empty;
                        leg.TheroticalProfitForTarget1 = string.Empty;
                        leg.TheroticalProfitForTarget2 = string.Empty;
                        leg.ProfitProbability = string.Empty;
                        leg.Iv = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the summary into a temporary Account and moves its strategy rows into this
        /// account's Pairings. Rows are appended; nothing here clears Pairings first.
        /// </summary>
        private void UpdateOptionSummury(string optionsSummuryDataXml)
        {
            var account = XmlDataExtractor.ParseOltxOptionsSummuryDataXml(optionsSummuryDataXml, Underlying);
            if(account != null) {
                if(account.Pairings.Count > 0) {
                    Delete = false;
                    //Update the Accounts basically for ViewAll so that based on the option only legs will be shown.
                    _updateAccounts(this);

                    // Cost starts as NaN from the constructor and is reset to 0 here so that leg
                    // costs can be added to it.
                    Cost = 0;
                    foreach(Order order in account.Pairings) {
                        order.EvaluationDate = EvaluationDate;
                        order.UlSymbol = Underlying;
                        order.UlBid = Bid;
                        order.UlAsk = Ask;
                        order.UlLast = Last;
                        bool isStrategyHaveCost = true;

                        //SubTotal's cost is basically for an individual Strategy.
                        order.CostNumeric = 0;
                        // The legs are taken off the row and added back one by one after their
                        // cost fields are set; the row itself is already in Pairings by then.
                        ObservableCollection<Order> legs = order.StrategyLegs;
                        order.StrategyLegs = new ObservableCollection<Order>();
                        Pairings.Add(order);
                        foreach(Order leg in legs) {
                            leg.EvaluationDate = EvaluationDate;
                            leg.UlSymbol = Underlying;
                            leg.UlBid = Bid;
                            leg.UlAsk = Ask;
                            leg.UlLast = Last;
                            //Here "N" has been added apart from "Y" & null because in XML "N" is showing instead of null.
                            if(string.IsNullOrEmpty(leg.TasConversionStatus) || leg.TasConversionStatus.ToUpper() == "N") {
                                if(string.IsNullOrEmpty(leg.LegIntradayIndicator) || leg.LegIntradayIndicator.ToUpper() == "FALSE") {
                                    leg.FormatFlag = "1";
                                } else if(leg.LegIntradayIndicator.ToUpper() == "TRUE") {
                                    leg.FormatFlag = "2";
                                }
                            } else if(leg.TasConversionStatus.ToUpper() == "Y") {
                                if(string.IsNullOrEmpty(leg.LegIntradayIndicator) || leg.LegIntradayIndicator.ToUpper() == "FALSE") {
                                    leg.FormatFlag = "1";
                                } else if(leg.LegIntradayIndicator.ToUpper() == "TRUE") {
                                    leg.FormatFlag = "2";
                                }
                            }

                            // CbUnavail is chosen by the first matching rule: "4" when cost basis
                            // data is marked FALSE, "1" when PositionNigo is Y or the match code
                            // is "2", "2" when the match code is "1", "3" when the basis type is
                            // empty or UNKNOWN; otherwise it is unchanged. ToUpper is called
                            // directly on CostBasisDataAvaliable and PositionNigo, so both must be
                            // non-null.
                            if(leg.CostBasisDataAvaliable.ToUpper() == "FALSE") {
                                leg.CbUnavail = "4";
                            } else if(leg.PositionNigo.ToUpper() == "Y" || leg.CbaMatchCode == "2") {
                                leg.CbUnavail = "1";
                            } else if(leg.CbaMatchCode == "1") {
                                leg.CbUnavail = "2";
                            } else if(string.IsNullOrEmpty(leg.BasisType) || leg.BasisType.ToUpper() == "UNKNOWN")
                                leg.CbUnavail = "3";
                            double positionBasis;
                            // A PositionBasis that does not parse as a number sets CostBasisInd to
                            // "1", which later shows the cost as "--".
                            if(!Double.TryParse(leg.PositionBasis, out positionBasis)) {
                                leg.CostBasisInd = "1";
                            } else {

                                // For FormatFlag "1" or "3", CbUnavail "1" or "2" is copied into
                                // CostBasisInd and other values leave it alone. For other flags,
                                // "4" is copied, and otherwise the conversion status gives "5"
                                // (empty or N) or "6" (Y).
                                if(leg.FormatFlag == "1" || leg.FormatFlag == "3") {
                                    switch(leg.CbUnavail) {
                                        case "1":
                                            leg.CostBasisInd = "1";
                                            break;
                                        case "2":
                                            leg.CostBasisInd = "2";
                                            break;

                                    }
                                } else {
                                    if(leg.CbUnavail == "4") {
                                        leg.CostBasisInd = "4";
                                    } else if(string.IsNullOrEmpty(leg.TasConversionStatus) || leg.TasConversionStatus.ToUpper() == "N") {
                                        leg.CostBasisInd = "5";
                                    } else if(leg.TasConversionStatus.ToUpper() == "Y") {
                                        leg.CostBasisInd = "6";
                                    }
                                }
                            }
                            // Only a leg whose CostBasisInd is still "0" after the steps above
                            // shows a cost. Example: CostNumeric -1234.5 shows as "$1,234.50dr". A
                            // zero or NaN cost, or any other indicator, shows "--", sets
                            // CostNumeric to NaN and clears both cost flags.
                            if(leg.CostBasisInd == "0") {
                                if(double.IsNaN(leg.CostNumeric)) {
                                    leg.Cost = "--";
                                    leg.CostNumeric = double.NaN;
                                    //Set flag false for Account cost to show "--" for Account Cost.
                                    _hasCostAvailable = false;

                                    //Set flag false to show "--" for Strategy Cost.
                                    isStrategyHaveCost = false;
                                } else if(leg.CostNumeric == 0) {
                                    leg.Cost = "--";
                                    leg.CostNumeric = double.NaN;
                                    //Set flag false for Account cost to show "--" for Account Cost.
                                    _hasCostAvailable = false;

                                    //Set flag false to show "--" for Strategy Cost.
                                    isStrategyHaveCost = false;
                                } else {
                                    if(leg.CostNumeric > 0) {
                                        leg.Cost = string.Format("${0:0,0.00}cr", Math.Abs(leg.CostNumeric));
                                    } else if(leg.CostNumeric < 0) {
                                        leg.Cost = string.Format("${0:0,0.00}dr", Math.Abs(leg.CostNumeric));
                                    }
                                    //Cost is basically"0" initially hence the value will be added from zero.
                                    if(_hasCostAvailable) {
                                        Cost = Cost + leg.CostNumeric;
                                        _hasCostAvailable = true;
                                    }
                                    
                                    // The strategy cost likewise sums only until its first leg
                                    // without a cost. That leg also makes the strategy show "--"
                                    // below.
                                    if(isStrategyHaveCost) {
                                        order.CostNumeric = order.CostNumeric + leg.CostNumeric;
                                        isStrategyHaveCost = true;
                                    }
                                }
                            } else {
                                leg.Cost = "--";
                                leg.CostNumeric = double.NaN;
                                //Set flag false for Account cost to show "--" for Account Cost.
                                _hasCostAvailable = false;

                                //Set flag false to show "--" for Strategy Cost.
                                isStrategyHaveCost = false;
                            }
                            order.StrategyLegs.Add(leg);
                        }

                        // A strategy total of exactly zero is shown as "--" with a NaN
                        // CostNumeric, the same as a missing cost.
                        if(isStrategyHaveCost) {
                            //We need it because cost is getting appended with the value after initializing it "0" hence here we are checking with zero.
                            if(double.IsNaN(order.CostNumeric)) {
                                //Here we are setting it "--" because previously cost might have some value if we don't do it means for 2nd account it will show the 1st Account's cost. 
                                order.Cost = "--";
                                order.CostNumeric = double.NaN;

                            } else if(order.CostNumeric == 0) {
                                order.Cost = "--";
                                order.CostNumeric = double.NaN;
                            } else {
                                if(order.CostNumeric > 0) {
                                    order.Cost = string.Format("${0:0,0.00}cr", Math.Abs(order.CostNumeric));
                                } else if(order.CostNumeric < 0) {
                                    order.Cost = string.Format("${0:0,0.00}dr", Math.Abs(order.CostNumeric));
                                }
                            }
                        } else {
                            //If no cost is available for the legs of a strategy then show the Cost field as "--" for a strategy
                            order.Cost = "--";
                            order.CostNumeric = double.NaN;
                        }
                    }
                    //Total is basically for all the strategies combined.
                    var accountOrder = new Order {
                        StrategyName = "Total",
                        StrategyFullName = "Total",
                        RowType = StrategyRowType.Total,
                        EvaluationDate = EvaluationDate,
                        IsPaired = false
                    };
                    // When any leg lacked a cost, the Total row's Cost and CostNumeric are not set
                    // here at all.
                    if(_hasCostAvailable) {
                        //Initially Cost has been set "NaN" only for cost calculation purpose. Hence this check has been applicable.
                        //for showing "--" for Total(account cost).
                        if(double.IsNaN(Cost)) {
                            accountOrder.Cost = "--";
                            accountOrder.CostNumeric = double.NaN;
                        } else if(Cost == 0) {
                            accountOrder.Cost = "--";
                            accountOrder.CostNumeric = double.NaN;
                        } else {
                            accountOrder.CostNumeric = Cost;
                            if(Cost > 0) {
                                accountOrder.Cost = string.Format("${0:0,0.00}cr", Math.Abs(accountOrder.CostNumeric));
                            } else if(Cost < 0) {
                                accountOrder.Cost = string.Format("${0:0,0.00}dr", Math.Abs(accountOrder.CostNumeric));
                            }
                        }
                    }
                    Pairings.Add(accountOrder);
                    // All four requests go out only after Pairings, including the Total row, is
                    // complete. The two analytics replies and the quote reply can arrive in any
                    // order.
                    GetAnalytics();
                    GetAnalyticsForAccount();
                    GetQuote();
                    GetMenu(); //Calling this method after all Orders are available.
                } else {
                    // The summary parsed but held no strategies, so the account is flagged for
                    // removal.
                    Delete = true;
                    _updateAccounts(this);
                }
            } else {
                // The summary could not be parsed, so the account is flagged for removal the same
                // way.
                Delete = true;
                _updateAccounts(this);
            }
        }

        /// <summary>
        /// Fills only the Total row from the account-level parse. Greeks are written with two
        /// decimals. P/L and probability are written only when the Total's CostNumeric is a number;
        /// otherwise they show "--". A P/L of exactly zero matches neither sign branch, so the
        /// earlier text stays.
        /// </summary>
        private void UpdateAnalyticsForTotal(String analyticsDataXml)
        {
            var parsedAnalyticData = XmlDataExtractor.ParseLPAnalyticalDataXmlForAccount(analyticsDataXml, Target1, Target2);
            if(parsedAnalyticData != null) {
                foreach(Order order in Pairings) {
                    if(order.RowType == StrategyRowType.Total) {
                        order.EvaluationDate = EvaluationDate;

                        order.Delta = parsedAnalyticData.Delta.ToString("0.00");
                        order.Gamma = parsedAnalyticData.Gamma.ToString("0.00");
                        order.Vega = parsedAnalyticData.Vega.ToString("0.00");
                        order.Rho = parsedAnalyticData.Rho.ToString("0.00");
                        order.Theta = parsedAnalyticData.Theta.ToString("0.00");
                        if(!double.IsNaN(order.CostNumeric)) {
                            if(parsedAnalyticData.TheoreticalPnlAtVal1 > 0) {
                                order.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}cr", Math.Abs(parsedAnalyticData.TheoreticalPnlAtVal1));
                            } else if(parsedAnalyticData.TheoreticalPnlAtVal1 < 0) {
                                order.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}dr", Math.Abs(parsedAnalyticData.TheoreticalPnlAtVal1));
                            }
                            // With no second target, the second P/L column shows "--".
                            if(Target2 != 0) {
                                if(parsedAnalyticData.TheoreticalPnlAtVal2 > 0) {
                                    order.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}cr", Math.Abs(parsedAnalyticData.TheoreticalPnlAtVal2));
                                } else if(parsedAnalyticData.TheoreticalPnlAtVal2 < 0) {
                                    order.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}dr", Math.Abs(parsedAnalyticData.TheoreticalPnlAtVal2));
                                }
                            } else {
                                order.TheroticalProfitForTarget2 = "--";
                            }
                            order.ProfitProbability = string.Format("{0:0.00}%", parsedAnalyticData.ProbabilityOfProfit);
                        } else {
                            order.TheroticalProfitForTarget1 = "--";
                            order.TheroticalProfitForTarget2 = "--";
                            order.ProfitProbability = "--";
                        }
                        order.Iv = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Matches each returned item back to a leg, and then to its strategy row, by comparing
        /// text. Matching relies on the parser reporting Symbol, Quantity and Invested in the same
        /// text form they were sent in GetAnalytics.
        /// </summary>
        private void UpdateAnalytics(string analyticsDataXml)
        {
            List<AnalyticData> parsedAnalyticData = XmlDataExtractor.ParseLPAnalyticalDataXml(analyticsDataXml, Target1, Target2);
            if(parsedAnalyticData != null) {
                foreach(Order order in Pairings) {
                    if(order.IsPaired) {
                        string strategySymbols = string.Empty;
                        string strategyQuantity = string.Empty;
                        string strategyInvested = string.Empty;
                        // Uses the same leg filter as GetAnalytics, so each leg looked up here is
                        // one that was sent.
                        foreach(Order leg in order.StrategyLegs.Where(leg => leg.RowType != StrategyRowType.SubTotal).Where(leg => (!string.IsNullOrEmpty(leg.Symbol)) && !string.IsNullOrEmpty(leg.Quantity))) {
                            var invested = string.Empty;
                            if(!double.IsNaN(leg.CostNumeric)) {
                                var cost = -1 * leg.CostNumeric;
                                invested = cost.ToString(CultureInfo.InvariantCulture);
                            }

                            // A leg matches when its symbol, with hyphens removed, and its
                            // quantity are equal, and the invested text is identical. Example:
                            // CostNumeric 40 must match Invested "-40"; a NaN cost matches an
                            // empty Invested.
                            foreach(AnalyticData analyticData in parsedAnalyticData.Where(item => item.Symbol == leg.Symbol.Replace("-", string.Empty) && item.Quantity == leg.Quantity)) {
                                if(analyticData.Invested == invested) {
                                    leg.Delta = analyticData.Delta.ToString("0.00");
                                    leg.Gamma = analyticData.Gamma.ToString("0.00");
                                    leg.Vega = analyticData.Vega.ToString("0.00");
                                    leg.Rho = analyticData.Rho.ToString("0.00");
                                    leg.Theta = analyticData.Theta.ToString("0.00");
                                    // An empty Invested means the leg had no cost, so its P/L and
                                    // probability show "--".
                                    if (!string.IsNullOrEmpty(analyticData.Invested) && !string.IsNullOrWhiteSpace(analyticData.Invested))
                                    {
                                        if (analyticData.TheoreticalPnlAtVal1 > 0)
                                        {
                                            leg.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}cr", Math.Abs(analyticData.TheoreticalPnlAtVal1));
                                        }
                                        else if (analyticData.TheoreticalPnlAtVal1 < 0)
                                        {
                                            leg.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}dr", Math.Abs(analyticData.TheoreticalPnlAtVal1));
                                        }
                                        if (Target2 != 0)
                                        {
                                            if (analyticData.TheoreticalPnlAtVal2 > 0)
                                            {
                                                leg.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}cr", Math.Abs(analyticData.TheoreticalPnlAtVal2));
                                            }
                                            else if (analyticData.TheoreticalPnlAtVal2 < 0)
                                            {
                                                leg.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}dr", Math.Abs(analyticData.TheoreticalPnlAtVal2));
                                            }
                                        }
                                        else
                                        {
                                            leg.TheroticalProfitForTarget2 = "--";
                                        }

                                        leg.ProfitProbability = string.Format("{0:0.00}%", analyticData.ProbabilityOfProfit);
                                    }
                                    else
                                    {
                                        leg.TheroticalProfitForTarget1 = "--";
                                        leg.TheroticalProfitForTarget2 = "--";
                                        leg.ProfitProbability = "--";
                                    }

                                    // IV is left blank for stock and UL legs.
                                    if(leg.RowType == StrategyRowType.UL || leg.RowType == StrategyRowType.Stock) {
                                        leg.Iv = string.Empty;
                                    } else {
                                        leg.Iv = string.Format("{0:0.00}", analyticData.Iv);
                                    }
                                }
                            }

                            // For the strategy key a missing cost becomes "0", as in the
                            // pipe-joined list that GetAnalytics sent.
                            if(invested == string.Empty) {
                                invested = "0";
                            }

                            if(strategySymbols == string.Empty) {
                                strategySymbols = leg.Symbol;
                                strategyQuantity = leg.Quantity;
                                strategyInvested = invested;
                            } else {
                                strategySymbols = string.Format("{0}|{1}", strategySymbols, leg.Symbol);
                                strategyQuantity = string.Format("{0}|{1}", strategyQuantity, leg.Quantity);
                                strategyInvested = string.Format("{0}|{1}", strategyInvested, invested);
                            }
                        }

                        // The strategy row matches the item whose symbols (hyphens removed),
                        // quantities and invested values equal the pipe-joined keys built above.
                        // Example: "A|B", "1|-1", "100|-40".
                        foreach(AnalyticData pnlAnalyticData in parsedAnalyticData.Where(item => item.Symbol == strategySymbols.Replace("-", string.Empty) && item.Invested == strategyInvested && item.Quantity == strategyQuantity)) {
                            order.Delta = pnlAnalyticData.Delta.ToString("0.00");
                            order.Gamma = pnlAnalyticData.Gamma.ToString("0.00");
                            order.Vega = pnlAnalyticData.Vega.ToString("0.00");
                            order.Rho = pnlAnalyticData.Rho.ToString("0.00");
                            order.Theta = pnlAnalyticData.Theta.ToString("0.00");
                            // A strategy whose cost is NaN shows "--" for P/L and probability,
                            // though its Greeks are still filled.
                            if(!double.IsNaN(order.CostNumeric)) {
                                if(pnlAnalyticData.TheoreticalPnlAtVal1 > 0) {
                                    order.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}cr", Math.Abs(pnlAnalyticData.TheoreticalPnlAtVal1));
                                } else if(pnlAnalyticData.TheoreticalPnlAtVal1 < 0) {
                                    order.TheroticalProfitForTarget1 = string.Format("${0:0,0.00}dr", Math.Abs(pnlAnalyticData.TheoreticalPnlAtVal1));
                                }
                                if(Target2 != 0) {
                                    if(pnlAnalyticData.TheoreticalPnlAtVal2 > 0) {
                                        order.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}cr", Math.Abs(pnlAnalyticData.TheoreticalPnlAtVal2));
                                    } else if(pnlAnalyticData.TheoreticalPnlAtVal2 < 0) {
                                        order.TheroticalProfitForTarget2 = string.Format("${0:0,0.00}dr", Math.Abs(pnlAnalyticData.TheoreticalPnlAtVal2));
                                    }
                                } else {
                                    order.TheroticalProfitForTarget2 = "--";
                                }
                                order.ProfitProbability = string.Format("{0:0.00}%", pnlAnalyticData.ProbabilityOfProfit);
                            } else {
                                order.TheroticalProfitForTarget1 = "--";
                                order.TheroticalProfitForTarget2 = "--";
                                order.ProfitProbability = "--";
                            }
                            order.Iv = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies bid and ask from each parsed quote onto every leg with the same symbol; if
        /// several quotes match, the last one wins. Symbols are compared as they are here, without
        /// removing hyphens.
        /// </summary>
        private void UpdateQuote(string quoteDataXml)
        {
            if(quoteDataXml == null)
                return;
            List<Quote> quotes = XmlDataExtractor.ParseAQQuoteDataXml(quoteDataXml);
            foreach(Order element in Pairings) {
                if(element.RowType != StrategyRowType.Total) {
                    foreach(Order leg in element.StrategyLegs) {
                        try {
                            // An exception while matching one leg, including one caused by a null
                            // quote list, is logged, and the loop moves on to the next leg.
                            foreach(Quote quote in quotes.Where(quote => quote.Symbol == leg.Symbol)) {
                                leg.Bid = quote.Bid;
                                leg.Ask = quote.Ask;
                            }
                        } catch (Exception ex) {
                            IsolatedStorageLogger.Log(LogSeverity.Error, "Account.UpdateQuote", ex);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
