/*
 * Adapts a CastAudioDevice to the Zendazo runtime in the same way as the AirPlay adapter. Getters
 * cast the untyped self, read a value and wrap it with binding.MakeDynamic. Two factories return
 * reflected MethodBase entries, and subscribe and unsubscribe pair Handler1 with the device's
 * Changed event.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

#nullable disable

public static class TypeAdapter_Zalsabex_Broker_Api_CastAudioDevice {

	/// <summary>
	/// Only these four getters go through brooexposure_CastAudioDevice. Version, serial and
	/// config_url, which the AirPlay adapter gets from its helper, are read straight from the
	/// device here.
	/// </summary>
	public static Value property_get_error_message(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_CastAudioDevice.property_get_error_message(((Zalsabex.Broker.Api.CastAudioDevice)self)));
	}

	public static Value property_get_status(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_CastAudioDevice.property_get_status(((Zalsabex.Broker.Api.CastAudioDevice)self)));
	}

	public static Value property_get_output_name(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_CastAudioDevice.property_get_output_name(((Zalsabex.Broker.Api.CastAudioDevice)self)));
	}

	public static Value property_get_type(Binding binding, object self) {
		return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_CastAudioDevice.property_get_type(((Zalsabex.Broker.Api.CastAudioDevice)self)));
	}

	/// <summary>
	/// Each direct getter returns the property value at the time of the call, and a null self
	/// throws NullReferenceException at the member access.
	/// </summary>
	public static Value property_get_version(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).Version);
	}

	public static Value property_get_supports_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).SupportsDisableVolume);
	}

	public static Value property_get_serial(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).Serial);
	}

	public static Value property_get_model(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).Model);
	}

	public static Value property_get_is_enabled(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).IsEnabled);
	}

	public static Value property_get_ip_address(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).IPAddress);
	}

	public static Value property_get_endpoint(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).Endpoint);
	}

	public static Value property_get_disable_volume(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).DisableVolume);
	}

	public static Value property_get_config_url(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).ConfigUrl);
	}

	public static Value property_get_common_config(Binding binding, object self) {
		return binding.MakeDynamic(((Zalsabex.Broker.Api.CastAudioDevice)self).CommonConfig);
	}

	/// <summary>
	/// The signature sought here has three parameters, with no string between the bool and the
	/// Action&lt;string, Zone&gt; callback. If no static method of that name fits these types,
	/// GetMethod returns null and the array holds one null entry.
	/// </summary>
	public static MethodBase[] method_set_enabled() {
		return new MethodBase[] {
			typeof(Zalsabex.Client.Models.brooexposure_CastAudioDevice).GetMethod("method_set_enabled", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(Zalsabex.Broker.Api.CastAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// This is an instance method on the device type, so the invoker supplies the device as target
	/// and a single bool argument.
	/// </summary>
	public static MethodBase[] method_set_disable_volume() {
		return new MethodBase[] {
			typeof(Zalsabex.Broker.Api.CastAudioDevice).GetMethod("SetDisableVolume", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(bool)}, new ParameterModifier[0])
		};
	}

	/// <summary>
	/// Handler1 is found by its single object parameter and bound to this binding. CreateDelegate
	/// accepts it for Action&lt;CastAudioDevice&gt; because the device type is a reference type
	/// assignable to object. Repeated calls stack handlers, one extra Handler1 call per Changed for
	/// each.
	/// </summary>
	public static void subscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.CastAudioDevice)self).Changed += (Action<Zalsabex.Broker.Api.CastAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.CastAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}

	/// <summary>
	/// Removal matches on the binding as target and on Handler1, so it undoes one earlier subscribe
	/// made by the same binding on the same device.
	/// </summary>
	public static void unsubscribe(Binding binding, object self) {
		((Zalsabex.Broker.Api.CastAudioDevice)self).Changed -= (Action<Zalsabex.Broker.Api.CastAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.CastAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new Type[] {typeof(object)}, new ParameterModifier[0]));	}
}
