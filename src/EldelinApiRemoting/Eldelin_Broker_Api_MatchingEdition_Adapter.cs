using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Zalsabex.Broker.Api.MatchingEdition
/// </summary>
public class Eldelin_Broker_Api_MatchingEdition_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_MatchingEdition_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.MatchingEdition();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.MatchingEdition hobj = (Zalsabex.Broker.Api.MatchingEdition)obj;
        int key;
        // Reads tagged fields until a zero tag, resolving each tag through props.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    hobj.AlbumEditionId = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 2:
                    hobj.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    // This first integer is the length prefix that Serialize reserves with
                    // BeginLengthPrefix; it is discarded here, and the element count follows it.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int __l1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // The count from the stream sizes the list, so an empty list reads back as an
                    // empty list, not as null.
                    hobj.Tracks = new List<Zalsabex.Broker.Api.TrackLite>(Math.Max(0, Math.Min(__l1, r.Length - pos)));
                    for (int i=0; i<__l1; i++) {
                        Zalsabex.Broker.Api.TrackLite _elem = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                        hobj.Tracks.Add(_elem);
                    }
                    break;
                case 4:
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int __l2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    hobj.Performers = new List<Zalsabex.Broker.Api.PerformerLite>(Math.Max(0, Math.Min(__l2, r.Length - pos)));
                    for (int i=0; i<__l2; i++) {
                        Zalsabex.Broker.Api.PerformerLite _elem = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                        hobj.Performers.Add(_elem);
                    }
                    break;
                case 5:
                    hobj.Confidence = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6:
                    // Discards the length prefix written around the custom date value.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // The release date is decoded by the custom value type, which must read
                    // exactly what WriteTo wrote.
                    hobj.ReleaseDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r, ref pos);
                    break;
                case 7:
                    hobj.ReleaseMediaFormat = (Zalsabex.Broker.Api.ReleaseMediaFormat?)Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 8:
                    hobj.ReleaseTitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9:
                    // Same layout as the other lists: first the length prefix, then the count,
                    // then each string.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int __l3 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    hobj.ReleaseLabels = new List<string>(Math.Max(0, Math.Min(__l3, r.Length - pos)));
                    for (int i=0; i<__l3; i++) {
                        string _elem = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        hobj.ReleaseLabels.Add(_elem);
                    }
                    break;
                default:
                    // Unknown fields are skipped with their mapping.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.MatchingEdition hobj = (Zalsabex.Broker.Api.MatchingEdition)obj;
        if (hobj.AlbumEditionId!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(hobj.AlbumEditionId, stream);
        }
        if (hobj.Album!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(hobj.Album, stream, false);
        }
        if (hobj.Tracks!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            // Reserves the length prefix; EndLengthPrefix fills it in after the body is written,
            // and the body is the count followed by the elements.
            int _l1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Tracks.Count, stream);
            foreach (Zalsabex.Broker.Api.TrackLite _elem in hobj.Tracks) {
                 _cx.PutObject(_elem, stream, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l1);
        }
        if (hobj.Performers!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            int _l2 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Performers.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite _elem in hobj.Performers) {
                 _cx.PutObject(_elem, stream, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l2);
        }
        // A zero confidence is not sent.
        if (hobj.Confidence!=0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Confidence, stream);
        }
        if (hobj.ReleaseDate!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            // The date is wrapped in a length prefix so the reader can step over it, and Populate
            // discards that prefix.
            int _l1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(hobj.ReleaseDate, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l1);
        }
        if (hobj.ReleaseMediaFormat!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            // The null check inside always passes here, because the enclosing if has already
            // tested it.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(((hobj.ReleaseMediaFormat != null) ? (int?)((int)hobj.ReleaseMediaFormat) : default(int?)), stream);
        }
        if (hobj.ReleaseTitle!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(hobj.ReleaseTitle, stream);
        }
        if (hobj.ReleaseLabels!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            // This reuses the name _l2 in a separate block; each Begin must pair with its own End.
            int _l2 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(hobj.ReleaseLabels.Count, stream);
            foreach (string _elem in hobj.ReleaseLabels) {
                 Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_elem, stream);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l2);
        }
        // The zero tag must close the record after all the fields.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
    }
    
    // The following features are not supported on this platform
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    
    public void Call(object obj, int methodid, byte[] args, ref int pos,
                     Base.ResultCallback<byte[]> cb_result) {
        // Remote calls always report NotSupported.
        cb_result(Base.Status.NotSupported);
    }
    
}
