/*
 * Converts a TopSearchResult to and from a keyed binary record for a remoting context. The record
 * carries an id, plain and nullable scores, a local flag, and up to eleven nested objects. The
 * objects come in two groups that share types: Artist/LibraryArtist, Album/LibraryAlbum and so on.
 * Serialize writes only fields that differ from their defaults, each behind its key number, and
 * ends with key 0. Populate reads keys until 0 and maps each through props to a field. All nested
 * objects are encoded and decoded by the shared context.
 */
#pragma warning disable 162
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_TopSearchResult_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_TopSearchResult_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new TopSearchResult();
  }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    TopSearchResult x = (TopSearchResult)obj;    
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
        case 4:  // LocalScore
         // LocalScore and StreamingScore use the optional double reader, unlike Score and
         // Popularity, so their absent state can be carried as null rather than 0.
         x.LocalScore = RemotingUtils.ReadOptionalDouble(r, ref pos);
         break;
        case 5:  // StreamingScore
         x.StreamingScore = RemotingUtils.ReadOptionalDouble(r, ref pos);
         break;
        case 6:  // IsLocal
         x.IsLocal = RemotingUtils.ReadBoolean(r, ref pos);
         break;
        case 7:  // Artist
         // Artist and LibraryArtist share the PerformerLite type and differ only by key (7 and
         // 14). The key alone decides which field receives the decoded object.
         x.Artist = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
         break;
        case 8:  // Album
         x.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
         break;
        case 9:  // Track
         x.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
         break;
        case 10:  // Work
         x.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
         break;
        case 11:  // Tag
         x.Tag = (Zalsabex.Broker.Api.Tag)_cx.GetObject(r, ref pos);
         break;
        case 12:  // Playlist
         x.Playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
         break;
        case 13:  // Genre
         x.Genre = (Zalsabex.Broker.Api.BrowserGenre)_cx.GetObject(r, ref pos);
         break;
        case 14:  // LibraryArtist
         x.LibraryArtist = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
         break;
        case 15:  // LibraryAlbum
         x.LibraryAlbum = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
         break;
        case 16:  // LibraryTrack
         x.LibraryTrack = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
         break;
        case 17:  // LibraryWork
         x.LibraryWork = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
         break;
        default:
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    TopSearchResult x = (TopSearchResult)obj;
    if (x.PublicId != null) { // test for default
      RemotingUtils.WriteFlexInt(1, stream); 
      RemotingUtils.WriteString(x.PublicId, stream);
    }
    // Score and Popularity are left out when they equal 0.0, so a reader sees a zero score as a
    // missing key.
    if (x.Score != default(double)) { // test for default
      RemotingUtils.WriteFlexInt(2, stream); 
      RemotingUtils.WriteDouble(x.Score, stream);
    }
    if (x.Popularity != default(double)) { // test for default
      RemotingUtils.WriteFlexInt(3, stream); 
      RemotingUtils.WriteDouble(x.Popularity, stream);
    }
    // Here the test is for null rather than zero. A LocalScore of 0.0 is still written, in
    // contrast to Score above.
    if (x.LocalScore != null) { // test for default
      RemotingUtils.WriteFlexInt(4, stream); 
      RemotingUtils.WriteOptionalDouble(x.LocalScore, stream);
    }
    if (x.StreamingScore != null) { // test for default
      RemotingUtils.WriteFlexInt(5, stream); 
      RemotingUtils.WriteOptionalDouble(x.StreamingScore, stream);
    }
    if (x.IsLocal != default(bool)) { // test for default
      RemotingUtils.WriteFlexInt(6, stream); 
      RemotingUtils.WriteBoolean(x.IsLocal, stream);
    }
    // Each nested object is sent only when non-null. The false argument is passed the same way for
    // every object here.
    if (x.Artist != null) {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(x.Artist, stream, false);
    }
    if (x.Album != null) {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(x.Album, stream, false);
    }
    if (x.Track != null) {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(x.Track, stream, false);
    }
    if (x.Work != null) {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(x.Work, stream, false);
    }
    if (x.Tag != null) {
      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(x.Tag, stream, false);
    }
    if (x.Playlist != null) {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(x.Playlist, stream, false);
    }
    if (x.Genre != null) {
      RemotingUtils.WriteFlexInt(13, stream);
      _cx.PutObject(x.Genre, stream, false);
    }
    if (x.LibraryArtist != null) {
      RemotingUtils.WriteFlexInt(14, stream);
      _cx.PutObject(x.LibraryArtist, stream, false);
    }
    if (x.LibraryAlbum != null) {
      RemotingUtils.WriteFlexInt(15, stream);
      _cx.PutObject(x.LibraryAlbum, stream, false);
    }
    if (x.LibraryTrack != null) {
      RemotingUtils.WriteFlexInt(16, stream);
      _cx.PutObject(x.LibraryTrack, stream, false);
    }
    if (x.LibraryWork != null) {
      RemotingUtils.WriteFlexInt(17, stream);
      _cx.PutObject(x.LibraryWork, stream, false);
    }
    // The terminating 0 lets Populate stop even when every optional field was omitted.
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
