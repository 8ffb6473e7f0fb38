/// <summary>
/// Mirrors a remote search-results object, named by a remoting context and a numeric object id, on
/// the client side. Eleven list-valued properties are cached in backing fields that Populate fills
/// by decoding numbered property records from a byte buffer. Each interface getter hands its field
/// back through the base class's Read. On an update, as opposed to the initial load, Populate calls
/// WriteBarrier, clears every field, decodes, then raises Changed. Dispose sends one remote call
/// with an empty argument payload.
/// </summary>
public class Eldelin_Broker_Api_SearchResults_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SearchResults_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SearchResults, System.IDisposable {
    /// <summary>
    /// Used by Populate to decode each nested list value, and by Dispose to send the remote call.
    /// It is also exposed through IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Each backing field stays null until Populate decodes its property. Reset sets all of them
    /// back to null.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite> _backing__Eldelin_Broker_Api_SearchResults_labels;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> _backing__Eldelin_Broker_Api_SearchResults_genres;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_SearchResults_mainperformers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_SearchResults_performers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_SearchResults_production;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_SearchResults_composers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_SearchResults_playlists;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_SearchResults_albums;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite> _backing__Eldelin_Broker_Api_SearchResults_tracks;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite> _backing__Eldelin_Broker_Api_SearchResults_works;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag> _backing__Eldelin_Broker_Api_SearchResults_tags;

    /// <summary>
    /// Only the context and object id are set here; every list field stays null until Populate
    /// runs.
    /// </summary>
    internal Eldelin_Broker_Api_SearchResults_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares this instance's context, object id and the
    /// same list references.
    /// </summary>
    protected override Eldelin_Broker_Api_SearchResults_Proxy Copy() {
        Eldelin_Broker_Api_SearchResults_Proxy h = (Eldelin_Broker_Api_SearchResults_Proxy)(object)base.MemberwiseClone();
        return h;
    }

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
    /// Called from Populate only on an update. Clearing first means a property missing from the
    /// update reads as null afterwards instead of keeping its previous list.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_SearchResults_labels = null;
        _backing__Eldelin_Broker_Api_SearchResults_genres = null;
        _backing__Eldelin_Broker_Api_SearchResults_mainperformers = null;
        _backing__Eldelin_Broker_Api_SearchResults_performers = null;
        _backing__Eldelin_Broker_Api_SearchResults_production = null;
        _backing__Eldelin_Broker_Api_SearchResults_composers = null;
        _backing__Eldelin_Broker_Api_SearchResults_playlists = null;
        _backing__Eldelin_Broker_Api_SearchResults_albums = null;
        _backing__Eldelin_Broker_Api_SearchResults_tracks = null;
        _backing__Eldelin_Broker_Api_SearchResults_works = null;
        _backing__Eldelin_Broker_Api_SearchResults_tags = null;
    }

    /// <summary>
    /// Reads records until a key of 0. Each nonzero key indexes props, and that mapping's LocalId
    /// picks the field. For example, keys 9 then 0 set only the tracks list. pos is passed by ref,
    /// so the caller continues just past the terminating 0.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On an update, WriteBarrier(false) is called before the fields are cleared and refilled.
        // The initial load skips both steps.
        if (!initial) {
            base.WriteBarrier(false);
            Reset();
        }
        int k;
        // ReadFlexInt advances pos past the key. A nonzero key must be a valid index into props,
        // or the array access throws.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            // LocalId values 1 to 11 each map to one backing field in declaration order, from
            // labels to tags.
            switch (p.LocalId) {
                case 1:
                    // GetObject reads the value at pos and advances it. A null result stays null,
                    // and an object of another type makes the cast throw InvalidCastException.
                    _backing__Eldelin_Broker_Api_SearchResults_labels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_SearchResults_genres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_SearchResults_mainperformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_SearchResults_performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_SearchResults_production = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_SearchResults_composers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_SearchResults_playlists = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_SearchResults_albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_SearchResults_tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_SearchResults_works = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)(object)_cx.GetObject(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_SearchResults_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag>)(object)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // A mapping with an unrecognised LocalId still has its value consumed by Skip,
                    // so pos stays aligned with the next key.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only for updates, once every record has been decoded, with this proxy
        // as the argument. The initial load raises nothing.
        if (!initial) {
            base.FireEvent<System.Action<Zalsabex.Broker.Api.SearchResults>>(Eldelin_Broker_Api_SearchResults_ChangedEvent, h => h.Invoke(this));
        }
    }

    /// <summary>
    /// No event id is handled here: every eid, whatever its value, throws MissingEventException
    /// with the id in its message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Handlers are added and removed through the base class under the static event key, which is
    /// the same key FireEvent uses in Populate.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.SearchResults> Zalsabex.Broker.Api.SearchResults.Changed {
        add {
            base.AddHandler<System.Action<Zalsabex.Broker.Api.SearchResults>>(Eldelin_Broker_Api_SearchResults_ChangedEvent, value);
        }
        remove {
            base.RemoveHandler<System.Action<Zalsabex.Broker.Api.SearchResults>>(Eldelin_Broker_Api_SearchResults_ChangedEvent, value);
        }
    }

    /// <summary>
    /// The remote call is handed to Post rather than made inline. It sends method number 775 for
    /// this object id, and its argument bytes come from an empty MemoryStream, so the array is
    /// empty.
    /// </summary>
    void System.IDisposable.Dispose() {
        Post(clientcx => {
            using (System.IO.MemoryStream args = new System.IO.MemoryStream()) {
                _cx.CallMethod(_oid, 775, args.ToArray());
            }
        });
    }

    /// <summary>
    /// Each getter passes the base class a selector over the instance and returns the field it
    /// selects. The result is null if the property was never decoded or an update cleared it.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite> Zalsabex.Broker.Api.SearchResults.Labels {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_labels);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> Zalsabex.Broker.Api.SearchResults.Genres {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>>(self => self._backing__Eldelin_Broker_Api_SearchResults_genres);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.SearchResults.MainPerformers {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_mainperformers);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.SearchResults.Performers {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_performers);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.SearchResults.Production {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_production);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.SearchResults.Composers {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_composers);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> Zalsabex.Broker.Api.SearchResults.Playlists {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(self => self._backing__Eldelin_Broker_Api_SearchResults_playlists);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.SearchResults.Albums {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_albums);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite> Zalsabex.Broker.Api.SearchResults.Tracks {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_tracks);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite> Zalsabex.Broker.Api.SearchResults.Works {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>>(self => self._backing__Eldelin_Broker_Api_SearchResults_works);
        }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag> Zalsabex.Broker.Api.SearchResults.Tags {
        get {
            return base.Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag>>(self => self._backing__Eldelin_Broker_Api_SearchResults_tags);
        }
    }

    /// <summary>
    /// One static key object shared by every instance; the Changed add and remove accessors and
    /// FireEvent all refer to it.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.SearchResults>> Eldelin_Broker_Api_SearchResults_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.SearchResults>>();
}
