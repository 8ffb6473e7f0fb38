/*
 * Connects a zone object to the remoting layer. Create makes a proxy bound to the shared context
 * for a remote object id, and Populate lets that proxy apply received property bytes. Serialize
 * writes each non-default zone property as a numeric tag (1 to 36) followed by its value, or an
 * object reference through the context, and ends with tag 0. Call reads a method id and then that
 * method's arguments from the same buffer, advancing pos, and invokes the method on the local
 * zone. Only the calls that take a completion callback report a result through cb_result.
 */
using Zalsabex.Broker.Remoting;
using Base;
using System;
using System.Collections.Generic;
using System.IO;

public class Eldelin_Broker_Api_Zone_Adapter:ITypeAdapter {
    /// <summary>
    /// The context shared with every proxy this adapter creates. It also writes and reads the
    /// nested object references inside zone data.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Zone_Adapter(IRemotingContext cx) {
        _cx=cx;
    }

    /// <summary>
    /// The proxy stands for a remote zone identified by oid and talks to it through the shared
    /// context.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_Zone_Proxy(_cx,oid);
    }

    /// <summary>
    /// obj must be a proxy made by Create; any other type fails the cast.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var proxy=(Eldelin_Broker_Api_Zone_Proxy)obj;
        proxy.Populate(props,initial,r,ref pos);
    }

    /// <summary>
    /// Serialize casts to the API zone type rather than the proxy, so it works on a local object.
    /// Each property is written only when it differs from its type's default. A zone with only
    /// Shuffle true and CrossFade 5 therefore emits tag 22, true, tag 23, 5, tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var src=(Zalsabex.Broker.Api.Zone)obj;
        if(src.ZoneId!=default) {
            RemotingUtils.WriteFlexInt( 1, stream);
            RemotingUtils.WriteSooid(src.ZoneId,stream);
        }
        if(src.SignalPath!=default) {
            RemotingUtils.WriteFlexInt( 2, stream);
            // Nested objects are written as references through the context instead of inline
            // fields, so their own adapters handle their content.
            _cx.PutObject(src.SignalPath,stream,false);
        }
        if(src.Endpoints!=default) {
            RemotingUtils.WriteFlexInt( 3, stream);
            _cx.PutObject(src.Endpoints,stream,false);
        }
        // Enum properties are compared as integers, so a member with value 0 is never written and
        // a receiver sees it only as an absent tag.
        if((int)src.Mode!=0) {
            RemotingUtils.WriteFlexInt( 4, stream);
            RemotingUtils.WriteInteger((int)src.Mode,stream);
        }
        if((int)src.State!=0) {
            RemotingUtils.WriteFlexInt( 5, stream);
            RemotingUtils.WriteInteger((int)src.State,stream);
        }
        // The optional writer is used because this value may be absent; it is skipped only when
        // equal to the type's default.
        if(src.SeekPosition!=default) {
            RemotingUtils.WriteFlexInt( 6, stream);
            RemotingUtils.WriteOptionalInteger(src.SeekPosition,stream);
        }
        if(src.WaveformData!=default) {
            RemotingUtils.WriteFlexInt( 7, stream);
            _cx.PutObject(src.WaveformData,stream,false);
        }
        if(src.AudioInput!=default) {
            RemotingUtils.WriteFlexInt( 8, stream);
            _cx.PutObject(src.AudioInput,stream,false);
        }
        if(src.Channel!=default) {
            RemotingUtils.WriteFlexInt( 9, stream);
            _cx.PutObject(src.Channel,stream,false);
        }
        if(src.NowPlaying!=default) {
            RemotingUtils.WriteFlexInt( 10, stream);
            _cx.PutObject(src.NowPlaying,stream,false);
        }
        if(src.Queue!=default) {
            RemotingUtils.WriteFlexInt( 11, stream);
            _cx.PutObject(src.Queue,stream,false);
        }
        if(src.Swim!=default) {
            RemotingUtils.WriteFlexInt( 12, stream);
            _cx.PutObject(src.Swim,stream,false);
        }
        if(src.IsNextAllowed) {
            RemotingUtils.WriteFlexInt( 13, stream);
            RemotingUtils.WriteBoolean(src.IsNextAllowed,stream);
        }
        if(src.IsSkipAllowed) {
            RemotingUtils.WriteFlexInt( 14, stream);
            RemotingUtils.WriteBoolean(src.IsSkipAllowed,stream);
        }
        if(src.IsPreviousAllowed) {
            RemotingUtils.WriteFlexInt( 15, stream);
            RemotingUtils.WriteBoolean(src.IsPreviousAllowed,stream);
        }
        if(src.IsPauseAllowed) {
            RemotingUtils.WriteFlexInt( 16, stream);
            RemotingUtils.WriteBoolean(src.IsPauseAllowed,stream);
        }
        if(src.IsPlayAllowed) {
            RemotingUtils.WriteFlexInt( 17, stream);
            RemotingUtils.WriteBoolean(src.IsPlayAllowed,stream);
        }
        if(src.IsSeekAllowed) {
            RemotingUtils.WriteFlexInt( 18, stream);
            RemotingUtils.WriteBoolean(src.IsSeekAllowed,stream);
        }
        if(src.AutoSwim) {
            RemotingUtils.WriteFlexInt( 19, stream);
            RemotingUtils.WriteBoolean(src.AutoSwim,stream);
        }
        if(src.CanAutoSwimNow) {
            RemotingUtils.WriteFlexInt( 20, stream);
            RemotingUtils.WriteBoolean(src.CanAutoSwimNow,stream);
        }
        if((int)src.Loop!=0) {
            RemotingUtils.WriteFlexInt( 21, stream);
            RemotingUtils.WriteInteger((int)src.Loop,stream);
        }
        if(src.Shuffle) {
            RemotingUtils.WriteFlexInt( 22, stream);
            RemotingUtils.WriteBoolean(src.Shuffle,stream);
        }
        // Zero is treated as not set, so a cross-fade of 0 is omitted rather than sent.
        if(src.CrossFade!=0) {
            RemotingUtils.WriteFlexInt( 23, stream);
            RemotingUtils.WriteInteger(src.CrossFade,stream);
        }
        if((int)src.VolumeLeveling!=0) {
            RemotingUtils.WriteFlexInt( 24, stream);
            RemotingUtils.WriteInteger((int)src.VolumeLeveling,stream);
        }
        // A value of -0.0 compares equal to 0.0 and is omitted; NaN compares unequal and is
        // written.
        if(src.VolumeLevelingDefaultAdjustment!=0.0) {
            RemotingUtils.WriteFlexInt( 25, stream);
            RemotingUtils.WriteDouble(src.VolumeLevelingDefaultAdjustment,stream);
        }
        if(src.VolumeLevelingTargetLevel!=0.0) {
            RemotingUtils.WriteFlexInt( 26, stream);
            RemotingUtils.WriteDouble(src.VolumeLevelingTargetLevel,stream);
        }
        // The optional writers for the id (here) and the expiration (tag 33) match their
        // properties' optional types.
        if(src.PrivateToMachineId!=default) {
            RemotingUtils.WriteFlexInt( 27, stream);
            RemotingUtils.WriteOptionalGuid(src.PrivateToMachineId,stream);
        }
        if(src.Name!=default) {
            RemotingUtils.WriteFlexInt( 28, stream);
            RemotingUtils.WriteString(src.Name,stream);
        }
        if(src.SupportsVolumeLevelingDefaultAdjustment) {
            RemotingUtils.WriteFlexInt( 29, stream);
            RemotingUtils.WriteBoolean(src.SupportsVolumeLevelingDefaultAdjustment,stream);
        }
        if(src.SupportsVolumeLevelingTargetLevel) {
            RemotingUtils.WriteFlexInt( 30, stream);
            RemotingUtils.WriteBoolean(src.SupportsVolumeLevelingTargetLevel,stream);
        }
        if(src.IsSleepTimerEnabled) {
            RemotingUtils.WriteFlexInt( 31, stream);
            RemotingUtils.WriteBoolean(src.IsSleepTimerEnabled,stream);
        }
        if(src.SleepTimerDurationMinutes!=0) {
            RemotingUtils.WriteFlexInt( 32, stream);
            RemotingUtils.WriteInteger(src.SleepTimerDurationMinutes,stream);
        }
        if(src.SleepTimerExpiration!=default) {
            RemotingUtils.WriteFlexInt( 33, stream);
            RemotingUtils.WriteOptionalDateTime(src.SleepTimerExpiration,stream);
        }
        if(src.SleepTimerPendingAtTrackEnd) {
            RemotingUtils.WriteFlexInt( 34, stream);
            RemotingUtils.WriteBoolean(src.SleepTimerPendingAtTrackEnd,stream);
        }
        if(src.IconKey!=default) {
            RemotingUtils.WriteFlexInt( 35, stream);
            RemotingUtils.WriteString(src.IconKey,stream);
        }
        if(src.CanUndo) {
            RemotingUtils.WriteFlexInt( 36, stream);
            RemotingUtils.WriteBoolean(src.CanUndo,stream);
        }
        // Tag 0 ends the property list; no property uses it.
        RemotingUtils.WriteFlexInt( 0,stream);
    }

    /// <summary>
    /// Binding and unbinding need no per-object setup for this type.
    /// </summary>
    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Arguments are read in order from r starting at pos. Each read advances pos, so the read
    /// order must match the order the caller wrote them.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        var proxy=(Zalsabex.Broker.Api.Zone)obj;
        switch(methodid) {
            case( 135) : {
                var p0=RemotingUtils.ReadBoolean(r,ref pos);
                proxy.SetAutoSwim(p0);
                break;
            }
            case( 136) : {
                proxy.AutoSwimNow();
                break;
            }
            case( 137) : {
                // The wire carries enums as plain integers; the cast does not check that the value
                // is a defined member.
                var p0=(Zalsabex.Broker.Api.LoopMode)RemotingUtils.ReadInteger(r,ref pos);
                proxy.SetLoop(p0);
                break;
            }
            case( 138) : {
                var p0=RemotingUtils.ReadBoolean(r,ref pos);
                proxy.SetShuffle(p0);
                break;
            }
            case( 139) : {
                var p0=RemotingUtils.ReadString(r,ref pos);
                proxy.SetName(p0);
                break;
            }
            case( 140) : {
                var p0=RemotingUtils.ReadInteger(r,ref pos);
                proxy.SetCrossFade(p0);
                break;
            }
            case( 141) : {
                var p0=(Zalsabex.Broker.Api.VolumeLeveling)RemotingUtils.ReadInteger(r,ref pos);
                proxy.SetVolumeLeveling(p0);
                break;
            }
            case( 142) : {
                var p0=RemotingUtils.ReadDouble(r,ref pos);
                proxy.SetVolumeLevelingDefaultAdjustment(p0);
                break;
            }
            case( 143) : {
                var p0=RemotingUtils.ReadDouble(r,ref pos);
                proxy.SetVolumeLevelingTargetLevel(p0);
                break;
            }
            case( 144) : {
                // The sleep-timer flag is read before the duration. Both use the optional readers,
                // so either may arrive without a value.
                var p0=RemotingUtils.ReadOptionalBoolean(r,ref pos);
                var p1=RemotingUtils.ReadOptionalInteger(r,ref pos);
                // Success is reported as an empty byte payload; a failure is wrapped into the byte
                // result so its error reaches cb_result.
                proxy.SetSleepTimer(p0,p1,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 145) : {
                var p0=RemotingUtils.ReadString(r,ref pos);
                proxy.SetIconKey(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 146) : {
                // RemoveAll, Play and the other transport calls without a callback do not call
                // cb_result here.
                proxy.RemoveAll();
                break;
            }
            case( 147) : {
                var p0=RemotingUtils.ReadString(r,ref pos);
                proxy.Clear(p0);
                break;
            }
            case( 148) : {
                proxy.Play();
                break;
            }
            case( 149) : {
                proxy.PlayPause();
                break;
            }
            case( 150) : {
                proxy.Pause();
                break;
            }
            case( 151) : {
                proxy.Unpause();
                break;
            }
            case( 152) : {
                proxy.Suspend();
                break;
            }
            case( 153) : {
                proxy.Stop();
                break;
            }
            case( 154) : {
                proxy.Next();
                break;
            }
            case( 155) : {
                proxy.Skip();
                break;
            }
            case( 156) : {
                proxy.Previous();
                break;
            }
            case( 157) : {
                var p0=RemotingUtils.ReadInteger(r,ref pos);
                // Seek (157) and SeekRelative (158) each read one integer and report completion
                // through the callback.
                proxy.Seek(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 158) : {
                var p0=RemotingUtils.ReadInteger(r,ref pos);
                proxy.SeekRelative(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 159) : {
                proxy.Undo();
                break;
            }
            // The remoting namespace's exception is named in full because System is also imported
            // and declares a type with the same name.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
