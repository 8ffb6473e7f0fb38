/*
 * Adapts a SqueezeboxAudioDevice to the Zendazo runtime through a Binding, and covers the most
 * settings of the three adapters: brightness, display choices, time zone, clock, FLAC compression,
 * resync delay, sample rate and DSD strategy. Each getter casts the untyped self, reads one value,
 * either through a static helper in brooexposure_SqueezeboxAudioDevice or from the device itself,
 * and wraps it with binding.MakeDynamic. Each method_ factory returns a one-element array holding
 * a reflected method for a caller to invoke later; all but method_set_enabled find instance
 * setters on the device type. subscribe and unsubscribe pair the binding's Handler1 with the
 * device's Changed event.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

#nullable disable

/// <summary>
/// Members that take self cast it first, so passing a different device type fails with
/// InvalidCastException before anything is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SqueezeboxAudioDevice {

	/// <summary>
	/// The seven getters from here through property_get_type call the helper rather than a device
	/// property, so their result is whatever that helper computes from the device.
	/// </summary>
	public static Value property_get_error_message(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_error_message(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_status(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_status(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_version(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_version(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_serial(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_serial(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_config_url(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_config_url(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_output_name(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_output_name(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	public static Value property_get_type(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice.property_get_type(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self)));
	}

	/// <summary>
	/// The remaining getters read device properties directly, each in its own call. Two getters
	/// called one after another can therefore see different device states if the device changes
	/// between them.
	/// </summary>
	public static Value property_get_use_flac_compression(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).UseFlacCompression);
	}

	public static Value property_get_use_24hour_clock(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Use24HourClock);
	}

	public static Value property_get_timezone(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).TimeZone);
	}

	/// <summary>
	/// The Supports... getters expose capability flags as Values separate from the settings they
	/// name. For example, SupportsBrightness is read apart from Brightness, so a caller has to
	/// query both.
	/// </summary>
	public static Value property_get_supports_use_flac_compression(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsUseFlacCompression);
	}

	public static Value property_get_supports_use_24hour_clock(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsUse24HourClock);
	}

	public static Value property_get_supports_timezone(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsTimeZone);
	}

	public static Value property_get_supports_resync_delay(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsResyncDelay);
	}

	public static Value property_get_supports_nowplaying_display2(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsNowPlayingDisplay2);
	}

	public static Value property_get_supports_nowplaying_display(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsNowPlayingDisplay);
	}

	public static Value property_get_supports_max_sample_rate_multiplier(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsMaxSampleRateMultiplier);
	}

	public static Value property_get_supports_inactive_display(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsInactiveDisplay);
	}

	public static Value property_get_supports_dsd_strategy(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsDsdStrategy);
	}

	public static Value property_get_supports_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsDisableVolume);
	}

	public static Value property_get_supports_brightness(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportsBrightness);
	}

	/// <summary>
	/// The Supported...Values getters hand MakeDynamic whatever object the device property holds,
	/// with no conversion in this adapter; any change into a runtime Value happens inside
	/// MakeDynamic.
	/// </summary>
	public static Value property_get_supported_timezone_values(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportedTimeZoneValues);
	}

	public static Value property_get_supported_nowplaying_display_values(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportedNowPlayingDisplayValues);
	}

	public static Value property_get_supported_nowplaying_display2_values(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportedNowPlayingDisplay2Values);
	}

	public static Value property_get_supported_inactive_display_values(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportedInactiveDisplayValues);
	}

	public static Value property_get_supported_dsd_strategies(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).SupportedDsdStrategies);
	}

	public static Value property_get_resync_delay(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).ResyncDelay);
	}

	public static Value property_get_nowplaying_display2(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).NowPlayingDisplay2);
	}

	public static Value property_get_nowplaying_display(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).NowPlayingDisplay);
	}

	public static Value property_get_model(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Model);
	}

	/// <summary>
	/// The max sample rate multiplier and the max sample rate are two distinct properties read
	/// separately; this adapter does not derive one from the other.
	/// </summary>
	public static Value property_get_max_sample_rate_multiplier(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).MaxSampleRateMultiplier);
	}

	public static Value property_get_max_sample_rate(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).MaxSampleRate);
	}

	public static Value property_get_is_enabled(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).IsEnabled);
	}

	public static Value property_get_ip_address(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).IPAddress);
	}

	public static Value property_get_inactive_display(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).InactiveDisplay);
	}

	public static Value property_get_endpoint(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Endpoint);
	}

	public static Value property_get_dsd_strategy(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).DsdStrategy);
	}

	public static Value property_get_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).DisableVolume);
	}

	public static Value property_get_common_config(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).CommonConfig);
	}

	public static Value property_get_brightness(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Brightness);
	}

	/// <summary>
	/// GetMethod searches public and non-public static methods of the helper for one that fits
	/// device, bool and an Action&lt;string, Zone&gt; callback. With no fit it returns null, and
	/// the array carries that null to the caller.
	/// </summary>
	public static MethodBase[] method_set_enabled() {
		return new MethodBase[] {
			typeof(Zalsabex.Client.Models.brooexposure_SqueezeboxAudioDevice).GetMethod("method_set_enabled", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// The setter lookups below search public and non-public instance methods on the device type by
	/// one parameter type each. The invoker passes the device as target, and if no method of the
	/// name fits the listed type, GetMethod returns null rather than throwing here.
	/// </summary>
	public static MethodBase[] method_set_use_flac_compression() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetUseFlacCompression", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(bool)}, new ParameterModifier[0])
		};
	}

	public static MethodBase[] method_set_use_24hour_clock() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetUse24HourClock", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(bool)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// SetTimeZone and the display setters below take plain strings, and nothing in this adapter
	/// checks them against the Supported...Values lists.
	/// </summary>
	public static MethodBase[] method_set_timezone() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetTimeZone", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(string)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// Resync delay is the only setter here looked up with a double parameter.
	/// </summary>
	public static MethodBase[] method_set_resync_delay() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetResyncDelay", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(double)}, new ParameterModifier[0])
		};
	}

	public static MethodBase[] method_set_nowplaying_display2() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetNowPlayingDisplay2", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(string)}, new ParameterModifier[0])
		};
	}

	public static MethodBase[] method_set_nowplaying_display() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetNowPlayingDisplay", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(string)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// The lookup type is Nullable&lt;int&gt;, unlike the plain int used for SetBrightness. The
	/// matched setter therefore accepts an int? argument, and a null can be passed through to it.
	/// </summary>
	public static MethodBase[] method_set_max_sample_rate_multiplier() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetMaxSampleRateMultiplier", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(int?)}, new ParameterModifier[0])
		};
	}

	public static MethodBase[] method_set_inactive_display() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetInactiveDisplay", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(string)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// The DSD strategy setter is looked up by the Zalsabex.Broker.Api.DsdStrategy type rather than
	/// by a string, as the display and time zone setters are.
	/// </summary>
	public static MethodBase[] method_set_dsd_strategy() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetDsdStrategy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(Zalsabex.Broker.Api.DsdStrategy)}, new ParameterModifier[0])
		};
	}

	public static MethodBase[] method_set_disable_volume() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetDisableVolume", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(bool)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// Brightness is looked up with a plain int. If no SetBrightness overload fits that type, the
	/// one-element array holds null.
	/// </summary>
	public static MethodBase[] method_set_brightness() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.SqueezeboxAudioDevice).GetMethod("SetBrightness", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(int)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// CreateDelegate builds an Action&lt;SqueezeboxAudioDevice&gt; whose target is this binding
	/// and whose method is Handler1, found by its one object parameter. Two subscribes without an
	/// unsubscribe make each Changed call Handler1 twice.
	/// </summary>
	public static void subscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Changed += (Action<Zalsabex.Broker.Api.SqueezeboxAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SqueezeboxAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}

	/// <summary>
	/// Because delegates compare by target and method, this newly built delegate removes one
	/// earlier copy added by subscribe with the same binding. If none is attached, Changed stays as
	/// it was.
	/// </summary>
	public static void unsubscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.SqueezeboxAudioDevice)self).Changed -= (Action<Zalsabex.Broker.Api.SqueezeboxAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SqueezeboxAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}
}
