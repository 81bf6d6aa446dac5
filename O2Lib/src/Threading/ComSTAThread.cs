/*
 * Holds one process-wide WpfThread in a static field. Start creates it and throws if it already
 * exists, GetThread throws before Start, and Shutdown forwards to it. Shutdown leaves the field
 * set, so Start cannot run again.
 */
using System;
using FrozenLib.Threading;

namespace O2Lib.Threading
{
    public class ComSTAThread
    {
        private static WpfThread thread;

        public static void Start()
        {
            if (thread != null)
                throw new InvalidOperationException();

            thread = WpfThread.Create();
        }

        public static void Shutdown()
        {
            thread.Shutdown();
        }

        public static IAsyncThread GetThread()
        {
            if (thread == null)
                throw new InvalidOperationException();

            return thread;
        }
    }
}
