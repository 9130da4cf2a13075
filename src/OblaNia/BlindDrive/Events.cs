/*
 * Builds named analytics events whose parameters are collected in a dictionary and sent through
 * Unity Analytics.
 */
using System.Collections.Generic;

namespace OblaNia.BlindDrive {
    /// <summary>
    /// The analytics events. Each read starts a fresh event: add its parameters with Param, then Send.
    /// </summary>
    public static class Events {
        public static AnalyticsEvent GameOver { get { return new AnalyticsEvent("gameOver"); } }
        public static AnalyticsEvent Hit { get { return new AnalyticsEvent("hit"); } }
        public static AnalyticsEvent Soundcheck { get { return new AnalyticsEvent("soundcheck"); } }
        public static AnalyticsEvent Headphones { get { return new AnalyticsEvent("headphones"); } }
        public static AnalyticsEvent Controller { get { return new AnalyticsEvent("controller"); } }
    }

    public class AnalyticsEvent {
        private readonly string _name;
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public AnalyticsEvent(string name) {
            _name = name;
        }

        public AnalyticsEvent Param(string name, object value) {
            // A repeated name overwrites the earlier value. Returning the event lets calls chain
            // into Send.
            _params[name] = value;
            return this;
        }

        public void Send() {
            // Every call sends the same parameter dictionary again.
            UnityEngine.Analytics.Analytics.CustomEvent(_name, _params);
        }
    }
}
