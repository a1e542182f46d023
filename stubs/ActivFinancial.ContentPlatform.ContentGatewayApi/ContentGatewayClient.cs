// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the client of the content gateway (namespace ActivFinancial.ContentPlatform.ContentGatewayApi).
// The gateway is a market-data host that is not rebuilt; this client is a plain stand-in gateway
// instead. Connect succeeds when the url names this machine (127.0.0.1, localhost, ::1 or the
// machine name) and the appSettings key "ActivFinancialGateway.recordsFile" of the program's
// config names a records file that exists (its form: GatewayRecords.cs; a relative name is read
// beside the program); anything else fails as an
// unreachable gateway would. Requests are answered from that file, each request subscribes to the
// records it found, and a later change of a field in the file is sent to the subscribers as a
// record update. All callbacks come on the application's thread.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ActivFinancial.Application;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.System;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    public enum ClientState
    {
        Disconnected,
        Connected
    }

    public class ContentGatewayClient
    {
        /// <summary>
        /// The appSettings key naming the records file.
        /// </summary>
        public const string RecordsFileSetting = "ActivFinancialGateway.recordsFile";

        /// <summary>
        /// How often the records file is looked at for changes, in milliseconds.
        /// </summary>
        private const int WatchInterval = 200;

        /// <summary>
        /// The field that carries the last trade price: a change of it is sent as a trade.
        /// </summary>
        private const int TradeFieldId = 12;

        /// <summary>
        /// Table of depth-of-book records: their changes are sent as depth-of-book events.
        /// </summary>
        private const int DepthOfBookTable = 57;

        private readonly object _lock = new object();
        private readonly Dictionary<long, HashSet<string>> _subscriptions = new Dictionary<long, HashSet<string>>();
        private Dictionary<string, GatewayRecord> _records;
        private string _recordsFile;
        private DateTime _recordsStamp;
        private long _recordsLength;
        private Timer _watch;
        private long _lastCookie;
        private ClientState _state;

        public ContentGatewayClient(ActivApplication application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            Application = application;
            ServiceLocation = string.Empty;
        }

        public ActivApplication Application { get; private set; }

        public RealtimeResponsesCallbackAdapter RealtimeResponsesCallback { get; set; }

        public ConflationInfoCallbackAdapter ConflationInfoCallback { get; set; }

        public IReconnectPolicy ReconnectPolicy { get; set; }

        public ClientState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Url of the gateway last connected to.
        /// </summary>
        public string ServiceLocation { get; private set; }

        /// <summary>
        /// Logs on to the gateway at parameters.Url ("host:port/service"). With a timeout of 0 the
        /// caller does not wait for the result, so it is also handed to the reconnect policy
        /// (OnConnect or OnConnectFailed), on the application's thread.
        /// </summary>
        public StatusCode Connect(ConnectParameters parameters, int timeout)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            ServiceLocation = parameters.Url ?? string.Empty;
            var status = Logon(ServiceLocation);

            var policy = ReconnectPolicy;
            if (timeout == 0 && policy != null)
            {
                if (status == StatusCode.Success)
                {
                    Application.Post(policy.OnConnect);
                }
                else
                {
                    Application.Post(() => policy.OnConnectFailed(status));
                }
            }
            return status;
        }

        private StatusCode Logon(string url)
        {
            var host = url;
            var end = host.IndexOfAny(new[] { ':', '/' });
            if (end >= 0)
            {
                host = host.Substring(0, end);
            }

            // A relative name is found beside the program, wherever it was started from.
            var file = ConfigurationManager.AppSettings[RecordsFileSetting];
            if (!string.IsNullOrWhiteSpace(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            }
            if (!IsThisMachine(host) || string.IsNullOrWhiteSpace(file) || !File.Exists(file))
            {
                return StatusCode.Failure;
            }

            lock (_lock)
            {
                try
                {
                    ReadRecords(file);
                }
                catch (Exception)
                {
                    return StatusCode.Failure;
                }
                _recordsFile = file;
                _state = ClientState.Connected;
                if (_watch == null)
                {
                    _watch = new Timer(OnWatch, null, WatchInterval, WatchInterval);
                }
            }
            return StatusCode.Success;
        }

        private static bool IsThisMachine(string host)
        {
            IPAddress address;
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
        }

        private void ReadRecords(string file)
        {
            var info = new FileInfo(file);
            _recordsStamp = info.LastWriteTimeUtc;
            _recordsLength = info.Length;
            _records = GatewayRecords.Load(file);
        }

        public StatusCode Disconnect()
        {
            lock (_lock)
            {
                if (_state != ClientState.Connected)
                {
                    return StatusCode.Failure;
                }
                _state = ClientState.Disconnected;
                _subscriptions.Clear();
                if (_watch != null)
                {
                    _watch.Dispose();
                    _watch = null;
                }
            }
            return StatusCode.Success;
        }

        /// <summary>
        /// Tells of the gateway: this machine's name. The stand-in sends every change at once, so
        /// it offers no conflation intervals.
        /// </summary>
        public StatusCode GetContentGatewayInfo(ContentGatewayInfo contentGatewayInfo)
        {
            if (contentGatewayInfo == null || _state != ClientState.Connected)
            {
                return StatusCode.Failure;
            }
            contentGatewayInfo.SystemInfo.ComputerName = Environment.MachineName;
            return StatusCode.Success;
        }

        /// <summary>
        /// Ends the subscription of the symbols given (with the records related to them) under the
        /// cookie.
        /// </summary>
        public StatusCode Unsubscribe(long subscriptionCookie, IList<SymbolId> symbolIdList)
        {
            lock (_lock)
            {
                HashSet<string> keys;
                if (_state != ClientState.Connected || !_subscriptions.TryGetValue(subscriptionCookie, out keys))
                {
                    return StatusCode.Failure;
                }
                foreach (var symbolId in symbolIdList ?? new List<SymbolId>())
                {
                    var symbol = symbolId.Symbol;
                    keys.RemoveWhere(key => IsRecordOf(key, symbol) || key.StartsWith(symbol + "@", StringComparison.OrdinalIgnoreCase));
                }
                if (keys.Count == 0)
                {
                    _subscriptions.Remove(subscriptionCookie);
                }
            }
            return StatusCode.Success;
        }

        public StatusCode UnsubscribeAll()
        {
            lock (_lock)
            {
                if (_state != ClientState.Connected)
                {
                    return StatusCode.Failure;
                }
                _subscriptions.Clear();
            }
            return StatusCode.Success;
        }

        /// <summary>
        /// Accepted for a live subscription; the stand-in sends every change at once whatever the
        /// interval.
        /// </summary>
        public StatusCode UpdateSubscriptionConflationParameters(long subscriptionCookie, ConflationParameters conflationParameters)
        {
            lock (_lock)
            {
                return _state == ClientState.Connected && _subscriptions.ContainsKey(subscriptionCookie) ? StatusCode.Success : StatusCode.Failure;
            }
        }

        /// <summary>
        /// True for a message whose status is Success.
        /// </summary>
        public static bool IsValidResponse(HeapMessage message)
        {
            return message != null && message.StatusCode == StatusCode.Success;
        }

        /// <summary>
        /// Answers a request from the records: for each symbol and request block, the records
        /// reached through the block's relationship (for 0 the symbol's own record, see IsRecordOf;
        /// for another "symbol@id" and each "symbol@id/KEY"; each sent under KEY), each in a block
        /// with the fields the block lists,
        /// or one block with a Failure status when the file has no such record. The request
        /// subscribes to the records found under a new cookie. The reply comes as one complete
        /// message.
        /// </summary>
        private StatusCode Answer(RequestId requestId, IEnumerable<SymbolId> symbolIds, IEnumerable<RequestBlock> requestBlocks,
            RealtimeResponseParameters response, Action<RealtimeResponsesCallbackAdapter, HeapMessage> deliver)
        {
            lock (_lock)
            {
                if (_state != ClientState.Connected)
                {
                    return StatusCode.Failure;
                }

                var cookie = ++_lastCookie;
                var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                response.SubscriptionCookie = cookie;
                foreach (var symbolId in symbolIds)
                {
                    foreach (var requestBlock in requestBlocks)
                    {
                        var related = requestBlock.RelationshipId == 0 ? symbolId.Symbol : symbolId.Symbol + "@" + requestBlock.RelationshipId;
                        var keys = requestBlock.RelationshipId == 0
                            ? _records.Keys.Where(key => IsRecordOf(key, related)).OrderBy(key => !string.Equals(key, related, StringComparison.OrdinalIgnoreCase)).Take(1)
                            : _records.Keys.Where(key => string.Equals(key, related, StringComparison.OrdinalIgnoreCase)
                                || key.StartsWith(related + "/", StringComparison.OrdinalIgnoreCase));
                        foreach (var key in keys.DefaultIfEmpty(related))
                        {
                            var block = new ResponseBlock
                            {
                                RelationshipId = requestBlock.RelationshipId,
                                RequestedKey = new SymbolId(symbolId.Symbol),
                                ResponseKey = new SymbolId(ResponseKeyOf(key)),
                                Status = StatusCode.Failure
                            };
                            GatewayRecord record;
                            if (_records.TryGetValue(key, out record))
                            {
                                block.ResponseKey.TableNumber = record.TableNumber;
                                block.FieldData = GatewayRecords.ToFieldData(record, requestBlock.FieldIdList);
                                block.Status = StatusCode.Success;
                                found.Add(key);
                            }
                            response.ResponseBlockList.Add(block);
                        }
                    }
                }
                if (found.Count > 0)
                {
                    _subscriptions.Add(cookie, found);
                }
            }

            var message = new HeapMessage(requestId, StatusCode.Success, true, response);
            Application.Post(() =>
            {
                var callback = RealtimeResponsesCallback;
                if (callback != null)
                {
                    deliver(callback, message);
                }
            });
            return StatusCode.Success;
        }

        /// <summary>
        /// Whether the record written key is symbol's own (relationship 0): written symbol, or
        /// "S@id/KEY" with KEY symbol, an option's KEY also as the program writes it
        /// ("-IBM270115C150" for "IBM/270115C00150000.O"). One written symbol comes first.
        /// </summary>
        private static bool IsRecordOf(string key, string symbol)
        {
            var own = ResponseKeyOf(key);
            if (string.Equals(key, symbol, StringComparison.OrdinalIgnoreCase) || string.Equals(own, symbol, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (own == key || !symbol.StartsWith("-"))
            {
                return false;
            }
            try
            {
                var option = new UsEquityOptionHelper(own);
                var date = option.ExpirationDate;
                return string.Equals(symbol, string.Format(CultureInfo.InvariantCulture, "-{0}{1:00}{2:00}{3:00}{4}{5}", option.Root, date.Year % 100, date.Month, date.Day,
                    option.OptionType == UsEquityOptionHelper.OptionTypeEnum.OptionTypePut ? "P" : "C", option.StrikePrice), StringComparison.OrdinalIgnoreCase);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The key a record is sent under: KEY for one written "symbol@id/KEY", else its key as
        /// written.
        /// </summary>
        private static string ResponseKeyOf(string key)
        {
            var at = key.IndexOf('@');
            var slash = at < 0 ? -1 : key.IndexOf('/', at);
            return slash < 0 ? key : key.Substring(slash + 1);
        }

        /// <summary>
        /// Looks whether the records file changed and sends each subscribed record's changed or
        /// added fields as one update. A file that cannot be read (being written) is read again at
        /// the next look.
        /// </summary>
        private void OnWatch(object state)
        {
            var updates = new List<RecordUpdate>();
            lock (_lock)
            {
                if (_state != ClientState.Connected)
                {
                    return;
                }
                var old = _records;
                try
                {
                    var info = new FileInfo(_recordsFile);
                    if (!info.Exists || (info.LastWriteTimeUtc == _recordsStamp && info.Length == _recordsLength))
                    {
                        return;
                    }
                    ReadRecords(_recordsFile);
                }
                catch (Exception)
                {
                    return;
                }

                var subscribed = new HashSet<string>(_subscriptions.Values.SelectMany(keys => keys), StringComparer.OrdinalIgnoreCase);
                foreach (var entry in _records.Where(entry => subscribed.Contains(entry.Key)))
                {
                    GatewayRecord before;
                    old.TryGetValue(entry.Key, out before);
                    var record = entry.Value;
                    Func<int, bool> changed = fieldId =>
                    {
                        string written;
                        return before == null || !before.Written.TryGetValue(fieldId, out written) || written != record.Written[fieldId];
                    };
                    var fieldData = GatewayRecords.ToFieldData(record, null, changed);
                    if (record.FieldIds.Any(changed))
                    {
                        updates.Add(new RecordUpdate
                        {
                            SymbolId = new SymbolId(ResponseKeyOf(entry.Key)) { TableNumber = record.TableNumber },
                            EventType = record.TableNumber == DepthOfBookTable ? Consts.EventTypeEnum.RealtimeDOB
                                : changed(TradeFieldId) && record.Values.ContainsKey(TradeFieldId) ? Consts.EventTypeEnum.RealtimeStockTrade
                                : Consts.EventTypeEnum.RealtimeQuote,
                            FieldData = fieldData
                        });
                    }
                }
            }

            foreach (var update in updates)
            {
                var message = new HeapMessage(null, StatusCode.Success, true, update);
                Application.Post(() =>
                {
                    var callback = RealtimeResponsesCallback;
                    if (callback != null)
                    {
                        callback.OnRecordUpdate(message);
                    }
                });
            }
        }

        /// <summary>
        /// Requests for one symbol.
        /// </summary>
        public static class Equal
        {
            /// <summary>
            /// Sends a request; the reply comes to OnGetEqualResponse. Fails when not connected.
            /// </summary>
            public static StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, GetEqual.RequestParameters requestParameters)
            {
                if (client == null || requestParameters == null)
                {
                    return StatusCode.Failure;
                }
                return client.Answer(requestId, new[] { requestParameters.SymbolId }, requestParameters.RequestBlockList,
                    new GetEqual.ResponseParameters(), (callback, message) => callback.OnGetEqualResponse(message));
            }

            /// <summary>
            /// Reads the reply that a message carries into responseParameters. Fails for a
            /// message that carries anything else.
            /// </summary>
            public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage message, GetEqual.ResponseParameters responseParameters)
            {
                return RealtimeResponseParameters.CopyFrom(message != null ? message.Body as GetEqual.ResponseParameters : null, responseParameters);
            }
        }

        /// <summary>
        /// Requests for several symbols.
        /// </summary>
        public static class MultipleEqual
        {
            /// <summary>
            /// Sends a request; the reply comes to OnGetMultipleEqualResponse. Fails when not
            /// connected.
            /// </summary>
            public static StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, GetMultipleEqual.RequestParameters requestParameters)
            {
                if (client == null || requestParameters == null)
                {
                    return StatusCode.Failure;
                }
                return client.Answer(requestId, requestParameters.SymbolIdList, requestParameters.RequestBlockList,
                    new GetMultipleEqual.ResponseParameters(), (callback, message) => callback.OnGetMultipleEqualResponse(message));
            }

            public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage message, GetMultipleEqual.ResponseParameters responseParameters)
            {
                return RealtimeResponseParameters.CopyFrom(message != null ? message.Body as GetMultipleEqual.ResponseParameters : null, responseParameters);
            }
        }
    }

    /// <summary>
    /// Where and as whom to log on. LogonFlags 2 logs on with a session id in UserId instead of a
    /// password.
    /// </summary>
    public class ConnectParameters
    {
        public string Url { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string ServiceId { get; set; }

        public int LogonFlags { get; set; }
    }

    public enum ConflationType
    {
        None,
        Snapshot,
        TimeConflation
    }

    /// <summary>
    /// How often updates of a subscription may be sent, in milliseconds.
    /// </summary>
    public class ConflationParameters
    {
        public ConflationType Type { get; set; }

        public int Interval { get; set; }

        public bool ShouldEnableDynamicConflation { get; set; }
    }

    /// <summary>
    /// What the gateway tells of itself after logon.
    /// </summary>
    public class ContentGatewayInfo
    {
        public ContentGatewayInfo()
        {
            ConflationInfo = new ConflationInfo();
            SystemInfo = new SystemInfo();
            Version = string.Empty;
        }

        public ConflationInfo ConflationInfo { get; private set; }

        public SystemInfo SystemInfo { get; private set; }

        public string Version { get; private set; }
    }

    /// <summary>
    /// The conflation the gateway offers.
    /// </summary>
    public class ConflationInfo
    {
        public ConflationInfo()
        {
            ConflationIntervalList = new List<int>();
            ConflationTypeList = new List<ConflationType>();
        }

        public List<int> ConflationIntervalList { get; private set; }

        public List<ConflationType> ConflationTypeList { get; private set; }

        public bool IsDynamicConflationAvailable { get; private set; }
    }

    public class SystemInfo
    {
        public SystemInfo()
        {
            ComputerName = string.Empty;
            SystemName = string.Empty;
            MiddlewareVersion = string.Empty;
        }

        public string ComputerName { get; internal set; }

        public string SystemName { get; private set; }

        public string MiddlewareVersion { get; private set; }
    }
}
