/*
 * Builds identifiers from the process id, the process start ticks, the app-domain id and a counter
 * raised under a lock, so successive calls on one instance differ.
 */
using System;
using System.Diagnostics;

namespace O2Lib
{
    class GlobalIdFactory
    {
        readonly object sharedLock = new object();
        long prevId = 0;

        public string Create()
        {
            lock (this.sharedLock)
            using (var p = Process.GetCurrentProcess())
            {
                var d = AppDomain.CurrentDomain.Id;
                this.prevId = (this.prevId + 1);

                return string.Format("{0}.{1}.{2}.{4}", p.Id, p.StartTime.Ticks, d, AppDomain.CurrentDomain.Id, prevId);
            }
        }
    }
}
