// Stand-in for the Unity engine (Debug, Application, UnityException) and the device/service stand-ins Handheld.Vibrate and Analytics.CustomEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Every line goes to EngineHost.Output (or the console when nobody listens).</summary>
    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => EngineHost.Print("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => EngineHost.Print("Error: " + (message?.ToString() ?? "Null"));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => EngineHost.Print("Exception: " + exception);
    }

    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>Tells the host (EngineHost.QuitRequested); the host decides when to stop.</summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>Device stand-in: a vibration is a "vibrate" line in the output.</summary>
    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("vibrate");
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary>Service stand-in: each event is one output line, "analytics: name {k=v, ...}".</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var pairs = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            EngineHost.Print("analytics: " + customEventName + " {" + pairs + "}");
            return AnalyticsResult.Ok;
        }
    }
}
