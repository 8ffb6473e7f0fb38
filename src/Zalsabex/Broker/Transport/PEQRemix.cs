/*
 * Remixes audio channels through a list of rules, each of which maps an input channel to an output
 * channel with a gain in dB and optional phase inversion. The rules are read from the "rules"
 * entry in _data, or, when that entry is absent, eight identity rules are created. UpdateRules
 * writes the rules back to _data, refreshes the array snapshot and calls Update. PEQRemixRule
 * setters call it too, so an edit to a single rule follows the same path. BuildImp first puts the
 * input channels into layout order if needed, then hands all rules to a RemixStream.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Base;
using Meltelio;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport;

[Imported(typeof(Api.PEQRemix))]
[DataContract]
public class PEQRemix : PEQFilterImpBase<PEQRemix>, Api.PEQRemix
{
    /// <summary>
    /// Array copy of _rules, rebuilt in the constructor and in UpdateRules; ChannelsUsed and
    /// BuildImp read only this copy.
    /// </summary>
    private PEQRemixRule[]           _rules_threadsafe;
    /// <summary>
    /// Channels offered for selection; it starts as the full global list and Compute trims it to
    /// the current count.
    /// </summary>
    private DataList<DspChannel> _all_channels;

    private SharedList<Api.PEQRemixRule, TransportThread> _rules = new();

    public PEQRemix(PEQItem item, JDictionary data) : base(item, data)
    {
        _all_channels = DspConfig.DspChannels_GlobalAll.ToDataList();

        var rules = _data.GetOptList("rules");
        // With no stored rules, channel i maps to itself at 0 dB for i = 0..7, so the default
        // remix leaves the first eight channels as they are.
        if (rules == null)
        {
            for (var i = 0; i < 8; i++)
            {
                _rules.Add(DefaultRule(i));
            }
        }
        else
        {
            foreach (JDictionary rule in rules)
            {
                // Stored channel numbers index into DspChannels_GlobalAll; invert_phase may be
                // missing and then counts as false.
                _rules.Add(new PEQRemixRule(this, DspConfig.DspChannels_GlobalAll[rule.GetInt("input_channel")],
                                            DspConfig.DspChannels_GlobalAll[rule.GetInt("output_channel")],
                                            rule.GetDouble("gain_db"), rule.GetOptBool("invert_phase") ?? false));
            }
        }

        _rules_threadsafe = _rules.Select(x => (PEQRemixRule)x).ToArray();
    }

    /// <summary>
    /// Highest channel index referenced by any rule, plus one: rules 0→0 and 2→5 give 6, and an
    /// empty rule list gives 0.
    /// </summary>
    public override int ChannelsUsed
    {
        get
        {
            var channels = 0;
            foreach (var r in _rules_threadsafe)
            {
                if (r.InputChannel.Channel + 1 > channels)
                {
                    channels = r.InputChannel.Channel + 1;
                }

                if (r.OutputChannel.Channel + 1 > channels)
                {
                    channels = r.OutputChannel.Channel + 1;
                }
            }

            return channels;
        }
    }

    public override bool HasMQACompatibleDSP   => true;
    public override bool HasMQAIncompatibleDSP => false;

    #region Lifecycle

    public override void Compute()
    {
        // 32 when all channels are shown, otherwise MaxChannelCount with a floor of 8: a count of
        // 2 gives 8 and a count of 12 gives 12.
        int c = _item.ShowAllChannels ? 32 : Math.Max(8, _item.MaxChannelCount);
        // The list is rebuilt and Changed is raised only when the count differs, so repeated
        // Compute passes with the same count do nothing.
        if (_all_channels.Count != c)
        {
            WriteBarrier();
            _all_channels = DspConfig.DspChannels_GlobalAll.Take(c).ToDataList();
            OnChanged();
        }
    }

    #endregion

    #region Parametric EQ interface

    private PEQRemixRule DefaultRule(int i)
    {
        var channel = DspConfig.DspChannels_GlobalAll[i];
        return new PEQRemixRule(this, channel, channel, 0, false);
    }

    public DataList<DspChannel> Channels => _all_channels;
    public DataList<Api.PEQRemixRule>            Rules    => _rules;

    public void RemoveRules(IList<Api.PEQRemixRule> rules, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            // Rules passed in that are not in the list are simply ignored; every matching one is
            // removed before one UpdateRules call.
            _rules.RemoveAll(x => rules.Contains(x));
            UpdateRules();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void CreateRule(PEQRemixRuleCreate data, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            _rules.Add(new PEQRemixRule(this, data.InputChannel, data.OutputChannel, data.GainDb, data.InvertPhase));
            UpdateRules();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    internal void UpdateRules()
    {
        // The existing JSON list is cleared and refilled, so the stored "rules" always mirror
        // _rules in the same order.
        var rules = _data.GetOptList("rules") ?? [];
        rules.Clear();
        foreach (var rule in _rules)
        {
            rules.Add(new JDictionary("input_channel",  rule.InputChannel.Channel,
                                      "output_channel", rule.OutputChannel.Channel,
                                      "gain_db",        rule.GainDb,
                                      "invert_phase",   rule.InvertPhase));
        }

        _data["rules"] = rules;
        _rules_threadsafe = _rules.Select(x => (PEQRemixRule)x).ToArray();
        // Update runs after both _data and the snapshot are current, so a rebuild sees the new
        // rules.
        Update(null);
    }

    #endregion

    #region ParametricEQImp interface

    public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
    {
        var rules       = new List<RemixSpec>();
        // For each channel in full layout order, this finds its index in the incoming stream.
        var in_channels = StreamChannelLayoutUtils.GetChannelsInOrder(StreamChannelLayout.All)
                                                  .Select(x => stream.Format.ChannelToIndex(x)).ToArray();

        // make sure we have no partial channels
        if (in_channels.Length != stream.Format.Channels)
        {
            // A differing count means the stream needs remapping into layout order.
            stream = new ChannelMappingStream(env, stream, in_channels);
        }
        else
        {
            // With the same count, remapping is needed only if some channel sits out of order; an
            // identity order keeps the stream as is.
            for (int i = 0; i < in_channels.Length; ++i)
            {
                if (in_channels[i] != i)
                {
                    stream = new ChannelMappingStream(env, stream, in_channels);
                    break;
                }
            }
        }

        foreach (var rule in _rules_threadsafe)
        {
            rules.Add(new RemixSpec(rule.InputChannel.Channel, rule.OutputChannel.Channel,
                                    AudioStreamUtil.DbGainToLinearGain(rule.GainDb), rule.InvertPhase));
        }

        // The output channel count is the largest of 8, MaxChannelCount and the input count:
        // MaxChannelCount 6 with 2 inputs gives 8, while MaxChannelCount 10 with 12 inputs gives
        // 12.
        return new RemixStream(env, stream, Math.Max(_item.MaxChannelCount < 8 ? 8 : _item.MaxChannelCount, stream.Format.Channels), rules.ToArray());
    }

    #endregion

    #region PEQRemix interface

    protected override void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }

    event Action<Api.PEQRemix> Api.PEQRemix.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    private static readonly Event<Action<Api.PEQRemix>> ChangedEvent = new();

    #endregion
}
