/*
 * Refused becomes true once KeepOutForTest has run, and stays true except while at least one scope
 * returned by AllowForTest is still undisposed; open scopes are counted, so they may overlap or
 * nest.
 */
using System;
using System.Threading;

namespace PadForge.Common.Input.Peripherals
{
    internal static class RealTouchSenseAccess
    {
        private static int s_keptOut;
        private static int s_allowed;

        internal static bool Refused
        {
            get
            {
                return Volatile.Read(ref s_keptOut) != 0
                    && Volatile.Read(ref s_allowed) == 0;
            }
        }

        internal static void KeepOutForTest()
        {
            Volatile.Write(ref s_keptOut, 1);
        }

        internal static IDisposable AllowForTest()
        {
            Interlocked.Increment(ref s_allowed);
            return new Scope();
        }

        private sealed class Scope : IDisposable
        {
            private int _done;

            public void Dispose()
            {
                // The exchange turns a second Dispose into a no-op, so each scope lowers the count
                // only once.
                if (Interlocked.Exchange(ref _done, 1) == 0)
                    Interlocked.Decrement(ref s_allowed);
            }
        }
    }
}
