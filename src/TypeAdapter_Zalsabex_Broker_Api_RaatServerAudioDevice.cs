/*
 * Exposes a RaatServerAudioDevice to the Zendazo binding runtime with static entry points of the
 * same shape: getters wrap a value with Binding.MakeDynamic, method entries return reflected
 * MethodBase arrays, and subscribe and unsubscribe wire the binding's Handler1 to the device's
 * Changed event. Six getters take their value from the static brooexposure_RaatServerAudioDevice
 * helper, and the rest read device properties directly. All five method entries resolve static
 * helper methods that take the device first and end in an Action callback; none of them points at
 * an instance method on the device.
 */
using System;
using Zendazo;
using Zendazo.Runtime;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_RaatServerAudioDevice
{
	public static Zendazo.Runtime.Value property_get_serial(Binding __binding, Object self)
	{
		// This getter and the five after it pass the cast device to the helper, and a self of any
		// other type throws InvalidCastException at the cast.
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_serial((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_version(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_version((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_output_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_output_name((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_ip_address(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_ip_address((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_type(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_type((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_config_url(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice.property_get_config_url((Zalsabex.Broker.Api.RaatServerAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_vendor(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).Vendor);
	}

	public static Zendazo.Runtime.Value property_get_sub_type(Binding __binding, Object self)
	{
		// sub_type maps to the device's own Type property, while the type getter above uses the
		// helper's value. The two bound names therefore come from different sources, so keep them
		// distinct when renaming.
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).Type);
	}

	public static Zendazo.Runtime.Value property_get_status(Binding __binding, Object self)
	{
		// In this adapter, status and the later error message are read straight from the device
		// rather than through the helper.
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).Status);
	}

	public static Zendazo.Runtime.Value property_get_raat_server(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).RaatServer);
	}

	public static Zendazo.Runtime.Value property_get_private_to_machine_id(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).PrivateToMachineId);
	}

	public static Zendazo.Runtime.Value property_get_local_unique_id(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).LocalUniqueId);
	}

	public static Zendazo.Runtime.Value property_get_is_usb_device(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsUsbDevice);
	}

	public static Zendazo.Runtime.Value property_get_is_system_output(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsSystemOutput);
	}

	public static Zendazo.Runtime.Value property_get_is_sink_connected(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsSinkConnected);
	}

	public static Zendazo.Runtime.Value property_get_is_secondary_driver(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsSecondaryDriver);
	}

	public static Zendazo.Runtime.Value property_get_is_hdmi_port(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsHdmiPort);
	}

	public static Zendazo.Runtime.Value property_get_is_enabled(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsEnabled);
	}

	public static Zendazo.Runtime.Value property_get_is_configured(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).IsConfigured);
	}

	public static Zendazo.Runtime.Value property_get_interface_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).InterfaceName);
	}

	public static Zendazo.Runtime.Value property_get_global_unique_id(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).GlobalUniqueId);
	}

	public static Zendazo.Runtime.Value property_get_error_message(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).ErrorMessage);
	}

	public static Zendazo.Runtime.Value property_get_endpoint(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).Endpoint);
	}

	public static Zendazo.Runtime.Value property_get_common_config(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.RaatServerAudioDevice)self).CommonConfig);
	}

	/// <summary>
	/// Resolves the helper's method_set_config, which takes the device, a string and an
	/// Action&lt;string&gt;. The parameter list must match exactly, or GetMethod returns null and
	/// leaves a null entry in the array.
	/// </summary>
	public static MethodBase[] method_set_config()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice).GetMethod("method_set_config", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServerAudioDevice), typeof(string), typeof(Action<string>) }, null),
			};
	}

	/// <summary>
	/// Like set_config it takes a string argument, but its callback carries a string and a
	/// RaatServerAudioDeviceConfigInfo. Both generic arguments must match the helper's declaration
	/// for the lookup to succeed.
	/// </summary>
	public static MethodBase[] method_get_config_info()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice).GetMethod("method_get_config_info", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServerAudioDevice), typeof(string), typeof(Action<string, Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo>) }, null),
			};
	}

	/// <summary>
	/// Unlike get_config_info, there is no string argument before the callback, and the callback
	/// takes two string parameters.
	/// </summary>
	public static MethodBase[] method_get_config()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice).GetMethod("method_get_config", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServerAudioDevice), typeof(Action<string, string>) }, null),
			};
	}

	/// <summary>
	/// retry takes only the device and a callback with a single string parameter.
	/// </summary>
	public static MethodBase[] method_retry()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice).GetMethod("method_retry", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServerAudioDevice), typeof(Action<string>) }, null),
			};
	}

	/// <summary>
	/// The parameter list matches the Galvelin and Songcast set_enabled lookups except for the
	/// device type, so changing the helper's callback type means updating this Type array too.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_RaatServerAudioDevice).GetMethod("method_set_enabled", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServerAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>) }, null),
			};
	}

	/// <summary>
	/// Handler1 is found on Binding with an Object parameter and bound to __binding; that wider
	/// parameter type is what lets it serve as an Action&lt;RaatServerAudioDevice&gt;.
	/// </summary>
	public static void subscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.RaatServerAudioDevice)__self).Changed += (Action<Zalsabex.Broker.Api.RaatServerAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.RaatServerAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}

	/// <summary>
	/// The -= works with a freshly created delegate because delegates with the same target and
	/// method compare equal; if the handler was added twice, one removal leaves the other attached.
	/// </summary>
	public static void unsubscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.RaatServerAudioDevice)__self).Changed -= (Action<Zalsabex.Broker.Api.RaatServerAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.RaatServerAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}
}
