// Stand-in for small Unity parts: legacy Analytics (records events), Profiler (no-op), FormerlySerializedAs, UnityWebRequest (its progress).
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, InvalidData }

    public static class Analytics
    {
        public static readonly List<(string Name, IDictionary<string, object> Data)> Events = new List<(string, IDictionary<string, object>)>();

        static Analytics()
        {
            Engine.Resetting += () => Events.Clear();
        }

        /// <summary>
        /// Always returns Ok and records a copy of the data, where Unity's legacy Analytics can
        /// return NotInitialized or AnalyticsDisabled instead.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>());
            Events.Add((customEventName, data));
            Debug.Log($"Analytics.CustomEvent: {customEventName} {string.Join(", ", data)}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public float downloadProgress;
    }
}
