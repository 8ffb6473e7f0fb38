/*
 * Adapts a SourceControl object for remoting. Serialize writes each non-default property as a
 * numbered tag followed by its value, and Call maps the method ids 121 to 123 onto the real
 * object. Create wraps an object id in a proxy that shares the context, and Populate passes
 * incoming bytes to that proxy so it fills its own fields. Bind and Unbind do nothing.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Base;

/// <summary>
/// Server-side adapter for SourceControl, covering standby and the convenience switch.
/// </summary>
public class Eldelin_Broker_Api_SourceControl_Adapter : ITypeAdapter
{
  /// <summary>
  /// Context handed to every proxy that Create builds.
  /// </summary>
  private IRemotingContext _cx;
  public Eldelin_Broker_Api_SourceControl_Adapter(IRemotingContext cx) { _cx = cx; }
  public object Create(long oid) { return new Eldelin_Broker_Api_SourceControl_Proxy(_cx, oid); }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var x = (Eldelin_Broker_Api_SourceControl_Proxy)obj;
    x.Populate(props, initial, r, ref pos);
  }
  public void Serialize(object obj, Stream stream)
  {
    var real = (Eldelin.Broker.Api.SourceControl)obj;
    // A null Status is skipped, so a reader sees the tag as absent.
    if(real.Status != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(real.Status, stream);
    }
    if(real.DisplayName != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(real.DisplayName, stream);
    }
    // SupportsStandby is written only when true, so false is conveyed by the absence of tag 3.
    if(real.SupportsStandby)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(real.SupportsStandby, stream);
    }
    if(real.ControlKey != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteString(real.ControlKey, stream);
    }
    // Zero closes the field list after the four tagged fields.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {}
  public void Unbind(object obj)
  {}

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var real = (Eldelin.Broker.Api.SourceControl)obj;
    // No case reads arguments, so pos is left unchanged.
    switch(methodid)
    {
      // Standby and ToggleStandby return without calling cb_result; only ConvenienceSwitch
      // replies.
      case 121:
        real.Standby();
        break;
      case 122:
        real.ToggleStandby();
        break;
      case 123:
        real.ConvenienceSwitch(
        (result) => {
          if(result.IsSuccess)
          {
            // Success replies with an empty payload; failure wraps the original result so the
            // error reaches the caller.
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }

        }
        );
        break;
      // An unknown id throws instead of replying through cb_result.
      default:throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  }
