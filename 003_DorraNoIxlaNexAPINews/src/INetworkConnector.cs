using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Internal contract for opening a connection to the IxlaNex server; the outcome arrives
    /// through Completed rather than a return value.
    /// </summary>
    internal interface INetworkConnector
    {
        // start or cancel a connection request 
        void ConnectAsyn(object userToken);
        void Cancel();

        // event for callback
        event EventHandler<NetworkConnectorCompletionEventArgs> Completed;
    }
}
