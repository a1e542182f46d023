using System.Collections.Generic;
using System.Timers;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// A class that wraps the activ client API as well as consisting of all the API callbacks for the application
    /// </summary>
    public partial class ActivFinancialAdapter
    {
        #region Structs and Classes
        /// <summary>
        /// A per-symbol cache entry holding the quote, depth of book, and response data for each
        /// symbol.
        /// </summary>
        internal class AdapterCacheItem
        {
            #region Member variables
            /// <summary>
            /// Changed only through Interlocked, so references can be added and removed from
            /// several threads. Nothing here stops the count going below zero.
            /// </summary>
            private int _refCount;
            #endregion

            internal AdapterCacheItem(string symbol)
            {
                SnapResponseBlockList = new List<ResponseBlock>();
                StreamingDataDict = new Dictionary<string, List<FieldData>>();
                ResponseKeysMap = new Dictionary<int, string>();
                // The quote starts with the cache symbol as both Security.Symbol and FpsSymbol.
                Quote = new Quote() { Security = new Security() { Symbol = symbol }, FpsSymbol = symbol };
                State = AdapterCacheState.Unknown;
                _refCount = 0;
            }

            /// <summary>
            /// A propert that gets or sets the quote
            /// </summary>
            public Quote Quote { get; set; }

            /// <summary>
            /// Gets or sets the depth of book data
            /// </summary>
            public DepthOfBook DepthOfBookData { get; set; }

            public List<ResponseBlock> SnapResponseBlockList { get; set; }

            public Dictionary<string, List<FieldData>> StreamingDataDict { get; set; }

            public AdapterCacheState State { get; set; }

            public int RefCount
            {
                get
                {
                    return _refCount;
                }
            }

            public void AddRef()
            {
                Interlocked.Increment(ref _refCount);
            }

            public void RemoveRef()
            {
                Interlocked.Decrement(ref _refCount);
            }

            public string AliasSymbol { get; set; }

            /// <summary>
            /// Holds all the response keys for all the services with activSymbol as its key
            /// </summary>
            public Dictionary<int, string> ResponseKeysMap { get; set; }
        }
        internal partial class ActivCustomReconnectPolicy : IReconnectPolicy
        {
            #region Member variables
            private ActivFinancialAdapter _afAdapter;
            private int _serviceIndex;
            private SessionModel _sessionModel;
            /// <summary>
            /// Declared with an initial value of true but not read anywhere in this class.
            /// </summary>
            private bool _oneTimeDisconnectNeeded = true;
            #endregion

            #region Constructors
            internal ActivCustomReconnectPolicy(ActivFinancialAdapter afAdapter)
            {
                _afAdapter = afAdapter;
                // The subject starts as Disconnected, so the adapter's Connect logs on; OnConnect and
                // OnBreak change the state of the same instance that observers receive.
                ConnectionStateSubject = new ConnectionStateSubject { Source = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.ConnectionSource.Quotes, State = Tellevex.Kali.Common.Abstractions.ConnectionState.Disconnected };
                _sessionModel = ClassFactory.CreateInstance<SessionModel>();
            }
            #endregion

            #region Properties
            public ConnectionStateSubject ConnectionStateSubject { get; private set; }
            public int BreakReconnectTimeout
            {
                get
                {
                    return _afAdapter._breakReconnectTimeout;
                }
            }

            public int ConnectFailedReconnectTimeout
            {
                get
                {
                    return _afAdapter._failReconnectTimeout;
                }
            }

            public string CurrentUrl
            {
                get
                {
                    // _serviceIndex is never changed in this class, so this always returns the URL
                    // at index 0.
                    return _afAdapter._urls[_serviceIndex];
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Allow specified number of failures before breaking the connection (if more then 1 url specified)
            /// </summary>
            public bool OnBreak()
            {
                _afAdapter.Logger.Debug(MethodBase.GetCurrentMethod(), "The streaming quotes connection has been broken.");
                ConnectionStateSubject.State = ConnectionState.Disconnected;
                // Notification is skipped when the messaging service has no instance, but the
                // state is still marked Disconnected.
                if (MessagingService<ConnectionStateSubject>.Instance != null)
                {
                    MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);
                }
                // Always returns true after a break. No failure count is kept here.
                return true;
            }
            #endregion
        }
        #endregion
    }
}
