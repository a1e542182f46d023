/*
 * Holds the bindable state of the option analytics view model: the chosen symbol, volatility,
 * account, positions and display flags. Setters compare against the backing field first, so
 * assigning the same value raises no notification. Derived getters such as IsOADataAvailable,
 * ShowPositionsError and IsProbCalcDataAvailable stay current because the setter of each input
 * also raises the dependent property. The SelectionSymbol setter is the main entry point: it
 * normalises the entry, splits an option symbol into its underlying, resets chain, profit/loss and
 * position state, and stops streaming for unsupported symbols. Volatility and
 * SelectedVolatilityPreset keep each other in step and, like the account and IV item setters,
 * store the choice in ToolLayoutProperties.ToolContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Data;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        #region Properties

        /// <summary>
        /// True if it's in Trade/P&L tab and there are more than 1 option positions and all of them are MLO tradable.
        /// </summary>
        public bool CanDuplicateSelectedPositions
        {
            get
            {
                // Duplication is offered only on the profit and loss calculator tab; any other tab
                // returns false without reading SelectedOptionPositions.
                if( IsProfitAndLossCalTab )
                {
                    // Leg rows are excluded, so only whole positions are counted. Example: two
                    // strategy rows plus their four leg rows give a count of 2, which passes the
                    // check below.
                    var optionPositions = SelectedOptionPositions.Where( item => !item.IsLegData );
                    if( optionPositions != null && optionPositions.Count() > 1 )
                    {
                        // At least two positions are required, and a single one that is not MLO
                        // tradable makes the result false.
                        return optionPositions.All( item => item.IsMLOTradable );
                    }
                    return false;
                }

                return false;
            }
        }

        public bool IsDuplicatePosOrDuplicateSimPos
        {
            get
            {
                // && binds tighter than ||, so this reads as (P&L tab and
                // CanDuplicateSimulatedPosition) or CanDuplicateSelectedPositions. The second part
                // checks the tab as well, so the whole result is false off the profit and loss
                // tab.
                return IsProfitAndLossCalTab && CanDuplicateSimulatedPosition ||
                       CanDuplicateSelectedPositions;
            }
        }

        /// <summary>
        /// Defines whether a quote should be requested and displayed.
        /// For IsMultiple config (e.g. multi leg option positions) and some security types we don't request quote.
        /// </summary>
        public bool IsQuoteAvailable
        {
            get
            {
                // False when several items are shown (IsMultiple) or the context is a brokerage
                // account or coin term deposit. Every other security type returns true when
                // IsMultiple is false.
                return IsMultiple == false && ContextViewModel.Type !=
                       SecurityType.BrokerageAccount &&
                       ContextViewModel.Type !=
                       SecurityType.CoinTermDeposit;
            }
        }

        /// <summary>
        /// True if it's in Profit & Loss tab.
        /// </summary>
        public bool IsProfitAndLossCalTab
        {
            get
            {
                return SelectedTab == OptionAnalyticsTab.ProfitLossCalculator;
            }
        }

        /// <summary>
        /// True if selected position is single leg which is either a single leg strategy or a leg data where we are allowing user to enter
        /// custom expirations, strikes e.t.c and get quotes for the same.
        /// </summary>
        public bool IsSingleLegStrategy
        {
            get
            {
                // A selected position counts when it is not a strategy at all, or when it is a
                // strategy flagged IsSLO. No selection gives false.
                return SelectedPosition != null && ( !SelectedPosition.IsStrategy || SelectedPosition.IsSLO );
            }
        }

        /// <summary>
        /// True if all accounts button should be shown.
        /// </summary>
        public bool IsFindAllPositions
        {
            get
            {
                // Requires both a single-leg selection and the context's own
                // IsFindPosInAccountValid flag.
                return IsSingleLegStrategy && ContextViewModel.IsFindPosInAccountValid;
            }
        }

        /// <summary>
        /// True if research button should be shown.
        /// </summary>
        public bool IsResearchAvailable
        {
            get
            {
                // Uses the same conditions as IsQuoteAvailable, with bond orders excluded as well.
                return IsMultiple == false && ( ContextViewModel.Type !=
                                                SecurityType.BrokerageAccount &&
                                                ContextViewModel.Type !=
                                                SecurityType.BondOrder &&
                                                ContextViewModel.Type !=
                                                SecurityType.CoinTermDeposit );
            }
        }

        public bool IsOptionAnalyticsAvailable
        {
            get
            {
                // Evaluates exactly the conditions of IsQuoteAvailable, so the two always agree.
                return IsMultiple == false && ( ContextViewModel.Type !=
                                                SecurityType.BrokerageAccount &&
                                                ContextViewModel.Type !=
                                                SecurityType.CoinTermDeposit );
            }
        }

        /// <summary>
        /// Combines the IsQuoteAvailable exclusions with the context's IsFindPosInAccountValid
        /// flag.
        /// </summary>
        public bool IsFPIAAAvailable
        {
            get
            {
                //FPIAA is Find Position in Account Available
                return IsMultiple == false && ContextViewModel.IsFindPosInAccountValid && ContextViewModel.Type !=
                       SecurityType.BrokerageAccount &&
                       ContextViewModel.Type !=
                       SecurityType.CoinTermDeposit;
            }
        }

        public bool IsTradeStrategyEnabled
        {
            get
            {
                // Requires a single item and the context's trade-strategy flag. It also needs
                // either an IsSLO selected position or at least one selected leg row that is an
                // option. With no SLO selection and an empty SelectedOptionPositions, the result
                // is false.
                return IsMultiple == false && ContextViewModel.IsTradeStrategyEnabled &&
                       ( ( ( SelectedPosition != null && SelectedPosition.IsSLO ) ) ||
                         SelectedOptionPositions.Any(
                             pos => ( pos.IsLegData && pos.IsOption ) ) );
            }
        }

        public bool IsOptionData
        {
            get
            {
                // True when any selected item is a whole SLO strategy whose first leg is an
                // option, or is an option leg row. The && chain is evaluated left to right, so
                // StrategyLegs[0] is read only for non-leg SLO strategies, and these must have at
                // least one leg.
                return SelectedOptionPositions.Any( pos => ( !pos.IsLegData && pos.IsStrategy &&
                                                             pos.IsSLO &&
                                                             pos.StrategyLegs[ 0 ]
                                                             .IsOption ) ||
                                                           ( pos.IsLegData && pos.IsOption ) );
            }
        }

        public ILog Logger { get; set; }

        #endregion

        public string SymbolWithNoExchangeCode { get; set; }

        #region OC Function Properties

        public VolatilityPeriod SelectedVolatilityPreset
        {
            get { return _selectedVolatilityPreset; }

            set
            {
                // The equality check also ends the round trip with the Volatility setter, which
                // assigns a matching preset back to this property; reassigning the same preset
                // stops here.
                if( _selectedVolatilityPreset != value )
                {
                    // when the volatility preset changes we should clear any errors we are showing
                    ClearError( "SelectedVolatilityPreset" );
                    // The outgoing Custom preset forgets its typed value, so a later return to
                    // Custom starts with no number.
                    if( _selectedVolatilityPreset != null &&
                        _selectedVolatilityPreset.Key == VolatilityPeriodKeys.Custom )
                    {
                        _selectedVolatilityPreset.Value = null;
                    }
                    _selectedVolatilityPreset = value;

                    if( OCViewModel != null )
                    {
                        // The option chain view model receives the matching period code on every
                        // preset change, including a change to null.
                        OCViewModel.HVPeriod =
                            OAPositionsHelper.GetVolPeriodCode( _selectedVolatilityPreset );
                    }

                    // Only a fixed preset with a non-zero value fills the Volatility box; Custom,
                    // null or a zero value clears it. Example: a preset holding 30 sets Volatility
                    // to "30". That setter then looks up the first preset holding 30, and if it is
                    // this one, the reassignment stops at the equality check.
                    if( _selectedVolatilityPreset != null &&
                        _selectedVolatilityPreset.Value != null &&
                        _selectedVolatilityPreset.Value != 0 &&
                        _selectedVolatilityPreset.Key != VolatilityPeriodKeys.Custom )
                    {
                        Volatility = _selectedVolatilityPreset.Value.ToString();
                    }
                    else
                    {
                        Volatility = string.Empty;
                    }

                    // A null preset is not written to the tool context, so the last stored key
                    // stays there.
                    if( value != null )
                    {
                        ToolLayoutProperties.ToolContext[ "SelectedVolatilityPreset" ] =
                            _selectedVolatilityPreset.Key.ToString();
                    }

                    RaisePropertyChanged( SelectedVolatilityPresetChangedEventArgs );
                }
            }
        }

        /// <summary>
        /// user input for the Volatility
        /// Use this property to get the value of the Volatility given by the user
        /// </summary>
        public string Volatility
        {
            get { return _volatility; }

            set
            {
                // The value must not be null, because it is trimmed. The comparison uses the
                // untrimmed text, so " 30" after "30" runs the setter again.
                if( !_volatility.Equals( value ) )
                {
                    _volatility = value.Trim();

                    // we clear the error, if any
                    ClearError( "Volatility" );

                    // Stays 0 for blank input, and TryParse also leaves 0 when parsing fails. Both
                    // cases therefore pass the range test and are judged only by the parse clause.
                    var doubleValue = 0.0;

                    // Blank text is accepted; any other text must parse and lie in -100 to 10,000
                    // inclusive. Example: "abc" and "10001" set the error, while "-100" does not.
                    // The error is only recorded: the text is still stored and the preset logic
                    // below still runs.
                    if( ( ( !string.IsNullOrEmpty( _volatility ) &&
                            !double.TryParse( _volatility, out doubleValue ) ) ||
                          ( doubleValue < -100 || doubleValue > 10000 ) ) )
                    {
                        SetError( "Volatility",
                                  "Enter a volatility percentage from -100 to 10,000" );
                    }

                    // Looks for a preset whose value equals the parsed number; blank or unparsable
                    // text searches with 0.
                    var preset = VolatilityPresets != null
                                     ? VolatilityPresets.FirstOrDefault(
                                           x => x.Value == doubleValue )
                                     : null;
                    if( preset != null )
                    {
                        // Going through the setter updates HVPeriod, the stored preset key and the
                        // notification for the matched preset.
                        SelectedVolatilityPreset = preset;
                    }
                    else
                    {
                        // With no matching preset, Custom is chosen through the backing field
                        // rather than the setter. The setter would assign an empty Volatility for
                        // Custom and wipe the text just typed.
                        _selectedVolatilityPreset = VolatilityPresets != null
                                                        ? VolatilityPresets.FirstOrDefault(
                                                              x =>
                                                              x.Key.Equals(
                                                                  VolatilityPeriodKeys.Custom ) )
                                                        : null;

                        if( _selectedVolatilityPreset != null )
                        {
                            ToolLayoutProperties.ToolContext[ "SelectedVolatilityPreset" ] =
                                _selectedVolatilityPreset.Key.ToString();
                        }
                        RaisePropertyChanged( SelectedVolatilityPresetChangedEventArgs );
                    }

                    // Only the Custom preset keeps the typed number, both on the preset and in the
                    // tool context. A fixed preset removes any stored Volatility entry instead.
                    if( _selectedVolatilityPreset != null )
                    {
                        if( _selectedVolatilityPreset.Key ==
                            VolatilityPeriodKeys.Custom )
                        {
                            double dVolatility = 0;

                            // Example: "45" stores 45 on the Custom preset, while blank or
                            // unparsable text stores null.
                            if( double.TryParse( _volatility, out dVolatility ) )
                            {
                                _selectedVolatilityPreset.Value = dVolatility;
                            }
                            else
                            {
                                _selectedVolatilityPreset.Value = null;
                            }

                            ToolLayoutProperties.ToolContext[ "Volatility" ] = _volatility;
                        }
                        else
                        {
                            if( ToolLayoutProperties.ToolContext.ContainsKey( "Volatility" ) )
                            {
                                ToolLayoutProperties.ToolContext.Remove( "Volatility" );
                            }
                        }
                    }

                    RaisePropertyChanged( VolatilityChangedEventArgs );
                }
            }
        }

        #endregion
        #region Properties

        public bool IsOptionAnalyticsLoading
        {
            get
            {
                return _isOptionAnalyticsLoading;
            }
            set
            {
                if( _isOptionAnalyticsLoading != value )
                {
                    _isOptionAnalyticsLoading = value;
                    RaisePropertyChanged( "IsOptionAnalyticsLoading" );
                }
            }
        }

        public bool IsBlankSymbol
        {
            get
            {
                return _isblankSymbol;
            }
            set
            {
                if( _isblankSymbol != value )
                {
                    _isblankSymbol = value;
                    RaisePropertyChanged( "IsBlankSymbol" );
                }
            }
        }

        /// <summary>
        /// Defines whether symbol is not optionable or goes to pink sheets
        /// </summary>
        public bool IsNonOptionable
        {
            get
            {
                return _isNonOptionable;
            }
            set
            {
                if( _isNonOptionable != value )
                {
                    _isNonOptionable = value;
                    RaisePropertyChanged( "IsNonOptionable" );
                }
            }
        }

        public bool IsOADataAvailable
        {
            get
            {
                // Reports false while IsActivDown is set, whatever was last assigned here.
                return _isOADataAvailable && _isActivDown == false;
            }
            set
            {
                // There is no equality check, so every assignment raises a change notification.
                _isOADataAvailable = value;
                RaisePropertyChanged( IsOADataAvailableChangedEventArgs );
            }
        }

        public bool IsLiveVolDataAvailable
        {
            get
            {
                return _isLiveVolDataAvailable;
            }
            set
            {
                if( _isLiveVolDataAvailable != value )
                {
                    _isLiveVolDataAvailable = value;
                    RaisePropertyChanged( IsLiveVolDataAvailableChangedEventArgs );
                }
            }
        }

        public bool IsActivDown
        {
            get
            {
                return _isActivDown;
            }
            set
            {
                if( _isActivDown != value )
                {
                    _isActivDown = value;
                    // IsOADataAvailable's getter depends on this flag, so it is announced as well.
                    RaisePropertyChanged( IsActivDownChangedEventArgs );
                    RaisePropertyChanged( IsOADataAvailableChangedEventArgs );
                }
            }
        }

        /// <summary>
        /// Error text to be displayed when data is not available Ex:"No option data is available"
        /// </summary>
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                if( _errorText != value )
                {
                    _errorText = value;
                    RaisePropertyChanged( "ErrorText" );
                }
            }
        }

        /// <summary>
        /// Symbol provided by the user for which OA should be displayed
        /// </summary>
        public string SelectionSymbol
        {
            get
            {
                return _selectionSymbol;
            }
            set
            {
                // Non-blank input is upper-cased; blank or null input is kept as given, so null
                // stays null.
                string symbol = value;
                string option = string.Empty;

                if( string.IsNullOrWhiteSpace( value ) == false )
                {
                    symbol = value.ToUpper();
                }

                // Everything up to the blank and fund checks near the end runs only when the
                // normalised entry differs from the current symbol.
                if( string.Equals( _selectionSymbol, symbol ) == false )
                {
                    // Entries starting with "." cannot be graphed; a null entry can.
                    CanGraphPositions = symbol == null || symbol.StartsWith( "." ) == false;

                    // Flags, the pending option symbol and any symbol error are reset before
                    // validation, so the previous symbol's state does not carry over.
                    IsNonOptionable = false;
                    IsPinkSheets = false;
                    _optionSymbol = string.Empty;
                    ClearError( "SelectionSymbol" );

                    _selectionSymbol = symbol;

                    UnRegisterOptionStats();

                    // When the tool is linked, the upper-cased entry is shared through
                    // GlobalContext before validation, so linked tools receive it even if it turns
                    // out invalid.
                    if( ToolLayoutProperties.IsLinked )
                    {
                        GlobalContext.Symbol = _selectionSymbol;
                    }

                    // Invalid symbols end the setter here after streaming stops. This return also
                    // skips the blank and mutual fund checks at the end.
                    if( IsInvalidSymbol( _selectionSymbol ) )
                    {
                        SetError( "SelectionSymbol",
                                  IsCurrency( _selectionSymbol )
                                      ? CurrenciesError
                                      : UnknownSymbolError );
                        IsNonOptionable = true;
                        RaisePropertyChanged( "SelectionSymbol" );

                        StopStreaming();
                        return;
                    }

                    // option first holds the entry with any exchange-specific form resolved to its
                    // underlying. If that is an option symbol, the option is kept in
                    // _optionSymbol, and both option and _selectionSymbol become its underlying.
                    option = GetUnderlyingIfExchangeSpecific( _selectionSymbol );

                    if( IsOption( option ) )
                    {
                        _isSeedingOver = false;
                        _optionSymbol = option;
                        option = GetUnderlyingFromOption( option );
                        _selectionSymbol = option;
                    }

                    // Chain and profit/loss state are discarded when no option symbol was entered,
                    // or when an entered option's underlying differs from the symbol on display.
                    // Entering an option on the underlying already shown keeps the received chain.
                    if( string.IsNullOrWhiteSpace( _optionSymbol ) ||
                        ( DisplaySymbol != _selectionSymbol ) &&
                        string.IsNullOrWhiteSpace( _optionSymbol ) == false )
                    {
                        IsProfitLossAvailable = false;

                        ProfitLossItems.Clear();

                        _isOptionSummaryReceived = false;

                        _isOptionChainReceived = false;

                        if( _optionChain != null )
                        {
                            _optionChain = null;
                        }

                        StopOptionChainStreaming();
                    }

                    // A false result means the symbol still has to be resolved by a symbol search.
                    // The rest of this assignment, including the blank and fund checks, is
                    // skipped.
                    if( UpdateSymbolAndExchangeCode() == false )
                    {
                        // Symbol is assigned after resolving SymbolSearch
                        return;
                    }

                    // safety check for consistent symbol. there is a rare possibility of symbol being client resolved.
                    if( string.IsNullOrEmpty( _selectionSymbol ) == false &&
                        _selectionSymbol.IndexOf( "." ) != -1 &&
                        _selectionSymbol.Length > 1 )
                    {
                        _selectionSymbol = option; // option only contains underlying at this point.
                    }

                    // International symbols are rejected like invalid ones: the error is set,
                    // IsNonOptionable is raised, streaming stops and the setter returns early.
                    if( IsInternationalSymbol( _selectionSymbol ) )
                    {
                        SetError( "SelectionSymbol", InternationalsNotSupported );
                        IsNonOptionable = true;
                        RaisePropertyChanged( "SelectionSymbol" );

                        StopStreaming();
                        return;
                    }

                    RaisePropertyChanged( "SelectionSymbol" );

                    // option is not changed after the option split, so the two differ only when
                    // UpdateSymbolAndExchangeCode changed _selectionSymbol. In that case the
                    // display uses option.
                    if( string.Equals( _selectionSymbol, option ) == false )
                    {
                        DisplaySymbol = option;
                    }
                    else
                    {
                        // Re-entering an option on the displayed underlying after its chain has
                        // arrived only rebuilds the simulated positions and keeps all other state.
                        if( ( DisplaySymbol == _selectionSymbol ) && _isOptionChainReceived &&
                            string.IsNullOrWhiteSpace( _optionSymbol ) == false )
                        {
                            // user might have initiated same symbol again by clicking search icon
                            CreateSimulatedPositions();
                        }
                        else
                        {
                            // Otherwise the view starts over. Positions, the position error,
                            // presets, price targets and zoom are cleared before DisplaySymbol
                            // switches, and calculator defaults are applied unless
                            // _isSymbolPersisted is set.
                            _optionPositions.Clear();
                            PositionsErrorMessage = string.Empty;
                            if( VolatilityPresets != null )
                            {
                                VolatilityPresets.Clear();
                            }
                            DisplaySymbol = _selectionSymbol;

                            _arePriceTargetsChanged = false;
                            _persistedPriceTargets = null;

                            ResetZoomStatus();

                            if( _isSymbolPersisted == false )
                            {
                                SetDefaultValuesInProbCalc();
                                SetDefaultValuesInPLCalc();
                            }
                        }
                    }
                }

                // This runs on every assignment, including an unchanged symbol, but not after the
                // early returns above. Blank input clears IsNonOptionable and disables export; any
                // other text enables export.
                if( string.IsNullOrWhiteSpace( value ) )
                {
                    IsBlankSymbol = true;
                    IsNonOptionable = false;
                    IsExportAvailable = false;
                }
                else
                {
                    IsBlankSymbol = false;
                    IsExportAvailable = true;
                }

                // Mutual funds are not supported for any tab
                if( QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.IsFund )
                {
                    // A null QuoteItem or Quote skips this check. For a fund, the error is set and
                    // streaming stops even when the symbol itself did not change.
                    SetError( "SelectionSymbol", MFsNotSupported );
                    IsNonOptionable = true;
                    RaisePropertyChanged( "SelectionSymbol" );

                    StopStreaming();
                }
            }
        }

        public OptionStatistics OptionStatistics
        {
            get
            {
                // Null when no statistics container is set.
                return OptionStatisticsItem != null ? OptionStatisticsItem.Statistics : null;
            }
        }

        public OptionStatisticsContainer OptionStatisticsItem
        {
            get
            {
                return _optionStatisticsItem;
            }
            private set
            {
                if( _optionStatisticsItem != value )
                {
                    // OptionStatistics is read through this container, so both properties are
                    // raised.
                    _optionStatisticsItem = value;
                    RaisePropertyChanged( OptionStatisticsItemPropertyChangedEventArgs );
                    RaisePropertyChanged( OptionStatisticsPropertyChangedEventArgs );
                }
            }
        }

        public IEnumerable<OptionTradeStatisticViewModel> TradeStatistics
        {
            get
            {
                return _tradeStatistics;
            }
        }

        /// <summary>
        /// Accounts of the Client.
        /// </summary>
        public List<Account> Accounts
        {
            get
            {
                // Each read builds a new list, so changes to it do not reach the stored accounts.
                // Cast throws if an element is not an Account, and a null store gives null.
                return _accounts != null ? _accounts.Cast<Account>().ToList() : null;
            }
        }

        public Account SelectedAccount
        {
            get
            {
                return _selectedAccount;
            }
            set
            {
                // The equality check keeps a repeated assignment from resetting zoom or requesting
                // data again.
                if( _selectedAccount != value )
                {
                    ResetZoomStatus();

                    // Handlers are detached from the previous account's position collection and
                    // from each of its positions, so that account's changes no longer reach this
                    // view model. Nothing is detached when the old account is null or has no entry
                    // in ContextViewModel.Positions.
                    if( ( _selectedAccount != null ) &&
                        ( ContextViewModel.Positions != null ) &&
                        ( ContextViewModel.Positions.ContainsKey( _selectedAccount.Number ) ) )
                    {
                        ((System.Collections.Specialized.INotifyCollectionChanged)ContextViewModel.Positions[ _selectedAccount.Number ]).CollectionChanged -=
                            OnAccountPositionsCollectionChanged;

                        foreach( var position in ContextViewModel.Positions[ _selectedAccount.Number ] )
                        {
                            position.PropertyChanged -= OnAccountPositionsPropertyChanged;
                        }
                    }

                    // The previous account is kept to decide below whether option summary data
                    // must be requested again.
                    var current = _selectedAccount;
                    _selectedAccount = value;

                    // The notification is handed to UISync.Post rather than raised inline.
                    UISync.Post( () =>
                        {
                            RaisePropertyChanged( SelectedAccountPropertyChangedEventArgs );
                        } );

                    IsProfitLossAvailable = false;

                    //If option summary is not available raise the option summary request, we will apply the profit & loss score in response.
                    if( ( SelectedTab == OptionAnalyticsTab.ProfitLossCalculator ) ||
                        ( SelectedTab == OptionAnalyticsTab.ProbabilityCalculator ) )
                    {
                        // On the two calculator tabs, a request is made whenever a previous
                        // account existed, or on a first selection before summary data has
                        // arrived. A first selection made after summary data was received issues
                        // no request.
                        if( ( current != null ) || ( _isOptionSummaryReceived == false ) )
                        {
                            _arePriceTargetsChanged = false;
                            RequestOptionSummaryData();
                        }
                    }

                    // A null account leaves the stored account numbers unchanged. LocalContext
                    // must hold at least one entry.
                    if( _selectedAccount != null )
                    {
                        ToolLayoutProperties.ToolContext.AccountNumber = _selectedAccount.Number;
                        LocalContext[ 0 ].AccountNumber = _selectedAccount.Number;
                    }
                }
            }
        }

        public string PositionsErrorMessage
        {
            get
            {
                return _positionsErrorMessage;
            }
            set
            {
                if( _positionsErrorMessage != value )
                {
                    _positionsErrorMessage = value;
                    RaisePropertyChanged( PositionsErrorMessagePropertyChangedEventArgs );
                    // ShowPositionsError is derived from this message, so it is raised too.
                    RaisePropertyChanged( ShowPositionsErrorPropertyChangedEventArgs );
                }
            }
        }

        public bool ShowPositionsError
        {
            get
            {
                // A message containing only whitespace counts as no error.
                return string.IsNullOrWhiteSpace( PositionsErrorMessage ) == false;
            }
        }

        /// <summary>
        /// A container of OptionStrategies
        /// </summary>
        public ObservableCollection<StrategyPositionItemData> OptionPositions
        {
            get { return _optionPositions; }
        }

        /// <summary>
        /// Selected position item data from the positions list(Data Grid)
        /// Current supported configurations for a position are: 1. Single leg option position, 
        /// 2. single leg short equity position, 3. single leg long equity position, 4. Long stock and an option of upto 20 contracts
        /// </summary>
        public StrategyPositionItemData SelectedPosition
        {
            get { return _selectedPosition; }

            set
            {
                if( _selectedPosition != value )
                {
                    _selectedPosition = value;
                    RaisePropertyChanged( SelectedPositionChangedEventArgs );

                    // When the selection comes from the grid (_selectedPosUsingGrid),
                    // SelectedOptionPositions is left alone; otherwise it is brought in line with
                    // the new position here. A null position skips all of this.
                    if( ( _selectedPosUsingGrid == false ) && ( _selectedPosition != null ) )
                    {
                        _arePriceTargetsChanged = false;

                        var positions = new List<StrategyPositionItemData>();
                        // If the position is already among the selected items, every other non-leg
                        // item is unselected, so it becomes the only selected whole position; leg
                        // rows are left as they are.
                        if( SelectedOptionPositions.Contains( _selectedPosition ) )
                        {
                            _selectedPosition.IsSelected = true;
                            foreach( BaseOptionPositionItemData item in SelectedOptionPositions.ToList() )
                            {
                                if( !item.IsLegData && ( !( item ).Equals( _selectedPosition ) ) )
                                {
                                    positions.Add( item as StrategyPositionItemData );
                                }
                            }
                            UnselectPositions( positions );
                        }
                        else
                        {
                            // Otherwise the position is added to the selection. A summary row
                            // stands for all positions, so every OptionPositions item is selected
                            // instead.
                            if( _selectedPosition.IsSummaryData )
                            {
                                positions.AddRange( OptionPositions );
                            }
                            else
                            {
                                positions.Add( _selectedPosition );
                            }
                            //select the position if it is not in the list
                            SelectPositions( positions );
                        }
                        // Graphing needs evaluation prices: a normal row needs its own, and a
                        // summary row needs one on every selected item. Example: a summary row
                        // with one selected item lacking HasEvalPrice disables the chart and
                        // resets zoom.
                        if( ( _selectedPosition.HasEvalPrice && !_selectedPosition.IsSummaryData ) ||
                            ( _selectedPosition.IsSummaryData &&
                              SelectedOptionPositions.All( x => x.HasEvalPrice ) ) )
                        {
                            CanGraphPositions = true;
                            PopulateChart();
                        }
                        else
                        {
                            CanGraphPositions = false;
                            ResetZoomStatus();
                        }

                        // Only the profit and loss tab persists the selection.
                        if( SelectedTab == OptionAnalyticsTab.ProfitLossCalculator )
                        {
                            PersistSelectedOptionPositions();
                        }
                    }
                }
            }
        }

        public IEnumerable<DateTime> MonthlyExpirationDates
        {
            get
            {
                return _monthlyExpirationDates;
            }
            set
            {
                if( _monthlyExpirationDates != value )
                {
                    _monthlyExpirationDates = value;
                    RaisePropertyChanged( MonthlyExpirationDatesChangedEventArgs );
                }
            }
        }

        public DateTime StartDate { get; set; }

        public DateTime CurrentDate
        {
            get
            {
                // Read from the session model on every access rather than stored.
                return SessionModel.Value.DratefenTime.Value;
            }
        }

        /// <summary>
        ///  This message will be dispalyed in the green empty position grid
        /// </summary>
        public string PositionEmptyText
        {
            get
            {
                return _positionEmptyText;
            }
            set
            {
                if( _positionEmptyText != value )
                {
                    _positionEmptyText = value;
                    RaisePropertyChanged( PositionEmptyTextChangedEventArgs );
                }
            }
        }

        /// <summary>
        /// This could be selected in the calendar control. Used to calculate payoff profit or loss.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                if( _expirationDate != value )
                {
                    _expirationDate = value;
                    RaisePropertyChanged( ExpirationDatePropertyChangedEventArgs );
                }
            }
        }

        public ObservableCollection<BaseOptionPositionItemData> SelectedOptionPositions
        {
            get
            {
                return _selectedOptionPositions;
            }
            set
            {
                if( _selectedOptionPositions != value )
                {
                    _selectedOptionPositions = value;
                    RaisePropertyChanged( SelectedOptionPositionsChangedEventArgs );
                }
            }
        }

        #endregion

        #region PositionsHelper

        public double PositionsHeight
        {
            get
            {
                return _positionsHeight;
            }
            set
            {
                // There is no equality check, so each assignment notifies, even with the same
                // height.
                _positionsHeight = value;
                RaisePropertyChanged( PositionsHeightPropertyChangedEventArgs );
            }
        }

        public bool HasUserModifiedPositionsHeight
        {
            get
            {
                return _hasUserModifiedPositionsHeight;
            }
            set
            {
                // This also notifies on every assignment, including an unchanged value.
                _hasUserModifiedPositionsHeight = value;
                RaisePropertyChanged( HasUserModifiedPositionsHeightPropertyChangedEventArgs );
            }
        }

        public double InitialToolHeight { get; private set; }

        /// <summary>
        /// Flattened list data of hierarchical list
        /// </summary>
        public ObservableCollection<BaseOptionPositionItemData> FlattenedList
        {
            get
            {
                return _flattenedList;
            }
            set
            {
                if( _flattenedList != value )
                {
                    _flattenedList = value;
                    RaisePropertyChanged( "FlattenedList" );
                }
            }
        }

        public bool IsPinkSheets
        {
            get
            {
                return _isPinkSheets;
            }
            set
            {
                if( _isPinkSheets != value )
                {
                    _isPinkSheets = value;
                    RaisePropertyChanged( IsPinkSheetsChangedEventArgs );
                    // IsProbCalcDataAvailable depends on this flag, so it is raised as well.
                    RaisePropertyChanged( IsProbCalcDataAvailableEventArgs );
                }
            }
        }

        public bool IsProbCalcDataAvailable
        {
            get
            {
                // Reduces to IsPinkSheets || OCViewModel.IsProbCalcDataAvailable. Pink-sheet
                // symbols always report data as available, and OCViewModel is read, and must then
                // be non-null, only for other symbols.
                if( IsPinkSheets || ( IsPinkSheets == false && OCViewModel.IsProbCalcDataAvailable ) )
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This indicates that the order of positions changed since user expected. 
        /// So the positions will be sorted before next persistence operation.
        /// </summary>
        public bool NeedToResortPositions
        {
            get
            {
                return _needToResortPositions;
            }
            set
            {
                if( _needToResortPositions != value )
                {
                    _needToResortPositions = value;
                    // Raised only on a real change, so bindings see each switch once.
                    RaisePropertyChanged( NeedToResortPositionsEventArges );
                }
            }
        }

        public OptionAnalyticsProbabilityBarData PBar
        {
            get
            {
                return _pBarData;
            }
            set
            {
                if( _pBarData != value )
                {
                    _pBarData = value;
                    RaisePropertyChanged( PBarChangedEventArgs );
                }
            }
        }

        #endregion

        #region OC Preferences

        public IPLCalculatorPreferences PLCalcPreferences { get; private set; }

        public IProbCalculatorPreferences ProbCalcPreferences { get; private set; }

        #endregion

        #region Graph props

        /// <summary>
        /// It indicates whether the position can be graphed or not
        /// </summary>
        public bool CanGraphPositions
        {
            get
            {
                return _canGraphPositions;
            }
            set
            {
                if( _canGraphPositions != value )
                {
                    _canGraphPositions = value;
                    RaisePropertyChanged( CanGraphPositionsChangedEventArgs );
                }
            }
        }

        #endregion

        #region IV Menu

        #region IV Collection & Selectedmenu

        /// <summary>
        /// Holds list of IVItem(s) to be displayed in the dropdown menu list of the components - OC, Greeks Calculator
        /// </summary>
        public List<IVItem> IVItems
        {
            get { return _ivItems; }
        }

        public IVItem SelectedIVItem
        {
            get
            {
                return _selectedIVItem;
            }
            set
            {
                if( _selectedIVItem != value )
                {
                    // A new IV item discards any IVValue entered for the previous one, and its key
                    // is stored in the tool context. A null item clears the value without touching
                    // the context.
                    _selectedIVItem = value;
                    IVValue = null;
                    if( _selectedIVItem != null )
                    {
                        ToolLayoutProperties.ToolContext[ "SelectedIVItem" ] =
                            _selectedIVItem.Key.ToString();
                    }

                    RaisePropertyChanged( SelectedIVItemChangedEventArgs );
                }
            }
        }

        #endregion
        #endregion
    }
}
