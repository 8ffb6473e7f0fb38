/*
 * Mirrors a remote search-results object on the client. The proxy holds a remoting context and a
 * 64-bit object id, and answers every UnifiedSearchResults getter from locally cached fields.
 * Populate fills that cache by decoding a byte buffer of property-number/value pairs. On a
 * non-initial call it first raises a write barrier and clears every field, so the new buffer fully
 * replaces the old state. Getters go through the base class Read with a selector over the instance
 * it passes in, and Copy overrides a base hook with a shallow clone. Disposing hands one remote
 * call for the same object id to Post, and NotifyEvent accepts no event id.
 */
using System;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;

/// <summary>
/// Both the remoting proxy contract and the search-results interface are implemented explicitly, so
/// their members are reachable only through those interface types and not through the class itself.
/// </summary>
public class Eldelin_Broker_Api_UnifiedSearchResults_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_UnifiedSearchResults_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.UnifiedSearchResults, System.IDisposable
{
	/// <summary>
	/// Used both to resolve nested objects while decoding and to send the dispose call; it is
	/// readonly, so clones made by Copy share it.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// The remote object's id, sent as the target of the dispose call and returned through
	/// IReferenceTypeProxy.ObjectId.
	/// </summary>
	private readonly System.Int64 _oid;
	/// <summary>
	/// Cached property values, one per interface property. Each stays null (or default, for the
	/// bool and enum) until Populate reads its entry from a buffer, and Reset wipes it again.
	/// </summary>
	private Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer;
	private Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer;
	private Zalsabex.Broker.Api.AlbumLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum;
	private Zalsabex.Broker.Api.TrackLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack;
	private Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork;
	private Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer;
	private Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer;
	private Zalsabex.Broker.Api.AlbumLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum;
	private Zalsabex.Broker.Api.TrackLiteVersions _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack;
	private Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TopSearchResult> _backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_performers;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_composers;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLiteVersions> _backing__Eldelin_Broker_Api_UnifiedSearchResults_albums;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions> _backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong> _backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexVenue> _backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_works;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite> _backing__Eldelin_Broker_Api_UnifiedSearchResults_labels;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> _backing__Eldelin_Broker_Api_UnifiedSearchResults_genres;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag> _backing__Eldelin_Broker_Api_UnifiedSearchResults_tags;
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel> _backing__Eldelin_Broker_Api_UnifiedSearchResults_channels;
	/// <summary>
	/// The two value-typed fields cannot be null, so Reset returns them to false and to the enum's
	/// zero value instead.
	/// </summary>
	private System.Boolean _backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical;
	private Zalsabex.Broker.Api.SearchResultState _backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate;
	private Zalsabex.Broker.Api.UnifiedSearchEvent _backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent;

	/// <summary>
	/// Sets only the identity; every cached field keeps its null or default value until Populate
	/// decodes an entry for it.
	/// </summary>
	internal Eldelin_Broker_Api_UnifiedSearchResults_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, System.Int64 oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy. The clone shares the context, the object id and the
	/// very same nested objects and lists the original caches, so a change inside one of those
	/// objects is visible through both proxies.
	/// </summary>
	protected override  Eldelin_Broker_Api_UnifiedSearchResults_Proxy Copy()
	{
		var result = (Eldelin_Broker_Api_UnifiedSearchResults_Proxy)MemberwiseClone();
		return result;
	}

	/// <summary>
	/// These are explicit implementations, so the remoting layer can reach this proxy's context and
	/// id without them appearing on the class.
	/// </summary>
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }

	System.Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Clears all 26 cached fields. Populate calls this before a non-initial update, so a property
	/// missing from the new buffer reads as null or default afterward instead of keeping its old
	/// value.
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
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate = default(Zalsabex.Broker.Api.SearchResultState);
		_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent = null;
	}

	/// <summary>
	/// Decodes a run of entries from r starting at pos. Each entry is a flex-encoded property
	/// number, looked up in props, followed by that property's value, and a number of 0 ends the
	/// run. Because pos is passed by ref, it is left just past the terminating 0, so the caller can
	/// go on reading the same buffer.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref System.Int32 pos)
	{
		// WriteBarrier(false) runs before Reset, so both the clearing and the new values come
		// after the barrier. When initial is true, neither runs, and fields absent from the buffer
		// keep whatever they held.
		if (!initial) { WriteBarrier(false); Reset();  }
		int num;
		// Zero is the terminator, so no entry can use property number 0. ReadFlexInt advances pos
		// past the number it reads.
		while ((num = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
		{
			// The wire number indexes props directly, so it must be below props.Length. The
			// mapping's LocalId, not the wire number, decides which field is set, which lets the
			// two numberings differ.
			var p = props[num];
			switch (p.LocalId) {
			case 1: // TopPerformer
				// GetObject reads the nested value at pos and advances pos. The cast throws
				// InvalidCastException if it yields another type, while a null result is simply
				// stored as null.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 2: // TopComposer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 3: // TopAlbum
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum = (Zalsabex.Broker.Api.AlbumLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 4: // TopTrack
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack = (Zalsabex.Broker.Api.TrackLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 5: // TopWork
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
				break;
			case 6: // TopLibraryPerformer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 7: // TopLibraryComposer
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
				break;
			case 8: // TopLibraryAlbum
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum = (Zalsabex.Broker.Api.AlbumLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 9: // TopLibraryTrack
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack = (Zalsabex.Broker.Api.TrackLiteVersions)_cx.GetObject(r, ref pos);
				break;
			case 10: // TopLibraryWork
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
				break;
			case 11: // TopSearchResults
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TopSearchResult>)_cx.GetObject(r, ref pos);
				break;
			case 12: // Performers
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
				break;
			case 13: // Composers
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_composers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
				break;
			case 14: // Albums
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLiteVersions>)_cx.GetObject(r, ref pos);
				break;
			case 15: // Tracks
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions>)_cx.GetObject(r, ref pos);
				break;
			case 16: // ZenvenexSongs
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong>)_cx.GetObject(r, ref pos);
				break;
			case 17: // ZenvenexVenues
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexVenue>)_cx.GetObject(r, ref pos);
				break;
			case 18: // Works
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_works = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
				break;
			case 19: // Playlists
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(r, ref pos);
				break;
			case 20: // Labels
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_labels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite>)_cx.GetObject(r, ref pos);
				break;
			case 21: // Genres
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_genres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>)_cx.GetObject(r, ref pos);
				break;
			case 22: // Tags
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag>)_cx.GetObject(r, ref pos);
				break;
			case 23: // Channels
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_channels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>)_cx.GetObject(r, ref pos);
				break;
			case 24: // IsClassical
				// Plain values are read inline with RemotingUtils instead of through the context's
				// object lookup.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 25: // SearchResultState
				// The integer is cast straight to the enum, and C# accepts any integer in such a
				// cast, so a number with no named member is stored unchanged.
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate = (Zalsabex.Broker.Api.SearchResultState)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 26: // SearchPageEvent
				_backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent = (Zalsabex.Broker.Api.UnifiedSearchEvent)_cx.GetObject(r, ref pos);
				break;
			default:
				// Skip has the mapping consume this value's bytes, keeping pos aligned on the next
				// property number; without it, the next read would start inside this value.
				p.Skip(r, ref pos); // deal with unsupported value
				break;
			}
		}
	}

	/// <summary>
	/// The switch has only a default arm, so every event id ends in a MissingEventException that
	/// carries the id, and r and pos are never read.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(System.Int32 eid, byte[] r, ref System.Int32 pos)
	{
		switch(eid)
		{
		default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
		}
	}

	/// <summary>
	/// Dispose leaves the cached fields untouched; its only effect here is to hand a remote call on
	/// _oid to the base class Post.
	/// </summary>
	void System.IDisposable.Dispose()
	{
		// The MemoryStream is never written, so ToArray yields a zero-length array and method 776
		// is sent with no argument bytes. The using statement disposes the stream once CallMethod
		// returns.
		Post(clientcx => { using (var b = new System.IO.MemoryStream()) { _cx.CallMethod(_oid, 776, b.ToArray()); } });
	}

	/// <summary>
	/// Each getter passes Read a selector that takes the field from the instance Read supplies, not
	/// from this, and returns what Read gives back. For a property that no decoded buffer has set,
	/// the selector yields null.
	/// </summary>
	Zalsabex.Broker.Api.PerformerLite Zalsabex.Broker.Api.UnifiedSearchResults.TopPerformer
	{
		get { return Read<Zalsabex.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topperformer); }
	}

	Zalsabex.Broker.Api.PerformerLite Zalsabex.Broker.Api.UnifiedSearchResults.TopComposer
	{
		get { return Read<Zalsabex.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topcomposer); }
	}

	Zalsabex.Broker.Api.AlbumLiteVersions Zalsabex.Broker.Api.UnifiedSearchResults.TopAlbum
	{
		get { return Read<Zalsabex.Broker.Api.AlbumLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topalbum); }
	}

	Zalsabex.Broker.Api.TrackLiteVersions Zalsabex.Broker.Api.UnifiedSearchResults.TopTrack
	{
		get { return Read<Zalsabex.Broker.Api.TrackLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toptrack); }
	}

	Zalsabex.Broker.Api.WorkLite Zalsabex.Broker.Api.UnifiedSearchResults.TopWork
	{
		get { return Read<Zalsabex.Broker.Api.WorkLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topwork); }
	}

	Zalsabex.Broker.Api.PerformerLite Zalsabex.Broker.Api.UnifiedSearchResults.TopLibraryPerformer
	{
		get { return Read<Zalsabex.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryperformer); }
	}

	Zalsabex.Broker.Api.PerformerLite Zalsabex.Broker.Api.UnifiedSearchResults.TopLibraryComposer
	{
		get { return Read<Zalsabex.Broker.Api.PerformerLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarycomposer); }
	}

	Zalsabex.Broker.Api.AlbumLiteVersions Zalsabex.Broker.Api.UnifiedSearchResults.TopLibraryAlbum
	{
		get { return Read<Zalsabex.Broker.Api.AlbumLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibraryalbum); }
	}

	Zalsabex.Broker.Api.TrackLiteVersions Zalsabex.Broker.Api.UnifiedSearchResults.TopLibraryTrack
	{
		get { return Read<Zalsabex.Broker.Api.TrackLiteVersions>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarytrack); }
	}

	Zalsabex.Broker.Api.WorkLite Zalsabex.Broker.Api.UnifiedSearchResults.TopLibraryWork
	{
		get { return Read<Zalsabex.Broker.Api.WorkLite>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_toplibrarywork); }
	}

	/// <summary>
	/// For list properties the selector returns the cached DataList reference itself, the same
	/// object Populate stored, not a copy of it.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TopSearchResult> Zalsabex.Broker.Api.UnifiedSearchResults.TopSearchResults
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TopSearchResult>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_topsearchresults); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.UnifiedSearchResults.Performers
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_performers); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.UnifiedSearchResults.Composers
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_composers); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLiteVersions> Zalsabex.Broker.Api.UnifiedSearchResults.Albums
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLiteVersions>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_albums); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions> Zalsabex.Broker.Api.UnifiedSearchResults.Tracks
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_tracks); }
	}

	/// <summary>
	/// Reads the field named nugssongs, which case 16 of Populate fills.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong> Zalsabex.Broker.Api.UnifiedSearchResults.ZenvenexSongs
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_nugssongs); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexVenue> Zalsabex.Broker.Api.UnifiedSearchResults.ZenvenexVenues
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexVenue>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_nugsvenues); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite> Zalsabex.Broker.Api.UnifiedSearchResults.Works
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_works); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> Zalsabex.Broker.Api.UnifiedSearchResults.Playlists
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_playlists); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite> Zalsabex.Broker.Api.UnifiedSearchResults.Labels
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LabelLite>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_labels); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> Zalsabex.Broker.Api.UnifiedSearchResults.Genres
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_genres); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag> Zalsabex.Broker.Api.UnifiedSearchResults.Tags
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_tags); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel> Zalsabex.Broker.Api.UnifiedSearchResults.Channels
	{
		get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_channels); }
	}

	/// <summary>
	/// Value-typed getters follow the same Read path. The selector yields false until an
	/// IsClassical entry is decoded, and again after each Reset.
	/// </summary>
	bool Zalsabex.Broker.Api.UnifiedSearchResults.IsClassical
	{
		get { return Read<System.Boolean>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_isclassical); }
	}

	Zalsabex.Broker.Api.SearchResultState Zalsabex.Broker.Api.UnifiedSearchResults.SearchResultState
	{
		// Yields the enum's zero value until case 25 of Populate has run, and again after Reset.
		get { return Read<Zalsabex.Broker.Api.SearchResultState>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_searchresultstate); }
	}

	/// <summary>
	/// Like the other getters, this reflects only the most recent Populate, and a non-initial
	/// update whose buffer omits it clears it to null.
	/// </summary>
	Zalsabex.Broker.Api.UnifiedSearchEvent Zalsabex.Broker.Api.UnifiedSearchResults.SearchPageEvent
	{
		get { return Read<Zalsabex.Broker.Api.UnifiedSearchEvent>(self => self._backing__Eldelin_Broker_Api_UnifiedSearchResults_searchpageevent); }
	}
}
