/*
 * Precondition checks that throw RuntimeAssertionException when a lazily evaluated condition is
 * false, with either a supplied message or a default one.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;

    public static class Ensure
    {
        public static void NotNull(object instance)
        {
            Ensure.That(() => instance != null, "unexpected NPE");
        }

        public static void That(Func<bool> condition)
        {
            Ensure.That(condition, "The required condition was not met");
        }

        public static void That(Func<bool> condition, string message)
        {
            // The condition is evaluated exactly once, here, so callers can pass checks that are
            // costly or have side effects.
            if (!condition())
            {
                throw new RuntimeAssertionException(message);
            }
        }
    }
}
