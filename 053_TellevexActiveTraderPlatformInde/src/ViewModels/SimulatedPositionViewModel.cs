/*
 * Drives a popup that builds a simulated options position, one editable leg per entry in
 * SimulatedContracts. Choosing a strategy sets how many legs there are, which actions each leg may
 * take and which call/put choices are fixed. Every leg change goes through
 * OnPLStrategyLegPropertyChanged: it copies values to related legs, finds the option contract in
 * OptionChain and subscribes to streaming quotes for it. Quote callbacks set each leg's eval
 * price, then wrap the legs in a new StrategyPositionItemData whose net bid, ask and eval price
 * are computed. Setting OptionChain builds the expiration and strike lists. ActivatePane picks
 * edit, seeded or default setup, and Deactivate unsubscribes and detaches everything. The flags
 * _ignoreMLONotifications, _isEditing and _canUpdateEvalPrice stop cascades and keep eval prices
 * from being overwritten during bulk updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;
using StrategyItem = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility.ProfitLossHelper.StrategyItem;
using StrategyType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility.ProfitLossHelper.StrategyType;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// MEF creates a new instance for each import because of the NonShared policy, so every popup
    /// gets its own leg state and quote subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ISimulatedPositionViewModel))]
    public class SimulatedPositionViewModel : ObservableObject, ISimulatedPositionViewModel
    {
        #region Member Variables

        /// <summary>
        /// Custom strategies hide the add link once they reach this many legs. AddContract itself
        /// only stops at MaxContractsForCallPut.
        /// </summary>
        private const int MaxLegsForCustom = 4;
        /// <summary>
        /// Custom strategies show the delete link only above this count, and
        /// PopulateEditPositionLegs never trims a Custom position below it.
        /// </summary>
        private const int MinLegsForCustom = 2;
        /// <summary>
        /// AddContract never goes past this many legs for any strategy, and the single-leg strategy
        /// hides the add link when it reaches this count.
        /// </summary>
        private const int MaxContractsForCallPut = 10;
        /// <summary>
        /// Values written to CallPutIndicator. Collar and Combo flip a leg between these two.
        /// </summary>
        private const string PutValue = "Put";
        private const string CallValue = "Call";
        /// <summary>
        /// Key passed to SetError and ClearError so the quantity message attaches to the Quantity
        /// field of the leg.
        /// </summary>
        private const string QuantityPropertyName = "Quantity";
        private const string EvenQuantityErrorMessage = "Enter even quantity.";
        /// <summary>
        /// The {0} is filled with the strategy's ratio for that leg, e.g. a ratio of 100 gives
        /// "Round lots must be multiples of 100".
        /// </summary>
        private const string RoundLotsQuantityErrorMessage = "Round lots must be multiples of {0}";
        /// <summary>
        /// Shown by AddContract when existing simulated positions plus legs in the popup reach 50.
        /// </summary>
        private const string MaxSimulatedPositionsLimitErrorMsg = "You can only have 50 simulated positions at a time.\r\nPlease delete a simulated position before adding another one.";
        /// <summary>
        /// Event args are cached once and reused for every change notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs SelectedPLStrategyChangedEventArgs = new PropertyChangedEventArgs("SelectedStrategy");
        private static readonly PropertyChangedEventArgs IsAddContractVisibleChangedEventArgs = new PropertyChangedEventArgs("IsAddContractVisible");
        private static readonly PropertyChangedEventArgs IsDeleteContractVisibleChangedEventArgs = new PropertyChangedEventArgs("IsDeleteContractVisible");
        private static readonly PropertyChangedEventArgs StrategyPositionChangedEventArgs = new PropertyChangedEventArgs("StrategyPosition");

        /// <summary>
        /// Commands are created on first access. Deactivate nulls them so the next access builds
        /// fresh ones.
        /// </summary>
        private ICommand _addContractCommand;
        private ICommand _deleteContractCommand;
        private ICommand _clearSimulatedPopupFieldsCommand;
        private ICommand _loadedCommand;

        /// <summary>
        /// While true, OnPLStrategyLegPropertyChanged returns at once. It is set around bulk clears
        /// and programmatic quantity updates so those writes do not cascade into other legs.
        /// </summary>
        private bool _ignoreMLONotifications;
        /// <summary>
        /// True only while PopulateEditPositionLegs is copying a saved position into the legs.
        /// </summary>
        private bool _isEditing;
        private bool _isAddContractVisible = true;
        /// <summary>
        /// SetEvaluationPrice writes a leg's eval price only when this is true. Edit population
        /// clears it so incoming quotes do not replace the saved eval prices, and UpdateOptionLeg
        /// sets it again outside editing.
        /// </summary>
        private bool _canUpdateEvalPrice = true;
        private List<OptionLeg> _optionChain;

        /// <summary>
        /// Maps each expiration in the option chain to its sorted strike strings. It is filled by
        /// GetExpirationDatesAndStrikes and read when a leg's expiration changes.
        /// </summary>
        private Dictionary<DateTime, List<string>> _strikesByExpDate;
        /// <summary>
        /// Holds the two opening actions taken from the first contract's AllActionList. It is
        /// filled only while empty, so later legs reuse the same list.
        /// </summary>
        private List<string> _mloActionItems = new List<string>();

        /// <summary>
        /// Keeps the latest quote response so its PropertyChanged event can be handled once the
        /// request completes.
        /// </summary>
        private QuoteResponse _legsQuoteResponse;

        private StrategyPositionItemData _strategyPosition;

        private StrategyItem _selectedStrategy;

        #endregion

        /// <summary>
        /// Collections are created here so the leg-count logic and bindings start from empty lists.
        /// ExpirationDates is later shared by reference with every leg.
        /// </summary>
        public SimulatedPositionViewModel()
        {
            _strikesByExpDate = new Dictionary<DateTime, List<string>>();
            ExpirationDates = new ObservableCollection<DateTime>();
            SimulatedContracts = new ObservableCollection<StrategyLegPositionItemData>();
        }

        #region Viewmodel Command Properties

        /// <summary>
        /// Occurs when clear simulated fields link is clicked
        /// </summary>
        public ICommand ClearSimulatedPopupFieldsCommand { get { return _clearSimulatedPopupFieldsCommand ?? (_clearSimulatedPopupFieldsCommand = new RelayCommand<object>(obj => ClearSimulatedPopupFields())); } }

        /// <summary>
        /// Occurs when x is clicked on any of the contracts in add simulated popup
        /// </summary>
        public ICommand DeleteContractCommand
        {
            get
            {
                return _deleteContractCommand
                       ?? (_deleteContractCommand = new RelayCommand<object>(
                           delegate(object obj)
                           {
                               // A parameter that is not a leg skips the removal, but the
                               // renumbering and recalculation below still run.
                               var leg = obj as StrategyLegPositionItemData;
                               if (leg != null)
                               {
                                   // The handler is detached first so later changes to the removed
                                   // leg no longer reach this view model.
                                   leg.PropertyChanged -= OnPLStrategyLegPropertyChanged;
                                   SimulatedContracts.Remove(leg);
                                   if (StrategyPosition != null)
                                   {
                                       // Legs in StrategyPosition are the same StrategyLeg objects
                                       // as in SimulatedContracts (see
                                       // OnLegQuotesResponseChanged), so reference equality finds
                                       // the matching entry.
                                       var strategyLeg = StrategyPosition.StrategyLegs.FirstOrDefault(s => ReferenceEquals(s.Leg, leg.Leg));
                                       StrategyPosition.StrategyLegs.Remove(strategyLeg);
                                   }
                               }
                               // LegIndex must equal the list position, because strategy rules and
                               // other methods index SimulatedContracts by it. E.g. deleting index
                               // 1 of three legs turns the old index 2 into 1.
                               foreach (var contract in SimulatedContracts)
                               {
                                   contract.Leg.LegIndex = SimulatedContracts.IndexOf(contract);
                               }
                               // Removing a leg can bring a single-leg or Custom strategy back
                               // under its cap, so the add link is shown again.
                               if ((SelectedStrategy.Key == StrategyType.SingleLegStrategy && SimulatedContracts.Count < MaxContractsForCallPut)
                                   || (SelectedStrategy.Key == StrategyType.Custom && SimulatedContracts.Count < MaxLegsForCustom))
                               {
                                   IsAddContractVisible = true;
                               }
                               // Net values are recomputed with only the remaining legs, and only
                               // when enough legs have actions and quotes.
                               if (StrategyPosition != null && CanCalculateNetBidAsk())
                               {
                                   OAPositionsHelper.CalculateNetBidAsk(StrategyPosition,
                                                         UnderlyingQuoteItem.Quote);
                                   CalculateNetEvalPrice();
                               }
                               // Delete visibility depends on the leg count, which has just
                               // changed.
                               RaisePropertyChanged(IsDeleteContractVisibleChangedEventArgs);
                           }));
            }
        }

        /// <summary>
        /// Occurs when + (Add Contract) link is clicked
        /// </summary>
        public ICommand AddContractCommand { get { return _addContractCommand ?? (_addContractCommand = new RelayCommand<object>(obj => AddContract())); } }

        /// <summary>
        /// Occurs when the Add Simulated Popup is loaded
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return _loadedCommand
                       ?? (_loadedCommand = new RelayCommand<object>(delegate(object o)
                                                                         {
                                                                             // Raising the strategy change again after load lets
                                                                             // the view pick up the strategy that was already
                                                                             // selected.
                                                                             RaisePropertyChanged(SelectedPLStrategyChangedEventArgs);
                                                                         }));
            }
        }

        #endregion

        #region Viewmodel Properties

        /// <summary>
        /// Get or sets the QuoteService
        /// </summary>
        [Import]
        public IQuoteService QuoteService { get; set; }

        /// <summary>
        /// Get or sets the Underlying symbol of current position
        /// </summary>
        public QuoteItem UnderlyingQuoteItem { get; set; }

        /// <summary>
        /// Get or sets the StrategyPosition item
        /// </summary>
        public StrategyPositionItemData StrategyPosition
        {
            get
            {
                return _strategyPosition;
            }
            set
            {
                // A new notification is raised only for a different object. Setting null is how
                // other methods drop the computed position.
                if (!ReferenceEquals(_strategyPosition, value))
                {
                    _strategyPosition = value;
                    RaisePropertyChanged(StrategyPositionChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// When true, ActivatePane and the OptionChain setter repopulate the legs from
        /// StrategyPosition, and ClearSimulatedPopupFields clears only the enabled fields.
        /// </summary>
        public bool IsEditPosition { get; set; }
        /// <summary>
        /// When true and not editing, ActivatePane copies StrategyPosition into the legs through
        /// AddSimulatedPosition.
        /// </summary>
        public bool IsSeededPosition { get; set; }

        /// <summary>
        /// Get or sets the list of StrategyLegPositionItemData
        /// </summary>
        public ObservableCollection<StrategyLegPositionItemData> SimulatedContracts { get; set; }

        /// <summary>
        /// Get or sets the list of Expiration dates available
        /// </summary>
        public ObservableCollection<DateTime> ExpirationDates { get; set; }

        /// <summary>
        /// Get or sets the collection of options
        /// </summary>
        public List<OptionLeg> OptionChain
        {
            get
            {
                return _optionChain;
            }
            set
            {
                // Expirations and strikes are rebuilt before the edit legs are filled, because
                // setting a leg's expiration reads _strikesByExpDate. A null value is stored
                // without any rebuild.
                if (!ReferenceEquals(_optionChain, value))
                {
                    _optionChain = value;
                    if (_optionChain != null)
                    {
                        GetExpirationDatesAndStrikes();
                        if (IsEditPosition && StrategyPosition != null)
                        {
                            PopulateEditPositionLegs();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get is the delete contract link to be visible
        /// </summary>
        public bool IsDeleteContractVisible
        {
            get
            {
                // Single-leg: hidden only at exactly one leg. Custom: shown only above two legs,
                // e.g. three legs show it and two do not. Every other strategy has a fixed leg
                // count, so the link stays hidden.
                if (SelectedStrategy.Key == StrategyType.SingleLegStrategy)//for single leg strategies
                    return (SimulatedContracts.Count != 1);
                if (SelectedStrategy.Key == StrategyType.Custom)
                    return (SimulatedContracts.Count > MinLegsForCustom);
                return false;
            }
        }

        /// <summary>
        /// Get or Sets if add contract link is visible
        /// </summary>
        public bool IsAddContractVisible
        {
            get { return _isAddContractVisible; }
            set
            {
                if (_isAddContractVisible != value)
                {
                    _isAddContractVisible = value;
                    RaisePropertyChanged(IsAddContractVisibleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Get the collection of available strategies for populating in strategy combobox
        /// </summary>
        public List<StrategyItem> Strategies
        {
            get
            {
                // The helper is called on every get, so each read may return a new list.
                return ProfitLossHelper.GetStrategies();
            }
        }

        /// <summary>
        /// Get number of existing simulated positions
        /// </summary>
        public int ExistingSimulatedPositionsCount { get; set; }

        /// <summary>
        /// Get or sets the Current strategy in strategy combobox
        /// </summary>
        public StrategyItem SelectedStrategy
        {
            get
            {
                return _selectedStrategy;
            }
            set
            {
                // Null and unchanged values are ignored. The order matters: fields are cleared
                // with the new strategy key in place, then the leg count is adjusted, then delete
                // visibility is updated, and last the actions are assigned to the legs that now
                // exist.
                if (_selectedStrategy != value && value != null)
                {
                    _selectedStrategy = value;
                    ClearSimulatedPopupFields();
                    RaisePropertyChanged(SelectedPLStrategyChangedEventArgs);
                    UpdateLegsOnStrategyChange();
                    RaisePropertyChanged(IsDeleteContractVisibleChangedEventArgs);
                    PopulateActionsByStrategy();
                }
            }
        }

        /// <summary>
        /// Adds or deletes contracts based to match the number of legs in currently selected strategy
        /// </summary>
        private void UpdateLegsOnStrategyChange()
        {
            // The leg count comes from the helper for the chosen strategy. Missing legs are added
            // at the end and extra legs are removed from the end.
            var numLegs = ProfitLossHelper.GetNumberOfLegsByStrategy(_selectedStrategy);
            if (numLegs > SimulatedContracts.Count)
            {
                while (SimulatedContracts.Count < numLegs)
                {
                    // AddContract can refuse, at the 50-position limit or the 10-leg cap.
                    // Comparing counts stops this loop when nothing was added, and with no legs at
                    // all the method returns before First() is called below.
                    var countBeforeAdd = SimulatedContracts.Count;
                    AddContract();
                    if (SimulatedContracts.Count == countBeforeAdd)
                    {
                        // The limit was reached and no leg was added.
                        if (countBeforeAdd == 0) return;
                        break;
                    }
                }
            }
            else if (SimulatedContracts.Count > numLegs)
            {
                while (SimulatedContracts.Count > numLegs)
                {
                    // Removing from the end keeps the LegIndex values of the remaining legs
                    // unchanged.
                    RemoveContract(SimulatedContracts.Count - 1);
                }
            }
            // Buy Write and Stock price their first leg from the underlying, so it takes the
            // underlying symbol. For other strategies the symbol is cleared until an option is
            // looked up.
            var firstLegContract = SimulatedContracts.First();
            //sets underlying symbol for the first leg in case of buy write and stock strategies
            if (SelectedStrategy.Key == StrategyType.BuyWrite
                || SelectedStrategy.Key == StrategyType.Stock)
            {
                firstLegContract.Leg.Symbol = UnderlyingQuoteItem.Symbol;
            }
            else
            {
                firstLegContract.Leg.Symbol = null;
            }

            // Every strategy except the single-leg one hides the add link here. Single-leg shows
            // it while under the 10-leg cap.
            if (SelectedStrategy.Key != StrategyType.SingleLegStrategy)
            {
                IsAddContractVisible = false;
            }
            else
            {
                if (SimulatedContracts.Count < MaxContractsForCallPut)
                {
                    IsAddContractVisible = true;
                }
            }
        }

        private void PopulateActionsByStrategy()
        {
            // Each leg gets an Actions list chosen by strategy and leg index. When only one action
            // is allowed it is selected and locked. E.g. Buy Write leg 0 gets only "Buy", and its
            // other leg gets only "Sell to Open" with Call locked.
            foreach (var contract in SimulatedContracts)
            {
                if (_mloActionItems.Count == 0)
                {
                    _mloActionItems =
                        contract.AllActionList.Where(
                            c => c.Equals("Buy to Open") || c.Equals("Sell to Open")).ToList();
                }
                // Call/put is re-enabled first so that a lock left by an earlier strategy does not
                // carry over. The strategy rules below lock it again where needed.
                contract.Leg.IsCallPutEnabled = true;

                if (SelectedStrategy.Key == StrategyType.BuyWrite)
                {
                    if (contract.Leg.LegIndex == 0)
                    {
                        contract.Actions = contract.AllActionList.Where(c => c.Equals("Buy")).ToList();
                        // The equity leg takes the underlying quote directly, because no option
                        // contract is streamed for it.
                        contract.QuoteData = UnderlyingQuoteItem;
                    }
                    else
                    {
                        contract.Actions = _mloActionItems.Where(c => c.Equals("Sell to Open")).ToList();
                        contract.Leg.CallPutIndicator = CallValue;
                        contract.Leg.IsCallPutEnabled = false;
                    }
                }
                else if (SelectedStrategy.Key == StrategyType.Spread
                        || SelectedStrategy.Key == StrategyType.Collar || SelectedStrategy.Key == StrategyType.Combo)
                {
                    if (contract.Leg.LegIndex == 0)
                    {
                        contract.Actions = _mloActionItems.Where(c => c.Equals("Buy to Open")).ToList();
                    }
                    else
                    {
                        contract.Actions = _mloActionItems.Where(c => c.Equals("Sell to Open")).ToList();
                    }
                }
                else if (SelectedStrategy.Key == StrategyType.SingleLegStrategy)
                {
                    contract.Actions = contract.AllActionList.Where(c => c.Equals("Buy to Open") || c.Equals("Sell to Open")).ToList();
                }
                else if (SelectedStrategy.Key == StrategyType.Stock)
                {
                    contract.Actions = contract.AllActionList.Where(c => c.Equals("Buy") || c.Equals("Sell Short")).ToList();
                    contract.QuoteData = UnderlyingQuoteItem;
                }
                else
                {
                    // Strategies not handled above get both opening actions from the cached list.
                    contract.Actions = _mloActionItems;
                }

                if (SelectedStrategy.Key == StrategyType.Straddle)
                {
                    // Straddle: leg 0 is fixed to Call and every other leg to Put.
                    contract.Leg.CallPutIndicator = contract.Leg.LegIndex == 0? CallValue : PutValue;
                    contract.Leg.IsCallPutEnabled = false;
                }
                // With more than one action the user chooses. Otherwise the single action is
                // selected and the control is disabled.
                if (contract.Actions.Count > 1)
                {
                    contract.Leg.IsActionEnabled = true;
                }
                else
                {
                    contract.Leg.SelectedAction = contract.Actions[0];
                    contract.Leg.IsActionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Clears the content on the Add Simulated Popup Screen
        /// </summary>
        private void ClearSimulatedPopupFields()
        {
            // The net values are blanked on the current position before it is dropped.
            if (StrategyPosition != null)
            {
                StrategyPosition.NetAsk = null;
                StrategyPosition.NetBid = null;
                StrategyPosition.NetEvalPrice = null;
                StrategyPosition.StrategyValue = string.Empty;
                StrategyPosition = null;
            }
            // Notifications are suppressed while fields are cleared, so the clears do not trigger
            // option lookups or cascades to other legs.
            _ignoreMLONotifications = true;
            foreach (var contract in SimulatedContracts)
            {
                contract.Leg.ClearFields();
                // Buy Write and Straddle keep their call/put, which PopulateActionsByStrategy
                // fixes. In edit mode only legs whose call/put is still editable are cleared.
                if ((!IsEditPosition
                     && SelectedStrategy.Key != StrategyType.BuyWrite
                     && SelectedStrategy.Key != StrategyType.Straddle)
                    || (IsEditPosition && contract.Leg.IsCallPutEnabled))
                {
                    contract.Leg.CallPutIndicator = null;
                }
                // Strategies with fixed per-leg actions keep the action. In edit mode only legs
                // with an editable action are cleared.
                if ((!IsEditPosition
                    && SelectedStrategy.Key != StrategyType.BuyWrite
                    && SelectedStrategy.Key != StrategyType.Collar
                    && SelectedStrategy.Key != StrategyType.Combo
                    && SelectedStrategy.Key != StrategyType.Spread)
                    || (IsEditPosition && contract.Leg.IsActionEnabled))
                {
                    contract.Leg.SelectedAction = null;
                }
                // The validator is attached again so quantity checks use the current strategy's
                // ratios.
                contract.Leg.ValidateQuantity = ValidateLegQuantity;
                if (contract.QuoteData != null && contract.QuoteData.Quote != null)
                {
                    contract.QuoteData = null;
                }
            }
            _ignoreMLONotifications = false;
        }

        /// <summary>
        /// Removes a contract
        /// </summary>
        /// <param name="index">Index of the contract in SimulatedContracts collection to be removed</param>
        private void RemoveContract(int index)
        {
            // The handler is detached before removal and the remaining legs are renumbered so
            // LegIndex matches the list position.
            var c = SimulatedContracts[index];
            c.Leg.PropertyChanged -= OnPLStrategyLegPropertyChanged;
            SimulatedContracts.RemoveAt(index);
            foreach (var contract in SimulatedContracts)
            {
                contract.Leg.LegIndex = SimulatedContracts.IndexOf(contract);
            }
        }

        /// <summary>
        /// Validates if all fields in all three contracts are selected in the contract collection
        /// </summary>
        /// <returns>Returns true if all contracts have all fields selected</returns>
        public bool ValidatePLSimulatedContracts()
        {
            // The result is false if any leg fails its own field validation.
            if (SimulatedContracts.Count(c => !c.Leg.ValidateFields()) > 0)
            {
                return false;
            }
            // After a true result the handler is detached from every leg, so later edits no longer
            // cascade or update prices.
            foreach (var contract in SimulatedContracts)
            {
                contract.Leg.PropertyChanged -= OnPLStrategyLegPropertyChanged;
            }
            return true;
        }

        /// <summary>
        /// Adds a Contract StrategyLegPositionItemData object to the End of the SimulatedContracts collection
        /// </summary>
        private void AddContract()
        {
            // The limit counts existing simulated positions plus the legs in this popup, e.g. 45
            // existing and 5 legs gives 50 and shows the dialog.
            if ((ExistingSimulatedPositionsCount + SimulatedContracts.Count) < 50)
            {
                // At the leg cap nothing is added and no message is shown.
                if (SimulatedContracts.Count < MaxContractsForCallPut)
                {
                    // The new leg's LegIndex equals the current count, which becomes its position
                    // once it is added.
                    var legData = new StrategyLegPositionItemData(new StrategyLeg()) { Leg = { LegIndex = SimulatedContracts.Count, IsSimulated = true } };
                    legData.Leg.ValidateQuantity = ValidateLegQuantity;
                    legData.Leg.PropertyChanged += OnPLStrategyLegPropertyChanged;
                    // Every leg shares the same ExpirationDates collection, so rebuilding it
                    // updates all the leg pickers.
                    legData.ExpirationDates = ExpirationDates;
                    SimulatedContracts.Add(legData);
                    // Actions are reassigned for all legs, since the rules depend on each leg's
                    // index and the leg count.
                    PopulateActionsByStrategy();
                    // The add link is hidden once a single-leg strategy reaches 10 legs or a
                    // Custom strategy reaches 4.
                    if (SelectedStrategy.Key == StrategyType.SingleLegStrategy && SimulatedContracts.Count.Equals(MaxContractsForCallPut)
                        || SelectedStrategy.Key == StrategyType.Custom && SimulatedContracts.Count.Equals(MaxLegsForCustom))
                    {
                        IsAddContractVisible = false;
                    }
                    RaisePropertyChanged(IsDeleteContractVisibleChangedEventArgs);
                }
            }
            else
            {
                var message = new ATMessageWindow(string.Empty, MaxSimulatedPositionsLimitErrorMsg);
                message.ShowDialog();
            }
        }

        /// <summary>
        /// Generates a collection of all Expiration Dates for the provided symbol
        /// </summary>
        private void GetExpirationDatesAndStrikes()
        {
            // Both the map and the list are cleared first, so a new option chain fully replaces
            // the old strikes and dates.
            var expirationDateTask = new Action(() =>
            {
                _strikesByExpDate.Clear();
                ExpirationDates.Clear();
                //Get the unique expirations from the Optionchain list
                if (OptionChain != null)
                {
                    foreach (var optionLeg in OptionChain)
                    {
                        // For each expiration not yet seen, the whole chain is scanned for strikes
                        // with that date. Adjusted options get a suffix, e.g. an adjusted 105
                        // becomes "105 Adj".
                        if (!_strikesByExpDate.ContainsKey(optionLeg.ExpirationDate))
                        {
                            var strikes = new List<string>();
                            foreach (var leg in _optionChain)
                            {
                                if (optionLeg.ExpirationDate.Equals(leg.ExpirationDate))
                                {
                                    if (leg.IsAdjustedOption)
                                    {
                                        strikes.Add(string.Format("{0} Adj", leg.Strike.ToString()));
                                    }
                                    else
                                    {
                                        strikes.Add(leg.Strike.ToString());
                                    }
                                }
                            }
                            // Duplicates are removed, then the strikes are sorted by numeric
                            // value, so "95" comes before "105".
                            strikes = strikes.Distinct().OrderBy(l => l, new SortStrikePrices()).ToList();
                            _strikesByExpDate.Add(optionLeg.ExpirationDate, strikes);
                        }
                    }
                    //Sorted by date
                    foreach (var expDate in _strikesByExpDate.Keys.OrderBy(x => x))
                    {
                        ExpirationDates.Add(expDate);
                    }
                }
            });
            // ExpirationDates is bound to the leg views, so it is filled inline on the UI thread
            // and posted there from any other thread.
            if (UISync.IsUIThread)
            {
                expirationDateTask();
            }
            else
            {
                UISync.Post(expirationDateTask.Invoke);
            }
        }

        /// <summary>
        /// Runs when a leg's expiration, strike or call/put changes. It drops any old contract and
        /// quote for the leg, then resolves and streams a new contract once all three values are
        /// set.
        /// </summary>
        private void UpdateOptionLeg(StrategyLeg currentLeg)
        {
            // Eval price updates are turned back on for user changes, but not while a saved
            // position is being loaded.
            if (!_isEditing)
            {
                _canUpdateEvalPrice = true;
            }

            // A leg that had a contract changed, so the computed position is no longer valid and
            // is blanked and dropped.
            if (StrategyPosition != null && !string.IsNullOrEmpty(currentLeg.Symbol))
            {
                StrategyPosition.NetAsk = null;
                StrategyPosition.NetBid = null;
                StrategyPosition.NetEvalPrice = null;
                StrategyPosition.StrategyValue = string.Empty;
                StrategyPosition = null;
            }

            // Only option legs are reset here. Equity legs of Buy Write and Stock keep the
            // underlying symbol.
            if (!string.IsNullOrWhiteSpace(currentLeg.Symbol) && ((SelectedStrategy.Key != StrategyType.BuyWrite || currentLeg.LegIndex != 0) 
                    && SelectedStrategy.Key != StrategyType.Stock))
            {
                // The old contract stops streaming and its quote and eval price are cleared before
                // a new contract is chosen.
                StopStreamingContracts(new List<string> { currentLeg.Symbol });
                SimulatedContracts.Single(c => ReferenceEquals(c.Leg, currentLeg)).QuoteData = null;
                currentLeg.Symbol = ((SelectedStrategy.Key == StrategyType.BuyWrite || SelectedStrategy.Key == StrategyType.Stock) && currentLeg.LegIndex == 0) ? UnderlyingQuoteItem.Symbol : null;
                currentLeg.EvalPrice = null;
            }
            if (currentLeg.ExpirationDate.HasValue && !currentLeg.ExpirationDate.Value.Equals(default(DateTime))
                && !string.IsNullOrEmpty(currentLeg.Strike) && !string.IsNullOrEmpty(currentLeg.CallPutIndicator))
            {
                double strike = 0;
                var isAdjusted = false;
                OptionLeg option = null;

                // A strike with the adjusted suffix is split into a number and a flag, e.g. "105
                // Adj" gives 105 and isAdjusted true.
                var isAdjustedOption = currentLeg.Strike.IndexOf(" Adj");
                //Parse strike price and set isAdjusted to true if it contains the string 'Adj'
                if (isAdjustedOption != -1)
                {
                    double.TryParse(currentLeg.Strike.Substring(0, isAdjustedOption), out strike);
                    isAdjusted = true;
                }
                else
                {
                    double.TryParse(currentLeg.Strike, out strike);
                }

                // The option must match all four of expiration, numeric strike, call/put subtype
                // and adjusted flag. With no match the leg keeps no symbol.
                option = OptionChain.Where(leg => (leg.ExpirationDate == currentLeg.ExpirationDate.Value) && leg.Strike == strike && leg.SubType == currentLeg.CallPutIndicator && leg.IsAdjustedOption == isAdjusted).FirstOrDefault();
                
                if (option != null)
                {
                    // The leg takes the contract symbol, which later links incoming quotes back to
                    // this leg.
                    currentLeg.Symbol = option.Contract;
                    var symbols = new List<string> { option.Contract };
                    StreamContracts(symbols);
                }
            }
        }

        /// <summary>
        /// streams a list of symbol pulled fresh each time period
        /// </summary>
        /// <param name="symbolList"></param>
        private void StreamContracts(List<string> symbolList)
        {
            // Quotes are requested as a batched stream, and each update is delivered to
            // OnLegQuotesReceived.
            var request = new QuoteRequest { SymbolList = symbolList, Conflation = ConflationLevel.Batch, IsStreaming = true, };
            var timeRequest = new Request<QuoteRequest, QuoteResponse>(request, OnLegQuotesReceived);
            QuoteService.Subscribe(timeRequest);
        }

        /// <summary>
        /// stops streaming a list of symbols
        /// </summary>
        /// <param name="symbolList"></param>
        private void StopStreamingContracts(List<string> symbolList)
        {
            // The request has the same shape as in StreamContracts but no callback, and is passed
            // to Unsubscribe for the given symbols.
            var request = new QuoteRequest { SymbolList = symbolList, Conflation = ConflationLevel.Batch, IsStreaming = true, };
            var timeRequest = new Request<QuoteRequest, QuoteResponse>(request);
            QuoteService.Unsubscribe(timeRequest);
        }

        /// <summary>
        /// Callback method on change of a property of StrategyLeg object
        /// </summary>
        private void OnPLStrategyLegPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignoreMLONotifications) return;

            // This is the central handler for user edits on any leg. It routes each changed
            // property to the updates of the related legs, option lookup and pricing.
            var leg = sender as StrategyLeg;
            switch (e.PropertyName)
            {
                case "ExpirationDate":
                    // Nothing happens until the strike map has been built from the option chain.
                    if (_strikesByExpDate.Count > 0)
                    {
                        //set the available strikes for the selected expiration
                        var selectedItem = leg.Strike;
                        var expDate = leg.ExpirationDate;
                        if (expDate.HasValue && _strikesByExpDate.ContainsKey(expDate.Value))
                        {
                            if (leg.AvailableStrikes != null)
                            {
                                leg.AvailableStrikes.Clear();
                                leg.Strike = string.Empty;
                            }

                            foreach (var strike in _strikesByExpDate[expDate.Value])
                            {
                                leg.AvailableStrikes.Add(strike);
                                if (strike.Equals(selectedItem))
                                {
                                    leg.Strike = selectedItem;
                                }
                            }
                            // The contract is resolved first, then the expiration is copied to the
                            // other legs. Setting their expirations can re-enter this handler for
                            // those legs.
                            UpdateOptionLeg(leg);
                            UpdateExpirationForLegs(leg);
                        }
                    }
                    break;
                case "Strike":
                case "CallPutIndicator":
                    // Strike and call/put both need a new contract lookup. Call/put is then copied
                    // or mirrored to the related legs.
                    UpdateOptionLeg(leg);
                    UpdateCallPutForLegs(leg);
                    break;
                case "SelectedAction":
                    // The other legs' actions follow from this one. Then the leg is re-priced,
                    // because a buy uses the ask and a sell uses the bid.
                    UpdateActionForLegs(leg);
                    if (SelectedStrategy.Key == StrategyType.Stock
                        || (leg.LegIndex == 0 && SelectedStrategy.Key == StrategyType.BuyWrite))
                    {
                        // The equity leg is priced from the underlying quote, and during edit it
                        // is allowed to update even though other legs are held.
                        if (_isEditing) { _canUpdateEvalPrice = true; }
                        SetEvaluationPrice(UnderlyingQuoteItem, SimulatedContracts.First());
                    }
                    else
                    {
                        // An option leg is re-priced from the quote it already has. A leg without
                        // a quote waits for streaming.
                        var legItem = SimulatedContracts.Where(item => item.Leg.Equals(leg) && item.Leg.SelectedAction != null && item.Leg.SelectedAction.Equals(leg.SelectedAction)).SingleOrDefault();
                        if (legItem != null && legItem.QuoteData != null)
                        {
                            _canUpdateEvalPrice = true;
                            SetEvaluationPrice(legItem.QuoteData, legItem);
                        }
                    }
                    break;
                case "Quantity":
                    // Other legs' quantities are scaled by the strategy ratio.
                    UpdateQuantityForLegs(leg);
                    break;
                case "EvalPrice":
                    // An eval price change updates only the net eval price, and only when a
                    // position exists and enough legs are quoted.
                    if (StrategyPosition != null && CanCalculateNetBidAsk())
                    {
                        CalculateNetEvalPrice();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Updates the call put indicator value of other legs sharing the strike price
        /// </summary>
        /// <param name="currentLeg"></param>
        private void UpdateCallPutForLegs(StrategyLeg currentLeg)
        {
            // Strategies not named in this condition share one call/put, which is copied to all
            // legs.
            if (SelectedStrategy.Key != StrategyType.Collar
                && SelectedStrategy.Key != StrategyType.Combo
                && SelectedStrategy.Key != StrategyType.Condor
                && SelectedStrategy.Key != StrategyType.Straddle
                && SelectedStrategy.Key != StrategyType.Custom
                && SelectedStrategy.Key != StrategyType.SingleLegStrategy) //CallPutIndicator wont be set to first contract as put and call can be traded
            {
                foreach (var contract in SimulatedContracts)
                {
                    contract.Leg.CallPutIndicator = currentLeg.CallPutIndicator;
                }
            }
            else if (SelectedStrategy.Key == StrategyType.Collar || SelectedStrategy.Key == StrategyType.Combo)
            {
                // Collar and Combo set the first other leg to the opposite type, e.g. Call on one
                // leg sets Put on the other.
                if (!string.IsNullOrEmpty(currentLeg.CallPutIndicator))
                {
                    SimulatedContracts.First(l => !ReferenceEquals(l.Leg, currentLeg)).Leg.CallPutIndicator = currentLeg.CallPutIndicator == CallValue ? PutValue : CallValue;
                }
            }
            else if (SelectedStrategy.Key == StrategyType.Condor && SimulatedContracts.Count == 4)
            {
                // Condor pairs legs 0 and 1 and legs 2 and 3, and each leg sets its partner's
                // type.
                if (currentLeg.LegIndex == 0)
                {
                    SimulatedContracts[1].Leg.CallPutIndicator = currentLeg.CallPutIndicator;
                }
                else if (currentLeg.LegIndex == 1)
                {
                    SimulatedContracts[0].Leg.CallPutIndicator = currentLeg.CallPutIndicator;
                }
                else if (currentLeg.LegIndex == 2)
                {
                    SimulatedContracts[3].Leg.CallPutIndicator = currentLeg.CallPutIndicator;
                }
                else if (currentLeg.LegIndex == 3)
                {
                    SimulatedContracts[2].Leg.CallPutIndicator = currentLeg.CallPutIndicator;
                }
            }
        }

        /// <summary>
        /// Validates if quantity of the selected leg is in the proportion selected by the user
        /// </summary>
        /// <param name="leg">The leg object to be validated</param>
        /// <returns>Returns true if quantity of the leg is in accordance with other legs</returns>
        private bool ValidateLegQuantity(StrategyLeg leg)
        {
            // The ratio list is looked up by strategy description. The quantity must be a multiple
            // of the ratio at the leg's index: with 2, a quantity of 3 gets the even-quantity
            // message, and with 100, 150 gets the round-lot message.
            var quantityOfContracts = OAPositionsHelper.GetQuantityRatioForStrategy(SelectedStrategy.Description);
            if (quantityOfContracts != null && leg.LegIndex < quantityOfContracts.Count)
            {
                if (leg.Quantity%quantityOfContracts[leg.LegIndex] != 0)
                {
                    leg.SetError(QuantityPropertyName, quantityOfContracts[leg.LegIndex] == 2 ? EvenQuantityErrorMessage : string.Format(RoundLotsQuantityErrorMessage, quantityOfContracts[leg.LegIndex].ToString()));
                    return false;
                }
            }
            // A leg with no ratio entry, or with no ratio list, passes and any earlier quantity
            // error is cleared.
            leg.ClearError(QuantityPropertyName);
            return true;
        }

        /// <summary>
        /// Calculates the Net Eval price of the strategy
        /// </summary>
        private void CalculateNetEvalPrice()
        {
            // The net eval is computed when every leg has an action and a positive eval price, or
            // the strategy is Buy Write, or at least two legs qualify.
            if (SimulatedContracts.All(c => !string.IsNullOrEmpty(c.Leg.SelectedAction) && c.Leg.EvalPrice.GetValueOrDefault() > 0)
                || SelectedStrategy.Key == StrategyType.BuyWrite
                || SimulatedContracts.Count(c => !string.IsNullOrEmpty(c.Leg.SelectedAction) && c.Leg.EvalPrice.GetValueOrDefault() > 0) >=2)
            {
                var evalPrice = OAPositionsHelper.CalculateNetEvalPrice(StrategyPosition);
                // A negative result is shown as "Net Credit" and a positive one as "Net Debit",
                // and the stored value is the absolute amount. E.g. -1.25 becomes "Net Credit"
                // with 1.25.
                if (evalPrice < 0 && evalPrice != null)
                {
                    StrategyPosition.StrategyValue = "Net Credit";
                }
                else if (evalPrice > 0 && evalPrice != null)
                {
                    StrategyPosition.StrategyValue = "Net Debit";
                }
                else
                {
                    StrategyPosition.StrategyValue = "Even";
                }

                StrategyPosition.NetEvalPrice = Math.Abs(evalPrice.Value);
            }
        }

        /// <summary>
        /// Updates the quantity values of legs selected by user corresponding to the quantity ration of the strategy
        /// </summary>
        /// <param name="currentLeg">Leg to which user sets quantity value</param>
        private void UpdateQuantityForLegs(StrategyLeg currentLeg)
        {
            // Each other leg is set to current quantity × its ratio ÷ the current leg's ratio.
            // E.g. ratios [1, 2] with leg 0 set to 3 set leg 1 to 3 × 2 ÷ 1 = 6.
            if (currentLeg.Quantity > 0)
            {
                var quantityOfContracts = OAPositionsHelper.GetQuantityRatioForStrategy(SelectedStrategy.Description);
                if (quantityOfContracts != null)
                {
                    foreach (var contract in SimulatedContracts)
                    {
                        if (contract.Leg != currentLeg && contract.Leg.LegIndex < quantityOfContracts.Count)
                        {
                            var calculatedQuantity = (int)(currentLeg.Quantity * quantityOfContracts[contract.Leg.LegIndex]) / quantityOfContracts[currentLeg.LegIndex];
                            // A zero result leaves the other leg unchanged, so its validation
                            // message remains.
                            if (calculatedQuantity > 0) //if calculated quantity is 0, let the validation message stay on the control
                            {
                                // Notifications are suppressed so this write does not re-enter the
                                // handler and rescale the legs again.
                                _ignoreMLONotifications = true;
                                contract.Leg.Quantity = calculatedQuantity;
                                _ignoreMLONotifications = false;
                            }
                        }
                    }
                }
                // Only net bid and ask are refreshed here, not the net eval price.
                if (CanCalculateNetBidAsk())
                    if (StrategyPosition != null)
                        OAPositionsHelper.CalculateNetBidAsk(StrategyPosition, UnderlyingQuoteItem.Quote);
            }
        }

        /// <summary>
        ///  Updates expiration date for legs for hedgedposition 
        /// </summary>
        /// <param name="currentLeg">Leg to which user sets expiration date</param>
        private void UpdateExpirationForLegs(StrategyLeg currentLeg)
        {
            // Strategies other than Spread, Custom, Roll and single-leg use one expiration, which
            // is copied to every leg that is not an equity leg.
            if (SelectedStrategy.Key != StrategyType.Spread
                && SelectedStrategy.Key != StrategyType.Custom
                && SelectedStrategy.Key != StrategyType.Roll
                && SelectedStrategy.Key != StrategyType.SingleLegStrategy)
            {
                foreach (var contract in SimulatedContracts)
                {
                    if (!contract.Leg.IsEquityLeg)
                    {
                        contract.Leg.ExpirationDate = currentLeg.ExpirationDate;
                    }
                }
            }
        }

        /// <summary>
        ///  Updates the action values of legs corresponding to the action values selected by user on any leg
        ///  For e.g. in a Hedged position if you select Buy for first leg, all other legs are in Sell Short, Buy to Open
        /// </summary>
        /// <param name="currentLeg">Leg for which Selected Action value is updated</param>
        private void UpdateActionForLegs(StrategyLeg currentLeg)
        {
            if (currentLeg.SelectedAction != null)
            {
                // The helper gives the expected action for each leg index from this leg's index
                // and action.
                var legActions = ProfitLossHelper.GetLegActionsForStrategy(SelectedStrategy.Key, currentLeg.LegIndex, currentLeg.SelectedAction);
                if (legActions != null)
                {
                    foreach (var contract in SimulatedContracts.Where(contract => contract.Leg.LegIndex != currentLeg.LegIndex && contract.Actions != null))
                    {
                        // Each other leg with an action list whose action differs takes the
                        // matching entry from its own Actions, or null if that list lacks it.
                        if (string.IsNullOrEmpty(contract.Leg.SelectedAction) || !(contract.Leg.SelectedAction == legActions[contract.Leg.LegIndex]))
                        {
                            contract.Leg.SelectedAction = contract.Actions.FirstOrDefault(a => a == legActions[contract.Leg.LegIndex]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives the Leg Quotes after requesting for it
        /// </summary>
        /// <param name="response">Response containing the quote item information</param>
        private void OnLegQuotesReceived(Response<QuoteRequest, QuoteResponse> response)
        {
            // The response is stored. If it is already complete it is processed now, otherwise it
            // is processed when it raises PropertyChanged.
            _legsQuoteResponse = response.Result;
            if (response.Result.RequestComplete)
            {
                OnLegQuotesResponseChanged(_legsQuoteResponse, null);
            }
            else
            {
                _legsQuoteResponse.PropertyChanged += OnLegQuotesResponseChanged;
            }
        }

        /// <summary>
        /// Updated the Eval price of leg and Eval price of Position overall
        /// </summary>
        private void OnLegQuotesResponseChanged(object sender, PropertyChangedEventArgs e)
        {
            var response = sender as QuoteResponse;
            if (response != null)
            {
                // The handler removes itself first, so each response is processed at most once
                // through this path.
                response.PropertyChanged -= OnLegQuotesResponseChanged;
                foreach (var item in response.QuoteList)
                {
                    foreach (var contract in SimulatedContracts)
                    {
                        // Quotes are matched to legs by symbol, and more than one leg can share a
                        // contract.
                        if (item.Symbol == contract.Leg.Symbol)
                        {
                            SetEvaluationPrice(item, contract);
                        }
                    }
                }
            }
            // When enough legs are quoted, a new position is built from the leg objects
            // themselves, so it shares state with SimulatedContracts.
            if (CanCalculateNetBidAsk())
            {
                var strategy = new Strategy();
                strategy.Name = SelectedStrategy.Description;
                foreach (var contract in SimulatedContracts)
                {
                    strategy.Legs.Add(contract.Leg);
                }
                StrategyPosition = new StrategyPositionItemData(strategy);
                StrategyPosition.IsSimulatedPosition = true;
                foreach (var item in StrategyPosition.StrategyLegs)
                {
                    if (!string.IsNullOrEmpty(item.Leg.Symbol))
                    {
                        // Each position leg takes the quote held by the contract with the same
                        // symbol.
                        item.QuoteData = SimulatedContracts.FirstOrDefault(c => !string.IsNullOrEmpty(c.Leg.Symbol) && c.Leg.Symbol.Equals(item.Leg.Symbol)).QuoteData;
                    }
                }
                // Net bid and ask use the underlying quote as well, which covers the equity leg.
                OAPositionsHelper.CalculateNetBidAsk(StrategyPosition, UnderlyingQuoteItem.Quote);
                CalculateNetEvalPrice();
            }
        }

        /// <summary>
        /// Sets the Evaluation price property of all contracts in the contract collection
        /// </summary>
        /// <param name="item">QuoteItem object containing the quote details of the option</param>
        /// <param name="contractLeg">Contract leg in the collection having all the legs</param>
        private void SetEvaluationPrice(QuoteItem item, StrategyLegPositionItemData contractLeg)
        {
            // The quote is always stored. The eval price is set only when a quote exists, the flag
            // allows it and an action is selected.
            contractLeg.QuoteData = item;
            if (item.Quote != null && _canUpdateEvalPrice)
            {
                if (!string.IsNullOrEmpty(contractLeg.Leg.SelectedAction))
                {
                    // Any action containing "Buy" takes the ask and any other action takes the
                    // bid. E.g. "Buy to Open" with bid 1.10 and ask 1.20 gives 1.20.
                    if (contractLeg.Leg.SelectedAction.Contains("Buy"))
                    {
                        contractLeg.Leg.EvalPrice = item.Quote.AskPrice;
                    }
                    else
                    {
                        contractLeg.Leg.EvalPrice = item.Quote.BidPrice;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if Bid and Ask for the simulated position can be calculated and sets the net bid ask fields in MLO
        /// </summary>
        private bool CanCalculateNetBidAsk()
        {
            var canCalculateBidAsk = false;
            // No net values are calculated for the single-leg strategy or with fewer than two
            // legs.
            if (SelectedStrategy.Key != StrategyType.SingleLegStrategy && SimulatedContracts != null && SimulatedContracts.Count >= 2)
            {
                // Buy Write needs both actions and a quote on the option leg only, since the
                // equity leg is priced from the underlying.
                if (SelectedStrategy.Description.Equals("Buy Write"))
                {
                    canCalculateBidAsk = !string.IsNullOrEmpty(SimulatedContracts[0].Leg.SelectedAction)
                                         && !string.IsNullOrEmpty(SimulatedContracts[1].Leg.SelectedAction)
                                         && SimulatedContracts[1].QuoteData != null
                                         && SimulatedContracts[1].QuoteData.Quote != null;
                }
                else if (SelectedStrategy.Description.Equals("Custom") || SelectedStrategy.Description.Equals("Spread"))
                {
                    // Custom and Spread need at least two legs that have an action, a positive
                    // quantity and a quote.
                    var result = SimulatedContracts.Count(contract => !string.IsNullOrEmpty(contract.Leg.SelectedAction) && contract.Leg.Quantity > 0 && contract.QuoteData != null && contract.QuoteData.Quote != null);
                    canCalculateBidAsk = result >= 2;
                }
                else
                {
                    // All other strategies need a quote and an action on every leg.
                    canCalculateBidAsk = SimulatedContracts.All(contract =>
                                                                contract.QuoteData != null &&
                                                                contract.QuoteData.Quote != null &&
                                                                !string.IsNullOrEmpty(contract.Leg.SelectedAction));
                }
            }
            return canCalculateBidAsk;
        }

        /// <summary>
        /// Displays the legs of the strategy toggling the simulated strategy for editing
        /// </summary>
        private void PopulateEditPositionLegs()
        {
            if (OptionChain != null && StrategyPosition != null)
            {
                // Quote-driven eval updates are stopped so the saved eval prices copied below are
                // kept.
                _canUpdateEvalPrice = false;
                this._isEditing = true;
                // The position is held locally and detached first, because the strategy change
                // below runs ClearSimulatedPopupFields, which would blank the net values of an
                // attached position.
                var position = StrategyPosition;
                StrategyPosition = null;
                if (position.Strategy != null)
                {
                    // The strategy is found from the saved strategy name. A position without a
                    // strategy is edited as Custom.
                    var optionstrategy = ProfitLossHelper.GetSimulatedStrategy(position.Strategy.Name);
                    SelectedStrategy = Strategies.FirstOrDefault(s => s.Key.Equals(optionstrategy));
                }
                else
                {
                    SelectedStrategy = Strategies.FirstOrDefault(s => s.Key.Equals(StrategyType.Custom));
                }
                if (position.StrategyLegs != null)
                {
                    var i = 0;
                    foreach (var leg in position.StrategyLegs)
                    {
                        // Saved legs are copied in order, and any beyond the number of contracts
                        // are ignored.
                        if(SimulatedContracts.Count <= i)
                            break;
                        // Actions are copied only for strategies that do not fix them per leg.
                        if (!string.IsNullOrWhiteSpace(leg.Leg.SelectedAction) && SelectedStrategy.Key != StrategyType.BuyWrite && SelectedStrategy.Key != StrategyType.Collar && SelectedStrategy.Key != StrategyType.Combo && SelectedStrategy.Key != StrategyType.Spread)
                        {
                            SimulatedContracts[i].Leg.SelectedAction = leg.Leg.SelectedAction;
                        }
                        // The sign of the saved quantity is dropped, e.g. -5 becomes 5.
                        SimulatedContracts[i].Leg.Quantity = Math.Abs(leg.Leg.Quantity);
                        if (!leg.Leg.IsEquityLeg)
                        {
                            SimulatedContracts[i].Leg.ExpirationDate = leg.Leg.ExpirationDate;
                            SimulatedContracts[i].Leg.Strike = leg.Leg.Strike;
                            if (SelectedStrategy.Key != StrategyType.BuyWrite && SelectedStrategy.Key != StrategyType.Straddle)
                            {
                                // The saved indicator is normalized by its first letter: "C" gives
                                // Call and anything else gives Put.
                                SimulatedContracts[i].Leg.CallPutIndicator = leg.Leg.CallPutIndicator.StartsWith("C") ? CallValue : PutValue;
                            }
                        }
                        // The saved eval price is rounded to two decimals, e.g. 1.237 becomes
                        // 1.24.
                        SimulatedContracts[i].Leg.EvalPrice = Math.Round(leg.Leg.DisplayEvalPrice, 2);

                        i++;
                    }
                    // These single-option strategy names lock call/put and the action on the first
                    // leg.
                    if (position.Strategy != null
                        && (position.Strategy.Name == "Long Call" || position.Strategy.Name == "Long Put"
                        || position.Strategy.Name == "Naked Call" || position.Strategy.Name == "Naked Put"
                        || position.Strategy.Name == "Cash Covered Put"))
                    {
                        SimulatedContracts[0].Leg.IsCallPutEnabled = false;
                        SimulatedContracts[0].Leg.IsActionEnabled = false;
                    }

                    if (SelectedStrategy.Key == StrategyType.Custom)
                    {
                        // Extra Custom legs are removed down to the saved count, but never below
                        // two. E.g. a 3-leg position in 4 contracts keeps 3, and a 1-leg position
                        // keeps 2.
                        if (SimulatedContracts.Count > position.StrategyLegs.Count)
                        {
                            while (SimulatedContracts.Count != Math.Max(position.StrategyLegs.Count, MinLegsForCustom))
                            {
                                RemoveContract(SimulatedContracts.Count - 1);
                            }
                            IsAddContractVisible = true;
                        }
                    }
                    else
                    {
                        IsAddContractVisible = false;
                    }
                }
                // Editing ends here, but _canUpdateEvalPrice stays false until a later user change
                // sets it again.
                _isEditing = false;
            }
        }

        /// <summary>
        /// Populates the Simulated Contracts collection from the seeded position
        /// </summary>
        private void AddSimulatedPosition()
        {
            // The position is detached before the strategy is set, for the same reason as in
            // PopulateEditPositionLegs. The strategy is matched by its description equal to the
            // position's strategy name.
            if (OptionChain != null && StrategyPosition != null)
            {
                var originalPosition = StrategyPosition;
                StrategyPosition = null;
                SelectedStrategy = Strategies.FirstOrDefault(s => s.Description.Equals(originalPosition.Strategy.Name));
                if (SelectedStrategy != null)
                {
                    foreach (var leg in originalPosition.StrategyLegs)
                    {
                        // Actions are copied only where they are not fixed. Apart from Custom only
                        // leg 0 is copied, and the action handler fills the other legs.
                        if (SelectedStrategy.Key != StrategyType.Collar && SelectedStrategy.Key != StrategyType.BuyWrite
                            && SelectedStrategy.Key != StrategyType.Spread && SelectedStrategy.Key != StrategyType.Combo)
                        {
                            if (SelectedStrategy.Key == StrategyType.Custom)
                            {
                                SimulatedContracts[leg.Leg.LegIndex].Leg.SelectedAction = leg.Leg.SelectedAction;
                            }
                            else
                            {
                                if (leg.Leg.LegIndex == 0)
                                {
                                    SimulatedContracts[leg.Leg.LegIndex].Leg.SelectedAction = leg.Leg.SelectedAction;
                                }
                            }
                        }
                        // Custom, Spread and Buy Write copy every quantity. The others copy only
                        // leg 0 and let the ratio logic scale the rest.
                        if (SelectedStrategy.Key != StrategyType.Custom && SelectedStrategy.Key != StrategyType.Spread
                             && SelectedStrategy.Key != StrategyType.BuyWrite)
                        {
                            if (leg.Leg.LegIndex == 0)
                            {
                                SimulatedContracts[leg.Leg.LegIndex].Leg.Quantity = Math.Abs(leg.Leg.Quantity);
                            }
                        }
                        else
                        {
                            SimulatedContracts[leg.Leg.LegIndex].Leg.Quantity = Math.Abs(leg.Leg.Quantity);
                        }
                        if (!leg.Leg.IsEquityLeg)
                        {
                            // The saved LegIndex selects the target contract for each copied
                            // value.
                            SimulatedContracts[leg.Leg.LegIndex].Leg.ExpirationDate = leg.Leg.ExpirationDate;
                            SimulatedContracts[leg.Leg.LegIndex].Leg.Strike = leg.Leg.Strike;
                            SimulatedContracts[leg.Leg.LegIndex].Leg.CallPutIndicator = leg.Leg.CallPutIndicator;
                        }
                    }

                    // Extra Custom legs are removed until the count equals the seeded position's
                    // legs, and adding is allowed again.
                    if (SelectedStrategy.Key == StrategyType.Custom && SimulatedContracts.Count > originalPosition.StrategyLegs.Count)
                    {
                        while (SimulatedContracts.Count != originalPosition.StrategyLegs.Count)
                        {
                            RemoveContract(SimulatedContracts.Count - 1);
                        }
                        IsAddContractVisible = true;
                    }
                }
            }
        }

        #endregion

        #region IEditor Interface Implementation

        /// <summary>
        /// Returns whether the current tool can be deactivated
        /// </summary>
        public bool CanDeactivate()
        {
            // The pane can always be deactivated.
            return true;
        }
        /// <summary>
        /// Gets the Tool Layout Properties which gets saved
        /// Developer needs to volunteer the properties that are needed for saving
        /// </summary>
        public ToolProperties ToolLayoutProperties { get; set; }
        public bool IsBusy { get; set; }
        public string ToolsInUseName { get; set; }
        public ViewAction NeedViewAction { get; set; }
        public bool IsReuseable { get; set; }

        /// <summary>
        /// Tells the user to prompt for saving if needed
        /// </summary>
        public void SavingToolInLayout()
        {

        }

        public List<Context> LocalContext { get; set; }

        /// <summary>
        /// Invoked by the framework when the view is activated
        /// </summary>
        public void ActivatePane()
        {
            // Edit repopulates from the saved position, seeded copies an existing position, and
            // otherwise "Calls & Puts" is selected, whose setter builds the legs.
            if (IsEditPosition && StrategyPosition != null)
            {
                PopulateEditPositionLegs();
            }
            else if (IsSeededPosition && StrategyPosition != null)
            {
                AddSimulatedPosition();
            }
            else
            {
                SelectedStrategy = Strategies.FirstOrDefault(s => s.Description.Equals("Calls & Puts"));
            }
        }

        public void Deactivate()
        {
            // Only legs that received a quote are unsubscribed.
            if (SimulatedContracts.Count > 0)
            {
                var quotedSymbols = SimulatedContracts.Where(c => c.QuoteData != null).Select(c => c.Leg.Symbol).ToList();
                if (quotedSymbols.Count > 0)
                {
                    StopStreamingContracts(quotedSymbols);
                }
            }
            foreach (var c in SimulatedContracts)
            {
                // Handlers are detached before clearing so the legs no longer reach this instance.
                c.Leg.PropertyChanged -= OnPLStrategyLegPropertyChanged;
            }
            SimulatedContracts.Clear();
            // A null chain is stored without rebuilding, and the commands are rebuilt on next
            // access.
            OptionChain = null;
            _addContractCommand = null;
            _deleteContractCommand = null;
            _clearSimulatedPopupFieldsCommand = null;
            _loadedCommand = null;
        }

        #endregion

        /// <summary>
        /// Orders strike prices by their numeric value, ignoring the adjusted suffix
        /// </summary>
        private class SortStrikePrices : IComparer<string>
        {
            /// <summary>
            /// Strikes are compared as numbers after the adjusted suffix is removed, so "95" sorts
            /// before "105" even though text order would not. "105 Adj" and "105" compare equal,
            /// and text that cannot be parsed counts as 0.
            /// </summary>
            public int Compare(string firstStrike, string secondStrike)
            {
                double firstValue;
                double secondValue;
                var adjustedIndex = firstStrike.IndexOf(" Adj");
                if (adjustedIndex != -1)
                {
                    double.TryParse(firstStrike.Substring(0, adjustedIndex), out firstValue);
                }
                else
                {
                    double.TryParse(firstStrike, out firstValue);
                }
                adjustedIndex = secondStrike.IndexOf(" Adj");
                if (adjustedIndex != -1)
                {
                    double.TryParse(secondStrike.Substring(0, adjustedIndex), out secondValue);
                }
                else
                {
                    double.TryParse(secondStrike, out secondValue);
                }
                return firstValue.CompareTo(secondValue);
            }
        }
    }
}
