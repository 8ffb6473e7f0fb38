/*
 * Converts an AutocompleteResult to and from a keyed binary record for a remoting context.
 * Serialize writes each field that differs from its default as a key number followed by its value,
 * and ends the record with key 0. Populate reads keys until it meets 0, looks each one up in the
 * props table and fills the matching field. Nested objects such as Performer or Genre are passed
 * to the shared context through PutObject and GetObject instead of being encoded here. Call
 * answers NotSupported for any method id.
 */
#pragma warning disable 162
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_AutocompleteResult_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_AutocompleteResult_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new AutocompleteResult();
  }
  /// <summary>
  /// A key read from r is an index into props, and the switch uses that mapping's LocalId rather
  /// than the key. The sender's key numbers can therefore differ from the case numbers if props
  /// translates them. A key below zero or past the end of the table throws InvalidDataException.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    AutocompleteResult x = (AutocompleteResult)obj;    
    int k; // property key
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      if (k < 0 || k >= props.Length) {
        throw new InvalidDataException("Property key out of range.");
      }
      PropertyMapping p = props[k];
      switch(p.LocalId) {
        case 1:  // PublicId
         x.PublicId = RemotingUtils.ReadString(r, ref pos);
         break;
        case 2:  // Score
         x.Score = RemotingUtils.ReadDouble(r, ref pos);
         break;
        case 3:  // Popularity
         x.Popularity = RemotingUtils.ReadDouble(r, ref pos);
         break;
        case 4:  // IsLocal
         x.IsLocal = RemotingUtils.ReadBoolean(r, ref pos);
         break;
        case 5:  // Queries
         // This integer is read and discarded. It sits where Serialize opens BeginLengthPrefix,
         // before the count. The elements are then read one at a time, so the byte length itself
         // is never needed.
         RemotingUtils.ReadInteger(r, ref pos);
         int __Queries_c = RemotingUtils.ReadInteger(r, ref pos); // collection count
         // The initial capacity is capped at the bytes left after pos. A count of 1,000,000 with
         // 40 bytes left reserves 40 slots. A negative count reserves 0, and the loop never runs.
         x.Queries = new System.Collections.Generic.List<System.String>(Math.Max(0, Math.Min(__Queries_c, r.Length - pos)));
         for (int index = 0; index < __Queries_c; index++)
         {
           string _val = RemotingUtils.ReadString(r, ref pos);
           x.Queries.Add(_val);
         }
         break;
        case 6:  // Performer
         x.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
         break;
        case 7:  // Album
         x.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
         break;
        case 8:  // Track
         x.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
         break;
        case 9:  // Work
         x.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
         break;
        case 10:  // Tag
         x.Tag = (Zalsabex.Broker.Api.Tag)_cx.GetObject(r, ref pos);
         break;
        case 11:  // Playlist
         x.Playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
         break;
        case 12:  // Genre
         x.Genre = (Zalsabex.Broker.Api.BrowserGenre)_cx.GetObject(r, ref pos);
         break;
        default:
         // A LocalId this adapter does not handle is stepped over through its mapping, so pos
         // stays aligned and later keys still decode.
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    AutocompleteResult x = (AutocompleteResult)obj;
    if (x.PublicId != null) { // test for default
      RemotingUtils.WriteFlexInt(1, stream); 
      RemotingUtils.WriteString(x.PublicId, stream);
    }
    // A zero score is treated as absent. Both 0.0 and -0.0 compare equal to the default and are
    // not written, while NaN compares unequal and is written.
    if (x.Score != default(double)) { // test for default
      RemotingUtils.WriteFlexInt(2, stream); 
      RemotingUtils.WriteDouble(x.Score, stream);
    }
    if (x.Popularity != default(double)) { // test for default
      RemotingUtils.WriteFlexInt(3, stream); 
      RemotingUtils.WriteDouble(x.Popularity, stream);
    }
    if (x.IsLocal != default(bool)) { // test for default
      RemotingUtils.WriteFlexInt(4, stream); 
      RemotingUtils.WriteBoolean(x.IsLocal, stream);
    }
    if (x.Queries != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      int __Queries_size = RemotingUtils.BeginLengthPrefix(stream); // length of collection in bytes
      RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)x.Queries).Count, stream);
      foreach (string _val in x.Queries) {
        RemotingUtils.WriteString(_val, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, __Queries_size);
    }
    if (x.Performer != null) {
      RemotingUtils.WriteFlexInt(6, stream);
      _cx.PutObject(x.Performer, stream, false);
    }
    if (x.Album != null) {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(x.Album, stream, false);
    }
    if (x.Track != null) {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(x.Track, stream, false);
    }
    if (x.Work != null) {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(x.Work, stream, false);
    }
    if (x.Tag != null) {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(x.Tag, stream, false);
    }
    if (x.Playlist != null) {
      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(x.Playlist, stream, false);
    }
    if (x.Genre != null) {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(x.Genre, stream, false);
    }
    // Key 0 ends the record and is the value that stops the while loop in Populate.
    RemotingUtils.WriteFlexInt(0, stream);
  }
  public void Bind(object obj) {
  }
  public void Unbind(object obj) {
  }
  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
    cb_result(Status.NotSupported);
  }
}
