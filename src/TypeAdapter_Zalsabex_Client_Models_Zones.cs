/*
 * Exposes members of a Zones model to the Zendazo runtime through static entry points that take a
 * Binding and an untyped receiver. Getters cast the receiver, read a value either directly or
 * through a brooexposure_Zones static helper, and wrap it with MakeDynamic. Setters coerce the
 * incoming Value to the member's type before assigning. Method entries return reflected MethodBase
 * arrays.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Zones
{
    /// <summary>
    /// The receiver cast throws InvalidCastException when the object is not a Zones.
    /// </summary>
    public static Value property_get_essentials(Binding binding, object receiver) =>
        binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_Zones.property_get_essentials((Zalsabex.Client.Models.Zones)receiver));

    public static Value property_get_current_zone(Binding binding, object receiver) =>
        binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_Zones.property_get_current_zone((Zalsabex.Client.Models.Zones)receiver));

    public static Value property_get_supports_platform_nowplaying(Binding binding, object receiver) =>
        binding.MakeDynamic(((Zalsabex.Client.Models.Zones)receiver).SupportsPlatformNowPlaying);

    public static Value property_get_has_user_selected_zone(Binding binding, object receiver) =>
        binding.MakeDynamic(((Zalsabex.Client.Models.Zones)receiver).HasUserSelectedZone);

    public static Value property_get_enable_platform_nowplaying(Binding binding, object receiver) =>
        binding.MakeDynamic(((Zalsabex.Client.Models.Zones)receiver).EnablePlatformNowPlaying);

    /// <summary>
    /// CoerceValue converts the runtime Value to Zone first, and the cast then assumes that
    /// coercion produced a Zone.
    /// </summary>
    public static void property_set_current_zone(Binding binding, object receiver, Value value) =>
        Zalsabex.Client.Models.brooexposure_Zones.property_set_current_zone((Zalsabex.Client.Models.Zones)receiver, (Zalsabex.Broker.Api.Zone)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Zone)));

    public static void property_set_enable_platform_nowplaying(Binding binding, object receiver, Value value) =>
        ((Zalsabex.Client.Models.Zones)receiver).EnablePlatformNowPlaying = (bool)binding.CoerceValue(value, typeof(bool));

    /// <summary>
    /// Explicit parameter types (Zones, string) pick one static helper overload whose first
    /// argument is the receiver; if none matches, GetMethod returns null and the array holds a
    /// single null.
    /// </summary>
    public static MethodBase[] method_take_media_key() =>
        new MethodBase[] {
            typeof(Zalsabex.Client.Models.brooexposure_Zones).GetMethod("method_take_media_key", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.Zones), typeof(string) }, null),
        };

    /// <summary>
    /// This is an instance method, so no receiver parameter appears; the runtime must supply an
    /// Action&lt;string&gt; callback.
    /// </summary>
    public static MethodBase[] method_register_system_volume_changed_handler() =>
        new MethodBase[] {
            typeof(Zalsabex.Client.Models.Zones).GetMethod("method_register_system_volume_changed_handler", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Action<string>) }, null),
        };
}
