/*
 * Exposes a GalvelinAudioDevice to the Zendazo binding runtime through static entry points that
 * take the Binding and the device as a plain Object. Five getters take their value from the static
 * brooexposure_GalvelinAudioDevice helper, and the rest read device properties directly. Every
 * getter passes its result to Binding.MakeDynamic. The method_ entries call nothing themselves;
 * they return reflected MethodBase arrays that name what to invoke. subscribe and unsubscribe
 * attach and detach the binding's Handler1 on the device's Changed event, and they only balance
 * when given the same binding.
 */
using System;
using Zendazo;
using Zendazo.Runtime;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalsabex.Broker.Api;

/// <summary>
/// Exposes GalvelinAudioDevice to the UI binding layer in the same way as the other device adapters,
/// adding sample rate multiplier and bit depth settings.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_GalvelinAudioDevice
{
	/// <summary>
	/// Error message, status, output name, config URL and type are computed in
	/// brooexposure_GalvelinAudioDevice; here config URL comes from the helper, not straight from the
	/// device.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_error_message(Binding __binding, Object self)
	{
		// The cast requires self to be a GalvelinAudioDevice, so any other runtime type throws
		// InvalidCastException before the helper is reached; the helper receives the typed device,
		// not the Object.
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice.property_get_error_message((Zalsabex.Broker.Api.GalvelinAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_status(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice.property_get_status((Zalsabex.Broker.Api.GalvelinAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_output_name(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice.property_get_output_name((Zalsabex.Broker.Api.GalvelinAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_config_url(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice.property_get_config_url((Zalsabex.Broker.Api.GalvelinAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_type(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice.property_get_type((Zalsabex.Broker.Api.GalvelinAudioDevice)self));
	}

	public static Zendazo.Runtime.Value property_get_version(Binding __binding, Object self)
	{
		// From here down the getters skip the helper and read the property on the device itself,
		// so a null self fails with NullReferenceException at the property access.
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).Version);
	}

	public static Zendazo.Runtime.Value property_get_supports_max_sample_rate_multiplier(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).SupportsMaxSampleRateMultiplier);
	}

	public static Zendazo.Runtime.Value property_get_supports_max_bits_per_sample(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).SupportsMaxBitsPerSample);
	}

	public static Zendazo.Runtime.Value property_get_supports_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).SupportsDisableVolume);
	}

	public static Zendazo.Runtime.Value property_get_supported_max_sample_rate_multipliers(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).SupportedMaxSampleRateMultipliers);
	}

	public static Zendazo.Runtime.Value property_get_supported_max_bits_per_sample(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).SupportedMaxBitsPerSample);
	}

	public static Zendazo.Runtime.Value property_get_serial(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).Serial);
	}

	public static Zendazo.Runtime.Value property_get_model(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).Model);
	}

	public static Zendazo.Runtime.Value property_get_max_sample_rate_multiplier(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).MaxSampleRateMultiplier);
	}

	public static Zendazo.Runtime.Value property_get_max_bits_per_sample(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).MaxBitsPerSample);
	}

	public static Zendazo.Runtime.Value property_get_is_enabled(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).IsEnabled);
	}

	public static Zendazo.Runtime.Value property_get_ip_address(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).IPAddress);
	}

	public static Zendazo.Runtime.Value property_get_endpoint(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).Endpoint);
	}

	public static Zendazo.Runtime.Value property_get_disable_volume(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).DisableVolume);
	}

	public static Zendazo.Runtime.Value property_get_common_config(Binding __binding, Object self)
	{
		return __binding.MakeDynamic(((Zalsabex.Broker.Api.GalvelinAudioDevice)self).CommonConfig);
	}

	/// <summary>
	/// Returns the target rather than calling it: a static helper method whose first parameter is
	/// the device, followed by a bool and a callback taking a string and a Zone. Whoever invokes it
	/// passes no instance and supplies all three arguments.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		// GetMethod matches the name and the exact parameter types, and Public plus NonPublic lets
		// it find the method at any access level; if the name or signature drifts, the lookup
		// yields null and the array holds a single null entry.
		return new MethodBase[]
			{
				typeof(Zalsabex.Client.Models.brooexposure_GalvelinAudioDevice).GetMethod("method_set_enabled", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.GalvelinAudioDevice), typeof(bool), typeof(Action<string, Zalsabex.Broker.Api.Zone>) }, null),
			};
	}

	/// <summary>
	/// This setter is an instance method on the device, found with BindingFlags.Instance, so an
	/// invoker must pass the device as the target; the lookup asks for int?, so an overload taking
	/// plain int would not be selected.
	/// </summary>
	public static MethodBase[] method_set_max_sample_rate_multiplier()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Broker.Api.GalvelinAudioDevice).GetMethod("SetMaxSampleRateMultiplier", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int?) }, null),
			};
	}

	public static MethodBase[] method_set_max_bits_per_sample()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Broker.Api.GalvelinAudioDevice).GetMethod("SetMaxBitsPerSample", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int?) }, null),
			};
	}

	public static MethodBase[] method_set_disable_volume()
	{
		return new MethodBase[]
			{
				typeof(Zalsabex.Broker.Api.GalvelinAudioDevice).GetMethod("SetDisableVolume", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null),
			};
	}

	/// <summary>
	/// Creates a delegate bound to this binding's Handler1(Object); CreateDelegate accepts it for
	/// Action&lt;GalvelinAudioDevice&gt; because a wider reference-type parameter is allowed. Each
	/// call adds one more handler, so two subscribes without an unsubscribe make Handler1 run twice
	/// per Changed raise.
	/// </summary>
	public static void subscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.GalvelinAudioDevice)__self).Changed += (Action<Zalsabex.Broker.Api.GalvelinAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.GalvelinAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}

	/// <summary>
	/// A new delegate is built instead of reusing the one from subscribe, and -= still removes the
	/// earlier one because delegate equality compares target and method; called with another
	/// binding, or before any subscribe, it removes nothing and raises no error.
	/// </summary>
	public static void unsubscribe(Binding __binding, Object __self)
	{
		((Zalsabex.Broker.Api.GalvelinAudioDevice)__self).Changed -= (Action<Zalsabex.Broker.Api.GalvelinAudioDevice>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.GalvelinAudioDevice>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
	}
}
