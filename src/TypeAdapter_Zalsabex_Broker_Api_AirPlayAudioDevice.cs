/*
 * Adapts an AirPlayAudioDevice to the Zendazo runtime through a Binding, using static entry points
 * that take the device as an untyped object and cast it before use. Property getters read one
 * value, either from the device itself or from a static helper in brooexposure_AirPlayAudioDevice,
 * and pass it to binding.MakeDynamic to wrap it as a runtime Value. The method_ factories call
 * nothing; they return the reflected MethodBase that a caller invokes later. subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the device's Changed event, so they
 * belong in matching pairs for the same binding and device.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

#nullable disable

/// <summary>
/// Every member that takes self casts it to AirPlayAudioDevice, so a device of another type throws
/// InvalidCastException before any value is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AirPlayAudioDevice {

	/// <summary>
	/// The first seven getters delegate to the helper class instead of reading a device property,
	/// so what they return is decided by that helper.
	/// </summary>
	public static Value property_get_error_message(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_error_message(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_status(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_status(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_output_name(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_output_name(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_version(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_version(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_serial(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_serial(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_config_url(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_config_url(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	public static Value property_get_type(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice.property_get_type(((Zalsabex.Broker.Api.AirPlayAudioDevice)self)));
	}

	/// <summary>
	/// From here on each getter reads a device property directly, and a null self passes the cast
	/// and then throws NullReferenceException at the member access.
	/// </summary>
	public static Value property_get_supports_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).SupportsDisableVolume);
	}

	public static Value property_get_requires_verification(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).RequiresVerification);
	}

	public static Value property_get_requires_password(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).RequiresPassword);
	}

	public static Value property_get_model(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).Model);
	}

	public static Value property_get_is_enabled(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).IsEnabled);
	}

	public static Value property_get_ip_address(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).IPAddress);
	}

	public static Value property_get_endpoint(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).Endpoint);
	}

	public static Value property_get_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).DisableVolume);
	}

	public static Value property_get_common_config(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).CommonConfig);
	}

	public static Value property_get_airplay_version(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.AirPlayAudioDevice)self).AirPlayVersion);
	}

	/// <summary>
	/// The lookup searches public and non-public static methods named method_set_enabled for one
	/// that fits device, bool, string and an Action&lt;string, Zone&gt; callback through
	/// Type.DefaultBinder. If none fits, GetMethod returns null and the one-element array carries
	/// that null to the caller instead of failing here.
	/// </summary>
	public static MethodBase[] method_set_enabled() {
		return new MethodBase[] {
			typeof(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice).GetMethod("method_set_enabled", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(Zalsabex.Broker.Api.AirPlayAudioDevice), typeof(bool), typeof(string), typeof(Action<string, Zalsabex.Broker.Api.Zone>)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// Same lookup rule, for a static helper whose parameters are the device and an
	/// Action&lt;string, bool&gt; callback.
	/// </summary>
	public static MethodBase[] method_start_pin() {
		return new MethodBase[] {
			typeof(Zalsabex.Client.Models.brooexposure_AirPlayAudioDevice).GetMethod("method_start_pin", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(Zalsabex.Broker.Api.AirPlayAudioDevice), typeof(Action<string, bool>)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// This lookup targets an instance method on the device type, so whoever invokes it must pass
	/// the device as the target and only the bool as the argument.
	/// </summary>
	public static MethodBase[] method_set_disable_volume() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.AirPlayAudioDevice).GetMethod("SetDisableVolume", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(bool)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// CreateDelegate binds Handler1 to this binding as its target. An
	/// Action&lt;AirPlayAudioDevice&gt; may wrap a method whose parameter is object, because a
	/// reference-type parameter can be more general than the delegate's. A second subscribe adds a
	/// second copy, so each Changed then calls Handler1 twice.
	/// </summary>
	public static void subscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.AirPlayAudioDevice)self).Changed += (Action<Zalsabex.Broker.Api.AirPlayAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AirPlayAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}

	/// <summary>
	/// A freshly built delegate still removes the earlier one, since delegates compare equal by
	/// target and method. One call removes one copy, and with none attached Changed is left as it
	/// was.
	/// </summary>
	public static void unsubscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.AirPlayAudioDevice)self).Changed -= (Action<Zalsabex.Broker.Api.AirPlayAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AirPlayAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}
}
