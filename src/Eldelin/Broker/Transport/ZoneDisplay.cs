/*
 * Wraps one backend display device and keeps a per-device JSON config that the manager loads and
 * saves under the backend's UniqueId. Backend Changed events run Update, which copies the active
 * zone id and product and raises Changed. OnThreadExit is a reconciliation pass. It auto-enables
 * the device, resolves the active zone object, tracks the associated endpoint, rebuilds the
 * automatic-zone list from config, and refreshes the default name. Public setters run their work
 * through Post and write state after base.WriteBarrier. Most of them save the config and fire
 * OnChanged, then report through the caller's context. Getters read fields through Read.
 */
using System;
using System.Linq;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;
using Eldelin.JSONExtensions;
using Zalsabex.JSONExtensions;

using ZoneDisplay_Args = System.Action<Eldelin.Broker.Api.ZoneDisplay>;

namespace Eldelin.Broker.Transport
{
    public class ZoneDisplay : SharedObject<ZoneDisplay, TransportThread>, Eldelin.Broker.Api.ZoneDisplay, IDisposable
    {
        /// <summary>
        /// Its UniqueId keys both the persisted config and the log domain.
        /// </summary>
        private readonly IZoneDisplay _backend;
        private readonly ZoneDisplayManager _manager;
        /// <summary>
        /// Holds the persisted keys version, name, auto_name_snapshot, is_enabled, enable_lyrics,
        /// automatic_zone_ids and removed_automatic_zone_ids. Code edits the dictionary in place
        /// and writes the whole dictionary back through SaveConfig.
        /// </summary>
        private readonly Base.JDictionary _config;

        /// <summary>
        /// Rebuilt from the config ids on every OnThreadExit pass. An id whose zone can't be found
        /// is left out of this list but stays in config.
        /// </summary>
        private readonly SharedList<Eldelin.Broker.Api.Zone, TransportThread>
            _automatic_zones = new SharedList<Eldelin.Broker.Api.Zone, TransportThread>();

        private Eldelin.Broker.Api.Product _product;
        private string _name;
        /// <summary>
        /// Set from the backend in Update. The matching Zone object is looked up later, in
        /// OnThreadExit.
        /// </summary>
        private Nullable<Sooid> _active_zone_id;
        private Zone _active_zone;
        /// <summary>
        /// While set, it supplies the display name and receives SetName calls, and
        /// ev_endpoint_changed stays subscribed to it.
        /// </summary>
        private Endpoint _associated_endpoint;

        private bool _is_enabled;
        private bool _enable_lyrics;
        /// <summary>
        /// Stored at construction and handed out through TransporterChanged. Nothing in this class
        /// invokes it.
        /// </summary>
        private Action<IZoneDisplay> _cb_transporterCreated;

        internal IZoneDisplay LinkedServiceDisplay;

        private Logger Log;

        /// <summary>
        /// Loads or creates the config, then reads name, lyrics and enable state from it. It
        /// subscribes to backend changes, runs Update once, and finally pushes the lyrics setting
        /// to the device with a callback that ignores the result.
        /// </summary>
        internal ZoneDisplay(ZoneDisplayManager manager, IZoneDisplay backend,
                             Action<IZoneDisplay> cb_transporter = null)
        {
            Log = new Logger(domains: new[] { "transport/zonedisplay", backend.UniqueId });
            _manager = manager;
            _backend = backend;
            // When no config exists, a version-1 default is built with empty zone lists. Both name
            // and snapshot start as AutoName.
            if (!_manager.TryLoadConfig(_backend.UniqueId, out _config))
            {
                _config = new Base.JDictionary
                {
                    { "version", 1 },
                    { "automatic_zone_ids", new Base.JList() },
                    { "removed_automatic_zone_ids", new Base.JList() },
                    { "name", _backend.AutoName },
                    // Fresh config: record the initial AutoName as the snapshot so
                    // RefreshDefaultName can tell later whether the name was customised.
                    { "auto_name_snapshot", _backend.AutoName }
                };
            }
            else if (!_config.ContainsKey("removed_automatic_zone_ids"))
            {
                // Gives a loaded config that lacks this key an empty list, so later code that
                // reads it finds one.
                _config["removed_automatic_zone_ids"] = new Base.JList();
            }

            _name = _config.GetOptString("name");
            // Lyrics default to on and enable state to off when the key is absent. A missing
            // is_enabled key also keeps the auto-enable path in OnThreadExit open.
            _enable_lyrics = _config.GetOptBool("enable_lyrics") ?? true;
            _is_enabled = _config.GetOptBool("is_enabled") ?? false;

            // Detached again in Dispose.
            _backend.Changed += ev_changed;
            _cb_transporterCreated = cb_transporter;

            // Fills the active zone id and product and fires Changed before the first settings
            // push.
            Update();

            // Push to device
            _backend.UpdateSettings(SettingsDict, _ => { });
        }

        // Pure decision function for the auto-enable path.
        //
        // hasIsEnabledKey: _config.ContainsKey("is_enabled") — a persisted
        //                  enable/disable decision.
        // wantsAutoEnable: the backend's own getter, re-evaluated on each call.
        internal static bool ShouldAutoEnable(Func<bool> wantsAutoEnable,
                                              bool hasIsEnabledKey)
        {
            // Short-circuits: the getter is not called at all once the key exists. Example: no key
            // and the getter returns true gives true; key present gives false whatever the backend
            // wants.
            return !hasIsEnabledKey && wantsAutoEnable();
        }

        // Pure decision function for the default name refresh.
        // Verdicts:
        //   Noop                — nothing changed; leave the entity untouched.
        //   Adopt               — user hasn't customised; switch name AND snapshot.
        //   PersistSnapshotOnly — user has customised; bump snapshot only.
        internal enum RefreshKind { Noop, Adopt, PersistSnapshotOnly }
        /// <summary>
        /// Immutable verdict returned by ComputeRefresh and applied by RefreshDefaultName.
        /// </summary>
        internal readonly struct RefreshDecision
        {
            public readonly RefreshKind Kind;
            public readonly string NewName;       // valid when Kind == Adopt
            public readonly string NewSnapshot;   // valid when Kind != Noop
            public RefreshDecision(RefreshKind kind, string newName, string newSnapshot)
            {
                Kind = kind;
                NewName = newName;
                NewSnapshot = newSnapshot;
            }
        }
        /// <summary>
        /// Examples with no snapshot: auto "Den", legacy "Display", current "Display" gives Adopt
        /// with name and snapshot "Den", while current "Kitchen" gives PersistSnapshotOnly with
        /// snapshot "Den". With snapshot "A" and auto "B", current "A" gives Adopt "B", while
        /// current "Mine" keeps "Mine" and bumps the snapshot to "B".
        /// </summary>
        internal static RefreshDecision ComputeRefresh(string auto, string legacy,
                                                       string snapshot, string current)
        {
            // With no auto name to compare against, the inputs are echoed back unchanged.
            if (string.IsNullOrEmpty(auto)) return new RefreshDecision(RefreshKind.Noop, current, snapshot);
            if (snapshot == null)
            {
                // No snapshot in config yet. The name counts as untouched only
                // when it still equals the legacy default name.
                if (current == legacy && current != auto)
                    return new RefreshDecision(RefreshKind.Adopt, auto, auto);
                // Also covers a current name that already equals auto. Only the snapshot is
                // recorded, so later calls take the snapshot-present branch.
                return new RefreshDecision(RefreshKind.PersistSnapshotOnly, current, auto);
            }
            // Snapshot present.
            if (auto == snapshot) return new RefreshDecision(RefreshKind.Noop, current, snapshot);
            // Backend's display name changed since the snapshot we recorded.
            // If the current name still equals the old snapshot the user never
            // customised it; otherwise the user's name is kept.
            if (current == snapshot) return new RefreshDecision(RefreshKind.Adopt, auto, auto);
            // Recording the new auto name as snapshot means the same backend name won't be
            // re-evaluated on the next pass.
            return new RefreshDecision(RefreshKind.PersistSnapshotOnly, current, auto);
        }

        /// <summary>
        /// Order matters. Enable state is settled first, then the zone and endpoint links. The name
        /// refresh runs last and only when no endpoint supplies the name, so an endpoint's name
        /// always wins.
        /// </summary>
        internal void OnThreadExit()
        {
            // Auto-enable while no enable/disable decision is persisted and the
            // backend asks for it.
            bool has_is_enabled_key = _config.ContainsKey("is_enabled");
            // The getter is wrapped in a lambda so the backend is only queried when no decision is
            // stored.
            if (ShouldAutoEnable(() => _backend.WantsAutoEnable, has_is_enabled_key))
            {
                    base.WriteBarrier(shared: false);
                    // Persisting the key ends auto-enable for good: a later user disable writes
                    // false under the same key, and the check above then fails.
                    _config["is_enabled"] = _is_enabled = true;
                    Log.WriteInfo("auto-enabled on HDMI cable connect");
                    SaveConfig();
                    OnChanged();
            }

            // With no active zone id, any previously resolved zone object is dropped.
            if (!_active_zone_id.HasValue)
            {
                _active_zone = null;
            }

            if (_active_zone_id.HasValue)
            {
                // Looks the zone up only when it is unresolved or the id changed. A null result
                // from FindZone is retried on the next pass.
                if (_active_zone == null || _active_zone.ZoneId != _active_zone_id.Value)
                {
                    _active_zone = _manager.FindZone(_active_zone_id.Value);
                }
            }

            // A disposed zone makes the backend deactivate. The id is kept, so the next pass looks
            // it up again.
            if (_active_zone != null && _active_zone.IsDisposed)
            {
                _backend.Deactivate(_ => { });
                _active_zone = null;
            }

            // The null-conditional makes "no endpoint" and "no associated id" compare equal, so
            // nothing is done in that case.
            if (_associated_endpoint?.EndpointId != _backend.AssociatedEndpointId)
            {
                var ep = _backend.AssociatedEndpointId != null ? _manager.FindEndpoint(_backend.AssociatedEndpointId.Value) : null;

                // If the lookup yields the same object, for example null before the endpoint is
                // known, nothing changes and the next pass tries again.
                if (ep != _associated_endpoint)
                {
                    if (_associated_endpoint != null)
                    {
                        // Unsubscribes from the old endpoint before swapping, so its later changes
                        // no longer overwrite _name.
                        _associated_endpoint.Changed -= ev_endpoint_changed;
                    }

                    _associated_endpoint = ep;
                    if (_associated_endpoint != null)
                    {
                        _associated_endpoint.Changed += ev_endpoint_changed;

                        base.WriteBarrier(shared: false);
                        Log.WriteTrace("auto-associated with endpoint " + _associated_endpoint?.ToString());

                        // Only the in-memory name changes. config "name" stays as it was, so
                        // un-association can restore it.
                        _name = _associated_endpoint.Name;

                        // Enable on association unless an enable/disable decision
                        // is already persisted.
                        if (!_config.ContainsKey("is_enabled"))
                            _config["is_enabled"] = _is_enabled = true;

                        // The endpoint's zone is added as automatic unless the user removed it
                        // earlier or it is already listed.
                        var autos = _config.GetList("automatic_zone_ids");
                        var removed_autos =
                            _config.GetList("removed_automatic_zone_ids");
                        var z = _associated_endpoint.Zone;
                        // Zone ids are stored in config as Sooid-encoded strings.
                        var zone_id = z != null ? Sooid.Encode(z.ZoneId) : null;
                        if (z != null && !removed_autos.Any(x => (string) x == zone_id)
                            && !autos.Any(x => (string) x == zone_id))
                        {
                            Log.WriteTrace("auto-enabled for zone " + z);
                            autos.Add(zone_id);
                        }

                        // Saved even when neither is_enabled nor the zone list changed.
                        SaveConfig();
                        OnChanged();
                    }
                    else
                    {
                        // Un-association restores the persisted name. The config itself is not
                        // modified, so it is not saved.
                        base.WriteBarrier(shared: false);
                        Log.WriteTrace("un-associated endpoint");
                        _name = _config.GetOptString("name");
                        OnChanged();
                    }
                }
            }

            // Unresolvable ids are filtered out with the where clause before the shared list is
            // replaced.
            _automatic_zones.Replace(
                from x in _config.GetList("automatic_zone_ids")
                select _manager.FindZone(Sooid.Decode((string) x)) into xx
                where xx != null
                select xx);

            // Backend-driven name refresh, only when no endpoint supplies the name.
            if (_associated_endpoint == null)
            {
                RefreshDefaultName();
            }
        }

        /// <summary>
        /// Applies the ComputeRefresh verdict. Noop leaves config untouched, Adopt changes the name
        /// and notifies listeners, and PersistSnapshotOnly only saves the new snapshot.
        /// </summary>
        private void RefreshDefaultName()
        {
            // Compare against AutoName and preserve user customisation via the
            // auto_name_snapshot config key. See ComputeRefresh for the
            // verdict logic.
            string auto = _backend.AutoName;
            string snapshot = _config.GetOptString("auto_name_snapshot");
            string current = _config.GetOptString("name");

            // Without a snapshot, the legacy default name decides whether the
            // current name is untouched.
            string legacy = snapshot == null ? _backend.LegacyAutoName : null;

            RefreshDecision decision = ComputeRefresh(auto, legacy, snapshot, current);
            if (decision.Kind == RefreshKind.Noop)
                return;

            // Written before the branch because both non-Noop verdicts persist the new snapshot.
            _config["auto_name_snapshot"] = decision.NewSnapshot;
            if (decision.Kind == RefreshKind.Adopt)
            {
                base.WriteBarrier(shared: false);
                _name = decision.NewName;
                _config["name"] = decision.NewName;
                SaveConfig();
                Log.WriteInfo($"RefreshDefaultName: adopted backend AutoName '{decision.NewName}' (snapshot was '{snapshot ?? "<none>"}', current was '{current ?? "<none>"}')");
                OnChanged();
            }
            else
            {
                // The user's name stays as it is, and no change event fires because nothing
                // visible changed.
                SaveConfig();
                Log.WriteTrace($"RefreshDefaultName: kept user-customised name '{current}' against new backend AutoName '{auto}' (snapshot bumped from '{snapshot ?? "<none>"}' to '{decision.NewSnapshot}')");
            }
        }

        /// <summary>
        /// Ignores the argument and re-reads the name from the endpoint it holds.
        /// </summary>
        private void ev_endpoint_changed(Eldelin.Broker.Api.Endpoint ep)
        {
            base.WriteBarrier(shared: false);
            _name = _associated_endpoint.Name;
            OnChanged();
        }

        /// <summary>
        /// Only the id is copied here. The Zone object is resolved on the next OnThreadExit pass.
        /// </summary>
        private void Update()
        {
            base.WriteBarrier(shared: false);
            _active_zone_id = _backend.ActiveZoneId;
            _product = _backend.Product;
            OnChanged();
        }

        private void ev_changed(IZoneDisplay backend)
        {
            Update();
        }

        public Eldelin.Broker.Api.Zone ActiveZone
        {
            get { return Read(self => self._active_zone); }
        }

        public Eldelin.Broker.Api.Product Product
        {
            get { return Read(self => self._product); }
        }

        public string Name
        {
            get { return Read(self => self._name); }
        }

        /// <summary>
        /// Not routed through Read, because the field is readonly and set once in the constructor.
        /// </summary>
        internal IZoneDisplay Backend
        {
            get { return _backend; }
        }

        internal Action<IZoneDisplay> TransporterChanged
        {
            get { return Read(self => self._cb_transporterCreated); }
        }

        public string Type
        {
            get { return _backend.Type; }
        }

        /// <summary>
        /// Built fresh on each access from the current lyrics flag. It is sent at construction, on
        /// a lyrics change and on Activate.
        /// </summary>
        private Base.JDictionary SettingsDict
        {
            get
            {
                return new Base.JDictionary
                {
                   { "enable_lyrics", _enable_lyrics }
                };
            }
        }

        /// <summary>
        /// With an endpoint, the name goes to the endpoint, and _name follows through
        /// ev_endpoint_changed when that endpoint raises Changed. Otherwise a blank or whitespace
        /// name resets to AutoName, and any other name is trimmed, e.g. "  Den " becomes "Den".
        /// </summary>
        public void SetName(string name, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     if (_associated_endpoint != null)
                     {
                         _associated_endpoint.SetName(name);
                         clientcx.Post(() => cb_result(Base.Status.Success));
                     }
                     else
                     {
                         base.WriteBarrier(shared: false);

                         if (string.IsNullOrWhiteSpace(name))
                             _config["name"] = _name = _backend.AutoName;
                         else
                             _config["name"] = _name = name.Trim();

                         SaveConfig();
                         OnChanged();

                         clientcx.Post(() => cb_result(Base.Status.Success));
                     }
                 });
        }

        public bool SupportsIsEnabled
        {
            get { return _backend.SupportsEnableDisable; }
        }

        /// <summary>
        /// Reports true whenever the backend can't enable or disable, whatever the stored flag
        /// says.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (!_backend.SupportsEnableDisable)
                    return true;
                return Read(self => self._is_enabled);
            }
        }

        /// <summary>
        /// Writes only on an actual change, which also persists is_enabled and so stops
        /// auto-enable. Deactivation is requested whenever the resulting state is disabled, even if
        /// it already was.
        /// </summary>
        public void SetIsEnabled(bool val, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     if (!_backend.SupportsEnableDisable)
                     {
                         clientcx.Post(() => cb_result(Base.Status.NotSupported));
                         return;
                     }

                     if (_is_enabled != val)
                     {
                         base.WriteBarrier(shared: false);
                         _is_enabled = val;
                         _config["is_enabled"] = val;
                         SaveConfig();
                         OnChanged();
                     }

                     if (!_is_enabled)
                     {
                         _backend.Deactivate(_ => { });
                     }

                     clientcx.Post(() => cb_result(Base.Status.Success));
                 });
        }

        public bool SupportsEnableLyrics
        {
            get { return true; }
        }

        public bool EnableLyrics
        {
            get { return Read(self => self._enable_lyrics); }
        }

        /// <summary>
        /// On a change, cb_result is handed straight to the backend's UpdateSettings rather than
        /// posted through clientcx. When nothing changes, Success is posted directly.
        /// </summary>
        public void SetEnableLyrics(bool val, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     if (_enable_lyrics != val)
                     {
                         base.WriteBarrier(shared: false);
                         _enable_lyrics = val;
                         _config["enable_lyrics"] = val;
                         SaveConfig();
                         OnChanged();
                         _backend.UpdateSettings(SettingsDict, cb_result);
                     }
                     else
                     {
                         clientcx.Post(() => cb_result(Base.Status.Success));
                     }
                 });
        }

        /// <summary>
        /// Writes the whole dictionary under the backend's UniqueId.
        /// </summary>
        private void SaveConfig()
        {
            _manager.SaveConfig(_backend.UniqueId, _config);
        }

        /// <summary>
        /// Its contents change only in OnThreadExit, so Add and Remove calls show up here after the
        /// next pass.
        /// </summary>
        public DataList<Eldelin.Broker.Api.Zone> AutomaticZones
        {
            get { return _automatic_zones; }
        }

        /// <summary>
        /// Adds the id at most once. Clearing it from the removed list keeps a later endpoint
        /// association from being blocked.
        /// </summary>
        public void AddAutomaticZone(Eldelin.Broker.Api.Zone zone, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     base.WriteBarrier(shared: false);

                     var id = Sooid.Encode(zone.ZoneId);

                     var autos = _config.GetList("automatic_zone_ids");
                     if (!autos.Any(x => (string) x == id))
                     {
                         autos.Add(id);
                     }

                     // Remove it from the list of manually deleted autos
                     var removed_autos =
                         _config.GetList("removed_automatic_zone_ids");
                     removed_autos.RemoveAll(x => (string) x == id);

                     Log.WriteTrace("Adding automatic zone: " + zone.ZoneId);

                     SaveConfig();
                     OnChanged();

                     clientcx.Post(() => cb_result(Base.Status.Success));
                 });
        }
        /// <summary>
        /// Appends to the removed list on every call. The association check only needs one match to
        /// skip re-adding the zone.
        /// </summary>
        public void RemoveAutomaticZone(Eldelin.Broker.Api.Zone zone, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     base.WriteBarrier(shared: false);

                     var id = Sooid.Encode(zone.ZoneId);
                     var autos = _config.GetList("automatic_zone_ids");
                     autos.RemoveAll(x => (string) x == id);

                     // Track removed autos
                     var removed_autos =
                         _config.GetList("removed_automatic_zone_ids");
                     removed_autos.Add(id);

                     SaveConfig();
                     Log.WriteTrace("Removing automatic zone: " + zone.ZoneId);
                     OnChanged();

                     clientcx.Post(() => cb_result(Base.Status.Success));
                 });
        }

        /// <summary>
        /// Checks the config ids, not the resolved list, so a zone added since the last pass
        /// already counts.
        /// </summary>
        internal bool IsAutomaticZone(Eldelin.Broker.Api.Zone zone)
        {
            var id = Sooid.Encode(zone.ZoneId);
            return _config.GetList("automatic_zone_ids")
                   .Any(x => (string) x == id);
        }

        /// <summary>
        /// Suspends the associated endpoint's zone when it differs from the target. Otherwise,
        /// including when it is the same zone, only a warning is logged. The backend then activates
        /// with the current settings, and its result is posted back to the caller's context.
        /// </summary>
        public void Activate(Eldelin.Broker.Api.Zone zone, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     // take control of the zone this asscioated endpoint is bound to if any
                     if (_associated_endpoint != null && _associated_endpoint.Zone != null && _associated_endpoint.Zone != zone)
                         ((Eldelin.Broker.Api.Zone)_associated_endpoint.Zone).Suspend();
                     else
                     {
                         Log.WriteWarning($"ae null? {_associated_endpoint == null} ae.z null? {_associated_endpoint?.Zone == null} ae.z.id {_associated_endpoint?.Zone?.ZoneId} z.id {zone.ZoneId}");
                     }

                     _backend.Activate(zone.ZoneId, SettingsDict, result =>
                                                                  {
                                                                      clientcx.Post(() => cb_result(result));
                                                                  });
                 });
        }

        /// <summary>
        /// The backend's result is relayed unchanged through the caller's context.
        /// </summary>
        public void Deactivate(Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     _backend.Deactivate(result =>
                                         {
                                             clientcx.Post(() => cb_result(result));
                                         });
                 });
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Static, so one Event instance is shared by all ZoneDisplay objects and passed to the
        /// base-class handler methods.
        /// </summary>
        private static Eldelin.Concurrency.Event<ZoneDisplay_Args> ChangedEvent =
            new Eldelin.Concurrency.Event<ZoneDisplay_Args>();

        public event ZoneDisplay_Args Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Detaches both subscriptions. The config is not saved here.
        /// </summary>
        public void Dispose()
        {
            _backend.Changed -= ev_changed;
            if (_associated_endpoint != null)
            {
                _associated_endpoint.Changed -= ev_endpoint_changed;
            }
        }
    }
}
