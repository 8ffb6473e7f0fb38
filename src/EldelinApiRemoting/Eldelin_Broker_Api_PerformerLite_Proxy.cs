/*
 * Keeps a local snapshot of a remote performer's properties and exposes it through the
 * PerformerLite, PerformerBase, FavoriteLite and ListenLaterLite interfaces. Populate decodes a
 * byte buffer of key and value pairs, ended by a zero key. It maps each key through a
 * PropertyMapping table to a local id and stores the decoded value in the matching field. On an
 * update, as opposed to the first fill, it clears every field through Reset before decoding and
 * raises Changed afterwards. Each interface property then returns its field through Read, and the
 * value-returning GetIsListenLater and incoming remote events are refused with exceptions.
 */
using System;
using System.Linq;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex;

/// <summary>
/// Most interface members are implemented explicitly, so callers reach them only through an
/// interface reference; the remoting context and object id it was created with identify the remote
/// object for the IReferenceTypeProxy side.
/// </summary>
public class Eldelin_Broker_Api_PerformerLite_Proxy : SharedObject<Eldelin_Broker_Api_PerformerLite_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, PerformerLite, PerformerBase, FavoriteLite, ListenLaterLite
{
    /// <summary>
    /// Used by Populate to resolve nested reference-typed values such as tags, images and the
    /// broker, and returned as IReferenceTypeProxy.Context; it stays unchanged for the proxy's
    /// life.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Returned as IReferenceTypeProxy.ObjectId; like the context, Reset never clears it.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// The nullable fields hold null until a Populate pass sets them, and can also hold null
    /// afterwards when the optional read for them returns none.
    /// </summary>
    private long? _zalsabexPerformerId;
    private string _name;
    private LocalizedTextLookup _localizedName;
    private string _description;
    private PerformerType _type;
    private string _sortKey;
    private string _filterKey;
    private string _lastFirstName;
    private string _lastFirstSortKey;
    private bool _isExportSupported;
    private bool _isComposerExportSupported;
    private DataList<TagLite> _performerTags;
    private DataList<TagLite> _composerTags;
    private Image _avatar;
    private int? _avatarCount;
    private Image _photo;
    private int? _photoCount;
    private bool _hasLegacyImage;
    private int? _mainPerformerAlbumCount;
    private int? _mainPerformerAlbumCountIncludingHidden;
    private int? _workCount;
    private double? _performerPopularity;
    private double? _composerPopularity;
    private double? _classicalness;
    private double? _composerness;
    private double? _conductorness;
    private double? _ensembleness;
    private double? _producerness;
    private double? _performerness;
    private double? _albumArtistness;
    private bool _isClassicalComposer;
    private bool _isPerformerInteresting;
    private bool _isProductionInteresting;
    private bool _isComposerInteresting;
    private bool _isIdentified;
    private bool _isVariousArtists;
    private bool _isUnknownComposer;
    private bool _isNameOnly;
    private string _birthPlace;
    private string _deathPlace;
    private NullDate _birthDate;
    private NullDate _deathDate;
    /// <summary>
    /// The profile-scoped fields below are decoded by custom value codecs rather than plain reads,
    /// and each is preceded on the wire by an extra integer.
    /// </summary>
    private ProfileData<bool> _isFavorite;
    private ProfileData<bool> _isBanned;
    private ProfileData<bool> _isListenLater;
    private ProfileData<bool> _isDiscoveryStripHidden;
    private ProfileData<PlayInfo> _playInfo;
    private ProfileData<int> _favoriteCount;
    private long _performerId;
    private Zalsabex.Broker.Api.Broker _broker;
    private MediaSource _source;

    /// <summary>
    /// Only the context and id are stored here; every other field keeps its default until the first
    /// Populate call fills it.
    /// </summary>
    internal Eldelin_Broker_Api_PerformerLite_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so reference fields such as the tag lists, images and
    /// broker point to the same objects in the copy and the original.
    /// </summary>
    protected override Eldelin_Broker_Api_PerformerLite_Proxy Copy()
    {
        return (Eldelin_Broker_Api_PerformerLite_Proxy)MemberwiseClone();
    }

    IRemotingContext IReferenceTypeProxy.Context => _cx;

    long IReferenceTypeProxy.ObjectId => _oid;

    /// <summary>
    /// Sets every field except the context and id back to its default. Populate depends on this to
    /// replace the whole snapshot on an update, so a field added to the class but left out here
    /// would keep a stale value when an update omits it.
    /// </summary>
    internal void Reset()
    {
        _zalsabexPerformerId = null;
        _name = null;
        _localizedName = null;
        _description = null;
        _type = default(PerformerType);
        _sortKey = null;
        _filterKey = null;
        _lastFirstName = null;
        _lastFirstSortKey = null;
        _isExportSupported = false;
        _isComposerExportSupported = false;
        _performerTags = null;
        _composerTags = null;
        _avatar = null;
        _avatarCount = null;
        _photo = null;
        _photoCount = null;
        _hasLegacyImage = false;
        _mainPerformerAlbumCount = null;
        _mainPerformerAlbumCountIncludingHidden = null;
        _workCount = null;
        _performerPopularity = null;
        _composerPopularity = null;
        _classicalness = null;
        _composerness = null;
        _conductorness = null;
        _ensembleness = null;
        _producerness = null;
        _performerness = null;
        _albumArtistness = null;
        _isClassicalComposer = false;
        _isPerformerInteresting = false;
        _isProductionInteresting = false;
        _isComposerInteresting = false;
        _isIdentified = false;
        _isVariousArtists = false;
        _isUnknownComposer = false;
        _isNameOnly = false;
        _birthPlace = null;
        _deathPlace = null;
        _birthDate = null;
        _deathDate = null;
        _isFavorite = null;
        _isBanned = null;
        _isListenLater = null;
        _isDiscoveryStripHidden = null;
        _playInfo = null;
        _favoriteCount = null;
        _performerId = 0L;
        _broker = null;
        _source = default(MediaSource);
    }

    /// <summary>
    /// Reads key and value pairs from the buffer, starting at pos and advancing it past every byte
    /// consumed, so the caller can keep reading after the terminating zero key. A key is an index
    /// into props, and that entry's LocalId picks the field. For example, a key whose mapping has
    /// LocalId 2 makes the next value be read as a string into _name. A key at or beyond
    /// props.Length throws before any value for it is read.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // When initial is false, the proxy already holds data and this call is an update that
        // replaces it.
        if (!initial)
        {
            // Runs before Reset, so the barrier comes before any field of this update is cleared
            // or written.
            WriteBarrier(false);
            Reset();
        }
        int k;
        // A zero key ends the loop, so zero can never name a property and props[0] is never used.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The mapping separates the wire key from the local id, so the keys a sender uses need
            // not match the case numbers below.
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    _zalsabexPerformerId = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 2:
                    _name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    // Reference-typed values come from the context and are cast directly; an
                    // object of another type at this slot throws InvalidCastException.
                    _localizedName = (LocalizedTextLookup)_cx.GetObject(r, ref pos);
                    break;
                case 4:
                    _description = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    // The integer is cast to the enum without a range check, so a value with no
                    // named member is kept as it is.
                    _type = (PerformerType)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6:
                    _sortKey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    _filterKey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    _lastFirstName = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9:
                    _lastFirstSortKey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 10:
                    _isExportSupported = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    _isComposerExportSupported = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12:
                    _performerTags = (DataList<TagLite>)_cx.GetObject(r, ref pos);
                    break;
                case 13:
                    _composerTags = (DataList<TagLite>)_cx.GetObject(r, ref pos);
                    break;
                case 14:
                    _avatar = (Image)_cx.GetObject(r, ref pos);
                    break;
                case 15:
                    _avatarCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 16:
                    _photo = (Image)_cx.GetObject(r, ref pos);
                    break;
                case 17:
                    _photoCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 18:
                    _hasLegacyImage = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 19:
                    _mainPerformerAlbumCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 20:
                    _mainPerformerAlbumCountIncludingHidden = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 21:
                    _workCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 22:
                    _performerPopularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 23:
                    _composerPopularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 24:
                    _classicalness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 25:
                    _composerness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 26:
                    _conductorness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 27:
                    _ensembleness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 28:
                    _producerness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 29:
                    _performerness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 30:
                    _albumArtistness = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 31:
                    _isClassicalComposer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 32:
                    _isPerformerInteresting = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 33:
                    _isProductionInteresting = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 34:
                    _isComposerInteresting = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 35:
                    _isIdentified = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 36:
                    _isVariousArtists = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 37:
                    _isUnknownComposer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 38:
                    _isNameOnly = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 39:
                    _birthPlace = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 40:
                    _deathPlace = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 41:
                    // This leading integer is read and thrown away; it must still be read before
                    // the codec so pos lines up with the NullDate bytes, and the same holds for
                    // every codec case below.
                    RemotingUtils.ReadInteger(r, ref pos);
                    _birthDate = ((ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 42:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _deathDate = ((ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 43:
                    RemotingUtils.ReadInteger(r, ref pos);
                    // Favorite, banned, listen-later and discovery-strip flags all share the one
                    // ProfileData<bool> codec.
                    _isFavorite = ((ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 44:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _isBanned = ((ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 45:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _isListenLater = ((ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                case 46:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _playInfo = ((ICustomValue<ProfileData<PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).Read(r, ref pos);
                    break;
                case 47:
                    RemotingUtils.ReadInteger(r, ref pos);
                    _favoriteCount = ((ICustomValue<ProfileData<int>>)CustomValues.Eldelin_Broker_Api_ProfileData_int_CustomValue).Read(r, ref pos);
                    break;
                case 48:
                    // Unlike the optional ZalsabexPerformerId, this id is read as a plain long,
                    // and Reset returns it to 0.
                    _performerId = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 49:
                    // The broker arrives as an object reference through the context, like tags and
                    // images.
                    _broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                    break;
                case 50:
                    // Read as an integer and cast unchecked, as with the performer type.
                    _source = (MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 51:
                    RemotingUtils.ReadInteger(r, ref pos);
                    // Local id 51 sits after the broker and source ids even though its field is
                    // declared with the other profile flags; the order of cases has no effect,
                    // because each id selects its own branch.
                    _isDiscoveryStripHidden = ((ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
                    break;
                // A local id with no case is consumed by the mapping's own Skip, so a property
                // this class has no field for does not shift the pairs that follow.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // The event fires only after the whole update is decoded, so handlers see the complete new
        // snapshot; the first fill raises nothing.
        if (!initial)
        {
            FireEvent<System.Action<PerformerLite>>(ChangedEvent, NotifyChanged);
        }
    }

    /// <summary>
    /// This proxy type declares no remote events, so any event id throws MissingEventException
    /// naming that id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    /// <summary>
    /// Every property below returns its field through Read with a selector; none of them does any
    /// fetching or decoding of its own.
    /// </summary>
    long? PerformerLite.ZalsabexPerformerId => Read<long?>(h => h._zalsabexPerformerId);

    string PerformerLite.Name => Read<string>(h => h._name);

    LocalizedTextLookup PerformerLite.LocalizedName => Read<LocalizedTextLookup>(h => h._localizedName);

    /// <summary>
    /// The only property declared public, so it can be read straight from the class type without
    /// casting to an interface.
    /// </summary>
    public string Description => Read<string>(h => h._description);

    PerformerType PerformerLite.Type => Read<PerformerType>(h => h._type);

    string PerformerLite.SortKey => Read<string>(h => h._sortKey);

    string PerformerLite.FilterKey => Read<string>(h => h._filterKey);

    string PerformerLite.LastFirstName => Read<string>(h => h._lastFirstName);

    string PerformerLite.LastFirstSortKey => Read<string>(h => h._lastFirstSortKey);

    bool PerformerLite.IsExportSupported => Read<bool>(h => h._isExportSupported);

    bool PerformerLite.IsComposerExportSupported => Read<bool>(h => h._isComposerExportSupported);

    DataList<TagLite> PerformerLite.PerformerTags => Read<DataList<TagLite>>(h => h._performerTags);

    DataList<TagLite> PerformerLite.ComposerTags => Read<DataList<TagLite>>(h => h._composerTags);

    Image PerformerLite.Avatar => Read<Image>(h => h._avatar);

    int? PerformerLite.AvatarCount => Read<int?>(h => h._avatarCount);

    Image PerformerLite.Photo => Read<Image>(h => h._photo);

    int? PerformerLite.PhotoCount => Read<int?>(h => h._photoCount);

    bool PerformerLite.HasLegacyImage => Read<bool>(h => h._hasLegacyImage);

    int? PerformerLite.MainPerformerAlbumCount => Read<int?>(h => h._mainPerformerAlbumCount);

    int? PerformerLite.MainPerformerAlbumCountIncludingHidden => Read<int?>(h => h._mainPerformerAlbumCountIncludingHidden);

    int? PerformerLite.WorkCount => Read<int?>(h => h._workCount);

    double? PerformerLite.PerformerPopularity => Read<double?>(h => h._performerPopularity);

    double? PerformerLite.ComposerPopularity => Read<double?>(h => h._composerPopularity);

    double? PerformerLite.Classicalness => Read<double?>(h => h._classicalness);

    double? PerformerLite.Composerness => Read<double?>(h => h._composerness);

    double? PerformerLite.Conductorness => Read<double?>(h => h._conductorness);

    double? PerformerLite.Ensembleness => Read<double?>(h => h._ensembleness);

    double? PerformerLite.Producerness => Read<double?>(h => h._producerness);

    double? PerformerLite.Performerness => Read<double?>(h => h._performerness);

    double? PerformerLite.AlbumArtistness => Read<double?>(h => h._albumArtistness);

    bool PerformerLite.IsClassicalComposer => Read<bool>(h => h._isClassicalComposer);

    bool PerformerLite.IsPerformerInteresting => Read<bool>(h => h._isPerformerInteresting);

    bool PerformerLite.IsProductionInteresting => Read<bool>(h => h._isProductionInteresting);

    bool PerformerLite.IsComposerInteresting => Read<bool>(h => h._isComposerInteresting);

    bool PerformerLite.IsIdentified => Read<bool>(h => h._isIdentified);

    bool PerformerLite.IsVariousArtists => Read<bool>(h => h._isVariousArtists);

    bool PerformerLite.IsUnknownComposer => Read<bool>(h => h._isUnknownComposer);

    bool PerformerLite.IsNameOnly => Read<bool>(h => h._isNameOnly);

    string PerformerLite.BirthPlace => Read<string>(h => h._birthPlace);

    string PerformerLite.DeathPlace => Read<string>(h => h._deathPlace);

    /// <summary>
    /// Dates come from the NullDate codec cases and can be null before they are populated or after
    /// a Reset.
    /// </summary>
    NullDate PerformerLite.BirthDate => Read<NullDate>(h => h._birthDate);

    NullDate PerformerLite.DeathDate => Read<NullDate>(h => h._deathDate);

    /// <summary>
    /// These profile-scoped values are the ones decoded through custom codecs in Populate.
    /// </summary>
    ProfileData<bool> PerformerLite.IsFavorite => Read<ProfileData<bool>>(h => h._isFavorite);

    ProfileData<bool> PerformerLite.IsBanned => Read<ProfileData<bool>>(h => h._isBanned);

    ProfileData<bool> PerformerLite.IsListenLater => Read<ProfileData<bool>>(h => h._isListenLater);

    ProfileData<bool> PerformerLite.IsDiscoveryStripHidden => Read<ProfileData<bool>>(h => h._isDiscoveryStripHidden);

    ProfileData<PlayInfo> PerformerLite.PlayInfo => Read<ProfileData<PlayInfo>>(h => h._playInfo);

    ProfileData<int> PerformerLite.FavoriteCount => Read<ProfileData<int>>(h => h._favoriteCount);

    /// <summary>
    /// The PerformerBase members come from local ids 48 to 50.
    /// </summary>
    long PerformerBase.PerformerId => Read<long>(h => h._performerId);

    Zalsabex.Broker.Api.Broker PerformerBase.Broker => Read<Zalsabex.Broker.Api.Broker>(h => h._broker);

    MediaSource PerformerBase.Source => Read<MediaSource>(h => h._source);

    /// <summary>
    /// Subscriptions go through AddHandler and RemoveHandler with the shared ChangedEvent
    /// descriptor, and Populate raises it after each update.
    /// </summary>
    event System.Action<PerformerLite> PerformerLite.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Static, so one descriptor serves every proxy instance; it is passed with each handler to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Event<System.Action<PerformerLite>> ChangedEvent = new Event<System.Action<PerformerLite>>();

    /// <summary>
    /// Given to FireEvent in Populate as the callback that hands this proxy to a subscribed
    /// handler.
    /// </summary>
    void NotifyChanged(System.Action<PerformerLite> h)
    {
        h.Invoke(this);
    }

    /// <summary>
    /// Throws for every profile id; synchronous calls that return values are refused, and
    /// listen-later state is exposed only through the IsListenLater property of the snapshot.
    /// </summary>
    bool ListenLaterLite.GetIsListenLater(Guid profileid)
    {
        throw new Zalsabex.Broker.Remoting.RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
    }
}
