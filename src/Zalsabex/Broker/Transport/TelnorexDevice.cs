/*
 * Wraps one discovered Telnorex network audio device as a broker audio endpoint. It loads
 * per-device settings (volume disabling, buffer size, maximum sample-rate multiplier and product
 * override) from keys built from the encoded endpoint id, resolves a product from the module's
 * device database, and publishes the device to the DeviceMap neighborhood. Reads go through Read.
 * Mutations are posted to the owning thread, call WriteBarrier before writing fields, then go
 * through _SettingsChanged, which persists the values, re-resolves the product and fires Changed.
 * A nested Setup object stages edits apart from the device and copies only edited values back on
 * commit. SupportedFormats derives the offered stream formats from the multiplier and the network
 * mode.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Kv;
using Eldelin;
using Eldelin;

using TelnorexAudio = Zalsabex.Audio.Telnorex;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    public class TelnorexDevice : SharedObject<TelnorexDevice, TransportThread>, TelnorexAudioDevice, IDisposable, IAudioDevice
	{
		/// <summary>
		/// Static, so one event object serves every instance; OnChanged passes this instance as the
		/// argument so handlers can tell which device changed.
		/// </summary>
		private static Event<Action<TelnorexAudioDevice>> ChangedEvent = new Event<Action<TelnorexAudioDevice>>();

		/// <summary>
		/// Offered through SupportedBufferSizes and the Setup; the defaults chosen by
		/// BufferSizeInternal, 500 and 2000, are both in this list.
		/// </summary>
		private static readonly DataList<int> _supported_buffersizes = new int[] { 50, 100, 500, 1000, 2000, 3000, 5000 }.ToDataList();
		/// <summary>
		/// Read against SupportedFormats: 1 keeps only 44.1 and 48 kHz, 2 adds 88.2 and 96 kHz, and
		/// 4 also adds 176.4 and 192 kHz.
		/// </summary>
		private static readonly DataList<int> _supported_maxsampleratemultipliers = new int[] { 1, 2, 4 }.ToDataList();

		private bool _isdisposed;
		private TelnorexAudio.Device _device;
		private Telnorex            _telnorex;
		private Endpoint            _endpoint;
		private AudioDeviceCommonConfig
									_commonconfig;
		private bool                _isenabled;

		//
		// Config parameters
		//

		private EldelinSettings _setting_output_disablevolume;
		private bool            _isdisablevolume;

		private EldelinSettings _setting_output_maxsampleratemultiplier;
		/// <summary>
		/// Null means no stored setting; SupportedFormats then offers every rate, and Setup reads
		/// it as 4 through GetValueOrDefault(4).
		/// </summary>
		private int?  _maxsampleratemultiplier;

		private EldelinSettings _setting_output_buffersize;
		/// <summary>
		/// Null means no stored setting, in which case BufferSizeInternal picks a default from the
		/// network type.
		/// </summary>
		private int?  _buffersize;

		private Product _product;
		private EldelinSettings _setting_output_product_override;
		/// <summary>
		/// Null when no override is stored; decides whether _UpdateProduct looks the product up by
		/// id or autodetects it.
		/// </summary>
		private string _product_override;

		public TelnorexDevice( Telnorex                        telnorex,
		                       TelnorexAudio.Discovery         discovery,
		                       TelnorexAudio.Device            devdev )
		{
			_telnorex = telnorex;
			_device = devdev;

			// The flag is keyed by EndpointId, which is derived from the device id, so the same
			// device id maps to the same stored flag.
			_isenabled = _telnorex._module.Config.LoadTelnorexIsEnabled(this.EndpointId);

			_commonconfig = new AudioDeviceCommonConfig(telnorex._module, this);

			// Each key is "telnorex_" plus the encoded endpoint id plus a suffix, so every device
			// has its own settings.
			_setting_output_disablevolume = new EldelinSettings("telnorex_" + Sooid.Encode(this.EndpointId) + "_isdisablevolume");
			_setting_output_maxsampleratemultiplier = new EldelinSettings("telnorex_" + Sooid.Encode(this.EndpointId) + "_maxsampleratemultiplier");
			_setting_output_buffersize = new EldelinSettings("telnorex_" + Sooid.Encode(this.EndpointId) + "_buffersize");

			// The two ints are taken only when their setting exists and stay null otherwise, so a
			// missing setting stays distinct from any stored number.
			_isdisablevolume = _setting_output_disablevolume.Bool;
			_maxsampleratemultiplier = _setting_output_maxsampleratemultiplier.Exists ? _setting_output_maxsampleratemultiplier.Int : default(int?);
			_buffersize = _setting_output_buffersize.Exists ? _setting_output_buffersize.Int : default(int?);

			// Runs before SetEndpoint has supplied an endpoint, so the first publish reports
			// is_enabled false and zone_name null.
			_UpdatePushNeighborhood();

			_setting_output_product_override = new EldelinSettings("telnorex_" + Sooid.Encode(this.EndpointId) + "_product_override");
			_product_override = _setting_output_product_override.Exists ? _setting_output_product_override.String : null;

			_UpdateProduct();
		}

		/// <summary>
		/// Re-reads the override from the settings store rather than trusting the field, so it
		/// reflects what _SettingsChanged has just written.
		/// </summary>
		private void _UpdateProduct()
		{
			_product_override = _setting_output_product_override.Exists ? _setting_output_product_override.String : null;
			if (_product_override != null)
			{
				_telnorex._module.DeviceDb.TryGetProduct(_product_override, out _product);
			}
			else
			{
				_telnorex._module.DeviceDb.Autodetect(this.AutodetectData, out _product);
			}
		}

		public Api.Product Product => Read(self => self._product);
		/// <summary>
		/// Reports "candidate_match" whenever any product has been resolved, whether by override or
		/// by autodetection, and "none" otherwise.
		/// </summary>
		public string ProductState => Read(self => self._product != null ? "candidate_match" : "none");
		public Api.Product BridgedProduct => null;
		public string BridgedProductState => "none";
		public bool OverrideProduct => true;
		public Product OverrideProductValue => _product;
		public Product OverrideBridgeProductValue => null;
		public string BridgedDeviceName => null;

		/// <summary>
		/// Builds a new object on each read, with the same fixed vendor and model for every
		/// instance, so autodetection does not depend on the model the device itself reports.
		/// </summary>
		public DeviceAutodetectData AutodetectData => new DeviceAutodetectData
		{
			Type = DeviceAutodetectType.Telnorex,
			Vendor = "Telnorex",
			Model = "Expert",
		};

		/// <summary>
		/// Persists the current field values: a set value is written, while false or null deletes
		/// the key, so the next constructor load reads the default back. It then re-resolves the
		/// product and fires Changed. The setters and Setup.CommitImp call it only after
		/// WriteBarrier and their field writes.
		/// </summary>
		private void _SettingsChanged()
		{
			if (this.SupportsDisableVolume )
			{
				if (_isdisablevolume)   _setting_output_disablevolume.Bool = true;
				else                    _setting_output_disablevolume.Delete();
			}

			if (this.SupportsMaxSampleRateMultiplier)
			{
				if (_maxsampleratemultiplier.HasValue)      _setting_output_maxsampleratemultiplier.Int = _maxsampleratemultiplier.Value;
				else                                        _setting_output_maxsampleratemultiplier.Delete();
			}

			if (this.SupportsBufferSize)
			{
				if (_buffersize.HasValue)      _setting_output_buffersize.Int = _buffersize.Value;
				else                           _setting_output_buffersize.Delete();
			}

			if (_product_override != null) _setting_output_product_override.String = _product_override;
			else _setting_output_product_override.Delete();

			_UpdateProduct();

			OnChanged();
		}

		/// <summary>
		/// A stored size wins. Without one, wired devices get 500 and wifi devices 2000; for
		/// example, a wifi device with no setting yields 2000.
		/// </summary>
		internal int BufferSizeInternal
		{
			get
			{
				if (_buffersize.HasValue)
					return _buffersize.Value;

				// Wifi is higher by default
				if (!_device.Data.IsWifi)
					return 500;
				else
					return 2000;
			}
		}

		internal bool DisableVolumeInternal => _isdisablevolume;

		//
		// Buffer-size
		//
		public bool SupportsBufferSize => true;
		public int? BufferSize => Read(self => self._buffersize);
		public DataList<int> SupportedBufferSizes => _supported_buffersizes;
		/// <summary>
		/// Posted to the owning thread. It returns without persisting when the device is disposed
		/// or the value is unchanged, so repeating a size fires no Changed event. Null deletes the
		/// setting and restores the network-based default.
		/// </summary>
		public void SetBufferSize( int? size )
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!this.SupportsBufferSize)
					return;
				if (_buffersize == size)
					return;

				WriteBarrier();

				_buffersize = size;
				_SettingsChanged();
			});
		}

		//
		// Max sample-rate multiplier
		//
		public int? MaxSampleRateMultiplier => Read(self => self._maxsampleratemultiplier);
		public bool SupportsMaxSampleRateMultiplier => true;
		public DataList<int> SupportedMaxSampleRateMultipliers => _supported_maxsampleratemultipliers;
		/// <summary>
		/// Same pattern as SetBufferSize; passing null deletes the key, and SupportedFormats then
		/// offers every sample rate again.
		/// </summary>
		public void SetMaxSampleRateMultiplier( int? rate )
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!this.SupportsMaxSampleRateMultiplier)
					return;
				if (_maxsampleratemultiplier == rate)
					return;

				WriteBarrier();

				_maxsampleratemultiplier = rate;
				_SettingsChanged();
			});
		}

		//
		// Disable-volume
		//
		public bool SupportsDisableVolume => true;
		public bool DisableVolume => Read(self => self._isdisablevolume && self._isdisablevolume);
		/// <summary>
		/// Same pattern as the other setters; false deletes the key, which the constructor reads
		/// back as false.
		/// </summary>
		public void SetDisableVolume( bool enabled )
		{
			Post(delegate ()
			{
				if (_isdisposed)
					return;

				if (!this.SupportsDisableVolume)
					return;
				if (_isdisablevolume == enabled)
					return;

				WriteBarrier();

				_isdisablevolume = enabled;
				_SettingsChanged();
			});
		}

		//
		// Setup
		//
		public void BeginSetup( ResultCallback<AudioDeviceSetup> cb_result )
		{
			BeginSetup(BeginSetupParameters.Default, cb_result);
		}

		/// <summary>
		/// Creates the Setup on the owning thread so that its snapshot of device fields is taken
		/// there, then delivers it on the client context.
		/// </summary>
		public void BeginSetup( BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result )
		{
			Post(delegate (ClientContext clientcx)
			{
				Setup setup = new Setup(this);
				clientcx.Post(delegate { cb_result(setup); });
			});
		}

		/// <summary>
		/// Holds staged edits apart from the device until commit. The _edited flags separate "set
		/// to null" from "not touched" for nullable values; for volume, a null _new_disablevolume
		/// itself means untouched.
		/// </summary>
		public class Setup : AudioDeviceSetupBase<Setup, TelnorexDevice>
		{
			private bool     _orig_disablevolume;
			private bool?    _new_disablevolume;

			private int?     _orig_buffersize;
			private bool     _edited_buffersize;
			private int?     _new_buffersize;

			private int      _orig_maxsampleratemultiplier;
			private bool     _edited_maxsampleratemultiplier;
			private int?     _new_maxsampleratemultiplier;

			private string              _orig_product_override;
			private bool                _edited_product_override;
			private string              _new_product_override;
			private Product             _product;

			public override bool AlwaysExclusiveMode => true;

			public Setup( TelnorexDevice device ) : base(device._telnorex._module, device)
			{
				_orig_disablevolume = _device._isdisablevolume;
				_orig_buffersize = _device._buffersize;
				// Stored as a plain int with 4 in place of null, matching how SupportedFormats
				// treats a missing multiplier.
				_orig_maxsampleratemultiplier = _device._maxsampleratemultiplier.GetValueOrDefault(4);

				_orig_product_override = _device._product_override;
			}

			/// <summary>
			/// Resolves a preview product from the staged override, or from the original one if it
			/// was not edited, using the same lookup rules as _UpdateProduct, without changing the
			/// device.
			/// </summary>
			protected override void UpdateImp()
			{
				string override_product_id = null;
				if (_edited_product_override) {
					override_product_id = _new_product_override;
				}
				else {
					override_product_id = _orig_product_override;
				}

				if (override_product_id != null) {
					_device._telnorex._module.DeviceDb.TryGetProduct(override_product_id, out _product);
				}
				else {
					_device._telnorex._module.DeviceDb.Autodetect(_device.AutodetectData, out _product);
				}
			}

			/// <summary>
			/// Compares each effective staged value with its snapshot, so editing a value and then
			/// setting it back counts as unchanged; for example, buffer size 500 changed to 1000
			/// and then back to 500 reports false.
			/// </summary>
			protected override bool HasUnsavedChanges
			{
				get
				{
					if ((_edited_product_override ? _new_product_override : _orig_product_override) != _orig_product_override)
						return true;

					if ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume)
						return true;

					if ((_new_buffersize ?? _orig_buffersize) != _orig_buffersize)
						return true;

					if ((this.MaxSampleRateMultiplier ?? _orig_maxsampleratemultiplier) != _orig_maxsampleratemultiplier)
						return true;

					return false;
				}
			}

			public override bool SupportsProduct => true;

			public override Product Product => Read(self => self._product);

			/// <summary>
			/// Marks the Setup dirty and stages the product's ProductId as the override; the result
			/// is reported on the client context.
			/// </summary>
			public override void SetProduct(Api.Product value, ResultCallback cb_result)
			{
				Post(delegate (ClientContext clientcx)
				{
					this.Dirty();
					_edited_product_override = true;
					if (value != null) {
						_new_product_override = ((Product)value).ProductId;
					}
					else {
						_new_product_override = "";
					}
					clientcx.Post(delegate { cb_result(Status.Success); });
				});
			}

			protected override bool SupportsVolumeControl => true;

			protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls =>
				new List<Api.AudioDeviceVolumeControl>{
					new AudioDeviceVolumeControl("device", null, null, null),
					new AudioDeviceVolumeControl("fixed", null, null, null),
				}.ToDataList();

			/// <summary>
			/// The null-coalescing operator binds tighter than ?:, so the condition tests the
			/// staged flag or, if none is staged, the original one.
			/// </summary>
			protected override AudioDeviceVolumeControl VolumeControl => Read(self =>
					self._new_disablevolume ?? self._orig_disablevolume ? new AudioDeviceVolumeControl("fixed", null, null, null) : new AudioDeviceVolumeControl("device", null, null, null));

			/// <summary>
			/// Any type other than "fixed" stages false, meaning device-controlled volume.
			/// </summary>
			protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
				=> Post(delegate ()
				{
					this.Dirty();
					_new_disablevolume = value.Type == "fixed";
				});

			public override bool Telnorex_SupportsBufferSize => true;
			public override DataList<int> Telnorex_SupportedBufferSizes => _supported_buffersizes;
			/// <summary>
			/// Returns the staged size, or the original one if none is staged; null means the
			/// network-based default applies.
			/// </summary>
			public override int? Telnorex_BufferSize => Read(self => self._new_buffersize ?? self._orig_buffersize);
			public override void Telnorex_SetBufferSize(int? value, ResultCallback cb_result)
			{
				Post(delegate ()
				{
					this.Dirty();
					_edited_buffersize = true;
					_new_buffersize = value;
				});
			}

			public override bool SupportsMaxSampleRateMultiplier => true;
			public override DataList<int> SupportedMaxSampleRateMultipliers => _supported_maxsampleratemultipliers;
			/// <summary>
			/// Once edited, a staged null reads as 4, the same way the device treats a missing
			/// multiplier; untouched, it returns the snapshot.
			/// </summary>
			public override int? MaxSampleRateMultiplier => Read(self => _edited_maxsampleratemultiplier ? (self._new_maxsampleratemultiplier ?? 4) : self._orig_maxsampleratemultiplier);
			public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
			{
				Post(delegate ()
				{
					this.Dirty();
					_edited_maxsampleratemultiplier = true;
					_new_maxsampleratemultiplier = value;
					cb_result(Status.Success);
				});
			}

			/// <summary>
			/// Marks buffer size and multiplier as edited with null values, so that a commit
			/// deletes their stored settings. Volume is staged as false, and the product override
			/// is left as it is.
			/// </summary>
			protected override void RestoreDefaultsImp(ResultCallback cb_result)
			{
				_new_disablevolume = false;

				_edited_buffersize = true;
				_new_buffersize = default(int?);

				_edited_maxsampleratemultiplier = true;
				_new_maxsampleratemultiplier = default(int?);

				cb_result(Status.Success);
			}

			/// <summary>
			/// Copies only the edited values into the device after its WriteBarrier.
			/// _SettingsChanged then persists all settings, re-resolves the product and fires
			/// Changed.
			/// </summary>
			protected override void CommitImp(ResultCallback cb_result)
			{
				_device.WriteBarrier();

				if (_new_disablevolume.HasValue)       _device._isdisablevolume = _new_disablevolume.Value;

				if (_edited_buffersize)                _device._buffersize = _new_buffersize;
				if (_edited_maxsampleratemultiplier)   _device._maxsampleratemultiplier = _new_maxsampleratemultiplier;
				if (_edited_product_override)          _device._product_override = _new_product_override;

				_device._SettingsChanged();

				cb_result(Status.Success);
			}
		}

		internal string InternalModel => _device.Data.Model;

		public string DescriptiveName
		{
			get
			{
				// Passes the resolved product's friendly name, or null when no product resolved,
				// together with the device's own display name.
				return TransportUtil.MakeDisplayName(null, _product?.FriendlyName, _device.Data.DisplayName);
			}
		}

		public EndpointType EndpointType           => EndpointType.Telnorex;
		public string       Name                   => Read(self => self.DescriptiveName);
		public string       TelnorexDeviceId       => Read(self => self._device.Data.DeviceId);
		public string       IPAddress              => Read(self => self._device.Data.Address.ToString());
		public string       Model                  => Read(self => self._device.Data.Model);
		public string       Version                => Read(self => self._device.Data.DisplayVersion);
		public string       MacAddress             => Read(self => self._device.Data.MacAddress);
		public bool         FirmwareUpdateRecommended => Read(self => self._device.Data.FirmwareUpdateRecommended);
		/// <summary>
		/// Signal strength is reported only over wifi; over ethernet both properties return null.
		/// </summary>
		public int?         SignalStrengthDbM      => Read(self => self._device.Data.IsWifi ? self._device.Data.SignalStrengthDbM : default(int?));
		public int?         SignalStrengthBars     => Read(self => self._device.Data.IsWifi ? self._device.Data.SignalStrengthBars : default(int?));
		public string       NetworkMode            => Read(self => self._device.Data.IsWifi ? "wifi" : "ethernet");
		public bool         IsEnabled              => Read(self => self._isenabled);
		Zalsabex.Broker.Api.Endpoint TelnorexAudioDevice.Endpoint  => Read(self => self._endpoint);

		public AudioDeviceCommonConfig CommonConfig => _commonconfig;
		Zalsabex.Broker.Api.AudioDeviceCommonConfig TelnorexAudioDevice.CommonConfig => _commonconfig;

		internal TelnorexAudio.Device InternalDevice => _device;

		public bool IsUserEnabled => _isenabled;

		public MQACapabilities? MQACapabilities => Zalsabex.Broker.Transport.MQACapabilities.None;

		/// <summary>
		/// If already enabled, it only returns the current endpoint. Otherwise it persists the
		/// flag, raises Enabled and fires Changed. The callback gets whatever _endpoint holds,
		/// since SetEndpoint assigns it separately.
		/// </summary>
		public void Enable( ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result )
		{
			Post(delegate(ClientContext clientcx)
			{
				if (_isenabled)
				{
					clientcx.Post(delegate { cb_result(_endpoint); });
					return;
				}

				WriteBarrier();
				_isenabled = true;
				_telnorex._module.Config.SaveTelnorexIsEnabled(this.EndpointId, _isenabled);
				if (this.Enabled != null)   this.Enabled(this);
				OnChanged();

				clientcx.Post(delegate { cb_result(_endpoint); });
			});
		}

		/// <summary>
		/// Does nothing when already disabled. Otherwise it persists false, unlinks this endpoint
		/// id in the module, raises Disabled and fires Changed.
		/// </summary>
		private void _Disable()
		{
			if (!_isenabled)
				return;

			WriteBarrier();

			_isenabled = false;
			_telnorex._module.Config.SaveTelnorexIsEnabled(this.EndpointId, _isenabled);
			_telnorex._module.UnlinkEndpoints(new Sooid[] { EndpointId });
			if (this.Disabled != null)   this.Disabled(this);
			OnChanged();
		}

		public void Disable( ResultCallback cb_result )
		{
			Post(delegate (ClientContext clientcx)
			{
				_Disable();
				clientcx.Post(delegate { cb_result(Base.Status.Success); });
			});
		}

		/// <summary>
		/// Has the same form as the key that Dispose removes from the device map.
		/// </summary>
		public string PushDeviceId => "telnorex/" + _device.Data.DeviceId;

		/// <summary>
		/// is_enabled reflects whether an endpoint is attached, not _isenabled, and zone_name is
		/// null when no endpoint is attached.
		/// </summary>
		private void _UpdatePushNeighborhood()
		{
			Zalsabex.DeviceMap.Instance.ChangeNeighborhood(
				null, null, null,
				new Zalsabex.DeviceMap.Device {
					Type = "telnorex",
					Id = _device.Data.DeviceId,
					Information = new JDictionary(
						"name",         _device.Data.DisplayName,
						"model",        _device.Data.Model,
						"version",      _device.Data.DisplayVersion,
						"ips",          new JList { _device.Data.Address.ToString() },
						"is_enabled",   this.Endpoint != null,
						"zone_name",    this.Endpoint != null ? this.Endpoint.ComputedName ?? "" : null),
				}, null);
		}

		/// <summary>
		/// Provides the shallow MemberwiseClone that the SharedObject base requests through Copy.
		/// </summary>
		protected override TelnorexDevice Copy()  { return (TelnorexDevice)this.MemberwiseClone(); }

		internal event Action<TelnorexDevice> Enabled;
		internal event Action<TelnorexDevice> Disabled;

		/// <summary>
		/// Computed on each read by hashing DeviceId, so the same device id always gives the same
		/// endpoint id and the same setting keys.
		/// </summary>
		public Sooid  EndpointId  => new Sooid(23, Zalsabex.StringHash.StringToGuid(_device.Data.DeviceId));
		public override string ToString()
		{
			// Placeholder {3} is Model and {2} is EndPoint, so the printed order differs from the
			// argument order.
			return string.Format("TelnorexDevice[DeviceId={0}, Name={1}, Model={3}, IPEndPoint={2}]", _device.Data.DeviceId, _device.Data.Name, _device.Data.EndPoint, _device.Data.Model);
		}

		/// <summary>
		/// Builds a new list on every read; all formats are stereo. For example, multiplier 2 gives
		/// 8 formats (16- and 24-bit at 44.1, 48, 88.2 and 96 kHz), null or 4 gives 12, and wired
		/// devices also get the 1-bit 2822400 format.
		/// </summary>
		public IList<StreamFormat> SupportedFormats
		{
			get
			{
				List<StreamFormat> formats = new List<StreamFormat>();

				formats.Add(new StreamFormat(2, 16,  44100, StreamChannelLayout.Unknown));
				formats.Add(new StreamFormat(2, 16,  48000, StreamChannelLayout.Unknown));

				formats.Add(new StreamFormat(2, 24,  44100, StreamChannelLayout.Unknown));
				formats.Add(new StreamFormat(2, 24,  48000, StreamChannelLayout.Unknown));

				if (!_maxsampleratemultiplier.HasValue || _maxsampleratemultiplier.Value >= 2)
				{
					formats.Add(new StreamFormat(2, 16,  88200, StreamChannelLayout.Unknown));
					formats.Add(new StreamFormat(2, 16,  96000, StreamChannelLayout.Unknown));

					formats.Add(new StreamFormat(2, 24,  88200, StreamChannelLayout.Unknown));
					formats.Add(new StreamFormat(2, 24,  96000, StreamChannelLayout.Unknown));
				}

				if (!_maxsampleratemultiplier.HasValue || _maxsampleratemultiplier.Value >= 4)
				{
					formats.Add(new StreamFormat(2, 16, 176400, StreamChannelLayout.Unknown));
					formats.Add(new StreamFormat(2, 16, 192000, StreamChannelLayout.Unknown));

					formats.Add(new StreamFormat(2, 24, 176400, StreamChannelLayout.Unknown));
					formats.Add(new StreamFormat(2, 24, 192000, StreamChannelLayout.Unknown));
				}

				if (!_device.Data.IsWifi)
				{
					formats.Add(new StreamFormat(2, 1, 2822400, StreamChannelLayout.Unknown));
				}

				return formats;
			}
		}

		internal TelnorexAudio.DeviceData DeviceData { get { return _device.Data; } }

		public Endpoint Endpoint  => _endpoint;
		/// <summary>
		/// Fires Changed and republishes the neighborhood after storing, so is_enabled and
		/// zone_name follow the new endpoint.
		/// </summary>
		internal void SetEndpoint( Endpoint endpoint )
		{
			WriteBarrier();
			_endpoint = endpoint;
			OnChanged();
			_UpdatePushNeighborhood();
		}

		/// <summary>
		/// Runs directly on the caller's thread rather than being posted; a second call returns at
		/// once.
		/// </summary>
		public void Dispose()
		{
			if (_isdisposed)
				return;

			// Disposing removes the entry from the device map under "telnorex/" plus the DeviceId,
			// the same form as PushDeviceId. Posted setters that run after this return early.
			_isdisposed = true;
			_isenabled = false;
			Zalsabex.DeviceMap.Instance.ChangeNeighborhood(
				null, null, null,
				null, "telnorex/" + this._device.Data.DeviceId);
		}

		/// <summary>
		/// Raises the shared static event through the base FireEvent, passing this device as a
		/// TelnorexAudioDevice.
		/// </summary>
		protected void  OnChanged()  { FireEvent( ChangedEvent, h => h((TelnorexAudioDevice)this) ); }

		public event Action<TelnorexAudioDevice> Changed
		{
			add     { AddHandler(ChangedEvent, value); }
			remove  { RemoveHandler(ChangedEvent, value); }
		}
	}
}
