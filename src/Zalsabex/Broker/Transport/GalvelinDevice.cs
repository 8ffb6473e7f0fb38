/*
 * Represents one discovered network speaker as a shared object. The constructor reads identity
 * from the UPnP root device, strips a trailing serial from the zone name, loads persisted limits,
 * looks up a product and publishes the device to the device map. Output limits (maximum bits per
 * sample and sample-rate multiplier) and fixed volume can be changed directly through the Set
 * methods, or through the nested Setup, which stages edits until commit. Both paths persist
 * through _SettingsChanged and raise Changed. Enable, Disable and SetEndpoint manage the enabled
 * flag and the endpoint, while standby is controlled with plain HTTP GET requests to the speaker's
 * own address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Base;

using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Zalsabex.JSONExtensions;

using Zalsabex.Concurrency;

using Zalsabex.Logging;

using Zalsabex.BitsManagement;

using Eldelin;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Models a Galvelin output device available on the network that can play received audio
	/// </summary>
	public class GalvelinDevice : SharedObject<GalvelinDevice,TransportThread>, GalvelinAudioDevice, AudioDevice, IDisposable, IAudioDevice, UPNPDevice
	{
		/// <summary>
		/// Used to setup (open) the audio device
		/// </summary>
		public class Setup : AudioDeviceSetupBase<Setup,GalvelinDevice>
		{
			/// <summary>
			/// Values captured at construction are the baseline for HasUnsavedChanges. The _new_
			/// values stay null and the _edited_ flags stay false until something is changed, so
			/// untouched settings are left as they are on commit.
			/// </summary>
			private bool _orig_disablevolume;
			private bool? _new_disablevolume = null;
			private int? _orig_maxsampleratemultiplier;
			private bool _edited_maxsampleratemultiplier;
			private int? _new_maxsampleratemultiplier;
			private int? _orig_maxbitspersample;
			private bool _edited_maxbitspersample;
			private int? _new_maxbitspersample;

			public Setup(GalvelinDevice device)
				: base(device._galvelin._module, device)
			{
				_orig_disablevolume = _device._isdisablevolume;
				// A device with no stored multiplier or bit depth is shown as 4 and 24, the tops
				// of the lists the device derives from its base formats, so an unlimited device
				// reads the same as one limited to the maximum.
				_orig_maxsampleratemultiplier = _device._maxsampleratemultiplier.GetValueOrDefault(4);
				_orig_maxbitspersample = _device._maxbitspersample.GetValueOrDefault(24);
			}

			public override bool AlwaysExclusiveMode
			{
				get
				{
					return true;
				}
			}

			protected override bool HasUnsavedChanges
			{
				get
				{
					// Edited values are compared against the defaulted originals. For example, an
					// unlimited device whose multiplier is cleared to null still reads 4 through
					// MaxSampleRateMultiplier and counts as unchanged.
					return ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume) ||
						MaxSampleRateMultiplier != _orig_maxsampleratemultiplier ||
						MaxBitsPerSample != _orig_maxbitspersample;
				}
			}

			protected override bool SupportsVolumeControl
			{
				get
				{
					return true;
				}
			}

			protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls
			{
				get
				{
					// Two choices: device volume, or fixed volume, which is what the
					// disable-volume flag stores.
					return new List<Api.AudioDeviceVolumeControl> { new AudioDeviceVolumeControl("device",null,null,null), new AudioDeviceVolumeControl("fixed",null,null,null) }.ToDataList();
				}
			}

			protected override Api.AudioDeviceVolumeControl VolumeControl
			{
				get
				{
					// Shows the staged choice when there is one, otherwise the device's value at
					// construction.
					return Read<AudioDeviceVolumeControl>(self => (self._new_disablevolume ?? self._orig_disablevolume) ? new AudioDeviceVolumeControl("fixed",null,null,null) : new AudioDeviceVolumeControl("device",null,null,null));
				}
			}

			protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
			{
				Dirty();
				// Any type other than "fixed" stages the flag as false.
				_new_disablevolume = value.Type == "fixed";
			}

			public override bool SupportsMaxSampleRateMultiplier
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// A fixed list here, while the device itself derives its multipliers from the base
			/// formats.
			/// </summary>
			private static readonly DataList<int> _supported_maxsampleratemultipliers = new int[] { 1, 2, 4 }.ToDataList();

			public override DataList<int> SupportedMaxSampleRateMultipliers
			{
				get
				{
					return _supported_maxsampleratemultipliers;
				}
			}

			public override int? MaxSampleRateMultiplier
			{
				get
				{
					// Once edited, a null value is displayed as the largest supported multiplier
					// (LastOrDefault of the ascending list, 4 for the base formats), since null
					// means no limit.
					return Read(self => _edited_maxsampleratemultiplier ? self._new_maxsampleratemultiplier ?? _device._supported_pcm_multipliers.LastOrDefault() : self._orig_maxsampleratemultiplier);
				}
			}

			public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
			{
				// The edit runs through Post and reports success only after the staged value is
				// set, so the callback sees the new value.
				Post(delegate ()
				{
					Dirty();
					_edited_maxsampleratemultiplier = true;
					_new_maxsampleratemultiplier = value;
					cb_result(Status.Success);
				});
			}

			public override bool SupportsMaxBitsPerSample
			{
				get
				{
					return true;
				}
			}

			public override DataList<int> SupportedMaxBitsPerSample
			{
				get
				{
					return _device._supported_max_bitspersample;
				}
			}

			public override int? MaxBitsPerSample
			{
				get
				{
					// As with the multiplier, an edited null is shown as the largest supported
					// depth, 24 for the base formats.
					return Read(self => _edited_maxbitspersample ? self._new_maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault() : self._orig_maxbitspersample);
				}
			}

			public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
			{
				Post(delegate ()
				{
					Dirty();
					_edited_maxbitspersample = true;
					_new_maxbitspersample = value;
					cb_result(Status.Success);
				});
			}

			/// <summary>
			/// Stages volume control on and both limits cleared. Nothing reaches the device until
			/// CommitImp, and the edited flags make commit write the nulls.
			/// </summary>
			protected override void RestoreDefaultsImp(ResultCallback cb_result)
			{
				_new_disablevolume = false;
				_edited_maxsampleratemultiplier = true;
				_new_maxsampleratemultiplier = null;
				_edited_maxbitspersample = true;
				_new_maxbitspersample = null;

				cb_result(Status.Success);
			}

			protected override void CommitImp(ResultCallback cb_result)
			{
				// WriteBarrier comes before any device field is written. Each value is copied only
				// if it was staged, then _SettingsChanged persists all three settings and raises
				// Changed once.
				_device.WriteBarrier();

				if (_new_disablevolume != null)
				{
					_device._isdisablevolume = _new_disablevolume.Value;
				}

				if (_edited_maxsampleratemultiplier)
					_device._maxsampleratemultiplier = _new_maxsampleratemultiplier;

				if (_edited_maxbitspersample)
					_device._maxbitspersample = _new_maxbitspersample;

				_device._SettingsChanged();

				cb_result(Status.Success);
			}
		}
		/// <summary>
		/// Set once by Dispose; the posted setters check it and do nothing afterwards.
		/// </summary>
		private bool _isdisposed;
		private Galvelin _galvelin;
		/// <summary>
		/// True when the command-line switch is present; only the WriteDebug helpers depend on it.
		/// </summary>
		private readonly bool _trace = CommandLine.Get("keftrace") != null;
		private Endpoint _endpoint;
		private bool _isenabled;
		private AudioDeviceCommonConfig _commonconfig;
		public string GalvelinZoneName;
		private EldelinSettings _setting_output_disablevolume;
		private bool _isdisablevolume;
		/// <summary>
		/// Ascending, distinct multipliers and bit depths derived from BaseSupportedFormats in the
		/// constructor. The Supports properties return true only when more than one choice exists.
		/// </summary>
		private DataList<int> _supported_pcm_multipliers=EmptyDataList<int>.Instance;
		private EldelinSettings _setting_output_maxsampleratemultiplier;
		/// <summary>
		/// Null means no limit; for null the persisted setting is deleted rather than stored.
		/// </summary>
		private int? _maxsampleratemultiplier;

		private DataList<int> _supported_max_bitspersample = EmptyDataList<int>.Instance;
		private int? _maxbitspersample;

		private EldelinSettings _setting_output_maxbitspersample;


		private string _deviceid;
		private string _displayname;
		private string _model;
		private string _serial;
		private IPAddress _remoteip;
		private IPAddress _localip;

		private Logger _logger;
		private Product _product;

		public UPNPClient Client { get; private set; }
		public string ZoneCoordinator { get; set; }

		public GalvelinDevice(Galvelin galvelin, RootDevice root, Service avtransport, Service renderingcontrol,Service zonemanager,string zonename)
		{
			_galvelin = galvelin;
			GalvelinZoneName = zonename;

			// Seems that the serial number of the Galvelin Wireless speaker is appended to the full ZoneName
			// Strip off the serial number and store it seperately.
			if ((zonename.Length>7) && 
				(Char.IsDigit(zonename[zonename.Length - 1]))&&
				(Char.IsDigit(zonename[zonename.Length - 2])) &&
				(Char.IsDigit(zonename[zonename.Length - 3])) &&
				(Char.IsDigit(zonename[zonename.Length - 4])) &&
				(Char.IsDigit(zonename[zonename.Length - 5])) &&
				(Char.IsDigit(zonename[zonename.Length - 6])) &&
				(zonename[zonename.Length - 7]==' '))
			{
				// For a zone name "Living Room 123456" the serial becomes "123456" and the zone
				// name "Living Room". Names of seven characters or fewer are kept whole.
				_serial = zonename.Substring(zonename.Length - 6);
				zonename = zonename.Substring(0, zonename.Length - 6).TrimEnd();
			}

			// Any description other than this exact string gets the second model name.
			if(root.Root.Description=="LSX")
			{
				_model = "LSX";
			}
			else
			{
				_model = "LS50 Wireless";
			}
			_remoteip = root.RemoteIP;

			_deviceid = root.Root.UDN;
			_localip = root.LocalIP;

			// Keyed by EndpointId, which is built from the UDN stored just above, so _deviceid
			// must be set before this line.
			_isenabled = _galvelin._module.Config.LoadGalvelinIsEnabled(EndpointId);
			Client = new UPNPClient(this, avtransport, renderingcontrol, zonemanager, UPNPQuirks.Galvelin, "galvelin");

			// defined late here in device so we can call supported formats.
			_commonconfig = new AudioDeviceCommonConfig(galvelin._module,this);

			this._logger = new Logger("device/galvelin", "kefdebug", BitsManagement.Bits.Gate("zalsabex.broker.transport.galvelin_debug"), null, null, false);

			// Setting keys embed the encoded EndpointId, so each device keeps its own three
			// values.
			_setting_output_disablevolume = new EldelinSettings("galvelin_" + EndpointId.Encode() + "_isdisablevolume");
			_setting_output_maxsampleratemultiplier = new EldelinSettings("galvelin_" + EndpointId.Encode() + "_maxsampleratemultiplier");
			_setting_output_maxbitspersample = new EldelinSettings("galvelin_" + EndpointId.Encode() + "_maxbitspersample");
			_isdisablevolume = _setting_output_disablevolume.Bool;
			WriteTrace("[galvelin] device constructor, UDN: " + root.Root.UDN + " modelname: " + _model + " remoteIP: " + (null!=_remoteip?_remoteip.ToString():null));

			// From the twelve base formats this yields bit depths 16 and 24, and multipliers 1, 2
			// and 4: 44100 and 48000 map to 1, 88200 and 96000 to 2, and 176400 and 192000 to 4.
			_supported_max_bitspersample=BaseSupportedFormats.Where(x=>x.BitsPerSample>1).Select(x=>x.BitsPerSample).OrderBy(x=>x).Select(x=>x).Distinct().ToDataList();
			_supported_pcm_multipliers=BaseSupportedFormats.Where(x=>x.BitsPerSample>1).Select(x=>x.SampleRate%44100==0?x.SampleRate/44100:x.SampleRate/48000).OrderBy(x=>x).Select(x=>x).Distinct().ToDataList();

			_isdisablevolume = _setting_output_disablevolume.Bool;
			// A missing setting reads back as null, matching _SettingsChanged, which deletes the
			// entry when the value is null.
			_maxsampleratemultiplier = _setting_output_maxsampleratemultiplier.Exists ? _setting_output_maxsampleratemultiplier.Int : (int?)null;
			_maxbitspersample = _setting_output_maxbitspersample.Exists ? _setting_output_maxbitspersample.Int : (int?)null;

			// galvelin products have a lot of randomized model ids, so we have to rely on the model name
			// to establish a match. If the device description string is present we will use this as its
			// the common denominator for this family of devices
			_galvelin._module.DeviceDb.Autodetect(AutodetectData, out _product);
			// Built from the serial-free zone name, the detected product's friendly name when a
			// product was found, and the model.
			_displayname = TransportUtil.MakeDisplayName(zonename, null != _product ? _product.FriendlyName : null, _model);
			// Publishes the device to the device map right away; is_enabled is reported as false
			// until SetEndpoint supplies an endpoint.
			_UpdatePushNeighborhood();
		}

		/// <summary>
		/// Persists each supported setting. A null limit or a false volume flag deletes its entry
		/// instead of storing it, so defaults come back on reload. Runs after the fields are
		/// written and ends with OnChanged, so subscribers see the committed values.
		/// </summary>
		void _SettingsChanged()
		{
			// Send off settings
			if (SupportsMaxSampleRateMultiplier)
			{
				if (_maxsampleratemultiplier != null)
					_setting_output_maxsampleratemultiplier.Int = _maxsampleratemultiplier.Value;
				else
					_setting_output_maxsampleratemultiplier.Delete();
			}

			if (SupportsMaxBitsPerSample)
			{
				if (_maxbitspersample != null)
					_setting_output_maxbitspersample.Int = _maxbitspersample.Value;
				else
					_setting_output_maxbitspersample.Delete();
			}

			if (SupportsDisableVolume)
			{
				if (_isdisablevolume)
					_setting_output_disablevolume.Bool = true;
				else
					_setting_output_disablevolume.Delete();
			}

			OnChanged();
		}

		public void RequestSetStandby(bool set_is_standby, ResultCallback cb_result)
		{
			// Mode 0 asks for standby and 1 for on. Success requires the JSON reply to carry
			// Status "Okay"; any other value becomes UnexpectedError carrying that value, and
			// transport failures pass through unchanged.
			int mode = set_is_standby ? 0 : 1;
			string url = $"http://{_remoteip}/goform/lsx_api?action=setmode&value={mode}";

			EasyHttp.Params p = new EasyHttp.Params
			{
				Url = url,
				UserAgent = ClientUserAgent.Instance.External,
				Headers = new Dictionary<string, string>(),
			};

			SendGetRequest(p, cb_result: delegate (Result<Base.JDictionary> get_res)
			{
				if(get_res.IsSuccess)
				{
					var status=get_res.Value.GetOptString("Status");
					if(status=="Okay")
					{
						cb_result.Invoke(Status.Success);
					}
					else
					{
						cb_result.Invoke(new Result<Base.JDictionary>(Status.UnexpectedError, "got status from GALVELIN device: " + status));
					}
				}
				else
				{
					cb_result(get_res);
				}
			});
		}

		public void RequestIsStandby(ResultCallback<bool> cb_result)
		{
			string url = $"http://{_remoteip}/goform/lsx_api?action=getmode";

			EasyHttp.Params p = new EasyHttp.Params
			{
				Url = url,
				UserAgent = ClientUserAgent.Instance.External,
				Headers = new Dictionary<string, string>(),
				Trace = false
			};

			SendGetRequest(p, cb_result: delegate (Result<Base.JDictionary> get_res)
			{
				if (get_res.IsSuccess)
				{
					// "ON" means not in standby and "OFF" means standby; a missing key or any
					// other value is an UnexpectedError.
					var status = get_res.Value.GetOptString("LSX Mode");
					if (status == "ON")
					{
						cb_result.Invoke(false);
					}
					else if (status == "OFF")
					{
						cb_result.Invoke(true);
					}
					else
					{
						cb_result.Invoke(new Result<bool>(Status.UnexpectedError, "got status from GALVELIN device: " + status));
					}
				}
				else
				{
					// Re-wraps the failure to change the result type while keeping its status and
					// text.
					cb_result(new Result<bool>(get_res.Status, get_res.ErrorText));
				}
			});
		}

		/// <summary>
		/// async void, so the caller gets no task back and learns the outcome only through
		/// cb_result, which is called directly rather than through Post. Non-200 responses give
		/// NetworkError, cancellation gives NetworkTimeout, and any other exception, including a
		/// bad JSON body, gives UnexpectedError.
		/// </summary>
		public async void SendGetRequest(EasyHttp.Params p, ResultCallback<Base.JDictionary> cb_result)
		{
			try
			{
				var result = await EasyHttp.GetAsync(p);
				if (200 == result.StatusCode)
				{
					Base.JDictionary dict = await result.GetJDictionaryAsync();

					cb_result(dict);
				}
				else
				{
					cb_result(new Result<Base.JDictionary>(Status.NetworkError, string.Format(CultureInfo.InvariantCulture, "got http status code: {0}", result.StatusCode)));
				}
			}
			catch (OperationCanceledException e)
			{
				cb_result(new Result<Base.JDictionary>(Status.NetworkTimeout, string.Format(CultureInfo.InvariantCulture, "got operationcanceled: {0}", e.ToString())));
			}
			catch (Exception e)
			{
				cb_result(new Result<Base.JDictionary>(Status.UnexpectedError, string.Format(CultureInfo.InvariantCulture, "got exception while sending web request: {0}", e.ToString())));
			}
		}

		public Api.Product Product
		{
			get
			{
				return Read(delegate(GalvelinDevice self)
				{
					return self._product;
				});
			}
		}

		public string ProductState
		{
			get
			{
				return Read(delegate(GalvelinDevice self)
				{
					// Only an exact autodetect hit is reported; there is no partial-match state
					// here.
					return self._product != null ? "exact_match" : "none";
				});
			}
		}

		/// <summary>
		/// The bridged and override product members all return fixed values.
		/// </summary>
		public Api.Product BridgedProduct
		{
			get
			{
				return null;
			}
		}

		public string BridgedProductState
		{
			get
			{
				return "none";
			}
		}

		public bool OverrideProduct
		{
			get
			{
				return false;
			}
		}

		public Product OverrideProductValue
		{
			get
			{
				return null;
			}
		}

		public Product OverrideBridgeProductValue
		{
			get
			{
				return null;
			}
		}

		public string BridgedDeviceName
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Detection relies on vendor and model name; a new object is built on each read.
		/// </summary>
		public DeviceAutodetectData AutodetectData
		{
			get
			{
				return new DeviceAutodetectData
				{
					Type = DeviceAutodetectType.Galvelin,
					Vendor = "Galvelin",
					Model = InternalModel,
					DescriptiveName = DescriptiveName,
				};
			}
		}

		/// <summary>
		/// Depth can only be limited when there is more than one depth to choose from.
		/// </summary>
		public bool SupportsMaxBitsPerSample
		{
			get { return Read(delegate (GalvelinDevice self) { return self._supported_max_bitspersample.Count > 1; }); }
		}

		public DataList<int> SupportedMaxBitsPerSample
		{
			get { return Read(delegate (GalvelinDevice self) { return self._supported_max_bitspersample; }); }
		}

		int? GalvelinAudioDevice.MaxBitsPerSample
		{
			get { return Read(delegate (GalvelinDevice self) { return self._maxbitspersample; }); }
		}

		/// <summary>
		/// Runs on the device's thread through Post. Disposed devices, unsupported limits and
		/// unchanged values are ignored, so _SettingsChanged and Changed fire only on a real
		/// change.
		/// </summary>
		public void SetMaxBitsPerSample(int? rate)
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!SupportsMaxBitsPerSample)
					return;

				if (_maxbitspersample == rate)
					return;

				WriteBarrier();
				_maxbitspersample = rate;

				_SettingsChanged();
			});
		}

		public bool SupportsMaxSampleRateMultiplier
		{
			get { return Read(delegate (GalvelinDevice self) { return self._supported_pcm_multipliers.Count > 1; }); }
		}

		public DataList<int> SupportedMaxSampleRateMultipliers
		{
			get { return Read(delegate (GalvelinDevice self) { return self._supported_pcm_multipliers; }); }
		}
		int? GalvelinAudioDevice.MaxSampleRateMultiplier
		{
			get { return Read(delegate (GalvelinDevice self) { return self._maxsampleratemultiplier; }); }
		}

		/// <summary>
		/// Same pattern as SetMaxBitsPerSample; the multiplier is later applied against 48000 in
		/// SupportedFormats.
		/// </summary>
		public void SetMaxSampleRateMultiplier(int? rate)
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!SupportsMaxSampleRateMultiplier)
					return;

				if (_maxsampleratemultiplier == rate)
					return;

				WriteBarrier();
				_maxsampleratemultiplier = rate;

				_SettingsChanged();
			});
		}

		bool UPNPDevice.DisableVolume
		{
			get { return _isdisablevolume; }
		}

		public bool SupportsDisableVolume
		{
			get { return true; }
		}

		public bool DisableVolume
		{
			get { return Read(delegate (GalvelinDevice self) { return self._isdisablevolume && self._isdisablevolume; }); }
		}

		/// <summary>
		/// Same guards as the limit setters; SupportsDisableVolume is always true here, so only
		/// disposal or an unchanged value stops it.
		/// </summary>
		public void SetDisableVolume(bool enabled)
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!SupportsDisableVolume)
					return;

				if (_isdisablevolume == enabled)
					return;

				WriteBarrier();
				_isdisablevolume = enabled;
				_SettingsChanged();
			});
		}

		/// <summary>
		/// Must match the id Dispose removes from the device map.
		/// </summary>
		public string PushDeviceId { get { return "galvelin/" + DeviceId; } }

		/// <summary>
		/// Replaces this device's entry in the device map; called at construction and whenever the
		/// endpoint changes.
		/// </summary>
		private void _UpdatePushNeighborhood()
		{
			DeviceMap.Instance.ChangeNeighborhood(null, null, null,
				new DeviceMap.Device { Type = "galvelin", Id = DeviceId, Information = new Base.JDictionary { { "name", _displayname }, { "model", _model }, { "serial", _serial }, { "ips", new Base.JList { _remoteip.ToString() } }, { "is_enabled", (Endpoint != null) }, { "zone_name", Endpoint != null ? (Endpoint.ComputedName ?? "") : null } } }
				, null);
		}

		/// <summary>
		/// Shallow MemberwiseClone: the lists, settings objects, client and logger are shared with
		/// the clone.
		/// </summary>
		protected override GalvelinDevice Copy()
		{
			return (GalvelinDevice) MemberwiseClone();
		}

		/// <summary>
		/// Static, so the one event object serves every device; OnChanged passes the firing device
		/// to the handlers.
		/// </summary>
		private static Event<Action<GalvelinAudioDevice>> ChangedEvent = new Event<Action<GalvelinAudioDevice>>();

		internal event Action<GalvelinDevice> Enabled;
		internal event Action<GalvelinDevice> Disabled;

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "GalvelinDevice[DeviceId={0}, Name={1}, IPEndPoint={2}]", _deviceid, _displayname, _remoteip);
		}

		public EndpointType EndpointType { get { return EndpointType.Galvelin; } }
		public string Name { get { return Read(delegate (GalvelinDevice self) { return self.DescriptiveName; }); } }
		public string GalvelinDeviceId { get { return Read(delegate (GalvelinDevice self) { return self._deviceid; }); } }
		public string IPAddress { get { return Read(delegate (GalvelinDevice self) { return self._remoteip.ToString(); }); } }
		public string Model { get { return Read(delegate (GalvelinDevice self) { return self._model; }); } }
		public string Version { get { return null; } }
		public string Serial { get { return Read(delegate (GalvelinDevice self) { return self._serial; }); } }


		public bool IsEnabled { get { return Read(delegate (GalvelinDevice self) { return self._isenabled; }); } }
		Api.Endpoint GalvelinAudioDevice.Endpoint { get { return Read(delegate (GalvelinDevice self) { return self._endpoint; }); } }
		public string LocalIPAddress { get { return Read(delegate (GalvelinDevice self) { return self._localip.ToString(); }); } }
		public AudioDeviceCommonConfig CommonConfig { get { return _commonconfig; } }
		Api.AudioDeviceCommonConfig GalvelinAudioDevice.CommonConfig { get { return _commonconfig; } }
		public bool IsUserEnabled { get { return _isenabled; } }

		public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
		{
			BeginSetup(BeginSetupParameters.Default, cb_result);
		}

		public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
		{
			Post(delegate (ClientContext clientcx)
			{
				Setup setup = new Setup(this);
				clientcx.Post(delegate
				{
					cb_result(setup);
				});
			});
		}

		public UPNPDeviceManager Manager { get { return _galvelin; } }
		public string DeviceId { get { return _deviceid; } }
		/// <summary>
		/// Built from a hash of the UDN; used for the enabled flag, the persisted setting keys and
		/// endpoint unlinking.
		/// </summary>
		public Sooid EndpointId { get { return new Sooid(23, StringHash.StringToGuid(_deviceid)); } }
		public Endpoint Endpoint { get { return _endpoint; } }
		public string InternalModel { get { return _model; } }
		public string DescriptiveName { get { return _displayname; } }
		public string LocalIP { get { return _localip.ToString(); } }

		/// <summary>
		/// Builds a new array of twelve stereo formats, 16 and 24 bits at six rates, on each read.
		/// </summary>
		public IList<StreamFormat> BaseSupportedFormats
		{
			get
			{
				return new StreamFormat[] {
					new StreamFormat(2, 16, 44100, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 44100, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 16, 48000, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 48000, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 16, 88200, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 88200, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 16, 96000, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 96000, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 16, 176400, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 176400, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 16, 192000, StreamChannelLayout.Unknown, false),
					new StreamFormat(2, 24, 192000, StreamChannelLayout.Unknown, false)
				};
			}
		}

		/// <summary>
		/// With multiplier 2 the ceiling is 96000, so 88200 and 96000 pass but 176400 is dropped;
		/// the ceiling uses 48000 for both rate families. A bit limit of 16 drops all 24-bit
		/// formats, and with neither limit set all twelve are returned.
		/// </summary>
		public IList<StreamFormat> SupportedFormats
		{
			get
			{
				List<StreamFormat> supported_formats = new List<StreamFormat>();

				var all_formats = BaseSupportedFormats;
				foreach(var fmt in all_formats)
				{
					if (_maxsampleratemultiplier.HasValue)
					{
						int max_sample_rate = _maxsampleratemultiplier.Value * 48000;
						if (fmt.SampleRate > max_sample_rate)
						{
							continue;
						}
					}

					if (_maxbitspersample.HasValue)
					{
						if (fmt.BitsPerSample > _maxbitspersample.Value)
						{
							continue;
						}
					}

					supported_formats.Add(fmt);
				}
				return supported_formats;
			}
		}

		public MQACapabilities? MQACapabilities { get { return Zalsabex.Broker.Transport.MQACapabilities.None; } }

		/// <summary>
		/// When already enabled, this only reports the current endpoint. Otherwise the flag is
		/// saved before the liveness check, so it stays set if the check fails; the callback then
		/// gets the error, while Enabled and Changed fire in both cases. The endpoint reported is
		/// whatever SetEndpoint last stored, null before any call.
		/// </summary>
		public void Enable(ResultCallback<Api.Endpoint> cb_result)
		{
			WriteDebug("enable");
			Post(delegate(ClientContext clientcx)
			{
				if(_isenabled)
				{
					clientcx.Post(delegate()
					{
						cb_result(_endpoint);
					});
					return;
				}

				WriteBarrier();

				_isenabled = true;

				_galvelin._module.Config.SaveGalvelinIsEnabled(EndpointId, _isenabled);

				WriteDebug("enable inner");
				Zalsabex.Audio.UPnP.ActionResult result = Client.CheckAlive();
				if (!result.Failed)
				{
					clientcx.Post(delegate()
					{
						cb_result(_endpoint);
					});
				}
				else
				{
					clientcx.Post(delegate()
					{
						cb_result(new Result<Api.Endpoint>(Status.UnexpectedError, result.FailureMessage));
					});
				}

				if (Enabled != null)
					Enabled(this);

				OnChanged();
			});
		}

		public void Disable(ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				_Disable();

				clientcx.Post(delegate()
				{
					cb_result(Status.Success);
				});
			});
		}

		/// <summary>
		/// Returns early when not enabled. Otherwise it saves the cleared flag, unlinks this
		/// EndpointId from the module, and raises Disabled and Changed.
		/// </summary>
		private void _Disable()
		{
			if (!_isenabled)
				return;

			WriteBarrier();

			_isenabled = false;

			_galvelin._module.Config.SaveGalvelinIsEnabled(EndpointId, _isenabled);

			_galvelin._module.UnlinkEndpoints(new Sooid[] { EndpointId });

			if (Disabled != null)
				Disabled(this);

			OnChanged();
		}

		/// <summary>
		/// Endpoint changes also refresh the device map, whose is_enabled and zone_name follow the
		/// endpoint.
		/// </summary>
		internal void SetEndpoint(Endpoint endpoint)
		{
			WriteBarrier();
			_endpoint = endpoint;
			OnChanged();
			_UpdatePushNeighborhood();
		}

		/// <summary>
		/// Repeated calls do nothing because of _isdisposed. Removes the map entry under the same
		/// id PushDeviceId builds, then disposes the UPnP client; this runs directly, not through
		/// Post or WriteBarrier.
		/// </summary>
		public void Dispose()
		{
			if (_isdisposed)
				return;

			_isdisposed = true;

			WriteTrace("disposing, id: {0}", DeviceId);

			_isenabled = false; // do this first so we don't leave a dangling zone behind

			DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "galvelin/" + _deviceid);

			Client.Dispose();
		}

		protected void OnChanged()
		{
			FireEvent(ChangedEvent, delegate (Action<GalvelinAudioDevice> h) { h(this); });
		}

		public event Action<GalvelinAudioDevice> Changed
		{
			add
			{
				AddHandler(ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(ChangedEvent, value);
			}
		}

		/// <summary>
		/// Debug lines appear only with the trace switch; info, trace and warning always log, all
		/// with the same prefix.
		/// </summary>
		private void WriteDebug(string s)
		{
			if (_trace)
				Log.WriteDebug("[device/galvelin] " + s);
		}

		private void WriteDebug(string s, params object[] args)
		{
			if (_trace)
				Log.WriteDebug("[device/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
		}

		private void WriteInfo(string s)
		{
			Log.WriteInfo("[device/galvelin] " + s);
		}

		private void WriteInfo(string s, params object[] args)
		{
			Log.WriteInfo("[device/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
		}

		private void WriteTrace(string s)
		{
			Log.WriteTrace("[device/galvelin] " + s);
		}

		private void WriteTrace(string s, params object[] args)
		{
			Log.WriteTrace("[device/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
		}

		private void WriteWarning(string s)
		{
			Log.WriteWarning("[device/galvelin] " + s);
		}

		private void WriteWarning(string s, params object[] args)
		{
			Log.WriteWarning("[device/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
		}
	}
}
