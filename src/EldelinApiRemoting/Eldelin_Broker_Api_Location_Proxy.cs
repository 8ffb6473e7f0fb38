/*
 * Keeps a local copy of a remote Location object's properties and exposes them through explicit
 * Location interface getters, each routed through the inherited Read. Populate decodes the
 * property values from a byte buffer as key/value pairs. On a non-initial call it first runs
 * WriteBarrier(false) and Reset, so any property missing from the update ends at its default, and
 * it raises Changed once every field is read. The remoting context and object id are fixed at
 * construction and returned through IReferenceTypeProxy. NotifyEvent handles no event ids and
 * throws for every one.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Read, WriteBarrier, FireEvent, AddHandler, RemoveHandler and the overridden Copy come from the
/// SharedObject base, which takes this class itself as its first type argument.
/// </summary>
public class Eldelin_Broker_Api_Location_Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Location_Proxy, Zalsabex.Broker.RemotingThread>, 
      IReferenceTypeProxy, Location
{
    /// <summary>
    /// Static, so every proxy of this type uses this one Event instance, both for Changed
    /// add/remove and for FireEvent in Populate.
    /// </summary>
    private static Event<Action<Location>> Eldelin_Broker_Api_Location_ChangedEvent = new Event<Action<Location>>();

    /// <summary>
    /// Populate uses this context to resolve nested object references, and
    /// IReferenceTypeProxy.Context returns it.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    /// <summary>
    /// One backing field per Location property, in the same order as the LocalId cases 1 to 22 in
    /// Populate.
    /// </summary>
    private Guid _backing__Eldelin_Broker_Api_Location_locationid;
    private LocationCategory _backing__Eldelin_Broker_Api_Location_category;
    private LocationType _backing__Eldelin_Broker_Api_Location_type;
    private bool _backing__Eldelin_Broker_Api_Location_isonline;
    private string _backing__Eldelin_Broker_Api_Location_name;
    private string _backing__Eldelin_Broker_Api_Location_displayname;
    private string _backing__Eldelin_Broker_Api_Location_offlinereason;
    private bool _backing__Eldelin_Broker_Api_Location_isenabled;
    private bool _backing__Eldelin_Broker_Api_Location_supportsremove;
    private bool _backing__Eldelin_Broker_Api_Location_supportsenabledisable;
    private bool _backing__Eldelin_Broker_Api_Location_supportsforcescan;
    private bool _backing__Eldelin_Broker_Api_Location_supportsimport;
    private bool _backing__Eldelin_Broker_Api_Location_supportsrealtimewatching;
    private bool _backing__Eldelin_Broker_Api_Location_supportslocationedit;
    private bool _backing__Eldelin_Broker_Api_Location_supportsoptionsedit;
    private bool _backing__Eldelin_Broker_Api_Location_isscanning;
    private int? _backing__Eldelin_Broker_Api_Location_scannedfilecount;
    private DateTime? _backing__Eldelin_Broker_Api_Location_lastscantime;
    private int? _backing__Eldelin_Broker_Api_Location_musicfilecount;
    private ImportLocationInfo _backing__Eldelin_Broker_Api_Location_importinfo;
    private StorageConfig _backing__Eldelin_Broker_Api_Location_config;
    private string _backing__Eldelin_Broker_Api_Location_focusdisplayname;

    /// <summary>
    /// Every backing field keeps its type default until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_Location_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy, so the clone shares _cx and the ImportLocationInfo and
    /// StorageConfig objects with this instance.
    /// </summary>
    protected override Eldelin_Broker_Api_Location_Proxy Copy()
    {
        Eldelin_Broker_Api_Location_Proxy h = (Eldelin_Broker_Api_Location_Proxy)this.MemberwiseClone();
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Sets every backing field to its type default: null for strings, object references and
    /// nullable values, false for booleans. Populate calls this before an update, so the update
    /// replaces the old state instead of merging into it.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Location_locationid = default;
        _backing__Eldelin_Broker_Api_Location_category = default;
        _backing__Eldelin_Broker_Api_Location_type = default;
        _backing__Eldelin_Broker_Api_Location_isonline = default;
        _backing__Eldelin_Broker_Api_Location_name = null;
        _backing__Eldelin_Broker_Api_Location_displayname = null;
        _backing__Eldelin_Broker_Api_Location_offlinereason = null;
        _backing__Eldelin_Broker_Api_Location_isenabled = default;
        _backing__Eldelin_Broker_Api_Location_supportsremove = default;
        _backing__Eldelin_Broker_Api_Location_supportsenabledisable = default;
        _backing__Eldelin_Broker_Api_Location_supportsforcescan = default;
        _backing__Eldelin_Broker_Api_Location_supportsimport = default;
        _backing__Eldelin_Broker_Api_Location_supportsrealtimewatching = default;
        _backing__Eldelin_Broker_Api_Location_supportslocationedit = default;
        _backing__Eldelin_Broker_Api_Location_supportsoptionsedit = default;
        _backing__Eldelin_Broker_Api_Location_isscanning = default;
        _backing__Eldelin_Broker_Api_Location_scannedfilecount = default;
        _backing__Eldelin_Broker_Api_Location_lastscantime = default;
        _backing__Eldelin_Broker_Api_Location_musicfilecount = default;
        _backing__Eldelin_Broker_Api_Location_importinfo = null;
        _backing__Eldelin_Broker_Api_Location_config = null;
        _backing__Eldelin_Broker_Api_Location_focusdisplayname = null;
    }

    /// <summary>
    /// Reads key/value pairs from r starting at pos until a key of 0. pos is passed by ref, so the
    /// caller carries on from just past that terminator. Each key indexes props, and the mapping's
    /// LocalId picks the field and decoder. For example, if the next key read is 3 and
    /// props[3].LocalId is 5, a string is read into the name field. A following key of 0 ends the
    /// loop.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // This call runs before any field is cleared or overwritten in an update. On the initial
        // fill it is skipped, and the fields are left as they are.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int k;
        // Key 0 is the terminator, so it can never select a property mapping.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The key is used directly as an index, so a key at or beyond props.Length throws
            // IndexOutOfRangeException.
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_Location_locationid = RemotingUtils.ReadGuid(r, ref pos);
                break;
            case 2:
                // Enum values travel as integers and are cast without a range check, so an unknown
                // number still becomes a LocationCategory value.
                _backing__Eldelin_Broker_Api_Location_category = (LocationCategory)RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_Location_type = (LocationType)RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_Location_isonline = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_Location_name = RemotingUtils.ReadString(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_Location_displayname = RemotingUtils.ReadString(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_Location_offlinereason = RemotingUtils.ReadString(r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_Location_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_Location_supportsremove = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_Location_supportsenabledisable = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 11:
                _backing__Eldelin_Broker_Api_Location_supportsforcescan = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 12:
                _backing__Eldelin_Broker_Api_Location_supportsimport = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 13:
                _backing__Eldelin_Broker_Api_Location_supportsrealtimewatching = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 14:
                _backing__Eldelin_Broker_Api_Location_supportslocationedit = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 15:
                _backing__Eldelin_Broker_Api_Location_supportsoptionsedit = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 16:
                _backing__Eldelin_Broker_Api_Location_isscanning = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 17:
                // The optional readers return null for an absent value, which keeps the nullable
                // fields apart from a real count of 0.
                _backing__Eldelin_Broker_Api_Location_scannedfilecount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 18:
                _backing__Eldelin_Broker_Api_Location_lastscantime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                break;
            case 19:
                _backing__Eldelin_Broker_Api_Location_musicfilecount = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 20:
                // Nested objects are resolved through the context rather than read inline. A
                // result of the wrong type throws InvalidCastException, while a null result passes
                // the cast.
                _backing__Eldelin_Broker_Api_Location_importinfo = (ImportLocationInfo)_cx.GetObject(r, ref pos);
                break;
            case 21:
                _backing__Eldelin_Broker_Api_Location_config = (StorageConfig)_cx.GetObject(r, ref pos);
                break;
            case 22:
                _backing__Eldelin_Broker_Api_Location_focusdisplayname = RemotingUtils.ReadString(r, ref pos);
                break;
            // An unrecognised LocalId still has to be consumed. Skip moves pos past its value, so
            // the next read lands on the next key instead of on leftover value bytes.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        // Changed fires only for updates, and only after every field has been written, so handlers
        // read the complete new state. The initial fill raises nothing.
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_Location_ChangedEvent, h => h((Location)this));
        }
    }

    /// <summary>
    /// Location defines no remote events, so every eid throws MissingEventException with the id in
    /// its message, and r and pos are left untouched.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        default:
            throw new MissingEventException("unknown event id: " + eid);

        }
    }

    /// <summary>
    /// Handlers are stored in the static event object, the same one Populate fires after each
    /// update.
    /// </summary>
    event Action<Location> Location.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_Location_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_Location_ChangedEvent, value); }
    }

    /// <summary>
    /// Each getter returns its backing field through the inherited Read, passing a lambda that
    /// picks the field from self. The value is whatever the last Populate or Reset left.
    /// </summary>
    Guid Location.LocationId
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_locationid); }
    }

    LocationCategory Location.Category
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_category); }
    }

    LocationType Location.Type
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_type); }
    }

    bool Location.IsOnline
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_isonline); }
    }

    string Location.Name
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_name); }
    }

    string Location.DisplayName
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_displayname); }
    }

    string Location.OfflineReason
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_offlinereason); }
    }

    bool Location.IsEnabled
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_isenabled); }
    }

    bool Location.SupportsRemove
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsremove); }
    }

    bool Location.SupportsEnableDisable
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsenabledisable); }
    }

    bool Location.SupportsForceScan
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsforcescan); }
    }

    bool Location.SupportsImport
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsimport); }
    }

    bool Location.SupportsRealTimeWatching
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsrealtimewatching); }
    }

    bool Location.SupportsLocationEdit
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportslocationedit); }
    }

    bool Location.SupportsOptionsEdit
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_supportsoptionsedit); }
    }

    bool Location.IsScanning
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_isscanning); }
    }

    /// <summary>
    /// Null after Reset, before the first Populate, or when the update sent no value for it.
    /// </summary>
    int? Location.ScannedFileCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_scannedfilecount); }
    }

    DateTime? Location.LastScanTime
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_lastscantime); }
    }

    int? Location.MusicFileCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_musicfilecount); }
    }

    /// <summary>
    /// These two properties hold objects that _cx.GetObject resolved during Populate, not values
    /// decoded inline.
    /// </summary>
    ImportLocationInfo Location.ImportInfo
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_importinfo); }
    }

    StorageConfig Location.Config
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_config); }
    }

    /// <summary>
    /// Read from key LocalId 22, the last case in Populate. Like every other field, it falls back
    /// to null when an update leaves it out.
    /// </summary>
    string Location.FocusDisplayName
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_Location_focusdisplayname); }
    }
}
