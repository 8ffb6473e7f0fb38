/*
 * Exposes properties of broker API objects to a script binding runtime. Every getter takes the
 * untyped host object, casts it to one concrete broker type, reads a single value and hands it to
 * bnd.MakeDynamic to get a runtime Value. Script-side names are snake_case and each one maps to a
 * PascalCase property or helper. The audio-device adapter is the only one with more than getters:
 * most of its getters go through a static helper class, it finds a remove method by reflection,
 * and it attaches and detaches a Binding handler on the device's Changed event. None of the
 * getters cache, convert or check values; the result passes straight through.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

/// <summary>
/// Adapter for the volume-control object: six getters that each cast host_vobj and return one
/// property. A host_vobj of another type fails the cast with InvalidCastException before any
/// property is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudioDeviceVolumeControl
{
  public static Value property_get_type(Binding bnd, object host_vobj)
  {
    // Getters do not check for null. A null host_vobj fails at the cast or at the property read,
    // so callers must pass a live object.
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).Type);
  }
  public static Value property_get_extension_publisher(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).ExtensionPublisher);
  }
  public static Value property_get_extension_display_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).ExtensionDisplayName);
  }
  public static Value property_get_display_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).DisplayName);
  }
  public static Value property_get_device_unique_id(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).DeviceUniqueId);
  }
  public static Value property_get_device_type(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDeviceVolumeControl) host_vobj).DeviceType);
  }
}

/// <summary>
/// Adapter for the audio device. The first nine getters pass the typed device to same-named static
/// methods on brooexposure_HQPlayerAudioDevice, so those values are computed there. ip_address,
/// endpoint and common_config read device properties directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HQPlayerAudioDevice
{
  public static Value property_get_error_message(Binding bnd, object host_vobj)
  {
    // Whatever the helper returns for this device, null included, is wrapped by MakeDynamic as is;
    // no default is substituted here.
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_error_message((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_status(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_status((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_is_enabled(Binding bnd, object host_vobj)
  {
    // is_enabled comes from the helper like the status and error getters, so its value is only as
    // current as the helper's reading of the device.
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_is_enabled((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_version(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_version((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_serial(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_serial((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_output_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_output_name((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_model(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_model((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_type(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_type((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  public static Value property_get_config_url(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(brooexposure_HQPlayerAudioDevice.property_get_config_url((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj));
  }
  /// <summary>
  /// The script name ip_address is served from the device's Hostname property. Whatever form
  /// Hostname holds, whether a name or a numeric address, is what scripts see under this name.
  /// </summary>
  public static Value property_get_ip_address(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj).Hostname);
  }
  public static Value property_get_endpoint(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj).Endpoint);
  }
  /// <summary>
  /// common_config passes the CommonConfig object through MakeDynamic. No copy is made here.
  /// </summary>
  public static Value property_get_common_config(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj).CommonConfig);
  }
  /// <summary>
  /// Supplies the target for the script-side remove call as a one-element MethodBase array instead
  /// of calling anything. The lookup is by name plus an exact single parameter type. If the
  /// helper's method is renamed or its parameter type changes, GetMethod returns null and the array
  /// holds one null entry without throwing.
  /// </summary>
  public static MethodBase[] method_remove()
  {
    MethodBase[] methods = new MethodBase[1];
    // Public and NonPublic are both included, so a non-public static helper still resolves. The
    // Type[] pins the overload, so only a method_remove taking exactly one HQPlayerAudioDevice
    // matches; a method_remove with any other parameter list is skipped.
    methods[0] = typeof(brooexposure_HQPlayerAudioDevice).GetMethod("method_remove",
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
        new Type[] { typeof(Zalsabex.Broker.Api.HQPlayerAudioDevice) }, null);
    return methods;
  }
  /// <summary>
  /// Binds bnd's instance method Handler1(object) as a closed delegate of type
  /// Action&lt;HQPlayerAudioDevice&gt; and adds it to Changed. The binding is allowed because the
  /// delegate's reference-type parameter can be passed to Handler1's object parameter. Each call
  /// adds another handler: subscribing twice makes Handler1 run twice on every Changed raise. If
  /// Handler1 cannot be found, CreateDelegate throws and nothing is attached.
  /// </summary>
  public static void subscribe(Binding bnd, object host_vobj)
  {
    ((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj).Changed += (Action<Zalsabex.Broker.Api.HQPlayerAudioDevice>) Delegate.CreateDelegate(typeof (Action<Zalsabex.Broker.Api.HQPlayerAudioDevice>), bnd, typeof (Binding).GetMethod("Handler1",
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
        new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Builds a fresh delegate rather than reusing the one added in subscribe. Removal still works
  /// because delegate equality compares the target and the method. It must get the same bnd
  /// instance used in subscribe; a different Binding leaves the first handler attached, since
  /// removing a delegate that isn't present does nothing. One call removes one earlier
  /// subscription.
  /// </summary>
  public static void unsubscribe(Binding bnd, object host_vobj)
  {
    ((Zalsabex.Broker.Api.HQPlayerAudioDevice) host_vobj).Changed -= (Action<Zalsabex.Broker.Api.HQPlayerAudioDevice>) Delegate.CreateDelegate(typeof (Action<Zalsabex.Broker.Api.HQPlayerAudioDevice>), bnd, typeof (Binding).GetMethod("Handler1",
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
        new Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for the general signal-path element: one getter per element kind, each returning the
/// matching property as it stands. Several script names differ from their property names, such as
/// multiband_equalizer to MultiBandEQ, equalizer to EQ, dsp to DSP and crossfade to CrossFade.
/// Scripts must use the left-hand spelling.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SignalPathElement
{
  public static Value property_get_wisa(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Wisa);
  }
  public static Value property_get_wireless_transmission(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).WirelessTransmission);
  }
  public static Value property_get_wired_transmission(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).WiredTransmission);
  }
  public static Value property_get_volume_normalization(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).VolumeNormalization);
  }
  public static Value property_get_upmixing(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Upmixing);
  }
  public static Value property_get_upgrade_bit_depth(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).UpgradeBitDepth);
  }
  public static Value property_get_truncate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Truncate);
  }
  public static Value property_get_speaker_setup(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).SpeakerSetup);
  }
  public static Value property_get_speaker_placement(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).SpeakerPlacement);
  }
  public static Value property_get_source(Binding bnd, object host_vobj)
  {
    // source and output are read like every other kind here, with no special handling for the ends
    // of the path.
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Source);
  }
  public static Value property_get_sample_rate_conversion(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).SampleRateConversion);
  }
  public static Value property_get_raat(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Raat);
  }
  public static Value property_get_quality(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Quality);
  }
  public static Value property_get_procedural_eq(Binding bnd, object host_vobj)
  {
    // procedural_eq, parametric_eq, multiband_equalizer and equalizer read four separate
    // properties. Editing one getter affects only that name.
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).ProceduralEQ);
  }
  public static Value property_get_pcm_to_dsd(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).PcmToDsd);
  }
  public static Value property_get_parametric_eq(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).ParametricEQ);
  }
  public static Value property_get_output(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Output);
  }
  public static Value property_get_open_headphones(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).OpenHeadphones);
  }
  public static Value property_get_multiband_equalizer(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).MultiBandEQ);
  }
  /// <summary>
  /// mqbrestore and mqbpreserve differ only in their last word and read different properties, so
  /// keep each script name paired with its own property when editing.
  /// </summary>
  public static Value property_get_mqbrestore(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).MQBRestore);
  }
  public static Value property_get_mqbpreserve(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).MQBPreserve);
  }
  public static Value property_get_mqa(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).MQA);
  }
  public static Value property_get_mono_to_stereo(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).MonoToStereo);
  }
  public static Value property_get_loudness(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Loudness);
  }
  public static Value property_get_invert_phase(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).InvertPhase);
  }
  public static Value property_get_hqplayer(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).HQPlayer);
  }
  public static Value property_get_headroom_gain(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).HeadroomGain);
  }
  public static Value property_get_equalizer(Binding bnd, object host_vobj)
  {
    // equalizer reads EQ. That value is what the separate EQ element adapter below expects as
    // host_vobj.
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).EQ);
  }
  public static Value property_get_dsp(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DSP);
  }
  public static Value property_get_dsd_to_pcm(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DsdToPcm);
  }
  public static Value property_get_dsd_sample_rate_conversion(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DsdSampleRateConversion);
  }
  public static Value property_get_dsd_encapsulate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DsdEncapsulate);
  }
  public static Value property_get_downmix_to_mono(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DownmixToMono);
  }
  public static Value property_get_dither(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Dither);
  }
  public static Value property_get_digital_volume(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).DigitalVolume);
  }
  public static Value property_get_telnorex_air(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).TelnorexAir);
  }
  public static Value property_get_delay(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Delay);
  }
  public static Value property_get_crossfeed(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Crossfeed);
  }
  /// <summary>
  /// crossfade (CrossFade) and crossfeed (Crossfeed) are two distinct properties that differ by one
  /// letter.
  /// </summary>
  public static Value property_get_crossfade(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).CrossFade);
  }
  public static Value property_get_convolution(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Convolution);
  }
  public static Value property_get_channel_mixing(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).ChannelMixing);
  }
  public static Value property_get_channel_mapping(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).ChannelMapping);
  }
  public static Value property_get_balance(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Balance);
  }
  public static Value property_get_audio_distribution(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).AudioDistribution);
  }
  public static Value property_get_analog_volume(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).AnalogVolume);
  }
  public static Value property_get_amplifier(Binding bnd, object host_vobj)
  {
    // amplifier returns the Amplifier property. That value is what the amplifier element adapter
    // below takes as host_vobj.
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SignalPathElement) host_vobj).Amplifier);
  }
}

/// <summary>
/// EQ element adapter: subtype reads Subtype and gain_db reads GainDb, with no unit conversion
/// here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_EQSignalPathElement
{
  public static Value property_get_subtype(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.EQSignalPathElement) host_vobj).Subtype);
  }
  public static Value property_get_gain_db(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.EQSignalPathElement) host_vobj).GainDb);
  }
}

/// <summary>
/// Multi-band EQ element adapter. value and preset_name are read independently; neither is derived
/// from the other.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MultiBandEQSignalPathElement
{
  public static Value property_get_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MultiBandEQSignalPathElement) host_vobj).Value);
  }
  public static Value property_get_preset_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MultiBandEQSignalPathElement) host_vobj).PresetName);
  }
}

/// <summary>
/// Speaker-placement element adapter with a single mode getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SpeakerPlacementSignalPathElement
{
  public static Value property_get_mode(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.SpeakerPlacementSignalPathElement) host_vobj).Mode);
  }
}

/// <summary>
/// Balance element adapter. value and string_value read two separate properties, Value and
/// StringValue, and this code does not keep them consistent with each other.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BalanceSignalPathElement
{
  public static Value property_get_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.BalanceSignalPathElement) host_vobj).Value);
  }
  public static Value property_get_string_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.BalanceSignalPathElement) host_vobj).StringValue);
  }
}

/// <summary>
/// Delay element adapter. delay_ms passes DelayMs through unscaled.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DelaySignalPathElement
{
  public static Value property_get_delay_ms(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DelaySignalPathElement) host_vobj).DelayMs);
  }
}

/// <summary>
/// Amplifier element adapter with string_value and method. The property name Method here is
/// unrelated to MethodBase or reflection.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AmplifierSignalPathElement
{
  public static Value property_get_string_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AmplifierSignalPathElement) host_vobj).StringValue);
  }
  public static Value property_get_method(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AmplifierSignalPathElement) host_vobj).Method);
  }
}

/// <summary>
/// Adapter for one element kind with six getters. subtype here reads Subtype, spelled with a
/// lowercase t, the same as in the EQ adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MQASignalPathElement
{
  public static Value property_get_subtype(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).Subtype);
  }
  public static Value property_get_output_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).OutputSampleRate);
  }
  /// <summary>
  /// output_has_mqa_signalling is a separate property from the sample-rate and bit-depth getters.
  /// Nothing here works it out from them.
  /// </summary>
  public static Value property_get_output_has_mqa_signalling(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).OutputHasMQASignalling);
  }
  public static Value property_get_output_bits_per_sample(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).OutputBitsPerSample);
  }
  public static Value property_get_original_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).OriginalSampleRate);
  }
  public static Value property_get_light_state(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.MQASignalPathElement) host_vobj).LightState);
  }
}

/// <summary>
/// Audio-distribution element adapter with one method getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudioDistributionSignalPathElement
{
  public static Value property_get_method(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AudioDistributionSignalPathElement) host_vobj).Method);
  }
}

/// <summary>
/// Wireless transmission adapter. It has the same three script names as the wired adapter below,
/// but its cast accepts only wireless elements, so an object of the wrong kind throws
/// InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WirelessTransmissionSignalPathElement
{
  public static Value property_get_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement) host_vobj).SampleRate);
  }
  public static Value property_get_is_mqa(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement) host_vobj).IsMqa);
  }
  public static Value property_get_bits_per_sample(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement) host_vobj).BitsPerSample);
  }
}

/// <summary>
/// Wired counterpart of the adapter above. Same names and the same pass-through behaviour, but a
/// distinct cast target.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WiredTransmissionSignalPathElement
{
  public static Value property_get_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WiredTransmissionSignalPathElement) host_vobj).SampleRate);
  }
  public static Value property_get_is_mqa(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WiredTransmissionSignalPathElement) host_vobj).IsMqa);
  }
  public static Value property_get_bits_per_sample(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WiredTransmissionSignalPathElement) host_vobj).BitsPerSample);
  }
}

/// <summary>
/// DSP element adapter with ten getters. subtype reads SubType, spelled with a capital T, unlike
/// the EQ adapter's Subtype, while the script name stays subtype.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DspSignalPathElement
{
  public static Value property_get_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).Value);
  }
  public static Value property_get_true_peak(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).TruePeak);
  }
  /// <summary>
  /// to_sample_rate and from_sample_rate are separate properties; this code does not compare them
  /// or work out a ratio.
  /// </summary>
  public static Value property_get_to_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).ToSampleRate);
  }
  public static Value property_get_subtype(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).SubType);
  }
  public static Value property_get_string_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).StringValue);
  }
  public static Value property_get_preset_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).PresetName);
  }
  /// <summary>
  /// preset_key and preset_name are exposed side by side as two independent properties.
  /// </summary>
  public static Value property_get_preset_key(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).PresetKey);
  }
  public static Value property_get_model(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).Model);
  }
  public static Value property_get_mode_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).ModeName);
  }
  public static Value property_get_from_sample_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DspSignalPathElement) host_vobj).FromSampleRate);
  }
}

/// <summary>
/// WiSA element adapter. subtype reads SubType, as in the DSP adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WisaSignalPathElement
{
  public static Value property_get_wisa_device_name(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WisaSignalPathElement) host_vobj).WisaDeviceName);
  }
  public static Value property_get_subtype(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.WisaSignalPathElement) host_vobj).SubType);
  }
}

/// <summary>
/// Digital-volume adapter. Its script name is sub_type, with an underscore, where most adapters
/// here use subtype, so scripts must spell it this way for this type only.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DigitalVolumeSignalPathElement
{
  public static Value property_get_value(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DigitalVolumeSignalPathElement) host_vobj).Value);
  }
  public static Value property_get_sub_type(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DigitalVolumeSignalPathElement) host_vobj).SubType);
  }
  /// <summary>
  /// gain_db is read separately from value and display_mode; no conversion between them happens
  /// here.
  /// </summary>
  public static Value property_get_gain_db(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DigitalVolumeSignalPathElement) host_vobj).GainDb);
  }
  public static Value property_get_display_mode(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.DigitalVolumeSignalPathElement) host_vobj).DisplayMode);
  }
}

/// <summary>
/// Headroom-gain adapter using the same gain_db name as the EQ, digital-volume and analog-volume
/// adapters, each reading its own type's GainDb.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HeadroomGainSignalPathElement
{
  public static Value property_get_gain_db(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HeadroomGainSignalPathElement) host_vobj).GainDb);
  }
}

/// <summary>
/// Analog-volume adapter with only gain_db.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AnalogVolumeSignalPathElement
{
  public static Value property_get_gain_db(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.AnalogVolumeSignalPathElement) host_vobj).GainDb);
  }
}

/// <summary>
/// Element adapter with a single network_mode getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TelnorexAirSignalPathElement
{
  public static Value property_get_network_mode(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.TelnorexAirSignalPathElement) host_vobj).NetworkMode);
  }
}

/// <summary>
/// Adapter with four getters: shaper, rate, mode and filter. Each passes its value through
/// unchanged.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HQPlayerSignalPathElement
{
  public static Value property_get_shaper(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerSignalPathElement) host_vobj).Shaper);
  }
  public static Value property_get_rate(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerSignalPathElement) host_vobj).Rate);
  }
  public static Value property_get_mode(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerSignalPathElement) host_vobj).Mode);
  }
  public static Value property_get_filter(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.HQPlayerSignalPathElement) host_vobj).Filter);
  }
}

/// <summary>
/// Adapter with two getters. raat_server_device and device read two distinct properties; this code
/// does not link them.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RaatSignalPathElement
{
  public static Value property_get_raat_server_device(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.RaatSignalPathElement) host_vobj).RaatServerDevice);
  }
  public static Value property_get_device(Binding bnd, object host_vobj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.RaatSignalPathElement) host_vobj).Device);
  }
}
