// Stand-in for Unity's AndroidJavaClass / AndroidJavaObject: a phone host that only records and prints the calls it gets.
//
// Every method call made on a host object (Call, Call<T>, CallStatic) is printed as one line to
// Console.Out, e.g. "[PhoneHost] callJava(showBanner, 10001)", and kept (without the "[PhoneHost] "
// prefix) in AndroidJavaObject.Received (last 1000 calls). Answers: Call<bool> is false (every ad is
// "not ready"), Call<string> is "" (GetChannelId), any other T is default. The host never grants a
// reward by itself. AndroidJavaObject.AdsReady makes Call<bool> answer true; it is false by default
// and ONLY a test may set it (no game, stub or example code sets it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Set only by tests: when true, every Call&lt;bool&gt; query answers true.</summary>
        public static bool AdsReady;

        /// <summary>The calls the host received, oldest first, e.g. "callJava(showBanner, 10001)".</summary>
        public static readonly List<string> Received = new List<string>();

        private const int MaxReceived = 1000;

        private readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Receive(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Receive(methodName, args);
            return Answer<T>();
        }

        /// <summary>"currentActivity" (any AndroidJavaObject field) is the host activity; other fields are default.</summary>
        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(m_ClassName + "." + fieldName);
            }
            return Answer<T>();
        }

        public void Dispose()
        {
        }

        private static T Answer<T>()
        {
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)AdsReady;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)string.Empty;
            }
            return default(T);
        }

        private static void Receive(string methodName, object[] args)
        {
            string line = methodName + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")";
            lock (Received)
            {
                Received.Add(line);
                if (Received.Count > MaxReceived)
                {
                    Received.RemoveRange(0, Received.Count - MaxReceived);
                }
            }
            Console.Out.WriteLine("[PhoneHost] " + line);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
