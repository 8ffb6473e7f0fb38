/*
 * Adapts ValbedorAudioDevice to the Zendazo.Runtime.Binding layer with the same three kinds of
 * static entry point as the Telnorex adapter, each casting the untyped device argument first.
 * Getters box a value taken from the device or from brooexposure_ValbedorAudioDevice and return
 * the binding's MakeDynamic of it. The method_* entries return single-element MethodBase arrays
 * for a caller to invoke. subscribe and unsubscribe attach and detach the binding's Handler1 on
 * the device's Changed event, and they pair up only when given the same binding and device.
 */
using System;
/// <summary>
/// Exposes ValbedorAudioDevice members to a Broo.Runtime.Binding in the same shape as the Telnorex
/// adapter, with resync delay in place of buffer size and sample-rate options.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ValbedorAudioDevice {
    
    /// <summary>
    /// The cast throws InvalidCastException if arg1 is not a ValbedorAudioDevice.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_error_message(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_error_message((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) {
        // Status goes through the helper with the cast device as its only argument, so any
        // derivation of the value happens there and not in this adapter.
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_status((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    /// <summary>
    /// For this device IsEnabled and Version go through brooexposure_ValbedorAudioDevice rather
    /// than the device property, unlike the Telnorex adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_is_enabled((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_version(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_version((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_output_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_output_name((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) {
        // Type and config_url also come from the helper rather than from device properties.
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_type((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_config_url(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice.property_get_config_url((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1));
    }
    
    public static Zendazo.Runtime.Value property_get_supports_resync_delay(Zendazo.Runtime.Binding arg0, object arg1) {
        // From here on the getters read device properties directly, with value-type results boxed
        // by the (object) cast.
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).SupportsResyncDelay);
    }
    
    public static Zendazo.Runtime.Value property_get_supports_disable_volume(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).SupportsDisableVolume);
    }
    
    public static Zendazo.Runtime.Value property_get_serial(Zendazo.Runtime.Binding arg0, object arg1) {
        // Serial is read from the device here, whereas the Telnorex adapter takes serial from its
        // helper.
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).Serial);
    }
    
    public static Zendazo.Runtime.Value property_get_resync_delay(Zendazo.Runtime.Binding arg0, object arg1) {
        // This getter returns ResyncDelay whatever SupportsResyncDelay reports; a caller that
        // cares must read that flag separately.
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).ResyncDelay);
    }
    
    public static Zendazo.Runtime.Value property_get_model(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).Model);
    }
    
    public static Zendazo.Runtime.Value property_get_ip_address(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).IPAddress);
    }
    
    public static Zendazo.Runtime.Value property_get_endpoint(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).Endpoint);
    }
    
    public static Zendazo.Runtime.Value property_get_disable_volume(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).DisableVolume);
    }
    
    public static Zendazo.Runtime.Value property_get_common_config(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).CommonConfig);
    }
    
    public static System.Reflection.MethodBase[] method_set_enabled() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // As in the Telnorex adapter, this resolves a static helper method, so the device is
        // passed as the first argument on invoke. GetMethod yields null, not an exception, when
        // nothing matches.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_ValbedorAudioDevice).GetMethod("method_set_enabled", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)), null, new System.Type[] {
                typeof(Zalsabex.Broker.Api.ValbedorAudioDevice),
                typeof(bool),
                typeof(System.Action<string, Zalsabex.Broker.Api.Zone>)}, null);
        return result;
    }
    
    public static System.Reflection.MethodBase[] method_set_resync_delay() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // SetResyncDelay is an instance method on the device that takes a double, so the invoker
        // passes the device as the target. Unlike the Telnorex setters, which take int?, this
        // argument cannot be null.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.ValbedorAudioDevice).GetMethod("SetResyncDelay", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                typeof(double)}, null);
        return result;
    }
    
    public static System.Reflection.MethodBase[] method_set_disable_volume() {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // This is the same lookup as the Telnorex SetDisableVolume, made against
        // ValbedorAudioDevice instead.
        result[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.ValbedorAudioDevice).GetMethod("SetDisableVolume", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                typeof(bool)}, null);
        return result;
    }
    
    /// <summary>
    /// Handler1 is found by reflection on every call. If GetMethod returned null, CreateDelegate
    /// would throw ArgumentNullException before Changed is touched. Its object parameter is what
    /// lets it bind as Action&lt;ValbedorAudioDevice&gt;.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).Changed += ((System.Action<Zalsabex.Broker.Api.ValbedorAudioDevice>)(System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ValbedorAudioDevice>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                            typeof(object)}, null))));
    }
    
    /// <summary>
    /// This rebuilds an equal delegate, with the same binding and the same method, so that -= can
    /// match the one added by subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.ValbedorAudioDevice)arg1).Changed -= ((System.Action<Zalsabex.Broker.Api.ValbedorAudioDevice>)(System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ValbedorAudioDevice>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", (System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), null, new System.Type[] {
                            typeof(object)}, null))));
    }
}
