/*
 * Adapts an AudezeSpatializerItem for a Zendazo Binding through static functions that take the
 * binding and the item as an untyped object. The property_get_ functions cast that object, read
 * one property and wrap the result with Binding.MakeDynamic. The method_set_ functions never touch
 * an item; they use reflection to return the static method of the same name on
 * brooexposure_BROKERAudezeSpatializerItem. subscribe and unsubscribe attach and detach the
 * binding's Handler1 method on the item's Changed event, and each subscribe adds one handler that
 * only a matching unsubscribe removes.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

/// <summary>
/// Holds no state. Every member works only from its arguments or a fresh reflection lookup, so the
/// same functions serve any number of items and bindings.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudezeSpatializerItem
{
    /// <summary>
    /// Every getter follows this pattern: the call throws if __this is null or not an
    /// AudezeSpatializerItem. The property is read anew on each call, so the Value reflects the
    /// item at that moment rather than a cached copy.
    /// </summary>
    public static Value property_get_supports_resonance_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsResonanceGainDb);
    }

    public static Value property_get_supports_resonance_frequency(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsResonanceFrequency);
    }

    public static Value property_get_supports_preset(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsPreset);
    }

    public static Value property_get_supports_intertemporal_distance(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsIntertemporalDistance);
    }

    public static Value property_get_supports_hrtf(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsHRTF);
    }

    public static Value property_get_supports_depth(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsDepth);
    }

    public static Value property_get_supports_crossfeed_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsCrossfeedGainDb);
    }

    public static Value property_get_supports_bass_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportsBassGainDb);
    }

    /// <summary>
    /// SupportedPresets and SupportedHRTFs are handed to MakeDynamic as whatever object the item
    /// returns. This function makes no copy of its own, so what MakeDynamic does with a collection
    /// decides whether later changes show through.
    /// </summary>
    public static Value property_get_supported_presets(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportedPresets);
    }

    public static Value property_get_supported_hrtfs(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).SupportedHRTFs);
    }

    public static Value property_get_resonance_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).ResonanceGainDb);
    }

    public static Value property_get_resonance_frequency(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).ResonanceFrequency);
    }

    public static Value property_get_preset(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).Preset);
    }

    /// <summary>
    /// The Min, Max and Default getters are read independently of the current values. Nothing here
    /// checks or clamps, for example, Depth against MinDepth and MaxDepth.
    /// </summary>
    public static Value property_get_min_resonance_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinResonanceGainDb);
    }

    public static Value property_get_min_resonance_frequency(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinResonanceFrequency);
    }

    public static Value property_get_min_intertemporal_distance(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinIntertemporalDistance);
    }

    public static Value property_get_min_depth(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinDepth);
    }

    public static Value property_get_min_crossfeed_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinCrossfeedGainDb);
    }

    public static Value property_get_min_bass_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MinBassGainDb);
    }

    public static Value property_get_max_resonance_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxResonanceGainDb);
    }

    public static Value property_get_max_resonance_frequency(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxResonanceFrequency);
    }

    public static Value property_get_max_intertemporal_distance(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxIntertemporalDistance);
    }

    public static Value property_get_max_depth(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxDepth);
    }

    public static Value property_get_max_crossfeed_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxCrossfeedGainDb);
    }

    public static Value property_get_max_bass_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).MaxBassGainDb);
    }

    /// <summary>
    /// Current settings such as IntertemporalDistance, HRTF, Depth and the gain values below pass
    /// through exactly as read, with no unit conversion or rounding in this adapter.
    /// </summary>
    public static Value property_get_intertemporal_distance(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).IntertemporalDistance);
    }

    public static Value property_get_hrtf(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).HRTF);
    }

    public static Value property_get_depth(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).Depth);
    }

    public static Value property_get_default_resonance_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultResonanceGainDb);
    }

    public static Value property_get_default_resonance_frequency(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultResonanceFrequency);
    }

    public static Value property_get_default_intertemporal_distance(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultIntertemporalDistance);
    }

    public static Value property_get_default_depth(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultDepth);
    }

    public static Value property_get_default_crossfeed_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultCrossfeedGainDb);
    }

    public static Value property_get_default_bass_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).DefaultBassGainDb);
    }

    public static Value property_get_crossfeed_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).CrossfeedGainDb);
    }

    public static Value property_get_bass_gain_db(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).BassGainDb);
    }

    /// <summary>
    /// Returns a one-element array holding the static method_set_depth of
    /// brooexposure_BROKERAudezeSpatializerItem, whether public or not. The match is exact on the
    /// parameter list (AudezeSpatializerItem, double, Action&lt;string&gt;). The lookup runs on
    /// every call, and if no method matches, GetMethod returns null and the array holds a single
    /// null entry instead of throwing.
    /// </summary>
    public static MethodBase[] method_set_depth()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_depth", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    /// <summary>
    /// Same lookup as method_set_depth with only the name changed, so renaming the target or
    /// altering its parameter types leaves a null in the array.
    /// </summary>
    public static MethodBase[] method_set_intertemporal_distance()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_intertemporal_distance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    public static MethodBase[] method_set_crossfeed_gain_db()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_crossfeed_gain_db", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    /// <summary>
    /// Nothing is cached, so repeated calls build distinct arrays, each repeating the reflection
    /// search.
    /// </summary>
    public static MethodBase[] method_set_resonance_gain_db()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_resonance_gain_db", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    public static MethodBase[] method_set_resonance_frequency()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_resonance_frequency", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    public static MethodBase[] method_set_bass_gain_db()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_bass_gain_db", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(double), typeof(Action<string>) }, null) };
    }

    /// <summary>
    /// Differs from the numeric setters only in the second parameter type, AudezePreset instead of
    /// double. A preset setter with any other signature would not be found.
    /// </summary>
    public static MethodBase[] method_set_preset()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_preset", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(Zalsabex.Broker.Api.AudezePreset), typeof(Action<string>) }, null) };
    }

    /// <summary>
    /// Looks up method_set_hrtf with the same parameter list as method_set_preset, with
    /// AudezePreset in second place. A method_set_hrtf taking another type would not match, and the
    /// entry would be null.
    /// </summary>
    public static MethodBase[] method_set_hrtf()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezeSpatializerItem).GetMethod("method_set_hrtf", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.AudezeSpatializerItem), typeof(Zalsabex.Broker.Api.AudezePreset), typeof(Action<string>) }, null) };
    }

    /// <summary>
    /// Binds Binding's instance method Handler1, public or not and taking one object argument, to
    /// this particular __Binding, then adds it to Changed. Each call adds another handler, so two
    /// subscribes make Handler1 run twice per Changed raise. If Handler1(object) cannot be found,
    /// GetMethod returns null and CreateDelegate throws.
    /// </summary>
    public static void subscribe(Binding __Binding, object __this)
    {
        ((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).Changed += (Action<Zalsabex.Broker.Api.AudezeSpatializerItem>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AudezeSpatializerItem>), __Binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// Needs the same __Binding that was passed to subscribe. The new delegate is removed because
    /// delegates compare equal on target and method, but with a different binding nothing matches
    /// and Changed keeps the original handler.
    /// </summary>
    public static void unsubscribe(Binding __Binding, object __this)
    {
        ((Zalsabex.Broker.Api.AudezeSpatializerItem)__this).Changed -= (Action<Zalsabex.Broker.Api.AudezeSpatializerItem>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AudezeSpatializerItem>), __Binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
