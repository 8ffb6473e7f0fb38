/// <summary>
/// Maps the AudioDeviceSetup type onto the remoting wire format. Serialize writes a settings object
/// to remote clients, and Call runs incoming numbered method calls against a local instance. Field
/// numbers and method ids form the wire contract with remote peers, so they must not be renumbered
/// or reused.
/// </summary>
public class Eldelin_Broker_Api_AudioDeviceSetup_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// The context is the adapter's only state and is set once, because the field is readonly.
    /// Create hands it to every proxy, Serialize uses it to encode object-valued properties, and
    /// Call uses it to decode object arguments.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// No null check is made on cx. A null context is stored as is and fails only when it is used.
    /// That happens, for example, when Serialize meets a non-null object property and calls
    /// PutObject, or when Call decodes an object argument with GetObject.
    /// </summary>
    public Eldelin_Broker_Api_AudioDeviceSetup_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Builds the client-side proxy for the object with this id. The proxy shares the adapter's
    /// remoting context.
    /// </summary>
    public object Create(long oid) {
        // A new proxy is built on every call. Nothing here caches proxies by oid, so two calls
        // with the same oid return two distinct proxies that share only the context and the id.
        return new Eldelin_Broker_Api_AudioDeviceSetup_Proxy(_cx, oid);
    }
    /// <summary>
    /// Passes property updates to the proxy, which advances pos through r itself. The cast throws
    /// if obj is not a proxy created by Create.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r,ref int pos) {
        Eldelin_Broker_Api_AudioDeviceSetup_Proxy h = (Eldelin_Broker_Api_AudioDeviceSetup_Proxy)obj;
        // pos is passed by reference, so when the proxy returns it points just past the bytes the
        // proxy consumed, and the caller can go on reading r from there. The props array and the
        // initial flag are forwarded unchanged, and this adapter never looks at them.
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes the object as tag/value records ending in a 0 tag. Each property has a fixed tag from
    /// 1 to 96. A property is written only if it differs from its type's default (false, 0, 0.0,
    /// null or no value), so the reader must treat a missing tag as the default. For example, with
    /// only ExclusiveMode true and ResyncDelay 0.5 set, the output is tag 11, true, tag 28, 0.5,
    /// then tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        // A null obj or an object of another type fails before any byte is written to the stream,
        // so a failed cast leaves the stream untouched.
        Zalsabex.Broker.Api.AudioDeviceSetup h =  (Zalsabex.Broker.Api.AudioDeviceSetup)obj;
        // Object-valued properties go through the context, not RemotingUtils, so the context
        // encodes the referenced object in its own format.
        if (h .Device != null) {
            // Each record is the tag first, then the value in an encoding chosen by the property's
            // type. The reader needs the tag to know which decoder applies to the bytes that
            // follow, so each tag must stay directly before its own value.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
            // Object-valued properties pass false as the third argument to PutObject, here and at
            // every other PutObject call in this method.
            _cx.PutObject(h.Device, stream, false);
        }
        // For bool properties only true is ever written, since false equals default(bool). An
        // object whose flags are all false, whose references are null, whose nullables have no
        // value and whose numbers are zero serializes to nothing but the closing 0 tag.
        if (h .HasUnsavedChanges != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
// Because of the check above, WriteBoolean is only ever called with true here. The value is still
// written after tag 2, rather than letting the tag alone stand for true, so the reader must
// consume a boolean after every boolean tag.
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasUnsavedChanges, stream );
        }
        if (h .SupportsProduct != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsProduct, stream );
        }
        if (h .Product != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4,stream);
            _cx.PutObject(h.Product, stream, false);
        }
        if (h .SupportsBridgedProduct != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsBridgedProduct, stream );
        }
        // BridgedProduct uses tag 6 with the same context encoding as Product at tag 4. The reader
        // can tell the two apart only by the tag.
        if (h .BridgedProduct != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6,stream);
            _cx.PutObject(h.BridgedProduct, stream, false);
        }
        if (h .SupportsIsPrivate != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsIsPrivate, stream );
        }
        // Supports flags and their values are written independently. IsPrivate at tag 8 is sent
        // whenever it is true, even if SupportsIsPrivate at tag 7 is false, and no line in this
        // method ties a value to its Supports flag.
        if (h .IsPrivate != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsPrivate, stream );
        }
        if (h .SupportsExclusiveMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsExclusiveMode, stream );
        }
        // AlwaysExclusiveMode and ExclusiveMode are each taken as stored and neither is derived
        // from the other, so tags 10 and 11 can both appear, or either one alone.
        if (h .AlwaysExclusiveMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.AlwaysExclusiveMode, stream );
        }
        if (h .ExclusiveMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ExclusiveMode, stream );
        }
        if (h .SupportsDsdStrategy != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsDsdStrategy, stream );
        }
        // For collection-valued properties only null is skipped. A non-null collection, even an
        // empty one, is still handed to the context together with its tag.
        if (h .SupportedDsdStrategies != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13,stream);
            _cx.PutObject(h.SupportedDsdStrategies, stream, false);
        }
        // The enum is compared and written as its underlying int, so the member whose value is 0
        // is never sent and the reader gets it only by default.
        if (((int)h .DsdStrategy ) != default(int)) {
            // The value after tag 14 is the enum's numeric value. Renumbering the DsdStrategy
            // members changes what peers decode even if the member names stay the same.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.DsdStrategy, stream );
        }
        if (h .SupportsVolumeControl != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsVolumeControl, stream );
        }
        if (h .SupportedVolumeControls != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16,stream);
            _cx.PutObject(h.SupportedVolumeControls, stream, false);
        }
        // VolumeControl goes through the context here, and Call case 255 decodes a VolumeControl
        // argument through the context too, with GetObject.
        if (h .VolumeControl != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17,stream);
            _cx.PutObject(h.VolumeControl, stream, false);
        }
        if (h .SupportsMaxSampleRateMultiplier != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsMaxSampleRateMultiplier, stream );
        }
        if (h .SupportedMaxSampleRateMultipliers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19,stream);
            _cx.PutObject(h.SupportedMaxSampleRateMultipliers, stream, false);
        }
        // A nullable field with no value is left out entirely. One with a value, including 0, is
        // written with WriteOptionalInteger.
        if (h .MaxSampleRateMultiplier.HasValue) {
            // WriteOptionalInteger is used rather than WriteInteger, which matches the
            // ReadOptionalInteger that Call case 256 uses for SetMaxSampleRateMultiplier. For
            // example, a value of 2 gives tag 20 followed by the optional encoding of 2.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.MaxSampleRateMultiplier, stream );
        }
        if (h .SupportsMaxDsdSampleRateMultiplier != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsMaxDsdSampleRateMultiplier, stream );
        }
        if (h .SupportedMaxDsdSampleRateMultipliers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22,stream);
            _cx.PutObject(h.SupportedMaxDsdSampleRateMultipliers, stream, false);
        }
        if (h .MaxDsdSampleRateMultiplier.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.MaxDsdSampleRateMultiplier, stream );
        }
        if (h .SupportsMaxBitsPerSample != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsMaxBitsPerSample, stream );
        }
        if (h .SupportedMaxBitsPerSample != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25,stream);
            _cx.PutObject(h.SupportedMaxBitsPerSample, stream, false);
        }
        if (h .MaxBitsPerSample.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.MaxBitsPerSample, stream );
        }
        if (h .SupportsResyncDelay != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsResyncDelay, stream );
        }
        // Because -0.0 equals 0.0, a negative zero is left out and reads back as the default. NaN
        // is never equal to 0.0, so it is always written.
        if (h .ResyncDelay != default( double)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.ResyncDelay, stream );
        }
        if (h .AirPlay_SupportsCompatMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.AirPlay_SupportsCompatMode, stream );
        }
        if (h .AirPlay_IsCompatMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.AirPlay_IsCompatMode, stream );
        }
        if (h .Squeezebox_SupportsNowPlayingDisplay != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsNowPlayingDisplay, stream );
        }
        if (h .Squeezebox_SupportedNowPlayingDisplayValues != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32,stream);
            _cx.PutObject(h.Squeezebox_SupportedNowPlayingDisplayValues, stream, false);
        }
        // Only null is skipped here. An empty string is still written with its tag.
        if (h .Squeezebox_NowPlayingDisplay != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Squeezebox_NowPlayingDisplay, stream);
        }
        if (h .Squeezebox_SupportsNowPlayingDisplay2 != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsNowPlayingDisplay2, stream );
        }
        if (h .Squeezebox_SupportedNowPlayingDisplay2Values != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35,stream);
            _cx.PutObject(h.Squeezebox_SupportedNowPlayingDisplay2Values, stream, false);
        }
        // The Squeezebox display settings follow one pattern: a Supports flag, an object of
        // supported values, then the chosen string. Tags 34, 35 and 36 here mirror 31, 32 and 33
        // above.
        if (h .Squeezebox_NowPlayingDisplay2 != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Squeezebox_NowPlayingDisplay2, stream);
        }
        if (h .Squeezebox_SupportsInactiveDisplay != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(37,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsInactiveDisplay, stream );
        }
        if (h .Squeezebox_SupportedInactiveDisplayValues != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(38,stream);
            _cx.PutObject(h.Squeezebox_SupportedInactiveDisplayValues, stream, false);
        }
        if (h .Squeezebox_InactiveDisplay != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(39,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Squeezebox_InactiveDisplay, stream);
        }
        if (h .Squeezebox_SupportsTimeZone != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(40,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsTimeZone, stream );
        }
        if (h .Squeezebox_SupportedTimeZoneValues != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(41,stream);
            _cx.PutObject(h.Squeezebox_SupportedTimeZoneValues, stream, false);
        }
        // The chosen time zone string is written as stored and is not checked against the
        // supported values at tag 41. A string missing from that list is still sent.
        if (h .Squeezebox_TimeZone != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(42,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Squeezebox_TimeZone, stream);
        }
        if (h .Squeezebox_SupportsUse24HourClock != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(43,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsUse24HourClock, stream );
        }
        if (h .Squeezebox_Use24HourClock != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(44,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_Use24HourClock, stream );
        }
        if (h .Squeezebox_SupportsUseFlacCompression != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(45,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsUseFlacCompression, stream );
        }
        if (h .Squeezebox_UseFlacCompression != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(46,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_UseFlacCompression, stream );
        }
        if (h .Squeezebox_SupportsBrightness != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(47,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Squeezebox_SupportsBrightness, stream );
        }
        // Brightness 0 is indistinguishable from "not sent" on the reading side.
        if (h .Squeezebox_Brightness != default( int)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(48,stream);
// Any nonzero int is written, including negative ones. No range check is made on the brightness
// before it is serialized.
Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Squeezebox_Brightness, stream );
        }
        if (h .Telnorex_SupportsBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(49,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.Telnorex_SupportsBufferSize, stream );
        }
        if (h .Telnorex_SupportedBufferSizes != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(50,stream);
            _cx.PutObject(h.Telnorex_SupportedBufferSizes, stream, false);
        }
        if (h .Telnorex_BufferSize.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(51,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.Telnorex_BufferSize, stream );
        }
        if (h .RAAT_SupportsClockMasterPriority != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(52,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsClockMasterPriority, stream );
        }
        if (h .RAAT_ClockMasterPriority.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(53,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.RAAT_ClockMasterPriority, stream );
        }
        if (h .RAAT_SupportsSyncAdjustment != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(54,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsSyncAdjustment, stream );
        }
        // Nullable fields keep 0.0 while plain doubles drop it. RAAT_SyncAdjustment holding 0.0 is
        // written as tag 55 followed by 0.0, but ResyncDelay holding 0.0 produces no bytes at all,
        // and the reader sees it only as the default.
        if (h .RAAT_SyncAdjustment.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(55,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDouble(h.RAAT_SyncAdjustment, stream );
        }
        if (h .RAAT_SupportsForceMaxVolume != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(56,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsForceMaxVolume, stream );
        }
        if (h .RAAT_ForceMaxVolume != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(57,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_ForceMaxVolume, stream );
        }
        if (h .RAAT_SupportsDisableMQADeviceSupport != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(58,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsDisableMQADeviceSupport, stream );
        }
        if (h .RAAT_DisableMQADeviceSupport != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(59,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_DisableMQADeviceSupport, stream );
        }
        if (h .RAAT_SupportsIntegerMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(60,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsIntegerMode, stream );
        }
        if (h .RAAT_IntegerMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(61,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_IntegerMode, stream );
        }
        if (h .RAAT_SupportsNastyFormatProbe != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(62,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsNastyFormatProbe, stream );
        }
        if (h .RAAT_NastyFormatProbe != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(63,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_NastyFormatProbe, stream );
        }
        if (h .RAAT_SupportsEventDrivenMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(64,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsEventDrivenMode, stream );
        }
        if (h .RAAT_EventDrivenMode != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(65,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_EventDrivenMode, stream );
        }
        if (h .RAAT_SupportsBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(66,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsBufferSize, stream );
        }
        if (h .RAAT_SupportedBufferSizes != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(67,stream);
            _cx.PutObject(h.RAAT_SupportedBufferSizes, stream, false);
        }
        // Tag 68 carries an optional double, while tag 51, the Telnorex buffer size, carries an
        // optional integer. A reader must use the optional-double decoder for 68 and the
        // optional-integer decoder for 51, and the tag is the only thing that tells them apart.
        if (h .RAAT_BufferSize.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(68,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDouble(h.RAAT_BufferSize, stream );
        }
        if (h .RAAT_SupportsUseMaxBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(69,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsUseMaxBufferSize, stream );
        }
        if (h .RAAT_UseMaxBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(70,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_UseMaxBufferSize, stream );
        }
        if (h .RAAT_SupportsUsePowerOfTwoBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(71,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_SupportsUsePowerOfTwoBufferSize, stream );
        }
        if (h .RAAT_UsePowerOfTwoBufferSize != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(72,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RAAT_UsePowerOfTwoBufferSize, stream );
        }
        if (h .SupportsExternalSourceControls != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(73,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsExternalSourceControls, stream );
        }
        // In this method the whole list goes to the context as a single object. Call case 279
        // instead builds its SetExternalSourceControls argument itself, from integers read from r
        // followed by elements decoded one at a time.
        if (h .ExternalSourceControls != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(74,stream);
            _cx.PutObject(h.ExternalSourceControls, stream, false);
        }
        if (h .SupportsOutputChannels != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(75,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsOutputChannels, stream );
        }
        if (h .SupportedOutputChannels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(76,stream);
            _cx.PutObject(h.SupportedOutputChannels, stream, false);
        }
        if (h .OutputChannels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(77,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.OutputChannels, stream);
        }
        if (h .SupportsSwapRearAndSurroundChannels != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(78,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsSwapRearAndSurroundChannels, stream );
        }
        if (h .SwapRearAndSurroundChannels != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(79,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SwapRearAndSurroundChannels, stream );
        }
        if (h .SupportsEnableStereoChannelMapping != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(80,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsEnableStereoChannelMapping, stream );
        }
        if (h .EnableStereoChannelMapping != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(81,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.EnableStereoChannelMapping, stream );
        }
        if (h .SupportsOutputMixing != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(82,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsOutputMixing, stream );
        }
        if (h .SupportedOutputMixing != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(83,stream);
            _cx.PutObject(h.SupportedOutputMixing, stream, false);
        }
        if (h .OutputMixing != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(84,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.OutputMixing, stream);
        }
        if (h .SupportsMQACapabilities != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(85,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsMQACapabilities, stream );
        }
        // Here the chosen value at tag 86 comes before the supported values at tag 87, the reverse
        // of the Squeezebox and output groups. The tag numbers fix the wire order, not the
        // grouping of related fields.
        if (h .MQACapabilities != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(86,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.MQACapabilities, stream);
        }
        if (h .SupportedMQACapabilities != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(87,stream);
            _cx.PutObject(h.SupportedMQACapabilities, stream, false);
        }
        if (h .SupportsEnableMQACoreDecoder != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(88,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsEnableMQACoreDecoder, stream );
        }
        if (h .EnableMQACoreDecoder != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(89,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.EnableMQACoreDecoder, stream );
        }
        if (h .SupportsAutoSleepSeconds != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(90,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsAutoSleepSeconds, stream );
        }
        if (h .SupportedAutoSleepSecondsValues != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(91,stream);
            _cx.PutObject(h.SupportedAutoSleepSecondsValues, stream, false);
        }
        if (h .AutoSleepSeconds.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(92,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.AutoSleepSeconds, stream );
        }
        if (h .SupportsVolumeLimits != default( bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(93,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsVolumeLimits, stream );
        }
        // The volume limits follow the same rule: a limit of exactly 0.0 is never written.
        if (h .VolumeHardLimitMin != default( double)) {
            // A negative limit is nonzero and is written. For example, Min -60.0, Max 0.0 and Soft
            // 0.5 produce tag 94 with -60.0 and tag 96 with 0.5, with no tag 95, so the reader
            // gets Max only as the default.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(94,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.VolumeHardLimitMin, stream );
        }
        if (h .VolumeHardLimitMax != default( double)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(95,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.VolumeHardLimitMax, stream );
        }
        if (h .VolumeSoftLimit != default( double)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(96,stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.VolumeSoftLimit, stream );
        }
        // Tag 0 ends the record. It must be written last, after all fields, or the reader will not
        // know where the object ends.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Bind has no effect for this type: nothing is attached to obj, and Unbind below likewise has
    /// nothing to undo.
    /// </summary>
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    /// <summary>
    /// Dispatches a remote call by method id. The arguments are read from r starting at pos, in the
    /// same order the caller wrote them, and each read moves pos forward. The result always comes
    /// back through cb_result: empty bytes on success, or the failed Result passed through.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // An obj of another type throws at this cast before any argument is read, so pos is still
        // unchanged when the exception leaves Call.
        Zalsabex.Broker.Api.AudioDeviceSetup h = (Zalsabex.Broker.Api.AudioDeviceSetup)obj;
        // Each case reads only its own arguments, so after a successful dispatch pos points just
        // past this call's payload. If a read or a cast throws partway through, the setter is
        // never called, cb_result is never invoked and the exception leaves Call with pos partly
        // advanced.
        switch (methodid) {
        // Ids 245 to 285 are this type's methods. Each id is tied to one setter and its argument
        // layout, so changing either breaks existing callers.
        case 245 :
            // A null here is a valid argument and is passed straight to the setter. A caller can
            // therefore send the absent form of the optional integer, and SetAutoSleepSeconds
            // decides what null means.
            System.Nullable<System.Int32> calldata245_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            // The lambda captures cb_result. Call returns as soon as the setter returns, and
            // cb_result runs whenever the setter invokes the lambda, which may be before or after
            // Call has returned.
            h .SetAutoSleepSeconds(
            calldata245_0
            , (Base.Result result) => {
                // A successful call returns no payload, only the empty byte array, so callers
                // learn success but get no new values back.
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    // On failure, the original Result is wrapped so its error reaches the remote caller unchanged.
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 246 :
            // The three reads happen in sequence, so the first argument's bytes come first in r.
            // All three have the same type, so swapping two reads, or two parameters, would
            // silently pass each value in another slot without any error.
            System.Nullable<System.Double> calldata246_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
            System.Nullable<System.Double> calldata246_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
            System.Nullable<System.Double> calldata246_2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
            // The three optional doubles are passed in the order they are read. Each of them may
            // be null on its own.
            h .SetVolumeLimits(
            calldata246_0
            ,calldata246_1
            ,calldata246_2
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 247 :
            // RestoreDefaults, Commit and Abort take no arguments, so no bytes are read from r for
            // them.
            h .RestoreDefaults(
            (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 248 :
            // Commit and Abort report failure through the same wrapping path as the setters. A
            // failed Result given to their callbacks reaches the remote caller as a failed Result,
            // not as an exception from Call.
            h .Commit(
            (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 249 :
            h .Abort(
            (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 250 :
            // The context rebuilds the Product object from r. The cast throws if the object it
            // decodes is of another type.
            Zalsabex.Broker.Api.Product calldata250_0 = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            h .SetProduct(
            calldata250_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 251 :
            // BridgedProduct is decoded exactly as Product is in case 250. Only the method id
            // tells SetProduct and SetBridgedProduct apart.
            Zalsabex.Broker.Api.Product calldata251_0 = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            h .SetBridgedProduct(
            calldata251_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 252 :
            // Cases 252 and 253 share the same one-boolean layout. A call sent with the wrong one
            // of these ids is therefore accepted and changes the other flag.
            bool calldata252_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .SetIsPrivate(
            calldata252_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 253 :
            bool calldata253_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .SetExclusiveMode(
            calldata253_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 254 :
            // The integer is cast to the enum without checking it, so a value with no named member
            // is passed to SetDsdStrategy as is.
            Zalsabex.Broker.Api.DsdStrategy calldata254_0 = (Zalsabex.Broker.Api.DsdStrategy)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            h .SetDsdStrategy(
            calldata254_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 255 :
            // As with Product, the cast throws if the decoded object is not an
            // AudioDeviceVolumeControl.
            Zalsabex.Broker.Api.AudioDeviceVolumeControl calldata255_0 = (Zalsabex.Broker.Api.AudioDeviceVolumeControl)_cx.GetObject(r, ref pos);
            h .SetVolumeControl(
            calldata255_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 256 :
            // Cases 256 to 258 share the optional-integer layout, and a null argument reaches the
            // setter as null. Serialize, by contrast, leaves out the matching tags 20, 23 and 26
            // entirely when they have no value.
            System.Nullable<System.Int32> calldata256_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            h .SetMaxSampleRateMultiplier(
            calldata256_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 257 :
            System.Nullable<System.Int32> calldata257_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            h .SetMaxDsdSampleRateMultiplier(
            calldata257_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 258 :
            System.Nullable<System.Int32> calldata258_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            h .SetMaxBitsPerSample(
            calldata258_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 259 :
            // This is a plain double, not an optional one, so the caller must always send a value
            // here. ResyncDelay cannot be cleared through this call.
            double calldata259_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
            h .SetResyncDelay(
            calldata259_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 260 :
            bool calldata260_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .AirPlay_SetIsCompatMode(
            calldata260_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 261 :
            // The string is passed to the setter as read. Any checking of its value is left to the
            // setter.
            string calldata261_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            h .Squeezebox_SetNowPlayingDisplay(
            calldata261_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 262 :
            string calldata262_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            h .Squeezebox_SetNowPlayingDisplay2(
            calldata262_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 263 :
            string calldata263_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            h .Squeezebox_SetInactiveDisplay(
            calldata263_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 264 :
            string calldata264_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            h .Squeezebox_SetTimeZone(
            calldata264_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 265 :
            bool calldata265_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .Squeezebox_SetUse24HourClock(
            calldata265_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 266 :
            bool calldata266_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .Squeezebox_SetUseFlacCompression(
            calldata266_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 267 :
            // A plain int with no range check here. Limiting the value to a valid range is up to
            // Squeezebox_SetBrightness.
            int calldata267_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            h .Squeezebox_SetBrightness(
            calldata267_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 268 :
            // Case 268 takes an optional integer for Telnorex_SetBufferSize, the same type
            // Serialize writes for Telnorex_BufferSize at tag 51.
            System.Nullable<System.Int32> calldata268_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            h .Telnorex_SetBufferSize(
            calldata268_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 269 :
            System.Nullable<System.Int32> calldata269_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
            h .RAAT_SetClockMasterPriority(
            calldata269_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 270 :
            // RAAT_SetSyncAdjustment takes an optional double, the same type Serialize writes at
            // tag 55. A null argument is accepted here, even though tag 55 is only written when a
            // value is present.
            System.Nullable<System.Double> calldata270_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
            h .RAAT_SetSyncAdjustment(
            calldata270_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 271 :
            // Cases 271 to 275, 277 and 278 each read exactly one boolean. Their layouts match, so
            // only the method id decides which RAAT flag a call changes.
            bool calldata271_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetForceMaxVolume(
            calldata271_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 272 :
            bool calldata272_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetDisableMQADeviceSupport(
            calldata272_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 273 :
            bool calldata273_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetIntegerMode(
            calldata273_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 274 :
            bool calldata274_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetNastyFormatProbe(
            calldata274_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 275 :
            bool calldata275_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetEventDrivenMode(
            calldata275_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 276 :
            // The RAAT buffer size is an optional double, unlike the Telnorex buffer size, which
            // is an optional int. Callers must encode it to match.
            System.Nullable<System.Double> calldata276_0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
            h .RAAT_SetBufferSize(
            calldata276_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 277 :
            bool calldata277_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetUseMaxBufferSize(
            calldata277_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 278 :
            bool calldata278_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .RAAT_SetUsePowerOfTwoBufferSize(
            calldata278_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 279 :
            // This integer is read first and consumes its bytes from r, and the element count is
            // the next integer after it. A caller must therefore write two integers before the
            // elements.
            int TEMPOPTlist4148569L =  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.IList<Zalsabex.Broker.Api.ExternalSourceControl> calldata279_0;
            // The element count comes from the payload.
            int count4148569L =  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The initial capacity is capped by the bytes left in r, so a large or corrupt count
            // cannot allocate a huge list in advance. Each element takes at least one byte, so the
            // real count cannot be larger. For example, with count 1,000,000 and 40 bytes left,
            // the capacity is 40. A negative count makes the List constructor throw.
            calldata279_0 = new System.Collections.Generic.List<Zalsabex.Broker.Api.ExternalSourceControl>(System.Math.Min(count4148569L, r.Length - pos));
            // The loop still runs count times. Reading past the end of r fails inside GetObject,
            // not here.
            for (int i4148569L = 0; i4148569L < count4148569L; i4148569L++) {
                // Each element is decoded by the context and cast, so an element of another type
                // throws and the whole call is rejected before the setter runs.
                Zalsabex.Broker.Api.ExternalSourceControl TEMPOPT4148569_0 = (Zalsabex.Broker.Api.ExternalSourceControl)_cx.GetObject(r, ref pos);
                // Elements are added in the order they are read, so the setter receives them in
                // the order the caller wrote them. With a count of 0 the loop is skipped, and the
                // setter receives an empty list, not null.
                calldata279_0.Add(TEMPOPT4148569_0);
            }
            // A new list is built on every call, so the setter receives an instance that no other
            // call shares.
            h .SetExternalSourceControls(
            calldata279_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 280 :
            string calldata280_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            // SetOutputChannels here and SetOutputMixing in case 283 each take one string, the
            // same type Serialize writes at tags 77 and 84.
            h .SetOutputChannels(
            calldata280_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 281 :
            bool calldata281_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .SetSwapRearAndSurroundChannels(
            calldata281_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 282 :
            bool calldata282_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            h .SetEnableStereoChannelMapping(
            calldata282_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 283 :
            string calldata283_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            h .SetOutputMixing(
            calldata283_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 284 :
            string calldata284_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            // SetMQACapabilities takes a single string, matching the string Serialize writes at
            // tag 86, and not the supported-values object at tag 87.
            h .SetMQACapabilities(
            calldata284_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        case 285 :
            bool calldata285_0 =  Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            // Case 285 is the highest id handled here. Any id above it, or below 245, falls
            // through to default.
            h .SetEnableMQACoreDecoder(
            calldata285_0
            , (Base.Result result) => {
                if (result.IsSuccess)
{
    cb_result(new Base.Result < byte[] > (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
}
else
{
    cb_result(new Base.Result < byte[] > (result));
}
})
;
            break;
        // An unknown id throws instead of calling cb_result, so the caller gets an exception
        // rather than a failed Result.
        default:
            // No argument bytes are read for an unknown id, so pos still points at the start of
            // the payload when the exception leaves Call. The exception message includes the
            // rejected id.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
