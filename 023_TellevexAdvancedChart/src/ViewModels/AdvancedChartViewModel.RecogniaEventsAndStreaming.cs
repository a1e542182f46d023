/*
 * Loads technical and anticipated pattern events for a symbol, filters them against the chart
 * preferences and loaded bars, and shows them in the technical analysis pane; it also requests
 * support and resistance lines, publishes chart subjects and manages streaming subscriptions.
 * ProcessRecogniaEvents decides whether to show an error, request new data or refresh from the
 * lists already held. RequestRecogniaEvents issues both requests on a background task, waits on
 * two completion sources, then runs RefreshRecogniaEvents on the UI thread.
 * RecogniaTechnicalEvents and RecogniaAnticipatedEvents hold the raw results,
 * RecogniaEventsHelper.RecogniaEvents holds the displayed subset, and _failedToLoadRecogniaEvent
 * carries request failures into the error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.ViewModels
{
public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel, IPartImportsSatisfiedNotification
{

	
	
	#region Technical and Anticipated Events

	/// <summary>
	/// Checks in order: pane closed, nothing selected, unsupported security or frequency, data
	/// needed, then a refresh. A null historicalDataRequestTask means no bar load is pending, so
	/// the refresh happens at once; otherwise it waits for that task.
	/// </summary>
	private void ProcessRecogniaEvents(string symbol, FrequencyScaleType frequency, TaskCompletionSource<bool> historicalDataRequestTask, bool isNothingSelected)
	{
		if (!IsTechnicalAnalysisOpened)
		{
			return;
		}
		if (isNothingSelected)
		{
			RecogniaEventsHelper.ErrorMessage = ErrorMessageNoPatternsSelected;
			RefreshView();
			return;
		}
		// This branch only sets the message and does not return, so the request and refresh steps
		// below still run for such a symbol.
		if (IsNotSupportedSecurity(symbol))
		{
			RecogniaEventsHelper.ErrorMessage = ErrorMessageNotSupportedSecurity;
		}
		else if (!IsFrequencySupportedForRecogniaEvent(frequency))
		{
			RecogniaEventsHelper.ErrorMessage = ErrorMessageRecogniaEventNotSuppportedFrequency;
			// With a pending historical request it returns without calling RefreshView.
			if (historicalDataRequestTask == null)
			{
				RefreshView();
				return;
			}
			return;
		}
		if (NeedRequestRecogniaData(symbol))
		{
			RequestRecogniaEvents(symbol, historicalDataRequestTask);
			return;
		}
		if (historicalDataRequestTask == null)
		{
			RefreshRecogniaEvents();
			return;
		}
		// ContinueWith runs after the historical task ends in any state, so the refresh still
		// happens if that load faults. The outer task only registers the continuation off the
		// calling thread.
		Task.Factory.StartNew(delegate
			{
				historicalDataRequestTask.Task.ContinueWith(delegate(Task<bool> task)
					{
						DispatcherHelper.ExecuteOnUiThread(RefreshRecogniaEvents);
					});
			});
	}

	/// <summary>
	/// Resets the failure flag and empties all three collections before requesting, so events from
	/// a previous symbol never mix with the new ones. If the provider or configuration is null or
	/// the symbol is blank, nothing is scheduled and the loading message stays.
	/// </summary>
	private void RequestRecogniaEvents(string symbol, TaskCompletionSource<bool> historicalDataRequestTask)
	{
		_failedToLoadRecogniaEvent = false;
		RecogniaEventsHelper.ErrorMessage = MessageRecogniaEventLoadingData;
		RecogniaTechnicalEvents.Clear();
		RecogniaAnticipatedEvents.Clear();
		RecogniaEventsHelper.RecogniaEvents.Clear();
		if (RecogniaDataProvider != null && ConfigurationService != null && !string.IsNullOrWhiteSpace(symbol))
		{
			Task.Factory.StartNew(delegate
				{
					var taskForTechnicalEvents = new TaskCompletionSource<bool>();
					var taskForAnticipatedEvents = new TaskCompletionSource<bool>();
					RequestRecogniaTechnicalEvents(symbol, taskForTechnicalEvents, historicalDataRequestTask);
					if (IsActiveTrader)
					{
						RequestRecogniaAnticipatedEvents(symbol, taskForAnticipatedEvents, historicalDataRequestTask);
					}
					else
					{
						taskForAnticipatedEvents.SetResult(true);
					}
					// Both sources must finish before the refresh: the anticipated source is
					// completed at once for non active traders so this wait never hangs on a
					// request that was never made. A success callback sets false when historical
					// data failed, so this wait still returns.
					Task.WaitAll(taskForTechnicalEvents.Task, taskForAnticipatedEvents.Task);
					DispatcherHelper.ExecuteOnUiThread(RefreshRecogniaEvents);
				});
		}
	}

	/// <summary>
	/// Clears the lines first, so every path below leaves no stale lines once the chart
	/// regenerates.
	/// </summary>
	private void RequestRecogniaSupportResistance(string symbol, FrequencyScaleType frequency, int customFrequency)
	{
		RecogniaTrendLines.RecogniaSupportResistances.Clear();
			
		if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance && IsFrequencySupportedForSupportResistance(frequency, customFrequency) && RecogniaDataProvider != null && ConfigurationService != null && !string.IsNullOrWhiteSpace(symbol))
		{
			// The callback re-checks the preference and uses the current SelectedTimeFrequency
			// rather than the frequency argument, so a result that arrives after the user changed
			// either is discarded. The success, error and skip paths all raise _regenerateChart.
			RecogniaDataProvider.GetSurportResistance(symbol, GetExchangeSymbol(symbol), ConvertToSupportResistancePricePeriod(frequency, customFrequency), delegate(List<RecogniaSupportResistance> supportResistances)
				{
					DispatcherHelper.ExecuteOnUiThread(delegate
					{
						if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance && IsFrequencySupportedForSupportResistance(SelectedTimeFrequency,customFrequency))
						{
							supportResistances.ForEach(delegate(RecogniaSupportResistance supportResistance)
							{
								// Null entries in the provider's list are skipped.
								if (supportResistance != null)
								{
									RecogniaTrendLines.RecogniaSupportResistances.Add(supportResistance);							
								}
								
							});
							
						}
						ChartViewInteractions._regenerateChart.Raise();
					});
				}, delegate(RecogniaError error)
					   {
					   	DispatcherHelper.ExecuteOnUiThread(delegate
					{
						ChartViewInteractions._regenerateChart.Raise();
					});
					   });
		}
		else
		{
			DispatcherHelper.ExecuteOnUiThread(delegate
			{
				ChartViewInteractions._regenerateChart.Raise();
			});
		}
	}
	
	/// <summary>
	/// Both callbacks complete completionSource, which the WaitAll in RequestRecogniaEvents depends
	/// on. The error callback also sets the shared failure flag, which ProcessRecogniaErrorMessage
	/// turns into the not-available message.
	/// </summary>
	private void RequestRecogniaTechnicalEvents(string symbol, TaskCompletionSource<bool> completionSource, TaskCompletionSource<bool> historicalDataRequestTask)
	{
		RecogniaDataProvider.GetTechnicalEvents(symbol, delegate(List<RecogniaEvent> events)
			{
				// Reading Task.Result blocks this callback until the historical data request
				// completes, so events are only added once bars exist to place them against. When
				// it reports false, the events are dropped and the completion source is set to
				// false.
				bool hasHistoricalData = historicalDataRequestTask == null || historicalDataRequestTask.Task.Result;
				if (hasHistoricalData)
				{

					// The duplicate trim runs before type mapping, so only the kept type 2000
					// event is mapped and wrapped.
					AdjustElliotWaveEvents(events);
					SetRecogniaEventType(events);
					RecogniaTechnicalEvents.AddRange(events.Select((RecogniaEvent item) => new RecogniaEventModel(item)));
					completionSource.SetResult(true);
				}
				else
				{
					completionSource.SetResult(false);
				}
			}, delegate(RecogniaError error)
				   {
				   	_failedToLoadRecogniaEvent = true;
				   	completionSource.SetResult(false);
				   });
	}

	/// <summary>
	/// Attaches the matching type object to each event in place. An event with EventTypeID 2000 is
	/// matched on EventSpecificEventTypeID instead; for example, IDs 2000 and 37 match type 37,
	/// while EventTypeID 15 matches type 15. With no match, the existing value is left unchanged,
	/// and the whole step is skipped when RecogniaEventTypes is null.
	/// </summary>
	private void SetRecogniaEventType(List<RecogniaEvent> events)
	{
		if (RecogniaEventTypes != null)
		{
			events.ForEach(delegate(RecogniaEvent item)
				{
					RecogniaEventType recogniaEventType;
					if (item.EventTypeID == 2000)
					{
						RecogniaEventTypes recogniaEventTypes = RecogniaEventTypes;
						recogniaEventType = recogniaEventTypes.Where((RecogniaEventType typeItem) => typeItem.ID == item.EventSpecificEventTypeID).FirstOrDefault();
					}
					else
					{
						RecogniaEventTypes recogniaEventTypes = RecogniaEventTypes;
						recogniaEventType = recogniaEventTypes.Where((RecogniaEventType typeItem) => typeItem.ID == item.EventTypeID).FirstOrDefault();
					}
					if (recogniaEventType != null)
					{
						item.RecogniaEventType = recogniaEventType;
					}
				});
		}
	}

	/// <summary>
	/// Mirrors the technical request, including the blocking wait on the historical task, but fills
	/// RecogniaAnticipatedEvents. A failure here sets the same flag, so one failed source gives the
	/// not-available message for both.
	/// </summary>
	private void RequestRecogniaAnticipatedEvents(string symbol, TaskCompletionSource<bool> completionSource, TaskCompletionSource<bool> historicalDataRequestTask)
	{
		RecogniaDataProvider.GetAnticipatedEvents(symbol, delegate(List<RecogniaEvent> events)
			{
				bool hasHistoricalData = historicalDataRequestTask == null || historicalDataRequestTask.Task.Result;
				if (hasHistoricalData)
				{

					AdjustElliotWaveEvents(events);
					SetRecogniaEventType(events);
					RecogniaAnticipatedEvents.AddRange(events.Select((RecogniaEvent item) => new RecogniaEventModel(item)));
					completionSource.SetResult(true);
				}
				else
				{
					completionSource.SetResult(false);
				}
			}, delegate(RecogniaError error)
				   {
				   	_failedToLoadRecogniaEvent = true;
				   	completionSource.SetResult(false);
				   });
	}

	/// <summary>
	/// Keeps only the type 2000 event with the latest EndDate and removes the other type 2000
	/// events from the list in place. For end dates t1 &lt; t2 &lt; t3, only t3 stays. OrderBy is
	/// stable, so on a tie the last of the equal items in list order is kept.
	/// </summary>
	private static void AdjustElliotWaveEvents(List<RecogniaEvent> events)
	{
		IOrderedEnumerable<RecogniaEvent> source = from item in events
		where item.EventTypeID == 2000
		orderby item.EndDate
		select item;
		RecogniaEvent recogniaEvent = source.LastOrDefault();
		if (recogniaEvent != null)
		{
			// The query is deferred, so it is copied first; removing from events while enumerating
			// the query itself would throw.
			List<RecogniaEvent> list = source.ToList();
			foreach (RecogniaEvent item in list)
			{
				if (item != recogniaEvent)
				{
					events.Remove(item);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the displayed list from the raw lists, then removes markups that no longer apply.
	/// </summary>
	private void RefreshRecogniaEvents()
	{
		if (RecogniaEventsHelper == null)
		{
			return;
		}
		// Reads the previous displayed list, so it must run before the Clear below. When
		// anticipated events were shown but will not be shown now, SyntheticBars is set to 0.
		if (RecogniaEventsHelper.RecogniaEvents.Where((RecogniaEventModel item) => !item.RecogniaEvent.IsTechnicalEvent).Count() > 0 && (!IsActiveTrader || CurrentChartState.RecogniaPreference.SelectedAnticipatedEvents.Count < 1))
		{
			Bars.SyntheticBars = 0;
		}
		RecogniaEventsHelper.RecogniaEvents.Clear();
		RecogniaEventsHelper.ErrorMessage = ProcessRecogniaErrorMessage();
		// Events are added only when there is no error message; otherwise the list stays empty and
		// the message is shown.
		if (RecogniaEventsHelper.ErrorMessage == string.Empty)
		{
			RecogniaEventsHelper.RecogniaEvents.AddRange(GetFilteredTechnicalEvents());
			if (IsActiveTrader)
			{
				RecogniaEventsHelper.RecogniaEvents.AddRange(GetFilteredAnticipatedEvents());
			}
		}
		RemoveUnmatchedMarkups(SelectedTimeFrequency);
		RefreshView();
	}

	private bool IsNotSupportedSecurity(string symbol)
	{
		return symbol.IsMutualFund();
	}


	/// <summary>
	/// Priority is unsupported security, then load failure, then frequency. It reads the current
	/// Symbol and SelectedTimeFrequency, not any request arguments.
	/// </summary>
	private string ProcessRecogniaErrorMessage()
	{
		if (IsNotSupportedSecurity(Symbol))
		{
			return ErrorMessageNotSupportedSecurity;
		}
		if (_failedToLoadRecogniaEvent)
		{
			return ErrorMessageRecogniaEventNotAvailable;
		}
		if (!IsFrequencySupportedForRecogniaEvent(SelectedTimeFrequency))
		{
			return ErrorMessageRecogniaEventNotSuppportedFrequency;
		}
		return string.Empty;
	}




	/// <summary>
	/// Any trade type other than the three listed maps to None.
	/// </summary>
	private RecogniaEventTrendIndications ConvertToTrendIndication(RecogniaEventTradeType tradeType)
	{
		RecogniaEventTradeType recogniaEventTradeType = tradeType;
		switch (recogniaEventTradeType)
		{
		case RecogniaEventTradeType.Bullish:
			return RecogniaEventTrendIndications.Bullish;
		case RecogniaEventTradeType.Bearish:
			return RecogniaEventTrendIndications.Bearish;
		case RecogniaEventTradeType.Neutral:
			return RecogniaEventTrendIndications.Neutral;
		default:
			return RecogniaEventTrendIndications.None;
		}
	}

	/// <summary>
	/// Keeps an event only if its horizon flag is set in the preference, its instrument symbol
	/// equals GetRequestSymbol ignoring case, a selection with the same type ID has an indication
	/// other than None that is All or contains the event's indication, and its EndDate lies within
	/// the loaded bars. For example, a Bullish-only selection drops a Bearish event of that type.
	/// </summary>
	private List<RecogniaEventModel> GetFilteredTechnicalEvents()
	{
		string symbol = GetRequestSymbol();
		return RecogniaTechnicalEvents.Where(delegate(RecogniaEventModel evt)
			{
				if (!CurrentChartState.RecogniaPreference.TradingHorizon.HasFlag(evt.RecogniaEvent.TradingHorizon))
				{
					return false;
				}
				if (string.Compare(symbol, evt.RecogniaEvent.Instrument.Symbol, StringComparison.CurrentCultureIgnoreCase) != 0)
				{
					return false;
				}
				RecogniaEventTypeSelectionInfo recogniaEventTypeSelectionInfo = CurrentChartState.RecogniaPreference.SelectedTechnicalEvents.FirstOrDefault((RecogniaEventTypeSelectionInfo selection) => selection.ID == evt.RecogniaEvent.EventTypeID && selection.TrendIndication != RecogniaEventTrendIndications.None && (selection.TrendIndication == RecogniaEventTrendIndications.All || (selection.TrendIndication & ConvertToTrendIndication(evt.RecogniaEvent.TradeType)) == ConvertToTrendIndication(evt.RecogniaEvent.TradeType)));
				if (recogniaEventTypeSelectionInfo == null)
				{
					return false;
				}
				return IsDateInBarsDateRange(evt.RecogniaEvent.EndDate);
			}).ToList();
	}

	/// <summary>
	/// Same filters as the technical list but without the bar date-range check.
	/// </summary>
	private List<RecogniaEventModel> GetFilteredAnticipatedEvents()
	{
		string symbol = GetRequestSymbol();
		return (from evt in RecogniaAnticipatedEvents
				where CurrentChartState.RecogniaPreference.TradingHorizon.HasFlag(evt.RecogniaEvent.TradingHorizon) && string.Compare(symbol, evt.RecogniaEvent.Instrument.Symbol, StringComparison.CurrentCultureIgnoreCase) == 0
				let item = CurrentChartState.RecogniaPreference.SelectedAnticipatedEvents.FirstOrDefault((RecogniaEventTypeSelectionInfo selection) => selection.ID == evt.RecogniaEvent.EventTypeID && selection.TrendIndication != RecogniaEventTrendIndications.None && (selection.TrendIndication == RecogniaEventTrendIndications.All || (selection.TrendIndication & ConvertToTrendIndication(evt.RecogniaEvent.TradeType)) == ConvertToTrendIndication(evt.RecogniaEvent.TradeType)))
				where item != null
				select evt).ToList();
	}

	/// <summary>
	/// RefreshView runs only when at least one markup was removed.
	/// </summary>
	private void RemoveAllRecogniaEventMarkups()
	{
		List<RecogniaEventMarkupDescriptor> list = Indicators.Descriptors.OfType<RecogniaEventMarkupDescriptor>().ToList();
		if (list.Count > 0)
		{
			list.ForEach(delegate(RecogniaEventMarkupDescriptor markup)
				{
					Indicators.DeleteIndicator(markup, false);
				});
			RefreshView();
		}
	}

	/// <summary>
	/// Deletes a markup whose event is no longer displayed (matched by reference), a Daily event
	/// when the frequency is not Daily, or a Real_Time event when the frequency is Daily or higher
	/// in the enum.
	/// </summary>
	private void RemoveUnmatchedMarkups(FrequencyScaleType frequency)
	{
		// The descriptors are copied, so deleting indicators does not disturb this iteration.
		List<RecogniaEventMarkupDescriptor> list = Indicators.Descriptors.OfType<RecogniaEventMarkupDescriptor>().ToList();
		if (list.Count > 0)
		{
			list.ForEach(delegate(RecogniaEventMarkupDescriptor markup)
				{
					if (RecogniaEventsHelper.RecogniaEvents.FirstOrDefault((RecogniaEventModel item) => item.RecogniaEvent == markup.RecogniaEvent.RecogniaEvent) == null)
					{
						Indicators.DeleteIndicator(markup, false);
					}
					else
					{
						switch (markup.RecogniaEvent.RecogniaEvent.PricePeriod)
						{
						case RecogniaEventPricePeriod.Daily:
							if (frequency != FrequencyScaleType.Daily)
							{
								Indicators.DeleteIndicator(markup, false);
							}
							break;
						case RecogniaEventPricePeriod.Real_Time:
							if (frequency >= FrequencyScaleType.Daily)
							{
								Indicators.DeleteIndicator(markup, false);
							}
							break;
						default:
							// This return leaves only the lambda for this markup, so other price
							// periods keep their markup and the loop goes on.
							return;
						}
					}
				});
		}
	}

	/// <summary>
	/// Uses Bars, falling back to CachedBars. The range runs from the first bar's date to the last
	/// bar's date with its time removed, and it is false when neither set holds any bars.
	/// </summary>
	private bool IsDateInBarsDateRange(DateTime dt)
	{
		if (Bars == null && CachedBars == null)
		{
			return false;
		}
		WealthLab.Bars bars = (Bars ?? CachedBars);
		if (bars.CountActual > 0)
		{
			return dt.IsInRange(bars.Date[0], bars.Date[bars.CountActual - 1].Date);
		}
		return false;
	}
	#endregion Technical and Anticipated Events

	/// <summary>
	/// Sets the loading message before plotting, so the new pane shows it until the first refresh.
	/// The descriptor shares the helper, preference and trend lines held by this view model.
	/// </summary>
	private void OpenTechnicalAnalysisPane()
	{
		if (!IsTechnicalAnalysisOpened)
		{
            RecogniaEventsHelper.ErrorMessage = MessageRecogniaEventLoadingData;
			Indicators.PlotIndicator(new RecogniaEventsDescriptor(RecogniaEventsHelper, RecogniaEventsHelper.ParamDefaults) { RecogniaPreference = CurrentChartState.RecogniaPreference, RecogniaTrendLines = RecogniaTrendLines }, true);
		}
	}

	/// <summary>
	/// Publishing is skipped when no subscription service is set.
	/// </summary>
	private void PublishUserActionEvent(AdvancedChartUserActionSubject subject)
	{
		if (SubjectSubscriptionService != null)
		{
			SubjectSubscriptionService.Publish(subject);
		}
	}
	private void PublishChartChangedEvent(ChartChangeType changeType)
	{
		if (SubjectSubscriptionService != null)
		{
			SubjectSubscriptionService.Publish(new AdvancedChartChangedSubject
				{
					AdvancedChartViewModel = this,
					ChangeType = changeType
				});
		}
	}

	/// <summary>
	/// Stops the current subscription first, so _streaming holds only one main subscription. Ticks
	/// reach OnStreamingTick on whatever thread the provider calls back on, with no UI dispatch
	/// here.
	/// </summary>
	private void StartStreaming(string symbol)
	{
		StopStreaming();

		if (StreamingDataProvder != null && !string.IsNullOrWhiteSpace(symbol))
		{
			_streaming = StreamingDataProvder.StartStreaming(symbol, true, delegate(string sym, Bar bar)
			{
				OnStreamingTick(sym, bar);
			});
		}
	}

	/// <summary>
	/// A subscription is created only when the symbol is in neither collection, and ticks are
	/// marshalled to the UI thread before _processStreamingTick is raised. _streamingSymbols.Add
	/// runs on every valid call, even when the subscription already exists.
	/// </summary>
	private void StartStreamingForComparison(string symbol)
	{
		if (StreamingDataProvder != null && !string.IsNullOrWhiteSpace(symbol))
		{
			if (!_streamingSymbols.Contains(symbol) && !_streamingSubscriptions.ContainsKey(symbol))
			{
				var subscription = StreamingDataProvder.StartStreaming(symbol, false, delegate(string sym, Bar bar)
				{
					DispatcherHelper.ExecuteOnUiThread(() => 
					{
						ChartViewInteractions._processStreamingTick.Raise(new ProcessStreamingEventArgs(sym,bar));
					});
				});
				_streamingSubscriptions.Add(symbol, subscription);
			}
			_streamingSymbols.Add(symbol);
		}
	}

	/// <summary>
	/// Nulling the field makes repeated calls no-ops. Comparison subscriptions are not touched
	/// here.
	/// </summary>
	private void StopStreaming()
	{
		if (_streaming != null)
		{
			_streaming.Dispose();
			_streaming = null;	
		}
	}
}
}
