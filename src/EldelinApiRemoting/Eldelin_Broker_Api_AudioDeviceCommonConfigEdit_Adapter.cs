/*
 * Converts AudioDeviceCommonConfigEdit objects to and from a tagged binary stream for the remoting
 * layer. Create makes an empty instance. Populate fills it by reading tag/value pairs until it
 * reaches a zero tag. Serialize writes the same kind of pairs, but only for fields that are set,
 * and then a zero tag. Nested ExternalVolumeControl and ExternalSourceControl objects go through
 * the IRemotingContext's GetObject and PutObject. Bind and Unbind do nothing, and remote method
 * calls are refused.
 */
using Base;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_AudioDeviceCommonConfigEdit_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context given at construction; here it is used only to read and write the nested control
    /// objects.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudioDeviceCommonConfigEdit_Adapter(IRemotingContext cx) { _cx = cx; }

    /// <summary>
    /// Checks a list count read from the buffer before the count sizes a List. The count must be at
    /// least zero and no larger than the bytes left after pos. With r.Length 10 and pos 7, a count
    /// of 3 passes and 4 throws InvalidDataException. This stops a corrupt count from asking for a
    /// huge capacity before any element is read.
    /// </summary>
    private static int CheckedCount(int count, byte[] r, int pos)
    {
        if (count < 0 || count > r.Length - pos)
            throw new InvalidDataException("Element count out of range");
        return count;
    }

    /// <summary>
    /// The oid is ignored, so each call returns a fresh instance that Populate then fills.
    /// </summary>
    public object Create(long oid)
    {
        return new AudioDeviceCommonConfigEdit();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        AudioDeviceCommonConfigEdit h = (AudioDeviceCommonConfigEdit)obj;
        int flex;
        // Each pass reads a flex-int tag, and a zero tag ends the record. The tag indexes props,
        // and that mapping's LocalId chooses the field, so wire numbers are translated through the
        // table.
        while ((flex = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[flex];
            switch(p.LocalId) {
                case 1:
                    h.ClearExternalVolumeControl = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 2:
                    h.ExternalVolumeControl = (ExternalVolumeControl)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    h.ClearExternalSourceControls = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4: {
                    // IList<ExternalSourceControl> (object array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.AddExternalSourceControls = new List<ExternalSourceControl>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        ExternalSourceControl __e = (ExternalSourceControl)_cx.GetObject(r, ref pos);
                        h.AddExternalSourceControls.Add(__e);
                    }
                    break;
                }
                // Same layout as case 4, but it fills the removal list.
                case 5: {
                    // IList<ExternalSourceControl> (object array)
                    int __c = RemotingUtils.ReadInteger(r, ref pos);
                    int __n = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
                    h.RemoveExternalSourceControls = new List<ExternalSourceControl>(__n);
                    for (int __i = 0; __i < __n; __i++)
                    {
                        ExternalSourceControl __e = (ExternalSourceControl)_cx.GetObject(r, ref pos);
                        h.RemoveExternalSourceControls.Add(__e);
                    }
                    break;
                }
                case 6:
                    h.OutputChannels = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    h.SwapRearAndSurroundChannels = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 8:
                    h.EnableStereoChannelMapping = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 9:
                    h.OutputMixing = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 10:
                    h.MQACapabilities = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 11:
                    h.EnableMQACoreDecoder = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 12:
                    h.ClearAutoSleepSeconds = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 13:
                    h.AutoSleepSeconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
            // For a LocalId this adapter does not know, the mapping skips the value, so the cursor
            // stays aligned for the next tag.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// Writes fields as tag/value pairs in local-id order 1 to 13. False booleans, null references
    /// and empty nullables are left out, so the reader keeps whatever the new instance already
    /// holds.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        AudioDeviceCommonConfigEdit h = (AudioDeviceCommonConfigEdit)obj;
        if(h.ClearExternalVolumeControl) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.ClearExternalVolumeControl, stream);
        }
        if(h.ExternalVolumeControl != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.ExternalVolumeControl, stream, false);
        }
        if(h.ClearExternalSourceControls) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.ClearExternalSourceControls, stream);
        }
        if(h.AddExternalSourceControls != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            // EndLengthPrefix runs after the last element, so the prefix covers the count and
            // every element.
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.AddExternalSourceControls.Count, stream);
            foreach (ExternalSourceControl __e in h.AddExternalSourceControls)
            {
                _cx.PutObject(__e, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.RemoveExternalSourceControls != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            int __prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.RemoveExternalSourceControls.Count, stream);
            foreach (ExternalSourceControl __e in h.RemoveExternalSourceControls)
            {
                _cx.PutObject(__e, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, __prefix);
        }
        if(h.OutputChannels != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(h.OutputChannels, stream);
        }
        if(h.SwapRearAndSurroundChannels.HasValue) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalBoolean(h.SwapRearAndSurroundChannels, stream);
        }
        if(h.EnableStereoChannelMapping.HasValue) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalBoolean(h.EnableStereoChannelMapping, stream);
        }
        if(h.OutputMixing != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(h.OutputMixing, stream);
        }
        if(h.MQACapabilities != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteString(h.MQACapabilities, stream);
        }
        if(h.EnableMQACoreDecoder.HasValue) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteOptionalBoolean(h.EnableMQACoreDecoder, stream);
        }
        if(h.ClearAutoSleepSeconds) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(h.ClearAutoSleepSeconds, stream);
        }
        if(h.AutoSleepSeconds.HasValue) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteOptionalInteger(h.AutoSleepSeconds, stream);
        }
        // This zero tag is what stops the read loop in Populate.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Methods cannot be called on this type: each call completes at once with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
