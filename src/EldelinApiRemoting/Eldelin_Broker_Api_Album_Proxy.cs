// Client proxy for Album: written in the form of the generated AlbumLite proxy, for the ids the
// Album adapter beside it writes and dispatches.
using System;
using System.Collections.Generic;
using System.IO;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

using THIS_CLASS = Eldelin_Broker_Api_Album_Proxy;

/// <summary>
/// Stands in for an Album held by the remote side. It keeps a local copy of every property the
/// remote side sends and answers the property getters from that copy. Album's methods become remote
/// calls on the object numbered _oid. Populate fills the copy, replacing it wholesale on updates
/// and then raising AlbumLite.Changed, while NotifyEvent raises Album.Deleted. All interface
/// members are explicit, so they can be reached only through a reference typed as one of the
/// implemented interfaces.
/// </summary>
public class Eldelin_Broker_Api_Album_Proxy : SharedObject<Eldelin_Broker_Api_Album_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Broker.Api.FavoriteLite, Zalsabex.Broker.Api.ListenLaterLite
{
   /// <summary>
   /// Remoting context used to decode nested objects in Populate and NotifyEvent, to encode method
   /// arguments and to send calls; IReferenceTypeProxy.Context hands it back.
   /// </summary>
   private readonly IRemotingContext _cx; 
   /// <summary>
   /// Identity of the remote Album. Every CallMethod names it so the call reaches that object, and
   /// IReferenceTypeProxy.ObjectId returns it.
   /// </summary>
   private readonly long _oid; 

   /// <summary>
   /// Backing fields hold the values last read by Populate; each is written only by Populate and
   /// Reset and read only through the selector its getter passes to Read. The middle of each name
   /// tells which interface owns the property: Album_ for Album's own, AlbumLite_ for AlbumLite's
   /// and AlbumBase_ for AlbumBase's.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> _backing__Eldelin_Broker_Api_Album_images;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> _backing__Eldelin_Broker_Api_Album_credits;
   /// <summary>
   /// Booleans read as false until Populate sets them. They return to false after any update that
   /// leaves them out, because Reset clears them first.
   /// </summary>
   private bool _backing__Eldelin_Broker_Api_Album_isloading;
   private bool _backing__Eldelin_Broker_Api_Album_isidentificationinprogress;
   private string _backing__Eldelin_Broker_Api_Album_country;
   private string _backing__Eldelin_Broker_Api_Album_productcode;
   private string _backing__Eldelin_Broker_Api_Album_catalognumber;
   private bool _backing__Eldelin_Broker_Api_Album_isavailable;
   /// <summary>
   /// These optional ids stay null until ReadOptionalLong supplies a value. Reset returns them to
   /// null, so an update that omits one clears it.
   /// </summary>
   private long? _backing__Eldelin_Broker_Api_Album_tidalalbumid;
   private long? _backing__Eldelin_Broker_Api_Album_qobuzalbumid;
   private long? _backing__Eldelin_Broker_Api_Album_kkboxalbumid;
   /// <summary>
   /// A three-state flag: null means no value was read, which is distinct from false.
   /// </summary>
   private bool? _backing__Eldelin_Broker_Api_Album_ismissingtracks;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track> _backing__Eldelin_Broker_Api_Album_tracks;
   private Zalsabex.Broker.Api.Review _backing__Eldelin_Broker_Api_Album_review;
   private Zalsabex.Broker.Api.DataList<long> _backing__Eldelin_Broker_Api_Album_sourcealbumids;
   /// <summary>
   /// Sooid is kept as it stands. Populate reads it with ReadOptionalSooid, so the field is
   /// nullable like the ids above it.
   /// </summary>
   private System.Sooid? _backing__Eldelin_Broker_Api_Album_externalalbumid;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_Album_localgenres;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_Album_metadatagenres;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_Album_editgenres;
   /// <summary>
   /// Related-album lists hold AlbumLite references decoded by the context. Each list is replaced
   /// whole whenever its property arrives and is never merged.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_seealso;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_similaralbums;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_wasinfluencedby;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_soundssimilar;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_wasinspiredby;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_issequelto;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Album_isparodyof;
   private bool _backing__Eldelin_Broker_Api_Album_alternateversionsready;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion> _backing__Eldelin_Broker_Api_Album_alternateversions;
   private Zalsabex.Broker.Api.AlternateAlbumVersions _backing__Eldelin_Broker_Api_Album_alternatealbumversions;
   private Zalsabex.Broker.Api.PersistentAlbumId _backing__Eldelin_Broker_Api_Album_persistentalbumid;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile> _backing__Eldelin_Broker_Api_Album_associatedimages;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile> _backing__Eldelin_Broker_Api_Album_associateddocuments;
   private long? _backing__Eldelin_Broker_Api_AlbumLite_zalsabexalbumid;
   private long? _backing__Eldelin_Broker_Api_AlbumLite_zalsabexreleaseid;
   private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AlbumLite_contentsource;
   /// <summary>
   /// NullDate fields are decoded by a shared custom-value reader in Populate, after a discarded
   /// leading integer, rather than by a RemotingUtils reader.
   /// </summary>
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuename;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate;
   private string _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry;
   /// <summary>
   /// The only list built in place. Populate creates a List&lt;string&gt; from an inline count and
   /// strings instead of taking an object from the context.
   /// </summary>
   private IList<string> _backing__Eldelin_Broker_Api_AlbumLite_shownotes;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isidentified;
   private string _backing__Eldelin_Broker_Api_AlbumLite_title;
   private Zalsabex.Broker.Api.LocalizedTextLookup _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle;
   private string _backing__Eldelin_Broker_Api_AlbumLite_filterkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_sortkey;
   private Zalsabex.Broker.Api.AlbumType _backing__Eldelin_Broker_Api_AlbumLite_type;
   /// <summary>
   /// Rating is a plain optional int. ProfileRating below is a ProfileData wrapper decoded by a
   /// custom-value reader.
   /// </summary>
   private int? _backing__Eldelin_Broker_Api_AlbumLite_rating;
   private Zalsabex.Broker.Api.ProfileData<int?> _backing__Eldelin_Broker_Api_AlbumLite_profilerating;
   private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_AlbumLite_image;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_AlbumLite_tags;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedby;
   private Zalsabex.Broker.Api.LocalizedTextLookup _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey;
   private string _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey;
   private long? _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_AlbumLite_mainperformers;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists;
   private double? _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange;
   private double? _backing__Eldelin_Broker_Api_AlbumLite_popularity;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_AlbumLite_genres;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite> _backing__Eldelin_Broker_Api_AlbumLite_genreobjects;
   private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_AlbumLite_labels;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_ispick;
   /// <summary>
   /// The three ProfileData&lt;bool&gt; flags share one custom-value reader in Populate.
   /// </summary>
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_isfavorite;
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_isbanned;
   private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_AlbumLite_islistenlater;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_releasedate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate;
   private Zalsabex.NullDate _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate;
   /// <summary>
   /// Read with ReadOptionalDateTime, so it is null when the sender gave no date.
   /// </summary>
   private DateTime? _backing__Eldelin_Broker_Api_AlbumLite_importdate;
   private int? _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber;
   private int? _backing__Eldelin_Broker_Api_AlbumLite_mediacount;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isduplicate;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_ishidden;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_islive;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_iscompilation;
   private bool _backing__Eldelin_Broker_Api_AlbumLite_isbootleg;
   private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_AlbumLite_playinfo;
   private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated;
   private Zalsabex.Broker.Api.AlbumFormat _backing__Eldelin_Broker_Api_AlbumLite_albumformat;
   private string _backing__Eldelin_Broker_Api_AlbumLite_version;
   /// <summary>
   /// Not nullable, so it reads 0 both before the first Populate and after an update that leaves it
   /// out.
   /// </summary>
   private long _backing__Eldelin_Broker_Api_AlbumBase_albumid;
   private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_AlbumBase_broker;
   private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AlbumBase_source;
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc> _backing__Eldelin_Broker_Api_AlbumLite_discs;

   /// <summary>
   /// Stores only the context and the id; every property keeps its type's default until the first
   /// Populate.
   /// </summary>
   internal Eldelin_Broker_Api_Album_Proxy(IRemotingContext cx, long oid) 
   {
       _cx     = cx; 
       _oid    = oid; 
   }

   /// <summary>
   /// MemberwiseClone gives a shallow copy. Value-type fields are duplicated, but lists, DataList
   /// objects and every other reference are shared with this instance, so a change made to a list
   /// through one is seen through the other.
   /// </summary>
   protected override THIS_CLASS Copy()
   {
      THIS_CLASS h = (THIS_CLASS)MemberwiseClone();
      return h;
   }

   /// <summary>
   /// The remoting layer reads back the context and object id through these members; both are fixed
   /// at construction.
   /// </summary>
   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
   long    IReferenceTypeProxy.ObjectId { get { return _oid; } }

   /// <summary>
   /// Sets every backing field to its type's default: null for references and nullables, false for
   /// bool, 0 for AlbumId, and the zero value for enums and structs. Populate calls it before
   /// applying an update, so a property missing from the update reads as that default rather than
   /// its previous value.
   /// </summary>
   internal void Reset() 
   {
      _backing__Eldelin_Broker_Api_Album_images = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>);
      _backing__Eldelin_Broker_Api_Album_credits = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>);
      _backing__Eldelin_Broker_Api_Album_isloading = default(bool);
      _backing__Eldelin_Broker_Api_Album_isidentificationinprogress = default(bool);
      _backing__Eldelin_Broker_Api_Album_country = default(string);
      _backing__Eldelin_Broker_Api_Album_productcode = default(string);
      _backing__Eldelin_Broker_Api_Album_catalognumber = default(string);
      _backing__Eldelin_Broker_Api_Album_isavailable = default(bool);
      _backing__Eldelin_Broker_Api_Album_tidalalbumid = default(long?);
      _backing__Eldelin_Broker_Api_Album_qobuzalbumid = default(long?);
      _backing__Eldelin_Broker_Api_Album_kkboxalbumid = default(long?);
      _backing__Eldelin_Broker_Api_Album_ismissingtracks = default(bool?);
      _backing__Eldelin_Broker_Api_Album_tracks = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>);
      _backing__Eldelin_Broker_Api_Album_review = default(Zalsabex.Broker.Api.Review);
      _backing__Eldelin_Broker_Api_Album_sourcealbumids = default(Zalsabex.Broker.Api.DataList<long>);
      _backing__Eldelin_Broker_Api_Album_externalalbumid = default(System.Sooid?);
      _backing__Eldelin_Broker_Api_Album_localgenres = default(Zalsabex.Broker.Api.DataList<string>);
      _backing__Eldelin_Broker_Api_Album_metadatagenres = default(Zalsabex.Broker.Api.DataList<string>);
      _backing__Eldelin_Broker_Api_Album_editgenres = default(Zalsabex.Broker.Api.DataList<string>);
      _backing__Eldelin_Broker_Api_Album_seealso = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_similaralbums = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_wasinfluencedby = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_soundssimilar = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_wasinspiredby = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_issequelto = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_isparodyof = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>);
      _backing__Eldelin_Broker_Api_Album_alternateversionsready = default(bool);
      _backing__Eldelin_Broker_Api_Album_alternateversions = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>);
      _backing__Eldelin_Broker_Api_Album_alternatealbumversions = default(Zalsabex.Broker.Api.AlternateAlbumVersions);
      _backing__Eldelin_Broker_Api_Album_persistentalbumid = default(Zalsabex.Broker.Api.PersistentAlbumId);
      _backing__Eldelin_Broker_Api_Album_associatedimages = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>);
      _backing__Eldelin_Broker_Api_Album_associateddocuments = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>);
      _backing__Eldelin_Broker_Api_AlbumLite_zalsabexalbumid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_zalsabexreleaseid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_contentsource = default(Zalsabex.Broker.Api.MediaSource);
      _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate = default(Zalsabex.NullDate);
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuename = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_shownotes = default(IList<string>);
      _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isidentified = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_title = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle = default(Zalsabex.Broker.Api.LocalizedTextLookup);
      _backing__Eldelin_Broker_Api_AlbumLite_filterkey = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_sortkey = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_type = default(Zalsabex.Broker.Api.AlbumType);
      _backing__Eldelin_Broker_Api_AlbumLite_rating = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_profilerating = default(Zalsabex.Broker.Api.ProfileData<int?>);
      _backing__Eldelin_Broker_Api_AlbumLite_image = default(Zalsabex.Broker.Api.Image);
      _backing__Eldelin_Broker_Api_AlbumLite_tags = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>);
      _backing__Eldelin_Broker_Api_AlbumLite_performedby = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby = default(Zalsabex.Broker.Api.LocalizedTextLookup);
      _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey = default(string);
      _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid = default(long?);
      _backing__Eldelin_Broker_Api_AlbumLite_mainperformers = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>);
      _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange = default(double?);
      _backing__Eldelin_Broker_Api_AlbumLite_popularity = default(double?);
      _backing__Eldelin_Broker_Api_AlbumLite_genres = default(Zalsabex.Broker.Api.DataList<string>);
      _backing__Eldelin_Broker_Api_AlbumLite_genreobjects = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>);
      _backing__Eldelin_Broker_Api_AlbumLite_labels = default(Zalsabex.Broker.Api.DataList<string>);
      _backing__Eldelin_Broker_Api_AlbumLite_ispick = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isfavorite = default(Zalsabex.Broker.Api.ProfileData<bool>);
      _backing__Eldelin_Broker_Api_AlbumLite_isbanned = default(Zalsabex.Broker.Api.ProfileData<bool>);
      _backing__Eldelin_Broker_Api_AlbumLite_islistenlater = default(Zalsabex.Broker.Api.ProfileData<bool>);
      _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate = default(Zalsabex.NullDate);
      _backing__Eldelin_Broker_Api_AlbumLite_releasedate = default(Zalsabex.NullDate);
      _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate = default(Zalsabex.NullDate);
      _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate = default(Zalsabex.NullDate);
      _backing__Eldelin_Broker_Api_AlbumLite_importdate = default(DateTime?);
      _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_mediacount = default(int?);
      _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isduplicate = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_ishidden = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_islive = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_iscompilation = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_isbootleg = default(bool);
      _backing__Eldelin_Broker_Api_AlbumLite_playinfo = default(Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>);
      _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated = default(Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>);
      _backing__Eldelin_Broker_Api_AlbumLite_albumformat = default(Zalsabex.Broker.Api.AlbumFormat);
      _backing__Eldelin_Broker_Api_AlbumLite_version = default(string);
      _backing__Eldelin_Broker_Api_AlbumBase_albumid = default(long);
      _backing__Eldelin_Broker_Api_AlbumBase_broker = default(Zalsabex.Broker.Api.Broker);
      _backing__Eldelin_Broker_Api_AlbumBase_source = default(Zalsabex.Broker.Api.MediaSource);
      _backing__Eldelin_Broker_Api_AlbumLite_discs = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc>);
   }

   /// <summary>
   /// Property ids as the Album adapter writes them (Album's own members first, then AlbumLite's
   /// and AlbumBase's); 0 ends the list. An update replaces the whole record.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) 
   {
       // On the first fill the fields are still at their defaults from construction, so only later
       // updates need the barrier and the reset.
       if (!initial)
       {
           // WriteBarrier(false) runs before Reset and before any field is read in; keep that
           // order when adding steps here.
           WriteBarrier(false);
           Reset();
       }
       int id;
       // Each pass reads an id with ReadFlexInt and then exactly one value for it, and id 0 ends
       // the record. For example, if props[3].LocalId is 46 and props[7].LocalId is 8, the
       // sequence 3, a string, 7, a boolean, 0 sets the title, then IsAvailable, then stops.
       while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
       {
           // The wire id is an index into props, not the case number; the mapping's LocalId
           // selects the field. An id past the end of props throws IndexOutOfRangeException and
           // leaves the record half read.
           var p = props[id];
           switch (p.LocalId)
           {
               case 1:
                   // Object-valued properties are decoded by the context and cast to the field's
                   // type; a decoded object of another type throws InvalidCastException.
                   _backing__Eldelin_Broker_Api_Album_images = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos);
                   break;
               case 2:
                   _backing__Eldelin_Broker_Api_Album_credits = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>)_cx.GetObject(r, ref pos);
                   break;
               case 3:
                   // Plain booleans are read straight from r, and pos moves past them.
                   _backing__Eldelin_Broker_Api_Album_isloading = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 4:
                   _backing__Eldelin_Broker_Api_Album_isidentificationinprogress = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 5:
                   _backing__Eldelin_Broker_Api_Album_country = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 6:
                   _backing__Eldelin_Broker_Api_Album_productcode = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 7:
                   _backing__Eldelin_Broker_Api_Album_catalognumber = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 8:
                   _backing__Eldelin_Broker_Api_Album_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 9:
                   // ReadOptionalLong yields a nullable, so the sender can give the id no value.
                   _backing__Eldelin_Broker_Api_Album_tidalalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 10:
                   _backing__Eldelin_Broker_Api_Album_qobuzalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 11:
                   _backing__Eldelin_Broker_Api_Album_kkboxalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 12:
                   _backing__Eldelin_Broker_Api_Album_ismissingtracks = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                   break;
               case 13:
                   // Tracks, like every DataList here, is replaced by the decoded object; nothing
                   // is merged with the previous list.
                   _backing__Eldelin_Broker_Api_Album_tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>)_cx.GetObject(r, ref pos);
                   break;
               case 14:
                   _backing__Eldelin_Broker_Api_Album_review = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos);
                   break;
               case 15:
                   _backing__Eldelin_Broker_Api_Album_sourcealbumids = (Zalsabex.Broker.Api.DataList<long>)_cx.GetObject(r, ref pos);
                   break;
               case 16:
                   // The Sooid is read as an optional value to match the nullable field.
                   _backing__Eldelin_Broker_Api_Album_externalalbumid = RemotingUtils.ReadOptionalSooid(r, ref pos);
                   break;
               case 17:
                   _backing__Eldelin_Broker_Api_Album_localgenres = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case 18:
                   _backing__Eldelin_Broker_Api_Album_metadatagenres = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case 19:
                   _backing__Eldelin_Broker_Api_Album_editgenres = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case 20:
                   _backing__Eldelin_Broker_Api_Album_seealso = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 21:
                   _backing__Eldelin_Broker_Api_Album_similaralbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 22:
                   _backing__Eldelin_Broker_Api_Album_wasinfluencedby = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 23:
                   _backing__Eldelin_Broker_Api_Album_soundssimilar = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 24:
                   _backing__Eldelin_Broker_Api_Album_wasinspiredby = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 25:
                   _backing__Eldelin_Broker_Api_Album_issequelto = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 26:
                   _backing__Eldelin_Broker_Api_Album_isparodyof = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                   break;
               case 27:
                   _backing__Eldelin_Broker_Api_Album_alternateversionsready = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 28:
                   _backing__Eldelin_Broker_Api_Album_alternateversions = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
                   break;
               case 29:
                   _backing__Eldelin_Broker_Api_Album_alternatealbumversions = (Zalsabex.Broker.Api.AlternateAlbumVersions)_cx.GetObject(r, ref pos);
                   break;
               case 30:
                   _backing__Eldelin_Broker_Api_Album_persistentalbumid = (Zalsabex.Broker.Api.PersistentAlbumId)_cx.GetObject(r, ref pos);
                   break;
               case 31:
                   _backing__Eldelin_Broker_Api_Album_associatedimages = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>)_cx.GetObject(r, ref pos);
                   break;
               case 32:
                   _backing__Eldelin_Broker_Api_Album_associateddocuments = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>)_cx.GetObject(r, ref pos);
                   break;
               case 33:
                   _backing__Eldelin_Broker_Api_AlbumLite_zalsabexalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 34:
                   _backing__Eldelin_Broker_Api_AlbumLite_zalsabexreleaseid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 35:
                   // Enums arrive as an int and are cast back. An int that matches no named member
                   // is kept as it is rather than rejected.
                   _backing__Eldelin_Broker_Api_AlbumLite_contentsource = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               case 36:
                   // A leading integer is read and discarded, then the NullDate custom-value
                   // reader decodes the date from the bytes after it. Both reads are needed:
                   // dropping the first would start the date reader one integer early and misalign
                   // every later property.
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_showperformancedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case 37:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuename = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 38:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuecity = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 39:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuestate = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 40:
                   _backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 41:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // Show notes arrive inline: the first integer is discarded, the second is the
                   // count, and that many strings follow. For example, count 2 followed by "a" and
                   // "b" gives a two-item list. Count 0 gives an empty list, not null, and a
                   // negative count makes the List constructor throw ArgumentOutOfRangeException.
                   int noteCount = RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_shownotes = new List<string>(noteCount);
                   for (int i = 0; i < noteCount; i++)
                   {
                       string note;
                       {
                           note = RemotingUtils.ReadString(r, ref pos);
                       }
                       _backing__Eldelin_Broker_Api_AlbumLite_shownotes.Add(note);
                   }
                   break;
               case 42:
                   _backing__Eldelin_Broker_Api_AlbumLite_hasshowdata = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 43:
                   _backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 44:
                   _backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 45:
                   _backing__Eldelin_Broker_Api_AlbumLite_isidentified = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 46:
                   _backing__Eldelin_Broker_Api_AlbumLite_title = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 47:
                   _backing__Eldelin_Broker_Api_AlbumLite_localizedtitle = (Zalsabex.Broker.Api.LocalizedTextLookup)_cx.GetObject(r, ref pos);
                   break;
               case 48:
                   _backing__Eldelin_Broker_Api_AlbumLite_filterkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 49:
                   _backing__Eldelin_Broker_Api_AlbumLite_sortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 50:
                   _backing__Eldelin_Broker_Api_AlbumLite_type = (Zalsabex.Broker.Api.AlbumType)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               case 51:
                   // ReadOptionalInteger keeps "no rating" distinct from a rating of 0.
                   _backing__Eldelin_Broker_Api_AlbumLite_rating = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case 52:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // Same two-step read as the dates: discard the leading integer, then decode a
                   // ProfileData<int?> with its own reader.
                   _backing__Eldelin_Broker_Api_AlbumLite_profilerating = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<int?>>)CustomValues.Eldelin_Broker_Api_ProfileData_nullint).Read(r, ref pos);
                   break;
               case 53:
                   _backing__Eldelin_Broker_Api_AlbumLite_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                   break;
               case 54:
                   _backing__Eldelin_Broker_Api_AlbumLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
                   break;
               case 55:
                   _backing__Eldelin_Broker_Api_AlbumLite_performedby = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 56:
                   _backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby = (Zalsabex.Broker.Api.LocalizedTextLookup)_cx.GetObject(r, ref pos);
                   break;
               case 57:
                   _backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 58:
                   _backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 59:
                   _backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 60:
                   _backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid = RemotingUtils.ReadOptionalLong(r, ref pos);
                   break;
               case 61:
                   _backing__Eldelin_Broker_Api_AlbumLite_mainperformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                   break;
               case 62:
                   _backing__Eldelin_Broker_Api_AlbumLite_isvariousartists = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 63:
                   _backing__Eldelin_Broker_Api_AlbumLite_loudnessrange = RemotingUtils.ReadOptionalDouble(r, ref pos);
                   break;
               case 64:
                   _backing__Eldelin_Broker_Api_AlbumLite_popularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
                   break;
               case 65:
                   _backing__Eldelin_Broker_Api_AlbumLite_genres = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case 66:
                   _backing__Eldelin_Broker_Api_AlbumLite_genreobjects = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>)_cx.GetObject(r, ref pos);
                   break;
               case 67:
                   _backing__Eldelin_Broker_Api_AlbumLite_labels = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                   break;
               case 68:
                   _backing__Eldelin_Broker_Api_AlbumLite_ispick = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 69:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // IsFavorite, IsBanned and IsListenLater all use this ProfileData<bool> reader,
                   // each after a discarded leading integer.
                   _backing__Eldelin_Broker_Api_AlbumLite_isfavorite = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case 70:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_isbanned = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case 71:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_islistenlater = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                   break;
               case 72:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case 73:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_releasedate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case 74:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case 75:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_recordingenddate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                   break;
               case 76:
                   // ReadOptionalDateTime yields null when the sender gave no import date.
                   _backing__Eldelin_Broker_Api_AlbumLite_importdate = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                   break;
               case 77:
                   _backing__Eldelin_Broker_Api_AlbumLite_maxmedianumber = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case 78:
                   _backing__Eldelin_Broker_Api_AlbumLite_mediacount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                   break;
               case 79:
                   _backing__Eldelin_Broker_Api_AlbumLite_containsexplicitcontent = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 80:
                   _backing__Eldelin_Broker_Api_AlbumLite_isexportsupported = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 81:
                   _backing__Eldelin_Broker_Api_AlbumLite_isduplicate = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 82:
                   _backing__Eldelin_Broker_Api_AlbumLite_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 83:
                   _backing__Eldelin_Broker_Api_AlbumLite_islive = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 84:
                   _backing__Eldelin_Broker_Api_AlbumLite_iscompilation = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 85:
                   _backing__Eldelin_Broker_Api_AlbumLite_isbootleg = RemotingUtils.ReadBoolean(r, ref pos);
                   break;
               case 86:
                   RemotingUtils.ReadInteger(r, ref pos);
                   // PlayInfo and its aggregated form share one ProfileData<PlayInfo> reader,
                   // again after a discarded integer.
                   _backing__Eldelin_Broker_Api_AlbumLite_playinfo = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                   break;
               case 87:
                   RemotingUtils.ReadInteger(r, ref pos);
                   _backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated = ((ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                   break;
               case 88:
                   // AlbumFormat is decoded as an object through the context and cast, not read as
                   // an integer like AlbumType or ContentSource.
                   _backing__Eldelin_Broker_Api_AlbumLite_albumformat = (Zalsabex.Broker.Api.AlbumFormat)_cx.GetObject(r, ref pos);
                   break;
               case 89:
                   _backing__Eldelin_Broker_Api_AlbumLite_version = RemotingUtils.ReadString(r, ref pos);
                   break;
               case 90:
                   // AlbumId is read with the non-optional ReadLong, unlike the nullable ids
                   // above.
                   _backing__Eldelin_Broker_Api_AlbumBase_albumid = RemotingUtils.ReadLong(r, ref pos);
                   break;
               case 91:
                   // The Broker reference is decoded through the context like the other objects.
                   _backing__Eldelin_Broker_Api_AlbumBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                   break;
               case 92:
                   // Source is an enum sent as an int, the same way as ContentSource.
                   _backing__Eldelin_Broker_Api_AlbumBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                   break;
               default:
                   // A property this proxy keeps no field for is skipped by its mapping, which
                   // moves pos past the value so the next id is read from the right place.
                   p.Skip(r, ref pos);
                   break;
           }
       }
       if (!initial)
       {
          // Changed fires after every field of the update is in place, with this proxy as the
          // argument; the initial fill raises nothing.
          FireEvent<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent, (h) => h(this));  
       }
   }

   /// <summary>
   /// Event 124 is Deleted; it carries the deleted album's AlbumBase.
   /// </summary>
   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) 
   {
      // Dispatches on the event id; the event's arguments follow in r starting at pos.
      switch (eid)
      {
         case 124:
            {
               // The AlbumBase argument is decoded before the event fires, and handlers receive
               // this proxy together with that object.
               var arg2 = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
               FireEvent<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>>(Eldelin_Broker_Api_Album_DeletedEvent, (h) => h(this, arg2));
            }
            break;
         default:
            // Any other id throws MissingEventException without reading from r.
            throw new MissingEventException("unknown event id: " + eid.ToString());
      }
   }

   event Action<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.AlbumLite.Changed {
      // Handlers are stored by the base class under the static Changed key, which is the key
      // FireEvent uses in Populate.
      add { AddHandler<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent,value); }
      remove { RemoveHandler<Action<Zalsabex.Broker.Api.AlbumLite>>(Eldelin_Broker_Api_AlbumLite_ChangedEvent,value); }
   }
   event Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase> Zalsabex.Broker.Api.Album.Deleted {
      // Handlers are stored under the static Deleted key, which is the key FireEvent uses in
      // NotifyEvent.
      add { AddHandler<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>>(Eldelin_Broker_Api_Album_DeletedEvent,value); }
      remove { RemoveHandler<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>>(Eldelin_Broker_Api_Album_DeletedEvent,value); }
   }

   void Zalsabex.Broker.Api.Album.GetAlbums(System.Sooid profileid, Zalsabex.Broker.Api.MediaSource source, Zalsabex.Broker.Api.GetAlbumsMode mode, Zalsabex.Broker.Api.PerformerAlbumQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>> cb_result)
   {
      // The call body runs inside Post, which passes in the client context later used to deliver
      // the result.
      Post(clientcx => {
         using (MemoryStream __k_ = new MemoryStream()) {
            // Arguments are written in parameter order: the profile id with WriteSooid, source and
            // mode as ints, then the criteria object through the context.
            RemotingUtils.WriteSooid(profileid, __k_);
            RemotingUtils.WriteInteger((int)source, __k_);
            RemotingUtils.WriteInteger((int)mode, __k_);
            _cx.PutObject(criteria, __k_, false);
            // Sent as method 808 on _oid. The callback runs when the reply arrives and decodes the
            // result from offset 0 of the reply bytes.
            _cx.CallMethod(_oid, 808, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
               if (result.IsSuccess) {
                  int pos = 0;
                  var __ret_ = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(result.Value, ref pos);
                  // The caller's callback is posted to clientcx rather than run directly. With a
                  // null cb_result the call is still sent, and the decoded reply is dropped.
                  if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
               }
               else {
                  // A failed reply is rewrapped for the caller's result type without reading any
                  // bytes.
                  if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
         }
      });
   }

   void Zalsabex.Broker.Api.Album.GetWorkCounts(Zalsabex.Broker.Api.GetWorkCountsMode mode, bool only_complete_performances, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>> cb_result)
   {
      Post(clientcx => {
         using (MemoryStream __k_ = new MemoryStream()) {
            // Mode goes out as an int and the flag as a boolean, in that order, as method 809. The
            // reply is decoded as a DataList of WorkCounts and posted to clientcx as in GetAlbums.
            RemotingUtils.WriteInteger((int)mode, __k_);
            RemotingUtils.WriteBoolean(only_complete_performances, __k_);
            _cx.CallMethod(_oid, 809, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
               if (result.IsSuccess) {
                  int pos = 0;
                  var __ret_ = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>)_cx.GetObject(result.Value, ref pos);
                  if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>>(__ret_)));
               }
               else {
                  if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>>(result))); }}));
         }
      });
   }

   void Zalsabex.Broker.Api.Album.Destroy()
   {
      Post(clientcx => {
         using (MemoryStream __k_ = new MemoryStream()) {
            // Method 810 is sent with an empty body and no reply callback, so the caller learns of
            // neither success nor failure.
            _cx.CallMethod(_oid, 810, __k_.ToArray());
         }
      });
   }

   bool Zalsabex.Broker.Api.ListenLaterLite.GetIsListenLater(System.Guid profileid)
   {
     // Always throws RemotingException whatever the profile id, and no request is sent.
     throw new RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
   }

   /// <summary>
   /// Every getter passes a selector to the base class's Read instead of returning the field
   /// itself; new properties should keep that form so their reads also go through Read.
   /// </summary>
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> Zalsabex.Broker.Api.Album.Images { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_images); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> Zalsabex.Broker.Api.Album.Credits { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_credits); } } 
   /// <summary>
   /// Reads false before the first Populate and after any update that omits it.
   /// </summary>
   bool Zalsabex.Broker.Api.Album.IsLoading { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_isloading); } } 
   bool Zalsabex.Broker.Api.Album.IsIdentificationInProgress { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_isidentificationinprogress); } } 
   string Zalsabex.Broker.Api.Album.Country { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_country); } } 
   string Zalsabex.Broker.Api.Album.ProductCode { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_productcode); } } 
   string Zalsabex.Broker.Api.Album.CatalogNumber { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_catalognumber); } } 
   bool Zalsabex.Broker.Api.Album.IsAvailable { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_isavailable); } } 
   /// <summary>
   /// Null until a value is read, and cleared again by an update that omits it.
   /// </summary>
   long? Zalsabex.Broker.Api.Album.TidalAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_tidalalbumid); } } 
   long? Zalsabex.Broker.Api.Album.QobuzAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_qobuzalbumid); } } 
   long? Zalsabex.Broker.Api.Album.KKBoxAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_kkboxalbumid); } } 
   bool? Zalsabex.Broker.Api.Album.IsMissingTracks { get { return Read<bool?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_ismissingtracks); } } 
   /// <summary>
   /// Returns whichever list the last Populate decoded, or null if none has arrived.
   /// </summary>
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track> Zalsabex.Broker.Api.Album.Tracks { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_tracks); } } 
   Zalsabex.Broker.Api.Review Zalsabex.Broker.Api.Album.Review { get { return Read<Zalsabex.Broker.Api.Review>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_review); } } 
   Zalsabex.Broker.Api.DataList<long> Zalsabex.Broker.Api.Album.SourceAlbumIds { get { return Read<Zalsabex.Broker.Api.DataList<long>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_sourcealbumids); } } 
   System.Sooid? Zalsabex.Broker.Api.Album.ExternalAlbumId { get { return Read<System.Sooid?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_externalalbumid); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.Album.LocalGenres { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_localgenres); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.Album.MetadataGenres { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_metadatagenres); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.Album.EditGenres { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_editgenres); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.SeeAlso { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_seealso); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.SimilarAlbums { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_similaralbums); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.WasInfluencedBy { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_wasinfluencedby); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.SoundsSimilar { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_soundssimilar); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.WasInspiredBy { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_wasinspiredby); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.IsSequelTo { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_issequelto); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Album.IsParodyOf { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_isparodyof); } } 
   bool Zalsabex.Broker.Api.Album.AlternateVersionsReady { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_alternateversionsready); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion> Zalsabex.Broker.Api.Album.AlternateVersions { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_alternateversions); } } 
   Zalsabex.Broker.Api.AlternateAlbumVersions Zalsabex.Broker.Api.Album.AlternateAlbumVersions { get { return Read<Zalsabex.Broker.Api.AlternateAlbumVersions>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_alternatealbumversions); } } 
   Zalsabex.Broker.Api.PersistentAlbumId Zalsabex.Broker.Api.Album.PersistentAlbumId { get { return Read<Zalsabex.Broker.Api.PersistentAlbumId>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_persistentalbumid); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile> Zalsabex.Broker.Api.Album.AssociatedImages { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_associatedimages); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile> Zalsabex.Broker.Api.Album.AssociatedDocuments { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AuxFile>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_Album_associateddocuments); } } 
   long? Zalsabex.Broker.Api.AlbumLite.ZalsabexAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_zalsabexalbumid); } } 
   long? Zalsabex.Broker.Api.AlbumLite.ZalsabexReleaseId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_zalsabexreleaseid); } } 
   Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.AlbumLite.ContentSource { get { return Read<Zalsabex.Broker.Api.MediaSource>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_contentsource); } } 
   /// <summary>
   /// Returns the NullDate decoded by the custom-value reader, or default(NullDate) when none came.
   /// </summary>
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.ShowPerformanceDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showperformancedate); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueName { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuename); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueCity { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuecity); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueState { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuestate); } } 
   string Zalsabex.Broker.Api.AlbumLite.ShowVenueCountry { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_showvenuecountry); } } 
   /// <summary>
   /// The selector returns the stored List itself, not a copy.
   /// </summary>
   IList<string> Zalsabex.Broker.Api.AlbumLite.ShowNotes { get { return Read<IList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_shownotes); } } 
   bool Zalsabex.Broker.Api.AlbumLite.HasShowData { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_hasshowdata); } } 
   bool Zalsabex.Broker.Api.AlbumLite.HasVenueData { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_hasvenuedata); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsDownloadSupported { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isdownloadsupported); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsIdentified { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isidentified); } } 
   /// <summary>
   /// Null until a title arrives in Populate.
   /// </summary>
   string Zalsabex.Broker.Api.AlbumLite.Title { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_title); } } 
   Zalsabex.Broker.Api.LocalizedTextLookup Zalsabex.Broker.Api.AlbumLite.LocalizedTitle { get { return Read<Zalsabex.Broker.Api.LocalizedTextLookup>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_localizedtitle); } } 
   string Zalsabex.Broker.Api.AlbumLite.FilterKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_filterkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.SortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_sortkey); } } 
   Zalsabex.Broker.Api.AlbumType Zalsabex.Broker.Api.AlbumLite.Type { get { return Read<Zalsabex.Broker.Api.AlbumType>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_type); } } 
   int? Zalsabex.Broker.Api.AlbumLite.Rating { get { return Read<int?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_rating); } } 
   /// <summary>
   /// Separate from Rating: this is the ProfileData wrapper, which is
   /// default(ProfileData&lt;int?&gt;) when absent.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<int?> Zalsabex.Broker.Api.AlbumLite.ProfileRating { get { return Read<Zalsabex.Broker.Api.ProfileData<int?>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_profilerating); } } 
   Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AlbumLite.Image { get { return Read<Zalsabex.Broker.Api.Image>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_image); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.AlbumLite.Tags { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_tags); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedBy { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedby); } } 
   Zalsabex.Broker.Api.LocalizedTextLookup Zalsabex.Broker.Api.AlbumLite.LocalizedPerformedBy { get { return Read<Zalsabex.Broker.Api.LocalizedTextLookup>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_localizedperformedby); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedByFilterKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedbyfilterkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.PerformedBySortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_performedbysortkey); } } 
   string Zalsabex.Broker.Api.AlbumLite.LastFirstPerformedBySortKey { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_lastfirstperformedbysortkey); } } 
   long? Zalsabex.Broker.Api.AlbumLite.LibraryAlbumId { get { return Read<long?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_libraryalbumid); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.AlbumLite.MainPerformers { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_mainperformers); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsVariousArtists { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isvariousartists); } } 
   double? Zalsabex.Broker.Api.AlbumLite.LoudnessRange { get { return Read<double?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_loudnessrange); } } 
   double? Zalsabex.Broker.Api.AlbumLite.Popularity { get { return Read<double?>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_popularity); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.AlbumLite.Genres { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_genres); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite> Zalsabex.Broker.Api.AlbumLite.GenreObjects { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_genreobjects); } } 
   Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.AlbumLite.Labels { get { return Read<Zalsabex.Broker.Api.DataList<string>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_labels); } } 
   bool Zalsabex.Broker.Api.AlbumLite.IsPick { get { return Read<bool>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_ispick); } } 
   /// <summary>
   /// Returns the ProfileData&lt;bool&gt; wrapper, not a plain bool; it is
   /// default(ProfileData&lt;bool&gt;) until the property arrives.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsFavorite { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isfavorite); } } 
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsBanned { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_isbanned); } } 
   Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.AlbumLite.IsListenLater { get { return Read<Zalsabex.Broker.Api.ProfileData<bool>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_islistenlater); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.OriginalReleaseDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_originalreleasedate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.ReleaseDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_releasedate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.RecordingStartDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_recordingstartdate); } } 
   Zalsabex.NullDate Zalsabex.Broker.Api.AlbumLite.RecordingEndDate { get { return Read<Zalsabex.NullDate>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_recordingenddate); } } 
   /// <summary>
   /// Null when no import date was sent or before the first Populate.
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
   /// PlayInfo and PlayInfoAggregated are separate fields, even though Populate decodes both with
   /// the same reader.
   /// </summary>
   Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.AlbumLite.PlayInfo { get { return Read<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_playinfo); } } 
   Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.AlbumLite.PlayInfoAggregated { get { return Read<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_playinfoaggregated); } } 
   /// <summary>
   /// Holds whatever object the context decoded for AlbumFormat, cast to that type.
   /// </summary>
   Zalsabex.Broker.Api.AlbumFormat Zalsabex.Broker.Api.AlbumLite.AlbumFormat { get { return Read<Zalsabex.Broker.Api.AlbumFormat>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_albumformat); } } 
   string Zalsabex.Broker.Api.AlbumLite.Version { get { return Read<string>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_version); } } 
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc> Zalsabex.Broker.Api.AlbumLite.Discs { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc>>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumLite_discs); } } 
   /// <summary>
   /// Reads 0 until a Populate supplies the id.
   /// </summary>
   long Zalsabex.Broker.Api.AlbumBase.AlbumId { get { return Read<long>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_albumid); } } 
   /// <summary>
   /// Null until the Broker reference arrives in Populate.
   /// </summary>
   Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.AlbumBase.Broker { get { return Read<Zalsabex.Broker.Api.Broker>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_broker); } } 
   Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.AlbumBase.Source { get { return Read<Zalsabex.Broker.Api.MediaSource>((THIS_CLASS s)=>s._backing__Eldelin_Broker_Api_AlbumBase_source); } } 

   /// <summary>
   /// Static keys created once for the type and shared by every proxy; AddHandler, RemoveHandler
   /// and FireEvent take them to pick which event they act on.
   /// </summary>
   static Event<Action< Zalsabex.Broker.Api.AlbumLite> > Eldelin_Broker_Api_AlbumLite_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.AlbumLite>>();
   static Event<Action< Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase> > Eldelin_Broker_Api_Album_DeletedEvent = new Event<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>>();
}
