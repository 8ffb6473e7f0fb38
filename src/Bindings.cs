/*
 * Lets code working through Zendazo.Runtime's Binding read, and in places write, the properties of
 * Zalsabex broker objects, call a few of their operations and hear their changes. Each static
 * TypeAdapter_ class serves one broker type. Its getters cast the untyped obj to that type and
 * pass one property value to binding.MakeDynamic. Its setters turn a Value into the property's
 * type with binding.CoerceValue and assign it. Its method_ members return reflection handles to
 * static methods on brooexposure_ classes, and subscribe/unsubscribe attach or detach the
 * binding's Handler1 on the object's Changed event. None of these classes has fields, so no state
 * is shared between calls.
 */
using System;
using System.Linq;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
using Zalsabex.Broker.Api;

/// <summary>
/// Adapter for RaatServer, the broadest one shown: it has getters, one method entry and change
/// subscription. Every getter reads the live property on each call, so values are never cached
/// here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RaatServer {
    /// <summary>
    /// The pattern shared by every getter in the file: obj must be a RaatServer. A null obj passes
    /// the cast but the member access then throws NullReferenceException. An object of another type
    /// throws InvalidCastException.
    /// </summary>
    public static Value property_get_vendor(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).Vendor));
    }
    public static Value property_get_raat_version(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).RaatVersion));
    }
    public static Value property_get_os_version(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).OSVersion));
    }
    public static Value property_get_model(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).Model));
    }
    public static Value property_get_machine_name(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).MachineName));
    }
    public static Value property_get_machine_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).MachineId));
    }
    /// <summary>
    /// Script-side names are lower-case with underscores, but the C# names do not follow one
    /// mechanical rule: ip_address reads IPAddress and os_version reads OSVersion. A rename on
    /// either side must be matched here by hand.
    /// </summary>
    public static Value property_get_ip_address(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).IPAddress));
    }
    /// <summary>
    /// The Devices value goes to MakeDynamic as it stands. No copying or conversion of the
    /// collection happens in this adapter.
    /// </summary>
    public static Value property_get_devices(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).Devices));
    }
    public static Value property_get_config_version(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServer)obj).ConfigVersion));
    }
    /// <summary>
    /// Returns a reflection handle instead of making a call. The one-element array names the static
    /// method_refresh on brooexposure_RaatServer with the exact signature (RaatServer,
    /// Action&lt;String&gt;). If no method with that name and parameter list exists, GetMethod
    /// returns null and the array holds a null entry. The signature here must therefore be kept in
    /// step with that method.
    /// </summary>
    public static MethodBase[] method_refresh() {
        return new MethodBase[] { (typeof(brooexposure_RaatServer)).GetMethod("method_refresh", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.RaatServer), typeof(Action<String>) }, null) };
    }
    /// <summary>
    /// Looks up the binding's instance method Handler1(object) and binds it to this binding as an
    /// Action&lt;RaatServer&gt;. Delegate.CreateDelegate allows this because RaatServer converts to
    /// the object parameter. Each call adds one more handler, so subscribing twice makes Handler1
    /// run twice per Changed event.
    /// </summary>
    public static void subscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.RaatServer)obj).Changed += (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.RaatServer>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.RaatServer>);
    }
    /// <summary>
    /// A new delegate is built rather than a stored one, and removal still works: .NET delegates
    /// compare equal by target and method, so this delegate matches one added by subscribe with the
    /// same binding. Each call removes one such entry. A call with no matching entry leaves the
    /// event unchanged.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.RaatServer)obj).Changed -= (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.RaatServer>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.RaatServer>);
    }
}
/// <summary>
/// Read-only adapter with three getters and no change subscription.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OutputSignalPathElement {
    public static Value property_get_sub_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OutputSignalPathElement)obj).SubType));
    }
    public static Value property_get_output_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OutputSignalPathElement)obj).OutputType));
    }
    public static Value property_get_model(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OutputSignalPathElement)obj).Model));
    }
}
/// <summary>
/// Exposes a single property. Its getter follows the same cast rule as every other getter in the
/// file.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DitherSignalPathElement {
    public static Value property_get_significant_bits(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DitherSignalPathElement)obj).SignificantBits));
    }
}
/// <summary>
/// Exposes the bit depths before and after truncation as two independent reads.
/// from_bits_per_sample and to_bits_per_sample each map to the property of the same meaning.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TruncateSignalPathElement {
    public static Value property_get_to_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.TruncateSignalPathElement)obj).ToBitsPerSample));
    }
    public static Value property_get_from_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.TruncateSignalPathElement)obj).FromBitsPerSample));
    }
}
/// <summary>
/// Same two-property shape as the truncate adapter, but it casts to MQBRestoreSignalPathElement.
/// Passing an object of one of these types to the other's getters throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MQBRestoreSignalPathElement {
    public static Value property_get_to_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.MQBRestoreSignalPathElement)obj).ToBitsPerSample));
    }
    public static Value property_get_from_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.MQBRestoreSignalPathElement)obj).FromBitsPerSample));
    }
}
/// <summary>
/// Exposes the from and to sample rates for this element type, with the same shape as the PCM
/// sample-rate adapter below.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DsdSampleRateConversionSignalPathElement {
    public static Value property_get_to_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement)obj).ToSampleRate));
    }
    public static Value property_get_from_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement)obj).FromSampleRate));
    }
}
/// <summary>
/// Four read-only getters for the sample-rate conversion element. Their order here has no effect on
/// behaviour.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SampleRateConversionSignalPathElement {
    public static Value property_get_to_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj).ToSampleRate));
    }
    /// <summary>
    /// src_filter_type reads SRCFilterType, with the prefix written in capitals on the C# side.
    /// </summary>
    public static Value property_get_src_filter_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj).SRCFilterType));
    }
    public static Value property_get_from_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj).FromSampleRate));
    }
    public static Value property_get_algorithm(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj).Algorithm));
    }
}
/// <summary>
/// Exposes one value, Milliseconds, read fresh on each call.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_CrossFadeSignalPathElement {
    public static Value property_get_milliseconds(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.CrossFadeSignalPathElement)obj).Milliseconds));
    }
}
/// <summary>
/// from/to bit-depth pair, in the same shape as the truncate adapter but bound to its own type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_UpgradeBitDepthSignalPathElement {
    public static Value property_get_to_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement)obj).ToBitsPerSample));
    }
    public static Value property_get_from_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement)obj).FromBitsPerSample));
    }
}
/// <summary>
/// Exposes GainDb as given by the element. No unit conversion or rounding happens here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VolumeNormalizationSignalPathElement {
    public static Value property_get_gain_db(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement)obj).GainDb));
    }
}
/// <summary>
/// Adapter for the source element of the signal path: nine getters plus change subscription, the
/// only element type in this file that can be subscribed to.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SourceSignalPathElement {
    public static Value property_get_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).SampleRate));
    }
    /// <summary>
    /// mqa_sample_rate reads MQASampleRate, kept apart from sample_rate above. The two are separate
    /// properties and are read independently.
    /// </summary>
    public static Value property_get_mqa_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).MQASampleRate));
    }
    public static Value property_get_is_dts(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).IsDts));
    }
    public static Value property_get_format(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).Format));
    }
    public static Value property_get_content_source(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).ContentSource));
    }
    public static Value property_get_channels(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).Channels));
    }
    public static Value property_get_bits_per_sample(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).BitsPerSample));
    }
    public static Value property_get_bit_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).BitRate));
    }
    /// <summary>
    /// The script name audio_input reads AudioInputMedia, so the two names differ by more than
    /// casing.
    /// </summary>
    public static Value property_get_audio_input(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SourceSignalPathElement)obj).AudioInputMedia));
    }
    /// <summary>
    /// Same Handler1 wiring as RaatServer.subscribe, but the delegate type is
    /// Action&lt;SourceSignalPathElement&gt; to match this type's Changed event.
    /// </summary>
    public static void subscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.SourceSignalPathElement)obj).Changed += (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SourceSignalPathElement>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.SourceSignalPathElement>);
    }
    /// <summary>
    /// Detaches the matching Handler1 delegate. It relies on delegate equality by target and
    /// method, as RaatServer.unsubscribe does.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.SourceSignalPathElement)obj).Changed -= (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SourceSignalPathElement>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.SourceSignalPathElement>);
    }
}
/// <summary>
/// Three getters: the sample rates on each side and the Modulator value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PcmToDsdSignalPathElement {
    public static Value property_get_to_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PcmToDsdSignalPathElement)obj).ToSampleRate));
    }
    public static Value property_get_modulator(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PcmToDsdSignalPathElement)obj).Modulator));
    }
    public static Value property_get_from_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PcmToDsdSignalPathElement)obj).FromSampleRate));
    }
}
/// <summary>
/// from/to sample-rate pair for the reverse conversion, bound to DsdToPcmSignalPathElement.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DsdToPcmSignalPathElement {
    public static Value property_get_to_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DsdToPcmSignalPathElement)obj).ToSampleRate));
    }
    public static Value property_get_from_sample_rate(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DsdToPcmSignalPathElement)obj).FromSampleRate));
    }
}
/// <summary>
/// Exposes one property; the script name method maps to Method.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DsdEncapsulateSignalPathElement {
    public static Value property_get_method(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement)obj).Method));
    }
}
/// <summary>
/// Exposes FilterCount only. ParametricEQSignalPathElement below has a property with the same name,
/// but each adapter casts to its own type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ProceduralEQSignalPathElement {
    public static Value property_get_filter_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ProceduralEQSignalPathElement)obj).FilterCount));
    }
}
/// <summary>
/// Exposes the preset name and filter count as two separate reads.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ParametricEQSignalPathElement {
    public static Value property_get_preset_name(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ParametricEQSignalPathElement)obj).PresetName));
    }
    public static Value property_get_filter_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ParametricEQSignalPathElement)obj).FilterCount));
    }
}
/// <summary>
/// Three getters for vendor, product and preset. Preset returns whatever object the element holds,
/// which the OHDPreset adapter below can then serve.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OHDSignalPathElement {
    public static Value property_get_vendor(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDSignalPathElement)obj).Vendor));
    }
    public static Value property_get_product(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDSignalPathElement)obj).Product));
    }
    public static Value property_get_preset(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDSignalPathElement)obj).Preset));
    }
}
/// <summary>
/// Adapter for OHDPreset: eight getters plus change subscription. Seven read a property directly;
/// design goes through a helper.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OHDPreset {
    /// <summary>
    /// Unlike the other getters, design is not read from a property of the preset. The preset is
    /// passed to the static brooexposure_BROKEROHDPreset.property_get_design, and its return value
    /// is what goes to MakeDynamic.
    /// </summary>
    public static Value property_get_design(Binding binding, object obj) {
        return binding.MakeDynamic((brooexposure_BROKEROHDPreset.property_get_design(((Zalsabex.Broker.Api.OHDPreset)obj))));
    }
    public static Value property_get_product_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).ProductId));
    }
    public static Value property_get_product(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).Product));
    }
    public static Value property_get_preset_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).PresetType));
    }
    public static Value property_get_preset_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).PresetId));
    }
    public static Value property_get_link(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).Link));
    }
    public static Value property_get_details(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).Details));
    }
    public static Value property_get_author(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDPreset)obj).Author));
    }
    /// <summary>
    /// Attaches Handler1 to OHDPreset.Changed in the same way as the other subscribe methods. A
    /// second call adds a second handler.
    /// </summary>
    public static void subscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.OHDPreset)obj).Changed += (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.OHDPreset>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.OHDPreset>);
    }
    /// <summary>
    /// Removes one Handler1 entry for this binding from OHDPreset.Changed.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj) {
        ((Zalsabex.Broker.Api.OHDPreset)obj).Changed -= (Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.OHDPreset>), binding, (typeof(Binding)).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)) as Action<Zalsabex.Broker.Api.OHDPreset>);
    }
}
/// <summary>
/// Read-only adapter with ten getters for a product record. It has no subscription, so callers see
/// new values only by reading again.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OHDProduct {
    public static Value property_get_vendor_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).VendorId));
    }
    public static Value property_get_vendor(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).Vendor));
    }
    public static Value property_get_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).Type));
    }
    public static Value property_get_sub_type(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).SubType));
    }
    public static Value property_get_product_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).ProductId));
    }
    /// <summary>
    /// Presets is passed on as the product holds it, with no filtering or copying here.
    /// </summary>
    public static Value property_get_presets(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).Presets));
    }
    public static Value property_get_name(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).Name));
    }
    /// <summary>
    /// The line art is offered in two forms, svg and png, each from its own property. Neither is
    /// derived from the other here.
    /// </summary>
    public static Value property_get_line_art_svg(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).LineArtSvg));
    }
    public static Value property_get_line_art_png(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).LineArtPng));
    }
    public static Value property_get_blurb(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDProduct)obj).Blurb));
    }
}
/// <summary>
/// Read-only adapter for a vendor record with seven getters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OHDVendor {
    public static Value property_get_vendor_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).VendorId));
    }
    public static Value property_get_products(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).Products));
    }
    public static Value property_get_official_name(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).OfficialName));
    }
    public static Value property_get_name(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).Name));
    }
    public static Value property_get_logo(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).Logo));
    }
    public static Value property_get_blurb(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).Blurb));
    }
    /// <summary>
    /// AllPresets is a separate property from Products. This adapter does not gather presets from
    /// the products itself.
    /// </summary>
    public static Value property_get_all_presets(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.OHDVendor)obj).AllPresets));
    }
}
/// <summary>
/// Exposes one property, whose name Value is the same as the runtime type returned by the getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LoudnessSignalPathElement {
    public static Value property_get_value(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.LoudnessSignalPathElement)obj).Value));
    }
}
/// <summary>
/// Exposes Mode only.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_UpmixingSignalPathElement {
    public static Value property_get_mode(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.UpmixingSignalPathElement)obj).Mode));
    }
}
/// <summary>
/// The script names are shorter than the C# properties: has_phase reads HasPhaseAdjustment,
/// has_gain reads HasGainAdjustment and has_distance reads HasDistanceAdjustment.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SpeakerSetupSignalPathElement {
    public static Value property_get_has_phase(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SpeakerSetupSignalPathElement)obj).HasPhaseAdjustment));
    }
    public static Value property_get_has_gain(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SpeakerSetupSignalPathElement)obj).HasGainAdjustment));
    }
    public static Value property_get_has_distance(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.SpeakerSetupSignalPathElement)obj).HasDistanceAdjustment));
    }
}
/// <summary>
/// Description-only adapter. Two more follow with the same shape, each casting to its own element
/// type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ChannelMappingSignalPathElement {
    public static Value property_get_description(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ChannelMappingSignalPathElement)obj).Description));
    }
}
public static class TypeAdapter_Zalsabex_Broker_Api_CrossfeedSignalPathElement {
    public static Value property_get_description(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.CrossfeedSignalPathElement)obj).Description));
    }
}
public static class TypeAdapter_Zalsabex_Broker_Api_ChannelMixingSignalPathElement {
    public static Value property_get_description(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ChannelMixingSignalPathElement)obj).Description));
    }
}
/// <summary>
/// Exposes tap and path counts as two independent reads.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ConvolutionSignalPathElement {
    public static Value property_get_tap_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ConvolutionSignalPathElement)obj).TapCount));
    }
    public static Value property_get_path_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ConvolutionSignalPathElement)obj).PathCount));
    }
}
/// <summary>
/// One getter plus two method entries. Both entries point at static methods on
/// brooexposure_AudioDeviceCommonConfig.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudioDeviceCommonConfig {
    public static Value property_get_supports_dsp_config(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.AudioDeviceCommonConfig)obj).SupportsDspConfig));
    }
    /// <summary>
    /// Handle to method_get_dsp_config(AudioDeviceCommonConfig, Action&lt;DspConfig&gt;). The
    /// result arrives through the callback parameter, not through a return value. If the signature
    /// here differs from the target's, the array holds null.
    /// </summary>
    public static MethodBase[] method_get_dsp_config() {
        return new MethodBase[] { (typeof(brooexposure_AudioDeviceCommonConfig)).GetMethod("method_get_dsp_config", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.AudioDeviceCommonConfig), typeof(Action<Zalsabex.Broker.Api.DspConfig>) }, null) };
    }
    /// <summary>
    /// Handle to method_create_edit, whose callback receives an AudioDeviceCommonConfigEdit from
    /// the client models namespace rather than a broker API type.
    /// </summary>
    public static MethodBase[] method_create_edit() {
        return new MethodBase[] { (typeof(brooexposure_AudioDeviceCommonConfig)).GetMethod("method_create_edit", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.AudioDeviceCommonConfig), typeof(Action<Zalsabex.Client.Models.AudioDeviceCommonConfigEdit>) }, null) };
    }
}
/// <summary>
/// Read-write adapter: three string properties, each with a getter and a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RaatServerAudioDeviceConfigInfo {
    public static Value property_get_device_info(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).DeviceInfo));
    }
    public static Value property_get_config_info(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).ConfigInfo));
    }
    public static Value property_get_config(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).Config));
    }
    /// <summary>
    /// The setter pattern: CoerceValue returns an object that is cast to string. A null result is
    /// assigned as null. A non-string result throws InvalidCastException before anything is
    /// assigned.
    /// </summary>
    public static void property_set_device_info(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).DeviceInfo = ((string)(binding.CoerceValue(value, (typeof(string)))));
    }
    public static void property_set_config_info(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).ConfigInfo = ((string)(binding.CoerceValue(value, (typeof(string)))));
    }
    public static void property_set_config(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo)obj).Config = ((string)(binding.CoerceValue(value, (typeof(string)))));
    }
}
/// <summary>
/// Read-write adapter for a duplicate-check result with two int properties and one enum property.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistDuplicateCheckResult {
    public static Value property_get_total_track_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).TotalTrackCount));
    }
    public static Value property_get_duplicate_track_count(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).DuplicateTrackCount));
    }
    public static Value property_get_duplicate_source(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).DuplicateSource));
    }
    /// <summary>
    /// Casting the object from CoerceValue to int is an unboxing, so it must be a boxed int. For
    /// example, a boxed long 5 throws InvalidCastException even though 5 fits in an int, and null
    /// throws NullReferenceException. In both cases the property keeps its old value.
    /// </summary>
    public static void property_set_total_track_count(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).TotalTrackCount = ((int)(binding.CoerceValue(value, (typeof(int)))));
    }
    public static void property_set_duplicate_track_count(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).DuplicateTrackCount = ((int)(binding.CoerceValue(value, (typeof(int)))));
    }
    /// <summary>
    /// The coerced object is unboxed to DuplicateSource, so CoerceValue has to yield a value of
    /// that enum. A null result throws instead of assigning a default.
    /// </summary>
    public static void property_set_duplicate_source(Binding binding, object obj, Value value) {
        ((Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)obj).DuplicateSource = ((Zalsabex.Broker.Api.DuplicateSource)(binding.CoerceValue(value, (typeof(Zalsabex.Broker.Api.DuplicateSource)))));
    }
}
/// <summary>
/// Read-only adapter with four getters: the playlist item id, the old and new items, and the
/// position.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ImprovedItem {
    public static Value property_get_playlist_item_id(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ImprovedItem)obj).PlaylistItemId));
    }
    public static Value property_get_old_item(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ImprovedItem)obj).OldItem));
    }
    public static Value property_get_new_item(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ImprovedItem)obj).NewItem));
    }
    /// <summary>
    /// Index is passed on as stored. No bounds check or base adjustment happens here.
    /// </summary>
    public static Value property_get_index(Binding binding, object obj) {
        return binding.MakeDynamic((((Zalsabex.Broker.Api.ImprovedItem)obj).Index));
    }
}
