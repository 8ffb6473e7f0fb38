using System;
using Base;
using Zalsabex.Concurrency;
using System.Threading;
using System.Collections.Generic;
using PublicApi = Zalsabex.Broker.Api;
using System.Runtime.InteropServices;
using Zalsabex.BitsManagement;
using Eldelin;
using System.Collections.Concurrent;
using Zalsabex.Analytics;
using LevelDb;
using PribeNia;
using System.IO;
using System.Linq;
using Event = Zalsabex.Analytics.Event;
using Status = Base.Status;


namespace Zalsabex.Broker.Transport
{
	public partial class Module : SharedObject<Module, TransportThread>, PublicApi.Transport
	{
		[DllImport("Winmm.dll")]
		private static extern uint timeEndPeriod(uint period);

		[DllImport("Winmm.dll")]
		private static extern uint timeBeginPeriod(uint period);

		private RadianceMeasurement _measurement;
		private RadianceFilterManager _filters;


		private readonly Dictionary<string, AudioInputTrack>	_audioinput_tracks     =	new Dictionary<string, AudioInputTrack>();
		private readonly Dictionary<string, AudioInputSession>	_audioinput_sessions   =	new Dictionary<string, AudioInputSession>();
		private SharedList<PublicApi.Endpoint, TransportThread>	_endpoints = new SharedList<PublicApi.Endpoint, TransportThread>();
		private SharedList<PublicApi.Zone, TransportThread>	_zones = new SharedList<PublicApi.Zone, TransportThread>();
		private readonly List<Action<ZoneDisplayManager>> _pending_zone_display_actions = new List<Action<ZoneDisplayManager>>();

		internal readonly State			_state;
		DateTime?						_lastplaybackactivity;
		private bool						_library_isempty;
		private bool						_isenabled;

		private ValbedorDiscovery			_valbedor;
		private RaatDiscovery				_raat;
		private AirPlay						_airplay;
		private LegacyAirPlay.AirPlay		_airplay_legacy;
		internal SongcastDirect				_songcast_direct;
		private Telnorex					_telnorex;
		private Cast						_cast;
		private Squeezebox					_squeezebox;
		private Welratra						_welratra;
		private Galvelin							_galvelin;
		private HQPlayer					_hqplayer;
		private RockDisplayDevice			_rock_display;
		// Cached across the ~2s RockDisplay status recomputation so we only
		// re-push to the device on actual changes. See UpdateRockDisplayActive
		// for why this isn't "always overwrite".
		private Nullable<Sooid>				_rock_display_last_zone;
		private JDictionary					_rock_display_last_settings;
		private bool						_rock_display_last_deactivate_undelivered;

		// Cache for the unsettled-activate gate in UpdateRockDisplayActive Case B.
		// See method comment for why this is needed.
		private Nullable<Sooid>				_rock_display_last_unsettled_activate_zone;

		// Default cadence of the background timer that monitors the RockDisplay USB port.
		private const long				RockDisplayConnCheckMs = 2000L;
		// Bounded wait for the observer's final OnConnectionLost/Stopped when
		// we synchronously stop it. Covers the common post-library-pull case
		// where the observer was already mid-stop → joins near-instantly.
		private const int				RockDisplayProbeStopTimeoutMs = 5000;
		// Cached conn flag. Written by observer's IRockDisplayDeviceConnectionObserver
		// callbacks; read by ZoneDisplayManager's composite-callback thread via the
		// IsRockDisplayProbeConnected accessor below. Volatile read/write is sufficient
		// for a single-writer-single/multi-reader bool — no compound updates.
		private volatile bool			_rock_display_connected;
		// Background conn-loss probe. Timer's Dispose is idempotent so racing writes
		// are harmless beyond the brief sync-wait the reader will do.
		private volatile System.Threading.Timer _rock_display_probe_timer;
		// Tracks the one-shot "probe not ready" log so we don't spam the log every
		// 2s while the observer is mid-start/stop. volatile to match the other
		// probe-state slots — any thread could be reading/writing this.
		private volatile bool			_rock_display_probe_error_logged;
		private ZoneDisplayManager		_zonedisplays;
		private Zalsabex.Audio.Mdns.MdnsDiscovery _mdns_discovery;
		private readonly WeakList<global::Zalsabex.Broker.Transport.AudioDeviceSetupBase> _audio_device_setup = new WeakList<global::Zalsabex.Broker.Transport.AudioDeviceSetupBase>();
		private bool						_firstinit = true;
		private Zalsabex.Audio.UPnP.DeviceTracker _upnp_devicetracker;
		private bool						_dirty;
		private TransportConfiguration		_config;
		private DspPresets					_dsppresets;
		private AudezePresets				_audezepresets;
		private ParametricEqualizerPresets	_parametricequalizerpresets;
		private ExternalControls			_externalcontrols;
		private DeviceDb					_device_db;

		private List<Tuple<Sooid, Sooid>>	_pending_linkop_transfers = new List<Tuple<Sooid, Sooid>>();
		private List<Tuple<Sooid, Sooid>>	_pending_transfers = new List<Tuple<Sooid, Sooid>>();
		private readonly Dictionary<Sooid, List<DateTime>> _zone_creation_failures =
			new Dictionary<Sooid, List<DateTime>>();
		// Throttles per-zone DB rebuild after a verified-corrupt zone DB is torn
		// down. Keyed by zone id so the limit is per-zone, not global.
		private readonly ConcurrentDictionary<Sooid, FaultThrottle> _zonerebuildthrottles =
			new ConcurrentDictionary<Sooid, FaultThrottle>();
		/// <summary>
		/// One throttle per zone, created on first use and kept for the module's lifetime: at most
		/// 3 rebuilds per 5-minute window (ZoneRebuildIntervalMs = 300000) for each zone id.
		/// </summary>
		internal FaultThrottle ZoneRebuildThrottle(Sooid zoneid) =>
			_zonerebuildthrottles.GetOrAdd(
				zoneid, _ => new FaultThrottle(ZoneRebuildIntervalMs, 3));
		private readonly	BitsManagement.Bit _bit_watchdog_interval_ms = BitsManagement.Bits.Get("zalsabex.broker.transport.watchdog_interval_ms");
		private const int	WatchdogIntervalMsDefault = 60 * 1000;
		private int			_watchdog_interval_ms = 60 * 1000;
		private DateTime	_watchdog_armed_utc = DateTime.MinValue;
		private Database	_currentdb;
		private BitsManagement.Bit _bit_supports_open_headphones = BitsManagement.Bits.Get("zalsabex.broker.core.open_headphones_enabled.prod");

		private const int ZoneRebuildIntervalMs = 5 * 60 * 1000;

		private bool		_last_is_playback_active;
		private string		_scd_subnet;
		private const int	PlayActionMaxTracks = 5000;

		public Module(State state)
		{
			PT.Start("Transport module constructor");

			PT.Start("constructors");
			_state					= state;

			PT.Start("transport configuration");
			_config					= new TransportConfiguration(_state, this);

			PT.Restart("externalcontrols");
			_externalcontrols		= new ExternalControls(this);

			PT.Restart("devicedb");
			_device_db				= new DeviceDb(this);

			PT.Restart("dsppresets");
			_dsppresets	= new DspPresets(this);

			PT.Restart("audezepresets");
			_audezepresets = new AudezePresets(this);

			PT.Restart("parametricequalizerpresets");
			_parametricequalizerpresets = new ParametricEqualizerPresets(this);

			PT.End();

			PT.Restart("RaatServer");
			var do_start_raatserver = true;
			// Local audio devices can be disabled by setting the environment variable to any
			// value, even an empty one; only its presence is checked.
			if (do_start_raatserver && Environment.GetEnvironmentVariable("ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES") != null)
			{
				Debug.WriteInfo("[raatserver] local RAATServer is disabled due to ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES environment variable");
				do_start_raatserver = false;
			}
			if (do_start_raatserver && CommandLine.Get("noraatserver") != null)
			{
				Debug.WriteInfo("[raatserver] local RAATServer is disabled due to -noraatserver command line argument");
				do_start_raatserver = false;
			}
			if (do_start_raatserver)
				RaatServerRunner.Go();
			PT.End();

			PT.End();
		}

		// Called when a fault confirms one of the zone's underlying databases
		// is corrupt. Pulls the zone out of service, deletes the stale DB file,
		// and (if allowed) constructs a fresh Zone with the same identity and
		// re-attaches its endpoints.
		internal void NotifyCorruptZoneDatabases(Zone zone, CorruptionVerdict corrupt)
		{
			// Removal is the single-rebuild guarantee: if the zone is no longer active,
			// another caller already claimed it and owns the rebuild.
			if (!_zones.Remove(zone))
			{
				Log.WriteWarning($"[transport] not rebuilding zone {zone.ZoneId}: its database failed after it was torn down: {corrupt.Fault.Message}");
				return;
			}
			Dirty();

			Log.WriteDebug("NotifyCorruptZoneDatabases Exception " + (corrupt.Fault is null ? null : corrupt.Fault.ToString()));

			Log.WriteError("[transport] emptying out corrupt zone database {0}", zone.ZoneId);

			var id = zone.ZoneId;
			// Endpoints are copied before disposal so they can be re-attached to the rebuilt zone;
			// the rebuilt zone keeps the same id, so its database file name is the same as the one
			// being deleted.
			var endpoints = zone.Endpoints.ToList();

			AnalyticsContextManager.Instance?.NotifyZoneRemoved(id);
			// The zone is stopped without touching its databases and disposed before the file is
			// deleted, so no open handle holds the corrupt file while it is removed.
			zone._StopWithoutTouchingDatabases();
			zone.Dispose();

			var zonesdir		= Path.Combine(_currentdb.DataDirectory, "transport");
			var zonedbfilename	= "zone_" + Sooid.Encode(id) + ".db";
			var zonedbpath		= Path.Combine(zonesdir, zonedbfilename);

			Log.WriteError("delete " + zonedbpath);
			// A failed delete is swallowed so the rebuild still goes ahead; if the file could not
			// be removed, the new zone opens whatever is left at that path.
			try { corrupt.DeleteDatabase(zonedbpath); }
			catch { /* already removed by Dispose, or unwriteable db  - we will move on for now */}

			// When construction fails, the zone stays out of _zones and its endpoints keep
			// pointing at the disposed zone; nothing here retries the rebuild.
			var succedded = TryNewZone(_state, this, id, endpoints, out Zone newzone);
			if (succedded)
			{
				foreach (var endpoint in endpoints)
					endpoint.SetZone(newzone);

				_zones.Add(newzone);
			}
		}

		// Tells every active zone that analysis of a track has completed.
		internal void NotifyAnalysisCompleted(long trackid, byte[] waveform)
		{
			base.Post(() =>
			{
				foreach (Zone z in _zones)
					z.NotifyAnalysisCompleted(trackid, waveform);
			});
		}

		// Tells every active zone that the waveform of a track is available.
		internal void NotifyWaveformAvailable(long trackid, byte[] waveform)
		{
			base.Post(() =>
			{
				foreach (Zone z in _zones)
					z.NotifyWaveformAvailable(trackid, waveform);
			});
		}

		// TransportThread-called-only: true when the pairwise CanLink matrix holds over a transitive link
		// union's members, so a merge can't bridge a previously-incompatible pair through an intermediate
		// endpoint. Extracted from LinkEndpoints for testability; the caller owns SharedObject access.
		internal static bool EveryPairCanLink<T>(IReadOnlyList<T> endpoints, Func<T, T, bool> canLink) =>
			endpoints.All(a => endpoints.All(b => object.Equals(a, b) || canLink(a, b)));


		public void LinkEndpoints(PublicApi.Zone apizone, IEnumerable<PublicApi.Endpoint> enum_endpoints, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var zone		= (Zone)apizone;
				// The zone's current endpoints are merged in and duplicates removed, so linking an
				// endpoint already in the zone does not count it twice. With A, B requested and
				// zone {B, C}, the list is A, B, C.
				var endpoints	= enum_endpoints.Select(x => (Endpoint)x).Concat(zone.Endpoints).Distinct().ToList();
				//It's not enough for each player to be able to link with the last or first item
				//because if it is A,B and C. Among them B can link to A and C , but A and C might not be able to link together.
				//so we end up in an unhandled exception.
				if (!EveryPairCanLink(endpoints, ZonePlayerFactory.CanLink))
				{
					clientcx.Post(() => cb_result(Status.NotSupported));
					return;
				}

				Dirty();
				Sooid zoneid;
				// A zone that already holds several endpoints keeps its id. A single-endpoint zone
				// gets a fresh id, and a transfer from the old id is queued so its playback
				// follows the new linked zone.
				if (zone.Endpoints.Count > 1)
				{
					zoneid = zone.ZoneId;
				}
				else
				{
					zoneid = new Sooid(22, Guid.NewGuid());
					_pending_linkop_transfers.Add(Tuple.Create(apizone.ZoneId, zoneid));
				}

				// Config may report further transfers from zones broken up by the link; all of
				// them are queued and applied later, not here.
				foreach (var transfer in _config.LinkEndpoints(zoneid, endpoints.Select(x => x.EndpointId)))
					_pending_linkop_transfers.Add(transfer);

				// endpoints is never empty at this point, because apizone's own endpoints are
				// included, so First() does not throw.
				EventManager.Instance.Report(new Event
				{
					Type = "core.transport.zones_linked",
					Properties =
					{
						{ "endpoint_count", endpoints.Count },
						{ "endpoint_type", endpoints.First().ToAnalyticsString() },
					},
				});

				Eldelin.Debug.WriteInfo("[transport] zone linked: {0} endpoints", endpoints.Count);


				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		internal void UnlinkEndpoints(IEnumerable<Sooid> endpointids)
		{
			Dirty();

			foreach (var transfer in _config.UnlinkEndpoints(endpointids))
				_pending_linkop_transfers.Add(transfer);
		}

		public void UnlinkEndpoints(IEnumerable<PublicApi.Endpoint> endpoints, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
				{
					// An empty request returns early; without this, First() in the analytics event
					// below would throw.
					if (!endpoints.Any())
					{
						clientcx.Post(() => cb_result(Status.Success));
						return;
					}

					UnlinkEndpoints(endpoints.Select(x => x.EndpointId));

					EventManager.Instance.Report(new Event
					{
						Type = "core.transport.zones_unlinked",
						Properties =
						{
							{ "endpoint_count", endpoints.Count() },
							{ "endpoint_type", endpoints.First().ToAnalyticsString() },
						},
					});

					Eldelin.Debug.WriteInfo("[transport] zone unlinked: {0} endpoints", endpoints.Count());
					clientcx.Post(() => cb_result(Status.Success));
				});
		}


		public void Transfer(PublicApi.Zone from, PublicApi.Zone to, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
				{
					// Transferring a zone onto itself reports success and queues nothing.
					if (from.ZoneId == to.ZoneId)
					{
						clientcx.Post(() => cb_result(Status.Success));
						return;
					}

					// Both zones must still be active at request time; the transfer is only
					// queued, so either zone can still disappear before it is applied.
					if (GetZone(from.ZoneId) == null || GetZone(to.ZoneId) == null)
					{
						clientcx.Post(() => cb_result(Status.NotFound));
						return;
					}

					Dirty();
					_pending_transfers.Add(Tuple.Create(from.ZoneId, to.ZoneId));

					AnalyticsContextManager.Instance?.MarkZoneChange(from.ZoneId);
					EventManager.Instance.Report(new Event { Type = "core.transport.zone_transfered" });
					clientcx.Post(() => cb_result(Status.Success));
				});
		}

		internal void NotifyChannelsDeleted(IEnumerable<Sooid> channels)
		{
			Post(() =>
				{
					var idset = channels.ToSet();
					foreach (Zone zone in _zones)
						zone.NotifyChannelsDeleted(idset);
				});
		}

		internal void NotifyTracksDeleted(IEnumerable<TransportTrackKey> tracks)
		{
			Post(() =>
				{
					var idset = tracks.ToSet();
					foreach (Zone zone in _zones)
						zone.NotifyTracksDeleted(idset);
				});
		}

		// TransportThread-called-only: caches the library_isempty flag and dirties every zone
		// so renderunit can re-run ReadLibraryIsEmpty before the next yield (post-wipe race).
		internal void NotifyLibraryEmptyStatus(bool isempty)
		{
			Post(() =>
			{
				// Zones are dirtied only when the flag actually changes, so repeated identical
				// notifications cause no extra work.
				if (_library_isempty != isempty)
				{
					_library_isempty = isempty;
					foreach (Zone zone in _zones)
						zone.Dirty();
				}
			});
		}

		internal void OnChanged() => FireEvent(ChangedEvent, h => h((PublicApi.Transport)this));
		public event Action<PublicApi.Transport>	Changed	{ add { AddHandler( ChangedEvent, value); } remove { RemoveHandler( ChangedEvent, value ); } }

		internal DateTime? LastPlaybackActivity => _lastplaybackactivity;
		DateTime? PublicApi.Transport.LastPlaybackActivity => Read(self => self._lastplaybackactivity);

		internal void NotifyPlaybackActive()
		{
			// The write barrier comes before the timestamp changes so readers going through Read()
			// see a consistent update.
			WriteBarrier();
			_lastplaybackactivity = DateTime.UtcNow;
		}
		internal TransportConfiguration Config	=> _config;

		PublicApi.DataList<PublicApi.ExternalSourceControl> PublicApi.Transport.ExternalSourceControls => _externalcontrols.ExternalSourceControls;
		PublicApi.DataList<PublicApi.ExternalVolumeControl> PublicApi.Transport.ExternalVolumeControls => _externalcontrols.ExternalVolumeControls;
		internal ExternalControls ExternalControls => _externalcontrols;

		public void Init(Database db)
		{
			// Event subscriptions, device DB init and the watchdog run only on the first Init;
			// later calls, such as after a database switch, only swap the database and rerun the
			// per-database setup.
			if (_firstinit)
			{
				_firstinit	= false;

				Debug.WriteInfo("[transport] initializing");
				Dirty();

				_device_db.Init();

				_state.TransportThread.Exit						+= ev_threadexit;
				// This lambda is never unsubscribed, so the module keeps receiving load-status
				// changes for as long as the state object lives.
				_state.LoadStatus.Changed						+= a => UpdateEnabled();
				_state.SystemNotification.WillSleep				+= ev_willsleep;
				_state.SystemNotification.DidWake				+= ev_didwake;
				_state.NetworkReachability.ReachabilityChanged	+= ev_networkchanged;
				_ArmTransportWatchdog();
			}

			if (_currentdb != db)
				_currentdb = db;


			InitAudioInput();
			InitRadiance();

			UpdateEnabled();
		}

		// --- Power management --------------------------------------------------

		private bool _sleeping;

		private void ev_willsleep()
		{
			// Disabling is queued before _sleeping is set, so UpdateEnabled calls made while
			// asleep can check the flag.
			Post(() =>
				{
					Eldelin.Debug.WriteInfo("[transport] about to sleep; disabling transport if needed");
					Disable();
					_sleeping = true;
				});

			// give it a chance to finalize it's last task
			Thread.Sleep(500);
		}

		private void ev_didwake()
		{
			Post(() =>
				{
					Eldelin.Debug.WriteInfo("[transport] woke up; re-enabling transport if needed");
					_sleeping = false;
					UpdateEnabled();
				});
		}

		private void _ArmTransportWatchdog()
		{
			_watchdog_interval_ms = _bit_watchdog_interval_ms.GetInt(WatchdogIntervalMsDefault);
			// Configured intervals below 1000 ms fall back to the 60 s default, so a zero or tiny
			// setting cannot make the watchdog spin.
			if (_watchdog_interval_ms < 1000)
				_watchdog_interval_ms = WatchdogIntervalMsDefault;

			_watchdog_armed_utc = DateTime.UtcNow;
			// A one-shot timer fires only once; the watchdog has to re-arm itself to keep running.
			CallingThread.Current.AddOneShotTimer(_watchdog_interval_ms, _TransportWatchdog, null);
		}

		// --- Radiance ----------------------------------------------------------

		public PublicApi.RadianceMeasurement RadianceMeasurement => Read(self => self._measurement);
		public RadianceFilterManager RadianceFilters => _filters;

		private void InitRadiance()
		{
			_filters = new RadianceFilterManager(this);
		}

		internal void BeginMeasurement(string key, Sooid endpoint_id, ResultCallback cb_nonfinal, ResultCallback cb_final)
		{
			Post(clientcx =>
				{
					// Only one measurement session can exist at a time; a second begin fails
					// without touching the first.
					if (_measurement != null)
					{
						clientcx.Post(() => cb_final(new Status("MeasurementAlreadyInProgress")));
						return;
					}

					var endpoint = _endpoints.FirstOrDefault(x => x.EndpointId == endpoint_id);
					if (endpoint == null)
					{
						clientcx.Post(() => cb_final(new Status("OutputNotAvailable")));
						return;
					}

					WriteBarrier();
					// Every zone is suspended before the session is created so no other playback
					// competes with the measurement output.
					foreach (PublicApi.Zone zone in _zones)
						zone.Suspend();

					_measurement = new RadianceMeasurement(this, key, (Endpoint)endpoint);
					if (endpoint.SupportsSourceSelection)
						endpoint.SelectSource(_ => { });

					OnChanged();

					Log.WriteTrace("[transport/radiance] [" + key + "] Started session for " + endpoint);
					clientcx.Post(() => cb_nonfinal(new Status("Started")));
				});
		}

		internal void AbortMeasurement(string key)
		{
			Post(clientcx =>
				{
					Log.WriteTrace("[transport/radiance] [" + key + "] Aborting measurement");
					// An abort carrying a stale or unknown key is ignored silently, unlike End,
					// which reports MeasurementKeyNotFound.
					if (_measurement?.Key != key)
						return;

					Log.WriteTrace("[transport/radiance] [" + key + "] Really aborting!");
					WriteBarrier();

					_measurement.Cleanup();
					_measurement = null;

					OnChanged();
				});
		}

		internal void EndMeasurement(string key, ResultCallback cb_result)
		{
			Post(clientcx =>
				{
					if (_measurement?.Key != key)
					{
						clientcx.Post(() => cb_result(new Status("MeasurementKeyNotFound")));
						return;
					}

					Log.WriteTrace("[transport/radiance] [" + key + "] Ending measurement");
					WriteBarrier();

					_measurement.Cleanup();
					_measurement = null;

					OnChanged();
					clientcx.Post(() => cb_result(Status.Success));
				});
		}

		internal void PlayMeasurementSignal(string key, string description_key, string url, ResultCallback cb_nonfinal, ResultCallback cb_final, Action<int> cb_time)
		{
			Post(clientcx =>
				{
					if (_measurement?.Key != key)
					{
						clientcx.Post(() => cb_final(new Status("MeasurementKeyNotFound")));
						return;
					}

					var endpoint = _measurement.Endpoint;
					// The measurement endpoint has to be alone in its zone; a linked endpoint
					// would play the signal through the other outputs too.
					if (!endpoint.IsAvailable || endpoint.Zone.Endpoints.Count != 1)
					{
						clientcx.Post(() => cb_final(new Status("FailedEndpointUnavailable")));
						return;
					}

					Log.WriteTrace("[transport/radiance] [" + key + "] Playing Signal " + description_key + ": " + LogRedaction.UrlForLog(url));
					_measurement.Play(description_key, url,
						r => clientcx.Post(() => cb_nonfinal(r)),
						r => clientcx.Post(() => cb_final(r)),
						t => clientcx.Post(() => cb_time(t)));

					clientcx.Post(() => cb_nonfinal(new Status("Playing")));
				});
		}

		internal void SubmitMeasurement(ByteBuffer wavdata, ResultCallback cb_result)
		{
			Post(/*[TransportThread]*/ clientcx =>
			{
				// The state checks and the WAV submission run on the transport thread. The result
				// then goes back through the transport thread before reaching the callback, so it
				// arrives in order with other transport-posted replies.
				base.Post(/*[TransportThread]*/ () =>
					{
						Status status = Status.Success;
						if (_measurement == null)
							status = new Status("MeasurementKeyNotFound");
						else if (!_measurement.Endpoint.IsAvailable || _measurement.Endpoint.Zone.Endpoints.Count != 1)
							status = new Status("FailedEndpointUnavailable");
						else
							_measurement.Submit(wavdata);
						base.Post(/*[TransportThread]*/ () =>
						{
							clientcx.Post(/*[code thread]*/ () => cb_result((Base.Result)status));
						}
						);
					});

			});
		}

		internal void StopMeasurementSignal(string key, ResultCallback cb_result)
		{
			Post(clientcx =>
				{
					if (_measurement?.Key != key)
					{
						clientcx.Post(() => cb_result(new Status("MeasurementKeyNotFound")));
						return;
					}
					Log.WriteTrace("[transport/radiance] [" + key + "] Stopping playback");

					_measurement.Stop(true);
					clientcx.Post(() => cb_result(new Status("Success")));
				});
		}

		internal void ReflectMeasuredVolume(string key, double? volume, ResultCallback cb_result)
		{
			Post(clientcx =>
				{
					if (_measurement?.Key != key)
					{
						clientcx.Post(() => cb_result(new Status("MeasurementKeyNotFound")));
						return;
					}
					Log.WriteTrace("[transport/radiance] [" + key + "] Updating measured volume to " + volume);

					_measurement.ReflectVolume(volume);
					clientcx.Post(() => cb_result(new Status("Success")));
				});
		}


		// --- Audio input -------------------------------------------------------

		private void InitAudioInput()
		{}

		
		public System.Threading.Tasks.Task<Base.Result<AudioInputSession>> CreateSession(Sooid zone_id, string display_name, string icon_url, AudioInputTransportControls controls)
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<Base.Result<AudioInputSession>>();
			base.Post(() =>
			{
				var zone = _zones.FirstOrDefault(x => x.ZoneId == zone_id);
				// An unknown zone id completes the task with NotFound rather than faulting it.
				if (zone == null) { tcs.SetResult(Base.Status.NotFound); return; }
				var session = new AudioInputSession((Zone)zone, display_name, icon_url, controls);
				// The Ended handler removes the session from _audioinput_sessions again.
				session.Ended += (_, r) => _audioinput_sessions.Remove(session.SessionId);
				_audioinput_sessions[session.SessionId] = session;
				tcs.SetResult(session);
			});
			return tcs.Task;
		}

		internal void RegisterAudioDeviceSetup( AudioDeviceSetupBase setup ) { _audio_device_setup.Add( setup ); }
		internal void UnregisterAudioDeviceSetup( AudioDeviceSetupBase setup ) { _audio_device_setup.Remove( setup ); }
		public bool SupportsMLSwim => true;
		public bool SupportsRefresh => true;
		public void Refresh()
		{
			base.Post(() =>
			{
				if (_raat != null)
					_raat.Refresh();
				if (_airplay != null)
					_airplay.Refresh();
				if (_airplay_legacy != null)
					_airplay_legacy.Refresh();
				if (_songcast_direct != null)
					_songcast_direct.Refresh();
				if (_telnorex != null)
					_telnorex.Refresh();
				if (_cast != null)
					_cast.Refresh();
				if(_welratra!=null)
					_welratra.Refresh();
				if (_galvelin != null)
					_galvelin.Refresh();
				if (_upnp_devicetracker != null)
					_upnp_devicetracker.SearchAsync();
			});
		}

		public void PreBackup()
		{
			// Every zone is suspended first, then each runs its pre-backup step, so no zone is
			// still playing while another is preparing.
			foreach (Zone zone in _zones)
				zone._Suspend(false);

			foreach (Zone zone in _zones)
				zone.PreBackup();
		}

		public void PostBackup()
		{
			foreach (Zone zone in _zones)
				zone.PostBackup();
		}

		internal AudezePresets AudezePresets =>			_audezepresets;
		internal DspPresets DspPresets =>				_dsppresets;
		internal ParametricEqualizerPresets ParametricEqualizerPresets => _parametricequalizerpresets;
	}
}
