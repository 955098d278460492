// Stand-in for Unity's UnityEngine.Assertions.Assert: a failed assertion is logged as an error (Unity's default raiseExceptions = false), nothing is thrown.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        private readonly string m_userMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_userMessage = userMessage; }
        public override string Message { get { return m_userMessage != null ? base.Message + "\n" + m_userMessage : base.Message; } }
    }

    /// <summary>
    /// Every check runs in every build. Unity marks these methods conditional on UNITY_ASSERTIONS,
    /// so calls are dropped from builds without that symbol.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = false;

        private static void Fail(string message, string userMessage)
        {
            var e = new AssertionException("Assertion failed. " + message, userMessage);
            if (raiseExceptions) throw e;
            Debug.LogError(e.Message);
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { IsNull(value, null); }
        public static void IsNull(object value, string message) { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { IsNotNull(value, null); }
        public static void IsNotNull(object value, string message) { if (IsNullLike(value)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!AreSame(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (AreSame(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
        public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, 0.00001f, null); }
        public static void AreApproximatelyEqual(float expected, float actual, string message) { AreApproximatelyEqual(expected, actual, 0.00001f, message); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { AreApproximatelyEqual(expected, actual, tolerance, null); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotApproximatelyEqual(float expected, float actual) { AreNotApproximatelyEqual(expected, actual, 0.00001f, null); }
        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) <= tolerance) Fail("Values are too close.\nExpected: " + expected + " != " + actual, message);
        }

        private static bool IsNullLike(object value) { return value is Object o ? o == null : value == null; }
        private static bool AreSame<T>(T a, T b)
        {
            if (a is Object || b is Object) return (a as Object) == (b as Object);
            return EqualityComparer<T>.Default.Equals(a, b);
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; private set; }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Profiling
{
    /// <summary>
    /// BeginSample and EndSample record nothing, and setting enabled changes nothing. The memory
    /// queries all return the managed heap size from GC.GetTotalMemory rather than Unity's
    /// allocator figures, and GetRuntimeMemorySizeLong gives 0.
    /// </summary>
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool supported { get { return false; } }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetMonoHeapSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetRuntimeMemorySizeLong(Object o) { return 0; }
    }
}
