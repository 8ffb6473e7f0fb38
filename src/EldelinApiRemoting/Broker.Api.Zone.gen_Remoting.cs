/*
 * Adapts the broker's Zone type for remoting. Create and Populate handle the client-side proxy,
 * Serialize writes a live Zone's state as tagged fields, and Call dispatches incoming method ids
 * to the Zone. Serialize writes each property as a numeric tag followed by its value, skips
 * properties left at their default, and ends with tag 0. Call reads a method's arguments from the
 * request buffer in parameter order by advancing pos, then invokes the matching Zone method.
 * Methods that take a completion callback forward its result to cb_result, and this code never
 * calls cb_result for the others.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Base;

public class Eldelin_Broker_Api_Zone_Adapter : ITypeAdapter
{
  /// <summary>
  /// Context shared by every proxy this adapter creates, and used by Serialize and Call to write
  /// and read nested objects.
  /// </summary>
  private IRemotingContext _cx;
  public Eldelin_Broker_Api_Zone_Adapter(IRemotingContext cx) { _cx = cx; }
  /// <summary>
  /// No state is read here; the proxy only holds the context and object id until Populate fills it
  /// from a buffer.
  /// </summary>
  public object Create(long oid) { return new Eldelin_Broker_Api_Zone_Proxy(_cx, oid); }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    // obj must be a proxy built by Create; any other object throws InvalidCastException before any
    // bytes are consumed, so pos is left unchanged.
    var x = (Eldelin_Broker_Api_Zone_Proxy)obj;
    x.Populate(props, initial, r, ref pos);
  }
  public void Serialize(object obj, Stream stream)
  {
    // Serializes the server-side Zone, not a proxy; the cast throws InvalidCastException for any
    // other object.
    var real = (Eldelin.Broker.Api.Zone)obj;
    // Every field below follows one pattern: skip it at its default (null, zero or false),
    // otherwise write the tag and then the value. Tags 1 to 36 come in ascending order, and a
    // reader has to treat a missing tag as the default value.
    if(real.ZoneId != default(Sooid))
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteSooid(real.ZoneId, stream);
    }
    if(real.SignalPath != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(real.SignalPath, stream, false);
    }
    if(real.Endpoints != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(real.Endpoints, stream, false);
    }
    // Enums are compared as ints, so a Mode whose underlying value is 0 is omitted exactly as an
    // unset one would be.
    if((int)real.Mode != 0)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteInteger((int)real.Mode, stream);
    }
    if((int)real.State != 0)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteInteger((int)real.State, stream);
    }
    // Only null is skipped here, so a SeekPosition of 0 is still written, unlike CrossFade at tag
    // 23, which drops 0.
    if(real.SeekPosition != null)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteOptionalInteger(real.SeekPosition, stream);
    }
    if(real.WaveformData != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(real.WaveformData, stream, false);
    }
    if(real.AudioInput != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(real.AudioInput, stream, false);
    }
    if(real.Channel != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(real.Channel, stream, false);
    }
    if(real.NowPlaying != null)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(real.NowPlaying, stream, false);
    }
    if(real.Queue != null)
    {
      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(real.Queue, stream, false);
    }
    if(real.Swim != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(real.Swim, stream, false);
    }
    // Boolean flags are written only when true, so the value after every boolean tag is always
    // true and false is carried by the tag's absence.
    if(real.IsNextAllowed)
    {
      RemotingUtils.WriteFlexInt(13, stream);
      RemotingUtils.WriteBoolean(real.IsNextAllowed, stream);
    }
    if(real.IsSkipAllowed)
    {
      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteBoolean(real.IsSkipAllowed, stream);
    }
    if(real.IsPreviousAllowed)
    {
      RemotingUtils.WriteFlexInt(15, stream);
      RemotingUtils.WriteBoolean(real.IsPreviousAllowed, stream);
    }
    if(real.IsPauseAllowed)
    {
      RemotingUtils.WriteFlexInt(16, stream);
      RemotingUtils.WriteBoolean(real.IsPauseAllowed, stream);
    }
    if(real.IsPlayAllowed)
    {
      RemotingUtils.WriteFlexInt(17, stream);
      RemotingUtils.WriteBoolean(real.IsPlayAllowed, stream);
    }
    if(real.IsSeekAllowed)
    {
      RemotingUtils.WriteFlexInt(18, stream);
      RemotingUtils.WriteBoolean(real.IsSeekAllowed, stream);
    }
    if(real.AutoSwim)
    {
      RemotingUtils.WriteFlexInt(19, stream);
      RemotingUtils.WriteBoolean(real.AutoSwim, stream);
    }
    if(real.CanAutoSwimNow)
    {
      RemotingUtils.WriteFlexInt(20, stream);
      RemotingUtils.WriteBoolean(real.CanAutoSwimNow, stream);
    }
    if((int)real.Loop != 0)
    {
      RemotingUtils.WriteFlexInt(21, stream);
      RemotingUtils.WriteInteger((int)real.Loop, stream);
    }
    if(real.Shuffle)
    {
      RemotingUtils.WriteFlexInt(22, stream);
      RemotingUtils.WriteBoolean(real.Shuffle, stream);
    }
    if(real.CrossFade != default(int))
    {
      RemotingUtils.WriteFlexInt(23, stream);
      RemotingUtils.WriteInteger(real.CrossFade, stream);
    }
    if((int)real.VolumeLeveling != 0)
    {
      RemotingUtils.WriteFlexInt(24, stream);
      RemotingUtils.WriteInteger((int)real.VolumeLeveling, stream);
    }
    // Only an exact 0 is skipped: -0.0 compares equal to 0 and is dropped as well, while NaN is
    // not equal to 0 and is written.
    if(real.VolumeLevelingDefaultAdjustment != 0)
    {
      RemotingUtils.WriteFlexInt(25, stream);
      RemotingUtils.WriteDouble(real.VolumeLevelingDefaultAdjustment, stream);
    }
    if(real.VolumeLevelingTargetLevel != 0)
    {
      RemotingUtils.WriteFlexInt(26, stream);
      RemotingUtils.WriteDouble(real.VolumeLevelingTargetLevel, stream);
    }
    // A null machine id omits tag 27; any Guid value, even an empty one, is written.
    if(real.PrivateToMachineId != null)
    {
      RemotingUtils.WriteFlexInt(27, stream);
      RemotingUtils.WriteOptionalGuid(real.PrivateToMachineId, stream);
    }
    if(real.Name != null)
    {
      RemotingUtils.WriteFlexInt(28, stream);
      RemotingUtils.WriteString(real.Name, stream);
    }
    if(real.SupportsVolumeLevelingDefaultAdjustment)
    {
      RemotingUtils.WriteFlexInt(29, stream);
      RemotingUtils.WriteBoolean(real.SupportsVolumeLevelingDefaultAdjustment, stream);
    }
    if(real.SupportsVolumeLevelingTargetLevel)
    {
      RemotingUtils.WriteFlexInt(30, stream);
      RemotingUtils.WriteBoolean(real.SupportsVolumeLevelingTargetLevel, stream);
    }
    if(real.IsSleepTimerEnabled)
    {
      RemotingUtils.WriteFlexInt(31, stream);
      RemotingUtils.WriteBoolean(real.IsSleepTimerEnabled, stream);
    }
    if(real.SleepTimerDurationMinutes != default(int))
    {
      RemotingUtils.WriteFlexInt(32, stream);
      RemotingUtils.WriteInteger(real.SleepTimerDurationMinutes, stream);
    }
    if(real.SleepTimerExpiration != null)
    {
      RemotingUtils.WriteFlexInt(33, stream);
      RemotingUtils.WriteOptionalDateTime(real.SleepTimerExpiration, stream);
    }
    if(real.SleepTimerPendingAtTrackEnd)
    {
      RemotingUtils.WriteFlexInt(34, stream);
      RemotingUtils.WriteBoolean(real.SleepTimerPendingAtTrackEnd, stream);
    }
    if(real.IconKey != null)
    {
      RemotingUtils.WriteFlexInt(35, stream);
      RemotingUtils.WriteString(real.IconKey, stream);
    }
    if(real.CanUndo)
    {
      RemotingUtils.WriteFlexInt(36, stream);
      RemotingUtils.WriteBoolean(real.CanUndo, stream);
    }
    // Tag 0 closes the record. No field uses it, so a reader can stop there.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Zone needs no per-object setup when it is bound or unbound, so both methods are no-ops.
  /// </summary>
  public void Bind(object obj)
  {}
  public void Unbind(object obj)
  {}

  /// <summary>
  /// methodid selects the Zone method, its arguments are read from r starting at pos, and pos is
  /// left just past the last argument read.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var real = (Eldelin.Broker.Api.Zone)obj;
    switch(methodid)
    {
      // Ids 131 to 155 belong to Zone. Cases with no arguments read nothing and leave pos
      // unchanged.
      case 131:
      {
        Boolean arg0 = RemotingUtils.ReadBoolean(r, ref pos);
        // Methods without a callback argument return straight to the caller, and cb_result is not
        // invoked for them here.
        real.SetAutoSwim(arg0);
        break;
      }
      case 132:
        real.AutoSwimNow();
        break;
      case 133:
      {
        // A C# enum cast accepts any integer, so the value reaches SetLoop unchanged even when no
        // LoopMode member has it.
        LoopMode arg0 = (Eldelin.Broker.Api.LoopMode)RemotingUtils.ReadInteger(r, ref pos);
        real.SetLoop(arg0);
        break;
      }
      case 134:
      {
        Boolean arg0 = RemotingUtils.ReadBoolean(r, ref pos);
        real.SetShuffle(arg0);
        break;
      }
      case 135:
      {
        String arg0 = RemotingUtils.ReadString(r, ref pos);
        real.SetName(arg0);
        break;
      }
      case 136:
      {
        Int32 arg0 = RemotingUtils.ReadInteger(r, ref pos);
        real.SetCrossFade(arg0);
        break;
      }
      case 137:
      {
        VolumeLeveling arg0 = (Eldelin.Broker.Api.VolumeLeveling)RemotingUtils.ReadInteger(r, ref pos);
        real.SetVolumeLeveling(arg0);
        break;
      }
      case 138:
      {
        Double arg0 = RemotingUtils.ReadDouble(r, ref pos);
        real.SetVolumeLevelingDefaultAdjustment(arg0);
        break;
      }
      case 139:
      {
        Double arg0 = RemotingUtils.ReadDouble(r, ref pos);
        real.SetVolumeLevelingTargetLevel(arg0);
        break;
      }
      case 140:
      {
        // Order matters here: the optional boolean is read before the optional integer. Either one
        // may come back null and is passed to SetSleepTimer as null.
        System.Nullable<Boolean> arg0 = RemotingUtils.ReadOptionalBoolean(r, ref pos);
        System.Nullable<Int32> arg1 = RemotingUtils.ReadOptionalInteger(r, ref pos);
        // A successful result becomes an empty byte payload, and a failure is re-wrapped so its
        // error reaches cb_result. break runs whether or not the callback has fired yet.
        real.SetSleepTimer(arg0, arg1
        , (result) => {
          if(result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }

        }
        );
        break;
      }
      case 141:
      {
        String arg0 = RemotingUtils.ReadString(r, ref pos);
        real.SetIconKey(arg0
        , (result) => {
          if(result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }

        }
        );
        break;
      }
      case 142:
        real.RemoveAll();
        break;
      case 143:
      {
        String arg0 = RemotingUtils.ReadString(r, ref pos);
        real.Clear(arg0);
        break;
      }
      case 144:
        real.Play();
        break;
      case 145:
        real.PlayPause();
        break;
      case 146:
        real.Pause();
        break;
      case 147:
        real.Unpause();
        break;
      case 148:
        real.Suspend();
        break;
      case 149:
        real.Stop();
        break;
      case 150:
        real.Next();
        break;
      case 151:
        real.Skip();
        break;
      case 152:
        real.Previous();
        break;
      case 153:
      {
        Int32 arg0 = RemotingUtils.ReadInteger(r, ref pos);
        real.Seek(arg0
        , (result) => {
          if(result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }

        }
        );
        break;
      }
      case 154:
      {
        Int32 arg0 = RemotingUtils.ReadInteger(r, ref pos);
        real.SeekRelative(arg0
        , (result) => {
          if(result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }

        }
        );
        break;
      }
      case 155:
        real.Undo();
        break;
      // An unknown id throws before any argument is read, so pos stays where it was. For example,
      // methodid 130 throws here because that id belongs to the ZoneDisplay adapter's Deactivate.
      default:throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  }
