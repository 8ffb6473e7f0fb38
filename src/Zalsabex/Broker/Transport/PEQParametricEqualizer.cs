/*
 * Holds a parametric equalizer whose bands and overall gain are decoded into _spec from the item's
 * JSON data, and turns it into audio stages: first a gain stage on the enabled channels, then one
 * IIR stage built from the enabled bands. SetSpec, ResetToDefault and LoadPreset each run their
 * work through Post. There they call WriteBarrier, change _spec and _data together, call Update
 * and raise Changed, then hand Status.Success back through the client context. The audio side
 * reads the channel array _channels_threadsafe and the _spec field directly, while the public Spec
 * getter goes through Read.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Base;
using MusicDb;
using Meltelio;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport;

[Imported(typeof(Api.PEQParametricEqualizer))]
[DataContract]
public class PEQParametricEqualizer : PEQFilterImpBase<PEQParametricEqualizer>, Api.PEQParametricEqualizer, Api.ParametricEqualizerConfig
{
    /// <summary>
    /// Decoded form of the bands and gain held in _data; every mutator rewrites both so they stay
    /// in step.
    /// </summary>
    [DataMember] private ParametricEqualizerSpec _spec;
    private readonly DataList<Api.PEQChannel> _channels;
    /// <summary>
    /// Array filled by GetPEQChannels together with _channels; BuildImp and ChannelsUsed read this
    /// array rather than the DataList.
    /// </summary>
    private PEQChannel[]                  _channels_threadsafe;

    public PEQParametricEqualizer(PEQItem item, JDictionary data) : base(item, data)
    {
        // Construction passes false here, and ResetToDefault passes true with the same data
        // dictionary.
        ParametricEqualizerCommon.Init(data, ref _spec, false);
        _channels = GetPEQChannels(out _channels_threadsafe);
    }

    public override bool HasMQACompatibleDSP   => true;
    public override bool HasMQAIncompatibleDSP => false;

    public override int ChannelsUsed => GetChannelsUsed(_channels_threadsafe);

    /// <summary>
    /// Counts bands the same way BuildImp does, so it matches the number reported in the signal
    /// path.
    /// </summary>
    internal int EnabledBandCount => _spec.Bands.Count(x => x.IsEnabled);

    public ParametricEqualizerSpec Spec => Read(self => self._spec);

    public void SetSpec(ParametricEqualizerSpec spec, bool apply, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            // WriteBarrier comes before any field is changed, the same order used by every mutator
            // in these classes.
            WriteBarrier();
            _spec = spec;
            // _data is rewritten as well, so SnapshotForPreset, which reads only _data, sees the
            // new spec.
            ParametricEqualizerCommon.BuildData(_data, spec);

            Update(apply);

            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
    {
        // Reads _spec once, so both the gain stage and the band stage are built from the same spec
        // even if SetSpec replaces it meanwhile.
        var spec = _spec;

        // Set of channel indices whose PEQ channel is enabled; the gain stage uses it to know
        // which channels to scale.
        var active_channels = _channels_threadsafe.Where(x => x.IsEnabled).Select(x => x.Channel.Channel).ToHashSet();

        // Gain is applied only when it is nonzero and at least one channel is enabled; with 0 dB
        // or no enabled channel the stream passes through unchanged.
        if (spec.GainDb != 0 && active_channels.Count > 0)
        {
            stream = _item.DspConfig.EnsureFloatStream(env, stream, signal_path);
            var per_channel_gain = PeqChannelGain.PerChannelLinearGain(stream.Format.Channels, active_channels,
                                                                       AudioStreamUtil.DbGainToLinearGain(spec.GainDb));
            stream = new ChannelGainStream(env, stream, per_channel_gain);
        }

        int bands = spec.Bands.Count(x => x.IsEnabled);

        if (bands > 0)
        {
            stream = _item.DspConfig.EnsureFloatStream(env, stream, signal_path);

            // One IIRStream carries a filter for each enabled channel, and every such channel gets
            // the same cascade: the sections of all enabled bands, generated for the stream's
            // sample rate.
            var iir = new IIRStream(env, stream);
            foreach (var peqchannel in _channels_threadsafe)
            {
                if (peqchannel.IsEnabled)
                {
                    iir.AddFilter(new IIRFilterSpec
                    {
                        Channel = peqchannel.Channel.Channel,
                        SecondOrderSections = spec.Bands.Where(x => x.IsEnabled)
                                                  .SelectMany(x => ParametricEqualizerCommon.GenerateFilter(
                                                                  stream.Format.SampleRate, x)).ToList()
                    });
                }
            }

            stream = iir;
        }

        // The condition reads as bands > 0 || (GainDb != 0 && channels present), since && binds
        // tighter, so an element is recorded whenever either stage above was built.
        if (bands > 0 || spec.GainDb != 0 && active_channels.Count > 0)
        {
            signal_path.Add(new ParametricEQSignalPathElement(bands, null));
        }

        return stream;
    }

    public JDictionary SnapshotForPreset() => ParametricEqualizerCommon.SnapshotForPreset(_data);

    public void ResetToDefault(ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            ParametricEqualizerCommon.Init(_data, ref _spec, true);
            Update();

            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void LoadPreset(Api.ParametricEqualizerPreset preset, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            // Encoding and decoding the preset data yields a separate copy, so _data does not
            // share objects with the preset; keys missing from the preset keep their current
            // values.
            foreach (var kv in JSON.JsonDecode(JSON.JsonEncode(((ParametricEqualizerPreset)preset).Data)) as JDictionary)
            {
                _data[kv.Key] = kv.Value;
            }

            // Like ResetToDefault, this calls Update, so the audio chain is rebuilt here.
            ParametricEqualizerCommon.Init(_data, ref _spec, false);
            Update();

            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    #region Livecycle

    /// <summary>
    /// Refreshes the channel list on each Compute pass.
    /// </summary>
    public override void Compute() => UpdatePEQChannels(_channels);

    #endregion

    #region DataMembers

    public DataList<Api.PEQChannel> Channels => _channels;

    #endregion

    #region PEQParametricEqualizer interface

    /// <summary>
    /// Fires this type's Changed event before the base class handling runs.
    /// </summary>
    protected override void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }

    event Action<Api.PEQParametricEqualizer> Api.PEQParametricEqualizer.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    private static readonly Event<Action<Api.PEQParametricEqualizer>> ChangedEvent = new();

    #endregion
}
