/*
 * Holds one remix rule, with its input and output channel, gain in dB and phase inversion, and
 * belongs to a PEQRemix. The internal and public getters return the fields directly for use inside
 * the transport code, such as the owner's BuildImp and UpdateRules. The explicit interface getters
 * go through Read. Each setter runs its work through Post and calls WriteBarrier, stores the value
 * and calls the owner's UpdateRules so its JSON and snapshot follow. It then raises this rule's
 * Changed and reports success.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Base;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;

namespace Zalsabex.Broker.Transport;

[Imported(typeof(Api.PEQRemixRule))]
[AllowedWhen(ShareableWhen.UpdateThread)]
[DataContract]
public class PEQRemixRule : SharedObject<PEQRemixRule, TransportThread>, Api.PEQRemixRule
{
    public PEQRemixRule(PEQRemix filter, DspChannel input_channel, DspChannel output_channel, double gain_db,
                        bool        invert_phase)
    {
        _filter        = filter;
        _input_channel = input_channel;
        _output_channel = output_channel;
        _gain_db       = gain_db;
        _invert_phase  = invert_phase;
    }

    /// <summary>
    /// Owning filter; every setter calls its UpdateRules after a change.
    /// </summary>
    private readonly PEQRemix _filter;

    [DataMember] private DspChannel _input_channel;
    [DataMember] private DspChannel _output_channel;
    [DataMember] private double     _gain_db;
    [DataMember] private bool       _invert_phase;

    #region InputChannel

    internal      DspChannel InputChannel    => _input_channel;
    DspChannel Api.PEQRemixRule.InputChannel => Read(self => self._input_channel);

    public void SetInputChannel(DspChannel channel, ResultCallback cb_result)
    {
        // A null channel throws at once in the caller, before any work is posted.
        ArgumentNullException.ThrowIfNull(channel, nameof(channel));

        Post(clientcx =>
        {
            WriteBarrier();
            _input_channel = channel;
            // The owner is updated before Changed fires, so handlers see stored data that already
            // holds the new channel.
            _filter.UpdateRules();
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    #endregion

    #region OutputChannel

    internal       DspChannel OutputChannel    => _output_channel;
    DspChannel Api.PEQRemixRule.OutputChannel  => Read(self => self._output_channel);

    public void SetOutputChannel(DspChannel channel, ResultCallback cb_result)
    {
        ArgumentNullException.ThrowIfNull(channel, nameof(channel));

        Post(clientcx =>
        {
            WriteBarrier();
            _output_channel = channel;
            _filter.UpdateRules();
            OnChanged();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    #endregion

    #region GainDb

    public double GainDb
    {
        get => _gain_db;
    }
    double Api.PEQRemixRule.GainDb => Read(self => self._gain_db);

    public void SetGainDb(double gain_db, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            // Exact comparison: an equal value skips the write, UpdateRules and the event, but
            // success is still reported.
            if (gain_db != _gain_db)
            {
                WriteBarrier();
                _gain_db = gain_db;
                _filter.UpdateRules();
                OnChanged();
            }

            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    #endregion

    #region InvertPhase

    public bool InvertPhase
    {
        get => _invert_phase;
    }
    bool Api.PEQRemixRule.InvertPhase => Read(self => self._invert_phase);

    public void SetInvertPhase(bool invert_phase, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            // An unchanged flag likewise skips everything except the success callback.
            if (invert_phase != _invert_phase)
            {
                WriteBarrier();
                _invert_phase = invert_phase;
                _filter.UpdateRules();
                OnChanged();
            }

            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    #endregion

    #region PEQRemixRule interface

    public event Action<Api.PEQRemixRule>              Changed {add => AddHandler(ChangedEvent, value); remove => RemoveHandler(ChangedEvent, value);}
    /// <summary>
    /// Raises only this rule's event; the owner is reached through UpdateRules instead.
    /// </summary>
    private void OnChanged() => FireEvent(ChangedEvent, h => h(this));
    private static readonly Event<Action<Api.PEQRemixRule>> ChangedEvent = new();


    #endregion
}
