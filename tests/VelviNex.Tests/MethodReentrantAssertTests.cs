/*
 * Tests the reentrancy guard through its static and instance forms. A second entry without
 * allowReentrant throws InvalidOperationException, and a matching leave frees the key. Leaving a
 * key that was never entered throws. A static entry keys on the method id alone, and an instance
 * entry keys on the object as well.
 */
using System;
using Xunit;

namespace VelviNex.Tests
{
    /// <summary>
    /// The guard's map is process-wide, so each test uses method ids of its own.
    /// </summary>
    public class MethodReentrantAssertTests
    {
        [Fact]
        public void NestedEntryThrowsAndMatchedLeaveLetsTheNextEntryPass()
        {
            Object instance = new Object();
            MethodReentrantAssert.EntrantInstanceMethod(instance, "Nested", false);
            // The failed entry leaves nothing behind, because the single leave that follows is
            // enough for the next entry to pass.
            Assert.Throws<InvalidOperationException>(() => MethodReentrantAssert.EntrantInstanceMethod(instance, "Nested", false));
            MethodReentrantAssert.LeaveInstanceMethod(instance, "Nested");

            MethodReentrantAssert.EntrantInstanceMethod(instance, "Nested", false);
            MethodReentrantAssert.LeaveInstanceMethod(instance, "Nested");
        }

        [Fact]
        public void AllowReentrantLetsEntriesNest()
        {
            MethodReentrantAssert.EntrantStaticMethod("Reentrant", true);
            MethodReentrantAssert.EntrantStaticMethod("Reentrant", true);
            MethodReentrantAssert.EntrantStaticMethod("Reentrant", true);
            // Earlier entries allowed nesting, but an entry that does not allow it still throws
            // while the key is held.
            Assert.Throws<InvalidOperationException>(() => MethodReentrantAssert.EntrantStaticMethod("Reentrant", false));
        }

        [Fact]
        public void LeaveOfAKeyNeverEnteredThrows()
        {
            Assert.Throws<InvalidOperationException>(() => MethodReentrantAssert.LeaveStaticMethod("NeverEntered"));
            Assert.Throws<InvalidOperationException>(() => MethodReentrantAssert.LeaveInstanceMethod(new Object(), "NeverEntered"));
        }

        [Fact]
        public void StaticFormsKeyOnTheMethodIdAlone()
        {
            MethodReentrantAssert.EntrantStaticMethod("Keyed", false);
            // A null instance keys the same as a static entry, so it collides with the static
            // entry that is already held.
            Assert.Throws<InvalidOperationException>(() => MethodReentrantAssert.EntrantInstanceMethod(null, "Keyed", false));

            // An instance entry keys on the instance too, so it does not meet the static one.
            MethodReentrantAssert.EntrantInstanceMethod(new Object(), "Keyed", false);
            MethodReentrantAssert.LeaveStaticMethod("Keyed");
            // Leaving the static key frees it for a fresh static entry, even though the instance
            // entry for the same id is still held.
            MethodReentrantAssert.EntrantStaticMethod("Keyed", false);
        }
    }
}
