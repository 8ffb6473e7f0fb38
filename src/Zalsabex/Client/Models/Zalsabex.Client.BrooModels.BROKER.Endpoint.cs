/*
 * Extends Endpoint with volume control, volume limits and lookups of the transport audio device
 * bound to an endpoint. Each volume write first passes the request through Roundify with
 * VolumeStepDouble. It then sets or clears a per-endpoint override in VolumeOverrideProperty,
 * tells RootBase the endpoint changed, and sends the value as a double or an integer depending on
 * SupportsVolumeDouble. property_get_volume returns the override ahead of the reported volume, so
 * the begin/end pairs decide what readers see while an adjustment is pending. Each begin call
 * needs a matching end or clear call to drop its override.
 */
using System;
using System.Linq;

namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zalsabex.Broker.Api.Endpoint</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Endpoint))]
	[global::Zendazo.ExposeProperty("endpoint_id", "EndpointId")]
	[global::Zendazo.ExposeProperty("signal_path", "SignalPath")]
	[global::Zendazo.ExposeProperty("type", "Type")]
	[global::Zendazo.ExposeProperty("is_available", "IsAvailable")]
	[global::Zendazo.ExposeProperty("zone", "Zone")]
	[global::Zendazo.ExposeProperty("link_candidates", "LinkCandidates")]
	[global::Zendazo.ExposeProperty("volume_control_type", "VolumeControlType")]
	[global::Zendazo.ExposeProperty("is_muted", "IsMuted")]
	[global::Zendazo.ExposeProperty("name", "Name")]
	[global::Zendazo.ExposeProperty("descriptive_name", "DescriptiveName")]
	[global::Zendazo.ExposeMethod("set_mute", "SetMute")]
	[global::Zendazo.ExposeMethod("toggle_mute", "ToggleMute")]
	[global::Zendazo.ExposeMethod("set_name", "SetName")]
	[global::Zendazo.ExposeProperty("private_to_machine_id", "PrivateToMachineId")]
	[global::Zendazo.ExposeProperty("supports_source_controls", "SupportsSourceControls")]
	[global::Zendazo.ExposeProperty("source_controls", "SourceControls")]
	[global::Zendazo.ExposeProperty("supports_volume_limits", "SupportsVolumeLimits")]
	[global::Zendazo.ExposeProperty("product", "Product")]
	[global::Zendazo.ExposeProperty("bridge_product", "BridgeProduct")]
	[global::Zendazo.ExposeProperty("transducer_product", "TransducerProduct")]
	[global::Zendazo.ExposeProperty("icon_key", "IconKey")]
	public static class brooexposure_BROKEREndpoint
	{
		/// <summary>
		/// Per-endpoint volume that property_get_volume reports instead of the endpoint's own
		/// value. The lambda passed in returns null for any endpoint, which is the no-override
		/// state. Each writer below follows Set with NotifyChanged so that listeners re-read the
		/// value.
		/// </summary>
		public static readonly global::Zalsabex.Client.AttachedProperty<global::Zalsabex.Broker.Api.Endpoint, global::System.Double?> VolumeOverrideProperty = new(_ => null);

		static brooexposure_BROKEREndpoint()
		{
		}

		/// <summary>
		/// An endpoint counts as private exactly when PrivateToMachineId holds a value, whatever
		/// that value is.
		/// </summary>
		public static global::System.Boolean property_get_is_private(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return ep.PrivateToMachineId.HasValue;
		}

		/// <summary>
		/// The limits are passed on as given, nulls included. cb receives the Result's Status cast
		/// to string when the endpoint replies, and it is called without a null check, so it must
		/// be supplied.
		/// </summary>
		public static void method_set_volume_limits(this global::Zalsabex.Broker.Api.Endpoint self, global::System.Double? hard_limit_min, global::System.Double? hard_limit_max, global::System.Double? soft_limit, global::System.Action<global::System.String> cb)
		{
			self.SetVolumeLimits(hard_limit_min, hard_limit_max, soft_limit, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}

		/// <summary>
		/// Shared sender for the volume methods. On double-capable endpoints cb runs when
		/// SetVolumeDouble reports back, whatever the result. Otherwise the value is cast to Int32,
		/// which truncates toward zero (42.7 becomes 42), and cb runs at once without waiting for
		/// the endpoint. cb may be null.
		/// </summary>
		static void set_volume_core(global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double d, global::System.Action cb)
		{
			if (ep.SupportsVolumeDouble)
				ep.SetVolumeDouble(d, new global::Base.ResultCallback((global::Base.Result _) => {
					cb?.Invoke();
				}));
			else
			{
				ep.SetVolume((global::System.Int32)d);
				cb?.Invoke();
			}
		}

		/// <summary>
		/// Plain set: the override is cleared before sending. Readers therefore see the endpoint's
		/// reported volume, not the target, until the endpoint reports the new value.
		/// </summary>
		public static void method_set_volume(this global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double d, global::System.Action cb)
		{
			d = global::Base.Utils.Roundify(ep.VolumeStepDouble, d);
			VolumeOverrideProperty.Set(ep, null);
			global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
			set_volume_core(ep, d, cb);
		}

		/// <summary>
		/// Pins the shown volume to ep.Volume as read before the write, so readers keep seeing the
		/// old value while the new one is sent. The pin stays until method_end_set_ganged_volume or
		/// another call clears it.
		/// </summary>
		public static void method_begin_set_ganged_volume(this global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double d, global::System.Action cb)
		{
			d = global::Base.Utils.Roundify(ep.VolumeStepDouble, d);
			VolumeOverrideProperty.Set(ep, ep.Volume);
			global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
			set_volume_core(ep, d, cb);
		}
		/// <summary>
		/// Ends a ganged adjustment. Without this call, property_get_volume keeps returning the
		/// value pinned by method_begin_set_ganged_volume.
		/// </summary>
		public static void method_end_set_ganged_volume(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			VolumeOverrideProperty.Set(ep, null);
			global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
		}

		/// <summary>
		/// Stores the adjusted target as the override before the write goes out, so it shows at
		/// once. The override is left in place after the endpoint answers; method_end_set_volume or
		/// method_clear_tmp_volume removes it.
		/// </summary>
		public static void method_begin_set_volume(this global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double d, global::System.Action cb)
		{
			d = global::Base.Utils.Roundify(ep.VolumeStepDouble, d);
			VolumeOverrideProperty.Set(ep, d);
			global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
			set_volume_core(ep, d, cb);
		}
		public static void method_clear_tmp_volume(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			VolumeOverrideProperty.Set(ep, null);
			global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
		}

		/// <summary>
		/// Sends through method_begin_set_volume, so the target shows while the write is pending,
		/// then clears the override and notifies before calling cb. On double-capable endpoints
		/// this happens when the endpoint replies. On integer endpoints set_volume_core calls back
		/// at once, so the override is gone before this method returns.
		/// </summary>
		public static void method_end_set_volume(this global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double d, global::System.Action cb)
		{
			method_begin_set_volume(ep, d, () => {
				VolumeOverrideProperty.Set(ep, null);
				global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
				cb?.Invoke();
			});
		}

		/// <summary>
		/// DigitalAttenuationDb endpoints hand the whole increment to IncrementVolumeDouble,
		/// skipping limits, limitmode and the override, and the result is ignored. Otherwise a
		/// positive step is capped at VolumeSoftLimit when limitmode is "softlimit" and at
		/// VolumeHardLimitMax for any other string. Example: volume 48, inc 5 and soft limit 50
		/// give 53 &gt;= 50, so inc becomes 2. At volume 52 the same request gives Max(0, -2) = 0,
		/// and nothing is sent.
		/// </summary>
		public static void method_increment_volume(this global::Zalsabex.Broker.Api.Endpoint ep, global::System.Double inc, global::System.String limitmode)
		{
			if (ep.VolumeControlType == global::Zalsabex.Broker.Api.VolumeControlType.DigitalAttenuationDb)
			{
				ep.IncrementVolumeDouble(inc, new global::Base.ResultCallback((_) => {
				}));
				return;
			}

			// Read through property_get_volume so that a pending override is the starting point,
			// letting quick increments build on one another before the endpoint reports back.
			var vol = property_get_volume(ep);

			if (limitmode == "softlimit") 
			{
				if (vol + inc >= ep.VolumeSoftLimit && inc > 0)
					inc = global::System.Math.Max(0, ep.VolumeSoftLimit - vol);
			}
			else
			{
				if (vol + inc >= ep.VolumeHardLimitMax && inc > 0)
					inc = global::System.Math.Max(0, ep.VolumeHardLimitMax - vol);
			}
			// Example: volume 3, inc -5 and hard minimum 0 give -2 < 0, so inc becomes Min(0, -3)
			// = -3 and the target is exactly 0.
			if (vol + inc < ep.VolumeHardLimitMin && inc < 0)
				inc = global::System.Math.Min(0, ep.VolumeHardLimitMin - vol);
			
				if (inc != 0)
			{
				// Rounds toward the starting volume. From 10, inc 2.5 gives Floor(12.5) = 12 and
				// inc -2.5 gives Ceiling(7.5) = 8, so a fractional step never passes a clamped
				// limit.
				var newval = inc < 0 ? global::System.Math.Ceiling(vol + inc) : global::System.Math.Floor(vol + inc);
				VolumeOverrideProperty.Set(ep, newval);
				ep.SetVolumeDouble(newval, new global::Base.ResultCallback((_) =>
				{
					// While an override is set, property_get_volume returns it, so this compares
					// against the newest override. The override is cleared only when no later call
					// has replaced it with another value, which leaves the latest pending
					// increment on display.
					if (newval == property_get_volume(ep))
						VolumeOverrideProperty.Set(ep, null);
				}));
				global::Zalsabex.Client.RootBase.Instance.NotifyChanged(ep);
			}
		}
		/// <summary>
		/// The min, max and step getters pick the double or integer variant by
		/// SupportsVolumeDouble. Integer endpoints step by 1.
		/// </summary>
		public static global::System.Double property_get_volume_min(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeDouble ? ep.MinVolume : ep.MinVolumeDouble;
		}
		public static global::System.Double property_get_volume_max(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeDouble ? ep.MaxVolume : ep.MaxVolumeDouble;
		}
		/// <summary>
		/// Override first, then VolumeDouble or Volume. This is the value that the increment
		/// clamping and its callback compare against.
		/// </summary>
		public static global::System.Double property_get_volume(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			var vol = VolumeOverrideProperty.Get(ep);
			return vol.HasValue ? vol.Value : (ep.SupportsVolumeDouble ? ep.VolumeDouble : ep.Volume);
		}
		public static global::System.Double property_get_volume_step(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeDouble ? 1 : ep.VolumeStepDouble;
		}

		public static global::System.Boolean property_get_is_auto_standby_supported(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return ep.SupportsAutoSleep;
		}
		public static global::System.Boolean property_get_is_auto_standby_active(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return ep.IsAutoSleepEnabled;
		}

		/// <summary>
		/// Without SupportsVolumeLimits, the hard limits fall back to the full volume range and the
		/// soft limit falls back to the maximum, so callers get a number in either case.
		/// </summary>
		public static global::System.Double property_get_volume_hard_limit_min(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeLimits ? property_get_volume_min(ep) : ep.VolumeHardLimitMin;
		}
		public static global::System.Double property_get_volume_hard_limit_max(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeLimits ? property_get_volume_max(ep) : ep.VolumeHardLimitMax;
		}

		public static global::System.Double property_get_volume_soft_limit(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return !ep.SupportsVolumeLimits ? property_get_volume_max(ep) : ep.VolumeSoftLimit;
		}

		/// <summary>
		/// Walks each RAAT server's device list in turn and returns the first device tied to this
		/// endpoint, or null when there is none.
		/// </summary>
		public static global::Zalsabex.Broker.Api.RaatServerAudioDevice property_get_raatserver_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			foreach (var rs in global::Zalsabex.Client.RootBase.Instance.Broker.Transport.RaatServers)
				foreach (var rsad in rs.Devices)
					if (rsad.Endpoint == ep)
						return rsad;
			return null;
		}
		/// <summary>
		/// Each single-kind lookup returns the first device in its transport list whose Endpoint
		/// equals ep, or null when the list has none.
		/// </summary>
		public static global::Zalsabex.Broker.Api.RaatAudioDevice property_get_raat_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.RaatAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.WelratraAudioDevice property_get_welratra_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.WelratraAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.GalvelinAudioDevice property_get_galvelin_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.GalvelinAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.SongcastDirectAudioDevice property_get_songcast_direct_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.SongcastDirectAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.CastAudioDevice property_get_cast_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.CastAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.AirPlayAudioDevice property_get_airplay_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.AirPlayAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.SqueezeboxAudioDevice property_get_squeezebox_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.SqueezeboxAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.ValbedorAudioDevice property_get_valbedor_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.ValbedorAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}
		public static global::Zalsabex.Broker.Api.TelnorexAudioDevice property_get_telnorex_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			return global::Zalsabex.Client.RootBase.Instance.Broker.Transport.TelnorexAudioDevices.Where(x => x.Endpoint == ep).FirstOrDefault();
		}

		/// <summary>
		/// Returns null when there is no broker or the endpoint is unavailable. Otherwise it
		/// searches the device lists in the fixed order below and returns the first match as an
		/// object, so when an endpoint appears in several lists the earlier list wins. Null entries
		/// are skipped, and RAAT server devices are flattened across all servers.
		/// </summary>
		public static object property_get_audio_device(this global::Zalsabex.Broker.Api.Endpoint ep)
		{
			if (global::Zalsabex.Client.RootBase.Instance.Broker == null) return null;
			if (!ep.IsAvailable) return null;

			object d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.ValbedorAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.TelnorexAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.AirPlayAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.SongcastDirectAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.CastAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.WelratraAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.RaatAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.RaatServers.SelectMany(x => x.Devices).Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.SqueezeboxAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.HQPlayerAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
			if (d != null) return d;
			if (global::Zalsabex.Client.RootBase.Instance.Broker.Transport.TelnorexAudioDevices != null)
			{
				d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.TelnorexAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
				if (d != null) return d;
			}
			if (global::Zalsabex.Client.RootBase.Instance.Broker.Transport.GalvelinAudioDevices != null)
			{
				d = global::Zalsabex.Client.RootBase.Instance.Broker.Transport.GalvelinAudioDevices.Where(x => x != null && x.Endpoint == ep).FirstOrDefault();
				if (d != null) return d;
			}

			return null;
		}
	}
}
