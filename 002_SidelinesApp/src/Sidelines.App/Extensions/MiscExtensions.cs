/*
 * Reads a stopwatch's elapsed milliseconds and then stops it, taking the reading before Stop.
 */
using System.Diagnostics;

namespace Sidelines.App.Extensions
{
    public static class MiscExtensions
    {
        public static long GetElapsedAndDispose(this Stopwatch stopwatch)
        {
            var elapsed = stopwatch.ElapsedMilliseconds;
            stopwatch.Stop();
            return elapsed;
        }
    }
}
