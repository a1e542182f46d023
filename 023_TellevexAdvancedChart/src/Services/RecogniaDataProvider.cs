/*
 * Fetches technical events, anticipated events, support/resistance levels, stops and event types
 * through the imported RecogniaService, and answers through onCompleted/onError callbacks rather
 * than return values. The public methods first check that both imported services exist and that
 * any symbol given is not blank, reporting a failed check synchronously. Event lists are cached
 * per instance and per symbol. Support/resistance and stops send one request per enum value on a
 * background task and wait for every reply before answering. Event types are loaded into the
 * shared RecogniaEventTypes import, with static flags and callback lists coordinating every
 * provider instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.Services
{
    /// <summary>
    /// NonShared means the container creates a new provider for each import, so the event caches
    /// belong to one instance while the static event-type state is shared by all of them.
    /// </summary>
    [Export(typeof(IRecogniaDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecogniaDataProvider : IRecogniaDataProvider
    {
        #region Import
        /// <summary>
        /// AllowDefault lets composition succeed without a service; the public methods then report
        /// MessageNoRecogniaService through onError instead of throwing.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IRecogniaService RecogniaService { get; set; }

        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Required to be a shared part, so every provider instance fills and reads the same
        /// event-type collection that InitializeEventTypes loads.
        /// </summary>
        [Import(typeof(RecogniaEventTypes), RequiredCreationPolicy = CreationPolicy.Shared, AllowDefault = true)]
        public RecogniaEventTypes RecogniaEventTypes { get; set; }
        #endregion

        #region Messages
        private const string MessageNoRecogniaService = "No Recognia service available.";
        private const string MessageNoConfigurationService = "No configuration service available.";
        private const string MessageInvalidSymbol = "Invalid symbol.";
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once before the type is first used, so the shared lock, callback lists and flags
        /// exist before any instance calls InitializeEventTypes.
        /// </summary>
        static RecogniaDataProvider()
        {
            _locker = new object();
            _onCompletedCallbacks = new List<Action>();
            _onErrorCallbacks = new List<Action<RecogniaError>>();
            _initializingEventTypes = false;
            _eventTypesInitialized = false;
        }

        /// <summary>
        /// Each instance starts with empty caches; entries are never removed one by one, only
        /// cleared as a whole on a cache miss.
        /// </summary>
        public RecogniaDataProvider()
        {
            _cachedTechnicalEvents = new ConcurrentDictionary<string, List<RecogniaEvent>>();
            _cachedAnticipatedEvents = new ConcurrentDictionary<string, List<RecogniaEvent>>();
        }
        #endregion

        #region Internal static variables.
        /// <summary>
        /// Static, so one load serves every instance: true while the event-type request is pending,
        /// making later callers queue their callbacks instead of sending another request.
        /// </summary>
        private static bool _initializingEventTypes;
        /// <summary>
        /// Set true only after a successful load and back to false on failure, so a later call can
        /// retry; once true, InitializeEventTypes answers at once.
        /// </summary>
        private static bool _eventTypesInitialized;
        #endregion

        #region Internal static callbacks
        /// <summary>
        /// Callbacks of callers waiting on the pending load; both lists are emptied when it ends
        /// either way, and only the list matching the outcome is invoked.
        /// </summary>
        private static List<Action> _onCompletedCallbacks;
        private static List<Action<RecogniaError>> _onErrorCallbacks;
        #endregion

        #region Internal variables
        /// <summary>
        /// Keyed by symbol with the default ordinal string comparison, so "ABC" and "abc" are
        /// separate entries.
        /// </summary>
        private IDictionary<string, List<RecogniaEvent>> _cachedTechnicalEvents;

        private IDictionary<string, List<RecogniaEvent>> _cachedAnticipatedEvents;

        private static object _locker;
        #endregion

        #region Implementations
        /// <summary>
        /// A cache hit answers synchronously on the caller's thread; a miss answers from inside the
        /// service's completion callback. Only the service error's Message reaches onError, wrapped
        /// in a new RecogniaError.
        /// </summary>
        public void GetTechnicalEvents(string symbol, Action<List<RecogniaEvent>> onCompleted, Action<RecogniaError> onError)
        {
            if (RecogniaService == null)
            {
                CallOnError(MessageNoRecogniaService, onError);
                return;
            }

            if (ConfigurationService == null)
            {
                CallOnError(MessageNoConfigurationService, onError);
                return;
            }

            if (string.IsNullOrWhiteSpace(symbol))
            {
                CallOnError(MessageInvalidSymbol, onError);
                return;
            }

            // A hit hands over the stored list itself, so a caller that changes it changes what
            // later callers for that symbol receive.
            if (_cachedTechnicalEvents.ContainsKey(symbol))
            {
                CallOnCompleted(_cachedTechnicalEvents[symbol], onCompleted);
                return;
            }

            // Remove other cache just in case existed
            _cachedTechnicalEvents.Clear();

            // The cache is emptied just above, so calls made one after another keep at most one
            // symbol: asking for A, then B, then A again fetches A twice.
            RecogniaService.GetTechnicalEvents(
                GetRecogniaEventRequest(symbol),
                events =>
                {
                    // The flag is set before caching, so lists served later from the cache carry
                    // it as well.
                    events.ForEach(item =>
                    {
                        item.IsTechnicalEvent = true;
                    });

                    // Set rather than added, in a concurrent dictionary: two fetches for the same
                    // symbol may overlap, both missing the cache before either one stores its
                    // result, and their replies may arrive at once on different threads.
                    _cachedTechnicalEvents[symbol] = events;

                    CallOnCompleted(events, onCompleted);
                },
                error => CallOnError(error.Message, onError)
            );

        }

        /// <summary>
        /// Same flow and cache rules as GetTechnicalEvents but with its own cache, so switching
        /// symbols here does not empty the technical-event cache.
        /// </summary>
        public void GetAnticipatedEvents(string symbol, Action<List<RecogniaEvent>> onCompleted, Action<RecogniaError> onError)
        {
            if (RecogniaService == null)
            {
                CallOnError(MessageNoRecogniaService, onError);
                return;
            }

            if (ConfigurationService == null)
            {
                CallOnError(MessageNoConfigurationService, onError);
                return;
            }

            if (string.IsNullOrWhiteSpace(symbol))
            {
                CallOnError(MessageInvalidSymbol, onError);
                return;
            }

            if (_cachedAnticipatedEvents.ContainsKey(symbol))
            {
                CallOnCompleted(_cachedAnticipatedEvents[symbol], onCompleted);
                return;
            }

            // Remove other cache just in case existed
            _cachedAnticipatedEvents.Clear();

            RecogniaService.GetAnticipatedEvents(
                GetRecogniaEventRequest(symbol),
                events =>
                {
                    events.ForEach(item =>
                    {
                        item.IsTechnicalEvent = false;
                    });

                    // Stored by assignment, so overlapping fetches for one symbol overwrite each
                    // other rather than fail.
                    _cachedAnticipatedEvents[symbol] = events;

                    CallOnCompleted(events, onCompleted);
                },
                error => CallOnError(error.Message, onError)
            );
        }

        /// <summary>
        /// Returns right after validation; the requests run on a task started with
        /// Task.Factory.StartNew, and onCompleted or onError is called from that task once every
        /// horizon has replied.
        /// </summary>
        public void GetSurportResistance(string symbol, string exchange, RecogniaSupportResistancePricePeriod pricePeriod, Action<List<RecogniaSupportResistance>> onCompleted, Action<RecogniaError> onError)
        {
            if (RecogniaService == null)
            {
                CallOnError(MessageNoRecogniaService, onError);
                return;
            }

            if (ConfigurationService == null)
            {
                CallOnError(MessageNoConfigurationService, onError);
                return;
            }

            if (string.IsNullOrWhiteSpace(symbol))
            {
                CallOnError(MessageInvalidSymbol, onError);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // ALL is excluded so that each horizon is requested only once, and None is no
                // horizon the service knows.
                var tradingHorizons = EnumHelper.GetValues(typeof(RecogniaEventTradingHorizon)).Cast<RecogniaEventTradingHorizon>()
                    .Where(horizon => horizon != RecogniaEventTradingHorizon.ALL && horizon != RecogniaEventTradingHorizon.None).ToList();
                // Filled by reply callbacks that may run at the same time, so every add goes
                // through lock(results); the order follows reply arrival, not horizon order.
                var results = new List<RecogniaSupportResistance>();
                var tasks = new List<Task<bool>>();

                tradingHorizons.ForEach(tradingHorizon =>
                {
                    // Added to tasks before the request is sent, so a reply delivered
                    // synchronously still finds its task listed. The service must call exactly one
                    // of its two callbacks: a second SetResult throws, and no call at all leaves
                    // WaitAll waiting.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    tasks.Add(tcs.Task);

                    RecogniaService.GetSurportResistance(
                        GetSupportResistanceRequest(symbol, exchange, tradingHorizon, pricePeriod),
                        supportResistances =>
                        {
                            // The levels are added before the result is set, so WaitAll returns
                            // only once every horizon's levels are in; replies may arrive at once.
                            lock (results)
                            {
                                results.AddRange(supportResistances);
                            }
                            tcs.SetResult(true);
                        },
                        error =>
                        {
                            tcs.SetResult(false);
                        }
                    );
                });

                // Blocks this background task, not the caller, until every horizon has answered;
                // with no horizons the array is empty, WaitAll returns at once and an empty list
                // is passed on.
                Task.WaitAll(tasks.ToArray());

                // A single failure discards all gathered levels: with three horizons and one
                // error, the two successful lists are dropped and onError is called once with this
                // message.
                if (tasks.Where(task => !task.Result).Count() > 0)
                {
                    CallOnError("Failled to get support resistances.", onError);

                    return;
                }

                CallOnCompleted(results, onCompleted);
            });
        }

        /// <summary>
        /// Same fan-out and wait as GetSurportResistance, but over every RecogniaStopRiskFactor
        /// value with none excluded, keeping at most one stop per risk factor.
        /// </summary>
        public void GetStops(string symbol, string exchange, RecogniaStopPricePeriod pricePeriod, Action<List<RecogniaStop>> onCompleted, Action<RecogniaError> onError)
        {
            if (RecogniaService == null)
            {
                CallOnError(MessageNoRecogniaService, onError);
                return;
            }

            if (ConfigurationService == null)
            {
                CallOnError(MessageNoConfigurationService, onError);
                return;
            }

            if (string.IsNullOrWhiteSpace(symbol))
            {
                CallOnError(MessageInvalidSymbol, onError);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                var riskFactors = EnumHelper.GetValues(typeof(RecogniaStopRiskFactor)).Cast<RecogniaStopRiskFactor>();
                var tasks = new List<Task<bool>>();
                var result = new List<RecogniaStop>();

                riskFactors.ToList().ForEach(riskFactor =>
                {
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    tasks.Add(tcs.Task);

                    RecogniaService.GetStops(
                        GetStopsRequest(symbol, exchange, pricePeriod, riskFactor),
                        stops =>
                        {
                            // Sort from the least date to the latest date
                            stops.Sort((RecogniaStop stop1, RecogniaStop stop2) =>
                            {
                                return stop1.Date.CompareTo(stop2.Date);
                            });

                            // Accept the latest date
                            var last = stops.LastOrDefault();
                            // An empty reply adds nothing yet still counts as success, so a risk
                            // factor can be missing from the result without onError being called.
                            if (last != null)
                            {
                                lock (result)
                                {
                                    result.Add(last);
                                }
                            }

                            // Set once the stop is added, so WaitAll returns with every stop in.
                            tcs.SetResult(true);
                        },
                        error =>
                        {
                            tcs.SetResult(false);
                        }
                    );
                });

                Task.WaitAll(tasks.ToArray());

                // As with support and resistance, one failed risk factor discards every stop
                // gathered and reports a single error.
                if (tasks.Where(task => !task.Result).Count() > 0)
                {
                    CallOnError("Failled to get stops.", onError);
                    return;
                }

                CallOnCompleted(result, onCompleted);
            });

        }

        /// <summary>
        /// Hands back the shared RecogniaEventTypes collection once loading succeeds, at once if it
        /// already has; on a failed load onError receives the service's own error object.
        /// </summary>
        public void GetEventTypes(Action<RecogniaEventTypes> onCompleted, Action<RecogniaError> onError)
        {
            InitializeEventTypes(() => CallOnCompleted(RecogniaEventTypes, onCompleted), onError);
        }

        /// <summary>
        /// The first caller sends the request, callers arriving while it is pending only register
        /// their callbacks, and callers after a success get onCompleted at once. onCompleted may
        /// run before descriptions are filled in, because the description request is not awaited.
        /// </summary>
        public void InitializeEventTypes(Action onCompleted, Action<RecogniaError> onError)
        {
            if (RecogniaService == null)
            {
                CallOnError(MessageNoRecogniaService, onError);

                return;
            }

            if (ConfigurationService == null)
            {
                CallOnError(MessageNoConfigurationService, onError);

                return;
            }

            // A success is final, since the flag is cleared only on the failure path of a request:
            // no request is sent, and onError is not registered.
            if (_eventTypesInitialized)
            {
                if (onCompleted != null)
                {
                    onCompleted();
                }

                return;
            }

            // Registered before the in-progress check below, so a caller that finds a load pending
            // is still answered when that load ends.
            if (onCompleted != null)
            {
                // Add callback
                lock (_locker)
                {
                    _onCompletedCallbacks.Add(onCompleted);
                }
            }

            if (onError != null)
            {
                // Add callback
                lock (_locker)
                {
                    _onErrorCallbacks.Add(onError);
                }
            }

            if (_initializingEventTypes)
            {
                return;
            }

            lock (_locker)
            {
                // Set before the request goes out, so callers arriving meanwhile take the early
                // return above and wait on the callback lists.
                _initializingEventTypes = true;
            }

            RecogniaService.GetEventTypes(
                new RecogniaEventTypeRequest(),
                eventTypes =>
                {
                    // A null reply still counts as success: nothing is added, the flags mark
                    // loading done, and the waiting onCompleted callbacks run.
                    if (eventTypes != null)
                    {
                        // string.CompareTo compares by the current culture, so the name order
                        // depends on the culture of the thread running this callback.
                        eventTypes.Sort((RecogniaEventType type1, RecogniaEventType type2) =>
                        {
                            return type1.Name.CompareTo(type2.Name);
                        });

                        RecogniaEventTypes.AddRange(eventTypes);

                        // Descriptions are requested without waiting, so callers can be answered
                        // before they arrive; a failure here is ignored and descriptions stay as
                        // they were.
                        RecogniaService.GetEventTypeDescriptions(GetRecogniaRequest(),
                        (IDictionary<string, string> descriptions) =>
                        {
                            RecogniaEventTypes.ForEach(type =>
                            {
                                var id = type.DescriptionID;

                                // Matched by DescriptionID; a type whose ID has no entry keeps
                                // whatever Description it already had.
                                if (descriptions.ContainsKey(id))
                                {
                                    type.Description = descriptions[id];
                                }
                            });
                        },
                        error => { });
                    }


                    // The callbacks are taken and the flags set under the lock, and the taken
                    // list is walked outside it, so a caller arriving during the walk is called
                    // straight away instead of changing the list being walked, and no callback is
                    // cleared unwalked.
                    // An exception from one callback is swallowed so the remaining callbacks still
                    // run.
                    List<Action> onCompletedCallbacks;
                    lock (_locker)
                    {
                        _eventTypesInitialized = true;
                        _initializingEventTypes = false;

                        onCompletedCallbacks = _onCompletedCallbacks.ToList();
                        _onErrorCallbacks.Clear();
                        _onCompletedCallbacks.Clear();
                    }

                    onCompletedCallbacks.ForEach(callback =>
                    {
                        try
                        {
                            callback();
                        }
                        catch (Exception)
                        {
                        }
                    });
                },
                error =>
                {
                    // Taken under the lock and walked outside it, as on success.
                    List<Action<RecogniaError>> onErrorCallbacks;
                    lock (_locker)
                    {
                        // Reset on failure so the next InitializeEventTypes call sends a new
                        // request; waiting onCompleted callbacks are dropped without being called.
                        _eventTypesInitialized = false;
                        _initializingEventTypes = false;

                        onErrorCallbacks = _onErrorCallbacks.ToList();
                        _onErrorCallbacks.Clear();
                        _onCompletedCallbacks.Clear();
                    }

                    onErrorCallbacks.ForEach(callback =>
                    {
                        try
                        {
                            callback(error);
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            );
        }

        /// <summary>
        /// Lets every public method accept a null onCompleted; an exception thrown by the callback
        /// propagates to whoever called this.
        /// </summary>
        private void CallOnCompleted<T>(T parameter, Action<T> onComplete)
        {
            if (onComplete != null)
            {
                onComplete(parameter);
            }
        }

        /// <summary>
        /// Builds a new RecogniaError from the message alone, so any other detail of a service
        /// error is not passed on; with a null onError the error goes nowhere.
        /// </summary>
        private void CallOnError(string message, Action<RecogniaError> onError)
        {
            if (onError != null)
            {
                onError(new RecogniaError(message));
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Reads endpoint and credentials from the "Recognia" configuration container on every
        /// call; event requests use the modURL key, while the other builders use recogniaURL. The
        /// public methods check ConfigurationService for null before any builder runs.
        /// </summary>
        private RecogniaEventRequest GetRecogniaEventRequest(string symbol)
        {
            return new RecogniaEventRequest()
            {
                EndPoint = ConfigurationService.GetContainer("Recognia").GetValue<string>("modURL"),
                ClientId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientId"),
                ClientUserId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientUserId"),
                Password = ConfigurationService.GetContainer("Recognia").GetValue<string>("password"),
                Symbol = symbol
            };
        }

        /// <summary>
        /// Start and end are both DateTime.Today, the local date when the request is built, and the
        /// request is limited to the single given exchange.
        /// </summary>
        private RecogniaStopsRequest GetStopsRequest(string symbol, string exchange, RecogniaStopPricePeriod pricePeriod, RecogniaStopRiskFactor riskFactor)
        {
            return new RecogniaStopsRequest()
            {
                EndPoint = ConfigurationService.GetContainer("Recognia").GetValue<string>("recogniaURL"),
                ClientId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientId"),
                ClientUserId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientUserId"),
                Password = ConfigurationService.GetContainer("Recognia").GetValue<string>("password"),
                Symbol = symbol,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                PricePeriod = pricePeriod,
                RiskFactor = riskFactor,
                Exchanges = new List<string>() { exchange }
            };
        }

        private RecogniaSupportResistanceRequest GetSupportResistanceRequest(string symbol, string exchange, RecogniaEventTradingHorizon tradingHorizon, RecogniaSupportResistancePricePeriod pricePeriod)
        {
            return new RecogniaSupportResistanceRequest()
            {
                EndPoint = ConfigurationService.GetContainer("Recognia").GetValue<string>("recogniaURL"),
                ClientId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientId"),
                ClientUserId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientUserId"),
                Password = ConfigurationService.GetContainer("Recognia").GetValue<string>("password"),
                Symbol = symbol,
                CalculationDate = DateTime.Today,
                TradingHorizon = tradingHorizon,
                PricePeriod = pricePeriod,
                Exchanges = new List<string>() { exchange }
            };
        }

        /// <summary>
        /// Builds a description request for one numeric event type ID, using the same endpoint and
        /// credentials as the other recogniaURL requests.
        /// </summary>
        private RecogniaEventTypeDescriptionRequest GetEventTypeDescriptionRequest(int eventTypeId)
        {
            return new RecogniaEventTypeDescriptionRequest()
            {
                EndPoint = ConfigurationService.GetContainer("Recognia").GetValue<string>("recogniaURL"),
                ClientId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientId"),
                ClientUserId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientUserId"),
                Password = ConfigurationService.GetContainer("Recognia").GetValue<string>("password"),
                EventTypeId = eventTypeId
            };
        }

        private RecogniaRequest GetRecogniaRequest()
        {
            return new RecogniaRequest()
            {
                EndPoint = ConfigurationService.GetContainer("Recognia").GetValue<string>("recogniaURL"),
                ClientId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientId"),
                ClientUserId = ConfigurationService.GetContainer("Recognia").GetValue<string>("clientUserId"),
                Password = ConfigurationService.GetContainer("Recognia").GetValue<string>("password")
            };
        }

        #endregion
    }
}
