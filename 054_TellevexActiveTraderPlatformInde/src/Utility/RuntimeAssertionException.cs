/*
 * Declares a serializable exception type that adds no members to System.Exception, so callers can
 * catch it by type alone.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;

    [Serializable]
    public class RuntimeAssertionException : Exception
    {
        public RuntimeAssertionException()
        {
        }

        public RuntimeAssertionException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception is passed to the base class, which exposes it as InnerException.
        /// </summary>
        public RuntimeAssertionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
