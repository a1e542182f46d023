namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	using System;
	using System.Linq;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Globalization;

	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

	/// <summary>The base view model for all lists.</summary>
	public abstract class BaseWatchListItemData : ValidatingObservableObject
	{
		#region member variables

		private QuoteItem _quoteItem;
		private static readonly PropertyChangedEventArgs DisplayUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("DisplayUnadjustedGainLoss");
		private static readonly PropertyChangedEventArgs DisplayUnadjustedGainLossPercentagePropertyChangedEventArg = new PropertyChangedEventArgs("DisplayUnadjustedGainLossPercentage");
		private static readonly PropertyChangedEventArgs UnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLoss");
		private static readonly PropertyChangedEventArgs UnadjustedGainLossPercentagePropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLossPercentage");
		private static readonly PropertyChangedEventArgs IsUnadjustedCostBasisValidPropertyChangedEventArg = new PropertyChangedEventArgs("IsUnadjustedCostBasisValid");
		private static readonly PropertyChangedEventArgs UnadjustedGainLossChangeStatusPropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLossChangeStatus");
		private static readonly PropertyChangedEventArgs USDUnadjustedGainLossChangeStatusPropertyChangedEventArg = new PropertyChangedEventArgs("USDUnadjustedGainLossChangeStatus");
		#endregion

		/// <summary>Creates the item.</summary>
		public BaseWatchListItemData()
		{
		}

		#region properties

		#region public abstract members

		/// <summary>The symbol for an item in the list watch.</summary>
		public abstract string Symbol { get; set; }

		/// <summary>The basis of the item.</summary>
		public abstract double? Basis { get; }

		/// <summary>The unadjusted basis of the item.</summary>
		public abstract double? UnadjustedBasis { get; }

		/// <summary>The USD basis of the item.</summary>
		public abstract double? USDBasis { get; }

		/// <summary>The unadjusted USD basis of the item.</summary>
		public abstract double? USDUnadjustedBasis { get; }

		/// <summary>Formatted string of the USD basis.</summary>
		public abstract string DisplayUSDBasis { get; }

		/// <summary>Formatted string of the unadjusted USD basis.</summary>
		public abstract string DisplayUSDUnadjustedBasis { get; }

		/// <summary>Formatted string of the basis.</summary>
		public abstract string DisplayCostBasis { get; }

		/// <summary>Formatted string of the unadjusted basis.</summary>
		public abstract string DisplayUnadjustedCostBasis { get; }

		/// <summary>The quantity of the item.</summary>
		public abstract double Quantity { get; set; }

		/// <summary>The display purchase price.</summary>
		public abstract string DisplayPurchasePrice { get; }

		/// <summary>The USD purchase price.</summary>
		public abstract double? USDPurchasePrice { get; }

		/// <summary>The display USD purchase price.</summary>
		public abstract string DisplayUSDPurchasePrice { get; }

		/// <summary>The displayed purchase price.</summary>
		public abstract double PurchasePrice { get; }

		/// <summary>Whether the item is custom or not.</summary>
		public abstract bool IsCustom { get; }

		/// <summary>Whether the USD values are visible.</summary>
		public abstract bool AreUSDValuesVisible { get; }

		/// <summary>Whether the local values are visible.</summary>
		public abstract bool AreLocalValuesVisible { get; }

		/// <summary>Whether both the local and the domestic values are visible.</summary>
		public abstract bool AreLocalAndDomesticValuesVisible { get; }

		/// <summary>Whether the item can be quoted.</summary>
		public abstract bool IsQuotable { get; }

		/// <summary>Whether the item is a core account.</summary>
		public abstract bool IsCore { get; }

		/// <summary>Whether cost basis is available for the item.</summary>
		public abstract bool CanRequestTaxLots { get; }

		/// <summary>The user notes about the item in the list watch.</summary>
		public abstract string Notes { get; set; }

		/// <summary>The formatted quantity value for an item in the list watch.</summary>
		public abstract string DisplayQuantity { get; set; }

		/// <summary>The formatted close quantity value for an item in the list watch.</summary>
		public abstract string DisplayCloseQuantity { get; }

		/// <summary>The close quantity value for an item in the list watch.</summary>
		public abstract double CloseQuantity { get; }

		/// <summary>The account type for an item.</summary>
		public abstract string AccountType { get; }

		/// <summary>The basket indicator for an item.</summary>
		public abstract string BasketIndicator { get; }

		/// <summary>The house requirement for an item.</summary>
		public abstract decimal HouseRequirementPercentage { get; }

		/// <summary>The formatted value of the house requirement for an item.</summary>
		public abstract string DisplayHouseRequirementPercentage { get; }

		/// <summary>The factor for an item.</summary>
		public abstract decimal FactorAmount { get; }

		/// <summary>The formatted value of the factor for an item.</summary>
		public abstract string DisplayFactorAmount { get; }

		/// <summary>The face amount for an item.</summary>
		public abstract decimal FaceAmount { get; }

		/// <summary>The formatted value of the face amount for an item.</summary>
		public abstract string DisplayFaceAmount { get; }

		/// <summary>Whether the item's tax lots are visible.</summary>
		public abstract bool AreTaxLotsVisible { get; set; }

		/// <summary>The account name</summary>
		public abstract string AccountName { get; }

		#endregion

		#region public not abstract members

		private const string _propertyNameQuote = "Quote";
		/// <summary>The quote item for the item in the list watch.</summary>
		public QuoteItem QuoteItem
		{
			get
			{
				return this._quoteItem;
			}
			set
			{
				if (this._quoteItem != value)
				{
					if (this._quoteItem != null)
					{
						if (this._quoteItem.Quote != null)
						{
							// remove events from old quote and security
							this._quoteItem.Quote.PropertyChanged -= Quote_PropertyChanged;
							if (this._quoteItem.Quote.Security != null)
							{
								this._quoteItem.Quote.Security.PropertyChanged -= Security_PropertyChanged;
							}
						}
						// Detached unconditionally because the item may still be waiting for its
						// Quote, in which case this handler is the only subscription held.
						this._quoteItem.PropertyChanged -= QuoteItem_PropertyChanged;
					}

					// The old subscriptions are released before the field changes, since
					// afterwards there is no reference left to unsubscribe from.
					this._quoteItem = value;
					this.RaisePropertyChanged("QuoteItem");

					if (this._quoteItem != null)
					{
						if (this._quoteItem.Quote != null)
						{
							// Symbol validity is checked only when a Quote is already present; an
							// item that receives its Quote later is not checked by this setter or
							// by the QuoteItem handler.
							this.SetSymbolValidity(this._quoteItem.Quote);
							// add events to quote and security
							this._quoteItem.Quote.PropertyChanged += Quote_PropertyChanged;
							// Raised after subscribing so no quote update can fall between the
							// refresh and the start of listening.
							this.RaisePropertyChanged(_quoteDependentPropertyEventArgs);
							if (this._quoteItem.Quote.Security != null)
							{
								// The security-type flags all read Security.SCCode, so they are
								// refreshed only when a Security exists to read.
								this.RaisePropertyChanged(_securityCodeDependentPropertyEventArgs);
							}
						}
						else
						{
							// With no Quote yet, the item listens to the QuoteItem instead;
							// QuoteItem_PropertyChanged moves the subscription to the Quote once
							// it arrives.
							this._quoteItem.PropertyChanged += QuoteItem_PropertyChanged;
						}
					}
				}
			}
		}

		private const string _propertyNameLastPrice = "LastPrice";
		private const string _propertyNameClosePrice = "ClosePrice";
		private const string _propertyNameChange = "Change";
		private const string _propertyNameChangePercent = "ChangePercent";
		private const string _propertyNameSecurity = "Security";
		private const string _propertyNameSCCode = "SCCode";
		private const string _propertyNameLastDateTime = "LastDateTime";
		private const string _propertyNameDayLow = "DayLow";
		private const string _propertyNameDayHigh = "DayHigh";
		private const string _propertyNameYearLow = "YearLow";
		private const string _propertyNameYearHigh = "YearHigh";
		private const string _propertyNameAskPrice = "AskPrice";
		private const string _propertyNameBidPrice = "BidPrice";

		/// <summary>The quantity for an item in the list watch using the security type to determine whether to use big deals multiplier etc.</summary>
		public virtual double AdjustedQuantity
		{
			get
			{
				// Options are quoted per share, so the holding is scaled by the contract size; for
				// example 3 contracts with a ContractSize of 100 give 300.
				if (this.HasValidQuote && this.IsOption)
				{
					return this.Quantity * this.QuoteItem.Quote.ContractSize;
				}

				// Everything else, and options without a valid quote, use the raw quantity.
				return this.Quantity;
			}
		}

		/// <summary>Whether the item in the list is a currency.</summary>
		public virtual bool IsCurrency
		{
			get
			{
				// Security is not null-checked here, so this getter needs Quote.Security to be set
				// whenever Quote is set.
				return this.QuoteItem != null && this.QuoteItem.Quote != null && "X" == this.QuoteItem.Quote.Security.SCCode;
			}
		}
		#endregion

		#endregion
        #region member functions

		#region public functions
		
		/// <summary>Whether the item in the list is an index.</summary>
		public bool IsIndex
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesIndex);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market.</summary>
		public bool IsIndexOrMoneyMarket
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMoneyMarket);
			}
		}

		/// <summary>Whether the item in the list is an index or a mutual fund.</summary>
		public bool IsIndexOrMutualFund
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMutualFund);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market or mutual fund.</summary>
		public bool IsIndexOrMoneyMarketOrMutualFund
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarket);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market or a mutual fund or a currency.</summary>
		public bool IsIndexOrMoneyMarketOrMutualFundOrCurrency
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarketCurrency);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market or mutual fund or a currency or an international security.</summary>
		public bool IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrInternational
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarketCurrencyInternational);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market or mutual fund or a currency or an option.</summary>
		public bool IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarketCurrencyOption);
			}
		}

		/// <summary>Whether the item in the list is an index or a money market or a currency or an option.</summary>
		public bool IsIndexOrMoneyMarketOrCurrencyOrOption
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexMoneyMarketCurrencyOption);
			}
		}

		/// <summary>Whether the item in the list is an index, currency, or international security.</summary>
		public bool IsIndexOrCurrencyOrInternational
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesIndexCurrencyInternational);
			}
		}

		/// <summary>Whether the item in the list is a money market or a mutual fund or a currency or an option.</summary>
		public bool IsMoneyMarketOrMutualFundOrCurrencyOrOption
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesMutualFundMoneyMarketCurrencyOption);
			}
		}

		/// <summary>Whether the item in the list is a money market or a mutual fund or a currency.</summary>
		public bool IsMoneyMarketOrMutualFundOrCurrency
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesMutualFundMoneyMarketCurrency);
			}
		}

		/// <summary>Whether the item in the list is a mutual fund.</summary>
		public bool IsMutualFund
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesMutualFund);
			}
		}

		/// <summary>Whether the item in the list is a mutual fund or a currency.</summary>
		public bool IsMutualFundOrCurrency
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesMutualFundCurrency);
			}
		}

		/// <summary>Whether the item in the list is an mutual fund, currency, or international security.</summary>
		public bool IsMutualFundOrCurrencyOrInternational
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesMutualFundCurrencyInternational);
			}
		}

		/// <summary>Whether the item in the list is a money market or core account.</summary>
		public bool IsMoneyMarketOrCore
		{
			get
			{
				return this.IsCore || this.CompareSecurityCode(_securityCodesMoneyMarket);
			}
		}

		/// <summary>Whether the item in the list is a money market.</summary>
		public bool IsMoneyMarket
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesMoneyMarket);
			}
		}

		/// <summary>Whether the item in the list is an option.</summary>
		public bool IsOption
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesOption);
			}
		}

		/// <summary>Whether the item in the list is futures.</summary>
		public bool IsFutures
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesFutures);
			}
		}

		/// <summary>Whether the item in the list is an option or futures.</summary>
		public bool IsOptionOrFutures
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesOptionFutures);
			}
		}

		/// <summary>Whether the item in the list is an equity, option or futures.</summary>
		public bool IsEquityOrOptionOrFutures
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesEquityOptionFutures);
			}
		}

		/// <summary>Whether the item in the list is a money market or untraded option.</summary>
		public bool IsMoneyMarketOrUntradedOption
		{
			get
			{
				// Core items always count as money market in this check, even without a quote.
				if (this.IsCore)
				{
					return true;
				}
				if (!this.CompareSecurityCode(_securityCodesMoneyMarketOption))
				{
					return false;
				}
				// An option with no LastDateTime has never traded; money market items match only
				// when they also have no trade time.
				return !this.QuoteItem.Quote.LastDateTime.HasValue;
			}
		}

		/// <summary>Whether the item in the list is a currency or an untraded option.</summary>
		public bool IsCurrencyOrUntradedOption
		{
			get
			{
				if (this.IsCore)
				{
					return true;
				}
				if (!this.CompareSecurityCode(_securityCodesCurrencyOption))
				{
					return false;
				}
				// always let currencies through, even if untraded
				if (this.IsCurrency)
				{
					return true;
				}
				// allow untraded options through
				return !this.QuoteItem.Quote.LastDateTime.HasValue;
			}
		}

		/// <summary>Whether the item in the list is a currency or an international security.</summary>
		public bool IsCurrencyOrInternational
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesCurrencyInternational);
			}
		}

		/// <summary>Whether the item in the list is an index or a fixed income.</summary>
		public bool IsIndexOrFixedIncome
		{
			get
			{
				return this.IsCore || this.IsFixedIncome || this.CompareSecurityCode(_securityCodesIndex);
			}
		}

		/// <summary>Whether the item in the list is a mutual fund or a currency or a fixed income.</summary>
		public bool IsMutualFundOrCurrencyOrFixedIncome
		{
			get
			{
				return this.IsCore || this.IsFixedIncome || this.CompareSecurityCode(_securityCodesMutualFundCurrency);
			}
		}

		/// <summary>Whether the item in the list is a money market or a mutual fund or a currency or a fixed income.</summary>
		public bool IsMoneyMarketOrMutualFundOrCurrencyOrFixedIncome
		{
			get
			{
				return this.IsCore || this.IsFixedIncome || this.CompareSecurityCode(_securityCodesMutualFundMoneyMarketCurrency);
			}
		}

		/// <summary>Whether the item in the list is an index or a currency or an international security or a fixed income.</summary>
		public bool IsIndexOrCurrencyOrInternationalOrFixedIncome
		{
			get
			{
				return this.IsCore || this.IsFixedIncome || this.CompareSecurityCode(_securityCodesIndexCurrencyInternational);
			}
		}

		/// <summary>Whether the item in the list is a money market or a mutual fund or a currency or an option or a fixed income.</summary>
		public bool IsMoneyMarketOrMutualFundOrCurrencyOrOptionOrFixedIncome
		{
			get
			{
				return this.IsCore || this.IsFixedIncome || this.CompareSecurityCode(_securityCodesMutualFundMoneyMarketCurrencyOption);
			}
		}

		/// <summary>Whether the item in the list is a fixed income.</summary>
		public virtual bool IsFixedIncome
		{
			get
			{
				return false;
			}
		}

		/// <summary>Whether the item in the list is fixed income or a currency.</summary>
		public bool IsFixedIncomeOrCurrency
		{
			get
			{
				return this.IsFixedIncome || this.IsCurrency;
			}
		}

		/// <summary>Whether the item in the list has a valid quote and is not a currency.</summary>
		public bool HasValidQuoteAndIsNotCurrency
		{
			get
			{
				return this.HasValidQuote && !this.IsCurrency;
			}
		}

		/// <summary>Whether the item in the list is a core account or fixed income item.</summary>
		public virtual bool IsCoreOrFixedIncome
		{
			get
			{
				return false;
			}
		}

		/// <summary>Whether the item in the list is an equity.</summary>
		public bool IsEquity
		{
			get
			{
				return this.HasValidQuote && string.Equals(this.QuoteItem.Quote.Security.SCCode, "E");
			}
		}

		/// <summary>Whether the item in the list is an equity or an index.</summary>
		public bool IsEquityOrIndex
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesEquityIndex);
			}
		}

		/// <summary>Whether the item in the list is an equity or an option.</summary>
		public bool IsEquityOrOption
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesEquityOption);
			}
		}

		/// <summary>Whether the item in the list is an equity, option, or international.</summary>
		public bool IsEquityOrOptionOrInternational
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesEquityOptionInternational);
			}
		}

		/// <summary>Whether the item has a valid quote.</summary>
		public virtual bool HasValidQuote
		{
			get
			{
				// Fixed income and core rows are never treated as having a valid quote, so all
				// quote-driven columns fall back for them.
				return this.QuoteItem != null &&
					this.QuoteItem.Quote != null &&
					this.QuoteItem.Quote.IsValidQuote &&
					!this.IsFixedIncome &&
					!this.IsCore;
			}
		}

		/// <summary>Whether the cost basis of the item is pending.</summary>
		public abstract bool IsCostBasisPending { get; }

		/// <summary>Whether the item has valid basis.</summary>
		public abstract bool IsCostBasisValid { get; }

		/// <summary>Whether the item has valid unadjusted basis.</summary>
		public abstract bool IsUnadjustedCostBasisValid { get; }

		/// <summary>The market value of an item in the list.</summary>
		public virtual double MarketValue
		{
			get
			{
				double result = 0.0;

				if (this.QuoteItem != null && this.QuoteItem.Quote != null)
				{
					// Options use the bid or ask from CalculatedLastPrice instead of the last
					// trade; for example 2 contracts at a bid of 1.25 with a contract size of 100
					// give 250.
					result = this.CalculatedLastPrice * this.AdjustedQuantity;
				}

				return result;
			}
		}

		/// <summary>The price used to calculate the market value of an item in the list.</summary>
		public double CalculatedLastPrice
		{
			get
			{
				if (this.QuoteItem == null || this.QuoteItem.Quote == null || this.QuoteItem.Quote.Security == null)
				{
					// A missing Quote or Security gives a price of 0, so market value is 0 as
					// well.
					return 0.0; // the default last price
				}
				// A long option (quantity zero or more) is valued at the bid and a short one at
				// the ask, so each side is priced at what closing it would fetch.
				if (this.QuoteItem.Quote.Security.SCCode == "O") // option
				{
					if (this.AdjustedQuantity >= 0 && this.QuoteItem.Quote.BidPrice > 0)
					{
						return this.QuoteItem.Quote.BidPrice;
					}
					else if (this.AdjustedQuantity < 0 && this.QuoteItem.Quote.AskPrice > 0)
					{
						return this.QuoteItem.Quote.AskPrice;
					}
					else
					{
						// Falls back to the last trade when the relevant side has no positive
						// quote.
						return this.QuoteItem.Quote.LastPrice;
					}
				}
				else
				{
					return this.QuoteItem.Quote.LastPrice;
				}
			}
		}

		/// <summary>The market value of an item in the list in US Dollars.</summary>
		public abstract double USDMarketValue { get; }

		/// <summary>The formatted market value of an item in the list in US Dollars.</summary>
		public virtual string DisplayUSDMarketValue
		{
			get
			{
				return this.USDMarketValue.ToString(_numberFormatTwoDecimals);
			}
		}

		/// <summary>The close value of an item in the list.</summary>
		public virtual double CloseValue
		{
			get
			{
				double result = 0.0;

				if (this.QuoteItem != null && this.QuoteItem.Quote != null)
				{
					result = this.AdjustedQuantity * this.QuoteItem.Quote.ClosePrice;
				}
				
				return result;
			}
		}

		/// <summary>The formatted close value of an item in the list.</summary>
		public virtual string DisplayUSDCloseValue
		{
			get
			{
				// no usd value for fixed income
				if (this.IsFixedIncome)
				{
					return string.Empty;
				}

				return this.USDCloseValue.ToString(_numberFormatTwoDecimals);
			}
		}

		/// <summary>The formatted today's gain or loss for the item.</summary>
		public virtual string TodaysGainLoss
		{
			get
			{
				return this.CurrencySymbol + this.TodaysGainLossValue.ToString(_numberFormatTwoDecimals);
			}
		}

		/// <summary>The formatted today's gain or loss for the item in US Dollars.</summary>
		public virtual string DisplayUSDTodaysGainLoss
		{
			get
			{
				return this.USDTodaysGainLoss.ToString(_numberFormatTwoDecimals);
			}
		}

		/// <summary>The today's gain or loss for the item.</summary>
		public virtual double TodaysGainLossValue
		{
			get
			{
				if (!this.HasValidQuote)
				{
					return 0.0;
				}

				return this.QuoteItem.Quote.Change * this.AdjustedQuantity;
			}
		}

		/// <summary>The today's gain or loss for the item in US Dollars.</summary>
		public double USDTodaysGainLoss
		{
			get
			{
				if (!this.HasValidQuote || this.QuoteItem.Quote.USDQuote == null)
				{
					return 0.0;
				}

				if (this.IsCurrency)
				{
					// Currency rows take USD market value minus USD close value instead of the USD
					// change times quantity.
					return this.USDMarketValue - this.USDCloseValue;
				}

				return this.QuoteItem.Quote.USDQuote.Change * this.AdjustedQuantity;
			}
		}

		/// <summary>The today's gain or loss percentage for the item.</summary>
		public virtual double TodaysGainLossPercentageValue
		{
			get
			{
				// A zero close value returns 0 instead of dividing by zero.
				if (!this.HasValidQuote || this.CloseValue == 0.0)
				{
					return 0.0;
				}

				// The absolute close value keeps the sign of the percentage equal to the sign of
				// the gain for short positions; for example a gain of +50 on a close value of
				// -1000 gives +5.00.
				return this.TodaysGainLossValue / Math.Abs(this.CloseValue) * 100.0;
			}
		}

		/// <summary>The formatted today's gain or loss percentage for the item.</summary>
		public virtual string TodaysGainLossPercentage
		{
			get
			{
				return this.TodaysGainLossPercentageValue.ToString(_numberFormatTwoDecimals);
			}
		}

		/// <summary>The today's gain loss change status (up, down, or neither)</summary>
		public virtual string TodaysGainLossChangeStatus
		{
			get
			{
				// The status stays blank until the quote has traded today, so yesterday's change
				// is never coloured.
				return this.GetChangeStatus(this.TodaysGainLossValue, item => item.IsTodaysGainLossValid);
			}
		}

		/// <summary>The USD today's gain loss change status (up, down, or neither)</summary>
		public virtual string USDTodaysGainLossChangeStatus
		{
			get
			{
				return this.GetChangeStatus(this.USDTodaysGainLoss);
			}
		}

		/// <summary>The close value of an item in the list in US Dollars.</summary>
		public abstract double USDCloseValue { get; }

		/// <summary>The percentage gain or loss for the item in US Dollars.</summary>
		public abstract string DisplayUSDGainLossPercentage { get; }

		/// <summary>The unadjusted percentage gain or loss for the item in US Dollars.</summary>
		public abstract string DisplayUSDUnadjustedGainLossPercentage { get; }

		/// <summary>The gain or loss for the item in US Dollars.</summary>
		public abstract double? USDGainLoss { get; }

		/// <summary>The unadjusted gain or loss for the item in US Dollars.</summary>
		public abstract double? USDUnadjustedGainLoss { get; }

		/// <summary>The formatted gain or loss for the item in US Dollars.</summary>
		public abstract string DisplayUSDGainLoss { get; }

		/// <summary>The formatted unadjusted gain or loss for the item in US Dollars.</summary>
		public abstract string DisplayUSDUnadjustedGainLoss { get; }
		
		/// <summary>The formatted gain or loss for the item.</summary>
		public virtual string DisplayGainLoss
		{
			get
			{
				if (this.GainLoss.HasValue)
				{
					return this.CurrencySymbol + this.GainLoss.Value.ToString(_numberFormatTwoDecimals);
				}

				return null;
			}
		}

		/// <summary>The formatted unadjusted gain or loss for the item.</summary>
		public virtual string DisplayUnadjustedGainLoss
		{
			get
			{
				if (this.UnadjustedGainLoss.HasValue)
				{
					// The unadjusted strings are formatted with the invariant culture while the
					// adjusted ones use the current culture, so separators can differ between
					// these columns.
					return this.CurrencySymbol + this.UnadjustedGainLoss.Value.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture);
				}

				return null;
			}
		}

		/// <summary>The formatted percentage gain or loss for the item.</summary>
		public virtual string DisplayGainLossPercentage
		{
			get
			{
				if (this.GainLossPercentage.HasValue)
				{
					return this.GainLossPercentage.Value.ToString(_numberFormatTwoDecimals);
				}

				return null;
			}
		}

		/// <summary>The formatted unadjusted percentage gain or loss for the item.</summary>
		public virtual string DisplayUnadjustedGainLossPercentage
		{
			get
			{
				if (this.UnadjustedGainLossPercentage.HasValue)
				{
					return this.UnadjustedGainLossPercentage.Value.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture);
				}

				return null;
			}
		}

		/// <summary>The gain or loss for the item.</summary>
		public virtual double? GainLoss
		{
			get
			{
				if (this.Basis.HasValue && this.QuoteItem != null && this.QuoteItem.Quote != null && this.QuoteItem.Quote.IsValidQuote)
				{
					// Needs the basis and a valid quote; unlike HasValidQuote this does not
					// exclude fixed income or core, so a derived class with a basis can still
					// produce a gain.
					return this.MarketValue - this.Basis.Value;
				}

				return null;
			}
		}

		/// <summary>The unadjusted gain or loss for the item.</summary>
		public virtual double? UnadjustedGainLoss
		{
			get
			{
				if (this.UnadjustedBasis.HasValue && this.QuoteItem != null && this.QuoteItem.Quote != null && this.QuoteItem.Quote.IsValidQuote)
				{
					return this.MarketValue - this.UnadjustedBasis.Value;
				}

				return null;
			}
		}

		/// <summary>The percentage gain or loss for the item.</summary>
		public virtual double? GainLossPercentage
		{
			get
			{
				if (this.GainLoss.HasValue && this.Basis.HasValue && this.Basis.Value != 0.0 )
				{
					// Divides by the absolute basis so shorts keep the sign of the gain; for
					// example a gain of -200 on a basis of 1000 gives -20.00, and a zero basis
					// gives null.
					return 100.0 * this.GainLoss / Math.Abs(this.Basis.Value);
				}

				return null;
			}
		}

		/// <summary>The unadjusted percentage gain or loss for the item.</summary>
		public virtual double? UnadjustedGainLossPercentage
		{
			get
			{
				if (this.UnadjustedGainLoss.HasValue && this.UnadjustedBasis.HasValue && this.UnadjustedBasis.Value != 0.0)
				{
					return 100.0 * this.UnadjustedGainLoss / Math.Abs(this.UnadjustedBasis.Value);
				}

				return null;
			}
		}

		/// <summary>The percentage gain or loss for the item in US Dollars.</summary>
		public double? USDGainLossPercentage
		{
			get
			{
				double? result = null;
				if (this.USDGainLoss != null && 
					this.USDGainLoss != null &&
					this.USDBasis != null &&
					this.USDBasis != null &&
					this.USDBasis != 0.0)
				{
					// The null checks are doubled but their outcome is the same as checking each
					// value once; a zero basis gives null.
					result = 100.0 * this.USDGainLoss.Value / Math.Abs(this.USDBasis.Value);
				}
				return result;
			}
		}

		/// <summary>The unadjusted percentage gain or loss for the item in US Dollars.</summary>
		public double? USDUnadjustedGainLossPercentage
		{
			get
			{
				double? result = null;
				if (this.USDUnadjustedGainLoss != null && this.USDUnadjustedGainLoss != null && this.USDUnadjustedBasis != null && this.USDUnadjustedBasis != null && this.USDUnadjustedBasis != 0.0)
				{
					result = 100.0 * this.USDUnadjustedGainLoss.Value / Math.Abs(this.USDUnadjustedBasis.Value);
				}
				return result;
			}
		}

		/// <summary>Whether the gain loss can be calcualted.</summary>
		public virtual bool IsGainLossValid
		{
			get
			{
				return GainLoss.HasValue;
			}
		}

		/// <summary>Whether the unadjusted gain loss can be calcualted.</summary>
		public virtual bool IsUnadjustedGainLossValid
		{
			get
			{
				return UnadjustedGainLoss.HasValue;
			}
		}

		/// <summary>Whether the item has updated during the current session.</summary>
		/// <remarks>This is appropriate only for watch list data, it is a long running app by design.</remarks>
		public virtual bool IsTodaysGainLossValid
		{
			get
			{
				return this.QuoteItem != null && 
					this.QuoteItem.Quote != null && 
					this.QuoteItem.Quote.LastDateTime.HasValue &&
					// tradable quotes: if the quote has been updated today
					this.QuoteItem.Quote.LastDateTime.Value.Date.Equals(DateTime.Today) &&
					// non tradable quotes: indices
					!this.IsIndexOrFixedIncome;
			}
		}

		/// <summary>Whether the item has updated during the current session.</summary>
		public virtual bool IsTodaysGainLossPending
		{
			get
			{
				// pending is used only in position list place, it is data refreshed from snapshot every time.
				return false;
			}
		}

		/// <summary>The last time the item updated.</summary>
		public string LastActivityTime
		{
			get
			{
				if (this.HasValidQuote &&
					this.QuoteItem.Quote.LastDateTime.HasValue)
				{
					DateTime lastUpdated = this.QuoteItem.Quote.LastDateTime.Value;
			
					// Quotes from earlier days also show the date, so a stale time is not taken
					// for today's.
					string format = (lastUpdated.Date == DateTime.Today)
						? _dateFormatToday
						: _dateFormatPast;

					return lastUpdated.ToString(format);
				}
					
				return string.Empty;
			}
		}

		private NewsHeadLine _mostRecentNews;
		private static readonly PropertyChangedEventArgs[] _newsPropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("MostRecentNews"),
				new PropertyChangedEventArgs("IsMostRecentNewsPopulated")
		};

		/// <summary>The most recent news headline.</summary>
		public NewsHeadLine MostRecentNews
		{
			get
			{
				return _mostRecentNews;
			}
			set
			{
				if (this._mostRecentNews != value)
				{
					this._mostRecentNews = value;
					// raise property change for property MostRecentNews and IsMostRecentNewsPopulated
					this.RaisePropertyChanged(_newsPropertyEventArgs);
				}
			}
		}

		/// <summary>Whether most recent news has been populated.</summary>
		public bool IsMostRecentNewsPopulated
		{
			get
			{
				return this._mostRecentNews != null;
			}
		}

		/// <summary>The underlying symbol.</summary>
		public string UnderlyingSymbol
		{
			get
			{
				return BaseQuoteViewModel.GetUnderlyingFromOption(this.Symbol);
			}
		}

		/// <summary>Whether the item in the list is an international security.</summary>
		public virtual bool IsInternational
		{
			get
			{
				return this.CompareSecurityCode(_securityCodesInternational);
			}
		}

		/// <summary>The close quantity for an item in the list using the security type to determine whether to use big deals multiplier etc.</summary>
		public virtual double AdjustedCloseQuantity
		{
			get
			{
				if (this.HasValidQuote && this.IsOption)
				{
					return this.CloseQuantity * this.QuoteItem.Quote.ContractSize;
				}

				return this.CloseQuantity;
			}
		}

		/// <summary>The curreny symbol for the item.</summary>
		public virtual string CurrencySymbol
		{
			get
			{
				string result = string.Empty;
				// The symbol is shown only for currencies and international securities, so
				// domestic rows carry no prefix.
				if (this.QuoteItem != null && this.QuoteItem.Quote != null && this.IsCurrencyOrInternational)
				{
					result = this.QuoteItem.Quote.CurrencySymbol;
				}
				return result;
			}
		}

		/// <summary>The basket indicator for an item.</summary>
		public virtual string DisplayBasketIndicator
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Base rows are one line high; derived rows may return a larger height.
		/// </summary>
		private const double _oneLineHeight = 19.0;
		/// <summary>The height of the row for this data item.</summary>
		public virtual double RowHeight
		{
			get
			{
				return _oneLineHeight;
			}
		}

		/// <summary>The day range of the item.</summary>
		public string DayRange
		{
			get
			{
				// Checked before the option branch; money market, mutual fund, currency and fixed
				// income rows show "--".
				if (!this.HasValidQuote || this.IsMoneyMarketOrMutualFundOrCurrencyOrFixedIncome)
				{
					return InvalidText;
				}
				if (this.QuoteItem.Quote.Security.Type == SecurityType.Option)
				{
					// Options show the feed's own text values for the range and get an empty
					// string when either end is missing.
					if (!string.IsNullOrWhiteSpace(this.QuoteItem.Quote.DayLowStringValue) && !string.IsNullOrWhiteSpace(this.QuoteItem.Quote.DayHighStringValue))
					{
						return this.CurrencySymbol + this.QuoteItem.Quote.DayLowStringValue + " - " + this.CurrencySymbol + this.QuoteItem.Quote.DayHighStringValue;
					}
				}
				else
				{
					return this.CurrencySymbol + this.QuoteItem.Quote.DayLow.ToString(_numberFormatTwoToFourDecimals) + " - " + this.CurrencySymbol + this.QuoteItem.Quote.DayHigh.ToString(_numberFormatTwoToFourDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The year range of the item.</summary>
		public string YearRange
		{
			get
			{
				string result = string.Empty;
				if (this.HasValidQuote)
				{
					result = this.CurrencySymbol + this.QuoteItem.Quote.YearLow.ToString(_numberFormatTwoToFourDecimals) + " - " + this.CurrencySymbol + this.QuoteItem.Quote.YearHigh.ToString(_numberFormatTwoToFourDecimals);
				}
				return result;
			}
		}
		#endregion

		#region pravite and protected functions

		// List of security codes
		private static string[] _securityCodesIndex = new string[] { "I" };
		private static string[] _securityCodesIndexMoneyMarket = new string[] { "I", "R" };
		private static string[] _securityCodesIndexMutualFund = new string[] { "I", "M" };
		private static string[] _securityCodesIndexMutualFundMoneyMarket = new string[] { "I", "M", "R" };
		private static string[] _securityCodesIndexMutualFundMoneyMarketCurrency = new string[] { "I", "M", "R", "X" };
		private static string[] _securityCodesIndexMutualFundMoneyMarketCurrencyInternational = new string[] { "I", "M", "R", "X", "H" };
		private static string[] _securityCodesIndexMutualFundMoneyMarketCurrencyOption = new string[] { "I", "M", "R", "X", "O" };
		private static string[] _securityCodesIndexMoneyMarketCurrencyOption = new string[] { "I", "R", "X", "O" };
		private static string[] _securityCodesIndexCurrencyInternational = new string[] { "I", "X", "H" };
		private static string[] _securityCodesMutualFund = new string[] { "M" };
		private static string[] _securityCodesMutualFundCurrency = new string[] { "M", "X" };
		private static string[] _securityCodesMutualFundCurrencyInternational = new string[] { "M", "X", "H" };
		private static string[] _securityCodesMoneyMarketOption = new string[] { "R", "O" };
		private static string[] _securityCodesMutualFundMoneyMarketCurrencyOption = new string[] { "M", "R", "X", "O" };
		private static string[] _securityCodesMoneyMarket = new string[] { "R" };
		private static string[] _securityCodesOption = new string[] { "O" };
		private static string[] _securityCodesMutualFundMoneyMarketCurrency = new string[] { "M", "R", "X" };
		private static string[] _securityCodesCurrencyOption = new string[] { "X", "O" };
		private static string[] _securityCodesCurrencyInternational = new string[] { "X", "H" };
		private static string[] _securityCodesInternational = new string[] { "H" };
		private static string[] _securityCodesEquityOption = new string[] { "E", "O" };
		private static string[] _securityCodesEquityOptionInternational = new string[] { "E", "H", "O" };
		private static string[] _securityCodesFutures = new string[] { "C" };
		private static string[] _securityCodesOptionFutures = new string[] { "O", "C" };
		private static string[] _securityCodesEquityOptionFutures = new string[] { "E", "O", "C" };
		private static string[] _securityCodesEquityIndex = new string[] { "E", "I" };

		/// <summary>
		/// These names are raised whenever a quote first becomes available; a new quote-dependent
		/// property needs its name added here or the grid keeps showing its quoteless value.
		/// </summary>
		private static PropertyChangedEventArgs[] _quoteDependentPropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("CloseValue"),
				new PropertyChangedEventArgs("MarketValue"),
				new PropertyChangedEventArgs("GainLoss"),
				BaseWatchListItemData.UnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("GainLossPercentage"),
				BaseWatchListItemData.UnadjustedGainLossPercentagePropertyChangedEventArg,
				new PropertyChangedEventArgs("LastActivityTime"),
				new PropertyChangedEventArgs("TodaysGainLoss"),
				new PropertyChangedEventArgs("TodaysGainLossPercentage"),
				new PropertyChangedEventArgs("TodaysGainLossValue"),
				new PropertyChangedEventArgs("DisplayGainLoss"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("DisplayGainLossPercentage"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
				new PropertyChangedEventArgs("HasValidQuote"),
				new PropertyChangedEventArgs("IsCostBasisValid"),
				BaseWatchListItemData.IsUnadjustedCostBasisValidPropertyChangedEventArg,
				new PropertyChangedEventArgs("IsTodaysGainLossValid"),
				new PropertyChangedEventArgs("GainLossChangeStatus"),
				BaseWatchListItemData.UnadjustedGainLossChangeStatusPropertyChangedEventArg,
				new PropertyChangedEventArgs("USDGainLossChangeStatus"),
				BaseWatchListItemData.USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
				new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
				new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus"),
				new PropertyChangedEventArgs("AreLocalValuesVisible"),
				new PropertyChangedEventArgs("AreUSDValuesVisible"),
				new PropertyChangedEventArgs("HasValidQuoteAndIsNotCurrency"),
				new PropertyChangedEventArgs("DayRange"),
				new PropertyChangedEventArgs("YearRange"),
				new PropertyChangedEventArgs("CurrencySymbol"),
				new PropertyChangedEventArgs("RowHeight"),
				// plus all display items below

				new PropertyChangedEventArgs("DisplayLastPrice"),
				new PropertyChangedEventArgs("DisplayLocalChange"),
				new PropertyChangedEventArgs("DisplayLocalBidPrice"),
				new PropertyChangedEventArgs("DisplayLocalAskPrice"),
				new PropertyChangedEventArgs("DisplayAskSize"),
				new PropertyChangedEventArgs("DisplayAskExchange"),
				new PropertyChangedEventArgs("DisplayUSDDayRange"),
				new PropertyChangedEventArgs("DisplayLocalYearRange"),
				new PropertyChangedEventArgs("DisplayUSDYearRange"),
				new PropertyChangedEventArgs("DisplayContractRange"),
				new PropertyChangedEventArgs("DisplayLastSize"),
				new PropertyChangedEventArgs("DisplayLastExchange"),
				new PropertyChangedEventArgs("DisplayBidSize"),
				new PropertyChangedEventArgs("DisplayBidExchange"),
				new PropertyChangedEventArgs("DisplayVolume"),
				new PropertyChangedEventArgs("DisplayTenDayVolume"),
				new PropertyChangedEventArgs("DisplayNinetyDayVolume"),
				new PropertyChangedEventArgs("DisplayLocalOpenPrice"),
				new PropertyChangedEventArgs("DisplayUSDOpenPrice"),
				new PropertyChangedEventArgs("DisplayLocalClosePrice"),
				new PropertyChangedEventArgs("DisplayUSDClosePrice"),
				new PropertyChangedEventArgs("DisplayCloseDate"),
				new PropertyChangedEventArgs("DisplayYearHighDate"),
				new PropertyChangedEventArgs("DisplayYearLowDate"),
				new PropertyChangedEventArgs("DisplayPERatio"),
				new PropertyChangedEventArgs("DisplayLocalEPS"),
				new PropertyChangedEventArgs("DisplayUSDEPS"),
				new PropertyChangedEventArgs("DisplayLocalDividend"),
				new PropertyChangedEventArgs("DisplayUSDDividend"),
				new PropertyChangedEventArgs("DisplayDividendDate"),
				new PropertyChangedEventArgs("DisplayExDividendDate"),
				new PropertyChangedEventArgs("DisplayYield"),
				new PropertyChangedEventArgs("DisplaySplitFactor"),
				new PropertyChangedEventArgs("DisplayBlockTrades"),
				new PropertyChangedEventArgs("DisplayBlockTradeVolume"),
				new PropertyChangedEventArgs("DisplayStrikePrice"),
				new PropertyChangedEventArgs("DisplayExpirationDate"),
				new PropertyChangedEventArgs("DisplayCallPutFlag"),
				new PropertyChangedEventArgs("DisplayOpenInterest"),
				new PropertyChangedEventArgs("DisplayLocalTodaysGainLoss"),
				new PropertyChangedEventArgs("DisplayPrimaryExchange"),
				new PropertyChangedEventArgs("DisplayCurrency"),
				new PropertyChangedEventArgs("DisplayChangePercent"),
				new PropertyChangedEventArgs("DisplayLocalCloseValue"),
				new PropertyChangedEventArgs("DisplayLocalMarketValue"),
		};

		/// <summary>
		/// Names of the classification properties that read SCCode, raised when the code first
		/// becomes known or changes.
		/// </summary>
		private static PropertyChangedEventArgs[] _securityCodeDependentPropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("IsCurrency"),
				new PropertyChangedEventArgs("IsCurrencyOrUntradedOption"),
				new PropertyChangedEventArgs("IsCurrencyOrInternational"),
				new PropertyChangedEventArgs("IsIndex"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarket"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarketOrCurrencyOrOption"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarketOrMutualFund"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarketOrMutualFundOrCurrency"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption"),
				new PropertyChangedEventArgs("IsIndexOrMutualFund"),
				new PropertyChangedEventArgs("IsMoneyMarketOrCore"),
				new PropertyChangedEventArgs("IsMoneyMarket"),
				new PropertyChangedEventArgs("IsMoneyMarketOrMutualFundOrCurrency"),
				new PropertyChangedEventArgs("IsMoneyMarketOrMutualFundOrCurrencyOrOption"),
				new PropertyChangedEventArgs("IsMoneyMarketOrUntradedOption"),
				new PropertyChangedEventArgs("IsMutualFundOrCurrency"),
				new PropertyChangedEventArgs("IsOption"),
				new PropertyChangedEventArgs("IsIndexOrFixedIncome"),
				new PropertyChangedEventArgs("IsMutualFund"),
				new PropertyChangedEventArgs("IsMutualFundOrCurrencyOrInternational"),
				new PropertyChangedEventArgs("IsMutualFundOrCurrencyOrFixedIncome"),
				new PropertyChangedEventArgs("IsMoneyMarketOrMutualFundOrCurrencyOrFixedIncome"),
				new PropertyChangedEventArgs("IsIndexOrCurrencyOrInternationalOrFixedIncome"),
				new PropertyChangedEventArgs("IsMoneyMarketOrMutualFundOrCurrencyOrOptionOrFixedIncome"),
				new PropertyChangedEventArgs("IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrInternational"),
				new PropertyChangedEventArgs("IsInternational"),
				new PropertyChangedEventArgs("IsFutures"),
				new PropertyChangedEventArgs("IsEquityOrOption"),
				new PropertyChangedEventArgs("IsOptionOrFutures"),
				new PropertyChangedEventArgs("IsEquityOrOptionOrFutures"),
				new PropertyChangedEventArgs("IsEquityOrOptionOrInternational"),
				new PropertyChangedEventArgs("CanRequestTaxLots"),
				new PropertyChangedEventArgs("AreLocalValuesVisible"),
				new PropertyChangedEventArgs("AreUSDValuesVisible"),
		};

		/// <summary>
		/// Names raised on a last-price change; CalculatedLastPrice is not in this list, while the
		/// bid/ask set below includes it.
		/// </summary>
		private static PropertyChangedEventArgs[] _lastPriceDependentPropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("MarketValue"),
				new PropertyChangedEventArgs("GainLoss"),
				BaseWatchListItemData.UnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("GainLossPercentage"),
				BaseWatchListItemData.UnadjustedGainLossPercentagePropertyChangedEventArg,
				
				new PropertyChangedEventArgs("DisplayGainLoss"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("DisplayGainLossPercentage"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
				
				new PropertyChangedEventArgs("TodaysGainLoss"),
				new PropertyChangedEventArgs("TodaysGainLossPercentage"),

				new PropertyChangedEventArgs("GainLossChangeStatus"),
				BaseWatchListItemData.UnadjustedGainLossChangeStatusPropertyChangedEventArg,
				new PropertyChangedEventArgs("USDGainLossChangeStatus"),
				BaseWatchListItemData.USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
				new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
				new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus"),
	
				new PropertyChangedEventArgs("DisplayLastPrice"),
				new PropertyChangedEventArgs("DisplayLocalMarketValue"),
		};

		private static PropertyChangedEventArgs[] _todaysGainLossPropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("TodaysGainLossPercentage"),
				new PropertyChangedEventArgs("USDTodaysGainLossPercentage"),
				new PropertyChangedEventArgs("DisplayLocalTodaysGainLoss"),
				new PropertyChangedEventArgs("DisplayChangePercent"),
		};

		private static PropertyChangedEventArgs[] _lastDateTimePropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("IsTodaysGainLossValid"),
				new PropertyChangedEventArgs("LastActivityTime")
		};

		/// <summary>
		/// Names raised on option bid or ask changes, because CalculatedLastPrice and everything
		/// built from it follow the bid or ask.
		/// </summary>
		private static PropertyChangedEventArgs[] _bidAskPricePropertyEventArgs = new PropertyChangedEventArgs[]
		{
				new PropertyChangedEventArgs("CalculatedLastPrice"),
				new PropertyChangedEventArgs("MarketValue"),
				new PropertyChangedEventArgs("GainLoss"),
				BaseWatchListItemData.UnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("GainLossPercentage"),
				BaseWatchListItemData.UnadjustedGainLossPercentagePropertyChangedEventArg,
				
				new PropertyChangedEventArgs("DisplayGainLoss"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPropertyChangedEventArg,
				new PropertyChangedEventArgs("DisplayGainLossPercentage"),
				BaseWatchListItemData.DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,

				new PropertyChangedEventArgs("GainLossChangeStatus"),
				BaseWatchListItemData.UnadjustedGainLossChangeStatusPropertyChangedEventArg,
				new PropertyChangedEventArgs("IsGainLossValid"),
				new PropertyChangedEventArgs("DisplayLocalBidPrice"),
				new PropertyChangedEventArgs("DisplayLocalAskPrice"),
				new PropertyChangedEventArgs("DisplayLocalMarketValue"),
		};

		protected virtual void QuoteItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			QuoteItem quoteItem = sender as QuoteItem;
			if (quoteItem == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case _propertyNameQuote:
					if (quoteItem.Quote != null)
					{
						// the quote has arrived: listen to the quote instead of the quote item
						quoteItem.PropertyChanged -= QuoteItem_PropertyChanged;
						// The QuoteItem handler is dropped first so a repeated "Quote"
						// notification cannot subscribe Quote_PropertyChanged twice.
						quoteItem.Quote.PropertyChanged += Quote_PropertyChanged;
						// Every quote-driven column was computed without a quote until now, so the
						// whole dependent set is refreshed at once.
						this.RaisePropertyChanged(_quoteDependentPropertyEventArgs);
						if (quoteItem.Quote.Security != null)
						{
							this.RaisePropertyChanged(_securityCodeDependentPropertyEventArgs);
						}
					}
					break;
				default:
					break;
			}
		}

		protected virtual void Quote_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Quote quote = sender as Quote;
			if (quote == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case _propertyNameLastPrice:
					// A last-price change moves market value and every gain figure derived from
					// it, not just the price column.
					this.RaisePropertyChanged(_lastPriceDependentPropertyEventArgs);
					break;

				case _propertyNameClosePrice:

					// CloseValue is AdjustedQuantity times ClosePrice, so it must be refreshed
					// whenever the close price changes.
					this.RaisePropertyChanged("CloseValue");
					this.RaisePropertyChanged("DisplayLocalClosePrice");
					this.RaisePropertyChanged("DisplayLocalCloseValue");
					break;

				case _propertyNameChange:
					// TodaysGainLossValue is Change times AdjustedQuantity.
					this.RaisePropertyChanged("TodaysGainLossValue");
					this.RaisePropertyChanged("DisplayLocalChange");
					break;

				case _propertyNameChangePercent:
					this.RaisePropertyChanged(_todaysGainLossPropertyEventArgs);
					break;

				case _propertyNameSecurity:
					// Subscribes to the new Security so a later SCCode change refreshes the type
					// flags; the handler unsubscribes itself after the first SCCode change.
					quote.Security.PropertyChanged += Security_PropertyChanged;
					break;

				case _propertyNameLastDateTime:
					this.RaisePropertyChanged(_lastDateTimePropertyEventArgs);
					break;

				case _propertyNameDayLow:
				case _propertyNameDayHigh:
					// if high, low changes just raise the Display for Day
					this.RaisePropertyChanged("DayRange");
					break;

				case _propertyNameYearLow:
				case _propertyNameYearHigh:
					// if high, low changes just raise the Display for Year
					this.RaisePropertyChanged("YearRange");
					this.RaisePropertyChanged("DisplayLocalYearRange");
					break;



				// for options
				case _propertyNameAskPrice:
				case _propertyNameBidPrice:
					{
						// Bid and ask feed CalculatedLastPrice only for options ("O"), so other
						// security types skip this refresh.
						if (this.HasValidQuote && this.QuoteItem.Quote.Security.SCCode == "O")
						{
							this.RaisePropertyChanged(_bidAskPricePropertyEventArgs);
						}
					}
					break;

				#region need to notify when option ask/bid increases/decreases beyond 2 decimals
				// DisplayAsk and DisplayBid are separate from AskPrice and BidPrice so the
				// displayed text also refreshes when a change falls beyond two decimals and the
				// numeric price notification alone would not catch it.
				case "DisplayAsk":
                    this.RaisePropertyChanged("DisplayLocalAskPrice");
					break;

				case "DisplayBid":
					this.RaisePropertyChanged("DisplayLocalBidPrice");
					break;

				case "AskSize":
					this.RaisePropertyChanged("DisplayAskSize");
					break;

				case "AskExchange":
					this.RaisePropertyChanged("DisplayAskExchange");
					break;
				#endregion

				case "ContractHigh":
				case "ContractLow":
					{
						this.RaisePropertyChanged("DisplayContractRange");
					}
					break;

				case "LastSize":
					this.RaisePropertyChanged("DisplayLastSize");
					break;

				case "LastExchange":
					this.RaisePropertyChanged("DisplayLastExchange");
					break;

				case "BidSize":
					this.RaisePropertyChanged("DisplayBidSize");
					break;

				case "BidExchange":
					this.RaisePropertyChanged("DisplayBidExchange");
					break;

				case "Volume":
					this.RaisePropertyChanged("DisplayVolume");
					break;

				case "Average10DayVolume":
					this.RaisePropertyChanged("DisplayTenDayVolume");
					break;

				case "Average90DayVolume":
					this.RaisePropertyChanged("DisplayNinetyDayVolume");
					break;

				case "OpenPrice":
					this.RaisePropertyChanged("DisplayLocalOpenPrice");
					break;

				case "CloseDate":
					this.RaisePropertyChanged("DisplayCloseDate");
					break;

				case "YearHighDate":
					this.RaisePropertyChanged("DisplayYearHighDate");
					break;

				case "YearLowDate":
					this.RaisePropertyChanged("DisplayYearLowDate");
					break;

				case "PERatio":
					this.RaisePropertyChanged("DisplayPERatio");
					break;

				case "EPS":
					this.RaisePropertyChanged("DisplayLocalEPS");
					break;

				case "Dividend":
					this.RaisePropertyChanged("DisplayLocalDividend");
					break;

				case "DividendNative":
					this.RaisePropertyChanged("DisplayNativeDividend");
					break;

				case "DividendDate":
					this.RaisePropertyChanged("DisplayDividendDate");
					break;

				case "ExDividendDate":
					this.RaisePropertyChanged("DisplayExDividendDate");
					break;

				case "Yield":
					this.RaisePropertyChanged("DisplayYield");
					break;

				case "SplitFactor":
					this.RaisePropertyChanged("DisplaySplitFactor");
					break;

				case "BlockTrades":
					this.RaisePropertyChanged("DisplayBlockTrades");
					break;

				case "BlockTradeVolume":
					this.RaisePropertyChanged("DisplayBlockTradeVolume");
					break;

				case "StrikePrice":
					this.RaisePropertyChanged("DisplayStrikePrice");
					break;

				case "ExpirationDate":
					this.RaisePropertyChanged("DisplayExpirationDate");
					break;

				case "CallPutFlag":
					this.RaisePropertyChanged("DisplayCallPutFlag");
					break;

				case "OpenInterest":
					this.RaisePropertyChanged("DisplayOpenInterest");
					break;

				case "PrimaryExchange":
					this.RaisePropertyChanged("DisplayPrimaryExchange");
					break;

				case "Currency":
					this.RaisePropertyChanged("DisplayCurrency");
					break;

				default:
					break;
			}
		}

		protected void Security_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Security security = sender as Security;
			if (security == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case _propertyNameSCCode:
					this.RaisePropertyChanged(_securityCodeDependentPropertyEventArgs);
					// Unsubscribed after the first code change, so later SCCode changes on this
					// Security raise nothing from here.
					security.PropertyChanged -= Security_PropertyChanged;
					break;
				default:
					break;
			}

		}

		internal virtual void RemovePropertyChangedEventHandlers()
		{
			// Mirrors the unsubscribe branch of the QuoteItem setter; the field itself is left in
			// place.
			if (this._quoteItem != null)
			{
				if (this._quoteItem.Quote != null)
				{
					this._quoteItem.Quote.PropertyChanged -= Quote_PropertyChanged;
					if (this._quoteItem.Quote.Security != null)
					{
						this._quoteItem.Quote.Security.PropertyChanged -= Security_PropertyChanged;
					}
				}
				this._quoteItem.PropertyChanged -= QuoteItem_PropertyChanged;
			}
		}

		/// <summary>Clean up the item.</summary>
		internal virtual void Cleanup()
		{
			// Detaches from quote events so a long-lived quote does not keep this row alive or
			// keep raising notifications into it.
			this.RemovePropertyChangedEventHandlers();
		}

		/// <summary>Whether it is compared to one of the security codes provided.</summary>
		/// <param name="codes">The security codes to compare with.</param>
		/// <returns>Whether the security code is one of the codes provided.</returns>
		private bool CompareSecurityCode(IEnumerable<string> codes)
		{
			// Every security-type check, and the classification properties built on it, returns
			// false without a valid quote; because HasValidQuote excludes fixed income and core,
			// those items never match a code here.
			if (codes == null || !this.HasValidQuote)
			{
				return false;
			}

			// Exact, case-sensitive match of the one-letter code against the list.
			return codes.Contains(this.QuoteItem.Quote.Security.SCCode);
		}

		#region format strings needed by multiple classes

		/// <summary>Get the change status based on the change value  (up, down, or neither)</summary>
		/// <returns>string</returns>
		protected string GetChangeStatus(double value)
		{
			return this.GetChangeStatus(value, null);
		}

		/// <summary>Get the change status based on the change value or default to the current change value  (up, down, or neither).</summary>
		/// <returns>the current change status</returns>
		protected string GetChangeStatus(double value, Func<BaseWatchListItemData, bool> validityFunction)
		{
			// Zero, or a value whose validity check fails, yields an empty status so the cell
			// shows neither up nor down colouring.
			if (value == 0 || (validityFunction != null && !validityFunction.Invoke(this)))
			{
				return string.Empty;
			}

			// "U" for gains and "D" for losses; for example a GainLoss of -12.50 gives "D".
			return (value > 0) ? "U" : "D";
		}

		/// <summary>
		/// "ET" is a literal suffix; the time is formatted as stored and not converted to a time
		/// zone here.
		/// </summary>
		private const string _dateFormatToday = @"hh:mm:ss ET";
		private const string _dateFormatPast = @"hh:mm:ss ET MM/dd/yyyy";
		#endregion

		#region Base format strings

		/// <summary>Format double to have a thousands-separator, and two decimal places after the decimal.</summary>
		private const string NUMFORM_CS_2DP = "#,0.00";

		/// <summary>Format double to have a thousands-separator, and four decimal places after the decimal.</summary>
		private const string NUMFORM_CS_4DP = "#,0.0000";

		/// <summary>Format double to have a thousands-separator, and 2-4 decimal places after the decimal, whichever is needed to avoid padding 00s.</summary>
		private const string NUMFORM_CS_2_4DP = "#,0.00##";

		/// <summary>Format double to have percentage sign after it as well as a thousands-separator, and two decimal places after the decimal.</summary>
		/// <remarks>
		/// For example:
		///		(75.55123).ToString(NUMFORM_PC) == "7,555.12%"
		///		
		/// http://msdn.microsoft.com/en-us/library/dwhawy9k.aspx
		///		p
		///	The number is multiplied by 100 and is displayed with a percentage symbol.
		/// </remarks>
		private const string NUMFORM_PC = "p";

		/// <summary>Format integer to have a thousands-separator, and no decimal places after the decimal.</summary>
		private const string NUMFORM_CS_NODP = "#,0";

		/// <summary>Format DateTime to show day of month in two digits, month of year in two digits, and year in four digits.</summary>
		private const string DATEFORM_MMDDYYYY = "MM/dd/yyyy";

		/// <summary>Format DateTime to show month of year in three characters and year in two digits.</summary>
		private const string DATEFORM_MMMYY = "MMM-yy";
		#endregion

		#region 'display' items grouped by category

		#region Local currency formatting

		#region Column
		/// <summary>
		/// Shown in cells where a field does not apply to the security type, as opposed to an empty
		/// string when the data is simply not there yet.
		/// </summary>
		protected const string InvalidText = "--";

		/// <summary>
		/// Same pattern as NUMFORM_CS_2DP; the number is formatted with the current culture's
		/// separators.
		/// </summary>
		protected const string _numberFormatTwoDecimals = "#,0.00";
		/// <summary>
		/// Shows at least two and at most four decimals; for example 12.5 gives "12.50" and
		/// 12.34567 gives "12.3457".
		/// </summary>
		protected const string _numberFormatTwoToFourDecimals = "#,0.00##";

		/// <summary>
		/// The last price for this item, formatted with the sign when valid
		/// </summary>
		public virtual string DisplayLastPrice
		{
			get
			{
				if (this.QuoteItem != null && this.QuoteItem.Quote != null)
				{
					// text values only for options
					if (this.QuoteItem.Quote.Security.Type == SecurityType.Option)
					{
						return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.QuoteItem.Quote.LastPriceStringValue);
					}
					else
						return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.QuoteItem.Quote.LastPrice.ToString(_numberFormatTwoToFourDecimals));
				}

				return string.Empty;
			}
		}

		/// <summary>The local price change display.</summary>
		public string DisplayLocalChange
		{
			get
			{
				// Fixed income and currency rows show "--" before the quote is even examined.
				if (this.IsFixedIncomeOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					if (this.QuoteItem.Quote.Security.Type == SecurityType.Option)
					{
						return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.QuoteItem.Quote.ChangeStringValue);
					}
					return string.Format("{0}{1}", this.AreLocalValuesVisible ? this.CurrencySymbol : string.Empty, this.QuoteItem.Quote.Change.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The local bid price display.</summary>
		public virtual string DisplayLocalBidPrice
		{
			get
			{
				if (this.HasValidQuote)
				{
					return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.DisplayBid);
				}

				return string.Empty;
			}
		}

		/// <summary>The local ask price display.</summary>
		public virtual string DisplayLocalAskPrice
		{
			get
			{
				if (this.HasValidQuote)
				{
					return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.DisplayAsk);
				}

				return string.Empty;
			}
		}
		#endregion

		#region Detail
		/// <summary>The ask size display.</summary>
		public string DisplayAskSize
		{
			get
			{
				if (this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarketCurrency))
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.AskSize.ToString(NUMFORM_CS_NODP);
				}

				return string.Empty;
			}
		}

		/// <summary>The ask exchange display.</summary>
		public string DisplayAskExchange
		{
			get
			{
				if (this.CompareSecurityCode(_securityCodesIndexMutualFundMoneyMarketCurrency))
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.AskExchange;
				}

				return string.Empty;
			}
		}

		/// <summary>The USD day range display.</summary>
		public string DisplayUSDDayRange
		{
			get
			{
				if (!this.HasValidQuote || this.IsMoneyMarketOrMutualFundOrCurrencyOrFixedIncome)
				{
					return InvalidText;
				}
				// USDQuote is read without a null check, unlike USDTodaysGainLoss.
				return string.Format("{0} - {1}", 
					this.QuoteItem.Quote.USDQuote.DayLow.ToString(_numberFormatTwoToFourDecimals),
					this.QuoteItem.Quote.USDQuote.DayHigh.ToString(_numberFormatTwoToFourDecimals));
			}
		}

		/// <summary>The local year range display.</summary>
		public string DisplayLocalYearRange
		{
			get
			{
				if (!this.HasValidQuoteAndIsNotCurrency)
				{
					return InvalidText;
				}
				return this.YearRange;
			}
		}

		/// <summary>The USD year range display.</summary>
		public string DisplayUSDYearRange
		{
			get
			{
				if (!this.HasValidQuoteAndIsNotCurrency)
				{
					return string.Empty;
				}
				return string.Format("{0} - {1}",
					this.QuoteItem.Quote.USDQuote.YearLow.ToString(_numberFormatTwoToFourDecimals),
					this.QuoteItem.Quote.USDQuote.YearHigh.ToString(_numberFormatTwoToFourDecimals));
			}
		}


		/// <summary>The contract range display.</summary>
		public string DisplayContractRange
		{
			get
			{
				if (!this.IsOption || !this.HasValidQuote)
				{
					return InvalidText;
				}
				return string.Format("{0} - {1}", this.QuoteItem.Quote.ContractLow.ToString(_numberFormatTwoToFourDecimals),
					this.QuoteItem.Quote.ContractHigh.ToString(_numberFormatTwoToFourDecimals));
			}
		}

		/// <summary>The last size display.</summary>
		public string DisplayLastSize
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.LastSize.ToString(NUMFORM_CS_NODP);
				}

				return string.Empty;
			}
		}

		/// <summary>The last exchange display.</summary>
		public string DisplayLastExchange
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.LastExchange;
				}

				return string.Empty;
			}
		}

		/// <summary>The bid size display.</summary>
		public string DisplayBidSize
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.BidSize.ToString(NUMFORM_CS_NODP);
				}

				return string.Empty;
			}
		}

		/// <summary>The bid exchange display.</summary>
		public string DisplayBidExchange
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.BidExchange;
				}

				return string.Empty;
			}
		}

		/// <summary>The volume display.</summary>
		public string DisplayVolume
		{
			get
			{
				// The repeated HasValidQuote test after this point always holds, so the final
				// empty string is never returned.
				if (this.IsMutualFundOrCurrencyOrFixedIncome || !this.HasValidQuote)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.Volume.ToString(NUMFORM_CS_NODP);
				}
				return string.Empty;
			}
		}

		/// <summary>The ten day volume display.</summary>
		public string DisplayTenDayVolume
		{
			get
			{
				if (this.IsMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.Average10DayVolume.ToString(NUMFORM_CS_NODP);
				}
				return string.Empty;
			}
		}

		/// <summary>The ninety day volume display.</summary>
		public string DisplayNinetyDayVolume
		{
			get
			{
				if (this.IsMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.Average90DayVolume.ToString(NUMFORM_CS_NODP);
				}
				return string.Empty;
			}
		}

		/// <summary>The local open price display.</summary>
		public string DisplayLocalOpenPrice
		{
			get
			{
				if (this.IsMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.OpenPrice.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The USD open price display value.</summary>
		public string DisplayUSDOpenPrice
		{
			get
			{
				if (this.IsMoneyMarketOrMutualFundOrCurrency)
				{
					return string.Empty;
				}
				else if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.USDQuote.OpenPrice.ToString(_numberFormatTwoToFourDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The local close price display.</summary>
		public string DisplayLocalClosePrice
		{
			get
			{
				if (this.IsCurrencyOrUntradedOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					if (this.QuoteItem.Quote.Security.Type == SecurityType.Option)
					{
						return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.ClosePriceStringValue);
					}
					else
						return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.ClosePrice.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The USD close price display value.</summary>
		public string DisplayUSDClosePrice
		{
			get
			{
				if (this.IsCurrencyOrUntradedOption || !this.HasValidQuote)
				{
					return string.Empty;
				}
				return this.QuoteItem.Quote.USDQuote.ClosePrice.ToString(_numberFormatTwoToFourDecimals);
			}
		}

		/// <summary>The close date display.</summary>
		public string DisplayCloseDate
		{
			get
			{
				if (this.IsMoneyMarketOrUntradedOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.CloseDate;
				}
				return string.Empty;
			}
		}

		/// <summary>The year high date display.</summary>
		public string DisplayYearHighDate
		{
			get
			{
				if (this.IsMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.YearHighDate;
				}
				return string.Empty;
			}
		}

		/// <summary>The year low date display.</summary>
		public string DisplayYearLowDate
		{
			get
			{
				if (this.IsMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.YearLowDate;
				}
				return string.Empty;
			}
		}

		/// <summary>The P/E ratio display.</summary>
		public string DisplayPERatio
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.PERatio.ToString(_numberFormatTwoDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The local EPS display.</summary>
		public string DisplayLocalEPS
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.EPS.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The USD EPS display value.</summary>
		public string DisplayUSDEPS
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return string.Empty;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.USDQuote.EPS.ToString(_numberFormatTwoToFourDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The local dividend display.</summary>
		public string DisplayLocalDividend
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return string.Format("{0}{1}", this.CurrencySymbol, this.QuoteItem.Quote.Dividend.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The native dividend display.</summary>
		public string DisplayNativeDividend
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return string.Format("{0} {1}", this.QuoteItem.Quote.DividendCurrencyNativeDisplay, this.QuoteItem.Quote.DividendNative.ToString(_numberFormatTwoToFourDecimals));
				}
				return string.Empty;
			}
		}

		/// <summary>The USD dividend display value.</summary>
		public string DisplayUSDDividend
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrCurrencyOrOption)
				{
					return string.Empty;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.USDQuote.Dividend.ToString(_numberFormatTwoToFourDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The dividend date display.</summary>
		public string DisplayDividendDate
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.DividendDate;
				}
				return string.Empty;
			}
		}

		/// <summary>The ex dividend date display.</summary>
		public string DisplayExDividendDate
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.ExDividendDate;
				}
				return string.Empty;
			}
		}

		/// <summary>The yield display.</summary>
		public string DisplayYield
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.Yield.ToString(NUMFORM_CS_4DP);
				}
				return string.Empty;
			}
		}

		/// <summary>The split factor display.</summary>
		public string DisplaySplitFactor
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.SplitFactor.ToString(NUMFORM_CS_4DP);
				}
				return string.Empty;
			}
		}

		/// <summary>The block trades display.</summary>
		public string DisplayBlockTrades
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.BlockTrades.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>The block trade volume display.</summary>
		public string DisplayBlockTradeVolume
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrencyOrOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.BlockTradeVolume.ToString(NUMFORM_CS_NODP);
				}
				return string.Empty;
			}
		}

		/// <summary>The strike price display.</summary>
		public string DisplayStrikePrice
		{
			get
			{
				if (!this.IsOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.StrikePrice.ToString(_numberFormatTwoDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The expiration date display.</summary>
		public string DisplayExpirationDate
		{
			get
			{
				// Quote is read without first checking for an option or futures code together with
				// a quote; the IsOption and IsFutures tests return false without a valid quote, so
				// the short-circuit stops this for items with no quote.
				if (!(this.IsOption || this.IsFutures) || !this.QuoteItem.Quote.ExpirationDate.HasValue)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					if (this.IsFutures)
					{
						// Futures show month and year, options the full day.
						return this.QuoteItem.Quote.ExpirationDate.Value.ToString(DATEFORM_MMMYY);
					}
					return this.QuoteItem.Quote.ExpirationDate.Value.ToString(DATEFORM_MMDDYYYY);
				}
				return string.Empty;
			}
		}

		/// <summary>The call put flag display.</summary>
		public string DisplayCallPutFlag
		{
			get
			{
				if (!this.IsOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.CallPutFlag;
				}
				return string.Empty;
			}
		}

		/// <summary>The open interest display.</summary>
		public string DisplayOpenInterest
		{
			get
			{
				if (!this.IsOption)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.OpenInterest.ToString(NUMFORM_CS_NODP);
				}
				return string.Empty;
			}
		}

		/// <summary>The days local gain loss display.</summary>
		public string DisplayLocalTodaysGainLoss
		{
			get
			{
				if (!this.IsTodaysGainLossValid)
				{
					return InvalidText;
				}
				return this.TodaysGainLoss;
			}
		}

		/// <summary>The primary exchange display.</summary>
		public string DisplayPrimaryExchange
		{
			get
			{
				if (this.IsIndexOrMoneyMarketOrMutualFundOrCurrency)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.PrimaryExchange;
				}
				return string.Empty;
			}
		}

		/// <summary>The currency display.</summary>
		public string DisplayCurrency
		{
			get
			{
				if (this.IsIndexOrMoneyMarket)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.Currency;
				}
				return string.Empty;
			}
		}

		/// <summary>The change percent display.</summary>
		public string DisplayChangePercent
		{
			get
			{
				if (this.IsFixedIncomeOrCurrency || !this.HasValidQuote)
				{
					return InvalidText;
				}
				if (this.HasValidQuote)
				{
					return this.QuoteItem.Quote.ChangePercent.ToString(_numberFormatTwoDecimals);
				}
				return string.Empty;
			}
		}

		/// <summary>The local close value display.</summary>
		public string DisplayLocalCloseValue
		{
			get
			{
				if (this.IsFixedIncome)
				{
					return InvalidText;
				}

				// Not gated on a quote; with no quote CloseValue is 0 and this shows 0.00 with the
				// currency symbol.
				return string.Format("{0}{1}", this.CurrencySymbol, this.CloseValue.ToString(_numberFormatTwoDecimals));
			}
		}

		/// <summary>The local market value display.</summary>
		public string DisplayLocalMarketValue
		{
			get
			{
				return string.Format("{0}{1}", this.CurrencySymbol, this.MarketValue.ToString(_numberFormatTwoDecimals));
			}
		}
		#endregion
		#endregion

		#region USD currency formatting

		#region Column
		/// <summary>The USD gain loss percentage display.</summary>
		public virtual string DisplayUSDTodaysGainLossPercentage
		{
			get
			{
				return this.USDTodaysGainLossPercentage.ToString(_numberFormatTwoDecimals);
			}
		}
		#endregion
		#endregion
		#endregion

		#region Grouped 'properties' for ObservableCollection for item uniqueness

		/// <summary>The today's gain or loss percentage in US Dollars.</summary>
		public virtual double USDTodaysGainLossPercentage
		{
			get
			{
				if (this.HasValidQuote &&
					this.QuoteItem.Quote.USDQuote != null &&
					this.USDCloseValue != 0.0)
				{
					// Same absolute-denominator rule as the local percentage, using USD close
					// value; a missing USD quote or a zero close value gives 0.
					return this.USDTodaysGainLoss / Math.Abs(this.USDCloseValue) * 100.0;
				}
				
				return 0.0;
			}
		}

		/// <summary>The gain loss change status (up, down, or neither)</summary>
		public virtual string GainLossChangeStatus
		{
			get
			{
				// A null gain gives a blank status rather than passing 0 into GetChangeStatus.
				return this.GainLoss == null ? string.Empty : this.GetChangeStatus(this.GainLoss.Value);
			}
		}

		/// <summary>The unadjusted gain loss change status (up, down, or neither)</summary>
		public virtual string UnadjustedGainLossChangeStatus
		{
			get
			{
				return this.UnadjustedGainLoss == null ? string.Empty : this.GetChangeStatus(this.UnadjustedGainLoss.Value);
			}
		}

		/// <summary>The USD gain loss change status (up, down, or neither)</summary>
		public virtual string USDGainLossChangeStatus
		{
			get
			{
				return this.USDGainLoss == null ? string.Empty : this.GetChangeStatus(this.USDGainLoss.Value);
			}
		}

		/// <summary>The unadjusted USD gain loss change status (up, down, or neither)</summary>
		public virtual string USDUnadjustedGainLossChangeStatus
		{
			get
			{
				return this.USDUnadjustedGainLoss == null ? string.Empty : this.GetChangeStatus(this.USDUnadjustedGainLoss.Value);
			}
		}
		#endregion

		#region Grouped 'display' memebers for ObservableCollection for item uniqueness

		/// <summary>The hard to borrow information for the item.</summary>
		public virtual HardToBorrow HardToBorrow
		{
			get { return null;  }
		}

		/// <summary>The icon show HTB status for a ShortPosition object.</summary>
		public virtual bool IsHTBIconVisible
		{
			get { return false; }
		}
		#endregion
        #endregion
		#endregion

		/// <summary>Validate the symbol against the itemQuote.</summary>
		public virtual void SetSymbolValidity(Quote itemQuote)
		{
			// Balance/Position do not need this.
		}
	}
}
