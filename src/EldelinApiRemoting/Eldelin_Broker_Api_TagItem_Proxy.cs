using System;
using System.Linq;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using Base;
using Messaging;

public class Eldelin_Broker_Api_TagItem_Proxy : SharedObject<Eldelin_Broker_Api_TagItem_Proxy, RemotingThread>, IReferenceTypeProxy, TagItem
{
   readonly IRemotingContext _cx;
   readonly long _oid;

   /// <summary>
   /// These backing fields are written only by Populate and Reset, and are read only through the
   /// TagItem getters below.
   /// </summary>
   System.DateTime _backing__Eldelin_Broker_Api_TagItem_addedtimestamp;
   Zalsabex.Broker.Api.AlbumLite _backing__Eldelin_Broker_Api_TagItem_album;
   Zalsabex.Broker.Api.TrackLite _backing__Eldelin_Broker_Api_TagItem_track;
   Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_TagItem_performer;
   Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_TagItem_composer;
   Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_TagItem_work;
   Zalsabex.Broker.Api.Playlist _backing__Eldelin_Broker_Api_TagItem_playlist;
   Zalsabex.Broker.Api.BrowserGenre _backing__Eldelin_Broker_Api_TagItem_genre;
   Zalsabex.Broker.Api.Tag _backing__Eldelin_Broker_Api_TagItem_tag;

   internal Eldelin_Broker_Api_TagItem_Proxy(IRemotingContext cx, long oid)
   {
      _cx = cx;
      _oid = oid;
   }

   /// <summary>
   /// MemberwiseClone is shallow, so the clone shares _cx, _oid and the same referenced property
   /// objects as this instance.
   /// </summary>
   protected override Eldelin_Broker_Api_TagItem_Proxy Copy() 
   {
      Eldelin_Broker_Api_TagItem_Proxy h = (Eldelin_Broker_Api_TagItem_Proxy)MemberwiseClone();
      return h;
   }

   IRemotingContext IReferenceTypeProxy.Context => _cx;
   long IReferenceTypeProxy.ObjectId => _oid;

   /// <summary>
   /// Clears every cached value to its default so that a refresh holds only the properties present
   /// in the new buffer; anything the buffer omits reads as null or default(DateTime).
   /// </summary>
   internal void Reset()
   {
      _backing__Eldelin_Broker_Api_TagItem_addedtimestamp = default(System.DateTime);
      _backing__Eldelin_Broker_Api_TagItem_album = null;
      _backing__Eldelin_Broker_Api_TagItem_track = null;
      _backing__Eldelin_Broker_Api_TagItem_performer = null;
      _backing__Eldelin_Broker_Api_TagItem_composer = null;
      _backing__Eldelin_Broker_Api_TagItem_work = null;
      _backing__Eldelin_Broker_Api_TagItem_playlist = null;
      _backing__Eldelin_Broker_Api_TagItem_genre = null;
      _backing__Eldelin_Broker_Api_TagItem_tag = null;
   }

   /// <summary>
   /// Reads tag/value pairs from r starting at pos and leaves pos just past the terminating zero
   /// tag. Each tag indexes props, and that mapping's LocalId picks the field. For example, tag 4
   /// whose mapping has LocalId 2 decodes an object into the album field.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      // Only refreshes call WriteBarrier(false) and Reset; the first fill starts from the defaults
      // of a freshly constructed instance.
      if (!initial)
      {
         this.WriteBarrier(false);
         Reset();
      }

      int tag;
      while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         // The tag is a position in props, not the local id; a tag beyond the array's bounds
         // throws IndexOutOfRangeException.
         PropertyMapping p = props[tag];
         switch (p.LocalId)
         {
            case 1:
               _backing__Eldelin_Broker_Api_TagItem_addedtimestamp = RemotingUtils.ReadDateTime(r, ref pos);
               break;
            case 2:
               // The cast throws InvalidCastException if GetObject yields an object of another
               // type, while a null result passes through unchanged.
               _backing__Eldelin_Broker_Api_TagItem_album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
               break;
            case 3:
               _backing__Eldelin_Broker_Api_TagItem_track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
               break;
            case 4:
               _backing__Eldelin_Broker_Api_TagItem_performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
               break;
            case 5:
               _backing__Eldelin_Broker_Api_TagItem_composer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
               break;
            case 6:
               _backing__Eldelin_Broker_Api_TagItem_work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
               break;
            case 7:
               _backing__Eldelin_Broker_Api_TagItem_playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
               break;
            case 8:
               _backing__Eldelin_Broker_Api_TagItem_genre = (Zalsabex.Broker.Api.BrowserGenre)_cx.GetObject(r, ref pos);
               break;
            case 9:
               _backing__Eldelin_Broker_Api_TagItem_tag = (Zalsabex.Broker.Api.Tag)_cx.GetObject(r, ref pos);
               break;
            default:
               // Unrecognised local ids are skipped through their mapping so that pos stays
               // aligned with the next tag in the buffer.
               p.Skip(r, ref pos);
               break;
         }
      }
      if (!initial)
      {
      }
   }

   /// <summary>
   /// No events are handled here, so any event id throws MissingEventException carrying that id.
   /// </summary>
   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      switch (eid)
      {
         default: throw new MissingEventException("unknown event id: " + eid);
      }
   }

   /// <summary>
   /// Each getter hands Read a selector over the instance rather than reading its field directly.
   /// </summary>
   System.DateTime TagItem.AddedTimestamp { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_addedtimestamp); } }
   Zalsabex.Broker.Api.AlbumLite TagItem.Album { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_album); } }
   Zalsabex.Broker.Api.TrackLite TagItem.Track { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_track); } }
   Zalsabex.Broker.Api.PerformerLite TagItem.Performer { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_performer); } }
   Zalsabex.Broker.Api.PerformerLite TagItem.Composer { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_composer); } }
   Zalsabex.Broker.Api.WorkLite TagItem.Work { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_work); } }
   Zalsabex.Broker.Api.Playlist TagItem.Playlist { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_playlist); } }
   Zalsabex.Broker.Api.BrowserGenre TagItem.Genre { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_genre); } }
   Zalsabex.Broker.Api.Tag TagItem.Tag { get { return Read(_ => _._backing__Eldelin_Broker_Api_TagItem_tag); } }
}
