/*
 * Converts a FileSearchResult to and from the broker's tagged binary record, writing each set
 * field as a field id and value and ending with 0. The track and the file metadata are nested
 * objects that go through the remoting context, while the dates and path strings are written
 * directly. Serialize leaves out null references, an absent modification time and a default import
 * date, so Populate does not assign those on the receiver.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FileSearchResult_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_FileSearchResult_Adapter(IRemotingContext cx) { _cx = cx; }


    public object Create(long oid)
    {
        return new FileSearchResult();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var instance = (FileSearchResult)obj;

        while (true)
        {
            var fid = RemotingUtils.ReadFlexInt(r, ref pos);
            if (fid == 0) break;

            var m = props[fid];
            switch (m.LocalId)
            {
                case 1:
                    // The nested object comes back from the context and is cast to TrackLite; an
                    // object of another type throws InvalidCastException.
                    instance.Track = (TrackLite)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    // ModificationTime is read with the optional-date reader to match
                    // WriteOptionalDateTime in Serialize; ImportDate uses the plain reader to
                    // match WriteDateTime.
                    instance.ModificationTime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 3:
                    instance.ImportDate = RemotingUtils.ReadDateTime(r, ref pos);
                    break;
                case 4:
                    instance.UserVisiblePath = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    instance.UserVisibleDirectory = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    instance.FileMetadata = (FileMetadata)_cx.GetObject(r, ref pos);
                    break;
                default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var instance = (FileSearchResult)obj;
        if (instance.Track != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(instance.Track, stream, false);
        }
        if (instance.ModificationTime.HasValue) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalDateTime(instance.ModificationTime, stream);
        }
        // An ImportDate equal to default(DateTime) counts as unset and is not written.
        if (instance.ImportDate != default(DateTime)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDateTime(instance.ImportDate, stream);
        }
        if (instance.UserVisiblePath != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(instance.UserVisiblePath, stream);
        }
        if (instance.UserVisibleDirectory != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(instance.UserVisibleDirectory, stream);
        }
        if (instance.FileMetadata != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(instance.FileMetadata, stream, false);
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
    /// Every method call is answered with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
