/*
 * A client-side proxy for a remote playlists object. It keeps a local snapshot of ten pushed
 * properties and turns each Playlists interface method into a remote call selected by a numeric
 * method id. Property state arrives through Populate, which decodes key/value pairs from a byte
 * buffer, and the property getters return those cached fields through Read without any remote
 * traffic. Each method writes its arguments into a MemoryStream inside a delegate handed to Post,
 * then sends them with CallMethod on the context and object id fixed at construction. When a
 * callback is supplied, the reply is decoded and a Result is posted back through the client
 * context given to that delegate. A Populate call with initial set to false first clears the
 * snapshot, then raises Changed once the whole update is applied.
 */
#nullable enable

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using System;
using Base;
using Profile = Zalsabex.Broker.Api.Profile;

/// <summary>
/// Implements Playlists by forwarding every method to the remote object named by the pair of
/// context and object id. Beyond that pair, its only state is the property snapshot filled by
/// Populate.
/// </summary>
public class Zalsabex_Broker_Api_Playlists_Proxy : SharedObject<Zalsabex_Broker_Api_Playlists_Proxy, RemotingThread>, IReferenceTypeProxy, Playlists {

	/// <summary>
	/// Context used for every PutObject, GetObject and CallMethod in this class. It is set once in
	/// the constructor and never reassigned.
	/// </summary>
	readonly IRemotingContext _cx;
	/// <summary>
	/// Remote object id. It is the first argument of every CallMethod below and is also exposed
	/// through IReferenceTypeProxy.ObjectId.
	/// </summary>
	readonly long _oid;

	/// <summary>
	/// Cached property values that Populate fills and the explicit getters read. The four object
	/// fields are null until an update carries them, and the six flags are false until then.
	/// </summary>
	DataList<Playlist> _backing__Zalsabex_Broker_Api_Playlists_allplaylists;
	DataList<Playlist> _backing__Zalsabex_Broker_Api_Playlists_localplaylists;
	DataList<PlaylistFolder> _backing__Zalsabex_Broker_Api_Playlists_allplaylistfolders;
	PlaylistFolder _backing__Zalsabex_Broker_Api_Playlists_rootfolder;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportsplaylistparameters;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportsplaylistimprover;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylists;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylistsv2;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportsplaylistinsertionparameters;
	bool _backing__Zalsabex_Broker_Api_Playlists_supportsplaylistcoverimages;

	/// <summary>
	/// Nothing is loaded here, so all cached fields stay null or false until Populate runs. Being
	/// internal, instances are made only by code that already holds a context and an id.
	/// </summary>
	internal Zalsabex_Broker_Api_Playlists_Proxy(IRemotingContext cx, long oid) {
		this._cx = cx;
		this._oid = oid;
	}

	/// <summary>
	/// A shallow copy through MemberwiseClone. The clone shares the context, the id and the very
	/// same list and folder objects as this instance; only the field slots themselves are separate.
	/// </summary>
	protected override Zalsabex_Broker_Api_Playlists_Proxy Copy() {
		var h = (Zalsabex_Broker_Api_Playlists_Proxy)base.MemberwiseClone();
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Returns every cached property to its default: null for the objects and false for the flags.
	/// Populate calls this before a non-initial update so that properties missing from that update
	/// do not keep their old values.
	/// </summary>
	internal void Reset() {
		this._backing__Zalsabex_Broker_Api_Playlists_allplaylists = null;
		this._backing__Zalsabex_Broker_Api_Playlists_localplaylists = null;
		this._backing__Zalsabex_Broker_Api_Playlists_allplaylistfolders = null;
		this._backing__Zalsabex_Broker_Api_Playlists_rootfolder = null;
		this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistparameters = false;
		this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistimprover = false;
		this._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylists = false;
		this._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylistsv2 = false;
		this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistinsertionparameters = false;
		this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistcoverimages = false;
	}

	/// <summary>
	/// Decodes a property update from r starting at pos and leaves pos just past it. The input is a
	/// run of keys, each followed by that property's value, and a key of 0 ends the run. props maps
	/// a key to a PropertyMapping whose LocalId picks the field to assign. A key outside the bounds
	/// of props throws from the array index.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if(!initial) {
			// WriteBarrier(false) runs before any field changes, and only for updates, never for
			// the initial fill. The following Reset makes each update a full replacement. For
			// example, if the update carries only the key whose LocalId is 5, afterwards the four
			// object fields are null, the parameters flag holds the decoded value and the other
			// five flags are false.
			WriteBarrier(false);
			this.Reset();
		}
		int k;
		// The assignment inside the condition reads the next key and stops the loop on 0. For keys
		// k1, k2, then 0, the body runs twice and exits. This works only because each branch moves
		// pos past exactly its own value, so the next ReadFlexInt lands on a key.
		while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// k indexes props directly, so the sender's key numbering must agree with this array.
			// The field is chosen by p.LocalId, not by k.
			var p = props[k];
			switch(p.LocalId) {
				// Object-valued properties are decoded by the context and then cast. A value of
				// any other type throws InvalidCastException at this cast, and in that case the
				// rest of the update is not read.
				case 1 : this._backing__Zalsabex_Broker_Api_Playlists_allplaylists = (DataList<Playlist>)this._cx.GetObject(r, ref pos); break;
				case 2 : this._backing__Zalsabex_Broker_Api_Playlists_localplaylists = (DataList<Playlist>)this._cx.GetObject(r, ref pos); break;
				case 3 : this._backing__Zalsabex_Broker_Api_Playlists_allplaylistfolders = (DataList<PlaylistFolder>)this._cx.GetObject(r, ref pos); break;
				case 4 : this._backing__Zalsabex_Broker_Api_Playlists_rootfolder = (PlaylistFolder)this._cx.GetObject(r, ref pos); break;
				// Flag properties are decoded with ReadBoolean, which also advances pos to the
				// next key.
				case 5 : this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistparameters = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 6 : this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistimprover = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 7 : this._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylists = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 8 : this._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylistsv2 = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 9 : this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistinsertionparameters = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 10 : this._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistcoverimages = RemotingUtils.ReadBoolean(r, ref pos); break;
				// Unknown local ids are consumed rather than rejected. An update that carries
				// extra properties therefore still decodes every field this class knows about.
				default : p.Skip(r, ref pos); break;
			}
		}
		// Changed is raised only after the loop ends, so handlers see every field of the update
		// already applied. It is never raised for the initial fill.
		if(!initial) {
			this.FireEvent<Action<Playlists>>(Zalsabex_Broker_Api_Playlists_ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// This proxy declares no remote events. Every event id falls to the default branch and throws
	/// MissingEventException with the id in its message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
			default : throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// Handlers are stored through the base AddHandler and RemoveHandler under the static
	/// ChangedEvent key, which is the same key Populate passes to FireEvent.
	/// </summary>
	event Action<Playlists> Playlists.Changed {
		add { AddHandler<Action<Playlists>>(Zalsabex_Broker_Api_Playlists_ChangedEvent, value); }
		remove { RemoveHandler<Action<Playlists>>(Zalsabex_Broker_Api_Playlists_ChangedEvent, value); }
	}

	/// <summary>
	/// Sends playlist as the only argument under method id 822 and reports the Playlist decoded
	/// from the reply.
	/// </summary>
	void Playlists.GetPlaylist(PlaylistBase playlist, ResultCallback<Playlist> cb_result) {
		// Argument encoding and the call both run inside the delegate given to Post, not directly
		// in the caller's frame. clientcx is the context that the callback is later posted to.
		Post(clientcx => {
			// The stream only gathers argument bytes. ToArray copies them into the array passed to
			// CallMethod, and the reply handler never refers to the stream, so disposing it at the
			// end of the using block does not affect the reply.
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.CallMethod(_oid, 822, _s.ToArray(), result => {
					// On success, result.Value holds one encoded object starting at offset 0. It
					// is decoded here, before posting, so only the finished Result crosses to
					// clientcx.
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						// A null callback only skips the post. The remote call has already been
						// sent, so whatever it does on the remote side still happens.
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						// On failure, the untyped Result is cast and wrapped in a
						// Result<Playlist>, so the caller receives the call's outcome rather than
						// a decoded value.
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Same as the overload above, but the playlist is named by a Sooid written with WriteSooid,
	/// under method id 823.
	/// </summary>
	void Playlists.GetPlaylist(Sooid playlistId, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(playlistId, _s);
				_cx.CallMethod(_oid, 823, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Fetches a PlaylistFolder by Sooid under method id 824. Success and failure are reported the
	/// same way as in GetPlaylist.
	/// </summary>
	void Playlists.GetPlaylistFolder(Sooid playlistFolderId, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(playlistFolderId, _s);
				_cx.CallMethod(_oid, 824, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Sends one PlaylistParameters object under method id 825 and reports the Playlist returned by
	/// the remote side.
	/// </summary>
	void Playlists.CreatePlaylistFromParameters(PlaylistParameters parameters, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(parameters, _s, false);
				_cx.CallMethod(_oid, 825, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes playlist and then parameters, in that order, under id 826. The reply carries no
	/// value, so the callback receives a plain Result for either outcome.
	/// </summary>
	void Playlists.UpdatePlaylist(Playlist playlist, PlaylistParameters parameters, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.PutObject(parameters, _s, false);
				_cx.CallMethod(_oid, 826, _s.ToArray(), result => {
					// No IsSuccess branch is needed here, because the same Result constructor
					// wraps both success and failure.
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// The arguments are written back to back with no field tags: profile object, name,
	/// description, then the overwrite flag. Their order is the only thing that separates them in
	/// the bytes sent under id 827.
	/// </summary>
	void Playlists.CreatePlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(profile, _s, false);
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteString(description, _s);
				RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, _s);
				_cx.CallMethod(_oid, 827, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Uses the same four leading arguments as CreatePlaylist, followed by the Zone object, under
	/// id 828.
	/// </summary>
	void Playlists.CreatePlaylistFromZone(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Zone zone, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(profile, _s, false);
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteString(description, _s);
				RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, _s);
				_cx.PutObject(zone, _s, false);
				_cx.CallMethod(_oid, 828, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Uses the same four leading arguments as CreatePlaylist, then the media ids as a
	/// length-prefixed block, under id 829.
	/// </summary>
	void Playlists.CreatePlaylistFromMediaIds(Profile profile, string name, string description, bool overwrite_on_duplicate_name, IEnumerable<long> mediaids, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(profile, _s, false);
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteString(description, _s);
				RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, _s);
				// p1 records where the prefix begins. EndLengthPrefix receives it again after the
				// count and every id are written, so the prefix describes exactly the bytes
				// written between the two calls.
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				// mediaids is enumerated twice, once by Count() and once by the loop, and only
				// when the Post delegate runs. The sequence must yield the same items both times.
				// Any changes the caller makes to it before then are what gets sent. An empty
				// sequence writes a count of 0 and no ids.
				RemotingUtils.WriteInteger(mediaids.Count(), _s);
				foreach(var x1 in mediaids) {
					// Each id is written with WriteLong. For example, ids 10, 20 and 30 produce a
					// count of 3 followed by three longs, all inside the prefixed block.
					RemotingUtils.WriteLong(x1, _s);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				_cx.CallMethod(_oid, 829, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Copies from an existing Playlist: the usual four leading arguments, then the source playlist
	/// object, under id 830.
	/// </summary>
	void Playlists.CreatePlaylistFromPlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Playlist playlist, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(profile, _s, false);
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteString(description, _s);
				RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, _s);
				_cx.PutObject(playlist, _s, false);
				_cx.CallMethod(_oid, 830, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// A fire-and-forget call under id 831. CallMethod receives no handler, so the caller learns
	/// nothing about success or failure.
	/// </summary>
	void Playlists.RemoveItems(Playlist playlist, IEnumerable<PlaylistItem> items) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				// The item count comes before the items, so the block has no terminator. Each
				// PlaylistItem is then written with PutObject.
				RemotingUtils.WriteInteger(items.Count(), _s);
				foreach(var x1 in items) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				_cx.CallMethod(_oid, 831, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// The variant without a callback, under id 832. The layout is the playlist, the prefixed id
	/// block, the insertion point, then the reference item.
	/// </summary>
	void Playlists.InsertMedia(Playlist playlist, IEnumerable<long> mediaids, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(mediaids.Count(), _s);
				foreach(var x1 in mediaids) {
					RemotingUtils.WriteLong(x1, _s);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				// The enum is written as its underlying int value. Renumbering the InsertionPoint
				// members would change the bytes sent.
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				// relative_to_item is always written last with PutObject, whichever insertion
				// point was chosen.
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 832, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Writes the same bytes as the overload above, but under id 833 and with a handler that
	/// decodes a PlaylistInsertionResult.
	/// </summary>
	void Playlists.InsertMedia(Playlist playlist, IEnumerable<long> mediaids, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(mediaids.Count(), _s);
				foreach(var x1 in mediaids) {
					RemotingUtils.WriteLong(x1, _s);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 833, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Album insertion without a result, under id 834. Each AlbumBase in the block is encoded with
	/// PutObject rather than as a long.
	/// </summary>
	void Playlists.InsertAlbums(Playlist playlist, IEnumerable<AlbumBase> albums, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(albums.Count(), _s);
				foreach(var x1 in albums) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 834, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Album insertion that reports a PlaylistInsertionResult, under id 835. The argument layout
	/// matches id 834.
	/// </summary>
	void Playlists.InsertAlbums(Playlist playlist, IEnumerable<AlbumBase> albums, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(albums.Count(), _s);
				foreach(var x1 in albums) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 835, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Track insertion without a result, under id 836. An empty tracks sequence still writes a
	/// prefixed block holding a count of 0.
	/// </summary>
	void Playlists.InsertTracks(Playlist playlist, IEnumerable<TrackBase> tracks, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(tracks.Count(), _s);
				foreach(var x1 in tracks) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 836, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Track insertion that reports a PlaylistInsertionResult, under id 837. The layout matches id
	/// 836.
	/// </summary>
	void Playlists.InsertTracks(Playlist playlist, IEnumerable<TrackBase> tracks, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(tracks.Count(), _s);
				foreach(var x1 in tracks) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 837, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Work insertion without a result, under id 838. The works sequence is counted and enumerated
	/// inside the Post delegate, like mediaids above.
	/// </summary>
	void Playlists.InsertWorks(Playlist playlist, IEnumerable<WorkBase> works, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(works.Count(), _s);
				foreach(var x1 in works) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 838, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Work insertion that reports a PlaylistInsertionResult, under id 839.
	/// </summary>
	void Playlists.InsertWorks(Playlist playlist, IEnumerable<WorkBase> works, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(works.Count(), _s);
				foreach(var x1 in works) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 839, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Performance insertion without a result, under id 840.
	/// </summary>
	void Playlists.InsertPerformances(Playlist playlist, IEnumerable<PerformanceBase> performances, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(performances.Count(), _s);
				foreach(var x1 in performances) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 840, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Performance insertion that reports a PlaylistInsertionResult, under id 841.
	/// </summary>
	void Playlists.InsertPerformances(Playlist playlist, IEnumerable<PerformanceBase> performances, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(performances.Count(), _s);
				foreach(var x1 in performances) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 841, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Performer insertion without a result, under id 842.
	/// </summary>
	void Playlists.InsertPerformers(Playlist playlist, IEnumerable<PerformerBase> performers, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(performers.Count(), _s);
				foreach(var x1 in performers) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 842, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Performer insertion that reports a PlaylistInsertionResult, under id 843.
	/// </summary>
	void Playlists.InsertPerformers(Playlist playlist, IEnumerable<PerformerBase> performers, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(performers.Count(), _s);
				foreach(var x1 in performers) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 843, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Composers use the same PerformerBase element type and the same layout as InsertPerformers,
	/// but their own ids, 844 and 845. The method id is the only thing that tells the two requests
	/// apart.
	/// </summary>
	void Playlists.InsertComposers(Playlist playlist, IEnumerable<PerformerBase> composers, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(composers.Count(), _s);
				foreach(var x1 in composers) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 844, _s.ToArray());
			}
		});
	}

	void Playlists.InsertComposers(Playlist playlist, IEnumerable<PerformerBase> composers, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(composers.Count(), _s);
				foreach(var x1 in composers) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 845, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Playlist insertion without a result, under id 846. Each nested Playlist is written with
	/// PutObject inside the prefixed block.
	/// </summary>
	void Playlists.InsertPlaylists(Playlist playlist, IEnumerable<Playlist> playlists, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(playlists.Count(), _s);
				foreach(var x1 in playlists) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 846, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Unlike the overload above, this one writes a Profile object before the target playlist and
	/// uses id 847. The two overloads therefore differ in both id and layout.
	/// </summary>
	void Playlists.InsertPlaylists(Profile profile, Playlist playlist, IEnumerable<Playlist> playlists, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(profile, _s, false);
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(playlists.Count(), _s);
				foreach(var x1 in playlists) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 847, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Sends one PlaylistDuplicateCheckParameters object under id 848 and reports the decoded
	/// PlaylistDuplicateCheckResult.
	/// </summary>
	void Playlists.CheckDuplicate(PlaylistDuplicateCheckParameters parameters, ResultCallback<PlaylistDuplicateCheckResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(parameters, _s, false);
				_cx.CallMethod(_oid, 848, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistDuplicateCheckResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistDuplicateCheckResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistDuplicateCheckResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// A single-object form of insertion: the playlist, then one PlaylistInsertionParameters, under
	/// id 849. It sends no count-prefixed block.
	/// </summary>
	void Playlists.InsertMediaUnified(Playlist playlist, PlaylistInsertionParameters parameters, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.PutObject(parameters, _s, false);
				_cx.CallMethod(_oid, 849, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the source playlist, then the destination playlist, then the item block, insertion
	/// point and reference item, under id 850. No reply handler is attached.
	/// </summary>
	void Playlists.MoveItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(from_playlist, _s, false);
				_cx.PutObject(to_playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(items.Count(), _s);
				foreach(var x1 in items) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 850, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// Same layout as MoveItemsFromPlaylist but under id 851. Only the id separates the two
	/// requests.
	/// </summary>
	void Playlists.CopyItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(from_playlist, _s, false);
				_cx.PutObject(to_playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(items.Count(), _s);
				foreach(var x1 in items) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 851, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// A copy that reports a PlaylistInsertionResult, under id 852, with the same layout as id 851.
	/// </summary>
	void Playlists.CopyItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(from_playlist, _s, false);
				_cx.PutObject(to_playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(items.Count(), _s);
				foreach(var x1 in items) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 852, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistInsertionResult)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistInsertionResult>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Reorders items within one playlist under id 853. cb_done receives a plain Result for both
	/// outcomes.
	/// </summary>
	void Playlists.MoveItems(Playlist playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback cb_done) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				int p1 = RemotingUtils.BeginLengthPrefix(_s);
				RemotingUtils.WriteInteger(items.Count(), _s);
				foreach(var x1 in items) {
					_cx.PutObject(x1, _s, false);
				}
				RemotingUtils.EndLengthPrefix(_s, p1);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 853, _s.ToArray(), result => {
					if(cb_done != null) clientcx.Post(() => cb_done(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// A single-item move under id 854. The item is written as one object, not as a count-prefixed
	/// block.
	/// </summary>
	void Playlists.MoveItem(Playlist playlist, PlaylistItem item, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback cb_done) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.PutObject(item, _s, false);
				RemotingUtils.WriteInteger((int)insertionpoint, _s);
				_cx.PutObject(relative_to_item, _s, false);
				_cx.CallMethod(_oid, 854, _s.ToArray(), result => {
					if(cb_done != null) clientcx.Post(() => cb_done(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Writes the playlist and then the profile under id 855. Completion is reported to cb_done as
	/// a plain Result.
	/// </summary>
	void Playlists.SetProfile(Playlist playlist, Profile profile, ResultCallback cb_done) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.PutObject(profile, _s, false);
				_cx.CallMethod(_oid, 855, _s.ToArray(), result => {
					if(cb_done != null) clientcx.Post(() => cb_done(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends only the playlist object under id 856 and reports a plain Result.
	/// </summary>
	void Playlists.Delete(Playlist playlist, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.CallMethod(_oid, 856, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// A rename with an explicit overwrite flag after the name, under id 857.
	/// </summary>
	void Playlists.Rename(Playlist playlist, string name, bool overwrite_on_duplicate_name, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, _s);
				_cx.CallMethod(_oid, 857, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// A rename without the flag, under id 858. The argument bytes end after the name, so this is a
	/// distinct request, not id 857 with the flag set to false.
	/// </summary>
	void Playlists.Rename(Playlist playlist, string name, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				RemotingUtils.WriteString(name, _s);
				_cx.CallMethod(_oid, 858, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Writes the playlist and then the new description string under id 859.
	/// </summary>
	void Playlists.SetDescription(Playlist playlist, string new_description, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				RemotingUtils.WriteString(new_description, _s);
				_cx.CallMethod(_oid, 859, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends two Sooid values, profile first, under id 860. No reply handler is attached, so
	/// nothing reports the outcome.
	/// </summary>
	void Playlists.NotifyPlaylistActive(Sooid profileid, Sooid playlistid) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(profileid, _s);
				RemotingUtils.WriteSooid(playlistid, _s);
				_cx.CallMethod(_oid, 860, _s.ToArray());
			}
		});
	}

	/// <summary>
	/// count is written as an int after the profile id, under id 861. The reply decodes as a
	/// DataList&lt;Playlist&gt;.
	/// </summary>
	void Playlists.GetTopPlaylists(Sooid profileid, int count, ResultCallback<DataList<Playlist>> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(profileid, _s);
				RemotingUtils.WriteInteger(count, _s);
				_cx.CallMethod(_oid, 861, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (DataList<Playlist>)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<Playlist>>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<Playlist>>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Takes no arguments. The stream stays empty, so ToArray sends a zero-length argument array
	/// under id 862.
	/// </summary>
	void Playlists.GetRootPlaylistFolder(ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.CallMethod(_oid, 862, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the name, then the parent Sooid, under id 863. The reply decodes as the
	/// PlaylistFolder.
	/// </summary>
	void Playlists.NewFolder(string name, Sooid parentid, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteSooid(parentid, _s);
				_cx.CallMethod(_oid, 863, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Adds a caller-chosen folder Sooid between the name and the parent, under id 864, so the
	/// bytes differ from id 863 by that one Sooid.
	/// </summary>
	void Playlists.NewFolder(string name, Sooid folderid, Sooid parentid, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteString(name, _s);
				RemotingUtils.WriteSooid(folderid, _s);
				RemotingUtils.WriteSooid(parentid, _s);
				_cx.CallMethod(_oid, 864, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Sends the folder Sooid under id 865. The reply decodes as a PlaylistFolder, not a plain
	/// Result.
	/// </summary>
	void Playlists.DeleteFolder(Sooid folderid, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(folderid, _s);
				_cx.CallMethod(_oid, 865, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the folder Sooid, then the destination Sooid, under id 866.
	/// </summary>
	void Playlists.MoveFolder(Sooid folderid, Sooid destinationid, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(folderid, _s);
				RemotingUtils.WriteSooid(destinationid, _s);
				_cx.CallMethod(_oid, 866, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the folder Sooid, then the new name, under id 867.
	/// </summary>
	void Playlists.RenameFolder(Sooid folderid, string new_name, ResultCallback<PlaylistFolder> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				RemotingUtils.WriteSooid(folderid, _s);
				RemotingUtils.WriteString(new_name, _s);
				_cx.CallMethod(_oid, 867, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (PlaylistFolder)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<PlaylistFolder>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the playlist object, then the destination Sooid, under id 868. The reply decodes as a
	/// Playlist.
	/// </summary>
	void Playlists.MovePlaylist(Playlist playlist, Sooid destination_sooid, ResultCallback<Playlist> cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				RemotingUtils.WriteSooid(destination_sooid, _s);
				_cx.CallMethod(_oid, 868, _s.ToArray(), result => {
					if(result.IsSuccess) {
						int n = 0; var r = result.Value; var ret = (Playlist)_cx.GetObject(r, ref n);
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>(ret)));
					} else {
						if(cb_result != null) clientcx.Post(() => cb_result(new Result<Playlist>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Sends the playlist under id 869 and reports a plain Result.
	/// </summary>
	void Playlists.GeneratePlaylistImprover(Playlist playlist, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.CallMethod(_oid, 869, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends the playlist under id 870 and reports a plain Result.
	/// </summary>
	void Playlists.ReleasePlaylistImprover(Playlist playlist, ResultCallback cb_result) {
		Post(clientcx => {
			using(var _s = new MemoryStream()) {
				_cx.PutObject(playlist, _s, false);
				_cx.CallMethod(_oid, 870, _s.ToArray(), result => {
					if(cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
				});
			}
		});
	}

	/// <summary>
	/// Returns the value cached by the last Populate, through the base Read. No remote call is
	/// made, so the result is null before any update carries it and after an update that omits it.
	/// </summary>
	DataList<Playlist> Playlists.AllPlaylists {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_allplaylists); }
	}

	DataList<Playlist> Playlists.LocalPlaylists {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_localplaylists); }
	}

	DataList<PlaylistFolder> Playlists.AllPlaylistFolders {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_allplaylistfolders); }
	}

	PlaylistFolder Playlists.RootFolder {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_rootfolder); }
	}

	/// <summary>
	/// A flag reads false both before the first Populate and after any update that omits it. A
	/// false value therefore cannot tell "unsupported" apart from "not sent".
	/// </summary>
	bool Playlists.SupportsPlaylistParameters {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistparameters); }
	}

	bool Playlists.SupportsPlaylistImprover {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistimprover); }
	}

	bool Playlists.SupportsSmartPlaylists {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylists); }
	}

	bool Playlists.SupportsSmartPlaylistsV2 {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportssmartplaylistsv2); }
	}

	bool Playlists.SupportsPlaylistInsertionParameters {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistinsertionparameters); }
	}

	bool Playlists.SupportsPlaylistCoverImages {
		get { return Read(self => self._backing__Zalsabex_Broker_Api_Playlists_supportsplaylistcoverimages); }
	}

	/// <summary>
	/// Static, so one key object serves every instance of this proxy. The Changed add and remove
	/// accessors and Populate must all use it for handlers to fire.
	/// </summary>
	static Event<Action<Playlists>> Zalsabex_Broker_Api_Playlists_ChangedEvent = new Event<Action<Playlists>>();
}
