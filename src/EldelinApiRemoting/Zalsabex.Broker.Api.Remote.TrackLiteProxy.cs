/*
 * Keeps a client-side copy of a remote track's properties and answers the TrackLite, TrackBase,
 * FolderItem and ListenLaterLite interfaces from it. Populate decodes a byte stream of
 * property-index and value pairs into private backing fields, and each explicit interface property
 * returns one of those fields through the base type's Read helper. A proxy is built from a
 * remoting context and an object id and holds only default values until the first Populate call
 * with initial set to true. Later calls with initial false first clear every field through Reset,
 * then decode, then raise the Changed event. Populate and Reset are the only code here that writes
 * the backing fields.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Every interface member is implemented explicitly, so callers reach the values only through an
/// interface-typed reference, never through the class type itself. The base SharedObject takes this
/// class and RemotingThread as type arguments, which is why Copy below returns this class as its
/// result type.
/// </summary>
public class Eldelin_Broker_Api_TrackLite_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_TrackLite_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Broker.Api.FavoriteLite, Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.ListenLaterLite
{
    /// <summary>
    /// Backing field for ZalsabexTrackId, filled by LocalId 1. Because it is nullable it stays null
    /// until that property is decoded, and it returns to null after a Reset.
    /// </summary>
    private System.Nullable<long> _backing__Eldelin_Broker_Api_TrackLite_roontrackid;
    /// <summary>
    /// ContentSource, decoded from a plain integer cast to MediaSource with no range check, so any
    /// integer the stream carries is stored as is. It is distinct from the TrackBase source field
    /// below, which is filled from LocalId 50.
    /// </summary>
    private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_TrackLite_contentsource;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported;
    /// <summary>
    /// Title, filter key and sort key are plain strings, so null (not an empty string) is their
    /// state before decoding and after Reset.
    /// </summary>
    private System.String _backing__Eldelin_Broker_Api_TrackLite_title;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_filterkey;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_sortkey;
    private bool _backing__Eldelin_Broker_Api_TrackLite_haslyrics;
    private bool _backing__Eldelin_Broker_Api_TrackLite_haslrc;
    /// <summary>
    /// The album reference comes from the remoting context's GetObject, not from an inline value in
    /// the stream.
    /// </summary>
    private Zalsabex.Broker.Api.AlbumLite _backing__Eldelin_Broker_Api_TrackLite_album;
    /// <summary>
    /// Tags and credits lists are resolved through the context like the album. Reset only drops
    /// this proxy's reference to them and leaves the list objects themselves untouched.
    /// </summary>
    private DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_TrackLite_tags;
    private DataList<Zalsabex.Broker.Api.Credit> _backing__Eldelin_Broker_Api_TrackLite_credits;
    /// <summary>
    /// LengthSeconds, track number and media number are non-nullable ints, so a value of 0 can mean
    /// either a decoded 0 or a field not sent since the last Reset.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_TrackLite_lengthseconds;
    private bool _backing__Eldelin_Broker_Api_TrackLite_ispick;
    private int _backing__Eldelin_Broker_Api_TrackLite_tracknumber;
    private int _backing__Eldelin_Broker_Api_TrackLite_medianumber;
    /// <summary>
    /// Popularity uses nullable double, so unlike the int fields it can tell "not sent" (null)
    /// apart from 0.0.
    /// </summary>
    private System.Nullable<Double> _backing__Eldelin_Broker_Api_TrackLite_popularity;
    /// <summary>
    /// The is-flags are plain bools that read false both when decoded as false and when not sent
    /// after a Reset.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_TrackLite_isplayable;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isavailable;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isidentified;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isduplicate;
    private bool _backing__Eldelin_Broker_Api_TrackLite_ishidden;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isdeleted;
    private bool _backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent;
    private System.Nullable<long> _backing__Eldelin_Broker_Api_TrackLite_librarytrackid;
    private bool _backing__Eldelin_Broker_Api_TrackLite_isexportsupported;
    private bool _backing__Eldelin_Broker_Api_TrackLite_iscorrupt;
    private bool _backing__Eldelin_Broker_Api_TrackLite_islive;
    /// <summary>
    /// Loudness range is a nullable double, read with ReadOptionalDouble like popularity.
    /// </summary>
    private System.Nullable<Double> _backing__Eldelin_Broker_Api_TrackLite_loudnessrange;
    /// <summary>
    /// Import date is a nullable DateTime read with ReadOptionalDateTime, the same reader used for
    /// the FolderItem times.
    /// </summary>
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_TrackLite_importdate;
    /// <summary>
    /// The performance start and end dates use the NullDate type and are decoded by the NullDate
    /// custom value reader after one discarded integer.
    /// </summary>
    private Zalsabex.NullDate _backing__Eldelin_Broker_Api_TrackLite_performancestartdate;
    private Zalsabex.NullDate _backing__Eldelin_Broker_Api_TrackLite_performanceenddate;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_performancelocation;
    private System.Nullable<long> _backing__Eldelin_Broker_Api_TrackLite_recordingid;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_format;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_fileformat;
    /// <summary>
    /// Sample rate, bit depth and channels are nullable ints read with ReadOptionalInteger.
    /// </summary>
    private System.Nullable<int> _backing__Eldelin_Broker_Api_TrackLite_samplerate;
    private System.Nullable<int> _backing__Eldelin_Broker_Api_TrackLite_bitdepth;
    private System.Nullable<int> _backing__Eldelin_Broker_Api_TrackLite_channels;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_sectionname;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_partname;
    /// <summary>
    /// The performance reference is resolved through the context's GetObject, as the album is.
    /// </summary>
    private Zalsabex.Broker.Api.PerformanceLite _backing__Eldelin_Broker_Api_TrackLite_performance;
    /// <summary>
    /// Favorite, banned and listen-later state are ProfileData values of bool, all decoded by one
    /// shared custom value reader.
    /// </summary>
    private Zalsabex.Broker.Api.ProfileData<System.Boolean> _backing__Eldelin_Broker_Api_TrackLite_isfavorite;
    private Zalsabex.Broker.Api.ProfileData<System.Boolean> _backing__Eldelin_Broker_Api_TrackLite_isbanned;
    private Zalsabex.Broker.Api.ProfileData<System.Boolean> _backing__Eldelin_Broker_Api_TrackLite_islistenlater;
    /// <summary>
    /// Play info and its aggregated form share the ProfileData PlayInfo custom value reader.
    /// </summary>
    private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_TrackLite_playinfo;
    private Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated;
    private System.String _backing__Eldelin_Broker_Api_TrackLite_debugtype;
    /// <summary>
    /// A single static Event object serves the whole class, not one per proxy. The Changed add and
    /// remove accessors and the FireEvent call in Populate all pass this same object, through
    /// instance calls on the base type.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.TrackLite>> Eldelin_Broker_Api_TrackLite_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.TrackLite>>();
    /// <summary>
    /// This is the callback handed to FireEvent. It invokes one subscribed handler with this proxy
    /// as the TrackLite argument, so a handler receives the very instance whose fields were just
    /// replaced.
    /// </summary>
    private void On__Eldelin_Broker_Api_TrackLite_Changed(System.Action<Zalsabex.Broker.Api.TrackLite> h) => h.Invoke(this);
    /// <summary>
    /// TrackId is a non-nullable long read with ReadLong, unlike the optional long ids above, and
    /// it reads 0 after Reset.
    /// </summary>
    private long _backing__Eldelin_Broker_Api_TrackBase_trackid;
    /// <summary>
    /// The broker reference is resolved through the context, like the other object-valued fields.
    /// </summary>
    private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TrackBase_broker;
    private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_TrackBase_source;
    /// <summary>
    /// The FolderItem fields come after the TrackBase ones, filled from LocalIds 51 to 56.
    /// </summary>
    private System.String _backing__Eldelin_Broker_Api_FolderItem_pathname;
    private System.Nullable<long> _backing__Eldelin_Broker_Api_FolderItem_filesize;
    private System.Nullable<int> _backing__Eldelin_Broker_Api_FolderItem_trackcount;
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_modificationtime;
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_addedtime;
    /// <summary>
    /// The content location is resolved through the context's GetObject, not decoded inline.
    /// </summary>
    private Zalsabex.Broker.Api.ContentLocation _backing__Eldelin_Broker_Api_FolderItem_contentlocation;
    /// <summary>
    /// Only records the context and object id. Every backing field keeps its language default
    /// (null, false or 0) until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_TrackLite_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Overrides the base Copy with a shallow clone of this proxy.
    /// </summary>
    protected override Eldelin_Broker_Api_TrackLite_Proxy Copy()
    {
        // MemberwiseClone duplicates the value-type fields, while reference fields (strings,
        // album, tag and credit lists, broker, performance, content location) are shared between
        // the original and the clone. The readonly _cx and _oid are carried over as well.
        var h = (Eldelin_Broker_Api_TrackLite_Proxy)this.MemberwiseClone();
        return h;
    }

    /// <summary>
    /// Set only by the constructor. Populate uses it to resolve object references for LocalIds 9,
    /// 10, 11, 41, 49 and 56, and it is exposed as IReferenceTypeProxy.Context.
    /// </summary>
    private readonly IRemotingContext _cx;
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    /// <summary>
    /// The id of the remote object this proxy stands for. It is exposed only through
    /// IReferenceTypeProxy.ObjectId and is not read anywhere else in this class.
    /// </summary>
    private readonly long _oid;
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every backing field to its default, and is called only from Populate when initial is
    /// false. Each new backing field needs a line here, or a field left out of an update would keep
    /// its old value instead of reverting. The context, the object id and the static event are not
    /// touched.
    /// </summary>
    internal void Reset()
    {
        // For nullable fields the default is null, not 0, so ZalsabexTrackId reads as absent after
        // this line.
        _backing__Eldelin_Broker_Api_TrackLite_roontrackid = default(System.Nullable<long>);
        _backing__Eldelin_Broker_Api_TrackLite_contentsource = default(Zalsabex.Broker.Api.MediaSource);
        _backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported = default(bool);
        // String defaults are null, so Title returns null, not "", until the next decode sends it
        // again.
        _backing__Eldelin_Broker_Api_TrackLite_title = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_filterkey = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_sortkey = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_haslyrics = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_haslrc = default(bool);
        // Reference-typed properties such as Album drop back to null until a later Populate
        // resolves them again.
        _backing__Eldelin_Broker_Api_TrackLite_album = default(Zalsabex.Broker.Api.AlbumLite);
        _backing__Eldelin_Broker_Api_TrackLite_tags = default(DataList<Zalsabex.Broker.Api.TagLite>);
        _backing__Eldelin_Broker_Api_TrackLite_credits = default(DataList<Zalsabex.Broker.Api.Credit>);
        // Int defaults are 0. For example, an update stream that omits LengthSeconds leaves it at
        // 0 even if it was 240 before the update.
        _backing__Eldelin_Broker_Api_TrackLite_lengthseconds = default(int);
        _backing__Eldelin_Broker_Api_TrackLite_ispick = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_tracknumber = default(int);
        _backing__Eldelin_Broker_Api_TrackLite_medianumber = default(int);
        _backing__Eldelin_Broker_Api_TrackLite_popularity = default(System.Nullable<Double>);
        _backing__Eldelin_Broker_Api_TrackLite_isplayable = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_isavailable = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_isidentified = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_isduplicate = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_ishidden = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_isdeleted = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_librarytrackid = default(System.Nullable<long>);
        _backing__Eldelin_Broker_Api_TrackLite_isexportsupported = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_iscorrupt = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_islive = default(bool);
        _backing__Eldelin_Broker_Api_TrackLite_loudnessrange = default(System.Nullable<Double>);
        _backing__Eldelin_Broker_Api_TrackLite_importdate = default(System.Nullable<System.DateTime>);
        // The performance dates are reset to default(NullDate), whatever that type's default is.
        _backing__Eldelin_Broker_Api_TrackLite_performancestartdate = default(Zalsabex.NullDate);
        _backing__Eldelin_Broker_Api_TrackLite_performanceenddate = default(Zalsabex.NullDate);
        _backing__Eldelin_Broker_Api_TrackLite_performancelocation = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_recordingid = default(System.Nullable<long>);
        _backing__Eldelin_Broker_Api_TrackLite_format = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_fileformat = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_samplerate = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_TrackLite_bitdepth = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_TrackLite_channels = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_TrackLite_sectionname = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_partname = default(System.String);
        _backing__Eldelin_Broker_Api_TrackLite_performance = default(Zalsabex.Broker.Api.PerformanceLite);
        // The ProfileData fields are reset to default as well, so the profile-dependent values of
        // an earlier decode do not survive an update that omits them.
        _backing__Eldelin_Broker_Api_TrackLite_isfavorite = default(Zalsabex.Broker.Api.ProfileData<System.Boolean>);
        _backing__Eldelin_Broker_Api_TrackLite_isbanned = default(Zalsabex.Broker.Api.ProfileData<System.Boolean>);
        _backing__Eldelin_Broker_Api_TrackLite_islistenlater = default(Zalsabex.Broker.Api.ProfileData<System.Boolean>);
        _backing__Eldelin_Broker_Api_TrackLite_playinfo = default(Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>);
        _backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated = default(Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>);
        _backing__Eldelin_Broker_Api_TrackLite_debugtype = default(System.String);
        // TrackId becomes 0 rather than null because its field is a plain long.
        _backing__Eldelin_Broker_Api_TrackBase_trackid = default(long);
        _backing__Eldelin_Broker_Api_TrackBase_broker = default(Zalsabex.Broker.Api.Broker);
        _backing__Eldelin_Broker_Api_TrackBase_source = default(Zalsabex.Broker.Api.MediaSource);
        // The FolderItem fields are cleared the same way, so a later update must resend the path,
        // size and times to keep them.
        _backing__Eldelin_Broker_Api_FolderItem_pathname = default(System.String);
        _backing__Eldelin_Broker_Api_FolderItem_filesize = default(System.Nullable<long>);
        _backing__Eldelin_Broker_Api_FolderItem_trackcount = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_FolderItem_modificationtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_addedtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_contentlocation = default(Zalsabex.Broker.Api.ContentLocation);
    }

    /// <summary>
    /// props maps each index read from the stream to a PropertyMapping, r is the encoded buffer,
    /// and pos is a cursor that is advanced past every byte consumed, including the closing 0. The
    /// caller can therefore go on reading whatever follows this object in r.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // An update (initial false) replaces the whole state rather than merging into it: any
        // field not present in this stream ends up at its default.
        if (!initial)
        {
            // WriteBarrier(false) is called before Reset, so it runs before any field is cleared
            // or written. Its effect lies in the base type.
            this.WriteBarrier(false);
            this.Reset();
        }

        // flexInt is a position in props, not a LocalId. The mapping in props translates it.
        int flexInt;
        // A flex int of 0 ends the object, so props[0] is never looked up by this loop. An object
        // whose stream begins with 0 keeps all its fields at their defaults (after Reset, when
        // this is an update).
        while ((flexInt = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // A flex int at or past props.Length throws IndexOutOfRangeException here, before any
            // value for it is read.
            PropertyMapping flexMap = props[flexInt];
            // Worked example: the stream yields flex 3, props[3].LocalId is 4, so ReadString fills
            // Title; the next flex int is 0, so the loop exits. Only Title then differs from its
            // default on an update.
            switch (flexMap.LocalId)
            {
                // ReadOptionalLong fills the field whose name differs from its property, as noted
                // above the ZalsabexTrackId getter.
                case 1: // (Zalsabex.Broker.Api.TrackLite).ZalsabexTrackId
                    _backing__Eldelin_Broker_Api_TrackLite_roontrackid = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 2: // (Zalsabex.Broker.Api.TrackLite).ContentSource
                    // The integer is cast straight to MediaSource, so a number with no named enum
                    // member is still stored and returned by ContentSource.
                    _backing__Eldelin_Broker_Api_TrackLite_contentsource = ((Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos));
                    break;
                case 3: // (Zalsabex.Broker.Api.TrackLite).IsDownloadSupported
                    _backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4: // (Zalsabex.Broker.Api.TrackLite).Title
                    // Title, filter key and sort key are each read with ReadString and stored as
                    // returned.
                    _backing__Eldelin_Broker_Api_TrackLite_title = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5: // (Zalsabex.Broker.Api.TrackLite).FilterKey
                    _backing__Eldelin_Broker_Api_TrackLite_filterkey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6: // (Zalsabex.Broker.Api.TrackLite).SortKey
                    _backing__Eldelin_Broker_Api_TrackLite_sortkey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7: // (Zalsabex.Broker.Api.TrackLite).HasLyrics
                    _backing__Eldelin_Broker_Api_TrackLite_haslyrics = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 8: // (Zalsabex.Broker.Api.TrackLite).HasLRC
                    _backing__Eldelin_Broker_Api_TrackLite_haslrc = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 9:
                    // GetObject reads the reference at pos and returns an object, which is then
                    // cast. A result of another type throws InvalidCastException and abandons the
                    // rest of the stream.
                    _backing__Eldelin_Broker_Api_TrackLite_album = (Zalsabex.Broker.Api.AlbumLite)this._cx.GetObject(r, ref pos);
                    break;
                case 10:
                    // Tags and credits go through the same context lookup and cast as the album.
                    _backing__Eldelin_Broker_Api_TrackLite_tags = (DataList<Zalsabex.Broker.Api.TagLite>)this._cx.GetObject(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_TrackLite_credits = (DataList<Zalsabex.Broker.Api.Credit>)this._cx.GetObject(r, ref pos);
                    break;
                case 12:
                    // LengthSeconds, track number and media number use ReadInteger, the
                    // non-optional reader, which matches their non-nullable fields.
                    _backing__Eldelin_Broker_Api_TrackLite_lengthseconds = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_TrackLite_ispick = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_TrackLite_tracknumber = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_TrackLite_medianumber = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 16:
                    // Popularity and loudness range use ReadOptionalDouble because their fields
                    // are nullable.
                    _backing__Eldelin_Broker_Api_TrackLite_popularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 17:
                    // The boolean flags from LocalId 13 to 27 each take one ReadBoolean call.
                    _backing__Eldelin_Broker_Api_TrackLite_isplayable = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_TrackLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 19:
                    _backing__Eldelin_Broker_Api_TrackLite_isidentified = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 20:
                    _backing__Eldelin_Broker_Api_TrackLite_isduplicate = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_TrackLite_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_TrackLite_isdeleted = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 23:
                    _backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 24:
                    // The library track id and the recording id use ReadOptionalLong, as
                    // ZalsabexTrackId does.
                    _backing__Eldelin_Broker_Api_TrackLite_librarytrackid = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 25:
                    _backing__Eldelin_Broker_Api_TrackLite_isexportsupported = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 26:
                    _backing__Eldelin_Broker_Api_TrackLite_iscorrupt = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 27:
                    _backing__Eldelin_Broker_Api_TrackLite_islive = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 28:
                    _backing__Eldelin_Broker_Api_TrackLite_loudnessrange = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 29:
                    // The import date uses ReadOptionalDateTime, so it may come back null.
                    _backing__Eldelin_Broker_Api_TrackLite_importdate = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 30:
                    // This integer is read only to move pos past it and is discarded. The custom
                    // value reader on the next line then starts at the byte after it. Cases 31 and
                    // 42 to 46 repeat this two-step read.
                    RemotingUtils.ReadInteger(r, ref pos);
                    // The shared NullDate custom value object from CustomValues is cast to
                    // ICustomValue of NullDate, and its Read decodes the value and advances pos.
                    _backing__Eldelin_Broker_Api_TrackLite_performancestartdate = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 31:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Eldelin_Broker_Api_TrackLite_performanceenddate = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 32:
                    _backing__Eldelin_Broker_Api_TrackLite_performancelocation = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 33:
                    _backing__Eldelin_Broker_Api_TrackLite_recordingid = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 34:
                    _backing__Eldelin_Broker_Api_TrackLite_format = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 35:
                    _backing__Eldelin_Broker_Api_TrackLite_fileformat = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 36:
                    // Sample rate, bit depth and channels use ReadOptionalInteger because their
                    // fields are nullable ints.
                    _backing__Eldelin_Broker_Api_TrackLite_samplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 37:
                    _backing__Eldelin_Broker_Api_TrackLite_bitdepth = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 38:
                    _backing__Eldelin_Broker_Api_TrackLite_channels = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 39:
                    _backing__Eldelin_Broker_Api_TrackLite_sectionname = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 40:
                    _backing__Eldelin_Broker_Api_TrackLite_partname = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 41:
                    // The performance is resolved and cast in the same way as the album in case 9.
                    _backing__Eldelin_Broker_Api_TrackLite_performance = (Zalsabex.Broker.Api.PerformanceLite)this._cx.GetObject(r, ref pos);
                    break;
                case 42:
                    RemotingUtils.ReadInteger(r, ref pos);
                    // The same ProfileData bool reader object serves IsFavorite, IsBanned and
                    // IsListenLater. Each read is still preceded by its own discarded integer.
                    _backing__Eldelin_Broker_Api_TrackLite_isfavorite = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<System.Boolean>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 43:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Eldelin_Broker_Api_TrackLite_isbanned = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<System.Boolean>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 44:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Eldelin_Broker_Api_TrackLite_islistenlater = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<System.Boolean>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 45:
                    RemotingUtils.ReadInteger(r, ref pos);
                    // Play info and aggregated play info share the ProfileData PlayInfo reader,
                    // after the same skipped integer.
                    _backing__Eldelin_Broker_Api_TrackLite_playinfo = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                    break;
                case 46:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                    break;
                case 47:
                    _backing__Eldelin_Broker_Api_TrackLite_debugtype = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 48:
                    // ReadLong is the non-optional reader, so TrackId always receives a number
                    // when LocalId 48 is present.
                    _backing__Eldelin_Broker_Api_TrackBase_trackid = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 49:
                    // The broker is resolved through the context, the same way as the other object
                    // references.
                    _backing__Eldelin_Broker_Api_TrackBase_broker = (Zalsabex.Broker.Api.Broker)this._cx.GetObject(r, ref pos);
                    break;
                case 50:
                    // TrackBase source is filled separately from ContentSource (LocalId 2), even
                    // though both are cast from an integer to MediaSource.
                    _backing__Eldelin_Broker_Api_TrackBase_source = ((Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos));
                    break;
                case 51:
                    // The FolderItem values use the same readers as the track fields of matching
                    // types.
                    _backing__Eldelin_Broker_Api_FolderItem_pathname = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 52:
                    _backing__Eldelin_Broker_Api_FolderItem_filesize = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 53:
                    _backing__Eldelin_Broker_Api_FolderItem_trackcount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 54:
                    _backing__Eldelin_Broker_Api_FolderItem_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 55:
                    _backing__Eldelin_Broker_Api_FolderItem_addedtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 56:
                    // The content location is the last mapped LocalId. Anything above 56 falls to
                    // the default branch.
                    _backing__Eldelin_Broker_Api_FolderItem_contentlocation = (Zalsabex.Broker.Api.ContentLocation)this._cx.GetObject(r, ref pos);
                    break;
                default:
                    // For a LocalId this class does not map, the mapping's own Skip consumes that
                    // value, so the next flex int is read from the right position rather than from
                    // the middle of the skipped value.
                    flexMap.Skip(r, ref pos);
                    break;
            }
        }

        // Changed is raised only on updates and only after the whole stream has been decoded, so
        // each handler sees every field of this update. A first population never raises it.
        if (!initial)
            FireEvent<System.Action<Zalsabex.Broker.Api.TrackLite>>(Eldelin_Broker_Api_TrackLite_ChangedEvent, On__Eldelin_Broker_Api_TrackLite_Changed);
    }

    /// <summary>
    /// No events are mapped for this type, so every event id goes to the default branch.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // For example, eid 5 throws with the message "unknown event id: 5". r and pos are
                // left untouched.
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// The event can only be subscribed through a TrackLite-typed reference. Handlers are
    /// registered on the class-wide static Event object.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.TrackLite> Zalsabex.Broker.Api.TrackLite.Changed
    {
        // Passes the shared static Event object and the handler to the base AddHandler.
        add { AddHandler(Eldelin_Broker_Api_TrackLite_ChangedEvent, value); }
        // Removal goes through the same static Event object as registration.
        remove { RemoveHandler(Eldelin_Broker_Api_TrackLite_ChangedEvent, value); }
    }
    /// <summary>
    /// Every call throws, and profileid is never examined. The listen-later state that Populate
    /// decoded is exposed instead through the IsListenLater property as ProfileData.
    /// </summary>
    bool Zalsabex.Broker.Api.ListenLaterLite.GetIsListenLater(System.Guid profileid)
    {
        throw new RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.ZalsabexTrackId
    System.Nullable<long> Zalsabex.Broker.Api.TrackLite.ZalsabexTrackId
    {
        get
        {
            // The field keeps its own name even though the property is ZalsabexTrackId. Case 1 in
            // Populate writes the same field.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_roontrackid);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.ContentSource
    Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.TrackLite.ContentSource
    {
        // Every getter in this class follows this pattern: it hands Read a lambda that selects one
        // backing field from the instance Read supplies, instead of reading the field on this
        // directly.
        get
        {
            // Returns the enum exactly as cast in Populate, including any integer with no named
            // member.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_contentsource);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsDownloadSupported
    bool Zalsabex.Broker.Api.TrackLite.IsDownloadSupported
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Title
    System.String Zalsabex.Broker.Api.TrackLite.Title
    {
        get
        {
            // This is null before the first decode of LocalId 4, and again after an update that
            // omits it.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_title);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.FilterKey
    System.String Zalsabex.Broker.Api.TrackLite.FilterKey
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_filterkey);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.SortKey
    System.String Zalsabex.Broker.Api.TrackLite.SortKey
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_sortkey);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.HasLyrics
    bool Zalsabex.Broker.Api.TrackLite.HasLyrics
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_haslyrics);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.HasLRC
    bool Zalsabex.Broker.Api.TrackLite.HasLRC
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_haslrc);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Album
    Zalsabex.Broker.Api.AlbumLite Zalsabex.Broker.Api.TrackLite.Album
    {
        get
        {
            // Returns the object the context resolved during the last decode, or null if this
            // property was not sent since the last Reset.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_album);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Tags
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TrackLite.Tags
    {
        get
        {
            // This is the same list object GetObject returned, not a copy made by this getter.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_tags);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Credits
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> Zalsabex.Broker.Api.TrackLite.Credits
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_credits);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.LengthSeconds
    System.Int32 Zalsabex.Broker.Api.TrackLite.LengthSeconds
    {
        get
        {
            // Reads 0 both for a decoded zero and for a length not sent since the last Reset.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_lengthseconds);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsPick
    bool Zalsabex.Broker.Api.TrackLite.IsPick
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_ispick);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.TrackNumber
    System.Int32 Zalsabex.Broker.Api.TrackLite.TrackNumber
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_tracknumber);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.MediaNumber
    System.Int32 Zalsabex.Broker.Api.TrackLite.MediaNumber
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_medianumber);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Popularity
    System.Nullable<Double> Zalsabex.Broker.Api.TrackLite.Popularity
    {
        get
        {
            // Null here means popularity was absent from the last decode, which the int properties
            // cannot express.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_popularity);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsPlayable
    bool Zalsabex.Broker.Api.TrackLite.IsPlayable
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isplayable);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsAvailable
    bool Zalsabex.Broker.Api.TrackLite.IsAvailable
    {
        get
        {
            // Like the other flags, this reads false when the flag was not sent since the last
            // Reset.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isavailable);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsIdentified
    bool Zalsabex.Broker.Api.TrackLite.IsIdentified
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isidentified);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsDuplicate
    bool Zalsabex.Broker.Api.TrackLite.IsDuplicate
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isduplicate);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsHidden
    bool Zalsabex.Broker.Api.TrackLite.IsHidden
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_ishidden);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsDeleted
    bool Zalsabex.Broker.Api.TrackLite.IsDeleted
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isdeleted);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.ContainsExplicitContent
    bool Zalsabex.Broker.Api.TrackLite.ContainsExplicitContent
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.LibraryTrackId
    System.Nullable<long> Zalsabex.Broker.Api.TrackLite.LibraryTrackId
    {
        get
        {
            // Null unless LocalId 24 was decoded since the last Reset.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_librarytrackid);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsExportSupported
    bool Zalsabex.Broker.Api.TrackLite.IsExportSupported
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isexportsupported);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsCorrupt
    bool Zalsabex.Broker.Api.TrackLite.IsCorrupt
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_iscorrupt);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsLive
    bool Zalsabex.Broker.Api.TrackLite.IsLive
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_islive);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.LoudnessRange
    System.Nullable<Double> Zalsabex.Broker.Api.TrackLite.LoudnessRange
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_loudnessrange);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.ImportDate
    System.Nullable<System.DateTime> Zalsabex.Broker.Api.TrackLite.ImportDate
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_importdate);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PerformanceStartDate
    Zalsabex.NullDate Zalsabex.Broker.Api.TrackLite.PerformanceStartDate
    {
        get
        {
            // Returns the value produced by the NullDate custom reader in case 30.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_performancestartdate);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PerformanceEndDate
    Zalsabex.NullDate Zalsabex.Broker.Api.TrackLite.PerformanceEndDate
    {
        get
        {
            // Returns the end date written by case 31, which is decoded separately from the start
            // date.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_performanceenddate);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PerformanceLocation
    System.String Zalsabex.Broker.Api.TrackLite.PerformanceLocation
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_performancelocation);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.RecordingId
    System.Nullable<long> Zalsabex.Broker.Api.TrackLite.RecordingId
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_recordingid);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Format
    System.String Zalsabex.Broker.Api.TrackLite.Format
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_format);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.FileFormat
    System.String Zalsabex.Broker.Api.TrackLite.FileFormat
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_fileformat);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.SampleRate
    System.Nullable<int> Zalsabex.Broker.Api.TrackLite.SampleRate
    {
        get
        {
            // Null when the sample rate was not sent since the last Reset, as with bit depth and
            // channels.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_samplerate);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.BitDepth
    System.Nullable<int> Zalsabex.Broker.Api.TrackLite.BitDepth
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_bitdepth);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Channels
    System.Nullable<int> Zalsabex.Broker.Api.TrackLite.Channels
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_channels);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.SectionName
    System.String Zalsabex.Broker.Api.TrackLite.SectionName
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_sectionname);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PartName
    System.String Zalsabex.Broker.Api.TrackLite.PartName
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_partname);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.Performance
    Zalsabex.Broker.Api.PerformanceLite Zalsabex.Broker.Api.TrackLite.Performance
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_performance);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsFavorite
    Zalsabex.Broker.Api.ProfileData<System.Boolean> Zalsabex.Broker.Api.TrackLite.IsFavorite
    {
        get
        {
            // Returns the ProfileData value as decoded, and the getter takes no profile argument.
            // Any per-profile lookup is left to the ProfileData type.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isfavorite);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsBanned
    Zalsabex.Broker.Api.ProfileData<System.Boolean> Zalsabex.Broker.Api.TrackLite.IsBanned
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_isbanned);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.IsListenLater
    Zalsabex.Broker.Api.ProfileData<System.Boolean> Zalsabex.Broker.Api.TrackLite.IsListenLater
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_islistenlater);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PlayInfo
    Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.TrackLite.PlayInfo
    {
        get
        {
            // Holds the non-aggregated play info from LocalId 45. The aggregated form below comes
            // from LocalId 46.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_playinfo);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.PlayInfoAggregated
    Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.TrackLite.PlayInfoAggregated
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackLite.DebugType
    System.String Zalsabex.Broker.Api.TrackLite.DebugType
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_TrackLite_debugtype);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackBase.TrackId
    long Zalsabex.Broker.Api.TrackBase.TrackId
    {
        get
        {
            // Returns 0 before TrackId is decoded, because the field is a non-nullable long.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackBase_trackid);
        }
    }

    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackBase.Broker
    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.TrackBase.Broker
    {
        get
        {
            // Returns the broker object the context resolved for LocalId 49.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackBase_broker);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.TrackBase.Source
    Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.TrackBase.Source
    {
        get
        {
            // Returns the TrackBase source from LocalId 50, which can differ from ContentSource
            // since each is decoded from its own LocalId.
            return Read(i => i._backing__Eldelin_Broker_Api_TrackBase_source);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.PathName
    System.String Zalsabex.Broker.Api.FolderItem.PathName
    {
        get
        {
            // The FolderItem getters read fields that only LocalIds 51 to 56 fill.
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_pathname);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.FileSize
    System.Nullable<long> Zalsabex.Broker.Api.FolderItem.FileSize
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_filesize);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.TrackCount
    System.Nullable<int> Zalsabex.Broker.Api.FolderItem.TrackCount
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_trackcount);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.ModificationTime
    System.Nullable<System.DateTime> Zalsabex.Broker.Api.FolderItem.ModificationTime
    {
        get
        {
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_modificationtime);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.AddedTime
    System.Nullable<System.DateTime> Zalsabex.Broker.Api.FolderItem.AddedTime
    {
        get
        {
            // Null when the added time was not sent since the last Reset, as with the modification
            // time.
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_addedtime);
        }
    }
    // explicit properties to avoid hiding Zalsabex.Broker.Api.FolderItem.ContentLocation
    Zalsabex.Broker.Api.ContentLocation Zalsabex.Broker.Api.FolderItem.ContentLocation
    {
        get
        {
            // Returns the content location resolved by GetObject in case 56, or null if that
            // property was not sent since the last Reset.
            return Read(i => i._backing__Eldelin_Broker_Api_FolderItem_contentlocation);
        }
    }
}
