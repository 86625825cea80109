// Stand-in for the Android platform (Mono.Android): the Java.* types PhotoTransfer uses.
using System;

namespace Java.Lang
{
    /// <summary>Base of every platform object; converts to and from string, int, bool as Xamarin's does.</summary>
    public class Object : IDisposable
    {
        internal object m_value;

        public Object()
        {
        }

        internal Object(object value)
        {
            m_value = value;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing releases nothing in this stub, whereas Xamarin's Object uses Dispose to let go
        /// of the reference to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            return m_value != null ? m_value.ToString() : base.ToString();
        }

        public static implicit operator Object(string value) { return value == null ? null : new Object(value); }
        public static implicit operator Object(int value) { return new Object(value); }
        public static implicit operator Object(long value) { return new Object(value); }
        public static implicit operator Object(bool value) { return new Object(value); }
        public static implicit operator Object(double value) { return new Object(value); }
        public static explicit operator string(Object value) { return value == null ? null : value.ToString(); }
        public static explicit operator int(Object value) { return Convert.ToInt32(value.m_value); }
        public static explicit operator long(Object value) { return Convert.ToInt64(value.m_value); }
        public static explicit operator bool(Object value) { return Convert.ToBoolean(value.m_value); }
        public static explicit operator double(Object value) { return Convert.ToDouble(value.m_value); }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>An error of the Java runtime (no Java.Lang.Exception), as the bitmap decoder throws when memory runs out.</summary>
    public class OutOfMemoryError : System.Exception
    {
    }

    public class Thread : Object
    {
        private readonly Action m_action;

        public Thread(Action action)
        {
            m_action = action;
        }

        public void Start()
        {
            new System.Threading.Thread(() => m_action()) { IsBackground = true }.Start();
        }

        public static void Sleep(long milliseconds)
        {
            System.Threading.Thread.Sleep((int)milliseconds);
        }
    }

    /// <summary>Memory figures, taken from the .NET garbage collector.</summary>
    public class Runtime : Object
    {
        private static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime() { return s_runtime; }

        public long TotalMemory() { return GC.GetGCMemoryInfo().HeapSizeBytes; }

        public long MaxMemory() { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }

        public long FreeMemory() { return Math.Max(0, TotalMemory() - GC.GetTotalMemory(false)); }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        private readonly DateTime m_date;

        public Date(long milliseconds)
        {
            m_date = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
        }

        public string ToLocaleString() { return m_date.ToString(); }
    }

    public class BitSet : Java.Lang.Object
    {
        private readonly System.Collections.Generic.SortedSet<int> m_bits = new System.Collections.Generic.SortedSet<int>();

        /// <summary>
        /// A negative index is stored here, while Java's BitSet throws IndexOutOfBoundsException
        /// for it; Get also accepts one.
        /// </summary>
        public void Set(int index) { m_bits.Add(index); }

        public bool Get(int index) { return m_bits.Contains(index); }
    }
}

namespace Org.Json
{
    /// <summary>Holds the namespace the app imports; the app calls none of its members.</summary>
    public class JSONObject : Java.Lang.Object
    {
    }
}
