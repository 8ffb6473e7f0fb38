/*
 * Adapts AudioDeviceCommonConfigEdit for the Zendazo runtime. Most settings are exposed as
 * read-only getters that cast the target and wrap a property_ member with binding.MakeDynamic.
 * Edits to those settings go through the method_set_ members, which are returned as reflected
 * MethodBase arrays for the runtime to invoke, and method_save is resolved the same way.
 * external_volume_control is the one property with a direct setter here. subscribe and unsubscribe
 * connect the binding's Handler1 to the model's Changed event, so the binding is called whenever
 * the model raises it.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_AudioDeviceCommonConfigEdit
{
    /// <summary>
    /// Several settings come as a group: the value itself, a supports_ flag and, for some, a
    /// supported_ getter. This adapter only reads them; changing the value goes through the
    /// matching method_set_ entry below.
    /// </summary>
    public static Value property_get_enable_mqa_core_decoder(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_enable_mqa_core_decoder);
    }

    public static Value property_get_supports_enable_mqa_core_decoder(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_enable_mqa_core_decoder);
    }

    /// <summary>
    /// supported_mqa_capabilities is read alongside mqa_capabilities; which values are allowed is
    /// decided by the model, not checked here.
    /// </summary>
    public static Value property_get_supported_mqa_capabilities(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supported_mqa_capabilities);
    }

    public static Value property_get_mqa_capabilities(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_mqa_capabilities);
    }

    public static Value property_get_supports_mqa_capabilities(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_mqa_capabilities);
    }

    /// <summary>
    /// Read-only from the runtime; writes go through method_set_enable_stereo_channel_mapping,
    /// which takes a Boolean.
    /// </summary>
    public static Value property_get_enable_stereo_channel_mapping(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_enable_stereo_channel_mapping);
    }

    public static Value property_get_supports_enable_stereo_channel_mapping(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_enable_stereo_channel_mapping);
    }

    /// <summary>
    /// Read-only here; method_set_swap_rear_and_surround_channels takes a Boolean to change it.
    /// </summary>
    public static Value property_get_swap_rear_and_surround_channels(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_swap_rear_and_surround_channels);
    }

    public static Value property_get_supports_swap_rear_and_surround_channels(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_swap_rear_and_surround_channels);
    }

    /// <summary>
    /// The output_mixing value, its supported_ getter and its supports_ flag are each read
    /// separately; the setter below takes a String.
    /// </summary>
    public static Value property_get_output_mixing(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_output_mixing);
    }

    public static Value property_get_supported_output_mixing(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supported_output_mixing);
    }

    public static Value property_get_supports_output_mixing(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_output_mixing);
    }

    /// <summary>
    /// output_channels follows the same pattern as output_mixing: a value, a supported_ getter and
    /// a supports_ flag, with a String-taking setter method.
    /// </summary>
    public static Value property_get_output_channels(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_output_channels);
    }

    public static Value property_get_supported_output_channels(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supported_output_channels);
    }

    public static Value property_get_supports_output_channels(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_output_channels);
    }

    /// <summary>
    /// The collection is wrapped as returned; adding and removing entries goes through the
    /// method_add_ and method_remove_external_source_control members rather than a setter.
    /// </summary>
    public static Value property_get_external_source_controls(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_external_source_controls);
    }

    /// <summary>
    /// Note the singular name: this flag is read from property_supports_external_source_control,
    /// not a plural form.
    /// </summary>
    public static Value property_get_supports_external_source_control(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_external_source_control);
    }

    /// <summary>
    /// Read side of the only property this adapter also lets the runtime assign directly.
    /// </summary>
    public static Value property_get_external_volume_control(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_external_volume_control);
    }

    public static Value property_get_supports_external_volume_control(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_supports_external_volume_control);
    }

    /// <summary>
    /// The Value is coerced by the binding to ExternalVolumeControl and cast before assignment; a
    /// Value the coercion cannot convert fails here, before the model sees it.
    /// </summary>
    public static void property_set_external_volume_control(Binding binding, object obj, Value value)
    {
        ((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).property_external_volume_control = (global::Zalsabex.Broker.Api.ExternalVolumeControl)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.ExternalVolumeControl));
    }

    /// <summary>
    /// Selects the parameterless overload of method_save; with no such instance member the array
    /// holds one null entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_save()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null)
        };
    }

    /// <summary>
    /// The Type[] picks the overload taking one Boolean.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_enable_mqa_core_decoder()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_enable_mqa_core_decoder", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Boolean) }, null)
        };
    }

    /// <summary>
    /// Unlike the Boolean settings, the mqa capabilities setter takes a String.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_mqa_capabilities()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_mqa_capabilities", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking one Boolean.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_enable_stereo_channel_mapping()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_enable_stereo_channel_mapping", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Boolean) }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking one Boolean.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_swap_rear_and_surround_channels()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_swap_rear_and_surround_channels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Boolean) }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking one String, matching the String parameter used by
    /// method_set_mqa_capabilities and method_set_output_channels.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_output_mixing()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_output_mixing", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking one String.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_output_channels()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_set_output_channels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.String) }, null)
        };
    }

    /// <summary>
    /// Both add and remove take an ExternalSourceControl; the adapter only resolves them, and the
    /// model decides what happens for an item already present or absent.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_external_source_control()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_remove_external_source_control", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ExternalSourceControl) }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking one ExternalSourceControl.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_external_source_control()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit).GetMethod("method_add_external_source_control", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ExternalSourceControl) }, null)
        };
    }

    /// <summary>
    /// The delegate is an Action&lt;AudioDeviceCommonConfigEdit&gt; bound to this binding over
    /// Handler1(object); repeated calls add repeated handlers.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).Changed +=
            (Action<global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// Works only for the same binding: the recreated delegate equals the subscribed one by target
    /// and method, so -= removes exactly one handler.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit)obj).Changed -=
            (Action<global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
