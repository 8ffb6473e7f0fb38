/*
 * Adds methods marked as extensions of DspConfigItem and RadianceItem. Each one forwards its
 * argument to the matching setter and reduces the asynchronous result to its status, cast to
 * string, for the callback.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.DspConfigItem))]
    public static class brooexposure_BROKERDspConfigItem
    {
        public static void method_set_enabled(DspConfigItem self, bool enabled, Action<string> cb)
        {
            // cb runs when SetEnabled reports its result; only the status is passed on, so any
            // error detail is dropped.
            self.SetEnabled(enabled, result => cb((string)result.Status));
        }
    }

    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.RadianceItem))]
    public static class brooexposure_BROKERRadianceItem
    {
        public static void method_set_filter(RadianceItem self, RadianceFilter filter, Action<string> cb)
        {
            self.SetFilter(filter, result => cb((string)result.Status));
        }

        public static void method_set_mix(RadianceItem self, double value, Action<string> cb)
        {
            self.SetMix(value, result => cb((string)result.Status));
        }

        public static void method_set_target_curve(RadianceItem self, string value, Action<string> cb)
        {
            self.SetTargetCurve(value, result => cb((string)result.Status));
        }
    }
}
