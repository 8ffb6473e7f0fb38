/*
 * Per-session store of object bytes keyed by object id, disposable.
 */
using System;

namespace Eldelin.Broker.Remoting
{
  public interface IClientSession : IDisposable
  {
    bool TryGetObject(long oid, out byte[] data);
    void PutObject(long oid, byte[] data);
  }
}
