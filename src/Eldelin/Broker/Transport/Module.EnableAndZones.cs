/*
 * Switches the transport's discovery back ends on and off, and at the end of each transport-thread
 * pass brings the zones in line with the configured endpoint groups. Enable builds every back end
 * the config and command line allow, runs their Init calls, and starts the shared UPnP device
 * tracker last. Disable tears the same set down and queues zone-display registrations so the next
 * Enable can replay them. ev_threadexit applies queued zone transfers and linkop transfers, and
 * while the _dirty flag set by Dirty() is up it deletes and rebuilds zones through TryNewZone.
 * That method refuses a zone id after repeated recent construction failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Base;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex.Sharing;
using Eldelin.Broker.Api;
using Zalsabex.Audio.Mdns;
using Zalsabex.Audio.UPnP;
using Eldelin.Concurrency;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
    {
        /// <summary>
        /// Teardown runs in a fixed order: endpoints, then zones, then each back end, then the
        /// display manager. A repeat call returns at once because _isenabled is already false.
        /// </summary>
        void Disable()
        {
            if (!_isenabled) return;
            Debug.WriteTrace("[transport] disabling transport");
            // Dirty() runs before _isenabled is cleared. ev_threadexit resets _dirty only in its
            // enabled branch, so the flag stays set while disabled and forces a full zone
            // reconciliation on the first pass after Enable.
            Dirty();
            _isenabled = false;
            // _endpoints holds a base type, so each entry is cast to Endpoint to reach Dispose.
            foreach (var ep in _endpoints)
            {
                ((Endpoint)ep).Dispose();
            }
            _endpoints.Clear();
            foreach (Zone zone in _zones)
            {
                // Each zone is suspended with false before disposal, the same form ev_threadexit
                // uses when it deletes a zone. The transfer path suspends with true instead.
                zone._Suspend(false);
                zone.Dispose();
            }
            _zones.Clear();
            // Resets the loading indicator so a disabled transport is never reported as still
            // loading.
            _state.LoadStatus.NotifyIsTransportLoading(false);
            // Queued transfers are dropped rather than applied, because the zones they name were
            // just disposed.
            _pending_linkop_transfers.Clear();
            _pending_transfers.Clear();
            if (_raat != null)
            {
                _raat.Dispose();
                _raat = null;
            }
            if (_airplay != null)
            {
                _airplay.Dispose();
                _airplay = null;
            }
            if (_songcast_direct != null)
            {
                _songcast_direct.Dispose();
                _songcast_direct = null;
            }
            if (_telnorex != null)
            {
                _telnorex.Dispose();
                _telnorex = null;
            }
            if (_cast != null)
            {
                _cast.Dispose();
                _cast = null;
            }
            if (_welratra != null)
            {
                _welratra.Dispose();
                _welratra = null;
            }
            if (_galvelin != null)
            {
                _galvelin.Dispose();
                _galvelin = null;
            }
            if (_upnp_devicetracker != null)
            {
                // The tracker is not disposed here. Release pairs with the DeviceTracker.Retain
                // call in Enable that produced it.
                DeviceTracker.Release();
                _upnp_devicetracker = null;
            }
            if (_squeezebox != null)
            {
                _squeezebox.Dispose();
                _squeezebox = null;
            }
            if (_hqplayer != null)
            {
                _hqplayer.Dispose();
                _hqplayer = null;
            }
            if (_valbedor != null)
            {
                _valbedor.Dispose();
                _valbedor = null;
            }
            if (_rock_display != null)
            {
                _rock_display.Dispose();
                _rock_display = null;
            }
            // The display manager is disposed last.
            if (_zonedisplays != null)
            {
                // Its service displays are first turned into queued Register actions, and Enable
                // replays these on the new manager, so registrations carry over a disable/enable
                // cycle. Each lambda captures its own service_display because the foreach variable
                // is fresh on each iteration.
                foreach (var service_display in _zonedisplays.CollectServiceDisplaysForReseed())
                {
                    _pending_zone_display_actions.Add(mgr => mgr.Register(service_display));
                }
                _zonedisplays.Dispose();
                _zonedisplays = null;
            }
        }

        /// <summary>
        /// Runs in two phases: every enabled back end is constructed first, then Init is called on
        /// each in a fixed order, and only then is the UPnP tracker started. The loading indicator
        /// is raised at the start and lowered at the end.
        /// </summary>
        void Enable()
        {
            if (_isenabled) return;
            Debug.WriteTrace("[transport] enabling transport");
            Dirty();
            _isenabled = true;
            _state.LoadStatus.NotifyIsTransportLoading(true);

            #region Config Checks

            // The display manager is built before any back end, and the actions buffered by
            // Disable are flushed into it here.
            if (_state.Config.DisplaysSupported)
            {
                _zonedisplays = new ZoneDisplayManager(this);
                try
                {
                    foreach (var action in _pending_zone_display_actions)
                    {
                        // Each buffered action is guarded on its own, so one failure is logged and
                        // the rest still run.
                        try
                        {
                            action(_zonedisplays);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteError("[transport] buffered zone-display action failed during flush: {0}", e);
                        }
                    }
                }
                finally
                {
                    // If the enumeration itself throws, this still empties the buffer, so the same
                    // actions are not replayed on a later Enable.
                    _pending_zone_display_actions.Clear();
                }
            }

            // One RaatDiscovery serves both config flags; it is built if either one is set.
            if (_state.Config.ZalsabexReadySupported || _state.Config.RaatServerSupported)
            {
                _raat = new RaatDiscovery(_state, this);
            }

            // airplay_reasons decides whether _airplay is built, and mdns_reasons decides whether
            // _cast is built; both share one MdnsDiscovery. For example, AirPlay supported but
            // "noairplay" given, with Cast supported, leaves only mdns_reasons true: the discovery
            // object is created and only _cast is built.
            bool mdns_reasons = false;
            bool airplay_reasons = false;
            // EldelinCommandLine.Get returns null when the switch is absent, so a back end is on
            // only when the config supports it and no opt-out switch was passed. The same pattern
            // repeats for the other back ends.
            if (_state.Config.AirPlaySupported && (EldelinCommandLine.Get("noairplay") == null))
            {
                airplay_reasons = true;
            }
            if (_state.Config.CastSupported && (EldelinCommandLine.Get("nocast") == null))
            {
                mdns_reasons = true;
            }
            if (mdns_reasons || airplay_reasons)
            {
                _mdns_discovery = new MdnsDiscovery();
            }

            if (airplay_reasons)
            {
                _airplay = new AirPlay(_state, this, _mdns_discovery);
            }

            if (mdns_reasons)
            {
                _cast = new Cast(_state, this, _mdns_discovery);
            }

            if (_state.Config.TelnorexSupported && (EldelinCommandLine.Get("notelnorex") == null))
            {
                _telnorex = new Telnorex(_state, this);
            }

            if (_state.Config.SqueezeboxSupported && (EldelinCommandLine.Get("nosqueezebox") == null))
            {
                _squeezebox = new Squeezebox(_state, this);
            }

            if (_state.Config.HQPlayerSupported)
            {
                _hqplayer = new HQPlayer(_state, this);
            }

            if (_state.Config.ValbedorStreamingSupported && (EldelinCommandLine.Get("novalbedor") == null))
            {
                _valbedor = new ValbedorDiscovery(_state, this);
            }

            // A SongcastDirect constructor failure is logged and the field left null. Init,
            // ev_threadexit and Disable then skip it, and SupportsSongcastDirectSubnet reports
            // false.
            try
            {
                if (_state.Config.SongcastDirectSupported && (EldelinCommandLine.Get("nosongcastdirect") == null))
                {
                    _songcast_direct = new SongcastDirect(_state, this);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteError("[transport] Unable to initialize SongcastDirect, exception: {0}", ex);
                _songcast_direct = null;
            }
            #endregion

            // The UPnP tracker is needed when either of its two users is on, and a single retained
            // tracker is handed to both.
            bool share_upnp_reasons = false;
            bool welratra_reasons = _state.Config.WelratraSupported && (EldelinCommandLine.Get("nosonos") == null);
            bool galvelin_reasons = _state.Config.GalvelinSupported && (EldelinCommandLine.Get("nokef") == null);
            share_upnp_reasons |= welratra_reasons || galvelin_reasons;
            var shared_upnp_listen_ok = false;

            // Retain also reports whether multicast listening was possible, and that result is
            // checked once the tracker has started.
            if (share_upnp_reasons)
            {
                (_upnp_devicetracker, shared_upnp_listen_ok) = DeviceTracker.Retain();
            }
            if (welratra_reasons)
            {
                _welratra = new Welratra(_state, this, _upnp_devicetracker);
            }
            if (galvelin_reasons)
            {
                _galvelin = new Galvelin(_state, this, _upnp_devicetracker);
            }

            // This display device is created and initialized at once, unlike the back ends, whose
            // Init calls wait for the block below.
            if(_state.Config.IsZalsabexOS && _state.Config.DisplaysSupported)
            {
                _rock_display = new RockDisplayDevice(_state, this);
                _rock_display.Init();
            }

            #region Device Initalizations

            // Init runs only after every back end has been constructed, so any back end can
            // already see the others during its own Init.
            if (_raat != null)
            {
                _raat.Init();
            }
            if (_airplay != null)
            {
                _airplay.Init();
            }
            if (_songcast_direct != null)
            {
                _songcast_direct.Init();
            }
            if (_telnorex != null)
            {
                _telnorex.Init();
            }
            if (_cast != null)
            {
                _cast.Init();
            }
            if (_welratra != null)
            {
                _welratra.Init();
            }
            if (_galvelin != null)
            {
                _galvelin.Init();
            }
            if (_squeezebox != null)
            {
                _squeezebox.Init();
            }
            if (_hqplayer != null)
            {
                _hqplayer.Init();
            }
            if (_valbedor != null)
            {
                _valbedor.Init();
            }

            #endregion

            // Start UPnP discovery only after every device tracker user has been set up.

            if (share_upnp_reasons)
            {
                _upnp_devicetracker.Start();
                // The alert fires only when Retain reported listening as possible but the started
                // tracker is still not listening to multicast.
                if (shared_upnp_listen_ok && !_upnp_devicetracker.ListeningToMulticast)
                {
                    _state.Alert(new Alert(AlertType.Error, "Transport", "upnp_multicast_listen_failed"));
                }
            }

            // Clearing the indicator here covers only an Enable that reaches its end.
            _state.LoadStatus.NotifyIsTransportLoading(false);
            Debug.WriteInfo("[transport] initialized");
        }

        /// <summary>
        /// The breadcrumb is recorded on the calling thread, while the rescan and endpoint
        /// notifications are handed to Post rather than run inline.
        /// </summary>
        void ev_networkchanged(NetworkReachability reachability)
        {
            SentryHelper.AddBreadcrumb($"Network reachability changed: {reachability}", "network");
            // we either regained networkaccess was lost _OR_ we switched network connections
            Post(() =>
            {
                if (_upnp_devicetracker != null)
                {
                    // Any exception from SearchAsync is swallowed, so a failed rescan still lets
                    // the endpoint loop below run.
                    try { _upnp_devicetracker.SearchAsync(); } catch { }
                }
                foreach (Endpoint ep in _endpoints)
                {
                    // Endpoints with no device attached have no DSP config to notify and are
                    // skipped.
                    if (ep.Device != null)
                    {
                        ep.Device.CommonConfig.DspConfig.NotifyNetworkReachabilityChanged();
                    }
                }
            });
        }

        /// <summary>
        /// Each property reads its back-end field through Read. When the back end is off, or its
        /// list is null, the property returns the shared empty list instead of null.
        /// </summary>
        public DataList<ValbedorAudioDevice> ValbedorAudioDevices => Read(self => self._valbedor)?.ConnectedDevices
            ?? (DataList<ValbedorAudioDevice>)EmptyDataList<ValbedorAudioDevice>.Instance;
        public DataList<RaatServer> RaatServers => Read(self => self._raat)?.AllRaatServers
            ?? (DataList<RaatServer>)EmptyDataList<RaatServer>.Instance;
        public DataList<RaatServerAudioDevice> RaatServerAudioDevices => Read(self => self._raat)?.AllRaatServerDevices
            ?? (DataList<RaatServerAudioDevice>)EmptyDataList<RaatServerAudioDevice>.Instance;
        public DataList<RaatAudioDevice> RaatAudioDevices => Read(self => self._raat)?.AllRaatDevices
            ?? (DataList<RaatAudioDevice>)EmptyDataList<RaatAudioDevice>.Instance;
        public DataList<SqueezeboxAudioDevice> SqueezeboxAudioDevices => Read(self => self._squeezebox)?.AllDevices
            ?? (DataList<SqueezeboxAudioDevice>)EmptyDataList<SqueezeboxAudioDevice>.Instance;
        public DataList<HQPlayerAudioDevice> HQPlayerAudioDevices => Read(self => self._hqplayer)?.AllDevices
            ?? (DataList<HQPlayerAudioDevice>)EmptyDataList<HQPlayerAudioDevice>.Instance;
        public DataList<SongcastDirectAudioDevice> SongcastDirectAudioDevices => Read(self => self._songcast_direct)?.AllDevices
            ?? (DataList<SongcastDirectAudioDevice>)EmptyDataList<SongcastDirectAudioDevice>.Instance;
        /// <summary>
        /// True exactly when the SongcastDirect back end exists, which is false after a failed
        /// construction in Enable.
        /// </summary>
        public bool SupportsSongcastDirectSubnet => Read(self => self._songcast_direct) != null;
        public DataList<string> SongcastDirectSubnets => Read(self => self._songcast_direct)?.Subnets
            ?? (DataList<string>)EmptyDataList<string>.Instance;

        /// <summary>
        /// Each enabled pass runs in this order: device setup, endpoints, pending transfers,
        /// dirty-only reconciliation, per-zone work, power-state notification, and displays last.
        /// When disabled it only raises OnChanged.
        /// </summary>
        private void ev_threadexit()
        {
            if (_isenabled)
            {
                foreach (var device in _audio_device_setup)
                {
                    device.ev_threadexit();
                }

                foreach (var ep in _endpoints)
                {
                    ((Endpoint)ep).ev_threadexit();
                }

                // if we can simply turn this zone into the other one, do so

                if (_pending_transfers.Count > 0)
                {
                    // Setting the flag here makes the reconciliation block below run in this same
                    // pass, after the transfers have reshaped _zones.
                    Dirty();
                    foreach (var pair in _pending_transfers)
                    {
                        // Item1 is the source zone id and Item2 the destination. If either zone is
                        // missing, the pair is skipped, and it is still discarded by the Clear
                        // below.
                        var src_zone  = _zones.Where(x => x.ZoneId == pair.Item1).FirstOrDefault() as Zone;
                        var dest_zone = _zones.Where(x => x.ZoneId == pair.Item2).FirstOrDefault() as Zone;

                        if (src_zone != null && dest_zone != null)
                        {
                            Debug.WriteInfo("[transport] transfering zone from {0} to {1}", pair.Item1, pair.Item2);

                            // Captured before the stop and suspend calls below, which change the
                            // zone's state.
                            bool was_playing = src_zone.IsPlaying || src_zone.IsLoading;

                            // The destination is stopped first. Its endpoints are then detached
                            // and kept so they can be bound to the rebuilt destination zone.
                            dest_zone._Stop(false);

                            //stop any audio being played on the destination zone before clearing out the endpoints
                            var dest_endpoints = new List<Endpoint>();
                            foreach (Endpoint endpoint in dest_zone.Endpoints)
                            {
                                endpoint.SetZone(null);
                                dest_endpoints.Add(endpoint);
                            }
                            _zones.Remove(dest_zone);
                            dest_zone.Dispose();
                            // The source is suspended with true, unlike the false used on
                            // deletion, and its endpoints are kept for its own rebuild.
                            src_zone._Suspend(true);

                            var src_endpoints = new List<Endpoint>();
                            foreach (Endpoint endpoint in src_zone.Endpoints)
                            {
                                endpoint.SetZone(null);
                                src_endpoints.Add(endpoint);
                            }
                            _zones.Remove(src_zone);
                            src_zone.ev_threadexit();
                            src_zone.Dispose();

                            // A zone's stored data lives at DataDirectory/transport/zone_<encoded
                            // id>.db. Copying the source's directory onto the destination's means
                            // the rebuilt destination starts from the source's saved data while
                            // keeping its own endpoints.
                            string src_dir = Path.Combine(Path.Combine(_currentdb.DataDirectory, "transport"), "zone_" + Sooid.Encode(pair.Item1) + ".db");
                            string dest_dir = Path.Combine(Path.Combine(_currentdb.DataDirectory, "transport"), "zone_" + Sooid.Encode(pair.Item2) + ".db");

                            Utils.CopyDirectory(src_dir, dest_dir);
                            // dest_zone.ZoneId is read as an argument before the out parameter
                            // replaces dest_zone, so the rebuild keeps the old id.
                            if (TryNewZone(_state, this, dest_zone.ZoneId, dest_endpoints, out dest_zone))
                            {
                                foreach (Endpoint dest_endpoint in dest_endpoints)
                                {
                                    dest_endpoint.SetZone(dest_zone);
                                }
                                _zones.Add(dest_zone);
                            }
                            // The source zone is rebuilt under its own id with its original
                            // endpoints. If either TryNewZone fails, those endpoints keep a null
                            // zone.
                            if (TryNewZone(_state, this, src_zone.ZoneId, src_endpoints, out src_zone))
                            {
                                foreach (Endpoint src_endpoint in src_endpoints)
                                {
                                    src_endpoint.SetZone(src_zone);
                                }
                                _zones.Add(src_zone);
                            }

                            // This uses the rebuilt dest_zone; if TryNewZone failed it is null
                            // here and playback is not resumed.
                            if (was_playing && dest_zone != null)
                            {
                                dest_zone.PlayAfterTransfer();
                            }
                        }
                    }

                    // Cleared whether or not each pair was applied, so a skipped pair is not
                    // retried.
                    _pending_transfers.Clear();
                }

                if (_dirty)
                {
                    // The flag is reset before the work. A Dirty() call made while this block runs
                    // sets it again and schedules another pass instead of being lost.
                    _dirty = false;
                    foreach (var ep in _endpoints)
                    {
                        ((Endpoint)ep).Dirty();
                    }
                    if (_valbedor != null)
                    {
                        _valbedor.ev_threadexit();
                    }
                    if (_raat != null)
                    {
                        _raat.ev_threadexit();
                    }
                    if (_airplay != null)
                    {
                        _airplay.ev_threadexit();
                    }
                    if (_songcast_direct != null)
                    {
                        _songcast_direct.ev_threadexit();
                    }
                    if (_telnorex != null)
                    {
                        _telnorex.ev_threadexit();
                    }
                    if (_cast != null)
                    {
                        _cast.ev_threadexit();
                    }
                    if (_welratra != null)
                    {
                        _welratra.ev_threadexit();
                    }
                    if (_galvelin != null)
                    {
                        _galvelin.ev_threadexit();
                    }
                    if (_squeezebox != null)
                    {
                        _squeezebox.ev_threadexit();
                    }
                    if (_hqplayer != null)
                    {
                        _hqplayer.ev_threadexit();
                    }

                    // create lists of the epids and epgroups available

                    List<Sooid> available_endpointids = _endpoints
                        .Where(x => x.IsAvailable)
                        .Select(x => x.EndpointId)
                        .ToList();

                    // Only groups for endpoints that report IsAvailable are considered. A zone
                    // whose group drops out here is deleted below.
                    List<EndpointGroupConfiguration> epgroups = _config.GetEndpointGroups(available_endpointids).ToList();

                    // capture things need at the end

                    var start_playing = _zones
                        .Where(x => ((Zone)x).IsPlaying || ((Zone)x).IsLoading)
                        .Select(x => x.ZoneId)
                        .ToSet();

                    // start_playing was captured before any zone was suspended, so recreated zones
                    // can resume by zone id.
                    var zones_to_delete = new List<Zone>();
                    var epgroups_to_forget = new List<EndpointGroupConfiguration>();

                    foreach (var zone in _zones)
                    {
                        var zonez = (Zone)zone;
                        // A zone is matched to its group by ZoneId.
                        var epgroup = epgroups.FirstOrDefault(x => x.ZoneId == zonez.ZoneId);

                        // delete any zones that have outlived their epgroup

                        if (epgroup == null)
                        {
                            zones_to_delete.Add(zonez);
                            continue;
                        }

                        // delete any zones who's endpoints have changed since creation

                        var lhs_endpointids = epgroup.EndpointIds.ToList().OrderBy(x => x).ToList();
                        // Only zone endpoints still present in _endpoints count, and both lists
                        // are sorted, so order does not matter. With group {B,A} and zone {A,B},
                        // both give [A,B] and the zone is kept. With zone {A}, the counts are 2
                        // and 1 and the zone is deleted.
                        var rhs_endpointids = zonez.Endpoints.Where(x => _endpoints.Contains(x)).Select(x => x.EndpointId).ToList().OrderBy(x => x).ToList();
                        
                        if (lhs_endpointids.Count != rhs_endpointids.Count)
                        {
                            zones_to_delete.Add(zonez);
                            continue;
                        }
                        
                        bool endpoints_match = true;
                        // Counts are already equal here, so a mismatch at any index means the sets
                        // differ.
                        for (var ii = 0; ii < rhs_endpointids.Count; ii++)
                        {
                            if (lhs_endpointids[ii] != rhs_endpointids[ii])
                            {
                                endpoints_match = false;
                                break;
                            }
                        }
                        if (!endpoints_match)
                        {
                            zones_to_delete.Add(zonez);
                            continue;
                        }
                    }

                    // epgroups whose zone is being deleted or doesn't exist yet get a new zone

                    foreach (var epgroup in epgroups)
                    {
                        // Despite its name, epgroups_to_forget collects the groups that get a
                        // fresh zone below: those whose zone is being deleted and those that have
                        // no zone yet.
                        if (zones_to_delete.Any(x => x.ZoneId == epgroup.ZoneId) || !_zones.Any(x => x.ZoneId == epgroup.ZoneId))
                        {
                            epgroups_to_forget.Add(epgroup);
                        }
                    }

                    // a linkop onto the same zone rebuilds that zone

                    foreach (var transfer in _pending_linkop_transfers)
                    {
                        // Only linkops whose source and destination are the same zone force a
                        // rebuild here. Distinct pairs are handled by the copy loop further down.
                        if (transfer.Item1 != transfer.Item2) continue;
                        var same_zone = _zones.FirstOrDefault(x => x.ZoneId == transfer.Item1) as Zone;
                        if (same_zone == null) continue;
                        if (!zones_to_delete.Contains(same_zone))
                        {
                            zones_to_delete.Add(same_zone);
                        }
                        // The group is added only if it is not already listed, so a zone that was
                        // both mismatched and linked is not created twice.
                        var same_epgroup = epgroups.FirstOrDefault(x => x.ZoneId == same_zone.ZoneId);
                        if (same_epgroup != null && !epgroups_to_forget.Contains(same_epgroup))
                        {
                            epgroups_to_forget.Add(same_epgroup);
                        }
                    }

                    // delete the zones

                    foreach (var zone in zones_to_delete)
                    {
                        Debug.WriteInfo("[transport] destroyed zone " + zone + " was playing? " + start_playing.Contains(zone.ZoneId));
                        SentryHelper.AddBreadcrumb($"Zone destroyed: {zone}", "transport");

                        // Deletion order: suspend, detach endpoints, remove from _zones, final
                        // ev_threadexit, then Dispose.
                        zone._Suspend(false);

                        foreach (Endpoint ep in zone.Endpoints)
                        {
                            ep.SetZone(null);
                        }

                        _zones.Remove(zone);
                        zone.ev_threadexit();
                        zone.Dispose();
                    }

                    // copy over zone data created during the transition for in-flight linkops; a no-op
                    // if nothing is pending that case.

                    foreach (var pair in _pending_linkop_transfers)
                    {
                        // This runs after the deletions and before the creation loop, so a
                        // destination zone created below starts from the copied data.
                        if (pair.Item1 == pair.Item2) continue;
                        Debug.WriteInfo("[transport] copying zone database from {0} to {1}", pair.Item1, pair.Item2);
                        string src_dir = Path.Combine(Path.Combine(_currentdb.DataDirectory, "transport"), "zone_" + Sooid.Encode(pair.Item1) + ".db");
                        string dest_dir = Path.Combine(Path.Combine(_currentdb.DataDirectory, "transport"), "zone_" + Sooid.Encode(pair.Item2) + ".db");
                        Utils.CopyDirectory(src_dir, dest_dir);
                    }

                    // create any new zones that are available

                    foreach (EndpointGroupConfiguration epgroup in epgroups_to_forget)
                    {
                        // GetEndpoint makes a stub endpoint for ids missing from _endpoints and
                        // throws InvalidOperationException when the config has no data for the id.
                        // Nothing here catches that exception.
                        var epz = epgroup.EndpointIds.Select(x => GetEndpoint(x)).ToList();
                        if (TryNewZone(_state, this, epgroup.ZoneId, epz, out var new_zone))
                        {
                            Debug.WriteInfo("[transport] created zone " + new_zone);
                            SentryHelper.AddBreadcrumb($"Zone created: {new_zone} with {epz.Count} endpoints", "transport");
                            foreach (var ep in epz)
                            {
                                Debug.WriteInfo("[transport]     with endpoint {0}", ep);
                            }
                            // Endpoints are bound only when creation succeeds. On failure they
                            // keep a null zone and are removed from _endpoints below.
                            _zones.Add(new_zone);
                            foreach (var ep in epz)
                            {
                                ep.SetZone(new_zone);
                            }

                            // The new zone resumes playback when its zone id was playing or
                            // loading before this pass.
                            if (start_playing.Contains(new_zone.ZoneId))
                            {
                                new_zone.PlayAfterTransfer();
                            }
                        }
                    }

                    // kick playback on any destination zone whose source was active when an
                    // in-flight linkop committed.

                    foreach (var pair in _pending_linkop_transfers
                        .ToLookup(x => x.Item1, x => x.Item2)
                        .Select(x => Tuple.Create(x.Key, x.First())))
                    {
                        // ToLookup groups by source and First picks one destination per source.
                        // With pairs (S,D1) and (S,D2), only D1 is started, and only if S was
                        // active.
                        var dest_zone = _zones.Where(x => x.ZoneId == pair.Item2).FirstOrDefault() as Zone;
                        if (dest_zone != null && start_playing.Contains(pair.Item1))
                        {
                            dest_zone.PlayAfterTransfer();
                        }
                    }

                    // Applied linkops are dropped before the endpoints without a zone are pruned.
                    _pending_linkop_transfers.Clear();

                    // Get rid of any end points that are not in a zone
                    _endpoints.RemoveAll(x => x.Zone == null);

                    // One change notification covers the whole reconciliation.
                    OnChanged();
                }

                // Every zone gets its per-pass call, whether or not reconciliation ran.
                foreach (var zone in _zones)
                {
                    ((Zone)zone).ev_threadexit();
                }

                // Work out if there is any playback going on, and notify the power
                // state accordingly.

                bool any_active = false;
                // A zone counts as active while Playing or Loading.
                foreach (Zone zone in _zones)
                {
                    if (zone.State == ZoneState.Playing || zone.State == ZoneState.Loading)
                    {
                        any_active = true;
                    }
                }
                // The power state is told only on a change, compared with the previous pass's
                // result kept in _last_is_playback_active.
                if (any_active && !_last_is_playback_active)
                {
                    MusicPowerState.Instance.NotifyMusicStarted();
                }
                if (!any_active && _last_is_playback_active)
                {
                    MusicPowerState.Instance.NotifyMusicEnded();
                }
                _last_is_playback_active = any_active;

                // Drain zone displays last, after zones and endpoints have finished
                // their work.
                if (_zonedisplays != null)
                {
                    // Displays run after zones and endpoints, so they see the zone set as it
                    // stands at the end of this pass.
                    _zonedisplays.OnThreadExit();
                }

            }
            else
            {
                // While disabled, a pass only raises the change notification, and any _dirty flag
                // is left for the next enabled pass.
                OnChanged();
            }
        }

        /// <summary>
        /// Failed constructions are recorded per zone id with a timestamp, and more than 5 failures
        /// within 5 minutes block further attempts. After six failures inside the window, the
        /// seventh call returns false without trying until older entries age out. A success does
        /// not clear the history.
        /// </summary>
        bool TryNewZone(State state, Module module, Sooid zoneid, IEnumerable<Endpoint> endpoints, out Zone zone)
        {
            var FailureLookback = TimeSpan.FromMinutes(5);
            const int MaxFailureCount = 5;
            var now = DateTime.UtcNow;

            if(_zone_creation_failures.TryGetValue(zoneid, out var failures))
            {
                // Expired timestamps may still be stored, since pruning happens only after a
                // failure, so the window is applied again here.
                var recent_failure_count = failures.Where(x => (now - x) < FailureLookback).Count();
                if (recent_failure_count > MaxFailureCount)
                {
                    Log.WriteWarning($"refusing to create zone {zoneid} because it had {MaxFailureCount} in the last {FailureLookback}");
                    zone = null;
                    return false;
                }
            }
            try
            {
                zone = new Zone(state, module, zoneid, endpoints);
                return true;
            }
            catch (Exception ex)
            {
                // The first failure for a zone id creates its list.
                if (!_zone_creation_failures.TryGetValue(zoneid, out failures))
                {
                    _zone_creation_failures[zoneid] = failures = new List<DateTime>();
                }
                
                failures.Add(now);

                // clean the failures of anything older than the lookback period
                foreach (var kv in _zone_creation_failures)
                {
                    // Pruning covers every zone id, not just this one. A list can end up empty but
                    // stays in the dictionary.
                    kv.Value.RemoveAll(x => (now - x) > FailureLookback);
                }

                zone = null;
                Log.WriteException("zone init", ex);
                return false;
            }
        }

        /// <summary>
        /// Searches the live endpoints linearly first. An unknown id gets a stub built from its
        /// stored config, and an id with no stored data throws.
        /// </summary>
        public Endpoint GetEndpoint(Sooid endpointid)
        {
            foreach (Endpoint ep in _endpoints)
            {
                if (ep.EndpointId == endpointid) return ep;
            }

            if (_config.TryLoadEndpointData(endpointid, out EndpointType endpoint_type, out string endpoint_type_uuid))
            {
                Debug.WriteInfo("Created Stub for {0}", endpointid);
                return GetOrCreateEndpoint(endpointid, endpoint_type, endpoint_type_uuid, null, null, true);
            }
            else
            {
                // The message includes both the raw id and its encoded form.
                throw new InvalidOperationException(String.Format("couldn't get endpoint with id {0} ({1})", endpointid, endpointid.Encode()));
            }
        }

        internal bool LibraryIsEmpty { get { return _library_isempty; } }

        /// <summary>
        /// Idempotent. WriteBarrier(false) runs only when the flag goes from false to true, and
        /// always before _dirty is set.
        /// </summary>
        internal void Dirty()
        {
            if (_dirty) return;
            WriteBarrier(false);
            _dirty = true;
        }
    }
}
