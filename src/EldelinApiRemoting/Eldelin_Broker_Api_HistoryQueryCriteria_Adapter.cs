/*
 * Reads and writes HistoryQueryCriteria in the broker's keyed binary form, a series of keyed
 * values closed by a zero key. RemotingUtils handles scalars and strings, while the nested
 * ordering and the album, track and performer entries go through the remoting context's GetObject
 * and PutObject. Serialize writes each list inside a length-prefixed block holding the count and
 * then the elements. Populate reads it back by passing over the leading integer and then taking
 * the count. Serialize omits null and default values, so a reader only sees keys that carry
 * something.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_HistoryQueryCriteria_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_HistoryQueryCriteria_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// Caps the starting list capacity at the number of bytes left after pos, and keeps it at zero or
  /// more, so a count read from the buffer cannot force a large allocation up front. With n =
  /// 1000000 and 40 bytes left it returns 40; with n = -5 it returns 0. The list still grows as
  /// elements are added, so this capacity does not limit how many elements are read.
  /// </summary>
  private static int InitialCapacity(int n, byte[] r, int pos)
  {
    return Math.Max(0, Math.Min(n, r.Length - pos));
  }

  public object Create(long oid)
  {
    return new HistoryQueryCriteria();
  }

  /// <summary>
  /// Loops over keys until a zero key, maps each one through props to a LocalId, and sets the
  /// matching property. LocalIds not listed here are skipped with p.Skip, so later keys stay
  /// aligned. Properties absent from the buffer are left as they were.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    HistoryQueryCriteria h = (HistoryQueryCriteria)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[k];
      switch (p.LocalId) {
        // The ordering is a nested object that the remoting context decodes, rather than a value
        // read inline.
        case 1: h.Ordering = (HistoryQueryOrdering)_cx.GetObject(r, ref pos); break;
        case 2: h.MinPlayDate = RemotingUtils.ReadOptionalDateTime(r, ref pos); break;
        case 3: h.MaxPlayDate = RemotingUtils.ReadOptionalDateTime(r, ref pos); break;
        case 4: h.InvertPlayDateRange = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 5: h.TextFilter = RemotingUtils.ReadString(r, ref pos); break;
        case 6: h.TextFilterIgnoresAlbum = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 7: h.TextFilterIgnoresMainPerformer = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 8: {
          // This integer is read only to move past it; on the writing side each list sits between
          // BeginLengthPrefix and EndLengthPrefix. The count n that follows drives the loop, so a
          // zero or negative n yields an empty list.
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.RequireAlbums = new List<AlbumLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { AlbumLite rm = (AlbumLite)_cx.GetObject(r, ref pos); h.RequireAlbums.Add(rm); }
          break;
        }
        case 9: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.ExcludeAlbums = new List<AlbumLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { AlbumLite rm = (AlbumLite)_cx.GetObject(r, ref pos); h.ExcludeAlbums.Add(rm); }
          break;
        }
        case 10: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.RequireTracks = new List<TrackLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { TrackLite rm = (TrackLite)_cx.GetObject(r, ref pos); h.RequireTracks.Add(rm); }
          break;
        }
        case 11: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.ExcludeTracks = new List<TrackLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { TrackLite rm = (TrackLite)_cx.GetObject(r, ref pos); h.ExcludeTracks.Add(rm); }
          break;
        }
        case 12: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.RequireMainPerformers = new List<PerformerLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { PerformerLite rm = (PerformerLite)_cx.GetObject(r, ref pos); h.RequireMainPerformers.Add(rm); }
          break;
        }
        case 13: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.ExcludeMainPerformers = new List<PerformerLite>(InitialCapacity(n, r, pos));
          for (int i = 0; i < n; i++) { PerformerLite rm = (PerformerLite)_cx.GetObject(r, ref pos); h.ExcludeMainPerformers.Add(rm); }
          break;
        }
        case 14: h.UiLanguage = RemotingUtils.ReadString(r, ref pos); break;
        case 15: {
          RemotingUtils.ReadInteger(r, ref pos);
          int n = RemotingUtils.ReadInteger(r, ref pos);
          h.LanguagePreferences = new List<string>(InitialCapacity(n, r, pos));
          // Language preferences use the same layout, but each element is a string read inline
          // rather than an object from the context.
          for (int i = 0; i < n; i++) { string rm = RemotingUtils.ReadString(r, ref pos); h.LanguagePreferences.Add(rm); }
          break;
        }
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  /// <summary>
  /// Writes each set property as its LocalId key followed by the value, then a zero key. Null
  /// references and false booleans are left out entirely, so on the reading side those properties
  /// keep their prior values rather than being cleared.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    HistoryQueryCriteria h = (HistoryQueryCriteria)obj;
    if (h.Ordering != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(h.Ordering, stream, false);
    }

    if (h.MinPlayDate != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteOptionalDateTime(h.MinPlayDate, stream);
    }

    if (h.MaxPlayDate != null) {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteOptionalDateTime(h.MaxPlayDate, stream);
    }

    if (h.InvertPlayDateRange) {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteBoolean(h.InvertPlayDateRange, stream);
    }

    if (h.TextFilter != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteString(h.TextFilter, stream);
    }

    if (h.TextFilterIgnoresAlbum) {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteBoolean(h.TextFilterIgnoresAlbum, stream);
    }

    if (h.TextFilterIgnoresMainPerformer) {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteBoolean(h.TextFilterIgnoresMainPerformer, stream);
    }

    // A null list is omitted. An empty list is still written, with a count of 0, so the reader
    // gets an empty list instead of leaving the property untouched.
    if (h.RequireAlbums != null) {
      RemotingUtils.WriteFlexInt(8, stream);
      // The mark returned here goes to EndLengthPrefix after the elements, bracketing the count
      // and the elements in one block. Each list uses its own mark.
      int __mark1 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.RequireAlbums.Count, stream);
      foreach (AlbumLite e0 in h.RequireAlbums) _cx.PutObject(e0, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark1);
    }

    if (h.ExcludeAlbums != null) {
      RemotingUtils.WriteFlexInt(9, stream);
      int __mark2 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.ExcludeAlbums.Count, stream);
      foreach (AlbumLite e1 in h.ExcludeAlbums) _cx.PutObject(e1, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark2);
    }

    if (h.RequireTracks != null) {
      RemotingUtils.WriteFlexInt(10, stream);
      int __mark3 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.RequireTracks.Count, stream);
      foreach (TrackLite e2 in h.RequireTracks) _cx.PutObject(e2, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark3);
    }

    if (h.ExcludeTracks != null) {
      RemotingUtils.WriteFlexInt(11, stream);
      int __mark4 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.ExcludeTracks.Count, stream);
      foreach (TrackLite e3 in h.ExcludeTracks) _cx.PutObject(e3, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark4);
    }

    if (h.RequireMainPerformers != null) {
      RemotingUtils.WriteFlexInt(12, stream);
      int __mark5 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.RequireMainPerformers.Count, stream);
      foreach (PerformerLite e4 in h.RequireMainPerformers) _cx.PutObject(e4, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark5);
    }

    if (h.ExcludeMainPerformers != null) {
      RemotingUtils.WriteFlexInt(13, stream);
      int __mark6 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.ExcludeMainPerformers.Count, stream);
      foreach (PerformerLite e5 in h.ExcludeMainPerformers) _cx.PutObject(e5, stream, false);
      RemotingUtils.EndLengthPrefix(stream, __mark6);
    }

    if (h.UiLanguage != null) {
      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteString(h.UiLanguage, stream);
    }

    if (h.LanguagePreferences != null) {
      RemotingUtils.WriteFlexInt(15, stream);
      int __mark7 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
      foreach (string e6 in h.LanguagePreferences) RemotingUtils.WriteString(e6, stream);
      RemotingUtils.EndLengthPrefix(stream, __mark7);
    }

    // The zero key ends the property run, and Populate stops reading there.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// This type has no remote calls, so the callback always gets NotSupported.
  /// </summary>
  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
