/*
 * Connects AudioDeviceSetup objects to the broker's remoting layer in three ways. Create wraps a
 * remote object id in a proxy, and Populate passes received property bytes to that proxy.
 * Serialize writes a local object as a stream of numbered tags, each followed by its value. Call
 * decodes a method id and its arguments from a byte array, runs the matching member on the local
 * object, and reports the outcome through a callback. The only shared state is the remoting
 * context given at construction, which the proxies, PutObject and GetObject all use. Property tags
 * 1 to 96 and method ids 249 to 289 fix what the bytes mean, so renumbering one changes the
 * encoding.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Base;

/// <summary>
/// Implements ITypeAdapter for AudioDeviceSetup and keeps no per-object state. Every method takes
/// the object as a parameter, so one adapter can handle any number of objects that share the same
/// context.
/// </summary>
public class Eldelin_Broker_Api_AudioDeviceSetup_Adapter : ITypeAdapter {

    /// <summary>
    /// Remoting context, set once. Create hands it to each new proxy, Serialize writes nested
    /// objects through it, and Call reads object arguments through it.
    /// </summary>
    private readonly IRemotingContext _cx;

    /// <summary>
    /// The context is stored without a check. A null context is not caught here and would only fail
    /// when a later call goes through _cx.
    /// </summary>
    public Eldelin_Broker_Api_AudioDeviceSetup_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Builds a new proxy on every call and caches none, so two calls with the same oid return two
    /// distinct proxy instances.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_AudioDeviceSetup_Proxy(_cx, oid);
    }

    /// <summary>
    /// Leaves decoding to the proxy. The props, the initial flag, the buffer and the position pass
    /// straight through, so every byte the proxy consumes advances the caller's pos.
    /// </summary>
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte [] r, ref int pos) {
        // The cast throws InvalidCastException unless obj is this proxy type or derives from it,
        // as the objects returned by Create do.
        var t = (Eldelin_Broker_Api_AudioDeviceSetup_Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes a property only when its value differs from the default, meaning false, null, zero,
    /// or a nullable without a value, so such a value cannot be told apart from an absent one. Tags
    /// go out in ascending order. Example: if only HasUnsavedChanges = true and
    /// Squeezebox_Brightness = 5 are non-default, the output is tag 2 with true, then tag 48 with
    /// 5, then the closing tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        // Works on the local AudioDeviceSetup type. Passing any other object makes this cast throw
        // before any byte is written.
        var t = (AudioDeviceSetup) obj;
        // Object-valued members are not written inline. They go through the context's PutObject,
        // so the context decides their encoding.
        if(t.Device != null) {
            RemotingUtils.WriteFlexInt(1,stream);
            _cx.PutObject(t.Device, stream, false);
        }
        // The tag alone would already mean true, but the boolean is still written after it. Each
        // boolean entry is therefore a tag plus a value, even though false never appears.
        if(t.HasUnsavedChanges) {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteBoolean(t.HasUnsavedChanges, stream);
        }
        if(t.SupportsProduct) {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteBoolean(t.SupportsProduct, stream);
        }
        if(t.Product != null) {
            RemotingUtils.WriteFlexInt(4,stream);
            _cx.PutObject(t.Product, stream, false);
        }
        if(t.SupportsBridgedProduct) {
            RemotingUtils.WriteFlexInt(5,stream);
            RemotingUtils.WriteBoolean(t.SupportsBridgedProduct, stream);
        }
        if(t.BridgedProduct != null) {
            RemotingUtils.WriteFlexInt(6,stream);
            _cx.PutObject(t.BridgedProduct, stream, false);
        }
        if(t.SupportsIsPrivate) {
            RemotingUtils.WriteFlexInt(7,stream);
            RemotingUtils.WriteBoolean(t.SupportsIsPrivate, stream);
        }
        // Capability flags and setting values use separate tags, for example SupportsIsPrivate
        // under 7 and IsPrivate under 8. Each is tested on its own, so either can appear without
        // the other.
        if(t.IsPrivate) {
            RemotingUtils.WriteFlexInt(8,stream);
            RemotingUtils.WriteBoolean(t.IsPrivate, stream);
        }
        if(t.SupportsExclusiveMode) {
            RemotingUtils.WriteFlexInt(9,stream);
            RemotingUtils.WriteBoolean(t.SupportsExclusiveMode, stream);
        }
        if(t.AlwaysExclusiveMode) {
            RemotingUtils.WriteFlexInt(10,stream);
            RemotingUtils.WriteBoolean(t.AlwaysExclusiveMode, stream);
        }
        if(t.ExclusiveMode) {
            RemotingUtils.WriteFlexInt(11,stream);
            RemotingUtils.WriteBoolean(t.ExclusiveMode, stream);
        }
        if(t.SupportsDsdStrategy) {
            RemotingUtils.WriteFlexInt(12,stream);
            RemotingUtils.WriteBoolean(t.SupportsDsdStrategy, stream);
        }
        // A list of allowed values, such as SupportedDsdStrategies, is written whole through
        // PutObject under its own tag. The chosen value follows under the next tag.
        if(t.SupportedDsdStrategies != null) {
            RemotingUtils.WriteFlexInt(13,stream);
            _cx.PutObject(t.SupportedDsdStrategies, stream, false);
        }
        // Comparing the enum with the literal 0 tests for its zero value. That value is skipped,
        // and any other value is written as its underlying int through the cast.
        if(t.DsdStrategy != 0) {
            RemotingUtils.WriteFlexInt(14,stream);
            RemotingUtils.WriteInteger((int)t.DsdStrategy, stream);
        }
        if(t.SupportsVolumeControl) {
            RemotingUtils.WriteFlexInt(15,stream);
            RemotingUtils.WriteBoolean(t.SupportsVolumeControl, stream);
        }
        if(t.SupportedVolumeControls != null) {
            RemotingUtils.WriteFlexInt(16,stream);
            _cx.PutObject(t.SupportedVolumeControls, stream, false);
        }
        // VolumeControl is an object, so it is tested against null and written through PutObject,
        // like the list members, rather than with a value writer.
        if(t.VolumeControl != null) {
            RemotingUtils.WriteFlexInt(17,stream);
            _cx.PutObject(t.VolumeControl, stream, false);
        }
        if(t.SupportsMaxSampleRateMultiplier) {
            RemotingUtils.WriteFlexInt(18,stream);
            RemotingUtils.WriteBoolean(t.SupportsMaxSampleRateMultiplier, stream);
        }
        if(t.SupportedMaxSampleRateMultipliers != null) {
            RemotingUtils.WriteFlexInt(19,stream);
            _cx.PutObject(t.SupportedMaxSampleRateMultipliers, stream, false);
        }
        // Nullable members are tested with HasValue, not against zero. A value of 0 that is
        // present is still written, only null is skipped, and so WriteOptionalInteger always
        // receives a value here.
        if(t.MaxSampleRateMultiplier.HasValue) {
            RemotingUtils.WriteFlexInt(20,stream);
            RemotingUtils.WriteOptionalInteger(t.MaxSampleRateMultiplier, stream);
        }
        if(t.SupportsMaxDsdSampleRateMultiplier) {
            RemotingUtils.WriteFlexInt(21,stream);
            RemotingUtils.WriteBoolean(t.SupportsMaxDsdSampleRateMultiplier, stream);
        }
        if(t.SupportedMaxDsdSampleRateMultipliers != null) {
            RemotingUtils.WriteFlexInt(22,stream);
            _cx.PutObject(t.SupportedMaxDsdSampleRateMultipliers, stream, false);
        }
        if(t.MaxDsdSampleRateMultiplier.HasValue) {
            RemotingUtils.WriteFlexInt(23,stream);
            RemotingUtils.WriteOptionalInteger(t.MaxDsdSampleRateMultiplier, stream);
        }
        if(t.SupportsMaxBitsPerSample) {
            RemotingUtils.WriteFlexInt(24,stream);
            RemotingUtils.WriteBoolean(t.SupportsMaxBitsPerSample, stream);
        }
        if(t.SupportedMaxBitsPerSample != null) {
            RemotingUtils.WriteFlexInt(25,stream);
            _cx.PutObject(t.SupportedMaxBitsPerSample, stream, false);
        }
        if(t.MaxBitsPerSample.HasValue) {
            RemotingUtils.WriteFlexInt(26,stream);
            RemotingUtils.WriteOptionalInteger(t.MaxBitsPerSample, stream);
        }
        if(t.SupportsResyncDelay) {
            RemotingUtils.WriteFlexInt(27,stream);
            RemotingUtils.WriteBoolean(t.SupportsResyncDelay, stream);
        }
        // Plain doubles are skipped when equal to 0.0. In C#, -0.0 == 0.0, so negative zero is
        // skipped as well, while NaN compares unequal to 0.0 and is written.
        if(t.ResyncDelay != 0.0) {
            RemotingUtils.WriteFlexInt(28,stream);
            RemotingUtils.WriteDouble(t.ResyncDelay, stream);
        }
        if(t.AirPlay_SupportsCompatMode) {
            RemotingUtils.WriteFlexInt(29,stream);
            RemotingUtils.WriteBoolean(t.AirPlay_SupportsCompatMode, stream);
        }
        if(t.AirPlay_IsCompatMode) {
            RemotingUtils.WriteFlexInt(30,stream);
            RemotingUtils.WriteBoolean(t.AirPlay_IsCompatMode, stream);
        }
        if(t.Squeezebox_SupportsNowPlayingDisplay) {
            RemotingUtils.WriteFlexInt(31,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsNowPlayingDisplay, stream);
        }
        if(t.Squeezebox_SupportedNowPlayingDisplayValues != null) {
            RemotingUtils.WriteFlexInt(32,stream);
            _cx.PutObject(t.Squeezebox_SupportedNowPlayingDisplayValues, stream, false);
        }
        // Strings are tested only against null, so every non-null string is written with
        // WriteString. A null string produces no entry.
        if(t.Squeezebox_NowPlayingDisplay != null) {
            RemotingUtils.WriteFlexInt(33,stream);
            RemotingUtils.WriteString(t.Squeezebox_NowPlayingDisplay, stream);
        }
        if(t.Squeezebox_SupportsNowPlayingDisplay2) {
            RemotingUtils.WriteFlexInt(34,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsNowPlayingDisplay2, stream);
        }
        if(t.Squeezebox_SupportedNowPlayingDisplay2Values != null) {
            RemotingUtils.WriteFlexInt(35,stream);
            _cx.PutObject(t.Squeezebox_SupportedNowPlayingDisplay2Values, stream, false);
        }
        if(t.Squeezebox_NowPlayingDisplay2 != null) {
            RemotingUtils.WriteFlexInt(36,stream);
            RemotingUtils.WriteString(t.Squeezebox_NowPlayingDisplay2, stream);
        }
        if(t.Squeezebox_SupportsInactiveDisplay) {
            RemotingUtils.WriteFlexInt(37,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsInactiveDisplay, stream);
        }
        if(t.Squeezebox_SupportedInactiveDisplayValues != null) {
            RemotingUtils.WriteFlexInt(38,stream);
            _cx.PutObject(t.Squeezebox_SupportedInactiveDisplayValues, stream, false);
        }
        if(t.Squeezebox_InactiveDisplay != null) {
            RemotingUtils.WriteFlexInt(39,stream);
            RemotingUtils.WriteString(t.Squeezebox_InactiveDisplay, stream);
        }
        if(t.Squeezebox_SupportsTimeZone) {
            RemotingUtils.WriteFlexInt(40,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsTimeZone, stream);
        }
        if(t.Squeezebox_SupportedTimeZoneValues != null) {
            RemotingUtils.WriteFlexInt(41,stream);
            _cx.PutObject(t.Squeezebox_SupportedTimeZoneValues, stream, false);
        }
        if(t.Squeezebox_TimeZone != null) {
            RemotingUtils.WriteFlexInt(42,stream);
            RemotingUtils.WriteString(t.Squeezebox_TimeZone, stream);
        }
        if(t.Squeezebox_SupportsUse24HourClock) {
            RemotingUtils.WriteFlexInt(43,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsUse24HourClock, stream);
        }
        if(t.Squeezebox_Use24HourClock) {
            RemotingUtils.WriteFlexInt(44,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_Use24HourClock, stream);
        }
        if(t.Squeezebox_SupportsUseFlacCompression) {
            RemotingUtils.WriteFlexInt(45,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsUseFlacCompression, stream);
        }
        if(t.Squeezebox_UseFlacCompression) {
            RemotingUtils.WriteFlexInt(46,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_UseFlacCompression, stream);
        }
        if(t.Squeezebox_SupportsBrightness) {
            RemotingUtils.WriteFlexInt(47,stream);
            RemotingUtils.WriteBoolean(t.Squeezebox_SupportsBrightness, stream);
        }
        // Brightness is a plain int, so a brightness of 0 never reaches the stream, even though
        // method 266 accepts 0 as an argument.
        if(t.Squeezebox_Brightness != 0) {
            RemotingUtils.WriteFlexInt(48,stream);
            RemotingUtils.WriteInteger(t.Squeezebox_Brightness, stream);
        }
        if(t.Telnorex_SupportsBufferSize) {
            RemotingUtils.WriteFlexInt(49,stream);
            RemotingUtils.WriteBoolean(t.Telnorex_SupportsBufferSize, stream);
        }
        if(t.Telnorex_SupportedBufferSizes != null) {
            RemotingUtils.WriteFlexInt(50,stream);
            _cx.PutObject(t.Telnorex_SupportedBufferSizes, stream, false);
        }
        if(t.Telnorex_BufferSize.HasValue) {
            RemotingUtils.WriteFlexInt(51,stream);
            RemotingUtils.WriteOptionalInteger(t.Telnorex_BufferSize, stream);
        }
        if(t.RAAT_SupportsClockMasterPriority) {
            RemotingUtils.WriteFlexInt(52,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsClockMasterPriority, stream);
        }
        if(t.RAAT_ClockMasterPriority.HasValue) {
            RemotingUtils.WriteFlexInt(53,stream);
            RemotingUtils.WriteOptionalInteger(t.RAAT_ClockMasterPriority, stream);
        }
        if(t.RAAT_SupportsSyncAdjustment) {
            RemotingUtils.WriteFlexInt(54,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsSyncAdjustment, stream);
        }
        // RAAT_SyncAdjustment is an optional double. Unlike ResyncDelay under tag 28, a value of
        // 0.0 that is present is written here.
        if(t.RAAT_SyncAdjustment.HasValue) {
            RemotingUtils.WriteFlexInt(55,stream);
            RemotingUtils.WriteOptionalDouble(t.RAAT_SyncAdjustment, stream);
        }
        if(t.RAAT_SupportsForceMaxVolume) {
            RemotingUtils.WriteFlexInt(56,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsForceMaxVolume, stream);
        }
        if(t.RAAT_ForceMaxVolume) {
            RemotingUtils.WriteFlexInt(57,stream);
            RemotingUtils.WriteBoolean(t.RAAT_ForceMaxVolume, stream);
        }
        if(t.RAAT_SupportsDisableMQADeviceSupport) {
            RemotingUtils.WriteFlexInt(58,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsDisableMQADeviceSupport, stream);
        }
        if(t.RAAT_DisableMQADeviceSupport) {
            RemotingUtils.WriteFlexInt(59,stream);
            RemotingUtils.WriteBoolean(t.RAAT_DisableMQADeviceSupport, stream);
        }
        if(t.RAAT_SupportsIntegerMode) {
            RemotingUtils.WriteFlexInt(60,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsIntegerMode, stream);
        }
        if(t.RAAT_IntegerMode) {
            RemotingUtils.WriteFlexInt(61,stream);
            RemotingUtils.WriteBoolean(t.RAAT_IntegerMode, stream);
        }
        if(t.RAAT_SupportsNastyFormatProbe) {
            RemotingUtils.WriteFlexInt(62,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsNastyFormatProbe, stream);
        }
        if(t.RAAT_NastyFormatProbe) {
            RemotingUtils.WriteFlexInt(63,stream);
            RemotingUtils.WriteBoolean(t.RAAT_NastyFormatProbe, stream);
        }
        if(t.RAAT_SupportsEventDrivenMode) {
            RemotingUtils.WriteFlexInt(64,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsEventDrivenMode, stream);
        }
        if(t.RAAT_EventDrivenMode) {
            RemotingUtils.WriteFlexInt(65,stream);
            RemotingUtils.WriteBoolean(t.RAAT_EventDrivenMode, stream);
        }
        if(t.RAAT_SupportsBufferSize) {
            RemotingUtils.WriteFlexInt(66,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsBufferSize, stream);
        }
        if(t.RAAT_SupportedBufferSizes != null) {
            RemotingUtils.WriteFlexInt(67,stream);
            _cx.PutObject(t.RAAT_SupportedBufferSizes, stream, false);
        }
        // This buffer size is a double, unlike the Telnorex buffer size under tag 51, which is an
        // int. The two have different tags and different encodings.
        if(t.RAAT_BufferSize.HasValue) {
            RemotingUtils.WriteFlexInt(68,stream);
            RemotingUtils.WriteOptionalDouble(t.RAAT_BufferSize, stream);
        }
        if(t.RAAT_SupportsUseMaxBufferSize) {
            RemotingUtils.WriteFlexInt(69,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsUseMaxBufferSize, stream);
        }
        if(t.RAAT_UseMaxBufferSize) {
            RemotingUtils.WriteFlexInt(70,stream);
            RemotingUtils.WriteBoolean(t.RAAT_UseMaxBufferSize, stream);
        }
        if(t.RAAT_SupportsUsePowerOfTwoBufferSize) {
            RemotingUtils.WriteFlexInt(71,stream);
            RemotingUtils.WriteBoolean(t.RAAT_SupportsUsePowerOfTwoBufferSize, stream);
        }
        if(t.RAAT_UsePowerOfTwoBufferSize) {
            RemotingUtils.WriteFlexInt(72,stream);
            RemotingUtils.WriteBoolean(t.RAAT_UsePowerOfTwoBufferSize, stream);
        }
        if(t.SupportsExternalSourceControls) {
            RemotingUtils.WriteFlexInt(73,stream);
            RemotingUtils.WriteBoolean(t.SupportsExternalSourceControls, stream);
        }
        // ExternalSourceControls goes out as one object through PutObject. Method 278 receives the
        // same member in another form: a count followed by separate objects.
        if(t.ExternalSourceControls != null) {
            RemotingUtils.WriteFlexInt(74,stream);
            _cx.PutObject(t.ExternalSourceControls, stream, false);
        }
        if(t.SupportsOutputChannels) {
            RemotingUtils.WriteFlexInt(75,stream);
            RemotingUtils.WriteBoolean(t.SupportsOutputChannels, stream);
        }
        if(t.SupportedOutputChannels != null) {
            RemotingUtils.WriteFlexInt(76,stream);
            _cx.PutObject(t.SupportedOutputChannels, stream, false);
        }
        if(t.OutputChannels != null) {
            RemotingUtils.WriteFlexInt(77,stream);
            RemotingUtils.WriteString(t.OutputChannels, stream);
        }
        if(t.SupportsSwapRearAndSurroundChannels) {
            RemotingUtils.WriteFlexInt(78,stream);
            RemotingUtils.WriteBoolean(t.SupportsSwapRearAndSurroundChannels, stream);
        }
        if(t.SwapRearAndSurroundChannels) {
            RemotingUtils.WriteFlexInt(79,stream);
            RemotingUtils.WriteBoolean(t.SwapRearAndSurroundChannels, stream);
        }
        if(t.SupportsEnableStereoChannelMapping) {
            RemotingUtils.WriteFlexInt(80,stream);
            RemotingUtils.WriteBoolean(t.SupportsEnableStereoChannelMapping, stream);
        }
        if(t.EnableStereoChannelMapping) {
            RemotingUtils.WriteFlexInt(81,stream);
            RemotingUtils.WriteBoolean(t.EnableStereoChannelMapping, stream);
        }
        if(t.SupportsOutputMixing) {
            RemotingUtils.WriteFlexInt(82,stream);
            RemotingUtils.WriteBoolean(t.SupportsOutputMixing, stream);
        }
        if(t.SupportedOutputMixing != null) {
            RemotingUtils.WriteFlexInt(83,stream);
            _cx.PutObject(t.SupportedOutputMixing, stream, false);
        }
        if(t.OutputMixing != null) {
            RemotingUtils.WriteFlexInt(84,stream);
            RemotingUtils.WriteString(t.OutputMixing, stream);
        }
        if(t.SupportsMQACapabilities) {
            RemotingUtils.WriteFlexInt(85,stream);
            RemotingUtils.WriteBoolean(t.SupportsMQACapabilities, stream);
        }
        if(t.MQACapabilities != null) {
            RemotingUtils.WriteFlexInt(86,stream);
            RemotingUtils.WriteString(t.MQACapabilities, stream);
        }
        // In this group the value (86) comes before its list of allowed values (87), the reverse
        // of the other groups. The tag numbers, not the grouping of members, set the write order.
        if(t.SupportedMQACapabilities != null) {
            RemotingUtils.WriteFlexInt(87,stream);
            _cx.PutObject(t.SupportedMQACapabilities, stream, false);
        }
        if(t.SupportsEnableMQACoreDecoder) {
            RemotingUtils.WriteFlexInt(88,stream);
            RemotingUtils.WriteBoolean(t.SupportsEnableMQACoreDecoder, stream);
        }
        if(t.EnableMQACoreDecoder) {
            RemotingUtils.WriteFlexInt(89,stream);
            RemotingUtils.WriteBoolean(t.EnableMQACoreDecoder, stream);
        }
        if(t.SupportsAutoSleepSeconds) {
            RemotingUtils.WriteFlexInt(90,stream);
            RemotingUtils.WriteBoolean(t.SupportsAutoSleepSeconds, stream);
        }
        if(t.SupportedAutoSleepSecondsValues != null) {
            RemotingUtils.WriteFlexInt(91,stream);
            _cx.PutObject(t.SupportedAutoSleepSecondsValues, stream, false);
        }
        if(t.AutoSleepSeconds.HasValue) {
            RemotingUtils.WriteFlexInt(92,stream);
            RemotingUtils.WriteOptionalInteger(t.AutoSleepSeconds, stream);
        }
        if(t.SupportsVolumeLimits) {
            RemotingUtils.WriteFlexInt(93,stream);
            RemotingUtils.WriteBoolean(t.SupportsVolumeLimits, stream);
        }
        // The three volume limits are plain doubles under tags 94 to 96, so a limit of 0.0 is left
        // out just like an unset one. SetVolumeLimits (method 286) takes the same limits as
        // optional doubles.
        if(t.VolumeHardLimitMin != 0.0) {
            RemotingUtils.WriteFlexInt(94,stream);
            RemotingUtils.WriteDouble(t.VolumeHardLimitMin, stream);
        }
        if(t.VolumeHardLimitMax != 0.0) {
            RemotingUtils.WriteFlexInt(95,stream);
            RemotingUtils.WriteDouble(t.VolumeHardLimitMax, stream);
        }
        if(t.VolumeSoftLimit != 0.0) {
            RemotingUtils.WriteFlexInt(96,stream);
            RemotingUtils.WriteDouble(t.VolumeSoftLimit, stream);
        }
        // Tag 0 closes the record, and no property uses it. If every member holds its default, the
        // output is this tag alone.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Empty: binding an object needs no work from this adapter.
    /// </summary>
    public void Bind(object obj) {
    }

    /// <summary>
    /// Also empty, so unbinding changes nothing and need not be paired with a Bind call.
    /// </summary>
    public void Unbind(object obj) {
    }

    /// <summary>
    /// Runs one remote call. It reads the arguments for methodid from r starting at pos, advancing
    /// pos past them, then calls the matching member on the local object. cb_result is called from
    /// inside that member's own completion callback, so it fires whenever the member reports, not
    /// necessarily before Call returns. Success is sent as RemotingUtils.EmptyBytes, since none of
    /// these members returns a value, and a failure is rewrapped as a Result&lt;byte[]&gt; built
    /// from the original result.
    /// </summary>
    public void Call(
        object obj,
        int methodid, byte [] r, ref int pos,
        ResultCallback<byte []> cb_result)
    {
        // Unlike Populate, Call works on the local AudioDeviceSetup, not on a proxy.
        var t = (AudioDeviceSetup) obj;

        // Each id from 249 to 289 maps to exactly one member. Arguments must be read in the
        // member's parameter order, because each read moves pos on for the next.
        switch(methodid) {
        // Object arguments come through the context's GetObject and are cast to the parameter
        // type. An object of another type makes the cast throw before SetProduct runs, and
        // cb_result is then never called.
        case 249:{
            Product arg_product = (Product) _cx.GetObject(r, ref pos);
            // Every case uses this same lambda shape. It discards any success payload and sends
            // EmptyBytes, and on failure it wraps the error so that the caller always receives a
            // byte-array result.
            t.SetProduct(arg_product, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Decodes the argument the same way as 249, but passes the object to SetBridgedProduct.
        case 250:{
            Product arg_product = (Product) _cx.GetObject(r, ref pos);
            t.SetBridgedProduct(arg_product, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Boolean arguments are one ReadBoolean value. Cases 251, 252, 259, 264, 265, 270 to 274,
        // 276, 277, 280, 281 and 284 all have this shape.
        case 251:{
            bool arg_isPrivate = RemotingUtils.ReadBoolean(r, ref pos);
            t.SetIsPrivate(arg_isPrivate, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 252:{
            bool arg_exclusiveMode = RemotingUtils.ReadBoolean(r, ref pos);
            t.SetExclusiveMode(arg_exclusiveMode, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 253:{
            // The cast from int to an enum succeeds for any integer, so the value read goes to
            // SetDsdStrategy as it is, whether or not it names a member.
            DsdStrategy arg_dsdStrategy = (DsdStrategy) RemotingUtils.ReadInteger(r, ref pos);
            t.SetDsdStrategy(arg_dsdStrategy, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The volume control arrives as an object through GetObject. This matches tag 17, where
        // Serialize writes VolumeControl with PutObject.
        case 254:{
            AudioDeviceVolumeControl arg_volumeControl = (AudioDeviceVolumeControl) _cx.GetObject(r, ref pos);
            t.SetVolumeControl(arg_volumeControl, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Optional integers are read with ReadOptionalInteger, so the setter can receive null.
        // Serialize writes no entry at all for a null MaxSampleRateMultiplier.
        case 255:{
            int? arg_maxSampleRateMultiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.SetMaxSampleRateMultiplier(arg_maxSampleRateMultiplier, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 256:{
            int? arg_maxDsdSampleRateMultiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.SetMaxDsdSampleRateMultiplier(arg_maxDsdSampleRateMultiplier, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 257:{
            int? arg_maxBitsPerSample = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.SetMaxBitsPerSample(arg_maxBitsPerSample, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The resync delay is read as a required double, so SetResyncDelay always gets a number
        // and never null.
        case 258:{
            double arg_resyncDelay = RemotingUtils.ReadDouble(r, ref pos);
            t.SetResyncDelay(arg_resyncDelay, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 259:{
            bool arg_isCompatMode = RemotingUtils.ReadBoolean(r, ref pos);
            t.AirPlay_SetIsCompatMode(arg_isCompatMode, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The display setting is read as a string. Serialize writes the same member under tag 33.
        case 260:{
            string arg_nowPlayingDisplay = RemotingUtils.ReadString(r, ref pos);
            t.Squeezebox_SetNowPlayingDisplay(arg_nowPlayingDisplay, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 261:{
            string arg_nowPlayingDisplay2 = RemotingUtils.ReadString(r, ref pos);
            t.Squeezebox_SetNowPlayingDisplay2(arg_nowPlayingDisplay2, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 262:{
            string arg_inactiveDisplay = RemotingUtils.ReadString(r, ref pos);
            t.Squeezebox_SetInactiveDisplay(arg_inactiveDisplay, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 263:{
            string arg_timeZone = RemotingUtils.ReadString(r, ref pos);
            t.Squeezebox_SetTimeZone(arg_timeZone, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 264:{
            bool arg_use24HourClock = RemotingUtils.ReadBoolean(r, ref pos);
            t.Squeezebox_SetUse24HourClock(arg_use24HourClock, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 265:{
            bool arg_useFlacCompression = RemotingUtils.ReadBoolean(r, ref pos);
            t.Squeezebox_SetUseFlacCompression(arg_useFlacCompression, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Brightness is read as a required int, the same encoding WriteInteger uses for tag 48.
        case 266:{
            int arg_brightness = RemotingUtils.ReadInteger(r, ref pos);
            t.Squeezebox_SetBrightness(arg_brightness, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 267:{
            int? arg_bufferSize = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.Telnorex_SetBufferSize(arg_bufferSize, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 268:{
            int? arg_clockMasterPriority = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.RAAT_SetClockMasterPriority(arg_clockMasterPriority, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The sync adjustment is an optional double, so null and 0.0 reach RAAT_SetSyncAdjustment
        // as two distinct values.
        case 269:{
            double? arg_syncAdjustment = RemotingUtils.ReadOptionalDouble(r, ref pos);
            t.RAAT_SetSyncAdjustment(arg_syncAdjustment, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 270:{
            bool arg_forceMaxVolume = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetForceMaxVolume(arg_forceMaxVolume, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 271:{
            bool arg_disableMQADeviceSupport = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetDisableMQADeviceSupport(arg_disableMQADeviceSupport, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 272:{
            bool arg_integerMode = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetIntegerMode(arg_integerMode, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 273:{
            bool arg_nastyFormatProbe = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetNastyFormatProbe(arg_nastyFormatProbe, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 274:{
            bool arg_eventDrivenMode = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetEventDrivenMode(arg_eventDrivenMode, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The RAAT buffer size is read as an optional double, which matches the writer used for
        // tag 68 and not the integer reader used in case 267.
        case 275:{
            double? arg_bufferSize = RemotingUtils.ReadOptionalDouble(r, ref pos);
            t.RAAT_SetBufferSize(arg_bufferSize, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 276:{
            bool arg_useMaxBufferSize = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetUseMaxBufferSize(arg_useMaxBufferSize, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 277:{
            bool arg_usePowerOfTwoBufferSize = RemotingUtils.ReadBoolean(r, ref pos);
            t.RAAT_SetUsePowerOfTwoBufferSize(arg_usePowerOfTwoBufferSize, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Reads a count, then that many objects. A negative count is rejected with
        // InvalidDataException before anything is allocated. The starting capacity is capped at
        // the bytes still unread, so a count of 1,000,000 with 12 bytes left starts the list at
        // capacity 12. Math.Max floors it at 0 when pos has passed the end, because a negative
        // capacity would make the List constructor throw. The loop still reads count elements; the
        // cap limits only the first allocation.
        case 278:{int count278 = RemotingUtils.ReadInteger(r, ref pos);if(count278 < 0) throw new InvalidDataException("invalid element count: " + count278);List<ExternalSourceControl> arg_externalSourceControls;arg_externalSourceControls = new List<ExternalSourceControl>(Math.Min(count278, Math.Max(0, r.Length - pos)));for(int i279 = 0; i279 < count278; ++i279) {ExternalSourceControl val279 = (ExternalSourceControl) _cx.GetObject(r, ref pos);arg_externalSourceControls.Add(val279);}
            // The list is fully built before the setter sees it. With a count of 0 the setter gets
            // an empty list, never null.
            t.SetExternalSourceControls(arg_externalSourceControls, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Output channels are read as a string, the same member that Serialize writes under tag
        // 77.
        case 279:{
            string arg_outputChannels = RemotingUtils.ReadString(r, ref pos);
            t.SetOutputChannels(arg_outputChannels, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 280:{
            bool arg_swapRearAndSurroundChannels = RemotingUtils.ReadBoolean(r, ref pos);
            t.SetSwapRearAndSurroundChannels(arg_swapRearAndSurroundChannels, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 281:{
            bool arg_enableStereoChannelMapping = RemotingUtils.ReadBoolean(r, ref pos);
            t.SetEnableStereoChannelMapping(arg_enableStereoChannelMapping, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 282:{
            string arg_outputMixing = RemotingUtils.ReadString(r, ref pos);
            t.SetOutputMixing(arg_outputMixing, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 283:{
            string arg_MQACapabilities = RemotingUtils.ReadString(r, ref pos);
            t.SetMQACapabilities(arg_MQACapabilities, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 284:{
            bool arg_enableMQACoreDecoder = RemotingUtils.ReadBoolean(r, ref pos);
            t.SetEnableMQACoreDecoder(arg_enableMQACoreDecoder, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        case 285:{
            int? arg_autoSleepSeconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
            t.SetAutoSleepSeconds(arg_autoSleepSeconds, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // The three limits are read as optional doubles in the order min, max, soft and are passed
        // to SetVolumeLimits in that same order.
        case 286:{
            double? arg_hardLimitMin = RemotingUtils.ReadOptionalDouble(r, ref pos);
            double? arg_hardLimitMax = RemotingUtils.ReadOptionalDouble(r, ref pos);
            double? arg_softLimit = RemotingUtils.ReadOptionalDouble(r, ref pos);
            t.SetVolumeLimits(arg_hardLimitMin, arg_hardLimitMax, arg_softLimit, result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });}
            break;
        // Cases 287 to 289 take no arguments, so r is not read and pos stays where it was.
        case 287:
            t.RestoreDefaults(result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        // Commit reports through the same callback shape, so any error from it reaches the caller
        // through the failure branch.
        case 288:
            t.Commit(result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        case 289:
            t.Abort(result => {
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        default:
            // An unknown id throws at once: pos does not move and cb_result is never called. The
            // name is fully qualified because System, which is also imported, has its own
            // MissingMethodException.
            throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }

}
