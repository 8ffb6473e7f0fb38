/*
 * Builds a client-side proxy for a remote DiscoverResult object, addressed by a remoting context
 * and object id, that caches fifteen list-valued properties. Populate decodes a property stream
 * into the backing fields. On a non-initial update it calls WriteBarrier, clears every field,
 * refills them and then raises Changed. The interface getters return the cached fields through the
 * base class's Read call. Disposing posts a remote call with method id 770 and an empty payload
 * for the same object id.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.IO;

#pragma warning disable 1591

/// <summary>
/// The base class is given this proxy type and RemotingThread as its type arguments, and supplies
/// Read, WriteBarrier, Post, FireEvent and the handler methods used below.
/// </summary>
public class Eldelin_Broker_Api_DiscoverResult_Proxy
: SharedObject<Eldelin_Broker_Api_DiscoverResult_Proxy, RemotingThread>,
IReferenceTypeProxy,
DiscoverResult,
IDisposable
{
    /// <summary>
    /// The context and id are exposed only through the explicit interface, and Dispose uses the
    /// same pair to address its remote call.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Both identity fields are set once in the constructor, and a clone made by Copy keeps the
    /// same values.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;

    /// <summary>
    /// Each backing field holds the last value decoded for one property and stays at its default
    /// until the stream names that property.
    /// </summary>
    DataList<FeaturedWork> _backing__Eldelin_Broker_Api_DiscoverResult_works;
    DataList<FeaturedPerformer> _backing__Eldelin_Broker_Api_DiscoverResult_mainperformers;
    DataList<AlbumReleaseInThePast> _backing__Eldelin_Broker_Api_DiscoverResult_albumsreleasedinthepast;
    DataList<FeaturedAlbum> _backing__Eldelin_Broker_Api_DiscoverResult_recentlyimportedalbums;
    DataList<FeaturedAlbum> _backing__Eldelin_Broker_Api_DiscoverResult_recentlyreleasedalbums;
    DataList<FeaturedAlbum> _backing__Eldelin_Broker_Api_DiscoverResult_blastfrompastalbums;
    DataList<FromMuchPlayedStyle> _backing__Eldelin_Broker_Api_DiscoverResult_albumsfrommuchplayedstyle;
    DataList<TrackCollaboration> _backing__Eldelin_Broker_Api_DiscoverResult_trackcollaborations;
    DataList<FeaturedPerformer> _backing__Eldelin_Broker_Api_DiscoverResult_collaborators;
    DataList<FeaturedLabel> _backing__Eldelin_Broker_Api_DiscoverResult_labels;
    DataList<FeaturedStyleDecade> _backing__Eldelin_Broker_Api_DiscoverResult_styledecades;
    DataList<FeaturedLabelDecade> _backing__Eldelin_Broker_Api_DiscoverResult_labeldecades;
    DataList<FeaturedStyle> _backing__Eldelin_Broker_Api_DiscoverResult_styles;
    DataList<FeaturedDecade> _backing__Eldelin_Broker_Api_DiscoverResult_decades;
    DataList<FeaturedTrack> _backing__Eldelin_Broker_Api_DiscoverResult_hottracks;

    /// <summary>
    /// Only the identity is stored here, so every list property reads as its default until Populate
    /// runs.
    /// </summary>
    internal Eldelin_Broker_Api_DiscoverResult_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy, so the clone shares the context, the object id and the
    /// same list references as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_DiscoverResult_Proxy Copy()
    {
        var val = (Eldelin_Broker_Api_DiscoverResult_Proxy)this.MemberwiseClone();

        return val;
    }

    /// <summary>
    /// Populate assigns only the properties present in the stream, so this clearing keeps an update
    /// from leaving a property that the update omits at its previous value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_DiscoverResult_works = default(DataList<FeaturedWork>);
        _backing__Eldelin_Broker_Api_DiscoverResult_mainperformers = default(DataList<FeaturedPerformer>);
        _backing__Eldelin_Broker_Api_DiscoverResult_albumsreleasedinthepast = default(DataList<AlbumReleaseInThePast>);
        _backing__Eldelin_Broker_Api_DiscoverResult_recentlyimportedalbums = default(DataList<FeaturedAlbum>);
        _backing__Eldelin_Broker_Api_DiscoverResult_recentlyreleasedalbums = default(DataList<FeaturedAlbum>);
        _backing__Eldelin_Broker_Api_DiscoverResult_blastfrompastalbums = default(DataList<FeaturedAlbum>);
        _backing__Eldelin_Broker_Api_DiscoverResult_albumsfrommuchplayedstyle = default(DataList<FromMuchPlayedStyle>);
        _backing__Eldelin_Broker_Api_DiscoverResult_trackcollaborations = default(DataList<TrackCollaboration>);
        _backing__Eldelin_Broker_Api_DiscoverResult_collaborators = default(DataList<FeaturedPerformer>);
        _backing__Eldelin_Broker_Api_DiscoverResult_labels = default(DataList<FeaturedLabel>);
        _backing__Eldelin_Broker_Api_DiscoverResult_styledecades = default(DataList<FeaturedStyleDecade>);
        _backing__Eldelin_Broker_Api_DiscoverResult_labeldecades = default(DataList<FeaturedLabelDecade>);
        _backing__Eldelin_Broker_Api_DiscoverResult_styles = default(DataList<FeaturedStyle>);
        _backing__Eldelin_Broker_Api_DiscoverResult_decades = default(DataList<FeaturedDecade>);
        _backing__Eldelin_Broker_Api_DiscoverResult_hottracks = default(DataList<FeaturedTrack>);
    }

    /// <summary>
    /// The props table maps wire property ids to local ids, r is the encoded buffer, and pos is
    /// advanced past every byte consumed, including the terminating zero id.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // A first fill skips the barrier, the clearing and the event. A later update calls
        // WriteBarrier(false) before any field is reset or written.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }

        int pid;
        // Property ids are read until a zero id ends the list. For example, the ids 3, 15 and then
        // 0 set only albumsreleasedinthepast and hottracks. Each id indexes props directly, so an
        // id at or past props.Length throws IndexOutOfRangeException.
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[pid];
            // The switch uses the mapped LocalId, not the wire id. If props[4].LocalId is 1, a
            // wire id of 4 fills works.
            switch (p.LocalId)
            {
                case 1:
                    // GetObject decodes the value at pos and moves pos past it. The explicit cast
                    // requires the decoded object to be of the expected list type.
                    _backing__Eldelin_Broker_Api_DiscoverResult_works = (DataList<FeaturedWork>) _cx.GetObject(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_DiscoverResult_mainperformers = (DataList<FeaturedPerformer>) _cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_DiscoverResult_albumsreleasedinthepast = (DataList<AlbumReleaseInThePast>) _cx.GetObject(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_DiscoverResult_recentlyimportedalbums = (DataList<FeaturedAlbum>) _cx.GetObject(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_DiscoverResult_recentlyreleasedalbums = (DataList<FeaturedAlbum>) _cx.GetObject(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_DiscoverResult_blastfrompastalbums = (DataList<FeaturedAlbum>) _cx.GetObject(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_DiscoverResult_albumsfrommuchplayedstyle = (DataList<FromMuchPlayedStyle>) _cx.GetObject(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_DiscoverResult_trackcollaborations = (DataList<TrackCollaboration>) _cx.GetObject(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_DiscoverResult_collaborators = (DataList<FeaturedPerformer>) _cx.GetObject(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_DiscoverResult_labels = (DataList<FeaturedLabel>) _cx.GetObject(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_DiscoverResult_styledecades = (DataList<FeaturedStyleDecade>) _cx.GetObject(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_DiscoverResult_labeldecades = (DataList<FeaturedLabelDecade>) _cx.GetObject(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_DiscoverResult_styles = (DataList<FeaturedStyle>) _cx.GetObject(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_DiscoverResult_decades = (DataList<FeaturedDecade>) _cx.GetObject(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_DiscoverResult_hottracks = (DataList<FeaturedTrack>) _cx.GetObject(r, ref pos);
                    break;
                // A local id with no field here still has its value consumed by Skip, so pos stays
                // aligned with the next property id.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Changed is raised only after every field in the stream is written, so handlers see the
        // finished update, and it is not raised on the first fill.
        if (!initial)
        {
            FireEvent<Action<DiscoverResult>>(Eldelin_Broker_Api_DiscoverResult_ChangedEvent, (h) => h((DiscoverResult)this));
        }
    }

    /// <summary>
    /// No events are handled here, so any event id reaching this proxy throws MissingEventException
    /// carrying that id.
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
    /// The static descriptor is shared by all instances and is passed to AddHandler, RemoveHandler
    /// and FireEvent.
    /// </summary>
    static Event<Action<DiscoverResult>> Eldelin_Broker_Api_DiscoverResult_ChangedEvent = new Event<Action<DiscoverResult>>();
    event Action<DiscoverResult> DiscoverResult.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_DiscoverResult_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_DiscoverResult_ChangedEvent, value); }
    }

    /// <summary>
    /// The call is queued with Post rather than made inline. The MemoryStream is never written, so
    /// the arguments for method 770 are an empty byte array.
    /// </summary>
    void IDisposable.Dispose()
    {
        Post((clientcx) =>
        {
            using (var stream = new MemoryStream())
            {
                _cx.CallMethod(this._oid,770, stream.ToArray());
            }
        });
    }

    /// <summary>
    /// Each getter passes the instance into the lambda as self, and the lambda reads a single
    /// backing field, so none of the getters captures this.
    /// </summary>
    DataList<FeaturedWork> DiscoverResult.Works
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_works); }
    }
    DataList<FeaturedPerformer> DiscoverResult.MainPerformers
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_mainperformers); }
    }
    DataList<AlbumReleaseInThePast> DiscoverResult.AlbumsReleasedInThePast
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_albumsreleasedinthepast); }
    }
    DataList<FeaturedAlbum> DiscoverResult.RecentlyImportedAlbums
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_recentlyimportedalbums); }
    }
    DataList<FeaturedAlbum> DiscoverResult.RecentlyReleasedAlbums
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_recentlyreleasedalbums); }
    }
    DataList<FeaturedAlbum> DiscoverResult.BlastFromPastAlbums
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_blastfrompastalbums); }
    }
    DataList<FromMuchPlayedStyle> DiscoverResult.AlbumsFromMuchPlayedStyle
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_albumsfrommuchplayedstyle); }
    }
    DataList<TrackCollaboration> DiscoverResult.TrackCollaborations
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_trackcollaborations); }
    }
    DataList<FeaturedPerformer> DiscoverResult.Collaborators
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_collaborators); }
    }
    DataList<FeaturedLabel> DiscoverResult.Labels
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_labels); }
    }
    DataList<FeaturedStyleDecade> DiscoverResult.StyleDecades
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_styledecades); }
    }
    DataList<FeaturedLabelDecade> DiscoverResult.LabelDecades
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_labeldecades); }
    }
    DataList<FeaturedStyle> DiscoverResult.Styles
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_styles); }
    }
    DataList<FeaturedDecade> DiscoverResult.Decades
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_decades); }
    }
    /// <summary>
    /// HotTracks is the field that local id 15 fills in Populate and the last one that Reset
    /// clears.
    /// </summary>
    DataList<FeaturedTrack> DiscoverResult.HotTracks
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_DiscoverResult_hottracks); }
    }
}
#pragma warning restore 1591
