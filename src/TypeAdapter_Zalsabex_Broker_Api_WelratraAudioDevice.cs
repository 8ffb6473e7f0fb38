/*
 * Maps the UI's property and action names for a WelratraAudioDevice onto that device. Each getter
 * casts self to the device type and reads a value, either from the
 * brooexposure_WelratraAudioDevice helper or from the device's own property. It then wraps the
 * value with the binding's MakeDynamic. Each method_* returns a one-element array holding the
 * reflected method the binding will invoke: a static helper for set_enabled and an instance method
 * on the device for disable volume. subscribe and unsubscribe attach and detach the binding's
 * Handler1 on the device's Changed event, so both must be given the same binding.
 */
using System;
using Zendazo;
using Zendazo.Runtime;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalsabex.Broker.Api;

/// <summary>
/// Exposes WelratraAudioDevice to the UI binding layer; it has no sample rate or bit depth settings.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WelratraAudioDevice
{
	/// <summary>
	/// Error message, status and output name are computed by the helper from the cast device; a
	/// self of any other type throws InvalidCastException before the helper is reached.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_error_message(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_error_message((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_status(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_status((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_output_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_output_name((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	/// <summary>
	/// For this device, serial and config URL also come from brooexposure_WelratraAudioDevice rather
	/// than the device's own properties.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_serial(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_serial((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_config_url(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_config_url((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	/// <summary>
	/// Type is the last helper-derived value; every getter from version on reads the device
	/// property directly.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_type(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice.property_get_type((Zalsabex.Broker.Api.WelratraAudioDevice)self));
	}

	/// <summary>
	/// Version is read from the device here, while serial just above goes through the helper.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_version(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).Version);
	}

	/// <summary>
	/// This flag, property_get_disable_volume and method_set_disable_volume together form the
	/// disable volume setting exposed to the UI.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_supports_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).SupportsDisableVolume);
	}

	public static Zendazo.Runtime.Value property_get_model(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).Model);
	}

	public static Zendazo.Runtime.Value property_get_is_enabled(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).IsEnabled);
	}

	public static Zendazo.Runtime.Value property_get_ip_address(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).IPAddress);
	}

	public static Zendazo.Runtime.Value property_get_endpoint(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).Endpoint);
	}

	public static Zendazo.Runtime.Value property_get_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).DisableVolume);
	}

	/// <summary>
	/// CommonConfig is handed to MakeDynamic unchanged, so any conversion of this object is left to
	/// the binding.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_common_config(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.WelratraAudioDevice)self).CommonConfig);
	}

	/// <summary>
	/// Looked up by exact signature (device, bool, Action&lt;string, Zone&gt;); a mismatch gives a
	/// null entry.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		// The helper is static, so the binding passes the device as the first argument rather than
		// as the call target.
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_WelratraAudioDevice).GetMethod("method_set_enabled", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WelratraAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>) }, null),
			};
	}

	/// <summary>
	/// Instance method on the device itself, so the call target is the device.
	/// </summary>
	public static MethodBase[] method_set_disable_volume()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Broker.Api.WelratraAudioDevice).GetMethod("SetDisableVolume", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null),
			};
	}

	/// <summary>
	/// Subscription is paired with unsubscribe; a delegate equal to this one must later be removed
	/// to detach the binding.
	/// </summary>
	public static void subscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.WelratraAudioDevice)__self).Changed += (Action<Zalsabex.Broker.Api.WelratraAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.WelratraAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}

	/// <summary>
	/// A new delegate is built over the same binding and Handler1; it compares equal to the one
	/// added in subscribe, so -= removes one matching handler, and does nothing if none was ever
	/// added.
	/// </summary>
	public static void unsubscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.WelratraAudioDevice)__self).Changed -= (Action<Zalsabex.Broker.Api.WelratraAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.WelratraAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}
}
