/*
 * Converts AudioDeviceCommonConfigInfo to and from a tagged byte stream. Create gives an empty
 * object, then Populate fills it by reading tag and value pairs until a zero tag, looking each tag
 * up in props and switching on its LocalId. Serialize writes tags 1 to 22 in a fixed order,
 * leaving out false booleans and null references, and always closes with a zero tag. Nested
 * ExternalVolumeControl and ExternalSourceControl objects go through the shared remoting context.
 * Bind and Unbind do nothing, and Call refuses every request.
 */
using Base;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Reads and writes AudioDeviceCommonConfigInfo with the same tagged layout: each field is a tag
/// and a value, and a zero tag ends the record.
/// </summary>
public class Eldelin_Broker_Api_AudioDeviceCommonConfigInfo_Adapter : ITypeAdapter
{
    /// <summary>
    /// Held for the adapter's lifetime and used only to read and write nested objects, through
    /// GetObject in Populate and PutObject in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudioDeviceCommonConfigInfo_Adapter(IRemotingContext cx) { _cx = cx; }

    /// <summary>
    /// The same guard as in the other adapters: a count larger than the bytes left is rejected
    /// before a list of that size is allocated.
    /// </summary>
    private static int CheckedCount(int count, byte[] r, int pos)
    {
        // Example: with r.Length 100 and pos 90, a count of 10 passes and 11 is rejected. A
        // negative count is always rejected.
        if (count < 0 || count > r.Length - pos)
            throw new InvalidDataException("Element count out of range");
        return count;
    }

    /// <summary>
    /// The oid is not used. The new object starts at its type's defaults, and these are the values
    /// that fields left out by Serialize keep.
    /// </summary>
    public object Create(long oid)
    {
        return new AudioDeviceCommonConfigInfo();
    }

    /// <summary>
    /// Props maps each wire tag to a LocalId, and unknown ids are skipped. Unlike the edit record,
    /// most fields here are plain booleans, not optional values.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        AudioDeviceCommonConfigInfo h = (AudioDeviceCommonConfigInfo)obj;
        int flex;
        // A record with no fields is a single zero tag, and the loop reads it and ends at once.
        while ((flex = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The tag is used as a direct index into props, so a tag at or past props.Length
            // throws IndexOutOfRangeException before any switch runs.
            PropertyMapping p = props[flex];
            switch(p.LocalId) {
                case 1:
                    h.SupportsExternalVolumeControl = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 2:
                    h.ExternalVolumeControl = (ExternalVolumeControl)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    h.SupportsExternalSourceControl = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4: {
                    // IList<ExternalSourceControl> (object array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    // Arguments are evaluated left to right, so pos has already moved past the
                    // count when CheckedCount checks it against the bytes that are left.
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    // A new list is made each time, so if a tag repeats, only the last list is
                    // kept. A count of 0 gives an empty list, not null.
                    h.ExternalSourceControls = new List<ExternalSourceControl>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        // Each element is read through the context and cast, so an element of any
                        // other type throws InvalidCastException.
                        ExternalSourceControl __e = (ExternalSourceControl)_cx.GetObject(r, ref pos);
                        h.ExternalSourceControls.Add(__e);
                    }
                    break;
                }
                case 5:
                    h.SupportsOutputChannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: {
                    // IList<string> (primitive array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.SupportedOutputChannels = new List<string>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        // Strings are added in the order they arrive, so the list keeps the order
                        // Serialize wrote.
                        System.String __e = RemotingUtils.ReadString(r, ref pos);
                        h.SupportedOutputChannels.Add(__e);
                    }
                    break;
                }
                case 7:
                    // This is a single string and is separate from the list read under LocalId 6.
                    h.OutputChannels = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    h.SupportsSwapRearAndSurroundChannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 9:
                    // The value is read as a plain boolean. Under the Serialize rule it is only
                    // ever sent as true.
                    h.SwapRearAndSurroundChannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    h.SupportsEnableStereoChannelMapping = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    h.EnableStereoChannelMapping = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12:
                    h.SupportsOutputMixing = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 13: {
                    // IList<string> (primitive array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.SupportedOutputMixing = new List<string>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        System.String __e = RemotingUtils.ReadString(r, ref pos);
                        h.SupportedOutputMixing.Add(__e);
                    }
                    break;
                }
                case 14:
                    h.OutputMixing = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 15:
                    h.SupportsMQACapabilities = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 16:
                    h.MQACapabilities = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 17: {
                    // IList<string> (primitive array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.SupportedMQACapabilities = new List<string>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        System.String __e = RemotingUtils.ReadString(r, ref pos);
                        h.SupportedMQACapabilities.Add(__e);
                    }
                    break;
                }
                case 18:
                    h.SupportsEnableMQACoreDecoder = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 19:
                    h.EnableMQACoreDecoder = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 20:
                    h.SupportsAutoSleepSeconds = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 21: {
                    // IList<int> (primitive array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.SupportedAutoSleepSecondsValues = new List<int>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        // Elements are read with ReadInteger, which matches the WriteInteger calls
                        // Serialize makes for each element.
                        System.Int32 __e = RemotingUtils.ReadInteger(r, ref pos);
                        h.SupportedAutoSleepSecondsValues.Add(__e);
                    }
                    break;
                }
                case 22:
                    // This is the only optional read in the record. It pairs with
                    // WriteOptionalInteger under tag 22.
                    h.AutoSleepSeconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
            default:
                // Skip has to move pos past exactly the unknown value. If it did not, the next
                // read would take value bytes as a tag.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// Plain boolean fields are written only when true, so a reader that keeps a default of false
    /// gets back the same value. A default of true would be lost on the way.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        AudioDeviceCommonConfigInfo h = (AudioDeviceCommonConfigInfo)obj;
        // The numbers written here are tags, and a reader looks each one up in its own props to
        // get the LocalId.
        if(h.SupportsExternalVolumeControl) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.SupportsExternalVolumeControl, stream);
        }
        if(h.ExternalVolumeControl != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.ExternalVolumeControl, stream, false);
        }
        if(h.SupportsExternalSourceControl) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.SupportsExternalSourceControl, stream);
        }
        if(h.ExternalSourceControls != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            // A length prefix wraps every list, so a peer that does not know the tag can skip it
            // in one step.
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.ExternalSourceControls.Count, stream);
            foreach (ExternalSourceControl __e in h.ExternalSourceControls)
            {
                _cx.PutObject(__e, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.SupportsOutputChannels) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.SupportsOutputChannels, stream);
        }
        // A null list is left out, so the reader keeps what Create set. An empty list is still
        // sent, with a count of 0.
        if(h.SupportedOutputChannels != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedOutputChannels.Count, stream);
            foreach (System.String __e in h.SupportedOutputChannels)
            {
                // The strings are written in list order after the count, which is the
                // count-then-elements shape the Populate loop reads.
                RemotingUtils.WriteString(__e, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.OutputChannels != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(h.OutputChannels, stream);
        }
        if(h.SupportsSwapRearAndSurroundChannels) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(h.SupportsSwapRearAndSurroundChannels, stream);
        }
        // The edit record keeps this value optional. Here a false value is not sent at all.
        if(h.SwapRearAndSurroundChannels) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(h.SwapRearAndSurroundChannels, stream);
        }
        if(h.SupportsEnableStereoChannelMapping) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(h.SupportsEnableStereoChannelMapping, stream);
        }
        // Example: if EnableStereoChannelMapping is false, no tag 11 is written, and the reader
        // keeps the false it started with.
        if(h.EnableStereoChannelMapping) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(h.EnableStereoChannelMapping, stream);
        }
        if(h.SupportsOutputMixing) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(h.SupportsOutputMixing, stream);
        }
        if(h.SupportedOutputMixing != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedOutputMixing.Count, stream);
            foreach (System.String __e in h.SupportedOutputMixing)
            {
                RemotingUtils.WriteString(__e, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.OutputMixing != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteString(h.OutputMixing, stream);
        }
        if(h.SupportsMQACapabilities) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(h.SupportsMQACapabilities, stream);
        }
        if(h.MQACapabilities != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteString(h.MQACapabilities, stream);
        }
        if(h.SupportedMQACapabilities != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedMQACapabilities.Count, stream);
            foreach (System.String __e in h.SupportedMQACapabilities)
            {
                RemotingUtils.WriteString(__e, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.SupportsEnableMQACoreDecoder) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteBoolean(h.SupportsEnableMQACoreDecoder, stream);
        }
        if(h.EnableMQACoreDecoder) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteBoolean(h.EnableMQACoreDecoder, stream);
        }
        if(h.SupportsAutoSleepSeconds) {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(h.SupportsAutoSleepSeconds, stream);
        }
        // Example: the values [0, 300, 600] are written as tag 21, the length prefix, a count of
        // 3, and then three integers.
        if(h.SupportedAutoSleepSecondsValues != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedAutoSleepSecondsValues.Count, stream);
            foreach (System.Int32 __e in h.SupportedAutoSleepSecondsValues)
            {
                RemotingUtils.WriteInteger(__e, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        // AutoSleepSeconds is the one optional value in this record: a null is left out, while
        // zero is sent.
        if(h.AutoSleepSeconds.HasValue) {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteOptionalInteger(h.AutoSleepSeconds, stream);
        }
        // The closing zero tag must always be written, even when the record is empty.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No state is attached to the object, so Bind and Unbind have nothing to do.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Every method id gets NotSupported, and args are not read, so pos does not move.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
