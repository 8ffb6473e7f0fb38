/*
 * Mirrors a remote playlist service on the client and turns each interface call into a remoting
 * request. State arrives only through the internal Populate method. On updates Populate clears the
 * fields with Reset first, and the getters return the cached values through Read. Each outgoing
 * call posts a delegate through Post. That delegate writes the arguments into a MemoryStream and
 * sends the bytes with CallMethod, using _oid and a method id. When a callback is given, the reply
 * is decoded with GetObject and the result is posted back through clientcx. The Changed event
 * fires after each non-initial Populate, and NotifyEvent rejects every event id.
 */
using System.Linq;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Client-side proxy for the server's playlist service object. Read-only state arrives through
/// Populate and is read through Read. Every request is serialized and sent through the remoting
/// context with a fixed method id. Method ids 822 to 870 and the order in which each method writes
/// its arguments form the wire contract with the server. Renumbering a call or reordering its
/// writes makes the server decode the wrong method or garbage arguments.
/// </summary>
public class Eldelin_Broker_Api_Playlists_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Playlists_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Playlists
{
  /// <summary>
  /// One context serves both directions. CallMethod sends requests, PutObject writes object
  /// arguments, and GetObject decodes property values and replies. It is readonly and set only in
  /// the constructor, and Copy shares this same instance with the clone.
  /// </summary>
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  /// <summary>
  /// Server-side identity of the object this proxy stands for. Every CallMethod passes it first, so
  /// all requests from this proxy are addressed to that one object. ObjectId exposes the same value
  /// to the remoting layer.
  /// </summary>
  private readonly long _oid;
  /// <summary>
  /// Cache for LocalId 1. Populate stores the result of a cast on whatever GetObject decoded. A
  /// null on the wire stores null. An object of another type throws InvalidCastException at the
  /// cast, before the field is assigned.
  /// </summary>
  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_Playlists_allplaylists;
  /// <summary>
  /// Cache for LocalId 2, read by LocalPlaylists. It has the same null and cast behaviour as the
  /// all-playlists field.
  /// </summary>
  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_Playlists_localplaylists;
  /// <summary>
  /// Cache for LocalId 3. It holds folder objects rather than playlists and is read by
  /// AllPlaylistFolders.
  /// </summary>
  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PlaylistFolder> _backing__Eldelin_Broker_Api_Playlists_allplaylistfolders;
  /// <summary>
  /// Cache for LocalId 4: a single folder object, not a list, returned by RootFolder.
  /// GetRootPlaylistFolder (method 862) fetches a folder through its callback and never writes this
  /// field.
  /// </summary>
  private Zalsabex.Broker.Api.PlaylistFolder _backing__Eldelin_Broker_Api_Playlists_rootfolder;
  /// <summary>
  /// Cache for LocalId 5. This flag and the other five are read with ReadBoolean, so each takes one
  /// boolean value from the stream. Every flag drops back to false whenever Reset runs.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportsplaylistparameters;
  /// <summary>
  /// Cache for LocalId 6, exposed as SupportsPlaylistImprover.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportsplaylistimprover;
  /// <summary>
  /// Cache for LocalId 7, exposed as SupportsSmartPlaylists.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylists;
  /// <summary>
  /// Cache for LocalId 8. It is independent of the LocalId 7 flag, and each is set only by its own
  /// id, so a stream can set one true and leave the other false.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylistsv2;
  /// <summary>
  /// Cache for LocalId 9, exposed as SupportsPlaylistInsertionParameters.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportsplaylistinsertionparameters;
  /// <summary>
  /// Cache for LocalId 10, the last numbered case in Populate's switch, exposed as
  /// SupportsPlaylistCoverImages.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_Playlists_supportsplaylistcoverimages;
  /// <summary>
  /// Stores only the context and the id. The cached fields begin at their type defaults, which are
  /// the same values Reset assigns. That is why Populate can skip Reset on the initial fill and
  /// still start from a cleared state. Because the constructor is internal, only code in this
  /// assembly can create a proxy.
  /// </summary>
  internal Eldelin_Broker_Api_Playlists_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  /// <summary>
  /// MemberwiseClone is shallow. The copy shares _cx, _oid and the same list and folder objects as
  /// the original. Only the field slots themselves are separate.
  /// </summary>
  protected override Eldelin_Broker_Api_Playlists_Proxy Copy()
  {
    var copy = (Eldelin_Broker_Api_Playlists_Proxy)MemberwiseClone();
    return copy;
  }
  /// <summary>
  /// Context and ObjectId are explicit interface implementations. They can be reached only through
  /// an IReferenceTypeProxy reference, not through a variable typed as the proxy class.
  /// </summary>
  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  /// <summary>
  /// Returns every cached property to its default: lists and the root folder to null, capability
  /// flags to false. Populate relies on this so that absent properties read as unset.
  /// </summary>
  internal void Reset()
  {
    // For the reference-typed fields, default(...) is null. After Reset, the list and folder
    // getters return null until a later Populate assigns them.
    _backing__Eldelin_Broker_Api_Playlists_allplaylists = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>);
    _backing__Eldelin_Broker_Api_Playlists_localplaylists = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>);
    _backing__Eldelin_Broker_Api_Playlists_allplaylistfolders = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PlaylistFolder>);
    _backing__Eldelin_Broker_Api_Playlists_rootfolder = default(Zalsabex.Broker.Api.PlaylistFolder);
    _backing__Eldelin_Broker_Api_Playlists_supportsplaylistparameters = false;
    _backing__Eldelin_Broker_Api_Playlists_supportsplaylistimprover = false;
    _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylists = false;
    _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylistsv2 = false;
    _backing__Eldelin_Broker_Api_Playlists_supportsplaylistinsertionparameters = false;
    // Here default is the bool default, false, the same value the other five flags get in the
    // lines above.
    _backing__Eldelin_Broker_Api_Playlists_supportsplaylistcoverimages = default;
  }
  /// <summary>
  /// Applies a property stream from the server. The stream is a sequence of (index, value) pairs
  /// ended by an index of 0. Each index selects an entry in props, and that entry's LocalId picks
  /// the backing field. For example, the stream 1, &lt;list&gt;, 5, true, 0 sets the all-playlists
  /// list and the parameters flag, then stops.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // On an update (not the initial fill) the fields are cleared before reading. Any property the
    // server leaves out of this stream therefore drops to null or false. Each update must carry
    // the full state, not a delta.
    if (!initial)
    {
      // The barrier comes before Reset and the reads, so the clearing and refilling happen under
      // it as one step.
      WriteBarrier(false);
      // Reset runs only on updates. On the initial fill the fields still hold the defaults left by
      // the constructor.
      Reset();
    }
    // ReadFlexInt advances pos past the index, so each value is read from just after its own
    // index. An index of 0 is the terminator and is never used to look up props. Any other index
    // must lie inside props, or the lookup throws.
    var max = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos);
    // The next index is read only after the current value has been fully consumed, so pos always
    // sits on an index when the condition is tested. If the first index is 0, the body never runs.
    // An update then leaves every field at its Reset default, and an initial fill leaves them at
    // their constructor defaults.
    for (; max != 0; max = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos))
    {
      // The wire index and LocalId differ. The wire index comes from the server's numbering, and
      // props maps it to this proxy's fixed field ids 1 to 9.
      var p = props[max];
      // The case is chosen by props[max].LocalId, not by max itself. If props[3].LocalId were 5,
      // the stream 3, true, 0 would set the parameters flag and leave every other field as it was.
      switch (p.LocalId)
      {
        case 1:
        // GetObject reads one whole object starting at pos and leaves pos just past it, so the
        // next ReadFlexInt lands on the following index.
        _backing__Eldelin_Broker_Api_Playlists_allplaylists = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(r, ref pos);
        break;
        case 2:
        _backing__Eldelin_Broker_Api_Playlists_localplaylists = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(r, ref pos);
        break;
        case 3:
        _backing__Eldelin_Broker_Api_Playlists_allplaylistfolders = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PlaylistFolder>)_cx.GetObject(r, ref pos);
        break;
        case 4:
        // The root folder is a single object, so it is cast to PlaylistFolder rather than to a
        // DataList.
        _backing__Eldelin_Broker_Api_Playlists_rootfolder = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);
        break;
        case 5:
        // ReadBoolean moves pos past the one boolean it reads, in the same way GetObject does for
        // objects.
        _backing__Eldelin_Broker_Api_Playlists_supportsplaylistparameters = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
        case 6:
        _backing__Eldelin_Broker_Api_Playlists_supportsplaylistimprover = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
        case 7:
        _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylists = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
        case 8:
        _backing__Eldelin_Broker_Api_Playlists_supportssmartplaylistsv2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
        case 9:
        _backing__Eldelin_Broker_Api_Playlists_supportsplaylistinsertionparameters = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
        case 10:
        // The short name RemotingUtils resolves through the using directive at the top of the
        // file, so it is the same helper the other cases call by full name.
        _backing__Eldelin_Broker_Api_Playlists_supportsplaylistcoverimages = RemotingUtils.ReadBoolean(r, ref pos);
        break;
        // An id this proxy does not know is skipped by the mapping itself. This keeps pos aligned
        // so the properties after it still decode. Without the Skip, every following read would
        // start mid-value.
        default:
        p.Skip(r, ref pos);
        break;
      }
    }
    // Listeners are told only about updates, never about the initial fill. At that point no
    // handler can have seen an earlier state.
    if (!initial)
      FireEvent(Eldelin_Broker_Api_Playlists_ChangedEvent, h => h(this));
  }
  /// <summary>
  /// The field is static, so this one Event object is shared by every instance of this proxy. Add
  /// and remove go through it for all of them.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Playlists>> Eldelin_Broker_Api_Playlists_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Playlists>>();
  /// <summary>
  /// This interface declares no server events. Any event id reaching here throws, so adding a
  /// server event needs a matching case that reads its payload from r at pos.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    // The switch has only a default branch. Every eid ends in the exception, and r and pos are
    // left unread.
    switch (eid)
    {
      default:
      // The message carries the numeric id: an eid of 7 gives "unknown event id: 7".
      throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }
  /// <summary>
  /// The event is an explicit interface implementation, so handlers can be added only through a
  /// Playlists reference. Both accessors go straight to the static Event. Populate passes this
  /// proxy as the handler's argument, so a handler can tell which proxy was updated.
  /// </summary>
  event System.Action<Zalsabex.Broker.Api.Playlists> Zalsabex.Broker.Api.Playlists.Changed
  {
    add
    {
      AddHandler(Eldelin_Broker_Api_Playlists_ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(Eldelin_Broker_Api_Playlists_ChangedEvent, value);
    }
  }
  /// <summary>
  /// Writes the playlist with PutObject as an object reference and sends method 822. The reply is
  /// decoded even when cb_result is null; only the post of the result is skipped. The callback
  /// always runs through clientcx.Post, never directly inside the reply handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GetPlaylist(Zalsabex.Broker.Api.PlaylistBase playlist, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // Serialization runs inside the posted delegate. Arguments are read when that delegate runs,
    // so objects and sequences passed in should not change after the call. On success, the reply
    // bytes hold one object decoded from position 0. On failure, the failed result itself is
    // wrapped and handed on.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.CallMethod(_oid, 822, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// WriteSooid writes the id value itself, not an object reference. Apart from the argument
  /// encoding and method 823, reply decoding and the null-callback handling match the object
  /// overload.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GetPlaylist(System.Sooid playlistId, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // Same as the object overload, but the playlist is sent by id and uses a separate method id,
    // 823.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(playlistId, w);            _cx.CallMethod(_oid, 823, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// Sends one raw folder id as method 824. The reply is cast to PlaylistFolder inside the reply
  /// handler. If the server returned another object type, the cast would throw before clientcx.Post
  /// runs, and the callback would not be invoked.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GetPlaylistFolder(System.Sooid playlistFolderId, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(playlistFolderId, w);            _cx.CallMethod(_oid, 824, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// One parameters object goes out as method 825, and the reply is decoded as a single Playlist.
  /// On failure, cb_result gets a Result&lt;Playlist&gt; built from the failed result, so the
  /// caller still sees the failure rather than a null playlist.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CreatePlaylistFromParameters(Zalsabex.Broker.Api.PlaylistParameters parameters, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(parameters, w);            _cx.CallMethod(_oid, 825, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// Writes the playlist first, then the parameters, as method 826. Base.Result is built from the
  /// raw result without checking IsSuccess. No reply bytes are decoded, so any value the server
  /// returns is ignored.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.UpdatePlaylist(Zalsabex.Broker.Api.Playlist playlist, Zalsabex.Broker.Api.PlaylistParameters parameters, Base.ResultCallback cb_result)
  {
    // The reply carries no value, so only success or failure reaches the callback, through a
    // non-generic Result.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.PutObject(parameters, w);            _cx.CallMethod(_oid, 826, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Strings go through WriteString and the flag through WriteBoolean, as method 827. The same
  /// four-argument prefix opens methods 828, 829 and 830. A server-side change to that prefix would
  /// have to be matched in all four.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CreatePlaylist(Zalsabex.Broker.Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // Write order is profile, name, description, overwrite flag. The server reads the arguments
    // positionally in this order.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(profile, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(description, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, w);            _cx.CallMethod(_oid, 827, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// The zone is written with PutObject after the overwrite flag, as method 828. The reply is
  /// decoded as the created Playlist.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CreatePlaylistFromZone(Zalsabex.Broker.Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, Zalsabex.Broker.Api.Zone zone, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // Same argument prefix as CreatePlaylist, with the zone appended last.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(profile, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(description, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, w);            _cx.PutObject(zone, w);            _cx.CallMethod(_oid, 828, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// Count() comes from System.Linq and runs inside the posted delegate. A null mediaids therefore
  /// throws there, not at the call site. Example: mediaids {5, 9} writes the prefix placeholder,
  /// the count 2, then 5 and 9 as longs, and then EndLengthPrefix patches the prefix. An empty
  /// sequence writes a count of 0 and no longs.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CreatePlaylistFromMediaIds(Zalsabex.Broker.Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, System.Collections.Generic.IEnumerable<long> mediaids, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // The id list is framed by a length prefix. The offset from BeginLengthPrefix is patched by
    // EndLengthPrefix once the count and every long are written. Count() and foreach each
    // enumerate mediaids, so the sequence must yield the same items both times. Otherwise the
    // written count and the number of elements disagree.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(profile, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(description, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, w);            var lenOffset_mediaids = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(mediaids.Count(), w);            foreach (var v_mediaids in mediaids)            {              Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(v_mediaids, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_mediaids);            _cx.CallMethod(_oid, 829, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// The source playlist is written with PutObject after the shared prefix, and the call is sent as
  /// method 830. The reply is decoded as the newly created Playlist, separate from the source
  /// argument.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CreatePlaylistFromPlaylist(Zalsabex.Broker.Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // Same argument prefix as CreatePlaylist, with the source playlist appended last.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(profile, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(description, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, w);            _cx.PutObject(playlist, w);            _cx.CallMethod(_oid, 830, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// Writes the playlist, then the prefixed block of items, each written with PutObject, as method
  /// 831. CallMethod is called without a reply handler, so nothing in this proxy ever runs when the
  /// server answers.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.RemoveItems(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items)
  {
    // No callback is given, so the call is fire-and-forget: a server failure is not reported to
    // the caller. The item list is framed with a length prefix and a count, as in the other list
    // arguments.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), w);            foreach (var v_items in items)            {              _cx.PutObject(v_items, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_items);            _cx.CallMethod(_oid, 831, w.ToArray());          }      });
  }
  /// <summary>
  /// The layout is: playlist, prefixed block of longs, insertion point as an int, then
  /// relative_to_item. This same tail of insertion point and relative item follows every list
  /// argument in the insert and move methods below. Sent as method 832.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertMedia(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<long> mediaids, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // The insertion point enum is sent as its int value, so its numbering must match the server's.
    // relative_to_item is written after it, even when the insertion point may not need a reference
    // item.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_mediaids = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(mediaids.Count(), w);            foreach (var v_mediaids in mediaids)            {              Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(v_mediaids, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_mediaids);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 832, w.ToArray());          }      });
  }
  /// <summary>
  /// From here through 845, each insert kind has a pair of ids. The even id (832, 834, …) is the
  /// form without a callback, and the odd id is the callback form. The same bytes sent under the
  /// other id would reach a different handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertMedia(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<long> mediaids, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Same payload as the fire-and-forget overload, but with method id 833. This overload decodes
    // a PlaylistInsertionResult from the reply.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_mediaids = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(mediaids.Count(), w);            foreach (var v_mediaids in mediaids)            {              Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(v_mediaids, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_mediaids);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 833, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// The album layout matches InsertMedia, except that each element is written with PutObject
  /// rather than WriteLong. A null element goes to PutObject like any other, and the count still
  /// includes it. Sent as method 834.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertAlbums(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. Albums are written as objects inside the length-prefixed block. albums is
    // enumerated twice, once to count and once to write.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_albums = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), w);            foreach (var v_albums in albums)            {              _cx.PutObject(v_albums, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_albums);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 834, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 835. Even if cb_result is null, the reply is still cast to PlaylistInsertionResult
  /// before the null check, so a reply of the wrong type still throws in the reply handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertAlbums(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertAlbums, with method id 835 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_albums = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), w);            foreach (var v_albums in albums)            {              _cx.PutObject(v_albums, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_albums);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 835, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Each track is written with PutObject between BeginLengthPrefix and EndLengthPrefix. The count
  /// written first is tracks.Count() from its own enumeration. Sent as method 836 with no reply
  /// handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertTracks(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. Tracks are written as objects inside the length-prefixed block. tracks is
    // enumerated twice.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_tracks = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), w);            foreach (var v_tracks in tracks)            {              _cx.PutObject(v_tracks, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_tracks);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 836, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 837. The callback gets the decoded PlaylistInsertionResult on success, or a result
  /// wrapping the failure otherwise, always through clientcx.Post.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertTracks(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertTracks, with method id 837 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_tracks = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), w);            foreach (var v_tracks in tracks)            {              _cx.PutObject(v_tracks, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_tracks);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 837, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Works are written element by element with PutObject and then followed by the insertion point
  /// and relative item. Sent as method 838 with no reply handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertWorks(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBase> works, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. Works are written as objects inside the length-prefixed block. works is
    // enumerated twice.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_works = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(works.Count(), w);            foreach (var v_works in works)            {              _cx.PutObject(v_works, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_works);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 838, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 839. Apart from the id and the reply handling, the bytes are the same as those of the
  /// form without a callback.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertWorks(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBase> works, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertWorks, with method id 839 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_works = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(works.Count(), w);            foreach (var v_works in works)            {              _cx.PutObject(v_works, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_works);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 839, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Same layout as the other object inserts, with PerformanceBase elements, sent as method 840
  /// without a reply handler.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPerformances(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. Performances are written as objects inside the length-prefixed block.
    // performances is enumerated twice.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_performances = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performances.Count(), w);            foreach (var v_performances in performances)            {              _cx.PutObject(v_performances, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_performances);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 840, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 841. The reply is decoded from position 0 as a single PlaylistInsertionResult. Any
  /// bytes after that object are not read.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPerformances(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertPerformances, with method id 841 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_performances = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performances.Count(), w);            foreach (var v_performances in performances)            {              _cx.PutObject(v_performances, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_performances);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 841, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// PerformerBase elements are written with PutObject. This method, 842, and InsertComposers, 844,
  /// send byte-identical payloads for the same arguments.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPerformers(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. Performers are written as objects inside the length-prefixed block.
    // performers is enumerated twice.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_performers = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performers.Count(), w);            foreach (var v_performers in performers)            {              _cx.PutObject(v_performers, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_performers);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 842, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 843, the callback form of the performer insert.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPerformers(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertPerformers, with method id 843 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_performers = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performers.Count(), w);            foreach (var v_performers in performers)            {              _cx.PutObject(v_performers, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_performers);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 843, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Same PerformerBase element type and byte layout as InsertPerformers. Only method id 844
  /// separates the two on the wire.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertComposers(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Composers use the same element type as performers, but a separate method id, 844, tells the
    // server which kind they are.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_composers = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(composers.Count(), w);            foreach (var v_composers in composers)            {              _cx.PutObject(v_composers, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_composers);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 844, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 845, the callback form of the composer insert, decoding a PlaylistInsertionResult.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertComposers(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of InsertComposers, with method id 845 and an identical payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_composers = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(composers.Count(), w);            foreach (var v_composers in composers)            {              _cx.PutObject(v_composers, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_composers);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 845, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// This form, method 846, writes no profile. The first object on the wire is the target playlist,
  /// followed by the prefixed list of playlists to insert.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPlaylists(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Playlist> playlists, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Fire-and-forget. The payload starts with the target playlist and has no profile.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_playlists = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(playlists.Count(), w);            foreach (var v_playlists in playlists)            {              _cx.PutObject(v_playlists, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_playlists);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 846, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 847. The profile is written first, then the target playlist, so the same playlists list
  /// sits one object later in the payload than in the form without a callback.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertPlaylists(Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Playlist> playlists, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Unlike the fire-and-forget overload, this one writes a profile before the target playlist.
    // The two payloads are not interchangeable even apart from the method id.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(profile, w);            _cx.PutObject(playlist, w);            var lenOffset_playlists = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(playlists.Count(), w);            foreach (var v_playlists in playlists)            {              _cx.PutObject(v_playlists, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_playlists);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 847, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 848. The reply is cast to PlaylistDuplicateCheckResult, and on failure the callback
  /// gets a Result of that type wrapping the failure.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CheckDuplicate(Zalsabex.Broker.Api.PlaylistDuplicateCheckParameters parameters, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistDuplicateCheckResult> cb_result)
  {
    // A single parameters object goes out and a single result object comes back.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(parameters, w);            _cx.CallMethod(_oid, 848, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistDuplicateCheckResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistDuplicateCheckResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistDuplicateCheckResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 849. Unlike the other inserts, there is no list, insertion point or relative item on
  /// the wire. Everything besides the target playlist travels inside the one parameters object.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.InsertMediaUnified(Zalsabex.Broker.Api.Playlist playlist, Zalsabex.Broker.Api.PlaylistInsertionParameters parameters, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Takes the target playlist and one parameters object, in that order.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.PutObject(parameters, w);            _cx.CallMethod(_oid, 849, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 850, sent without a reply handler. The layout is: source, target, prefixed items,
  /// insertion point as an int, relative item.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.MoveItemsFromPlaylist(Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Writes the source playlist, then the target, then the items. Swapping the first two writes
    // would move items the other way. Fire-and-forget.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(from_playlist, w);            _cx.PutObject(to_playlist, w);            var lenOffset_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), w);            foreach (var v_items in items)            {              _cx.PutObject(v_items, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_items);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 850, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 851. It differs from MoveItemsFromPlaylist only in the id, so the server chooses copy
  /// or move from the id alone.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CopyItemsFromPlaylist(Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item)
  {
    // Same payload as MoveItemsFromPlaylist, with method id 851. Fire-and-forget.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(from_playlist, w);            _cx.PutObject(to_playlist, w);            var lenOffset_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), w);            foreach (var v_items in items)            {              _cx.PutObject(v_items, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_items);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 851, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 852. The callback receives a PlaylistInsertionResult, the same reply type as the insert
  /// methods.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.CopyItemsFromPlaylist(Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistInsertionResult> cb_result)
  {
    // Callback form of the copy, with method id 852 and the same payload.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(from_playlist, w);            _cx.PutObject(to_playlist, w);            var lenOffset_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), w);            foreach (var v_items in items)            {              _cx.PutObject(v_items, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_items);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 852, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistInsertionResult)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistInsertionResult>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 853. cb_done gets a Base.Result built from the raw result whatever IsSuccess is;
  /// nothing is decoded from the reply bytes.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.MoveItems(Zalsabex.Broker.Api.Playlist playlist, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback cb_done)
  {
    // Completion is reported through cb_done, which carries only success or failure.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            var lenOffset_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), w);            foreach (var v_items in items)            {              _cx.PutObject(v_items, w);            }            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(w, lenOffset_items);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 853, w.ToArray(), result =>            {              if (cb_done != null) clientcx.Post(() => cb_done.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 854. The item is written directly after the playlist, followed by the insertion point
  /// and the relative item.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.MoveItem(Zalsabex.Broker.Api.Playlist playlist, Zalsabex.Broker.Api.PlaylistItem item, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback cb_done)
  {
    // A single item is written as one object, with no count or length prefix, unlike MoveItems.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.PutObject(item, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)insertionpoint, w);            _cx.PutObject(relative_to_item, w);            _cx.CallMethod(_oid, 854, w.ToArray(), result =>            {              if (cb_done != null) clientcx.Post(() => cb_done.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 855. The profile is written with PutObject after the playlist, and only the outcome is
  /// reported.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.SetProfile(Zalsabex.Broker.Api.Playlist playlist, Zalsabex.Broker.Api.Profile profile, Base.ResultCallback cb_done)
  {
    // Writes the playlist, then the profile. Only success or failure is reported.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.PutObject(profile, w);            _cx.CallMethod(_oid, 855, w.ToArray(), result =>            {              if (cb_done != null) clientcx.Post(() => cb_done.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 856. With a null cb_result the request is still sent and the outcome is simply dropped.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.Delete(Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback cb_result)
  {
    // The playlist is sent as an object reference. Only success or failure is reported.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.CallMethod(_oid, 856, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 857. The layout is: playlist, name as a string, then the overwrite flag as a boolean.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.Rename(Zalsabex.Broker.Api.Playlist playlist, string name, bool overwrite_on_duplicate_name, Base.ResultCallback cb_result)
  {
    // Carries the overwrite flag after the name, under method id 857.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(overwrite_on_duplicate_name, w);            _cx.CallMethod(_oid, 857, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 858. The layout is the playlist and the name only, with nothing after the string.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.Rename(Zalsabex.Broker.Api.Playlist playlist, string name, Base.ResultCallback cb_result)
  {
    // Has no overwrite flag and uses method id 858, so the server tells the two Rename forms apart
    // by id alone.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            _cx.CallMethod(_oid, 858, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 859. The new description is written with WriteString after the playlist object.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.SetDescription(Zalsabex.Broker.Api.Playlist playlist, string new_description, Base.ResultCallback cb_result)
  {
    // Writes the playlist, then the new description. Only success or failure is reported.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(new_description, w);            _cx.CallMethod(_oid, 859, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 860, sent without a reply handler. Both arguments are raw ids, not object references.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.NotifyPlaylistActive(System.Sooid profileid, System.Sooid playlistid)
  {
    // Both ids are written as raw ids, profile first. Fire-and-forget, so nothing reports back.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(playlistid, w);            _cx.CallMethod(_oid, 860, w.ToArray());          }      });
  }
  /// <summary>
  /// Method 861. The count is written with WriteInteger exactly as given, with no range check here,
  /// so 0 or a negative value reaches the server as is. The reply is cast to
  /// DataList&lt;Playlist&gt;.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GetTopPlaylists(System.Sooid profileid, int count, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>> cb_result)
  {
    // count is written as a plain int after the profile id. The reply is decoded as a list of
    // playlists.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(count, w);            _cx.CallMethod(_oid, 861, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 862. w stays empty, so w.ToArray() is a zero-length array. The reply folder goes only
  /// to the callback and does not update the cached root folder.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GetRootPlaylistFolder(Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // The request has no arguments, so an empty payload is sent.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.CallMethod(_oid, 862, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 863. The layout is: name as a string, then the parent id.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.NewFolder(string name, System.Sooid parentid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // Writes the name, then the parent id, under method id 863.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(parentid, w);            _cx.CallMethod(_oid, 863, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 864. The layout is: name, folder id, parent id. It has one more raw id than the other
  /// NewFolder overload.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.NewFolder(string name, System.Sooid folderid, System.Sooid parentid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // Writes the name, then the folder id, then the parent id. It is told apart from the
    // two-argument overload only by method id 864.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(folderid, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(parentid, w);            _cx.CallMethod(_oid, 864, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 865, sending only the folder id. On success the callback gets whatever folder object
  /// the server put in the reply.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.DeleteFolder(System.Sooid folderid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // The reply is decoded as a folder even for a delete.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(folderid, w);            _cx.CallMethod(_oid, 865, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 866. The folder id comes first and the destination id second; swapping the two writes
  /// would swap their roles on the server.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.MoveFolder(System.Sooid folderid, System.Sooid destinationid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // Writes the folder id, then the destination id, and decodes the returned folder.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(folderid, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(destinationid, w);            _cx.CallMethod(_oid, 866, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 867. The raw folder id is written first, then the new name as a string.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.RenameFolder(System.Sooid folderid, string new_name, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
  {
    // Writes the folder id, then the new name, and decodes the returned folder.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(folderid, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(new_name, w);            _cx.CallMethod(_oid, 867, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.PlaylistFolder>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 868. The callback gets the Playlist decoded from the reply, which is a separate object
  /// from the playlist argument.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.MovePlaylist(Zalsabex.Broker.Api.Playlist playlist, System.Sooid destination_sooid, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
  {
    // The playlist goes as an object and the destination as a raw id. The returned playlist is
    // decoded from the reply.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(destination_sooid, w);            _cx.CallMethod(_oid, 868, w.ToArray(), result =>            {              if (result.IsSuccess)              {                int pos = 0;                var r = result.Value;                var ret = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(ret)));              }              else              {                if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Playlist>(result)));              }            });          }      });
  }
  /// <summary>
  /// Method 869. Only the playlist is sent, and the callback gets a Base.Result without any decoded
  /// value.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.GeneratePlaylistImprover(Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback cb_result)
  {
    // Only success or failure is reported.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.CallMethod(_oid, 869, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  /// <summary>
  /// Method 870. It has the same payload shape as GeneratePlaylistImprover, and only the id tells
  /// the server which action to take.
  /// </summary>
  void Zalsabex.Broker.Api.Playlists.ReleasePlaylistImprover(Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback cb_result)
  {
    // Only success or failure is reported.
    Post(clientcx => {          using (var w = new System.IO.MemoryStream())          {            _cx.PutObject(playlist, w);            _cx.CallMethod(_oid, 870, w.ToArray(), result =>            {              if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result(result)));            });          }      });
  }
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> Zalsabex.Broker.Api.Playlists.AllPlaylists
  {
    get
    {
      // Reads through Read rather than the field directly, so the value is taken the way the
      // shared-object base provides. The result is null until Populate has set it.
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_allplaylists);
    }
  }
  /// <summary>
  /// Returns null until LocalId 2 has been applied, and null again after any update that leaves
  /// LocalId 2 out.
  /// </summary>
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> Zalsabex.Broker.Api.Playlists.LocalPlaylists
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_localplaylists);
    }
  }
  /// <summary>
  /// Reads the LocalId 3 cache through Read. It is null before the first Populate that carries that
  /// property.
  /// </summary>
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PlaylistFolder> Zalsabex.Broker.Api.Playlists.AllPlaylistFolders
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_allplaylistfolders);
    }
  }
  /// <summary>
  /// Returns the cached LocalId 4 folder. It is null whenever the last Populate did not carry that
  /// property.
  /// </summary>
  Zalsabex.Broker.Api.PlaylistFolder Zalsabex.Broker.Api.Playlists.RootFolder
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_rootfolder);
    }
  }
  /// <summary>
  /// false both before the first Populate and after any update that leaves this property out.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsPlaylistParameters
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportsplaylistparameters);
    }
  }
  /// <summary>
  /// False until a Populate carries LocalId 6 with true, and false again after an update that
  /// leaves it out.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsPlaylistImprover
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportsplaylistimprover);
    }
  }
  /// <summary>
  /// Reflects only LocalId 7. The V2 flag below is a separate field and can differ.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsSmartPlaylists
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportssmartplaylists);
    }
  }
  /// <summary>
  /// Reflects only LocalId 8, which Populate reads apart from LocalId 7.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsSmartPlaylistsV2
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportssmartplaylistsv2);
    }
  }
  /// <summary>
  /// Reads the LocalId 9 flag through Read. Like every other flag, it is false after Reset.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsPlaylistInsertionParameters
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportsplaylistinsertionparameters);
    }
  }

  /// <summary>
  /// Reads the LocalId 10 flag through Read, which is false until that property arrives.
  /// </summary>
  bool Zalsabex.Broker.Api.Playlists.SupportsPlaylistCoverImages
  {
    get { return Read(h => h._backing__Eldelin_Broker_Api_Playlists_supportsplaylistcoverimages); }
  }
}
