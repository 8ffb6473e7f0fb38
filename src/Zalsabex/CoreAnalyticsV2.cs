using System;
using System.Collections.Generic;
using Zalsabex.Analytics;

namespace Zalsabex
{
    /// <summary>
    /// Hands one event, by name with its fields, from a part that knows no analytics types (the
    /// migration canary) to the process's analytics. False when no analytics is running.
    /// </summary>
    public static class CoreAnalyticsV2
    {
        public static bool TryReport(string eventName, IReadOnlyDictionary<string, object> fields)
        {
            var analytics = EventManager.Instance;
            if (analytics == null)
                return false;
            var ev = new Event { Type = eventName };
            foreach (var kv in fields)
                ev.Properties[kv.Key] = _Value(kv.Value);
            analytics.Report(ev);
            return true;
        }

        static PropertyValue _Value(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case int i: return i;
                case long l: return l;
                case double d: return d;
                case DateTime dt: return dt;
                default: return value.ToString();
            }
        }
    }
}
