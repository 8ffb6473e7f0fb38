/*
 * Adapts the broker's ZoneDisplay type for remoting in the same way as the Zone adapter. Proxies
 * are created and filled on the client side, a live ZoneDisplay is written as tagged fields 1 to 9
 * followed by tag 0, and method ids 124 to 130 are dispatched to it. Every method dispatched here
 * reports through a callback. Call maps that callback onto cb_result as an empty payload on
 * success or as the wrapped failure.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Base;

public class Eldelin_Broker_Api_ZoneDisplay_Adapter : ITypeAdapter
{
  private IRemotingContext _cx;
  public Eldelin_Broker_Api_ZoneDisplay_Adapter(IRemotingContext cx) { _cx = cx; }
  public object Create(long oid) { return new Eldelin_Broker_Api_ZoneDisplay_Proxy(_cx, oid); }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    // obj must be the proxy returned by Create; any other type throws InvalidCastException.
    var x = (Eldelin_Broker_Api_ZoneDisplay_Proxy)obj;
    x.Populate(props, initial, r, ref pos);
  }
  public void Serialize(object obj, Stream stream)
  {
    // Only non-default values are written: null references and false flags are left out, so the
    // boolean written after tags 5 to 8 is always true.
    var real = (Zalsabex.Broker.Api.ZoneDisplay)obj;
    if(real.Type != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(real.Type, stream);
    }
    if(real.Name != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(real.Name, stream);
    }
    // Nested objects such as the zone list, the active zone and the product are handed to the
    // context rather than written inline.
    if(real.AutomaticZones != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(real.AutomaticZones, stream, false);
    }
    if(real.ActiveZone != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(real.ActiveZone, stream, false);
    }
    if(real.SupportsIsEnabled)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteBoolean(real.SupportsIsEnabled, stream);
    }
    if(real.IsEnabled)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteBoolean(real.IsEnabled, stream);
    }
    if(real.SupportsEnableLyrics)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteBoolean(real.SupportsEnableLyrics, stream);
    }
    if(real.EnableLyrics)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteBoolean(real.EnableLyrics, stream);
    }
    if(real.Product != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(real.Product, stream, false);
    }
    // Tag 0 ends the record, and none of the fields above uses it.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {}
  public void Unbind(object obj)
  {}

  /// <summary>
  /// methodid picks the ZoneDisplay method, and its arguments are read from r at pos, which ends up
  /// past the last argument read.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var real = (Zalsabex.Broker.Api.ZoneDisplay)obj;
    switch(methodid)
    {
      case 124:
      {
        String arg0 = RemotingUtils.ReadString(r, ref pos);
        real.SetName(arg0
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
      case 125:
      {
        // The Zone argument is read through the context, which advances pos past its encoding. A
        // null is passed through, but a non-null object of another type throws
        // InvalidCastException.
        var arg0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
        real.AddAutomaticZone(arg0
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
      case 126:
      {
        var arg0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
        real.RemoveAutomaticZone(arg0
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
      case 127:
      {
        Boolean arg0 = RemotingUtils.ReadBoolean(r, ref pos);
        real.SetIsEnabled(arg0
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
      case 128:
      {
        Boolean arg0 = RemotingUtils.ReadBoolean(r, ref pos);
        real.SetEnableLyrics(arg0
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
      case 129:
      {
        var arg0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
        real.Activate(arg0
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
      case 130:
        // Deactivate takes no argument, so nothing is read from r and pos is unchanged.
        real.Deactivate(
        (result) => {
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
      // Ids outside 124 to 130 throw before anything is read, and cb_result is never called for
      // them.
      default:throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  }
