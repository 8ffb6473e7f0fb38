/*
 * Tracks the CIFS servers found by a network scan and reports scan progress through a Changed
 * event. Scan sets the status to scanning. CIFSScanner.ScanHosts then calls ev_added for each host
 * it reports, and finally a completion callback that maps the result to idle, network error or
 * unexpected error. ev_added keeps one CIFSServer per server name and republishes the whole server
 * list whenever a new name appears. Status is read through Read and written after WriteBarrier,
 * the same pattern CIFSServer uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Eldelin.Concurrency;

namespace Eldelin.Broker.FileBrowser
{
    public class CIFSWatcher : SharedObject<CIFSWatcher,MiscThread>, Api.CIFSWatcher
    {
        public Api.DataList<Api.CIFSServer> Servers
        {
            get { return _servers; }
        }

        Api.ScanStatus _status;

        public Api.ScanStatus Status
        {
            get { return Read( self => self._status ); }
        }

        public event Action<Api.CIFSWatcher> Changed
        {
            add { AddHandler( ChangedEvent, value ); }
            remove { RemoveHandler( ChangedEvent, value ); }
        }

        static Event<Action<Api.CIFSWatcher>> ChangedEvent = new Event<Action<Api.CIFSWatcher>>();

        /// <summary>
        /// Keyed by server name, so a host reported again updates its existing CIFSServer instead
        /// of adding a second entry.
        /// </summary>
        private Dictionary<string,CIFSServer> _servers_by_name = new Dictionary<string,CIFSServer>();
        private SharedList<Api.CIFSServer, MiscThread> _servers = new SharedList<Api.CIFSServer, MiscThread>();

        private Logger Log = new Logger( null, "cifswatcherdebug", "zalsabex.broker.filebrowser.cifs_watcher_debug", new[]{"broker/filebrowser","cifswatcher"});

        public CIFSWatcher()
        {
            // Dump the full contents of any change event, so that a debug
            // log shows the discovered CIFS servers.
            Changed += watcher =>
            {
                Log.WriteDebug("CIFS Watcher changed, scan status: {0}, server list:", watcher.Status);
                foreach(var server in watcher.Servers)
                    Log.WriteDebug("    name: "  + server.ServerName);
            };
        }

        public void ev_added( string workgroup, string servername, string ipaddress )
        {
            Log.WriteDebug($"ev_added, workgroup: {workgroup}, name: {servername}, ip: {ipaddress}");

            CIFSServer s;
            if( !_servers_by_name.TryGetValue(servername, out s) )
            {
                s = new CIFSServer();
                _servers_by_name[servername] = s;
                // The shared list is rebuilt from every dictionary value rather than appended to,
                // so its contents match the dictionary.
                _servers.Replace(_servers_by_name.Values.ToList());

                // Dump the full contents of any change event, so that a debug
                // log shows the shares of the discovered CIFS server.
                s.Changed += server =>
                {
                    Log.WriteDebug("CIFS Server changed, list status: {0}, share list:", server.ListStatus);
                    foreach(var share in server.ShareList)
                        Log.WriteDebug("    name: " + share.ShareName);
                };
            }
            // Runs for new and already known servers alike, so a repeated report refreshes the
            // workgroup, name and address.
            s.Update(workgroup, servername, ipaddress);
        }

        public void Scan()
        {
            WriteBarrier();

            _status = Api.ScanStatus.Scanning;
            OnChanged();

#pragma warning disable CS1584

            CIFSScanner.ScanHosts( ev_added, ( Base.Result res ) =>
                {
                    WriteBarrier();

                    // Any failure other than a network error is reported as UnexpectedError.
                    if( res.IsSuccess ) _status = Api.ScanStatus.Idle;
                    else if( res.Status == Base.Status.NetworkError ) _status = Api.ScanStatus.NetworkError;
                    else _status = Api.ScanStatus.UnexpectedError;
                    OnChanged();
                }
            );

#pragma warning restore CS1584
        }

        protected void OnChanged()
        {
            FireEvent( ChangedEvent, h => h( this ) );
        }
   }
}
