/*
 * Supplies the option chain grid's commands and the handlers behind them. Bid and ask clicks fill
 * ContextViewModel.BaseContext and open either the default trade tool or the multi-leg trade
 * manager. The add and remove column commands edit the preference column list, save the new order
 * and rebuild the displayed columns. When an expiration date is selected or cleared,
 * ExpirationDatesChanged adds or removes that date's rows in _optionChainDisplay and _itemsByDate,
 * or reloads the whole multi-leg chain. Most command properties create their RelayCommand on first
 * read and then return the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel
    {
        #region OptionChain Commands

        /// <summary>
        /// Plain getters like this one return their backing field as it stands; unlike the ??
        /// getters further down, they create nothing on first read.
        /// </summary>
        public ICommand ColumnReorderingCommand
        {
            get { return _columnReorderingCommand; }
        }

        public ICommand GroupRowIsExpandedChangedCommand
        {
            get
            {
                // The ?? assignment builds the command on the first read and caches it in the
                // field, so bindings always get the same instance.
                return _groupRowIsExpandedChangedCommand
                       ?? (_groupRowIsExpandedChangedCommand =
                           new RelayCommand<GroupRowEventArgs>(rowArgs =>
                           {
                               if ( rowArgs != null )
                               {
                                   // The cast expects the grid to be grouped by expiration date; a
                                   // group key that is not a boxed DateTime makes the unboxing
                                   // cast throw InvalidCastException.
                                   var date = ( DateTime )rowArgs.Row.Group.Key;
                                   // Rows without a Tag are skipped, as is the case where no
                                   // expiration list is loaded yet.
                                   if ( _expirationDates != null && rowArgs.Row.Tag != null)
                                   {
                                       // Matches on the Date property and takes only the first
                                       // entry with that date.
                                       var expDate =
                                           _expirationDates.FirstOrDefault( exp => exp.Date == date );
                                       if ( expDate != null )
                                       {
                                           // Copies the group row's expanded state onto the
                                           // matching expiration entry.
                                           expDate.IsExpanded = rowArgs.Row.IsExpanded;
                                       }
                                   }
                               }
                           } ) );
            }
        }

        public ICommand SymbolGotFocusCommand
        {
            get { return _symbolGotFocusCommand; }
        }

        public ICommand SymbolRestoreFocusCommand
        {
            get { return _symbolRestoreFocusCommand; }
        }

        public ICommand GridViewSortingCommand
        {
            get { return _gridViewSortingCommand; }
        }

        public ICommand CloseMenuCommand
        {
            get { return _closeMenuCommand; }
        }

        public ICommand GetPLDiagramCommand
        {
            get { return _getPLDiagramCommand; }
        }

        public ICommand ShiftFocusToControlCommand
        {
            get { return _shiftFocusToControlCommand; }
        }

        public ICommand CloseDrawerCommand
        {
            get { return _closeDrawerCommand; }
        }

        public ICommand SelectItemCommand
        {
            get { return _selectItemCommand; }
        }

        public bool IsOptionChainLoading
        {
            get
            {
                return _isOptionChainLoading;
            }
            set
            {
                // Raises PropertyChanged only when the value actually changes, so setting the same
                // value twice notifies once.
                if ( _isOptionChainLoading != value )
                {
                    _isOptionChainLoading = value;
                    RaisePropertyChanged( "IsOptionChainLoading" );
                }
            }
        }

        public ICommand ViewBidAnalyticsCommand
        {
            get { return _viewBidAnalyticsCommand; }
        }

        public ICommand ViewAskAnalyticsCommand
        {
            get { return _viewAskAnalyticsCommand; }
        }

        public ICommand GoCommand
        {
            get { return _goCommand; }
        }

        /// <summary>
        /// OptionGrid Primary Bid Click
        /// </summary>
        public ICommand OptionSideBidClickCommand
        {
            get
            {
                // Primary side, bid: OpenTrade builds a "Sell to Open" limit order priced at the
                // primary first leg's bid.
                return _optionSideBidClickCommand
                       ?? (_optionSideBidClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenTrade( optionData, true, true ) ) );
            }
        }

        /// <summary>
        /// OptionGrid Secondary Bid Click
        /// </summary>
        public ICommand OptionSecondSideBidClickCommand
        {
            get
            {
                // Secondary side, bid: same as the primary bid, but it uses OptionSecondSide and
                // the FirstLegSecondSide quote.
                return _optionSecondSideBidClickCommand
                       ?? (_optionSecondSideBidClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenTrade( optionData, false, true ) ) );
            }
        }

        /// <summary>
        /// OptionGrid Primary Ask Click
        /// </summary>
        public ICommand OptionSideAskClickCommand
        {
            get
            {
                // Primary side, ask: builds a "Buy to Open" limit order at the primary first leg's
                // ask price.
                return _optionSideAskClickCommand
                       ?? (_optionSideAskClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenTrade( optionData, true, false ) ) );
            }
        }

        /// <summary>
        /// OptionGrid Secondary Ask Click
        /// </summary>
        public ICommand OptionSecondSideAskClickCommand
        {
            get
            {
                return _optionSecondSideAskClickCommand
                       ?? (_optionSecondSideAskClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenTrade( optionData, false, false ) ) );
            }
        }

        public ICommand OptionSideNetBidClickCommand
        {
            get
            {
                // Net columns go to OpenMLOTrade, which seeds the multi-leg trade manager with
                // every leg instead of opening a single-option ticket.
                return _optionSideNetBidClickCommand
                       ?? (_optionSideNetBidClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenMLOTrade( optionData, true, true ) ) );
            }
        }

        /// <summary>
        /// Called when optionsecondside net bid clicked.
        /// </summary>
        public ICommand OptionSecondSideNetBidClickCommand
        {
            get
            {
                return _optionSecondSideNetBidClickCommand
                       ?? (_optionSecondSideNetBidClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenMLOTrade( optionData, false, true ) ) );
            }
        }

        public ICommand OptionSideNetAskClickCommand
        {
            get
            {
                return _optionSideNetAskClickCommand
                       ?? (_optionSideNetAskClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenMLOTrade( optionData, true, false ) ) );
            }
        }

        /// <summary>
        /// Called when optionsecondside net ask clicked.
        /// </summary>
        public ICommand OptionSecondSideNetAskClickCommand
        {
            get
            {
                return _optionSecondSideNetAskClickCommand
                       ?? (_optionSecondSideNetAskClickCommand =
                           new RelayCommand<BaseOptionChainItemData>( optionData => OpenMLOTrade( optionData, false, false ) ) );
            }
        }

        public ICommand UpdateColumnPreferencesCommand
        {
            get
            {
                // Gets this view model so the command can read and update its column preferences.
                return _updateColumnPreferencesCommand
                       ?? (_updateColumnPreferencesCommand = new UpdateColumnPreferencesCommand( this ));
            }
        }

        public ICommand AddColumnCommand
        {
            get
            {
                return _addColumnCommand
                       ?? (_addColumnCommand = new RelayCommand<string>( name =>
                       {
                           // Works on the preference column list directly; a null list or a blank
                           // name leaves everything unchanged.
                           var columns = _optionChainPreferences.PreferenceData.Columns;
                           if (columns != null && !string.IsNullOrWhiteSpace(name))
                           {
                                // The new column goes right after the selected grid column. The
                                // text up to the first dot is cut off, for example
                                // "PrimaryOption.Bid" becomes "Bid". With columns [Strike, Bid,
                                // Ask], Bid is at index 1, so the new column is inserted at 2. If
                                // the name is not found, IndexOf gives -1 and the insert lands at
                                // 0. SelectedColumnName must be non-null here.
                                columns.Insert(columns.Select(c => c.ColumnID).ToList().IndexOf(SelectedColumnName.Substring(SelectedColumnName.IndexOf(".") + 1)) + 1
                                    , new OptionChainColumnPreference { ColumnID = name });
                               // Takes the added column out of the Add menu's choices so it cannot
                               // be added twice.
                               var column = AddColumnNameList.Where( c => c.ColumnID == name ).FirstOrDefault();
                               if ( column != null )
                               {
                                   AddColumnNameList.Remove( column );
                                   // When nothing is left to add, CanShowAddMenuItem is re-raised
                                   // so the menu item can hide.
                                   if ( AddColumnNameList.Count == 0)
                                   {
                                       RaisePropertyChanged("CanShowAddMenuItem");
                                   }
                               }
                               // Saves the new column order first, then SetDisplayColumns rebuilds
                               // the grid columns from it.
                               _optionChainPreferences.PreferenceData.UpdateOptionChainPreference(columns.Select(c => c.ColumnID));
                               SetDisplayColumns();
                           }
                       } ) );
            }
        }

        public ICommand RemoveColumnCommand
        {
            get
            {
                return _removeColumnCommand
                       ?? (_removeColumnCommand = new RelayCommand<string>( name =>
                       {
                           // Without a selected column there is nothing to remove, so the command
                           // returns at once.
                           if (string.IsNullOrWhiteSpace(SelectedColumnName))
                           {
                               return;
                           }
                           var columns = _optionChainPreferences.PreferenceData.Columns;
                           if ( columns != null )
                           {
                               // Grid column names carry a side prefix that preference IDs lack,
                               // so both prefixes are stripped: "SecondaryOption.Ask" becomes
                               // "Ask". Replace removes every occurrence, not only a leading one.
                               var selectedColumn = SelectedColumnName.Replace( "PrimaryOption.", string.Empty ).Replace( "SecondaryOption.", string.Empty);
                               var item = columns.Where( column => column.ColumnID == selectedColumn ).FirstOrDefault();
                               if ( item != null )
                               {
                                   columns.Remove( item );
                                   // A removed column is offered in the Add menu again only if it
                                   // is one of the known column definitions; SetAddColumnList then
                                   // rebuilds that menu.
                                   var colToAdd =
                                       Preferences.OptionChainColumnNames.GetAllColumns()
                                           .Where( c => c.ColumnID == selectedColumn )
                                           .FirstOrDefault();
                                   if ( colToAdd != null )
                                   {
                                       SetAddColumnList();
                                   }
                               }
                               // The column is also dropped from the sort order, even when it was
                               // not in the column list. This step expects SortedBy to be
                               // non-null.
                               var sortColumn = _optionChainPreferences.PreferenceData.SortedBy.Where( column => column.ColumnID == selectedColumn ).FirstOrDefault();
                               if ( sortColumn != null )
                               {
                                   _optionChainPreferences.PreferenceData.SortedBy.Remove( sortColumn );
                               }
                               // The column order is saved and the display rebuilt whether or not
                               // a column was actually removed.
                               _optionChainPreferences.PreferenceData.UpdateOptionChainPreference(columns.Select(c => c.ColumnID));
                               SetDisplayColumns();
                           }
                       } ) );
            }
        }

        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand
                       ?? (_openHelpCommand = new RelayCommand<string>( o => ContextViewModel.LaunchBrowserCommand.Execute( "HelpOptionChain" ) )) ;
            }
        }

        #region Expiration Grid Commands

        public ICommand ExpandCollapseDateCommand
        {
            get
            {
                return _expandCollapseDateCommand;
            }
        }

        #endregion

        #endregion OptionChain Commands

        private void ExpirationDatesChanged( ExpirationData changedDate )
        {
            // While _updatingDates is set, date change notices are ignored, so changes to several
            // dates at once do not each rebuild the chain.
            if ( _updatingDates )
            {
                return;
            }
            // Leg quote streaming stops before the displayed rows change. SubscribeSelectedSymbols
            // near the end subscribes again for the rows that remain.
            StopOptionLegQuoteStreaming();
            
            if(CurrentStrategy.IsMultiLegOptionStrategy())
            {
                _closeDrawerCommand.Execute( null );   
            }
            // The filter dates are refreshed first; once no date is selected, the grid is emptied
            // and the expiration error text is shown instead.
            UpdateDatesToFilterBy();
            if(_datesToFilterBy.Count == 0)
            {
                _optionChainDisplay.Clear();
                _itemsByDate.Clear();
                ErrorText = _expirationDateErrorMessage;
                return;
            }
            ErrorText = string.Empty;
            // Multi-leg chains are not updated one date at a time: the display is cleared and the
            // whole chain is requested again.
            if ( !IsSingleLeg )
            {
                _optionChainDisplay.Clear();
                _itemsByDate.Clear();
                RequestMultiLegOptionChain();
                return;
            }
            var isSelected = changedDate.IsSelected;
            // The changed date is kept in _changedDate before the display is edited.
            _changedDate = changedDate;

            List<BaseOptionChainItemData> items = null;
            if (isSelected)
            {
                // On selection, rows come from the full _optionChain for that date. They pass
                // through the adjusted, strike and last-price filters, limited to this one date.
                items = _optionChain.Where( item => item.ExpirationDate == changedDate.Date ).Filter(
                    IsAdjustedOn, SelectedStrikeFilter, new[] {changedDate.Date}, Quote.LastPrice).ToList();
                if(_isHistogramOn)
                {
                    // The histogram is worked out only for rows flagged as option chain data,
                    // using the current strategy.
                    items.Where( item => item.IsOptionChainData ).CalculateHistogram( _currentStrategy );
                }
                _itemsByDate.Add(changedDate.Date, new List<BaseOptionChainItemData>());
            }
            else
            {
                // On deselection, the rows to drop are taken from what is currently displayed, so
                // rows that were filtered out earlier are not looked up.
                items = _optionChainDisplay.Where( item => item.ExpirationDate == changedDate.Date ).ToList();
                _itemsByDate.Remove(changedDate.Date);
            }

            foreach ( var item in items )
            {
                if ( isSelected )
                {
                    // Newly shown rows take the current volume and open interest filters, so they
                    // match the rows already in the grid.
                    item.VolumeFilter = VolumeFilter;
                    item.OpenInterestFilter = OpenIntFilter;
                    _optionChainDisplay.Add( item );
                    // _itemsByDate mirrors the display per date; the list was created just above,
                    // only for selections.
                    _itemsByDate[changedDate.Date].Add(item);
                }
                else
                {
                    _optionChainDisplay.Remove( item );
                }
            }

            if ( _optionChainDisplay != null )
            {
                // After any change, every displayed row and every expiration date is set to
                // expanded. ToList takes a copy before setting the flags.
                _optionChainDisplay.ToList().ForEach( x => x.IsExpanded = true );
                
            }
            if ( _expirationDates != null )
            {
                _expirationDates.ToList().ForEach( x => x.IsExpanded = true );
            }
            SubscribeSelectedSymbols();
            if(isSelected && items.Count > 0)
            {
                // Focus moves to the added row with the lowest strike sort field; nothing moves
                // when a date is cleared or it added no rows.
                OptionChainItemInFocus = items.OrderBy( item => item.StrikePriceSortField ).First();
            }
        }

        private void CloseDrawer( object param )
        {
            IsDrawerOpen = false;
        }

        private void OpenTrade( BaseOptionChainItemData optionData, bool isPrimarySide, bool isBid)
        {
            // The context is filled key by key and is not cleared first, unlike in OpenMLOTrade.
            ContextViewModel.BaseContext["SecurityType"] = SecurityType.Option;
            // A bid click maps to "Sell to Open" and an ask click to "Buy to Open"; the limit
            // price below follows the same choice.
            ContextViewModel.BaseContext["ContextAction"] = isBid ? "Sell to Open" : "Buy to Open";
            ContextViewModel.BaseContext.OrderType = "Limit";
            ContextViewModel.BaseContext["MLOExpiration"] = optionData.ExpirationDate;
            ContextViewModel.BaseContext["MLOStrike"] = optionData.StrikePrice;
            // The primary side uses OptionSide and FirstLeg; the secondary side uses
            // OptionSecondSide and FirstLegSecondSide. Both must be non-null for the side clicked.
            if ( isPrimarySide )
            {
                ContextViewModel.BaseContext.Symbol = optionData.OptionSide.Symbol;
                ContextViewModel.BaseContext["CallPut"] = optionData.FirstLeg.SubType;
                ContextViewModel.BaseContext["LimitPrice"] = isBid
                                                      ? optionData.FirstLeg.OptionQuote.BidPrice
                                                      : optionData.FirstLeg.OptionQuote.AskPrice;
            }
            else
            {
                ContextViewModel.BaseContext.Symbol = optionData.OptionSecondSide.Symbol;
                ContextViewModel.BaseContext["CallPut"] = optionData.FirstLegSecondSide.SubType;
                ContextViewModel.BaseContext["LimitPrice"] = isBid
                                                      ? optionData.FirstLegSecondSide.OptionQuote.BidPrice
                                                      : optionData.FirstLegSecondSide.OptionQuote.AskPrice;
            }
            // The default trade tool opens only after all keys are set, so it reads the finished
            // context.
            ContextViewModel.OpenDefaultTradeTool.Execute(null);
        }

        private void OpenMLOTrade(BaseOptionChainItemData optionData, bool isPrimarySide, bool isBid)
        {
            // Starts from an empty context so that keys from earlier trades do not reach the
            // multi-leg ticket.
            ContextViewModel.ClearContext();
            // The contract name is copied from the first local context entry, so LocalContext must
            // hold at least one entry.
            ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
            ContextViewModel.BaseContext.Symbol = SelectionSymbol;
            ContextViewModel.BaseContext["MLOSeedBidOrAsk"] = isBid ? "Bid" : "Ask";
            ContextViewModel.BaseContext["MLOAction"] = isBid ? "SellToOpen" : "BuyToOpen";
            // The current strategy's string value becomes the context action, while MLOAction
            // keeps the plain buy or sell direction.
            ContextViewModel.BaseContext["ContextAction"] = CurrentStrategy.GetStringValue();
            ContextViewModel.BaseContext["SeedOptionsIntoMLO"] = true;

            if ( isPrimarySide )
            {
                // Each leg on the primary side becomes one child context with its strike,
                // expiration and call/put letter.
                foreach ( OptionLeg leg in optionData.OptionSide.Legs )
                {
                    var childContext = new Context();
                    childContext["MLOStrike"] = leg.Strike;
                    childContext["MLOExpiration"] = leg.ExpirationDate;
                    // Only the exact text "Call" maps to "C"; any other SubType, including null,
                    // is sent as "P".
                    if (leg.SubType == "Call")
                    {
                        childContext["CallPut"] = "C";
                    }
                    else
                    {
                        childContext["CallPut"] = "P";
                    }
                    ContextViewModel.AddContext(childContext);
                }
            }
            else
            {
                
                // The secondary side is handled the same way as the primary side, using
                // OptionSecondSide's legs.
                foreach (OptionLeg leg in optionData.OptionSecondSide.Legs)
                {
                    var childContext = new Context();
                    childContext["MLOStrike"] = leg.Strike;
                    childContext["MLOExpiration"] = leg.ExpirationDate;
                    if (leg.SubType == "Call")
                    {
                        childContext["CallPut"] = "C";
                    }
                    else
                    {
                        childContext["CallPut"] = "P";
                    }
                    ContextViewModel.AddContext(childContext);
                }
            }

            // The trade manager opens while the seeded context is in place.
            ContextViewModel.OpenTool.Execute("MLOTradeManagerView");
            // The context is then cleared again, and only the contract name is put back for later
            // tools.
            ContextViewModel.ClearContext();
            ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
        }
    }
}
