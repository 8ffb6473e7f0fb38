/*
 * Exposes a Zalsabex.Broker.Api.RaatAudioDevice to the Zendazo.Runtime binding layer in the same
 * shape as the Endpoint adapter. Six getters delegate to static helpers on
 * brooexposure_RaatAudioDevice, the rest read RaatAudioDevice properties directly, and every
 * result passes through binding.MakeDynamic. The method_ members return reflection handles: one to
 * a static helper that receives the device first, the others to instance methods on
 * RaatAudioDevice. subscribe and unsubscribe attach and detach the binding's Handler1 on the
 * device's Changed event.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

/// <summary>
/// Holds no fields; each call works only from its arguments, so no setup call is needed before the
/// getters or lookups are used.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RaatAudioDevice
{
    /// <summary>
    /// The six getters from here to property_get_config_url use a hard cast, so a context of the
    /// wrong type throws InvalidCastException at the cast. A null context is passed on to the
    /// brooexposure_RaatAudioDevice helper unchanged.
    /// </summary>
    public static Value property_get_error_message(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_error_message((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    public static Value property_get_status(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_status((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    public static Value property_get_vendor_model(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_vendor_model((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    /// <summary>
    /// name and type come from helpers here, while vendor and model below are direct property
    /// reads; nothing in this class builds vendor_model from those two properties.
    /// </summary>
    public static Value property_get_name(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_name((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    public static Value property_get_type(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_type((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    public static Value property_get_config_url(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_RaatAudioDevice.property_get_config_url((Zalsabex.Broker.Api.RaatAudioDevice)context));
    }
    
    /// <summary>
    /// From here to property_get_clock_master_priority each getter uses as and then reads a
    /// property. A null or mistyped context therefore throws NullReferenceException instead of
    /// InvalidCastException. The value reaches MakeDynamic without conversion, null included.
    /// </summary>
    public static Value property_get_version(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).Version);
    }
    
    public static Value property_get_vendor(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).Vendor);
    }
    
    public static Value property_get_sync_adjustment(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SyncAdjustment);
    }
    
    public static Value property_get_supports_sync_adjustment(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsSyncAdjustment);
    }
    
    public static Value property_get_supports_resync_delay(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsResyncDelay);
    }
    
    public static Value property_get_supports_max_sample_rate_multiplier(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsMaxSampleRateMultiplier);
    }
    
    public static Value property_get_supports_max_dsd_sample_rate_multiplier(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsMaxDsdSampleRateMultiplier);
    }
    
    public static Value property_get_supports_max_bits_per_sample(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsMaxBitsPerSample);
    }
    
    public static Value property_get_supports_force_exit(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsForceExit);
    }
    
    public static Value property_get_supports_disable_volume(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsDisableVolume);
    }
    
    public static Value property_get_supports_clock_master_priority(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportsClockMasterPriority);
    }
    
    /// <summary>
    /// The three supported_ getters return the collection objects the properties hold. This adapter
    /// does not check that the max_ values read further down appear in those collections.
    /// </summary>
    public static Value property_get_supported_max_sample_rate_multipliers(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportedMaxSampleRateMultipliers);
    }
    
    public static Value property_get_supported_max_dsd_sample_rate_multipliers(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportedMaxDsdSampleRateMultipliers);
    }
    
    public static Value property_get_supported_max_bits_per_sample(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).SupportedMaxBitsPerSample);
    }
    
    public static Value property_get_serial(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).Serial);
    }
    
    public static Value property_get_resync_delay(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).ResyncDelay);
    }
    
    public static Value property_get_raat_version(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).RaatVersion);
    }
    
    public static Value property_get_output_name(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).OutputName);
    }
    
    public static Value property_get_model(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).Model);
    }
    
    /// <summary>
    /// The three max_ getters pair with the SetMax lookups further down. Those lookups take
    /// Nullable&lt;int&gt;, so a caller can pass null to the setters through the returned handles.
    /// </summary>
    public static Value property_get_max_sample_rate_multiplier(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).MaxSampleRateMultiplier);
    }
    
    public static Value property_get_max_dsd_sample_rate_multiplier(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).MaxDsdSampleRateMultiplier);
    }
    
    public static Value property_get_max_bits_per_sample(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).MaxBitsPerSample);
    }
    
    public static Value property_get_is_not_certified(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).IsNotCertified);
    }
    
    public static Value property_get_is_enabled(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).IsEnabled);
    }
    
    public static Value property_get_ip_address(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).IPAddress);
    }
    
    /// <summary>
    /// Endpoint is returned as the object reference itself; if the property is null, MakeDynamic
    /// receives null and no exception is raised here.
    /// </summary>
    public static Value property_get_endpoint(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).Endpoint);
    }
    
    public static Value property_get_disable_volume(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).DisableVolume);
    }
    
    public static Value property_get_common_config(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).CommonConfig);
    }
    
    public static Value property_get_clock_master_priority(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.RaatAudioDevice).ClockMasterPriority);
    }
    
    /// <summary>
    /// The only static lookup in this class: brooexposure_RaatAudioDevice.method_set_enabled must
    /// take the device, a bool and an Action&lt;string, Zone&gt; in that order. A helper with a
    /// different callback type, such as Action&lt;string&gt;, does not match, and the array then
    /// holds a single null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_enabled()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_RaatAudioDevice).GetMethod("method_set_enabled", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.RaatAudioDevice), typeof(bool), typeof(System.Action<string, Zalsabex.Broker.Api.Zone>)}, null),
        };
    }
    
    /// <summary>
    /// The remaining lookups target instance methods on RaatAudioDevice, so invoking them needs the
    /// device as target. SetSyncAdjustment and SetResyncDelay are matched on a plain double, so a
    /// Nullable&lt;double&gt; overload would not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_sync_adjustment()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetSyncAdjustment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(double)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_resync_delay()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetResyncDelay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(double)}, null),
        };
    }
    
    /// <summary>
    /// Nullable&lt;int&gt; must match the declared parameter exactly; an overload taking int would
    /// not be selected, and GetMethod would return null. The same holds for the DSD multiplier,
    /// bits-per-sample and clock-master-priority lookups that follow.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_max_sample_rate_multiplier()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetMaxSampleRateMultiplier", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Nullable<int>)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_max_dsd_sample_rate_multiplier()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetMaxDsdSampleRateMultiplier", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Nullable<int>)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_max_bits_per_sample()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetMaxBitsPerSample", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Nullable<int>)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_disable_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetDisableVolume", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(bool)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_clock_master_priority()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("SetClockMasterPriority", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Nullable<int>)}, null),
        };
    }
    
    /// <summary>
    /// The empty Type array selects only the parameterless ForceExit. This handle is returned
    /// whatever SupportsForceExit reports, since no code here reads that property.
    /// </summary>
    public static System.Reflection.MethodBase[] method_force_exit()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.RaatAudioDevice).GetMethod("ForceExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }
    
    /// <summary>
    /// Each call adds a handler to the device's Changed event, so two calls for the same binding
    /// make Handler1 run twice per change. context goes through as, so a null or mistyped context
    /// throws NullReferenceException at the event access.
    /// </summary>
    public static void subscribe(Binding binding, object context)
    {
        var subscriber_obj = context as Zalsabex.Broker.Api.RaatAudioDevice;
        // The object-typed Handler1 is bound to Action<RaatAudioDevice> through delegate
        // contravariance. If Handler1(object) cannot be found, CreateDelegate throws
        // ArgumentNullException and nothing is attached.
        subscriber_obj.Changed += (System.Action<Zalsabex.Broker.Api.RaatAudioDevice>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RaatAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    
    /// <summary>
    /// A freshly created delegate removes the subscribed one because delegate equality compares
    /// target and method. With a different binding instance the removal finds no match and does
    /// nothing.
    /// </summary>
    public static void unsubscribe(Binding binding, object context)
    {
        var subscriber_obj = context as Zalsabex.Broker.Api.RaatAudioDevice;
        // Removing a handler that was never attached leaves the event unchanged and raises no
        // error, so calling unsubscribe before subscribe has no effect.
        subscriber_obj.Changed -= (System.Action<Zalsabex.Broker.Api.RaatAudioDevice>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RaatAudioDevice>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
