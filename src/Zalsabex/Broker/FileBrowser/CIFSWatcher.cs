/*
 * Keeps the set of SMB hosts found on the network. Scan runs CIFSScanner.ScanHosts, which reports
 * each host to ev_added. ev_added creates or reuses a CIFSServer per host name and pushes the new
 * details to it. The servers are exposed as a shared list and the overall scan state as Status,
 * with Changed fired at the start and end of each scan. Debug handlers log the watcher's state and
 * each server's state on every change.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Logging;
using System.Linq;

namespace Zalsabex.Broker.FileBrowser
{
    public class CIFSWatcher : SharedObject<CIFSWatcher, MiscThread>, Broker.Api.CIFSWatcher
    {
        /*
            Implemented CIFSWatcher interface
        */
        public Broker.Api.DataList<Broker.Api.CIFSServer> Servers { get { return _servers; } }
        public Broker.Api.ScanStatus Status { get { return Read(self => self._status); } }

        public event Action<Broker.Api.CIFSWatcher> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        private static Event<Action<Broker.Api.CIFSWatcher>> ChangedEvent = new Event<Action<Broker.Api.CIFSWatcher>>();
        private Broker.Api.ScanStatus _status;
        private Dictionary<string, CIFSServer> _servers_by_name = new Dictionary<string, CIFSServer>();
        private SharedList<Broker.Api.CIFSServer, MiscThread> _servers = new SharedList<Broker.Api.CIFSServer, MiscThread>();
        Logger Log = new Logger(null, "cifswatcherdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.filebrowser.cifs_watcher_debug"), new[] { "broker/filebrowser", "cifswatcher" });

        public CIFSWatcher() : base()
        {
            // The constructor subscribes its own handler, so each Changed logs the scan status and
            // every server name.
            Changed += delegate(Broker.Api.CIFSWatcher watcher) {
                Log.WriteDebug("CIFS Watcher changed, scan status: {0}, server list:", watcher.Status);
                foreach (Broker.Api.CIFSServer s in watcher.Servers)
                {
                    Log.WriteDebug("    name: " + s.ServerName);
                }
            };
        }

        /*
            Called by CIFSScanner when a host is found
        */
        public void ev_added(string workgroup, string servername, string ipaddress)
        {
            Log.WriteDebug($"ev_added, workgroup: {workgroup}, name: {servername}, ip: {ipaddress}");
            CIFSServer server;
            // Hosts are keyed by exact server name. A repeat report reuses the existing CIFSServer
            // and only updates its workgroup and address.
            if (!_servers_by_name.TryGetValue(servername, out server))
            {
                server = new CIFSServer();
                _servers_by_name[servername] = server;
                // The whole list is rebuilt from the dictionary each time a new name appears, in
                // the dictionary's enumeration order.
                _servers.Replace(_servers_by_name.Values.ToList());
                server.Changed += delegate(Broker.Api.CIFSServer s) {
                    Log.WriteDebug("CIFS Server changed, list status: {0}, share list:", s.ListStatus);
                    foreach (Broker.Api.CIFSShare share in s.ShareList)
                    {
                        Log.WriteDebug("    name: " + share.ShareName);
                    }
                };
            }
            // Update runs for new and known hosts alike, so every report starts a fresh share scan
            // of that host.
            server.Update(workgroup, servername, ipaddress);
        }

        public void Scan()
        {
            WriteBarrier();
            // Status becomes InProgress and Changed fires before ScanHosts is called.
            _status = Broker.Api.ScanStatus.InProgress;
            OnChanged();
            // The completion callback sets the final status: success returns to Idle, NetworkError
            // is kept and any other failure becomes UnexpectedError.
            CIFSScanner.ScanHosts(this.ev_added, delegate(Base.Result res)
            {
                WriteBarrier();
                if (res.IsSuccess)
                {
                    _status = Broker.Api.ScanStatus.Idle;
                }
                else if (res.Status == Base.Status.NetworkError)
                {
                    _status = Broker.Api.ScanStatus.NetworkError;
                }
                else
                {
                    _status = Broker.Api.ScanStatus.UnexpectedError;
                }
                OnChanged();
            });
        }

        /// <summary>
        /// Passes this watcher to each registered Changed handler.
        /// </summary>
        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => { h(this); });
        }
    }
}
