/*
 * Applies one user-given second-order IIR section, with coefficients a1, a2, b0, b1 and b2, to
 * every enabled PEQ channel. The coefficients are read from _data under those keys and each
 * defaults to 0 when it is absent. Each setter runs its work through Post, writes the field and
 * _data together, calls Update and reports success. BuildImp adds the section to an incoming
 * IIRStream, or wraps the stream in a new one.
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

[Imported(typeof(Api.PEQSOS))]
[DataContract]
public class PEQSOS : PEQFilterImpBase<PEQSOS>, Api.PEQSOS
{
    private readonly DataList<Api.PEQChannel> _channels;
    private PEQChannel[]                  _channels_threadsafe;

    public PEQSOS(PEQItem item, JDictionary data) : base(item, data)
    {
        // Each missing key falls back to 0 on its own, so partly stored data still loads.
        _a1 = data.GetOptDouble("a1") ?? 0;
        _a2 = data.GetOptDouble("a2") ?? 0;
        _b0 = data.GetOptDouble("b0") ?? 0;
        _b1 = data.GetOptDouble("b1") ?? 0;
        _b2 = data.GetOptDouble("b2") ?? 0;

        // Fills the channel list and its array copy in one call.
        _channels = GetPEQChannels(out _channels_threadsafe);
    }

    public override int ChannelsUsed => GetChannelsUsed(_channels_threadsafe);

    public override bool HasMQACompatibleDSP   => true;
    public override bool HasMQAIncompatibleDSP => false;

    [DataMember] private double _a1;
    [DataMember] private double _a2;
    [DataMember] private double _b0;
    [DataMember] private double _b1;
    [DataMember] private double _b2;

    /// <summary>
    /// Public getters go through Read, while BuildImp reads the fields directly.
    /// </summary>
    public double A1 => Read(self => self._a1);
    public double A2 => Read(self => self._a2);
    public double B0 => Read(self => self._b0);
    public double B1 => Read(self => self._b1);
    public double B2 => Read(self => self._b2);

    public void SetA1(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            // The chained assignment stores one value into both the field and _data, so the two
            // cannot drift apart.
            _data["a1"] = _a1 = value;
            Update();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void SetA2(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            _data["a2"] = _a2 = value;
            Update();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void SetB0(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            _data["b0"] = _b0 = value;
            Update();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void SetB1(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            _data["b1"] = _b1 = value;
            Update();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public void SetB2(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();
            _data["b2"] = _b2 = value;
            Update();
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
    {
        // When the incoming stream is already an IIRStream, the filters are added to it, so this
        // section joins the previous IIR stage instead of starting a new one.
        if (stream is not IIRStream iir)
        {
            iir = new IIRStream(env, stream);
        }

        foreach (var peqchannel in _channels_threadsafe)
        {
            if (peqchannel.IsEnabled)
            {
                // Each enabled channel gets a filter with a single section made of the same five
                // coefficients; disabled channels get no filter.
                iir.AddFilter(new IIRFilterSpec
                {
                    Channel             = peqchannel.Channel.Channel,
                    SecondOrderSections =
                    {
                        new IIR_SOS
                        {
                            A1 = _a1,
                            A2 = _a2,
                            B0 = _b0,
                            B1 = _b1,
                            B2 = _b2
                        }
                    }
                });
            }
        }

        // The IIRStream is returned even when no channel is enabled, and then this call has added
        // no filter to it.
        return iir;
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

    #region PEQSOS interface

    /// <summary>
    /// Fires this type's Changed event before the base class handling runs.
    /// </summary>
    protected override void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }

    event Action<Api.PEQSOS> Api.PEQSOS.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    private static readonly Event<Action<Api.PEQSOS>> ChangedEvent = new();

    #endregion
}
