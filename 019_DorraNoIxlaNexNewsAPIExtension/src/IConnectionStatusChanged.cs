/*
 * Lets a class publish connection state changes as ConnectionStatusChangedEventArgs.
 */
using System;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IConnectionStatusChanged
    {
        event System.EventHandler<ConnectionStatusChangedEventArgs> CxnStatusChanged;
    }
}
