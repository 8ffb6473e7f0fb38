/*
 * Converts thirteen data classes to and from a tagged binary form for the remoting layer, with one
 * ITypeAdapter per class. For each class, Create makes an empty instance, and Populate then fills
 * it by reading tag and value pairs until a zero tag. Serialize does the reverse: it writes a tag
 * and a value for each field that is not null or zero, then a zero. Nested objects and lists are
 * not encoded inline; they go through the shared IRemotingContext in _cx via GetObject and
 * PutObject. In every adapter, Bind and Unbind do nothing and Call answers NotSupported.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;



#pragma warning disable 1591
namespace Eldelin.Broker.Api.Home {
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedPerformer
  
  public class Eldelin_Broker_Api_FeaturedPerformer_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// The context passed in at construction. Every nested object or list field goes through it in
    /// both directions, so the adapter never writes those values itself.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedPerformer_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    /// <summary>
    /// Ignores oid and returns a blank instance with every field at its default. Populate fills it
    /// afterwards, and any field absent from the stream keeps that default.
    /// </summary>
    public object Create(long oid) {
      return new FeaturedPerformer();
    }
  
    /// <summary>
    /// Reads fields from r starting at pos and leaves pos just past the closing zero tag, so a
    /// caller can go on decoding whatever follows. Only fields present in the stream are assigned;
    /// every other field of obj keeps its current value, so calling this on an already filled
    /// object updates it rather than resetting it.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      // Each tag is a flex-encoded integer, and zero ends the field list, matching the final
      // WriteFlexInt(0) in Serialize. An empty record is just that single zero.
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        // The tag is an index into props, not the field number itself; the mapping's LocalId picks
        // the field. k must lie within props, or the array access throws.
        var mapping = props[k];
        // Example: a stream that decodes as tag 3, a string, then tag 0. If props[3] has LocalId
        // 3, the string goes into ClassicalBiography, and the zero then stops the loop.
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedPerformer)obj).Performer = (PerformerLite)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((FeaturedPerformer)obj).Biography = RemotingUtils.ReadString(r, ref pos);
            break;
          case 3:
            ((FeaturedPerformer)obj).ClassicalBiography = RemotingUtils.ReadString(r, ref pos);
            break;
          default:
            // A mapping this adapter does not recognise is stepped over by its own Skip, which
            // moves pos past the value so the next tag is read from the right place.
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Writes the local field numbers 1 to 3 directly as tags, each before its value, and only for
    /// non-null fields. A null field therefore reads back exactly like a field that was never sent.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedPerformer)obj).Performer != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        // The performer is passed to the context to encode, not written inline here.
        _cx.PutObject(((FeaturedPerformer)obj).Performer, stream, false);
      }
      if (((FeaturedPerformer)obj).Biography != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteString(((FeaturedPerformer)obj).Biography, stream);
      }
      if (((FeaturedPerformer)obj).ClassicalBiography != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteString(((FeaturedPerformer)obj).ClassicalBiography, stream);
      }
      // Terminating zero tag that ends Populate's loop; without it a reader would run on into the
      // bytes that follow.
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    /// <summary>
    /// Bind and Unbind are empty, so attaching or detaching an instance leaves it unchanged.
    /// </summary>
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    /// <summary>
    /// Every method id is refused: args is not read, and the callback is invoked once, before
    /// returning, with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedAlbum
  
  public class Eldelin_Broker_Api_FeaturedAlbum_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedAlbum_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedAlbum();
    }
  
    /// <summary>
    /// Recognises LocalId 1, the nested Album object, and LocalId 2, the Review string; anything
    /// else is skipped.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedAlbum)obj).Album = (AlbumLite)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((FeaturedAlbum)obj).Review = RemotingUtils.ReadString(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Example: with Album null and Review set, the output is tag 2, the string, then tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedAlbum)obj).Album != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((FeaturedAlbum)obj).Album, stream, false);
      }
      if (((FeaturedAlbum)obj).Review != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteString(((FeaturedAlbum)obj).Review, stream);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    /// <summary>
    /// No remote calls exist on this type; the answer is NotSupported whatever methodid is.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedGenre
  
  public class Eldelin_Broker_Api_FeaturedGenre_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedGenre_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedGenre();
    }
  
    /// <summary>
    /// Both recognised fields are nested objects, so every value here is decoded by the context
    /// rather than by RemotingUtils.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedGenre)obj).Genre = (GenreLite)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((FeaturedGenre)obj).Image = (Image)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Both fields go through _cx.PutObject. An instance with both fields null serialises to the
    /// single zero tag.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedGenre)obj).Genre != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((FeaturedGenre)obj).Genre, stream, false);
      }
      if (((FeaturedGenre)obj).Image != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((FeaturedGenre)obj).Image, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedTrack
  
  public class Eldelin_Broker_Api_FeaturedTrack_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedTrack_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedTrack();
    }
  
    /// <summary>
    /// Only LocalId 1 is recognised. A stream carrying further fields still decodes, because each
    /// unknown one is skipped by its mapping.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedTrack)obj).Track = (TrackLite)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// One optional field: when Track is null, the record is only the zero tag.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedTrack)obj).Track != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((FeaturedTrack)obj).Track, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    /// <summary>
    /// Always NotSupported, like the other adapters here.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedLabelDecade
  
  public class Eldelin_Broker_Api_FeaturedLabelDecade_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedLabelDecade_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedLabelDecade();
    }
  
    /// <summary>
    /// Mixes a string, an integer and a nested object in one record. Tags can arrive in any order,
    /// because each is dispatched on its own.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedLabelDecade)obj).Label = RemotingUtils.ReadString(r, ref pos);
            break;
          case 2:
            ((FeaturedLabelDecade)obj).Decade = RemotingUtils.ReadInteger(r, ref pos);
            break;
          case 3:
            ((FeaturedLabelDecade)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedLabelDecade)obj).Label != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteString(((FeaturedLabelDecade)obj).Label, stream);
      }
      // Decade is written only when it is not zero, so a zero decade is never sent. The receiver
      // sees the field as absent and keeps its existing value, which is 0 on a fresh object from
      // Create.
      if (((FeaturedLabelDecade)obj).Decade != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteInteger(((FeaturedLabelDecade)obj).Decade, stream);
      }
      if (((FeaturedLabelDecade)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        // The nested album is handed to the context, which writes it in place within this record.
        _cx.PutObject(((FeaturedLabelDecade)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedStyleDecade
  
  public class Eldelin_Broker_Api_FeaturedStyleDecade_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedStyleDecade_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedStyleDecade();
    }
  
    /// <summary>
    /// Holds two nested objects and an integer. Populate fills them in whatever order their tags
    /// appear.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedStyleDecade)obj).FeaturedGenre = (FeaturedGenre)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((FeaturedStyleDecade)obj).Decade = RemotingUtils.ReadInteger(r, ref pos);
            break;
          case 3:
            ((FeaturedStyleDecade)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Fields are written in LocalId order 1, 2, 3, although Populate accepts any order.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedStyleDecade)obj).FeaturedGenre != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((FeaturedStyleDecade)obj).FeaturedGenre, stream, false);
      }
      // A zero Decade is left out, so it cannot overwrite a non-zero value on an object that
      // already exists.
      if (((FeaturedStyleDecade)obj).Decade != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteInteger(((FeaturedStyleDecade)obj).Decade, stream);
      }
      if (((FeaturedStyleDecade)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        _cx.PutObject(((FeaturedStyleDecade)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedLabel
  
  public class Eldelin_Broker_Api_FeaturedLabel_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedLabel_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedLabel();
    }
  
    /// <summary>
    /// LocalId 1 is the Label string and LocalId 2 the nested FeaturedAlbum.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedLabel)obj).Label = RemotingUtils.ReadString(r, ref pos);
            break;
          case 2:
            ((FeaturedLabel)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Example: with Label set and FeaturedAlbum null, the output is tag 1, the string, then tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedLabel)obj).Label != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteString(((FeaturedLabel)obj).Label, stream);
      }
      if (((FeaturedLabel)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((FeaturedLabel)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedStyle
  
  public class Eldelin_Broker_Api_FeaturedStyle_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedStyle_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedStyle();
    }
  
    /// <summary>
    /// Both fields are nested featured objects, each decoded and cast separately through the
    /// context.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedStyle)obj).FeaturedGenre = (FeaturedGenre)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((FeaturedStyle)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Each non-null field is written as its tag followed by the context's encoding of the object.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedStyle)obj).FeaturedGenre != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((FeaturedStyle)obj).FeaturedGenre, stream, false);
      }
      if (((FeaturedStyle)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((FeaturedStyle)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FeaturedDecade
  
  public class Eldelin_Broker_Api_FeaturedDecade_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FeaturedDecade_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FeaturedDecade();
    }
  
    /// <summary>
    /// Here the integer field has LocalId 1 and the album LocalId 2, so the tag numbers differ from
    /// FeaturedLabelDecade's for the same kinds of fields.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FeaturedDecade)obj).Decade = RemotingUtils.ReadInteger(r, ref pos);
            break;
          case 2:
            ((FeaturedDecade)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// Example: with Decade 1990 and no album, the output is tag 1, the integer 1990, then tag 0.
    /// With Decade 0 and no album, only the zero is written.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FeaturedDecade)obj).Decade != 0) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteInteger(((FeaturedDecade)obj).Decade, stream);
      }
      if (((FeaturedDecade)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((FeaturedDecade)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.FromMuchPlayedStyle
  
  public class Eldelin_Broker_Api_FromMuchPlayedStyle_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_FromMuchPlayedStyle_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new FromMuchPlayedStyle();
    }
  
    /// <summary>
    /// Reads the Style string under LocalId 1 and the nested album under LocalId 2.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((FromMuchPlayedStyle)obj).Style = RemotingUtils.ReadString(r, ref pos);
            break;
          case 2:
            ((FromMuchPlayedStyle)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    /// <summary>
    /// A null Style is omitted. An empty string is not null, so it is still written.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((FromMuchPlayedStyle)obj).Style != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteString(((FromMuchPlayedStyle)obj).Style, stream);
      }
      if (((FromMuchPlayedStyle)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((FromMuchPlayedStyle)obj).FeaturedAlbum, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.AlbumReleaseInThePast
  
  public class Eldelin_Broker_Api_AlbumReleaseInThePast_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_AlbumReleaseInThePast_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new AlbumReleaseInThePast();
    }
  
    /// <summary>
    /// The record carries an enum value alongside a nested album.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((AlbumReleaseInThePast)obj).FeaturedAlbum = (FeaturedAlbum)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((AlbumReleaseInThePast)obj).Period = (AlbumReleaseInThePastPeriod)(RemotingUtils.ReadInteger(r, ref pos));
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((AlbumReleaseInThePast)obj).FeaturedAlbum != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((AlbumReleaseInThePast)obj).FeaturedAlbum, stream, false);
      }
      // The enum is compared through its integer value. Whichever member has the value 0 is never
      // written and reads back only as an absent field. For example, a Period of 2 gives tag 2,
      // the integer 2, then tag 0, while a Period of 0 gives only the zero.
      if ((int)((AlbumReleaseInThePast)obj).Period != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteInteger((int)((AlbumReleaseInThePast)obj).Period, stream);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.TrackCollaboration
  
  public class Eldelin_Broker_Api_TrackCollaboration_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_TrackCollaboration_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new TrackCollaboration();
    }
  
    /// <summary>
    /// Reads a nested FeaturedTrack and a whole list of performers, both through the context.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((TrackCollaboration)obj).FeaturedTrack = (FeaturedTrack)_cx.GetObject(r, ref pos);
            break;
          case 2:
            ((TrackCollaboration)obj).Performers = (DataList<PerformerLite>)_cx.GetObject(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    public void Serialize(object obj, System.IO.Stream stream) {
      if (((TrackCollaboration)obj).FeaturedTrack != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(((TrackCollaboration)obj).FeaturedTrack, stream, false);
      }
      // Only null is left out, so an empty list is still passed to the context and sent.
      if (((TrackCollaboration)obj).Performers != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(((TrackCollaboration)obj).Performers, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
  
  ////////////////////////////////
  // Eldelin.Broker.Api.GetHomeDataParameters
  
  public class Eldelin_Broker_Api_GetHomeDataParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_GetHomeDataParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new GetHomeDataParameters();
    }
  
    /// <summary>
    /// LocalId 1 reads ProfileId with ReadSooid and LocalId 2 reads MaxCount as an integer.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      int k;
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var mapping = props[k];
        switch (mapping.LocalId) {
          case 1:
            ((GetHomeDataParameters)obj).ProfileId = RemotingUtils.ReadSooid(r, ref pos);
            break;
          case 2:
            ((GetHomeDataParameters)obj).MaxCount = RemotingUtils.ReadInteger(r, ref pos);
            break;
          default:
            mapping.Skip(r, ref pos);
            break;
        }}
    }
  
    public void Serialize(object obj, System.IO.Stream stream) {
      // ProfileId is compared with default(Sooid), so a default value is never written and reads
      // back as whatever the target already holds.
      if (((GetHomeDataParameters)obj).ProfileId != default(Sooid)) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteSooid(((GetHomeDataParameters)obj).ProfileId, stream);
      }
      // A MaxCount of 0 is treated as absent and left out of the stream, just like the other
      // zero-valued integer fields.
      if (((GetHomeDataParameters)obj).MaxCount != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteInteger(((GetHomeDataParameters)obj).MaxCount, stream);
      }
      RemotingUtils.WriteFlexInt(0, stream);
    }
  
    public void Bind(object obj) {
    }
  
    public void Unbind(object obj) {
    }
  
    /// <summary>
    /// Like every adapter here, Call does not dispatch on methodid and reports NotSupported through
    /// the callback.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      cb_result(Base.Status.NotSupported);
    }
  }
}
#pragma warning restore 1591
