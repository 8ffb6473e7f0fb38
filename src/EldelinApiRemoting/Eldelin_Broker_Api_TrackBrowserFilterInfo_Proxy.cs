/// <summary>
/// Holds a local snapshot of one remote object's filter statistics, identified by a remoting
/// context and an object id, and serves them through the TrackBrowserFilterInfo interface. Populate
/// decodes a byte stream of property entries into private backing fields: scalars are read
/// directly, and nested lists and browsers are resolved through the context. When a snapshot is
/// refreshed rather than first filled, Populate calls WriteBarrier and then Reset before decoding,
/// so any property left out of the new stream drops back to its default. Every interface getter
/// reads its field through the base class Read helper rather than touching the field directly. Copy
/// makes a shallow clone for the SharedObject base, and NotifyEvent rejects every event id because
/// this type handles none.
/// </summary>
public class Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.TrackBrowserFilterInfo
{
    /// <summary>
    /// Resolves nested object references while Populate decodes a stream, and is exposed as
    /// IReferenceTypeProxy.Context; it is set once in the constructor and never changed.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object this proxy mirrors; it is returned unchanged as
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Each backing field below starts at its C# default, is written only by Populate, and is
    /// cleared again by Reset.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrary;
    /// <summary>
    /// Counters read with ReadInteger; each stays 0 until a stream entry with the matching LocalId
    /// (2 to 11) arrives.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_iscompleteperformancecount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotcompleteperformancecount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrarycount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotinlibrarycount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isplayedcount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotplayedcount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isfavoritecount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotfavoritecount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_islivecount;
    private int _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotlivecount;
    /// <summary>
    /// Histogram lists and browsers come from _cx.GetObject and are held by reference, so they stay
    /// null until the stream supplies them.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_qualities;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_sources;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genres;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genreobjects;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_roles;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_labels;
    private Zalsabex.Broker.Api.WorkHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_works;
    private Zalsabex.Broker.Api.PerformerHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_composers;
    private Zalsabex.Broker.Api.PerformerHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_conductors;
    private Zalsabex.Broker.Api.PerformerHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_producers;
    private Zalsabex.Broker.Api.PerformerHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_ensembles;
    private Zalsabex.Broker.Api.PerformerHistogramBrowser _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_performers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_periods;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_instrumentations;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_forms;

    /// <summary>
    /// Stores only the context and id; every property field keeps its default until the first
    /// Populate call, which is why an initial Populate can skip Reset.
    /// </summary>
    internal Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow: the clone gets its own copies of the bool and int fields but
    /// shares the same context, id, lists and browser objects with this instance.
    /// </summary>
    protected override Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy Copy()
    {
        Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy h = (Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy)MemberwiseClone();
        return h;
    }

    /// <summary>
    /// Explicit interface members, reachable only through an IReferenceTypeProxy reference, return
    /// the values fixed at construction.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;

    /// <summary>
    /// Returns every property field to its default (false, 0 or null) but keeps _cx and _oid, so
    /// the proxy still refers to the same remote object afterwards.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrary = false;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_iscompleteperformancecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotcompleteperformancecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrarycount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotinlibrarycount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isplayedcount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotplayedcount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isfavoritecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotfavoritecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_islivecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotlivecount = 0;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_qualities = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_sources = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genres = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genreobjects = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_roles = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_labels = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_works = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_composers = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_conductors = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_producers = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_ensembles = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_performers = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_periods = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_instrumentations = null;
        _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_forms = null;
    }

    /// <summary>
    /// Reads entries from r starting at pos, advancing pos past each one, until it meets an index
    /// of 0; pos is then left just after that terminator. Each nonzero index selects a
    /// PropertyMapping from props, and the mapping's LocalId picks the field. For example, an index
    /// whose mapping has LocalId 2, followed by an integer 42 and then a 0, sets the
    /// complete-performance count to 42 and returns.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On a refresh, WriteBarrier runs before any field changes, and Reset then clears the old
        // values, so a property absent from this stream ends up at its default rather than keeping
        // its previous value.
        if(!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        while(true)
        {
            // Index 0 ends the stream, so props[0] is never read; any other index is used directly
            // as an array subscript, and one outside props' bounds throws
            // IndexOutOfRangeException.
            int i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos);
            if(i == 0)
            {
                return ;
            }
            // The mapping sits between the wire index and the field, so the numbering in the
            // stream does not have to match the LocalId values this switch uses.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[i];
            switch(p.LocalId)
            {
            // LocalIds 1 to 11 are scalar values read inline from r; each read moves pos past the
            // bytes it consumed.
            case 1:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrary = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            }
            case 2:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_iscompleteperformancecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 3:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotcompleteperformancecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 4:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrarycount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 5:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotinlibrarycount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 6:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isplayedcount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 7:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotplayedcount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 8:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isfavoritecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 9:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotfavoritecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 10:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_islivecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 11:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotlivecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
            case 12:
            {
                // LocalIds 12 to 26 are objects decoded by the context and cast to the field's
                // type; if the decoded object has a different type, the cast throws
                // InvalidCastException and decoding stops with pos partway through the stream.
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_qualities = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 13:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_sources = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 14:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 15:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genreobjects = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 16:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_roles = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 17:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_labels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 18:
            {
                // Works is the only property held as a WorkHistogramBrowser; LocalIds 19 to 23
                // below all use PerformerHistogramBrowser.
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_works = (Zalsabex.Broker.Api.WorkHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 19:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_composers = (Zalsabex.Broker.Api.PerformerHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 20:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_conductors = (Zalsabex.Broker.Api.PerformerHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 21:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_producers = (Zalsabex.Broker.Api.PerformerHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 22:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_ensembles = (Zalsabex.Broker.Api.PerformerHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 23:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_performers = (Zalsabex.Broker.Api.PerformerHistogramBrowser)_cx.GetObject(r, ref pos);
                break;
            }
            case 24:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_periods = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 25:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_instrumentations = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            case 26:
            {
                _backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_forms = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)_cx.GetObject(r, ref pos);
                break;
            }
            default:
            {
                // A LocalId this switch does not recognise is still consumed: Skip advances pos
                // past its value, so the next ReadFlexInt starts on an index instead of in the
                // middle of an unknown value.
                p.Skip(r, ref pos);
                break;
            }
            }
        }
    }

    /// <summary>
    /// This type declares no events, so every event id reaches the default branch and throws
    /// MissingEventException with the id in its message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {
        default:
        {
            // The exception is thrown before anything is read, so pos is left where the caller
            // passed it.
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
        }
    }

    /// <summary>
    /// Every getter passes a lambda that receives the instance as self to the base Read helper and
    /// returns the last value Populate stored, or the default if no entry for that property has
    /// arrived since the last Reset.
    /// </summary>
    bool Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsInLibrary => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrary);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsCompletePerformanceCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_iscompleteperformancecount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsNotCompletePerformanceCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotcompleteperformancecount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsInLibraryCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isinlibrarycount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsNotInLibraryCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotinlibrarycount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsPlayedCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isplayedcount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsNotPlayedCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotplayedcount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsFavoriteCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isfavoritecount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsNotFavoriteCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotfavoritecount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsLiveCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_islivecount);
    int Zalsabex.Broker.Api.TrackBrowserFilterInfo.IsNotLiveCount => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_isnotlivecount);
    /// <summary>
    /// The list getters return the stored reference itself, not a copy, so the caller and this
    /// proxy share the same DataList object.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Qualities => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_qualities);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Sources => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_sources);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Genres => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genres);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.GenreObjects => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_genreobjects);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Roles => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_roles);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Labels => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_labels);
    /// <summary>
    /// Returns null when the most recent Populate supplied no works entry, because Reset cleared
    /// the field on that refresh.
    /// </summary>
    Zalsabex.Broker.Api.WorkHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Works => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_works);
    /// <summary>
    /// All five performer-browser getters return the stored reference, or null when the current
    /// snapshot omitted that role.
    /// </summary>
    Zalsabex.Broker.Api.PerformerHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Composers => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_composers);
    Zalsabex.Broker.Api.PerformerHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Conductors => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_conductors);
    Zalsabex.Broker.Api.PerformerHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Producers => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_producers);
    Zalsabex.Broker.Api.PerformerHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Ensembles => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_ensembles);
    Zalsabex.Broker.Api.PerformerHistogramBrowser Zalsabex.Broker.Api.TrackBrowserFilterInfo.Performers => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_performers);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Periods => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_periods);
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Instrumentations => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_instrumentations);
    /// <summary>
    /// Forms is the last property (LocalId 26); a stream entry whose LocalId is above 26 is skipped
    /// by Populate and does not appear through any getter.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.TrackBrowserFilterInfo.Forms => Read((self) => self._backing__Eldelin_Broker_Api_TrackBrowserFilterInfo_forms);
}
