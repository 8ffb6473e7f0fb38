/*
 * Reads and writes an AlbumEdit as a stream of tagged properties, so a remoting context can move
 * album edits across the wire. Each property is a flex-int tag followed by its value, and a tag of
 * 0 ends the object. Populate reads tags until that 0. It maps each tag through the caller's
 * PropertyMapping table and either assigns the value or skips it. Serialize writes fixed tags 1 to
 * 31, but only for values that differ from their defaults. Nested wrappers, lists and disc items
 * go through the shared IRemotingContext, so both sides must use the same context for these types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;

using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Zalsabex;
using Image = Zalsabex.Broker.Api.Image;


public class Zalsabex_Broker_Api_AlbumEdit_Adapter:ITypeAdapter
{
  /// <summary>
  /// Populate casts whatever GetObject returns to the wrapper type of each property, and Serialize
  /// passes the same wrappers back through PutObject.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_AlbumEdit_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// The oid is not used. The result is a fresh AlbumEdit, so any property that Populate never sees
  /// keeps its default value.
  /// </summary>
  public object Create(long oid)
  {
    return new AlbumEdit();
  }

  /// <summary>
  /// The initial flag is not consulted. Only the properties present in the stream are assigned, so
  /// calling this on an existing object overwrites just those fields and leaves the rest as they
  /// were.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte [] r, ref int pos)
  {
    AlbumEdit h=(AlbumEdit)obj;
    
    int id;
    // Because 0 ends the loop, no property can use id 0. This is also why Serialize always
    // finishes with WriteFlexInt(0).
    while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The wire id indexes props directly and is turned into a LocalId here. An id beyond the
      // array's length throws IndexOutOfRangeException before the switch is reached.
      PropertyMapping p=props[id];
      
      switch (p.LocalId)
      {
        // AlbumId is the only plain long read inline. Each case must consume exactly what the
        // matching branch of Serialize wrote, or pos drifts and later tags are misread.
        case 1 : h.AlbumId = RemotingUtils.ReadLong(r, ref pos); break;
        case 2 : h.MetadataAlbumId = (EditOptionalVal<long>)_cx.GetObject(r, ref pos); break;
        case 3 : h.Title = (EditRequiredRef<string>)_cx.GetObject(r, ref pos); break;
        case 4 : h.OriginalReleaseDate = (EditOptionalRef<NullDate>)_cx.GetObject(r, ref pos); break;
        case 5 : h.ReleaseDate = (EditOptionalRef<NullDate>)_cx.GetObject(r, ref pos); break;
        case 6 : h.RecordingStartDate = (EditOptionalRef<NullDate>)_cx.GetObject(r, ref pos); break;
        case 7 : h.RecordingEndDate = (EditOptionalRef<NullDate>)_cx.GetObject(r, ref pos); break;
        case 8 : h.MainPerformers = (EditList<long>)_cx.GetObject(r, ref pos); break;
        case 9 : h.PerformedBy = (EditRequiredRef<string>)_cx.GetObject(r, ref pos); break;
        case 10 : h.Credits = (EditList<CreditEdit>)_cx.GetObject(r, ref pos); break;
        case 11 : h.ContainsExplicitContent = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 12 : h.IsCompilation = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 13 : h.IsLive = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 14 : h.IsBootleg = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 15 : h.IsPick = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 16 : h.Type = (EditOptionalVal<AlbumType>)_cx.GetObject(r, ref pos); break;
        case 17 : h.Rating = (EditOptionalVal<int>)_cx.GetObject(r, ref pos); break;
        case 18 : h.Genres = (EditList<string>)_cx.GetObject(r, ref pos); break;
        case 19 : h.Labels = (EditList<string>)_cx.GetObject(r, ref pos); break;
        case 20 : h.Images = (EditList<Image>)_cx.GetObject(r, ref pos); break;
        case 21 : h.MainImage = (EditOptionalRef<Image>)_cx.GetObject(r, ref pos); break;
        case 22 : h.Relationships = (EditList<AlbumRelationshipEdit>)_cx.GetObject(r, ref pos); break;
        case 23 : h.IsUserHidden = (EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
        case 24 : h.Version = (EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 25 : h.DuplicateOf = (EditOptionalRef<AlbumLite>)_cx.GetObject(r, ref pos); break;
        case 26 : h.Country = (EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 27 : h.CatalogNumber = (EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 28 : h.ProductCode = (EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 29 : h.PerformanceGrouping = (EditOptionalRef<PerformanceGrouping>)_cx.GetObject(r, ref pos); break;
        // Serialize wraps the Discs block in BeginLengthPrefix/EndLengthPrefix, and this first
        // integer corresponds to that prefix. Its value is overwritten by the next read, the
        // element count, so only its effect on pos matters.
        case 30 : int count_Discs = RemotingUtils.ReadInteger(r, ref pos); // size
                   count_Discs = RemotingUtils.ReadInteger(r, ref pos);
                   // Any existing Discs list is replaced, not appended to. For example, a count of
                   // 2 gives a list with capacity 2 and then exactly two GetObject calls, each
                   // cast to DiscEdit.
                   h.Discs = new List<DiscEdit>(count_Discs);
                   for (int i = 0; i < count_Discs; ++i)
                   {
                     DiscEdit item = (DiscEdit)_cx.GetObject(r, ref pos);
                     h.Discs.Add(item);
                   }
                   break;
        case 31 : h.ClearMetadataEdits = RemotingUtils.ReadBoolean(r, ref pos); break;
        // An unrecognised LocalId still has its value consumed by the mapping's Skip, which keeps
        // pos aligned for the next tag.
        default : p.Skip(r, ref pos); break;
      }
    }
  }
  
  /// <summary>
  /// Writes each property only when it is set: AlbumId must be nonzero, wrappers and Discs must be
  /// non-null, and ClearMetadataEdits must be true. A null wrapper and an omitted one therefore
  /// look the same to the reader.
  /// </summary>
  public void Serialize(object obj, System.IO.Stream stream)
  {
    AlbumEdit h=(AlbumEdit)obj;
    
    // An AlbumId of 0 is never written, so a reader's fresh object also ends up with 0.
    if (h.AlbumId != 0)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteLong(h.AlbumId, stream);
    }

    if (h.MetadataAlbumId != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(h.MetadataAlbumId, stream, false);
    }

    if (h.Title != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(h.Title, stream, false);
    }

    if (h.OriginalReleaseDate != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.OriginalReleaseDate, stream, false);
    }

    if (h.ReleaseDate != null)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      _cx.PutObject(h.ReleaseDate, stream, false);
    }

    if (h.RecordingStartDate != null)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      _cx.PutObject(h.RecordingStartDate, stream, false);
    }

    if (h.RecordingEndDate != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(h.RecordingEndDate, stream, false);
    }

    if (h.MainPerformers != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(h.MainPerformers, stream, false);
    }

    if (h.PerformedBy != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(h.PerformedBy, stream, false);
    }

    if (h.Credits != null)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(h.Credits, stream, false);
    }

    if (h.ContainsExplicitContent != null)
    {
      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(h.ContainsExplicitContent, stream, false);
    }

    if (h.IsCompilation != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(h.IsCompilation, stream, false);
    }

    if (h.IsLive != null)
    {
      RemotingUtils.WriteFlexInt(13, stream);
      _cx.PutObject(h.IsLive, stream, false);
    }

    if (h.IsBootleg != null)
    {
      RemotingUtils.WriteFlexInt(14, stream);
      _cx.PutObject(h.IsBootleg, stream, false);
    }

    if (h.IsPick != null)
    {
      RemotingUtils.WriteFlexInt(15, stream);
      _cx.PutObject(h.IsPick, stream, false);
    }

    if (h.Type != null)
    {
      RemotingUtils.WriteFlexInt(16, stream);
      _cx.PutObject(h.Type, stream, false);
    }

    if (h.Rating != null)
    {
      RemotingUtils.WriteFlexInt(17, stream);
      _cx.PutObject(h.Rating, stream, false);
    }

    if (h.Genres != null)
    {
      RemotingUtils.WriteFlexInt(18, stream);
      _cx.PutObject(h.Genres, stream, false);
    }

    if (h.Labels != null)
    {
      RemotingUtils.WriteFlexInt(19, stream);
      _cx.PutObject(h.Labels, stream, false);
    }

    if (h.Images != null)
    {
      RemotingUtils.WriteFlexInt(20, stream);
      _cx.PutObject(h.Images, stream, false);
    }

    if (h.MainImage != null)
    {
      RemotingUtils.WriteFlexInt(21, stream);
      _cx.PutObject(h.MainImage, stream, false);
    }

    if (h.Relationships != null)
    {
      RemotingUtils.WriteFlexInt(22, stream);
      _cx.PutObject(h.Relationships, stream, false);
    }

    if (h.IsUserHidden != null)
    {
      RemotingUtils.WriteFlexInt(23, stream);
      _cx.PutObject(h.IsUserHidden, stream, false);
    }

    if (h.Version != null)
    {
      RemotingUtils.WriteFlexInt(24, stream);
      _cx.PutObject(h.Version, stream, false);
    }

    if (h.DuplicateOf != null)
    {
      RemotingUtils.WriteFlexInt(25, stream);
      _cx.PutObject(h.DuplicateOf, stream, false);
    }

    if (h.Country != null)
    {
      RemotingUtils.WriteFlexInt(26, stream);
      _cx.PutObject(h.Country, stream, false);
    }

    if (h.CatalogNumber != null)
    {
      RemotingUtils.WriteFlexInt(27, stream);
      _cx.PutObject(h.CatalogNumber, stream, false);
    }

    if (h.ProductCode != null)
    {
      RemotingUtils.WriteFlexInt(28, stream);
      _cx.PutObject(h.ProductCode, stream, false);
    }

    if (h.PerformanceGrouping != null)
    {
      RemotingUtils.WriteFlexInt(29, stream);
      _cx.PutObject(h.PerformanceGrouping, stream, false);
    }

    if (h.Discs != null)
    {
      RemotingUtils.WriteFlexInt(30, stream);
      // The value lp is handed back to EndLengthPrefix after the last item, so the count and every
      // disc fall inside the prefixed region. For example, two discs are written as tag 30, the
      // prefix, the count 2, and then two objects.
      int lp = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.Discs.Count, stream);
      foreach (var item in h.Discs)
      {
        _cx.PutObject(item, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, lp);
    }

    // False is never written, so the reader keeps its default of false.
    if (h.ClearMetadataEdits)
    {
      RemotingUtils.WriteFlexInt(31, stream);
      RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
    }

    // This terminator makes Populate's loop stop.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// No binding state is kept, so Bind and Unbind do nothing.
  /// </summary>
  public void Bind(object obj)
  {
  }
  
  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// This type exposes no remote methods. Every call is answered with Status.NotSupported, and args
  /// and pos are left untouched.
  /// </summary>
  public void Call(object obj, int methodid, byte [] args, ref int pos, ResultCallback<byte []> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
