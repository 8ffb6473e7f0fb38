/*
 * Exposes a SongcastDirectAudioDevice to the Zendazo binding runtime. Getters cast the Object to
 * the device and wrap a value with Binding.MakeDynamic, method entries return reflected MethodBase
 * arrays, and subscribe and unsubscribe connect the binding's Handler1 to the device's Changed
 * event. Four getters go through the static brooexposure_SongcastDirectAudioDevice helper, and the
 * rest read the device directly. Of the two method entries, set_enabled resolves a static helper
 * method and set_disable_volume resolves an instance method on the device, so the two are invoked
 * differently.
 */
using System;
using Zendazo;
using Zendazo.Runtime;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_SongcastDirectAudioDevice
{
	public static Zendazo.Runtime.Value property_get_error_message(Binding __binding, Object self)
	{
		// This getter and the three after it hand the cast device to the helper, and a self of
		// another type throws InvalidCastException at the cast.
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SongcastDirectAudioDevice.property_get_error_message((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_status(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SongcastDirectAudioDevice.property_get_status((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_output_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SongcastDirectAudioDevice.property_get_output_name((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_type(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_SongcastDirectAudioDevice.property_get_type((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_version(Binding __binding, Object self)
	{
		// From version onward, values come directly from device properties, so a null self fails
		// here with NullReferenceException.
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).Version);
	}

	public static Zendazo.Runtime.Value property_get_vendor(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).Vendor);
	}

	public static Zendazo.Runtime.Value property_get_supports_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).SupportsDisableVolume);
	}

	public static Zendazo.Runtime.Value property_get_serial(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).Serial);
	}

	public static Zendazo.Runtime.Value property_get_room_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).RoomName);
	}

	public static Zendazo.Runtime.Value property_get_model(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).Model);
	}

	public static Zendazo.Runtime.Value property_get_is_enabled(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).IsEnabled);
	}

	public static Zendazo.Runtime.Value property_get_ip_address(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).IPAddress);
	}

	public static Zendazo.Runtime.Value property_get_endpoint(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).Endpoint);
	}

	public static Zendazo.Runtime.Value property_get_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).DisableVolume);
	}

	public static Zendazo.Runtime.Value property_get_config_url(Binding __binding, Object self)
	{
		// The config URL is read from the device's ConfigUrl property, not from the helper.
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).ConfigUrl);
	}

	public static Zendazo.Runtime.Value property_get_common_config(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.SongcastDirectAudioDevice)self).CommonConfig);
	}

	/// <summary>
	/// Resolves the helper's static method_set_enabled by name and exact parameters (device, bool,
	/// Action&lt;string, Zone&gt;); because the method is static, it is invoked with no target
	/// instance.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_SongcastDirectAudioDevice).GetMethod("method_set_enabled", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.SongcastDirectAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>) }, null),
			};
	}

	/// <summary>
	/// SetDisableVolume is an instance method of the device with one bool parameter, so an invoker
	/// must supply the device as the target; changing its parameter type makes GetMethod return
	/// null.
	/// </summary>
	public static MethodBase[] method_set_disable_volume()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Broker.Api.SongcastDirectAudioDevice).GetMethod("SetDisableVolume", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null),
			};
	}

	/// <summary>
	/// Each call adds one more Handler1 delegate for this binding; Handler1 takes Object, which
	/// CreateDelegate accepts for an Action&lt;SongcastDirectAudioDevice&gt;.
	/// </summary>
	public static void subscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.SongcastDirectAudioDevice)__self).Changed += (Action<Zalsabex.Broker.Api.SongcastDirectAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SongcastDirectAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}

	/// <summary>
	/// Removal succeeds with a new delegate because delegates with the same target and method
	/// compare equal; passing a different binding leaves the subscribed handler in place.
	/// </summary>
	public static void unsubscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.SongcastDirectAudioDevice)__self).Changed -= (Action<Zalsabex.Broker.Api.SongcastDirectAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SongcastDirectAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}
}
