using System;
using System.Threading;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// The pool every worker of this module runs on: each queued callback runs once on a .NET
    /// ThreadPool thread with the given state.
    /// </summary>
    internal static class AppThreadPool
    {
        internal static void Execute(WaitCallback callback, object state)
        {
            ThreadPool.QueueUserWorkItem(callback, state);
        }
    }
}
