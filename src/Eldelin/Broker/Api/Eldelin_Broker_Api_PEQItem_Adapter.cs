/*
 * Adapts PEQItem for remoting. Create and Populate deal with the proxy type. Serialize writes a
 * local item's Filters, ShowAllChannels and AddFilterTypes as numbered fields closed by 0. Call
 * decodes one of four methods by id against the local item. List arguments are read as a leading
 * integer that is skipped, then a length, then that many objects resolved through the remoting
 * context. AddFilter is the only method here whose success reply carries a serialized value.
 */
using System;

using System.IO;
using System.Collections.Generic;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_PEQItem_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_PEQItem_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_PEQItem_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_PEQItem_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.PEQItem)obj;
    if (o.Filters != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(o.Filters, stream,false);
    }
    if (o.ShowAllChannels) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteBoolean(o.ShowAllChannels, stream);
    }
    if (o.AddFilterTypes != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        _cx.PutObject(o.AddFilterTypes, stream,false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.PEQItem)obj;
switch (methodid) {
        // ReorderFilters
        case 393: {
          // The first integer is read only to move pos past it; the second is the element count.
          RemotingUtils.ReadInteger(r, ref pos);
          var array_length = RemotingUtils.ReadInteger(r, ref pos);
          // ListCapacity clamps only the initial capacity; the loop still reads array_length
          // objects, so a large count does not allocate more up front than the bytes left in r.
          var __a0 = new List<Zalsabex.Broker.Api.PEQFilter>(ListCapacity(array_length, r, pos));
          for (var i0 = 0; i0 < array_length; ++i0) {
            var __a0item = (Zalsabex.Broker.Api.PEQFilter)_cx.GetObject(r, ref pos);
            __a0.Add(__a0item);
          }
          o.ReorderFilters(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // RemoveFilters
        case 394: {
          RemotingUtils.ReadInteger(r, ref pos);
          var array_length = RemotingUtils.ReadInteger(r, ref pos);
          var __a0 = new List<Zalsabex.Broker.Api.PEQFilter>(ListCapacity(array_length, r, pos));
          for (var i0 = 0; i0 < array_length; ++i0) {
            var __a0item = (Zalsabex.Broker.Api.PEQFilter)_cx.GetObject(r, ref pos);
            __a0.Add(__a0item);
          }
          o.RemoveFilters(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // SetShowAllChannels
        case 395: {
          var __a0 = RemotingUtils.ReadBoolean(r, ref pos);
          o.SetShowAllChannels(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // AddFilter
        case 396: {
          var __a0 = RemotingUtils.ReadString(r, ref pos);
          // The returned value is written with PutObject into a fresh MemoryStream, and those
          // bytes become the reply. A failure is wrapped as in the other cases.
          o.AddFilter(__a0, result => { if (result.IsSuccess) { using (var __s = new MemoryStream()) { _cx.PutObject(result.Value, __s, false);cb_result(new Result<byte[]>(__s.ToArray())); } } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  /// <summary>
  /// Returns a capacity no larger than the bytes left after pos. For example, length 1000000 with
  /// r.Length 50 and pos 10 gives 40, and a pos past the end gives 0. A negative length throws
  /// before any list is made.
  /// </summary>
  private static int ListCapacity(int length, byte[] r, int pos) {
    if (length < 0) {
      throw new ArgumentOutOfRangeException("length", "negative array length: " + length);
    }
    return Math.Min(length, Math.Max(0, r.Length - pos));
  }

  IRemotingContext _cx;
}

}
