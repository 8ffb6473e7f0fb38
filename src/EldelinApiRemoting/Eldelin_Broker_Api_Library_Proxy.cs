/*
 * Represents one remote object as a proxy: the pair of an IRemotingContext and a long object id,
 * fixed at construction, identifies it and is exposed only through the explicit
 * IReferenceTypeProxy members. Alongside that identity the class carries a large set of private
 * backing fields of many kinds (references, counts, flags, nullable values and lists), and Reset
 * returns all of them to their defaults in one pass. As a SharedObject with RemotingThread as its
 * second type argument, it supplies Copy as a shallow MemberwiseClone, so a copy shares the
 * context, the id and every referenced list or object with its source. Reset leaves the identity
 * untouched, since both identity fields are readonly.
 */
using System;
using System.Timers;
using System.Collections;
using System.Linq.Expressions;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library {
    /// <summary>
    /// Remoting context this proxy belongs to; it is readonly, so only the constructor sets it, and
    /// it survives both Reset and Copy unchanged. No null check is made when it is stored.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Object id that, together with _cx, names the remote object; like _cx it is readonly, so a
    /// proxy can never be pointed at another id after construction, and a Copy carries the same id.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Reference-typed backing fields for the broker and the playlists; Reset sets both to null,
    /// and Copy shares the same instances between the original and the clone rather than
    /// duplicating them.
    /// </summary>
    private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_Library_broker;
    private Zalsabex.Broker.Api.Playlists _backing__Eldelin_Broker_Api_Library_playlists;
    /// <summary>
    /// DateTime is a value type, so this field cannot be null; Reset puts it back to
    /// default(DateTime), which is DateTime.MinValue, and a reader has only that value to tell an
    /// unset field from a real one.
    /// </summary>
    private System.DateTime _backing__Eldelin_Broker_Api_Library_firstrun;
    /// <summary>
    /// Block of int counters that runs through the tracksindatabase field; each starts at 0 and
    /// Reset sets it back to 0, so after a Reset a count of 0 cannot be told apart from a reported
    /// zero.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_Library_albumcount;
    private int _backing__Eldelin_Broker_Api_Library_performercount;
    private int _backing__Eldelin_Broker_Api_Library_mainperformercount;
    private int _backing__Eldelin_Broker_Api_Library_mainperformercountincludinghidden;
    private int _backing__Eldelin_Broker_Api_Library_composercount;
    private int _backing__Eldelin_Broker_Api_Library_classicalcomposercount;
    private int _backing__Eldelin_Broker_Api_Library_trackcount;
    private int _backing__Eldelin_Broker_Api_Library_workcount;
    private int _backing__Eldelin_Broker_Api_Library_classicalworkcount;
    private int _backing__Eldelin_Broker_Api_Library_performancecount;
    private int _backing__Eldelin_Broker_Api_Library_duplicatealbumcount;
    private int _backing__Eldelin_Broker_Api_Library_hiddentrackcount;
    private int _backing__Eldelin_Broker_Api_Library_hiddenalbumcount;
    private int _backing__Eldelin_Broker_Api_Library_hiddenworkcount;
    private int _backing__Eldelin_Broker_Api_Library_tracksindatabase;
    /// <summary>
    /// Two bool flags; false is both the field default and the value Reset restores.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupported;
    private bool _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupportedv2;
    /// <summary>
    /// String backing field; Reset clears it to null, not to an empty string, so readers must treat
    /// null as the reset state.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_Library_contentpreferencesstring;
    /// <summary>
    /// Nullable value fields: Reset sets each to the default of its Nullable type, which has
    /// HasValue false, so unlike the plain bool flags these keep an unset state separate from any
    /// real MediaSource or true/false value.
    /// </summary>
    private System.Nullable<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_Library_preferredstreamingservice;
    private System.Nullable<bool> _backing__Eldelin_Broker_Api_Library_prefereditedversions;
    /// <summary>
    /// Another string field; Reset also clears it to null rather than to an empty string.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_Library_mqapreference;
    /// <summary>
    /// Held as IList, so any list implementation can be stored; Reset drops the reference to null
    /// rather than clearing the list, which leaves any other holder of the same list, such as a
    /// Copy made earlier, with its items intact.
    /// </summary>
    private System.Collections.Generic.IList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_Library_loggedinstreamingservices;
    /// <summary>
    /// Two bool switches, both reset to false.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_islocalizednamesenabled;
    private bool _backing__Eldelin_Broker_Api_Library_islocalizedcontentsourcesenabled;
    /// <summary>
    /// DataList fields for metadata languages and content sources; Reset nulls the references, and
    /// a shallow Copy shares the same DataList objects with the original.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataLanguage> _backing__Eldelin_Broker_Api_Library_supportedmetadatalanguages;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataContentSource> _backing__Eldelin_Broker_Api_Library_supportedmetadatacontentsources;
    /// <summary>
    /// A single capability flag placed between the DataList fields and the second counter block;
    /// Reset sets it to false.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetgenrelites;
    /// <summary>
    /// Second block of int counters, running to tracksawaitinganalysis; Reset zeroes them in the
    /// same order they are declared here.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_Library_creditcount;
    private int _backing__Eldelin_Broker_Api_Library_albumswithextendedmetadata;
    private int _backing__Eldelin_Broker_Api_Library_trackswithextendedmetadata;
    private int _backing__Eldelin_Broker_Api_Library_mainperformerswithextendedmetadata;
    private int _backing__Eldelin_Broker_Api_Library_performerswithextendedmetadata;
    private int _backing__Eldelin_Broker_Api_Library_albumswithcovers;
    private int _backing__Eldelin_Broker_Api_Library_mainperformerswithimages;
    private int _backing__Eldelin_Broker_Api_Library_performerswithimages;
    private int _backing__Eldelin_Broker_Api_Library_trackswithlyrics;
    private int _backing__Eldelin_Broker_Api_Library_albumswithreview;
    private int _backing__Eldelin_Broker_Api_Library_mainperformerswithbiography;
    private int _backing__Eldelin_Broker_Api_Library_performerswithbiography;
    private int _backing__Eldelin_Broker_Api_Library_tracksidentified;
    private int _backing__Eldelin_Broker_Api_Library_tracksfailedtoidentify;
    private int _backing__Eldelin_Broker_Api_Library_tracksawaitingidentification;
    private int _backing__Eldelin_Broker_Api_Library_tracksanalyzed;
    private int _backing__Eldelin_Broker_Api_Library_tracksawaitinganalysis;
    /// <summary>
    /// Start of the run of plain bool flags; each is false as a language default and false after
    /// Reset, with no separate unset state like the nullable fields have.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_supportsdumptoexcel2;
    private bool _backing__Eldelin_Broker_Api_Library_supportsglobalbans;
    private bool _backing__Eldelin_Broker_Api_Library_supportslistenlater;
    private bool _backing__Eldelin_Broker_Api_Library_supportsfilesearch;
    private bool _backing__Eldelin_Broker_Api_Library_supportslayeredgenres;
    private bool _backing__Eldelin_Broker_Api_Library_issettingssupported;
    private bool _backing__Eldelin_Broker_Api_Library_isskippedfilessupported;
    private bool _backing__Eldelin_Broker_Api_Library_supportssetmainimage;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetrecents;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetrecentsv2;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetprofilelistening;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetprofilestats;
    /// <summary>
    /// The one DataList of strings, sitting inside the run of flags; Reset sets it to null like the
    /// other reference fields, and a Copy shares it.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_Library_toplevelgenrenames;
    private bool _backing__Eldelin_Broker_Api_Library_supportsaddrecentsearch;
    private bool _backing__Eldelin_Broker_Api_Library_isfolderbrowsersupported;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyou;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyoulocalized;
    /// <summary>
    /// Long run of bool fields whose names begin with supportsonebox; each is reset to false by its
    /// own assignment, in declaration order.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcoveredperformer;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcollaboration;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenresforyou;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxtopperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxrecommendedperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbumslocalized;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarcomposers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumsimilarperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernewreleases;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerrecommendedalbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopconductors;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopensembles;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopworks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformances;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposerworksbyform;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofrom;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofromlocalized;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcoveredperformer;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcollaboration;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernotablebandmembers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracksv2;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilaralbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxtimelinealbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromartist;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromdaterange;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnewreleases;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromcollaborators;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromgenre;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnotablecontributors;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumrecommendedforyou;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopconductors;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopensembles;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxworkmoreform;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxworktoptracks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopalbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretoptracks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopworks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopcomposers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleases;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleaseslocalized;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedalbums;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedperformers;
    private bool _backing__Eldelin_Broker_Api_Library_supportsoneboxgenreworksbyform;
    /// <summary>
    /// Last group of bool fields, ending with supportsvirtualhistoryquery, which is also the last
    /// assignment in Reset; a field added here needs a matching line in Reset or it will keep its
    /// value across a Reset.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Library_supportsmixes;
    private bool _backing__Eldelin_Broker_Api_Library_supportsdailypicks;
    private bool _backing__Eldelin_Broker_Api_Library_supportsrooneditorialplaylists;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetalbumeditinfov2;
    private bool _backing__Eldelin_Broker_Api_Library_supportsgetperformereditinfov2;
    private bool _backing__Eldelin_Broker_Api_Library_isgenremappingsupported;
    private bool _backing__Eldelin_Broker_Api_Library_isperformermappingsupported;
    private bool _backing__Eldelin_Broker_Api_Library_isworkmappingsupported;
    private bool _backing__Eldelin_Broker_Api_Library_supportsvirtualhistoryquery;
    /// <summary>
    /// Internal constructor, so only code in this assembly can create a proxy; it sets just the
    /// identity pair, and every backing field starts at its language default, the same values Reset
    /// assigns.
    /// </summary>
    internal Eldelin_Broker_Api_Library_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// Shallow clone for the SharedObject base: value fields such as the counts and flags are
    /// duplicated, while _cx, the lists, the DataLists and the broker and playlists references
    /// point to the same objects in both instances.
    /// </summary>
    protected override Eldelin_Broker_Api_Library_Proxy Copy() {
        // The cast succeeds because MemberwiseClone keeps the runtime type of the object it
        // copies.
        Eldelin_Broker_Api_Library_Proxy h = (Eldelin_Broker_Api_Library_Proxy)(object)base.MemberwiseClone();
        return h;
    }
    /// <summary>
    /// Explicit interface implementation: Context and ObjectId are reachable only through an
    /// IReferenceTypeProxy reference, not through the class type, and both return the identity
    /// fields exactly as the constructor stored them.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    /// <summary>
    /// Returns _oid; since the field is readonly and Reset does not touch it, this value is the
    /// same for the proxy's whole life and for any Copy of it.
    /// </summary>
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    /// <summary>
    /// Returns every backing field to its default while keeping _cx and _oid, so the proxy still
    /// names the same object afterward. There is one assignment per field, in the order the fields
    /// are declared.
    /// </summary>
    internal void Reset() {
        // Reference fields go to null, ints to 0 and bools to false; the DateTime and the two
        // nullable fields use default(...) instead of a literal.
        _backing__Eldelin_Broker_Api_Library_broker = null;
        _backing__Eldelin_Broker_Api_Library_playlists = null;
        // default(DateTime) matches what a fresh instance holds before any assignment.
        _backing__Eldelin_Broker_Api_Library_firstrun = default(System.DateTime);
        _backing__Eldelin_Broker_Api_Library_albumcount = 0;
        _backing__Eldelin_Broker_Api_Library_performercount = 0;
        _backing__Eldelin_Broker_Api_Library_mainperformercount = 0;
        _backing__Eldelin_Broker_Api_Library_mainperformercountincludinghidden = 0;
        _backing__Eldelin_Broker_Api_Library_composercount = 0;
        _backing__Eldelin_Broker_Api_Library_classicalcomposercount = 0;
        _backing__Eldelin_Broker_Api_Library_trackcount = 0;
        _backing__Eldelin_Broker_Api_Library_workcount = 0;
        _backing__Eldelin_Broker_Api_Library_classicalworkcount = 0;
        _backing__Eldelin_Broker_Api_Library_performancecount = 0;
        _backing__Eldelin_Broker_Api_Library_duplicatealbumcount = 0;
        _backing__Eldelin_Broker_Api_Library_hiddentrackcount = 0;
        _backing__Eldelin_Broker_Api_Library_hiddenalbumcount = 0;
        _backing__Eldelin_Broker_Api_Library_hiddenworkcount = 0;
        _backing__Eldelin_Broker_Api_Library_tracksindatabase = 0;
        _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupported = false;
        _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupportedv2 = false;
        // Cleared to null, not to an empty string.
        _backing__Eldelin_Broker_Api_Library_contentpreferencesstring = null;
        // A defaulted Nullable has HasValue false, so after Reset these two read as no value
        // rather than as a MediaSource or a bool.
        _backing__Eldelin_Broker_Api_Library_preferredstreamingservice = default(System.Nullable<Zalsabex.Broker.Api.MediaSource>);
        _backing__Eldelin_Broker_Api_Library_prefereditedversions = default(System.Nullable<bool>);
        _backing__Eldelin_Broker_Api_Library_mqapreference = null;
        // Drops only the list reference; the list object itself is not emptied, so a Copy that
        // shares it still sees its items.
        _backing__Eldelin_Broker_Api_Library_loggedinstreamingservices = null;
        _backing__Eldelin_Broker_Api_Library_islocalizednamesenabled = false;
        _backing__Eldelin_Broker_Api_Library_islocalizedcontentsourcesenabled = false;
        _backing__Eldelin_Broker_Api_Library_supportedmetadatalanguages = null;
        _backing__Eldelin_Broker_Api_Library_supportedmetadatacontentsources = null;
        _backing__Eldelin_Broker_Api_Library_supportsgetgenrelites = false;
        _backing__Eldelin_Broker_Api_Library_creditcount = 0;
        _backing__Eldelin_Broker_Api_Library_albumswithextendedmetadata = 0;
        _backing__Eldelin_Broker_Api_Library_trackswithextendedmetadata = 0;
        _backing__Eldelin_Broker_Api_Library_mainperformerswithextendedmetadata = 0;
        _backing__Eldelin_Broker_Api_Library_performerswithextendedmetadata = 0;
        _backing__Eldelin_Broker_Api_Library_albumswithcovers = 0;
        _backing__Eldelin_Broker_Api_Library_mainperformerswithimages = 0;
        _backing__Eldelin_Broker_Api_Library_performerswithimages = 0;
        _backing__Eldelin_Broker_Api_Library_trackswithlyrics = 0;
        _backing__Eldelin_Broker_Api_Library_albumswithreview = 0;
        _backing__Eldelin_Broker_Api_Library_mainperformerswithbiography = 0;
        _backing__Eldelin_Broker_Api_Library_performerswithbiography = 0;
        _backing__Eldelin_Broker_Api_Library_tracksidentified = 0;
        _backing__Eldelin_Broker_Api_Library_tracksfailedtoidentify = 0;
        _backing__Eldelin_Broker_Api_Library_tracksawaitingidentification = 0;
        _backing__Eldelin_Broker_Api_Library_tracksanalyzed = 0;
        _backing__Eldelin_Broker_Api_Library_tracksawaitinganalysis = 0;
        _backing__Eldelin_Broker_Api_Library_supportsdumptoexcel2 = false;
        _backing__Eldelin_Broker_Api_Library_supportsglobalbans = false;
        _backing__Eldelin_Broker_Api_Library_supportslistenlater = false;
        _backing__Eldelin_Broker_Api_Library_supportsfilesearch = false;
        _backing__Eldelin_Broker_Api_Library_supportslayeredgenres = false;
        _backing__Eldelin_Broker_Api_Library_issettingssupported = false;
        _backing__Eldelin_Broker_Api_Library_isskippedfilessupported = false;
        _backing__Eldelin_Broker_Api_Library_supportssetmainimage = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetrecents = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetrecentsv2 = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetprofilelistening = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetprofilestats = false;
        // Same null reset as the other DataList fields.
        _backing__Eldelin_Broker_Api_Library_toplevelgenrenames = null;
        _backing__Eldelin_Broker_Api_Library_supportsaddrecentsearch = false;
        _backing__Eldelin_Broker_Api_Library_isfolderbrowsersupported = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyou = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyoulocalized = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcoveredperformer = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcollaboration = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenresforyou = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxtopperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxrecommendedperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbumslocalized = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarcomposers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumsimilarperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernewreleases = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerrecommendedalbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopconductors = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopensembles = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopworks = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformances = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposerworksbyform = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofrom = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofromlocalized = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcoveredperformer = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcollaboration = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernotablebandmembers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracks = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracksv2 = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilaralbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxtimelinealbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromartist = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromdaterange = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnewreleases = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromcollaborators = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromgenre = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnotablecontributors = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumrecommendedforyou = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopconductors = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopensembles = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxworkmoreform = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxworktoptracks = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopalbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretoptracks = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopworks = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopcomposers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleases = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleaseslocalized = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedalbums = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedperformers = false;
        _backing__Eldelin_Broker_Api_Library_supportsoneboxgenreworksbyform = false;
        _backing__Eldelin_Broker_Api_Library_supportsmixes = false;
        _backing__Eldelin_Broker_Api_Library_supportsdailypicks = false;
        _backing__Eldelin_Broker_Api_Library_supportsrooneditorialplaylists = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetalbumeditinfov2 = false;
        _backing__Eldelin_Broker_Api_Library_supportsgetperformereditinfov2 = false;
        _backing__Eldelin_Broker_Api_Library_isgenremappingsupported = false;
        _backing__Eldelin_Broker_Api_Library_isperformermappingsupported = false;
        _backing__Eldelin_Broker_Api_Library_isworkmappingsupported = false;
        // Last assignment, matching the last declared field, so the fields and the assignments in
        // Reset line up one for one.
        _backing__Eldelin_Broker_Api_Library_supportsvirtualhistoryquery = false;
    }
}
