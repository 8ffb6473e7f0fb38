using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models
{
    // Pure decisions behind the console's alert bookkeeping: which already-shown
    // alert a successful enable answers, and whether two alerts share a subject.
    public static class AlertIdentity
    {
        // Alerts that a successful enable of the endpoint they name vacates.
        static readonly HashSet<string> AnsweredByEnableKeys =
            new HashSet<string> { "airplay_unauthorized" };

        // The parameters that identify what an alert is *about*. Deliberately not
        // every parameter it has: values that vary within a subject (counts,
        // progress) must not make a second alert.
        static readonly string[] SubjectKeys = { "ip_address", "access" };

        // An enable is answered by the endpoint it was fired at: the alert's
        // ip_address must match, and when it names a zone, that zone must be
        // among the given names.
        public static bool AnsweredByEnable(string textkey, IDictionary<string, string> parameters, string ipAddress, IEnumerable<string> names)
        {
            if (!AnsweredByEnableKeys.Contains(textkey))
                return false;

            // A missing ip_address never matches, so such alerts are never vacated by an enable.
            if (!parameters.TryGetValue("ip_address", out string ip) || ip != ipAddress)
                return false;

            // An alert with no zone, or a null zone, is answered by any enable of its address.
            if (!parameters.TryGetValue("zone_name", out string zone) || zone == null)
                return true;

            // Names are compared exactly, case included; an empty names list answers no zoned
            // alert.
            foreach (string name in names)
                if (name == zone)
                    return true;

            return false;
        }

        // Which shown alerts a successful enable of an endpoint vacates: each
        // candidate is asked in turn.
        public static List<T> DismissedByEnable<T>(bool succeeded, IEnumerable<T> alerts, Func<T, string> textkey, Func<T, IDictionary<string, string>> parameters, string ipAddress, IEnumerable<string> names)
        {
            List<T> vacated = new();
            // A failed enable vacates nothing, whatever the alerts.
            if (!succeeded)
                return vacated;
            foreach (T alert in alerts)
                if (AnsweredByEnable(textkey(alert), parameters(alert), ipAddress, names))
                    vacated.Add(alert);
            return vacated;
        }

        // Two alerts have the same subject iff every subject key agrees (a key
        // missing from both counts as agreeing) -- not iff their whole parameter
        // sets do.
        public static bool SameSubject(IDictionary<string, string> a, IDictionary<string, string> b)
        {
            foreach (string key in SubjectKeys)
            {
                // A missing key leaves null, so missing on one side and present on the other
                // differs, while missing on both agrees.
                a.TryGetValue(key, out string va);
                b.TryGetValue(key, out string vb);
                if (va != vb)
                    return false;
            }
            return true;
        }
    }
}
