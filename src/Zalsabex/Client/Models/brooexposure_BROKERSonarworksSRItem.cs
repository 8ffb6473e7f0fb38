/*
 * Exposes a SonarworksSRItem to the client and builds the target response curve shown for it.
 * Setters forward to the item and relay the result's Status to a callback. Slider-style edits use
 * a pair of calls. A *_tmp method stores a pending value in an attached override and calls
 * NotifyChanged. The matching *_end method sends the value to the item and clears the override
 * once the item reports back. property_get_target_curve reads those overrides ahead of the item's
 * own values, picks or blends a base curve by gender and age, adds bass boost and tilt, and clamps
 * the result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using QuameRio;

namespace Zalsabex.Client.Models
{
    [Zendazo.ExposeProperty("is_loading", "IsLoading")]
    [Zendazo.ExposeProperty("is_load_failed", "LoadingFailed")]
    [Zendazo.ExposeProperty("supports_profile", "SupportsProfile")]
    [Zendazo.ExposeProperty("supported_profiles", "SupportedProfiles")]
    [Zendazo.ExposeProperty("profile", "Profile")]
    [Zendazo.ExposeProperty("supports_enable_personalized_correction", "SupportsEnablePersonalizedCorrection")]
    [Zendazo.ExposeProperty("enable_personalized_correction", "EnablePersonalizedCorrection")]
    [Zendazo.ExposeProperty("supports_personalized_correction_amount", "SupportsPersonalizedCorrectionAmount")]
    [Zendazo.ExposeProperty("personalized_correction_amount", "PersonalizedCorrectionAmount")]
    [Zendazo.ExposeProperty("min_personalized_correction_amount", "MinPersonalizedCorrectionAmount")]
    [Zendazo.ExposeProperty("max_personalized_correction_amount", "MaxPersonalizedCorrectionAmount")]
    [Zendazo.ExposeProperty("default_personalized_correction_amount", "DefaultPersonalizedCorrectionAmount")]
    [Zendazo.ExposeProperty("supports_age", "SupportsAge")]
    [Zendazo.ExposeProperty("min_age", "MinAge")]
    [Zendazo.ExposeProperty("max_age", "MaxAge")]
    [Zendazo.ExposeProperty("age", "Age")]
    [Zendazo.ExposeProperty("supports_gender", "SupportsGender")]
    [Zendazo.ExposeProperty("gender", "Gender")]
    [Zendazo.ExposeProperty("supports_enable_tilt", "SupportsEnableTilt")]
    [Zendazo.ExposeProperty("enable_tilt", "EnableTilt")]
    [Zendazo.ExposeProperty("supports_tilt", "SupportsTilt")]
    [Zendazo.ExposeProperty("min_tilt", "MinTilt")]
    [Zendazo.ExposeProperty("max_tilt", "MaxTilt")]
    [Zendazo.ExposeProperty("default_tilt", "DefaultTilt")]
    [Zendazo.ExposeProperty("tilt", "Tilt")]
    [Zendazo.ExposeProperty("supports_enable_bass_boost", "SupportsEnableBassBoost")]
    [Zendazo.ExposeProperty("enable_bass_boost", "EnableBassBoost")]
    [Zendazo.ExposeProperty("supports_bass_boost", "SupportsBassBoost")]
    [Zendazo.ExposeProperty("min_bass_boost", "MinBassBoost")]
    [Zendazo.ExposeProperty("max_bass_boost", "MaxBassBoost")]
    [Zendazo.ExposeProperty("default_bass_boost", "DefaultBassBoost")]
    [Zendazo.ExposeProperty("bass_boost", "BassBoost")]
    [Zendazo.ExposeProperty("left_response_curve", "LeftResponseCurve")]
    [Zendazo.ExposeProperty("right_response_curve", "RightResponseCurve")]
    [Zendazo.ExposeProperty("left_target_curve", "LeftTargetCurve")]
    [Zendazo.ExposeProperty("right_target_curve", "RightTargetCurve")]
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.SonarworksSRItem))]
    public static class brooexposure_BROKERSonarworksSRItem
    {
        // Per-item TargetCurveCache holding the inputs a curve was built from. Its initializer
        // yields null, which property_get_target_curve treats as needing a rebuild.
        static AttachedProperty<global::Zalsabex.Broker.Api.SonarworksSRItem, TargetCurveCache> TargetCurve = new
        (
            _ => null
        );
        // Pending slider value for bass boost. Null means no edit in progress, so the curve falls
        // back to the item's BassBoost. Tilt and PersonalizedCorrectionAmount below follow the
        // same rule.
        static AttachedProperty<global::Zalsabex.Broker.Api.SonarworksSRItem, Double?> BassBoost = new
        (
            _ => null
        );
        static AttachedProperty<global::Zalsabex.Broker.Api.SonarworksSRItem, Double?> Tilt = new
        (
            _ => null
        );
        static AttachedProperty<global::Zalsabex.Broker.Api.SonarworksSRItem, Double?> PersonalizedCorrectionAmount = new
        (
            _ => null
        );

        // The plain setters go straight to the item without touching the overrides; the *_end
        // methods wrap the three Double ones.
        public static void method_set_profile(global::Zalsabex.Broker.Api.SonarworksSRItem self, Broker.Api.SonarworksSRProfile value, Action<string> cb)
        {
            self.SetProfile(value, result => cb((string)result.Status));
        }

        public static void method_set_age(global::Zalsabex.Broker.Api.SonarworksSRItem self, Int32 value, Action<string> cb)
        {
            self.SetAge(value, result => cb((string)result.Status));
        }

        public static void method_set_gender(global::Zalsabex.Broker.Api.SonarworksSRItem self, String value, Action<string> cb)
        {
            self.SetGender(value, result => cb((string)result.Status));
        }

        public static void method_set_enable_tilt(global::Zalsabex.Broker.Api.SonarworksSRItem self, Boolean value, Action<string> cb)
        {
            self.SetEnableTilt(value, result => cb((string)result.Status));
        }

        public static void method_set_tilt(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double value, Action<string> cb)
        {
            self.SetTilt(value, result => cb((string)result.Status));
        }

        public static void method_set_enable_bass_boost(global::Zalsabex.Broker.Api.SonarworksSRItem self, Boolean value, Action<string> cb)
        {
            self.SetEnableBassBoost(value, result => cb((string)result.Status));
        }

        public static void method_set_bass_boost(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double value, Action<string> cb)
        {
            self.SetBassBoost(value, result => cb((string)result.Status));
        }

        public static void method_set_enable_personalized_correction(global::Zalsabex.Broker.Api.SonarworksSRItem self, Boolean value, Action<string> cb)
        {
            self.SetEnablePersonalizedCorrection(value, result => cb((string)result.Status));
        }

        public static void method_set_personalized_correction_amount(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double value, Action<string> cb)
        {
            self.SetPersonalizedCorrectionAmount(value, result => cb((string)result.Status));
        }

        // Snapshot of the scalar inputs a curve was built from, plus the built curve. The curve
        // tables read from the item are neither stored nor compared.
        private class TargetCurveCache
        {
            public Boolean EnableTilt;
            public Double Tilt;
            public Boolean EnableBassBoost;
            public Double BassBoost;
            public Boolean EnablePersonalizedCorrection;
            public Double PersonalizedCorrectionAmount;
            public int Age;
            public String Gender;
            public ListDataSource<Single> Data;
        }

        public static void method_retry_load(global::Zalsabex.Broker.Api.SonarworksSRItem self)
        {
            self.RetryLoad();
        }

        public static void method_set_bass_boost_end(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val, Action<string> cb_result)
        {
            // The override is cleared inside the item's callback rather than at once. The pending
            // value therefore stays in effect for the curve until the item answers, and is gone
            // before cb_result runs.
            method_set_bass_boost(self, val, r =>
            {
                BassBoost.Set(self, default(Double?));
                cb_result(r);
            });
        }

        public static void method_set_bass_boost_tmp(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val)
        {
            // Only the attached override changes, and nothing is sent to the item;
            // NotifyChanged(self) then announces the change for this item.
            BassBoost.Set(self, val);
            RootBase.Instance.NotifyChanged(self);
        }

        public static void method_set_tilt_end(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val, Action<string> cb_result)
        {
            method_set_tilt(self, val, r =>
            {
                Tilt.Set(self, default(Double?));
                cb_result(r);
            });
        }

        public static void method_set_tilt_tmp(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val)
        {
            Tilt.Set(self, val);
            RootBase.Instance.NotifyChanged(self);
        }

        public static void method_set_personalized_correction_amount_end(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val, Action<string> cb_result)
        {
            method_set_personalized_correction_amount(self, val, r =>
            {
                PersonalizedCorrectionAmount.Set(self, default(Double?));
                cb_result(r);
            });
        }

        public static void method_set_personalized_correction_amount_tmp(global::Zalsabex.Broker.Api.SonarworksSRItem self, Double val)
        {
            PersonalizedCorrectionAmount.Set(self, val);
            RootBase.Instance.NotifyChanged(self);
        }

        public static ListDataSource<Single> property_get_target_curve(global::Zalsabex.Broker.Api.SonarworksSRItem self)
        {
            // Pending overrides take precedence over the item's values, so the curve follows a
            // slider before the item's setter reports back.
            var bassBoost = BassBoost.Get(self) ?? self.BassBoost;
            var tilt = Tilt.Get(self) ?? self.Tilt;
            var personalizedCorrectionAmount = PersonalizedCorrectionAmount.Get(self) ?? self.PersonalizedCorrectionAmount;
            var cache = TargetCurve.Get(self);
            // A null cache or any differing input triggers a full rebuild. Tilt, bass boost and
            // correction amount are compared by their override-aware values.
            if (cache == null ||
                cache.EnableTilt != self.EnableTilt ||
                cache.Tilt != tilt ||
                cache.EnableBassBoost != self.EnableBassBoost ||
                cache.BassBoost != bassBoost ||
                cache.EnablePersonalizedCorrection != self.EnablePersonalizedCorrection ||
                cache.PersonalizedCorrectionAmount != personalizedCorrectionAmount ||
                cache.Age != self.Age ||
                cache.Gender != self.Gender)
            {
                cache = new TargetCurveCache
                {
                    EnableTilt = self.EnableTilt,
                    Tilt = tilt,
                    EnableBassBoost = self.EnableBassBoost,
                    BassBoost = bassBoost,
                    EnablePersonalizedCorrection = self.EnablePersonalizedCorrection,
                    PersonalizedCorrectionAmount = personalizedCorrectionAmount,
                    Age = self.Age,
                    Gender = self.Gender
                };

                // The curve is a flat array of interleaved pairs: frequency at even indices, dB at
                // odd ones. Every base curve is read with MaleUnder30Curve's length, so each must
                // be at least that long.
                var len = self.MaleUnder30Curve.Count;
                var result = new float[len];
                if (self.EnablePersonalizedCorrection)
                {
                    // Any Gender other than exactly "female", including null, selects the male
                    // curves.
                    if (self.Gender == "female")
                    {
                        if (self.Age < 30)
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = self.FemaleUnder30Curve[i];
                        }
                        else if (self.Age < 40)
                        {
                            // Ages 30 to 39 blend the neighbouring curves linearly: age 33 gives
                            // 0.1*(40-33)=0.7 of the under-30 curve plus 0.1*(33-30)=0.3 of the
                            // under-40 curve. The frequency entries are blended too, so they stay
                            // unchanged only where both curves share them.
                            for (int i = 0; i < len; i++)
                                result[i] = (float)(self.FemaleUnder30Curve[i] * (0.1 * (40 - self.Age)) + self.FemaleUnder40Curve[i] * (0.1 * (self.Age - 30)));
                        }
                        else if (self.Age < 50)
                        {
                            // Same blend one decade up: age 45 gives 0.5 of each curve. From 50
                            // on, the over-50 curve is used as is.
                            for (int i = 0; i < len; i++)
                                result[i] = (float)(self.FemaleUnder40Curve[i] * (0.1 * (50 - self.Age)) + self.FemaleUnder50Curve[i] * (0.1 * (self.Age - 40)));
                        }
                        else
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = self.FemaleOver50Curve[i];
                        }
                    }
                    else
                    {
                        if (self.Age < 30)
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = self.MaleUnder30Curve[i];
                        }
                        else if (self.Age < 40)
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = (float)(self.MaleUnder30Curve[i] * (0.1 * (40 - self.Age)) + self.MaleUnder40Curve[i] * (0.1 * (self.Age - 30)));
                        }
                        else if (self.Age < 50)
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = (float)(self.MaleUnder40Curve[i] * (0.1 * (50 - self.Age)) + self.MaleUnder50Curve[i] * (0.1 * (self.Age - 40)));
                        }
                        else
                        {
                            for (int i = 0; i < len; i++)
                                result[i] = self.MaleOver50Curve[i];
                        }
                    }
                    // Only dB entries are scaled, by the amount times 2: 0.5 keeps the base curve,
                    // 1.0 doubles it, and 0 flattens it to 0 dB.
                    for (int i = 1; i < len; i += 2)
                        result[i] = (float)(result[i] * personalizedCorrectionAmount * 2);
                }
                else
                {
                    // Without personalized correction only the frequencies are copied. The dB
                    // entries keep the array's default 0, giving a flat curve for boost and tilt
                    // to build on.
                    for (int i = 0; i < len; i += 2)
                        result[i] = self.MaleUnder30Curve[i];
                }

                // Skipping at a bassBoost of 0 changes nothing numerically, since every addition
                // would be zero, but it avoids interpolating each point.
                if (self.EnableBassBoost && bassBoost != 0)
                {
                    for (int i = 0; i < len; i += 2)
                    {
                        var x = result[i];
                        var dB = result[i + 1];
                        // Adds the bass-boost table, interpolated at this point's frequency and
                        // scaled by bassBoost: a table value of 3 at boost 2 adds 6 dB.
                        result[i + 1] = (float)(dB + InterpolateCurve(self.BassBoostCurve, x) * bassBoost);
                    }
                }

                if (self.EnableTilt && tilt != 0)
                {
                    for (int i = 0; i < len; i += 2)
                    {
                        var x = result[i];
                        var dB = result[i + 1];
                        // Tilt is added after bass boost. Both are additive, so their order does
                        // not change the sum, and neither is clamped until the loop below.
                        result[i + 1] = (float)(dB + InterpolateCurve(self.TiltCurve, x) * tilt);
                    }
                }

                for (int i = 1; i < len; i += 2)
                {
                    // dB entries are limited to -20..20 only after all contributions: 18 dB base
                    // plus 4 dB boost gives 22, stored as 20.
                    result[i] = Math.Min(20f, result[i]);
                    result[i] = Math.Max(-20f, result[i]);
                }

                // The new array is wrapped in a ListDataSource and kept on this cache object,
                // which is what the method returns.
                cache.Data = new
                (
                    result
                );
            }

            return cache.Data;
        }

        internal static Double LogFrequencyPosition(Double freq)
        {
            // Maps a frequency onto a logarithmic scale where 20 Hz is 0 and 20 kHz is 1000,
            // rounded to a whole step: 200 Hz gives 333. The input must be positive for the
            // logarithm to be finite.
            return Math.Round(Math.Log(freq / 20) / Math.Log(1000) * 1000);
        }

        internal static float InterpolateCurve(IList<float> curve, float f)
        {
            // Frequencies at or beyond the curve's ends take the nearest end's dB value instead of
            // being extrapolated.
            if (f <= curve[0])
                return curve[1];
            if (f >= curve[curve.Count - 2])
                return curve[curve.Count - 1];

            // The table uses the same interleaved frequency/dB layout as the target curve. It is
            // scanned pair by pair for the segment that brackets f, which assumes ascending
            // frequencies.
            for (int i = 0; i < curve.Count - 2; i += 2)
            {
                var fbefore = curve[i];
                var dBbefore = curve[i + 1];
                var fafter = curve[i + 2];
                var dBafter = curve[i + 3];
                if (fbefore <= f && f <= fafter)
                {

                    // Interpolation is linear in log-frequency position. For points at 100 Hz/2 dB
                    // and 1000 Hz/5 dB, f=316 maps to 400, between 233 and 566. The weights are
                    // then 166/333 and 167/333, giving about 3.5 dB.
                    var ratio1 = (LogFrequencyPosition(fafter) - LogFrequencyPosition(f)) / (LogFrequencyPosition(fafter) - LogFrequencyPosition(fbefore));
                    var ratio2 = (LogFrequencyPosition(f) - LogFrequencyPosition(fbefore)) / (LogFrequencyPosition(fafter) - LogFrequencyPosition(fbefore));

                    return (float)(ratio1 * dBbefore + ratio2 * dBafter);
                }
            }

            // Reached only if no segment brackets f: for example, a NaN f, which fails every
            // comparison, or frequencies not in ascending order.
            throw new InvalidOperationException();
        }
    }
}
