/*
 * Returns true only while the managed heap, measured after forcing a full garbage collection, is
 * below 3 GiB, that is 3,221,225,472 bytes.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    internal static class CacheTools
    {
        internal static bool CheckCacheUsage()
        {
            long gcTotalMemory = GC.GetTotalMemory(forceFullCollection: true);
            if (gcTotalMemory < 3L * 1024 * 1024 * 1024)
            {
                return true;
            }
            return false;
        }
    }
}
