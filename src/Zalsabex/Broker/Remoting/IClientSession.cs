/*
 * Declares a disposable per-session store of byte arrays keyed by long object ids, and a lookup of
 * sessions by Guid.
 */
using System;

namespace Zalsabex.Broker.Remoting
{
	public interface IClientSession : IDisposable
	{
		bool TryGetObject(long oid, out byte[] data);
		void PutObject(long oid, byte[] data);
	}

	public interface IClientSessionStore
	{
		IClientSession GetSession(Guid sessionid);
	}
}
