/*
 * Per-type hooks that create an object for an id, fill it from state bytes through a property
 * mapping, bind or unbind it, serialize it, and invoke methods by id.
 */
using Base;
using Eldelin.Broker.Remoting;
using System;
using System.IO;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public interface ITypeAdapter
  {
    Object Create(Int64 oid);
    void Populate(PropertyMapping[] props, Object obj, Boolean initial, Byte[] state, ref Int32 pos);
    void Bind(Object obj);
    void Unbind(Object obj);
    void Serialize(Object obj, Stream stream);
    void Call(Object obj, int methodid, byte[] args, ref int pos, ResultCallback<Byte[]> cb_result);
  }
}
