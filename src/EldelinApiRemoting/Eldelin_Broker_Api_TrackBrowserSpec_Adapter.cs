/*
 * Converts a track browser spec to and from a tagged binary form for remoting. Serialize writes
 * each set property as a flex-int tag followed by its value and ends with tag 0. Populate reads
 * tags until that 0, maps each through the props table to a local id, and fills the matching
 * property. The nested filter object is handed to the shared remoting context in both directions.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;


public class Eldelin_Broker_Api_TrackBrowserSpec_Adapter : ITypeAdapter
{
  public Eldelin_Broker_Api_TrackBrowserSpec_Adapter (IRemotingContext cx) { _cx = cx; }
  private readonly IRemotingContext _cx;

  public object Create (long oid) { return new Zalsabex.Broker.Api.TrackBrowserSpec(); }
  public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Zalsabex.Broker.Api.TrackBrowserSpec h = (Zalsabex.Broker.Api.TrackBrowserSpec)obj;
    int pd;
    // A 0 tag ends the loop. Each other tag is an index into props rather than a local id, so the
    // props table decides which property it means.
    while ((pd=RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
      if (pd < 0 || pd >= props.Length)
        throw new InvalidDataException ("Property index out of range: " + pd);
      PropertyMapping pm = props[pd];
      switch (pm.LocalId) {
      case 1: h.UiLanguage = RemotingUtils.ReadString (r, ref pos); break;
      case 2: h.Grouping = RemotingUtils.ReadString (r, ref pos); break;
      case 3: h.Ordering = RemotingUtils.ReadString (r, ref pos); break;
      case 4: h.OrderingIsAscending = RemotingUtils.ReadOptionalBoolean (r, ref pos); break;
      case 5: h.Filter = (Zalsabex.Broker.Api.TrackBrowserFilter)_cx.GetObject (r, ref pos); break;
      case 6: h.IncludeHidden = RemotingUtils.ReadBoolean (r, ref pos); break;
      case 7: {
        // Reads and discards the integer in the slot Serialize reserves with BeginLengthPrefix,
        // just before the element count.
        RemotingUtils.ReadInteger (r, ref pos);
        int len_item = RemotingUtils.ReadInteger (r, ref pos);
        if (len_item < 0)
          throw new InvalidDataException ("Negative list length: " + len_item);
        // The initial capacity is capped by the bytes left in the buffer, so a large claimed count
        // does not preallocate far past the data. For example, a count of 1000000 with 20 bytes
        // left reserves 20 slots, and the list still grows if more strings follow.
        h.LanguagePreferences = new System.Collections.Generic.List<string> (Math.Min (len_item, Math.Max (0, r.Length - pos)));
        for (int i_item = 0; i_item < len_item; i_item++) {
          string e_item = RemotingUtils.ReadString (r, ref pos);
          h.LanguagePreferences.Add (e_item);
        }
        break;
      }
      // Mappings with no local case consume their own value, which keeps pos aligned for the next
      // tag.
      default: pm.Skip(r,ref pos); break;
      }
    }
  }
  public void Serialize (object obj, System.IO.Stream stream) {
    Zalsabex.Broker.Api.TrackBrowserSpec h = (Zalsabex.Broker.Api.TrackBrowserSpec)obj;
    if (h.UiLanguage != null) {
      RemotingUtils.WriteFlexInt (1, stream);
      RemotingUtils.WriteString (h.UiLanguage, stream);
    }
    if (h.Grouping != null) {
      RemotingUtils.WriteFlexInt (2, stream);
      RemotingUtils.WriteString (h.Grouping, stream);
    }
    if (h.Ordering != null) {
      RemotingUtils.WriteFlexInt (3, stream);
      RemotingUtils.WriteString (h.Ordering, stream);
    }
    if (h.OrderingIsAscending.HasValue) {
      RemotingUtils.WriteFlexInt (4, stream);
      RemotingUtils.WriteOptionalBoolean (h.OrderingIsAscending, stream);
    }
    if (h.Filter != null) {
      RemotingUtils.WriteFlexInt (5, stream);
      _cx.PutObject (h.Filter, stream, false);
    }
    // False is never written. A reader that sees no tag 6 keeps the default false.
    if (h.IncludeHidden) {
      RemotingUtils.WriteFlexInt (6, stream);
      RemotingUtils.WriteBoolean (h.IncludeHidden, stream);
    }
    if (h.LanguagePreferences != null) {
      RemotingUtils.WriteFlexInt (7, stream);
      int _prefix1 = RemotingUtils.BeginLengthPrefix (stream);
      RemotingUtils.WriteInteger (h.LanguagePreferences.Count, stream);
      foreach (string pv in h.LanguagePreferences)
        RemotingUtils.WriteString (pv, stream);
      RemotingUtils.EndLengthPrefix (stream,_prefix1);
    }
    RemotingUtils.WriteFlexInt (0, stream);
  }
  public void Bind (object obj) {}
  public void Unbind (object obj) {}
  public void Call (object obj, int methodid, byte[] args, ref int pos,
                    Base.ResultCallback<byte[]> cb_result) {
    // Every method id is answered through the callback with NotSupported instead of throwing.
    cb_result (Base.Status.NotSupported);
  }
}
