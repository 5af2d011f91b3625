/*
 * Measures elapsed milliseconds with the Windows high-resolution counter. The static constructor
 * reads the counter frequency once; four independent Set/Get pairs each store a start count in
 * their own thread-local slot and convert the later delta into milliseconds. Set must run on the
 * same thread before its Get, since slots are per thread; this also keeps concurrent threads from
 * disturbing each other. The numbered pairs let timings overlap or nest without overwriting one
 * slot.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace VelviNex
{
    public class PerformanceCounter
    {
        static PerformanceCounter()
        {
            // The frequency, in counts per second, is read once here and reused by every Get; the
            // returned success flag is ignored.
            NativeMethods.QueryPerformanceFrequency(out _sysPerformanceFrequence);
        }

        public static void Set()
        {
            Int64 performanceCounter;
            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            // Only the calling thread's slot is overwritten.
            PerformanceCounter._tlsPerformanceCounter0.Value = performanceCounter;
        }

        public static Int32 Get()
        {
            Int64 performanceCounter;

            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            // Get leaves the start value alone, so repeated calls give cumulative times from the
            // same Set.
            Int64 elapsed = performanceCounter - _tlsPerformanceCounter0.Value;
            // Example: a delta of 5,000,000 counts at 10,000,000 counts per second gives 0.5 s,
            // which is 500 ms.
            // The cast truncates toward zero, so 0.9 ms reads as 0.
            return (Int32)(elapsed / (Double)_sysPerformanceFrequence * 1000.0);
        }

        public static void Set1()
        {
            Int64 performanceCounter;
            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            PerformanceCounter._tlsPerformanceCounter1.Value = performanceCounter;
        }

        public static Int32 Get1()
        {
            Int64 performanceCounter;

            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            Int64 elapsed = performanceCounter - PerformanceCounter._tlsPerformanceCounter1.Value;
            // An Int32 holds up to 2,147,483,647 ms, about 24.8 days of elapsed time.
            return (Int32)(elapsed / (Double)_sysPerformanceFrequence * 1000.0);
        }

        public static void Set2()
        {
            Int64 performanceCounter;
            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            PerformanceCounter._tlsPerformanceCounter2.Value = performanceCounter;
        }

        public static Int32 Get2()
        {
            Int64 performanceCounter;

            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            Int64 elapsed = performanceCounter - PerformanceCounter._tlsPerformanceCounter2.Value;
            return (Int32)(elapsed / (Double)_sysPerformanceFrequence * 1000.0);
        }

        public static void Set3()
        {
            Int64 performanceCounter;
            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            PerformanceCounter._tlsPerformanceCounter3.Value = performanceCounter;
        }

        public static Int32 Get3()
        {
            Int64 performanceCounter;

            NativeMethods.QueryPerformanceCounter(out performanceCounter);
            Int64 elapsed = performanceCounter - PerformanceCounter._tlsPerformanceCounter3.Value;
            return (Int32)(elapsed / (Double)_sysPerformanceFrequence * 1000.0);
        }

        /// <summary>
        /// The factory yields 0, so a Get with no prior Set on that thread measures from counter
        /// value 0.
        /// </summary>
        private static ThreadLocal<Int64> _tlsPerformanceCounter0 = new ThreadLocal<Int64>(()=>{return 0;});
        private static ThreadLocal<Int64> _tlsPerformanceCounter1 = new ThreadLocal<Int64>(() => { return 0; });
        private static ThreadLocal<Int64> _tlsPerformanceCounter2 = new ThreadLocal<Int64>(() => { return 0; });
        private static ThreadLocal<Int64> _tlsPerformanceCounter3 = new ThreadLocal<Int64>(() => { return 0; });
        /// <summary>
        /// Counts per second, filled in by the static constructor.
        /// </summary>
        private static Int64 _sysPerformanceFrequence ;
    }

    /// <summary>
    /// Both imports write their value through the out parameter and return a success flag.
    /// </summary>
    static class NativeMethods
    {
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool QueryPerformanceCounter(out Int64 lpPerformanceCount);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool QueryPerformanceFrequency(out Int64 frequency);
    }
}
