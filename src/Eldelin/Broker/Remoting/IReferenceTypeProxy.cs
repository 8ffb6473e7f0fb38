/*
 * Proxy with a context and object id that receives event notifications.
 */
using System;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public interface IReferenceTypeProxy
  {
    IRemotingContext Context { get; }
    long ObjectId { get; }
    void NotifyEvent(int eid, byte[] args, ref int pos);
  }
}
