/*
 * Adapts TelnorexAudioDevice to the Zendazo.Runtime.Binding layer through static entry points that
 * each take the device as an untyped object and cast it first. Property getters read a value,
 * either from the device itself or from a static helper on brooexposure_TelnorexAudioDevice, box
 * it to object, and return whatever the binding's MakeDynamic makes of it. The method_* entries
 * call nothing: they return one-element MethodBase arrays found by reflection, and a caller must
 * invoke those with the right target and arguments. subscribe and unsubscribe build a delegate to
 * the binding's Handler1 and add it to or remove it from the device's Changed event, so they pair
 * up only when given the same binding and device.
 */
using System;
/// <summary>
/// Exposes TelnorexAudioDevice members to a Broo.Runtime.Binding: getters wrap a value with
/// MakeDynamic, method_* entries return reflected MethodBase arrays, and subscribe/unsubscribe
/// attach the binding to the device's Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TelnorexAudioDevice {
    
    /// <summary>
    /// Each getter takes the binding and the device as a plain object; the cast throws
    /// InvalidCastException if arg1 is not a TelnorexAudioDevice.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_error_message(Zendazo.Runtime.Binding arg0, object arg1) {
        // The first group of getters goes through brooexposure_TelnorexAudioDevice instead of
        // reading a device property directly, so their values are whatever that helper computes
        // from the device.
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_error_message((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) {
        // Like error_message, the helper receives the cast device as its only argument, and its
        // return value, whatever its type, is boxed before MakeDynamic sees it.
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_status((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_serial(Zendazo.Runtime.Binding arg0, object arg1) {
        // Serial comes from the helper, not from a device property, so any change to how serial is
        // derived belongs in brooexposure_TelnorexAudioDevice rather than here.
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_serial((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_output_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_output_name((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_type((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_config_url(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice.property_get_config_url((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1));
    }
    
    /// <summary>
    /// From Version onward the getters read the device's own properties directly. A value-type
    /// result is boxed by the (object) cast, and a reference result is handed over as the same
    /// reference.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_version(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).Version);
    }
    
    public static Zendazo.Runtime.Value property_get_supports_max_sample_rate_multiplier(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SupportsMaxSampleRateMultiplier);
    }
    
    public static Zendazo.Runtime.Value property_get_supports_disable_volume(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SupportsDisableVolume);
    }
    
    public static Zendazo.Runtime.Value property_get_supports_buffer_size(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SupportsBufferSize);
    }
    
    public static Zendazo.Runtime.Value property_get_supported_max_sample_rate_multipliers(Zendazo.Runtime.Binding arg0, object arg1) {
        // The collection reference itself goes to MakeDynamic; this getter makes no copy of it.
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SupportedMaxSampleRateMultipliers);
    }
    
    public static Zendazo.Runtime.Value property_get_supported_buffer_sizes(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SupportedBufferSizes);
    }
    
    public static Zendazo.Runtime.Value property_get_signal_strength_dbm(Zendazo.Runtime.Binding arg0, object arg1) {
        // SignalStrengthDbM and SignalStrengthBars are exposed as two separate getters, and
        // neither one converts between the two measures.
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SignalStrengthDbM);
    }
    
    public static Zendazo.Runtime.Value property_get_signal_strength_bars(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).SignalStrengthBars);
    }
    
    public static Zendazo.Runtime.Value property_get_network_mode(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).NetworkMode);
    }
    
    public static Zendazo.Runtime.Value property_get_model(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).Model);
    }
    
    public static Zendazo.Runtime.Value property_get_max_sample_rate_multiplier(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).MaxSampleRateMultiplier);
    }
    
    /// <summary>
    /// IsEnabled is read straight from the device, while enabling goes through the helper's
    /// method_set_enabled, so reads and writes of this flag take different paths.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).IsEnabled);
    }
    
    public static Zendazo.Runtime.Value property_get_ip_address(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).IPAddress);
    }
    
    public static Zendazo.Runtime.Value property_get_firmware_update_recommended(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).FirmwareUpdateRecommended);
    }
    
    public static Zendazo.Runtime.Value property_get_endpoint(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).Endpoint);
    }
    
    public static Zendazo.Runtime.Value property_get_disable_volume(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).DisableVolume);
    }
    
    public static Zendazo.Runtime.Value property_get_common_config(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).CommonConfig);
    }
    
    public static Zendazo.Runtime.Value property_get_buffer_size(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).BufferSize);
    }
    
    /// <summary>
    /// The return type is an array, but this one always holds exactly one element. If no method
    /// matches the name, flags and parameter types, GetMethod returns null, and that null is stored
    /// instead of an exception being thrown.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_enabled() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // This is a static helper on brooexposure_TelnorexAudioDevice taking the device, the new
        // flag and an Action<string, Zone> callback, hence Static in the flags and the device as
        // the first parameter type.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_TelnorexAudioDevice).GetMethod("method_set_enabled", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)), null, new System.Type[] {
                typeof(Zalsabex.Broker.Api.TelnorexAudioDevice),
                typeof(bool),
                typeof(System.Action<string, Zalsabex.Broker.Api.Zone>)}, null);
        // Because the resolved method is static, a caller invoking it passes the device as the
        // first argument rather than as the target, followed by the flag and the callback.
        return result;
    }
    
    /// <summary>
    /// Unlike set_enabled, this resolves an instance method on the device itself. The invoker must
    /// therefore supply the device as the target plus one argument, and the Nullable&lt;int&gt;
    /// parameter type means null is an accepted argument.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_max_sample_rate_multiplier() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.TelnorexAudioDevice).GetMethod("SetMaxSampleRateMultiplier", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                typeof(System.Nullable<int>)}, null);
        return result;
    }
    
    public static System.Reflection.MethodBase[] method_set_disable_volume() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // SetDisableVolume is looked up with a single bool parameter type, so an overload with a
        // different parameter list is not the one returned.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.TelnorexAudioDevice).GetMethod("SetDisableVolume", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                typeof(bool)}, null);
        return result;
    }
    
    public static System.Reflection.MethodBase[] method_set_buffer_size() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // This follows the same pattern as the sample-rate setter: an instance method with one
        // int? parameter, matched by name and the given parameter types.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.TelnorexAudioDevice).GetMethod("SetBufferSize", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                typeof(System.Nullable<int>)}, null);
        return result;
    }
    
    /// <summary>
    /// Builds a delegate bound to this binding's Handler1(object) and adds it to Changed; Handler1
    /// takes object so the same handler can be bound as Action&lt;TelnorexAudioDevice&gt;.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).Changed += ((System.Action<Zalsabex.Broker.Api.TelnorexAudioDevice>)(System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TelnorexAudioDevice>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                            typeof(object)}, null))));
    }
    
    /// <summary>
    /// A fresh delegate is built here rather than reusing the one from subscribe. Removal still
    /// works because delegates with the same target and method compare equal. If subscribe ran
    /// twice for the same pair, one call here removes only one of the two handlers, and removing a
    /// handler that was never added leaves Changed unchanged.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.TelnorexAudioDevice)arg1).Changed -= ((System.Action<Zalsabex.Broker.Api.TelnorexAudioDevice>)(System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TelnorexAudioDevice>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                            typeof(object)}, null))));
    }
}
