/*
 * Mirrors one remote Library object on the client. It keeps a local copy of that object's
 * properties, which server updates refresh, and turns each Library call into a numbered remote
 * method call on the same object id. Populate walks a stream of property indexes and values into
 * the cached fields, and the explicit Library getters hand those fields to Read. Calls go out
 * through _Send, which only transmits encoded arguments, or through the two _Call overloads, which
 * also post the server's reply to a callback on the caller's ClientContext. Arguments are written
 * by position with no tags, so each wrapper's id and write order must stay as the server expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Messaging;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;

/// <summary>
/// The rest of the generated Library proxy, in the shape of the other generated proxies: the
/// object's id and context, its cached properties, and every Library call that the other two
/// files don't write. Method ids follow the interface's declaration order, as the ids those files
/// hold do; the property ids are the declaration order of the properties.
/// </summary>
public partial class Zalsabex_Broker_Api_Library_Proxy {

	/// <summary>
	/// Remoting context behind everything this proxy does. It carries every CallMethod, resolves
	/// object references read from replies and updates through GetObject, and writes object
	/// arguments through PutObject. It is fixed at construction, shared by the call wrappers,
	/// Populate and the nested call holders, and exposed unchanged through
	/// IReferenceTypeProxy.Context.
	/// </summary>
	readonly IRemotingContext _cx;
	/// <summary>
	/// Id of the remote object. It is the first argument of every CallMethod, so each method id in
	/// this class is resolved against this one object. It is readonly, set once by the constructor
	/// and never cleared by Reset.
	/// </summary>
	readonly long _oid;

	/// <summary>
	/// _broker and _playlists hold references to other remote objects. Populate fills them through
	/// _cx.GetObject and a cast, not through a value reader, so they hold whatever object the
	/// context maps the wire reference to.
	/// </summary>
	Zalsabex.Broker.Api.Broker _broker;
	Playlists _playlists;
	/// <summary>
	/// Filled by RemotingUtils.ReadDateTime under LocalId 3. Before the first update that carries
	/// it, and after every Reset, it holds default(DateTime), which is DateTime.MinValue.
	/// </summary>
	DateTime _firstrun;
	/// <summary>
	/// The int fields from here to _tracksindatabase are counters with LocalIds 4 to 18, each read
	/// with RemotingUtils.ReadInteger. A counter reads 0 in two cases: when the server sent 0, and
	/// when no update has carried it since the last Reset. The field alone does not tell these
	/// apart.
	/// </summary>
	int _albumcount;
	int _performercount;
	int _mainperformercount;
	int _mainperformercountincludinghidden;
	int _composercount;
	int _classicalcomposercount;
	int _trackcount;
	int _workcount;
	int _classicalworkcount;
	int _performancecount;
	int _duplicatealbumcount;
	int _hiddentrackcount;
	int _hiddenalbumcount;
	int _hiddenworkcount;
	int _tracksindatabase;
	/// <summary>
	/// The bool fields are flags read with RemotingUtils.ReadBoolean. Their default is false, so a
	/// flag the server has not sent since the last Reset reads as false, the same as an explicit
	/// false.
	/// </summary>
	bool _isstreamingcontentpreferencessupported;
	bool _isstreamingcontentpreferencessupportedv2;
	/// <summary>
	/// Read with ReadString under LocalId 21. Like _mqapreference (LocalId 24), it is null after
	/// Reset until an update carries it again.
	/// </summary>
	string _contentpreferencesstring;
	/// <summary>
	/// Nullable. ReadOptionalInteger gives an int?, and the cast to MediaSource? keeps a missing
	/// value as null. Any integer becomes a MediaSource value, even one that matches no declared
	/// member, because a C# enum cast does not check.
	/// </summary>
	MediaSource? _preferredstreamingservice;
	/// <summary>
	/// Nullable bool from ReadOptionalBoolean, so there are three states. Null means the server
	/// sent no value, which is different from an explicit false.
	/// </summary>
	bool? _prefereditedversions;
	string _mqapreference;
	/// <summary>
	/// Built by ReadList with an element reader that reads one integer per entry and casts it to
	/// MediaSource. It is null after Reset until an update carries the list again.
	/// </summary>
	IList<MediaSource> _loggedinstreamingservices;
	bool _islocalizednamesenabled;
	bool _islocalizedcontentsourcesenabled;
	/// <summary>
	/// The DataList fields, and _toplevelgenrenames further down, are resolved as whole objects
	/// through _cx.GetObject and then cast. They are not decoded element by element the way
	/// _loggedinstreamingservices is.
	/// </summary>
	DataList<MetadataLanguage> _supportedmetadatalanguages;
	DataList<MetadataContentSource> _supportedmetadatacontentsources;
	bool _supportsgetgenrelites;
	/// <summary>
	/// Second block of counters, LocalIds 31 to 47. They use the same ReadInteger decoding and the
	/// same zero default as the first block, so a missing value and a real zero look alike here
	/// too.
	/// </summary>
	int _creditcount;
	int _albumswithextendedmetadata;
	int _trackswithextendedmetadata;
	int _mainperformerswithextendedmetadata;
	int _performerswithextendedmetadata;
	int _albumswithcovers;
	int _mainperformerswithimages;
	int _performerswithimages;
	int _trackswithlyrics;
	int _albumswithreview;
	int _mainperformerswithbiography;
	int _performerswithbiography;
	int _tracksidentified;
	int _tracksfailedtoidentify;
	int _tracksawaitingidentification;
	int _tracksanalyzed;
	int _tracksawaitinganalysis;
	/// <summary>
	/// From here to the end every field is a bool flag except _toplevelgenrenames. The flags take
	/// LocalIds 48 to 126 in declaration order, one Populate case per field.
	/// </summary>
	bool _supportsdumptoexcel2;
	bool _supportsstreamedcsvexport;
	bool _supportsglobalbans;
	bool _supportslistenlater;
	bool _supportsfilesearch;
	bool _supportslayeredgenres;
	bool _issettingssupported;
	bool _isskippedfilessupported;
	bool _supportssetmainimage;
	bool _supportsgetrecents;
	bool _supportsgetrecentsv2;
	bool _supportsgetprofilelistening;
	bool _supportsgetprofilestats;
	/// <summary>
	/// The only object-valued field among the later ones, filled through _cx.GetObject under
	/// LocalId 61 and cast to DataList&lt;string&gt;.
	/// </summary>
	DataList<string> _toplevelgenrenames;
	bool _supportsaddrecentsearch;
	bool _isfolderbrowsersupported;
	bool _supportsartistdrops;
	bool _dropsforceforyou;
	bool _supportsgetnewreleasesforyou;
	bool _supportsgetnewreleasesforyoulocalized;
	bool _supportsoneboxfeaturedcoveredperformer;
	bool _supportsoneboxfeaturedcollaboration;
	bool _supportsoneboxgenresforyou;
	bool _supportsoneboxtopperformers;
	bool _supportsoneboxfeaturedperformers;
	bool _supportsoneboxrecommendedperformers;
	bool _supportsoneboxheydayalbums;
	bool _supportsoneboxheydayalbumslocalized;
	bool _supportsoneboxsimilarperformers;
	bool _supportsoneboxsimilarcomposers;
	bool _supportsoneboxalbumsimilarperformers;
	bool _supportsoneboxperformernewreleases;
	bool _supportsoneboxperformerrecommendedalbums;
	bool _supportsoneboxcomposertopperformers;
	bool _supportsoneboxcomposertopconductors;
	bool _supportsoneboxcomposertopensembles;
	bool _supportsoneboxcomposertopworks;
	bool _supportsoneboxcomposertopperformances;
	bool _supportsoneboxcomposerworksbyform;
	bool _supportsoneboxperformeralsofrom;
	bool _supportsoneboxperformeralsofromlocalized;
	bool _supportsoneboxperformerfeaturedcoveredperformer;
	bool _supportsoneboxperformerfeaturedcollaboration;
	bool _supportsoneboxperformernotablebandmembers;
	bool _supportsoneboxperformertoptracks;
	bool _supportsoneboxperformertoptracksv2;
	bool _supportsoneboxsimilaralbums;
	bool _supportsoneboxtimelinealbums;
	bool _supportsoneboxalbummorefromartist;
	bool _supportsoneboxmorefromdaterange;
	bool _supportsoneboxalbumnewreleases;
	bool _supportsoneboxalbummorefromcollaborators;
	bool _supportsoneboxmorefromgenre;
	bool _supportsoneboxalbumnotablecontributors;
	bool _supportsoneboxalbumrecommendedforyou;
	bool _supportsoneboxworktopconductors;
	bool _supportsoneboxworktopensembles;
	bool _supportsoneboxworktopperformers;
	bool _supportsoneboxworkmoreform;
	bool _supportsoneboxworktoptracks;
	bool _supportsoneboxgenretopperformers;
	bool _supportsoneboxgenretopalbums;
	bool _supportsoneboxgenretoptracks;
	bool _supportsoneboxgenretopworks;
	bool _supportsoneboxgenretopcomposers;
	bool _supportsoneboxgenrenewreleases;
	bool _supportsoneboxgenrenewreleaseslocalized;
	bool _supportsoneboxgenrerecommendedalbums;
	bool _supportsoneboxgenrerecommendedperformers;
	bool _supportsoneboxgenreworksbyform;
	bool _supportsmixes;
	bool _supportsdailypicks;
	bool _supportszalsabexeditorialplaylists;
	bool _supportsgetalbumeditinfov2;
	bool _supportsgetperformereditinfov2;
	bool _isgenremappingsupported;
	bool _isperformermappingsupported;
	bool _isworkmappingsupported;
	bool _supportsvirtualhistoryquery;

	/// <summary>
	/// Stores only the context and the object id. Every cached field starts at its type default
	/// until the first Populate fills it, so a property read before then yields 0, false or null.
	/// </summary>
	internal Zalsabex_Broker_Api_Library_Proxy(IRemotingContext cx, long oid) {
		this._cx = cx;
		this._oid = oid;
	}

	/// <summary>
	/// Explicit IReferenceTypeProxy implementation, so this member is reachable only through that
	/// interface. It returns the context given to the constructor.
	/// </summary>
	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	/// <summary>
	/// Also explicit; returns the object id the constructor stored, which is the same value every
	/// CallMethod here receives.
	/// </summary>
	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Puts every cached field back to its type default; readonly _cx and _oid are kept. Populate
	/// calls this before reading each later update. The list must name every property field: a
	/// field left out would keep its old value through an update while the others clear, and
	/// readers would then see a mix of old and new state.
	/// </summary>
	internal void Reset() {
		this._broker = default;
		this._playlists = default;
		this._firstrun = default;
		this._albumcount = default;
		this._performercount = default;
		this._mainperformercount = default;
		this._mainperformercountincludinghidden = default;
		this._composercount = default;
		this._classicalcomposercount = default;
		this._trackcount = default;
		this._workcount = default;
		this._classicalworkcount = default;
		this._performancecount = default;
		this._duplicatealbumcount = default;
		this._hiddentrackcount = default;
		this._hiddenalbumcount = default;
		this._hiddenworkcount = default;
		this._tracksindatabase = default;
		this._isstreamingcontentpreferencessupported = default;
		this._isstreamingcontentpreferencessupportedv2 = default;
		this._contentpreferencesstring = default;
		this._preferredstreamingservice = default;
		this._prefereditedversions = default;
		this._mqapreference = default;
		this._loggedinstreamingservices = default;
		this._islocalizednamesenabled = default;
		this._islocalizedcontentsourcesenabled = default;
		this._supportedmetadatalanguages = default;
		this._supportedmetadatacontentsources = default;
		this._supportsgetgenrelites = default;
		this._creditcount = default;
		this._albumswithextendedmetadata = default;
		this._trackswithextendedmetadata = default;
		this._mainperformerswithextendedmetadata = default;
		this._performerswithextendedmetadata = default;
		this._albumswithcovers = default;
		this._mainperformerswithimages = default;
		this._performerswithimages = default;
		this._trackswithlyrics = default;
		this._albumswithreview = default;
		this._mainperformerswithbiography = default;
		this._performerswithbiography = default;
		this._tracksidentified = default;
		this._tracksfailedtoidentify = default;
		this._tracksawaitingidentification = default;
		this._tracksanalyzed = default;
		this._tracksawaitinganalysis = default;
		this._supportsdumptoexcel2 = default;
		this._supportsstreamedcsvexport = default;
		this._supportsglobalbans = default;
		this._supportslistenlater = default;
		this._supportsfilesearch = default;
		this._supportslayeredgenres = default;
		this._issettingssupported = default;
		this._isskippedfilessupported = default;
		this._supportssetmainimage = default;
		this._supportsgetrecents = default;
		this._supportsgetrecentsv2 = default;
		this._supportsgetprofilelistening = default;
		this._supportsgetprofilestats = default;
		this._toplevelgenrenames = default;
		this._supportsaddrecentsearch = default;
		this._isfolderbrowsersupported = default;
		this._supportsartistdrops = default;
		this._dropsforceforyou = default;
		this._supportsgetnewreleasesforyou = default;
		this._supportsgetnewreleasesforyoulocalized = default;
		this._supportsoneboxfeaturedcoveredperformer = default;
		this._supportsoneboxfeaturedcollaboration = default;
		this._supportsoneboxgenresforyou = default;
		this._supportsoneboxtopperformers = default;
		this._supportsoneboxfeaturedperformers = default;
		this._supportsoneboxrecommendedperformers = default;
		this._supportsoneboxheydayalbums = default;
		this._supportsoneboxheydayalbumslocalized = default;
		this._supportsoneboxsimilarperformers = default;
		this._supportsoneboxsimilarcomposers = default;
		this._supportsoneboxalbumsimilarperformers = default;
		this._supportsoneboxperformernewreleases = default;
		this._supportsoneboxperformerrecommendedalbums = default;
		this._supportsoneboxcomposertopperformers = default;
		this._supportsoneboxcomposertopconductors = default;
		this._supportsoneboxcomposertopensembles = default;
		this._supportsoneboxcomposertopworks = default;
		this._supportsoneboxcomposertopperformances = default;
		this._supportsoneboxcomposerworksbyform = default;
		this._supportsoneboxperformeralsofrom = default;
		this._supportsoneboxperformeralsofromlocalized = default;
		this._supportsoneboxperformerfeaturedcoveredperformer = default;
		this._supportsoneboxperformerfeaturedcollaboration = default;
		this._supportsoneboxperformernotablebandmembers = default;
		this._supportsoneboxperformertoptracks = default;
		this._supportsoneboxperformertoptracksv2 = default;
		this._supportsoneboxsimilaralbums = default;
		this._supportsoneboxtimelinealbums = default;
		this._supportsoneboxalbummorefromartist = default;
		this._supportsoneboxmorefromdaterange = default;
		this._supportsoneboxalbumnewreleases = default;
		this._supportsoneboxalbummorefromcollaborators = default;
		this._supportsoneboxmorefromgenre = default;
		this._supportsoneboxalbumnotablecontributors = default;
		this._supportsoneboxalbumrecommendedforyou = default;
		this._supportsoneboxworktopconductors = default;
		this._supportsoneboxworktopensembles = default;
		this._supportsoneboxworktopperformers = default;
		this._supportsoneboxworkmoreform = default;
		this._supportsoneboxworktoptracks = default;
		this._supportsoneboxgenretopperformers = default;
		this._supportsoneboxgenretopalbums = default;
		this._supportsoneboxgenretoptracks = default;
		this._supportsoneboxgenretopworks = default;
		this._supportsoneboxgenretopcomposers = default;
		this._supportsoneboxgenrenewreleases = default;
		this._supportsoneboxgenrenewreleaseslocalized = default;
		this._supportsoneboxgenrerecommendedalbums = default;
		this._supportsoneboxgenrerecommendedperformers = default;
		this._supportsoneboxgenreworksbyform = default;
		this._supportsmixes = default;
		this._supportsdailypicks = default;
		this._supportszalsabexeditorialplaylists = default;
		this._supportsgetalbumeditinfov2 = default;
		this._supportsgetperformereditinfov2 = default;
		this._isgenremappingsupported = default;
		this._isperformermappingsupported = default;
		this._isworkmappingsupported = default;
		this._supportsvirtualhistoryquery = default;
	}

	/// <summary>
	/// Applies one property update from the server; a later update clears the cache first, as the
	/// other proxies do, and then tells the Changed listeners.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		// The first fill (initial true) clears nothing and raises no event. Every later update
		// first calls WriteBarrier(false) and then Reset, before any field is written. As a
		// result, a property the update does not name reads 0, false or null afterwards: an update
		// that carries only AlbumCount leaves TrackCount at 0.
		if(!initial) {
			WriteBarrier(false);
			this.Reset();
		}
		// k is an index into props, not a property id. props maps each index the server sends to a
		// PropertyMapping, and that mapping's LocalId picks the field in the switch below.
		int k;
		// Each wire entry is a flex-integer index followed by that property's value, and index 0
		// ends the list, so props[0] is never looked up. Example: for the sequence 3, value, 0 the
		// loop reads props[3]. If its LocalId is 10, the value is read as an integer into
		// _trackcount, and the next read of 0 ends the loop.
		while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var p = props[k];
			// LocalIds 1 to 126 follow the field declaration order. Each case must use the reader
			// that matches the type the server wrote: a wrong reader moves pos to the wrong place,
			// and every later entry in r is misread.
			switch(p.LocalId) {
				// Object-valued properties are resolved by the context, not decoded here. The cast
				// throws InvalidCastException if the resolved object is not of the field's type.
				case 1 : this._broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos); break;
				case 2 : this._playlists = (Playlists)_cx.GetObject(r, ref pos); break;
				// The only DateTime property. ReadDateTime moves pos past the value like every
				// other reader, so the next index is read from the right offset.
				case 3 : this._firstrun = RemotingUtils.ReadDateTime(r, ref pos); break;
				case 4 : this._albumcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 5 : this._performercount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 6 : this._mainperformercount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 7 : this._mainperformercountincludinghidden = RemotingUtils.ReadInteger(r, ref pos); break;
				case 8 : this._composercount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 9 : this._classicalcomposercount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 10 : this._trackcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 11 : this._workcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 12 : this._classicalworkcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 13 : this._performancecount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 14 : this._duplicatealbumcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 15 : this._hiddentrackcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 16 : this._hiddenalbumcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 17 : this._hiddenworkcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 18 : this._tracksindatabase = RemotingUtils.ReadInteger(r, ref pos); break;
				case 19 : this._isstreamingcontentpreferencessupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 20 : this._isstreamingcontentpreferencessupportedv2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 21 : this._contentpreferencesstring = RemotingUtils.ReadString(r, ref pos); break;
				// Only this case and 23 use optional readers. Every other scalar property always
				// carries a value on the wire.
				case 22 : this._preferredstreamingservice = (MediaSource?)RemotingUtils.ReadOptionalInteger(r, ref pos); break;
				case 23 : this._prefereditedversions = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 24 : this._mqapreference = RemotingUtils.ReadString(r, ref pos); break;
				// The lambda is the per-element reader ReadList calls. It reads one integer from
				// its own buffer and position arguments and casts it to MediaSource, so the list
				// keeps the order of the wire entries.
				case 25 : this._loggedinstreamingservices = RemotingUtils.ReadList<MediaSource>(r, ref pos, (byte[] b, ref int p) => (MediaSource)RemotingUtils.ReadInteger(b, ref p)); break;
				case 26 : this._islocalizednamesenabled = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 27 : this._islocalizedcontentsourcesenabled = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 28 : this._supportedmetadatalanguages = (DataList<MetadataLanguage>)_cx.GetObject(r, ref pos); break;
				case 29 : this._supportedmetadatacontentsources = (DataList<MetadataContentSource>)_cx.GetObject(r, ref pos); break;
				case 30 : this._supportsgetgenrelites = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 31 : this._creditcount = RemotingUtils.ReadInteger(r, ref pos); break;
				case 32 : this._albumswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos); break;
				case 33 : this._trackswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos); break;
				case 34 : this._mainperformerswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos); break;
				case 35 : this._performerswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos); break;
				case 36 : this._albumswithcovers = RemotingUtils.ReadInteger(r, ref pos); break;
				case 37 : this._mainperformerswithimages = RemotingUtils.ReadInteger(r, ref pos); break;
				case 38 : this._performerswithimages = RemotingUtils.ReadInteger(r, ref pos); break;
				case 39 : this._trackswithlyrics = RemotingUtils.ReadInteger(r, ref pos); break;
				case 40 : this._albumswithreview = RemotingUtils.ReadInteger(r, ref pos); break;
				case 41 : this._mainperformerswithbiography = RemotingUtils.ReadInteger(r, ref pos); break;
				case 42 : this._performerswithbiography = RemotingUtils.ReadInteger(r, ref pos); break;
				case 43 : this._tracksidentified = RemotingUtils.ReadInteger(r, ref pos); break;
				case 44 : this._tracksfailedtoidentify = RemotingUtils.ReadInteger(r, ref pos); break;
				case 45 : this._tracksawaitingidentification = RemotingUtils.ReadInteger(r, ref pos); break;
				case 46 : this._tracksanalyzed = RemotingUtils.ReadInteger(r, ref pos); break;
				case 47 : this._tracksawaitinganalysis = RemotingUtils.ReadInteger(r, ref pos); break;
				case 48 : this._supportsdumptoexcel2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 49 : this._supportsstreamedcsvexport = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 50 : this._supportsglobalbans = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 51 : this._supportslistenlater = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 52 : this._supportsfilesearch = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 53 : this._supportslayeredgenres = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 54 : this._issettingssupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 55 : this._isskippedfilessupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 56 : this._supportssetmainimage = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 57 : this._supportsgetrecents = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 58 : this._supportsgetrecentsv2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 59 : this._supportsgetprofilelistening = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 60 : this._supportsgetprofilestats = RemotingUtils.ReadBoolean(r, ref pos); break;
				// Resolved by the context like cases 28 and 29. This is the last object-valued
				// property in the switch; every case after it reads a bool.
				case 61 : this._toplevelgenrenames = (DataList<string>)_cx.GetObject(r, ref pos); break;
				case 62 : this._supportsaddrecentsearch = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 63 : this._isfolderbrowsersupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 64 : this._supportsartistdrops = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 65 : this._dropsforceforyou = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 66 : this._supportsgetnewreleasesforyou = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 67 : this._supportsgetnewreleasesforyoulocalized = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 68 : this._supportsoneboxfeaturedcoveredperformer = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 69 : this._supportsoneboxfeaturedcollaboration = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 70 : this._supportsoneboxgenresforyou = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 71 : this._supportsoneboxtopperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 72 : this._supportsoneboxfeaturedperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 73 : this._supportsoneboxrecommendedperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 74 : this._supportsoneboxheydayalbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 75 : this._supportsoneboxheydayalbumslocalized = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 76 : this._supportsoneboxsimilarperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 77 : this._supportsoneboxsimilarcomposers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 78 : this._supportsoneboxalbumsimilarperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 79 : this._supportsoneboxperformernewreleases = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 80 : this._supportsoneboxperformerrecommendedalbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 81 : this._supportsoneboxcomposertopperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 82 : this._supportsoneboxcomposertopconductors = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 83 : this._supportsoneboxcomposertopensembles = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 84 : this._supportsoneboxcomposertopworks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 85 : this._supportsoneboxcomposertopperformances = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 86 : this._supportsoneboxcomposerworksbyform = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 87 : this._supportsoneboxperformeralsofrom = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 88 : this._supportsoneboxperformeralsofromlocalized = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 89 : this._supportsoneboxperformerfeaturedcoveredperformer = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 90 : this._supportsoneboxperformerfeaturedcollaboration = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 91 : this._supportsoneboxperformernotablebandmembers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 92 : this._supportsoneboxperformertoptracks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 93 : this._supportsoneboxperformertoptracksv2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 94 : this._supportsoneboxsimilaralbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 95 : this._supportsoneboxtimelinealbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 96 : this._supportsoneboxalbummorefromartist = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 97 : this._supportsoneboxmorefromdaterange = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 98 : this._supportsoneboxalbumnewreleases = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 99 : this._supportsoneboxalbummorefromcollaborators = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 100 : this._supportsoneboxmorefromgenre = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 101 : this._supportsoneboxalbumnotablecontributors = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 102 : this._supportsoneboxalbumrecommendedforyou = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 103 : this._supportsoneboxworktopconductors = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 104 : this._supportsoneboxworktopensembles = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 105 : this._supportsoneboxworktopperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 106 : this._supportsoneboxworkmoreform = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 107 : this._supportsoneboxworktoptracks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 108 : this._supportsoneboxgenretopperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 109 : this._supportsoneboxgenretopalbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 110 : this._supportsoneboxgenretoptracks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 111 : this._supportsoneboxgenretopworks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 112 : this._supportsoneboxgenretopcomposers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 113 : this._supportsoneboxgenrenewreleases = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 114 : this._supportsoneboxgenrenewreleaseslocalized = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 115 : this._supportsoneboxgenrerecommendedalbums = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 116 : this._supportsoneboxgenrerecommendedperformers = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 117 : this._supportsoneboxgenreworksbyform = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 118 : this._supportsmixes = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 119 : this._supportsdailypicks = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 120 : this._supportszalsabexeditorialplaylists = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 121 : this._supportsgetalbumeditinfov2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 122 : this._supportsgetperformereditinfov2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 123 : this._isgenremappingsupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 124 : this._isperformermappingsupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 125 : this._isworkmappingsupported = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 126 : this._supportsvirtualhistoryquery = RemotingUtils.ReadBoolean(r, ref pos); break;
				// The mapping's LocalId matches none of 1 to 126. p.Skip gets r and pos to move
				// past that value without storing it, so the loop can go on with the next index.
				default : p.Skip(r, ref pos); break;
			}
		}
		// Changed fires only on later updates and only after the whole update has been read, so
		// handlers see every field of the new state. The handler receives this proxy as the
		// Library.
		if(!initial) {
			this.FireEvent<Action<Library>>(Zalsabex_Broker_Api_Library_ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// Every event id reaches the default branch and throws MissingEventException naming the id;
	/// for example, id 7 gives "unknown event id: 7". The Changed event is raised from Populate,
	/// not through this method.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
			default : throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// Handlers are added and removed under the static Zalsabex_Broker_Api_Library_ChangedEvent
	/// key, which is also the key Populate fires with. All three must use that same key object.
	/// </summary>
	event Action<Library> Library.Changed {
		add { AddHandler<Action<Library>>(Zalsabex_Broker_Api_Library_ChangedEvent, value); }
		remove { RemoveHandler<Action<Library>>(Zalsabex_Broker_Api_Library_ChangedEvent, value); }
	}

	/// <summary>
	/// Each getter passes Read a lambda that only reads the cached field. The value is whatever the
	/// last Populate left there, or the type default after a Reset; the getter never asks the
	/// server itself.
	/// </summary>
	Zalsabex.Broker.Api.Broker Library.Broker => Read(self => self._broker);
	Playlists Library.Playlists => Read(self => self._playlists);
	DateTime Library.FirstRun => Read(self => self._firstrun);
	int Library.AlbumCount => Read(self => self._albumcount);
	int Library.PerformerCount => Read(self => self._performercount);
	int Library.MainPerformerCount => Read(self => self._mainperformercount);
	int Library.MainPerformerCountIncludingHidden => Read(self => self._mainperformercountincludinghidden);
	int Library.ComposerCount => Read(self => self._composercount);
	int Library.ClassicalComposerCount => Read(self => self._classicalcomposercount);
	int Library.TrackCount => Read(self => self._trackcount);
	int Library.WorkCount => Read(self => self._workcount);
	int Library.ClassicalWorkCount => Read(self => self._classicalworkcount);
	int Library.PerformanceCount => Read(self => self._performancecount);
	int Library.DuplicateAlbumCount => Read(self => self._duplicatealbumcount);
	int Library.HiddenTrackCount => Read(self => self._hiddentrackcount);
	int Library.HiddenAlbumCount => Read(self => self._hiddenalbumcount);
	int Library.HiddenWorkCount => Read(self => self._hiddenworkcount);
	int Library.TracksInDatabase => Read(self => self._tracksindatabase);
	bool Library.IsStreamingContentPreferencesSupported => Read(self => self._isstreamingcontentpreferencessupported);
	bool Library.IsStreamingContentPreferencesSupportedV2 => Read(self => self._isstreamingcontentpreferencessupportedv2);
	/// <summary>
	/// Can yield null: the field is null until an update carries this property and again after each
	/// Reset.
	/// </summary>
	string Library.ContentPreferencesString => Read(self => self._contentpreferencesstring);
	/// <summary>
	/// Null means no preferred service was sent. A non-null value is the cast integer, which need
	/// not be a declared MediaSource member.
	/// </summary>
	MediaSource? Library.PreferredStreamingService => Read(self => self._preferredstreamingservice);
	/// <summary>
	/// Three states: null when the server sent no value, otherwise the boolean it sent.
	/// </summary>
	bool? Library.PreferEditedVersions => Read(self => self._prefereditedversions);
	string Library.MqaPreference => Read(self => self._mqapreference);
	/// <summary>
	/// The list is the one ReadList built during the last update that carried
	/// LoggedInStreamingServices. It is null after Reset until an update carries it again.
	/// </summary>
	IList<MediaSource> Library.LoggedInStreamingServices => Read(self => self._loggedinstreamingservices);
	bool Library.IsLocalizedNamesEnabled => Read(self => self._islocalizednamesenabled);
	bool Library.IsLocalizedContentSourcesEnabled => Read(self => self._islocalizedcontentsourcesenabled);
	/// <summary>
	/// The DataList getters return the object the context resolved during Populate, not a list
	/// built here.
	/// </summary>
	DataList<MetadataLanguage> Library.SupportedMetadataLanguages => Read(self => self._supportedmetadatalanguages);
	DataList<MetadataContentSource> Library.SupportedMetadataContentSources => Read(self => self._supportedmetadatacontentsources);
	bool Library.SupportsGetGenreLites => Read(self => self._supportsgetgenrelites);
	int Library.CreditCount => Read(self => self._creditcount);
	int Library.AlbumsWithExtendedMetadata => Read(self => self._albumswithextendedmetadata);
	int Library.TracksWithExtendedMetadata => Read(self => self._trackswithextendedmetadata);
	int Library.MainPerformersWithExtendedMetadata => Read(self => self._mainperformerswithextendedmetadata);
	int Library.PerformersWithExtendedMetadata => Read(self => self._performerswithextendedmetadata);
	int Library.AlbumsWithCovers => Read(self => self._albumswithcovers);
	int Library.MainPerformersWithImages => Read(self => self._mainperformerswithimages);
	int Library.PerformersWithImages => Read(self => self._performerswithimages);
	int Library.TracksWithLyrics => Read(self => self._trackswithlyrics);
	int Library.AlbumsWithReview => Read(self => self._albumswithreview);
	int Library.MainPerformersWithBiography => Read(self => self._mainperformerswithbiography);
	int Library.PerformersWithBiography => Read(self => self._performerswithbiography);
	int Library.TracksIdentified => Read(self => self._tracksidentified);
	int Library.TracksFailedToIdentify => Read(self => self._tracksfailedtoidentify);
	int Library.TracksAwaitingIdentification => Read(self => self._tracksawaitingidentification);
	int Library.TracksAnalyzed => Read(self => self._tracksanalyzed);
	int Library.TracksAwaitingAnalysis => Read(self => self._tracksawaitinganalysis);
	bool Library.SupportsDumpToExcel2 => Read(self => self._supportsdumptoexcel2);
	bool Library.SupportsStreamedCsvExport => Read(self => self._supportsstreamedcsvexport);
	bool Library.SupportsGlobalBans => Read(self => self._supportsglobalbans);
	bool Library.SupportsListenLater => Read(self => self._supportslistenlater);
	bool Library.SupportsFileSearch => Read(self => self._supportsfilesearch);
	bool Library.SupportsLayeredGenres => Read(self => self._supportslayeredgenres);
	bool Library.IsSettingsSupported => Read(self => self._issettingssupported);
	bool Library.IsSkippedFilesSupported => Read(self => self._isskippedfilessupported);
	bool Library.SupportsSetMainImage => Read(self => self._supportssetmainimage);
	bool Library.SupportsGetRecents => Read(self => self._supportsgetrecents);
	bool Library.SupportsGetRecentsv2 => Read(self => self._supportsgetrecentsv2);
	bool Library.SupportsGetProfileListening => Read(self => self._supportsgetprofilelistening);
	bool Library.SupportsGetProfileStats => Read(self => self._supportsgetprofilestats);
	DataList<string> Library.ToplevelGenreNames => Read(self => self._toplevelgenrenames);
	bool Library.SupportsAddRecentSearch => Read(self => self._supportsaddrecentsearch);
	bool Library.IsFolderBrowserSupported => Read(self => self._isfolderbrowsersupported);
	bool Library.SupportsArtistDrops => Read(self => self._supportsartistdrops);
	bool Library.DropsForceForYou => Read(self => self._dropsforceforyou);
	bool Library.SupportsGetNewReleasesForYou => Read(self => self._supportsgetnewreleasesforyou);
	bool Library.SupportsGetNewReleasesForYouLocalized => Read(self => self._supportsgetnewreleasesforyoulocalized);
	bool Library.SupportsOneBoxFeaturedCoveredPerformer => Read(self => self._supportsoneboxfeaturedcoveredperformer);
	bool Library.SupportsOneBoxFeaturedCollaboration => Read(self => self._supportsoneboxfeaturedcollaboration);
	bool Library.SupportsOneBoxGenresForYou => Read(self => self._supportsoneboxgenresforyou);
	bool Library.SupportsOneBoxTopPerformers => Read(self => self._supportsoneboxtopperformers);
	bool Library.SupportsOneBoxFeaturedPerformers => Read(self => self._supportsoneboxfeaturedperformers);
	bool Library.SupportsOneBoxRecommendedPerformers => Read(self => self._supportsoneboxrecommendedperformers);
	bool Library.SupportsOneBoxHeydayAlbums => Read(self => self._supportsoneboxheydayalbums);
	bool Library.SupportsOneBoxHeydayAlbumsLocalized => Read(self => self._supportsoneboxheydayalbumslocalized);
	bool Library.SupportsOneBoxSimilarPerformers => Read(self => self._supportsoneboxsimilarperformers);
	bool Library.SupportsOneBoxSimilarComposers => Read(self => self._supportsoneboxsimilarcomposers);
	bool Library.SupportsOneBoxAlbumSimilarPerformers => Read(self => self._supportsoneboxalbumsimilarperformers);
	bool Library.SupportsOneBoxPerformerNewReleases => Read(self => self._supportsoneboxperformernewreleases);
	bool Library.SupportsOneBoxPerformerRecommendedAlbums => Read(self => self._supportsoneboxperformerrecommendedalbums);
	bool Library.SupportsOneBoxComposerTopPerformers => Read(self => self._supportsoneboxcomposertopperformers);
	bool Library.SupportsOneBoxComposerTopConductors => Read(self => self._supportsoneboxcomposertopconductors);
	bool Library.SupportsOneBoxComposerTopEnsembles => Read(self => self._supportsoneboxcomposertopensembles);
	bool Library.SupportsOneBoxComposerTopWorks => Read(self => self._supportsoneboxcomposertopworks);
	bool Library.SupportsOneBoxComposerTopPerformances => Read(self => self._supportsoneboxcomposertopperformances);
	bool Library.SupportsOneBoxComposerWorksByForm => Read(self => self._supportsoneboxcomposerworksbyform);
	bool Library.SupportsOneBoxPerformerAlsoFrom => Read(self => self._supportsoneboxperformeralsofrom);
	bool Library.SupportsOneBoxPerformerAlsoFromLocalized => Read(self => self._supportsoneboxperformeralsofromlocalized);
	bool Library.SupportsOneBoxPerformerFeaturedCoveredPerformer => Read(self => self._supportsoneboxperformerfeaturedcoveredperformer);
	bool Library.SupportsOneBoxPerformerFeaturedCollaboration => Read(self => self._supportsoneboxperformerfeaturedcollaboration);
	bool Library.SupportsOneBoxPerformerNotableBandMembers => Read(self => self._supportsoneboxperformernotablebandmembers);
	bool Library.SupportsOneBoxPerformerTopTracks => Read(self => self._supportsoneboxperformertoptracks);
	bool Library.SupportsOneBoxPerformerTopTracksV2 => Read(self => self._supportsoneboxperformertoptracksv2);
	bool Library.SupportsOneBoxSimilarAlbums => Read(self => self._supportsoneboxsimilaralbums);
	bool Library.SupportsOneBoxTimelineAlbums => Read(self => self._supportsoneboxtimelinealbums);
	bool Library.SupportsOneBoxAlbumMoreFromArtist => Read(self => self._supportsoneboxalbummorefromartist);
	bool Library.SupportsOneBoxMoreFromDateRange => Read(self => self._supportsoneboxmorefromdaterange);
	bool Library.SupportsOneBoxAlbumNewReleases => Read(self => self._supportsoneboxalbumnewreleases);
	bool Library.SupportsOneBoxAlbumMoreFromCollaborators => Read(self => self._supportsoneboxalbummorefromcollaborators);
	bool Library.SupportsOneBoxMoreFromGenre => Read(self => self._supportsoneboxmorefromgenre);
	bool Library.SupportsOneBoxAlbumNotableContributors => Read(self => self._supportsoneboxalbumnotablecontributors);
	bool Library.SupportsOneBoxAlbumRecommendedForYou => Read(self => self._supportsoneboxalbumrecommendedforyou);
	bool Library.SupportsOneBoxWorkTopConductors => Read(self => self._supportsoneboxworktopconductors);
	bool Library.SupportsOneBoxWorkTopEnsembles => Read(self => self._supportsoneboxworktopensembles);
	bool Library.SupportsOneBoxWorkTopPerformers => Read(self => self._supportsoneboxworktopperformers);
	bool Library.SupportsOneBoxWorkMoreForm => Read(self => self._supportsoneboxworkmoreform);
	bool Library.SupportsOneBoxWorkTopTracks => Read(self => self._supportsoneboxworktoptracks);
	bool Library.SupportsOneBoxGenreTopPerformers => Read(self => self._supportsoneboxgenretopperformers);
	bool Library.SupportsOneBoxGenreTopAlbums => Read(self => self._supportsoneboxgenretopalbums);
	bool Library.SupportsOneBoxGenreTopTracks => Read(self => self._supportsoneboxgenretoptracks);
	bool Library.SupportsOneBoxGenreTopWorks => Read(self => self._supportsoneboxgenretopworks);
	bool Library.SupportsOneBoxGenreTopComposers => Read(self => self._supportsoneboxgenretopcomposers);
	bool Library.SupportsOneBoxGenreNewReleases => Read(self => self._supportsoneboxgenrenewreleases);
	bool Library.SupportsOneBoxGenreNewReleasesLocalized => Read(self => self._supportsoneboxgenrenewreleaseslocalized);
	bool Library.SupportsOneBoxGenreRecommendedAlbums => Read(self => self._supportsoneboxgenrerecommendedalbums);
	bool Library.SupportsOneBoxGenreRecommendedPerformers => Read(self => self._supportsoneboxgenrerecommendedperformers);
	bool Library.SupportsOneBoxGenreWorksByForm => Read(self => self._supportsoneboxgenreworksbyform);
	bool Library.SupportsMixes => Read(self => self._supportsmixes);
	bool Library.SupportsDailyPicks => Read(self => self._supportsdailypicks);
	bool Library.SupportsZalsabexEditorialPlaylists => Read(self => self._supportszalsabexeditorialplaylists);
	bool Library.SupportsGetAlbumEditInfoV2 => Read(self => self._supportsgetalbumeditinfov2);
	bool Library.SupportsGetPerformerEditInfoV2 => Read(self => self._supportsgetperformereditinfov2);
	bool Library.IsGenreMappingSupported => Read(self => self._isgenremappingsupported);
	bool Library.IsPerformerMappingSupported => Read(self => self._isperformermappingsupported);
	bool Library.IsWorkMappingSupported => Read(self => self._isworkmappingsupported);
	bool Library.SupportsVirtualHistoryQuery => Read(self => self._supportsvirtualhistoryquery);

	/// <summary>
	/// Reads one object reference from r at pos through the context and casts it to T. Its shape
	/// matches RemotingUtils.Reader&lt;T&gt;, so the call wrappers pass it as a method group: for
	/// example, _Obj&lt;Album&gt; reads a single reply, and _Obj&lt;AlbumLite&gt; serves as the
	/// element reader for ReadList.
	/// </summary>
	T _Obj<T>(byte[] r, ref int pos) {
		return (T)_cx.GetObject(r, ref pos);
	}

	/// <summary>
	/// One call with a reply: the arguments go under the method id, and the reply, read by read, or
	/// the failure reaches cb_result through the caller's context. A null cb_result drops it.
	/// </summary>
	void _Call<T>(ClientContext clientcx, int mid, Action<Stream> args, RemotingUtils.Reader<T> read, ResultCallback<T> cb_result) {
		// The arguments are encoded into a new MemoryStream. ToArray copies the written bytes into
		// a separate array before the using block disposes the stream, so the bytes CallMethod
		// receives stay valid even when the reply arrives later.
		using(var _s = new MemoryStream()) {
			// args writes its values back to back, and nothing here adds tags or lengths. The
			// server reads them by position, so the order of writes inside each args lambda is
			// part of that method's contract.
			args(_s);
			// The reply lambda runs when CallMethod delivers a result, which can be after _Call
			// has returned. It captures clientcx, read and cb_result, not the stream.
			_cx.CallMethod(_oid, mid, _s.ToArray(), result => {
				if(result.IsSuccess) {
					// The reply body is read from offset 0 and only one value is taken; n is not
					// checked afterwards, so any trailing bytes are ignored. The read runs even
					// when cb_result is null, so objects in the reply still pass through
					// _cx.GetObject.
					int n = 0; var ret = read(result.Value, ref n);
					// The callback is not run here. It is posted to the caller's ClientContext, so
					// it runs wherever that context runs posted work rather than where the reply
					// was received.
					if(cb_result != null) clientcx.Post(() => cb_result(new Result<T>(ret)));
				} else {
					// On failure the result is converted to Result and wrapped in Result<T>, which
					// carries the failure and no value. read is never called, so a failed reply
					// body is never decoded as T.
					if(cb_result != null) clientcx.Post(() => cb_result(new Result<T>((Result)result)));
				}
			});
		}
	}

	/// <summary>
	/// For calls whose reply carries no value. The result is handed on as a Result whatever its
	/// outcome, with no reader, so success and failure reach cb_result the same way and the
	/// callback must check the Result. The arguments are encoded as in the generic overload.
	/// </summary>
	void _Call(ClientContext clientcx, int mid, Action<Stream> args, ResultCallback cb_result) {
		using(var _s = new MemoryStream()) {
			args(_s);
			_cx.CallMethod(_oid, mid, _s.ToArray(), result => {
				if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
			});
		}
	}

	/// <summary>
	/// One-way call: CallMethod receives the object id, the method id and the argument bytes, with
	/// no reply callback. Nothing is read back, and the caller learns of no failure. AddToLibrary,
	/// AddRecentSearch, NotifyLongNav and the drops notifications use this path.
	/// </summary>
	void _Send(int mid, Action<Stream> args) {
		using(var _s = new MemoryStream()) {
			args(_s);
			_cx.CallMethod(_oid, mid, _s.ToArray());
		}
	}

	/// <summary>
	/// Each wrapper hands Post a lambda that takes a ClientContext; _Call uses it to post the
	/// result and _Send ignores it. The AddToLibrary overloads differ only in id and encoding: 463
	/// and 464 send one object reference, 465 a long id, and 466 to 468 the same three kinds as
	/// lists.
	/// </summary>
	void Library.AddToLibrary(TrackBase track) => Post(clientcx => _Send(463, s => _cx.PutObject(track, s, false)));
	void Library.AddToLibrary(AlbumBase album) => Post(clientcx => _Send(464, s => _cx.PutObject(album, s, false)));
	/// <summary>
	/// The media id goes as a raw long through WriteLong, not as an object reference. The server
	/// tells this overload apart from 463 and 464 only by its method id.
	/// </summary>
	void Library.AddToLibrary(long mediaid) => Post(clientcx => _Send(465, s => RemotingUtils.WriteLong(mediaid, s)));
	/// <summary>
	/// WriteList writes the sequence using the given per-element writer. Each track here goes
	/// through PutObject exactly as in the single-item overload 463.
	/// </summary>
	void Library.AddToLibrary(IEnumerable<TrackBase> track) => Post(clientcx => _Send(466, s => RemotingUtils.WriteList(track, s, (v, w) => _cx.PutObject(v, w, false))));
	void Library.AddToLibrary(IEnumerable<AlbumBase> album) => Post(clientcx => _Send(467, s => RemotingUtils.WriteList(album, s, (v, w) => _cx.PutObject(v, w, false))));
	void Library.AddToLibrary(IEnumerable<long> mediaid) => Post(clientcx => _Send(468, s => RemotingUtils.WriteList(mediaid, s, (v, w) => RemotingUtils.WriteLong(v, w))));
	/// <summary>
	/// These setters get no value back: the non-generic _Call reports only success or failure. The
	/// cached PreferredStreamingService is not changed here; it changes only when a later property
	/// update reaches Populate. The argument is a string, while the cached property is read as an
	/// optional integer.
	/// </summary>
	void Library.SetPreferredStreamingService(string value, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 469, s => RemotingUtils.WriteString(value, s), cb_result));
	/// <summary>
	/// Like 469 and 471, this does not touch the cached _prefereditedversions. A caller that reads
	/// PreferEditedVersions right after the callback may still see the old value until Populate
	/// runs.
	/// </summary>
	void Library.SetPreferEditedVersions(bool value, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 470, s => RemotingUtils.WriteBoolean(value, s), cb_result));
	void Library.SetMqaPreference(string value, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 471, s => RemotingUtils.WriteString(value, s), cb_result));
	/// <summary>
	/// Arguments go in the order sooid, selfid, blobtype, sources. The nullable sooid uses
	/// WriteOptionalSooid, unlike the plain WriteSooid used by the other calls that take a Sooid.
	/// </summary>
	void Library.GetLocalizedEntityText(Sooid? sooid, long selfid, string blobtype, IList<string> sources, Base.ResultCallback<LocalizedDescriptionContainer> cb) => Post(clientcx => _Call<LocalizedDescriptionContainer>(clientcx, 472, s => { RemotingUtils.WriteOptionalSooid(sooid, s); RemotingUtils.WriteLong(selfid, s); RemotingUtils.WriteString(blobtype, s); RemotingUtils.WriteList(sources, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<LocalizedDescriptionContainer>, cb));
	/// <summary>
	/// Same as 472 but without selfid. The server tells the two apart only by id, so the remaining
	/// fields keep their relative order.
	/// </summary>
	void Library.GetLocalizedEntityText(Sooid? sooid, string blobtype, IList<string> sources, Base.ResultCallback<LocalizedDescriptionContainer> cb) => Post(clientcx => _Call<LocalizedDescriptionContainer>(clientcx, 473, s => { RemotingUtils.WriteOptionalSooid(sooid, s); RemotingUtils.WriteString(blobtype, s); RemotingUtils.WriteList(sources, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<LocalizedDescriptionContainer>, cb));
	/// <summary>
	/// The four GetAlbum forms map to ids 474 to 477: by object or by long id, each with or without
	/// a mode. C# overload resolution on the argument types picks the id.
	/// </summary>
	void Library.GetAlbum(AlbumBase album, Base.ResultCallback<Album> cb_result) => Post(clientcx => _Call<Album>(clientcx, 474, s => _cx.PutObject(album, s, false), _Obj<Album>, cb_result));
	void Library.GetAlbum(long albumid, Base.ResultCallback<Album> cb_result) => Post(clientcx => _Call<Album>(clientcx, 475, s => RemotingUtils.WriteLong(albumid, s), _Obj<Album>, cb_result));
	/// <summary>
	/// The mode enum is written as its int value after the album. The server sees only the number:
	/// a member with value 2 is sent as 2, so renumbering GetAlbumMode changes what existing values
	/// mean on the wire.
	/// </summary>
	void Library.GetAlbum(AlbumBase album, GetAlbumMode mode, Base.ResultCallback<Album> cb_result) => Post(clientcx => _Call<Album>(clientcx, 476, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Album>, cb_result));
	void Library.GetAlbum(long albumid, GetAlbumMode mode, Base.ResultCallback<Album> cb_result) => Post(clientcx => _Call<Album>(clientcx, 477, s => { RemotingUtils.WriteLong(albumid, s); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Album>, cb_result));
	/// <summary>
	/// Same four-way pattern as GetAlbum, with ids 478 to 481. GetPerformerMode is written as an
	/// int after the performer.
	/// </summary>
	void Library.GetPerformer(PerformerBase performer, Base.ResultCallback<Performer> cb_result) => Post(clientcx => _Call<Performer>(clientcx, 478, s => _cx.PutObject(performer, s, false), _Obj<Performer>, cb_result));
	void Library.GetPerformer(long performerid, Base.ResultCallback<Performer> cb_result) => Post(clientcx => _Call<Performer>(clientcx, 479, s => RemotingUtils.WriteLong(performerid, s), _Obj<Performer>, cb_result));
	void Library.GetPerformer(PerformerBase performer, GetPerformerMode mode, Base.ResultCallback<Performer> cb_result) => Post(clientcx => _Call<Performer>(clientcx, 480, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Performer>, cb_result));
	void Library.GetPerformer(long performerid, GetPerformerMode mode, Base.ResultCallback<Performer> cb_result) => Post(clientcx => _Call<Performer>(clientcx, 481, s => { RemotingUtils.WriteLong(performerid, s); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Performer>, cb_result));
	/// <summary>
	/// Same pattern again with ids 482 to 485; the mode, when present, follows the work as an int.
	/// </summary>
	void Library.GetWork(WorkBase work, Base.ResultCallback<Work> cb_result) => Post(clientcx => _Call<Work>(clientcx, 482, s => _cx.PutObject(work, s, false), _Obj<Work>, cb_result));
	void Library.GetWork(long workid, Base.ResultCallback<Work> cb_result) => Post(clientcx => _Call<Work>(clientcx, 483, s => RemotingUtils.WriteLong(workid, s), _Obj<Work>, cb_result));
	void Library.GetWork(WorkBase work, GetWorkMode mode, Base.ResultCallback<Work> cb_result) => Post(clientcx => _Call<Work>(clientcx, 484, s => { _cx.PutObject(work, s, false); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Work>, cb_result));
	void Library.GetWork(long workid, GetWorkMode mode, Base.ResultCallback<Work> cb_result) => Post(clientcx => _Call<Work>(clientcx, 485, s => { RemotingUtils.WriteLong(workid, s); RemotingUtils.WriteInteger((int)mode, s); }, _Obj<Work>, cb_result));
	/// <summary>
	/// The parameters object goes as a reference. GetGenre at 487 writes the same parameters first
	/// and the genre name after them.
	/// </summary>
	void Library.GetToplevelGenres(GetGenreParameters p, Base.ResultCallback<ToplevelGenres> cb_result) => Post(clientcx => _Call<ToplevelGenres>(clientcx, 486, s => _cx.PutObject(p, s, false), _Obj<ToplevelGenres>, cb_result));
	void Library.GetGenre(GetGenreParameters p, string genre, Base.ResultCallback<Genre> cb_result) => Post(clientcx => _Call<Genre>(clientcx, 487, s => { _cx.PutObject(p, s, false); RemotingUtils.WriteString(genre, s); }, _Obj<Genre>, cb_result));
	/// <summary>
	/// The Lite lookups come as pairs: one by long id and one by object reference, each with a list
	/// form. Ids run from 488 to 507 across albums, tracks, performers and works.
	/// </summary>
	void Library.GetAlbumLite(long albumid, Base.ResultCallback<AlbumLite> cb_result) => Post(clientcx => _Call<AlbumLite>(clientcx, 488, s => RemotingUtils.WriteLong(albumid, s), _Obj<AlbumLite>, cb_result));
	void Library.GetAlbumLite(AlbumBase albumid, Base.ResultCallback<AlbumLite> cb_result) => Post(clientcx => _Call<AlbumLite>(clientcx, 489, s => _cx.PutObject(albumid, s, false), _Obj<AlbumLite>, cb_result));
	/// <summary>
	/// List replies use a reader lambda that calls ReadList with _Obj&lt;AlbumLite&gt; as the
	/// element reader, so each element of the reply is resolved through the context in turn. The
	/// callback receives an IList&lt;AlbumLite&gt;.
	/// </summary>
	void Library.GetAlbumLites(IEnumerable<long> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result) => Post(clientcx => _Call<IList<AlbumLite>>(clientcx, 490, s => RemotingUtils.WriteList(albumids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<AlbumLite>(b, ref p, _Obj<AlbumLite>), cb_result));
	void Library.GetAlbumLites(IEnumerable<AlbumBase> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result) => Post(clientcx => _Call<IList<AlbumLite>>(clientcx, 491, s => RemotingUtils.WriteList(albumids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<AlbumLite>(b, ref p, _Obj<AlbumLite>), cb_result));
	/// <summary>
	/// The long id goes first and the expected title second.
	/// </summary>
	void Library.GetOpenableAlbumForMetadataAlbum(long albumid, string expectedtitle, Base.ResultCallback<AlbumLite> cb_result) => Post(clientcx => _Call<AlbumLite>(clientcx, 492, s => { RemotingUtils.WriteLong(albumid, s); RemotingUtils.WriteString(expectedtitle, s); }, _Obj<AlbumLite>, cb_result));
	/// <summary>
	/// Two lists are written back to back, ids first and titles second. Nothing here checks that
	/// they have the same length.
	/// </summary>
	void Library.GetOpenableAlbumsForMetadataAlbums(IList<long> albumids, IList<string> expectedtitles, Base.ResultCallback<IList<OpenableAlbum>> cb_result) => Post(clientcx => _Call<IList<OpenableAlbum>>(clientcx, 493, s => { RemotingUtils.WriteList(albumids, s, (v, w) => RemotingUtils.WriteLong(v, w)); RemotingUtils.WriteList(expectedtitles, s, (v, w) => RemotingUtils.WriteString(v, w)); }, (byte[] b, ref int p) => RemotingUtils.ReadList<OpenableAlbum>(b, ref p, _Obj<OpenableAlbum>), cb_result));
	/// <summary>
	/// Genre names go as a list of strings; each element of the reply is resolved as a GenreLite
	/// object.
	/// </summary>
	void Library.GetGenreLites(IEnumerable<string> genres, Base.ResultCallback<IList<GenreLite>> cb_result) => Post(clientcx => _Call<IList<GenreLite>>(clientcx, 494, s => RemotingUtils.WriteList(genres, s, (v, w) => RemotingUtils.WriteString(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<GenreLite>(b, ref p, _Obj<GenreLite>), cb_result));
	void Library.GetTrackLite(long trackid, Base.ResultCallback<TrackLite> cb_result) => Post(clientcx => _Call<TrackLite>(clientcx, 495, s => RemotingUtils.WriteLong(trackid, s), _Obj<TrackLite>, cb_result));
	void Library.GetTrackLite(TrackBase trackid, Base.ResultCallback<TrackLite> cb_result) => Post(clientcx => _Call<TrackLite>(clientcx, 496, s => _cx.PutObject(trackid, s, false), _Obj<TrackLite>, cb_result));
	void Library.GetTrackLites(IEnumerable<long> trackids, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 497, s => RemotingUtils.WriteList(trackids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	void Library.GetTrackLites(IEnumerable<TrackBase> trackids, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 498, s => RemotingUtils.WriteList(trackids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	/// <summary>
	/// The third GetTrackLites overload sends Sooid values through WriteSooid under id 499. The id
	/// lets the server pick this decoding over the long and object forms at 497 and 498.
	/// </summary>
	void Library.GetTrackLites(IEnumerable<Sooid> trackids, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 499, s => RemotingUtils.WriteList(trackids, s, (v, w) => RemotingUtils.WriteSooid(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	void Library.GetPerformerLite(long performerid, Base.ResultCallback<PerformerLite> cb_result) => Post(clientcx => _Call<PerformerLite>(clientcx, 500, s => RemotingUtils.WriteLong(performerid, s), _Obj<PerformerLite>, cb_result));
	void Library.GetPerformerLite(PerformerBase performerid, Base.ResultCallback<PerformerLite> cb_result) => Post(clientcx => _Call<PerformerLite>(clientcx, 501, s => _cx.PutObject(performerid, s, false), _Obj<PerformerLite>, cb_result));
	void Library.GetPerformerLites(IEnumerable<long> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result) => Post(clientcx => _Call<IList<PerformerLite>>(clientcx, 502, s => RemotingUtils.WriteList(performerids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerLite>(b, ref p, _Obj<PerformerLite>), cb_result));
	void Library.GetPerformerLites(IEnumerable<PerformerBase> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result) => Post(clientcx => _Call<IList<PerformerLite>>(clientcx, 503, s => RemotingUtils.WriteList(performerids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerLite>(b, ref p, _Obj<PerformerLite>), cb_result));
	void Library.GetWorkLite(long workid, Base.ResultCallback<WorkLite> cb_result) => Post(clientcx => _Call<WorkLite>(clientcx, 504, s => RemotingUtils.WriteLong(workid, s), _Obj<WorkLite>, cb_result));
	void Library.GetWorkLite(WorkBase workid, Base.ResultCallback<WorkLite> cb_result) => Post(clientcx => _Call<WorkLite>(clientcx, 505, s => _cx.PutObject(workid, s, false), _Obj<WorkLite>, cb_result));
	void Library.GetWorkLites(IEnumerable<long> workids, Base.ResultCallback<IList<WorkLite>> cb_result) => Post(clientcx => _Call<IList<WorkLite>>(clientcx, 506, s => RemotingUtils.WriteList(workids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<WorkLite>(b, ref p, _Obj<WorkLite>), cb_result));
	void Library.GetWorkLites(IEnumerable<WorkBase> workids, Base.ResultCallback<IList<WorkLite>> cb_result) => Post(clientcx => _Call<IList<WorkLite>>(clientcx, 507, s => RemotingUtils.WriteList(workids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<WorkLite>(b, ref p, _Obj<WorkLite>), cb_result));
	/// <summary>
	/// Each reply element is two values back to back, a Sooid and then a long, paired into a Tuple.
	/// The Sooid is read into a before the long is read, so the read order matches the wire order.
	/// </summary>
	void Library.GetAlbumIdsForTrackIds(IEnumerable<Sooid> trackids, Base.ResultCallback<IList<Tuple<Sooid, long>>> cb_result) => Post(clientcx => _Call<IList<Tuple<Sooid, long>>>(clientcx, 508, s => RemotingUtils.WriteList(trackids, s, (v, w) => RemotingUtils.WriteSooid(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<Tuple<Sooid, long>>(b, ref p, (byte[] b, ref int p) => { var a = RemotingUtils.ReadSooid(b, ref p); return Tuple.Create(a, RemotingUtils.ReadLong(b, ref p)); }), cb_result));
	/// <summary>
	/// 509 and 510 send the same album reference and read the same list type. Only the method id
	/// decides whether hidden tracks are included.
	/// </summary>
	void Library.GetAlbumTrackLites(AlbumBase album, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 509, s => _cx.PutObject(album, s, false), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	void Library.GetAlbumTrackLitesIncludingHidden(AlbumBase album, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 510, s => _cx.PutObject(album, s, false), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	/// <summary>
	/// The three search calls each send one parameters object and read one result object. They use
	/// ids 511 to 513, and two of them name their callback callbackResult instead of cb_result.
	/// </summary>
	void Library.UnifiedSearch(SearchParameters p, Base.ResultCallback<UnifiedSearchResults> cb_result) => Post(clientcx => _Call<UnifiedSearchResults>(clientcx, 511, s => _cx.PutObject(p, s, false), _Obj<UnifiedSearchResults>, cb_result));
	void Library.UnifiedAutocomplete(AutocompleteParameters p, Base.ResultCallback<UnifiedAutocompleteSearchResults> callbackResult) => Post(clientcx => _Call<UnifiedAutocompleteSearchResults>(clientcx, 512, s => _cx.PutObject(p, s, false), _Obj<UnifiedAutocompleteSearchResults>, callbackResult));
	void Library.VoiceSearch(VoiceSearchParameters p, Base.ResultCallback<VoiceSearchResults> callbackResult) => Post(clientcx => _Call<VoiceSearchResults>(clientcx, 513, s => _cx.PutObject(p, s, false), _Obj<VoiceSearchResults>, callbackResult));
	/// <summary>
	/// 514 sends a track reference and 515 a long id; both read one ExtendedTrackInfo. The list and
	/// intent forms of this call are carried by the nested holders further down.
	/// </summary>
	void Library.GetExtendedTrackInfo(TrackBase track, Base.ResultCallback<ExtendedTrackInfo> cb_result) => Post(clientcx => _Call<ExtendedTrackInfo>(clientcx, 514, s => _cx.PutObject(track, s, false), _Obj<ExtendedTrackInfo>, cb_result));
	void Library.GetExtendedTrackInfo(long trackid, Base.ResultCallback<ExtendedTrackInfo> cb_result) => Post(clientcx => _Call<ExtendedTrackInfo>(clientcx, 515, s => RemotingUtils.WriteLong(trackid, s), _Obj<ExtendedTrackInfo>, cb_result));
	/// <summary>
	/// The Persistent*Id overloads from here to 599 send their ids as object references through
	/// PutObject, where the older overloads send a long with WriteLong.
	/// </summary>
	void Library.GetPersistentPerformanceIds(IEnumerable<PerformanceBase> performances, Base.ResultCallback<IList<PersistentPerformanceId>> cb_result) => Post(clientcx => _Call<IList<PersistentPerformanceId>>(clientcx, 586, s => RemotingUtils.WriteList(performances, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PersistentPerformanceId>(b, ref p, _Obj<PersistentPerformanceId>), cb_result));
	void Library.GetAlbumLite(PersistentAlbumId albumid, Base.ResultCallback<AlbumLite> cb_result) => Post(clientcx => _Call<AlbumLite>(clientcx, 587, s => _cx.PutObject(albumid, s, false), _Obj<AlbumLite>, cb_result));
	void Library.GetAlbumLites(IEnumerable<PersistentAlbumId> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result) => Post(clientcx => _Call<IList<AlbumLite>>(clientcx, 588, s => RemotingUtils.WriteList(albumids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<AlbumLite>(b, ref p, _Obj<AlbumLite>), cb_result));
	void Library.GetAlbum(PersistentAlbumId albumid, Base.ResultCallback<Album> cb_result) => Post(clientcx => _Call<Album>(clientcx, 589, s => _cx.PutObject(albumid, s, false), _Obj<Album>, cb_result));
	void Library.GetTrackLite(PersistentTrackId trackid, Base.ResultCallback<TrackLite> cb_result) => Post(clientcx => _Call<TrackLite>(clientcx, 590, s => _cx.PutObject(trackid, s, false), _Obj<TrackLite>, cb_result));
	void Library.GetTrackLites(IEnumerable<PersistentTrackId> trackids, Base.ResultCallback<IList<TrackLite>> cb_result) => Post(clientcx => _Call<IList<TrackLite>>(clientcx, 591, s => RemotingUtils.WriteList(trackids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackLite>(b, ref p, _Obj<TrackLite>), cb_result));
	void Library.GetPerformerLite(PersistentPerformerId performerid, Base.ResultCallback<PerformerLite> cb_result) => Post(clientcx => _Call<PerformerLite>(clientcx, 592, s => _cx.PutObject(performerid, s, false), _Obj<PerformerLite>, cb_result));
	void Library.GetPerformerLites(IEnumerable<PersistentPerformerId> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result) => Post(clientcx => _Call<IList<PerformerLite>>(clientcx, 593, s => RemotingUtils.WriteList(performerids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerLite>(b, ref p, _Obj<PerformerLite>), cb_result));
	void Library.GetPerformer(PersistentPerformerId performerid, Base.ResultCallback<Performer> cb_result) => Post(clientcx => _Call<Performer>(clientcx, 594, s => _cx.PutObject(performerid, s, false), _Obj<Performer>, cb_result));
	void Library.GetWorkLite(PersistentWorkId workid, Base.ResultCallback<WorkLite> cb_result) => Post(clientcx => _Call<WorkLite>(clientcx, 595, s => _cx.PutObject(workid, s, false), _Obj<WorkLite>, cb_result));
	void Library.GetWorkLites(IEnumerable<PersistentWorkId> workids, Base.ResultCallback<IList<WorkLite>> cb_result) => Post(clientcx => _Call<IList<WorkLite>>(clientcx, 596, s => RemotingUtils.WriteList(workids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<WorkLite>(b, ref p, _Obj<WorkLite>), cb_result));
	void Library.GetWork(PersistentWorkId workid, Base.ResultCallback<Work> cb_result) => Post(clientcx => _Call<Work>(clientcx, 597, s => _cx.PutObject(workid, s, false), _Obj<Work>, cb_result));
	void Library.GetPerformanceLite(PersistentPerformanceId performanceid, Base.ResultCallback<PerformanceLite> cb_result) => Post(clientcx => _Call<PerformanceLite>(clientcx, 598, s => _cx.PutObject(performanceid, s, false), _Obj<PerformanceLite>, cb_result));
	void Library.GetPerformanceLites(IEnumerable<PersistentPerformanceId> performanceids, Base.ResultCallback<IList<PerformanceLite>> cb_result) => Post(clientcx => _Call<IList<PerformanceLite>>(clientcx, 599, s => RemotingUtils.WriteList(performanceids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformanceLite>(b, ref p, _Obj<PerformanceLite>), cb_result));
	/// <summary>
	/// Albums go as a list of references; the reply is read as a list of AlternateAlbumVersion
	/// objects.
	/// </summary>
	void Library.GetAlternateAlbumVersions(IEnumerable<AlbumBase> albums, Base.ResultCallback<IList<AlternateAlbumVersion>> cb_result) => Post(clientcx => _Call<IList<AlternateAlbumVersion>>(clientcx, 600, s => RemotingUtils.WriteList(albums, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<AlternateAlbumVersion>(b, ref p, _Obj<AlternateAlbumVersion>), cb_result));
	/// <summary>
	/// The parameters object comes first and count second, written as a plain integer.
	/// </summary>
	void Library.FileSearch(FileSearchParameters ps, int count, Base.ResultCallback<IList<FileSearchResult>> cb_result) => Post(clientcx => _Call<IList<FileSearchResult>>(clientcx, 601, s => { _cx.PutObject(ps, s, false); RemotingUtils.WriteInteger(count, s); }, (byte[] b, ref int p) => RemotingUtils.ReadList<FileSearchResult>(b, ref p, _Obj<FileSearchResult>), cb_result));
	/// <summary>
	/// ReIdentify, ReAnalyze and ReScan each come in an album-list form and a track-list form, with
	/// consecutive ids 602 to 607. All of them report only success or failure.
	/// </summary>
	void Library.ReIdentify(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 602, s => RemotingUtils.WriteList(albums, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	void Library.ReIdentify(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 603, s => RemotingUtils.WriteList(tracks, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	void Library.ReAnalyze(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 604, s => RemotingUtils.WriteList(albums, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	void Library.ReAnalyze(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 605, s => RemotingUtils.WriteList(tracks, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	void Library.ReScan(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 606, s => RemotingUtils.WriteList(albums, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	void Library.ReScan(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 607, s => RemotingUtils.WriteList(tracks, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	/// <summary>
	/// Calls without arguments still pass an args lambda that writes nothing, so the argument array
	/// is empty. The reply is read as one object.
	/// </summary>
	void Library.GetMaintenanceInfo(Base.ResultCallback<LibraryMaintenanceInfo> cb_result) => Post(clientcx => _Call<LibraryMaintenanceInfo>(clientcx, 608, s => { }, _Obj<LibraryMaintenanceInfo>, cb_result));
	/// <summary>
	/// Read and write pairs share this shape: 608 and 610 fetch an info object, and 609 and 611
	/// send the edit object back and get only a success or failure Result.
	/// </summary>
	void Library.PerformMaintenance(LibraryMaintenance maintenance, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 609, s => _cx.PutObject(maintenance, s, false), cb_result));
	void Library.GetSettingsInfo(Base.ResultCallback<LibrarySettingsInfo> cb_result) => Post(clientcx => _Call<LibrarySettingsInfo>(clientcx, 610, s => { }, _Obj<LibrarySettingsInfo>, cb_result));
	void Library.EditSettings(LibrarySettingsEdit edit, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 611, s => _cx.PutObject(edit, s, false), cb_result));
	/// <summary>
	/// The reply is a list of SkippedFile objects; no arguments are sent.
	/// </summary>
	void Library.GetSkippedFiles(Base.ResultCallback<IList<SkippedFile>> cb_result) => Post(clientcx => _Call<IList<SkippedFile>>(clientcx, 612, s => { }, (byte[] b, ref int p) => RemotingUtils.ReadList<SkippedFile>(b, ref p, _Obj<SkippedFile>), cb_result));
	/// <summary>
	/// The album reference is written first and the auxiliary file reference second.
	/// </summary>
	void Library.SetMainImage(AlbumBase album, AuxFileBase auxfile, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 613, s => { _cx.PutObject(album, s, false); _cx.PutObject(auxfile, s, false); }, cb_result));
	/// <summary>
	/// GetRecentsv2 at 615 writes the same profile and mode and then appends languageSettings. The
	/// two calls need separate ids because the server cannot see the extra list from position
	/// alone.
	/// </summary>
	void Library.GetRecents(Profile profile, string mode, Base.ResultCallback<DataList<RecentItem>> cb_result) => Post(clientcx => _Call<DataList<RecentItem>>(clientcx, 614, s => { _cx.PutObject(profile, s, false); RemotingUtils.WriteString(mode, s); }, _Obj<DataList<RecentItem>>, cb_result));
	void Library.GetRecentsv2(Profile profile, string mode, IList<string> languageSettings, Base.ResultCallback<DataList<RecentItem>> cb_result) => Post(clientcx => _Call<DataList<RecentItem>>(clientcx, 615, s => { _cx.PutObject(profile, s, false); RemotingUtils.WriteString(mode, s); RemotingUtils.WriteList(languageSettings, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<RecentItem>>, cb_result));
	/// <summary>
	/// nowtime is the caller's value, written with WriteDateTime. Nothing here reads a clock.
	/// </summary>
	void Library.GetProfileListening(Profile profile, DateTime nowtime, Base.ResultCallback<ProfileListening> cb_result) => Post(clientcx => _Call<ProfileListening>(clientcx, 616, s => { _cx.PutObject(profile, s, false); RemotingUtils.WriteDateTime(nowtime, s); }, _Obj<ProfileListening>, cb_result));
	/// <summary>
	/// The profile goes first and period second, as a string.
	/// </summary>
	void Library.GetProfileStats(Profile profile, string period, Base.ResultCallback<ProfileStats> cb_result) => Post(clientcx => _Call<ProfileStats>(clientcx, 617, s => { _cx.PutObject(profile, s, false); RemotingUtils.WriteString(period, s); }, _Obj<ProfileStats>, cb_result));
	/// <summary>
	/// One-way: two Sooids with the type string between them, in the order profileid, type, id.
	/// </summary>
	void Library.NotifyLongNav(Sooid profileid, string type, Sooid id) => Post(clientcx => _Send(618, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(type, s); RemotingUtils.WriteSooid(id, s); }));
	void Library.ReportJunkContent(IList<AlbumBase> albums, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 619, s => RemotingUtils.WriteList(albums, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	/// <summary>
	/// The nine AddRecentSearch overloads, ids 620 to 628, all write the profile first and the item
	/// second. The C# overload chosen by the item's static type picks the id.
	/// </summary>
	void Library.AddRecentSearch(Profile profile, string text) => Post(clientcx => _Send(620, s => { _cx.PutObject(profile, s, false); RemotingUtils.WriteString(text, s); }));
	void Library.AddRecentSearch(Profile profile, AlbumBase album) => Post(clientcx => _Send(621, s => { _cx.PutObject(profile, s, false); _cx.PutObject(album, s, false); }));
	void Library.AddRecentSearch(Profile profile, TrackBase track) => Post(clientcx => _Send(622, s => { _cx.PutObject(profile, s, false); _cx.PutObject(track, s, false); }));
	void Library.AddRecentSearch(Profile profile, PerformerBase performer) => Post(clientcx => _Send(623, s => { _cx.PutObject(profile, s, false); _cx.PutObject(performer, s, false); }));
	void Library.AddRecentSearch(Profile profile, WorkBase work) => Post(clientcx => _Send(624, s => { _cx.PutObject(profile, s, false); _cx.PutObject(work, s, false); }));
	void Library.AddRecentSearch(Profile profile, TagBase tag) => Post(clientcx => _Send(625, s => { _cx.PutObject(profile, s, false); _cx.PutObject(tag, s, false); }));
	void Library.AddRecentSearch(Profile profile, PlaylistBase playlist) => Post(clientcx => _Send(626, s => { _cx.PutObject(profile, s, false); _cx.PutObject(playlist, s, false); }));
	void Library.AddRecentSearch(Profile profile, Channel channel) => Post(clientcx => _Send(627, s => { _cx.PutObject(profile, s, false); _cx.PutObject(channel, s, false); }));
	void Library.AddRecentSearch(Profile profile, BrowserGenre genre) => Post(clientcx => _Send(628, s => { _cx.PutObject(profile, s, false); _cx.PutObject(genre, s, false); }));
	/// <summary>
	/// One-way: the recent item goes as an object reference and nothing is read back.
	/// </summary>
	void Library.RemoveRecent(RecentItem item) => Post(clientcx => _Send(629, s => _cx.PutObject(item, s, false)));
	/// <summary>
	/// One-way with empty argument bytes. Nothing here confirms whether the server acted on the
	/// request.
	/// </summary>
	void Library.SimulateCorruptDatabase() => Post(clientcx => _Send(630, s => { }));
	/// <summary>
	/// The Guid goes before the relative path. GetFolder also has overloads by track (635) and by
	/// album (636), and all three read a Folder object.
	/// </summary>
	void Library.GetFolder(Guid locationid, string relativepath, Base.ResultCallback<Folder> cb_result) => Post(clientcx => _Call<Folder>(clientcx, 631, s => { RemotingUtils.WriteGuid(locationid, s); RemotingUtils.WriteString(relativepath, s); }, _Obj<Folder>, cb_result));
	void Library.GetFolderBrowserToplevel(Sooid profileid, Base.ResultCallback<FolderBrowserToplevel> cb_result) => Post(clientcx => _Call<FolderBrowserToplevel>(clientcx, 632, s => RemotingUtils.WriteSooid(profileid, s), _Obj<FolderBrowserToplevel>, cb_result));
	/// <summary>
	/// state is written last, as its int value. The list form at 634 keeps the same order, with the
	/// folder list in the middle.
	/// </summary>
	void Library.FavoriteOrBan(Sooid profileid, Folder folder, FavoriteBanState state, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 633, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(folder, s, false); RemotingUtils.WriteInteger((int)state, s); }, cb_result));
	void Library.FavoriteOrBan(Sooid profileid, IEnumerable<Folder> folders, FavoriteBanState state, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 634, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(folders, s, (v, w) => _cx.PutObject(v, w, false)); RemotingUtils.WriteInteger((int)state, s); }, cb_result));
	void Library.GetFolder(TrackBase track, Base.ResultCallback<Folder> cb_result) => Post(clientcx => _Call<Folder>(clientcx, 635, s => _cx.PutObject(track, s, false), _Obj<Folder>, cb_result));
	void Library.GetFolder(AlbumBase album, Base.ResultCallback<Folder> cb_result) => Post(clientcx => _Call<Folder>(clientcx, 636, s => _cx.PutObject(album, s, false), _Obj<Folder>, cb_result));
	/// <summary>
	/// The long performer id comes first and the profile Sooid second.
	/// </summary>
	void Library.GetArtistDrops(long performerId, Sooid profileId, Base.ResultCallback<ArtistDrops> cb_result) => Post(clientcx => _Call<ArtistDrops>(clientcx, 637, s => { RemotingUtils.WriteLong(performerId, s); RemotingUtils.WriteSooid(profileId, s); }, _Obj<ArtistDrops>, cb_result));
	/// <summary>
	/// Writes profileid, the performer reference and the bool, in that order. 639 resets all
	/// performers for a profile and sends only the profile id.
	/// </summary>
	void Library.SetDiscoveryStripHidden(Sooid profileid, PerformerBase performer, bool hidden, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 638, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(performer, s, false); RemotingUtils.WriteBoolean(hidden, s); }, cb_result));
	void Library.ShowDiscoveryStripForAllPerformers(Sooid profileid, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 639, s => RemotingUtils.WriteSooid(profileid, s), cb_result));
	/// <summary>
	/// The reply is a plain int read with RemotingUtils.ReadInteger, not an object reference. A
	/// count of 0 is still a successful value.
	/// </summary>
	void Library.GetHiddenDiscoveryStripCount(Sooid profileid, Base.ResultCallback<int> cb_result) => Post(clientcx => _Call<int>(clientcx, 640, s => RemotingUtils.WriteSooid(profileid, s), RemotingUtils.ReadInteger, cb_result));
	/// <summary>
	/// The track id goes as a string, not a long or Sooid. The reply is read as one TrackLite.
	/// </summary>
	void Library.GetDropsTrack(string zalsabexTrackId, Base.ResultCallback<TrackLite> cb_result) => Post(clientcx => _Call<TrackLite>(clientcx, 641, s => RemotingUtils.WriteString(zalsabexTrackId, s), _Obj<TrackLite>, cb_result));
	void Library.AddDropsPlay(Sooid profileid) => Post(clientcx => _Send(642, s => RemotingUtils.WriteSooid(profileid, s)));
	/// <summary>
	/// One-way. The cached DropsForceForYou flag is not changed here; it changes only through a
	/// later property update.
	/// </summary>
	void Library.SetDropsForceForYou(bool on) => Post(clientcx => _Send(643, s => RemotingUtils.WriteBoolean(on, s)));
	void Library.ResetDropsPlays(Sooid profileid) => Post(clientcx => _Send(644, s => RemotingUtils.WriteSooid(profileid, s)));
	/// <summary>
	/// The start and end reports are one-way and each sends a single request object.
	/// </summary>
	void Library.ReportDropPlaybackStarted(DropPlaybackStartedRequest req) => Post(clientcx => _Send(645, s => _cx.PutObject(req, s, false)));
	void Library.ReportDropPlaybackEnded(DropPlaybackEndedRequest req) => Post(clientcx => _Send(646, s => _cx.PutObject(req, s, false)));
	/// <summary>
	/// 648 adds the textsources string after the profile id. The callbacks of 647 and 648 get the
	/// same reply type.
	/// </summary>
	void Library.GetNewReleasesForYou(Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 647, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetNewReleasesForYouLocalized(Sooid profileid, string textsources, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 648, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(textsources, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	/// <summary>
	/// The OneBox calls that take only a profile write its Sooid and read one object, either a
	/// single box or a DataList.
	/// </summary>
	void Library.GetOneBoxFeaturedCoveredPerformer(Sooid profileid, Base.ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result) => Post(clientcx => _Call<OneBox_FeaturedCoveredPerformer>(clientcx, 649, s => RemotingUtils.WriteSooid(profileid, s), _Obj<OneBox_FeaturedCoveredPerformer>, cb_result));
	void Library.GetOneBoxFeaturedCollaboration(Sooid profileid, Base.ResultCallback<OneBox_FeaturedCollaboration> cb_result) => Post(clientcx => _Call<OneBox_FeaturedCollaboration>(clientcx, 650, s => RemotingUtils.WriteSooid(profileid, s), _Obj<OneBox_FeaturedCollaboration>, cb_result));
	void Library.GetOneBoxGenresForYou(Sooid profileid, Base.ResultCallback<DataList<OneBox_GenreForYou>> cb_result) => Post(clientcx => _Call<DataList<OneBox_GenreForYou>>(clientcx, 651, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<OneBox_GenreForYou>>, cb_result));
	void Library.GetOneBoxTopPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result) => Post(clientcx => _Call<DataList<PerformerLite>>(clientcx, 652, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<PerformerLite>>, cb_result));
	void Library.GetOneBoxFeaturedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result) => Post(clientcx => _Call<DataList<PerformerLite>>(clientcx, 653, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<PerformerLite>>, cb_result));
	void Library.GetOneBoxRecommendedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 654, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<PerformerWithExtras>>, cb_result));
	/// <summary>
	/// preferredLanguages comes after cb_result in the C# signature but is written after profileid
	/// on the wire. The order of the signature's parameters has no effect on the encoding.
	/// </summary>
	void Library.GetOneBoxRecommendedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 655, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(preferredLanguages, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	/// <summary>
	/// The OneBox calls on a performer, album or work write that object first and the profile id
	/// second. The Localized variants add textsources as a third string.
	/// </summary>
	void Library.GetOneBoxHeydayAlbums(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_HeydayAlbums> cb_result) => Post(clientcx => _Call<OneBox_HeydayAlbums>(clientcx, 656, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_HeydayAlbums>, cb_result));
	void Library.GetOneBoxHeydayAlbumsLocalized(PerformerLite performer, Sooid profileid, string textsources, Base.ResultCallback<OneBox_HeydayAlbums> cb_result) => Post(clientcx => _Call<OneBox_HeydayAlbums>(clientcx, 657, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(textsources, s); }, _Obj<OneBox_HeydayAlbums>, cb_result));
	void Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 658, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	/// <summary>
	/// 659 appends the language list after the same two values as 658.
	/// </summary>
	void Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 659, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxSimilarComposers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 660, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 661, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 662, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxPerformerNewReleases(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 663, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetOneBoxPerformerRecommendedAlbums(PerformerLite performer, Sooid profileid, Base.ResultCallback<PerformerRecommendedAlbums> cb_result) => Post(clientcx => _Call<PerformerRecommendedAlbums>(clientcx, 664, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<PerformerRecommendedAlbums>, cb_result));
	void Library.GetOneBoxComposerTopPerformers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 665, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxComposerTopConductors(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 666, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxComposerTopEnsembles(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 667, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	/// <summary>
	/// The reply is a DataList of WorkLite, not of performers like the neighbouring composer calls.
	/// </summary>
	void Library.GetOneBoxComposerTopWorks(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<WorkLite>> cb_result) => Post(clientcx => _Call<DataList<WorkLite>>(clientcx, 668, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<WorkLite>>, cb_result));
	void Library.GetOneBoxComposerTopPerformances(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result) => Post(clientcx => _Call<DataList<TrackLite>>(clientcx, 669, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<TrackLite>>, cb_result));
	void Library.GetOneBoxComposerWorksByForm(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<OneBox_WorksByForm>> cb_result) => Post(clientcx => _Call<DataList<OneBox_WorksByForm>>(clientcx, 670, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<OneBox_WorksByForm>>, cb_result));
	void Library.GetOneBoxPerformerAlsoFrom(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_PerformerAlsoFrom> cb_result) => Post(clientcx => _Call<OneBox_PerformerAlsoFrom>(clientcx, 671, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_PerformerAlsoFrom>, cb_result));
	void Library.GetOneBoxPerformerAlsoFromLocalized(PerformerLite performer, Sooid profileid, string textsources, Base.ResultCallback<OneBox_PerformerAlsoFrom> cb_result) => Post(clientcx => _Call<OneBox_PerformerAlsoFrom>(clientcx, 672, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(textsources, s); }, _Obj<OneBox_PerformerAlsoFrom>, cb_result));
	void Library.GetOneBoxPerformerFeaturedCoveredPerformer(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result) => Post(clientcx => _Call<OneBox_FeaturedCoveredPerformer>(clientcx, 673, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_FeaturedCoveredPerformer>, cb_result));
	void Library.GetOneBoxPerformerFeaturedCollaboration(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_FeaturedCollaboration> cb_result) => Post(clientcx => _Call<OneBox_FeaturedCollaboration>(clientcx, 674, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_FeaturedCollaboration>, cb_result));
	void Library.GetOneBoxPerformerNotableBandMembers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result) => Post(clientcx => _Call<DataList<PerformerLite>>(clientcx, 675, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerLite>>, cb_result));
	/// <summary>
	/// Only the V2 top-tracks call appears among these wrappers. It reads a PerformerTopTracks
	/// object rather than a DataList.
	/// </summary>
	void Library.GetOneBoxPerformerTopTracksV2(PerformerLite performer, Sooid profileid, Base.ResultCallback<PerformerTopTracks> cb_result) => Post(clientcx => _Call<PerformerTopTracks>(clientcx, 676, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<PerformerTopTracks>, cb_result));
	void Library.GetOneBoxSimilarAlbums(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_SimilarAlbums> cb_result) => Post(clientcx => _Call<OneBox_SimilarAlbums>(clientcx, 677, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_SimilarAlbums>, cb_result));
	void Library.GetOneBoxTimelineAlbums(AlbumLite album, Sooid profileid, Base.ResultCallback<TimelineAlbums> cb_result) => Post(clientcx => _Call<TimelineAlbums>(clientcx, 678, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<TimelineAlbums>, cb_result));
	void Library.GetOneBoxAlbumMoreFromArtist(AlbumLite album, Sooid profileid, Base.ResultCallback<AlbumMoreFromArtist> cb_result) => Post(clientcx => _Call<AlbumMoreFromArtist>(clientcx, 679, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<AlbumMoreFromArtist>, cb_result));
	void Library.GetOneBoxMoreFromDateRange(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_MoreFromDateRange> cb_result) => Post(clientcx => _Call<OneBox_MoreFromDateRange>(clientcx, 680, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_MoreFromDateRange>, cb_result));
	void Library.GetOneBoxAlbumNewReleases(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 681, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetOneBoxAlbumMoreFromCollaborators(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_MoreFromCollaborators> cb_result) => Post(clientcx => _Call<OneBox_MoreFromCollaborators>(clientcx, 682, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_MoreFromCollaborators>, cb_result));
	void Library.GetOneBoxMoreFromGenre(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result) => Post(clientcx => _Call<DataList<OneBox_MoreFromGenre>>(clientcx, 683, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<OneBox_MoreFromGenre>>, cb_result));
	void Library.GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 684, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 685, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(preferredLanguages, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxAlbumRecommendedForYou(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<AlbumLite>> cb_result) => Post(clientcx => _Call<DataList<AlbumLite>>(clientcx, 686, s => { _cx.PutObject(album, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumLite>>, cb_result));
	/// <summary>
	/// The parameter named performer is a WorkLite here. It is written as an object reference like
	/// any other.
	/// </summary>
	void Library.GetOneBoxWorkTopConductors(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 687, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxWorkTopEnsembles(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 688, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxWorkTopPerformers(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 689, s => { _cx.PutObject(performer, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxWorkMoreForm(WorkLite work, Sooid profileid, Base.ResultCallback<OneBox_WorksByForm> cb_result) => Post(clientcx => _Call<OneBox_WorksByForm>(clientcx, 690, s => { _cx.PutObject(work, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<OneBox_WorksByForm>, cb_result));
	void Library.GetOneBoxWorkTopTracks(WorkLite work, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result) => Post(clientcx => _Call<DataList<TrackLite>>(clientcx, 691, s => { _cx.PutObject(work, s, false); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<TrackLite>>, cb_result));
	/// <summary>
	/// The genre OneBox calls write the genre name as a string, then the profile id. The Localized
	/// and language-list variants append one more value.
	/// </summary>
	void Library.GetOneBoxGenreTopPerformers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result) => Post(clientcx => _Call<DataList<PerformerLite>>(clientcx, 692, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerLite>>, cb_result));
	void Library.GetOneBoxGenreTopAlbums(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumLite>> cb_result) => Post(clientcx => _Call<DataList<AlbumLite>>(clientcx, 693, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumLite>>, cb_result));
	void Library.GetOneBoxGenreTopTracks(string genre, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result) => Post(clientcx => _Call<DataList<TrackLite>>(clientcx, 694, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<TrackLite>>, cb_result));
	void Library.GetOneBoxGenreTopWorks(string genre, Sooid profileid, Base.ResultCallback<DataList<WorkLite>> cb_result) => Post(clientcx => _Call<DataList<WorkLite>>(clientcx, 695, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<WorkLite>>, cb_result));
	void Library.GetOneBoxGenreTopComposers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 696, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxGenreNewReleases(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 697, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetOneBoxGenreNewReleasesLocalized(string genre, Sooid profileid, string textsources, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 698, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(textsources, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetOneBoxGenreRecommendedAlbums(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result) => Post(clientcx => _Call<DataList<AlbumWithExtras>>(clientcx, 699, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<AlbumWithExtras>>, cb_result));
	void Library.GetOneBoxGenreRecommendedPerformers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 700, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxGenreRecommendedPerformers(string genre, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result) => Post(clientcx => _Call<DataList<PerformerWithExtras>>(clientcx, 701, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<PerformerWithExtras>>, cb_result));
	void Library.GetOneBoxGenreWorksByForm(string genre, Sooid profileid, Base.ResultCallback<DataList<OneBox_WorksByForm>> cb_result) => Post(clientcx => _Call<DataList<OneBox_WorksByForm>>(clientcx, 702, s => { RemotingUtils.WriteString(genre, s); RemotingUtils.WriteSooid(profileid, s); }, _Obj<DataList<OneBox_WorksByForm>>, cb_result));
	/// <summary>
	/// The four GetMixes overloads are 703 (DateTime), 704 (DateTime plus languages), 705 (string
	/// time) and 706 (string time plus languages). The language list always comes last, whatever
	/// its position in the C# signature.
	/// </summary>
	void Library.GetMixes(Sooid profileid, DateTime localtime, Base.ResultCallback<DataList<Mix>> cb_result) => Post(clientcx => _Call<DataList<Mix>>(clientcx, 703, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteDateTime(localtime, s); }, _Obj<DataList<Mix>>, cb_result));
	void Library.GetMixes(Sooid profileid, DateTime localtime, Base.ResultCallback<DataList<Mix>> cb_result, IList<string> languagePreferences) => Post(clientcx => _Call<DataList<Mix>>(clientcx, 704, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteDateTime(localtime, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<Mix>>, cb_result));
	void Library.GetMixes(Sooid profileid, string localtime, Base.ResultCallback<DataList<Mix>> cb_result) => Post(clientcx => _Call<DataList<Mix>>(clientcx, 705, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(localtime, s); }, _Obj<DataList<Mix>>, cb_result));
	void Library.GetMixes(Sooid profileid, string localtime, Base.ResultCallback<DataList<Mix>> cb_result, IList<string> languagePreferences) => Post(clientcx => _Call<DataList<Mix>>(clientcx, 706, s => { RemotingUtils.WriteSooid(profileid, s); RemotingUtils.WriteString(localtime, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<DataList<Mix>>, cb_result));
	/// <summary>
	/// 708 adds the language list after the mix id.
	/// </summary>
	void Library.GetMix(Sooid mixid, Base.ResultCallback<Mix> cb_result) => Post(clientcx => _Call<Mix>(clientcx, 707, s => RemotingUtils.WriteSooid(mixid, s), _Obj<Mix>, cb_result));
	void Library.GetMix(Sooid mixid, Base.ResultCallback<Mix> cb_result, IList<string> languagePreferences) => Post(clientcx => _Call<Mix>(clientcx, 708, s => { RemotingUtils.WriteSooid(mixid, s); RemotingUtils.WriteList(languagePreferences, s, (v, w) => RemotingUtils.WriteString(v, w)); }, _Obj<Mix>, cb_result));
	/// <summary>
	/// The profile id comes first and the parameters object second. 710 and 711 take only the
	/// profile, and 711 reads a plain int count.
	/// </summary>
	void Library.GetDailyPicks(Sooid profileid, DailyPicksParameters parameters, Base.ResultCallback<DataList<DailyPicksBox>> cb_result) => Post(clientcx => _Call<DataList<DailyPicksBox>>(clientcx, 709, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(parameters, s, false); }, _Obj<DataList<DailyPicksBox>>, cb_result));
	void Library.ClearDailyPicksBlacklist(Sooid profileid, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 710, s => RemotingUtils.WriteSooid(profileid, s), cb_result));
	void Library.GetDailyPicksBlacklistCount(Sooid profileid, Base.ResultCallback<int> cb_result) => Post(clientcx => _Call<int>(clientcx, 711, s => RemotingUtils.WriteSooid(profileid, s), RemotingUtils.ReadInteger, cb_result));
	void Library.GetZalsabexEditorialPlaylists(Sooid profileid, Base.ResultCallback<DataList<Playlist>> cb_result) => Post(clientcx => _Call<DataList<Playlist>>(clientcx, 712, s => RemotingUtils.WriteSooid(profileid, s), _Obj<DataList<Playlist>>, cb_result));
	/// <summary>
	/// rectype goes first. Each element of objs, whatever its runtime type, then goes through
	/// PutObject.
	/// </summary>
	void Library.DismissRecommendations(string rectype, IList<object> objs, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 713, s => { RemotingUtils.WriteString(rectype, s); RemotingUtils.WriteList(objs, s, (v, w) => _cx.PutObject(v, w, false)); }, cb_result));
	/// <summary>
	/// The tag calls write the profile reference first. GetTag identifies the tag either by
	/// reference (715) or by Sooid (716).
	/// </summary>
	void Library.GetAllTagLites(Profile p, Base.ResultCallback<DataList<TagLite>> cb_result) => Post(clientcx => _Call<DataList<TagLite>>(clientcx, 714, s => _cx.PutObject(p, s, false), _Obj<DataList<TagLite>>, cb_result));
	void Library.GetTag(Profile p, TagBase tag, Base.ResultCallback<Tag> cb_result) => Post(clientcx => _Call<Tag>(clientcx, 715, s => { _cx.PutObject(p, s, false); _cx.PutObject(tag, s, false); }, _Obj<Tag>, cb_result));
	void Library.GetTag(Profile p, Sooid tag_id, Base.ResultCallback<Tag> cb_result) => Post(clientcx => _Call<Tag>(clientcx, 716, s => { _cx.PutObject(p, s, false); RemotingUtils.WriteSooid(tag_id, s); }, _Obj<Tag>, cb_result));
	/// <summary>
	/// Create and edit read result objects. Delete and DeleteTags return only a Result.
	/// </summary>
	void Library.CreateTag(CreateTagParameters ps, Base.ResultCallback<CreateTagResult> cb_result) => Post(clientcx => _Call<CreateTagResult>(clientcx, 717, s => _cx.PutObject(ps, s, false), _Obj<CreateTagResult>, cb_result));
	void Library.EditTag(TagBase tag, EditTagParameters ps, Base.ResultCallback<EditTagResult> cb_result) => Post(clientcx => _Call<EditTagResult>(clientcx, 718, s => { _cx.PutObject(tag, s, false); _cx.PutObject(ps, s, false); }, _Obj<EditTagResult>, cb_result));
	void Library.DeleteTag(TagBase tag, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 719, s => _cx.PutObject(tag, s, false), cb_result));
	void Library.DeleteTags(IList<TagBase> tags, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 720, s => RemotingUtils.WriteList(tags, s, (v, w) => _cx.PutObject(v, w, false)), cb_result));
	/// <summary>
	/// The media ids go as longs. Delete at 722 sends a list of DeletePreview objects, which is the
	/// element type this reply is read as, and reads a list of DeleteResult.
	/// </summary>
	void Library.PreviewDelete(IEnumerable<long> mediaids, Base.ResultCallback<IList<DeletePreview>> cb_result) => Post(clientcx => _Call<IList<DeletePreview>>(clientcx, 721, s => RemotingUtils.WriteList(mediaids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<DeletePreview>(b, ref p, _Obj<DeletePreview>), cb_result));
	void Library.Delete(IList<DeletePreview> tracks, Base.ResultCallback<IList<DeleteResult>> cb_result) => Post(clientcx => _Call<IList<DeleteResult>>(clientcx, 722, s => RemotingUtils.WriteList(tracks, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<DeleteResult>(b, ref p, _Obj<DeleteResult>), cb_result));
	void Library.GetAlbumEditInfo(AlbumBase albumid, Base.ResultCallback<AlbumEditInfo> cb_result) => Post(clientcx => _Call<AlbumEditInfo>(clientcx, 723, s => _cx.PutObject(albumid, s, false), _Obj<AlbumEditInfo>, cb_result));
	/// <summary>
	/// The V2 edit-info calls send one parameters object instead of an entity reference. The older
	/// calls at 723 to 730 send the entity or a genre string.
	/// </summary>
	void Library.GetAlbumEditInfoV2(AlbumEditInfoParameters p, Base.ResultCallback<AlbumEditInfo> cb_result) => Post(clientcx => _Call<AlbumEditInfo>(clientcx, 724, s => _cx.PutObject(p, s, false), _Obj<AlbumEditInfo>, cb_result));
	void Library.GetTrackEditInfo(TrackBase trackid, Base.ResultCallback<TrackEditInfo> cb_result) => Post(clientcx => _Call<TrackEditInfo>(clientcx, 725, s => _cx.PutObject(trackid, s, false), _Obj<TrackEditInfo>, cb_result));
	void Library.GetWorkEditInfo(WorkBase workid, Base.ResultCallback<WorkEditInfo> cb_result) => Post(clientcx => _Call<WorkEditInfo>(clientcx, 726, s => _cx.PutObject(workid, s, false), _Obj<WorkEditInfo>, cb_result));
	void Library.GetPerformanceEditInfo(PerformanceBase performanceid, Base.ResultCallback<PerformanceEditInfo> cb_result) => Post(clientcx => _Call<PerformanceEditInfo>(clientcx, 727, s => _cx.PutObject(performanceid, s, false), _Obj<PerformanceEditInfo>, cb_result));
	void Library.GetPerformerEditInfo(PerformerBase performerid, Base.ResultCallback<PerformerEditInfo> cb_result) => Post(clientcx => _Call<PerformerEditInfo>(clientcx, 728, s => _cx.PutObject(performerid, s, false), _Obj<PerformerEditInfo>, cb_result));
	void Library.GetPerformerEditInfoV2(PerformerEditInfoParameters p, Base.ResultCallback<PerformerEditInfo> cb_result) => Post(clientcx => _Call<PerformerEditInfo>(clientcx, 729, s => _cx.PutObject(p, s, false), _Obj<PerformerEditInfo>, cb_result));
	void Library.GetGenreEditInfo(string genre, Base.ResultCallback<GenreEditInfo> cb_result) => Post(clientcx => _Call<GenreEditInfo>(clientcx, 730, s => RemotingUtils.WriteString(genre, s), _Obj<GenreEditInfo>, cb_result));
	/// <summary>
	/// This GetTrackEditInfo overload takes an album and reads a list, unlike 725, which takes a
	/// track and reads one object.
	/// </summary>
	void Library.GetTrackEditInfo(AlbumBase albumid, Base.ResultCallback<IList<TrackEditInfo>> cb_result) => Post(clientcx => _Call<IList<TrackEditInfo>>(clientcx, 731, s => _cx.PutObject(albumid, s, false), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackEditInfo>(b, ref p, _Obj<TrackEditInfo>), cb_result));
	void Library.GetAlbumEditInfo(IEnumerable<AlbumBase> albumids, Base.ResultCallback<IList<AlbumEditInfo>> cb_result) => Post(clientcx => _Call<IList<AlbumEditInfo>>(clientcx, 732, s => RemotingUtils.WriteList(albumids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<AlbumEditInfo>(b, ref p, _Obj<AlbumEditInfo>), cb_result));
	void Library.GetMultiAlbumEditInfo(AlbumEditInfoParameters p, Base.ResultCallback<IList<AlbumEditInfo>> cb_result) => Post(clientcx => _Call<IList<AlbumEditInfo>>(clientcx, 733, s => _cx.PutObject(p, s, false), (byte[] b, ref int p) => RemotingUtils.ReadList<AlbumEditInfo>(b, ref p, _Obj<AlbumEditInfo>), cb_result));
	void Library.GetTrackEditInfo(IEnumerable<TrackBase> trackids, Base.ResultCallback<IList<TrackEditInfo>> cb_result) => Post(clientcx => _Call<IList<TrackEditInfo>>(clientcx, 734, s => RemotingUtils.WriteList(trackids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackEditInfo>(b, ref p, _Obj<TrackEditInfo>), cb_result));
	void Library.GetWorkEditInfo(IEnumerable<WorkBase> workids, Base.ResultCallback<IList<WorkEditInfo>> cb_result) => Post(clientcx => _Call<IList<WorkEditInfo>>(clientcx, 735, s => RemotingUtils.WriteList(workids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<WorkEditInfo>(b, ref p, _Obj<WorkEditInfo>), cb_result));
	void Library.GetPerformanceEditInfo(IEnumerable<PerformanceBase> performanceids, Base.ResultCallback<IList<PerformanceEditInfo>> cb_result) => Post(clientcx => _Call<IList<PerformanceEditInfo>>(clientcx, 736, s => RemotingUtils.WriteList(performanceids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformanceEditInfo>(b, ref p, _Obj<PerformanceEditInfo>), cb_result));
	void Library.GetPerformerEditInfo(IEnumerable<PerformerBase> performerids, Base.ResultCallback<IList<PerformerEditInfo>> cb_result) => Post(clientcx => _Call<IList<PerformerEditInfo>>(clientcx, 737, s => RemotingUtils.WriteList(performerids, s, (v, w) => _cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerEditInfo>(b, ref p, _Obj<PerformerEditInfo>), cb_result));
	void Library.GetMultiPerformerEditInfo(PerformerEditInfoParameters p, Base.ResultCallback<IList<PerformerEditInfo>> cb_result) => Post(clientcx => _Call<IList<PerformerEditInfo>>(clientcx, 738, s => _cx.PutObject(p, s, false), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerEditInfo>(b, ref p, _Obj<PerformerEditInfo>), cb_result));
	/// <summary>
	/// The genre names go as a string list, and the edit info comes back as a list in reply.
	/// </summary>
	void Library.GetGenreEditInfo(IEnumerable<string> genres, Base.ResultCallback<IList<GenreEditInfo>> cb_result) => Post(clientcx => _Call<IList<GenreEditInfo>>(clientcx, 739, s => RemotingUtils.WriteList(genres, s, (v, w) => RemotingUtils.WriteString(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<GenreEditInfo>(b, ref p, _Obj<GenreEditInfo>), cb_result));
	/// <summary>
	/// All library edits go through this one object; only a success or failure Result comes back.
	/// </summary>
	void Library.Edit(LibraryEdit edit, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 740, s => _cx.PutObject(edit, s, false), cb_result));
	/// <summary>
	/// Each mapping kind (genre, performer, work) has an info call with empty arguments and an edit
	/// call that sends the edit object, using consecutive ids 741 to 746.
	/// </summary>
	void Library.GetGenreMappingEditInfo(Base.ResultCallback<GenreMappingEditInfo> cb_result) => Post(clientcx => _Call<GenreMappingEditInfo>(clientcx, 741, s => { }, _Obj<GenreMappingEditInfo>, cb_result));
	void Library.EditGenreMappings(GenreMappingEdit edit, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 742, s => _cx.PutObject(edit, s, false), cb_result));
	void Library.GetPerformerMappingEditInfo(Base.ResultCallback<PerformerMappingEditInfo> cb_result) => Post(clientcx => _Call<PerformerMappingEditInfo>(clientcx, 743, s => { }, _Obj<PerformerMappingEditInfo>, cb_result));
	void Library.EditPerformerMappings(PerformerMappingEdit edit, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 744, s => _cx.PutObject(edit, s, false), cb_result));
	void Library.GetWorkMappingEditInfo(Base.ResultCallback<WorkMappingEditInfo> cb_result) => Post(clientcx => _Call<WorkMappingEditInfo>(clientcx, 745, s => { }, _Obj<WorkMappingEditInfo>, cb_result));
	void Library.EditWorkMappings(WorkMappingEdit edit, Base.ResultCallback cb_result) => Post(clientcx => _Call(clientcx, 746, s => _cx.PutObject(edit, s, false), cb_result));
	/// <summary>
	/// Every query writes the profile id first and the criteria object second. Each reply is
	/// resolved as one Query object.
	/// </summary>
	void Library.GenreQuery(Sooid profileid, GenreQueryCriteria criteria, Base.ResultCallback<Query<GenreLite>> cb_result) => Post(clientcx => _Call<Query<GenreLite>>(clientcx, 747, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<GenreLite>>, cb_result));
	void Library.PeriodQuery(Sooid profileid, PeriodQueryCriteria criteria, Base.ResultCallback<Query<PeriodLite>> cb_result) => Post(clientcx => _Call<Query<PeriodLite>>(clientcx, 748, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<PeriodLite>>, cb_result));
	void Library.FormQuery(Sooid profileid, FormQueryCriteria criteria, Base.ResultCallback<Query<FormLite>> cb_result) => Post(clientcx => _Call<Query<FormLite>>(clientcx, 749, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<FormLite>>, cb_result));
	void Library.AlbumQuery(Sooid profileid, AlbumQueryCriteria criteria, Base.ResultCallback<Query<AlbumLite>> cb_result) => Post(clientcx => _Call<Query<AlbumLite>>(clientcx, 750, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<AlbumLite>>, cb_result));
	/// <summary>
	/// The QueryInfo calls send the same profile-and-criteria pair as the matching query, but under
	/// their own id, and read an info object instead of a Query.
	/// </summary>
	void Library.GetAlbumQueryInfo(Sooid profileid, AlbumQueryCriteria criteria, Base.ResultCallback<AlbumQueryInfo> cb_result) => Post(clientcx => _Call<AlbumQueryInfo>(clientcx, 751, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<AlbumQueryInfo>, cb_result));
	void Library.PerformerQuery(Sooid profileid, PerformerQueryCriteria criteria, Base.ResultCallback<Query<PerformerLite>> cb_result) => Post(clientcx => _Call<Query<PerformerLite>>(clientcx, 752, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<PerformerLite>>, cb_result));
	void Library.GetPerformerQueryInfo(Sooid profileid, PerformerQueryCriteria criteria, Base.ResultCallback<PerformerQueryInfo> cb_result) => Post(clientcx => _Call<PerformerQueryInfo>(clientcx, 753, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<PerformerQueryInfo>, cb_result));
	void Library.TrackQuery(Sooid profileid, TrackQueryCriteria criteria, Base.ResultCallback<Query<TrackLite>> cb_result) => Post(clientcx => _Call<Query<TrackLite>>(clientcx, 754, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<TrackLite>>, cb_result));
	void Library.GetTrackQueryInfo(Sooid profileid, TrackQueryCriteria criteria, Base.ResultCallback<TrackQueryInfo> cb_result) => Post(clientcx => _Call<TrackQueryInfo>(clientcx, 755, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<TrackQueryInfo>, cb_result));
	void Library.WorkQuery(Sooid profileid, WorkQueryCriteria criteria, Base.ResultCallback<Query<WorkLite>> cb_result) => Post(clientcx => _Call<Query<WorkLite>>(clientcx, 756, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<WorkLite>>, cb_result));
	void Library.GetWorkQueryInfo(Sooid profileid, WorkQueryCriteria criteria, Base.ResultCallback<WorkQueryInfo> cb_result) => Post(clientcx => _Call<WorkQueryInfo>(clientcx, 757, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<WorkQueryInfo>, cb_result));
	void Library.HistoryQuery(Sooid profileid, HistoryQueryCriteria criteria, Base.ResultCallback<Query<HistoryPlay>> cb_result) => Post(clientcx => _Call<Query<HistoryPlay>>(clientcx, 758, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<HistoryPlay>>, cb_result));
	void Library.GetHistoryQueryInfo(Sooid profileid, HistoryQueryCriteria criteria, Base.ResultCallback<HistoryQueryInfo> cb_result) => Post(clientcx => _Call<HistoryQueryInfo>(clientcx, 759, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<HistoryQueryInfo>, cb_result));
	void Library.CountryQuery(Sooid profileid, CountryQueryCriteria criteria, Base.ResultCallback<Query<CountryLite>> cb_result) => Post(clientcx => _Call<Query<CountryLite>>(clientcx, 760, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<CountryLite>>, cb_result));
	void Library.PlaceQuery(Sooid profileid, PlaceQueryCriteria criteria, Base.ResultCallback<Query<PlaceLite>> cb_result) => Post(clientcx => _Call<Query<PlaceLite>>(clientcx, 761, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<PlaceLite>>, cb_result));
	void Library.LabelQuery(Sooid profileid, LabelQueryCriteria criteria, Base.ResultCallback<Query<LabelLite>> cb_result) => Post(clientcx => _Call<Query<LabelLite>>(clientcx, 762, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<LabelLite>>, cb_result));
	void Library.CreditRoleQuery(Sooid profileid, CreditRoleQueryCriteria criteria, Base.ResultCallback<Query<CreditRoleLite>> cb_result) => Post(clientcx => _Call<Query<CreditRoleLite>>(clientcx, 763, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<CreditRoleLite>>, cb_result));
	void Library.TagQuery(Sooid profileid, TagQueryCriteria criteria, Base.ResultCallback<Query<Tag>> cb_result) => Post(clientcx => _Call<Query<Tag>>(clientcx, 764, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); }, _Obj<Query<Tag>>, cb_result));
	/// <summary>
	/// The Virtual queries add the VirtualQueryParameters object as a third value after the
	/// criteria.
	/// </summary>
	void Library.VirtualAlbumQuery(Sooid profileid, AlbumQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualAlbumLiteQuery> cb_result) => Post(clientcx => _Call<VirtualAlbumLiteQuery>(clientcx, 765, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualAlbumLiteQuery>, cb_result));
	void Library.VirtualWorkQuery(Sooid profileid, WorkQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualWorkLiteQuery> cb_result) => Post(clientcx => _Call<VirtualWorkLiteQuery>(clientcx, 766, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualWorkLiteQuery>, cb_result));
	void Library.VirtualPerformerQuery(Sooid profileid, PerformerQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualPerformerLiteQuery> cb_result) => Post(clientcx => _Call<VirtualPerformerLiteQuery>(clientcx, 767, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualPerformerLiteQuery>, cb_result));
	void Library.VirtualTrackQuery(Sooid profileid, TrackQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualTrackLiteQuery> cb_result) => Post(clientcx => _Call<VirtualTrackLiteQuery>(clientcx, 768, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualTrackLiteQuery>, cb_result));
	void Library.VirtualHistoryQuery(Sooid profileid, HistoryQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualHistoryPlayQuery> cb_result) => Post(clientcx => _Call<VirtualHistoryPlayQuery>(clientcx, 769, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualHistoryPlayQuery>, cb_result));
	/// <summary>
	/// The folder reference goes between the profile id and the criteria. The virtual form at 771
	/// appends the query parameters.
	/// </summary>
	void Library.FolderItemQuery(Sooid profileid, Folder folder, FolderItemQueryCriteria criteria, Base.ResultCallback<Query<FolderItem>> cb_result) => Post(clientcx => _Call<Query<FolderItem>>(clientcx, 770, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(folder, s, false); _cx.PutObject(criteria, s, false); }, _Obj<Query<FolderItem>>, cb_result));
	void Library.VirtualFolderItemQuery(Sooid profileid, Folder folder, FolderItemQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualFolderItemQuery> cb_result) => Post(clientcx => _Call<VirtualFolderItemQuery>(clientcx, 771, s => { RemotingUtils.WriteSooid(profileid, s); _cx.PutObject(folder, s, false); _cx.PutObject(criteria, s, false); _cx.PutObject(queryparams, s, false); }, _Obj<VirtualFolderItemQuery>, cb_result));
	/// <summary>
	/// The Serialize calls return raw bytes read with ReadByteArray. The matching Deserialize call
	/// sends such bytes back with WriteByteArray and reads a criteria object. Nothing here looks
	/// inside the bytes.
	/// </summary>
	void Library.SerializeTagQuery(TagQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 772, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeTagQuery(byte[] bytes, Base.ResultCallback<TagQueryCriteria> cb_result) => Post(clientcx => _Call<TagQueryCriteria>(clientcx, 773, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<TagQueryCriteria>, cb_result));
	void Library.SerializeTagItemQuery(TagItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 774, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeTagItemQuery(byte[] bytes, Base.ResultCallback<TagItemQueryCriteria> cb_result) => Post(clientcx => _Call<TagItemQueryCriteria>(clientcx, 775, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<TagItemQueryCriteria>, cb_result));
	void Library.SerializePlaylistItemQuery(PlaylistItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 776, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializePlaylistItemQuery(byte[] bytes, Base.ResultCallback<PlaylistItemQueryCriteria> cb_result) => Post(clientcx => _Call<PlaylistItemQueryCriteria>(clientcx, 777, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<PlaylistItemQueryCriteria>, cb_result));
	void Library.SerializeAlbumQuery(AlbumQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 778, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeAlbumQuery(byte[] bytes, Base.ResultCallback<AlbumQueryCriteria> cb_result) => Post(clientcx => _Call<AlbumQueryCriteria>(clientcx, 779, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<AlbumQueryCriteria>, cb_result));
	void Library.SerializeTrackQuery(TrackQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 780, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeTrackQuery(byte[] bytes, Base.ResultCallback<TrackQueryCriteria> cb_result) => Post(clientcx => _Call<TrackQueryCriteria>(clientcx, 781, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<TrackQueryCriteria>, cb_result));
	void Library.SerializePerformerQuery(PerformerQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 782, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializePerformerQuery(byte[] bytes, Base.ResultCallback<PerformerQueryCriteria> cb_result) => Post(clientcx => _Call<PerformerQueryCriteria>(clientcx, 783, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<PerformerQueryCriteria>, cb_result));
	void Library.SerializeWorkQuery(WorkQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 784, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeWorkQuery(byte[] bytes, Base.ResultCallback<WorkQueryCriteria> cb_result) => Post(clientcx => _Call<WorkQueryCriteria>(clientcx, 785, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<WorkQueryCriteria>, cb_result));
	void Library.SerializeHistoryQuery(HistoryQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 786, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeHistoryQuery(byte[] bytes, Base.ResultCallback<HistoryQueryCriteria> cb_result) => Post(clientcx => _Call<HistoryQueryCriteria>(clientcx, 787, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<HistoryQueryCriteria>, cb_result));
	void Library.SerializeFolderItemQuery(FolderItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) => Post(clientcx => _Call<byte[]>(clientcx, 788, s => _cx.PutObject(criteria, s, false), RemotingUtils.ReadByteArray, cb_result));
	void Library.DeserializeFolderItemQuery(byte[] bytes, Base.ResultCallback<FolderItemQueryCriteria> cb_result) => Post(clientcx => _Call<FolderItemQueryCriteria>(clientcx, 789, s => RemotingUtils.WriteByteArray(bytes, s), _Obj<FolderItemQueryCriteria>, cb_result));
	/// <summary>
	/// The Browse calls write the profile, the entity and the spec, in that order. 795 has no spec
	/// and sends only the first two.
	/// </summary>
	void Library.BrowsePerformerAlbums(Profile profile, PerformerLite performer, AlbumBrowserSpec spec, Base.ResultCallback<PerformerAlbumsBrowser> cb_result) => Post(clientcx => _Call<PerformerAlbumsBrowser>(clientcx, 790, s => { _cx.PutObject(profile, s, false); _cx.PutObject(performer, s, false); _cx.PutObject(spec, s, false); }, _Obj<PerformerAlbumsBrowser>, cb_result));
	void Library.BrowseWorkAlbums(Profile profile, WorkLite work, AlbumBrowserSpec spec, Base.ResultCallback<WorkAlbumsBrowser> cb_result) => Post(clientcx => _Call<WorkAlbumsBrowser>(clientcx, 791, s => { _cx.PutObject(profile, s, false); _cx.PutObject(work, s, false); _cx.PutObject(spec, s, false); }, _Obj<WorkAlbumsBrowser>, cb_result));
	void Library.BrowsePerformerWorks(Profile profile, PerformerLite performer, WorkBrowserSpec spec, Base.ResultCallback<PerformerWorksBrowser> cb_result) => Post(clientcx => _Call<PerformerWorksBrowser>(clientcx, 792, s => { _cx.PutObject(profile, s, false); _cx.PutObject(performer, s, false); _cx.PutObject(spec, s, false); }, _Obj<PerformerWorksBrowser>, cb_result));
	void Library.BrowseWorkTracks(Profile profile, WorkLite work, TrackBrowserSpec spec, Base.ResultCallback<WorkTracksBrowser> cb_result) => Post(clientcx => _Call<WorkTracksBrowser>(clientcx, 793, s => { _cx.PutObject(profile, s, false); _cx.PutObject(work, s, false); _cx.PutObject(spec, s, false); }, _Obj<WorkTracksBrowser>, cb_result));
	void Library.BrowsePerformerTracks(Profile profile, PerformerLite performer, TrackBrowserSpec spec, Base.ResultCallback<PerformerTracksBrowser> cb_result) => Post(clientcx => _Call<PerformerTracksBrowser>(clientcx, 794, s => { _cx.PutObject(profile, s, false); _cx.PutObject(performer, s, false); _cx.PutObject(spec, s, false); }, _Obj<PerformerTracksBrowser>, cb_result));
	void Library.BrowsePerformerShows(Profile profile, PerformerLite performer, Base.ResultCallback<PerformerShowsBrowser> cb_result) => Post(clientcx => _Call<PerformerShowsBrowser>(clientcx, 795, s => { _cx.PutObject(profile, s, false); _cx.PutObject(performer, s, false); }, _Obj<PerformerShowsBrowser>, cb_result));
	/// <summary>
	/// Holds the arguments for call 516 together with the proxy in vlj. vlk writes tracks as a list
	/// of object references and reads a list of ExtendedTrackInfo. The fields must be set before
	/// vlk runs, because _Call runs the args lambda at once and reads tracks then; cb_result is
	/// passed at that moment too.
	/// </summary>
	sealed class dab {
		public IEnumerable<TrackBase> tracks;
		public Zalsabex_Broker_Api_Library_Proxy vlj;
		public Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result;
		public void vlk(ClientContext clientcx) => vlj._Call<IList<ExtendedTrackInfo>>(clientcx, 516, s => RemotingUtils.WriteList(tracks, s, (v, w) => vlj._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<ExtendedTrackInfo>(b, ref p, vlj._Obj<ExtendedTrackInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 517. vls writes trackids as a list of longs through the proxy in vlr and
	/// reads the same ExtendedTrackInfo list as 516.
	/// </summary>
	sealed class daf {
		public IEnumerable<long> trackids;
		public Zalsabex_Broker_Api_Library_Proxy vlr;
		public Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result;
		public void vls(ClientContext clientcx) => vlr._Call<IList<ExtendedTrackInfo>>(clientcx, 517, s => RemotingUtils.WriteList(trackids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<ExtendedTrackInfo>(b, ref p, vlr._Obj<ExtendedTrackInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 518. vma writes the track reference and then intent as an int, so
	/// renumbering ExtendedTrackInfoIntent changes what the server receives.
	/// </summary>
	sealed class daj {
		public Zalsabex_Broker_Api_Library_Proxy vlz;
		public TrackBase track;
		public ExtendedTrackInfoIntent intent;
		public Base.ResultCallback<ExtendedTrackInfo> cb_result;
		public void vma(ClientContext clientcx) => vlz._Call<ExtendedTrackInfo>(clientcx, 518, s => { vlz._cx.PutObject(track, s, false); RemotingUtils.WriteInteger((int)intent, s); }, vlz._Obj<ExtendedTrackInfo>, cb_result);
	}

	/// <summary>
	/// Holder for call 519, the long-id form of 518: trackid is written first and intent second, as
	/// an int.
	/// </summary>
	sealed class dan {
		public long trackid;
		public ExtendedTrackInfoIntent intent;
		public Zalsabex_Broker_Api_Library_Proxy vmh;
		public Base.ResultCallback<ExtendedTrackInfo> cb_result;
		public void vmi(ClientContext clientcx) => vmh._Call<ExtendedTrackInfo>(clientcx, 519, s => { RemotingUtils.WriteLong(trackid, s); RemotingUtils.WriteInteger((int)intent, s); }, vmh._Obj<ExtendedTrackInfo>, cb_result);
	}

	/// <summary>
	/// Holder for call 520. The track list is written first, then one intent int that applies to
	/// the whole list; the reply is a list.
	/// </summary>
	sealed class dar {
		public IEnumerable<TrackBase> tracks;
		public Zalsabex_Broker_Api_Library_Proxy vmp;
		public ExtendedTrackInfoIntent intent;
		public Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result;
		public void vmq(ClientContext clientcx) => vmp._Call<IList<ExtendedTrackInfo>>(clientcx, 520, s => { RemotingUtils.WriteList(tracks, s, (v, w) => vmp._cx.PutObject(v, w, false)); RemotingUtils.WriteInteger((int)intent, s); }, (byte[] b, ref int p) => RemotingUtils.ReadList<ExtendedTrackInfo>(b, ref p, vmp._Obj<ExtendedTrackInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 521, the same as 520 but with long ids. The order is the id list and then
	/// the intent int.
	/// </summary>
	sealed class dav {
		public IEnumerable<long> trackids;
		public ExtendedTrackInfoIntent intent;
		public Zalsabex_Broker_Api_Library_Proxy vmx;
		public Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result;
		public void vmy(ClientContext clientcx) => vmx._Call<IList<ExtendedTrackInfo>>(clientcx, 521, s => { RemotingUtils.WriteList(trackids, s, (v, w) => RemotingUtils.WriteLong(v, w)); RemotingUtils.WriteInteger((int)intent, s); }, (byte[] b, ref int p) => RemotingUtils.ReadList<ExtendedTrackInfo>(b, ref p, vmx._Obj<ExtendedTrackInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 522. keyname is written as one string, and the reply is read as a list of
	/// PerformerLite, each element resolved through the context.
	/// </summary>
	sealed class daz {
		public string keyname;
		public Zalsabex_Broker_Api_Library_Proxy vnf;
		public Base.ResultCallback<IList<PerformerLite>> cb_result;
		public void vng(ClientContext clientcx) => vnf._Call<IList<PerformerLite>>(clientcx, 522, s => RemotingUtils.WriteString(keyname, s), (byte[] b, ref int p) => RemotingUtils.ReadList<PerformerLite>(b, ref p, vnf._Obj<PerformerLite>), cb_result);
	}

	/// <summary>
	/// Holder for call 534. The parameters object goes as a reference, and the reply is resolved as
	/// one DiscoverResult.
	/// </summary>
	sealed class dbp {
		public Zalsabex_Broker_Api_Library_Proxy vol;
		public GetDiscoverDataParameters ps;
		public Base.ResultCallback<DiscoverResult> cb_result;
		public void vom(ClientContext clientcx) => vol._Call<DiscoverResult>(clientcx, 534, s => vol._cx.PutObject(ps, s, false), vol._Obj<DiscoverResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 535. The args lambda writes nothing, so the argument array is empty, and the
	/// reply is read as one Dump.Collection object.
	/// </summary>
	sealed class dbt {
		public Zalsabex_Broker_Api_Library_Proxy vot;
		public Base.ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result;
		public void vou(ClientContext clientcx) => vot._Call<Eldelin.Msg.Music.Dump.Collection>(clientcx, 535, s => { }, vot._Obj<Eldelin.Msg.Music.Dump.Collection>, cb_result);
	}

	/// <summary>
	/// Holder for call 536. It sends no arguments and reads the reply with ReadString, so the
	/// callback gets a string, not an object reference.
	/// </summary>
	sealed class dbx {
		public Zalsabex_Broker_Api_Library_Proxy vpb;
		public Base.ResultCallback<string> cb_result;
		public void vpc(ClientContext clientcx) => vpb._Call<string>(clientcx, 536, s => { }, RemotingUtils.ReadString, cb_result);
	}

	/// <summary>
	/// Holder for call 537. Its shape matches 536 exactly; only the method id tells the server
	/// which call is meant.
	/// </summary>
	sealed class dcb {
		public Zalsabex_Broker_Api_Library_Proxy vpj;
		public Base.ResultCallback<string> cb_result;
		public void vpk(ClientContext clientcx) => vpj._Call<string>(clientcx, 537, s => { }, RemotingUtils.ReadString, cb_result);
	}

	/// <summary>
	/// Holder for call 538. The spec goes as a reference, and the reply is raw bytes from
	/// ReadByteArray.
	/// </summary>
	sealed class dcf {
		public Zalsabex_Broker_Api_Library_Proxy vpr;
		public DumpToExcelSpec spec;
		public Base.ResultCallback<byte[]> cb_result;
		public void vps(ClientContext clientcx) => vpr._Call<byte[]>(clientcx, 538, s => vpr._cx.PutObject(spec, s, false), RemotingUtils.ReadByteArray, cb_result);
	}

	/// <summary>
	/// Holder for call 539. It sends the same spec type as 538 but reads the reply as a
	/// DumpToExcelResult object instead of bytes.
	/// </summary>
	sealed class dcj {
		public Zalsabex_Broker_Api_Library_Proxy vpz;
		public DumpToExcelSpec spec;
		public Base.ResultCallback<DumpToExcelResult> cb_result;
		public void vqa(ClientContext clientcx) => vpz._Call<DumpToExcelResult>(clientcx, 539, s => vpz._cx.PutObject(spec, s, false), vpz._Obj<DumpToExcelResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 540. The CSV spec goes as a reference, and a CsvExportHandle object is read
	/// back.
	/// </summary>
	sealed class dcn {
		public Zalsabex_Broker_Api_Library_Proxy vqh;
		public CsvExportSpec spec;
		public Base.ResultCallback<CsvExportHandle> cb_result;
		public void vqi(ClientContext clientcx) => vqh._Call<CsvExportHandle>(clientcx, 540, s => vqh._cx.PutObject(spec, s, false), vqh._Obj<CsvExportHandle>, cb_result);
	}

	/// <summary>
	/// Holder for call 541. Tracks are written as a list of references, and the reply is one
	/// DumpToExcelResult, not a list.
	/// </summary>
	sealed class dcr {
		public IList<TrackBase> tracks;
		public Zalsabex_Broker_Api_Library_Proxy vqp;
		public Base.ResultCallback<DumpToExcelResult> cb_result;
		public void vqq(ClientContext clientcx) => vqp._Call<DumpToExcelResult>(clientcx, 541, s => RemotingUtils.WriteList(tracks, s, (v, w) => vqp._cx.PutObject(v, w, false)), vqp._Obj<DumpToExcelResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 542, the album form of 541, with the same reply type.
	/// </summary>
	sealed class dcv {
		public IList<AlbumBase> albums;
		public Zalsabex_Broker_Api_Library_Proxy vqx;
		public Base.ResultCallback<DumpToExcelResult> cb_result;
		public void vqy(ClientContext clientcx) => vqx._Call<DumpToExcelResult>(clientcx, 542, s => RemotingUtils.WriteList(albums, s, (v, w) => vqx._cx.PutObject(v, w, false)), vqx._Obj<DumpToExcelResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 543, the performer form, with the same single DumpToExcelResult reply.
	/// </summary>
	sealed class dcz {
		public IList<PerformerBase> performers;
		public Zalsabex_Broker_Api_Library_Proxy vrf;
		public Base.ResultCallback<DumpToExcelResult> cb_result;
		public void vrg(ClientContext clientcx) => vrf._Call<DumpToExcelResult>(clientcx, 543, s => RemotingUtils.WriteList(performers, s, (v, w) => vrf._cx.PutObject(v, w, false)), vrf._Obj<DumpToExcelResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 544. One playlist reference is written, and one DumpToExcelResult is read
	/// back.
	/// </summary>
	sealed class ddd {
		public Zalsabex_Broker_Api_Library_Proxy vrn;
		public Playlist playlist;
		public Base.ResultCallback<DumpToExcelResult> cb_result;
		public void vro(ClientContext clientcx) => vrn._Call<DumpToExcelResult>(clientcx, 544, s => vrn._cx.PutObject(playlist, s, false), vrn._Obj<DumpToExcelResult>, cb_result);
	}

	/// <summary>
	/// Holder for call 545. Candidates go as a list of references, and each element of the reply
	/// list is resolved as an ImportCandidateStatus.
	/// </summary>
	sealed class ddh {
		public IEnumerable<ImportCandidate> candidates;
		public Zalsabex_Broker_Api_Library_Proxy vrv;
		public Base.ResultCallback<IList<ImportCandidateStatus>> cb_result;
		public void vrw(ClientContext clientcx) => vrv._Call<IList<ImportCandidateStatus>>(clientcx, 545, s => RemotingUtils.WriteList(candidates, s, (v, w) => vrv._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<ImportCandidateStatus>(b, ref p, vrv._Obj<ImportCandidateStatus>), cb_result);
	}

	/// <summary>
	/// Holder for call 546. Longs are sent and longs come back: ReadList uses
	/// RemotingUtils.ReadLong per element, and the callback's type is IEnumerable&lt;long&gt;.
	/// </summary>
	sealed class ddl {
		public IEnumerable<long> ids;
		public Zalsabex_Broker_Api_Library_Proxy vsd;
		public Base.ResultCallback<IEnumerable<long>> cb_result;
		public void vse(ClientContext clientcx) => vsd._Call<IEnumerable<long>>(clientcx, 546, s => RemotingUtils.WriteList(ids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<long>(b, ref p, RemotingUtils.ReadLong), cb_result);
	}

	/// <summary>
	/// Holder for call 547. The ids go as longs, and the reply is a list of TrackExportInfo
	/// objects.
	/// </summary>
	sealed class ddp {
		public IEnumerable<long> ids;
		public Zalsabex_Broker_Api_Library_Proxy vsl;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vsm(ClientContext clientcx) => vsl._Call<IList<TrackExportInfo>>(clientcx, 547, s => RemotingUtils.WriteList(ids, s, (v, w) => RemotingUtils.WriteLong(v, w)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vsl._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 548. Calls 548 to 553 share the TrackExportInfo list reply and differ only
	/// in what they send; this one sends album references.
	/// </summary>
	sealed class ddt {
		public IEnumerable<AlbumBase> albums;
		public Zalsabex_Broker_Api_Library_Proxy vst;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vsu(ClientContext clientcx) => vst._Call<IList<TrackExportInfo>>(clientcx, 548, s => RemotingUtils.WriteList(albums, s, (v, w) => vst._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vst._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 549, which sends track references.
	/// </summary>
	sealed class ddx {
		public IEnumerable<TrackBase> tracks;
		public Zalsabex_Broker_Api_Library_Proxy vtb;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vtc(ClientContext clientcx) => vtb._Call<IList<TrackExportInfo>>(clientcx, 549, s => RemotingUtils.WriteList(tracks, s, (v, w) => vtb._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vtb._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 550, which sends work references.
	/// </summary>
	sealed class deb {
		public IEnumerable<WorkBase> works;
		public Zalsabex_Broker_Api_Library_Proxy vtj;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vtk(ClientContext clientcx) => vtj._Call<IList<TrackExportInfo>>(clientcx, 550, s => RemotingUtils.WriteList(works, s, (v, w) => vtj._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vtj._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 551, which sends performance references.
	/// </summary>
	sealed class def {
		public IEnumerable<PerformanceBase> performances;
		public Zalsabex_Broker_Api_Library_Proxy vtr;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vts(ClientContext clientcx) => vtr._Call<IList<TrackExportInfo>>(clientcx, 551, s => RemotingUtils.WriteList(performances, s, (v, w) => vtr._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vtr._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 552. It sends PerformerBase references in a field named composers; the type
	/// alone does not separate it from 553.
	/// </summary>
	sealed class dej {
		public IEnumerable<PerformerBase> composers;
		public Zalsabex_Broker_Api_Library_Proxy vtz;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vua(ClientContext clientcx) => vtz._Call<IList<TrackExportInfo>>(clientcx, 552, s => RemotingUtils.WriteList(composers, s, (v, w) => vtz._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vtz._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 553. It sends the same PerformerBase list type as 552, so only the method id
	/// tells the server which one is meant.
	/// </summary>
	sealed class den {
		public IEnumerable<PerformerBase> performers;
		public Zalsabex_Broker_Api_Library_Proxy vuh;
		public Base.ResultCallback<IList<TrackExportInfo>> cb_result;
		public void vui(ClientContext clientcx) => vuh._Call<IList<TrackExportInfo>>(clientcx, 553, s => RemotingUtils.WriteList(performers, s, (v, w) => vuh._cx.PutObject(v, w, false)), (byte[] b, ref int p) => RemotingUtils.ReadList<TrackExportInfo>(b, ref p, vuh._Obj<TrackExportInfo>), cb_result);
	}

	/// <summary>
	/// Holder for call 554. The track reference is written, and one Lyrics object is read back.
	/// </summary>
	sealed class der {
		public Zalsabex_Broker_Api_Library_Proxy vup;
		public TrackBase track;
		public Base.ResultCallback<Lyrics> cb_result;
		public void vuq(ClientContext clientcx) => vup._Call<Lyrics>(clientcx, 554, s => vup._cx.PutObject(track, s, false), vup._Obj<Lyrics>, cb_result);
	}

	/// <summary>
	/// Holder for call 555. Three strings are written in the order artist, album, track, and one
	/// Lyrics object is read back; swapping the writes would shift every value on the server side.
	/// </summary>
	sealed class dev {
		public string artist;
		public string album;
		public string track;
		public Zalsabex_Broker_Api_Library_Proxy vux;
		public Base.ResultCallback<Lyrics> cb_result;
		public void vuy(ClientContext clientcx) => vux._Call<Lyrics>(clientcx, 555, s => { RemotingUtils.WriteString(artist, s); RemotingUtils.WriteString(album, s); RemotingUtils.WriteString(track, s); }, vux._Obj<Lyrics>, cb_result);
	}

	/// <summary>
	/// Static, so one key object serves every proxy of this class. Populate fires with it and the
	/// Changed accessors add and remove with it, so all three must refer to this same field.
	/// </summary>
	static Event<Action<Library>> Zalsabex_Broker_Api_Library_ChangedEvent = new Event<Action<Library>>();
}
