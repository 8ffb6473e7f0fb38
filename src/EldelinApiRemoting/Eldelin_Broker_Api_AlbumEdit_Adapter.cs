/*
 * Converts album edit objects to and from the broker's tagged binary form. Populate walks a stream
 * of property tags ended by a zero tag, translating each tag through the props table to a local
 * number that picks the field. Serialize emits the local numbers 1 to 30 as tags for each field
 * that is set, then the zero tag. The album id and the clear flag are read and written inline with
 * RemotingUtils, while the wrapper, list and nested fields go through the shared remoting context.
 * Create supplies the blank instance that Populate then fills.
 */
using System;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_AlbumEdit_Adapter : ITypeAdapter {
  /// <summary>
  /// Context that decodes and encodes every nested field; fields 2 to 29 depend on it, while fields
  /// 1 and 30 are handled inline.
  /// </summary>
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_AlbumEdit_Adapter(IRemotingContext cx) { _cx = cx; }

  /// <summary>
  /// Returns a blank AlbumEdit regardless of the id; Populate fills it afterwards.
  /// </summary>
  public Object Create(long oid) {
    return new Zalsabex.Broker.Api.AlbumEdit();
  }

  public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
    Zalsabex.Broker.Api.AlbumEdit h = (Zalsabex.Broker.Api.AlbumEdit)obj;
    int prop;
    // Tags arrive until a zero tag ends the object. Tags and values share one advancing position,
    // so each case must consume exactly its own value or every later tag is misread.
    while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      // Incoming tags are indexes into props, which maps them to this type's local numbers; a tag
      // beyond the table's length throws IndexOutOfRangeException.
      PropertyMapping p = props[prop];
      switch (p.LocalId) {
        // Read as a raw long, matching the WriteLong used for tag 1 in Serialize.
        case 1:  h.AlbumId = RemotingUtils.ReadLong(r, ref pos); break;
        // Nested values are decoded by the context and then cast to the field's wrapper type; a
        // decoded object of another type throws InvalidCastException here.
        case 2:  h.MetadataAlbumId = (Zalsabex.Broker.Api.EditOptionalVal<long>)_cx.GetObject(r, ref pos); break;
        case 3:  h.Title = (Zalsabex.Broker.Api.EditRequiredRef<string>)_cx.GetObject(r, ref pos); break;
        case 4:  h.OriginalReleaseDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
        case 5:  h.ReleaseDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
        case 6:  h.RecordingStartDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
        case 7:  h.RecordingEndDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
        case 8:  h.MainPerformers = (Zalsabex.Broker.Api.EditList<long>)_cx.GetObject(r, ref pos); break;
        case 9:  h.PerformedBy = (Zalsabex.Broker.Api.EditRequiredRef<string>)_cx.GetObject(r, ref pos); break;
        case 10: h.Credits = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CreditEdit>)_cx.GetObject(r, ref pos); break;
        case 11: h.ContainsExplicitContent = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 12: h.IsCompilation = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 13: h.IsLive = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 14: h.IsBootleg = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 15: h.IsPick = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 16: h.Type = (Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.AlbumType>)_cx.GetObject(r, ref pos); break;
        case 17: h.Rating = (Zalsabex.Broker.Api.EditOptionalVal<int>)_cx.GetObject(r, ref pos); break;
        case 18: h.Genres = (Zalsabex.Broker.Api.EditList<string>)_cx.GetObject(r, ref pos); break;
        case 19: h.Labels = (Zalsabex.Broker.Api.EditList<string>)_cx.GetObject(r, ref pos); break;
        case 20: h.Images = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
        case 21: h.MainImage = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
        case 22: h.Relationships = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.AlbumRelationshipEdit>)_cx.GetObject(r, ref pos); break;
        case 23: h.IsUserHidden = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 24: h.Version = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 25: h.DuplicateOf = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos); break;
        case 26: h.Country = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 27: h.CatalogNumber = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 28: h.ProductCode = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 29: h.PerformanceGrouping = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping>)_cx.GetObject(r, ref pos); break;
        case 30: h.ClearMetadataEdits = RemotingUtils.ReadBoolean(r, ref pos); break;
        // For a local number this adapter does not know, the mapping skips the value so the
        // following tags stay aligned.
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  /// <summary>
  /// Writes only the fields that differ from their empty state, each as its local number followed
  /// by its value. Example: an edit with AlbumId 42, a Title and nothing else set gives tag 1, the
  /// long 42, tag 3, the Title object from PutObject, then tag 0. Reading that back sets those two
  /// fields and leaves the rest as constructed.
  /// </summary>
  public void Serialize(Object obj, System.IO.Stream stream) {
    Zalsabex.Broker.Api.AlbumEdit h = (Zalsabex.Broker.Api.AlbumEdit)obj;
    // An AlbumId of zero is left out, so a reader keeps whatever value its own instance already
    // has.
    if (h.AlbumId != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteLong(h.AlbumId, stream);
    }
    if (h.MetadataAlbumId != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(h.MetadataAlbumId, stream, false);
    }
    if (h.Title != null) {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(h.Title, stream, false);
    }
    if (h.OriginalReleaseDate != null) {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.OriginalReleaseDate, stream, false);
    }
    if (h.ReleaseDate != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      _cx.PutObject(h.ReleaseDate, stream, false);
    }
    if (h.RecordingStartDate != null) {
      RemotingUtils.WriteFlexInt(6, stream);
      _cx.PutObject(h.RecordingStartDate, stream, false);
    }
    if (h.RecordingEndDate != null) {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(h.RecordingEndDate, stream, false);
    }
    if (h.MainPerformers != null) {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(h.MainPerformers, stream, false);
    }
    if (h.PerformedBy != null) {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(h.PerformedBy, stream, false);
    }
    if (h.Credits != null) {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(h.Credits, stream, false);
    }
    if (h.ContainsExplicitContent != null) {
      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(h.ContainsExplicitContent, stream, false);
    }
    if (h.IsCompilation != null) {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(h.IsCompilation, stream, false);
    }
    if (h.IsLive != null) {
      RemotingUtils.WriteFlexInt(13, stream);
      _cx.PutObject(h.IsLive, stream, false);
    }
    if (h.IsBootleg != null) {
      RemotingUtils.WriteFlexInt(14, stream);
      _cx.PutObject(h.IsBootleg, stream, false);
    }
    if (h.IsPick != null) {
      RemotingUtils.WriteFlexInt(15, stream);
      _cx.PutObject(h.IsPick, stream, false);
    }
    if (h.Type != null) {
      RemotingUtils.WriteFlexInt(16, stream);
      _cx.PutObject(h.Type, stream, false);
    }
    if (h.Rating != null) {
      RemotingUtils.WriteFlexInt(17, stream);
      _cx.PutObject(h.Rating, stream, false);
    }
    if (h.Genres != null) {
      RemotingUtils.WriteFlexInt(18, stream);
      _cx.PutObject(h.Genres, stream, false);
    }
    if (h.Labels != null) {
      RemotingUtils.WriteFlexInt(19, stream);
      _cx.PutObject(h.Labels, stream, false);
    }
    if (h.Images != null) {
      RemotingUtils.WriteFlexInt(20, stream);
      _cx.PutObject(h.Images, stream, false);
    }
    if (h.MainImage != null) {
      RemotingUtils.WriteFlexInt(21, stream);
      _cx.PutObject(h.MainImage, stream, false);
    }
    if (h.Relationships != null) {
      RemotingUtils.WriteFlexInt(22, stream);
      _cx.PutObject(h.Relationships, stream, false);
    }
    if (h.IsUserHidden != null) {
      RemotingUtils.WriteFlexInt(23, stream);
      _cx.PutObject(h.IsUserHidden, stream, false);
    }
    if (h.Version != null) {
      RemotingUtils.WriteFlexInt(24, stream);
      _cx.PutObject(h.Version, stream, false);
    }
    if (h.DuplicateOf != null) {
      RemotingUtils.WriteFlexInt(25, stream);
      _cx.PutObject(h.DuplicateOf, stream, false);
    }
    if (h.Country != null) {
      RemotingUtils.WriteFlexInt(26, stream);
      _cx.PutObject(h.Country, stream, false);
    }
    if (h.CatalogNumber != null) {
      RemotingUtils.WriteFlexInt(27, stream);
      _cx.PutObject(h.CatalogNumber, stream, false);
    }
    if (h.ProductCode != null) {
      RemotingUtils.WriteFlexInt(28, stream);
      _cx.PutObject(h.ProductCode, stream, false);
    }
    if (h.PerformanceGrouping != null) {
      RemotingUtils.WriteFlexInt(29, stream);
      _cx.PutObject(h.PerformanceGrouping, stream, false);
    }
    // ClearMetadataEdits is sent only when true, so the written value is always true and a false
    // flag travels as absence.
    if (h.ClearMetadataEdits) {
      RemotingUtils.WriteFlexInt(30, stream);
      RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
    }
    // Closing zero tag that stops the reading loop in Populate; without it Populate would keep
    // reading past this object.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj) {}
  public void Unbind(Object obj) {}
  /// <summary>
  /// Every method id is answered with NotSupported, so this type carries data but offers no remote
  /// calls; Bind and Unbind do no work.
  /// </summary>
  public void Call(Object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    cb_result(Base.Status.NotSupported);
  }
}
