/*
 * Converts a set of plain data types to and from a tagged byte stream, with one ITypeAdapter per
 * type. Each Serialize writes a flex-int field number and then the value for every field that is
 * non-null, non-zero or true, and closes with a 0 terminator. Each Populate reads key/value pairs
 * until that 0, looks each key up in the supplied PropertyMapping array and uses its LocalId to
 * pick the field; ids it does not know are skipped. Nested objects and lists go through the shared
 * IRemotingContext, which handles their own encoding. Bind and Unbind do nothing, and Call always
 * answers NotSupported, so these types carry data only.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System.IO;

namespace Zalsabex.Broker.Remote.Api {
  /// <summary>
  /// Adapter for SharingArtistContent, whose two string properties Header and Content travel under
  /// local ids 1 and 2.
  /// </summary>
  public class Eldelin_Broker_Api_SharingArtistContent_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SharingArtistContent_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    /// <summary>
    /// The oid is not consulted; the result is a fresh object with default property values, which
    /// Populate then fills from the stream.
    /// </summary>
    public object Create(long oid) {
      var p = new SharingArtistContent();
      return p;
    }

    /// <summary>
    /// Each key k read from the buffer indexes props, and props[k].LocalId, not k itself, selects
    /// the property. For example, if props[3].LocalId is 2, key 3 followed by a string sets
    /// Content. Properties absent from the stream keep their current values, and the initial flag
    /// is not read.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (SharingArtistContent)obj;
      int k;
      // The loop stops only on key 0, which Serialize writes last. A key at or beyond props.Length
      // throws IndexOutOfRangeException before any value is read.
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.Header = RemotingUtils.ReadString(r, ref pos); break;
          case 2: p.Content = RemotingUtils.ReadString(r, ref pos); break;  
          // For a LocalId with no matching property, Skip moves pos past that value, so the next
          // key is read from the right offset.
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// A null property is left out entirely, while an empty string is non-null and is still
    /// written.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (SharingArtistContent)obj;
      if(p.Header != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.Header, stream); }
      if(p.Content != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(p.Content, stream); }

      // Without this terminator, the reading loop in Populate would run on into whatever bytes
      // follow the object.
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// methodid and args are ignored, pos is not advanced, and the callback receives NotSupported
    /// straight away.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
  
  /// <summary>
  /// Adapter for SharingRelatedArtist, which pairs a nested PerformerBase object (id 1) with a
  /// Relationship string (id 2).
  /// </summary>
  public class Eldelin_Broker_Api_SharingRelatedArtist_Adapter : ITypeAdapter {

    /// <summary>
    /// Shared context that reads and writes the nested Performer object inline in the same buffer
    /// or stream.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SharingRelatedArtist_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new SharingRelatedArtist();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (SharingRelatedArtist)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          // GetObject decodes the nested object from the same buffer and advances pos past it. The
          // cast throws InvalidCastException if the decoded object is not a PerformerBase, while a
          // null result passes the cast unchanged.
          case 1: p.Performer = (PerformerBase)_cx.GetObject(r, ref pos); break;
          case 2: p.Relationship = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (SharingRelatedArtist)obj;
      // After key 1, the context writes the Performer into the same stream, so its bytes sit
      // between this key and the next one.
      if(p.Performer != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(p.Performer, stream, false); }
      if(p.Relationship != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(p.Relationship, stream); }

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
  
  /// <summary>
  /// Adapter for SharingQuote, holding the Quote text under id 1 and the Author under id 2.
  /// </summary>
  public class Eldelin_Broker_Api_SharingQuote_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SharingQuote_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new SharingQuote();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (SharingQuote)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.Quote = RemotingUtils.ReadString(r, ref pos); break;
          case 2: p.Author = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// Null Quote or Author values are omitted, so a reader cannot tell a null from a value that
    /// was never set.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (SharingQuote)obj;
      if(p.Quote != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.Quote, stream); }
      if(p.Author != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(p.Author, stream); }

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
  
  /// <summary>
  /// Adapter for GetEntriesOptions, a type that exchanges no properties.
  /// </summary>
  public class Eldelin_Broker_Api_GetEntriesOptions_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_GetEntriesOptions_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new GetEntriesOptions();
      return p;
    }

    /// <summary>
    /// No LocalId has a case, so every key in the stream goes to Skip and the object stays as
    /// created.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (GetEntriesOptions)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// The entire encoding is the 0 terminator on its own.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (GetEntriesOptions)obj;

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
  
  /// <summary>
  /// Adapter for GetDrivesOptions, carrying three boolean flags under ids 1 to 3.
  /// </summary>
  public class Eldelin_Broker_Api_GetDrivesOptions_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_GetDrivesOptions_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new GetDrivesOptions();
      return p;
    }

    /// <summary>
    /// Each flag is overwritten only when its key appears in the stream.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (GetDrivesOptions)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.EnableDropbox = RemotingUtils.ReadBoolean(r, ref pos); break;
          case 2: p.EnableShares = RemotingUtils.ReadBoolean(r, ref pos); break;
          case 3: p.EnableAttached = RemotingUtils.ReadBoolean(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// Only true flags are sent. For example, with only EnableShares set, the output is key 2,
    /// true, then 0. A false flag is never sent, so Populate leaves that property at whatever value
    /// the object already holds.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (GetDrivesOptions)obj;
      if(p.EnableDropbox) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteBoolean(p.EnableDropbox, stream); }
      if(p.EnableShares) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteBoolean(p.EnableShares, stream); }
      if(p.EnableAttached) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteBoolean(p.EnableAttached, stream); }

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
  
  /// <summary>
  /// Adapter for CIFSConfig, with NetworkPath, Username, Password and Workgroup strings under ids 1
  /// to 4.
  /// </summary>
  public class Eldelin_Broker_Api_CIFSConfig_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_CIFSConfig_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new CIFSConfig();
      return p;
    }

    /// <summary>
    /// Populate handles each key on its own, so it does not rely on the ascending order that
    /// Serialize happens to use.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (CIFSConfig)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.NetworkPath = RemotingUtils.ReadString(r, ref pos); break;
          case 2: p.Username = RemotingUtils.ReadString(r, ref pos); break;
          case 3: p.Password = RemotingUtils.ReadString(r, ref pos); break;
          case 4: p.Workgroup = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// Each non-null string is written as its id followed by the string, and null strings are
    /// dropped.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (CIFSConfig)obj;
      if(p.NetworkPath != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.NetworkPath, stream); }
      if(p.Username != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(p.Username, stream); }
      if(p.Password != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(p.Password, stream); }
      if(p.Workgroup != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(p.Workgroup, stream); }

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
  
  /// <summary>
  /// Adapter for CIFSShare, whose only exchanged property is ShareName under id 1.
  /// </summary>
  public class Eldelin_Broker_Api_CIFSShare_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_CIFSShare_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new CIFSShare();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (CIFSShare)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.ShareName = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// With ShareName null, the output is just the terminator.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (CIFSShare)obj;
      if(p.ShareName != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.ShareName, stream); }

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
  
  /// <summary>
  /// Adapter for ZenvenexSong, which exchanges only Title under id 1.
  /// </summary>
  public class Eldelin_Broker_Api_ZenvenexSong_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZenvenexSong_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new ZenvenexSong();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (ZenvenexSong)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.Title = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// A null Title yields an encoding that consists of the terminator alone.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (ZenvenexSong)obj;
      if(p.Title != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.Title, stream); }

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
  
  /// <summary>
  /// Adapter for ZenvenexVenue, with an integer Id under id 1 and a Name string under id 2.
  /// </summary>
  public class Eldelin_Broker_Api_ZenvenexVenue_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZenvenexVenue_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new ZenvenexVenue();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (ZenvenexVenue)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.Id = RemotingUtils.ReadInteger(r, ref pos); break;
          case 2: p.Name = RemotingUtils.ReadString(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// An Id of 0 is not written, so after a round trip a venue with Id 0 looks the same as one
    /// whose Id was never sent.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (ZenvenexVenue)obj;
      if(p.Id != 0) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteInteger(p.Id, stream); }
      if(p.Name != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(p.Name, stream); }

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
  
  /// <summary>
  /// Adapter for ZenvenexSearchResult, a Query string plus three DataList collections that are each
  /// encoded as nested objects through the context.
  /// </summary>
  public class Eldelin_Broker_Api_ZenvenexSearchResult_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZenvenexSearchResult_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new ZenvenexSearchResult();
      return p;
    }

    /// <summary>
    /// Each list is rebuilt by the context and cast to its element type. A stream object of another
    /// type throws InvalidCastException, so the sender and receiver must agree on the list types.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (ZenvenexSearchResult)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.Query = RemotingUtils.ReadString(r, ref pos); break;
          case 2: p.Albums = (DataList<AlbumLite>)_cx.GetObject(r, ref pos); break;
          case 3: p.Songs = (DataList<ZenvenexSong>)_cx.GetObject(r, ref pos); break;
          case 4: p.Venues = (DataList<ZenvenexVenue>)_cx.GetObject(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// Null lists are omitted, while empty lists are still written through PutObject.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (ZenvenexSearchResult)obj;
      if(p.Query != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.Query, stream); }
      if(p.Albums != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(p.Albums, stream, false); }
      if(p.Songs != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(p.Songs, stream, false); }
      if(p.Venues != null) { RemotingUtils.WriteFlexInt(4, stream); _cx.PutObject(p.Venues, stream, false); }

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
  
  /// <summary>
  /// Adapter for ZenvenexDecade, whose Years list is encoded inline rather than through the
  /// context.
  /// </summary>
  public class Eldelin_Broker_Api_ZenvenexDecade_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZenvenexDecade_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new ZenvenexDecade();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (ZenvenexDecade)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          case 1: p.DecadeText = RemotingUtils.ReadString(r, ref pos); break;
          // A block scope keeps n2, m2 and j2 local to this case.
          case 2: {
            // This discards the leading integer that sits ahead of the count; on the write side,
            // that slot is produced by BeginLengthPrefix.
            RemotingUtils.ReadInteger(r, ref pos);
            int n2 = RemotingUtils.ReadInteger(r, ref pos);
            // The initial capacity is bounded by the bytes left in the buffer and floored at 0.
            // For example, a count of 1,000,000 with 40 bytes remaining reserves 40 slots, and a
            // negative count reserves none.
            p.Years = new List<int>(System.Math.Max(0, System.Math.Min(n2, r.Length - pos)));
            // If n2 is zero or negative, the loop body never runs and Years ends up as an empty
            // list rather than null.
            for(int m2 = 0; m2 < n2; m2++) {
              int j2 = RemotingUtils.ReadInteger(r, ref pos);
              p.Years.Add(j2);
            }
            break;
          }  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// DecadeText is written like the other string properties, while Years, when non-null, goes
    /// into a length-prefixed block holding the count and then each year.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (ZenvenexDecade)obj;
      if(p.DecadeText != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(p.DecadeText, stream); }
      if(p.Years != null) { RemotingUtils.WriteFlexInt(2, stream); {
        // m2 marks where the prefix starts, and EndLengthPrefix uses it once the items are
        // written, so both calls must wrap the entire count-plus-items sequence.
        var m2 = RemotingUtils.BeginLengthPrefix(stream); 
        // The count has to come before the items, because Populate reads it to know how many
        // integers follow.
        RemotingUtils.WriteInteger(p.Years.Count, stream);
        foreach(var n2 in p.Years) RemotingUtils.WriteInteger(n2, stream);
        RemotingUtils.EndLengthPrefix(stream, m2); }
      }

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
  
  /// <summary>
  /// Adapter for ZenvenexArtist, carrying a long ArtistId, two integer counts, a name string and a
  /// nested PerformerLite.
  /// </summary>
  public class Eldelin_Broker_Api_ZenvenexArtist_Adapter : ITypeAdapter {

    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZenvenexArtist_Adapter(IRemotingContext cx) {
      _cx = cx;
    }

    public object Create(long oid) {
      var p = new ZenvenexArtist();
      return p;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var p = (ZenvenexArtist)obj;
      int k;
      while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var x = props[k];
        switch(x.LocalId) {
          // ArtistId is read with ReadLong to match the WriteLong call in Serialize. Reading it
          // with ReadInteger would misalign every key that follows.
          case 1: p.ArtistId = RemotingUtils.ReadLong(r, ref pos); break;
          case 2: p.NumShows = RemotingUtils.ReadInteger(r, ref pos); break;
          case 3: p.NumAlbums = RemotingUtils.ReadInteger(r, ref pos); break;
          case 4: p.ArtistName = RemotingUtils.ReadString(r, ref pos); break;
          // The nested Artist is decoded by the context, and the cast throws if the stream object
          // is not a PerformerLite.
          case 5: p.Artist = (PerformerLite)_cx.GetObject(r, ref pos); break;  
          default: x.Skip(r, ref pos); break;
        }
      }
    }

    /// <summary>
    /// ArtistId, NumShows and NumAlbums are skipped when they equal zero, and ArtistName and Artist
    /// are skipped when null. A receiver therefore sees zero counts only as missing keys.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      var p = (ZenvenexArtist)obj;
      if(p.ArtistId != 0L) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteLong(p.ArtistId, stream); }
      if(p.NumShows != 0) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteInteger(p.NumShows, stream); }
      if(p.NumAlbums != 0) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteInteger(p.NumAlbums, stream); }
      if(p.ArtistName != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(p.ArtistName, stream); }
      // Key 5 is followed by the nested Artist, written inline through the context.
      if(p.Artist != null) { RemotingUtils.WriteFlexInt(5, stream); _cx.PutObject(p.Artist, stream, false); }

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

}
