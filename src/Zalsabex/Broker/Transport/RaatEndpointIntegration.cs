/*
 * Adapts a raat audio device to the broker's endpoint integration interface. It mirrors the
 * device's volume, mute, standby and source-selection controls into local fields, forwards
 * commands to the device's client, and pushes zone status, stream format and artwork back to the
 * device. The constructor subscribes to the client's transport and control callbacks, and each
 * control update overwrites the cached fields and raises Changed. Volume writes are throttled with
 * a one-shot timer that carries the latest value. Source selection may first run wake-on-LAN, then
 * waits a bounded time for a reconnecting client before sending request_source under a deadline.
 * Status updates are skipped when equal unless a refresh is forced, and artwork loads carry a
 * sequence number so stale results are dropped.
 */
using Base;
using Zalsabex;
using Meltelio;
using PribeNia;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Network;
using CalriRio;
using LevelDb;
using Eldelin;
using Eldelin.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Base.Utils;
using Zalsabex.Audio;
using Zalsabex;
using Zalsabex.Media;
using ImageFormat = Meltelio.ImageFormat;
using Exception = System.Exception;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Serves both the integer and the double volume views; the integer getters truncate the double
	/// fields toward zero, so a cached minimum of -80.5 reads as -80.
	/// </summary>
	public sealed class RaatEndpointIntegration : EndpointIntegration,  IDisposable, EndpointIntegrationDoubleVolume {
		readonly State _state;
		readonly RaatAudioDeviceBase _device;

		VolumeControlType _volume_control_type;
		double _min_volume;
		double _max_volume;
		double _volume;
		double _volume_step;
		bool _is_muted;
		bool _supports_standby;
		/// <summary>
		/// Null when the device reports no standby support; IsStandby treats null as false.
		/// </summary>
		bool? _is_standby;
		SourceControlStatus _sourcestatus;
		bool _supports_source_selection;
		/// <summary>
		/// When true, the control callback stores the reported volume and mute in the two settings
		/// objects below on every update after the first.
		/// </summary>
		bool _volume_requires_external_persistence;
		AudioDeviceBranding _branding;
		AudioDeviceBranding _bridge_branding;
		EldelinSettings _ext_persistence_mute;
		EldelinSettings _ext_persistence_volume;
		/// <summary>
		/// Latest volume asked for while a throttled send is pending; the timer sends this value,
		/// not the one that armed it.
		/// </summary>
		double _last_volume;
		/// <summary>
		/// Keeps SetVolumeDouble to at most one armed timer at a time.
		/// </summary>
		bool _timer_pending;
		/// <summary>
		/// Time of the last volume send; starting at MinValue makes the gap to the first call
		/// large, so that call goes out at once.
		/// </summary>
		DateTime _last_volume_set= DateTime.MinValue;

		// Poll interval while waiting for a reconnecting raat client during source select.
		const int ClientReadyPollMs= 250;
		// Cap on how long to wait for the client to reconnect before failing the select.
		const int ClientReadyTimeoutMs= 5000;

		// raat request_source carries no reply timeout, so clients that never answer it would leave us waiting forever. Arm a backstop.
		internal const int RequestSourceTimeoutMs= 45000;

		public RaatEndpointIntegration(State state, RaatAudioDeviceBase device) {
			_state= state;
			_device= device;

			// A transport message may carry a button, a seek, or both, and each is dispatched on
			// its own; a seek whose mode is neither "relative" nor "absolute" is ignored.
			_device.Client.SubscribeTransport(transport => {
				var control= transport.GetOptString("button");
				if (control != null) {
					OnTransportControl(control);
				}

				var seek= transport.GetOptObject("seek");
				if (seek != null) {
					switch (seek.GetOptString("mode")) {
						case "relative":
							OnTransportSeek(seek.GetInt("seconds"), SeekMode.Relative);
							break;
						case "absolute":
							OnTransportSeek(seek.GetInt("seconds"), SeekMode.Absolute);
							break;
					}
				}
			});

			// Captured by the control callback below, so only the first update that needs external
			// persistence loads the stored values; later ones save.
			bool first_time= true;

			// branding (used to munge device name)
			if (_device is RaatAudioDevice) {
				var raat_device= _device as RaatAudioDevice;
				_branding= AudioDeviceMunge.GetBranding(AudioDeviceMungeType.None, raat_device.Vendor, raat_device.Model, DescriptiveName, null);
			} else if (_device is RaatServerAudioDevice) {
				var local_device= _device as RaatServerAudioDevice;
				if (local_device.Vendor != null && local_device.Model != null) {
					_branding= AudioDeviceMunge.GetBranding(AudioDeviceMungeType.None, local_device.Vendor, local_device.Model, local_device.InterfaceName, local_device.UsbId);
				} else {
					_branding= AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Local, local_device.Vendor, local_device.Model ?? local_device.Name, local_device.InterfaceName, local_device.UsbId);
				}
			}

			// When the client reports the alsa device behind it and that hardware brands differently,
			// the hardware's branding is used and the previous one is kept as the bridge branding.
			if (_device.Client.OutputInfo != null) {
				var alsa_device= _device.Client.OutputInfo.GetOptObject("alsa_device");
				// No alsa_device object in the output info means no candidate branding and no
				// swap.
				var bridge_branding= alsa_device == null ? null : AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Local, null, alsa_device.GetOptString("name"), alsa_device.GetOptString("longname"), alsa_device.GetOptString("usbid"));
				if (bridge_branding != null && !bridge_branding.Equals(_branding)) {
					_bridge_branding= _branding;
					_branding= bridge_branding;
				}
			}

			// Subscribes under the broker id. Each control update rewrites the cached volume,
			// standby and source fields, then raises Changed.
			_device.Client.SubscribeControls(_state.BrokerId.ToString(), (controls) => {
				// A None volume type is shown as Fixed with zeroed range and volume; _volume_step
				// and _is_muted keep their previous values.
				if (controls.VolumeType != RaatVolumeType.None) {
					switch (controls.VolumeType) {
						case RaatVolumeType.Db:
							_volume_control_type= VolumeControlType.DigitalAttenuationDb;
							break;
						case RaatVolumeType.Incremental:
							_volume_control_type= VolumeControlType.Incremental;
							break;
						case RaatVolumeType.HiddenNumber:
							_volume_control_type= VolumeControlType.HiddenNumber;
							break;
						default:
							_volume_control_type= VolumeControlType.Other;
							break;
					}
					_min_volume= controls.MinVolume;
					_max_volume= controls.MaxVolume;
					_volume= controls.Volume;
					// A device that reports no step gets a step of 1.
					_volume_step= controls.VolumeStep ?? 1;
					_is_muted= controls.IsMuted;
					_volume_requires_external_persistence = controls.VolumeRequiresExternalPersistence;

					if (_volume_requires_external_persistence) {
						// The settings objects are keyed on the encoded endpoint id. Stored values
						// are pushed back to the device through SetVolumeDouble and SetMute; the
						// range fields were set just above, so the clamp in SetVolumeDouble uses
						// the device's current range.
						if (first_time) {
							first_time= false;
							_ext_persistence_volume= new EldelinSettings("raat-ext-volume-" + Sooid.Encode(device.EndpointId));
							_ext_persistence_mute= new EldelinSettings("raat-ext-mute-" + Sooid.Encode(device.EndpointId));

							if (_ext_persistence_volume.Exists) {
								SetVolumeDouble(_ext_persistence_volume.Double);
							}

							if (_ext_persistence_mute.Exists) {
								SetMute(_ext_persistence_mute.Bool);
							}
						}
						else {
							// Later updates save what the device reports, so the stored values
							// follow the device, including changes made on the device itself.
							_ext_persistence_mute.Bool= _is_muted;
							_ext_persistence_volume.Double= _volume;
						}
					}
				}
				else {
					_volume_control_type= VolumeControlType.Fixed;
					_min_volume= 0;
					_max_volume= 0;
					_volume= 0;
					_volume_requires_external_persistence= false;
				}
				_supports_standby= controls.SupportsStandby;
				if (_supports_standby) {
					_is_standby= controls.IsStandby;
				} else {
					_is_standby= null;
				}
				// Standby outranks selection: a device in standby reads as Standby whatever
				// IsSourceSelected says; without source-selection support the status is
				// Indeterminate.
				if (controls.SupportsSourceSelection) {
					if (controls.IsStandby == true) {
						_sourcestatus= SourceControlStatus.Standby;
					} else if (controls.IsSourceSelected == true) {
						_sourcestatus= SourceControlStatus.Selected;
					} else if (controls.IsSourceSelected == false) {
						_sourcestatus= SourceControlStatus.Deselected;
					} else if (controls.IsSourceSelected == null) {
						_sourcestatus= SourceControlStatus.Indeterminate;
					}
				} else {
					_sourcestatus= SourceControlStatus.Indeterminate;
				}
				_supports_source_selection= controls.SupportsSourceSelection;

				// Raised on every control update, whether or not any cached value changed.
				OnChanged();
			});
		}

		public void Dispose() {
		}

		internal RaatAudioDeviceBase Device
        {
			get { return _device; }
        }

		/// <summary>
		/// DisableVolume masks every volume getter to None, 0 or false; the cached fields keep
		/// updating underneath, so clearing the flag shows current values again.
		/// </summary>
		public VolumeControlType VolumeControlType { get { return _device.DisableVolume ? VolumeControlType.None : _volume_control_type; } }

		public double MinVolumeDouble { get { return _device.DisableVolume ? 0 : _min_volume; } }
		public double MaxVolumeDouble { get { return _device.DisableVolume ? 0 : _max_volume; } }
		public double VolumeDouble { get { return _device.DisableVolume ? 0 : _volume; } }
		public double VolumeStepDouble { get { return _device.DisableVolume ? 0 : _volume_step; } }

		public int MinVolume { get { return _device.DisableVolume ? 0 : (int) _min_volume; } }
		public int MaxVolume { get { return _device.DisableVolume ? 0 : (int) _max_volume; } }
		public int Volume { get { return _device.DisableVolume ? 0 : (int) _volume; } }
		public bool IsMuted { get { return _device.DisableVolume ? false : _is_muted; } }

		public SourceControlStatus SourceStatus { get { return _sourcestatus; } }

		public bool SupportsStandby { get { return _supports_standby; } }
		public bool IsStandby { get { return _is_standby == true; } }
		public bool SupportsSourceSelection { get { return _supports_source_selection; } }
		public string DescriptiveName { get { return _device.DescriptiveName; } }
		public Guid? PrivateToMachineId { get { return _device.PrivateToMachineId; } }
		public AudioDeviceBranding BridgeBranding { get { return _bridge_branding; } }
		public AudioDeviceBranding Branding { get { return _branding; } }

		/// <summary>
		/// An offline device that can be woken is only marked as in standby locally, and Changed is
		/// raised here. Otherwise the client is asked, and the new state arrives with the next
		/// control update.
		/// </summary>
		public void Standby() {
			// device is already offline but can be woken: just mark it as in standby
			var raatDevice= _device as RaatAudioDevice;
			if (raatDevice != null && !raatDevice.IsConnected && raatDevice.SupportsWakeup) {
				_is_standby= true;
				_sourcestatus= SourceControlStatus.Standby;
				OnChanged();
				return;
			}

			// standby for raat
			_device.Client.Standby();
		}

		/// <summary>
		/// From standby, an offline wakeable device is sent wake-on-LAN and a source select follows
		/// once the wake routine completes; an online or non-wakeable device is selected directly.
		/// Out of standby, the request goes through the EndpointIntegration Standby call.
		/// </summary>
		public void ToggleStandby() {
			var raatDevice= _device as RaatAudioDevice;
			if (_is_standby == true) {
				if (raatDevice != null && raatDevice.SupportsWakeup && !raatDevice.IsConnected) {
					var wakeOnLanCTS= new CancellationTokenSource();
					var cx= CallingThread.Current;
					// Cancels the wake-on-LAN token as soon as the device reports itself
					// connected, so the wake routine can stop early.
					var listener= new Action<Broker.Api.RaatAudioDevice>(delegate(Broker.Api.RaatAudioDevice device) {
						var raatDevice2= device as RaatAudioDevice;
						if (raatDevice2 != null && raatDevice2.IsConnected) {
							Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
							wakeOnLanCTS.Cancel();
						}
					});
					var wakeOnLan= new WakeOnLanDevice(raatDevice.WoLgInterfaces);
					// The completion is posted back to the captured calling thread, where it
					// unsubscribes the listener before selecting the source.
					wakeOnLan.RunWakeUp(wakeOnLanCTS.Token,
						() => cx.Post(delegate { raatDevice.Changed -= listener; SelectSource(result => {}); })
					);
					raatDevice.Changed+= listener;
				}
				else {
					SelectSource(result => {});
				}
			} else {
				(this as EndpointIntegration).Standby();
			}
		}

		/// <summary>
		/// Unlike SelectSource, the wake path reports Success as soon as the wake routine completes
		/// and does not select the source; every other case is a plain SelectSource.
		/// </summary>
		public void WakeUp(Base.ResultCallback cb_result) {
			var raatDevice= _device as RaatAudioDevice;
			if (_is_standby == true && raatDevice != null && raatDevice.SupportsWakeup && !raatDevice.IsConnected) {
				var wakeOnLanCTS= new CancellationTokenSource();
				var cx= CallingThread.Current;
				var listener= new Action<Broker.Api.RaatAudioDevice>(delegate(Broker.Api.RaatAudioDevice device) {
					var raatDevice2= device as RaatAudioDevice;
					if (raatDevice2 != null && raatDevice2.IsConnected) {
						Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
						wakeOnLanCTS.Cancel();
					}
				});
				var wakeOnLan= new WakeOnLanDevice(raatDevice.WoLgInterfaces);
				wakeOnLan.RunWakeUp(wakeOnLanCTS.Token,
					() => cx.Post(delegate { raatDevice.Changed -= listener; cb_result(Base.Status.Success); })
				);
				raatDevice.Changed+= listener;
			}
			else {
				SelectSource(cb_result);
			}
		}

		public void SetVolume(int volume) {
			SetVolumeDouble(volume);
		}

		/// <summary>
		/// The device's own AutoName wins. Otherwise only a server device on this machine that is
		/// the system output gets its descriptive name, and everything else gets null.
		/// </summary>
		public string AutoName
		{
			get {
				if (_device.AutoName != null) return _device.AutoName;
				var local_device = _device as RaatServerAudioDevice;
				if (local_device != null && local_device.RaatServer.MachineId == MachineId.GetMachineId() && local_device.IsSystemOutput) {
					return DescriptiveName;

				}
				return null;
			}
		}

		/// <summary>
		/// Clamps to the truncated integer range, updates the cached volume and raises Changed at
		/// once, then sends to the client at most once per 125 ms.
		/// </summary>
		public void SetVolumeDouble(double volume) {
			// Disabled volume must no-op (not even a cached write).
			if (_device.DisableVolume) {
				return;
			}

			var now= Monotonic.Now;
			var since= now - _last_volume_set;
			var delay= TimeSpan.FromMilliseconds(125);

			// Clamping uses the integer getters, so a range of -80.5 to 0 clamps a request of
			// -80.5 to -80.
			if (volume > MaxVolume) {
				volume= MaxVolume;
			}

			if (volume < MinVolume) {
				volume = MinVolume;
			}

			if (_volume != volume) {
				_volume= volume;
				OnChanged();
			}

			// Example: a send at t=0; a call at t=40 arms a timer for 85 ms; a call at t=90 only
			// replaces _last_volume; at t=125 the timer sends the t=90 value and restamps
			// _last_volume_set.
			if (since > delay && !_timer_pending) {
				_device.Client.SetVolume(volume);
				_last_volume_set= now;
			}
			else {
				if (!_timer_pending) {
					_timer_pending= true;
					_last_volume= volume;
					CallingThread.Current.AddOneShotTimer(delay-since,
						delegate {
							_timer_pending= false;
							_last_volume_set= Monotonic.Now;
							_device.Client.SetVolume(_last_volume);
						}
					);
				}
				else {
					_last_volume= volume;
				}
			}
		}

		/// <summary>
		/// Passed straight to the client with no DisableVolume check and no clamping; the resulting
		/// volume comes back through the control callback.
		/// </summary>
		public void IncrementVolume(int inc) {
			_device.Client.IncrementVolume(inc);
		}

		public void IncrementVolumeDouble(double inc) {
			_device.Client.IncrementVolume(inc);
		}

		// set whether or not audio should be muted on this device
		public void SetMute(bool mute) {
			// Disabled volume must no-op, mute changes included.
			if (_device.DisableVolume) {
				return;
			}
			// pass to raat
			_device.Client.SetMute(mute);
		}

		// toggle mute on this device
		public void ToggleMute() {
			if (_device.DisableVolume) {
				return;
			}
			_device.Client.ToggleMute();
		}

		// Whether the endpoint's raat client is usable right now, mid-reconnect, or gone.
		RaatClientReadiness _ClientReadiness() {
			var client= _device.Client;
			if (client == null) {
				return RaatClientReadiness.Gone;
			}
			if (client.IsConnected && client.LocalEndPoint != null) {
				return RaatClientReadiness.Ready;
			}
			return RaatClientReadiness.Reconnecting;
		}

		/// <summary>
		/// On the wake path a successful select is reported as the status "SuccessReconnected", so
		/// callers can tell the device had to be woken; failures pass through unchanged.
		/// </summary>
		public void SelectSource(Base.ResultCallback cb_result) {
			var raatDevice = _device as RaatAudioDevice;
			if (_is_standby == true && raatDevice != null && raatDevice.SupportsWakeup && !raatDevice.IsConnected) {
				// standby means wake-on-lan
				var wakeOnLanCTS= new CancellationTokenSource();
				var cx= CallingThread.Current;
				var listener= new Action<Broker.Api.RaatAudioDevice>(delegate(Broker.Api.RaatAudioDevice device) {
					var raatDevice2= device as RaatAudioDevice;
					if (raatDevice2 != null && raatDevice2.IsConnected) {
						Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
						wakeOnLanCTS.Cancel();
					}
				});
				var wakeOnLan= new WakeOnLanDevice(raatDevice.WoLgInterfaces);
				wakeOnLan.RunWakeUp(wakeOnLanCTS.Token,
					() => cx.Post(delegate { raatDevice.Changed -= listener; DoSelectSource(result => cb_result((result.Status == Base.Status.Success) ? new Base.Status("SuccessReconnected") : result)); })
				);
				raatDevice.Changed+= listener;
			}
			else {
				// select source
				DoSelectSource(cb_result);
			}
		}

		/// <summary>
		/// Gone fails at once with NotConnected, Ready sends request_source, and Reconnecting polls
		/// before doing either.
		/// </summary>
		void DoSelectSource(Base.ResultCallback cb_result) {
			switch (_ClientReadiness()) {
				case RaatClientReadiness.Ready:
					_RequestSource(cb_result);
					break;
				case RaatClientReadiness.Gone:
					// No client at all: fail the select.
					Log.WriteWarning("Raat device {0} has no client to select a source on", DescriptiveName);
					cb_result(new Base.Status("NotConnected"));
					break;
				default:
					// Reconnecting: bounded wait for the client to come back, then either
					// send request_source or fail the select.
					Log.WriteWarning("Raat device {0} is reconnecting; waiting up to {1}ms to select its source", DescriptiveName, ClientReadyTimeoutMs);
					var cx = CallingThread.Current;
					// Hands the readiness check, a monotonic clock and one-shot timers on the
					// calling thread to RaatClientWait, with a 250 ms poll and a 5000 ms limit;
					// the callback gets false when the client did not come back.
					new RaatClientWait(_ClientReadiness, () => Monotonic.Now, (ms, action) => cx.AddOneShotTimer(ms, action), ClientReadyPollMs, ClientReadyTimeoutMs)
						.Run(reconnected => {
							if (!reconnected) {
								Log.WriteWarning("Raat device {0} did not reconnect in {1}ms; failing source select", DescriptiveName, ClientReadyTimeoutMs);
								cb_result(new Base.Status("NotConnected"));
								return;
							}
							_RequestSource(cb_result);
						});
					break;
			}
		}

		/// <summary>
		/// Reads the client and its endpoint afresh, since either may have changed during a
		/// reconnect wait.
		/// </summary>
		void _RequestSource(Base.ResultCallback cb_result) {
			var client= _device.Client;
			var serverit = client?.LocalEndPoint;
			if (serverit == null) {
				cb_result(new Base.Status("NotConnected"));
				return;
			}
			// Switching sources to us always means the panel needs a fresh full update
			// even if nothing about the now-playing track changed.
			_ForceFrontPanelRefresh();
			// not all clients support this
			if (!client.IsSourceSelectionSupported) {
				cb_result(Base.Status.Success);
				return;
			}

			// The URL points at this server's HTTP port on the address the client is connected
			// through, forced to IPv4, so the device can reach the display page.
			var port = _state.Server.HttpPort;
			var address = serverit.Address;
			Base.Utils.EnsureIPv4Address(ref address);
			// The same encoded id is sent as both endpointId and zoneId.
			var id = new Sooid(22, _device.EndpointId.GuidData);
			string url= $"http://{address}:{port}/display/2/?endpoint_id={Uri.EscapeDataString(Sooid.Encode(id))}";
			// Display devices of this type also get their unique id as display_key.
			if (_device is TizenDisplayRaatAudioDevice) {
				url+= $"&display_key={Uri.EscapeDataString(_device.UniqueId)}";
			}
			
			var source_info= new Base.JDictionary() {
				{ 
					"app_init_data", new Base.JDictionary() {
						{ "endpointId",	Sooid.Encode(id) },
						{ "zoneId",		Sooid.Encode(id) },
						{ "coreid",		_state.Config.UniqueId.ToString() },
						{ "url",		url }
					}
				},
				{ "app_id",                 "YOUR_TIZEN_APP_ID" },
				{ "app_message_port_name",  "ZALSABEX_DISPLAY_PORT" },
				{ "request",                "open" },
			};

			// raat provides no reply timeout on request_source, so give up after RequestSourceTimeoutMs.
			var cx= CallingThread.Current;

			// Arms a 45 s timer on the calling thread; if request_source has not finished by then,
			// the warning is logged and NetworkTimeout is reported instead. Any response other
			// than Success maps to UnexpectedError.
			RaatRequestDeadline.Run<Base.Result>(
				(ms, action) => cx.AddOneShotTimer(ms, action),
				RequestSourceTimeoutMs,
				timedout: Base.Status.NetworkTimeout,
				on_timeout: () => Log.WriteWarning("Raat device {0} never answered request_source in {1}ms; failing source select", DescriptiveName, RequestSourceTimeoutMs),
				send: finish => client.RequestSource(source_info, result => {
					if (result == RaatRequestSourceResponse.Success) {
						finish(Base.Status.Success);
					} else {
						finish(Base.Status.UnexpectedError);
					}
				}),
				cb_result: r => cb_result(r));
		}

		/// <summary>
		/// Each of these raises its event only when a handler is attached.
		/// </summary>
		void OnTransportSeek(int seconds, SeekMode mode) {
			if (TransportSeek != null) TransportSeek(this, seconds, mode);
		}

		void OnTransportControl(string control) {
			if (TransportControl != null) TransportControl(this, control);
		}

		void OnChanged() {
			if (Changed != null) Changed(this);
		}

		void OnUnlink() {
			if (Unlink != null) Unlink(this);
		}

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		public event EndpointIntegration_TransportControlDelegate TransportControl;
		public event EndpointIntegration_ChangedDelegate Changed;
		public event EndpointIntegration_UnlinkDelegate Unlink;

		/// <summary>
		/// Read on every UpdateTransport call; when the bit is set, fixed placeholder strings
		/// replace the now-playing fields.
		/// </summary>
		Zalsabex.BitsManagement.Bit __frontpanel_test_bit= Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.raat.frontpanel_test");

		// Makes the next status update go out even if unchanged, artwork included.
		void _ForceFrontPanelRefresh() {
			_force_frontpanel_refresh= true;
			_force_update_image= true;
		}

		/// <summary>
		/// Two images match only as the same reference or with the same non-null URL; distinct
		/// images with null URLs count as different and cause an artwork send.
		/// </summary>
		bool _ImagesSame(Broker.Api.Image a, Broker.Api.Image b) {
			if (a == b) {
				return true;
			}
			if (a == null || b == null) {
				return false;
			}
			if (a.Url != null && a.Url == b.Url) {
				return true;
			}
			return false;
		}

		bool _force_update_image= false;
		// Set whenever the panel must be re-told about the current state even though
		// _last_status didn't change identity-wise (see _ForceFrontPanelRefresh).
		bool _force_frontpanel_refresh= false;
		/// <summary>
		/// Incremented for every artwork load; a load's callback acts only if its number is still
		/// the latest.
		/// </summary>
		int _imgload_seq= 0;
		ZoneStatus _last_status;
		Zalsabex.Audio.StreamFormat _last_format;
		Broker.Api.Image _last_image;

		/// <summary>
		/// Equal formats, including null twice, are dropped; a new format goes out through
		/// UpdateTransport, which waits for a status.
		/// </summary>
		public void UpdateStreamFormat(Zalsabex.Audio.StreamFormat format) {
			if (object.Equals(format, _last_format)) {
				return;
			}
			_last_format = format;
			UpdateTransport();
		}

		// A transition into an active state (stop → play/pause) forces a full
		// refresh of the panel, even if the track/seek values did not change.
		internal static bool ShouldForceFrontPanelRefresh(ZoneStatus previous, ZoneStatus current) {
			// Example: Stopped to Playing gives true, Paused to Playing gives false, and a null
			// previous status gives false.
			bool IsActive(ZoneState state) => state == ZoneState.Playing || state == ZoneState.Paused;
			if (previous == null || current == null) {
				return false;
			}
			return !IsActive(previous.State) && IsActive(current.State);
		}

		// Initial state (no prior status) and a pending force-refresh both mean
		// the panel must be told, even if the new status is value-equal to what
		// was mirrored (e.g. switching sources back to a stopped, identical zone).
		internal static bool ShouldSendFrontPanelStatus(ZoneStatus previous, ZoneStatus current, bool refreshPending) {
			// A first status (previous null) differs from any non-null status, so it is always
			// sent.
			return refreshPending || !object.Equals(previous, current);
		}

		/// <summary>
		/// Only statuses that pass the check are recorded, so _last_status always holds the last
		/// one sent.
		/// </summary>
		public void UpdateStatus(ZoneStatus status) {
			// Must run BEFORE the equality dedup below, so that a transition into an
			// active state is sent even when the status compares equal to the last one.
			if (ShouldForceFrontPanelRefresh(_last_status, status)) {
				_ForceFrontPanelRefresh();
			}

			if (!ShouldSendFrontPanelStatus(_last_status, status, _force_frontpanel_refresh)) {
				return;
			}
			_last_status= status;
			UpdateTransport();
		}

		/// <summary>
		/// Both force flags are cleared here even when the client supports neither transport
		/// update, so a forced refresh is used up by one call.
		/// </summary>
		void UpdateTransport() {
			// UpdateTransport can be reached from UpdateStreamFormat before any status has
			// arrived; nothing is sent until a status has been recorded, and the format goes out
			// with it.
			if (_device.Client == null || _last_status == null) {
				return;
			}

			var send_image= _force_update_image;
			_force_update_image= false;
			_force_frontpanel_refresh= false;

			var zone_status= _last_status;
			var effective_format = _last_format;
			
			// is_pause_allowed is also true when the now-playing item has a channel and the zone
			// is playing or paused.
			if (_device.Client.IsTransportSupported && _device.Client.IsTransportUpdateStatusSupported) {
				// update state
				var transport= new JDictionary() {
                    { "loop", zone_status.Loop.ToString().ToLowerInvariant() }
                    ,{ "shuffle", zone_status.Shuffle }
                    ,{ "state", zone_status.State.ToString().ToLowerInvariant() }
                    ,{ "seek", zone_status.Seek }
                    ,{ "is_previous_allowed", zone_status.IsPreviousAllowed }
                    ,{ "is_next_allowed", zone_status.IsNextAllowed }
                    ,{ "is_pause_allowed", zone_status.IsPauseAllowed || (zone_status.NowPlaying != null && zone_status.NowPlaying.Channel != null && (zone_status.State == ZoneState.Playing || zone_status.State == ZoneState.Paused)) }
                    ,{ "is_play_allowed", zone_status.IsPlayAllowed }
                    ,{ "is_seek_allowed", zone_status.IsSeekAllowed }
                };

				if (effective_format != null) {
					transport["stream_format"] = new JDictionary() {
						{ "sample_type", effective_format.BitsPerSample == 1 ? "dsd" : "pcm" },
						{ "sample_rate", effective_format.SampleRate },
						{ "bits_per_sample", effective_format.BitsPerSample },
						{ "channels", effective_format.Channels },
					};
				}

				if (zone_status.NowPlaying != null) {
					var now_playing= new JDictionary();
					// NOTE: hack to activate device test
					if (__frontpanel_test_bit.GetBool(false)) {
						now_playing["title"]= "TITLE";
						now_playing["artist"]= "ARTIST";
						now_playing["composer"]= "COMPOSER";
						now_playing["length"]= 12345;
						now_playing["channel"]= "CHANNEL";
						now_playing["album"]= "ALBUM";
						now_playing["one_line"]= "ONE_LINE";
						now_playing["two_line_title"]= "TWO_LINE_TITLE";
						now_playing["two_line_subtitle"]= "TWO_LINE_SUBTITLE";
						now_playing["three_line_title"]= "THREE_LINE_TITLE";
						now_playing["three_line_subtitle"]= "THREE_LINE_SUBTITLE";
						now_playing["three_line_subsubtitle"]= "THREE_LINE_SUBSUBTITLE";
					}
					else {
						now_playing["title"]= zone_status.NowPlaying.Title;
						now_playing["artist"]= zone_status.NowPlaying.Artist;
						now_playing["composer"]= zone_status.NowPlaying.Composer;
						now_playing["length"]= zone_status.NowPlaying.Length;
						now_playing["channel"]= zone_status.NowPlaying.Channel;
						now_playing["album"]= zone_status.NowPlaying.Album;
						now_playing["one_line"]= zone_status.NowPlaying.OneLine;
						now_playing["two_line_title"]= zone_status.NowPlaying.TwoLineTitle;
						now_playing["two_line_subtitle"]= zone_status.NowPlaying.TwoLineSubtitle;
						now_playing["three_line_title"]= zone_status.NowPlaying.ThreeLineTitle;
						now_playing["three_line_subtitle"]= zone_status.NowPlaying.ThreeLineSubtitle;
						now_playing["three_line_subsubtitle"]= zone_status.NowPlaying.ThreeLineSubsubtitle;

						var client_endpoint= _device.Client.LocalEndPoint;
						if (zone_status.NowPlaying.Image?.Url != null && client_endpoint != null) {
							// raat expects 'artwork_url' to be a URL where the client can fetch the artwork from
							try {
								// Use Null-Conditional Operator to unwrap the URL to a local variable
								var raw_url = zone_status.NowPlaying.Image?.Url;
								var port = _state.Server.HttpPort;

								// we need to create a URL the client can access (not bound to all ports with 0.0.0.0 though"
								// we take the local ip address of the endpoint ...
								var address = client_endpoint.Address;
								Base.Utils.EnsureIPv4Address(ref address);

								var http_server = $"http://{address}:{port}";
								now_playing["artwork_url"] = raw_url!.Replace("broker://", http_server).Replace("__ZALSABEX_IMAGE_SIZE__", "1024");
							}
							catch (Exception e) {
								Base.Log.WriteWarning("failed to get artwork url: " + e.Message);
							}
						}
						else {
							now_playing["artwork_url"]= null;
						}
					}
					transport["now_playing"]= now_playing;
				}

				// update transport
				_device.Client.UpdateTransport(transport);

			}

			if (_device.Client.IsTransportSupported && _device.Client.IsTransportUpdateArtworkSupported) {
				// update image
				var image= zone_status.NowPlaying == null ? null : zone_status.NowPlaying.Image;
				// Artwork goes out when the image changed or a forced refresh is pending.
				if (!_ImagesSame(_last_image, image) || send_image) {
					// cancel pending load
					var imgload_seq= ++_imgload_seq;

					if (image == null) {
						_device.Client.UpdateArtwork(null, null);
					} else {
						// The size comes from the client's transport info, 500 when the client
						// gives none.
						var before_artwork_size=_device.Client.TransportInfo.GetOptInt("artwork_size");
						int  artwork_size=before_artwork_size.GetValueOrDefault(500);
						_state.Images.GetDisplayImageBytes(image, new ImageScaleSpec() { Size= artwork_size }, ImageFormat.Jpeg, result => {
							if (result.IsSuccess) {
								// Only the newest load updates the artwork, and only while the
								// client is still present.
								if (imgload_seq == _imgload_seq && _device.Client != null) {
									_device.Client.UpdateArtwork("image/jpeg", result.Value);
								}
							}
							else {
								if (imgload_seq == _imgload_seq && _device.Client != null) {
									_device.Client.UpdateArtwork(null, null);
								}
							}
						});
					}
					// Recorded before the load finishes, so a failed load is not retried until the
					// image changes or a refresh is forced.
					_last_image = image;
				}
			}
		}
	}
}
