/*
 * Holds a parametric EQ spec and keeps it in step with the item's data dictionary through
 * ParametricEqualizerCommon. Each change is posted to the item's context, takes the write barrier,
 * updates both _spec and the data, calls Update and OnChanged, then posts Success to the client
 * context. BuildImp applies an overall gain first and then all enabled bands as one IIR stream.
 */
namespace Zalsabex.Broker.Transport;

using Base;
using Zalsabex.Audio;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

public class ParametricEqualizerItem : DspConfigItemImpBase<ParametricEqualizerItem>, Zalsabex.Broker.Api.ParametricEqualizerItem, ParametricEqualizerConfig
{
    static Concurrency.Event<Action<Zalsabex.Broker.Api.ParametricEqualizerItem>> ChangedEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.ParametricEqualizerItem>>();

    /// <summary>
    /// Built from data by Init or set by SetSpec; Spec, BuildImp and the float and MQA properties
    /// read it.
    /// </summary>
    private ParametricEqualizerSpec _spec;

    public ParametricEqualizerItem(DspConfig config, JDictionary data) : base(config, data, true)
    {
        ParametricEqualizerCommon.Init(data, ref _spec, false);
    }

    public JDictionary SnapshotForPreset()
    {
        return ParametricEqualizerCommon.SnapshotForPreset(kdc);
    }

    public void ResetToDefault(ResultCallback cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            WriteBarrier();
            ParametricEqualizerCommon.Init(kdc, ref _spec, true);
            Update(null, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void LoadPreset(Zalsabex.Broker.Api.ParametricEqualizerPreset preset, ResultCallback cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            WriteBarrier();
            // Encoding and decoding the preset data yields a separate dictionary, so values stored
            // into kdc do not share objects with the preset.
            var root = JSON.JsonDecode(JSON.JsonEncode(((ParametricEqualizerPreset)(object)preset).Data)) as JDictionary;
            // Preset keys overwrite matching ones; keys the preset lacks keep their current values
            // before the spec is rebuilt.
            foreach (var kv in root) {
                kdc[kv.Key] = kv.Value;
            }
            ParametricEqualizerCommon.Init(kdc, ref _spec, false);
            Update(IsEnabled, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public ParametricEqualizerSpec Spec {
        get { return Read(delegate (ParametricEqualizerItem self) { return self._spec; }); }
    }

    public void SetSpec(ParametricEqualizerSpec spec, bool apply, ResultCallback cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            WriteBarrier();
            _spec = spec;
            // The spec is written back into the data so stored data matches the new _spec.
            ParametricEqualizerCommon.BuildData(kdc, spec);
            // The signal path is rebuilt only when the item is enabled and the caller asked to
            // apply.
            Update(IsEnabled && apply, false);
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    event Action<Zalsabex.Broker.Api.ParametricEqualizerItem> Zalsabex.Broker.Api.ParametricEqualizerItem.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    internal int EnabledBandCount {
        get { return _spec.Bands.Count(x => x.IsEnabled); }
    }

    public override bool HasMQACompatibleDSP {
        get { return _spec.Bands.Any(x => x.IsEnabled); }
    }

    public override bool HasMQAIncompatibleDSP {
        get { return false; }
    }

    public override bool RequiresFloatStream {
        get {
            var spec = _spec;
            // Gain of 0 dB with no enabled bands leaves BuildImp with nothing to do, so no float
            // stream is needed.
            if (spec.GainDb != 0) return true;
            if (spec.Bands.Any(x => x.IsEnabled)) return true;
            return false;
        }
    }

    protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
    {
        var spec = _spec;
        if (spec.GainDb != 0) {
            stream = _config.EnsureFloatStream(env, stream, signal_path);
            // Decibels are converted to a linear factor, e.g. -6 dB is about 0.5.
            stream = new GainStream(env, stream, AudioStreamUtil.DbGainToLinearGain(spec.GainDb));
        }

        var n_bands = spec.Bands.Count(x => x.IsEnabled);
        if (n_bands > 0) {
            stream = _config.EnsureFloatStream(env, stream, signal_path);
            // One IIRStream carries every enabled band; each band may yield several second-order
            // sections, generated for the sample rate of the float stream.
            var eq = new IIRStream(env, stream, null);
            eq.AddFilter(new IIRFilterSpec {
                SecondOrderSections = spec.Bands.Where(x => x.IsEnabled)
                .SelectMany(x => ParametricEqualizerCommon.GenerateFilter(stream.Format.SampleRate, x))
                .ToList(),
            });
            stream = eq;
        }

        // A single element is added when either gain or bands are active, carrying the enabled
        // band count.
        if (n_bands != 0 || spec.GainDb != 0) {
            signal_path.Add(new ParametricEQSignalPathElement(n_bands, null));
        }

        return stream;
    }

    protected override void OnChanged()
    {
        // Item handlers fire before the base notification, as in the convolution item.
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }
}
