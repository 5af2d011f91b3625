/*
 * A thread-safe first-in, first-out queue of reference items, split between a primary list capped
 * at the limit and an overflow list. Each item that enters the primary list releases the semaphore
 * once, so its count follows the primary items that are ready. The Semaphore property lets callers
 * wait for those releases. PopItem takes the front item and, when the primary list runs low,
 * promotes the oldest overflow item. Every list access is locked on the instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VelviNex
{
    public class SemaphoreDoubleCache<T> : IDisposable where T : class
    {
        private readonly int _maxSemaphore;
        private readonly List<T> _firstCache;
        private readonly List<T> _secondCache;
        private readonly Semaphore _semaphore;
        private bool _disposed;

        public SemaphoreDoubleCache(int maxSemaphore = 63)
        {
            _maxSemaphore = maxSemaphore;
            // Starts at zero so a wait blocks until the first push, with a maximum one above the
            // limit, 64 with the default.
            _semaphore = new Semaphore(0, maxSemaphore + 1);
            _firstCache = new List<T>();
            _secondCache = new List<T>();
        }

        ~SemaphoreDoubleCache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Lists are cleared only on an explicit Dispose; the finalizer path skips managed
                // state and disposes only the semaphore.
                _firstCache.Clear();
                _secondCache.Clear();
            }
            _semaphore.Dispose();
            _disposed = true;
        }

        public Semaphore Semaphore
        {
            get
            {
                return _semaphore;
            }
        }

        public int GetRemainCount()
        {
            lock (this)
            {
                int count = _firstCache.Count;
                count += _secondCache.Count;
                return count;
            }
        }

        public void PushItem(T t)
        {
            lock (this)
            {
                // Items past the limit wait in the overflow list without a release; they get one
                // when PopItem promotes them.
                if (_firstCache.Count < _maxSemaphore)
                {
                    _firstCache.Add(t);
                    _semaphore.Release();
                }
                else
                {
                    _secondCache.Add(t);
                }
            }
        }

        /// <summary>
        /// Scans both lists with Equals, so cost grows with the item count; on a match nothing is
        /// added and the stored item comes back.
        /// </summary>
        public bool PushItemNotExists(T t, out T existsItem)
        {
            lock (this)
            {
                foreach (var item in _firstCache)
                {
                    if (item.Equals(t))
                    {
                        existsItem = item;
                        return false;
                    }
                }
                foreach (var item in _secondCache)
                {
                    if (item.Equals(t))
                    {
                        existsItem = item;
                        return false;
                    }
                }
                if (_firstCache.Count < _maxSemaphore)
                {
                    _firstCache.Add(t);
                    _semaphore.Release();
                }
                else
                {
                    _secondCache.Add(t);
                }
                // A new item reports null through existsItem because T is a class.
                existsItem = default(T);
                return true;
            }
        }

        public T PopItem()
        {
            // Refill threshold, half the limit but at least 1, for example 63 / 2 = 31 with the
            // default; a pop that leaves fewer than 31 primary items moves one secondary item up.
            int refillThreshold = Math.Max(_maxSemaphore / 2, 1);
            T t = default(T);
            lock (this)
            {
                // An empty primary list returns null, even when overflow items remain.
                if (_firstCache.Count > 0)
                {
                    t = _firstCache[0];
                    _firstCache.RemoveAt(0);
                    if (_firstCache.Count < refillThreshold && _secondCache.Count > 0)
                    {
                        // The oldest overflow item goes to the end of the primary list, keeping
                        // order, and its release matches the new primary item.
                        T addTo = _secondCache[0];
                        _secondCache.RemoveAt(0);
                        _firstCache.Add(addTo);
                        _semaphore.Release();
                    }
                }
            }
            return t;
        }
    }
}
