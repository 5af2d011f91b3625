/*
 * Tests SemaphoreDoubleCache, which holds a primary list capped by a limit and an overflow list.
 * Each push that lands in the primary list releases one signal on Semaphore, and overflow items
 * wait unsignalled. A pop that leaves the primary list below half the limit, or empty, moves the
 * oldest overflow item up with a signal of its own. TakeSignals counts the outstanding signals by
 * draining them, so each later count sees only new releases.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace VelviNex.Tests
{
    public class SemaphoreDoubleCacheTests
    {
        /// <summary>
        /// WaitOne(0) never blocks, so the loop stops at the first missing signal, and every signal
        /// it counted is consumed.
        /// </summary>
        private static Int32 TakeSignals(SemaphoreDoubleCache<String> cache)
        {
            Int32 signals = 0;
            while (cache.Semaphore.WaitOne(0))
            {
                signals++;
            }
            return signals;
        }

        [Fact]
        public void ConsumerWaitingOnTheSemaphoreGetsEveryItemInOrder()
        {
            SemaphoreDoubleCache<String> cache = new SemaphoreDoubleCache<String>();
            List<String> popped = new List<String>();
            Thread consumer = new Thread(() =>
            {
                for (Int32 i = 0; i < 100; i++)
                {
                    // The timeout turns a lost signal into a short popped list and a failed assert
                    // instead of a test that hangs.
                    if (!cache.Semaphore.WaitOne(10000))
                    {
                        break;
                    }
                    // popped is only read after Join, so this list needs no lock.
                    popped.Add(cache.PopItem());
                }
            });
            consumer.Start();
            List<String> pushed = new List<String>();
            for (Int32 i = 0; i < 100; i++)
            {
                pushed.Add("item" + i);
                cache.PushItem("item" + i);
            }
            consumer.Join();

            Assert.Equal(pushed, popped);
            Assert.Equal(0, cache.GetRemainCount());
            cache.Dispose();
            // Dispose disposes the semaphore, so any wait on it afterwards throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => cache.Semaphore.WaitOne(0));
        }

        [Fact]
        public void OverflowWaitsUnsignalledAndMovesUpWithItsOwnSignal()
        {
            using (SemaphoreDoubleCache<String> cache = new SemaphoreDoubleCache<String>(4))
            {
                for (Int32 i = 1; i <= 6; i++)
                {
                    cache.PushItem("item" + i);
                }
                Assert.Equal(6, cache.GetRemainCount());
                // Only the four items that fit under the limit were signalled, while item5 and
                // item6 sit in overflow without a signal.
                Assert.Equal(4, TakeSignals(cache));

                // The third pop leaves one primary item, below half of 4, so item5 moves up.
                Assert.Equal("item1", cache.PopItem());
                Assert.Equal("item2", cache.PopItem());
                // Two primary items remain, which is not below half of 4, so nothing has moved up
                // and no new signal exists.
                Assert.Equal(0, TakeSignals(cache));
                Assert.Equal("item3", cache.PopItem());
                Assert.Equal(1, TakeSignals(cache));
                // Three remain: item4 and item5 in the primary list, and item6 in overflow.
                Assert.Equal(3, cache.GetRemainCount());

                Assert.Equal("item4", cache.PopItem());
                // Popping item4 leaves one primary item, so item6 moves up and brings one signal.
                Assert.Equal(1, TakeSignals(cache));
                Assert.Equal("item5", cache.PopItem());
                Assert.Equal("item6", cache.PopItem());
                // An empty cache returns null rather than throwing or blocking.
                Assert.Null(cache.PopItem());
                Assert.Equal(0, cache.GetRemainCount());
            }

            // With a limit of 1 the overflow item still moves up when the primary list drains.
            using (SemaphoreDoubleCache<String> cache = new SemaphoreDoubleCache<String>(1))
            {
                cache.PushItem("first");
                cache.PushItem("second");
                Assert.Equal("first", cache.PopItem());
                // One signal comes from pushing first, and one from second moving up.
                Assert.Equal(2, TakeSignals(cache));
                Assert.Equal("second", cache.PopItem());
            }
        }

        [Fact]
        public void PushItemNotExistsRefusesAnItemEqualToOneInEitherList()
        {
            using (SemaphoreDoubleCache<String> cache = new SemaphoreDoubleCache<String>(1))
            {
                String primary = "alpha";
                String overflow = "beta";
                String existsItem;
                Assert.True(cache.PushItemNotExists(primary, out existsItem));
                Assert.Null(existsItem);
                Assert.True(cache.PushItemNotExists(overflow, out existsItem));

                // new String builds a separate object that is equal to "alpha", so the refusal
                // comes from equality and not from reference identity, and existsItem returns the
                // stored instance.
                Assert.False(cache.PushItemNotExists(new String("alpha".ToCharArray()), out existsItem));
                Assert.Same(primary, existsItem);
                // The lookup also covers the overflow list.
                Assert.False(cache.PushItemNotExists(new String("beta".ToCharArray()), out existsItem));
                Assert.Same(overflow, existsItem);
                Assert.Equal(2, cache.GetRemainCount());
                // Only alpha was signalled: beta went to overflow, and the refused pushes added
                // neither items nor signals.
                Assert.Equal(1, TakeSignals(cache));
            }
        }
    }
}
