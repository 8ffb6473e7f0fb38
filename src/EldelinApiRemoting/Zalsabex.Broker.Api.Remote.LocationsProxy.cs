/// <summary>
/// Client-side proxy for one remote locations object: it keeps a local copy of the server's
/// property values and turns interface calls into remote method calls. Populate decodes a property
/// stream from the server into the backing fields and raises Changed on updates after the first.
/// NotifyEvent decodes the location-added and location-removed pushes. Each interface method posts
/// work that serializes its argument and calls CallMethod with this object's id and a fixed method
/// id, and results come back through the caller's callback. Property getters return the backing
/// fields through Read.
/// </summary>
public class Eldelin_Broker_Api_Locations_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Locations_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Locations {
    /// <summary>
    /// Remoting context used to encode and decode objects and to send calls; the same instance is
    /// passed back out through IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Server-side id of the object this proxy stands for; every CallMethod below addresses the
    /// server with it.
    /// </summary>
    private readonly long _oid;

    internal Eldelin_Broker_Api_Locations_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the same list and Location instances as the
    /// original, and only the field references are duplicated.
    /// </summary>
    protected override Eldelin_Broker_Api_Locations_Proxy Copy() {
        Eldelin_Broker_Api_Locations_Proxy copy = (Eldelin_Broker_Api_Locations_Proxy)MemberwiseClone();
        return copy;
    }

    #region gen
    #region proxy-internal
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    /// <summary>
    /// Puts every cached property back to its default (null, or false for the flag) so that a
    /// partial update cannot leave stale values behind.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_Locations_locations = null;
        _backing__Eldelin_Broker_Api_Locations_importlocations = null;
        _backing__Eldelin_Broker_Api_Locations_isitunessupported = false;
        _backing__Eldelin_Broker_Api_Locations_itunesdefaultlibrarypath = null;
        _backing__Eldelin_Broker_Api_Locations_importlocation = null;
        _backing__Eldelin_Broker_Api_Locations_defaultignorepatterns = null;
        _backing__Eldelin_Broker_Api_Locations_storageissues = null;
    }

    /// <summary>
    /// Reads (property index, value) pairs from r, starting at pos and advancing it, until it reads
    /// an index of 0. The index selects an entry in props, and that entry's LocalId picks the
    /// field. For example, if the stream holds 3 and props[3].LocalId is 4, a string is read into
    /// the default library path. The loop then continues until it reads a 0.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            // On an update the barrier runs before Reset clears the fields; the false argument's
            // meaning is defined by the base class.
            WriteBarrier(false);
            Reset();  // don't know which props are present, so delete all of them
        }

        int loop_id;
        // Zero is the end marker, so no property can use index 0 in props.
        while ((loop_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // An index past the end of props throws IndexOutOfRangeException and stops decoding
            // partway through the update.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[loop_id];
            switch (p.LocalId) {
            case 1:
                {
                    _backing__Eldelin_Broker_Api_Locations_locations = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location>)_cx.GetObject(r, ref pos);
                    break;
                }
            case 2:
                {
                    _backing__Eldelin_Broker_Api_Locations_importlocations = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location>)_cx.GetObject(r, ref pos);
                    break;
                }
            case 3:
                {
                    _backing__Eldelin_Broker_Api_Locations_isitunessupported = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
            case 4:
                {
                    _backing__Eldelin_Broker_Api_Locations_itunesdefaultlibrarypath = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
            case 5:
                {
                    _backing__Eldelin_Broker_Api_Locations_importlocation = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                    break;
                }
            case 6:
                {
                    // The first integer is read only to move pos past it; its value is discarded.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // A fresh list sized to LENGTH is built on each update, so a reader holding
                    // the old list does not see it change.
                    int LENGTH = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Eldelin_Broker_Api_Locations_defaultignorepatterns = new System.Collections.Generic.List<string>(LENGTH);
                    for (int loop_index = 0; loop_index < LENGTH; ++loop_index) {
                        string item;
                        item = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        ((System.Collections.Generic.ICollection<string>)_backing__Eldelin_Broker_Api_Locations_defaultignorepatterns).Add(item);
                    }
                    break;
                }
            case 7:
                _backing__Eldelin_Broker_Api_Locations_storageissues = (System.Collections.Generic.IList<Zalsabex.Broker.Api.StorageIssue>)_cx.GetObject(r, ref pos);
                break;
            default:
                // Unknown local ids are still consumed through the mapping's Skip, so that pos
                // lands on the next index and the stream stays aligned.
                p.Skip(r, ref pos);
                break;
            }
        }

        // The first population fires no Changed event; only later updates notify handlers, and
        // only after all fields are filled.
        if (!initial) {
            FireEvent<System.Action<Zalsabex.Broker.Api.Locations>>(Eldelin_Broker_Api_Locations_ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// Decodes one pushed event. Ids 26 and 27 each carry a single Location, read with GetObject
    /// and passed to handlers along with this proxy. Any other id throws, leaving pos where it was.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        case 26:
            {
                Zalsabex.Broker.Api.Location arg2 = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                FireEvent<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Eldelin_Broker_Api_Locations_LocationAddedEvent, h => h(this, arg2));
                break;
            }
        case 27:
            {
                Zalsabex.Broker.Api.Location arg2 = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                FireEvent<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Eldelin_Broker_Api_Locations_LocationRemovedEvent, h => h(this, arg2));
                break;
            }
        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }
    #endregion proxy-internal

    /// <summary>
    /// The three events store handlers through the base class, keyed by the static Event objects
    /// declared at the end of the class.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.Locations> Zalsabex.Broker.Api.Locations.Changed {
        add {
            AddHandler(Eldelin_Broker_Api_Locations_ChangedEvent, value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_Locations_ChangedEvent, value);
        }
    }
    event System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.LocationAdded {
        add {
            AddHandler(Eldelin_Broker_Api_Locations_LocationAddedEvent, value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_Locations_LocationAddedEvent, value);
        }
    }
    event System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.LocationRemoved {
        add {
            AddHandler(Eldelin_Broker_Api_Locations_LocationRemovedEvent, value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_Locations_LocationRemovedEvent, value);
        }
    }
    /// <summary>
    /// Fire-and-forget: CallMethod is called without a result callback, so the caller learns of
    /// neither success nor failure.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.SetImportLocation(Zalsabex.Broker.Api.Location location) {
        // The request is built inside Post. clientcx is the caller's context, which the
        // result-bearing methods use to deliver their callbacks.
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                // The false flag is passed the same way in every method here; its meaning is
                // defined by the remoting context.
                _cx.PutObject(location, w, false);
                // 52 through 59 are the server's method ids for this interface. Renumbering any of
                // them sends the request to a different server method.
                _cx.CallMethod(_oid, 52, w.ToArray());
            }
        });
    }
    /// <summary>
    /// Sends the entry as method 53 and decodes a Location from the reply. The callback receives
    /// either that Location or the failed result, posted to clientcx rather than run on the reply
    /// thread.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.GetStorage(Zalsabex.Broker.Api.FileSystemEntry location, Base.ResultCallback<Zalsabex.Broker.Api.Location> cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(location, w, false);
                // This lambda runs when the reply arrives, after the using block may already have
                // disposed w; the payload has been copied out by ToArray.
                _cx.CallMethod(_oid, 53, w.ToArray(), result => {
                    if (result.IsSuccess) {
                        int pos = 0;
                        byte[] snack = result.Value;
                        // The reply holds a single object and decoding starts at offset 0; the
                        // returned pos is not checked against the reply's length.
                        Zalsabex.Broker.Api.Location ret = (Zalsabex.Broker.Api.Location)_cx.GetObject(snack, ref pos);
                        // With a null callback the server call still happens and its result is
                        // dropped.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Location>(ret)));
                    }
                    else {
                        // The failed result is wrapped so that its error reaches the typed
                        // callback without a value.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Location>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same flow as GetStorage, with a storage spec sent as method 54 and the resulting Location
    /// returned.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.AddOrUpdateStorage(Zalsabex.Broker.Api.StorageCreate spec, Base.ResultCallback<Zalsabex.Broker.Api.Location> cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(spec, w, false);
                _cx.CallMethod(_oid, 54, w.ToArray(), result => {
                    if (result.IsSuccess) {
                        int pos = 0;
                        byte[] snack = result.Value;
                        Zalsabex.Broker.Api.Location ret = (Zalsabex.Broker.Api.Location)_cx.GetObject(snack, ref pos);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Location>(ret)));
                    }
                    else {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Location>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Methods 55 through 59 return no value. Each passes the raw result, success or failure, to
    /// the untyped callback through clientcx.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.EditStorage(Zalsabex.Broker.Api.StorageEdit spec, Base.ResultCallback cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(spec, w, false);
                _cx.CallMethod(_oid, 55, w.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    void Zalsabex.Broker.Api.Locations.RemoveStorage(Zalsabex.Broker.Api.Location location, Base.ResultCallback cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(location, w, false);
                _cx.CallMethod(_oid, 56, w.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    void Zalsabex.Broker.Api.Locations.DisableStorage(Zalsabex.Broker.Api.Location location, Base.ResultCallback cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(location, w, false);
                _cx.CallMethod(_oid, 57, w.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    void Zalsabex.Broker.Api.Locations.EnableStorage(Zalsabex.Broker.Api.Location location, Base.ResultCallback cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(location, w, false);
                _cx.CallMethod(_oid, 58, w.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    void Zalsabex.Broker.Api.Locations.ForceScan(Zalsabex.Broker.Api.Location location, Base.ResultCallback cb_result) {
        Post(clientcx => {
            using (System.IO.MemoryStream w = new System.IO.MemoryStream()) {
                _cx.PutObject(location, w, false);
                _cx.CallMethod(_oid, 59, w.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    /// <summary>
    /// The getters return whatever the last Populate stored, so they are null before any value
    /// arrives and again after an update that omits the property.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.Locations {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_locations);
        }
    }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.ImportLocations {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_importlocations);
        }
    }
    /// <summary>
    /// False both when the server reports false and when the last update left this property out.
    /// </summary>
    bool Zalsabex.Broker.Api.Locations.IsITunesSupported {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_isitunessupported);
        }
    }
    string Zalsabex.Broker.Api.Locations.ITunesDefaultLibraryPath {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_itunesdefaultlibrarypath);
        }
    }
    Zalsabex.Broker.Api.Location Zalsabex.Broker.Api.Locations.ImportLocation {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_importlocation);
        }
    }
    /// <summary>
    /// The returned list is the one Populate built; a later update replaces the reference rather
    /// than changing this list.
    /// </summary>
    System.Collections.Generic.IList<string> Zalsabex.Broker.Api.Locations.DefaultIgnorePatterns {
        get {
            return Read(p => p._backing__Eldelin_Broker_Api_Locations_defaultignorepatterns);
        }
    }

    System.Collections.Generic.IList<Zalsabex.Broker.Api.StorageIssue> Zalsabex.Broker.Api.Locations.StorageIssues
    {
        get { return Read(p => p._backing__Eldelin_Broker_Api_Locations_storageissues); }
    }

    #region gen-properties
    /// <summary>
    /// These are static, so one key object per event is shared by all proxies; the handlers
    /// themselves are registered per instance through AddHandler.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations>> Eldelin_Broker_Api_Locations_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations>>();
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>> Eldelin_Broker_Api_Locations_LocationAddedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>();
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>> Eldelin_Broker_Api_Locations_LocationRemovedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>();

    /// <summary>
    /// Backing fields are written only by Populate and Reset and read through Read; each matches
    /// one LocalId case from 1 to 7 in Populate.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> _backing__Eldelin_Broker_Api_Locations_locations;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> _backing__Eldelin_Broker_Api_Locations_importlocations;
    private bool _backing__Eldelin_Broker_Api_Locations_isitunessupported;
    private string _backing__Eldelin_Broker_Api_Locations_itunesdefaultlibrarypath;
    private Zalsabex.Broker.Api.Location _backing__Eldelin_Broker_Api_Locations_importlocation;
    private System.Collections.Generic.IList<string> _backing__Eldelin_Broker_Api_Locations_defaultignorepatterns;
    private System.Collections.Generic.IList<Zalsabex.Broker.Api.StorageIssue> _backing__Eldelin_Broker_Api_Locations_storageissues;
    #endregion gen-properties

    #endregion gen
}
