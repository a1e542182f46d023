/*
 * Runtime assertion helpers that throw RuntimeAssertionException when a condition is false.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    // http://referencesource.microsoft.com/#mscorlib/system/contract.cs
    public static class Ensure
    {
        public static void NotNull(object instance)
        {
            // A null instance fails with the message "unexpected NPE".
            That(() => instance != null, "unexpected NPE");
        }

        public static void That(Func<bool> condition)
        {
            That(condition, "The required condition was not met");
        }

        public static void That(Func<bool> condition, string message)
        {
            // The condition is evaluated once, here, and only a false result throws, with the
            // message passed into the exception.
            if (!condition())
            {
                throw new RuntimeAssertionException(message);
            }
        }
    }
}
