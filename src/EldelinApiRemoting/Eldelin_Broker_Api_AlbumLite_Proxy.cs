/*
 * Holds the client-side copy of one remote album and keeps it in step with byte-encoded property
 * streams. The constructor records only the remoting context and object id. Populate then walks a
 * stream of property ids and values, writing each value into its backing field; with initial false
 * it raises the write barrier and clears every field first, and after decoding it fires Changed.
 * The explicit interface properties hand each field out through the base class's Read, and Copy
 * gives that base class a shallow clone. Remote events and value-returning calls are refused with
 * exceptions.
 */
using System;
using System.Collections.Generic;

using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;

using THIS_CLASS = Eldelin_Broker_Api_AlbumLite_Proxy;

/// <summary>
/// Client-side proxy for one remote album object, identified by the context and object id it was
/// created with. Its fields start at their defaults and are filled only by Populate. Callers see
/// them through the explicit interface properties, each of which goes through the base class's
/// Read.
/// </summary>
public class Eldelin_Broker_Api_AlbumLite_Proxy : SharedObject<Eldelin_Broker_Api_AlbumLite_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.AlbumLite 
{
   /// <summary>
   /// Remoting context used to resolve nested object references while decoding, and exposed through
   /// IReferenceTypeProxy.Context.
   /// </summary>
   private readonly IRemotingContext _cx; 
   /// <summary>
   /// Object id exposed through IReferenceTypeProxy.ObjectId; it is set once here and never
   /// changes.
   /// </summary>
   private readonly long _oid; 

   /// <summary>
   /// Nullable so an id that is missing from the stream, or read as absent by ReadOptionalLong,
   /// comes out as null rather than 0.
   /// </summary>
   private long? _backing__Eldelin_Broker_Api_AlbumLite_roonalbumid;
   private long? _backing__Eldelin_Broker_Api_AlbumLite_roonreleaseid;
   /// <summary>
   /// Enum field written from a raw integer in Populate; Reset puts it back to the enum's zero
   /// value.
   /// </summary>
   private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AlbumLite_contentsource;
   /// <summary>
   /// NullDate fields accept null, and Reset uses that, so a date missing from the latest stream
   /// reads as null rather than as some placeholder date.
   /// </summary>
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate;
   /// <summary>
   /// The four venue strings are read one by one with ReadString and are null until a stream sets
   /// them.
   /// </summary>
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuename;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry;
   /// <summary>
   /// The one field whose value Populate builds itself, as a new List of strings, rather than
   /// taking it from a reader or from the context.
   /// </summary>
   private IList<string> _backing__Eldelin_Broker_Api_AlbumLite_shownotes;
   /// <summary>
   /// Plain bool flags cannot show absence: after Reset, a flag the stream omits and a flag sent as
   /// false both read as false.
   /// </summary>
   private bool _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isidentified;
   private string _backing__Eldelin_Broker_Api_AlbumLite_title;
   /// <summary>
   /// Reference fields like this one are resolved through _cx.GetObject while decoding, then cast
   /// to the field's type.
   /// </summary>
   private Zalsabex.Broker.Api.LocalizedTextLookup _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle;
   private string _backing__Eldelin_Broker_Api_AlbumLite_filterkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_sortkey;
   /// <summary>
   /// Filled by casting a raw integer to the enum, and C# does not check that cast, so a number
   /// with no named member is stored as it is.
   /// </summary>
   private Zalsabex.Broker.Api.AlbumType _backing__Eldelin_Broker_Api_AlbumLite_type;
   /// <summary>
   /// A plain optional integer, separate from the per-profile rating held in the next field.
   /// </summary>
   private int? _backing__Eldelin_Broker_Api_AlbumLite_rating;
   /// <summary>
   /// Per-profile value decoded by a custom-value reader, not by a RemotingUtils call.
   /// </summary>
   private Zalsabex.Broker.Api.ProfileData<int?> _backing__Eldelin_Broker_Api_AlbumLite_profilerating;
   private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_AlbumLite_image;
   /// <summary>
   /// DataList fields are nested remote objects resolved through the context, not lists that
   /// Populate builds.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_AlbumLite_tags;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedby;
   private Zalsabex.Broker.Api.LocalizedTextLookup _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey;
   /// <summary>
   /// Optional id read with ReadOptionalLong, so null after Reset or when absent from the stream.
   /// </summary>
   private long? _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_AlbumLite_mainperformers;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists;
   /// <summary>
   /// The two double fields are optional and read with ReadOptionalDouble.
   /// </summary>
   private double? _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange;
   private double? _backing__Eldelin_Broker_Api_AlbumLite_popularity;
   /// <summary>
   /// Genres as strings; the next field holds the same topic as objects, and each has its own wire
   /// id and case.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_AlbumLite_genres;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite> _backing__Eldelin_Broker_Api_AlbumLite_genreobjects;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_AlbumLite_labels;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_ispick;
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_isfavorite;
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_isbanned;
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_islistenlater;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_releasedate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate;
   /// <summary>
   /// The only DateTime field; it uses ReadOptionalDateTime, unlike the NullDate fields, which go
   /// through a custom-value reader.
   /// </summary>
   private DateTime? _backing__Eldelin_Broker_Api_AlbumLite_importdate;
   /// <summary>
   /// The two media counts are optional integers, null when absent.
   /// </summary>
   private int? _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber;
   private int? _backing__Eldelin_Broker_Api_AlbumLite_mediacount;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isduplicate;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_ishidden;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_islive;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_iscompilation;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isbootleg;
   /// <summary>
   /// This field and the aggregated one after it share one custom-value reader but are set by
   /// different property ids.
   /// </summary>
   private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_AlbumLite_playinfo;
   private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated;
   /// <summary>
   /// Nested object resolved through the context; Reset clears it to null.
   /// </summary>
   private Zalsabex.Broker.Api.AlbumFormat _backing__Eldelin_Broker_Api_AlbumLite_albumformat;
   private string _backing__Eldelin_Broker_Api_AlbumLite_version;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc> _backing__Eldelin_Broker_Api_AlbumLite_discs;
   /// <summary>
   /// Non-nullable, so a missing id and a real id of 0 both read as 0.
   /// </summary>
   private long _backing__Eldelin_Broker_Api_AlbumBase_albumid;
   /// <summary>
   /// Nested object resolved through the context like the other reference fields.
   /// </summary>
   private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_AlbumBase_broker;
   /// <summary>
   /// Set only by the AlbumBase Source id; the ContentSource field above has the same enum type but
   /// its own id and case.
   /// </summary>
   private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AlbumBase_source;
   /// <summary>
   /// Only fills the identity fields. The album data stays at its defaults until the first Populate
   /// call.
   /// </summary>
   internal Eldelin_Broker_Api_AlbumLite_Proxy(IRemotingContext cx, long oid) 
   {
       // Populate calls _cx.GetObject for every nested-object property, so a null context would
       // throw NullReferenceException as soon as such a property arrived.
       _cx     = cx; 
       // Returned by IReferenceTypeProxy.ObjectId for the life of the object.
       _oid    = oid; 
   }

   /// <summary>
   /// MemberwiseClone makes a shallow copy, so the copy shares the same list and object references,
   /// including the ShowNotes list and the DataList instances. Populate replaces those fields with
   /// new references instead of changing them, so existing copies keep the values they already had.
   /// </summary>
   protected override THIS_CLASS Copy()
   {
      // The clone also takes the readonly _cx and _oid, so a copy reports the same Context and
      // ObjectId as its source.
      THIS_CLASS h = (THIS_CLASS)MemberwiseClone();
      return h;
   }

   /// <summary>
   /// Explicit interface members, reachable only through an IReferenceTypeProxy reference, not
   /// through the class type.
   /// </summary>
   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
   long    IReferenceTypeProxy.ObjectId { get { return _oid; } }

   /// <summary>
   /// Puts every backing field back to its default, so a property missing from an update reads as
   /// null, false, zero or the enum default, not as its earlier value. Any field added to the class
   /// must be cleared here too, or it will carry stale data across updates.
   /// </summary>
   internal void Reset() 
   {
      // The assignments follow the field declarations one to one, which makes it easy to check
      // that no field is missed.
      _backing__Eldelin_Broker_Api_AlbumLite_roonalbumid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_roonreleaseid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_contentsource = default(Zalsabex.Broker.Api.MediaSource);
      // Dates are set to null rather than to a default date value, matching how an absent date
      // should read.
      _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuename = null;
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity = null;
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry = null;
      // Null here marks that no notes arrived; a stream that sends ShowNotes with a count of zero
      // gives an empty list instead, so the two cases stay apart.
      _backing__Eldelin_Broker_Api_AlbumLite_shownotes = null;
      _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata = false;
      _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isidentified = false;
      _backing__Eldelin_Broker_Api_AlbumLite_title = null;
      _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle = null;
      _backing__Eldelin_Broker_Api_AlbumLite_filterkey = null;
      _backing__Eldelin_Broker_Api_AlbumLite_sortkey = null;
      // The enum's zero value, the same one a stream would produce by sending 0.
      _backing__Eldelin_Broker_Api_AlbumLite_type = default(Zalsabex.Broker.Api.AlbumType);
      _backing__Eldelin_Broker_Api_AlbumLite_rating = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_profilerating = null;
      _backing__Eldelin_Broker_Api_AlbumLite_image = null;
      _backing__Eldelin_Broker_Api_AlbumLite_tags = null;
      _backing__Eldelin_Broker_Api_AlbumLite_performedby = null;
      _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby = null;
      _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey = null;
      _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey = null;
      _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey = null;
      // Optional ids return to null, not to 0.
      _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_mainperformers = null;
      _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists = false;
      _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange = default(double?);
      _backing__Eldelin_Broker_Api_AlbumLite_popularity = default(double?);
      _backing__Eldelin_Broker_Api_AlbumLite_genres = null;
      _backing__Eldelin_Broker_Api_AlbumLite_genreobjects = null;
      _backing__Eldelin_Broker_Api_AlbumLite_labels = null;
      _backing__Eldelin_Broker_Api_AlbumLite_ispick = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isfavorite = null;
      _backing__Eldelin_Broker_Api_AlbumLite_isbanned = null;
      _backing__Eldelin_Broker_Api_AlbumLite_islistenlater = null;
      _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_releasedate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate = null;
      _backing__Eldelin_Broker_Api_AlbumLite_importdate = default(DateTime?);
      _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_mediacount = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isduplicate = false;
      _backing__Eldelin_Broker_Api_AlbumLite_ishidden = false;
      _backing__Eldelin_Broker_Api_AlbumLite_islive = false;
      _backing__Eldelin_Broker_Api_AlbumLite_iscompilation = false;
      _backing__Eldelin_Broker_Api_AlbumLite_isbootleg = false;
      // Per-profile values go back to null, so a missing one cannot be told from one the stream
      // never sent.
      _backing__Eldelin_Broker_Api_AlbumLite_playinfo = null;
      _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated = null;
      _backing__Eldelin_Broker_Api_AlbumLite_albumformat = null;
      _backing__Eldelin_Broker_Api_AlbumLite_version = null;
      _backing__Eldelin_Broker_Api_AlbumLite_discs = null;
      // 0L is the only value this non-nullable id can fall back to.
      _backing__Eldelin_Broker_Api_AlbumBase_albumid = 0L;
      _backing__Eldelin_Broker_Api_AlbumBase_broker = null;
      // Same default as the ContentSource field, though the two are cleared separately.
      _backing__Eldelin_Broker_Api_AlbumBase_source = default(Zalsabex.Broker.Api.MediaSource);
   }

      /// <summary>
      /// Decodes a stream of (property id, value) pairs from r, starting at pos, and leaves pos
      /// just past the terminating zero id. props is indexed by the wire id. An id that is negative
      /// or beyond its length throws IndexOutOfRangeException, and the decode stops partway
      /// through.
      /// </summary>
      internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) 
   {
       // An update is a full replacement, not a delta. The barrier is raised first and the fields
       // are then cleared, so only the properties present in this stream end up with values.
       if (!initial)
       {
           WriteBarrier(false);
           // On an initial call nothing is cleared, so fields keep what they held before the call,
           // which for a newly built proxy are the defaults.
           Reset();
       }
       // Id 0 ends the property list, so an empty list is a single zero and leaves every field at
       // its default.
       int id;
       // ReadFlexInt moves pos past the id. For a stream holding a Title id, its string, then 0,
       // the loop runs once, sets the title and exits with pos just past the 0.
       while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
       {
           // The wire id indexes props directly, so props needs an entry at every id the sender
           // can use.
           var p = props[id];
           // The switch uses the mapping's LocalId, not the wire id, so the two numberings can
           // differ.
           switch (p.LocalId)
           {
               // Each case reads exactly its value's encoding and nothing more, so the next
               // ReadFlexInt lands on the next property id.
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ZalsabexAlbumId:
                   // ReadOptionalLong yields a long?, so the stream can set this field to null on
                   // purpose.
                   _backing__Eldelin_Broker_Api_AlbumLite_roonalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ZalsabexReleaseId:
                   _backing__Eldelin_Broker_Api_AlbumLite_roonreleaseid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ContentSource:
                   // Raw integer cast to the enum with no range check.
                   _backing__Eldelin_Broker_Api_AlbumLite_contentsource = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowPerformanceDate:
                   // The integer read here is discarded. It still has to be consumed so that pos
                   // sits at the start of the custom NullDate encoding. The same pattern appears
                   // in every custom-value case below.
                   RemotingUtils.ReadInteger(r, ref pos);
                   // The shared NullDate reader is cast to ICustomValue and reads from r, moving
                   // pos past the date.
                   _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowVenueName:
                   // Strings are read with ReadString, and each venue field has its own id.
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuename = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowVenueCity:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowVenueState:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowVenueCountry:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ShowNotes:
                   // The first integer is discarded to keep the stream aligned. The second integer
                   // is the element count.
                   RemotingUtils.ReadInteger(r, ref pos);
                   // If the count is zero, the result is an empty list, not null. A negative count
                   // makes the List constructor throw ArgumentOutOfRangeException.
                   int noteCount = RemotingUtils.ReadInteger(r, ref pos);
                   // A new list is built on every decode, so a list obtained from an earlier read
                   // or copy is never changed.
                   _backing__Eldelin_Broker_Api_AlbumLite_shownotes = new List<string>(noteCount);
                   // For a count of 2 the loop makes two ReadString calls and ends with a two-item
                   // list in wire order.
                   for (int i = 0; i < noteCount; i++)
                   {
                       string note;
                       {
                           note = RemotingUtils.ReadString(r, ref pos);
                       }
                       // Items go into the field's list in the order they were read.
                       _backing__Eldelin_Broker_Api_AlbumLite_shownotes.Add(note);
                   }
                   // pos now sits past the last note, ready for the next property id.
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.HasShowData:
                   // Booleans are read with ReadBoolean and stored directly, with no absent state.
                   _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.HasVenueData:
                   _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsDownloadSupported:
                   _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsIdentified:
                   _backing__Eldelin_Broker_Api_AlbumLite_isidentified = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Title:
                   // Plain string; Reset sets it to null, so an update without a title leaves it
                   // null.
                   _backing__Eldelin_Broker_Api_AlbumLite_title = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.LocalizedTitle:
                   // Nested objects are resolved through the context, and the result is cast to
                   // the expected type. An object of a different type throws InvalidCastException.
                   _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle = (Zalsabex.Broker.Api.LocalizedTextLookup)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.FilterKey:
                   _backing__Eldelin_Broker_Api_AlbumLite_filterkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.SortKey:
                   _backing__Eldelin_Broker_Api_AlbumLite_sortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Type:
                   // Raw integer cast straight to AlbumType, like the other enum cases.
                   _backing__Eldelin_Broker_Api_AlbumLite_type = (Zalsabex.Broker.Api.AlbumType)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Rating:
                   // Optional integer, so null can arrive from the stream as well as from Reset.
                   _backing__Eldelin_Broker_Api_AlbumLite_rating = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ProfileRating:
                   // As with the dates, the leading integer is read only so that pos lands on the
                   // custom value's own encoding.
                   RemotingUtils.ReadInteger(r, ref pos);
                   // Decoded by the ProfileData int? reader, which moves pos past its own
                   // encoding.
                   _backing__Eldelin_Broker_Api_AlbumLite_profilerating = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<int?>>)CustomValues.Eldelin_Broker_Api_ProfileData_nullint).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Image:
                   // Image is resolved through the context like the other nested objects; the cast
                   // fails if the context returns some other type.
                   _backing__Eldelin_Broker_Api_AlbumLite_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Tags:
                   // The tag list is a nested remote object, so its contents come from the
                   // context, not from this decode.
                   _backing__Eldelin_Broker_Api_AlbumLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.PerformedBy:
                   _backing__Eldelin_Broker_Api_AlbumLite_performedby = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.LocalizedPerformedBy:
                   // Localized text for the performer, resolved the same way as LocalizedTitle.
                   _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby = (Zalsabex.Broker.Api.LocalizedTextLookup)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.PerformedByFilterKey:
                   _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.PerformedBySortKey:
                   // The three performer key strings each come with their own property id and are
                   // read alone.
                   _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.LastFirstPerformedBySortKey:
                   _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.LibraryAlbumId:
                   // Optional long; null in the stream clears the field just as Reset does.
                   _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.MainPerformers:
                   // Performers come as a nested DataList from the context.
                   _backing__Eldelin_Broker_Api_AlbumLite_mainperformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsVariousArtists:
                   _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.LoudnessRange:
                   // LoudnessRange and Popularity are read as optional doubles.
                   _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange = RemotingUtils.ReadOptionalDouble(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Popularity:
                   _backing__Eldelin_Broker_Api_AlbumLite_popularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Genres:
                   // The string genre list and the genre object list below are separate nested
                   // objects.
                   _backing__Eldelin_Broker_Api_AlbumLite_genres = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.GenreObjects:
                   _backing__Eldelin_Broker_Api_AlbumLite_genreobjects = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Labels:
                   // Labels are a nested DataList of strings, resolved like the genres.
                   _backing__Eldelin_Broker_Api_AlbumLite_labels = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsPick:
                   // Plain boolean, false when omitted from an update.
                   _backing__Eldelin_Broker_Api_AlbumLite_ispick = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsFavorite:
                   // Each per-profile flag has the same layout: a discarded integer followed by
                   // the profile-data custom value.
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_isfavorite = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsBanned:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // IsFavorite, IsBanned and IsListenLater all decode through the same
                   // ProfileData bool reader.
                   _backing__Eldelin_Broker_Api_AlbumLite_isbanned = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsListenLater:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_islistenlater = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.OriginalReleaseDate:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // All four NullDate properties use the shared NullDate reader after the
                   // discarded integer.
                   _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ReleaseDate:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_releasedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.RecordingStartDate:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.RecordingEndDate:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ImportDate:
                   // ReadOptionalDateTime yields null when the stream marks the date as absent.
                   _backing__Eldelin_Broker_Api_AlbumLite_importdate = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.MaxMediaNumber:
                   // MaxMediaNumber and MediaCount are separate optional integers with no check
                   // between them.
                   _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.MediaCount:
                   _backing__Eldelin_Broker_Api_AlbumLite_mediacount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.ContainsExplicitContent:
                   // The remaining flags, up to IsBootleg, are plain booleans read one by one.
                   _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsExportSupported:
                   _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsDuplicate:
                   _backing__Eldelin_Broker_Api_AlbumLite_isduplicate = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsHidden:
                   _backing__Eldelin_Broker_Api_AlbumLite_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsLive:
                   _backing__Eldelin_Broker_Api_AlbumLite_islive = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsCompilation:
                   _backing__Eldelin_Broker_Api_AlbumLite_iscompilation = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.IsBootleg:
                   _backing__Eldelin_Broker_Api_AlbumLite_isbootleg = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.PlayInfo:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // PlayInfo and PlayInfoAggregated share the ProfileData PlayInfo reader and
                   // differ only in their id and target field.
                   _backing__Eldelin_Broker_Api_AlbumLite_playinfo = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.PlayInfoAggregated:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.AlbumFormat:
                   // Album format is a nested object resolved through the context.
                   _backing__Eldelin_Broker_Api_AlbumLite_albumformat = (Zalsabex.Broker.Api.AlbumFormat)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Version:
                   _backing__Eldelin_Broker_Api_AlbumLite_version = RemotingUtils.ReadString(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumLite.Property.Discs:
                   // Discs come as a nested DataList resolved through the context.
                   _backing__Eldelin_Broker_Api_AlbumLite_discs = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc>)_cx.GetObject(r, ref pos);
                   break;
               // The AlbumBase ids share the same switch as the AlbumLite ids. This relies on
               // their LocalId values not overlapping.
               case (int)Zalsabex.Broker.Api.AlbumBase.Property.AlbumId:
                   // Unlike the optional ids above, this is read as a plain long, and after Reset
                   // it falls back to 0.
                   _backing__Eldelin_Broker_Api_AlbumBase_albumid = RemotingUtils.ReadLong(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumBase.Property.Broker:
                   // Broker reference resolved through the context and cast to the Broker type.
                   _backing__Eldelin_Broker_Api_AlbumBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                   break;
               case (int)Zalsabex.Broker.Api.AlbumBase.Property.Source:
                   // Raw integer cast to MediaSource, stored apart from the ContentSource field.
                   _backing__Eldelin_Broker_Api_AlbumBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               // Properties this proxy does not store are skipped through their mapping, which
               // keeps pos aligned for the ids that follow.
               default:
                   // Reached for any LocalId that matches no case; the mapping knows how far to
                   // move pos, so the value is consumed without being stored.
                   p.Skip(r, ref pos);
                   break;
           }
       }
       // Only updates raise Changed. Handlers are not notified by the initial fill, and they run
       // after every field has been assigned.
       if (!initial)
       {
          // The handler gets this proxy itself as the argument, and by now every field from the
          // stream has been assigned.
          FireEvent<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent, (h) => h(this));  
       }
   }

   /// <summary>
   /// This type declares no remote events, so every event id raises MissingEventException.
   /// </summary>
   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) 
   {
      // The switch holds only a default branch, so every eid reaches the throw.
      int k = eid;
      switch (k)
      {
         default:
                                                // The message carries the id, so eid 3 gives
                                                // "unknown event id: 3".
                                                throw new MissingEventException("unknown event id: " + eid.ToString());
      }
   }

   /// <summary>
   /// Handlers are registered against the static event key through the base class rather than
   /// through a delegate field on this object.
   /// </summary>
   event Action<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.AlbumLite.Changed {
      // Adds value under the shared static key through the base class's AddHandler.
      add { AddHandler<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent,value); }
      // Removes through the same static key that add used.
      remove { RemoveHandler<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent,value); }
   }

   /// <summary>
   /// Calls that return values are rejected with a RemotingException every time. Only the
   /// asynchronous form with result callbacks is supported.
   /// </summary>
   bool Zalsabex.Broker.Api.ListenLaterLite.GetIsListenLater(System.Guid profileid)
   {
     // Thrown on every call, whatever profileid is passed.
     throw new RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
   }

   /// <summary>
   /// Every getter reads its field through the base class's Read with a selector lambda, not
   /// directly. Any new property should follow the same pattern.
   /// </summary>
   long? Zalsabex.Broker.Api.AlbumLite.ZalsabexAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_roonalbumid); } } 
   /// <summary>
   /// The selector receives the instance s from Read and never touches this, so Read decides which
   /// instance the field is read from.
   /// </summary>
   long? Zalsabex.Broker.Api.AlbumLite.ZalsabexReleaseId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_roonreleaseid); } } 
   Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.AlbumLite.ContentSource { get { return Read<Zalsabex.Broker.Api.MediaSource>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_contentsource); } } 
   /// <summary>
   /// Null when no date arrived in the latest stream.
   /// </summary>
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.ShowPerformanceDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showperformancedate); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueName { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuename); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueCity { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuecity); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueState { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuestate); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueCountry { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry); } } 
   /// <summary>
   /// Null when ShowNotes was absent and an empty list when the stream sent a count of zero.
   /// </summary>
   IList<string> Zalsabex.Broker.Api.AlbumLite.ShowNotes { get { return Read<IList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_shownotes); } } 
   /// <summary>
   /// Flags like this one read false both when sent as false and when absent.
   /// </summary>
   bool Zalsabex.Broker.Api.AlbumLite.HasShowData { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_hasshowdata); } } 
   bool Zalsabex.Broker.Api.AlbumLite.HasVenueData { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsDownloadSupported { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsIdentified { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isidentified); } } 
   /// <summary>
   /// Null until a stream sets it, and again after an update that leaves it out.
   /// </summary>
   string Zalsabex.Broker.Api.AlbumLite.Title { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_title); } } 
   Zalsabex.Broker.Api.LocalizedTextLookup Zalsabex.Broker.Api.AlbumLite.LocalizedTitle { get { return Read<Zalsabex.Broker.Api.LocalizedTextLookup>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_localizedtitle); } } 
   string Zalsabex.Broker.Api.AlbumLite.FilterKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_filterkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.SortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_sortkey); } } 
   /// <summary>
   /// Can return a number with no named AlbumType member, since Populate does not check the cast.
   /// </summary>
   Zalsabex.Broker.Api.AlbumType Zalsabex.Broker.Api.AlbumLite.Type { get { return Read<Zalsabex.Broker.Api.AlbumType>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_type); } } 
   int? Zalsabex.Broker.Api.AlbumLite.Rating { get { return Read<int?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_rating); } } 
   /// <summary>
   /// Per-profile rating, separate from the plain Rating above.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<int?> Zalsabex.Broker.Api.AlbumLite.ProfileRating { get { return Read<Zalsabex.Broker.Api.ProfileData<int?>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_profilerating); } } 
   Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AlbumLite.Image { get { return Read<Zalsabex.Broker.Api.Image>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_image); } } 
   /// <summary>
   /// Hands out the DataList reference that the context resolved.
   /// </summary>
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.AlbumLite.Tags { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_tags); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedBy { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedby); } } 
   Zalsabex.Broker.Api.LocalizedTextLookup Zalsabex.Broker.Api.AlbumLite.LocalizedPerformedBy { get { return Read<Zalsabex.Broker.Api.LocalizedTextLookup>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedByFilterKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedBySortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.LastFirstPerformedBySortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey); } } 
   /// <summary>
   /// Null when absent, since the field is optional.
   /// </summary>
   long? Zalsabex.Broker.Api.AlbumLite.LibraryAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.AlbumLite.MainPerformers { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_mainperformers); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsVariousArtists { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isvariousartists); } } 
   double? Zalsabex.Broker.Api.AlbumLite.LoudnessRange { get { return Read<double?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_loudnessrange); } } 
   double? Zalsabex.Broker.Api.AlbumLite.Popularity { get { return Read<double?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_popularity); } } 
   /// <summary>
   /// String genres; GenreObjects below returns the object list.
   /// </summary>
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.AlbumLite.Genres { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_genres); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite> Zalsabex.Broker.Api.AlbumLite.GenreObjects { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_genreobjects); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.AlbumLite.Labels { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_labels); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsPick { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_ispick); } } 
   /// <summary>
   /// The three per-profile flags return ProfileData objects, or null when absent.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsFavorite { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isfavorite); } } 
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsBanned { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isbanned); } } 
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsListenLater { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_islistenlater); } } 
   /// <summary>
   /// Each of the four date getters returns a NullDate that may be null.
   /// </summary>
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.OriginalReleaseDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.ReleaseDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_releasedate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.RecordingStartDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.RecordingEndDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_recordingenddate); } } 
   /// <summary>
   /// Null when absent or when the stream sent no date.
   /// </summary>
   DateTime? Zalsabex.Broker.Api.AlbumLite.ImportDate { get { return Read<DateTime?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_importdate); } } 
   int? Zalsabex.Broker.Api.AlbumLite.MaxMediaNumber { get { return Read<int?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber); } } 
   int? Zalsabex.Broker.Api.AlbumLite.MediaCount { get { return Read<int?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_mediacount); } } 
   bool Zalsabex.Broker.Api.AlbumLite.ContainsExplicitContent { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsExportSupported { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isexportsupported); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsDuplicate { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isduplicate); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsHidden { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_ishidden); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsLive { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_islive); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsCompilation { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_iscompilation); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsBootleg { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isbootleg); } } 
   /// <summary>
   /// PlayInfo and PlayInfoAggregated return separate fields, though one reader decodes both.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.AlbumLite.PlayInfo { get { return Read<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_playinfo); } } 
   Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.AlbumLite.PlayInfoAggregated { get { return Read<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated); } } 
   /// <summary>
   /// Returns the nested format object, null after an update that leaves it out.
   /// </summary>
   Zalsabex.Broker.Api.AlbumFormat Zalsabex.Broker.Api.AlbumLite.AlbumFormat { get { return Read<Zalsabex.Broker.Api.AlbumFormat>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_albumformat); } } 
   string Zalsabex.Broker.Api.AlbumLite.Version { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_version); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc> Zalsabex.Broker.Api.AlbumLite.Discs { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_discs); } } 
   /// <summary>
   /// Returns 0 both for a real id of 0 and when the id is absent.
   /// </summary>
   long Zalsabex.Broker.Api.AlbumBase.AlbumId { get { return Read<long>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_albumid); } } 
   /// <summary>
   /// Nested Broker reference, null until a stream sets it.
   /// </summary>
   Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.AlbumBase.Broker { get { return Read<Zalsabex.Broker.Api.Broker>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_broker); } } 
   /// <summary>
   /// Reads the AlbumBase source field, not the ContentSource field.
   /// </summary>
   Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.AlbumBase.Source { get { return Read<Zalsabex.Broker.Api.MediaSource>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_source); } } 


   /// <summary>
   /// The key is static and shared by all instances of this proxy. Handlers are still added and
   /// fired per object through AddHandler and FireEvent.
   /// </summary>
   static Event<Action< Zalsabex.Broker.Api.AlbumLite> > Eldelin_Broker_Api_AlbumLite_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.AlbumLite>>();
   /// <summary>
   /// Calls the handler with this proxy, the same call the lambda passed to FireEvent makes in
   /// Populate.
   /// </summary>
   void Eldelin_Broker_Api_AlbumLite_ChangedEvent_Invoker(Action< Zalsabex.Broker.Api.AlbumLite> h) { h(this); }
}
