/*
 * Exposes a Zalsabex.Broker.Api.Endpoint to the Zendazo.Runtime binding layer. The property_get_
 * methods read one value from the endpoint and pass it to binding.MakeDynamic to get a Value. They
 * read it either through a static helper on brooexposure_BROKEREndpoint or straight from an
 * Endpoint property. The method_ members do no work themselves: they find by reflection the method
 * to invoke and return it in a one-element array. subscribe and unsubscribe attach and detach the
 * binding's Handler1 on the endpoint's Changed event, so they must be paired with the same binding
 * and context. The class keeps no state between calls.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

/// <summary>
/// Every member is static and reads only its arguments, so getters and lookups can be called in any
/// order and for any binding. Only the Changed subscription outlives a call, and it lives on the
/// endpoint, not in this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Endpoint
{
    /// <summary>
    /// Getters in this first group delegate to brooexposure_BROKEREndpoint and use a hard cast. A
    /// context of another type throws InvalidCastException here; for example, passing a
    /// RaatAudioDevice fails at the cast before the helper runs. A null context passes the cast and
    /// reaches the helper as null, so that helper decides how null is treated.
    /// </summary>
    public static Value property_get_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_telnorex_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_telnorex_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_valbedor_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_valbedor_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_squeezebox_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_squeezebox_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_airplay_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_airplay_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_cast_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_cast_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_songcast_direct_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_songcast_direct_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_galvelin_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_galvelin_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_welratra_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_welratra_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_raat_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_raat_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_raatserver_audio_device(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_raatserver_audio_device((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    /// <summary>
    /// The volume getters from here through property_get_volume_min also go through the helper
    /// rather than reading Endpoint properties. Whatever the helper does with these numbers
    /// therefore applies to them. A new volume getter that reads Endpoint directly would bypass it.
    /// </summary>
    public static Value property_get_volume_soft_limit(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_soft_limit((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume_hard_limit_max(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_hard_limit_max((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume_hard_limit_min(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_hard_limit_min((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_is_auto_standby_active(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_is_auto_standby_active((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_is_auto_standby_supported(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_is_auto_standby_supported((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume_step(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_step((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume_max(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_max((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    public static Value property_get_volume_min(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_volume_min((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    /// <summary>
    /// is_private comes from the helper, whereas private_to_machine_id further down is read
    /// straight from Endpoint.PrivateToMachineId. The two values take different paths and neither
    /// is derived from the other in this class.
    /// </summary>
    public static Value property_get_is_private(Binding binding, object context)
    { 
        return binding.MakeDynamic(brooexposure_BROKEREndpoint.property_get_is_private((Zalsabex.Broker.Api.Endpoint)context));
    }
    
    /// <summary>
    /// From here to property_get_bridge_product the getters convert context with as and then read a
    /// property. A null context, or one of another type, becomes null and the property access
    /// throws NullReferenceException, unlike the InvalidCastException of the hard-cast getters
    /// above. The property value goes to MakeDynamic unchanged, null included.
    /// </summary>
    public static Value property_get_zone(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).Zone);
    }
    
    public static Value property_get_volume_control_type(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).VolumeControlType);
    }
    
    public static Value property_get_type(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).Type);
    }
    
    public static Value property_get_transducer_product(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).TransducerProduct);
    }
    
    public static Value property_get_supports_volume_limits(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).SupportsVolumeLimits);
    }
    
    public static Value property_get_supports_source_controls(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).SupportsSourceControls);
    }
    
    /// <summary>
    /// SourceControls, like LinkCandidates further down, is handed to MakeDynamic as whatever
    /// object the property holds; this adapter neither enumerates nor filters it.
    /// </summary>
    public static Value property_get_source_controls(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).SourceControls);
    }
    
    public static Value property_get_signal_path(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).SignalPath);
    }
    
    public static Value property_get_product(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).Product);
    }
    
    public static Value property_get_private_to_machine_id(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).PrivateToMachineId);
    }
    
    public static Value property_get_name(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).Name);
    }
    
    public static Value property_get_link_candidates(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).LinkCandidates);
    }
    
    public static Value property_get_is_muted(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).IsMuted);
    }
    
    public static Value property_get_is_available(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).IsAvailable);
    }
    
    public static Value property_get_icon_key(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).IconKey);
    }
    
    public static Value property_get_endpoint_id(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).EndpointId);
    }
    
    public static Value property_get_descriptive_name(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).DescriptiveName);
    }
    
    public static Value property_get_bridge_product(Binding binding, object context)
    {
        return binding.MakeDynamic((context as Zalsabex.Broker.Api.Endpoint).BridgeProduct);
    }
    
    /// <summary>
    /// Each method_ lookup runs GetMethod on every call, with no caching. The static lookups on
    /// brooexposure_BROKEREndpoint name a helper whose first parameter is the Endpoint, followed by
    /// the call's own arguments; here those are a double and a string. Parameter types must match
    /// exactly, and if no such method exists GetMethod returns null, so the array still has one
    /// element but that element is null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_increment_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_increment_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(double), typeof(string)}, null),
        };
    }
    
    /// <summary>
    /// method_end_set_volume, method_begin_set_volume, method_begin_set_ganged_volume and
    /// method_set_volume all look up the signature (Endpoint, double, Action). If the helper's
    /// callback became another delegate type, these lookups would return null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_end_set_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_end_set_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(double), typeof(System.Action)}, null),
        };
    }
    
    /// <summary>
    /// method_clear_tmp_volume and method_end_set_ganged_volume take only the Endpoint, so their
    /// type arrays hold a single entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_tmp_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_clear_tmp_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_begin_set_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_begin_set_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(double), typeof(System.Action)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_end_set_ganged_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_end_set_ganged_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_begin_set_ganged_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_begin_set_ganged_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(double), typeof(System.Action)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_volume()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_set_volume", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(double), typeof(System.Action)}, null),
        };
    }
    
    /// <summary>
    /// This lookup needs three Nullable&lt;double&gt; parameters after the Endpoint and a trailing
    /// Action&lt;string&gt;. A helper declared with plain double parameters would not match,
    /// because GetMethod compares parameter types exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_volume_limits()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.brooexposure_BROKEREndpoint).GetMethod("method_set_volume_limits", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Endpoint), typeof(System.Nullable<double>), typeof(System.Nullable<double>), typeof(System.Nullable<double>), typeof(System.Action<string>)}, null),
        };
    }
    
    /// <summary>
    /// From here on the lookups target instance methods declared on Endpoint itself rather than
    /// static helpers, so an Endpoint must be supplied as the target when the handle is invoked.
    /// The empty Type array selects only the parameterless ToggleMute overload.
    /// </summary>
    public static System.Reflection.MethodBase[] method_toggle_mute()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.Endpoint).GetMethod("ToggleMute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }
    
    /// <summary>
    /// SetName is matched by a single string parameter, and SetMute below by a single bool.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_name()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.Endpoint).GetMethod("SetName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(string)}, null),
        };
    }
    
    public static System.Reflection.MethodBase[] method_set_mute()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.Endpoint).GetMethod("SetMute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(bool)}, null),
        };
    }
    
    /// <summary>
    /// Registers binding.Handler1 as a listener on the endpoint's Changed event, adding one more
    /// handler on each call. Calling subscribe twice for the same pair makes Handler1 run twice per
    /// change until unsubscribe has also been called twice.
    /// </summary>
    public static void subscribe(Binding binding, object context)
    {
        // context is converted with as, so a null context or one that is not an Endpoint makes the
        // event access on the next line throw NullReferenceException.
        var subscriber_obj = context as Zalsabex.Broker.Api.Endpoint;
        // Handler1 takes object, yet it is bound to Action<Endpoint>; CreateDelegate accepts this
        // because Endpoint is a reference type and delegate parameters are contravariant. If
        // Handler1(object) cannot be found, GetMethod returns null and CreateDelegate throws
        // ArgumentNullException before anything is attached.
        subscriber_obj.Changed += (System.Action<Zalsabex.Broker.Api.Endpoint>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Endpoint>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    
    /// <summary>
    /// Builds a new delegate rather than reusing the one from subscribe. Removal still works
    /// because delegates compare equal when target and method match. The binding passed here must
    /// be the same instance given to subscribe, or nothing is removed and no error is raised.
    /// </summary>
    public static void unsubscribe(Binding binding, object context)
    {
        var subscriber_obj = context as Zalsabex.Broker.Api.Endpoint;
        subscriber_obj.Changed -= (System.Action<Zalsabex.Broker.Api.Endpoint>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Endpoint>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
