/*
 * Receives alert messages, turns their XML into Alert objects on a single worker thread, adds them
 * to a shared alert collection and notifies observers according to alert type. ReceivedAlert only
 * enqueues the message. The nested AlertsQueueManager owns a thread that takes the queued message
 * with the oldest TimeStamp and calls ProcessReceivedAlert. That method parses through ParseAlert
 * and then posts the collection insert through UISync. ProtectedResource serializes access to the
 * message list between the callers that enqueue and that thread, and an AutoResetEvent wakes the
 * thread when messages arrive. The thread keeps waiting for messages until Shutdown stops it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Xml;
    using Extensions;
    using BusinessObjects;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;
    using Utility;

    using Tellevex.Kali.Common.Abstractions;

    public class AlertsQueue
    {
        // Private Properties
        #region Private Properties
        private ILog _logger;
        /// <summary>
        /// Passed to AlertParser along with each message.
        /// </summary>
        private SessionModel _sessionModelData;
        /// <summary>
        /// Its thread calls ProcessReceivedAlert for every message it dequeues.
        /// </summary>
        private AlertsQueueManager _receiverQueue;
        /// <summary>
        /// Shared with the caller, and in this class it is inserted into only from delegates posted
        /// through UISync.
        /// </summary>
        private ObservableCollection<Alert> _alertCollection;
        /// <summary>
        /// Handed to the parser with each message.
        /// </summary>
        private ReadOnlyObservableCollection<Account> _accountCollection;
        /// <summary>
        /// Guards the duplicate check and the posting of the insert in ProcessReceivedAlert.
        /// </summary>
        private object _alertLockObject = new object();
        #endregion

        // PUBLIC
        #region Public Methods

        public AlertsQueue(ILog logger, ObservableCollection<Alert> alertCollection, ReadOnlyObservableCollection<Account> accountCollection)
        {
            _sessionModelData = ClassFactory.CreateInstance<SessionModel>();     // Use ClassFactory instead getting instance directly from singleton.
            _logger = logger;
            _alertCollection = alertCollection;
            _accountCollection = accountCollection;
            // Created last, so every field the processing thread reads is assigned before the
            // manager starts that thread.
            _receiverQueue = new AlertsQueueManager(ProcessReceivedAlert);
        }

        /// <summary>
        /// Runs on the manager's thread once for each dequeued message. A null parse result ends
        /// the call quietly, because ParseAlert has already logged the reason.
        /// </summary>
        private void ProcessReceivedAlert(ATPMessage message)
        {
            Alert alert = null;
            try
            {
                alert = ParseAlert(message, _accountCollection);
                if (alert == null)
                {
                    return;
                }

                // When LabelAsHistorical is TRUE the alert is historical.
                alert.IsHistorical = message.LabelAsHistorical;
                #region Add to alerts collection.
                lock (_alertLockObject)
                {
                    /* When an alert isn't dequeued from the listener, it is enqueued again.
                     * But we don't want it added to the alert collection so it isn't repeated.
                     */
                    if (alert.SystemFlag !=
                            Alert.DisplayAlertDataOnly &&
                            !_alertCollection.Contains(alert))
                    {
                        // The insert is not made here on the processing thread but in a delegate
                        // posted through UISync. Inserting at index 0 puts each newly processed
                        // alert at the top of the collection.
                        UISync.Post((UISync.SimpleSendOrPostDelegate)(() =>
                        {
                            _alertCollection.Insert(0, alert);

                            // Runs inside the same posted delegate after the insert, so the new
                            // alert is already in the collection when it is queried.
                            if (alert.DisplayCategory == AlertDisplayCategories.Trade)
                            {
                                //Query alert collection to see if the alert is partially executed
                                AlertParser.UpdatePartialExecutionInfo(alert, _alertCollection);
                            }
                        }));
                    }
                }
                #endregion

                if (!alert.IsHistorical)
                {
                    /* Historical alerts are kept in the alert collection but
                     * are not sent to the observers.
                     */
                    #region Specific Alert types notification.
                    switch (alert.AlertType)
                    {
                        // Each type that has its own subject returns after notifying, so only
                        // types without one reach the unknown-alert notification below. For
                        // example, a PRICE_ALERT goes only to PriceAlertSubject observers.
                        case AlertTypes.TRADE_ALERT:
                            var tradeAlert = new MessageSubject.TradeAlertSubject { State = alert };
                            MessagingService<MessageSubject.TradeAlertSubject>.Instance.NotifyObservers(tradeAlert);
                            return;

                        case AlertTypes.PRICE_ALERT:
                            var priceAlert = new MessageSubject.PriceAlertSubject { State = alert };
                            MessagingService<MessageSubject.PriceAlertSubject>.Instance.NotifyObservers(priceAlert);
                            return;

                        case AlertTypes.POSITION_ALERT:
                            var positionAlert = new MessageSubject.PositionAlertSubject { State = alert };
                            MessagingService<MessageSubject.PositionAlertSubject>.Instance.NotifyObservers(positionAlert);
                            return;
                            
                        case AlertTypes.BALANCE_ALERT:
                            var balancesAlert = new MessageSubject.BalancesAlertSubject { State = alert };
                            MessagingService<MessageSubject.BalancesAlertSubject>.Instance.NotifyObservers(balancesAlert);
                            return;

                        case AlertTypes.OPEN_ORDER_ALERT:
                            var orderAlert = new MessageSubject.OrderAlertSubject { State = alert };
                            MessagingService<MessageSubject.OrderAlertSubject>.Instance.NotifyObservers(orderAlert);
                            return;

                        case AlertTypes.ACCOUNT_ALERT:
                            // Account alerts with message type SPHIS or MCHIS go to history
                            // observers instead of account observers.
                            if (alert.MessageType == "SPHIS" || alert.MessageType == "MCHIS")
                            {
                                var historyAlert = new MessageSubject.HistoryAlertSubject { State = alert };
                                MessagingService<MessageSubject.HistoryAlertSubject>.Instance.NotifyObservers(historyAlert);
                                return;
                            }
                            var accountAlert = new MessageSubject.AccountAlertSubject { State = alert };
                            MessagingService<MessageSubject.AccountAlertSubject>.Instance.NotifyObservers(accountAlert);
                            return;

                        // Education, system and unknown alerts, like any type not listed here,
                        // break out of the switch and reach the unknown-alert notification.
                        case AlertTypes.EDUCATION_ALERT:
                            break;

                        case AlertTypes.SYSTEM_ALERT:
                            break;
                            
                        case AlertTypes.UNKNOWN_ALERT:
                            break;
                    }

                    /* Alerts of any other type are sent to the observers of unknown alerts. */
                    if (alert.SystemFlag != Alert.DisplayAlertDataOnly)
                    {
                        // The DisplayAlertDataOnly flag that keeps an alert out of the collection
                        // also keeps it from unknown-alert observers, although the typed subjects
                        // above receive such alerts without this check.
                        MessageSubject.UnknownAlertSubject unknownAlert = new MessageSubject.UnknownAlertSubject { State = alert };
                        MessagingService<MessageSubject.UnknownAlertSubject>.Instance.NotifyObservers(unknownAlert);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and at Info level. The alert is dropped,
                // and the exception does not escape into the processing thread's loop.
                _logger.Info(MethodInfo.GetCurrentMethod(), ex.Message);
            }
        }

        /// <summary>
        /// Returns the parsed alert or null. Null or empty XMLData is logged as an error and yields
        /// null. When the parser returns null, the first 120 characters are logged at debug level:
        /// a 500-character message logs characters 0 to 119, and a 50-character message logs all
        /// 50.
        /// </summary>
        private Alert ParseAlert(ATPMessage message, ReadOnlyObservableCollection<Account> accountCollection)
        {
            string xml = string.Empty;
            Alert alert = null;
            try
            {
                xml = message.XMLData;
                if (!string.IsNullOrEmpty(xml))
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    {
                        alert = AlertParser.ParseAlert(reader, _sessionModelData, accountCollection, _logger);
                    }

                    if (alert != null)
                    {
                        _logger.Info(MethodInfo.GetCurrentMethod(), string.Format("FENS alert: {0}", alert.MessageId));
                    }
                    else
                    {
                        _logger.Debug(MethodInfo.GetCurrentMethod(), xml.Substring(0, Math.Min(120, xml.Length)));
                    }
                }
                else
                {
                    _logger.Error(MethodInfo.GetCurrentMethod(), "Encountered invalid alert data...");
                }
            }
            catch (NullReferenceException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (InvalidCastException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (ArgumentNullException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (FormatException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (OverflowException ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            // Every handler only logs, so an exception raised after AlertParser returned, for
            // example while logging MessageId, still returns the parsed alert.
            return alert;
        }

        /// <summary>
        /// Stops the processing thread and then clears the logger. The processing thread is waited
        /// for first, so it does not use the logger after it is cleared.
        /// </summary>
        public void Shutdown()
        {
            _receiverQueue.Shutdown();
            _logger = null;
        }

        /// <summary>
        /// Returns at once. The message is processed later on the manager's thread, in TimeStamp
        /// order among the messages still queued, not strictly in order of arrival.
        /// </summary>
        public void ReceivedAlert(ATPMessage message)
        {
            _receiverQueue.EnqueueMessage(message);
        }
        #endregion

        /// <summary>
        /// Holds one instance of T created with the object, and both Access and GetValue run the
        /// caller's delegate against it while holding a private lock.
        /// </summary>
        private class ProtectedResource<T> where T: class, new()
        {
            private T protectedObject = new T();
            private object lockObject = new object();

            public void Access(Action<T> accessMethod)
            {
                lock (lockObject)
                {
                    accessMethod(protectedObject);
                }
            }

            public V GetValue<V>(Func<T, V> accessMethod)
            {
                V returnValue;
                lock (lockObject)
                {
                    // Only the delegate runs under the lock; the returned value is used after the
                    // lock is released.
                    returnValue = accessMethod(protectedObject);
                }

                return returnValue;
            }
        }

        private class ATPMessageList : List<ATPMessage>
        {
            public ATPMessage RetrieveNextMessage()
            {
                return RetrieveNextMessage(a => true);
            }

            public ATPMessage RetrieveNextMessage(Func<ATPMessage, bool> includeMessage)
            {
                // Takes the matching message with the smallest TimeStamp. OrderBy is stable, so
                // among equal timestamps the message added first wins. If a later-stamped message
                // was queued before an earlier-stamped one, the earlier-stamped one comes out
                // first. The result is null when nothing matches.
                var nextMessage = this.Where(a => includeMessage(a)).OrderBy(a => a.TimeStamp).FirstOrDefault();

                if (nextMessage != null)
                {
                    Remove(nextMessage);
                }

                return nextMessage;
            }
        }

        /// <summary>
        /// Owns one processing thread, started in the constructor, that drains the message list.
        /// IsBackground is never set, so it runs as a foreground thread and keeps the process alive
        /// until Shutdown ends it.
        /// </summary>
        private class AlertsQueueManager
        {
            // manages an alerts queue with a single processing thread.

            private Action<ATPMessage> _processMessage;
            /// <summary>
            /// A null filter makes every message eligible. With a filter, messages it rejects stay
            /// in the list and are passed over on each pass.
            /// </summary>
            private Func<ATPMessage, bool> _includeMessage;
            private Thread _processingThread;
            /// <summary>
            /// Volatile, so the loop on the processing thread sees the value Shutdown sets from
            /// another thread.
            /// </summary>
            private volatile bool _isExiting;
            private ProtectedResource<ATPMessageList> _messageQueue = new ProtectedResource<ATPMessageList>();
            /// <summary>
            /// Auto-reset: a Set while the thread is busy leaves the event signaled. The next
            /// WaitOne then returns at once, so a message enqueued during processing is not missed.
            /// </summary>
            private AutoResetEvent _queueEvent = new AutoResetEvent(false);

            /// <summary>
            /// Initializes a new instance of the AlertsQueueManager class.
            /// </summary>
            /// <param name="processMessage">Process method to call</param>
            public AlertsQueueManager(Action<ATPMessage> processMessage)
                : this(processMessage, null)
            {
            }

            public AlertsQueueManager(Action<ATPMessage> processMessage, Func<ATPMessage, bool> includeMessage)
            {
                _processMessage = processMessage;
                _includeMessage = includeMessage;
                _processingThread = new Thread(QueueHandler);
                _processingThread.Start();
            }

            private void QueueHandler()
            {
                ATPMessage message;
                while (!_isExiting)
                {
                    // The message is retrieved and removed under the list lock, but
                    // _processMessage runs outside that lock, so callers can keep enqueuing while
                    // an alert is processed.
                    message = _messageQueue.GetValue(q => _includeMessage == null ? q.RetrieveNextMessage() : q.RetrieveNextMessage(_includeMessage));
                    if (message == null)
                    {
                        // Returns once EnqueueMessage or Shutdown sets the event, after which the
                        // loop checks the exit flag again before taking a message.
                        _queueEvent.WaitOne();
                    }
                    else
                    {
                        // ProcessReceivedAlert catches its own exceptions; an exception escaping
                        // here would end the loop.
                        _processMessage(message);
                    }
                }
            }

            /// <summary>
            /// Wakes the thread without adding a message, so it checks the list again.
            /// </summary>
            public void EnqueueMessage()
            {
                _queueEvent.Set();
            }

            public void EnqueueMessage(ATPMessage message)
            {
                // The message is added before the event is set, so the woken thread finds it.
                _messageQueue.Access(q => q.Add(message));
                _queueEvent.Set();
            }

            /// <summary>
            /// Sets the exit flag before waking the thread, so a thread that is waiting sees the
            /// flag when it wakes. The thread is joined unless called from it, and messages still
            /// queued are not processed.
            /// </summary>
            public void Shutdown()
            {
                var thread = _processingThread;
                _isExiting = true;
                _queueEvent.Set();
                // Joining from the processing thread itself would never return, which is why the
                // current thread is checked.
                if (thread != null && thread != Thread.CurrentThread)
                {
                    thread.Join();
                }
                _processingThread = null;
            }
        }
    }
}
