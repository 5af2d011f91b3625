/*
 * Tests PerformanceCounter's four timing slots. Set and Set1 to Set3 each record a start, and Get
 * and Get1 to Get3 return the whole milliseconds elapsed since the matching start. Starts are per
 * thread, so a Set on another thread leaves this thread's reading alone.
 */
using System;
using System.Threading;
using Xunit;

namespace VelviNex.Tests
{
    /// <summary>
    /// Lower bounds only: the machines these run on are noisy.
    /// </summary>
    public class PerformanceCounterTests
    {
        [Fact]
        public void GetReadsAtLeastTheTimeSleptSinceSet()
        {
            PerformanceCounter.Set();
            Thread.Sleep(50);
            Int32 elapsed = PerformanceCounter.Get();
            // The wide upper bound tolerates slow machines but still rejects a negative or wildly
            // large reading.
            Assert.InRange(elapsed, 50, 60000);
        }

        [Fact]
        public void TheFourSlotsAreIndependent()
        {
            PerformanceCounter.Set();
            Thread.Sleep(40);
            PerformanceCounter.Set1();
            Thread.Sleep(40);
            PerformanceCounter.Set2();
            Thread.Sleep(40);
            PerformanceCounter.Set3();
            Thread.Sleep(40);

            // Read the latest start first, so that each earlier slot must read at least 40 ms more.
            Int32 elapsed3 = PerformanceCounter.Get3();
            Int32 elapsed2 = PerformanceCounter.Get2();
            Int32 elapsed1 = PerformanceCounter.Get1();
            Int32 elapsed0 = PerformanceCounter.Get();
            Assert.True(elapsed3 >= 40, "Get3 read " + elapsed3);
            // The margin is 39 and not 40, which absorbs the truncation of each reading to whole
            // milliseconds.
            Assert.True(elapsed2 >= elapsed3 + 39, "Get2 read " + elapsed2 + ", Get3 " + elapsed3);
            Assert.True(elapsed1 >= elapsed2 + 39, "Get1 read " + elapsed1 + ", Get2 " + elapsed2);
            Assert.True(elapsed0 >= elapsed1 + 39, "Get read " + elapsed0 + ", Get1 " + elapsed1);
        }

        [Fact]
        public void SetOnAnotherThreadDoesNotMoveThisThreadsStart()
        {
            PerformanceCounter.Set();
            Thread.Sleep(50);
            Thread other = new Thread(() => PerformanceCounter.Set());
            other.Start();
            other.Join();
            // If the other thread's Set had moved a shared start, this reading would be near zero
            // instead of at least 50.
            Assert.True(PerformanceCounter.Get() >= 50);
        }
    }
}
