using System;
using System.Linq;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;

/// <summary>
/// This is a proxy for a server object identified by _cx and _oid. Fields are filled only through
/// Populate, and the interface properties read them back without calling the server.
/// </summary>
public class Eldelin_Broker_Api_UnifiedSearchResults_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_UnifiedSearchResults_Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.UnifiedSearchResults, System.IDisposable
{
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	private readonly System.Int64 _oid;
	private Eldelin.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer;
	private Eldelin.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer;
	private Eldelin.Broker.Api.AlbumLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum;
	private Eldelin.Broker.Api.TrackLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack;
	private Eldelin.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork;
	private Eldelin.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer;
	private Eldelin.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer;
	private Eldelin.Broker.Api.AlbumLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum;
	private Eldelin.Broker.Api.TrackLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack;
	private Eldelin.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TopSearchResult> _backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_performers;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_composers;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlbumLiteVersions> _backing__Eldelin_Broker_Api_UnifiedSearchResults_albums;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackLiteVersions> _backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexSong> _backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexVenue> _backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.WorkLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_works;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.LabelLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_labels;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.BrowserGenre> _backing__Eldelin_Broker_Api_UnifiedSearchResults_genres;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Tag> _backing__Eldelin_Broker_Api_UnifiedSearchResults_tags;
	private Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Channel> _backing__Eldelin_Broker_Api_UnifiedSearchResults_channels;
	private System.Boolean _backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical;
	private Eldelin.Broker.Api.SearchResultState _backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate;
	private Eldelin.Broker.Api.UnifiedSearchEvent _backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent;

	/// <summary>
	/// The context and object id are fixed for the proxy's lifetime. Both are readonly and are
	/// returned as they are through IReferenceTypeProxy.
	/// </summary>
	internal Eldelin_Broker_Api_UnifiedSearchResults_Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, System.Int64 oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy. The clone shares the context, the object id and the
	/// same list and object references rather than copies of them.
	/// </summary>
	protected override  Eldelin_Broker_Api_UnifiedSearchResults_Proxy Copy()
	{
		var result = (Eldelin_Broker_Api_UnifiedSearchResults_Proxy)MemberwiseClone();
		return result;
	}

	Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }

	System.Int64 Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// This brings every field back to its declared default: references become null, IsClassical
	/// becomes false and SearchResultState becomes the enum's zero value. Any field added to the
	/// class must also be cleared here, or it would survive an update that leaves it out.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_performers = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_composers = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_albums = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_works = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_labels = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_genres = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_tags = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_channels = null;
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical = default(System.Boolean);
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate = default(Eldelin.Broker.Api.SearchResultState);
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent = null;
	}

	internal void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref System.Int32 pos)
	{
		// A later update does not carry over earlier values. Fields left out of that update come
		// back as null, false or zero rather than keeping what they held before.
		// WriteBarrier(false) runs before Reset, so both happen ahead of any new value being
		// stored. On the initial fill, the fields start at their declared defaults and are not
		// cleared.
		if (!initial) { WriteBarrier(false); Reset();  }
		int num;
		// The stream is a series of field numbers, each followed by its value, and a zero number
		// ends it. Every case must consume exactly its own value so that pos lands on the next
		// field number. A stream without the zero ends only when a read fails.
		while ((num = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
		{
			// num indexes the props table sent with this stream, so it must lie below props.Length
			// or the array access throws. The mapped LocalId, not num itself, picks the field, so
			// the wire numbering can differ from the numbering here.
			var p = props[num];
			switch (p.LocalId) {
			case 1: // TopPerformer
				// The cast throws InvalidCastException if the context yields an object of another
				// type. A null reference passes the cast and leaves the field null.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 2: // TopComposer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 3: // TopAlbum
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum = (Eldelin.Broker.Api.AlbumLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 4: // TopTrack
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack = (Eldelin.Broker.Api.TrackLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 5: // TopWork
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork = (Eldelin.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
				break;
			case 6: // TopLibraryPerformer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 7: // TopLibraryComposer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 8: // TopLibraryAlbum
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum = (Eldelin.Broker.Api.AlbumLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 9: // TopLibraryTrack
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack = (Eldelin.Broker.Api.TrackLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 10: // TopLibraryWork
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork = (Eldelin.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
				break;
			case 11: // TopSearchResults
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TopSearchResult>)_cx.GetObject(r, ref pos);
				break;
			case 12: // Performers
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_performers = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
				break;
			case 13: // Composers
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_composers = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
				break;
			case 14: // Albums
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_albums = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlbumLiteVersions>)_cx.GetObject(r, ref pos);
				break;
			case 15: // Tracks
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackLiteVersions>)_cx.GetObject(r, ref pos);
				break;
			case 16: // ZenvenexSongs
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexSong>)_cx.GetObject(r, ref pos);
				break;
			case 17: // ZenvenexVenues
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexVenue>)_cx.GetObject(r, ref pos);
				break;
			case 18: // Works
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_works = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
				break;
			case 19: // Playlists
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Playlist>)_cx.GetObject(r, ref pos);
				break;
			case 20: // Labels
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_labels = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.LabelLite>)_cx.GetObject(r, ref pos);
				break;
			case 21: // Genres
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_genres = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.BrowserGenre>)_cx.GetObject(r, ref pos);
				break;
			case 22: // Tags
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_tags = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Tag>)_cx.GetObject(r, ref pos);
				break;
			case 23: // Channels
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_channels = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Channel>)_cx.GetObject(r, ref pos);
				break;
			case 24: // IsClassical
				// IsClassical is read as a plain value rather than an object reference, so it
				// cannot be null. After Reset it is false.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 25: // SearchResultState
				// Any integer converts to the enum without error, so a state value not declared in
				// SearchResultState is stored as it arrives.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate = (Eldelin.Broker.Api.SearchResultState)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 26: // SearchPageEvent
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent = (Eldelin.Broker.Api.UnifiedSearchEvent)_cx.GetObject(r, ref pos);
				break;
			// Field ids this type does not know are skipped rather than rejected. Skip must still
			// advance pos past the value, or every later field would be read from the wrong
			// offset.
			default:
				p.Skip(r, ref pos); // deal with unsupported value
				break;
			}
		}
	}

	/// <summary>
	/// This type defines no events, so every event id, including a valid-looking one, throws
	/// MissingEventException.
	/// </summary>
	void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(System.Int32 eid, byte[] r, ref System.Int32 pos)
	{
		switch(eid)
		{
		default: throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
		}
	}

	/// <summary>
	/// The release is posted rather than called directly, so Dispose can return before method 776
	/// reaches the server. The payload is an empty byte array. The stored field values are not
	/// cleared here and stay readable afterwards.
	/// </summary>
	void System.IDisposable.Dispose()
	{
		Post(clientcx => { using (var b = new System.IO.MemoryStream()) { _cx.CallMethod(_oid, 776, b.ToArray()); } });
	}

	Eldelin.Broker.Api.PerformerLite Eldelin.Broker.Api.UnifiedSearchResults.TopPerformer
	{
		// Every getter goes through Read and takes the value from the lambda's self argument, not
		// from this. A property added later should follow the same pattern.
		get { return Read<Eldelin.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer); }
	}

	Eldelin.Broker.Api.PerformerLite Eldelin.Broker.Api.UnifiedSearchResults.TopComposer
	{
		get { return Read<Eldelin.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer); }
	}

	Eldelin.Broker.Api.AlbumLiteVersions Eldelin.Broker.Api.UnifiedSearchResults.TopAlbum
	{
		get { return Read<Eldelin.Broker.Api.AlbumLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum); }
	}

	Eldelin.Broker.Api.TrackLiteVersions Eldelin.Broker.Api.UnifiedSearchResults.TopTrack
	{
		get { return Read<Eldelin.Broker.Api.TrackLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack); }
	}

	Eldelin.Broker.Api.WorkLite Eldelin.Broker.Api.UnifiedSearchResults.TopWork
	{
		get { return Read<Eldelin.Broker.Api.WorkLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork); }
	}

	Eldelin.Broker.Api.PerformerLite Eldelin.Broker.Api.UnifiedSearchResults.TopLibraryPerformer
	{
		get { return Read<Eldelin.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer); }
	}

	Eldelin.Broker.Api.PerformerLite Eldelin.Broker.Api.UnifiedSearchResults.TopLibraryComposer
	{
		get { return Read<Eldelin.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer); }
	}

	Eldelin.Broker.Api.AlbumLiteVersions Eldelin.Broker.Api.UnifiedSearchResults.TopLibraryAlbum
	{
		get { return Read<Eldelin.Broker.Api.AlbumLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum); }
	}

	Eldelin.Broker.Api.TrackLiteVersions Eldelin.Broker.Api.UnifiedSearchResults.TopLibraryTrack
	{
		get { return Read<Eldelin.Broker.Api.TrackLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack); }
	}

	Eldelin.Broker.Api.WorkLite Eldelin.Broker.Api.UnifiedSearchResults.TopLibraryWork
	{
		get { return Read<Eldelin.Broker.Api.WorkLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TopSearchResult> Eldelin.Broker.Api.UnifiedSearchResults.TopSearchResults
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TopSearchResult>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite> Eldelin.Broker.Api.UnifiedSearchResults.Performers
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_performers); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite> Eldelin.Broker.Api.UnifiedSearchResults.Composers
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_composers); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlbumLiteVersions> Eldelin.Broker.Api.UnifiedSearchResults.Albums
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlbumLiteVersions>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_albums); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackLiteVersions> Eldelin.Broker.Api.UnifiedSearchResults.Tracks
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackLiteVersions>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexSong> Eldelin.Broker.Api.UnifiedSearchResults.ZenvenexSongs
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexSong>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexVenue> Eldelin.Broker.Api.UnifiedSearchResults.ZenvenexVenues
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZenvenexVenue>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.WorkLite> Eldelin.Broker.Api.UnifiedSearchResults.Works
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.WorkLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_works); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Playlist> Eldelin.Broker.Api.UnifiedSearchResults.Playlists
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Playlist>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.LabelLite> Eldelin.Broker.Api.UnifiedSearchResults.Labels
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.LabelLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_labels); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.BrowserGenre> Eldelin.Broker.Api.UnifiedSearchResults.Genres
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.BrowserGenre>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_genres); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Tag> Eldelin.Broker.Api.UnifiedSearchResults.Tags
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Tag>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_tags); }
	}

	Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Channel> Eldelin.Broker.Api.UnifiedSearchResults.Channels
	{
		get { return Read<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Channel>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_channels); }
	}

	bool Eldelin.Broker.Api.UnifiedSearchResults.IsClassical
	{
		// Until a value arrives, this reads false.
		get { return Read<System.Boolean>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical); }
	}

	Eldelin.Broker.Api.SearchResultState Eldelin.Broker.Api.UnifiedSearchResults.SearchResultState
	{
		// Until a value arrives, this reads the enum's zero value.
		get { return Read<Eldelin.Broker.Api.SearchResultState>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate); }
	}

	Eldelin.Broker.Api.UnifiedSearchEvent Eldelin.Broker.Api.UnifiedSearchResults.SearchPageEvent
	{
		get { return Read<Eldelin.Broker.Api.UnifiedSearchEvent>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent); }
	}
}
