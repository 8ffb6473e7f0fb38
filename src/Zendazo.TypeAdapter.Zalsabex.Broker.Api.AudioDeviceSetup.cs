/*
 * Adapts an AudioDeviceSetup, which the binding layer passes around as a plain object, into reads,
 * setter lookups and change notifications. Each property_get function casts that object back to
 * AudioDeviceSetup, reads one property and returns the Value that Binding.MakeDynamic builds from
 * it. Each method_ function uses reflection to find a static method of the same name on
 * brooexposure_BROKERAudioDeviceSetup, and returns it in a one-element array. Every such method
 * takes the setup as its first parameter and an Action<string> as its last. subscribe and
 * unsubscribe attach and detach the Binding's Handler1 on the setup's Changed event, and detaching
 * works only when both calls get the same Binding. The class keeps no state, so every call repeats
 * its cast or its lookup.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;
using Zalsabex.BitsManagement;
using Zendazo.Runtime;

/// <summary>
/// Every member is static and nothing is cached between calls. The getters all have the shape
/// (Binding, object) returning Value, and the method_ functions all take no arguments and return
/// MethodBase[], so each group can sit behind one delegate type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudioDeviceSetup {
  /// <summary>
  /// The matching setter, resolved by method_set_external_source_controls, takes an
  /// IList&lt;ExternalSourceControl&gt;. The getter filters nothing: whatever the property returns,
  /// null included, goes to MakeDynamic unchanged.
  /// </summary>
  public static Value property_get_external_source_controls(Binding bnd, object stn) {
    // The direct cast needs stn to be an AudioDeviceSetup or a subtype. Any other object throws
    // InvalidCastException, and a null stn passes the cast but then throws NullReferenceException
    // on the property read. Every getter and both event functions repeat this same cast.
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).ExternalSourceControls;
    // res keeps the property's declared type, so changing that type changes what is handed to
    // MakeDynamic at compile time. Turning it into a Value is left entirely to the Binding.
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The capability flag is read apart from its value getter, and neither consults the other.
  /// Reading ExternalSourceControls above does not check this flag first, so a caller that cares
  /// must read both.
  /// </summary>
  public static Value property_get_supports_external_source_controls(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsExternalSourceControls;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// method_set_volume_control resolves this setting's setter, which takes an
  /// AudioDeviceVolumeControl. SupportedVolumeControls lists the choices, but nothing here checks
  /// that a chosen value is among them.
  /// </summary>
  public static Value property_get_volume_control(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).VolumeControl;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The soft limit and the two hard limits each have their own getter. The only setter this class
  /// resolves for them, method_set_volume_limits, takes all three as double? values in one call.
  /// </summary>
  public static Value property_get_volume_soft_limit(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).VolumeSoftLimit;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_volume_hard_limit_min(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).VolumeHardLimitMin;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The volume limits have a single SupportsVolumeLimits flag covering the soft and both hard
  /// limits. Most other settings here pair each value with its own Supports getter.
  /// </summary>
  public static Value property_get_volume_hard_limit_max(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).VolumeHardLimitMax;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// This list and the SupportsVolumeControl flag two getters down are read independently. The
  /// adapter does not derive one from the other.
  /// </summary>
  public static Value property_get_supported_volume_controls(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedVolumeControls;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_volume_control(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsVolumeControl;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_volume_limits(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsVolumeLimits;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Output mixing is read in the property's own type, but method_set_output_mixing matches a
  /// string parameter, so writing it back means passing a string.
  /// </summary>
  public static Value property_get_output_mixing(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).OutputMixing;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The supported mixing values come back exactly as the property holds them, and no conversion to
  /// the setter's string type happens here.
  /// </summary>
  public static Value property_get_supported_output_mixing(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedOutputMixing;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_output_mixing(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsOutputMixing;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Output channels follow the same split as mixing: the value, its supported list and its flag
  /// are read here, while the setter resolved for it takes a string.
  /// </summary>
  public static Value property_get_output_channels(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).OutputChannels;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_output_channels(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedOutputChannels;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_output_channels(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsOutputChannels;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Unlike channels and mixing, this setting has only a value getter and a Supports getter, with
  /// no list of supported values. Its setter takes a bool.
  /// </summary>
  public static Value property_get_swap_rear_and_surround_channels(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SwapRearAndSurroundChannels;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_swap_rear_and_surround_channels(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsSwapRearAndSurroundChannels;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The resync delay setter takes a non-nullable double, unlike the volume limits and RAAT sync
  /// adjustment setters, which take double?. This setter's parameter type therefore does not admit
  /// null.
  /// </summary>
  public static Value property_get_resync_delay(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).ResyncDelay;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_resync_delay(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsResyncDelay;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Product and BridgedProduct each resolve their own setter, method_set_product and
  /// method_set_bridged_product, and both take the same Product type.
  /// </summary>
  public static Value property_get_product(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Product;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_product(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsProduct;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// IsPrivate is written through method_set_is_private with a bool. Reading it does not require
  /// SupportsIsPrivate to be true.
  /// </summary>
  public static Value property_get_is_private(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).IsPrivate;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_is_private(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsIsPrivate;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The two sample-rate multipliers each have a current value, a Supports flag and a list of
  /// supported values further down. Both setters take int?, so null is an accepted argument type
  /// for either.
  /// </summary>
  public static Value property_get_max_sample_rate_multiplier(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).MaxSampleRateMultiplier;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_max_sample_rate_multiplier(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsMaxSampleRateMultiplier;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_max_dsd_sample_rate_multiplier(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).MaxDsdSampleRateMultiplier;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_max_dsd_sample_rate_multiplier(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsMaxDsdSampleRateMultiplier;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The two supported-multiplier lists come after both Supports flags. Getter order in this class
  /// has no effect, because each getter reads one property on its own.
  /// </summary>
  public static Value property_get_supported_max_sample_rate_multipliers(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedMaxSampleRateMultipliers;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_max_dsd_sample_rate_multipliers(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedMaxDsdSampleRateMultipliers;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Max bits per sample has a value, a list and a flag, and method_set_max_bits_per_sample takes
  /// int?.
  /// </summary>
  public static Value property_get_max_bits_per_sample(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).MaxBitsPerSample;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_max_bits_per_sample(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedMaxBitsPerSample;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_max_bits_per_sample(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsMaxBitsPerSample;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Here the Supports getter comes before its value getter, the reverse of most pairs in this
  /// class. Callers are unaffected, since the getters are independent.
  /// </summary>
  public static Value property_get_supports_enable_stereo_channel_mapping(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsEnableStereoChannelMapping;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_enable_stereo_channel_mapping(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).EnableStereoChannelMapping;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Auto sleep has a value, a list of allowed values and a flag. The setter's int? parameter
  /// accepts null as well as a number such as one taken from SupportedAutoSleepSecondsValues.
  /// </summary>
  public static Value property_get_auto_sleep_seconds(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).AutoSleepSeconds;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_auto_sleep_seconds_values(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedAutoSleepSecondsValues;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_auto_sleep_seconds(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsAutoSleepSeconds;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// DSD strategy is written through method_set_dsd_strategy with the DsdStrategy type itself
  /// rather than a string.
  /// </summary>
  public static Value property_get_dsd_strategy(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).DsdStrategy;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_dsd_strategies(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedDsdStrategies;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_dsd_strategy(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsDsdStrategy;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// MQA capabilities are set through a string parameter. The decoder switch three getters down is
  /// a separate bool setting with its own setter, method_set_enable_mqa_core_decoder.
  /// </summary>
  public static Value property_get_mqa_capabilities(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).MQACapabilities;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supported_mqa_capabilities(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportedMQACapabilities;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_mqa_capabilities(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsMQACapabilities;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_enable_mqa_core_decoder(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).EnableMQACoreDecoder;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_enable_mqa_core_decoder(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsEnableMQACoreDecoder;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// BridgedProduct pairs with SupportsBridgedProduct the same way Product pairs with
  /// SupportsProduct.
  /// </summary>
  public static Value property_get_bridged_product(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).BridgedProduct;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_bridged_product(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsBridgedProduct;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The RAAT_ properties put Supports after the prefix, as in
  /// RAAT_SupportsUsePowerOfTwoBufferSize, and the getter names follow that order. Renaming a
  /// property means editing the cast line as well as the function name.
  /// </summary>
  public static Value property_get_raat_use_power_of_two_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_UsePowerOfTwoBufferSize;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_use_power_of_two_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsUsePowerOfTwoBufferSize;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The use-max-buffer-size flag and the power-of-two flag above are separate bool settings, and
  /// each has its own setter resolved further down.
  /// </summary>
  public static Value property_get_raat_use_max_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_UseMaxBufferSize;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_use_max_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsUseMaxBufferSize;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The buffer size is read without regard to RAAT_UseMaxBufferSize or
  /// RAAT_UsePowerOfTwoBufferSize. This adapter enforces no link between those three settings.
  /// </summary>
  public static Value property_get_raat_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_BufferSize;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supported_buffer_sizes(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportedBufferSizes;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsBufferSize;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Event-driven mode is a bool setting, and method_raat_set_event_driven_mode resolves its
  /// setter.
  /// </summary>
  public static Value property_get_raat_event_driven_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_EventDrivenMode;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_event_driven_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsEventDrivenMode;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The property name is used exactly as it stands. Its setter,
  /// method_raat_set_nasty_format_probe, takes a bool.
  /// </summary>
  public static Value property_get_raat_nasty_format_probe(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_NastyFormatProbe;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_nasty_format_probe(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsNastyFormatProbe;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Integer mode is another bool RAAT setting with its own Supports getter below.
  /// </summary>
  public static Value property_get_raat_integer_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_IntegerMode;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_integer_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsIntegerMode;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// RAAT_DisableMQADeviceSupport is kept apart from EnableMQACoreDecoder and MQACapabilities, and
  /// each has its own getter and setter here.
  /// </summary>
  public static Value property_get_raat_disable_mqa_device_support(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_DisableMQADeviceSupport;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_disable_mqa_device_support(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsDisableMQADeviceSupport;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Force max volume is read independently of VolumeControl and the volume limits. The adapter
  /// relates none of them.
  /// </summary>
  public static Value property_get_raat_force_max_volume(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_ForceMaxVolume;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_force_max_volume(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsForceMaxVolume;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Sync adjustment is written with a double? argument, and clock master priority below with an
  /// int?.
  /// </summary>
  public static Value property_get_raat_sync_adjustment(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SyncAdjustment;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_sync_adjustment(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsSyncAdjustment;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_clock_master_priority(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_ClockMasterPriority;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_raat_supports_clock_master_priority(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).RAAT_SupportsClockMasterPriority;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The Telnorex buffer size follows the same value, allowed list and Supports pattern as the RAAT
  /// buffer size, but its setter takes int?.
  /// </summary>
  public static Value property_get_telnorex_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Telnorex_BufferSize;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_telnorex_supported_buffer_sizes(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Telnorex_SupportedBufferSizes;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_telnorex_supports_buffer_size(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Telnorex_SupportsBufferSize;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Brightness has a Supports flag further down but no supported-values getter. Its setter takes a
  /// plain int, so null cannot be passed to it.
  /// </summary>
  public static Value property_get_squeezebox_brightness(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_Brightness;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The Supports getters for the Squeezebox bool and string settings are grouped further down
  /// rather than placed next to their values.
  /// </summary>
  public static Value property_get_squeezebox_use_flac_compression(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_UseFlacCompression;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_use_24hour_clock(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_Use24HourClock;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// method_squeezebox_set_timezone takes a string. The offered strings come from
  /// Squeezebox_SupportedTimeZoneValues, but the parameter type does not limit a caller to that
  /// list.
  /// </summary>
  public static Value property_get_squeezebox_timezone(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_TimeZone;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The inactive display follows the time zone pattern: a string value, a list of supported
  /// strings and a Supports flag, each read on its own.
  /// </summary>
  public static Value property_get_squeezebox_inactive_display(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_InactiveDisplay;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// NowPlayingDisplay2 and NowPlayingDisplay are distinct properties, and each has its own
  /// Supports flag, supported values and string setter.
  /// </summary>
  public static Value property_get_squeezebox_nowplaying_display2(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_NowPlayingDisplay2;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_nowplaying_display(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_NowPlayingDisplay;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// ExclusiveMode has a Supports flag and a bool setter. AlwaysExclusiveMode further down is
  /// read-only here and has neither.
  /// </summary>
  public static Value property_get_exclusive_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).ExclusiveMode;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_supports_exclusive_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).SupportsExclusiveMode;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_use_flac_compression(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsUseFlacCompression;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_use_24hour_clock(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsUse24HourClock;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_timezone(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsTimeZone;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_inactive_display(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsInactiveDisplay;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_nowplaying_display2(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsNowPlayingDisplay2;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_nowplaying_display(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsNowPlayingDisplay;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The list is passed to MakeDynamic as the property returns it. Empty or null lists are not
  /// special-cased here.
  /// </summary>
  public static Value property_get_squeezebox_supported_timezone_values(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportedTimeZoneValues;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supports_brightness(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportsBrightness;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supported_inactive_display_values(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportedInactiveDisplayValues;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supported_nowplaying_display2_values(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportedNowPlayingDisplay2Values;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_squeezebox_supported_nowplaying_display_values(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Squeezebox_SupportedNowPlayingDisplayValues;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// This class resolves neither a setter nor a Supports getter for AlwaysExclusiveMode.
  /// </summary>
  public static Value property_get_always_exclusive_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).AlwaysExclusiveMode;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// method_airplay_set_is_compat_mode resolves the setter, which takes a bool. The getter name
  /// drops the underscore between prefix and property.
  /// </summary>
  public static Value property_get_airplay_is_compat_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).AirPlay_IsCompatMode;
    return bnd.MakeDynamic(res);
  }
  public static Value property_get_airplay_supports_compat_mode(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).AirPlay_SupportsCompatMode;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Device is exposed read-only, because no method_ function here resolves a setter for it.
  /// </summary>
  public static Value property_get_device(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Device;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// Only read here. No function in this class sets it, and setters, commit, abort and restore
  /// defaults are reached only through the method_ lookups below.
  /// </summary>
  public static Value property_get_has_unsaved_changes(Binding bnd, object stn) {
    var res = ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).HasUnsavedChanges;
    return bnd.MakeDynamic(res);
  }
  /// <summary>
  /// The lookup uses the Static, Public and NonPublic flags, so a private static target is found
  /// too, and the default binder matches the parameter types (AudioDeviceSetup,
  /// Action&lt;string&gt;). If nothing matches, GetMethod returns null and the array holds one null
  /// entry. Two equally good matches throw AmbiguousMatchException. The reflection runs again on
  /// every call.
  /// </summary>
  public static MethodBase[] method_abort() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_abort", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Commit has the same two-parameter shape as abort. Beyond the setup, the trailing
  /// Action&lt;string&gt; is its only argument.
  /// </summary>
  public static MethodBase[] method_commit() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_commit", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Restore defaults also resolves with (AudioDeviceSetup, Action&lt;string&gt;). This class
  /// imposes no order between restore, commit and abort, because each lookup stands alone.
  /// </summary>
  public static MethodBase[] method_restore_defaults() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_restore_defaults", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Bool setters insert one bool between the setup and the Action&lt;string&gt;, giving a
  /// three-entry Type array. The type listed is bool, not bool?.
  /// </summary>
  public static MethodBase[] method_raat_set_use_power_of_two_buffer_size() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_use_power_of_two_buffer_size", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_use_max_buffer_size() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_use_max_buffer_size", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// The RAAT buffer size is matched as double?, while the Telnorex buffer size below uses int?.
  /// The implementation must keep this exact type for the lookup to succeed.
  /// </summary>
  public static MethodBase[] method_raat_set_buffer_size() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_buffer_size", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(double?), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Same three-entry shape as the power-of-two setter, with only the method name changed.
  /// </summary>
  public static MethodBase[] method_raat_set_event_driven_mode() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_event_driven_mode", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_nasty_format_probe() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_nasty_format_probe", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_integer_mode() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_integer_mode", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_disable_mqa_device_support() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_disable_mqa_device_support", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_force_max_volume() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_force_max_volume", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_raat_set_sync_adjustment() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_sync_adjustment", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(double?), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Clock master priority is matched as int?, while the neighbouring sync adjustment uses double?.
  /// Each method_ function lists the parameter types of its own target.
  /// </summary>
  public static MethodBase[] method_raat_set_clock_master_priority() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_raat_set_clock_master_priority", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// The Telnorex buffer size is int?. Changing it to double? to mirror the RAAT setter would make
  /// the lookup return null.
  /// </summary>
  public static MethodBase[] method_telnorex_set_buffer_size() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_telnorex_set_buffer_size", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// This is the only setter here with a non-nullable int parameter. The other integer setters,
  /// including the multipliers, max bits, auto sleep and both buffer-size settings, use int?.
  /// </summary>
  public static MethodBase[] method_squeezebox_set_brightness() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_brightness", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_squeezebox_set_use_flac_compression() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_use_flac_compression", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_squeezebox_set_use_24hour_clock() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_use_24hour_clock", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// The four Squeezebox time zone and display setters each take a string, matching the
  /// string-typed supported-value lists read above.
  /// </summary>
  public static MethodBase[] method_squeezebox_set_timezone() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_timezone", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_squeezebox_set_inactive_display() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_inactive_display", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_squeezebox_set_nowplaying_display2() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_nowplaying_display2", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_squeezebox_set_nowplaying_display() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_squeezebox_set_nowplaying_display", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// AirPlay compat mode uses the bool setter shape, so its Type array reads (AudioDeviceSetup,
  /// bool, Action&lt;string&gt;).
  /// </summary>
  public static MethodBase[] method_airplay_set_is_compat_mode() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_airplay_set_is_compat_mode", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// This is the only setter with more than one value parameter. Three double? arguments sit
  /// between the setup and the Action&lt;string&gt;, so the Type array has five entries, and the
  /// binder compares them to the target's parameters position by position.
  /// </summary>
  public static MethodBase[] method_set_volume_limits() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_volume_limits", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(double?), typeof(double?), typeof(double?), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_enable_mqa_core_decoder() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_enable_mqa_core_decoder", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// MQA capabilities, output mixing and output channels are all set through string parameters,
  /// whatever types their getters return.
  /// </summary>
  public static MethodBase[] method_set_mqa_capabilities() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_mqa_capabilities", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_output_mixing() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_output_mixing", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_enable_stereo_channel_mapping() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_enable_stereo_channel_mapping", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_swap_rear_and_surround_channels() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_swap_rear_and_surround_channels", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_output_channels() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_output_channels", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(string), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// The Type array names the interface IList&lt;ExternalSourceControl&gt;. A target declared with
  /// a concrete type such as List&lt;ExternalSourceControl&gt; would not match, because that class
  /// is not assignable from the interface.
  /// </summary>
  public static MethodBase[] method_set_external_source_controls() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_external_source_controls", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExternalSourceControl>), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Resync delay is matched as a plain double, the only non-nullable double among these setters.
  /// </summary>
  public static MethodBase[] method_set_resync_delay() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_resync_delay", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(double), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Max bits per sample and the two sample-rate multipliers are each matched with int?.
  /// </summary>
  public static MethodBase[] method_set_max_bits_per_sample() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_max_bits_per_sample", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_max_dsd_sample_rate_multiplier() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_max_dsd_sample_rate_multiplier", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_max_sample_rate_multiplier() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_max_sample_rate_multiplier", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_auto_sleep_seconds() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_auto_sleep_seconds", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(int?), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Volume control and DSD strategy below are matched by the broker's own enum-like types rather
  /// than by strings.
  /// </summary>
  public static MethodBase[] method_set_volume_control() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_volume_control", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(global::Zalsabex.Broker.Api.AudioDeviceVolumeControl), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_dsd_strategy() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_dsd_strategy", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(global::Zalsabex.Broker.Api.DsdStrategy), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_exclusive_mode() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_exclusive_mode", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_is_private() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_is_private", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(bool), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Product and bridged product resolve two different static methods that take the same Product
  /// parameter type.
  /// </summary>
  public static MethodBase[] method_set_product() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_product", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(global::Zalsabex.Broker.Api.Product), typeof(Action<string>) }, null) }; }
  public static MethodBase[] method_set_bridged_product() { return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDeviceSetup).GetMethod("method_set_bridged_product", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup), typeof(global::Zalsabex.Broker.Api.Product), typeof(Action<string>) }, null) }; }
  /// <summary>
  /// Builds an Action&lt;AudioDeviceSetup&gt; bound to bnd's instance method Handler1(Object) and
  /// adds it to Changed; binding an Object parameter to a delegate with an AudioDeviceSetup
  /// parameter is allowed for reference types. If Handler1 is not found, CreateDelegate gets null
  /// and throws ArgumentNullException before anything is added. Subscribing twice with one Binding
  /// adds two entries, so Handler1 runs twice per Changed raise.
  /// </summary>
  public static void subscribe(Binding bnd, object stn) {
    ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Changed += (Action<global::Zalsabex.Broker.Api.AudioDeviceSetup>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.AudioDeviceSetup>), bnd, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
  }
  /// <summary>
  /// A freshly created delegate is removed. Removal still works because two delegates are equal
  /// when their target and method match, so this call must get the same bnd that subscribe got.
  /// After two subscribes, one unsubscribe removes one entry and leaves the other. Unsubscribing a
  /// Binding that was never added leaves Changed as it was.
  /// </summary>
  public static void unsubscribe(Binding bnd, object stn) {
    ((global::Zalsabex.Broker.Api.AudioDeviceSetup)stn).Changed -= (Action<global::Zalsabex.Broker.Api.AudioDeviceSetup>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.AudioDeviceSetup>), bnd, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Object) }, null));
  }
}
