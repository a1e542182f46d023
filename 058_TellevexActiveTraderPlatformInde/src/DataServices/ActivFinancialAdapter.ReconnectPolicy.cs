/*
 * Handles the reconnect callbacks for the adapter's streaming quote connection and picks the
 * server used by each connection attempt. After a connect, OnConnect asks the gateway for its
 * info, fits the normal and option-chain conflation intervals to what the gateway allows, logs
 * server details, rebuilds the adapter's list of valid intervals and publishes a Connected state.
 * OnConnectFailed decides whether retries go on and, for most errors, moves _serviceIndex on so
 * that ReconnectParameters gives the next attempt the next URL in the adapter's list.
 * _oneTimeDisconnectNeeded is set on each connect and cleared on the first wrap back to the first
 * URL. Because of that flag, a failover cycle raises only one Disconnected notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using ActivFinancial.Middleware;



namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
    #region Reconnect ActivCustomReconnectPolicy

        internal partial class ActivCustomReconnectPolicy : IReconnectPolicy
        {
             /// <summary>
             /// Called when [connect].
             /// </summary>
             public void OnConnect()
             {
                 try
                 {
                     _afAdapter.Logger.Debug(MethodBase.GetCurrentMethod(),"The streaming quotes connection has been established.");

                     // These defaults matter when conflation is already disabled: the gateway is
                     // not queried, result stays Failure, and the code below skips the host
                     // logging and leaves the valid interval list as it was.
                     ContentGatewayInfo gatewayInfo = null;
                     StatusCode result = StatusCode.Failure;
                     if (_afAdapter._conflationDisabled == false)
                     {
                         gatewayInfo = new ContentGatewayInfo();
                         result = _afAdapter._contentGatewayClient.GetContentGatewayInfo(gatewayInfo);

                         // The text before the first colon of the URL is shown with the gateway
                         // host. For example, a CurrentUrl of "gw1:9002" gives "HOSTNAME via gw1",
                         // while a URL with no colon gives the host name alone.
                         if (!string.IsNullOrEmpty(CurrentUrl) && CurrentUrl.Contains(':'))
                         {
                             _sessionModel.MarketDataServer = string.Format("{0} via {1}",
                                 gatewayInfo.SystemInfo.ComputerName, CurrentUrl.Substring(0, CurrentUrl.IndexOf(':')));
                         }
                         else
                         {
                             _sessionModel.MarketDataServer = gatewayInfo.SystemInfo.ComputerName;
                         }

                         // The requested rates are captured before the fields can be overwritten,
                         // so the log lines below report the original request next to the allowed
                         // value.
                         int requestedNormalRate = _afAdapter._normalConflationInterval;
                         int requestedOptionChainRate = _afAdapter._optionChainConflationInterval;

                         if ( result == StatusCode.Success)
                         {
                             // With no allowed intervals, _conflationDisabled becomes true. Later
                             // OnConnect calls then skip the gateway query entirely, so the
                             // setting holds for the life of the adapter.
                             if (gatewayInfo.ConflationInfo.ConflationIntervalList == null ||
                                 gatewayInfo.ConflationInfo.ConflationIntervalList.Count == 0)
                             {
                                 _afAdapter._conflationDisabled = true;
                                 _afAdapter.Logger.Info("Conflation disabled. Not supported");
                             }
                             else if (gatewayInfo.ConflationInfo.ConflationIntervalList.Count == 1)
                             {
                                 // When only one interval is allowed, it is forced onto both
                                 // rates. The change is logged even if it equals the requested
                                 // rate.
                                 _afAdapter._normalConflationInterval = gatewayInfo.ConflationInfo.ConflationIntervalList[0];
                                 _afAdapter._optionChainConflationInterval = gatewayInfo.ConflationInfo.ConflationIntervalList[0];
                                 _afAdapter.Logger.Info(string.Format("Conflation changed: Requested={0} Allowed={1}", requestedNormalRate,
                                     _afAdapter._normalConflationInterval));
                             }
                             else
                             {
                                 if (!gatewayInfo.ConflationInfo.ConflationIntervalList.Contains(requestedNormalRate))
                                 {
                                     // Picks the allowed interval nearest the requested one;
                                     // because the comparison is strict, a tie goes to the later
                                     // element. For example, with the list 100, 500, 1000 and a
                                     // request of 300: 100 against 500 is a tie (200 each), so 500
                                     // is kept; 500 against 1000 gives 200 < 700, so the result is
                                     // 500.
                                     _afAdapter._normalConflationInterval =
                                         gatewayInfo.ConflationInfo.ConflationIntervalList.Aggregate(
                                             (x, y) => Math.Abs(x - requestedNormalRate) < Math.Abs(y - requestedNormalRate) ? x : y);
                                     _afAdapter.Logger.Info(string.Format("Conflation changed: Requested={0} Allowed={1}", requestedNormalRate,
                                         _afAdapter._normalConflationInterval));
                                 }

                                 if (!gatewayInfo.ConflationInfo.ConflationIntervalList.Contains(requestedOptionChainRate))
                                 {
                                     _afAdapter._optionChainConflationInterval =
                                         gatewayInfo.ConflationInfo.ConflationIntervalList.Aggregate(
                                             (x, y) => Math.Abs(x - requestedOptionChainRate) < Math.Abs(y - requestedOptionChainRate) ? x : y);
                                     _afAdapter.Logger.Info(string.Format("Conflation changed: Requested={0} Allowed={1}", requestedOptionChainRate,
                                         _afAdapter._optionChainConflationInterval));
                                 }
                             }
                         }
                         else
                         {
                             // A failed query also disables conflation for good, since later
                             // connects skip the query.
                             _afAdapter._conflationDisabled = true;
                             _afAdapter.Logger.Info("Conflation disabled. Not supported");
                         }
                     }

                     // The string is built only when Info or Debug logging is on, although every
                     // line is written at Info level.
                     if (_afAdapter.Logger.IsInfoEnabled || _afAdapter.Logger.IsDebugEnabled)
                     {
                         StringBuilder sb = new StringBuilder();

                         sb.Append("AFConnection State: ");
                         sb.Append(_afAdapter._contentGatewayClient.State.ToString());
                         sb.Append("  to  ");
                         sb.Append(_afAdapter._contentGatewayClient.ServiceLocation);

                         _afAdapter.Logger.Info(sb.ToString());
                         sb.Clear();

                         // Host and conflation details need gatewayInfo, which is filled only when
                         // the query succeeded.
                         if (result == StatusCode.Success)
                         {

                             sb.Append("Host: ");
                             sb.Append(gatewayInfo.SystemInfo.ComputerName);
                             sb.Append("\tVersion: ");
                             sb.Append(gatewayInfo.Version);
                             sb.Append("\tSystem: ");
                             sb.Append(gatewayInfo.SystemInfo.SystemName);
                             sb.Append("\tActivMiddleware version: ");
                             sb.Append(gatewayInfo.SystemInfo.MiddlewareVersion);

                             _afAdapter.Logger.Info(sb.ToString());
                             sb.Clear();

                             sb.Append("Conflation Type List:  ");
                             foreach (ConflationType conflationType in gatewayInfo.ConflationInfo.ConflationTypeList)
                             {
                                 sb.Append(conflationType.ToString());
                                 sb.Append("  ");
                             }
                             sb.AppendLine("");

                             sb.Append("Conflation Interval List:  ");
                             foreach (int i in gatewayInfo.ConflationInfo.ConflationIntervalList ?? Enumerable.Empty<int>())
                             {
                                 sb.Append(i.ToString());
                                 sb.Append("  ");
                             }

                             sb.AppendLine("");
                             sb.Append("DynamicConflationAvailable: ");
                             sb.Append(gatewayInfo.ConflationInfo.IsDynamicConflationAvailable.ToString());

                             _afAdapter.Logger.Info(sb.ToString());
                         }
                         sb = null;
                     }

                     // The valid list is rebuilt whenever the query succeeded.
                     if (result == StatusCode.Success)
                     {
                         // The list is cleared before refilling, so it holds only the latest
                         // gateway's intervals; a null or empty gateway list leaves it empty.
                         _afAdapter.ValidConflationIntervals.Clear();
                         foreach (int i in gatewayInfo.ConflationInfo.ConflationIntervalList ?? Enumerable.Empty<int>())
                         {
                             _afAdapter.ValidConflationIntervals.Add(i);
                         }
                     }

                     // Arms the single Disconnected notice that OnConnectFailed sends on its first
                     // wrap back to index 0.
                     _oneTimeDisconnectNeeded = true;

                     ConnectionStateSubject.State = ConnectionState.Connected;
                     MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);
                 }
                 catch (Exception ex)
                 {
                     // An exception raised anywhere above is logged here and not rethrown. Any
                     // exception before the state change means observers never receive the
                     // Connected notice.
                     _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing OnConnect callback", ex);
                 }
             }

             /// <summary>
             /// Called when [connect failed].
             /// </summary>
             /// <param name="errorCode">The error code.</param>
             /// <returns></returns>
             public bool OnConnectFailed(StatusCode errorCode)
             {
                 // Returns false only for an invalid user or password, which the log marks as the
                 // end of retries; every other error code returns true.
                 _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(),
                     "Connection attempt to the streaming quotes failed with code " + errorCode);

                 // The state must be Disconnected before NextServiceIndex is read; otherwise that
                 // property would return the current index and the rotation would stall.
                 ConnectionStateSubject.State = ConnectionState.Disconnected;
                 if (StatusCode.LogonInvalidUser.Equals(errorCode) || StatusCode.LogonInvalidPassword.Equals(errorCode))
                 {
                     _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(),
                         "Invalid username / password. No further retries.");
                     // Credential failures notify observers on every failure, not only once per
                     // cycle.
                     MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);

                     return false;
                 }
                 // Any error other than the server having too many clients moves on to the next
                 // URL. For example, with three URLs, a failure at index 2 wraps to 0. If the flag
                 // is set, observers get one Disconnected notice, and later wraps stay silent
                 // until OnConnect re-arms the flag.
                 if (!StatusCode.ServerMaxClientsReached.Equals(errorCode))
                 {
                     _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(),
                         string.Format("Server error: {0}. Retry new server.", errorCode.GetEnumDescription()));
                     _serviceIndex = NextServiceIndex;
                     if (_serviceIndex == 0 && _oneTimeDisconnectNeeded)
                     {
                         _oneTimeDisconnectNeeded = false;
                         MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);
                     }
                 }
                 else
                 {
                     // When the server is busy, _serviceIndex is left unchanged, so
                     // ReconnectParameters hands back the same URL.
                     _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(),
                         string.Format("Server busy, retry same server."));
                 }

                 return true;
             }

             /// <summary>
             /// Gets the reconnect parameters.
             /// </summary>
             /// <value>The reconnect parameters.</value>
             public ConnectParameters ReconnectParameters
             {
                 get
                 {
                     // Overwrites the Url on the adapter's shared parameters object and returns
                     // that same instance, so the chosen URL is visible to anything else holding
                     // it.
                     _afAdapter._connectionParameters.Url = _afAdapter._urls[_serviceIndex];
                     _afAdapter.Logger.Debug(MethodBase.GetCurrentMethod(),
                         _afAdapter._connectionParameters.Url);
                     return _afAdapter._connectionParameters;
                 }
             }

            /// <summary>
            /// Gets the next service index.
            /// </summary>
            /// <value>The next service index.</value>
             private int NextServiceIndex
             {
                 get
                 {
                     // While Connected, the current server is kept.
                     if (ConnectionStateSubject.State == ConnectionState.Connected)
                     {
                         return _serviceIndex;
                     }
                     int newIndex = _serviceIndex + 1;
                     // Wraps around the URL list; for example, with 3 URLs, index 2 gives 3 % 3 =
                     // 0. An empty _urls list would make the modulo throw.
                     return newIndex%_afAdapter._urls.Count;
                 }
             }
        }
        
      
        #endregion
        
        
        internal enum AdapterCacheState
        {
            None,
            TypeIdentified,
            SnapshotComplete,
            Unknown
        };
    }



}
