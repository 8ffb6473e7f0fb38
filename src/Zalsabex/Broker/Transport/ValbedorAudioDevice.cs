/*
 * Models one Valbedor audio device reachable at an address with management, control and clock
 * ports. Connect opens a TCP management client, whose ready, key-stored and key-deleted events
 * keep a mirror of the device's key-value store. That mirror decides which broker the device is
 * paired with, and Pair and Unpair write the pairing key through the same client. Settings and the
 * device-map entry are kept per endpoint id. State changes run through Post, and a WriteBarrier
 * comes before field writes. A closed or failed connection disposes the clients and raises Failed
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.Valbedor;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex;
using Zalsabex;
using Eldelin;
using Zalsabex.Broker.Audio;
using Eldelin.IPNP;

namespace Zalsabex.Broker.Transport {
	/// <summary>
	/// Copy uses MemberwiseClone, so fields are copied shallowly and reference fields such as
	/// _pairing_callbacks point to the same objects in every copy.
	/// </summary>
	public class ValbedorAudioDevice : SharedObject<ValbedorAudioDevice,TransportThread>, Broker.Api.ValbedorAudioDevice, IDisposable, IAudioDevice, IComparable<ValbedorAudioDevice> {
		#region Common to endpoint and device
		private readonly Module _module;
		private readonly Device _devid;
		private readonly Serial _serial;
		private readonly System.Net.IPAddress _addr;
		private readonly int _managementport;
		private readonly int _controlport;
		private readonly int _clockport;
		private readonly string _model;
		private string _updateversion;
		private string _displayversion;
		private AudioDeviceCommonConfig _commonconfig;

		private string _descname;

		public EndpointType EndpointType {
			get { return EndpointType.Valbedor; }
		}

		public Device DeviceId {
			get { return _devid; }
		}
		public string Serial {
			get { return _serial.ToString (); }
		}

		public System.Net.IPAddress Address {
			get { return _addr; }
		}

		public int ManagementPort {
			get { return _managementport; }
		}

		public int ControlPort {
			get { return _controlport; }
		}

		public int ClockPort {
			get { return _clockport; }
		}

		/// <summary>
		/// Built from the same device guid as EndpointId but with tag 22 instead of 23, so the zone
		/// id and the endpoint id differ only in their tag.
		/// </summary>
		public Sooid ZoneId {
			get { return new Sooid (22, _devid.ToGuid ()); }
		}

		public string InternalModel {
			get {
				return _model;
			}
		}

		internal ValbedorZonePlayerEndpointStreamingClient Streaming {
			get { return _audioendpoint_streaming; }
		}

		internal Zalsabex.Audio.Valbedor.EndpointManagementClient Management {
			get { return _audioendpoint_management; }
		}

		/// <summary>
		/// _descname starts as the model string until ev_audioendpoint_ready derives a better name.
		/// The device map is pushed before any endpoint is set, so the first entry has is_enabled
		/// false and null versions.
		/// </summary>
		public ValbedorAudioDevice (Module module, Device devid, Serial serial, System.Net.IPAddress addr, int managementport, int controlport, int clockport, int protocolversion, string model) {
			_module = module;
			_devid = devid;
			_serial = serial;
			_addr = addr;
			_managementport = managementport;
			_controlport = controlport;
			_clockport = clockport;
			_model = model;
			_descname = model;

			// Unsubscribed in Dispose; the handler only acts once endpoint state exists.
			_module._state.Settings.MachineNameChanged += ev_machinenamechanged;
			_commonconfig = new AudioDeviceCommonConfig (module, this);

			_UpdatePushNeighborhood ();

			// The setting keys embed the encoded EndpointId, so each device keeps its own volume
			// and resync values.
			_setting_output_disablevolume = new EldelinSettings ("valbedor_" + Sooid.Encode (this.EndpointId) + "_isdisablevolume");
			_setting_output_resyncdelay = new EldelinSettings ("valbedor_" + Sooid.Encode (this.EndpointId) + "_resyncdelay");
			_isdisablevolume = _setting_output_disablevolume.Bool;
			_resyncdelay = _setting_output_resyncdelay.Double;
		}

		private Product _product;
		public Api.Product Product {
			get { return Read (self => self._product); }
		}

		public string ProductState {
			// Reports "exact_match" whenever device-database autodetection filled _product in
			// ev_audioendpoint_ready, and "none" otherwise.
			get { return Read (self => self._product != null ? "exact_match" : "none"); }
		}

		public Api.Product BridgedProduct {
			get { return null; }
		}

		public string BridgedProductState {
			get { return "none"; }
		}

		public bool OverrideProduct {
			get { return false; }
		}

		public Product OverrideProductValue {
			get { return null; }
		}
		public Product OverrideBridgeProductValue {
			get { return null; }
		}

		public string BridgedDeviceName {
			get { return null; }
		}

		public DeviceAutodetectData AutodetectData {
			get {
				// DescriptiveName comes from _epstate, which ev_audioendpoint_ready assigns before
				// it calls Autodetect with this data.
				return new DeviceAutodetectData {
					Type = DeviceAutodetectType.Valbedor,
					Vendor = "Valbedor",
					Model = this.InternalModel,
					DescriptiveName = _epstate.DescriptiveName
				};
			}
		}

		/// <summary>
		/// Sorts by display name, and uses DeviceId only to break ties between devices with equal
		/// names.
		/// </summary>
		public int CompareTo (ValbedorAudioDevice other) {
			int ret;
			ret = this.Name.CompareTo (other.Name);
			if (ret != 0) {
				return ret;
			}
			ret = this.DeviceId.CompareTo (other.DeviceId);
			return ret;
		}

		#endregion

		/// <summary>
		/// Returns eight stereo PCM formats: 16 and 24 bit, each at 44100, 48000, 88200 and 96000
		/// Hz. A new array is built on every call.
		/// </summary>
		public IList<StreamFormat> SupportedFormats {
			get {
				return
					new [] {
						new StreamFormat (2, 16, 44100, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 16, 48000, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 16, 88200, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 16, 96000, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 24, 44100, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 24, 48000, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 24, 88200, StreamChannelLayout.Stereo, false),
						new StreamFormat (2, 24, 96000, StreamChannelLayout.Stereo, false)
					};
			}
		}

		/// <summary>
		/// Reads the optional "valbedor" object of the product JSON. For example, renderer true
		/// with decoder absent gives Renderer, both true gives CoreDecoderAndRenderer, and both
		/// false or both absent fall through to null.
		/// </summary>
		public MQACapabilities? MQACapabilities {
			get {
				if (_product != null) {
					var valbedor = _product.Json.GetOptObject ("valbedor");
					if (valbedor != null) {
						var renderer = valbedor.GetOptBool ("has_mqa_renderer");
						var decoder = valbedor.GetOptBool ("has_mqa_decoder");

						if (renderer.HasValue || decoder.HasValue) {
							if ((renderer ?? false) && (decoder ?? false)) {
								return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
							}
							if (renderer ?? false) {
								return Zalsabex.Broker.Transport.MQACapabilities.Renderer;
							}
							if (decoder ?? false) {
								return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoder;
							}
						}
					}
				}
				return null;
			}
		}

		#region Settings
		/// <summary>
		/// Used with a split count of 2, so only the first colon separates broker id from machine
		/// name and any later colons stay in the name.
		/// </summary>
		static readonly char[] _pairingseparators = new char[] { ':' };

		internal bool DisableVolumeInternal {
			get { return _isdisablevolume; }
		}

		internal double ResyncDelayInternal {
			get { return _resyncdelay; }
		}

		public bool SupportsDisableVolume {
			get { return true; }
		}

		public bool DisableVolume {
			get {
				return Read (self => self._isdisablevolume);
			}
		}

		/// <summary>
		/// Runs on the owner thread. An unchanged value returns early, so nothing is persisted and
		/// no Changed event fires.
		/// </summary>
		public void SetDisableVolume (bool enabled) {
			Post (() => {
				if (!SupportsDisableVolume) {
					return;
				}
				if (_isdisablevolume == enabled) {
					return;
				}
				WriteBarrier ();
				_isdisablevolume = enabled;
				_SettingsChanged ();
			});
		}

		public bool SupportsResyncDelay {
			get { return true; }
		}

		public double ResyncDelay {
			get {
				return Read (self => self._resyncdelay);
			}
		}

		/// <summary>
		/// Compares doubles exactly, so only a bit-identical value counts as unchanged.
		/// </summary>
		public void SetResyncDelay (double delay) {
			Post(() => {
				if (!SupportsResyncDelay) {
					return;
				}
				if (_resyncdelay == delay) {
					return;
				}
				WriteBarrier();
				_resyncdelay = delay;
				_SettingsChanged ();
			});
		}

		/// <summary>
		/// Default values are stored as absence: a false disable-volume flag and a resync delay of
		/// 0 delete their keys, while other values are written. Changed then fires.
		/// </summary>
		private void _SettingsChanged () {
			if (SupportsDisableVolume) {
				if (_isdisablevolume) {
					_setting_output_disablevolume.Bool = true;
				} else {
					_setting_output_disablevolume.Delete ();
				}
			}
			if (SupportsResyncDelay) {
				if (_resyncdelay != 0) {
					_setting_output_resyncdelay.Double = _resyncdelay;
				} else {
					_setting_output_resyncdelay.Delete ();
				}
			}
			OnChanged ();
		}
		#endregion

		#region Device Map

		public string PushDeviceId {
			get {
				return "valbedorendpoint/" + ValbedorEndpointId;
			}
		}

		/// <summary>
		/// Publishes model, versions, serial, IP and zone info under type "valbedorendpoint" with
		/// the device guid as id. is_enabled is true only while an Endpoint is set; zone_name is
		/// the endpoint's ComputedName, or "" if that is null, and null without an endpoint. It is
		/// called from the constructor, from UpdateVersions and from SetEndpoint.
		/// </summary>
		void _UpdatePushNeighborhood () {
			var pm = DeviceMap.Instance;

			var endpoint = new DeviceMap.Device {
				Type = "valbedorendpoint",
				Id = ValbedorEndpointId.ToString (),
			};
			endpoint.Information = new JDictionary {
						{ "model", _model},
						{ "display_version", _displayversion},
						{ "update_version", _updateversion},
						{ "serial", _serial.ToString ()},
						{ "ips", new JList { IPAddress.ToString () }},
						{ "is_enabled", this.Endpoint != null},
						{ "zone_name", this.Endpoint != null ? this.Endpoint.ComputedName ?? "" : null},
					};

			pm.ChangeNeighborhood (null, null, null, endpoint, null);
		}

		/// <summary>
		/// A machine-name change reruns _UpdatePairing, which rewrites the stored pairing when this
		/// broker owns it. Before the management client is ready there is no state to check, so the
		/// event is ignored.
		/// </summary>
		private void ev_machinenamechanged (Settings a) {
			Post (() => {
				if (_epstate == null) {
					return;
				}
				_UpdatePairing ();
			});
		}

		#endregion

		#region Endpoint

		private const string PairingKey = "pairing_1";

		protected override ValbedorAudioDevice Copy () {
			return (ValbedorAudioDevice)MemberwiseClone ();
		}

		public Sooid EndpointId {
			get {
				return new Sooid (23, this.ValbedorEndpointId);
			}
		}

		/// <summary>
		/// EndpointId, PushDeviceId and the device-map removal in Dispose all derive from this
		/// guid.
		/// </summary>
		public Guid ValbedorEndpointId {
			get { return _devid.ToGuid (); }
		}

		public string Name {
			get { return Read (self => self._descname); }
		}

		public bool IsPaired {
			get {
				return Read (self => self._pairedbrokerid != null);
			}
		}

		public Guid? PairedBrokerId {
			get {
				return Read (self => self._pairedbrokerid);
			}
		}

		public string PairedBrokerName {
			get {
				return Read (self => self._pairedbrokername);
			}
		}
		private Guid? _pairedbrokerid;
		private string _pairedbrokername;
		/// <summary>
		/// Callbacks queued by Pair. SetEndpoint drains them with the new endpoint, and
		/// NotifyPairingFailed drains them with a status.
		/// </summary>
		private List<ResultCallback<Broker.Api.Endpoint>> _pairing_callbacks = new List<ResultCallback<Broker.Api.Endpoint>> ();
		private Zalsabex.Audio.Valbedor.EndpointManagementClient _audioendpoint_management;
		private ValbedorZonePlayerEndpointStreamingClient _audioendpoint_streaming;
		/// <summary>
		/// Set only by OnFailed. After that, Pair and Unpair answer NetworkError and the Connected
		/// and PairingChanged events are suppressed.
		/// </summary>
		private bool _failed;
		private EndpointState _epstate;

		Broker.Api.Endpoint Broker.Api.ValbedorAudioDevice.Endpoint {
			get { return Read (self => self._endpoint); }
		}

		/// <summary>
		/// Reads the field directly, while the explicit interface property reads it through Read.
		/// </summary>
		public Endpoint Endpoint { get { return _endpoint; } }

		private Endpoint _endpoint;

		public string Model {
			get { return Read (self => self._model); }
		}

		public string IPAddress {
			get { return Read (self => self._addr.ToString ()); }
		}

		public string UpdateVersion {
			get { return Read (self => self._updateversion); }
		}

		public string DisplayVersion {
			get { return Read (self => self._displayversion); }
		}

		public AudioDeviceCommonConfig CommonConfig { get { return _commonconfig; } }
		Zalsabex.Broker.Api.AudioDeviceCommonConfig Broker.Api.ValbedorAudioDevice.CommonConfig {
			get { return _commonconfig; }
		}

		#endregion

		#region Setup
		/// <summary>
		/// True only when the stored pairing names this broker's id; an unpaired device has a null
		/// id and gives false.
		/// </summary>
		public bool IsUserEnabled {
			get { return _pairedbrokerid == _module._state.BrokerId; }
		}

		private EldelinSettings _setting_output_disablevolume;
		private bool _isdisablevolume;
		private EldelinSettings _setting_output_resyncdelay;
		private double _resyncdelay;

		/// <summary>
		/// Stages edits as nullable "new" values next to the originals taken at construction.
		/// CommitImp writes back only the values that were set.
		/// </summary>
		public class Setup : AudioDeviceSetupBase<ValbedorAudioDevice.Setup, ValbedorAudioDevice> {
			bool _orig_disablevolume;
			bool? _new_disablevolume;
			double _orig_resyncdelay;
			double? _new_resyncdelay;

			public Setup (ValbedorAudioDevice device)
				: base (device._module, device) {
				_orig_disablevolume = _device._isdisablevolume;
				_orig_resyncdelay = _device._resyncdelay;
			}

			public override bool AlwaysExclusiveMode {
				get { return true; }
			}

			/// <summary>
			/// Example: an original resync delay of 0 staged to 0.5 counts as unsaved. Staging the
			/// original value again counts as no change.
			/// </summary>
			protected override bool HasUnsavedChanges {
				get {
					return _orig_disablevolume != (_new_disablevolume ?? _orig_disablevolume) ||
						   _orig_resyncdelay != (_new_resyncdelay ?? _orig_resyncdelay);
				}
			}

			protected override bool SupportsVolumeControl {
				get { return true; }
			}

			protected override DataList<Broker.Api.AudioDeviceVolumeControl> SupportedVolumeControls {
				get {
					return new List<Broker.Api.AudioDeviceVolumeControl> {
						new AudioDeviceVolumeControl("device", null, null, null),
						new AudioDeviceVolumeControl("fixed", null, null, null)
					}.ToDataList<Broker.Api.AudioDeviceVolumeControl>();
				}
			}

			/// <summary>
			/// Reports "fixed" when volume control is disabled and "device" otherwise, preferring
			/// the staged value.
			/// </summary>
			protected override Broker.Api.AudioDeviceVolumeControl VolumeControl {
				get {
					return Read(self =>
						(self._new_disablevolume ?? self._orig_disablevolume) ?
						new AudioDeviceVolumeControl("fixed", null, null, null) :
						new AudioDeviceVolumeControl("device", null, null, null));
				}
			}

			/// <summary>
			/// Any type other than "fixed" stages disable-volume as false.
			/// </summary>
			protected override void SetVolumeControl(Broker.Api.AudioDeviceVolumeControl value) {
				this.Dirty();
				_new_disablevolume = value.Type == "fixed";
			}

			public override bool SupportsResyncDelay {
				get { return true; }
			}

			public override double ResyncDelay {
				get { return Read (self => self._new_resyncdelay ?? self._orig_resyncdelay); }
			}

			public override void SetResyncDelay (double delay, ResultCallback cb_result) {
				Post (clientcx => {
					Dirty ();
					_new_resyncdelay = delay;
					clientcx.Post (() => cb_result (Status.Success));
				});
			}

			/// <summary>
			/// Stages "device" volume and a resync delay of 0; nothing reaches the device until
			/// CommitImp.
			/// </summary>
			protected override void RestoreDefaultsImp (ResultCallback cb_result) {
				_new_disablevolume = false;
				_new_resyncdelay = 0;
				cb_result (Status.Success);
			}

			/// <summary>
			/// _SettingsChanged persists the committed values, with defaults deleted, and raises
			/// Changed on the device.
			/// </summary>
			protected override void CommitImp (ResultCallback cb_result) {
				_device.WriteBarrier (false);
				if (_new_disablevolume.HasValue) {
					_device._isdisablevolume = _new_disablevolume.Value;
				}
				if (_new_resyncdelay.HasValue) {
					_device._resyncdelay = _new_resyncdelay.Value;
				}
				_device._SettingsChanged ();
				cb_result (Status.Success);
			}
		}
		#endregion

		#region Connections

		public void BeginSetup (ResultCallback<AudioDeviceSetup> cb_result) {
			BeginSetup (BeginSetupParameters.Default, cb_result);
		}

		/// <summary>
		/// Creates the Setup on the owner thread, so it snapshots the current settings there, then
		/// hands it back through the client context.
		/// </summary>
		public void BeginSetup (BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result) {
			Post (clientcx => {
				var setup = new Setup (this);
				clientcx.Post (() => cb_result (setup));
			});
		}

		/// <summary>
		/// Only a real version change refreshes the device map and raises Changed.
		/// </summary>
		internal void UpdateVersions (string displayversion, string updateversion) {
			if (displayversion != _displayversion || updateversion != _updateversion) {
				WriteBarrier ();
				_displayversion = displayversion;
				_updateversion = updateversion;
				_UpdatePushNeighborhood ();
				OnChanged ();
			}
		}

		/// <summary>
		/// Answers NotFound when the device is unpaired or paired to another broker. Success is
		/// reported once the delete is sent; the pairing fields change only when the KeyDeleted
		/// event reruns _UpdatePairing.
		/// </summary>
		public void Unpair (ResultCallback cb_result) {
			Post(clientcx => {
				if (_failed) {
					clientcx.Post(() => cb_result (Status.NetworkError));
					return;
				}
				if (_pairedbrokerid != _module._state.BrokerId) {
					clientcx.Post(() => cb_result (Status.NotFound));
					return;
				}
				Debug.WriteInfo("[valbedor] Deleting pairing key");
				_audioendpoint_management.DeleteKey(PairingKey);
				clientcx.Post(() => cb_result (Status.Success));
			});
		}

		/// <summary>
		/// If this broker already owns the pairing, it answers with the current endpoint, or
		/// Pending while none is set. Otherwise it replaces the key with "&lt;broker id, 32 hex
		/// digits&gt;:&lt;machine name&gt;" and queues the callback until SetEndpoint or
		/// NotifyPairingFailed answers it.
		/// </summary>
		public void Pair (ResultCallback<Broker.Api.Endpoint> cb_result) {
			Post (clientcx => {
				if (_failed) {
					clientcx.Post(() => cb_result (Status.NetworkError));
					return;
				}
				if (_pairedbrokerid == _module._state.BrokerId) {
					var ep = _endpoint;
					if (ep == null) {
						clientcx.Post(() => cb_result (Status.Pending));
					} else {
						clientcx.Post(() => cb_result (ep));
					}
					return;
				}
				var machinename = _module._state.BrokerId.ToString ("N") + ":" + _module._state.Settings.MachineName;
				Debug.WriteInfo ("[valbedor] Updating pairing to '" + machinename + "'");
				_audioendpoint_management.DeleteKey (PairingKey);
				_audioendpoint_management.StoreKeyValue (PairingKey, machinename);
				_pairing_callbacks.Add (result => clientcx.Post (() => cb_result (result)));
			});
		}

		/// <summary>
		/// Keeps the local key mirror in step with the device and then recomputes pairing.
		/// </summary>
		private void ev_audioendpoint_key_deleted (string key) {
			_epstate.KeyValuePairs.Remove (key);
			_UpdatePairing ();
		}

		private void ev_audioendpoint_key_value_stored (string key, string value) {
			_epstate.KeyValuePairs [key] = value;
			_UpdatePairing ();
		}

		/// <summary>
		/// Every queued Pair caller receives the status, and the list is cleared so each is
		/// answered only once.
		/// </summary>
		internal void NotifyPairingFailed (Status status) {
			foreach (var cb in _pairing_callbacks) {
				cb (status);
			}
			_pairing_callbacks.Clear ();
		}

		/// <summary>
		/// Setting the same endpoint again is a no-op. A null endpoint leaves the queued Pair
		/// callbacks waiting.
		/// </summary>
		internal void SetEndpoint (Endpoint endpoint) {
			if (endpoint == _endpoint) {
				return;
			}
			WriteBarrier ();
			_endpoint = endpoint;
			if (endpoint != null) {
				foreach (var cb in _pairing_callbacks) {
					cb (endpoint);
				}
				_pairing_callbacks.Clear ();
			}

			_UpdatePushNeighborhood ();
			OnChanged ();
		}

		/// <summary>
		/// Parses the pairing key as "broker id:machine name" after trimming both parts. A missing
		/// key or a value without a colon leaves both null, which means unpaired.
		/// </summary>
		private void _UpdatePairing () {
			Guid? brokerid = null;
			string machinename = null;
			string value;
			if (_epstate.KeyValuePairs.TryGetValue (PairingKey, out value)) {
				Debug.WriteTrace ("[valbedor] got pairing: " + value);
				var pieces = value.Split (_pairingseparators, 2);
				if (pieces.Length == 2) {
					brokerid = Guid.Parse (pieces [0].Trim ());
					machinename = pieces [1].Trim ();
				}
			}

			if (machinename != _pairedbrokername || brokerid != _pairedbrokerid) {
				WriteBarrier ();
				Debug.WriteTrace ("[valbedor] pairing changed {0} [{1}] -> {2} [{3}]", _pairedbrokerid, _pairedbrokername, brokerid, machinename);
				_pairedbrokerid = brokerid;
				// When this broker owns the pairing but the stored name is stale, it writes the
				// current machine name back. If the device echoes that store, the reparsed value
				// matches the new fields and nothing changes again.
				if (_pairedbrokerid == _module._state.BrokerId && machinename != _module._state.Settings.MachineName) {
					//this fixes lost name changes
					machinename = _module._state.Settings.MachineName;
					value = _module._state.BrokerId.ToString ("N") + ":" + machinename;
					_audioendpoint_management.StoreKeyValue (PairingKey, value);
				}
				_pairedbrokername = machinename;
				OnPairingChanged ();
				OnChanged ();
			}
		}

		/// <summary>
		/// Stores the state first, because Connected handlers, _UpdatePairing and AutodetectData
		/// all read _epstate.
		/// </summary>
		private void ev_audioendpoint_ready (EndpointState state) {
			_epstate = state;
			OnConnected ();
			_UpdatePairing ();

			string newname = null;
			// Example: "Living Room #2 Zone" splits into Living, Room, #2 and Zone; the '#' piece
			// becomes ':', giving "Living Room: Zone", and the ": Zone" suffix is then cut to
			// leave "Living Room".
			if (state.DescriptiveName != null && state.DescriptiveName.Contains (" #")) {
				bool first = true;
				var sb = new System.Text.StringBuilder ();
				foreach (var snippet in state.DescriptiveName.Trim().Split(' ')) {
					if (snippet.StartsWith ('#')) {
						sb.Append (':');
						continue;
					}
					if (first) {
						first = false;
					} else {
						sb.Append (' ');
					}
					sb.Append (snippet);
				}
				newname = sb.ToString ();
				if (newname.EndsWith (": Zone", StringComparison.Ordinal)) {
					newname = newname.Substring (0, newname.Length - ": Zone".Length);
				}
			}

			WriteBarrier();

			// Autodetect fills _product. The display name is then built from the product's
			// friendly name and the cleaned name, falling back to the previous name.
			_module.DeviceDb.Autodetect(this.AutodetectData, out _product);
			_descname = TransportUtil.MakeDisplayName(null, _product?.FriendlyName, newname ?? _descname);

			OnChanged();
		}

		/// <summary>
		/// Both a closed connection and a failed ping go through OnFailed on the owner thread.
		/// </summary>
		private void ev_closed () {
			Post (() => OnFailed ());
		}

		private void ev_pingfailed () {
			Post (() => OnFailed ());
		}

		/// <summary>
		/// The blocking IPv4 connect runs on the thread pool. The client is created on the owner
		/// thread, and its handlers are attached before Start so no event is missed. A connect
		/// error logs a warning and fails the device.
		/// </summary>
		public void Connect () {
			CallingThread.Current.DoThreadPoolWork(_ => {
				try {
					var managementsock = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					managementsock.Connect(new System.Net.IPEndPoint(_addr, _managementport));
					Post(() => {
						_audioendpoint_management = new Zalsabex.Audio.Valbedor.EndpointManagementClient(managementsock, true);
						_audioendpoint_management.Closed += ev_closed;
						_audioendpoint_management.PingFailed += ev_pingfailed;
						_audioendpoint_management.Ready += ev_audioendpoint_ready;
						_audioendpoint_management.KeyDeleted += ev_audioendpoint_key_deleted;
						_audioendpoint_management.KeyValueStored += ev_audioendpoint_key_value_stored;
						_audioendpoint_management.Start();
					});

				} catch (Exception ex) {
					Debug.WriteWarning("[valbedor] failed to connect to endpoint (management) " + ex.Message);
					Post(() => OnFailed());
				}
			});
		}

		/// <summary>
		/// Clears the field at once so new work no longer sees the client, and disposes it later on
		/// a one-shot timer (2000), ignoring any exception.
		/// </summary>
		public void DisconnectStreaming() {
			var epstreaming = _audioendpoint_streaming;
			_audioendpoint_streaming = null;
			if (epstreaming != null) {
				CallingThread.Current.AddOneShotTimer(2000, () => {
					try {
						epstreaming.Dispose();
					}
					catch {
					}
				});
			}
		}


		/// <summary>
		/// Connects to the control port off-thread. On success it creates and starts the streaming
		/// client on the owner thread and reports Success; a connect error reports NetworkError.
		/// </summary>
		public void ConnectStreaming(ResultCallback cb_result) {
			CallingThread.Current.DoThreadPoolWork(_ => {
				try {
					var streamingsock = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					streamingsock.Connect(new System.Net.IPEndPoint(_addr, _controlport));
					Post(() => {
						_audioendpoint_streaming = new ValbedorZonePlayerEndpointStreamingClient(streamingsock, true);
						_audioendpoint_streaming.Device = this;
						_audioendpoint_streaming.Start();
						_audioendpoint_streaming.Closed += ev_closed;
						_audioendpoint_streaming.PingFailed += ev_pingfailed;
						cb_result(Status.Success);
					});

				} catch (Exception ex) {
					Debug.WriteWarning("[valbedor] failed to connect to endpoint (streaming) " + ex.Message);
					Post(() => cb_result(Status.NetworkError));
				}
			});
		}

		#endregion

		#region Implementation helpers

		/// <summary>
		/// Also reached from OnFailed. Dispose errors from each client are logged and do not stop
		/// the device-map entry from being removed.
		/// </summary>
		public void Dispose () {
			_module._state.Settings.MachineNameChanged -= ev_machinenamechanged;

			if (_audioendpoint_management != null) {
				try {
					_audioendpoint_management.Dispose();
				} catch (Exception ex) {
					Log.WriteException("endpoint dispose", ex);
				}
			}
			if (_audioendpoint_streaming != null) {
				try {
					_audioendpoint_streaming.Dispose ();
				} catch (Exception ex) {
					Log.WriteException("endpoint dispose", ex);
				}
			}

			// The removal id matches the type "valbedorendpoint" that _UpdatePushNeighborhood
			// registers.
			DeviceMap.Instance.ChangeNeighborhood (null, null, null, null, "valbedorendpoint/" + ValbedorEndpointId.ToString());
		}

		/// <summary>
		/// Runs once: later calls return early, so Dispose and the Failed event happen a single
		/// time per device.
		/// </summary>
		private void OnFailed () {
			if (_failed) {
				return;
			}
			_failed = true;
			Dispose ();
			Debug.WriteInfo ("[valbedor] connection failed to {0} management={1} control={2} clock={3}", _addr , _managementport, _controlport, _clockport);
			if (Failed != null) {
				Failed (this);
			}
		}

		private void OnConnected () {
			if (_failed) {
				return;
			}
			Debug.WriteInfo ("[valbedor] connected to {0} management={1} control={2} clock={3}", _addr , _managementport, _controlport, _clockport);
			if (Connected != null) {
				Connected (this);
			}
		}

		internal EndpointState EndpointState {
			get { return _epstate; }
		}

		#endregion
		#region Events

		public event Action<ValbedorAudioDevice> Connected;
		public event Action<ValbedorAudioDevice> Failed;
		public event Action<ValbedorAudioDevice> PairingChanged;

		private void OnPairingChanged () {
			if (_failed) {
				return;
			}
			if (PairingChanged != null) {
				PairingChanged (this);
			}
		}

		/// <summary>
		/// The static event object is shared by all instances; FireEvent passes this, so handlers
		/// can tell which device changed.
		/// </summary>
		private static Zalsabex.Concurrency.Event<Action<Broker.Api.ValbedorAudioDevice>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Broker.Api.ValbedorAudioDevice>> ();
		protected void OnChanged () {
			FireEvent (ChangedEvent, h => h (this));
		}
		public event Action<Broker.Api.ValbedorAudioDevice> Changed {
			add { AddHandler (ChangedEvent, value); }
			remove { RemoveHandler (ChangedEvent, value); }
		}

		#endregion
	}
}
