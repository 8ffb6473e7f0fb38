/*
 * Four adapters turn edit-related API objects into a tagged binary stream and back for the
 * remoting layer. Each Populate reads a flex-int tag, uses it as an index into the supplied
 * PropertyMapping array, picks the target field by that mapping's LocalId, and stops when it reads
 * tag 0. Serialize is the mirror image: it writes a tag and then the value for each field that
 * holds a non-default value, and closes with a single 0. Nested objects pass through the shared
 * IRemotingContext, while plain longs, ints and booleans go straight through RemotingUtils.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
/// <summary>
/// Maps AlbumEditInfo, whose 29 properties are all objects, so every value is read with GetObject
/// and written with PutObject. The LocalId numbers 1 to 29 used by Populate are the same numbers
/// Serialize writes as tags.
/// </summary>
public class Eldelin_Broker_Api_AlbumEditInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
  /// <summary>
  /// The context is the only state an adapter holds; it resolves and emits nested objects, so one
  /// adapter instance must be used with the context it was built with.
  /// </summary>
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_AlbumEditInfo_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx ) { _cx = cx; }
  /// <summary>
  /// The oid argument is ignored: every call returns a fresh AlbumEditInfo, and any property
  /// Populate does not touch keeps its constructor default.
  /// </summary>
  public object Create ( long oid ) { return new Zalsabex.Broker.Api.AlbumEditInfo(); }
  /// <summary>
  /// The initial flag is not used here, so the first population and later updates are decoded the
  /// same way.
  /// </summary>
  public void Populate ( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Zalsabex.Broker.Api.AlbumEditInfo)obj;
    int k;
    // Tag 0 ends the property list, which is why no property is given id 0. An empty property list
    // is just a lone 0 and leaves the object unchanged.
    while ((k = RemotingUtils.ReadFlexInt( r, ref pos )) != 0) {
      // The wire tag is not compared with the case labels directly; props translates it, so both
      // sides' numbering only has to agree through this table. A tag at or beyond props.Length
      // throws IndexOutOfRangeException instead of being skipped.
      var p = props[k];
      // Properties can arrive in any order. If the same property appears twice, the later value
      // overwrites the earlier one.
      switch (p.LocalId) {
      // The cast must match the runtime type GetObject returns, or it throws InvalidCastException.
      // A null result is stored as null.
      case 1: h.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject( r, ref pos ); break;
      case 2: h.MetadataAlbumId = (Zalsabex.Broker.Api.EditOptionalValInfo<long>)_cx.GetObject( r, ref pos ); break;
      case 3: h.Title = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 4: h.OriginalReleaseDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      case 5: h.RecordingStartDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      case 6: h.RecordingEndDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      case 7: h.ReleaseDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      case 8: h.MainPerformers = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject( r, ref pos ); break;
      case 9: h.PerformedBy = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 10: h.Credits = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Credit>)_cx.GetObject( r, ref pos ); break;
      case 11: h.ContainsExplicitContent = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 12: h.IsCompilation = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 13: h.IsLive = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 14: h.IsBootleg = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 15: h.IsPick = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 16: h.Type = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.AlbumType>)_cx.GetObject( r, ref pos ); break;
      case 17: h.Rating = (Zalsabex.Broker.Api.EditOptionalValInfo<int>)_cx.GetObject( r, ref pos ); break;
      case 18: h.Genres = (Zalsabex.Broker.Api.EditListInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 19: h.Labels = (Zalsabex.Broker.Api.EditListInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 20: h.Images = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Image>)_cx.GetObject( r, ref pos ); break;
      case 21: h.MainImage = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Image>)_cx.GetObject( r, ref pos ); break;
      case 22: h.Relationships = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.AlbumRelationship>)_cx.GetObject( r, ref pos ); break;
      case 23: h.IsUserHidden = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject( r, ref pos ); break;
      case 24: h.Version = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 25: h.DuplicateOf = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject( r, ref pos ); break;
      case 26: h.Country = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 27: h.CatalogNumber = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 28: h.ProductCode = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject( r, ref pos ); break;
      case 29: h.PerformanceGrouping = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceGrouping>)_cx.GetObject( r, ref pos ); break;
      // For an unrecognised LocalId, Skip moves pos past the encoded value so the next tag is read
      // at the correct offset. Without it, the loop would read value bytes as a tag.
      default: p.Skip( r, ref pos ); break;
      }
    }
  }
  /// <summary>
  /// Null properties are left out entirely, so a reader cannot tell an explicit null from a field
  /// that was never sent. Tags go out in ascending order, but Populate does not depend on that
  /// order.
  /// </summary>
  public void Serialize ( object obj, Stream stream ) {
    var h = (Zalsabex.Broker.Api.AlbumEditInfo)obj;
    // The tag must come before its value because Populate reads the tag first to decide how to
    // decode what follows.
    if (h.Album != null) { RemotingUtils.WriteFlexInt( 1, stream ); _cx.PutObject( h.Album, stream, false ); }
    if (h.MetadataAlbumId != null) { RemotingUtils.WriteFlexInt( 2, stream ); _cx.PutObject( h.MetadataAlbumId, stream, false ); }
    if (h.Title != null) { RemotingUtils.WriteFlexInt( 3, stream ); _cx.PutObject( h.Title, stream, false ); }
    if (h.OriginalReleaseDate != null) { RemotingUtils.WriteFlexInt( 4, stream ); _cx.PutObject( h.OriginalReleaseDate, stream, false ); }
    if (h.RecordingStartDate != null) { RemotingUtils.WriteFlexInt( 5, stream ); _cx.PutObject( h.RecordingStartDate, stream, false ); }
    if (h.RecordingEndDate != null) { RemotingUtils.WriteFlexInt( 6, stream ); _cx.PutObject( h.RecordingEndDate, stream, false ); }
    if (h.ReleaseDate != null) { RemotingUtils.WriteFlexInt( 7, stream ); _cx.PutObject( h.ReleaseDate, stream, false ); }
    if (h.MainPerformers != null) { RemotingUtils.WriteFlexInt( 8, stream ); _cx.PutObject( h.MainPerformers, stream, false ); }
    if (h.PerformedBy != null) { RemotingUtils.WriteFlexInt( 9, stream ); _cx.PutObject( h.PerformedBy, stream, false ); }
    if (h.Credits != null) { RemotingUtils.WriteFlexInt( 10, stream ); _cx.PutObject( h.Credits, stream, false ); }
    if (h.ContainsExplicitContent != null) { RemotingUtils.WriteFlexInt( 11, stream ); _cx.PutObject( h.ContainsExplicitContent, stream, false ); }
    if (h.IsCompilation != null) { RemotingUtils.WriteFlexInt( 12, stream ); _cx.PutObject( h.IsCompilation, stream, false ); }
    if (h.IsLive != null) { RemotingUtils.WriteFlexInt( 13, stream ); _cx.PutObject( h.IsLive, stream, false ); }
    if (h.IsBootleg != null) { RemotingUtils.WriteFlexInt( 14, stream ); _cx.PutObject( h.IsBootleg, stream, false ); }
    if (h.IsPick != null) { RemotingUtils.WriteFlexInt( 15, stream ); _cx.PutObject( h.IsPick, stream, false ); }
    if (h.Type != null) { RemotingUtils.WriteFlexInt( 16, stream ); _cx.PutObject( h.Type, stream, false ); }
    if (h.Rating != null) { RemotingUtils.WriteFlexInt( 17, stream ); _cx.PutObject( h.Rating, stream, false ); }
    if (h.Genres != null) { RemotingUtils.WriteFlexInt( 18, stream ); _cx.PutObject( h.Genres, stream, false ); }
    if (h.Labels != null) { RemotingUtils.WriteFlexInt( 19, stream ); _cx.PutObject( h.Labels, stream, false ); }
    if (h.Images != null) { RemotingUtils.WriteFlexInt( 20, stream ); _cx.PutObject( h.Images, stream, false ); }
    if (h.MainImage != null) { RemotingUtils.WriteFlexInt( 21, stream ); _cx.PutObject( h.MainImage, stream, false ); }
    if (h.Relationships != null) { RemotingUtils.WriteFlexInt( 22, stream ); _cx.PutObject( h.Relationships, stream, false ); }
    if (h.IsUserHidden != null) { RemotingUtils.WriteFlexInt( 23, stream ); _cx.PutObject( h.IsUserHidden, stream, false ); }
    if (h.Version != null) { RemotingUtils.WriteFlexInt( 24, stream ); _cx.PutObject( h.Version, stream, false ); }
    if (h.DuplicateOf != null) { RemotingUtils.WriteFlexInt( 25, stream ); _cx.PutObject( h.DuplicateOf, stream, false ); }
    if (h.Country != null) { RemotingUtils.WriteFlexInt( 26, stream ); _cx.PutObject( h.Country, stream, false ); }
    if (h.CatalogNumber != null) { RemotingUtils.WriteFlexInt( 27, stream ); _cx.PutObject( h.CatalogNumber, stream, false ); }
    if (h.ProductCode != null) { RemotingUtils.WriteFlexInt( 28, stream ); _cx.PutObject( h.ProductCode, stream, false ); }
    if (h.PerformanceGrouping != null) { RemotingUtils.WriteFlexInt( 29, stream ); _cx.PutObject( h.PerformanceGrouping, stream, false ); }
    // The closing 0 is required. Without it, Populate's loop would keep reading whatever bytes
    // come next as further tags.
    RemotingUtils.WriteFlexInt( 0, stream );
  }
  /// <summary>
  /// Bind and Unbind do nothing, so these objects hold no link back to the context after they are
  /// decoded.
  /// </summary>
  public void Bind( object obj ) {}
  public void Unbind( object obj ) {}
  /// <summary>
  /// Every remote method call is answered at once with NotSupported, and args and pos are left
  /// unread.
  /// </summary>
  public void Call( object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result ) { cb_result(Base.Status.NotSupported); }
}
/// <summary>
/// Maps AlbumRelationshipEdit, whose two fields are primitives, so values are read and written
/// inline without the context.
/// </summary>
public class Eldelin_Broker_Api_AlbumRelationshipEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_AlbumRelationshipEdit_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx ) { _cx = cx; }
  public object Create ( long oid ) { return new Zalsabex.Broker.Api.AlbumRelationshipEdit(); }
  public void Populate ( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Zalsabex.Broker.Api.AlbumRelationshipEdit)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt( r, ref pos )) != 0) {
      var p = props[k];
      switch (p.LocalId) {
      // Album is a raw long here, not an object reference, so it uses ReadLong instead of
      // GetObject.
      case 1: h.Album = RemotingUtils.ReadLong( r, ref pos ); break;
      // The int on the wire is cast to the enum without a range check, so an undefined number is
      // stored as that raw value.
      case 2: h.RelationshipType = (Zalsabex.Broker.Api.AlbumRelationshipType)RemotingUtils.ReadInteger( r, ref pos ); break;
      default: p.Skip( r, ref pos ); break;
      }
    }
  }
  /// <summary>
  /// A zero Album or a zero RelationshipType is never written. A reader that receives neither tag
  /// keeps whatever those fields already hold.
  /// </summary>
  public void Serialize ( object obj, Stream stream ) {
    var h = (Zalsabex.Broker.Api.AlbumRelationshipEdit)obj;
    if (h.Album != 0L) { RemotingUtils.WriteFlexInt( 1, stream ); RemotingUtils.WriteLong( h.Album, stream ); }
    // Going through int and then uint is only a zero test. A negative value such as -1 becomes
    // 4294967295 and is still written; only 0 is omitted.
    if ((uint)(int)h.RelationshipType != 0) { RemotingUtils.WriteFlexInt( 2, stream ); RemotingUtils.WriteInteger( (int)h.RelationshipType, stream ); }
    RemotingUtils.WriteFlexInt( 0, stream );
  }
  public void Bind( object obj ) {}
  public void Unbind( object obj ) {}
  public void Call( object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result ) { cb_result(Base.Status.NotSupported); }
}
/// <summary>
/// Maps AlbumRelationship. It is the same as the edit form except that Album is an AlbumLite object
/// sent through the context rather than a long id.
/// </summary>
public class Eldelin_Broker_Api_AlbumRelationship_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_AlbumRelationship_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx ) { _cx = cx; }
  public object Create ( long oid ) { return new Zalsabex.Broker.Api.AlbumRelationship(); }
  public void Populate ( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Zalsabex.Broker.Api.AlbumRelationship)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt( r, ref pos )) != 0) {
      var p = props[k];
      switch (p.LocalId) {
      // Because this reads through GetObject, this tag's value bytes are laid out differently from
      // tag 1 in the AlbumRelationshipEdit adapter, even though the LocalId is the same.
      case 1: h.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject( r, ref pos ); break;
      case 2: h.RelationshipType = (Zalsabex.Broker.Api.AlbumRelationshipType)RemotingUtils.ReadInteger( r, ref pos ); break;
      default: p.Skip( r, ref pos ); break;
      }
    }
  }
  public void Serialize ( object obj, Stream stream ) {
    var h = (Zalsabex.Broker.Api.AlbumRelationship)obj;
    if (h.Album != null) { RemotingUtils.WriteFlexInt( 1, stream ); _cx.PutObject( h.Album, stream, false ); }
    // The same zero test as the edit adapter applies, so an enum value of 0 is never sent.
    if ((uint)(int)h.RelationshipType != 0) { RemotingUtils.WriteFlexInt( 2, stream ); RemotingUtils.WriteInteger( (int)h.RelationshipType, stream ); }
    RemotingUtils.WriteFlexInt( 0, stream );
  }
  public void Bind( object obj ) {}
  public void Unbind( object obj ) {}
  public void Call( object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result ) { cb_result(Base.Status.NotSupported); }
}
/// <summary>
/// Maps TrackEdit, which mixes inline primitives (an optional long, a long and three booleans) with
/// edit wrapper objects sent through the context. The wrapper types here are EditRequiredVal,
/// EditOptionalVal, EditRequiredRef, EditOptionalRef and EditList, not the Info types used for
/// albums.
/// </summary>
public class Eldelin_Broker_Api_TrackEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_TrackEdit_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx ) { _cx = cx; }
  public object Create ( long oid ) { return new Zalsabex.Broker.Api.TrackEdit(); }
  public void Populate ( Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Zalsabex.Broker.Api.TrackEdit)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt( r, ref pos )) != 0) {
      var p = props[k];
      switch (p.LocalId) {
      // TracksFromAlbumId is an optional long, and its optional encoding is read with the matching
      // ReadOptionalLong.
      case 1: h.TracksFromAlbumId = RemotingUtils.ReadOptionalLong( r, ref pos ); break;
      // A TrackId of 0 is never written, so an absent tag 2 leaves TrackId as it was.
      case 2: h.TrackId = RemotingUtils.ReadLong( r, ref pos ); break;
      // Each cast names the exact generic wrapper expected. A value encoded as a different
      // wrapper, for example EditOptionalVal<long> where EditRequiredVal<long> is expected, fails
      // with InvalidCastException.
      case 3: h.AlbumId = (Zalsabex.Broker.Api.EditRequiredVal<long>)_cx.GetObject( r, ref pos ); break;
      case 4: h.MetadataTrackId = (Zalsabex.Broker.Api.EditOptionalVal<long>)_cx.GetObject( r, ref pos ); break;
      case 5: h.Performance = (Zalsabex.Broker.Api.EditOptionalVal<long>)_cx.GetObject( r, ref pos ); break;
      case 6: h.Title = (Zalsabex.Broker.Api.EditRequiredRef<string>)_cx.GetObject( r, ref pos ); break;
      case 7: h.TrackNumber = (Zalsabex.Broker.Api.EditRequiredVal<int>)_cx.GetObject( r, ref pos ); break;
      case 8: h.MediaNumber = (Zalsabex.Broker.Api.EditRequiredVal<int>)_cx.GetObject( r, ref pos ); break;
      case 9: h.ImportDate = (Zalsabex.Broker.Api.EditRequiredVal<System.DateTime>)_cx.GetObject( r, ref pos ); break;
      case 10: h.IsPick = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject( r, ref pos ); break;
      case 11: h.ContainsExplicitContent = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject( r, ref pos ); break;
      case 12: h.Credits = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CreditEdit>)_cx.GetObject( r, ref pos ); break;
      case 13: h.IsUserHidden = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject( r, ref pos ); break;
      case 14: h.IsLive = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject( r, ref pos ); break;
      case 15: h.PerformanceLocation = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject( r, ref pos ); break;
      case 16: h.PerformanceStartDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      case 17: h.PerformanceEndDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject( r, ref pos ); break;
      // The three booleans are read inline. Because Serialize only writes them when true,
      // receiving the tag normally means true.
      case 18: h.ClearMetadataEdits = RemotingUtils.ReadBoolean( r, ref pos ); break;
      case 19: h.SetImportDateToFileModificationTime = RemotingUtils.ReadBoolean( r, ref pos ); break;
      case 20: h.SetImportDateToFileCreationTime = RemotingUtils.ReadBoolean( r, ref pos ); break;
      default: p.Skip( r, ref pos ); break;
      }
    }
  }
  /// <summary>
  /// Value-typed fields are sent only when non-default, and reference and nullable fields only when
  /// non-null. Sending a minimal TrackEdit means leaving the rest unset.
  /// </summary>
  public void Serialize ( object obj, Stream stream ) {
    var h = (Zalsabex.Broker.Api.TrackEdit)obj;
    // Sending happens only when the nullable has a value, so the optional writer is never asked to
    // encode an empty TracksFromAlbumId here.
    if (h.TracksFromAlbumId != null) { RemotingUtils.WriteFlexInt( 1, stream ); RemotingUtils.WriteOptionalLong( h.TracksFromAlbumId, stream ); }
    // The value 0 doubles as "not sent". A TrackId that is truly 0 cannot be told apart from one
    // that is missing.
    if (h.TrackId != 0L) { RemotingUtils.WriteFlexInt( 2, stream ); RemotingUtils.WriteLong( h.TrackId, stream ); }
    if (h.AlbumId != null) { RemotingUtils.WriteFlexInt( 3, stream ); _cx.PutObject( h.AlbumId, stream, false ); }
    if (h.MetadataTrackId != null) { RemotingUtils.WriteFlexInt( 4, stream ); _cx.PutObject( h.MetadataTrackId, stream, false ); }
    if (h.Performance != null) { RemotingUtils.WriteFlexInt( 5, stream ); _cx.PutObject( h.Performance, stream, false ); }
    if (h.Title != null) { RemotingUtils.WriteFlexInt( 6, stream ); _cx.PutObject( h.Title, stream, false ); }
    if (h.TrackNumber != null) { RemotingUtils.WriteFlexInt( 7, stream ); _cx.PutObject( h.TrackNumber, stream, false ); }
    if (h.MediaNumber != null) { RemotingUtils.WriteFlexInt( 8, stream ); _cx.PutObject( h.MediaNumber, stream, false ); }
    if (h.ImportDate != null) { RemotingUtils.WriteFlexInt( 9, stream ); _cx.PutObject( h.ImportDate, stream, false ); }
    if (h.IsPick != null) { RemotingUtils.WriteFlexInt( 10, stream ); _cx.PutObject( h.IsPick, stream, false ); }
    if (h.ContainsExplicitContent != null) { RemotingUtils.WriteFlexInt( 11, stream ); _cx.PutObject( h.ContainsExplicitContent, stream, false ); }
    if (h.Credits != null) { RemotingUtils.WriteFlexInt( 12, stream ); _cx.PutObject( h.Credits, stream, false ); }
    if (h.IsUserHidden != null) { RemotingUtils.WriteFlexInt( 13, stream ); _cx.PutObject( h.IsUserHidden, stream, false ); }
    if (h.IsLive != null) { RemotingUtils.WriteFlexInt( 14, stream ); _cx.PutObject( h.IsLive, stream, false ); }
    if (h.PerformanceLocation != null) { RemotingUtils.WriteFlexInt( 15, stream ); _cx.PutObject( h.PerformanceLocation, stream, false ); }
    if (h.PerformanceStartDate != null) { RemotingUtils.WriteFlexInt( 16, stream ); _cx.PutObject( h.PerformanceStartDate, stream, false ); }
    if (h.PerformanceEndDate != null) { RemotingUtils.WriteFlexInt( 17, stream ); _cx.PutObject( h.PerformanceEndDate, stream, false ); }
    // False is shown by leaving the tag out. A TrackEdit with ClearMetadataEdits false produces no
    // tag 18, and the receiver keeps its current value rather than setting false.
    if (h.ClearMetadataEdits) { RemotingUtils.WriteFlexInt( 18, stream ); RemotingUtils.WriteBoolean( h.ClearMetadataEdits, stream ); }
    if (h.SetImportDateToFileModificationTime) { RemotingUtils.WriteFlexInt( 19, stream ); RemotingUtils.WriteBoolean( h.SetImportDateToFileModificationTime, stream ); }
    if (h.SetImportDateToFileCreationTime) { RemotingUtils.WriteFlexInt( 20, stream ); RemotingUtils.WriteBoolean( h.SetImportDateToFileCreationTime, stream ); }
    // This terminator closes the TrackEdit property list the same way as in the other adapters. It
    // is written even when no field was sent, giving a single 0.
    RemotingUtils.WriteFlexInt( 0, stream );
  }
  public void Bind( object obj ) {}
  public void Unbind( object obj ) {}
  /// <summary>
  /// As with the other adapters, TrackEdit exposes no callable methods. The callback runs
  /// synchronously with NotSupported.
  /// </summary>
  public void Call( object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result ) { cb_result(Base.Status.NotSupported); }
}
