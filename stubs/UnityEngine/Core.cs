// Stand-in for the Unity engine: Time, Debug, Application, Input, Screen, LayerMask, field attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; } = Engine.Step;
        /// <summary>
        /// Read-only here and tied to the engine step, while Unity lets scripts set fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get { return Engine.Step; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static bool s_InCallback;

        // Engine.Reset starts a new run of the program: its log listeners are gone.
        internal static void ClearLogListeners()
        {
            logMessageReceived = null;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InCallback)
            {
                return;
            }
            s_InCallback = true;
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Exception] (in log callback) " + e.GetType().FullName + ": " + e.Message);
                Console.Out.Flush();
            }
            finally
            {
                s_InCallback = false;
            }
        }
    }

    // Prints "[Log] text" etc. to Console.Out and raises Application.logMessageReceived.
    public static class Debug
    {
        private static void Write(LogType type, string text, string stackTrace)
        {
            string tag = type == LogType.Log ? "Log" : type.ToString();
            Console.Out.WriteLine("[" + tag + "] " + text);
            Console.Out.Flush();
            Application.RaiseLog(text, stackTrace, type);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static string Trace()
        {
            return new System.Diagnostics.StackTrace(2, false).ToString();
        }

        public static void Log(object message) { Write(LogType.Log, Text(message), Trace()); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), Trace()); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), Trace()); }

        // Drops the reflection frames of the engine's message call.
        private static string CleanStack(string stack)
        {
            if (string.IsNullOrEmpty(stack))
            {
                return "";
            }
            List<string> lines = new List<string>();
            foreach (string line in stack.Split('\n'))
            {
                if (!line.Contains("InvokeStub_") && !line.Contains("System.Reflection.") && !line.Contains("UnityEngine.Engine.Call("))
                {
                    lines.Add(line.TrimEnd('\r'));
                }
            }
            return string.Join("\n", lines);
        }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().FullName + ": " + exception.Message;
            string stack = CleanStack(exception.StackTrace);
            Console.Out.WriteLine("[Exception] " + condition);
            if (stack.Length > 0)
            {
                Console.Out.WriteLine(stack);
            }
            Console.Out.Flush();
            Application.RaiseLog(condition, stack, LogType.Exception);
        }
    }

    public static class Input
    {
        // Settable in the stand-in: the start sets it while the joystick is held.
        public static bool anyKey { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1080 by 1920 in this stub, whereas Unity reports the real screen or window size
        /// in pixels.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        private static int s_Next = 8;

        // Each new name gets the next free layer number (8, 9, ...), up to 31.
        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            lock (s_Layers)
            {
                // Unity returns -1 for a name that is not set up as a layer in the project; this
                // stub assigns a layer to it instead, so a misspelled name still gives a valid
                // layer.
                if (!s_Layers.TryGetValue(layerName, out int layer))
                {
                    if (s_Next > 31)
                    {
                        return -1;
                    }
                    layer = s_Next++;
                    s_Layers[layerName] = layer;
                }
                return layer;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
