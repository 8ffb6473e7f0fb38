/*
 * Adapters that turn several broker API value types into a tagged binary form for remoting, and
 * back again. Each Populate reads flex-int tags from a byte buffer and maps each tag through the
 * props array to a local property id. It then reads that property's value, and it passes unknown
 * ids to the mapping's Skip; a tag of 0 ends the object. Each Serialize does the reverse: it
 * writes a tag and a value for each property that differs from null, zero or false, then writes a
 * 0 terminator. Nested objects go through the shared IRemotingContext, and lists and NullDate
 * values are wrapped in a length prefix that the writer back-patches and the reader discards. In
 * every adapter here Bind and Unbind do nothing and Call answers NotSupported.
 */
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for FolderItemQueryCriteria, with local ids 1 to 5: Ordering, TextFilter,
/// TextFilterIgnoresMainPerformer, UiLanguage and LanguagePreferences. Serialize writes these same
/// numbers as tags, and Populate matches them against PropertyMapping.LocalId.
/// </summary>
public class Eldelin_Broker_Api_FolderItemQueryCriteria_Adapter : ITypeAdapter {

        /// <summary>
        /// Remoting context used to read and write the nested Ordering object; it is set once in
        /// the constructor.
        /// </summary>
        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_FolderItemQueryCriteria_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        /// <summary>
        /// Caps a list's starting capacity at the bytes left after pos, so a large count read from
        /// the buffer cannot allocate a large list before any element is read. For example, a count
        /// of 1000 with 40 bytes left gives capacity 40; the read loop still runs 1000 times and
        /// the list grows as needed. A negative count throws InvalidDataException, and a pos past
        /// the end gives capacity 0.
        /// </summary>
        private static int ListCapacity(int count, byte[] r, int pos)
        {
          if (count < 0) throw new InvalidDataException("negative element count");
          return System.Math.Min(count, System.Math.Max(0, r.Length - pos));
        }

        /// <summary>
        /// The oid is ignored; each call returns a new instance, whose properties are then set by
        /// Populate.
        /// </summary>
        public object Create(long oid)
        {
          return new FolderItemQueryCriteria();
        }

        /// <summary>
        /// Reads tag and value pairs from r, starting at pos, and leaves pos just past the 0
        /// terminator. Properties absent from the stream keep their current values on obj. The
        /// initial flag is not read. Example: a tag that maps to local id 2, then the string "abc",
        /// then tag 0, sets TextFilter to "abc" and stops.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          FolderItemQueryCriteria o = (FolderItemQueryCriteria) obj;
          int id;
          // Tag 0 is the end marker that Serialize always writes last, so the loop stops exactly
          // at the end of this object's data.
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes props directly; an id outside the array throws
            // IndexOutOfRangeException.
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* Ordering */:
                // The nested object is resolved by the context; the cast throws
                // InvalidCastException if the context returns another type.
                o.Ordering = (FolderItemQueryOrdering) _cx.GetObject(r, ref pos);
                break;
              case 2 /* TextFilter */:
                o.TextFilter = RemotingUtils.ReadString(r, ref pos);
                break;
              case 3 /* TextFilterIgnoresMainPerformer */:
                o.TextFilterIgnoresMainPerformer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
              case 4 /* UiLanguage */:
                o.UiLanguage = RemotingUtils.ReadString(r, ref pos);
                break;
              case 5 /* LanguagePreferences */:
                // The length prefix that Serialize back-patches is read and dropped here, because
                // the element count and the element reads already mark where the list ends.
                RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                int v_count = RemotingUtils.ReadInteger(r, ref pos);
                // A new list replaces any existing one, so the received list is never merged with
                // old items. With a count of 3 and 100 bytes left, the capacity is 3.
                o.LanguagePreferences = new List<System.String>(ListCapacity(v_count, r, pos));
                for (int i_rec = 0; i_rec < v_count; i_rec++) { System.String item = RemotingUtils.ReadString(r, ref pos); o.LanguagePreferences.Add(item); }
                break;
              default:
                // Unknown ids go to the mapping's Skip, so the next tag is read from the right
                // place.
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        /// <summary>
        /// Writes each property that differs from its default as a tag and a value, in ascending
        /// tag order, then a 0 terminator. A criteria with only TextFilter set to "x" becomes tag
        /// 2, the string, then tag 0. A false TextFilterIgnoresMainPerformer is not written, so
        /// false and absent look the same on the wire.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
          FolderItemQueryCriteria o = (FolderItemQueryCriteria) obj;
          if (o.Ordering != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Ordering, stream, false);
          }
          if (o.TextFilter != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.TextFilter, stream);
          }
          if (o.TextFilterIgnoresMainPerformer != false) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.TextFilterIgnoresMainPerformer, stream);
          }
          if (o.UiLanguage != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(o.UiLanguage, stream);
          }
          if (o.LanguagePreferences != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            // The count and all items must be written between BeginLengthPrefix and
            // EndLengthPrefix, because the returned patch index is where the finished length is
            // filled in. An empty list still writes its tag, the prefix and a count of 0, so it
            // arrives as an empty list rather than null.
            int patchIndex1 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.LanguagePreferences.Count, stream);
            foreach (System.String item in o.LanguagePreferences) { RemotingUtils.WriteString(item, stream); }
            RemotingUtils.EndLengthPrefix(stream, patchIndex1);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        /// <summary>
        /// Remote calls are refused: args is not read, pos is left unchanged, and the callback gets
        /// NotSupported before Call returns.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for QobuzGenre, whose two string properties are Name (id 1) and GenreId (id 2). It has
/// no lists, so it needs no ListCapacity helper.
/// </summary>
public class Eldelin_Broker_Api_QobuzGenre_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_QobuzGenre_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid)
        {
          return new QobuzGenre();
        }

        /// <summary>
        /// Reads Name and GenreId by local id until tag 0, and skips any other mapped property.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          QobuzGenre o = (QobuzGenre) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* Name */:
                o.Name = RemotingUtils.ReadString(r, ref pos);
                break;
              case 2 /* GenreId */:
                o.GenreId = RemotingUtils.ReadString(r, ref pos);
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        /// <summary>
        /// A null string is left out, but an empty string is not null and so is written; after a
        /// round trip, "" stays "" and null stays unset.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
          QobuzGenre o = (QobuzGenre) obj;
          if (o.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.Name, stream);
          }
          if (o.GenreId != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.GenreId, stream);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for SongkickArtistEvents, whose two properties FeaturedEvents (id 1) and AllEvents (id
/// 2) are lists of SongkickEvent objects passed through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_SongkickArtistEvents_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_SongkickArtistEvents_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        private static int ListCapacity(int count, byte[] r, int pos)
        {
          if (count < 0) throw new InvalidDataException("negative element count");
          return System.Math.Min(count, System.Math.Max(0, r.Length - pos));
        }

        public object Create(long oid)
        {
          return new SongkickArtistEvents();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          SongkickArtistEvents o = (SongkickArtistEvents) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* FeaturedEvents */:
                // The list's length prefix is discarded; the count that follows controls how many
                // elements are read.
                RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                int v_count = RemotingUtils.ReadInteger(r, ref pos);
                o.FeaturedEvents = new List<SongkickEvent>(ListCapacity(v_count, r, pos));
                // Each element is read as a nested object through the context and cast to
                // SongkickEvent. The loop runs v_count times whatever capacity ListCapacity
                // returned.
                for (int i_rec = 0; i_rec < v_count; i_rec++) { SongkickEvent item = (SongkickEvent) _cx.GetObject(r, ref pos); o.FeaturedEvents.Add(item); }
                break;
              case 2 /* AllEvents */:
                RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                // The name has a suffix because all switch sections share one declaration scope,
                // and v_count is already declared in case 1.
                int v_count_2 = RemotingUtils.ReadInteger(r, ref pos);
                o.AllEvents = new List<SongkickEvent>(ListCapacity(v_count_2, r, pos));
                for (int i_rec = 0; i_rec < v_count_2; i_rec++) { SongkickEvent item_2 = (SongkickEvent) _cx.GetObject(r, ref pos); o.AllEvents.Add(item_2); }
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          SongkickArtistEvents o = (SongkickArtistEvents) obj;
          // Each list gets its own tag, prefix and count; an event held in both lists is passed to
          // PutObject once for each list.
          if (o.FeaturedEvents != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            int patchIndex1 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.FeaturedEvents.Count, stream);
            foreach (SongkickEvent item in o.FeaturedEvents) { _cx.PutObject(item, stream, false); }
            RemotingUtils.EndLengthPrefix(stream, patchIndex1);
          }
          if (o.AllEvents != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            int patchIndex1_2 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AllEvents.Count, stream);
            foreach (SongkickEvent item_2 in o.AllEvents) { _cx.PutObject(item_2, stream, false); }
            RemotingUtils.EndLengthPrefix(stream, patchIndex1_2);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for SongkickEvent, with eleven properties: an int Id, several strings, a string list of
/// Artists, two NullDate values, a double Distance and a bool Canceled.
/// </summary>
public class Eldelin_Broker_Api_SongkickEvent_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_SongkickEvent_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        private static int ListCapacity(int count, byte[] r, int pos)
        {
          if (count < 0) throw new InvalidDataException("negative element count");
          return System.Math.Min(count, System.Math.Max(0, r.Length - pos));
        }

        public object Create(long oid)
        {
          return new SongkickEvent();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          SongkickEvent o = (SongkickEvent) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* Id */:
                // Serialize leaves out an Id of 0, so on the wire a 0 Id and a missing Id are the
                // same.
                o.Id = RemotingUtils.ReadInteger(r, ref pos);
                break;
              case 2 /* Name */:
                o.Name = RemotingUtils.ReadString(r, ref pos);
                break;
              case 3 /* Artists */:
                {
                  RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                  int v_count_3 = RemotingUtils.ReadInteger(r, ref pos);
                  o.Artists = new List<System.String>(ListCapacity(v_count_3, r, pos));
                  for (int i_rec = 0; i_rec < v_count_3; i_rec++) { System.String item_3 = RemotingUtils.ReadString(r, ref pos); o.Artists.Add(item_3); }
                }
                break;
              case 4 /* Type */:
                o.Type = RemotingUtils.ReadString(r, ref pos);
                break;
              case 5 /* Url */:
                o.Url = RemotingUtils.ReadString(r, ref pos);
                break;
              case 6 /* Date */:
                {
                  // Like a list, a NullDate is wrapped in a length prefix; the prefix is dropped
                  // and the shared NullDate codec from CustomValues reads the value itself.
                  RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                  Zalsabex.NullDate __tmp_var_4;
                  // The codec is cast to ICustomValue<NullDate>, and the decoded value is assigned
                  // straight to Date.
                  __tmp_var_4 = ((ICustomValue<Zalsabex.NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos); Zalsabex.NullDate item_4 = __tmp_var_4; o.Date = item_4;
                }
                break;
              case 7 /* EndDate */:
                {
                  // EndDate uses the same prefix and codec as Date, under id 7.
                  RemotingUtils.ReadInteger(r, ref pos); // length: ignored
                  Zalsabex.NullDate __tmp_var_5;
                  __tmp_var_5 = ((ICustomValue<Zalsabex.NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos); Zalsabex.NullDate item_5 = __tmp_var_5; o.EndDate = item_5;
                }
                break;
              case 8 /* Venue */:
                o.Venue = RemotingUtils.ReadString(r, ref pos);
                break;
              case 9 /* Location */:
                o.Location = RemotingUtils.ReadString(r, ref pos);
                break;
              case 10 /* Distance */:
                // Distance is read as a double; Serialize writes it only when it is not equal to
                // 0.
                o.Distance = RemotingUtils.ReadDouble(r, ref pos);
                break;
              case 11 /* Canceled */:
                o.Canceled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          SongkickEvent o = (SongkickEvent) obj;
          // Id 0, Distance 0 and Canceled false are all left out, so a reader sees those defaults
          // as absent.
          if (o.Id != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(o.Id, stream);
          }
          if (o.Name != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Name, stream);
          }
          if (o.Artists != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            int patchIndex1_3 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.Artists.Count, stream);
            foreach (System.String item_6 in o.Artists) { RemotingUtils.WriteString(item_6, stream); }
            RemotingUtils.EndLengthPrefix(stream, patchIndex1_3);
          }
          if (o.Type != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(o.Type, stream);
          }
          if (o.Url != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.Url, stream);
          }
          // A Date is written only when it compares unequal to null cast to NullDate; the codec
          // output goes inside a length prefix, to match the read in Populate.
          if (o.Date != (Zalsabex.NullDate) null) {
            RemotingUtils.WriteFlexInt(6, stream);
            int patchIndex1_4 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(o.Date, stream);
            RemotingUtils.EndLengthPrefix(stream, patchIndex1_4);
          }
          if (o.EndDate != (Zalsabex.NullDate) null) {
            RemotingUtils.WriteFlexInt(7, stream);
            int patchIndex1_5 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(o.EndDate, stream);
            RemotingUtils.EndLengthPrefix(stream, patchIndex1_5);
          }
          if (o.Venue != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.Venue, stream);
          }
          if (o.Location != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(o.Location, stream);
          }
          // The check uses numeric equality, so -0.0 is left out as 0, while NaN compares unequal
          // to 0 and is written.
          if (o.Distance != 0) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteDouble(o.Distance, stream);
          }
          if (o.Canceled != false) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(o.Canceled, stream);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for TidalPromotion, which has no mapped properties: Populate skips everything it
/// receives and Serialize writes only the terminator.
/// </summary>
public class Eldelin_Broker_Api_TidalPromotion_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_TidalPromotion_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid)
        {
          return new TidalPromotion();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          TidalPromotion o = (TidalPromotion) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              // With no cases, each incoming property goes to the mapping's Skip, so the object is
              // consumed up to tag 0 and left unchanged.
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          // The cast still throws InvalidCastException if obj is not a TidalPromotion, even though
          // no property is read.
          TidalPromotion o = (TidalPromotion) obj;
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for TidalMood, with properties Name (id 1) and Path (id 2), both strings, and Image (id
/// 3), a nested object handled by the context.
/// </summary>
public class Eldelin_Broker_Api_TidalMood_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_TidalMood_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid)
        {
          return new TidalMood();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          TidalMood o = (TidalMood) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* Name */:
                o.Name = RemotingUtils.ReadString(r, ref pos);
                break;
              case 2 /* Path */:
                o.Path = RemotingUtils.ReadString(r, ref pos);
                break;
              case 3 /* Image */:
                // Image is read as a nested object through the context and cast to Image.
                o.Image = (Image) _cx.GetObject(r, ref pos);
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          TidalMood o = (TidalMood) obj;
          if (o.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.Name, stream);
          }
          if (o.Path != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Path, stream);
          }
          if (o.Image != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            // Image is written through the context, the same way Populate reads it back with
            // GetObject.
            _cx.PutObject(o.Image, stream, false);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for TidalGenre, with the same layout and ids as TidalMood: Name, Path and a nested
/// Image.
/// </summary>
public class Eldelin_Broker_Api_TidalGenre_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_TidalGenre_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid)
        {
          return new TidalGenre();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          TidalGenre o = (TidalGenre) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* Name */:
                o.Name = RemotingUtils.ReadString(r, ref pos);
                break;
              case 2 /* Path */:
                o.Path = RemotingUtils.ReadString(r, ref pos);
                break;
              case 3 /* Image */:
                // A null Image leaves tag 3 out of the stream, so the property is only set here
                // when the sender had one.
                o.Image = (Image) _cx.GetObject(r, ref pos);
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          TidalGenre o = (TidalGenre) obj;
          if (o.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.Name, stream);
          }
          if (o.Path != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Path, stream);
          }
          if (o.Image != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.Image, stream, false);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
/// <summary>
/// Adapter for TidalCollection, with properties TidalCollectionId (id 1), Name (id 2) and an int
/// AlbumCount (id 3).
/// </summary>
public class Eldelin_Broker_Api_TidalCollection_Adapter : ITypeAdapter {

        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_TidalCollection_Adapter(IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid)
        {
          return new TidalCollection();
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
          TidalCollection o = (TidalCollection) obj;
          int id;
          while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping pm = props[id];
            switch (pm.LocalId) {
              case 1 /* TidalCollectionId */:
                o.TidalCollectionId = RemotingUtils.ReadString(r, ref pos);
                break;
              case 2 /* Name */:
                o.Name = RemotingUtils.ReadString(r, ref pos);
                break;
              case 3 /* AlbumCount */:
                // AlbumCount is read as a plain integer; when the tag is absent, any existing
                // count is left unchanged.
                o.AlbumCount = RemotingUtils.ReadInteger(r, ref pos);
                break;
              default:
                pm.Skip(r, ref pos);
                break;
            }
          }
        }

        public void Serialize(object obj, Stream stream)
        {
          TidalCollection o = (TidalCollection) obj;
          if (o.TidalCollectionId != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.TidalCollectionId, stream);
          }
          if (o.Name != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Name, stream);
          }
          // An AlbumCount of 0 is not written, so an empty collection and a missing count look
          // alike to the reader.
          if (o.AlbumCount != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(o.AlbumCount, stream);
          }
          // serialize terminator
          RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {
        }

        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] args, ref int pos
                       , ResultCallback<byte[]> cb_result)
        {
          // nothing to do
          cb_result(Status.NotSupported);
        }
      }
