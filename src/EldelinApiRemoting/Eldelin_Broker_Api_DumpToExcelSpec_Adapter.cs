/*
 * Converts a DumpToExcelSpec between its object form and a tagged binary record for the broker's
 * remoting layer. Serialize writes each field as a flex-int field id followed by its value and
 * ends the record with id 0. It skips lists that are null and flags that are false. Populate reads
 * the same kind of record and sends each id through the supplied property mappings until it meets
 * the 0. The four object lists and the language list carry a length prefix and a count, and each
 * object element goes through the remoting context to be encoded or resolved.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DumpToExcelSpec_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context that Populate and Serialize hand each nested track, album, performer or
    /// work element to.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DumpToExcelSpec_Adapter(IRemotingContext cx) { _cx = cx; }


    /// <summary>
    /// Ignores oid and returns a fresh instance; its properties stay as the constructor leaves them
    /// until Populate assigns them.
    /// </summary>
    public object Create(long oid)
    {
        return new DumpToExcelSpec();
    }

    /// <summary>
    /// Reads fields from r starting at pos and leaves pos just past the terminating 0. A field that
    /// is missing from the record is not touched. Serialize omits false flags and null lists, so
    /// those keep whatever value obj already had. The initial flag is not consulted.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var instance = (DumpToExcelSpec)obj;

        while (true)
        {
            var fid = RemotingUtils.ReadFlexInt(r, ref pos);
            if (fid == 0) break;

            // props translates the incoming field id into this type's LocalId; an id outside the
            // array throws IndexOutOfRangeException.
            var m = props[fid];
            switch (m.LocalId)
            {
                case 1:
                    // Steps over the integer written ahead of the count (Serialize opens a length
                    // prefix here), then reads the element count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len0 = RemotingUtils.ReadInteger(r, ref pos);
                    // InitialCapacity clamps the capacity, so a stated count larger than the bytes
                    // left does not preallocate a huge list; the list still grows if more elements
                    // arrive. A count of 0 or less gives an empty, non-null list.
                    instance.Tracks = new List<TrackBase>(InitialCapacity(len0, r, pos));
                    for (var i0 = 0; i0 < len0; ++i0)
                    {
                        var o0 = (TrackBase)_cx.GetObject(r, ref pos);
                        instance.Tracks.Add(o0);
                    }
                    break;
                case 2:
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len1 = RemotingUtils.ReadInteger(r, ref pos);
                    instance.Albums = new List<AlbumBase>(InitialCapacity(len1, r, pos));
                    for (var i1 = 0; i1 < len1; ++i1)
                    {
                        var o1 = (AlbumBase)_cx.GetObject(r, ref pos);
                        instance.Albums.Add(o1);
                    }
                    break;
                case 3:
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len2 = RemotingUtils.ReadInteger(r, ref pos);
                    instance.Performers = new List<PerformerBase>(InitialCapacity(len2, r, pos));
                    for (var i2 = 0; i2 < len2; ++i2)
                    {
                        var o2 = (PerformerBase)_cx.GetObject(r, ref pos);
                        instance.Performers.Add(o2);
                    }
                    break;
                case 4:
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len3 = RemotingUtils.ReadInteger(r, ref pos);
                    instance.Works = new List<WorkBase>(InitialCapacity(len3, r, pos));
                    for (var i3 = 0; i3 < len3; ++i3)
                    {
                        var o3 = (WorkBase)_cx.GetObject(r, ref pos);
                        instance.Works.Add(o3);
                    }
                    break;
                case 5:
                    instance.DumpAllTracks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    instance.DumpAllAlbums = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 7:
                    instance.DumpAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 8:
                    instance.DumpAllWorks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 9:
                    instance.DumpAll = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    instance.DumpAssociatedItems = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    instance.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12:
                    instance.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 13:
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len4 = RemotingUtils.ReadInteger(r, ref pos);
                    // Same layout as the object lists, but each element is a string read directly
                    // instead of being resolved through the context.
                    instance.LanguagePreferences = new List<string>(InitialCapacity(len4, r, pos));
                    for (var i4 = 0; i4 < len4; ++i4)
                    {
                        var s4 = RemotingUtils.ReadString(r, ref pos);
                        instance.LanguagePreferences.Add(s4);
                    }
                    break;
                case 14:
                    instance.PreserveOrder = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Fields whose LocalId is not handled here are consumed by the mapping's own Skip,
                // which keeps pos on the next field id.
                default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Returns len clamped to the range from 0 to the bytes remaining. Example: len 1,000,000 with
    /// r.Length 500 and pos 100 gives 400; len -3 gives 0; len 20 in the same buffer gives 20.
    /// </summary>
    private static int InitialCapacity(int len, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(len, r.Length - pos));
    }

    /// <summary>
    /// Writes fields in ascending id order, each as its id then its value, and only when the value
    /// is not null or false. The trailing 0 ends the record for Populate.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var instance = (DumpToExcelSpec)obj;
        if (instance.Tracks != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            // EndLengthPrefix closes the prefix opened as lp0, so the two calls must bracket the
            // count and every element of the list.
            var lp0 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.Tracks.Count, stream);
            foreach (var o0 in instance.Tracks) _cx.PutObject(o0, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp0);
        }
        if (instance.Albums != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            var lp1 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.Albums.Count, stream);
            foreach (var o1 in instance.Albums) _cx.PutObject(o1, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp1);
        }
        if (instance.Performers != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            var lp2 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.Performers.Count, stream);
            foreach (var o2 in instance.Performers) _cx.PutObject(o2, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp2);
        }
        if (instance.Works != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            var lp3 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.Works.Count, stream);
            foreach (var o3 in instance.Works) _cx.PutObject(o3, stream, false);
            RemotingUtils.EndLengthPrefix(stream, lp3);
        }
        // A true flag is written with its value; false is not written at all, so a reader sees
        // that field as absent.
        if (instance.DumpAllTracks) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(instance.DumpAllTracks, stream);
        }
        if (instance.DumpAllAlbums) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(instance.DumpAllAlbums, stream);
        }
        if (instance.DumpAllPerformers) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(instance.DumpAllPerformers, stream);
        }
        if (instance.DumpAllWorks) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(instance.DumpAllWorks, stream);
        }
        if (instance.DumpAll) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(instance.DumpAll, stream);
        }
        if (instance.DumpAssociatedItems) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(instance.DumpAssociatedItems, stream);
        }
        if (instance.OrderByLastFirstName) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(instance.OrderByLastFirstName, stream);
        }
        if (instance.OrderComposersByLastFirstName) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(instance.OrderComposersByLastFirstName, stream);
        }
        if (instance.LanguagePreferences != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            var lp4 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(instance.LanguagePreferences.Count, stream);
            foreach (var s4 in instance.LanguagePreferences) RemotingUtils.WriteString(s4, stream);
            RemotingUtils.EndLengthPrefix(stream, lp4);
        }
        if (instance.PreserveOrder) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(instance.PreserveOrder, stream);
        }
        // Terminator that Populate's fid == 0 check stops on; without it the reader would run on
        // into whatever bytes follow.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind keep no state for this type.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// No remote methods are exposed: every call, whatever its methodid, is answered with
    /// Status.NotSupported through cb_result.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
