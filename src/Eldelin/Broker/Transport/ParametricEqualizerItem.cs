/*
 * Turns a parametric equalizer spec, a global gain plus a list of bands each with an enabled flag,
 * into audio stages and keeps it in step with the item's JSON data. Changes come from resetting to
 * defaults, merging in a preset's data, or replacing the spec. Each is queued through Post,
 * rebuilds the spec or the data through ParametricEqualizerCommon, calls Update and OnChanged, and
 * posts the callback to the client context. BuildImp applies the gain first and then the enabled
 * bands as one IIR filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex;
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex.JSONExtensions;
using Metadata;
using Zalsabex.Audio;
using Zalsabex.Storage;
using CalriRio;
using CalriRio.Notifications;
using Eldelin.Sources;
using MusicDb;
using Zalsabex;
using Cache = Zalsabex.Queue.Cache;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Transport;

#nullable enable

public class ParametricEqualizerItem : DspConfigItemImpBase<ParametricEqualizerItem>, Eldelin.Broker.Api.ParametricEqualizerItem, ParametricEqualizerConfig {

    private static readonly Event<Action<Eldelin.Broker.Api.ParametricEqualizerItem>> ChangedEvent = new();

    ParametricEqualizerSpec _spec;

    public ParametricEqualizerItem(DspConfig config, JDictionary data) : base(config, data, true) {
        ParametricEqualizerCommon.Init(data, ref _spec, false);
    }

    public JDictionary SnapshotForPreset() {
        return ParametricEqualizerCommon.SnapshotForPreset(_data);
    }

    public void ResetToDefault(ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
            // Passes true as the last Init argument, unlike the constructor and LoadPreset, which
            // pass false.
            ParametricEqualizerCommon.Init(_data, ref _spec, true);
            Update(null, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void LoadPreset(ParametricEqualizerPreset preset, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
            WriteBarrier(false);
            // The JSON encode and decode round trip gives _data its own copies of the preset's
            // values. Keys missing from the preset keep their current values.
            foreach (var kv in JSON.JsonDecode(JSON.JsonEncode(preset.Data)) as JDictionary) {
                _data[kv.Key] = kv.Value;
            }
            ParametricEqualizerCommon.Init(_data, ref _spec, false);
            // A preset is applied whenever the item is enabled, whereas SetSpec also needs apply
            // to be true.
            Update(IsEnabled, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public ParametricEqualizerSpec Spec => Read(self => self._spec);

    public void SetSpec(ParametricEqualizerSpec spec, bool apply, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
            _spec = spec;
            // The spec is stored directly and the JSON data rebuilt from it, the reverse of
            // LoadPreset, which derives the spec from the data.
            ParametricEqualizerCommon.BuildData(_data, spec);
            Update(IsEnabled && apply, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public override bool HasMQACompatibleDSP {
        get {
            return _spec.Bands.Any(x => x.IsEnabled);
        }
    }

    public override bool HasMQAIncompatibleDSP {
        get {
            return false;
        }
    }

    /// <summary>
    /// Uses the same conditions as BuildImp: a non-zero gain or at least one enabled band means
    /// float samples are needed.
    /// </summary>
    public override bool RequiresFloatStream {
        get {
            var spec = _spec;
            if (spec.GainDb != 0) {
                return true;
            }
            if (spec.Bands.Count(x => x.IsEnabled) > 0) {
                return true;
            }
            return false;
        }
    }

    protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path) {
        var spec = _spec;
        if (spec.GainDb != 0) {
            stream = _config.EnsureFloatStream(env, stream, signal_path);
            stream = new GainStream(env, stream, AudioStreamUtil.DbGainToLinearGain(spec.GainDb));
        }
        var n_bands = spec.Bands.Count(x => x.IsEnabled);
        if (n_bands > 0) {
            stream = _config.EnsureFloatStream(env, stream, signal_path);
            var iirstream = new IIRStream(env, stream);
            // Each enabled band expands into second-order sections at the stream's current sample
            // rate. All bands go into one filter on one IIRStream; disabled bands are skipped.
            var iirfilterspec = new IIRFilterSpec() {
                SecondOrderSections = spec.Bands.Where(x => x.IsEnabled).SelectMany(x => ParametricEqualizerCommon.GenerateFilter(stream.Format.SampleRate, x)).ToList(),
            };
            iirstream.AddFilter(iirfilterspec);
            stream = iirstream;
        }
        // One signal path entry covers both gain and bands and reports the enabled band count;
        // with 3 of 5 bands enabled it reports 3. With zero gain and no enabled bands the stream
        // is returned unchanged.
        if (n_bands > 0 || spec.GainDb != 0) {
            signal_path.Add(new ParametricEQSignalPathElement(n_bands));
        }
        return stream;
    }

    protected override void OnChanged() {
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }

    event Action<Eldelin.Broker.Api.ParametricEqualizerItem> Eldelin.Broker.Api.ParametricEqualizerItem.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
}
