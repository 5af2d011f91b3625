/*
 * Runs a producer on the main thread and a consumer thread over one shared cache: Main pushes
 * ItemCount strings twenty milliseconds apart, while Consume takes one semaphore signal before
 * each pop and times its whole loop. Main joins the consumer before it reads the remaining count
 * and disposes the cache.
 */
using System;
using System.Threading;
using VelviNex;

namespace Example
{
    /// <summary>
    /// A producer pushes work items while a guarded consumer thread waits on the cache's semaphore and pops them.
    /// </summary>
    public static class Program
    {
        private const Int32 ItemCount = 5;

        private static readonly SemaphoreDoubleCache<String> _cache = new SemaphoreDoubleCache<String>();

        public static void Main()
        {
            Thread consumer = new Thread(Consume);
            consumer.Start();

            for (Int32 i = 1; i <= ItemCount; i++)
            {
                String item = "work item " + i;
                Console.WriteLine("pushing " + item);
                _cache.PushItem(item);
                Thread.Sleep(20);
            }

            // Joining first keeps Dispose from running while the consumer may still be waiting on
            // the semaphore.
            consumer.Join();
            Console.WriteLine("items left: " + _cache.GetRemainCount());
            _cache.Dispose();
        }

        private static void Consume()
        {
            MethodReentrantAssert.EntrantStaticMethod("Program.Consume", false);
            PerformanceCounter.Set();
            for (Int32 i = 0; i < ItemCount; i++)
            {
                // Each push releases a signal, so waiting here before each pop keeps the consumer
                // from popping ahead of the producer.
                _cache.Semaphore.WaitOne();
                Console.WriteLine("popped " + _cache.PopItem());
            }
            Console.WriteLine("consumer took " + PerformanceCounter.Get() + " ms");
            MethodReentrantAssert.LeaveStaticMethod("Program.Consume");
        }
    }
}
