/*
 * Contract for registering type descriptors, reading objects from byte state and writing them to
 * streams, and reporting events and state changes. It also calls methods by object and method id,
 * with or without a result callback.
 */
using Base;
using System;
using System.IO;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public interface IRemotingContext
  {
    void RegisterType(TypeDescriptor tdesc);
    object GetObject(byte[] state, ref int pos);
    void PutObject(Object o, Stream stream, Boolean inline = false);
    PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc);
    void NotifyEvent(Object o, Int32 eid, Byte[] args);
    void NotifyStateChange(Object o);

    void CallMethod(Int64 objectid, Int32 methodid, Byte[] args, ResultCallback<Byte[]> cb_result);
    void CallMethod(Int64 objectid, Int32 methodid, Byte[] args);
  }
}
