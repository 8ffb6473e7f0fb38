/*
 * Holds the broker's transport state (zones, endpoints, pending link and transfer lists, the
 * single active radiance measurement and the audio-input sessions) and exposes the operations that
 * change it. Many operations hand a lambda to Post, check their preconditions inside it, and
 * report back by re-posting the caller's callback through the clientcx they receive instead of
 * invoking it directly. CreateSession reports through a Task instead. Starting and ending a
 * measurement is announced to listeners through OnChanged, which fires the Changed event. The
 * constructor builds the configuration and preset helpers and may start a local RAATServer. Init
 * hooks the system and load-status events on its first call and then decides whether transport is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Audio.Mdns;
using Zalsabex.Audio.UPnP;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Transport
{
    public partial class Module : SharedObject<Module, TransportThread>, Broker.Api.Transport
    {
        /////////////////////////////////////////////////////////////////////////////////

        private RadianceMeasurement _measurement;

        /// <summary>
        /// Read goes through the shared-object accessor rather than touching _measurement directly.
        /// The value is null until BeginMeasurement succeeds and again after EndMeasurement or
        /// AbortMeasurement.
        /// </summary>
        public Api.RadianceMeasurement RadianceMeasurement
        {
            get { return Read(self => self._measurement); }
        }

        private RadianceFilterManager _filters;

        /// <summary>
        /// This is null before Init has run. Every Init call replaces it with a new manager created
        /// by InitRadiance.
        /// </summary>
        public RadianceFilterManager RadianceFilters { get { return _filters; } }

        private void InitRadiance()
        {
            _filters = new RadianceFilterManager(this);
        }

        /////////////////////////////////////////////////////////////////////////////////

        internal void BeginMeasurement(string key, Sooid endpoint_id, ResultCallback cb_nonfinal, ResultCallback cb_final)
        {
            // Only one measurement may exist at a time. Its key is what Abort, End, Play, Stop and
            // Reflect later compare against _measurement.Key. Errors go to cb_final, while success
            // sends only "Started" through cb_nonfinal.
            Post(clientcx =>
            {
                if (_measurement != null)
                {
                    clientcx.Post(() => cb_final(new Base.Status("MeasurementAlreadyInProgress")));
                    return;
                }

                // FirstOrDefault yields null when no endpoint has this id, which is reported as
                // "OutputNotAvailable" before anything is changed.
                Api.Endpoint ep = _endpoints.FirstOrDefault(x => x.EndpointId == endpoint_id);

                if (ep == null)
                {
                    clientcx.Post(() => cb_final(new Base.Status("OutputNotAvailable")));
                    return;
                }

                // Everything after this point mutates shared state: every zone is suspended before
                // the measurement object is created and published.
                WriteBarrier();

                // Suspend all zones
                foreach (Api.Zone zone in _zones)
                    zone.Suspend();

                // _endpoints holds Api.Endpoint, but the measurement needs the concrete Endpoint
                // type; any other implementation would throw InvalidCastException here.
                _measurement = new RadianceMeasurement(this, key, (Endpoint)ep);

                // Select the endpoint's source
                if (ep.SupportsSourceSelection)
                {
                    // The result callback is empty, so a failed source selection does not stop the
                    // session from starting.
                    ep.SelectSource((r) => { });
                }

                // Listeners are notified only after _measurement is set, so a RadianceMeasurement
                // read from a Changed handler sees the new session.
                OnChanged();

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Started session for " + ep);

                clientcx.Post(() => cb_nonfinal(new Base.Status("Started")));
            });
        }

        internal void AbortMeasurement(string key)
        {
            Post(clientcx =>
            {
                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Aborting measurement");

                // The comparison is true both when no measurement exists and when a different key
                // owns it. In either case abort returns quietly without any callback.
                if (_measurement?.Key != key)
                    // Measurement already gone
                    return;

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Really aborting!");
                WriteBarrier();
                // Cleanup runs before the field is cleared, and OnChanged comes last so listeners
                // observe RadianceMeasurement as null.
                _measurement.Cleanup();
                _measurement = null;

                OnChanged();
            });
        }

        internal void EndMeasurement(string key, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // Unlike AbortMeasurement, a missing or mismatched session is reported to the
                // caller as "MeasurementKeyNotFound".
                if (_measurement?.Key != key)
                {
                    clientcx.Post(() => cb_result(new Base.Status("MeasurementKeyNotFound")));
                    return;
                }

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Ending measurement");

                WriteBarrier();
                _measurement.Cleanup();
                _measurement = null;

                OnChanged();

                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        internal void PlayMeasurementSignal(string key, string description_key, string url, ResultCallback cb_nonfinal, ResultCallback cb_final, Action<int> cb_time)
        {
            Post(clientcx =>
            {
                if (_measurement?.Key != key)
                {
                    clientcx.Post(() => cb_final(new Base.Status("MeasurementKeyNotFound")));
                    return;
                }

                Endpoint ep = _measurement.Endpoint;
                // Playback requires the endpoint to be available and alone in its zone. For
                // example, if it was linked into a two-endpoint zone, Endpoints.Count is 2 and the
                // signal is refused.
                if (!ep.IsAvailable || ep.Zone.Endpoints.Count != 1)
                {
                    clientcx.Post(() => cb_final(new Base.Status("FailedEndpointUnavailable")));
                    return;
                }

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Playing Signal " + description_key + ": " + url);

                // Each of the measurement's callbacks is wrapped so that the caller's handler is
                // re-posted through clientcx. Progress, final result and time updates therefore
                // all reach the client through the same route.
                _measurement.Play(description_key, url,
                    (r) => clientcx.Post(() => cb_nonfinal(r)),
                    (r) => clientcx.Post(() => cb_final(r)),
                    (t) => clientcx.Post(() => cb_time(t)));

                clientcx.Post(() => cb_nonfinal(new Base.Status("Playing")));
            });
        }

        internal void SubmitMeasurement(ByteBuffer wavdata, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        internal void StopMeasurementSignal(string key, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_measurement?.Key != key)
                {
                    clientcx.Post(() => cb_result(new Base.Status("MeasurementKeyNotFound")));
                    return;
                }

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Stopping playback");

                // Only playback stops; _measurement stays set, so further signals can be played or
                // the session ended with the same key.
                _measurement.Stop(true);

                clientcx.Post(() => cb_result(new Base.Status("Success")));
            });
        }

        internal void ReflectMeasuredVolume(string key, double? volume, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_measurement?.Key != key)
                {
                    clientcx.Post(() => cb_result(new Base.Status("MeasurementKeyNotFound")));
                    return;
                }

                Base.Log.WriteTrace("[transport/radiance] [" + key + "] Updating measured volume to " + volume);

                // A null volume is passed through unchanged to the measurement.
                _measurement.ReflectVolume(volume);

                clientcx.Post(() => cb_result(new Base.Status("Success")));
            });
        }

        /////////////////////////////////////////////////////////////////////////////////

        private readonly Dictionary<string, AudioInputTrack> _audioinput_tracks = new Dictionary<string, AudioInputTrack>();
        /// <summary>
        /// Keyed by SessionId; entries are added by CreateSession and removed by each session's
        /// Ended handler.
        /// </summary>
        private readonly Dictionary<string, AudioInputSession> _audioinput_sessions = new Dictionary<string, AudioInputSession>();

        private void InitAudioInput()
        {
        }

        /// <summary>
        /// Completion happens inside the posted lambda, so awaiting callers resume only after the
        /// zone lookup has run. An unknown zone_id completes with Status.NotFound through its
        /// conversion to Base.Result.
        /// </summary>
        public Task<Base.Result<AudioInputSession>> CreateSession(
            Sooid zone_id,
            string display_name,
            string icon_url,
            AudioInputTransportControls controls)
        {
            var tcs = new TaskCompletionSource<Base.Result<AudioInputSession>>();
            Post(() =>
            {
                var zone = _zones.FirstOrDefault(x => x.ZoneId == zone_id);
                if (zone == null)
                {
                    tcs.SetResult(Base.Status.NotFound);
                    return;
                }

                var session = new AudioInputSession((Zone)zone, display_name, icon_url, controls);
                // The handler captures this session and removes its own id, so a session that ends
                // drops out of _audioinput_sessions.
                session.Ended += (_, reason) =>
                {
                    _audioinput_sessions.Remove(session.SessionId);
                };

                // Indexer assignment overwrites any existing entry with the same SessionId instead
                // of throwing.
                _audioinput_sessions[session.SessionId] = session;

                tcs.SetResult(session);
            });
            return tcs.Task;
        }

        /////////////////////////////////////////////////////////////////////////////////

        internal readonly State _state;

        private SharedList<Api.Endpoint, TransportThread> _endpoints = new SharedList<Api.Endpoint, TransportThread>();
        private SharedList<Api.Zone, TransportThread> _zones = new SharedList<Api.Zone, TransportThread>();
        private readonly List<Action<ZoneDisplayManager>> _pending_zone_display_actions = new List<Action<ZoneDisplayManager>>();
        /// <summary>
        /// Zone-id pairs queued by LinkEndpoints and UnlinkEndpoints. When a single-endpoint zone
        /// is linked, its pair is (old zone id, new linked zone id), followed by whatever pairs
        /// _config returns.
        /// </summary>
        private List<Tuple<Sooid, Sooid>> _pending_linkop_transfers = new List<Tuple<Sooid, Sooid>>();
        /// <summary>
        /// (source zone id, destination zone id) pairs queued by Transfer; Transfer only records
        /// them here.
        /// </summary>
        private List<Tuple<Sooid, Sooid>> _pending_transfers = new List<Tuple<Sooid, Sooid>>();
        private readonly WeakList<AudioDeviceSetupBase> _audio_device_setup = new WeakList<AudioDeviceSetupBase>();
        private readonly Dictionary<Sooid, List<DateTime>> _zone_creation_failures = new Dictionary<Sooid, List<DateTime>>();
        /// <summary>
        /// Init checks this flag so that device database initialization and event subscriptions
        /// happen only on the first call.
        /// </summary>
        private bool _firstinit = true;

        Bit _bit_supports_open_headphones = Bits.Get("zalsabex.broker.core.open_headphones_enabled.prod");

        public Module(State state)
        {
            PT.Start("Transport module constructor");

            PT.Start("constructors");

            // _state is assigned first because TransportConfiguration is built from it. Each
            // helper below receives this while construction is still in progress.
            _state = state;

            PT.Start("transport configuration");
            _config = new TransportConfiguration(_state, this);
            PT.Restart("externalcontrols");
            _externalcontrols = new ExternalControls(this);
            PT.Restart("devicedb");
            _device_db = new DeviceDb(this);
            PT.Restart("dsppresets");
            _dsppresets = new DspPresets(this);
            PT.Restart("audezepresets");
            _audezepresets = new AudezePresets(this);
            PT.Restart("parametricequalizerpresets");
            _parametricequalizerpresets = new ParametricEqualizerPresets(this);
            PT.End();

            PT.Restart("RaatServer");

            // The server starts only if all four checks pass: broker config supports it, config
            // asks to start it, the environment variable is unset and no -noraatserver argument is
            // present. The first failing check logs its reason, and the later checks are skipped
            // because kill_server is already false.
            bool kill_server = true;
            if (kill_server && !_state.Config.RaatServerSupported)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to broker config RaatServerSupported=false");
                kill_server = false;
            }

            if (kill_server && !_state.Config.StartLocalRaatServer)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to broker config StartLocalRaatServer=false");
                kill_server = false;
            }

            // Only whether the variable is present is tested; its value is never read.
            if (kill_server && Environment.GetEnvironmentVariable("ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES") != null)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES environment variable");
                kill_server = false;
            }

            if (kill_server && EldelinCommandLine.Get("noraatserver") != null)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to -noraatserver command line argument");
                kill_server = false;
            }

            if (kill_server)
                RaatServerRunner.Go();

            PT.End();

            PT.End();
        }

        internal void NotifyCorruptZoneDatabases(Zone zone, Exception e)
        {
            // Runs directly on the caller's thread rather than through Post.
            Dirty();
            Base.Log.WriteDebug("NotifyCorruptZoneDatabases Exception " + (e == null ? null : e.ToString()));
            SentryHelper.AddBreadcrumb($"Corrupt zone database: {zone.ZoneId}", "transport", Crumb.Error);

            Base.Log.WriteError("[transport] emptying out corrupt zone database {0}", zone.ZoneId);

            // Remove the zone from the broker
            _zones.Remove(zone);
            // The id and the endpoint list are captured before the zone is stopped and disposed,
            // because both are needed to rebuild the zone below.
            var id = zone.ZoneId;
            var endpoints = zone.Endpoints.ToList();

            // Stop the zone but don't touch the broken zone databases
            zone._StopWithoutTouchingDatabases();
            zone.Dispose();

            // The path is DataDirectory/transport/zone_<encoded id>.db, removed recursively as a
            // directory. Any failure is swallowed so that the rebuild is still attempted.
            var dir = System.IO.Path.Combine(System.IO.Path.Combine(_currentdb.DataDirectory, "transport"), "zone_" + Sooid.Encode(id) + ".db");
            Base.Log.WriteError("delete " + dir);
            try { Directory.Delete(dir, true); } catch { }

            // Create a new zone with the same endpoints
            Zone newzone;
            // If TryNewZone fails, the old zone stays removed and its endpoints are not pointed at
            // any replacement.
            if (TryNewZone(_state, this, id, endpoints, out newzone))
            {
                foreach (var endpoint in endpoints)
                    endpoint.SetZone(newzone);
                _zones.Add(newzone);
            }
        }

        internal void NotifyAnalysisCompleted(long trackid, byte[] waveform)
        {
            // The same trackid and waveform array are handed to every zone in turn.
            Post(() =>
            {
                foreach (Zone zone in _zones)
                    zone.NotifyAnalysisCompleted(trackid, waveform);
            });
        }

        public void LinkEndpoints(Api.Zone apizone, IEnumerable<Api.Endpoint> enum_endpoints, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                Zone zone = (Zone)apizone;
                // Concat puts the requested endpoints first and Distinct keeps first occurrences.
                // For a zone holding A with B and C requested, the list is [B, C, A].
                var endpoints = enum_endpoints.Select(x=>(Endpoint)x).Concat(zone.Endpoints).Distinct().ToList(); // we always want all the endpoints present in the zone as well

                // First determine if all the endpoints can indeed be linked together
                foreach (Endpoint e1 in endpoints)
                    foreach (Endpoint e2 in endpoints)
                        if (e1 != e2 && !ZonePlayerFactory.CanLink(e1, e2))
                        {
                            clientcx.Post(() => cb_result(Base.Status.NotSupported));
                            return;
                        }

                // Initiate the linking of the endpoints, if any
                Dirty();

                Sooid newzoneid;
                if (zone.Endpoints.Count > 1)
                {
                    // If the zone already was linked, then we just use that id
                    newzoneid = zone.ZoneId;
                }
                else
                {
                    // If not, create a new id and register it on the transfer list
                    newzoneid = new Sooid((byte)22, Guid.NewGuid());
                    _pending_linkop_transfers.Add(Tuple.Create(apizone.ZoneId, newzoneid));
                }

                // Process the link and add any resulting required transfers to the transfer list
                foreach (var tp in _config.LinkEndpoints(newzoneid, endpoints.Select(x => x.EndpointId)))
                    _pending_linkop_transfers.Add(tp);

                // Success!
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                {
                    Type = "core.transport.zones_linked",
                    Properties = { { "endpoint_count", endpoints.Count }, { "endpoint_type", endpoints.First().ToAnalyticsString() } },
                });
                SentryHelper.AddBreadcrumb($"Zone linked: {endpoints.Count} endpoints", "transport", Crumb.Info);
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        /// <summary>
        /// This overload is not posted, so it mutates _pending_linkop_transfers on the caller's
        /// thread. The public overload calls it from inside its Post lambda.
        /// </summary>
        internal void UnlinkEndpoints(IEnumerable<Sooid> endpointids)
        {
            // Initiate the unlinking of the endpoints
            Dirty();
            foreach (var tp in _config.UnlinkEndpoints(endpointids))
                _pending_linkop_transfers.Add(tp);
        }

        public void UnlinkEndpoints(IEnumerable<Api.Endpoint> endpoints, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // An empty request succeeds without calling Dirty or queuing anything.
                if (endpoints.Count() == 0)
                {
                    // Nothing to do, success!
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }

                // Initiate the unlinking of the endpoints
                UnlinkEndpoints(endpoints.Select(x => x.EndpointId));
                // Success!
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                {
                    Type = "core.transport.zones_unlinked",
                    Properties = { { "endpoint_count", endpoints.Count() }, { "endpoint_type", endpoints.First().ToAnalyticsString() } },
                });
                SentryHelper.AddBreadcrumb($"Zone unlinked: {endpoints.Count()} endpoints", "transport", Crumb.Info);
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        public void Transfer(Api.Zone from, Api.Zone to, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // A transfer to the same zone succeeds immediately without being queued.
                if (from.ZoneId == to.ZoneId)
                {
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }

                // Both zones must still exist when the lambda runs, not merely when Transfer was
                // called.
                if (GetZone(from.ZoneId) == null || GetZone(to.ZoneId) == null)
                {
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                Dirty();

                // Add the transfer to the list of pending transfers
                _pending_transfers.Add(Tuple.Create(from.ZoneId, to.ZoneId));
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                {
                    Type = "core.transport.zone_transfered",
                });
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        internal void NotifyChannelsDeleted(IEnumerable<Sooid> channels)
        {
            Post(() =>
            {
                // The sequence is enumerated only when the posted lambda runs, once, and all zones
                // receive the same set.
                var channelset = channels.ToSet();
                foreach (Zone zone in _zones)
                    zone.NotifyChannelsDeleted(channelset);
            });
        }

        internal void NotifyTracksDeleted(IEnumerable<TransportTrackKey> tracks)
        {
            Post(() =>
            {
                var list = tracks.ToSet();
                foreach (Zone zone in _zones)
                    zone.NotifyTracksDeleted(list);
            });
        }

        internal void NotifyLibraryEmptyStatus(bool isempty)
        {
            Post(() =>
            {
                // Only a change in the value dirties the zones. Because the field starts false, a
                // first call with false does nothing.
                if (_library_isempty == isempty)
                    return;
                _library_isempty = isempty;
                foreach (Zone zone in _zones)
                    zone.Dirty();
            });
        }

        internal void OnChanged()
        {
            // Every handler added through Changed receives this module.
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Broker.Api.Transport> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        internal DateTime? LastPlaybackActivity
        {
            get { return _lastplaybackactivity; }
        }
        private DateTime? _lastplaybackactivity;

        DateTime? Broker.Api.Transport.LastPlaybackActivity
        {
            // The interface property reads through Read, while the internal LastPlaybackActivity
            // returns the field directly.
            get { return Read(self => self._lastplaybackactivity); }
        }

        internal void NotifyPlaybackActive()
        {
            // Not posted: the barrier precedes the write of the UTC timestamp on the caller's
            // thread.
            WriteBarrier();
            _lastplaybackactivity = DateTime.UtcNow;
        }

        private bool _library_isempty;

        private bool _isenabled;

        private ValbedorDiscovery _valbedor;
        private RaatDiscovery _raat;
        private AirPlay _airplay;
        internal SongcastDirect _songcast_direct;
        private Telnorex _telnorex;
        private Cast _cast;
        private Squeezebox _squeezebox;
        private Welratra _welratra;
        private Galvelin _galvelin;
        private HQPlayer _hqplayer;
        private RockDisplayDevice _rock_display;

        private ZoneDisplayManager _zonedisplays;

        const int PlayActionMaxTracks = 5000;

        private MdnsDiscovery _mdns_discovery;
        private DeviceTracker _upnp_devicetracker;

        private bool _dirty;
        private TransportConfiguration _config;

        DspPresets _dsppresets;
        AudezePresets _audezepresets;
        ParametricEqualizerPresets _parametricequalizerpresets;

        internal TransportConfiguration Config { get { return _config; } }

        Api.DataList<Api.ExternalSourceControl> Broker.Api.Transport.ExternalSourceControls { get { return _externalcontrols.ExternalSourceControls; } }
        Api.DataList<Api.ExternalVolumeControl> Broker.Api.Transport.ExternalVolumeControls { get { return _externalcontrols.ExternalVolumeControls; } }
        ExternalControls _externalcontrols;
        internal ExternalControls ExternalControls { get { return _externalcontrols; } }
        DeviceDb _device_db;

        public void Init(Database db)
        {
            // Later calls skip this block and only swap the database, rebuild the radiance and
            // audio-input state, and recompute enablement.
            if (_firstinit)
            {
                _firstinit = false;

                Debug.WriteInfo("[transport] initializing");

                Dirty();

                _device_db.Init();

                _state.TransportThread.Exit += ev_threadexit;
                // Load-status changes call UpdateEnabled directly in the handler, unlike the sleep
                // and wake handlers, which go through Post.
                _state.LoadStatus.Changed += (_) =>
                {
                    UpdateEnabled();
                };
                _state.SystemNotification.WillSleep += ev_willsleep;
                _state.SystemNotification.DidWake += ev_didwake;
                ((_NetworkReachability)_state.NetworkReachability).ReachabilityChanged += ev_networkchanged;
            }

            // The database is only replaced here. Whether transport becomes enabled depends on
            // UpdateEnabled below.
            if (_currentdb != db)
            {
                _currentdb = db;
            }

            InitAudioInput();
            InitRadiance();

            UpdateEnabled();
        }

        private void ev_willsleep()
        {
            // Disable is queued without condition, and then the notifying thread is blocked for
            // 500 ms after posting.
            Post(() =>
            {
                Debug.WriteInfo("[transport] about to sleep; disabling transport if needed");
                SentryHelper.AddBreadcrumb($"System going to sleep", "system", Crumb.Info);
                Disable();
            });
            Thread.Sleep(500);
        }

        private void ev_didwake()
        {
            // Waking goes through UpdateEnabled rather than Enable, so transport returns only if a
            // database is set and the library is neither loading nor failed.
            Post(() =>
            {
                Debug.WriteInfo("[transport] woke up; re-enabling transport if needed");
                SentryHelper.AddBreadcrumb($"System woke up", "system", Crumb.Info);
                UpdateEnabled();
            });
        }


        private Database _currentdb;
        public Database CurrentDatabase { get { return _currentdb; } }

        private void UpdateEnabled()
        {
            // For example, while the library is loading, the else branch reports transport as not
            // loading and disables it if it was enabled.
            if (_currentdb != null && !_state.LoadStatus.IsLibraryLoading && !_state.LoadStatus.IsLibraryLoadFailed)
            {
                if (!_isenabled)
                    Enable();
            }
            else
            {
                _state.LoadStatus.NotifyIsTransportLoading(false);
                if (_isenabled)
                    Disable();
            }
        }

        /////////////////////////////////////////////////////////////////////////////////

        bool _last_is_playback_active = false;
        string _scd_subnet;

        /////////////////////////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////////////////////////
        public bool SupportsMLSwim { get { return true; } }
        public bool SupportsRefresh { get { return true; } }

        public void Refresh()
        {
            Post(() =>
            {
                // Each discovery component is refreshed only if it exists. UPnP issues SearchAsync
                // instead of Refresh.
                if (_raat != null)
                    _raat.Refresh();
                if (_airplay != null)
                    _airplay.Refresh();
                if (_songcast_direct != null)
                    _songcast_direct.Refresh();
                if (_telnorex != null)
                    _telnorex.Refresh();
                if (_cast != null)
                    _cast.Refresh();
                if (_welratra != null)
                    _welratra.Refresh();
                if (_galvelin != null)
                    _galvelin.Refresh();
                if (_upnp_devicetracker != null)
                    _upnp_devicetracker.SearchAsync();
            });
        }

        /////////////////////////////////////////////////////////////////////////////////
        /////////////////////////////////////////////////////////////////////////////////

        public void PreBackup()
        {
            // All zones are suspended in a first pass before any zone's PreBackup runs in the
            // second pass.
            foreach (Eldelin.Broker.Api.Zone z in _zones)
                ((Zone)z)._Suspend(false);

            foreach (Eldelin.Broker.Api.Zone z in _zones)
                ((Zone)z).PreBackup();
        }

        public void PostBackup()
        {
            // PostBackup is passed to each zone in list order; no resume step appears here.
            foreach (Eldelin.Broker.Api.Zone z in _zones)
                ((Zone)z).PostBackup();
        }

        internal AudezePresets AudezePresets
        {
            get { return _audezepresets; }
        }

        internal DspPresets DspPresets
        {
            get { return _dsppresets; }
        }

        internal ParametricEqualizerPresets ParametricEqualizerPresets
        {
            get { return _parametricequalizerpresets; }
        }

        /////////////////////////////////////////////////////////////////////////////////

        internal void RegisterAudioDeviceSetup(AudioDeviceSetupBase setup)
        {
            // UnregisterAudioDeviceSetup removes the same instance from _audio_device_setup.
            _audio_device_setup.Add(setup);
        }

        internal void UnregisterAudioDeviceSetup(AudioDeviceSetupBase setup)
        {
            _audio_device_setup.Remove(setup);
        }
    }
}
