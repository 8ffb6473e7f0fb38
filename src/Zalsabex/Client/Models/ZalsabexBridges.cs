/*
 * Discovers bridges on the network and keeps one ZalsabexBridge per unique id or per address and
 * port. Bridges that report a connection are published in ConnectedZalsabexBridges. Init starts
 * discovery and re-queries when network reachability changes or the system wakes from sleep. A
 * bridge whose connection fails is dropped from both lists and disposed, so a later announcement
 * creates it again.
 */
using System;
using System.Collections.Generic;
using QuameRio;
using Zalsabex;
using Base;
using Eldelin;


namespace Zalsabex.Client.Models
{
    public class ZalsabexBridges
    {
        public ListDataSource<ZalsabexBridge> ConnectedZalsabexBridges { get; private set; }

        public ZalsabexBridges(RootBase root)
        {
            ConnectedZalsabexBridges = new ListDataSource<ZalsabexBridge>();
        }

        private ZalsabexBridgeDiscovery _discovery;
        /// <summary>
        /// Holds every bridge created from discovery, connected or not, and is used to match repeat
        /// announcements.
        /// </summary>
        private List<ZalsabexBridge> _roonbridges = new List<ZalsabexBridge>();

        public void Init()
        {
            _discovery = new ZalsabexBridgeDiscovery();
            _discovery.ZalsabexBridgeDiscovered += ev_roonbridge_discovered;
            _discovery.Start();

            NetworkReachability.Instance.ReachabilityChanged += ev_reachability_changed;
            Zalsabex.SystemNotification.Instance.DidWake += ev_didwake;
        }

        private void ev_reachability_changed(NetworkReachability r)
        {
            try
            {
                Log.WriteTrace("[client/roonbridges] network reachability changed, sending discovery query");
                // Errors are logged rather than thrown back into the reachability notifier.
                _discovery.Refresh(true);
            }
            catch (Exception ex)
            {
                Log.WriteException("roonbridges::ev_reachability_changed", ex);
            }
        }

        private void ev_didwake()
        {
            try
            {
                Log.WriteTrace("[client/roonbridges] woke from sleep, sending discovery query");
                _discovery.Refresh(true);
            }
            catch (Exception ex)
            {
                Log.WriteException("roonbridges::ev_didwake", ex);
            }
        }

        private void ev_roonbridge_discovered(ZalsabexBridgeDiscovery discovery, ZalsabexBridgeDiscoveryData data)
        {
            // if this is a dev roonbridge, only connect to dev cores
            if (data.IsDev != AppEnvironment.IsDevEnvironment)
            {
                return;
            }

            // Only protocol version 1 is accepted; other announcements are ignored.
            if (data.ProtocolVersion != 1)
            {
                return;
            }

            ZalsabexBridge roonbridge = null;
            // A match on either unique id or the same address and port reuses the existing bridge,
            // so a new id at a known endpoint updates that bridge rather than adding a second one.
            foreach (var rb in _roonbridges)
            {
                if (rb.UniqueId == data.UniqueId)
                {
                    roonbridge = rb;
                    break;
                }
                if (rb.DiscoveryData.Address == data.Address && rb.DiscoveryData.Port == data.Port)
                {
                    roonbridge = rb;
                    break;
                }

            }

            if (roonbridge != null)
            {
                roonbridge.Update(data);
                return;
            }

            Debug.WriteTrace("[client/roonbridges] ZalsabexBridge discovered: {0}", data);
            var r = new ZalsabexBridge(data);
            _roonbridges.Add(r);
            // Handlers are attached before Init, so events raised during initialization are
            // received.
            r.Connected += ev_roonbridge_connected;
            r.ConnectionFailed += ev_roonbridge_connectionfailed;
            r.Disconnected += ev_roonbridge_disconnected;
            r.Init();
        }

        private void ev_roonbridge_disconnected(ZalsabexBridge roonbridge)
        {
            ConnectedZalsabexBridges.Remove(roonbridge);
        }

        private void ev_roonbridge_connected(ZalsabexBridge roonbridge)
        {
            // Prevents duplicate entries if Connected fires more than once for the same bridge.
            if (!ConnectedZalsabexBridges.Contains(roonbridge))
            {
                ConnectedZalsabexBridges.Add(roonbridge);
            }
        }

        private void ev_roonbridge_connectionfailed(ZalsabexBridge roonbridge)
        {
            // if roonbridge's connection fails during init, we want to discard it
            _roonbridges.Remove(roonbridge);
            // Because the bridge was also removed from _roonbridges, its next announcement creates
            // a fresh instance.
            ConnectedZalsabexBridges.Remove(roonbridge);
            roonbridge.Dispose();
        }

    }
}
