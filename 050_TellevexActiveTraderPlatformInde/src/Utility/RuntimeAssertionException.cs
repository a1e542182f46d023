/*
 * Exception type thrown by Ensure when a checked condition fails; it offers the three standard
 * constructors and is marked serializable.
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

        public RuntimeAssertionException(string message)
            : base(message)
        {
        }

        public RuntimeAssertionException(string message, Exception inner)
            : base(message, inner)
        {
        }


    }
}
