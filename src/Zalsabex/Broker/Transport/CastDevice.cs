/*
 * Represents one discovered Cast receiver as both an audio output and a zone display. The
 * constructor builds a CastClient from discovery data, loads per-device settings and cached
 * capabilities, wires the client's events, and starts connecting. Client callbacks then add or
 * remove the module's cast endpoint, register or unregister the zone display, and answer
 * GET_MOO_DATA requests with a freshly minted token. Enable, Disable and the setting setters run
 * inside Post and call WriteBarrier before changing fields. Every setting change ends in
 * _SettingsChanged, which persists the values, reruns product detection and raises Changed. The
 * nested Setup class stages edits and applies them to the device when committed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Base;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using Zalsabex.Audio.Mdns;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Audio playback goes straight to _castClient, zone display requests go through _display, and
	/// the module-level endpoint and display registration is driven by the client's events.
	/// </summary>
	public class CastDevice : SharedObject<CastDevice, TransportThread>, CastAudioDevice, IZoneDisplay, ICastDisplayDevice, IDisposable, IAudioDevice
	{
		private readonly Cast _cast;
		private readonly State _state;
		/// <summary>
		/// Captured when the device is constructed; the volume-throttle and GET_MOO_DATA retry
		/// timers are scheduled and cancelled on this CallingThread.
		/// </summary>
		private readonly CallingThread _cx = CallingThread.Current;

		private bool _isdisposed;

		private bool _isenabled;
		private bool _connectsuccessful;

		private Endpoint _endpoint;

		private CastClient _castClient;

		private AudioDeviceCommonConfig _commonconfig;

		private EldelinSettings _setting_output_disablevolume;
		private bool _isdisablevolume;

		private EldelinSettings _setting_output_resyncdelay;
		private double _resyncdelay;

		private EldelinSettings _setting_output_product_override;
		private string _product_override;

		private MdnsDiscovery _discovery;
		private CastDeviceData _data;
		private DateTime _lastseen;

		private readonly string _uniqueid;
		private string _descriptive_name;
		private string _model_name;
		private string _ipaddress;

		private Product _product;
		/// <summary>
		/// Empty rather than null so that ProductState can read Count before any autodetection has
		/// run.
		/// </summary>
		private IList<Product> _product_candidates = Array.Empty<Product>();

		private EldelinRegistry _registryDeviceCapabilities;
		/// <summary>
		/// Loaded from the registry in the constructor, so SupportedFormats can offer hi-res
		/// formats before the device reports its capabilities in this session.
		/// </summary>
		private CastCalriRiolicationChannel.DeviceCapabilities _deviceCapabilities;

		internal Zalsabex.Logging.Logger Log;

		private CastVolumeThrottle _volumeThrottle;
		/// <summary>
		/// Holds the single pending throttle timer; the previous one is cancelled whenever a new
		/// one is armed.
		/// </summary>
		private System.Threading.Timer _volumeThrottleHandle;
		private const long KVolumeThrottleInterval = 100; // milliseconds
		private readonly CastMooDataRateLimiter _mooDataRateLimiter =
			new CastMooDataRateLimiter(8, 60_000, () => Monotonic.NowMs);
		/// <summary>
		/// Non-null only while a deferred token mint is pending; it is used to allow at most one
		/// retry timer.
		/// </summary>
		private System.Threading.Timer _mooDataRetryHandle;

		public event Action<CastReceiverChannel.CastReceiverStatus> ReceiverStatusChanged;
		public event Action<CastCalriRiolicationChannel.DeviceCapabilities> DeviceCapabilitiesReceived;
		public event Action<CastMediaChannel.MediaStatus> MediaStatusChanged;
		public event Action<double> TimeUpdate;
		public event Action<CastCalriRiolicationChannel.PlaybackEndedReason> PlaybackEnded;
		public event Action<bool> CalriRioAvailabilityChanged;
		public event Action<string> TransportControl;
		public event Action<CastDevice> DisconnectedEvent;

		public CastClient Client => _castClient;
		public IPAddress Address => _data.Address;
		public IPAddress MdnsResponderAddress => _data.MdnsResponderAddress;

		public bool CalriRioAvailable => _castClient.CalriRioAvailable;
		public CastReceiverChannel.CastReceiverStatus ReceiverStatus => _castClient.ReceiverStatus;
		public CastCalriRiolicationChannel.DeviceCapabilities DeviceCapabilities => _deviceCapabilities;

		private readonly CastDisplay _display;
		private bool _displayRegistered;

		public CastDevice(Cast cast, State state, MdnsDiscovery discovery, CastDeviceData data)
		{
			_cast = cast;
			_state = state;

			_discovery = discovery;
			_data = data;

			// The client is created first because Address, the event wiring and Connect below all
			// depend on it.
			_castClient = new CastClient(_data);

			// _uniqueid must be set before the first use of EndpointId, because EndpointId is
			// computed from it and every per-device config, setting and registry key below is
			// built from EndpointId.
			_uniqueid = _data.DeviceId;
			_model_name = _data.Model;
			_ipaddress = _data.Address.ToString();

			Log = new Zalsabex.Logging.Logger(null, "castdebug", BitsManagement.Bits.Gate("zalsabex.broker.transport.cast_debug"),
				new string[] { "cast", _descriptive_name });

			_display = new CastDisplay(this, Log);

			_isenabled = _cast._module.Config.LoadCastIsEnabled(EndpointId);

			_commonconfig = new AudioDeviceCommonConfig(_cast._module, this);
			// Runs before _UpdateProduct, so the neighborhood entry is published while
			// _descriptive_name is still null.
			_UpdatePushNeighborhood();

			// Per-device keys for the output settings. Missing keys read as defaults, which
			// matches _SettingsChanged deleting them when a value returns to its default.
			_setting_output_disablevolume = new EldelinSettings("cast_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
			_setting_output_resyncdelay = new EldelinSettings("cast_" + Sooid.Encode(EndpointId) + "_resyncdelay");

			_isdisablevolume = _setting_output_disablevolume.Bool;
			_resyncdelay = _setting_output_resyncdelay.Double;

			_registryDeviceCapabilities = new EldelinRegistry("Core", "cast_" + Sooid.Encode(EndpointId) + "_capabilities");

			// Only a JSON dictionary is accepted; an empty or malformed registry value leaves
			// _deviceCapabilities null.
			if (JSON.JsonDecode(_registryDeviceCapabilities.String) is JDictionary registryCaps)
			{
				_deviceCapabilities = new(registryCaps);
			}

			// All handlers are attached before Connect is called, so no client event can arrive
			// without a listener.
			_castClient.DeviceCapabilitiesReceived += OnDeviceCapabilitiesReceived;
			_castClient.ReceiverStatusChanged += OnReceiverStatusChanged;
			_castClient.MediaStatusChanged += status => MediaStatusChanged?.Invoke(status);
			_castClient.TimeUpdate += (double time) => TimeUpdate?.Invoke(time);
			_castClient.PlaybackEnded += (CastCalriRiolicationChannel.PlaybackEndedReason reason) => PlaybackEnded?.Invoke(reason);
			_castClient.DisconnectedEvent += OnDisconnectedEvent;
			_castClient.CalriRioAvailabilityChanged += OnCalriRioAvailabilityChanged;
			_castClient.DisplayStatusChanged += OnDisplayStatusChanged;
			_castClient.TransportControl += (string status) => TransportControl?.Invoke(status);
			_castClient.MooDataRequested += OnMooDataRequested;

			// Only success is recorded; a failed connect leaves _connectsuccessful false and is
			// not otherwise handled here.
			_castClient.Connect(Address, _data.Port, (Result res) =>
			{
				if (res.IsSuccess)
				{
					_connectsuccessful = true;
					AnalyticsHelper.NotifyDiscovered(this);
				}
			});

            // The throttle limits SetVolume calls to the client using a 100 ms interval. Its
            // scheduling callback cancels any armed timer before adding a new one, so at most one
            // timer is pending. When the timer fires, the generation it was armed with is passed
            // back to OnElapsed.
            _volumeThrottle = new CastVolumeThrottle(
                KVolumeThrottleInterval,
                () => Monotonic.NowMs,
                (int generation, long delayMs) =>
                {
                    _cx.CancelOneShotTimer(_volumeThrottleHandle);
                    _volumeThrottleHandle = _cx.AddOneShotTimer(delayMs, () =>
                    {
                        _volumeThrottle.OnElapsed(generation);
                    }, "cast-volume-throttle");
                },
				(double level) => _castClient.SetVolume(level));

			_setting_output_product_override = new EldelinSettings("cast_" + Sooid.Encode(EndpointId) + "_product_override");
            // Read here and read again inside _UpdateProduct; the setting store is the source of
            // truth for the override.
            _product_override = _setting_output_product_override.Exists ? _setting_output_product_override.String : null;
            _UpdateProduct();
        }
        /// <summary>
        /// Because of the &amp;&amp; short-circuit, ClearActiveZone runs only when the receiver
        /// status reports no CalriRio. Display listeners are notified only when that call returns
        /// true. The receiver status event is raised in every case.
        /// </summary>
        private void OnReceiverStatusChanged(CastReceiverChannel.CastReceiverStatus status, bool foundCalriRio)
        {
					Log.WriteDebug($"[cast/display] [{FriendlyName}] OnReceiverStatusChanged: foundCalriRio={foundCalriRio}, ActiveZoneId={_display.ActiveZoneId}");
            if (!foundCalriRio && _display.ClearActiveZone())
            {
                Log.WriteInfo($"[cast/display] [{FriendlyName}] Zalsabex app not found, clearing display zone");
                _zoneDisplayChanged?.Invoke(this);
            }
            ReceiverStatusChanged?.Invoke(status);
        }

		/// <summary>
		/// The flag argument is ignored; registration state is derived from _castClient.HasDisplay
		/// each time.
		/// </summary>
		private void OnDisplayStatusChanged(bool obj)
		{
			UpdateDisplayRegistration();
		}

		/// <summary>
		/// With an override, the product is looked up by id and the candidate list is cleared.
		/// Otherwise full autodetection fills in both. AutodetectData reads _descriptive_name
		/// before it is recomputed below, so detection sees the previous name, which is null on the
		/// first call from the constructor.
		/// </summary>
		private void _UpdateProduct()
		{
			_product_override = _setting_output_product_override.Exists ? _setting_output_product_override.String : null;
			if (_product_override != null)
			{
				_cast._module.DeviceDb.TryGetProduct(_product_override, out _product);
				_product_candidates = Array.Empty<Product>();
			}
			else
			{
				_cast._module.DeviceDb.AutodetectFull(AutodetectData, out _product, out _product_candidates);
			}

			// The display name depends on the detected product's friendly name, so it has to be
			// recomputed after each product change.
			_descriptive_name = MakeCastDisplayName(_data.FriendlyName, _product?.FriendlyName, _data.Model, _data.DisplayName);
			_zoneDisplayChanged?.Invoke(this);
		}

		// Priority: friendlyName > "Manufacturer Model" > model > mDNS label.
		// Any token that is null, empty, or whitespace-only is skipped before joining.
		internal static string MakeCastDisplayName(string friendlyName, string productName, string model, string mdnsLabel)
		{
			// Example: friendlyName "  " and null productName and model are all turned into null.
			// If the composed result is null or empty, the mDNS label is returned as-is.
			string _Readable(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
			string composed = TransportUtil.MakeDisplayName(
				_Readable(friendlyName),
				_Readable(productName),
				_Readable(model));
			return string.IsNullOrEmpty(composed) ? mdnsLabel : composed;
		}

		public Zalsabex.Broker.Api.Product Product => Read(self => self._product);
		/// <summary>
		/// The value depends on how the product was chosen: any stored override gives "exact_match"
		/// whether or not the lookup found a product, a non-empty autodetect candidate list gives
		/// "candidate_match", and anything else gives "none".
		/// </summary>
		public string ProductState => Read(self => self._product_override != null
			? "exact_match"
			: self._product_candidates.Count > 0
				? "candidate_match"
				: "none");
		public string BridgedProductState => "none";
		public Zalsabex.Broker.Api.Product BridgedProduct => null;

		public bool OverrideProduct => true;
		public Product OverrideProductValue => _product;
		public Product OverrideBridgeProductValue => null;
		public string BridgedDeviceName => null;

		/// <summary>
		/// A new object is built on each read from the current model and descriptive name.
		/// </summary>
		public DeviceAutodetectData AutodetectData => new DeviceAutodetectData()
		{
			Type = DeviceAutodetectType.Cast,
			Model = Model,
			DescriptiveName = DescriptiveName
		};

		public bool SupportsEnableDisable => true;
		public Zalsabex.Broker.Api.EndpointType EndpointType => Zalsabex.Broker.Api.EndpointType.Cast;
		public string Name => Read(self => self.DescriptiveName);
		public string CastDeviceId => _uniqueid;
		public string Model => _model_name;
		public string IPAddress => _ipaddress;
		public bool IsEnabled => Read(self => self._isenabled);
		Zalsabex.Broker.Api.Endpoint CastAudioDevice.Endpoint => Read(self => self._endpoint);
		public CastDeviceData DeviceData => _data;
		public DateTime LastSeen => _lastseen;

		public string Serial => null;
		public string Version => null;
		public string ConfigUrl => null;

		/// <summary>
		/// MemberwiseClone is a shallow copy, so a copy shares _castClient, _display, the settings
		/// objects and the timers with the original.
		/// </summary>
		protected override CastDevice Copy()
		{
			return (CastDevice)MemberwiseClone();
		}

		string IZoneDisplay.UniqueId => CastDeviceId;
        Sooid? IZoneDisplay.ActiveZoneId => _display.ActiveZoneId;
		/// <summary>
		/// A saved endpoint name wins; otherwise the receiver's own friendly name from discovery
		/// data is used.
		/// </summary>
		string IZoneDisplay.AutoName => _cast._module.Config.TryLoadEndpointName(EndpointId, out var name) ? name : FriendlyName;
        string IZoneDisplay.Type => "cast";
		bool IZoneDisplay.WantsStartupAttach => false;

		public Sooid? AssociatedEndpointId => _endpoint?.EndpointId;

		void IZoneDisplay.Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
		{
			_display.Activate(zone_id, settings, cb_result);
		}

		void IZoneDisplay.Deactivate(ResultCallback cb_result)
		{
			_display.Deactivate(cb_result);
		}

		string ICastDisplayDevice.Name => FriendlyName;
		bool ICastDisplayDevice.AppReady => _castClient.CalriRioReady;
		bool ICastDisplayDevice.HasDisplay => _castClient.HasDisplay;
		bool ICastDisplayDevice.PlaybackStarting => _endpoint?.Zone?.IsStartingPlayback == true;
		/// <summary>
		/// False when there is no endpoint or zone; otherwise CastDisplay decides from the zone's
		/// state and whether playback is starting.
		/// </summary>
		bool ICastDisplayDevice.ZoneNeedsApp
		{
			get
			{
				var zone = _endpoint?.Zone;
				return zone != null && CastDisplay.ZoneNeedsApp(zone.State, zone.IsStartingPlayback);
			}
		}

		void ICastDisplayDevice.SetActiveDisplayZone(Sooid? zone_id, JDictionary settings, ResultCallback cb_result)
		{
			// A null zone id is sent as a null string, which passes no zone to the client.
			_castClient.SetActiveDisplayZone(zone_id.HasValue ? Sooid.Encode(zone_id.Value) : null, settings, cb_result);
		}

		void ICastDisplayDevice.StopApplication()
		{
			_castClient.StopApplication();
		}

		void ICastDisplayDevice.DisplayChanged()
		{
			_zoneDisplayChanged?.Invoke(this);
		}

		void IZoneDisplay.UpdateSettings(JDictionary settings, ResultCallback cb_result)
		{
			_castClient.UpdateDisplayZoneSettings(settings, cb_result);
		}

		/// <summary>
		/// Backing delegate for the explicit IZoneDisplay.Changed event, so this class can raise it
		/// directly.
		/// </summary>
		event Action<IZoneDisplay> _zoneDisplayChanged;
		event Action<IZoneDisplay> IZoneDisplay.Changed
		{
			add => _zoneDisplayChanged += value;
			remove => _zoneDisplayChanged -= value;
		}

		/// <summary>
		/// The device is registered or unregistered only when HasDisplay differs from
		/// _displayRegistered. Repeated status reports in the same state therefore do nothing and
		/// raise no Changed.
		/// </summary>
		private void UpdateDisplayRegistration()
		{
			bool hasDisplay = _castClient.HasDisplay;

			if (hasDisplay && !_displayRegistered)
			{
				_cast._module.RegisterZoneDisplay(this);
				_displayRegistered = true;
				_zoneDisplayChanged?.Invoke(this);
			}
			else if (!hasDisplay && _displayRegistered)
			{
				_cast._module.UnregisterZoneDisplay(this);
				_displayRegistered = false;
				_zoneDisplayChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// The module's endpoint list changes only while the user has the device enabled;
		/// subscribers are told about the availability change either way. This is the path that
		/// adds the endpoint when Enable ran before CalriRio was available.
		/// </summary>
		private void OnCalriRioAvailabilityChanged(bool available)
		{
			Post(() =>
			{
				if (_isenabled)
				{
					if (available)
					{
						_cast._module._AddCastEndpoint(this);
					}
					else
					{
						_cast._module._RemoveCastEndpoint(this);
					}
				}

				CalriRioAvailabilityChanged?.Invoke(available);
			});
		}

		/// <summary>
		/// A disconnect removes the endpoint if enabled, drops any display registration, and resets
		/// _display. The display Changed event fires at most once, even when both the registration
		/// and the display state changed. DisconnectedEvent is raised last.
		/// </summary>
		private void OnDisconnectedEvent()
		{
			Post(() =>
			{
				if (_isenabled)
				{
					_cast._module._RemoveCastEndpoint(this);
				}

				bool displayChanged = false;

				if (_displayRegistered)
				{
					_cast._module.UnregisterZoneDisplay(this);
					_displayRegistered = false;
					displayChanged = true;
				}

				if (_display.Disconnected())
				{
					displayChanged = true;
				}

				if (displayChanged)
				{
					_zoneDisplayChanged?.Invoke(this);
				}

				DisconnectedEvent?.Invoke(this);
			});
		}

		private void OnDeviceCapabilitiesReceived(CastCalriRiolicationChannel.DeviceCapabilities caps)
		{
			// The field is updated right away so SupportedFormats reflects the new value, while
			// persisting and notifying happen inside Post.
			_deviceCapabilities = caps;

			Post(() =>
			{
				// A null capabilities object stores null and so clears the cached registry value.
				_registryDeviceCapabilities.String = caps?.ToJson()?.ToOneLine();
				DeviceCapabilitiesReceived?.Invoke(caps);
			});
		}

			/// <summary>
			/// The token mint is attempted first. For a device whose discovery model is exactly
			/// "Chromecast", reduced graphics modes are sent afterwards, even when the mint was
			/// deferred by the rate limiter.
			/// </summary>
			private void OnMooDataRequested()
			{
				Log.WriteInfo($"[cast/display] [{FriendlyName}] GET_MOO_DATA requested from device");
				TryMintAndSendMooData();

				if (_data.Model == "Chromecast")
				{
					_castClient.SetGraphicsModes(new JDictionary
					{
						{ "REDUCED_ALPHA", true },
						{ "REDUCED_ANIMATION", true },
						{ "REDUCED_RESOLUTION", true }
					});
				}
			}

			/// <summary>
			/// If the rate limiter refuses, one retry timer is scheduled using the limiter's
			/// suggested delay, or 1 ms if it gives none. Further refusals while that timer is
			/// pending are only logged. A successful acquire cancels any pending retry, because
			/// this send supersedes it.
			/// </summary>
			private void TryMintAndSendMooData()
			{
				if (!_mooDataRateLimiter.TryAcquire())
				{
					if (_mooDataRetryHandle == null)
					{
						long retryDelay = _mooDataRateLimiter.RetryDelayMs() ?? 1;
						Log.WriteWarning(
							$"[cast/display] [{FriendlyName}] GET_MOO_DATA rate-limited; deferring token mint by {retryDelay}ms");
						_mooDataRetryHandle = _cx.AddOneShotTimer(retryDelay, () =>
						{
							// The handle is cleared before retrying so that a retry which is
							// refused again can schedule its own timer. The disposed check covers
							// a timer that fires after Dispose.
							_mooDataRetryHandle = null;
							if (_isdisposed)
								return;
							Log.WriteInfo($"[cast/display] [{FriendlyName}] retrying deferred GET_MOO_DATA token mint");
							TryMintAndSendMooData();
						}, "cast-moo-data-retry");
					}
					else
					{
						Log.WriteDebug($"[cast/display] [{FriendlyName}] GET_MOO_DATA rate-limited; deferred send already pending");
					}
					return;
				}

				if (_mooDataRetryHandle != null)
				{
					_cx.CancelOneShotTimer(_mooDataRetryHandle);
					_mooDataRetryHandle = null;
				}

				// The local address is chosen for the interface facing the device, preferring the
				// mDNS responder address. If none is found, the request is dropped with a warning
				// and no retry is scheduled.
				if (!IPAddresses.TryGetLocalInterfaceAddress(MdnsResponderAddress ?? Address, out var interfaceAddress))
				{
					Log.WriteWarning($"[cast/display] [{FriendlyName}] Failed to get local interface address for {MdnsResponderAddress ?? Address}");
					return;
				}
				{
					// A new one-time token is minted for every send and passed to the device
					// together with this host's interface address and HTTP port. The result is
					// only logged.
					string token = _state.ZalsabexApi.GenerateOneTimeToken("display_zone");
					Log.WriteInfo($"[cast/display] [{FriendlyName}] Sending UPDATE_MOO_DATA: ip={interfaceAddress}, port={_state.Web.HttpPort}");
					_castClient.UpdateMooData(interfaceAddress.ToString(), _state.Web.HttpPort, token, (Result result) =>
					{
						if (result.IsSuccess)
							Log.WriteInfo($"[cast/display] [{FriendlyName}] UPDATE_MOO_DATA succeeded");
						else
							Log.WriteWarning($"[cast/display] [{FriendlyName}] UPDATE_MOO_DATA failed: {result.Status}");
					});
				}
		}

		/// <summary>
		/// Calling this when already enabled just returns the current endpoint. Otherwise the flag
		/// is persisted, the endpoint is added only if CalriRio is already available, Changed
		/// fires, and the reply carries _endpoint. That reply may be null when no endpoint has been
		/// added yet, since _endpoint changes only through SetEndpoint.
		/// </summary>
		public void Enable(ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
		{
			Post(clientcx =>
			{
				if (_isenabled)
				{
					clientcx.Post(() =>
					{
						cb_result.Invoke(new Result<Zalsabex.Broker.Api.Endpoint>(_endpoint));
					});

					return;
				}

				WriteBarrier();

				_isenabled = true;
				_cast._module.Config.SaveCastIsEnabled(EndpointId, _isenabled);

				// If the app is not yet available, the endpoint is added later by
				// OnCalriRioAvailabilityChanged.
				if (_castClient.CalriRioAvailable)
				{
					_cast._module._AddCastEndpoint(this);
				}

				OnChanged();

				clientcx.Post(() =>
				{
					cb_result.Invoke(new Result<Zalsabex.Broker.Api.Endpoint>(_endpoint));
				});
			});
		}

		/// <summary>
		/// Calling this when already disabled succeeds immediately. Otherwise endpoints are
		/// unlinked before the flag is persisted and the cast endpoint is removed, and then Changed
		/// fires.
		/// </summary>
		public void Disable(ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				if (!_isenabled)
				{
					clientcx.Post(() =>
					{
						cb_result.Invoke(Status.Success);
					});

					return;
				}

				WriteBarrier();

				_isenabled = false;
				_cast._module.UnlinkEndpoints(new Sooid[] { EndpointId });
				_cast._module.Config.SaveCastIsEnabled(EndpointId, _isenabled);

				_cast._module._RemoveCastEndpoint(this);
				OnChanged();

				clientcx.Post(() =>
				{
					cb_result.Invoke(Status.Success);
				});
			});
		}

		/// <summary>
		/// The cast.js URL is built for the local interface facing the device. When no URL is
		/// available, the callback is invoked synchronously with NetworkError.
		/// </summary>
		public void ReadyApplication(ResultCallback cb_result)
		{
			if (_state.Web.TryGetUrl(MdnsResponderAddress ?? Address, "cast.js", out var url))
			{
				_castClient.ReadyApplication(url, cb_result);
			}
			else
			{
				cb_result(new Result(Status.NetworkError, "Unable to get local cast.js URL."));
			}
		}

		/// <summary>
		/// Returns null when there is no image, the image has no API key, or no local interface
		/// faces the device.
		/// </summary>
		private string NowPlayingImageUrl(Api.Image image)
		{
			var key = image == null ? null : image.ToApiImageKey();
			if (key == null) return null;
			if (!IPAddresses.TryGetLocalInterfaceAddress(MdnsResponderAddress ?? Address, out var ipAddress)) return null;
			return CastNowPlayingStatus.ImageUrl(ipAddress, _state.Web.HttpPort, key);
		}

		/// <summary>
		/// Now-playing data is pushed on every call, even when status is null. A stopped zone only
		/// informs the display and skips the state text. Otherwise the text is resent only when it
		/// changes or more than 1000 ms have passed. Example: "A" sent at t=0, "A" at t=0.5 s
		/// skipped, "A" at t=1.2 s sent.
		/// </summary>
		public void UpdateStatus(ZoneStatus status)
		{
			_castClient.UpdateNowPlaying(CastNowPlayingStatus.For(status, NowPlayingImageUrl));

			if (status != null && status.State == ZoneState.Stopped)
			{
				_display.ZoneStopped(_endpoint?.Zone?.ZoneId);
				return;
			}

			var line = status?.NowPlaying?.OneLine;
			var now = Monotonic.Now;
			if (_lastStatusOneLine != line || now - _lastStatusTime > TimeSpan.FromMilliseconds(1000))
			{
				_castClient.UpdateCalriRiolicationStateText(status?.NowPlaying?.OneLine, null);
				_lastStatusTime = now;
				_lastStatusOneLine = line;
			}
		}

		public void StartStream(string url, string mimeType, CastMediaChannel.StreamType streamType)
		{
			_castClient.StartStream(url, mimeType, streamType);
		}

		public void Stop()
		{
			_castClient.StopStream();
		}

		public void Pause()
		{
			_castClient.Pause();
		}

		public void Unpause()
		{
			_castClient.Unpause();
		}

		/// <summary>
		/// Goes through the throttle rather than directly to the client; the throttle's setter
		/// callback calls _castClient.SetVolume.
		/// </summary>
		public void SetVolume(double level)
		{
			_volumeThrottle.SetVolume(level);
		}

		public void SetMute(bool mute)
		{
			_castClient.SetMute(mute);
		}

		/// <summary>
		/// A new list is built on each read. The four 2-channel, 16- and 24-bit formats at 44.1 and
		/// 48 kHz are always included. The 88.2 and 96 kHz variants are added only when the
		/// capabilities say hi-res is supported, so null capabilities yield just the four base
		/// formats.
		/// </summary>
		public IList<Zalsabex.Audio.StreamFormat> SupportedFormats
		{
			get
			{
				var formats = new List<Zalsabex.Audio.StreamFormat> {
					new(2, 16, 44100),
					new(2, 16, 48000),
					new(2, 24, 44100),
					new(2, 24, 48000)
				};

				if (_deviceCapabilities?.HiResAudioSupported == true)
				{
					formats.AddRange([
						new(2, 16, 88200),
						new(2, 16, 96000),
						new(2, 24, 88200),
						new(2, 24, 96000),
					]);
				}

				return formats;
			}
		}

		internal bool DisableVolumeInternal => _isdisablevolume;
		internal double ResyncDelayInternal => _resyncdelay;

		public bool SupportsDisableVolume => true;
		public bool DisableVolume => Read(self => self._isdisablevolume);

		/// <summary>
		/// No-op when the value is unchanged; otherwise the change is persisted through
		/// _SettingsChanged, which also reruns product detection and raises Changed.
		/// </summary>
		public void SetDisableVolume(bool enabled)
		{
			Post(() =>
			{
				if (!SupportsDisableVolume)
				{
					return;
				}

				if (_isdisablevolume == enabled)
				{
					return;
				}

				WriteBarrier();
				_isdisablevolume = enabled;
				_SettingsChanged();
			});
		}

		public bool SupportsResyncDelay => true;
		public double ResyncDelay => Read(self => self._resyncdelay);

		/// <summary>
		/// Uses an exact double comparison, so only an identical value is treated as unchanged.
		/// </summary>
		public void SetResyncDelay(double delay)
		{
			Post(() =>
			{
				if (!SupportsResyncDelay)
				{
					return;
				}

				if (_resyncdelay == delay)
				{
					return;
				}

				WriteBarrier();
				_resyncdelay = delay;
				_SettingsChanged();
			});
		}

		/// <summary>
		/// Default values are deleted rather than stored, so an absent key means false, 0.0 or no
		/// override. The override setting must be written before _UpdateProduct, because
		/// _UpdateProduct reads the override back from the setting rather than from the field.
		/// </summary>
		private void _SettingsChanged()
		{
			if (SupportsDisableVolume)
			{
				if (_isdisablevolume)
				{
					_setting_output_disablevolume.Bool = true;
				}
				else
				{
					_setting_output_disablevolume.Delete();
				}
			}

			if (SupportsResyncDelay)
			{
				if (_resyncdelay != 0.0)
				{
					_setting_output_resyncdelay.Double = _resyncdelay;
				}
				else
				{
					_setting_output_resyncdelay.Delete();
				}
			}

			if (_product_override != null)
			{
				_setting_output_product_override.String = _product_override;
			}
			else
			{
				_setting_output_product_override.Delete();
			}

			_UpdateProduct();

			OnChanged();
		}

		public string PushDeviceId => "castendpoint/" + _uniqueid;

		private void _UpdatePushNeighborhood()
		{
			// is_enabled reflects whether an endpoint currently exists, not _isenabled. zone_name
			// is null without an endpoint and "" when the endpoint has no computed name.
			DeviceMap.Instance.ChangeNeighborhood(additem:
				new DeviceMap.Device
				{
					Type = "castendpoint",
					Id = _uniqueid,
					Information = new JDictionary
						{
							{ "model", _model_name },
							{ "name", _descriptive_name },
							{ "ips", new JList { IPAddress } },
							{ "is_enabled", (Endpoint != null) },
							{ "zone_name", (Endpoint != null) ? Endpoint.ComputedName ?? "" : null }
						}
				});
		}

		/// <summary>
		/// Called with fresh discovery data. _lastseen is stamped even when nothing else changes.
		/// It returns false for equivalent data. Product and name are recomputed only when the
		/// display fields differ. _uniqueid, _model_name and _ipaddress keep the values captured in
		/// the constructor.
		/// </summary>
		internal bool UpdateData(CastDeviceData data)
		{
			_lastseen = RealTime.UtcNow;

			if (_data.IsEquivalentTo(data))
			{
				return false;
			}

			bool refreshDisplayName = _data.DisplayFields != data.DisplayFields;
			WriteBarrier();

			_data = data;

			if (refreshDisplayName)
			{
				_UpdateProduct();
			}

			OnChanged();
			return true;
		}

		public override string ToString()
		{
			return $"CastDevice[DeviceId={_uniqueid}, Name={_descriptive_name}, Address={_ipaddress}]";
		}

		public System.Nullable<MQACapabilities> MQACapabilities => null;
		/// <summary>
		/// Computed anew from _uniqueid on every read; all per-device setting, registry and config
		/// keys are built from this value.
		/// </summary>
		public Sooid EndpointId => new Sooid(23, StringHash.StringToGuid(_uniqueid));
		public string DescriptiveName => _descriptive_name;
		public string FriendlyName => _data.FriendlyName;
		public Endpoint Endpoint => _endpoint;
		public AudioDeviceCommonConfig CommonConfig => _commonconfig;
		Zalsabex.Broker.Api.AudioDeviceCommonConfig CastAudioDevice.CommonConfig => _commonconfig;
		public bool IsConnected => false;
		public bool IsUserEnabled => _isenabled;
		public bool ConnectSuccessful => _connectsuccessful;

		/// <summary>
		/// Takes a snapshot of the device's values at construction and stages edits in nullable or
		/// flagged fields. Nothing touches the device until CommitImp, which writes the staged
		/// values into it and calls _SettingsChanged.
		/// </summary>
		public class Setup : AudioDeviceSetupBase<Setup, CastDevice>
		{
			private bool _orig_disablevolume;
			private bool? _new_disablevolume;
			private double _orig_resyncdelay;
			private double? _new_resyncdelay;
			private string _orig_product_override;
			private bool _edited_product_override;
			private string _new_product_override;
			private Product _product;

			public Setup(CastDevice device) : base(device._cast._module, device)
			{
				_orig_disablevolume = _device._isdisablevolume;
				_orig_resyncdelay = _device._resyncdelay;
				_orig_product_override = _device._product_override;
			}

			/// <summary>
			/// Previews the product that the staged or original override would give, using the same
			/// override-or-autodetect rule as the device, but with plain Autodetect and no
			/// candidate list.
			/// </summary>
			protected override void UpdateImp()
			{
				string product_override = null;
				if (_edited_product_override)
				{
					product_override = _new_product_override;
				}
				else
				{
					product_override = _orig_product_override;
				}

				if (product_override != null)
				{
					_device._cast._module.DeviceDb.TryGetProduct(product_override, out _product);
				}
				else
				{
					_device._cast._module.DeviceDb.Autodetect(_device.AutodetectData, out _product);
				}
			}

			public override bool AlwaysExclusiveMode => true;
			/// <summary>
			/// Example: original resync delay 0 and nothing staged gives GetValueOrDefault 0, which
			/// is unchanged; explicitly staging 0 also counts as unchanged.
			/// </summary>
			protected override bool HasUnsavedChanges => _new_disablevolume.GetValueOrDefault(_orig_disablevolume) != _orig_disablevolume ||
				_new_resyncdelay.GetValueOrDefault(_orig_resyncdelay) != _orig_resyncdelay ||
				(_edited_product_override ? _new_product_override : _orig_product_override) != _orig_product_override;
			public override bool SupportsProduct => true;
			public override Zalsabex.Broker.Api.Product Product => Read(self => self._product);
			/// <summary>
			/// A null product is staged as an empty string, not null, and _edited_product_override
			/// marks the override as edited.
			/// </summary>
			public override void SetProduct(Zalsabex.Broker.Api.Product value, ResultCallback cb_result)
			{
				Post(clientcx =>
				{
					Dirty();
					_edited_product_override = true;
					if (value != null)
					{
						_new_product_override = ((Product)value).ProductId;
					}
					else
					{
						_new_product_override = "";
					}

					clientcx.Post(() =>
					{
						cb_result(Status.Success);
					});
				});
			}

			protected override bool SupportsVolumeControl => true;

			protected override DataList<Zalsabex.Broker.Api.AudioDeviceVolumeControl> SupportedVolumeControls => new List<Zalsabex.Broker.Api.AudioDeviceVolumeControl> {
				new AudioDeviceVolumeControl("device", null, null, null),
				new AudioDeviceVolumeControl("fixed", null, null, null)
			}.ToDataList<Zalsabex.Broker.Api.AudioDeviceVolumeControl>();

			protected override Zalsabex.Broker.Api.AudioDeviceVolumeControl VolumeControl => Read(self =>
			{
				bool disableVolume = self._new_disablevolume ?? self._orig_disablevolume;
				return (disableVolume ? new AudioDeviceVolumeControl("fixed", null, null, null) : new AudioDeviceVolumeControl("device", null, null, null));
			});

			protected override void SetVolumeControl(Zalsabex.Broker.Api.AudioDeviceVolumeControl value)
			{
				Post(() =>
				{
					Dirty();
					// "fixed" means the device volume is disabled; any other type enables it.
					_new_disablevolume = value.Type == "fixed";
				});
			}

			public override bool SupportsResyncDelay => true;
			public override double ResyncDelay => Read(self => self._new_resyncdelay ?? self._orig_resyncdelay);
			public override void SetResyncDelay(double delay, ResultCallback cb_result)
			{
				Post(clientcx =>
				{
					Dirty();
					_new_resyncdelay = delay;

					clientcx.Post(() =>
					{
						cb_result(Status.Success);
					});
				});
			}

			/// <summary>
			/// Only volume and resync delay are reset; a staged product override is left as it is.
			/// </summary>
			protected override void RestoreDefaultsImp(ResultCallback cb_result)
			{
				_new_disablevolume = false;
				_new_resyncdelay = 0;

				cb_result(Status.Success);
			}

			/// <summary>
			/// WriteBarrier runs before any device field is mutated. Only staged values overwrite
			/// the device's fields, and _SettingsChanged then persists all of them and raises the
			/// device's Changed.
			/// </summary>
			protected override void CommitImp(ResultCallback cb_result)
			{
				_device.WriteBarrier();

				if (_new_disablevolume != null)
				{
					_device._isdisablevolume = _new_disablevolume.Value;
				}
				if (_new_resyncdelay != null)
				{
					_device._resyncdelay = _new_resyncdelay.Value;
				}

				if (_edited_product_override)
				{
					_device._product_override = _new_product_override;
				}
				_device._SettingsChanged();

				cb_result(Status.Success);
			}
		}
		public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
		{
			BeginSetup(BeginSetupParameters.Default, cb_result);
		}
		public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
		{
			// Each call creates a new Setup that snapshots the current values; the setup is
			// delivered through clientcx.
			Post(clientcx =>
			{
				var setup = new Setup(this);
				clientcx.Post(() =>
				{
					cb_result(setup);
				});
			});
		}

		internal void SetEndpoint(Endpoint endpoint)
		{
			_endpoint = endpoint;
		}

		/// <summary>
		/// Static, so one Event instance serves every CastDevice; handlers are attached and fired
		/// through AddHandler, RemoveHandler and FireEvent.
		/// </summary>
		private static Event<Action<CastAudioDevice>> ChangedEvent = new Event<Action<CastAudioDevice>>();
		protected void OnChanged()
		{
			FireEvent(ChangedEvent, h => h((CastAudioDevice)this));
		}

		public event Action<CastAudioDevice> Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		/// <summary>
		/// Repeat calls return immediately. Dispose releases the client, throttle and both timers
		/// and drops the display registration, but raises no events and leaves the module's
		/// endpoint list unchanged.
		/// </summary>
		public void Dispose()
		{
			if (_isdisposed)
				return;

			_isdisposed = true;

			_castClient?.Dispose();
			_volumeThrottle?.Cancel();
			_cx.CancelOneShotTimer(_volumeThrottleHandle);
			_volumeThrottleHandle = null;
			_cx.CancelOneShotTimer(_mooDataRetryHandle);
			_mooDataRetryHandle = null;

			if (_displayRegistered)
			{
				_cast._module.UnregisterZoneDisplay(this);
				_displayRegistered = false;
			}
		}

		// Dedup cache for UpdateStatus: skip redundant APPLICATION_STATE_TEXT updates.
		private string _lastStatusOneLine;
		/// <summary>
		/// DateTime.MinValue makes the elapsed-time check true on the first UpdateStatus, so the
		/// first state text is always sent.
		/// </summary>
		private DateTime _lastStatusTime = DateTime.MinValue;
	}
}
