/*
 * Fans out live ticks from an IStreamingQuoteService to callbacks keyed by upper-cased symbol,
 * opening one upstream stream per symbol however many callbacks share it. Each symbol's
 * StreamingInfo holds a Subject that the upstream tick callback pushes into, plus a subscription
 * that turns those ticks into Bar values. That is one bar per tick, or one conflated bar per
 * buffer window and minute when ConflationRate is above zero. Disposing the handle from
 * StartStreaming removes that callback; the last removal stops the upstream stream, completes the
 * Subject and drops the entry. Changing ConflationRate rebuilds every symbol's subscription
 * without touching the upstream streams.
 */
using System;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Models;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive;

namespace Tellevex.AdvancedChart.Services
{
    /// <summary>
    /// Export 'StreamingDataProvider' implementation through name 'Default'.
    /// </summary>
    [ExportService(typeof(IStreamingDataProvider), Name = "Default")]
    public class StreamingDataProvider : IStreamingDataProvider
    {
        private int _conflationRate;
        private IConfigurationService _configurationService;
        /// <summary>
        /// Keyed by upper-cased symbol. An entry is created with its first subscriber and removed
        /// when its subscriber count drops to zero.
        /// </summary>
        private readonly Dictionary<string, StreamingInfo> _streamingInfos = new Dictionary<string, StreamingInfo>();
        /// <summary>
        /// In milliseconds. Used when the configuration has no usable DefaultConflationRate value.
        /// </summary>
        private readonly int DefaultConflationRate = 500;

        /// <summary>
        /// Per-symbol state: the callbacks to notify, the Subject that upstream ticks are pushed
        /// into, and the current Rx subscription that converts them into bars.
        /// </summary>
        private class StreamingInfo
        {
            public StreamingInfo()
            {
                Subscribers = new List<Action<string, Bar>>();
                Subject = new Subject<Tick>();
            }

            public List<Action<string, Bar>> Subscribers { get; private set; }
            public Subject<Tick> Subject { get; private set; }
            public IDisposable Subscription { get; set; }
            public string Symbol { get; set; }
            public bool IsPrimarySymbol { get; set; }
        }

        public StreamingDataProvider()
        {
            // _conflationRate starts at 0, so assigning 500 counts as a change and runs
            // ResubscribeAll, which does nothing while the dictionary is still empty.
            ConflationRate = DefaultConflationRate;
        }

        [Import(typeof(IConfigurationService))]
        public IConfigurationService ConfigurationService 
        {
            get
            {
                return _configurationService;
            }
            set
            {
                _configurationService = value;
                // Importing the configuration service re-reads the rate from configuration. A
                // different value resubscribes every active symbol.
                ConflationRate = LoadDefaultConflationRate();
            }
        }

        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IStreamingQuoteService Streaming { get; set; }

        public int ConflationRate
        {
            get 
            { 
                return _conflationRate; 
            }
            set
            {
                // Negative values are ignored and the previous rate is kept. A value of 0
                // publishes each tick as its own bar.
                if (value < 0)
                {
                    return;
                }

                if (_conflationRate != value)
                {
                    _conflationRate = value;
                    ResubscribeAll();
                }
            }
        }

        public IDisposable StartStreaming(string symbol, bool isPrimary, Action<string, Bar> callback)
        {
            if (string.IsNullOrWhiteSpace(symbol) || callback == null || Streaming == null)
            {
                return null;
            }

            // The returned disposer captures this upper-cased value, so StopStreaming later looks
            // up the same key.
            symbol = symbol.ToUpper();

            StreamingInfo streamingInfo;
            if (_streamingInfos.ContainsKey(symbol))
            {
                streamingInfo = _streamingInfos[symbol];
                // A callback already registered for the symbol gets null instead of a second
                // handle, so it still receives each bar once.
                if (streamingInfo.Subscribers.Contains(callback))
                {
                    return null;
                }
                streamingInfo.Subscribers.Add(callback);
            }
            else
            {
                // Only the first subscriber for a symbol creates the entry and starts upstream
                // streaming. The isPrimary value from later callers does not change the existing
                // entry.
                streamingInfo = new StreamingInfo{Symbol = symbol, IsPrimarySymbol = isPrimary};
                streamingInfo.Subscribers.Add(callback);

                _streamingInfos[symbol] = streamingInfo;

                StartStreaming(streamingInfo);
            }

            // StopStreaming sends this call's isPrimary upstream if this callback turns out to be
            // the last one to leave.
            return Disposable.Create(() =>
            {
                StopStreaming(symbol, isPrimary, callback);
            });  
        }

        private void StartStreaming(StreamingInfo streamingInfo)
        {
            // The Rx subscription is wired before upstream streaming starts. A plain Subject does
            // not replay, so ticks delivered immediately still reach a subscriber.
            SubscribeToSteaming(streamingInfo);

            Streaming.StartStreaming(
                new StreamingRequest
                {
                    IsPrimary = streamingInfo.IsPrimarySymbol, 
                    Symbol = streamingInfo.Symbol
                }, 
                tick =>
                {
                     // Each upstream tick is pushed into the Subject on whatever thread the quote
                     // service calls back on.
                     streamingInfo.Subject.AsObserver().OnNext(tick);
                });
        }

        private void StopStreaming(string symbol, bool isPrimary, Action<string, Bar> callback)
        {
            var streamingQuoteService = Streaming;
            if (streamingQuoteService == null || !_streamingInfos.ContainsKey(symbol))
            {
                return;
            }

            // Symbols are stored upper-cased, so the lookup matches how they were stored.
            symbol = symbol.ToUpper();

            var streamingInfo = _streamingInfos[symbol];
            if (!streamingInfo.Subscribers.Contains(callback))
            {
                return;
            }

            streamingInfo.Subscribers.Remove(callback);
            if(streamingInfo.Subscribers.Count <= 0)
            {
                streamingQuoteService.StopStreaming(new StreamingRequest { Symbol = symbol, IsPrimary = isPrimary });
                // Completing the Subject fires the subscription's completion handler, which
                // disposes the subscription and clears it.
                streamingInfo.Subject.AsObserver().OnCompleted();
                _streamingInfos.Remove(symbol);
            }
        }

        private void SubscribeToSteaming(StreamingInfo streamingInfo)
        {
            var subject = streamingInfo.Subject.AsObservable();
            if (ConflationRate == 0)
            {
                
                streamingInfo.Subscription = subject.Subscribe(tick => Publish(streamingInfo, ConvertToBar(tick)), () =>
                {
                    UnsubscribeFromStreaming(streamingInfo);
                });
            }
            else
            {
                var unprocessedTicks = new List<Tick>();
                // Buffer emits a list every ConflationRate milliseconds, including empty lists
                // when no ticks arrived in the window.
                streamingInfo.Subscription = subject.Buffer(TimeSpan.FromMilliseconds(ConflationRate)).Subscribe(ticks =>
                {
                    if (ticks.Count > 0)
                    {
                        unprocessedTicks.AddRange(ticks);

                        // Only ticks in the same calendar minute as the oldest pending tick are
                        // conflated; ticks from a later minute stay in unprocessedTicks. Example:
                        // a window holding 09:30:59.8 and 09:31:00.1 publishes a bar from the
                        // first tick alone. The second waits for the next non-empty window, since
                        // empty windows publish nothing.
                        var dt = unprocessedTicks[0].TimeStamp;

                        var ticksInOneMinute = unprocessedTicks.Where(tick => IsSameMinute(dt, tick.TimeStamp)).ToList();
                        unprocessedTicks.RemoveAll(tick => ticksInOneMinute.Contains(tick));
    
                        Publish(streamingInfo, Conflate(ticksInOneMinute));
                    } 
                }, 
                () =>
                {
                    UnsubscribeFromStreaming(streamingInfo);
                });
            }
        }

        private void UnsubscribeFromStreaming(StreamingInfo streamingInfo)
        {
            var subscription = streamingInfo.Subscription;
            if (subscription != null)
            {
                streamingInfo.Subscription = null;
                subscription.Dispose();
            }
        }

        /// <summary>
        /// Disposes and recreates each symbol's subscription so a new ConflationRate takes effect.
        /// The Subjects and upstream streams stay as they are.
        /// </summary>
        private void ResubscribeAll()
        {
            foreach (var streamingInfo in _streamingInfos.Values)
            {
                UnsubscribeFromStreaming(streamingInfo);
                SubscribeToSteaming(streamingInfo);
            }
        }

        private bool IsSameMinute(DateTime dt1, DateTime dt2)
        {
            return dt1.Year == dt2.Year && dt1.Month == dt2.Month 
                && dt1.Day == dt2.Day && dt1.Hour == dt2.Hour && dt1.Minute == dt2.Minute;
        }

        /// <summary>
        /// Builds one bar from ticks in arrival order using the latest timestamp, the first and
        /// last tick values, the highest and lowest value, and the largest Volume. Volume is not
        /// summed, matching StreamingDataProcessor, which treats incoming volume as a running daily
        /// total.
        /// </summary>
        private Bar Conflate(IList<Tick> ticks)
        {
            if (ticks.Count <= 0)
            {
                return null;
            }

            return new Bar(ticks.Max(tick => tick.TimeStamp),
                            ticks.First().TickValue,
                            ticks.Last().TickValue,
                            ticks.Max(tick => tick.TickValue),
                            ticks.Min(tick => tick.TickValue),
                            ticks.Max(tick => tick.Volume));
        }

        /// <summary>
        /// Used when ConflationRate is 0; every price field takes the single tick value.
        /// </summary>
        private Bar ConvertToBar(Tick tick)
        {
            return new Bar(tick.TimeStamp, tick.TickValue, tick.TickValue, tick.TickValue,
                tick.TickValue, tick.Volume);
        }

        private void Publish(StreamingInfo streamingInfo, Bar bar)
        {
            // Iterates over a copy, so a callback that disposes or adds a subscription while bars
            // are published does not change the list being enumerated.
            var subscribers = new List<Action<string, Bar>>(streamingInfo.Subscribers);
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber(streamingInfo.Symbol, bar);
                }
                catch
                {
                    // If any exception happen for one subscriber, we silent it and continue to next.
                }
            }
        }

        private int LoadDefaultConflationRate()
        {
            // Reads DefaultConflationRate from the Chart container. Blank or non-integer text
            // falls back to 500 ms, and a parsed negative value is later ignored by the
            // ConflationRate setter.
            var container = ConfigurationService.GetContainer("Chart");
            var defaultConflationRateValue = container.GetValue<string>("DefaultConflationRate", null);
            var defaultConflationRate = DefaultConflationRate;
            return string.IsNullOrWhiteSpace(defaultConflationRateValue) || 
                !int.TryParse(defaultConflationRateValue, out defaultConflationRate) ?
                DefaultConflationRate : defaultConflationRate;
        }
    }
}
