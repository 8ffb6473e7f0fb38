/*
 * Looks up a client session by its Guid session id.
 */
using System;

namespace Eldelin.Broker.Remoting
{
  public interface IClientSessionStore
  {
    IClientSession GetSession(Guid sessionid);
  }
}
