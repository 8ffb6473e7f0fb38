/*
 * Manages the transport module's endpoints and zones. Each device family calls a paired add/remove
 * method. The add side skips work when the module is disabled, marks configuration dirty, builds
 * or updates an endpoint through GetOrCreateEndpoint and links it back to the device; the remove
 * side unlinks, disposes and drops the endpoint. TryNewZone limits zone construction when a zone
 * keeps failing, and requests to register zone displays are either passed to the display manager
 * or queued until it exists. The remaining members expose sub-module device lists, with shared
 * empty lists as fallbacks, and post zone-wide pause, suspend and shutdown actions.
 */
using Eldelin;
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using BaseFoundation = global::Base;
using Utils = Eldelin.Utils;

namespace Zalsabex.Broker.Transport
{
   public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
   {
      /// <summary>
      /// Reconciles the HDMI display device with the `_rock_display_connected` flag. A device is
      /// built only on a false-to-true change and torn down only on a true-to-false change, so
      /// calling this repeatedly with an unchanged flag does nothing.
      /// </summary>
      private void ApplyRockDisplayRegistration()
      {
         // The enabled flag and both config switches are passed to one predicate. If it rejects
         // them, neither creation nor teardown happens, even if the connection flag has changed.
         if (!ShouldApplyRockDisplayRegistration(
            _isenabled,
            _state.Config.IsZalsabexOS,
            _state.Config.DisplaysSupported))
         {
            return;
         }

         bool connected = _rock_display_connected;

         if (connected && _rock_display == null)
         {
            // The saved zone, settings and pending activate/deactivate values let a reconnected
            // display resume the state captured at its last disconnect.
            _rock_display = new RockDisplayDevice(
               _state, this,
               _rock_display_last_zone,
               _rock_display_last_settings,
               _rock_display_last_deactivate_undelivered,
               _rock_display_last_unsettled_activate_zone);
            _rock_display.Init();
            Log.WriteInfo("[transport] HDMI display connected — display zone registered");
         }
         else if (!connected && _rock_display != null)
         {
            // The state is captured before Dispose so the next connect can rebuild the device from
            // it. Capturing after Dispose would read from a torn-down device.
            CaptureRockDisplayStateForRebuild();
            _rock_display.Dispose();
            _rock_display = null;
            Log.WriteInfo("[transport] HDMI display disconnected — display zone removed");
         }
      }

      /// <summary>
      /// Builds a zone but refuses once it has failed more than five times within the last five
      /// minutes. For example, six recorded failures inside the window return false without trying,
      /// while five still allow another attempt. Returns false with a null zone on refusal or on a
      /// constructor exception.
      /// </summary>
      private bool TryNewZone(State state, Module module, System.Sooid zoneid, IEnumerable<Endpoint> endpoints, out Zone zone)
      {
         TimeSpan FailureLookback = TimeSpan.FromMinutes(5);
         DateTime now = DateTime.UtcNow;

         List<DateTime> failures;

         // Only failures newer than the lookback count, so entries older than five minutes do not
         // block creation even if they have not been pruned yet.
         if (_zone_creation_failures.TryGetValue(zoneid, out failures) &&
             failures.Where(x => (now - x) < FailureLookback).Count() > 5)
         {
            Log.WriteWarning($"refusing to create zone {zoneid} because it had {5} in the last {FailureLookback}");
            zone = null;
            return false;
         }
         else
         {
            try
            {
               // The zone is built from the state and module passed as arguments, not from this
               // instance's own fields.
               zone = new Zone(state, module, zoneid, endpoints);
               return true;
            }
            catch (Exception e)
            {
               // record the failure
               if (!_zone_creation_failures.TryGetValue(zoneid, out failures))
               {
                  // The failure list is created on the first failure for a zone id and stays in
                  // the dictionary afterwards, even when pruning empties it.
                  _zone_creation_failures[zoneid] = failures = new List<DateTime>();
               }
               failures.Add(now);

               // prune old failures
               foreach (KeyValuePair<System.Sooid, List<DateTime>> kvp in _zone_creation_failures)
               {
                  // Pruning covers every zone's list but only runs when some zone fails, so stale
                  // entries can persist while nothing fails.
                  kvp.Value.RemoveAll(x => (now - x) > FailureLookback);
               }

               zone = null;
               Log.WriteException("zone init", e);
               return false;
            }
         }
      }

      /// <summary>
      /// Resolves an endpoint id in three steps: an existing live endpoint, then a stub built from
      /// stored configuration, then an exception. Several zones can reference the same endpoint, so
      /// the live-list check must come first to return the shared instance instead of building a
      /// second one.
      /// </summary>
      public Endpoint GetEndpoint(System.Sooid endpointid)
      {
         // Need to early check the endpoint list, so we can handle multiple zones referencing the same
         // endpoint.

         foreach (Api.Endpoint ep in _endpoints)
            if (ep.EndpointId == endpointid)
            {
               return (Endpoint)ep;
            }

         if (_config.TryLoadEndpointData(endpointid, out EndpointType type, out string name))
         {
            Debug.WriteInfo("Created Stub for {0}", endpointid);
            // The stub has no device or integration yet, and it is added to `_endpoints`. A later
            // device add then reaches the update path of GetOrCreateEndpoint instead of creating a
            // duplicate.
            return GetOrCreateEndpoint(endpointid, type, name, null, null, true);
         }

         // The message includes both the raw id and its encoded form.
         throw new InvalidOperationException(string.Format("couldn't get endpoint with id {0} ({1})", endpointid, endpointid.Encode()));
      }

      internal bool LibraryIsEmpty => _library_isempty;

      /// <summary>
      /// Sets the dirty flag once and ignores repeat calls, so the barrier runs only on the
      /// clean-to-dirty transition. As in the rest of this file, the barrier comes before the field
      /// write.
      /// </summary>
      internal void Dirty()
      {
         if (_dirty)
            return;
         WriteBarrier();
         _dirty = true;
      }

      /// <summary>
      /// Each device-list property reads one sub-module through Read and falls back to a shared
      /// empty list when that sub-module is null, so callers never receive null.
      /// </summary>
      public Api.DataList<Api.ValbedorAudioDevice> ValbedorAudioDevices => Read(self => self._valbedor)?.ConnectedDevices ?? EmptyDataList<Api.ValbedorAudioDevice>.Instance;

      public Api.DataList<Api.RaatServer> RaatServers => Read(self => self._raat)?.AllRaatServers ?? EmptyDataList<Api.RaatServer>.Instance;
      public Api.DataList<Api.RaatAudioDevice> RaatAudioDevices => Read(self => self._raat)?.AllRaatDevices ?? EmptyDataList<Api.RaatAudioDevice>.Instance;

      public Api.DataList<SqueezeboxAudioDevice> SqueezeboxAudioDevices =>
         Read(self => self._squeezebox)?.AllDevices ?? EmptyDataList<SqueezeboxAudioDevice>.Instance;

      public Api.DataList<HQPlayerAudioDevice> HQPlayerAudioDevices =>
         Read(self => self._hqplayer)?.AllDevices ?? EmptyDataList<HQPlayerAudioDevice>.Instance;

      public Api.DataList<SongcastDirectAudioDevice> SongcastDirectAudioDevices => Read(self => self._songcast_direct)?.AllDevices ?? EmptyDataList<SongcastDirectAudioDevice>.Instance;

      /// <summary>
      /// Support is defined by whether the songcast-direct sub-module exists.
      /// </summary>
      public bool SupportsSongcastDirectSubnet => Read(self => self._songcast_direct) != null;

      public Api.DataList<string> SongcastDirectSubnets => Read(self => self._songcast_direct)?.Subnets ?? EmptyDataList<string>.Instance;
      /// <summary>
      /// A stored subnet takes precedence. The live sub-module's subnet is used only when
      /// `_scd_subnet` is null, and the result is null if both are missing.
      /// </summary>
      public string SongcastDirectSubnet => Read(self => self._scd_subnet) ?? Read(self => self._songcast_direct)?.Subnet;

      // this is accessible in the public api so it needs to handle a potentially blocking call
      public void SetSongcastDirectSubnet(string value, ResultCallback cb_result)
         => Post(clientcx =>
         {
            // Without the sub-module the callback receives NotSupported. In both branches the
            // result goes back through clientcx rather than being invoked directly.
            if (_songcast_direct != null)
            {
               WriteBarrier();
               Log.WriteInfo("SetSongcastDirectSubnet(" + value + ")");
               _songcast_direct.SetSubnet(value);
               // The value stored is the subnet read back from the sub-module after SetSubnet, not
               // the `value` argument.
               _scd_subnet = _songcast_direct.Subnet;
               OnChanged();
               clientcx.Post(() => cb_result(Base.Status.Success));
            }
            else
            {
               clientcx.Post(() => cb_result(Base.Status.NotSupported));
            }
         });

      /// <summary>
      /// The current AirPlay sub-module wins. The legacy one is consulted only when the current one
      /// is null or has a null device list.
      /// </summary>
      public Api.DataList<AirPlayAudioDevice> AirPlayAudioDevices => Read(self => self._airplay)?.AllDevices ??
         Read(self => self._airplay_legacy)?.AllDevices ?? EmptyDataList<AirPlayAudioDevice>.Instance;

      public Api.DataList<CastAudioDevice> CastAudioDevices => Read(self => self._cast)?.AllDevices ?? EmptyDataList<CastAudioDevice>.Instance;

      public Api.DataList<TelnorexAudioDevice> TelnorexAudioDevices => Read(self => self._telnorex)?.AllDevices ?? EmptyDataList<TelnorexAudioDevice>.Instance;

      public Api.DataList<WelratraAudioDevice> WelratraAudioDevices => Read(self => self._welratra)?.AllDevices ?? EmptyDataList<WelratraAudioDevice>.Instance;
      public Api.DataList<GalvelinAudioDevice> GalvelinAudioDevices => Read(self => self._galvelin)?.AllDevices ?? EmptyDataList<GalvelinAudioDevice>.Instance;
      /// <summary>
      /// Always empty; no sub-module is consulted for this device family.
      /// </summary>
      public Api.DataList<JalvonoAudioDevice> JalvonoAudioDevices => EmptyDataList<JalvonoAudioDevice>.Instance;

      /// <summary>
      /// Looks up an endpoint by id and returns it after updating its type, name, integration and
      /// device in place; otherwise constructs a new one. Dirty is called on both paths.
      /// </summary>
      internal Endpoint GetOrCreateEndpoint(
                        System.Sooid endpointid,
                        EndpointType type,
                        string descriptivename,
                        IAudioDevice device = null,
                        EndpointIntegration epintegration = null,
                        bool addtoendpoints = true)
      {
         //
         // Mark the configuration as being dirty.  Endpoints automatically write thier
         // configuration.  this will cause a write after the next state change.
         //

         Dirty();

         Endpoint endpoint = _endpoints.Where(x => x.EndpointId == endpointid).FirstOrDefault() as Endpoint;

         // On the update path the method returns before the unlink subscription below, so a new
         // integration passed for an existing endpoint gets no Unlink handler here.
         if (endpoint != null)
         {
            endpoint.Update(type, descriptivename, epintegration, device);
            return endpoint;
         }

         endpoint = new Endpoint(_state, this, endpointid, descriptivename, type, epintegration, device);

         // When `addtoendpoints` is false, the new endpoint is returned but not tracked, so later
         // lookups in `_endpoints` will not find it.
         if (addtoendpoints)
         {
            _endpoints.Add(endpoint);
         }

         // register for unlink notification
         if (epintegration != null)
         {
            // The handler captures the endpoint id, not the endpoint object, and posts the unlink
            // instead of running it inside the event callback.
            epintegration.Unlink += (src) =>
            {
               Post(() =>
               {
                  UnlinkEndpoints(new System.Sooid[] { endpointid });
               });
            };
         }

         return endpoint;
      }

      public bool SupportsAddHQPlayerAudioDevice => _state.Config.HQPlayerSupported;

      /// <summary>
      /// Adding a device is posted; the HQPlayer sub-module reports its result asynchronously, and
      /// that result is relayed to the caller through clientcx.
      /// </summary>
      public void AddHQPlayerAudioDevice(string hostname, ResultCallback cb_result) =>
      Post(clientcx =>
      {
         _hqplayer.AddDevice(hostname, result =>
               clientcx.Post(() => cb_result(result)));
      });

      /// <summary>
      /// All device-specific add methods follow one order: return if disabled, mark dirty, get or
      /// create the endpoint with a family-specific integration, link it into the device, then
      /// report it enabled to analytics.
      /// </summary>
      internal void _AddHQPlayerEndpoint(HQPlayerDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();
         Debug.WriteInfo("[transport] creating endpoint for hqplayer device " + dev.EndpointId);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.HQPlayer, dev.DescriptiveName, dev,
            new HQPlayerEndpointIntegration(_state, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      /// <summary>
      /// All device-specific remove methods follow one order: clear the device's endpoint link,
      /// barrier, dispose, remove from `_endpoints`, and report it disabled to analytics. If no id
      /// matches, only Dirty has an effect.
      /// </summary>
      internal void _RemoveHQPlayerEndpoint(HQPlayerDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               // Returning right after Remove means the loop never continues over the collection
               // it has just changed.
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddSqueezeboxEndpoint(SqueezeboxDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for squeezebox device " + dev.EndpointId);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Squeezebox, dev.DescriptiveName, dev,
            new SqueezeboxEndpointIntegration(_state, this, _squeezebox, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      /// <summary>
      /// Unlike HQPlayer removal, Squeezebox removal is skipped entirely while the module is
      /// disabled.
      /// </summary>
      internal void _RemoveSqueezeboxEndpoint(SqueezeboxDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddWelratraEndpoint(WelratraDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for welratra device " + dev.EndpointId + " in " + Utils.ThreadInfo);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Welratra, dev.DescriptiveName, dev,
            new WelratraEndpointIntegration(_state, this, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveWelratraEndpoint(WelratraDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddGalvelinEndpoint(GalvelinDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for galvelin device " + dev.EndpointId + " in " + Utils.ThreadInfo);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Galvelin, dev.DescriptiveName, dev,
            new GalvelinEndpointIntegration(_state, this, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveGalvelinEndpoint(GalvelinDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      /// <summary>
      /// Both AirPlay device classes share the helpers below. The integration is passed as a
      /// factory so it is built only after the enabled check.
      /// </summary>
      internal void _AddAirPlayEndpoint(AirPlayDevice dev) => AddAirPlayEndpoint(dev, dev.EndpointId, dev.DescriptiveName, () =>
         new AirPlayEndpointIntegration(_state, this, dev), dev.SetEndpoint);

      internal void _AddAirPlayEndpoint(Broker.Transport.LegacyAirPlay.AirPlayDevice dev) =>
         AddAirPlayEndpoint(dev, dev.EndpointId, dev.DescriptiveName, () =>
         new LegacyAirPlay.AirPlayEndpointIntegration(_state, this, dev), dev.SetEndpoint);

      internal void _RemoveAirPlayEndpoint(AirPlayDevice dev) =>
         RemoveAirPlayEndpoint(dev, dev.EndpointId, dev.SetEndpoint);

      internal void _RemoveAirPlayEndpoint(Broker.Transport.LegacyAirPlay.AirPlayDevice dev) =>
         RemoveAirPlayEndpoint(dev, dev.EndpointId, dev.SetEndpoint);

      /// <summary>
      /// Common add path for the two AirPlay device classes. `setendpoint` is the device's own
      /// SetEndpoint, supplied as a delegate because the classes share no type exposing it.
      /// </summary>
      private void AddAirPlayEndpoint(IAudioDevice dev, System.Sooid endpointid, string descriptivename, Func<EndpointIntegration> integration, Action<Endpoint> setendpoint)
      {
         if (!_isenabled)
         {
            return;
         }
         Dirty();
         Debug.WriteInfo("[transport] creating endpoint for airplay device " + endpointid);
         // `integration()` runs here even when the endpoint already exists; the new integration is
         // then handed to Update.
         var endpoint = GetOrCreateEndpoint(endpointid, EndpointType.AirPlay, descriptivename, dev, integration());

         setendpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      /// <summary>
      /// Common remove path for both AirPlay device classes. The endpoint link is cleared through
      /// the supplied delegate before disposal.
      /// </summary>
      private void RemoveAirPlayEndpoint(IAudioDevice dev, System.Sooid endpointid, Action<Endpoint> setendpoint)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == endpointid)
            {
               setendpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddSongcastDirectEndpoint(SongcastDirectDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for songcast_direct device " + dev.EndpointId);

         // Songcast-direct endpoints are registered with the Linn endpoint type.
         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Linn, dev.DescriptiveName, dev,
            new SongcastDirectEndpointIntegration(_state, this, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveSongcastDirectEndpoint(SongcastDirectDevice dev)
      {
         Dirty();
         Log.WriteDebug($"_RemoveSongcastDirectEndpoint({dev})");

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               // Songcast-direct removal also disposes the zone player of the endpoint's zone
               // before it unlinks and disposes the endpoint.
               ep.Zone.ZonePlayer.Dispose();
               dev.SetEndpoint(null);
               WriteBarrier();
               Log.WriteDebug($"dispose endpoint");
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddCastEndpoint(CastDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for cast device " + dev.EndpointId);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Cast, dev.DescriptiveName, dev,
            new CastEndpointIntegration(_state, this, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveCastEndpoint(CastDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddTelnorexEndpoint(TelnorexDevice dev)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for telnorex device " + dev.EndpointId);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Telnorex, dev.DescriptiveName, dev,
            new TelnorexEndpointIntegration(_state, this, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveTelnorexEndpoint(TelnorexDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      internal void _AddValbedorEndpoint(ValbedorAudioDevice dev)
      {
         if (!_isenabled)
            return;

         Dirty();

         // The log message uses the device's Valbedor-specific id, but the endpoint is keyed by
         // EndpointId and named from EndpointState.
         Debug.WriteInfo("[transport] creating endpoint for valbedor device " + dev.ValbedorEndpointId);

         // This integration is constructed from the device alone, without state or module.
         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, EndpointType.Valbedor,
                        dev.EndpointState.DescriptiveName, dev, new ValbedorEndpointIntegration(dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveValbedorEndpoint(ValbedorAudioDevice dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      /// <summary>
      /// One method serves several endpoint types: the caller chooses `type`, and the RAAT
      /// integration is the same for each.
      /// </summary>
      internal void _AddRaatEndpoint(RaatAudioDeviceBase dev, EndpointType type)
      {
         if (!_isenabled)
         {
            return;
         }

         Dirty();

         Debug.WriteInfo("[transport] creating endpoint for raat device " + dev.UniqueId);

         Endpoint endpoint = GetOrCreateEndpoint(dev.EndpointId, type, dev.DescriptiveName, dev,
            new RaatEndpointIntegration(_state, dev));

         dev.SetEndpoint(endpoint);
         AnalyticsHelper.NotifyEnabled(dev);
      }

      internal void _RemoveRaatEndpoint(RaatAudioDeviceBase dev)
      {
         Dirty();

         foreach (Endpoint ep in _endpoints)
         {
            if (ep.EndpointId == dev.EndpointId)
            {
               dev.SetEndpoint(null);
               WriteBarrier();
               ep.Dispose();
               _endpoints.Remove(ep);
               AnalyticsHelper.NotifyDisabled(dev);
               return;
            }
         }
      }

      /// <summary>
      /// Linear scan by id; returns null when no zone matches, so callers must handle a missing
      /// zone.
      /// </summary>
      internal Zone GetZone(System.Sooid zoneid)
      {
         foreach (Zone z in _zones)
         {
            if (z.ZoneId == zoneid)
            {
               return z;
            }
         }

         return null;
      }

      public Api.DataList<Api.Endpoint> Endpoints => _endpoints;
      public Api.DataList<Api.Zone> Zones => _zones;

      public bool SupportsZoneDisplays => (_zonedisplays != null);

      /// <summary>
      /// When there is no display manager, an empty list is returned, matching SupportsZoneDisplays
      /// being false.
      /// </summary>
      public Api.DataList<Api.ZoneDisplay> ZoneDisplays => _zonedisplays != null ? _zonedisplays.ClientZoneDisplays : EmptyDataList<Api.ZoneDisplay>.Instance;

      /// <summary>
      /// Every zone-display method below uses one rule: act on the manager if it exists; otherwise,
      /// if displays are supported, append a closure to the pending list. If displays are not
      /// supported, the request is dropped.
      /// </summary>
      internal void RegisterZoneDisplay(IZoneDisplay display)
         => Post(() =>
         {
            if (_zonedisplays != null)
            {
               _zonedisplays.Register(display);
            }
            else if (_state.Config.DisplaysSupported)
            {
               // Appending keeps pending requests in call order, so a register followed by an
               // unregister stays in that order.
               _pending_zone_display_actions.Add(mgr => mgr.Register(display));
            }
         });

      /// <summary>
      /// Same as the overload above, but the callback travels with the request, including when it
      /// is queued.
      /// </summary>
      internal void RegisterZoneDisplay(IZoneDisplay display, Action<IZoneDisplay> zoneDisplayServiceRegisteredCallback)
         => Post(() =>
         {
            if (_zonedisplays != null)
            {
               _zonedisplays.Register(display, zoneDisplayServiceRegisteredCallback);
            }
            else if (_state.Config.DisplaysSupported)
            {
               _pending_zone_display_actions.Add(
                  mgr => mgr.Register(display, zoneDisplayServiceRegisteredCallback));
            }
         });

      internal void UnregisterZoneDisplay(IZoneDisplay display)
         => Post(() =>
         {
            if (_zonedisplays != null)
            {
               _zonedisplays.Unregister(display);
            }
            else if (_state.Config.DisplaysSupported)
            {
               _pending_zone_display_actions.Add(mgr => mgr.Unregister(display));
            }
         });

      internal void RegisterZoneDisplayServiceDisplay(IZoneDisplay serviceDisplay, string display_unique_id)
         => Post(() =>
         {
            if (_zonedisplays != null)
            {
               _zonedisplays.RegisterZoneDisplayServiceDisplay(serviceDisplay, display_unique_id);
            }
            else if (_state.Config.DisplaysSupported)
            {
               _pending_zone_display_actions.Add(
                  mgr => mgr.RegisterZoneDisplayServiceDisplay(serviceDisplay, display_unique_id));
            }
         });

      /// <summary>
      /// Explicit interface implementations: these are reachable only through Api.Transport. Each
      /// posts one action that walks every zone.
      /// </summary>
      void Api.Transport.UnpauseZones()
         => Post(() =>
         {
            foreach (Api.Zone zone in _zones) zone.Unpause();
         });

      void Api.Transport.PauseZones()
         => Post(() =>
         {
            foreach (Api.Zone zone in _zones) zone.Pause();
         });
      /// <summary>
      /// Suspends every zone and then disables the module inside a single posted action, so
      /// suspension always happens before Disable.
      /// </summary>
      public void ShutdownZones()
         => Post(() =>
         {
            foreach (Api.Zone zone in _zones) zone.Suspend();
            Disable();
         });
      /// <summary>
      /// Logs on the caller's thread, but the suspension itself is posted.
      /// </summary>
      public void SuspendZones()
      {
         Debug.WriteInfo("SuspendZones");
         Post(() =>
         {
            foreach (Api.Zone zone in _zones) zone.Suspend();
         });
      }
      /// <summary>
      /// MemberwiseClone is shallow: reference fields such as the endpoint and zone collections are
      /// shared between the copy and the original.
      /// </summary>
      protected override Module Copy() => (Module)MemberwiseClone();

      /// <summary>
      /// Each single-item play method wraps its item in a one-element array and forwards it to the
      /// plural method with the same arguments. A null callback is forwarded as null.
      /// </summary>
      public void PlayTrack(Api.Zone zone, System.Sooid profileid, Api.PlayParameters parameters, TrackBase track,
                            ResultCallback<PlayFeedback> cb_result = null)
      {
         PlayTracks(zone, profileid, parameters, new TrackBase[] { track }, cb_result);
      }

      public void PlayAlbum(Api.Zone zone, System.Sooid profileid, Api.PlayParameters parameters, AlbumBase album, bool favoritesonly, bool includehidden,
                            ResultCallback<PlayFeedback> cb_result = null)
      {
         PlayAlbums(zone, profileid, parameters, new AlbumBase[] { album }, favoritesonly, includehidden, cb_result);
      }

      public void PlayPerformer(Api.Zone zone, System.Sooid profileid, Api.PlayParameters parameters, PerformerBase performer, bool includehidden,
                                ResultCallback<PlayFeedback> cb_result = null)
      {
         PlayPerformers(zone, profileid, parameters, new PerformerBase[] { performer }, includehidden, cb_result);
      }

      public void PlayComposer(Api.Zone zone, System.Sooid profileid, Api.PlayParameters parameters, PerformerBase composer, bool includehidden, bool includeallperformances,
                               ResultCallback<PlayFeedback> cb_result = null)
      {
         PlayComposers(zone, profileid, parameters, new PerformerBase[] { composer }, includehidden, includeallperformances, cb_result);
      }
   }
}
