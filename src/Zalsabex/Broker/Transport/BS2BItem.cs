/*
 * Configures one Bauer stereo-to-binaural crossfeed step in a DSP chain. The preset, the feed
 * level in dB and the cut frequency in Hz are held in fields and mirrored into the item's kdc
 * dictionary. A named preset overwrites both numbers from a packed level constant. Setting either
 * number by hand clamps it and switches the preset to "custom". Setters run inside Post, call
 * WriteBarrier before changing state and Update afterwards, and report through the client context.
 * BuildImp turns the current state back into one packed level for a BS2BStream, and only for
 * two-channel input.
 */
namespace Zalsabex.Broker.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Zalsabex;
    using Zalsabex.Audio;
    using Zalsabex.Broker.Api;
    using Zalsabex.JSONExtensions;
    using Zalsabex.Concurrency;

    public class BS2BItem : DspConfigItemImpBase<BS2BItem>, Zalsabex.Broker.Api.BS2BItem
    {
        /// <summary>
        /// Order matters: the first entry, "default", is the fallback whenever a stored preset is
        /// missing or not in this list.
        /// </summary>
        private static readonly DataList<string> _supported_presets = new[] { "default", "cmoy", "meier", "custom" }.ToDataList();

        public BS2BItem(DspConfig config, JDictionary data)
            : base(config, data, true)
        {
            // A missing or unrecognised preset becomes "default". Stored numbers are taken as they
            // are, with 4.5 dB and 700 Hz when absent; the Min and Max limits are applied only by
            // the setters.
            _preset = kdc.GetOptString("preset") ?? _supported_presets.First();
            if (!_supported_presets.Contains(_preset))
            {
                _preset = _supported_presets.First();
            }

            _feed_level_db = kdc.GetOptDouble("feed_level_db") ?? 4.5;
            _cut_frequency = kdc.GetOptInt("cut_frequency") ?? 700;
        }

        #region Preset
        public bool SupportsPreset => true;

        public DataList<string> SupportedPresets => _supported_presets;

        private string _preset;
        public string Preset => Read((BS2BItem self) => self._preset);

        public void SetPreset(string preset, Base.ResultCallback cb_result)
            => Post((ClientContext clientcx) =>
                {
                    // An unknown preset changes nothing and reports InvalidArgument; the check
                    // runs before WriteBarrier, so a rejected call writes nothing.
                    if (!_supported_presets.Contains(preset))
                    {
                        clientcx.Post(() => cb_result(Status.InvalidArgument));
                        return;
                    }
                    else
                    {
                        WriteBarrier();
                        kdc["preset"] = _preset = preset;
                        // Each named preset unpacks its constant: the upper 16 bits are tenths of
                        // a dB and the lower 16 bits are Hz. An upper half of 45 and a lower half
                        // of 700 would give 4.5 dB and 700 Hz. "custom" matches no case and keeps
                        // the current numbers.
                        switch (_preset)
                        {
                            case "default":
                                kdc["feed_level_db"] = _feed_level_db = (BS2BStreamLevels.Default >> 16) / 10.0;
                                kdc["cut_frequency"] = _cut_frequency = (int)(BS2BStreamLevels.Default & 0xFFFF);
                                break;
                            case "cmoy":
                                kdc["feed_level_db"] = _feed_level_db = (BS2BStreamLevels.CMoy >> 16) / 10.0;
                                kdc["cut_frequency"] = _cut_frequency = (int)(BS2BStreamLevels.CMoy & 0xFFFF);
                                break;
                            case "meier":
                                kdc["feed_level_db"] = _feed_level_db = (BS2BStreamLevels.JMeier >> 16) / 10.0;
                                kdc["cut_frequency"] = _cut_frequency = (int)(BS2BStreamLevels.JMeier & 0xFFFF);
                                break;
                        }
                        // Update runs only after both fields and kdc hold the new values.
                        Update();

                        clientcx.Post(() => cb_result(Status.Success));
                    }
                });
        #endregion

        #region CutFrequency
        /// <summary>
        /// The two numeric settings are offered as editable only while the preset is "custom",
        /// although the setters themselves are always accepted.
        /// </summary>
        public bool SupportsCutFrequency => Read((BS2BItem self) => self._preset == "custom");

        public int MinCutFrequency => 300;
        public int MaxCutFrequency => 2000;

        private int _cut_frequency;
        internal int CutFrequency => _cut_frequency;
        /// <summary>
        /// The internal property reads the field directly; the interface property goes through
        /// Read.
        /// </summary>
        int Zalsabex.Broker.Api.BS2BItem.CutFrequency => Read((BS2BItem self) => self._cut_frequency);

        public void SetCutFrequency(int value, Base.ResultCallback cb_result)
            => Post((ClientContext clientcx) =>
                {
                    // The value is clamped before it is compared: 2500 becomes 2000 and 100
                    // becomes 300. A clamped value equal to the current one skips the write and
                    // Update but still reports Success.
                    if (value > MaxCutFrequency)
                    {
                        value = MaxCutFrequency;
                    }
                    if (value < MinCutFrequency)
                    {
                        value = MinCutFrequency;
                    }

                    if (_cut_frequency != value)
                    {
                        WriteBarrier();
                        _cut_frequency = value;
                        kdc["cut_frequency"] = value;
                        // Any real change turns the item into "custom", so Preset no longer names
                        // a preset whose numbers may now differ.
                        kdc["preset"] = _preset = "custom";
                        Update();
                    }
                    
                    clientcx.Post(() => cb_result(Status.Success));
                });
        #endregion

        #region FeedLevelDb
        public bool SupportsFeedLevelDb => Read((BS2BItem self) => self._preset == "custom");

        public double MinFeedLevelDb => 1.0;
        public double MaxFeedLevelDb => 15.0;

        private double _feed_level_db;
        internal double FeedLevelDb => _feed_level_db;
        double Zalsabex.Broker.Api.BS2BItem.FeedLevelDb => Read((BS2BItem self) => self._feed_level_db);

        public void SetFeedLevelDb(double value, Base.ResultCallback cb_result)
            => Post((ClientContext clientcx) =>
                {
                    // Same clamping as the cut frequency, to the range 1.0 to 15.0: 0.5 becomes
                    // 1.0 and 20 becomes 15.0.
                    if (value > MaxFeedLevelDb)
                    {
                        value = MaxFeedLevelDb;
                    }
                    if (value < MinFeedLevelDb)
                    {
                        value = MinFeedLevelDb;
                    }

                    // An exact double comparison, so only a bit-identical value counts as
                    // unchanged.
                    if (value != _feed_level_db)
                    {
                        WriteBarrier();
                        _feed_level_db = value;
                        kdc["feed_level_db"] = value;
                        kdc["preset"] = _preset = "custom";
                        Update();
                    }

                    clientcx.Post(() => cb_result(Status.Success));
                });
        #endregion

        #region Pipeline
        public override bool HasMQACompatibleDSP
            => true;

        public override bool HasMQAIncompatibleDSP
            => false;

        public override bool RequiresFloatStream
            => true;

        protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            // Non-stereo streams pass through unchanged, and no signal path entry is added for
            // them.
            if (stream.Format.Channels == 2)
            {
                // "default", and any preset no case matches, use the Default constant.
                uint level = BS2BStreamLevels.Default;
                switch (_preset)
                {
                    case "cmoy":
                        level = BS2BStreamLevels.CMoy;
                        break;

                    case "meier":
                        level = BS2BStreamLevels.JMeier;
                        break;

                    case "custom":
                        // Custom packing mirrors the unpacking in SetPreset: 700 Hz and 4.5 dB
                        // give (45 << 16) | 700 = 2949820. The uint cast truncates, so 4.57 dB
                        // also packs as 45.
                        level = ((uint)_cut_frequency) | (((uint)(_feed_level_db * 10)) << 16);
                        break;
                }

                // The crossfeed is recorded in the signal path before the stream is wrapped.
                signal_path.Add(new CrossfeedSignalPathElement("Bauer stereo-to-binaural"));
                return new BS2BStream(env, stream, level);
            }

            return stream;
        }
        #endregion

        #region Changed
        private static Event<Action<Zalsabex.Broker.Api.BS2BItem>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.BS2BItem>>();
        protected override void OnChanged()
        {
            // The BS2BItem-typed Changed fires first, then the base class raises its own
            // notification.
            FireEvent(ChangedEvent, (h) => h(this));
            base.OnChanged();
        }

        event Action<Zalsabex.Broker.Api.BS2BItem> Zalsabex.Broker.Api.BS2BItem.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion
    }
}
