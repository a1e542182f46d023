/*
 * Part of the option chain view model that shows or hides expiration-date groups in the displayed
 * chain and keeps the put/call ratio in step with a streamed option statistics subscription.
 * SubscribeOptionStats sends a request for the selected symbol, and its callback stores the
 * returned container and refreshes the ratio. The OptionStatisticsItem setter moves the
 * PropertyChanged handler onto each new container, so later Statistics updates also refresh the
 * ratio. UnsubscribeOptionStats clears the container, which detaches that handler, before it drops
 * the request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels {
	public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel {

		/// <summary>
		/// Flips the matching date's expanded flag and gives the same state to every item under
		/// that date; an unknown date changes nothing.
		/// </summary>
		private void ExpandCollapseDate ( DateTime expirationDate ) {
			// Find the ExpirationData
			var selectedItem = _expirationDates.FirstOrDefault( date => date.Date == expirationDate );	// Find the selected item
			if ( selectedItem != null ) {																// verify we found the item
				var newState = !selectedItem.IsExpanded;
				selectedItem.IsExpanded = newState;                                 					// Set the indicator for the item

				foreach ( BaseOptionChainItemData item in _itemsByDate[ expirationDate ] ) {
					item.IsExpanded = newState;
					// Every item gets the flag, but only option chain rows are added to or removed
					// from the display list.
					if ( item.IsOptionChainData ) {
						if ( newState ) {
							_optionChainDisplay.Add( item );
						}
						else {
							_optionChainDisplay.Remove( item );
						}
					}
				}
			}
		}

		protected override void GlobalSymbolChanged () {
			SelectionSymbol = GlobalContext.Symbol;
		}

		IContextViewModel IOptionChainViewModel.ContextViewModel {
			get
			{
				return base.ContextViewModel;
			}
			set
			{
				base.ContextViewModel = value;
			}
		}

		public OptionStatisticsContainer OptionStatisticsItem {
			get { return _optionStatisticsItem; }
			private set
			{
				// The handler comes off the old container before the swap, so a replaced container
				// no longer refreshes the ratio.
				if ( _optionStatisticsItem != value )
				{
					if ( _optionStatisticsItem != null )
					{
						_optionStatisticsItem.PropertyChanged -= OnOptionStatisticsContainerPropertyChanged;
					}
					_optionStatisticsItem = value;
					if ( _optionStatisticsItem != null )
					{
						_optionStatisticsItem.PropertyChanged += OnOptionStatisticsContainerPropertyChanged;
					}
				}
			}
		}

		private void PopulatePutCallRatio()
		{
			// With no container or no statistics, the ratio is cleared so figures from an earlier
			// symbol are not left showing.
			if ( OptionStatisticsItem == null || OptionStatisticsItem.Statistics == null ) {
				PutCallRatio.Clear();
				return;
			}

			PutCallRatio.SetTotalInterest(OptionStatisticsItem.Statistics.CallOpenInterest, OptionStatisticsItem.Statistics.PutOpenInterest);
			PutCallRatio.SetTotalVolumes(OptionStatisticsItem.Statistics.CallVolume, OptionStatisticsItem.Statistics.PutVolume);
		}

		private bool IsSymbolRegional {
			// A symbol such as "ABC.X" counts as regional; an empty or whitespace symbol does not.
			get { return !string.IsNullOrWhiteSpace(SelectionSymbol) && SelectionSymbol.Contains("."); }
		}

		private void SubscribeOptionStats()
		{
			// Regional symbols get no subscription, and _optionStatsRequest is left as it was.
			if ( IsSymbolRegional ) {
				return;
			}
			_optionStatsRequest = new Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>>(new OptionStatisticsRequest {
				Symbol = SelectionSymbol
			},
			res => {
				OptionStatisticsItem = res.Result.Response;
				PopulatePutCallRatio();
			});
			OptionAnalyticsService.Value.Subscribe(_optionStatsRequest);
		}

		private void UnsubscribeOptionStats()
		{
			if ( _optionStatsRequest != null )
			{
				// Setting the container to null first detaches its PropertyChanged handler.
				OptionStatisticsItem = null;
				OptionAnalyticsService.Value.Unsubscribe(_optionStatsRequest);
				_optionStatsRequest = null;
				PutCallRatio.Clear();
			}
		}
		
		private void OnOptionStatisticsContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a Statistics change recomputes the ratio; other property changes are ignored.
			if ( e.PropertyName == "Statistics" ) {
				PopulatePutCallRatio();
			}
		}
	}
}
