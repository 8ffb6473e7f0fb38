/*
 * Sends batches of analytics event dictionaries to the event service through BaseProxy. The
 * constructor gives BaseProxy lambdas over the static OverrideBaseUrl and Environment fields, so
 * their values are read whenever the base invokes them, not fixed at construction. Push wraps the
 * events and branch in one JSON body, posts it to events/push, logs a warning on failure and
 * returns the result either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.ServiceProxies;

namespace Zalsabex.Analytics
{
    public class EventsProxy : BaseProxy
    {
        // Global override, for use by AppEnvironment
        public static string OverrideBaseUrl;
        // Global override, for use by AppEnvironment
        public static string Environment;

        public EventsProxy(string baseurl = null)
            : base("https://events.example/", 1, "eventservice",
                () => OverrideBaseUrl, () => Environment, baseurl, null, null)
        {
        }

        protected override EasyHttp.Params DefaultParams()
        {
            EasyHttp.Params p = base.DefaultParams();
            p.Trace = false;
            return p;
        }

        public async Task<Result<JDictionary>> Push(IEnumerable<JDictionary> events, string branch = "stable",
            CancellationToken ctok = new CancellationToken())
        {
            var args = new JDictionary();
            args.Add("events", new JList(events.Select(x => (object)x)));
            args.Add("branch", branch);
            var res = await PostJSON("events/push", args, ctok);
            if (!res.IsSuccess)
                Log.WriteWarning($"[events] push to api.example/events/push failed: status={res.Status}");
            return res;
        }
    }
}
