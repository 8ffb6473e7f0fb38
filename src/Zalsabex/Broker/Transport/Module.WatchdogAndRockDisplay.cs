/*
 * Keeps the transport layer running only while a library database is loaded and healthy, and
 * reconciles zones on each transport-thread update. A watchdog tick re-arms itself every time and
 * re-enables transport when it should be on. Enable builds the zone-display manager and the
 * discovery services in two phases, constructing them all and then initialising them, and starts
 * the shared UPnP tracker last. Disable tears the same services down and buffers zone-display
 * registrations so Enable can replay them. ev_threadexit runs queued zone transfers, rebuilds
 * zones whose endpoint groups changed, and tracks whether playback is active. An HDMI display
 * probe runs on a one-shot pool timer and posts connection changes back to the transport thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Metadata;
using Zalsabex.Storage;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker;
using Eldelin;

namespace Zalsabex.Broker.Transport;

/// <summary>
/// Manages the transport engine
/// </summary>
public partial class Module
    : SharedObject<Module, TransportThread>
    , Api.Transport
{
    /// <summary>
    /// Each tick runs inside try/finally, so an exception is logged and the watchdog is still
    /// re-armed for the next interval.
    /// </summary>
    private void _TransportWatchdog()
    {
        try
        {
            _state.TransportThread.Check();

            // Time since the watchdog was last armed. While ticks arrive on schedule this stays
            // close to one interval.
            var elapsed_ms = (DateTime.UtcNow - _watchdog_armed_utc).TotalMilliseconds;

            Debug.WriteTrace("[transport] watchdog tick: enabled={0} sleeping={1} db_loaded={2} elapsed={3:0.0}s interval={4:0}s",
                _isenabled, _sleeping, _currentdb != null, elapsed_ms / 1000.0, _watchdog_interval_ms / 1000.0);

            // A gap of more than two intervals means the tick itself was held up, as by a system
            // suspend. For example, with a 60 s interval and 150 s elapsed, 150000 > 120000, so
            // the sleep flag is cleared even though no wake event arrived.
            if (_sleeping && elapsed_ms > _watchdog_interval_ms * 2)
            {
                Debug.WriteInfo("[transport] self-heal: detected resume from suspend (~{0:0}s gap) with no wake event; clearing sleep state",
                    elapsed_ms / 1000.0);
                _sleeping = false;
            }

            // These are the same conditions UpdateEnabled uses to enable. Sleep is cleared first
            // because ev_networkchanged skips UpdateEnabled while _sleeping is set, and a stale
            // flag would keep later network events from re-enabling transport.
            if (!_isenabled && _currentdb != null && !_state.LoadStatus.IsLibraryLoading && !_state.LoadStatus.IsLibraryLoadFailed)
            {
                if (_sleeping)
                {
                    Debug.WriteInfo("[transport] self-heal: clearing stale sleep state (no wake event observed)");
                    _sleeping = false;
                }

                Debug.WriteInfo("[transport] self-heal: transport disabled but should be enabled; re-enabling");
                UpdateEnabled();
            }
        }
        catch (Exception e)
        {
            Debug.WriteError("[transport] self-heal watchdog tick failed: {0}", e);
        }
        finally
        {
            _ArmTransportWatchdog();
        }
    }

    /// <summary>
    /// Returns null while no library is loaded. In that case UpdateEnabled keeps transport
    /// disabled.
    /// </summary>
    public Database CurrentDatabase
    {
        get
        {
            return _currentdb;
        }
    }

    /// <summary>
    /// Updates the enabled state based on the current conditions.
    /// </summary>
    private void UpdateEnabled()
    {
        // Enabling needs a loaded database that is neither still loading nor failed. Any other
        // combination, including a database that is present but still loading, goes to the disable
        // branch.
        if (_currentdb != null && !_state.LoadStatus.IsLibraryLoading && !_state.LoadStatus.IsLibraryLoadFailed)
        {
            if (!_isenabled)
            {
                Enable();
            }
        }
        else
        {
            // The failed check means that if the database fails to load we don't get stuck
            // in the "transport loading" state indefinitely
            _state.LoadStatus.NotifyIsTransportLoading(false);
            if (_isenabled)
            {
                Disable();
            }
        }
    }

    /// <summary>
    /// Disables the transport environment
    /// </summary>
    private void Disable()
    {
        // The early return makes Disable idempotent, so Enable's rollback path can call it on
        // partially built state.
        if (!_isenabled)
        {
            return;
        }

        Debug.WriteTrace("[transport] disabling transport");

        Dirty();

        _isenabled = false;

        // Endpoints are disposed before zones, and each zone is suspended before it is disposed.
        foreach (var endpoint in _endpoints)
        {
            ((Endpoint)endpoint).Dispose();
        }
        _endpoints.Clear();

        foreach (Zone zone in _zones)
        {
            zone._Suspend(false);
            zone.Dispose();
        }
        _zones.Clear();

        _state.LoadStatus.NotifyIsTransportLoading(false);

        // Queued transfers are dropped, not kept, because the zones they name have just been
        // disposed.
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

        if (_airplay_legacy != null)
        {
            _airplay_legacy.Dispose();
            _airplay_legacy = null;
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

        if (_mdns_discovery != null)
        {
            _mdns_discovery.Dispose();
            _mdns_discovery = null;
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

        // The UPnP tracker is shared through Retain and Release rather than disposed here. This
        // Release balances the Retain in Enable.
        if (_upnp_devicetracker != null)
        {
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

        // The probe is stopped before the display is disposed. Clearing the timer field keeps any
        // running tick from re-arming and posting more registration updates.
        StopRockDisplayProbe();

        // Registrations are collected before either display object is disposed. When _zonedisplays
        // is null, this yields null, and the replay loop below is skipped by the same null check.
        var pending_zone_display_actions = _zonedisplays?.CollectServiceDisplaysForReseed();

        if (_rock_display != null)
        {
            // The display's zone, settings and pending activate/deactivate state are saved into
            // the _rock_display_last_* fields so a rebuilt display can pick them up.
            CaptureRockDisplayStateForRebuild();
            _rock_display.Dispose();
            _rock_display = null;
        }

        if (_zonedisplays != null)
        {
            foreach (var pair in pending_zone_display_actions)
            {
                // Each collected registration becomes a buffered action that Enable replays into
                // the next ZoneDisplayManager.
                _pending_zone_display_actions.Add((mgr) =>
                {
                    mgr.Register(pair);
                });
            }

            _zonedisplays.Dispose();
            _zonedisplays = null;
        }
    }

    /// <summary>
    /// Enables the transport environment
    /// </summary>
    private void Enable()
    {
        if (_isenabled)
        {
            return;
        }

        Debug.WriteTrace("[transport] enabling transport");

        Dirty();

        // The flag is set before the try so that, if anything below throws, the catch's Disable
        // call passes its guard and tears down whatever was already built.
        _isenabled = true;
        try
        {
            // The loading flag is cleared at the end on success, or by Disable on rollback.
            _state.LoadStatus.NotifyIsTransportLoading(true);

            if (_state.Config.DisplaysSupported)
            {
                _zonedisplays = new ZoneDisplayManager(this);

                // The manager was just constructed with no providers; replay the registrations
                // buffered while we were disabled.
                try
                {
                    // Each buffered action is isolated, so one failing registration does not block
                    // the rest. The finally clears the buffer so no action is replayed twice.
                    foreach (var action in _pending_zone_display_actions)
                    {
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
                    _pending_zone_display_actions.Clear();
                }
            }

            _raat = new RaatDiscovery(_state, this);

            // mDNS discovery is shared by AirPlay and Cast and is created if either one will run.
            // When it is not needed, the constructors below receive null.
            bool airplay = _state.Config.AirPlaySupported && CommandLine.Get("noairplay") == null;
            bool mdns = airplay || (_state.Config.CastSupported && CommandLine.Get("nocast") == null);

            if (mdns)
            {
                _mdns_discovery = new Zalsabex.Audio.Mdns.MdnsDiscovery();
            }

            if (airplay)
            {
                // Only one AirPlay implementation is built, new or legacy, as Choose decides. Only
                // that one is initialised and ticked later.
                var airplay_choice = Zalsabex.Audio.AirPlay.AirPlayImplementation.Choose(
                    Zalsabex.Audio.AirPlay.AirPlayBits.Instance);
                Debug.WriteInfo(
                    "[transport] airplay: using the {0} implementation ({1})",
                    airplay_choice.UseNew ? "new" : "legacy",
                    airplay_choice.Reason);
                if (airplay_choice.UseNew)
                {
                    _airplay = new AirPlay(_state, this, _mdns_discovery);
                }
                else
                {
                    _airplay_legacy = new LegacyAirPlay.AirPlay(_state, this, _mdns_discovery);
                }
            }

            if (_state.Config.CastSupported && CommandLine.Get("nocast") == null)
            {
                _cast = new Cast(_state, this, _mdns_discovery);
            }

            if (_state.Config.TelnorexSupported && CommandLine.Get("notelnorex") == null)
            {
                _telnorex = new Telnorex(_state, this);
            }

            if (_state.Config.SqueezeboxSupported && CommandLine.Get("nosqueezebox") == null)
            {
                _squeezebox = new Squeezebox(_state, this);
            }

            if (_state.Config.HQPlayerSupported)
            {
                _hqplayer = new HQPlayer(_state, this);
            }

            if (_state.Config.ValbedorStreamingSupported && CommandLine.Get("novalbedor") == null)
            {
                _valbedor = new ValbedorDiscovery(_state, this);
            }

            // A SongcastDirect construction failure is contained: it is logged and left null so
            // enabling goes on. A failure anywhere else rolls back the whole enable.
            try
            {
                if (_state.Config.SongcastDirectSupported && CommandLine.Get("nosongcastdirect") == null)
                {
                    _songcast_direct = new SongcastDirect(_state, this);
                }
            }
            catch (Exception e)
            {
                Debug.WriteError("[transport] Unable to initialize SongcastDirect, exception: {0}", e);
                _songcast_direct = null;
            }

            bool welratra = _state.Config.WelratraSupported && CommandLine.Get("nosonos") == null;
            bool galvelin = _state.Config.GalvelinSupported && CommandLine.Get("nokef") == null;
            bool need_upnp = welratra || galvelin;
            bool upnp_retained = false;
            // Retain returns the shared tracker and a flag. The flag later decides whether a
            // multicast-listen failure is reported.
            if (need_upnp)
            {
                (_upnp_devicetracker, upnp_retained) = DeviceTracker.Retain();
            }
            if (welratra)
            {
                _welratra = new Welratra(_state, this, _upnp_devicetracker);
            }

            if (galvelin)
            {
                _galvelin = new Galvelin(_state, this, _upnp_devicetracker);
            }

            // The probe does nothing unless the configuration is the Zalsabex OS and displays are
            // supported.
            StartRockDisplayProbe();

            // Init runs only after every service has been constructed, in a fixed order that
            // matches the per-update tick order in ev_threadexit.
            if (_raat != null)
            {
                _raat.Init();
            }

            if (_airplay != null)
            {
                _airplay.Init();
            }

            if (_airplay_legacy != null)
            {
                _airplay_legacy.Init();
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

            // The shared UPnP tracker starts only after Welratra and Galvelin have been constructed around
            // it and initialised.
            if (need_upnp)
            {
                _upnp_devicetracker.Start();
                // The alert is raised only when Retain reported true and the started tracker is
                // not listening to multicast.
                if (upnp_retained && !_upnp_devicetracker.ListeningToMulticast)
                {
                    _state.Alert(new Alert(AlertType.Error, "Transport", "upnp_multicast_listen_failed",null));
                }
            }

            _state.LoadStatus.NotifyIsTransportLoading(false);

            Debug.WriteInfo("[transport] initialized");
        }
        catch (Exception e)
        {
            Debug.WriteError("[transport] enabling transport failed; rolling back to disabled: {0}", e);
            // This undoes every service built so far and clears the loading flag, leaving the
            // module disabled.
            Disable();
        }
    }

    /// <summary>
    /// Event called when underlying network is changed
    /// </summary>
    private void ev_networkchanged(Eldelin.NetworkReachability reachability)
    {
        Debug.WriteInfo("[transport] network reachability changed: {0}", reachability);

        // The body runs on the transport thread through Post, so it is serialised with the other
        // transport mutations.
        Post(() => 
                {
                    // We don't want to wake up during the suspend period because it unsuspends the stack.
                    if(!_sleeping)
                        UpdateEnabled();

                    // An exception from the search is swallowed so the endpoint DSP notifications
                    // below still run.
                    if (_upnp_devicetracker != null)
                    {
                        try
                        {
                            _upnp_devicetracker.SearchAsync();
                        }
                        catch
                        {
                        }
                    }
                    foreach (Endpoint endpoint in _endpoints)
                    {
                        if (endpoint.Device != null)
                            endpoint.Device.CommonConfig.DspConfig.NotifyNetworkReachabilityChanged();
                    }
                });
    }

    /// <summary>
    /// Event called once per update, should do all updates for changed objects
    /// </summary>
    private void ev_threadexit()
    {
        // While disabled there are no endpoints or zones to update, so only the change
        // notification is raised.
        if (!_isenabled)
        {
            OnChanged();
            return;
        }

        foreach (var audio_device_setup in _audio_device_setup)
        {
            audio_device_setup.ev_threadexit();
        }

        foreach (var endpoint in _endpoints)
        {
            ((Endpoint)endpoint).ev_threadexit();
        }

        // A transfer pair (from, to) tears down both zones, copies the source zone's database over
        // the destination's, and rebuilds each zone ID with its own former endpoints. The list
        // names are crossed: from_endpoints holds to_zone's endpoints and goes back to to_zone's
        // ID. Only the stored state moves between zones.
        if (_pending_transfers.Count > 0)
        {
            Dirty();
            foreach (var pair in _pending_transfers)
            {
                // A pair naming a zone that no longer exists is skipped, but it is still dropped
                // by the Clear after the loop.
                var from_zone = _zones.Where(x => { return x.ZoneId == pair.Item1; } ).FirstOrDefault() as Zone;
                var to_zone = _zones.Where(x => { return x.ZoneId == pair.Item2; } ).FirstOrDefault() as Zone;
                if (from_zone == null || to_zone == null)
                    continue;

                // The source zone's playing-or-loading state is captured before teardown so the
                // destination can resume playback after it is rebuilt.
                Debug.WriteInfo("[transport] transfering zone from {0} to {1}", pair.Item1, pair.Item2);

                // Remember if we were just playing or not

                var is_playing = from_zone.IsPlaying || from_zone.IsLoading;

                // Stop just the destination zone. The source zone is suspended and destroyed instead.

                to_zone._Stop(false);

                // Destroy both zones

                var from_endpoints = new List<Endpoint>();
                foreach (var endpoint in to_zone.Endpoints)
                {
                    endpoint.SetZone(null);
                    from_endpoints.Add(endpoint);
                }
                _zones.Remove(to_zone);
                AnalyticsContextManager.Instance?.NotifyZoneRemoved(to_zone.ZoneId);
                to_zone.Dispose();

                // The source zone is suspended rather than stopped, and it gets one final tick
                // before disposal.
                from_zone._Suspend(true);

                var to_endpoints = new List<Endpoint>();
                foreach (var endpoint in from_zone.Endpoints)
                {
                    endpoint.SetZone(null);
                    to_endpoints.Add(endpoint);
                }
                _zones.Remove(from_zone);
                AnalyticsContextManager.Instance?.NotifyZoneRemoved(from_zone.ZoneId);
                from_zone.ev_threadexit();
                from_zone.Dispose();

                // Apply the zone database

                var from_dir = Path.Combine(_currentdb.DataDirectory, "transport");
                // Per-zone data sits under the database's transport directory, named zone_ plus
                // the encoded zone ID and .db.
                var from_db = Path.Combine(from_dir, "zone_" + Sooid.Encode(pair.Item1) + ".db");
                var to_db = Path.Combine(from_dir, "zone_" + Sooid.Encode(pair.Item2) + ".db");
                Base.Utils.CopyDirectory(from_db, to_db);

                // Create new zones

                if (TryNewZone(_state, this, to_zone.ZoneId, from_endpoints, out to_zone))
                {
                    foreach (var endpoint in from_endpoints)
                    {
                        endpoint.SetZone(to_zone);
                    }
                    _zones.Add(to_zone);
                }

                if (TryNewZone(_state, this, from_zone.ZoneId, to_endpoints, out from_zone))
                {
                    foreach (var endpoint in to_endpoints)
                    {
                        endpoint.SetZone(from_zone);
                    }
                    _zones.Add(from_zone);
                }

                // Push a play request to the destination zone.

                if (is_playing && to_zone != null)
                {
                    to_zone.PlayAfterTransfer();
                }
            }
            _pending_transfers.Clear();
        }

        // The dirty pass pushes dirtiness to endpoints, ticks each service, then reconciles zones
        // against the configured endpoint groups.
        if (_dirty)
        {
            _dirty = false;

            foreach (var endpoint in _endpoints)
            {
                ((Endpoint)endpoint).Dirty();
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

            if (_airplay_legacy != null)
            {
                _airplay_legacy.ev_threadexit();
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

            // Only available endpoints take part in grouping, so an endpoint that goes unavailable
            // changes its group and forces a rebuild.
            var endpoint_ids = _endpoints.Where(x => x.IsAvailable).Select(x => x.EndpointId).ToList();
            var epgroups = _config.GetEndpointGroups(endpoint_ids).ToList();

            // Zones that are playing or loading are snapshotted before any destruction so that
            // recreated zones can resume.
            var playing_zones = _zones.Where(x => ((Zone)x).IsPlaying || ((Zone)x).IsLoading)
                                     .Select(x => x.ZoneId)
                                     .ToSet();
            var epgroups_to_recreate = new List<EndpointGroupConfiguration>();
            var zones_to_destroy = new List<Zone>();
            // A zone is destroyed when no group claims its ID, or when its endpoints differ from
            // the group's. For example, a zone on {A,B} whose group is now {A,B,C} fails the count
            // check (2 vs 3) and is rebuilt.
            foreach (var zone in _zones)
            {
                var r = (Zone)zone;
                var epgroup = epgroups.FirstOrDefault(x => { return x.ZoneId == r.ZoneId; });
                if (epgroup == null)
                {
                    zones_to_destroy.Add(r);
                    continue;
                }
                // The current endpoints are limited to those still in _endpoints. Both lists are
                // sorted so they can be compared element by element.
                var cur_eps = r.Endpoints.Where(x => _endpoints.Contains(x)).Select(x => x.EndpointId).OrderBy(x => x).ToList();
                var now_eps = epgroup.EndpointIds.OrderBy(x => x).ToList();
                if (cur_eps.Count != now_eps.Count)
                {
                    zones_to_destroy.Add(r);
                    continue;
                }
                bool different = false;
                for (int i = 0; i < now_eps.Count; i++)
                {
                    if (cur_eps[i] != now_eps[i])
                    {
                        different = true;
                        break;
                    }
                }
                if (different)
                {
                    zones_to_destroy.Add(r);
                    continue;
                }
            }

            // A group is recreated when its zone is being destroyed or when no zone exists for it
            // yet.
            foreach (var epgroup in epgroups)
            {
                bool present = zones_to_destroy.Any(x => { return x.ZoneId == epgroup.ZoneId; } );
                if (present || !_zones.Any(x => { return x.ZoneId == epgroup.ZoneId; } ))
                {
                    epgroups_to_recreate.Add(epgroup);
                }
            }

            // A link operation whose source and destination are the same forces that zone to be
            // torn down and rebuilt, even if its endpoints did not change.
            foreach (var transfer in _pending_linkop_transfers)
            {
                if (transfer.Item1 != transfer.Item2)
                    continue;
                var from = _zones.FirstOrDefault(x => x.ZoneId == transfer.Item1) as Zone;
                if (from != null)
                {
                    if (!zones_to_destroy.Contains(from))
                        zones_to_destroy.Add(from);
                    var epgroup = epgroups.FirstOrDefault(x => { return x.ZoneId == from.ZoneId; } );
                    if (epgroup != null && !epgroups_to_recreate.Contains(epgroup))
                        epgroups_to_recreate.Add(epgroup);
                }
            }

            foreach (var zone in zones_to_destroy)
            {
                Debug.WriteInfo("[transport] destroyed zone " + zone + " was playing? " + playing_zones.Contains(zone.ZoneId));
                zone._Suspend(false);
                foreach (Endpoint endpoint in zone.Endpoints)
                {
                    endpoint.SetZone(null);
                }
                _zones.Remove(zone);

                // If this doesn't correspond to any reconfigured zone endpoint group, then it
                // is actually being removed wholesale. The per-zone telemetry state needs to
                // get reaped, otherwise we leak an entry for every ephemeral zone we ever created.
                if (! epgroups.Any(x => { return x.ZoneId == zone.ZoneId; } ))
                {
                    AnalyticsContextManager.Instance?.NotifyZoneRemoved(zone.ZoneId);
                }

                try
                {
                    zone.ev_threadexit();
                }
                finally
                {
                    zone.Dispose();
                }
            }

            // Database copies for cross-zone link operations run after the old zones are destroyed
            // and before the new ones are built, so each new zone opens the copied data.
            foreach (var transfer in _pending_linkop_transfers)
            {
                if (transfer.Item1 == transfer.Item2)
                    continue;

                Debug.WriteInfo("[transport] copying zone database from {0} to {1}", transfer.Item1, transfer.Item2);

                var from_dir = Path.Combine(_currentdb.DataDirectory, "transport");
                var from_db = Path.Combine(from_dir, "zone_" + Sooid.Encode(transfer.Item1) + ".db");
                var to_db = Path.Combine(from_dir, "zone_" + Sooid.Encode(transfer.Item2) + ".db");
                Base.Utils.CopyDirectory(from_db, to_db);
            }

            foreach (var epgroup in epgroups_to_recreate)
            {
                var endpoints = epgroup.EndpointIds.Select(x => GetEndpoint(x)).ToList();
                Zone zone;
                if (TryNewZone(_state, this, epgroup.ZoneId, endpoints, out zone))
                {
                    Debug.WriteInfo("[transport] created zone " + zone);
                    foreach (var e in endpoints)
                    {
                        Debug.WriteInfo("[transport]     with endpoint {0}", e);
                    }
                    _zones.Add(zone);
                    foreach (var e in endpoints)
                    {
                        e.SetZone(zone);
                    }

                    // A zone that was playing before it was rebuilt under the same ID resumes
                    // playback.
                    if (playing_zones.Contains(zone.ZoneId))
                    {
                        zone.PlayAfterTransfer();
                    }

                }
            }

            // Link operations are grouped by source, and only the first destination per source is
            // used. For example, with (Z1→Z2) and (Z1→Z3), only Z2 is told to play, and only if Z1
            // was playing.
            foreach (var pair in _pending_linkop_transfers.ToLookup(x => x.Item1, x => x.Item2).Select(x => Tuple.Create(x.Key, x.First())))
            {
                var zone = _zones.Where(x => { return x.ZoneId == pair.Item2; } ).FirstOrDefault() as Zone;
                if (zone != null && playing_zones.Contains(pair.Item1))
                    zone.PlayAfterTransfer();
            }

            _pending_linkop_transfers.Clear();

            // We may have outstanding endpoints in the list, remove unused ones
            _endpoints.RemoveAll(x => x.Zone == null);

            OnChanged();
        }

        foreach (var zone in _zones)
        {
            ((Zone)zone).ev_threadexit();
        }

        // Playback counts as active if any zone is playing or loading. The notifications below
        // fire only when that state changes, so each timeBeginPeriod(2) is matched by exactly one
        // timeEndPeriod(2).
        bool active = false;
        foreach (var zone in _zones)
        {
            if (zone.State == ZoneState.Playing || zone.State == ZoneState.Loading)
            {
                active = true;
            }
        }
        if (active && !_last_is_playback_active)
        {
            MusicPowerState.Instance.NotifyMusicStarted();
            timeBeginPeriod(2);
        }
        if (!active && _last_is_playback_active)
        {
            MusicPowerState.Instance.NotifyMusicEnded();
            timeEndPeriod(2);
        }
        _last_is_playback_active = active;

        // Display updates run last, after zones have been rebuilt and ticked for this update.
        _zonedisplays?.OnThreadExit();
        ApplyRockDisplayRegistration();
    }

    private void StartRockDisplayProbe()
    {
        if (!_state.Config.IsZalsabexOS || !_state.Config.DisplaysSupported)
            return;

        _rock_display_connected = RockDisplayDevice.IsDisplayConnected();
        ApplyRockDisplayRegistration();

        // Any previous probe timer is disposed without waiting, unlike in StopRockDisplayProbe.
        _rock_display_probe_timer?.Dispose();
        _rock_display_probe_error_logged = false;

        // The timer fires on a pool thread; the connected-state update is posted to the transport thread to
        // serialize it with other transport mutations.
        Timer? timer = null;
        // The timer is created stopped and stored in the field before it is started. This
        // guarantees that the first tick finds its own timer current and re-arms.
        timer = new Timer(_ => ProbeRockDisplayConnectionOffThread(timer), null, Timeout.Infinite, Timeout.Infinite);
        _rock_display_probe_timer = timer;
        timer.Change(RockDisplayConnCheckMs, Timeout.Infinite);
    }

    private void StopRockDisplayProbe()
    {
        var timer = _rock_display_probe_timer;
        _rock_display_probe_timer = null;
        if (timer == null)
            return;

        // Dispose(WaitHandle) signals the event once any running callback has finished, so a
        // normal stop waits out a tick that is still in progress.
        var disposed = new ManualResetEvent(false);
        timer.Dispose(disposed);
        const int StopWaitMs = 5000;
        // On timeout the event is left undisposed, because the timer may still signal it after
        // this method returns.
        if (disposed.WaitOne(StopWaitMs))
        {
            disposed.Dispose();
            return;
        }

        Log.WriteWarning(
            "[transport] HDMI display probe did not return within {0} ms; abandoning the wait",
            StopWaitMs);
    }

    /// <summary>One probe tick, run on a pool thread: query the display, push any change to the transport
    /// thread, and re-arm the one-shot timer - provided this tick's timer is still the live one
    /// (<paramref name="self"/>), which also serializes ticks.</summary>
    private void ProbeRockDisplayConnectionOffThread(Timer? self)
    {
        try
        {
            // The field is compared with the new result so that only an actual connect or
            // disconnect posts a registration update.
            bool connected = RockDisplayDevice.IsDisplayConnected();

            if (_rock_display_probe_error_logged)
            {
                _rock_display_probe_error_logged = false;
                Log.WriteWarning("[transport] HDMI display probe recovered");
            }

            if (connected != _rock_display_connected)
            {
                _rock_display_connected = connected;
                Post(ApplyRockDisplayRegistration);
            }
        }
        catch (Exception e)
        {
            // The next tick retries - log once per failure run so a working probe stays silent.
            if (!_rock_display_probe_error_logged)
            {
                _rock_display_probe_error_logged = true;
                Log.WriteWarning(
                    "[transport] HDMI display probe failed (further failures suppressed until it recovers): {0}",
                    e);
            }
        }
        finally
        {
            // Re-arm only if this tick's timer is still current: a stop/restart cycle would otherwise leave this
            // old tick re-arming under the new timer, so two probe loops interleave.
            if (self != null && _rock_display_probe_timer == self)
            {
                try
                {
                    // The lock-free race against a cycle that starts right here throws ObjectDisposedException:
                    // swallow this tick as if it stood down; the new cycle re-arms its own timer.
                    self.Change(RockDisplayConnCheckMs, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Registration applies only when transport is enabled, the configuration is the Zalsabex OS,
    /// and displays are supported. If any one of the three is false, the result is false.
    /// </summary>
    internal static bool ShouldApplyRockDisplayRegistration(bool isEnabled, bool isZalsabexOS, bool displaysSupported) =>
        isEnabled && isZalsabexOS && displaysSupported;

    private void CaptureRockDisplayStateForRebuild()
    {
        // Disable calls this only after checking that _rock_display is not null, which is what the
        // null-forgiving operator relies on.
        var rock = _rock_display!;
        var snapshot = rock.CaptureForRebuild();
        _rock_display_last_zone = snapshot.Zone;
        _rock_display_last_settings = snapshot.Settings;
        _rock_display_last_deactivate_undelivered = snapshot.DeactivateUndelivered;
        _rock_display_last_unsettled_activate_zone = snapshot.UnsettledActivateZone;
    }
}
