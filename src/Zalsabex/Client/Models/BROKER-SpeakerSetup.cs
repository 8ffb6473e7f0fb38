/*
 * Exposes speaker setup items and their per-channel rules, forwarding each setter to the broker
 * and passing back only the result's Status string.
 */
using Zendazo;
using System;
using Zalsabex.Broker.Api;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Phase inversion can be set both on the whole setup here and on each rule below.
    /// </summary>
    [Extension(typeof(SpeakerSetupItem))]
    [Property("speakers", "Speakers")]
    [Property("supports_invert_phase", "SupportsInvertPhase")]
    [Property("invert_phase", "InvertPhase")]
    public static class brooexposure_BROKERSpeakerSetupItem
    {
        public static void method_set_invert_phase(SpeakerSetupItem item, bool value, Action<string> cb)
        {
            item.SetInvertPhase(value, result => { cb(result.Status); });
        }
    }

    /// <summary>
    /// computed_delay_ms has no setter; only distance, gain and phase inversion change through this
    /// class.
    /// </summary>
    [Extension(typeof(SpeakerSetupRule))]
    [Property("channel", "Channel")]
    [Property("gain_db", "GainDb")]
    [Property("distance_cm", "DistanceCm")]
    [Property("computed_delay_ms", "ComputedDelayMs")]
    [Property("invert_phase", "InvertPhase")]
    public static class brooexposure_BROKERSpeakerSetupRule
    {
        /// <summary>
        /// The distance is sent in centimetres exactly as given, with no rounding in this method.
        /// </summary>
        public static void method_set_distance_cm(SpeakerSetupRule self, double value, Action<string> cb)
        {
            self.SetDistanceCm(value, result => { cb(result.Status); });
        }

        public static void method_set_gain_db(SpeakerSetupRule self, double value, Action<string> cb)
        {
            self.SetGainDb(value, result => { cb(result.Status); });
        }

        public static void method_set_invert_phase(SpeakerSetupRule item, bool value, Action<string> cb)
        {
            item.SetInvertPhase(value, result => { cb(result.Status); });
        }
    }
}
