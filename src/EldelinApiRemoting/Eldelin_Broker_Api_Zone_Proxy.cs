using System;
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Holds no remote state of its own beyond the context and object id; everything else is a local
/// copy of properties decoded by Populate and exposed read-only through explicit interface members,
/// so callers reach them only through a Zone reference.
/// </summary>
public class Eldelin_Broker_Api_Zone_Proxy : SharedObject<Eldelin_Broker_Api_Zone_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Zone
{
    /// <summary>
    /// Remoting context used both to resolve object references while decoding and to send commands;
    /// readonly, so each proxy stays bound to one context for its whole life.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote zone object; it is passed as the first argument of every
    /// CallMethod, so each command addresses exactly this zone.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Internal, so proxies are created only inside this assembly; the context and id given here
    /// are never reassigned afterwards.
    /// </summary>
    internal Eldelin_Broker_Api_Zone_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the same context, object id and
    /// referenced objects (lists, queue, now-playing item and so on); only value-typed fields such
    /// as bools, ints and enums are copied by value.
    /// </summary>
    protected override Eldelin_Broker_Api_Zone_Proxy Copy()
    {
        var r = (Eldelin_Broker_Api_Zone_Proxy)MemberwiseClone();
        return r;
    }

    /// <summary>
    /// Exposes the private context through the IReferenceTypeProxy interface without adding a
    /// public member to the class.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    /// <summary>
    /// Returns the same id that every command sends, letting remoting code match this proxy to its
    /// remote object.
    /// </summary>
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Sets every backing field to its type's default: false for flags, 0 for numbers and the
    /// underlying value 0 for enums, and null for strings, object references and the nullable
    /// fields. Populate calls it before decoding any update, so a property missing from that update
    /// ends at this default rather than keeping its old value.
    /// </summary>
    internal void Reset()
    {
        // Sooid is reset to default(Sooid), whatever that value is for the type.
        _backing__Eldelin_Broker_Api_Zone_zoneid = default(Sooid);
        _backing__Eldelin_Broker_Api_Zone_signalpath = default(Zalsabex.Broker.Api.SignalPath);
        _backing__Eldelin_Broker_Api_Zone_endpoints = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>);
        _backing__Eldelin_Broker_Api_Zone_mode = default(Zalsabex.Broker.Api.ZoneMode);
        _backing__Eldelin_Broker_Api_Zone_state = default(Zalsabex.Broker.Api.ZoneState);
        _backing__Eldelin_Broker_Api_Zone_seekposition = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_Zone_waveformdata = default(Zalsabex.Broker.Api.DataList<int>);
        _backing__Eldelin_Broker_Api_Zone_audioinput = default(Zalsabex.Broker.Api.AudioInputMedia);
        _backing__Eldelin_Broker_Api_Zone_channel = default(Zalsabex.Broker.Api.ChannelMedia);
        _backing__Eldelin_Broker_Api_Zone_nowplaying = default(Zalsabex.Broker.Api.TransportItem);
        _backing__Eldelin_Broker_Api_Zone_queue = default(Zalsabex.Broker.Api.Queue);
        _backing__Eldelin_Broker_Api_Zone_swim = default(Zalsabex.Broker.Api.Swim);
        _backing__Eldelin_Broker_Api_Zone_isnextallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_isskipallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_ispreviousallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_ispauseallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_isplayallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_isseekallowed = default(bool);
        _backing__Eldelin_Broker_Api_Zone_autoswim = default(bool);
        _backing__Eldelin_Broker_Api_Zone_canautoswimnow = default(bool);
        _backing__Eldelin_Broker_Api_Zone_loop = default(Zalsabex.Broker.Api.LoopMode);
        _backing__Eldelin_Broker_Api_Zone_shuffle = default(bool);
        _backing__Eldelin_Broker_Api_Zone_crossfade = default(int);
        _backing__Eldelin_Broker_Api_Zone_volumeleveling = default(Zalsabex.Broker.Api.VolumeLeveling);
        _backing__Eldelin_Broker_Api_Zone_volumelevelingdefaultadjustment = default(double);
        _backing__Eldelin_Broker_Api_Zone_volumelevelingtargetlevel = default(double);
        _backing__Eldelin_Broker_Api_Zone_privatetomachineid = default(System.Nullable<System.Guid>);
        _backing__Eldelin_Broker_Api_Zone_name = default(string);
        _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingdefaultadjustment = default(bool);
        _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingtargetlevel = default(bool);
        _backing__Eldelin_Broker_Api_Zone_issleeptimerenabled = default(bool);
        _backing__Eldelin_Broker_Api_Zone_sleeptimerdurationminutes = default(int);
        _backing__Eldelin_Broker_Api_Zone_sleeptimerexpiration = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_Zone_sleeptimerpendingattrackend = default(bool);
        _backing__Eldelin_Broker_Api_Zone_iconkey = default(string);
        _backing__Eldelin_Broker_Api_Zone_canundo = default(bool);
    }

    /// <summary>
    /// Decodes a property stream starting at r[pos] and advances pos past it, including past the
    /// terminating zero. The stream is a list of entries, each a nonzero key followed by a value
    /// whose encoding depends on the property, and a key of 0 ends the list. When initial is false
    /// the object is cleared first and Changed is raised at the end. When it is true, fields are
    /// written over without clearing and no event fires, which suits the first fill of a new proxy.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Updates replace the whole state: without the Reset below, a property absent from an
        // update would keep its previous value.
        if (!initial)
        {
            // Called before Reset so the writes that follow go through the base class's write
            // path; keep it ahead of any field assignment in this method.
            WriteBarrier(false);
            Reset();
        }

        // k is an index into props, not the field number itself; the mapping's LocalId picks the
        // field. For example, if props[3].LocalId is 23, the stream entry with key 3 is read with
        // ReadInteger into the crossfade field.
        int k;
        // Zero is reserved as the end marker, so props[0] is never looked up; a key at or beyond
        // props.Length makes the array access below throw IndexOutOfRangeException.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The props table is supplied by the caller and can change between calls, so the same
            // wire key can mean different fields in different streams.
            var p = props[k];

            // Each case must read exactly as many bytes as its value occupies, because pos is
            // shared and the next key is read from wherever this case leaves it.
            switch (p.LocalId)
            {
                case 1:
                    // The zone id is read with the format-specific ReadSooid, unlike the other
                    // scalar fields.
                    _backing__Eldelin_Broker_Api_Zone_zoneid = RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2:
                    // Object-valued properties are decoded by the context rather than by
                    // RemotingUtils, so the stream holds a reference the context resolves; the
                    // cast throws InvalidCastException if the resolved object is of another type.
                    _backing__Eldelin_Broker_Api_Zone_signalpath = (Zalsabex.Broker.Api.SignalPath)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Zone_endpoints = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>)_cx.GetObject(r, ref pos);
                    break;
                case 4:
                    // Enums travel as plain integers and are cast without range checks, so a
                    // number with no named member still ends up stored in the field.
                    _backing__Eldelin_Broker_Api_Zone_mode = (Zalsabex.Broker.Api.ZoneMode)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Zone_state = (Zalsabex.Broker.Api.ZoneState)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6:
                    // SeekPosition uses the optional reader, so it can hold null, which Reset also
                    // produces.
                    _backing__Eldelin_Broker_Api_Zone_seekposition = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Zone_waveformdata = (Zalsabex.Broker.Api.DataList<int>)_cx.GetObject(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_Zone_audioinput = (Zalsabex.Broker.Api.AudioInputMedia)_cx.GetObject(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_Zone_channel = (Zalsabex.Broker.Api.ChannelMedia)_cx.GetObject(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_Zone_nowplaying = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_Zone_queue = (Zalsabex.Broker.Api.Queue)_cx.GetObject(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_Zone_swim = (Zalsabex.Broker.Api.Swim)_cx.GetObject(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_Zone_isnextallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_Zone_isskipallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_Zone_ispreviousallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_Zone_ispauseallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_Zone_isplayallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_Zone_isseekallowed = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 19:
                    _backing__Eldelin_Broker_Api_Zone_autoswim = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 20:
                    _backing__Eldelin_Broker_Api_Zone_canautoswimnow = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_Zone_loop = (Zalsabex.Broker.Api.LoopMode)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_Zone_shuffle = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 23:
                    // Crossfade is stored as the raw integer sent; no unit conversion or clamping
                    // happens here.
                    _backing__Eldelin_Broker_Api_Zone_crossfade = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 24:
                    _backing__Eldelin_Broker_Api_Zone_volumeleveling = (Zalsabex.Broker.Api.VolumeLeveling)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 25:
                    // Both volume-leveling numbers are doubles; the Supports flags in cases 29 and
                    // 30 are separate fields and are not checked against them here.
                    _backing__Eldelin_Broker_Api_Zone_volumelevelingdefaultadjustment = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                case 26:
                    _backing__Eldelin_Broker_Api_Zone_volumelevelingtargetlevel = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                case 27:
                    // The machine id is optional and may decode to null.
                    _backing__Eldelin_Broker_Api_Zone_privatetomachineid = RemotingUtils.ReadOptionalGuid(r, ref pos);
                    break;
                case 28:
                    _backing__Eldelin_Broker_Api_Zone_name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 29:
                    _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingdefaultadjustment = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 30:
                    _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingtargetlevel = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 31:
                    _backing__Eldelin_Broker_Api_Zone_issleeptimerenabled = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 32:
                    _backing__Eldelin_Broker_Api_Zone_sleeptimerdurationminutes = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 33:
                    // The sleep timer expiration is optional; after Reset it is null until an
                    // update supplies it.
                    _backing__Eldelin_Broker_Api_Zone_sleeptimerexpiration = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 34:
                    _backing__Eldelin_Broker_Api_Zone_sleeptimerpendingattrackend = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 35:
                    _backing__Eldelin_Broker_Api_Zone_iconkey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 36:
                    _backing__Eldelin_Broker_Api_Zone_canundo = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Mappings whose LocalId has no case here consume their own value through Skip,
                // keeping pos aligned so later entries still decode correctly.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Raised only after the whole stream has been read, so handlers see a complete set of new
        // values rather than a half-updated object; the handler gets this proxy typed as the Zone
        // interface.
        if (!initial)
            FireEvent(_Eldelin_Broker_Api_Zone_ChangedEvent, h => h((Zalsabex.Broker.Api.Zone)this));
    }

    /// <summary>
    /// Static, so a single Event object serves every proxy of this type; AddHandler, RemoveHandler
    /// and FireEvent receive it as an argument.
    /// </summary>
    static Eldelin.Concurrency.Event<
        System.Action<Zalsabex.Broker.Api.Zone>
        > _Eldelin_Broker_Api_Zone_ChangedEvent = new Eldelin.Concurrency.Event<
        System.Action<Zalsabex.Broker.Api.Zone>
        >();

    /// <summary>
    /// No zone-specific remote events are handled, so every event id reaches the default case and
    /// throws MissingEventException with the id in its message. Changed does not come through here;
    /// Populate raises it.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions go through the base class's handler methods together with the shared static
    /// Event object, rather than through a field-like event.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.Zone> Zalsabex.Broker.Api.Zone.Changed
    {
        add
        {
            AddHandler(_Eldelin_Broker_Api_Zone_ChangedEvent, value);
        }

        remove
        {
            RemoveHandler(_Eldelin_Broker_Api_Zone_ChangedEvent, value);
        }
    }

    /// <summary>
    /// Writes one boolean and sends it without a reply callback, so the caller gets no
    /// confirmation; the AutoSwim property changes only when a later Populate brings a new value.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetAutoSwim(
        bool autoswim
        )
    {
            // All of the argument encoding and the CallMethod call happen inside the lambda given
            // to Post; every command in this class follows this pattern.
            Post((clientcx) =>
            {
                using (var my_oarg_autoswim = new MemoryStream())
                {
                    RemotingUtils.WriteBoolean(autoswim, my_oarg_autoswim);
                
                    // Method 145. Each command uses its own fixed number from 145 to 169, and the
                    // order of the arguments written to the stream is part of that contract.
                    _cx.CallMethod(_oid, 145,
                        my_oarg_autoswim.ToArray());
                }
            });
    }
    /// <summary>
    /// Takes no arguments, so the stream stays empty and a zero-length byte array is sent.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.AutoSwimNow(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 146,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// The enum is sent as its underlying integer, which must match what Populate reads for the
    /// Loop property; renumbering LoopMode members would change what both sides mean.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetLoop(
        LoopMode loop
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_loop = new MemoryStream())
                {
                    RemotingUtils.WriteInteger((int)loop, my_oarg_loop);
                
                    _cx.CallMethod(_oid, 147,
                        my_oarg_loop.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends the requested shuffle flag; the local Shuffle property is not changed here.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetShuffle(
        bool shuffle
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_shuffle = new MemoryStream())
                {
                    RemotingUtils.WriteBoolean(shuffle, my_oarg_shuffle);
                
                    _cx.CallMethod(_oid, 148,
                        my_oarg_shuffle.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends the new name through WriteString; the Name property keeps its old value until an
    /// update arrives.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetName(
        string name
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_name = new MemoryStream())
                {
                    RemotingUtils.WriteString(name, my_oarg_name);
                
                    _cx.CallMethod(_oid, 149,
                        my_oarg_name.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends the integer unchanged; no range check happens on this side.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetCrossFade(
        int crossfade
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_crossfade = new MemoryStream())
                {
                    RemotingUtils.WriteInteger(crossfade, my_oarg_crossfade);
                
                    _cx.CallMethod(_oid, 150,
                        my_oarg_crossfade.ToArray());
                }
            });
    }
    /// <summary>
    /// Sent as an integer for the same reason as SetLoop: the VolumeLeveling numbering is shared
    /// with the decoder.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetVolumeLeveling(
        VolumeLeveling volumeleveling
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_volumeleveling = new MemoryStream())
                {
                    RemotingUtils.WriteInteger((int)volumeleveling, my_oarg_volumeleveling);
                
                    _cx.CallMethod(_oid, 151,
                        my_oarg_volumeleveling.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends the double without checking SupportsVolumeLevelingDefaultAdjustment; callers that care
    /// must check that flag first.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetVolumeLevelingDefaultAdjustment(
        double adj
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_adj = new MemoryStream())
                {
                    RemotingUtils.WriteDouble(adj, my_oarg_adj);
                
                    _cx.CallMethod(_oid, 152,
                        my_oarg_adj.ToArray());
                }
            });
    }
    /// <summary>
    /// Same pattern as the default adjustment, but under its own method number, and
    /// SupportsVolumeLevelingTargetLevel is not checked either.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetVolumeLevelingTargetLevel(
        double adj
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_adj = new MemoryStream())
                {
                    RemotingUtils.WriteDouble(adj, my_oarg_adj);
                
                    _cx.CallMethod(_oid, 153,
                        my_oarg_adj.ToArray());
                }
            });
    }
    /// <summary>
    /// Both arguments are nullable and both are always written, even when null. For example,
    /// passing null for is_enabled and 30 for duration_minutes sends an empty optional boolean
    /// followed by the optional integer 30.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetSleepTimer(
        bool? is_enabled, 
        int? duration_minutes, 
        Base.ResultCallback cb_result
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                    // The write order, is_enabled before duration_minutes, is part of the wire
                    // format and must match what the receiver reads.
                    RemotingUtils.WriteOptionalBoolean(is_enabled, my_oarg);
                    RemotingUtils.WriteOptionalInteger(duration_minutes, my_oarg);
                
                    // Unlike the fire-and-forget commands, this call passes a ResultCallback that
                    // receives the raw reply bytes.
                    _cx.CallMethod(_oid, 154,
                        my_oarg.ToArray(),
                        new ResultCallback<byte[]>(result =>
                        {
                            // A null cb_result does not stop the call; the command is still sent
                            // and only the reply is dropped. Otherwise the reply, wrapped in a
                            // Result, is passed to the caller's callback through clientcx.Post,
                            // not called directly.
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result(
                                    result))
                                );
                        })
                        );
                }
            });
    }
    /// <summary>
    /// Same request and reply shape as SetSleepTimer, with one string argument.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SetIconKey(
        string icon_key, 
        Base.ResultCallback cb_result
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_icon_key = new MemoryStream())
                {
                    RemotingUtils.WriteString(icon_key, my_oarg_icon_key);
                
                    _cx.CallMethod(_oid, 155,
                        my_oarg_icon_key.ToArray(),
                        new ResultCallback<byte[]>(result =>
                        {
                            // Same null check and clientcx hand-off as SetSleepTimer, so cb_result
                            // is only run through the client context.
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result(
                                    result))
                                );
                        })
                        );
                }
            });
    }
    /// <summary>
    /// Sends no arguments and no callback.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.RemoveAll(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 156,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// The mode string is sent as given; its allowed values are not checked here.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Clear(
        string mode
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_mode = new MemoryStream())
                {
                    RemotingUtils.WriteString(mode, my_oarg_mode);
                
                    _cx.CallMethod(_oid, 157,
                        my_oarg_mode.ToArray());
                }
            });
    }
    /// <summary>
    /// Play, PlayPause, Pause, Unpause, Suspend, Stop, Next, Skip and Previous share one shape: an
    /// empty argument array, a distinct method number and no reply. The Is*Allowed flags are not
    /// checked before sending.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Play(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 158,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends a command distinct from Play and Pause; the choice between them is left to the
    /// receiver.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.PlayPause(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 159,
                        my_oarg.ToArray());
                }
            });
    }
    void Zalsabex.Broker.Api.Zone.Pause(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 160,
                        my_oarg.ToArray());
                }
            });
    }
    void Zalsabex.Broker.Api.Zone.Unpause(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 161,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// Sends its own method number, separate from Pause and Stop, so the receiver can treat the
    /// three differently.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Suspend(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 162,
                        my_oarg.ToArray());
                }
            });
    }
    void Zalsabex.Broker.Api.Zone.Stop(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 163,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// Next and Skip use separate method numbers even though both take no arguments.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Next(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 164,
                        my_oarg.ToArray());
                }
            });
    }
    void Zalsabex.Broker.Api.Zone.Skip(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 165,
                        my_oarg.ToArray());
                }
            });
    }
    void Zalsabex.Broker.Api.Zone.Previous(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 166,
                        my_oarg.ToArray());
                }
            });
    }
    /// <summary>
    /// Seek sends seconds as an absolute value, while SeekRelative sends the same integer as an
    /// offset from the current position, for example -10 to go back ten seconds. Each uses its own
    /// method number, 167 or 168.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Seek(
        int seconds, 
        Base.ResultCallback cb_done
        )
    {
            // The reply is routed the same way as in SetSleepTimer: through clientcx, and only if
            // cb_done is not null.
            Post((clientcx) =>
            {
                using (var my_oarg_seconds = new MemoryStream())
                {
                    RemotingUtils.WriteInteger(seconds, my_oarg_seconds);
                
                    _cx.CallMethod(_oid, 167,
                        my_oarg_seconds.ToArray(),
                        new ResultCallback<byte[]>(result =>
                        {
                            if (cb_done != null)
                                clientcx.Post(() => cb_done(new Result(
                                    result))
                                );
                        })
                        );
                }
            });
    }
    /// <summary>
    /// Differs from Seek only in the method number; the encoding of seconds is identical.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.SeekRelative(
        int seconds, 
        Base.ResultCallback cb_done
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg_seconds = new MemoryStream())
                {
                    RemotingUtils.WriteInteger(seconds, my_oarg_seconds);
                
                    _cx.CallMethod(_oid, 168,
                        my_oarg_seconds.ToArray(),
                        new ResultCallback<byte[]>(result =>
                        {
                            if (cb_done != null)
                                clientcx.Post(() => cb_done(new Result(
                                    result))
                                );
                        })
                        );
                }
            });
    }
    /// <summary>
    /// The final command; it is sent without checking the CanUndo flag.
    /// </summary>
    void Zalsabex.Broker.Api.Zone.Undo(
        )
    {
            Post((clientcx) =>
            {
                using (var my_oarg = new MemoryStream())
                {
                
                    _cx.CallMethod(_oid, 169,
                        my_oarg.ToArray());
                }
            });
    }

            /// <summary>
            /// Each getter passes the base class's Read a lambda that picks one backing field,
            /// rather than reading the field directly, so every read goes through the base class.
            /// Values are whatever the last Populate left, or defaults if Reset ran and nothing set
            /// them since.
            /// </summary>
            Sooid Zalsabex.Broker.Api.Zone.ZoneId
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_zoneid); }
            }
            Zalsabex.Broker.Api.SignalPath Zalsabex.Broker.Api.Zone.SignalPath
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_signalpath); }
            }
            Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> Zalsabex.Broker.Api.Zone.Endpoints
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_endpoints); }
            }
            Zalsabex.Broker.Api.ZoneMode Zalsabex.Broker.Api.Zone.Mode
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_mode); }
            }
            Zalsabex.Broker.Api.ZoneState Zalsabex.Broker.Api.Zone.State
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_state); }
            }
            /// <summary>
            /// Null both when the stream sent no value and after Reset, so callers cannot tell
            /// these two cases apart from this property.
            /// </summary>
            System.Nullable<int> Zalsabex.Broker.Api.Zone.SeekPosition
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_seekposition); }
            }
            Zalsabex.Broker.Api.DataList<int> Zalsabex.Broker.Api.Zone.WaveformData
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_waveformdata); }
            }
            Zalsabex.Broker.Api.AudioInputMedia Zalsabex.Broker.Api.Zone.AudioInput
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_audioinput); }
            }
            Zalsabex.Broker.Api.ChannelMedia Zalsabex.Broker.Api.Zone.Channel
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_channel); }
            }
            Zalsabex.Broker.Api.TransportItem Zalsabex.Broker.Api.Zone.NowPlaying
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_nowplaying); }
            }
            Zalsabex.Broker.Api.Queue Zalsabex.Broker.Api.Zone.Queue
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_queue); }
            }
            Zalsabex.Broker.Api.Swim Zalsabex.Broker.Api.Zone.Swim
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_swim); }
            }
            /// <summary>
            /// These permission flags only mirror what the last update reported; the command
            /// methods above do not consult them.
            /// </summary>
            bool Zalsabex.Broker.Api.Zone.IsNextAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_isnextallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.IsSkipAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_isskipallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.IsPreviousAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_ispreviousallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.IsPauseAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_ispauseallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.IsPlayAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_isplayallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.IsSeekAllowed
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_isseekallowed); }
            }
            bool Zalsabex.Broker.Api.Zone.AutoSwim
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_autoswim); }
            }
            bool Zalsabex.Broker.Api.Zone.CanAutoSwimNow
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_canautoswimnow); }
            }
            Zalsabex.Broker.Api.LoopMode Zalsabex.Broker.Api.Zone.Loop
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_loop); }
            }
            bool Zalsabex.Broker.Api.Zone.Shuffle
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_shuffle); }
            }
            int Zalsabex.Broker.Api.Zone.CrossFade
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_crossfade); }
            }
            Zalsabex.Broker.Api.VolumeLeveling Zalsabex.Broker.Api.Zone.VolumeLeveling
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_volumeleveling); }
            }
            double Zalsabex.Broker.Api.Zone.VolumeLevelingDefaultAdjustment
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_volumelevelingdefaultadjustment); }
            }
            double Zalsabex.Broker.Api.Zone.VolumeLevelingTargetLevel
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_volumelevelingtargetlevel); }
            }
            /// <summary>
            /// Nullable; Populate reads it with the optional GUID reader.
            /// </summary>
            System.Nullable<System.Guid> Zalsabex.Broker.Api.Zone.PrivateToMachineId
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_privatetomachineid); }
            }
            string Zalsabex.Broker.Api.Zone.Name
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_name); }
            }
            bool Zalsabex.Broker.Api.Zone.SupportsVolumeLevelingDefaultAdjustment
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingdefaultadjustment); }
            }
            bool Zalsabex.Broker.Api.Zone.SupportsVolumeLevelingTargetLevel
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingtargetlevel); }
            }
            bool Zalsabex.Broker.Api.Zone.IsSleepTimerEnabled
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_issleeptimerenabled); }
            }
            int Zalsabex.Broker.Api.Zone.SleepTimerDurationMinutes
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_sleeptimerdurationminutes); }
            }
            /// <summary>
            /// Nullable, and reset to null on every update that does not include it.
            /// </summary>
            System.Nullable<System.DateTime> Zalsabex.Broker.Api.Zone.SleepTimerExpiration
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_sleeptimerexpiration); }
            }
            bool Zalsabex.Broker.Api.Zone.SleepTimerPendingAtTrackEnd
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_sleeptimerpendingattrackend); }
            }
            string Zalsabex.Broker.Api.Zone.IconKey
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_iconkey); }
            }
            bool Zalsabex.Broker.Api.Zone.CanUndo
            {
                get { return Read(_ => _._backing__Eldelin_Broker_Api_Zone_canundo); }
            }
    
    #region Backing fields
    /// <summary>
    /// Each field matches one LocalId case in Populate and one line in Reset; adding a property
    /// means adding it in all three places plus a getter.
    /// </summary>
    private Sooid _backing__Eldelin_Broker_Api_Zone_zoneid;
    private Zalsabex.Broker.Api.SignalPath _backing__Eldelin_Broker_Api_Zone_signalpath;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> _backing__Eldelin_Broker_Api_Zone_endpoints;
    private Zalsabex.Broker.Api.ZoneMode _backing__Eldelin_Broker_Api_Zone_mode;
    private Zalsabex.Broker.Api.ZoneState _backing__Eldelin_Broker_Api_Zone_state;
    private System.Nullable<int> _backing__Eldelin_Broker_Api_Zone_seekposition;
    private Zalsabex.Broker.Api.DataList<int> _backing__Eldelin_Broker_Api_Zone_waveformdata;
    private Zalsabex.Broker.Api.AudioInputMedia _backing__Eldelin_Broker_Api_Zone_audioinput;
    private Zalsabex.Broker.Api.ChannelMedia _backing__Eldelin_Broker_Api_Zone_channel;
    private Zalsabex.Broker.Api.TransportItem _backing__Eldelin_Broker_Api_Zone_nowplaying;
    private Zalsabex.Broker.Api.Queue _backing__Eldelin_Broker_Api_Zone_queue;
    private Zalsabex.Broker.Api.Swim _backing__Eldelin_Broker_Api_Zone_swim;
    private bool _backing__Eldelin_Broker_Api_Zone_isnextallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_isskipallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_ispreviousallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_ispauseallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_isplayallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_isseekallowed;
    private bool _backing__Eldelin_Broker_Api_Zone_autoswim;
    private bool _backing__Eldelin_Broker_Api_Zone_canautoswimnow;
    private Zalsabex.Broker.Api.LoopMode _backing__Eldelin_Broker_Api_Zone_loop;
    private bool _backing__Eldelin_Broker_Api_Zone_shuffle;
    private int _backing__Eldelin_Broker_Api_Zone_crossfade;
    private Zalsabex.Broker.Api.VolumeLeveling _backing__Eldelin_Broker_Api_Zone_volumeleveling;
    private double _backing__Eldelin_Broker_Api_Zone_volumelevelingdefaultadjustment;
    private double _backing__Eldelin_Broker_Api_Zone_volumelevelingtargetlevel;
    private System.Nullable<System.Guid> _backing__Eldelin_Broker_Api_Zone_privatetomachineid;
    private string _backing__Eldelin_Broker_Api_Zone_name;
    private bool _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingdefaultadjustment;
    private bool _backing__Eldelin_Broker_Api_Zone_supportsvolumelevelingtargetlevel;
    private bool _backing__Eldelin_Broker_Api_Zone_issleeptimerenabled;
    private int _backing__Eldelin_Broker_Api_Zone_sleeptimerdurationminutes;
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_Zone_sleeptimerexpiration;
    private bool _backing__Eldelin_Broker_Api_Zone_sleeptimerpendingattrackend;
    private string _backing__Eldelin_Broker_Api_Zone_iconkey;
    private bool _backing__Eldelin_Broker_Api_Zone_canundo;
    #endregion
}
