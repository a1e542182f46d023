using System;
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    // Used to communicate each of the task's completed state.
    internal enum CompletionType
    {
        ConnectionError,
        TaskError,
        Success,
        Cancelled
    }

    // Now, we have an interface for accessing the connection information.
    public interface IConnectionInfo
    {
        String AppName
        {
            get;
            set;
        }
        String AppVersion
        {
            get;
            set;
        }
        String HostName
        {
            get;
            set;
        }
        String Port
        {
            get;
            set;
        }
        String SessionData
        {
            get;
            set;
        }
        /// <summary>
        /// Read-only, unlike SessionData itself.
        /// </summary>
        bool SessionDataSpecified{get;}
        /// <summary>
        /// Read-only, so the value comes from the implementation rather than being set by callers.
        /// </summary>
        String URIString
        {
            get;
        }
        String Scheme
        {
            get;
        }
    }
    // Defined an interface to represent the statistics information.
    public interface IConnectionStat
    {
        TimeSpan UpTime
        {
            get;
        }
        TimeSpan FastestResponseTime
        {
            get;
        }
        TimeSpan SlowestResponseTime
        {
            get;
        }
        TimeSpan AverageResponseTime
        {
            get;
        }
        TimeSpan LastResponseTime
        {
            get;
        }
        /// <summary>
        /// The other members are read-only, so this is the only operation on the interface.
        /// </summary>
        void SnapShot();
    }
    // Defined an interface for connection status change notification.
    public interface IConnectionStatusChanged
    {
        event EventHandler<ConnectionStatusChangedEventArgs> CxnStatusChanged;
    }
    // Defined an interface for querying logged-in info.
    internal interface ILoggedinInfo
    {
        IServerInfo ServerInfo { get; }
        List<IWireInfo> AllWireSources { get; }
        List<IWireInfo> EntitledWireSourcesInternal { get; }
        List<IWireInfo> EntitledWireSourcesExternal { get;  }
        List<ITopicCode> TopicCodes { get; }
        ISessionInfo SessionInfo { get; }
    }
    // Defined an interface for ping response.
    internal interface IPingResponse
    {
        String Message{get;}
    }
    // Defined an interface for session info.
    internal interface ISessionInfo
    {
        String SessionID{get;}
        String ServerHostName{get;}
        String ServerPort{get;}
        DateTime StartedTime{get;}
        /// <summary>
        /// LoginCompletedEventArgs carries its own ProfilesAllowed, taken from the retrieval result
        /// rather than from this value.
        /// </summary>
        uint ProfilesAllowed{get;}
        TimeSpan PingInterval{get;}
        String RequestProtocol{get;}
        TimeSpan StreamingHeartBeatExpectedInterval { get;}
    }
    // Defined an interface for concurrent tasks execution.
    internal interface ITask
    {
        void Start();
        void Stop();

        bool Begin();
        void End(CompletionType type, String typedata);
        void Cancel();

        String URL{get;}
        String PostData{get;}

        String Name{get;}
        String Description{get;}
        Object Tag{get;set;}

        bool Began{get;}
        uint UID{get;}
        String UIDString{get;}
    }
    // A delegate to receive data from a server over a streaming channel.
    internal delegate void StreamingChannelDataHandler(string rawNewLines);
    // A delegate to receive a streaming limited detector completion.
    internal delegate void StreamingLimitedDetectorCompletionHandler(bool streaming);
}
