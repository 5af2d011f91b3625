/*
 * Counts how many times each method is currently entered, keyed by a method id plus, for instance
 * methods, a number for the instance, in one static dictionary shared by all threads and guarded
 * by a lock. Entering raises the count, or throws when reentry is disallowed and the count is
 * already above zero; leaving lowers it and throws for a key never entered. Enter and leave calls
 * must be paired with the same instance and id. The static variants pass a null instance, so their
 * key is the bare id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace VelviNex
{
    public  class MethodReentrantAssert
    {
        public static void EntrantInstanceMethod(Object instance,string methodId,Boolean allowReentrant)
        {
            // The key is methodId plus a number of the instance's own, so each instance has its
            // own counter.
            String methodFullId = methodId;
            if (instance !=null)
            {
                // The factory runs only the first time an instance is seen, and Interlocked makes
                // numbers unique across threads, e.g. "Save" on the first instance numbered
                // becomes "Save@1".
                methodFullId += "@" + _instanceIds.GetValue(instance, key => Interlocked.Increment(ref _lastInstanceId).ToString());
            }
            
            Int32 threaded;

            // Lookup and update happen under one lock, so two threads cannot both read 0 and both
            // enter.
            lock (_methodsThreadedsMap)
            {
                if (_methodsThreadedsMap.TryGetValue(methodFullId, out threaded))
                {
                    // The flag applies only to this call: an entry with true increments even while
                    // an earlier entry made with false is still open.
                    if (allowReentrant)
                    {
                        _methodsThreadedsMap[methodFullId] = threaded + 1;
                        return;
                    }
                    else
                    {
                        // After a matching leave the count is back to 0, so a fresh non-reentrant
                        // entry passes.
                        if (threaded == 0)
                        {
                            _methodsThreadedsMap[methodFullId] = threaded + 1;
                            return;
                        }
                        else
                        {
                            // The count is left unchanged when this throws.
                            throw new InvalidOperationException("Method '" + methodId + "' not allowed reentrant, but reentrant occurred.");
                        }
                    }
                    
                }
                else
                {
                    // A first entry for a key always starts at 1, whatever the flag.
                    _methodsThreadedsMap[methodFullId] =  1;
                }
            }
        }

        /// <summary>
        /// The key is built the same way as on entry, and the table returns the instance's existing
        /// number, so both calls hit the same counter.
        /// </summary>
        public static void LeaveInstanceMethod(Object instance, String methodId)
        {
            String methodFullId = methodId;
            if (instance != null)
            {
                methodFullId += "@" + _instanceIds.GetValue(instance, key => Interlocked.Increment(ref _lastInstanceId).ToString());
            }
            Int32 threaded;
            lock (_methodsThreadedsMap)
            {
                if (_methodsThreadedsMap.TryGetValue(methodFullId, out threaded))
                {
                    // Entries are never removed, so a key left at 0 still counts as registered on
                    // later calls.
                    _methodsThreadedsMap[methodFullId] = threaded - 1;
                    return;
                }
                else
                {
                    throw new InvalidOperationException("Method '" + methodId + "' doest not registed!");

                }
            }
        }

        public static void EntrantStaticMethod(String methodId,Boolean allowReentrant)
        {
            EntrantInstanceMethod(null, methodId, allowReentrant);
        }

        public static void LeaveStaticMethod(String methodId)
        {
            LeaveInstanceMethod(null, methodId);
        }


        /// <summary>
        /// Maps the full key to its current entry count; the dictionary itself is the lock object.
        /// </summary>
        private static Dictionary<String, Int32> _methodsThreadedsMap = new Dictionary<string, int>();

        /// <summary>
        /// Numbers each instance once, by reference, and holds it only while the instance lives.
        /// </summary>
        private static ConditionalWeakTable<Object, String> _instanceIds = new ConditionalWeakTable<Object, String>();
        /// <summary>
        /// Last instance number handed out; the first instance gets 1.
        /// </summary>
        private static Int64 _lastInstanceId;
    }

}
