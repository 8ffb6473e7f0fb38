/*
 * Moves the state of one audio device settings object across the remoting layer in both
 * directions. Serialize writes the object's current state as a stream of tags and values that ends
 * with tag 0. On the receiving side, Create builds a proxy keyed by oid, and Populate later has
 * that proxy decode such a stream. Call is the inbound path: it maps a numeric method id to one
 * setter or action on the object, reads that method's arguments from the request bytes in order,
 * and turns the asynchronous result into a reply. The only shared state is the remoting context
 * given to the constructor, and every object-valued field and argument goes through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using System;
/// <summary>
/// Type adapter for AudioDeviceSetup. It writes the object's state as tagged fields, builds
/// client-side proxies, and sends incoming method calls by numeric id to the object.
/// </summary>
public class Zalsabex_Broker_Api_AudioDeviceSetup_Adapter : ITypeAdapter {
	/// <summary>
	/// Set once in the constructor and never replaced afterwards. Every PutObject and GetObject
	/// call goes through this one context, so all object-valued fields and arguments depend on it.
	/// </summary>
	readonly IRemotingContext _cx;
	/// <summary>
	/// The context is stored as given, with no null check.
	/// </summary>
	public Zalsabex_Broker_Api_AudioDeviceSetup_Adapter(IRemotingContext cx) {
		_cx = cx;
	}
	/// <summary>
	/// Builds a proxy that stands for the remote object with this oid. No state is read here;
	/// Populate fills it in later.
	/// </summary>
	public object Create(long oid) {
		// A new proxy is made on every call. Nothing here caches proxies by oid, so if a repeated
		// oid should reuse a proxy, that has to happen in the caller.
		return new Eldelin_Broker_Api_AudioDeviceSetup_Proxy(_cx, oid);
	}
	/// <summary>
	/// Hands decoding to the proxy, which moves pos past the fields it consumes.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		// obj must be an instance of the proxy type that Create returns. Any other object makes
		// this cast throw InvalidCastException before anything is read, which leaves pos
		// unchanged.
		var h = (Eldelin_Broker_Api_AudioDeviceSetup_Proxy)obj;
		// initial and the buffer are passed on untouched. Because pos is passed by reference, the
		// caller's position moves by exactly what the proxy consumes, so the next value in r is
		// read from the right place.
		h.Populate(props, initial, r, ref pos);
	}
	/// <summary>
	/// Writes each field as a FlexInt tag followed by its value, and ends with tag 0. Fields
	/// holding their default (false, null, 0 or 0.0) are left out, so the reader must treat a
	/// missing tag as that default. The tag numbers 1 to 96 are the wire contract: renumbering or
	/// reusing one breaks peers that decode by tag.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		// Serialize works on the real settings object, not on a proxy. The cast throws
		// InvalidCastException for any object that is not that type.
		var h = (global::Zalsabex.Broker.Api.AudioDeviceSetup)obj;
		// Object-valued fields are written by the context, always with false as the last argument.
		// The bytes after the tag are whatever PutObject produces for that object.
		if(h.Device != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.Device, stream, false);
		}
		// Boolean fields are written only when they are true, so the value after such a tag is
		// always true and a false flag is simply absent. For example, an object whose only
		// non-default field is HasUnsavedChanges produces tag 2, the boolean true, then tag 0.
		if(h.HasUnsavedChanges) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(h.HasUnsavedChanges, stream);
		}
		// Each Supports flag is written independently of the value it pairs with. A value tag can
		// therefore appear without its Supports tag, and the reverse.
		if(h.SupportsProduct) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(h.SupportsProduct, stream);
		}
		// Product and BridgedProduct at tags 4 and 6 are checked only for null. Any non-null
		// product object is written in full through the context.
		if(h.Product != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(h.Product, stream, false);
		}
		if(h.SupportsBridgedProduct) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(h.SupportsBridgedProduct, stream);
		}
		if(h.BridgedProduct != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(h.BridgedProduct, stream, false);
		}
		if(h.SupportsIsPrivate) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean(h.SupportsIsPrivate, stream);
		}
		if(h.IsPrivate) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(h.IsPrivate, stream);
		}
		if(h.SupportsExclusiveMode) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean(h.SupportsExclusiveMode, stream);
		}
		// AlwaysExclusiveMode and ExclusiveMode are separate flags with no check between them, so
		// both, either or neither may appear on the wire.
		if(h.AlwaysExclusiveMode) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(h.AlwaysExclusiveMode, stream);
		}
		if(h.ExclusiveMode) {
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(h.ExclusiveMode, stream);
		}
		if(h.SupportsDsdStrategy) {
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(h.SupportsDsdStrategy, stream);
		}
		// The list of allowed strategies goes out as one object at tag 13. The chosen strategy at
		// tag 14 is not checked against that list here.
		if(h.SupportedDsdStrategies != null) {
			RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(h.SupportedDsdStrategies, stream, false);
		}
		// The enum is sent as its integer value. Value 0 is never written, so a reader that sees
		// no tag 14 must take 0.
		if((int)h.DsdStrategy != 0) {
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteInteger((int)h.DsdStrategy, stream);
		}
		if(h.SupportsVolumeControl) {
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(h.SupportsVolumeControl, stream);
		}
		// Tags 15 to 17 follow the group pattern used throughout: a supports flag, the allowed
		// choices as an object, then the chosen value as an object.
		if(h.SupportedVolumeControls != null) {
			RemotingUtils.WriteFlexInt(16, stream);
			_cx.PutObject(h.SupportedVolumeControls, stream, false);
		}
		if(h.VolumeControl != null) {
			RemotingUtils.WriteFlexInt(17, stream);
			_cx.PutObject(h.VolumeControl, stream, false);
		}
		if(h.SupportsMaxSampleRateMultiplier) {
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteBoolean(h.SupportsMaxSampleRateMultiplier, stream);
		}
		// Tag 19 sends the allowed multipliers as one object. The chosen multiplier at tag 20 is
		// an integer and is not compared with that list.
		if(h.SupportedMaxSampleRateMultipliers != null) {
			RemotingUtils.WriteFlexInt(19, stream);
			_cx.PutObject(h.SupportedMaxSampleRateMultipliers, stream, false);
		}
		// A null multiplier writes no tag. A non-null value goes through WriteOptionalInteger, so
		// it keeps the optional encoding even though it is known to be present.
		if(h.MaxSampleRateMultiplier != null) {
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteOptionalInteger(h.MaxSampleRateMultiplier, stream);
		}
		if(h.SupportsMaxDsdSampleRateMultiplier) {
			RemotingUtils.WriteFlexInt(21, stream);
			RemotingUtils.WriteBoolean(h.SupportsMaxDsdSampleRateMultiplier, stream);
		}
		if(h.SupportedMaxDsdSampleRateMultipliers != null) {
			RemotingUtils.WriteFlexInt(22, stream);
			_cx.PutObject(h.SupportedMaxDsdSampleRateMultipliers, stream, false);
		}
		// This follows the same rule as tag 20: only null is tested. A multiplier of 0 is
		// therefore still written, unlike the plain int brightness at tag 48.
		if(h.MaxDsdSampleRateMultiplier != null) {
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteOptionalInteger(h.MaxDsdSampleRateMultiplier, stream);
		}
		if(h.SupportsMaxBitsPerSample) {
			RemotingUtils.WriteFlexInt(24, stream);
			RemotingUtils.WriteBoolean(h.SupportsMaxBitsPerSample, stream);
		}
		if(h.SupportedMaxBitsPerSample != null) {
			RemotingUtils.WriteFlexInt(25, stream);
			_cx.PutObject(h.SupportedMaxBitsPerSample, stream, false);
		}
		// Tags 24 to 26 repeat the pattern of flag, choices object and optional integer value for
		// the bits per sample.
		if(h.MaxBitsPerSample != null) {
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteOptionalInteger(h.MaxBitsPerSample, stream);
		}
		if(h.SupportsResyncDelay) {
			RemotingUtils.WriteFlexInt(27, stream);
			RemotingUtils.WriteBoolean(h.SupportsResyncDelay, stream);
		}
		// A zero delay is left out like the other defaults. Negative zero compares equal to 0.0,
		// so it is left out too and reads back as positive zero.
		if(h.ResyncDelay != 0.0) {
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteDouble(h.ResyncDelay, stream);
		}
		// Prefixed groups such as tags 29 to 48 follow the same default rules as the unprefixed
		// fields. The prefix changes nothing in the encoding.
		if(h.AirPlay_SupportsCompatMode) {
			RemotingUtils.WriteFlexInt(29, stream);
			RemotingUtils.WriteBoolean(h.AirPlay_SupportsCompatMode, stream);
		}
		if(h.AirPlay_IsCompatMode) {
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteBoolean(h.AirPlay_IsCompatMode, stream);
		}
		if(h.Squeezebox_SupportsNowPlayingDisplay) {
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsNowPlayingDisplay, stream);
		}
		if(h.Squeezebox_SupportedNowPlayingDisplayValues != null) {
			RemotingUtils.WriteFlexInt(32, stream);
			_cx.PutObject(h.Squeezebox_SupportedNowPlayingDisplayValues, stream, false);
		}
		// String fields are tested only for null, so any non-null string, whatever its length, is
		// written with its tag.
		if(h.Squeezebox_NowPlayingDisplay != null) {
			RemotingUtils.WriteFlexInt(33, stream);
			RemotingUtils.WriteString(h.Squeezebox_NowPlayingDisplay, stream);
		}
		if(h.Squeezebox_SupportsNowPlayingDisplay2) {
			RemotingUtils.WriteFlexInt(34, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsNowPlayingDisplay2, stream);
		}
		if(h.Squeezebox_SupportedNowPlayingDisplay2Values != null) {
			RemotingUtils.WriteFlexInt(35, stream);
			_cx.PutObject(h.Squeezebox_SupportedNowPlayingDisplay2Values, stream, false);
		}
		if(h.Squeezebox_NowPlayingDisplay2 != null) {
			RemotingUtils.WriteFlexInt(36, stream);
			RemotingUtils.WriteString(h.Squeezebox_NowPlayingDisplay2, stream);
		}
		if(h.Squeezebox_SupportsInactiveDisplay) {
			RemotingUtils.WriteFlexInt(37, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsInactiveDisplay, stream);
		}
		if(h.Squeezebox_SupportedInactiveDisplayValues != null) {
			RemotingUtils.WriteFlexInt(38, stream);
			_cx.PutObject(h.Squeezebox_SupportedInactiveDisplayValues, stream, false);
		}
		if(h.Squeezebox_InactiveDisplay != null) {
			RemotingUtils.WriteFlexInt(39, stream);
			RemotingUtils.WriteString(h.Squeezebox_InactiveDisplay, stream);
		}
		// Tags 40 to 42 form a group: the supports flag, the allowed values as an object, and the
		// chosen value as a string. Nothing here checks the chosen value against the allowed
		// values.
		if(h.Squeezebox_SupportsTimeZone) {
			RemotingUtils.WriteFlexInt(40, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsTimeZone, stream);
		}
		if(h.Squeezebox_SupportedTimeZoneValues != null) {
			RemotingUtils.WriteFlexInt(41, stream);
			_cx.PutObject(h.Squeezebox_SupportedTimeZoneValues, stream, false);
		}
		if(h.Squeezebox_TimeZone != null) {
			RemotingUtils.WriteFlexInt(42, stream);
			RemotingUtils.WriteString(h.Squeezebox_TimeZone, stream);
		}
		if(h.Squeezebox_SupportsUse24HourClock) {
			RemotingUtils.WriteFlexInt(43, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsUse24HourClock, stream);
		}
		if(h.Squeezebox_Use24HourClock) {
			RemotingUtils.WriteFlexInt(44, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_Use24HourClock, stream);
		}
		if(h.Squeezebox_SupportsUseFlacCompression) {
			RemotingUtils.WriteFlexInt(45, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsUseFlacCompression, stream);
		}
		if(h.Squeezebox_UseFlacCompression) {
			RemotingUtils.WriteFlexInt(46, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_UseFlacCompression, stream);
		}
		if(h.Squeezebox_SupportsBrightness) {
			RemotingUtils.WriteFlexInt(47, stream);
			RemotingUtils.WriteBoolean(h.Squeezebox_SupportsBrightness, stream);
		}
		// Brightness is a plain int, so 0 is dropped and reads back as 0. A nullable field such as
		// tag 23 keeps 0 distinct from absent.
		if(h.Squeezebox_Brightness != 0) {
			RemotingUtils.WriteFlexInt(48, stream);
			RemotingUtils.WriteInteger(h.Squeezebox_Brightness, stream);
		}
		if(h.Telnorex_SupportsBufferSize) {
			RemotingUtils.WriteFlexInt(49, stream);
			RemotingUtils.WriteBoolean(h.Telnorex_SupportsBufferSize, stream);
		}
		if(h.Telnorex_SupportedBufferSizes != null) {
			RemotingUtils.WriteFlexInt(50, stream);
			_cx.PutObject(h.Telnorex_SupportedBufferSizes, stream, false);
		}
		// This buffer size is an optional integer written only when it is non-null. The other
		// buffer size at tag 68 uses the optional double form instead.
		if(h.Telnorex_BufferSize != null) {
			RemotingUtils.WriteFlexInt(51, stream);
			RemotingUtils.WriteOptionalInteger(h.Telnorex_BufferSize, stream);
		}
		if(h.RAAT_SupportsClockMasterPriority) {
			RemotingUtils.WriteFlexInt(52, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsClockMasterPriority, stream);
		}
		if(h.RAAT_ClockMasterPriority != null) {
			RemotingUtils.WriteFlexInt(53, stream);
			RemotingUtils.WriteOptionalInteger(h.RAAT_ClockMasterPriority, stream);
		}
		if(h.RAAT_SupportsSyncAdjustment) {
			RemotingUtils.WriteFlexInt(54, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsSyncAdjustment, stream);
		}
		// A nullable double uses WriteOptionalDouble. Unlike ResyncDelay at tag 28, a value of 0.0
		// here is still written, because only null is tested.
		if(h.RAAT_SyncAdjustment != null) {
			RemotingUtils.WriteFlexInt(55, stream);
			RemotingUtils.WriteOptionalDouble(h.RAAT_SyncAdjustment, stream);
		}
		if(h.RAAT_SupportsForceMaxVolume) {
			RemotingUtils.WriteFlexInt(56, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsForceMaxVolume, stream);
		}
		if(h.RAAT_ForceMaxVolume) {
			RemotingUtils.WriteFlexInt(57, stream);
			RemotingUtils.WriteBoolean(h.RAAT_ForceMaxVolume, stream);
		}
		if(h.RAAT_SupportsDisableMQADeviceSupport) {
			RemotingUtils.WriteFlexInt(58, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsDisableMQADeviceSupport, stream);
		}
		if(h.RAAT_DisableMQADeviceSupport) {
			RemotingUtils.WriteFlexInt(59, stream);
			RemotingUtils.WriteBoolean(h.RAAT_DisableMQADeviceSupport, stream);
		}
		if(h.RAAT_SupportsIntegerMode) {
			RemotingUtils.WriteFlexInt(60, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsIntegerMode, stream);
		}
		if(h.RAAT_IntegerMode) {
			RemotingUtils.WriteFlexInt(61, stream);
			RemotingUtils.WriteBoolean(h.RAAT_IntegerMode, stream);
		}
		if(h.RAAT_SupportsNastyFormatProbe) {
			RemotingUtils.WriteFlexInt(62, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsNastyFormatProbe, stream);
		}
		if(h.RAAT_NastyFormatProbe) {
			RemotingUtils.WriteFlexInt(63, stream);
			RemotingUtils.WriteBoolean(h.RAAT_NastyFormatProbe, stream);
		}
		if(h.RAAT_SupportsEventDrivenMode) {
			RemotingUtils.WriteFlexInt(64, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsEventDrivenMode, stream);
		}
		if(h.RAAT_EventDrivenMode) {
			RemotingUtils.WriteFlexInt(65, stream);
			RemotingUtils.WriteBoolean(h.RAAT_EventDrivenMode, stream);
		}
		// Tags 66 to 68 repeat the pattern of supports flag, choices object and value, with the
		// value written as an optional double.
		if(h.RAAT_SupportsBufferSize) {
			RemotingUtils.WriteFlexInt(66, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsBufferSize, stream);
		}
		if(h.RAAT_SupportedBufferSizes != null) {
			RemotingUtils.WriteFlexInt(67, stream);
			_cx.PutObject(h.RAAT_SupportedBufferSizes, stream, false);
		}
		if(h.RAAT_BufferSize != null) {
			RemotingUtils.WriteFlexInt(68, stream);
			RemotingUtils.WriteOptionalDouble(h.RAAT_BufferSize, stream);
		}
		if(h.RAAT_SupportsUseMaxBufferSize) {
			RemotingUtils.WriteFlexInt(69, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsUseMaxBufferSize, stream);
		}
		if(h.RAAT_UseMaxBufferSize) {
			RemotingUtils.WriteFlexInt(70, stream);
			RemotingUtils.WriteBoolean(h.RAAT_UseMaxBufferSize, stream);
		}
		if(h.RAAT_SupportsUsePowerOfTwoBufferSize) {
			RemotingUtils.WriteFlexInt(71, stream);
			RemotingUtils.WriteBoolean(h.RAAT_SupportsUsePowerOfTwoBufferSize, stream);
		}
		if(h.RAAT_UsePowerOfTwoBufferSize) {
			RemotingUtils.WriteFlexInt(72, stream);
			RemotingUtils.WriteBoolean(h.RAAT_UsePowerOfTwoBufferSize, stream);
		}
		if(h.SupportsExternalSourceControls) {
			RemotingUtils.WriteFlexInt(73, stream);
			RemotingUtils.WriteBoolean(h.SupportsExternalSourceControls, stream);
		}
		// The external source controls are written as one object through the context, tagged 74,
		// whenever the collection is non-null.
		if(h.ExternalSourceControls != null) {
			RemotingUtils.WriteFlexInt(74, stream);
			_cx.PutObject(h.ExternalSourceControls, stream, false);
		}
		if(h.SupportsOutputChannels) {
			RemotingUtils.WriteFlexInt(75, stream);
			RemotingUtils.WriteBoolean(h.SupportsOutputChannels, stream);
		}
		if(h.SupportedOutputChannels != null) {
			RemotingUtils.WriteFlexInt(76, stream);
			_cx.PutObject(h.SupportedOutputChannels, stream, false);
		}
		// The channel choices at tag 76 go through the context as an object, while the chosen
		// layout at tag 77 is written as a plain string.
		if(h.OutputChannels != null) {
			RemotingUtils.WriteFlexInt(77, stream);
			RemotingUtils.WriteString(h.OutputChannels, stream);
		}
		if(h.SupportsSwapRearAndSurroundChannels) {
			RemotingUtils.WriteFlexInt(78, stream);
			RemotingUtils.WriteBoolean(h.SupportsSwapRearAndSurroundChannels, stream);
		}
		if(h.SwapRearAndSurroundChannels) {
			RemotingUtils.WriteFlexInt(79, stream);
			RemotingUtils.WriteBoolean(h.SwapRearAndSurroundChannels, stream);
		}
		if(h.SupportsEnableStereoChannelMapping) {
			RemotingUtils.WriteFlexInt(80, stream);
			RemotingUtils.WriteBoolean(h.SupportsEnableStereoChannelMapping, stream);
		}
		if(h.EnableStereoChannelMapping) {
			RemotingUtils.WriteFlexInt(81, stream);
			RemotingUtils.WriteBoolean(h.EnableStereoChannelMapping, stream);
		}
		if(h.SupportsOutputMixing) {
			RemotingUtils.WriteFlexInt(82, stream);
			RemotingUtils.WriteBoolean(h.SupportsOutputMixing, stream);
		}
		if(h.SupportedOutputMixing != null) {
			RemotingUtils.WriteFlexInt(83, stream);
			_cx.PutObject(h.SupportedOutputMixing, stream, false);
		}
		if(h.OutputMixing != null) {
			RemotingUtils.WriteFlexInt(84, stream);
			RemotingUtils.WriteString(h.OutputMixing, stream);
		}
		if(h.SupportsMQACapabilities) {
			RemotingUtils.WriteFlexInt(85, stream);
			RemotingUtils.WriteBoolean(h.SupportsMQACapabilities, stream);
		}
		// Here the value at tag 86 is written before its list of choices at tag 87, the reverse of
		// the neighbouring groups. Only the tag numbers must stay fixed.
		if(h.MQACapabilities != null) {
			RemotingUtils.WriteFlexInt(86, stream);
			RemotingUtils.WriteString(h.MQACapabilities, stream);
		}
		if(h.SupportedMQACapabilities != null) {
			RemotingUtils.WriteFlexInt(87, stream);
			_cx.PutObject(h.SupportedMQACapabilities, stream, false);
		}
		if(h.SupportsEnableMQACoreDecoder) {
			RemotingUtils.WriteFlexInt(88, stream);
			RemotingUtils.WriteBoolean(h.SupportsEnableMQACoreDecoder, stream);
		}
		if(h.EnableMQACoreDecoder) {
			RemotingUtils.WriteFlexInt(89, stream);
			RemotingUtils.WriteBoolean(h.EnableMQACoreDecoder, stream);
		}
		if(h.SupportsAutoSleepSeconds) {
			RemotingUtils.WriteFlexInt(90, stream);
			RemotingUtils.WriteBoolean(h.SupportsAutoSleepSeconds, stream);
		}
		// Tags 90 to 92 give the sleep setting as a flag, a choices object and an optional
		// integer, so a 0-second value is still sent.
		if(h.SupportedAutoSleepSecondsValues != null) {
			RemotingUtils.WriteFlexInt(91, stream);
			_cx.PutObject(h.SupportedAutoSleepSecondsValues, stream, false);
		}
		if(h.AutoSleepSeconds != null) {
			RemotingUtils.WriteFlexInt(92, stream);
			RemotingUtils.WriteOptionalInteger(h.AutoSleepSeconds, stream);
		}
		// The volume-limits flag at tag 93 is written independently of the three limit values that
		// follow it.
		if(h.SupportsVolumeLimits) {
			RemotingUtils.WriteFlexInt(93, stream);
			RemotingUtils.WriteBoolean(h.SupportsVolumeLimits, stream);
		}
		// The three volume limits are each left out when they are 0.0. A real limit of exactly
		// zero is therefore indistinguishable on the wire from an unset one.
		if(h.VolumeHardLimitMin != 0.0) {
			RemotingUtils.WriteFlexInt(94, stream);
			RemotingUtils.WriteDouble(h.VolumeHardLimitMin, stream);
		}
		if(h.VolumeHardLimitMax != 0.0) {
			RemotingUtils.WriteFlexInt(95, stream);
			RemotingUtils.WriteDouble(h.VolumeHardLimitMax, stream);
		}
		// Any new field needs an unused tag number and must be written before the terminating tag
		// 0 below.
		if(h.VolumeSoftLimit != 0.0) {
			RemotingUtils.WriteFlexInt(96, stream);
			RemotingUtils.WriteDouble(h.VolumeSoftLimit, stream);
		}
		// Tag 0 ends the field list. The reader stops here, so no field may ever use tag 0.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Binding and unbinding need no per-object work for this type.
	/// </summary>
	public void Bind(object obj) {
	}
	public void Unbind(object obj) {
	}
	/// <summary>
	/// Reads the arguments for methodid from r, starting at pos, in the order the caller wrote
	/// them, then runs the method. Every call replies through cb_result with empty bytes on
	/// success, or passes the failure result through unchanged.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		// The cast happens before any argument is read. If obj is not the settings type,
		// InvalidCastException leaves pos unchanged and cb_result is never called.
		var k = (global::Zalsabex.Broker.Api.AudioDeviceSetup)obj;
		// Each case reads exactly its own arguments and leaves pos just after them. The reply is
		// sent only from the callback, so whether cb_result runs before Call returns depends on
		// the object's method.
		switch(methodid) {
			case 259:
			{
				// GetObject decodes the argument through the shared context. The cast throws if
				// the decoded object has another type, but a null passes the cast and reaches
				// SetProduct as null.
				var o_product = (global::Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
				k.SetProduct(o_product, result => {
					// The callback captures only cb_result, not r or pos, so the request buffer is
					// never read again once the arguments have been taken, even if the callback
					// fires later.
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 260:
			{
				// This case uses the same argument layout as 259, one object cast to Product, but
				// hands it to a different setter.
				var o_product = (global::Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
				k.SetBridgedProduct(o_product, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 261:
			{
				// The flag is read in the boolean form that Serialize writes with WriteBoolean,
				// and is passed on whether it is true or false.
				var o_is_private = RemotingUtils.ReadBoolean(r, ref pos);
				k.SetIsPrivate(o_is_private, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 262:
			{
				var o_exclusive_mode = RemotingUtils.ReadBoolean(r, ref pos);
				k.SetExclusiveMode(o_exclusive_mode, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 263:
			{
				// The integer is cast to the enum without a range check, so values outside the
				// defined members pass through as is.
				var o_strategy = (global::Zalsabex.Broker.Api.DsdStrategy)RemotingUtils.ReadInteger(r, ref pos);
				// The strategy reaches the setter without any check against the strategy list that
				// Serialize sends at tag 13.
				k.SetDsdStrategy(o_strategy, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 264:
			{
				// A decoded null passes this cast and reaches SetVolumeControl as null. A non-null
				// object of any other type makes the cast throw.
				var o_control = (global::Zalsabex.Broker.Api.AudioDeviceVolumeControl)_cx.GetObject(r, ref pos);
				k.SetVolumeControl(o_control, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 265:
			{
				// ReadOptionalInteger returns a nullable value, so an argument sent in the absent
				// form reaches the setter as null.
				var o_multiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.SetMaxSampleRateMultiplier(o_multiplier, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 266:
			{
				var o_multiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.SetMaxDsdSampleRateMultiplier(o_multiplier, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 267:
			{
				var o_bits = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.SetMaxBitsPerSample(o_bits, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 268:
			{
				// A plain double is read here, so a value must always be present. A request
				// carrying 0.0 sets zero, which Serialize then leaves out at tag 28.
				var o_seconds = RemotingUtils.ReadDouble(r, ref pos);
				k.SetResyncDelay(o_seconds, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 269:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.AirPlay_SetIsCompatMode(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 270:
			{
				// The string goes to the setter as read. Nothing here checks it against the
				// allowed values that Serialize sends at tag 32.
				var o_value = RemotingUtils.ReadString(r, ref pos);
				k.Squeezebox_SetNowPlayingDisplay(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 271:
			{
				var o_value = RemotingUtils.ReadString(r, ref pos);
				k.Squeezebox_SetNowPlayingDisplay2(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 272:
			{
				var o_value = RemotingUtils.ReadString(r, ref pos);
				k.Squeezebox_SetInactiveDisplay(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 273:
			{
				var o_timeZone = RemotingUtils.ReadString(r, ref pos);
				k.Squeezebox_SetTimeZone(o_timeZone, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 274:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.Squeezebox_SetUse24HourClock(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 275:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.Squeezebox_SetUseFlacCompression(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 276:
			{
				// The brightness is a plain int with no range check. If it is set to 0, Serialize
				// leaves out tag 48.
				var o_brightness = RemotingUtils.ReadInteger(r, ref pos);
				k.Squeezebox_SetBrightness(o_brightness, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 277:
			{
				var o_frames = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.Telnorex_SetBufferSize(o_frames, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 278:
			{
				var o_priority = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.RAAT_SetClockMasterPriority(o_priority, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 279:
			{
				// The adjustment is read as an optional double and may reach the setter as null.
				var o_adjustment = RemotingUtils.ReadOptionalDouble(r, ref pos);
				k.RAAT_SetSyncAdjustment(o_adjustment, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 280:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetForceMaxVolume(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 281:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetDisableMQADeviceSupport(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 282:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetIntegerMode(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 283:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetNastyFormatProbe(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 284:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetEventDrivenMode(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 285:
			{
				// The parameter is named o_bytes but is read as an optional double, the same type
				// that Serialize writes at tag 68.
				var o_bytes = RemotingUtils.ReadOptionalDouble(r, ref pos);
				k.RAAT_SetBufferSize(o_bytes, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 286:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetUseMaxBufferSize(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 287:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.RAAT_SetUsePowerOfTwoBufferSize(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 288:
			{
				// This leading integer is read and discarded. It must still be consumed, so that
				// the element count after it is read from the right position.
				RemotingUtils.ReadInteger(r, ref pos);
				// The list is built here rather than by a single GetObject, because this argument
				// is sent as a count followed by that many elements.
				IList<global::Zalsabex.Broker.Api.ExternalSourceControl> o_controls;
				// The element count alone decides how many GetObject calls follow.
				var n_controls = RemotingUtils.ReadInteger(r, ref pos);
				// A negative count is rejected before any allocation or loop.
				if(n_controls < 0) {
					throw new ArgumentOutOfRangeException("n_controls", "negative element count: " + n_controls);
				}
				// Capacity is capped at the bytes left in r, since each element takes at least one
				// byte. For example, a count of 1,000,000 with 40 bytes left reserves room for 40
				// items, not a million.
				o_controls = new List<global::Zalsabex.Broker.Api.ExternalSourceControl>(Math.Min(n_controls, Math.Max(0, r.Length - pos)));
				// For example, a count of 3 whose middle element decodes as null leaves two items
				// in the list, with pos after all three elements.
				for(var i_controls=0; i_controls<n_controls; i_controls++) {
					var t_item_controls = (global::Zalsabex.Broker.Api.ExternalSourceControl)_cx.GetObject(r, ref pos);
					// Null elements are dropped, so the list passed on can be shorter than
					// n_controls. The loop still runs n_controls times so pos ends after every
					// element.
					if(t_item_controls != null) ((ICollection<global::Zalsabex.Broker.Api.ExternalSourceControl>)o_controls).Add(t_item_controls);
				}
				// The setter receives a list built for this call, holding only the non-null
				// elements in the order they were read.
				k.SetExternalSourceControls(o_controls, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 289:
			{
				// The chosen channel layout is read as a string and passed on without being
				// checked against the choices at tag 76.
				var o_channels = RemotingUtils.ReadString(r, ref pos);
				k.SetOutputChannels(o_channels, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 290:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.SetSwapRearAndSurroundChannels(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 291:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.SetEnableStereoChannelMapping(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 292:
			{
				var o_mixing = RemotingUtils.ReadString(r, ref pos);
				k.SetOutputMixing(o_mixing, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 293:
			{
				// The string is read as is. Nothing here parses or checks its contents before the
				// setter receives it.
				var o_json = RemotingUtils.ReadString(r, ref pos);
				k.SetMQACapabilities(o_json, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 294:
			{
				var o_value = RemotingUtils.ReadBoolean(r, ref pos);
				k.SetEnableMQACoreDecoder(o_value, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 295:
			{
				// The seconds value is optional, so an absent value reaches the setter as null
				// rather than as 0.
				var o_seconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
				k.SetAutoSleepSeconds(o_seconds, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 296:
			{
				// The order min, max, soft must match the order the caller writes them. Each value
				// is optional, so any limit may be absent.
				var o_min = RemotingUtils.ReadOptionalDouble(r, ref pos);
				var o_max = RemotingUtils.ReadOptionalDouble(r, ref pos);
				var o_soft = RemotingUtils.ReadOptionalDouble(r, ref pos);
				// All three limits are handed to one setter call. Serialize later writes them back
				// as tags 94 to 96, leaving out any that are 0.0.
				k.SetVolumeLimits(o_min, o_max, o_soft, result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 297:
			{
				// RestoreDefaults, Commit and Abort take no arguments, so nothing is read from r.
				k.RestoreDefaults(result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 298:
			{
				// Like RestoreDefaults, Commit replies only through the callback, so the caller
				// learns the outcome only once the object calls back.
				k.Commit(result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 299:
			{
				// Abort uses the same reply path as Commit and reads no bytes from r.
				k.Abort(result => {
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			// The exception is thrown before anything is read, so pos is unchanged and cb_result
			// is never called for an unknown id.
			default:
			{
				// An id outside 259 to 299 throws instead of replying, so the caller sees an error
				// rather than an empty success.
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
			}
		}
	}
}
