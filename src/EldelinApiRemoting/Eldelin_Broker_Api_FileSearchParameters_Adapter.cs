/*
 * Converts a FileSearchParameters between its object form and the broker's tagged binary record,
 * using the same field id, value and terminating 0 layout. Serialize omits a null text filter or
 * track list, a false flag and a zero range, so Populate leaves those properties unchanged on the
 * receiving object. The two track lists carry a length prefix, and their elements are encoded and
 * resolved through the remoting context.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FileSearchParameters_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_FileSearchParameters_Adapter(IRemotingContext cx) { _cx = cx; }


    public object Create(long oid)
    {
        return new FileSearchParameters();
    }

    /// <summary>
    /// Loops over field ids until 0. props maps each id to a LocalId, and any LocalId not handled
    /// here goes to the mapping's Skip so pos stays on the next field id.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var instance = (FileSearchParameters)obj;

        while (true)
        {
            var fid = RemotingUtils.ReadFlexInt(r, ref pos);
            if (fid == 0) break;

            var m = props[fid];
            switch (m.LocalId)
            {
                case 1:
                    instance.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    instance.TextFilterMatchesTags = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    instance.TextFilterMatchesMetadata = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    instance.TextFilterMatchesUserVisiblePath = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    // Discards the integer that comes before the count, then reads the count. Each
                    // element is resolved through the context and cast to TrackBase.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len0 = RemotingUtils.ReadInteger(r, ref pos);
                    instance.SameDirectoriesAsTracks = new List<TrackBase>(InitialCapacity(len0, r, pos));
                    for (var i0 = 0; i0 < len0; ++i0)
                    {
                        var o0 = (TrackBase)_cx.GetObject(r, ref pos);
                        instance.SameDirectoriesAsTracks.Add(o0);
                    }
                    break;
                case 6:
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len1 = RemotingUtils.ReadInteger(r, ref pos);
                    instance.SameImportDateAsTracks = new List<TrackBase>(InitialCapacity(len1, r, pos));
                    for (var i1 = 0; i1 < len1; ++i1)
                    {
                        var o1 = (TrackBase)_cx.GetObject(r, ref pos);
                        instance.SameImportDateAsTracks.Add(o1);
                    }
                    break;
                case 7:
                    // A plain integer field with no length prefix, unlike the lists.
                    instance.SameImportDateRangeSeconds = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Clamps the stated count to between 0 and the bytes left in r, so an oversized count cannot
    /// force a large allocation. For example, a count of 50 with 10 bytes left gives capacity 10.
    /// </summary>
    private static int InitialCapacity(int len, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(len, r.Length - pos));
    }

    /// <summary>
    /// Writes each present field as its id then its value, in ascending order, and ends with 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var instance = (FileSearchParameters)obj;
        if (instance.TextFilter != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(instance.TextFilter, stream);
        }
        if (instance.TextFilterMatchesTags) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(instance.TextFilterMatchesTags, stream);
        }
        if (instance.TextFilterMatchesMetadata) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(instance.TextFilterMatchesMetadata, stream);
        }
        if (instance.TextFilterMatchesUserVisiblePath) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(instance.TextFilterMatchesUserVisiblePath, stream);
        }
        if (instance.SameDirectoriesAsTracks != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            var lp0 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.SameDirectoriesAsTracks.Count, stream);
            foreach (var o0 in instance.SameDirectoriesAsTracks) _cx.PutObject(o0, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp0);
        }
        if (instance.SameImportDateAsTracks != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            var lp1 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.SameImportDateAsTracks.Count, stream);
            foreach (var o1 in instance.SameImportDateAsTracks) _cx.PutObject(o1, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp1);
        }
        // Zero is the default and is not written, so a receiver cannot tell a zero range from one
        // that was never sent.
        if (instance.SameImportDateRangeSeconds != default(Int32)) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(instance.SameImportDateRangeSeconds, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Rejects every method call with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
