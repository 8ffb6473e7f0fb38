/*
 * Adds UI-facing members to equalizer items and bands, and gives each a two-phase gain edit. A
 * begin call stores the rounded value as a local override and notifies the UI without contacting
 * the broker. An end call sends the rounded value to the broker. The getters return the override
 * while one is set and the broker value otherwise. A per-object sequence counter lets only the
 * reply to the latest end call clear the override, so an older reply cannot drop the display back
 * while a newer request is still pending.
 */
using System;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Preamp gain is not among the Property attributes; property_get_preamp_gain_db below reads it
    /// with the override applied.
    /// </summary>
    [Extension(typeof(EqualizerItem))]
    [Property("bands", "Bands")]
    [Property("min_preamp_gain_db", "MinPreampGainDb")]
    [Property("max_preamp_gain_db", "MaxPreampGainDb")]
    public static class brooexposure_BROKEREqualizerItem
    {
        /// <summary>
        /// Per-item value shown in place of PreampGainDb; null, the default, means no edit is
        /// pending.
        /// </summary>
        public static AttachedProperty<EqualizerItem, double?> PreampGainDbOverrideProperty = new AttachedProperty<EqualizerItem, double?>(s => null);
        /// <summary>
        /// Counts end calls per item; it starts at 0 and is only ever incremented.
        /// </summary>
        public static AttachedProperty<EqualizerItem, int> PreampGainSetSeqProperty = new AttachedProperty<EqualizerItem, int>(s => 0);
        
        public static double property_get_preamp_gain_db(EqualizerItem item)
        {
            var preamp_db_override = PreampGainDbOverrideProperty.Get(item);
            return preamp_db_override != null ? (double)preamp_db_override : item.PreampGainDb;
        }
        
        public static void method_reset_all(EqualizerItem self, Action<string> cb)
        {
            self.ResetAll(result => { cb(result.Status); });
        }

        public static void method_set_preamp_gain_db(EqualizerItem self, double value, Action<string> cb)
        {
            self.SetPreampGainDb(value, result => { cb(result.Status); });
        }

        /// <summary>
        /// Runs while the value is being dragged: only the override and the UI change. Unlike the
        /// end method, cb is called without a null check, so it must be non-null here.
        /// </summary>
        public static void method_begin_set_preamp_gain_db(EqualizerItem item, double d, Action cb)
        {
            // convert to db stepped in 0.1 steps
            d = global::Base.Utils.Roundify(0.1, d);

            // update ui
            PreampGainDbOverrideProperty.Set(item, d);
            RootBase.Instance.NotifyChanged(item);
            cb();
        }

        /// <summary>
        /// The override is not rewritten here, so the display keeps the value from the last begin
        /// call until the latest reply clears it.
        /// </summary>
        public static void method_end_set_preamp_gain_db(EqualizerItem item, double d, Action cb)
        {
            // convert to db stepped in 0.1 steps
            d = global::Base.Utils.Roundify(0.1, d);

            // update ui
            RootBase.Instance.NotifyChanged(item);

            // start sequence
            var seq_set = PreampGainSetSeqProperty.Get(item);
            // Example: the counter is 3 and two end calls run, storing 4 and 5. The reply for 4
            // finds 5 and leaves the override in place; only the reply for 5 clears it.
            seq_set += 1;
            PreampGainSetSeqProperty.Set(item, seq_set);

            // set preamp
            item.SetPreampGainDb(d, result =>
            {
                // The override is cleared whatever the outcome of the request, after which the
                // getter falls back to PreampGainDb.
                if (seq_set == PreampGainSetSeqProperty.Get(item))
                {
                    PreampGainDbOverrideProperty.Set(item, (double?)null);
                }
                if (cb != null) cb();
            });
        }
    }

    /// <summary>
    /// Uses the same begin/end override scheme as the equalizer item above, applied to a band's
    /// gain with its own override and counter.
    /// </summary>
    [Extension(typeof(EqualizerBand))]
    [Property("frequency", "Frequency")]
    [Property("min_gain_db", "MinGainDb")]
    [Property("max_gain_db", "MaxGainDb")]
    public static class brooexposure_BROKEREqualizerBand
    {
        public static AttachedProperty<EqualizerBand, double?> GainDbOverrideProperty = new AttachedProperty<EqualizerBand, double?>(s => null);
        public static AttachedProperty<EqualizerBand, int> GainSetSeqProperty = new AttachedProperty<EqualizerBand, int>(s => 0);

        public static double property_get_gain_db(EqualizerBand band)
        {
            var gain_db_override = GainDbOverrideProperty.Get(band);
            return gain_db_override != null ? (double)gain_db_override : band.GainDb;
        }
        
        public static void method_set_gain_db(EqualizerBand self, double value, Action<string> cb)
        {
            self.SetGainDb(value, result => { cb(result.Status); });
        }

        public static void method_begin_set_gain_db(EqualizerBand band, double d, Action cb)
        {
            // convert to db stepped in 0.1 steps
            d = global::Base.Utils.Roundify(0.1, d);

            // update ui
            GainDbOverrideProperty.Set(band, d);
            RootBase.Instance.NotifyChanged(band);
            cb();
        }

        public static void method_end_set_gain_db(EqualizerBand band, double d, Action cb)
        {
            // convert to db stepped in 0.1 steps
            d = global::Base.Utils.Roundify(0.1, d);

            // update ui
            RootBase.Instance.NotifyChanged(band);

            // start sequence
            var seq_set = GainSetSeqProperty.Get(band);
            seq_set += 1;
            GainSetSeqProperty.Set(band, seq_set);

            // set gain
            band.SetGainDb(d, result =>
            {
                // Only the most recent end call for this band clears its override; replies to
                // earlier calls just run their callback.
                if (seq_set == GainSetSeqProperty.Get(band))
                {
                    GainDbOverrideProperty.Set(band, (double?)null);
                }
                if (cb != null) cb();
            });
        }
    }
}
