/*
 * Declares contracts for finding file-sharing servers: a watcher that holds the servers it finds
 * and its scan status, and per-server objects for login, share listing and reading a share's
 * config. Both raise Changed and pass themselves to listeners.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{

    [ByRef]
    public interface CIFSServer
    {
     	string ServerName { get; }
     	DataList<CIFSShare> ShareList { get; }
     	CIFSLoginStatus LoginStatus { get; }
     	ShareListStatus ListStatus { get; }

     	void Login( string username, string password, string workgroup, ResultCallback cb_result );
     	void GetCIFSConfigForShare( CIFSShare share, ResultCallback<CIFSConfig> cb_result );

     	void Refresh( ResultCallback cb_result );

     	event Action<CIFSServer> Changed;
    }

    [ByRef]
    public interface CIFSWatcher
    {
     	DataList<CIFSServer> Servers { get; }
     	ScanStatus Status { get; }

     	/// <summary>
     	/// Scan returns nothing, so callers learn its progress through Status, Servers and the
     	/// Changed event.
     	/// </summary>
     	void Scan();

     	event Action<CIFSWatcher> Changed;
    }
}
