/*
 * Holds the bindable state of a trade tool: symbol, exchange symbol, account, tradable accounts,
 * balances, trade item and title. Each property setter raises a change notification named after
 * its property. The constructor creates seven relay commands, and each wraps a private handler
 * that only calls an empty method, so running any command changes no state. The constructor also
 * sets the title to "Trade" and turns both lot flags on. Callers should set properties after
 * construction, because the constructor leaves every data field null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public class SimpleTradeViewModel : ObservableObject, ITradeViewModel
	{
		#region Fields

		private String _symbol;
		private String _mfExchangeSymbol;

        private Account _accountData;
        private List<Account> _tradableAccountList;
		private AccountBalances _balances;
        private Trade _tradeItem;
        private bool _canTradeSpecificLots;
        private bool _isTaxLotIndicatorVisible;

        private string _tradeToolTitle;

		private ICommand _tradeOrderCommand;
		private ICommand _prospectusCommand;
		private ICommand _exchangeTradedFundProspectusCommand;
		private ICommand _clearTradeCommand;
		private ICommand _newTradeCommand;
		private ICommand _openToolCommand;
		private ICommand _editTradeCommand;
		#endregion

		#region Command Properties

		public ICommand TradeOrderCommand
		{
			get { return _tradeOrderCommand; }
		}
		public ICommand ProspectusCommand
		{
			get { return _prospectusCommand; }
		}
		public ICommand ExchangeTradedFundProspectusCommand
		{
			get { return _exchangeTradedFundProspectusCommand; }
		}
		public ICommand ClearTradeCommand
		{
			get { return _clearTradeCommand; }
		}
		public ICommand NewTradeCommand
		{
			get { return _newTradeCommand; }
		}
		public ICommand OpenToolCommand
		{
			get { return _openToolCommand; }
		}
		public ICommand EditTradeCommand
		{
			get { return _editTradeCommand; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The commands are created only here, and their properties are get-only, so a binding
		/// always sees the same command object for the life of the view model.
		/// </summary>
		public SimpleTradeViewModel()
		{
            //
            // Initialize commands.
            //
            _tradeOrderCommand = new RelayCommand<object>( ExecuteTradeOrderCommand );
			_prospectusCommand = new RelayCommand<object>( ExecuteProspectusLinkCommand );
			_exchangeTradedFundProspectusCommand = new RelayCommand<object>( ExecuteExchangeTradedFundProspectusCommand );
			_clearTradeCommand = new RelayCommand<object>( ExecuteClearCommand );
			_newTradeCommand = new RelayCommand<object>( ExecuteNewTradeCommand );
			_openToolCommand = new RelayCommand<object>( ExecuteOpenToolCommand );
			_editTradeCommand = new RelayCommand<object>( ExecuteEditTradeCommand );
            _tradeToolTitle = "Trade";
            _isTaxLotIndicatorVisible = true;
            _canTradeSpecificLots = true;
		}

		#endregion

		#region Public Properties
		 
		/// <summary>
		/// The setters compare before assigning, so setting an unchanged value raises no
		/// notification. For strings this compares text, and for Account, List and Trade it uses
		/// whatever != those types provide. The notification name is a literal string, so renaming
		/// a property means updating that string too.
		/// </summary>
		public String Symbol
		{
			get { return _symbol; }
			set
			{
				if( _symbol != value )
				{
					_symbol = value;
					RaisePropertyChanged( "Symbol" );
				}
			}
		}
		public String MFExchangeSymbol
		{
			get { return _mfExchangeSymbol; }
			set
			{
				if( _mfExchangeSymbol != value )
				{
					_mfExchangeSymbol = value;
					RaisePropertyChanged( "MFExchangeSymbol" );
				}
			}
		}
        public Account AccountData
        {
            get { return _accountData; }
            set
            {
                if( _accountData != value )
                {
                    _accountData = value;
                    RaisePropertyChanged( "AccountData" );
                }
            }
        }
        /// <summary>
        /// A notification fires only when the list reference is replaced. Adding or removing items
        /// in the existing List raises nothing, because List&lt;T&gt; has no change events.
        /// </summary>
        public List<Account> TradableAccountList         {
            get { return _tradableAccountList; }
            set
            {
                if( _tradableAccountList != value )
                {
                    _tradableAccountList = value;
                    RaisePropertyChanged( "TradableAccountList" );
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one raises its notification on every assignment,
        /// including assigning the same object or null, so bindings re-read Balances each time.
        /// </summary>
        public AccountBalances Balances
        {
            get { return _balances; }
            set
            {
                _balances = value;
                RaisePropertyChanged( "Balances" );
            }
        }
		public Trade TradeItem
		{
			get { return _tradeItem; }
            set
            {
                if( _tradeItem != value )
                {
                    _tradeItem = value;
                    RaisePropertyChanged( "TradeItem" );
                }
            }
		}
        public String TradeToolTitle
        {
            get { return _tradeToolTitle; }
            set
            {
                if( _tradeToolTitle != value )
                {
                    _tradeToolTitle = value;
                    RaisePropertyChanged( "TradeToolTitle" );
                }
            }
        }
	    public bool IsTaxLotIndicatorVisible
	    {
	        get
	        {
                return _isTaxLotIndicatorVisible;
	        }
            set
            {
                if( _isTaxLotIndicatorVisible != value )
                {
                    _isTaxLotIndicatorVisible = value;
                    RaisePropertyChanged( "IsTaxLotIndicatorVisible" );
                }
            }
	    }
	    /// <summary>
	    /// Read-only and set to true in the constructor. No member here changes it, so it never
	    /// raises a notification.
	    /// </summary>
	    public bool CanTradeSpecificLots
	    {
	        get
	        {
	            return _canTradeSpecificLots;
	        }
	    }

	    #endregion

		#region Event Handlers

		/// <summary>
		/// Each handler ignores its parameter and calls DoNothing, so executing the command returns
		/// without changing any field or raising any notification.
		/// </summary>
		private void ExecuteEditTradeCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteOpenToolCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteNewTradeCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteClearCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteExchangeTradedFundProspectusCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteProspectusLinkCommand( Object param )
		{
            DoNothing();
		}
		private void ExecuteTradeOrderCommand( Object param )
		{
            DoNothing();
		}

        private void DoNothing()
        {
        }
		#endregion

        /// <summary>
        /// A plain auto-property with no change notification, so a binding will not see a new value
        /// assigned after it first reads this one.
        /// </summary>
        public bool DialogResult { get; set; }
    }
}
