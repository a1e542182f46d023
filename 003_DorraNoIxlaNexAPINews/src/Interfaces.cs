/*
 * Declares the contracts of a news client: int-backed enums for alert state and connection method,
 * and interfaces for accounts, alerts and their manager, code lookups, connection stats, logging,
 * headlines, searches and outgoing messages. No behaviour lives here; implementing classes supply
 * it. Most long-running operations share one asynchronous shape: a method taking an object user
 * token, overloads adding a uint timeout and/or a per-call callback, and a matching event raised
 * on completion. Internal interfaces are usable only inside this assembly.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News {

	#region Enums
	/// <summary>
	/// Values are pinned explicitly, so reordering members keeps each stored number; Active is 0
	/// and is therefore the default of an unassigned AlertState.
	/// </summary>
	public enum AlertState : int {
		Active = 0,
		Inactive = 1,
		Streaming = 2,
	}

	/// <summary>
	/// HttpProxy is 0, so an unassigned ConnectionMethod field defaults to the proxy route, not
	/// Direct.
	/// </summary>
	public enum ConnectionMethod : int {
		HttpProxy = 0,
		Direct = 1,
	}
	#endregion

	#region Account
	public interface IAccountInfo {
		int AccessLevel { get; }
		int DaysToExpire { get; }
		List<IWireInfo> EntitledWires { get; }
	}

	/// <summary>
	/// Because it is internal, outside callers only see an IAccountInfo, while assembly code can
	/// also reset the account number and copy state from another instance.
	/// </summary>
	internal interface IAccountInfoInternal : IAccountInfo, IAccountNumber {
		void ResetAccountNumber();
		void ShallowCopy(IAccountInfoInternal o);
		List<IWireInfo> EntitledWiresInternal { get; }
	}

	/// <summary>
	/// SearchMessage keeps a reference to this interface and reads AccountNumber each time its own
	/// AccountNumb is read, so the number reflects the account at read time, not at message
	/// construction.
	/// </summary>
	internal interface IAccountNumber {
		int AccountNumber { get; }
		bool IsAccountNumberValid(out int acct);
		bool IsAccountNumberValid();
	}
	#endregion

	#region IAlert
	/// <summary>
	/// Delete, update and suspend each take a user token, optionally a callback, and have a
	/// completion event; streaming starts asynchronously but StopStreaming is synchronous, with
	/// headlines arriving through AlertReady. State and TransactState each pair with their own
	/// change event.
	/// </summary>
	public interface IAlert {
		void IncludeWireCodes(string wireCodes);
		void ExcludeWireCodes(string wireCodes);
		bool Include { get; }
		string WireCodes { get; }
		bool BackFillEnabled { get; set; }
		bool ShowAll { get; set; }
		bool HLineTagOnly { get; set; }
		bool SuppressHLineOnly { get; set; }
		bool SuppressTempStories { get; set; }
		MetaDataType MetaData { get; set; }
		uint IntersetLevel { get; set; }
		string FilterString { get; set; }
		int Relevance { get; set; }
		string UID { get; set; }
		void DeleteAsync(object userToken);
		void DeleteAsync(object userToken, EventHandler<DeleteCompletedEventArgs> callback);
		event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;
		void UpdateAsync(object userToken);
		void UpdateAsync(object userToken, EventHandler<UpdateCompletedEventArgs> callback);
		event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
		void SuspendAsync(object userToken);
		void SuspendAsync(object userToken, EventHandler<SuspendCompletedEventArgs> callback);
		event EventHandler<SuspendCompletedEventArgs> SuspendCompleted;
		void StartStreamingAsync(object userToken);
		void StopStreaming();
		event EventHandler<AlertEventArgs> AlertReady;
		object Tag { get; set; }
		AlertState State { get; }
		event EventHandler<AlertStateChangedEventArgs> StateChanged;
		TransactionState TransactState { get; }
		event EventHandler<TransactionStateChangedEventArgs> TransactStateChanged;
		bool ReadOnly { get; }
	}
	#endregion

	#region IAlertMgr
	/// <summary>
	/// Alerts are keyed by string UID: a caller can check UIDInUse and pass its own UID to
	/// CreateAlertObject, or use the overload without one; the Total properties report capacity
	/// counts.
	/// </summary>
	public interface IAlertMgr {
		bool UIDInUse(string uid);
		string NewAlertObjectUID();
		List<IAlert> GetAlertObjects();
		IAlert GetAlertObjectByUID(string uid);
		IAlert CreateAlertObject(string uid);
		IAlert CreateAlertObject();
		int TotalAllowed { get; }
		int TotalAvailable { get; }
		int TotalInUse { get; }
		bool AllAllowedAvailable { get; }
		bool AnyAvailable { get; }
		void RetrieveAsync(object userToken);
		void RetrieveAsync(object userToken, EventHandler<AlertMgrRetrievalCompletedEventArgs> callback);
		event EventHandler<AlertMgrRetrievalCompletedEventArgs> Completed;
		object Tag { get; set; }
		bool BackFillOnResubmit { get; set; }
		bool AutoResubmitOnReconnect { get; set; }
	}
	#endregion

	#region ICodeListLookup
	/// <summary>
	/// IDisposable, so its owner disposes it; Busy and Cancel let a caller test for and abort a
	/// pending lookup, and the uint timeout parameter cannot be negative.
	/// </summary>
	public interface ICodeListLookup : IDisposable {
		void LookupAsync(string codePrefix, object userToken);
		void LookupAsync(string codePrefix, object userToken, uint timedOutms);
		void LookupAsync(string codePrefix, object userToken, EventHandler<CodeListEventArgs> callback);
		void LookupAsync(string codePrefix, object userToken, uint timedOutms, EventHandler<CodeListEventArgs> callback);
		void Cancel();
		bool Busy { get; }
		string CodePrefix { get; }
		object Tag { get; set; }
		event EventHandler<CodeListEventArgs> Completed;
	}
	#endregion

	#region IConnectionStat
	public interface IConnectionStat {
		TimeSpan UpTime { get; }
		TimeSpan FastestResponseTime { get; }
		TimeSpan SlowestResponseTime { get; }
		TimeSpan AverageResponseTime { get; }
		TimeSpan LastResponseTime { get; }
		void SnapShot();
	}
	#endregion

	#region Logging
	public interface IEventListener : IDisposable {
		void WriteLine(LogInfo loginfo);
	}

	internal interface IEventLogger {
		void Log(ModuleLogID moduleID, LogLevel level, string msg);
		void LogError(ModuleLogID moduleID, string msg);
		void LogWarning(ModuleLogID moduleID, string msg);
		void LogInfo(ModuleLogID moduleID, string msg);
		void LogVerbose(ModuleLogID moduleID, string msg);
	}

	public interface IEventLoggerConfig {
		IEventListener Listener { get; set; }
		bool Enabled { get; set; }
		LogLevel LogLvl { get; set; }
	}
	#endregion

	#region IHeadline
	/// <summary>
	/// Symbol and story-code data comes in plain and Valued forms, each as a joined string and as a
	/// List&lt;string&gt;; the two PrimaryTickerSymbol methods return a bool and hand back exchange
	/// and ticker through out parameters.
	/// </summary>
	public interface IHeadline {
		string ResourceID { get; }
		DateTime DisplayDateTime { get; }
		DateTime PublishedDateTime { get; }
		string HeadlineText { get; }
		string Synopsis { get; }
		string TickerSymbols { get; }
		string ValuedTickerSymbols { get; }
		string ExchangeTickerSymbols { get; }
		string ValuedExchangeTickerSymbols { get; }
		bool MultipleTickerSymbols { get; }
		bool PrimaryTickerSymbol(out string exchange, out string ticker);
		bool ValuedPrimaryTickerSymbol(out string exchange, out string ticker);
		List<string> TickerSymbolList { get; }
		List<string> ValuedTickerSymbolList { get; }
		List<string> ExchangeTickerSymbolList { get; }
		List<string> ValuedExchangeTickerSymbolList { get; }
		string StoryCodes { get; }
		string ValuedStoryCodes { get; }
		List<string> StoryCodeList { get; }
		List<string> ValuedStoryCodeList { get; }
		int Relevance { get; }
		bool Matched { get; }
		bool Missed { get; }
		bool HeadlineOnly { get; }
		string ProvideName { get; }
		string ServiceName { get; }
		string ProviderSvc { get; }
		string DisplayWireID { get; }
		string ExtDisplayWireID { get; }
		string WireDescription { get; }
		string WireCode { get; }
		bool IsUpdate { get; }
		int AlertTakeNumber { get; }
		bool IsCompleteStory { get; }
		object Tag { get; set; }
		IHeadline Clone();
	}
	#endregion

	#region IHistoricalSearch
	/// <summary>
	/// Date limits take three shapes, Range, Before and Since, each with an Is property reporting
	/// whether it is set, plus ResetToAllHistory; StartNextPageAsync pairs with IsNextPageAvailable
	/// for paging and shares the start overloads and Completed event.
	/// </summary>
	public interface IHistoricalSearch : IDisposable {
		bool ReturnTodayCount { get; set; }
		uint HeadlineLimit { get; set; }
		void ResetToAllHistory();
		bool IsAllHistory { get; }
		void Range(DateTime from, DateTime to);
		bool IsInRange { get; }
		bool GetRange(out DateTime from, out DateTime to);
		DateTime Before { get; set; }
		bool IsBefore { get; }
		DateTime Since { get; set; }
		bool IsSince { get; }
		bool ShowChainHeadOnly { get; set; }
		bool SuppressHLineOnly { get; set; }
		bool SuppressTempStories { get; set; }
		MetaDataType MetaData { get; set; }
		void IncludeWireCodes(string wireCodes);
		void ExcludeWireCodes(string wireCodes);
		bool Include { get; }
		string WireCodes { get; }
		uint IntersetLevel { get; set; }
		string FilterString { get; set; }
		int Relevance { get; set; }
		bool IsNextPageAvailable { get; }
		object Tag { get; set; }
		string Name { get; set; }
		void StartAsync(object userToken);
		void StartAsync(object userToken, uint timedOutms);
		void StartAsync(object userToken, EventHandler<HistoricalSearchCompletedEventArgs> callback);
		void StartAsync(object userToken, uint timedOutms, EventHandler<HistoricalSearchCompletedEventArgs> callback);
		void StartNextPageAsync(object userToken);
		void StartNextPageAsync(object userToken, uint timedOutms);
		void StartNextPageAsync(object userToken, EventHandler<HistoricalSearchCompletedEventArgs> callback);
		void StartNextPageAsync(object userToken, uint timedOutms, EventHandler<HistoricalSearchCompletedEventArgs> callback);
		void Cancel();
		bool Busy { get; }
		event EventHandler<HistoricalSearchCompletedEventArgs> Completed;
	}
	#endregion

	#region Messaging
	/// <summary>
	/// SendMessage takes an IMessageElement, while incoming data arrives through NewMessage as
	/// Message objects.
	/// </summary>
	internal interface IMessageContext : IDisposable {
		event EventHandler<Message> NewMessage;
		void SendMessage(IMessageElement message);
		void Close();
		object Tag { get; set; }
		string Name { get; set; }
	}

	/// <summary>
	/// SearchMessage implements this by returning the UTF-8 bytes of its query as Payload, header
	/// command 0, SpecialFlag false and NEWS_SERV_UDP_PORT, and its ChannelID setter discards the
	/// value; a set-only ChannelID can be assigned but never read back here.
	/// </summary>
	internal interface IMessageElement {
		int AccountNumb { get; }
		QuipHeader.QuipPort Port { get; }
		byte HeaderCommand { get; }
		bool SpecialFlag { get; }
		byte[] Payload { get; }
		int ChannelID { set; }
	}
	#endregion

	#region IMultiSymbolSearch
	/// <summary>
	/// Unlike IHistoricalSearch, it offers one StartSearchAsync overload and no Cancel or Busy.
	/// </summary>
	public interface IMultiSymbolSearch : IDisposable {
		uint HeadlineLimit { get; set; }
		uint DaysBack { get; set; }
		MetaDataType MetaDataType { get; set; }
		void IncludeWires(string wireCodes);
		void ExcludeWires(string wireCodes);
		bool Include { get; }
		string Wires { get; }
		List<string> Symbols { get; set; }
		object Tag { get; set; }
		string Name { get; set; }
		void StartSearchAsync(object userToken);
		event EventHandler<MultiSymbolSearchCompletedEventArgs> Completed;
	}
	#endregion
}
