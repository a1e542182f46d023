/*
 * Models one user-entered watch list row (symbol, quantity, purchase price, notes) and keeps edits
 * in temporary fields over an underlying WatchListItem until they are committed or discarded. Each
 * getter reads the temporary value when its matching "updated" flag is set, and otherwise reads
 * the stored item. Derived values such as basis, gain/loss and market value are recomputed on
 * every read from that effective value and the current QuoteItem. Setting a new symbol drops the
 * current quote and starts a streaming quote subscription; QuoteReceived and
 * QuoteItem_PropertyChanged then call SetSymbolValidity to set or clear the symbol error.
 * GetUpdatedWatchListItem writes pending edits into the item and resets the temporary state, while
 * CancelUpdate restores the earlier quote, resets that state and re-raises notifications for every
 * bound column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Item data class for custom watch list items
    /// </summary>
    public class CustomWatchListItemData : BaseWatchListItemData, System.ComponentModel.IEditableObject
    {
        #region Constants

        /// <summary>
        /// Shared event-argument instances for the unadjusted columns, reused by the notification
        /// arrays below. Static initializers run in textual order, so these must stay above the
        /// arrays; moved below them, the arrays would hold nulls at those positions.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedCostBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedCostBasis");
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedBasis");
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedGainLossPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedGainLoss");
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedGainLossPercentagePropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedGainLossPercentage");
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedGainLossPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedGainLoss");
        private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedGainLossPercentage");
        private static readonly System.ComponentModel.PropertyChangedEventArgs UnadjustedBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("UnadjustedBasis");
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsUnadjustedCostBasisValidPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("IsUnadjustedCostBasisValid");
        private static readonly System.ComponentModel.PropertyChangedEventArgs USDUnadjustedGainLossChangeStatusPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("USDUnadjustedGainLossChangeStatus");

        /// <summary>
        /// Substrings the Notes setter rejects; each is tested with Contains, so a single
        /// occurrence anywhere fails the whole note, e.g. "A&amp;B".
        /// </summary>
        private static string[] _invalidNotesCharacters = new string[]{"<",">","&","\""};

        /// <summary>
        /// Every column whose value depends on quantity. It is raised by the DisplayQuantity setter
        /// and when the underlying item reports a Quantity change, so that each bound cell re-reads
        /// its value in one pass.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs[] _quantityDependentPropertyEventArgs = 
        {
            new System.ComponentModel.PropertyChangedEventArgs(_propertyNameQuantity),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayQuantity"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("MarketValue"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayLocalMarketValue"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDMarketValue"),
            new System.ComponentModel.PropertyChangedEventArgs("CloseValue"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDCloseValue"),
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLoss"),
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("IsCostBasisValid"),
            IsUnadjustedCostBasisValidPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("GainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
        };

        /// <summary>
        /// Columns that depend on purchase price. Only CustomItemData_PropertyChanged raises this
        /// set, when the underlying item's PurchasePrice changes; the Price setter raises only
        /// "Price".
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs[] _purchasePriceDependentPropertyEventArgs = 
        {
            new System.ComponentModel.PropertyChangedEventArgs("PurchasePrice"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayPurchasePrice"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("Price"),
            new System.ComponentModel.PropertyChangedEventArgs("IsCostBasisValid"),
            IsUnadjustedCostBasisValidPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("GainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
        };

        /// <summary>
        /// Full refresh list that CancelUpdate raises after the temporary values are discarded, so
        /// the symbol, the quote-driven cells and the visibility flags are all re-read from the
        /// restored state.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs[] _allPropertyEventArgs = 
        {
            new System.ComponentModel.PropertyChangedEventArgs(_propertyNameSymbol),
            new System.ComponentModel.PropertyChangedEventArgs(_propertyNameQuantity),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayQuantity"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("MarketValue"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDMarketValue"),
            new System.ComponentModel.PropertyChangedEventArgs("CloseValue"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDCloseValue"),
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLoss"),
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("PurchasePrice"),
            new System.ComponentModel.PropertyChangedEventArgs("DisplayPurchasePrice"),
            new System.ComponentModel.PropertyChangedEventArgs("Price"),
            new System.ComponentModel.PropertyChangedEventArgs("QuoteItem"),
            new System.ComponentModel.PropertyChangedEventArgs("GainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new System.ComponentModel.PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("USDTodaysGainLossChangeStatus"),
            new System.ComponentModel.PropertyChangedEventArgs("AreLocalValuesVisible"),
            new System.ComponentModel.PropertyChangedEventArgs("AreUSDValuesVisible")
        };

        /// <summary>
        /// Custom numeric format with group separators and two to four decimals: 1234.5 gives
        /// "1,234.50" and 1.23456 gives "1.2346". Without an explicit culture, the separators
        /// follow the current culture.
        /// </summary>
        private const string NUMFORM_CS_2_4DP = "#,0.00##";
        /// <summary>
        /// Two fixed decimals with grouping, e.g. 1234.567 becomes "1,234.57".
        /// </summary>
        private const string PriceFormat2DP = "#,0.00";
        private const string _invalidRequestedSymbolErrorMessage = "Unknown symbol";
        private const string _notInternationalEnabledErrorMessage = "Not international enabled";
        private const string _nonNumericValueErrorMessage = "Enter a numeric value";
        private const string _invalidNotesMessage = "Notes can't contain <, >, &, or \"";
        private const string _maxNotesLengthExceededErrorMessage = "Notes can't exceed 100 characters";
        /// <summary>
        /// The limits in these messages are enforced on the raw input string length in the
        /// DisplayQuantity and Price setters, not on the parsed number.
        /// </summary>
        private const string _maxQuantityLengthExceededErrorMessage = "Quantity can't exceed 17 characters";
        private const string _maxPriceLengthExceededErrorMessage = "Price can't exceed 16 characters";
        private const string _negativeValueErrorMessage = "Enter a positive value";

        private const string _priceFormatString = "#,0.00##";
        /// <summary>
        /// Up to three decimals, with trailing zeros dropped: 100 gives "100", 2.5 gives "2.5" and
        /// 1.23456 gives "1.235".
        /// </summary>
        private const string _quantityFormatString = "#,0.###";

        private const string _propertyNameQuantity = "Quantity";
        private const string _propertyNamePrice = "Price";
        private const string _propertyNameNotes = "Notes";
        private const string _propertyNameSymbol = "Symbol";
        private const string _propertyNamePurchasePrice = "PurchasePrice";
        private const string _propertyNameDisplayPurchasePrice = "DisplayPurchasePrice";
        private const string _propertyNameDisplayQuantity = "DisplayQuantity";
        private const string _propertyNameLastPrice = "LastPrice";

        /// <summary>
        /// Placeholder shown in columns that have no meaning for a custom row, and in LastPrice
        /// while no valid quote is held.
        /// </summary>
        private const string _invalidValue = "--";
        private const string _fromUSDRegex = "^USD/\\w+$";

        #endregion

        #region Private variables

        /// <summary>
        /// Stored item for this row. Edits do not reach it until GetUpdatedWatchListItem copies the
        /// flagged temporary values in.
        /// </summary>
        private WatchListItem _customItemData;
        private IQuoteService _quoteService;

        /// <summary>
        /// NaN marks "no temporary value". Reads consult these fields only when the matching
        /// updated flag is set, and because NaN != x is always true, the first assignment through
        /// Quantity always registers.
        /// </summary>
        private double _quantity = double.NaN;
        private double _price = double.NaN;

        // Temp values, used until update function is called
        private System.Windows.Input.ICommand _cancelUpdateCommand;

        /// <summary>
        /// Pending symbol and its flag. While the flag is set, the pending value wins even when it
        /// is null or empty, which is how a cleared symbol is represented.
        /// </summary>
        private string _symbol;
        private bool _symbolUpdated;

        /// <summary>
        /// Raw text that failed quantity validation. DisplayQuantity returns it in place of the
        /// number so the user keeps seeing what they typed next to the error, while _quantity keeps
        /// its last good value.
        /// </summary>
        private string _quantityInvalidValue;
        private bool _quantityUpdated;

        /// <summary>
        /// Same role as _quantityInvalidValue, for the Price edit field.
        /// </summary>
        private string _priceInvalidValue;
        private bool _priceUpdated;

        private string _notes;
        private bool _notesUpdated;

        /// <summary>
        /// When false, international symbols are rejected in the Symbol setter before any quote is
        /// requested.
        /// </summary>
        private bool _isInternationalEnabled;

        /// <summary>
        /// Quote that was in effect before the first symbol edit; CancelUpdate restores it. It is
        /// only captured while null, so later symbol edits in the same session keep the earliest
        /// quote.
        /// </summary>
        private QuoteItem _previousQuoteItem;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor, creates an empty underlying custom item.
        /// </summary>
        public CustomWatchListItemData(IQuoteService quoteService, bool isInternationalEnabled)
        {
            _quoteService = quoteService;
            // A fresh item is created here, and unlike the other constructor no PropertyChanged
            // handler is attached to it, so nothing on it is forwarded as notifications.
            _customItemData = new WatchListItem();

            _isInternationalEnabled = isInternationalEnabled;

            // Creates CancelUpdateCommand; both constructors must call this before the command is
            // bound.
            InitializeCommands();

            // manually raise notifications for validation
            base.UseExplicitValidation = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="quoteService">Quote service</param>
        /// <param name="itemData">Underlying custom item data</param>
        public CustomWatchListItemData(IQuoteService quoteService, WatchListItem itemData, bool isInternationalEnabled)
        {
            _quoteService = quoteService;
            _customItemData = itemData;
            // Forwards changes on the stored item as dependent-column notifications through
            // CustomItemData_PropertyChanged; Cleanup removes the handler.
            _customItemData.PropertyChanged += CustomItemData_PropertyChanged;

            _isInternationalEnabled = isInternationalEnabled;

            InitializeCommands();

            // manually raise notifications for validation
            base.UseExplicitValidation = true;
        }

        #endregion 

        #region Public BaseItemData Properties

        /// <summary>
        /// Override for BaseItemData.Symbol
        /// </summary>
        public override string Symbol
        {
            get
            {
                // Falls back to the stored symbol only when no edit is pending, so a pending null
                // or empty symbol is returned as is.
                if (!_symbolUpdated)
                {
                    return _customItemData.Symbol;
                }

                return _symbol;
            }

            set
            {
                // Compares against the effective symbol, so re-entering the current value does
                // nothing. The comparison is case-sensitive: with "ABC" current, entering "abc"
                // still counts as a change and resets the row.
                if (Symbol != value)
                {
                    _symbolUpdated = true;

                    // Keep the pre-edit quote only on the first symbol change, so a cancel after
                    // several edits returns to the original quote.
                    if (_previousQuoteItem == null)
                    {
                        _previousQuoteItem = QuoteItem;
                    }

                    // Drop the old quote and its streaming subscription so no cell shows or
                    // receives data for the previous symbol while the new one is pending.
                    QuoteItem = null;

                    UnsubscribeFromQuoteService();

                    // Check international support

                    if (BaseQuoteViewModel.IsInternationalSymbol(value) && (!_isInternationalEnabled))
                    {
                        // Early return for a disallowed international symbol. The upper-cased text
                        // is kept so it can be displayed with the error, but no quote is requested
                        // and quantity, price and notes are not reset.
                        _symbol = value.ToUpper();
                        SetError(_propertyNameSymbol, _notInternationalEnabledErrorMessage);
                        RaisePropertyChanged(_propertyNameSymbol);
                        return;
                    }

                    // _symbol and _symbolUpdated must be assigned before RequestQuote, because
                    // RequestQuote builds its symbol list from the Symbol getter.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Request quote for symbol
                        _symbol = value.ToUpper();
                        RequestQuote();
                    }
                    else
                    {
                        // Null out this symbol
                        _symbol = value;
                        // A blank symbol has nothing to validate, so any old error is cleared;
                        // raising LastPrice makes that cell re-read and show empty.
                        ClearError(_propertyNameSymbol);

                        RaisePropertyChanged(_propertyNameLastPrice);
                    }

                    // Reset the other inputs through their setters: "0" parses cleanly, clears any
                    // error and marks quantity and price as updated, and both then display as
                    // empty because zero is shown blank. Notes changes only if the pending text
                    // differs from empty.
                    DisplayQuantity = "0";
                    Price = "0";
                    Notes = string.Empty;

                    RaisePropertyChanged(_propertyNameSymbol);
                }
            }
        }

        /// <summary>
        /// Override for BaseItemData.Quantity
        /// </summary>
        public override double Quantity
        {
            get
            {
                if (!_quantityUpdated)
                {
                    return _customItemData.Quantity;
                }

                return _quantity;
            }

            set
            {
                // Compares with the temporary field rather than the effective Quantity, and raises
                // only "Quantity"; the full dependent set is raised by the DisplayQuantity setter.
                if (_quantity != value)
                {
                    _quantity = value;
                    _quantityUpdated = true;
                    RaisePropertyChanged(_propertyNameQuantity);
                }
            }
        }
        
        /// <summary>
        /// Override for BaseItemData.AdjustedQuantity
        /// </summary>
        public override double AdjustedQuantity
        {
            get
            {
                // Option quantities are scaled by contract size, e.g. 2 contracts with a contract
                // size of 100 give 200. Other rows and rows without a valid quote use the raw
                // quantity.
                if (this.HasValidQuote && this.IsOption)
                {
                    return this.Quantity * this.QuoteItem.Quote.ContractSize;
                }

                return this.Quantity;
            }
        }

        /// <summary>
        /// Override for BaseItemData.IsCustom
        /// </summary>
        public override bool IsCustom
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if the item can request a quote
        /// </summary>
        public override bool IsQuotable
        {
            get 
            {
                // Same temporary-versus-stored choice as the Symbol getter. Only null or empty
                // counts as not quotable.
                var symbol = _symbolUpdated ? _symbol : this._customItemData.Symbol;
                return !string.IsNullOrEmpty(symbol);
            }
        }

        /// <summary>
        /// Override for BaseItemData.IsCore
        /// </summary>
        public override bool IsCore
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Override for BaseItemData.Basis
        /// </summary>
        public override double? Basis
        {
            get
            {
                // Reads the numeric temporary values directly, not the Price or DisplayQuantity
                // strings, so text rejected by validation has no effect on basis.
                var price = _priceUpdated ? _price : this._customItemData.PurchasePrice;
                var quantity = _quantityUpdated ? _quantity : this._customItemData.Quantity;

                // Zero price or zero quantity yields no basis, which makes IsCostBasisValid false
                // and makes DisplayCostBasis show zero.
                if (price == 0 || quantity == 0)
                {
                    return null;
                }

                if (this.HasValidQuote && this.IsOption)
                {
                    // A contract size of zero falls back to 1. Example: price 2.50, quantity 3,
                    // contract size 100 gives 2.50 * 3 * 100 = 750.
                    return price * quantity * (this.QuoteItem.Quote.ContractSize != 0 ? this.QuoteItem.Quote.ContractSize : 1);
                }

                return price * quantity;
            }
        }

        /// <summary>
        /// Override for BaseItemData.UnadjustedBasis
        /// </summary>
        public override double? UnadjustedBasis
        {
            get
            {
                // Computed exactly as Basis is, so the adjusted and unadjusted bases of a custom
                // row are always equal.
                double? _unadjBasis = null;

                var price = _priceUpdated ? _price : this._customItemData.PurchasePrice;
                var quantity = _quantityUpdated ? _quantity : this._customItemData.Quantity;

                if (price != 0 && quantity != 0)
                {
                    if (this.HasValidQuote && this.IsOption)
                    {
                        _unadjBasis = price * quantity * (this.QuoteItem.Quote.ContractSize != 0 ? this.QuoteItem.Quote.ContractSize : 1);
                    }
                    else
                    {
                        _unadjBasis = price * quantity;
                    }
                }

                return _unadjBasis;
            }
        }

        /// <summary>
        /// Override for BaseItemData.USDBasis
        /// </summary>
        public override double? USDBasis
        {
            get
            {
                // Only currency rows report a USD basis. The value is the local basis itself, with
                // no conversion applied.
                if (!this.IsCurrency)
                {
                    return null;
                }

                return this.Basis;
            }
        }

        /// <summary>
        /// Override for BaseItemData.USDUnadjustedBasis
        /// </summary>
        public override double? USDUnadjustedBasis
        {
            get
            {
                if (!this.IsCurrency)
                {
                    return null;
                }

                return this.UnadjustedBasis;
            }
        }
        /// <summary>
        /// Override for BaseItemData.DisplayUSDBasis
        /// </summary>
        public override string DisplayUSDBasis
        {
            get
            {
                // Formats with the current culture, whereas DisplayUSDUnadjustedBasis uses the
                // invariant culture, so the two can show different separators under a non-English
                // culture.
                return (this.IsCurrency && this.USDBasis != null && this.USDBasis.HasValue) ? this.USDBasis.Value.ToString(PriceFormat2DP) : string.Empty;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDUnadjustedBasis
        /// </summary>
        public override string DisplayUSDUnadjustedBasis
        {
            get
            {
                return (this.IsCurrency && this.USDUnadjustedBasis != null && this.USDUnadjustedBasis.HasValue) ? this.USDUnadjustedBasis.Value.ToString(PriceFormat2DP, CultureInfo.InvariantCulture) : string.Empty;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayCostBasis
        /// </summary>
        public override string DisplayCostBasis
        {
            get
            {
                // A missing basis is shown as zero with the currency symbol, e.g. the symbol
                // followed by "0.00", rather than as blank.
                var basis = this.Basis != null && this.Basis.HasValue ? this.Basis.Value : 0;

                return this.CurrencySymbol + basis.ToString(PriceFormat2DP);
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUnadjustedCostBasis
        /// </summary>
        public override string DisplayUnadjustedCostBasis
        {
            get
            {
                var unadjBasis = this.UnadjustedBasis != null && this.UnadjustedBasis.HasValue ? this.UnadjustedBasis.Value : 0;

                return this.CurrencySymbol + unadjBasis.ToString(PriceFormat2DP, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayPurchasePrice
        /// </summary>
        public override string DisplayPurchasePrice
        {
            get
            {
                // Shows the pending price when one is set, e.g. 12.5 becomes the currency symbol
                // plus "12.50"; a zero price shows as "0.00" here, while the Price edit field
                // shows blank.
                var purchasePrice = _priceUpdated ? _price : this._customItemData.PurchasePrice;

                return this.CurrencySymbol + purchasePrice.ToString(_priceFormatString);
            }
        }

        /// <summary>
        /// Override for BaseItemData.USDPurchasePrice
        /// </summary>
        public override double? USDPurchasePrice
        {
            get
            {
                if (this.IsCurrency)
                {
                    return this.PurchasePrice;
                }

                return null;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDPurchasePrice
        /// </summary>
        public override string DisplayUSDPurchasePrice
        {
            get
            {
                return (this.IsCurrency && this.USDPurchasePrice != null && this.USDPurchasePrice.HasValue) ? this.USDPurchasePrice.Value.ToString(_priceFormatString) : string.Empty;
            }
        }

        /// <summary>
        /// Override for BaseItemData.PurchasePrice
        /// </summary>
        public override double PurchasePrice
        {
            get
            {
                // Returns only the stored purchase price and ignores any pending edit, so
                // USDPurchasePrice and its display show the committed value until
                // GetUpdatedWatchListItem runs.
                if (_customItemData == null)
                {
                    return 0;
                }

                return _customItemData.PurchasePrice;
            }
        }

        /// <summary>
        /// Custom rows carry no close value, so the numeric value is zero and the display value is
        /// the placeholder.
        /// </summary>
        public override double USDCloseValue
        {
            get { return 0; }
        }

        public override string DisplayUSDCloseValue
        {
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.USDGainLoss
        /// </summary>
        public override double? USDGainLoss
        {
            get
            {
                double? usdGain = null;

                if (this.IsCurrency)
                {

                    // Requires a nonzero USD basis. Example: quantity 1000 with a USD bid of 1.10
                    // gives a market value of 1100; a basis of 1000 * 1.05 = 1050 then gives a
                    // gain of 50.
                    if (this.USDBasis != null && this.USDBasis.HasValue && this.USDBasis != null && this.USDBasis.HasValue && this.USDBasis.Value != 0)
                    {
                        usdGain = this.USDMarketValue - this.USDBasis.Value;
                    }
                }

                return usdGain;
            }
        }

        /// <summary>
        /// Override for BaseItemData.USDUnadjustedGainLoss
        /// </summary>
        public override double? USDUnadjustedGainLoss
        {
            get
            {
                double? usdUnadjGain = null;

                if (this.IsCurrency)
                {
                    // Same rule as USDGainLoss, applied to the unadjusted basis; for a custom row
                    // the two results are the same because the two bases are equal.
                    if (this.USDUnadjustedBasis != null && this.USDUnadjustedBasis.HasValue && this.USDUnadjustedBasis != null && this.USDUnadjustedBasis.HasValue && this.USDUnadjustedBasis.Value != 0)
                    {
                        usdUnadjGain = this.USDMarketValue - this.USDUnadjustedBasis.Value;
                    }
                }

                return usdUnadjGain;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDGainLoss
        /// </summary>
        public override string DisplayUSDGainLoss
        {
            get
            {
                // Empty when there is no USD gain/loss, which covers non-currency rows and rows
                // without a basis.
                return (this.USDGainLoss != null && this.USDGainLoss.HasValue) ? this.USDGainLoss.Value.ToString(PriceFormat2DP) : string.Empty;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDUnadjustedGainLoss
        /// </summary>
        public override string DisplayUSDUnadjustedGainLoss
        {
            get
            {
                return (this.USDUnadjustedGainLoss != null && this.USDUnadjustedGainLoss.HasValue) ? this.USDUnadjustedGainLoss.Value.ToString(PriceFormat2DP, CultureInfo.InvariantCulture) : string.Empty;
            }

        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDGainLossPercentage
        /// </summary>
        public override string DisplayUSDGainLossPercentage
        {
            get
            {
                var percent = string.Empty;

                // The percentage itself comes from the base class; this only formats it to two
                // decimals with the current culture and gives empty when it has no value.
                if (this.USDGainLossPercentage != null && this.USDGainLossPercentage.HasValue && this.USDGainLossPercentage != null && this.USDGainLossPercentage.HasValue)
                {
                    percent = this.USDGainLossPercentage.Value.ToString(PriceFormat2DP);
                }

                return percent;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayUSDUnadjustedGainLossPercentage
        /// </summary>
        public override string DisplayUSDUnadjustedGainLossPercentage
        {
            get
            {
                var percent = string.Empty;

                if (this.USDUnadjustedGainLossPercentage != null && this.USDUnadjustedGainLossPercentage.HasValue)
                {
                    // Same formatting as the adjusted percentage, but culture-invariant.
                    percent = this.USDUnadjustedGainLossPercentage.Value.ToString(PriceFormat2DP, CultureInfo.InvariantCulture);
                }

                return percent;
            }
        }

        /// <summary>
        /// Override for BaseItemData.IsTodaysGainLossValid
        /// </summary>
        public override bool IsTodaysGainLossValid
        {
            // Currency rows never report today's gain/loss as valid, whatever the base class
            // decides.
            get { return base.IsTodaysGainLossValid && !this.IsCurrency; }
        }
        
        /// <summary>
        /// Override for BaseItemData.USDMarketValue
        /// </summary>
        public override double USDMarketValue
        {
            get
            {
                if (this.IsCurrency)
                {
                    var usdMarketValue = 0.0;

                    // Values the position at the USD bid price times the contract-adjusted
                    // quantity, and falls back to zero when the quote or its USD quote is missing.
                    // Non-currency rows always report zero.
                    if (QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.USDQuote != null)
                    {
                        usdMarketValue = AdjustedQuantity * QuoteItem.Quote.USDQuote.BidPrice;
                    }

                    return usdMarketValue;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayQuantity
        /// </summary>
        public override string DisplayQuantity
        {
            get
            {
                // Rejected input takes priority over the parsed value, so the cell keeps showing
                // the bad text while its error is set.
                if (!string.IsNullOrWhiteSpace(_quantityInvalidValue))
                {
                    return _quantityInvalidValue;
                }

                var quantity = _quantityUpdated ? _quantity : this._customItemData.Quantity;

                // Zero is shown blank, so a row just reset by a symbol change shows an empty
                // quantity.
                if (quantity != 0)
                {
                    return quantity.ToString(_quantityFormatString);
                }

                return string.Empty;
            }

            set
            {
                var newValue = 0.0;

                // Blank input is treated as "0", so clearing the cell sets the quantity to zero
                // without an error.
                var valueString = string.IsNullOrWhiteSpace(value) ? "0" : value;

                // Parsing uses the current culture, so in English cultures "1,000" is accepted as
                // 1000 while "abc" fails. On failure the raw text and error are kept and the last
                // good quantity stays in effect.
                if (!double.TryParse(valueString, out newValue))
                {
                    _quantityInvalidValue = value;

                    SetError(_propertyNameDisplayQuantity, _nonNumericValueErrorMessage);

                    return;
                }

                // The length check runs after parsing, so an 18-digit entry that parses is still
                // rejected. Unlike Price, there is no sign check, so negative quantities are
                // accepted.
                if (valueString.Length > 17)
                {
                    _quantityInvalidValue = value;

                    SetError(_propertyNameDisplayQuantity, _maxQuantityLengthExceededErrorMessage);

                    return;
                }

                // Commits the parsed value to the temporary field, drops any remembered bad text
                // and error, then notifies every quantity-dependent column.
                _quantity = newValue;
                _quantityUpdated = true;
                _quantityInvalidValue = null;

                ClearError(_propertyNameDisplayQuantity);

                RaisePropertyChanged(_quantityDependentPropertyEventArgs);
            }
        }

        /// <summary>
        /// Editable text form of the purchase price. The getter shows the pending or stored price
        /// with two to four decimals, and the setter validates before storing into _price.
        /// </summary>
        public string Price
        {
            get
            {
                // As with quantity, remembered invalid text is shown in place of the number while
                // its error stands.
                if (!string.IsNullOrWhiteSpace(_priceInvalidValue))
                {
                    return _priceInvalidValue;
                }

                var price = _priceUpdated ? _price : this._customItemData.PurchasePrice;

                if (price != 0)
                {
                    // Nonzero prices use two to four decimals, e.g. 12.5 shows as "12.50"; zero
                    // shows blank.
                    return price.ToString(NUMFORM_CS_2_4DP);
                }

                return string.Empty;
            }

            set
            {
                var newValue = 0.0;

                // Blank input means zero, so clearing the cell removes the price without an error.
                var valueString = string.IsNullOrWhiteSpace(value) ? "0" : value;

                if (!double.TryParse(valueString, out newValue))
                {
                    _priceInvalidValue = value;

                    SetError(_propertyNamePrice, _nonNumericValueErrorMessage);

                    return;
                }

                // Checks run in this order: numeric, then non-negative, then length. "-5"
                // therefore fails with the negative-value message even though it parses.
                if (newValue < 0)
                {
                    _priceInvalidValue = value;

                    SetError(_propertyNamePrice, _negativeValueErrorMessage);

                    return;
                }

                // The limit applies to the raw text, so a 17-character numeric entry is rejected
                // after it has parsed and passed the sign check.
                if (valueString.Length > 16)
                {
                    _priceInvalidValue = value;

                    SetError(_propertyNamePrice, _maxPriceLengthExceededErrorMessage);

                    return;
                }

                _price = newValue;
                _priceUpdated = true;
                _priceInvalidValue = null;

                ClearError(_propertyNamePrice);

                // Only "Price" is raised here; basis and gain/loss cells pick up the new price
                // when something else refreshes them.
                RaisePropertyChanged(_propertyNamePrice);
            }
        }

        /// <summary>
        /// Override for BaseItemData.Notes
        /// </summary>
        public override string Notes
        {
            get
            {
                if (!_notesUpdated)
                {
                    return _customItemData.Notes;
                }

                return _notes;
            }

            set
            {
                // Compares with the temporary field, not the effective Notes, so while no edit is
                // pending (_notes is null) re-entering the stored text still marks notes as
                // updated.
                if (_notes != value)
                {
                    _notes = value;
                    _notesUpdated = true;

                    // Check max note length

                    if (value.Length > 100)
                    {
                        // A note longer than 100 characters is still stored and flagged as
                        // updated, but the error is set and the character check is skipped.
                        SetError(_propertyNameNotes, _maxNotesLengthExceededErrorMessage);
                        RaisePropertyChanged(_propertyNameNotes);
                        return;
                    }

                    // Validate any notes

                    foreach (string invalidChar in _invalidNotesCharacters)
                    {
                        // The first forbidden substring found sets the error and stops the scan;
                        // the value stays stored.
                        if (value.Contains(invalidChar))
                        {
                            SetError(_propertyNameNotes, _invalidNotesMessage);
                            RaisePropertyChanged(_propertyNameNotes);
                            return;
                        }
                    }
                    
                    // Reached only when the note passes both checks.
                    ClearError(_propertyNameNotes);
                    RaisePropertyChanged(_propertyNameNotes);
                }
            }
        }

        /// <summary>
        /// Command form of CancelUpdate for binding; it is created in the constructors through
        /// InitializeCommands.
        /// </summary>
        public ICommand CancelUpdateCommand
        {
            get { return _cancelUpdateCommand; }
        }

        /// <summary>
        /// Custom rows have no tax lots to request.
        /// </summary>
        public override bool CanRequestTaxLots
        {
            get { return false; }
        }

        /// <summary>
        /// Override for BaseItemData.IsCostBasisPending
        /// </summary>
        public override bool IsCostBasisPending
        {
            get { return false; }
        }

        /// <summary>
        /// Override for BaseItemData.IsCostBasisValid
        /// </summary>
        public override bool IsCostBasisValid
        {
            get
            {
                // True only when a basis exists and is nonzero, which in practice means both the
                // effective price and quantity are nonzero.
                return Basis != null && Basis.HasValue && Basis != null && Basis.HasValue && Basis.Value != 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.IsUnadjustedCostBasisValid
        /// </summary>
        public override bool IsUnadjustedCostBasisValid
        {
            get
            {
                // Same rule as IsCostBasisValid, evaluated on the unadjusted basis.
                return this.UnadjustedBasis != null && this.UnadjustedBasis.HasValue && this.UnadjustedBasis.Value != 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayCloseQuantity
        /// </summary>
        public override string DisplayCloseQuantity
        {
            // Account- and holding-specific columns have no source for a custom row, so each
            // returns the placeholder or zero.
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.CloseQuantity
        /// </summary>
        public override double CloseQuantity
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.AdjustedCloseQuantity
        /// </summary>
        public override double AdjustedCloseQuantity
        {
            get { return 0; }
        }

        /// <summary>
        /// Override for BaseItemData.AccountType
        /// </summary>
        public override string AccountType
        {
            // Account fields are not tied to any account for a custom row and show the
            // placeholder.
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.BasketIndicator
        /// </summary>
        public override string BasketIndicator
        {
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.HouseRequirementPercentage
        /// </summary>
        public override decimal HouseRequirementPercentage
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayHouseRequirementPercentage
        /// </summary>
        public override string DisplayHouseRequirementPercentage
        {
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.FactorAmount
        /// </summary>
        public override decimal FactorAmount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayFactorAmount
        /// </summary>
        public override string DisplayFactorAmount
        {
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.FaceAmount
        /// </summary>
        public override decimal FaceAmount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayFaceAmount
        /// </summary>
        public override string DisplayFaceAmount
        {
            get
            {
                return _invalidValue;
            }
        }

        /// <summary>
        /// Override for BaseItemData.AreUSDValuesVisible
        /// </summary>
        public override bool AreUSDValuesVisible
        {
            get
            {
                // USD and local columns are mutually exclusive: currency rows show only USD values
                // and all other rows only local ones.
                return IsCurrency;
            }
        }

        /// <summary>
        /// Override for BaseItemData.AreLocalValuesVisible
        /// </summary>
        public override bool AreLocalValuesVisible
        {
            get
            {
                return !IsCurrency;
            }
        }

        /// <summary>
        /// Override for BaseItemData.AreLocalAndDomesticValuesVisible
        /// </summary>
        public override bool AreLocalAndDomesticValuesVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Override for BaseItemData.AreTaxLotsVisible
        /// </summary>
        public override bool AreTaxLotsVisible
        {
            get
            {
                return false;
            }
            // The setter discards the value, so tax lots stay hidden.
            set
            {
                // Ignore for custom row
            }
        }
        
        /// <summary>
        /// Gets the formatted last price of the quote
        /// </summary>
        public string LastPrice
        {
            get
            {
                // Three states: empty with no symbol, the placeholder while no valid quote is
                // held, and otherwise the formatted last price. Currency rows read the USD quote,
                // e.g. 1.2345 shows as "1.2345" and 100 as "100.00".
                if (string.IsNullOrEmpty(Symbol))
                {
                    return string.Empty;
                }

                if (HasValidQuote == false)
                {
                    return _invalidValue;
                }

                if (IsCurrency)
                {
                    double lastUsd = QuoteItem.Quote.USDQuote.LastPrice;
                    return lastUsd.ToString(NUMFORM_CS_2_4DP);
                }

                return QuoteItem.Quote.LastPrice.ToString(NUMFORM_CS_2_4DP);
            }
        }

        /// <summary>
        /// Override for BaseItemData.DisplayLastPrice
        /// </summary>
        public override string DisplayLastPrice 
        { 
            get 
            {
                // Checks only that a quote object exists, not that it is valid. Mutual funds use
                // the quote's own formatted string, and the currency symbol is prefixed only on
                // rows that show local values.
                if (this.QuoteItem != null && this.QuoteItem.Quote != null)
                {
                    if (this.QuoteItem.Quote.Security.Type == SecurityType.Mutual)
                    {
                        return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.QuoteItem.Quote.LastPriceStringValue);
                    }

                    return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.IsCurrency ? this.QuoteItem.Quote.USDQuote.LastPrice.ToString(NUMFORM_CS_2_4DP) : this.QuoteItem.Quote.LastPrice.ToString(NUMFORM_CS_2_4DP));
                }

                return string.Empty;
            } 
        }

        public override string DisplayLocalBidPrice
        {
            get 
            {
                // Currency rows show the USD bid to two decimals; other rows use the quote's own
                // bid display text. Empty until a valid quote arrives.
                if (this.HasValidQuote)
                {
                    if (this.IsCurrency)
                    {
                        return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.USDQuote.BidPrice.ToString(PriceFormat2DP));
                    }

                    return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.DisplayBid);
                }

                return string.Empty; 
            }
        }

        public override string DisplayLocalAskPrice
        {
            get
            {
                // Mirrors DisplayLocalBidPrice using the ask side.
                if (this.HasValidQuote)
                {
                    if (this.IsCurrency)
                    {
                        return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.USDQuote.AskPrice.ToString(PriceFormat2DP));
                    }

                    return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.DisplayAsk);
                }

                return string.Empty;
            }
        }

        public override string AccountName
        {
            get { return _invalidValue;  }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unsubscribes from quote service
        /// </summary>
        public void UnsubscribeFromQuoteService()
        {
            // Does nothing when no request is active; clearing QuoteRequest afterwards means a
            // second call is also a no-op.
            if ((_quoteService != null) && (QuoteRequest != null))
            {
                _quoteService.Unsubscribe(QuoteRequest);
                QuoteRequest = null;
            }
        }

        /// <summary>
        /// Sets symbol validity error message
        /// </summary>
        public override void SetSymbolValidity(Quote itemQuote)
        {
            if (itemQuote != null)
            {
                // Drops responses for an earlier symbol. If the user types "AB" and then "ABC", a
                // late quote whose Security.Symbol is "AB" no longer matches and changes nothing.
                // The comparison is case-sensitive against the upper-cased Symbol.
                if ((itemQuote.Security != null) && (itemQuote.Security.Symbol != Symbol))
                {
                    // ignore if it's from a previous quote request
                    return;
                }

                // An invalid quote sets the error but raises no Symbol notification, unlike the
                // success path below.
                if (itemQuote.IsValidQuote == false)
                {
                    SetError(_propertyNameSymbol, _invalidRequestedSymbolErrorMessage);
                    return;
                }

                // successful symbol validation
                ClearError(_propertyNameSymbol);
                // With explicit validation enabled, raising Symbol is what makes the bound cell
                // re-read its now-cleared error.
                RaisePropertyChanged(_propertyNameSymbol);
            }
            else
            {
                // A missing quote counts as an unknown symbol.
                SetError(_propertyNameSymbol, _invalidRequestedSymbolErrorMessage);
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the quote request for this symbol
        /// </summary>
        internal Tellevex.Kali.Common.Abstractions.Request<QuoteRequest, List<QuoteItem>> QuoteRequest
        {
            // Holds the active streaming subscription; set by RequestQuote and cleared by
            // UnsubscribeFromQuoteService.
            get;
            private set;
        }

        /// <summary>
        /// Gets the internal WatchListItem data
        /// </summary>
        internal WatchListItem WatchListItem
        {
            get { return _customItemData; }
        }

        /// <summary>
        /// Gets if any property has been changed through this class since updating
        /// </summary>
        internal bool HasUpdates
        {
            // True once any setter has recorded a value, even one equal to the stored value; a
            // symbol change, for example, also marks quantity and price through its reset.
            get { return _symbolUpdated || _quantityUpdated || _priceUpdated || _notesUpdated; }
        }

        /// <summary>
        /// Requests a new quote for the current symbol
        /// </summary>
        internal void RequestQuote()
        {
            // Clears the quote, then subscribes to a streaming, unconflated quote for the current
            // Symbol alone, with responses routed to QuoteReceived. Any earlier subscription is
            // not released here; the Symbol setter unsubscribes before calling this.
            QuoteItem = null;

            var request =
                new QuoteRequest()
                {
                    Conflation = ConflationLevel.None,
                    IsStreaming = true,
                    SymbolList = new List<string> { Symbol }
                };

            QuoteRequest = new Tellevex.Kali.Common.Abstractions.Request<QuoteRequest, List<QuoteItem>>(request, QuoteReceived);
            _quoteService.Subscribe(QuoteRequest);
        }

        /// <summary>
        /// Cancel all changes since last update
        /// </summary>
        internal void CancelUpdate()
        {
            // Parameterless overload used by CancelEdit.
            CancelUpdate(null);
        }

        /// <summary>
        /// Cancel all changes since last update
        /// </summary>
        /// <param name="parameter">Optional parameter, unused</param>
        internal void CancelUpdate(object parameter)
        {
            // The pre-edit quote must be restored before FlushTemporaryValues, because the flush
            // clears _symbolUpdated.
            if (_symbolUpdated)
            {
                QuoteItem = _previousQuoteItem;
            }

            FlushTemporaryValues();

            // Runs after the flush so that SetSymbolValidity compares the restored quote with the
            // stored symbol, not the discarded one, and clears the error the edit may have left.
            if (QuoteItem != null)
            {
                SetSymbolValidity(QuoteItem.Quote);
            }

            // Every bound value may have changed back, so the full notification set is raised.
            RaisePropertyChanged(_allPropertyEventArgs);
        }

        /// <summary>
        /// Flush any unsaved values
        /// </summary>
        internal void FlushTemporaryValues()
        {
            // Resetting the flags makes every getter fall back to the stored item, and NaN
            // restores the "no temporary value" marker.
            _symbol = null;
            _notes = null;

            _quantity = double.NaN;
            _price = double.NaN;

            _symbolUpdated = false;
            _notesUpdated = false;
            _quantityUpdated = false;
            _priceUpdated = false;
        }

        /// <summary>
        /// Updates the watch list item and returns it to the caller, resetting the temporary values
        /// </summary>
        /// <returns>Updated WatchListItem</returns>
        internal WatchListItem GetUpdatedWatchListItem()
        {
            // Copy over adjusted values

            if (_symbolUpdated)
            {
                // Only flagged fields are written, so untouched fields keep their stored values.
                // The same instance is returned, not a copy, and the temporary state is cleared
                // afterwards.
                _customItemData.Symbol = _symbol;
            }

            if (_priceUpdated)
            {
                _customItemData.PurchasePrice = _price;
            }

            if (_quantityUpdated)
            {
                _customItemData.Quantity = _quantity;
            }

            if (_notesUpdated)
            {
                _customItemData.Notes = _notes;
            }

            FlushTemporaryValues();

            return _customItemData;
        }

        internal WatchListItem GetCopyOfUpdatedWatchListItem()
        {
            // Builds a new WatchListItem from the stored one and overlays the pending edits.
            // Neither the stored item nor the temporary state is changed, so edits stay pending
            // after this call.
            var copy = new WatchListItem(_customItemData);

            if (_symbolUpdated)
            {
                copy.Symbol = _symbol;
            }

            if (_priceUpdated)
            {
                copy.PurchasePrice = _price;
            }

            if (_quantityUpdated)
            {
                copy.Quantity = _quantity;
            }

            if (_notesUpdated)
            {
                copy.Notes = _notes;
            }

            return copy;
        }      

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            // Binds the command to the object-parameter overload of CancelUpdate; the parameter is
            // ignored.
            _cancelUpdateCommand = new Tellevex.Kali.CommonUI.PAL.RelayCommand<Object>(CancelUpdate);
        }

        private void QuoteReceived(Tellevex.Kali.Common.Abstractions.Response<QuoteRequest, List<QuoteItem>> response)
        {
            // Detach from the outgoing quote item first, so a superseded item cannot raise into
            // this row once it is replaced.
            if (QuoteItem != null)
            {
                QuoteItem.PropertyChanged -= QuoteItem_PropertyChanged;
            }

            // Picks the first result whose symbol matches the current Symbol, ignoring case.
            QuoteItem = response.Result.FirstOrDefault(q => string.Equals(q.Symbol, Symbol, StringComparison.CurrentCultureIgnoreCase));

            // If the quote is already filled in, validate and refresh LastPrice now; otherwise
            // wait for the item to report its Quote.
            if (QuoteItem.Quote != null)
            {
                SetSymbolValidity(QuoteItem.Quote);
                RaisePropertyChanged("LastPrice");
            }
            else
            {
                QuoteItem.PropertyChanged += QuoteItem_PropertyChanged;
            }           
        }

        protected override void QuoteItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Base handling runs first; this override adds a one-shot reaction to the quote
            // arriving.
            base.QuoteItem_PropertyChanged(sender, e);

            var item = sender as QuoteItem;

            if (item == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Quote":
                    // Unsubscribes before validating, so this handler acts only once per quote
                    // item; later quote updates reach the row through Quote_PropertyChanged.
                    item.PropertyChanged -= QuoteItem_PropertyChanged;
                    SetSymbolValidity(item.Quote);
                    RaisePropertyChanged("LastPrice");
                    break;
            }
        }

        /// <summary>
        /// Event handler for customItemData.PropertyChanged
        /// </summary>
        private void CustomItemData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Maps changes on the stored item to the columns derived from them. The case labels
            // use the property-name constants, so those constants must match WatchListItem's
            // property names exactly.
            switch (e.PropertyName)
            {
                case _propertyNameQuantity:
                    RaisePropertyChanged(_quantityDependentPropertyEventArgs);
                    break;

                case _propertyNameNotes:
                    RaisePropertyChanged(_propertyNameNotes);
                    break;

                case _propertyNamePurchasePrice:
                    RaisePropertyChanged(_purchasePriceDependentPropertyEventArgs);
                    break;

                case _propertyNameSymbol:
                    RaisePropertyChanged(_propertyNameSymbol);
                    break;
            }
        }

        #endregion

        internal override void Cleanup()
        {
            // Releases the quote subscription and both event handlers so the quote service and the
            // stored item hold no reference back to this row.
            base.Cleanup();

            UnsubscribeFromQuoteService();

            if (_customItemData != null)
            {
                _customItemData.PropertyChanged -= CustomItemData_PropertyChanged;
            }

            if (QuoteItem != null)
            {
                QuoteItem.PropertyChanged -= QuoteItem_PropertyChanged;
            }
        }

        protected override void Quote_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Relays streaming last-price updates so the LastPrice cell refreshes; all other quote
            // changes are left to the base class.
            base.Quote_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case _propertyNameLastPrice:
                    RaisePropertyChanged(_propertyNameLastPrice);
                    break;
            }
        }

        #region IEditableObject Members

        /// <summary>
        /// Edits are already buffered by the property setters, so starting an edit needs no
        /// snapshot.
        /// </summary>
        public void BeginEdit()
        {
            
        }

        public void CancelEdit()
        {
            // Lets a bound row's cancel discard all pending edits through CancelUpdate.
            CancelUpdate();
        }

        /// <summary>
        /// Committing is done by GetUpdatedWatchListItem, not here, so ending an edit leaves the
        /// changes pending.
        /// </summary>
        public void EndEdit()
        {
            
        }

        #endregion
    }
}
