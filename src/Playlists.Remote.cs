/*
 * Serves a playlist service to remote clients through a broker remoting context, in both
 * directions. The remoting layer builds the adapter with a context, and every encode and decode
 * step afterwards goes through it. Create and Populate handle the client-side proxy: Create builds
 * it for an object id and Populate hands it the property bytes. Serialize writes the service's
 * current state to a stream. Call reads a request's arguments from a byte array through a shared
 * ref cursor, invokes the service, and builds the reply inside the service's callback rather than
 * on return. The only state the adapter keeps is the context field, so all per-request data lives
 * in locals and closures.
 */
using System;
using Base;

using System.IO;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter between the remoting layer and the playlist service. Serialize sends the service state
/// to clients as tagged fields. Call decodes a request by method id, forwards it to the service,
/// and returns the encoded result or error through the callback.
/// </summary>
public class Eldelin_Broker_Api_Playlists_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context that decodes object references from requests and encodes results into
    /// replies.
    /// </summary>
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// The constructor assigns the adapter's only field, so after it runs nothing in the adapter
    /// changes again. Every call keeps its own data in locals and in the lambdas passed to the
    /// service.
    /// </summary>
    public Eldelin_Broker_Api_Playlists_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        // The context is stored as given, with no null check.
        _cx = cx;
    }
    /// <summary>
    /// Returns a capacity for presizing a list, clamped to the bytes left after pos, so a large or
    /// negative count read from the request cannot reserve a huge buffer before any element is
    /// read. For example, count 1000000 with r.Length 50 and pos 10 gives 40, and count -3 gives 0.
    /// The value is only a hint, since the read loop still runs count times.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos)
    {
        // If pos is already past the end of r, r.Length - pos is negative and the outer Max still
        // returns 0. For example, r.Length 20, pos 25 and count 4 gives Max(0, Min(4, -5)) = 0. An
        // empty r with pos 0 gives 0 for any count.
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }
    /// <summary>
    /// Builds the client-side proxy for the object id that the remoting layer hands in.
    /// </summary>
    public object Create(long oid)
    {
        // A new proxy is built on every call, and nothing here caches proxies by oid. The proxy
        // receives the same context, so it decodes and encodes with the same object table as the
        // adapter.
        return new Eldelin_Broker_Api_Playlists_Proxy(_cx, oid);
    }
    /// <summary>
    /// The object must be the proxy produced by Create, or the cast throws. Decoding of the
    /// properties is left to the proxy, which advances pos.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj,
                         bool initial, byte[] r, ref int pos)
    {
        // A wrong type throws InvalidCastException before any byte is consumed, so pos is
        // unchanged in that case.
        var h = (Eldelin_Broker_Api_Playlists_Proxy)obj;
        // pos is passed by ref, so the proxy's reads advance the caller's cursor directly. initial
        // is forwarded unchanged for the proxy to act on.
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes the state as a sequence of tag and value pairs, ending with tag 0. A null reference
    /// or a false flag is left out entirely, so a reader must treat a missing tag as null or false.
    /// Tags 1 to 9 and their order are part of the wire format and must match the client.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        // Serialize casts to the service type, while Populate casts to the proxy type. A wrong
        // object throws here, before anything is written, so the stream is left untouched.
        var h = (Zalsabex.Broker.Api.Playlists)obj;
        // Objects are written with PutObject by reference, with the false flag, just like the
        // results in Call.
        if (h.AllPlaylists != null) {
            // The tag is written before its value, so a reader can pick how to decode the bytes
            // that follow from the tag alone. For example, a state with only RootFolder set and
            // SupportsSmartPlaylists true writes tag 4, the folder reference, tag 7, true, then
            // tag 0.
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.AllPlaylists, stream, false);
        }
        // Each object field is tested on its own, so any subset of tags 1 to 4 may appear, always
        // in ascending order.
        if (h.LocalPlaylists != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.LocalPlaylists, stream, false);
        }
        // Tags are written in ascending order, but fields that are skipped leave gaps. A reader
        // that requires consecutive tags would fail on a state where LocalPlaylists is null but
        // AllPlaylistFolders is set, which writes tag 1 and then tag 3.
        if (h.AllPlaylistFolders != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.AllPlaylistFolders, stream, false);
        }
        // RootFolder is written as tag 4 separately from the folder list in tag 3. A client can
        // therefore receive the root without the full list, or the list without the root.
        if (h.RootFolder != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.RootFolder, stream, false);
        }
        // A capability flag is written only when true, so the boolean after the tag is always true
        // here. A client learns of false only by the tag being absent.
        if (h.SupportsPlaylistParameters) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.SupportsPlaylistParameters, stream);
        }
        if (h.SupportsPlaylistImprover) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(h.SupportsPlaylistImprover, stream);
        }
        if (h.SupportsSmartPlaylists) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(h.SupportsSmartPlaylists, stream);
        }
        // Each capability has its own tag and is tested independently. Tags 7 and 8 may both
        // appear, or only one of them, depending on which flags are true.
        if (h.SupportsSmartPlaylistsV2) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(h.SupportsSmartPlaylistsV2, stream);
        }
        // Tag 9 is the last value tag, and it is always followed directly by the terminating tag 0
        // below.
        if (h.SupportsPlaylistInsertionParameters) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(h.SupportsPlaylistInsertionParameters, stream);
        }
        // Tag 0 marks the end of the field list, and the reader stops here.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Bind and Unbind do nothing for this type.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Dispatches request methodid, reading its arguments from r starting at pos in the exact order
    /// the client wrote them. Reordering or skipping a read shifts every later field. The ids run
    /// from 800 to 848. A case with a callback replies through cb_result once the service answers.
    /// A case without a callback, such as 809, 810 or 838, never calls cb_result here. An unknown
    /// id throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos,
                     ResultCallback<byte[]> cb_result)
    {
        // The object must be the service instance itself, not a proxy.
        var h = (Zalsabex.Broker.Api.Playlists)obj;
        // Every Read and GetObject call advances pos. When a case finishes reading, pos points
        // just past that request's last argument. If a read or cast throws partway through, pos is
        // left wherever that read stopped, and the exception leaves Call without any reply.
        switch (methodid) {
            // The argument is cast to PlaylistBase, so any reference whose object is a
            // PlaylistBase is accepted. A reference to an unrelated type throws
            // InvalidCastException from Call before the service is reached.
            case 800: {
                // 800 and 801 fetch the same playlist, either from an object reference or from an
                // id.
                var playlistbase = (Zalsabex.Broker.Api.PlaylistBase)_cx.GetObject(r, ref pos);
                // The lambda captures cb_result, so the reply is sent whenever GetPlaylist invokes
                // the lambda rather than when Call returns.
                h.GetPlaylist(playlistbase, (result) =>
                        {
                            // IsSuccess chooses between encoding the value and forwarding the
                            // error. Each invocation of this lambda makes exactly one call to
                            // cb_result.
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    // The MemoryStream only collects the encoded reference, so it
                                    // can be handed back as one byte array.
                                    _cx.PutObject(result.Value, ms, false);
                                    // ToArray returns a new array holding just the bytes written,
                                    // without the stream's spare buffer capacity. The array is
                                    // taken inside the using block, before the stream is disposed.
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                // A failure is converted to the non-generic Result, so that only
                                // the error is carried into the byte[] reply and no value is.
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 801: {
                // Only the id is consumed from r. Unlike 800, no object is resolved through _cx
                // before the service call.
                var sooid = RemotingUtils.ReadSooid(r, ref pos);
                // This is the GetPlaylist overload that takes an id. The reply is encoded the same
                // way as in 800, so a client can decode both replies with one routine.
                h.GetPlaylist(sooid, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 802: {
                // Same id-based read as 801, but the id is handed to the folder lookup.
                var sooid = RemotingUtils.ReadSooid(r, ref pos);
                // A successful result value is encoded as an object reference, and an error goes
                // back without payload bytes.
                h.GetPlaylistFolder(sooid, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 803: {
                // The reply to 803 is the created playlist, encoded as an object reference.
                var parameters = (Zalsabex.Broker.Api.PlaylistParameters)_cx.GetObject(r, ref pos);
                // If creation fails, the error goes back through the cast to Result, and no
                // playlist bytes are written.
                h.CreatePlaylistFromParameters(parameters, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // Operations with no value to return answer with EmptyBytes on success, so an empty
            // reply means the call succeeded.
            case 804: {
                // The playlist reference is read first and the parameters second. If a client
                // swaps them, each object is cast to the other's type, and the cast throws unless
                // the types are related.
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var parameters = (Zalsabex.Broker.Api.PlaylistParameters)_cx.GetObject(r, ref pos);
                // The reply is sent from inside the lambda, so a client waiting on 804 sees
                // nothing until UpdatePlaylist calls back.
                h.UpdatePlaylist(playlist, parameters, (result) =>
                        {
                            if (result.IsSuccess) {
                                // UpdatePlaylist's result has no value to encode, so the success
                                // payload is EmptyBytes rather than an object reference.
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                // Here the result carries no value, so it is wrapped directly
                                // without a cast.
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            // Cases 805 to 808 share the leading fields profile, name, description and hidden.
            // Each then adds its own source: none, a zone, a list of media ids or a seed playlist.
            case 805: {
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                // The two strings are read in the order name, then description. A client that
                // writes them the other way round swaps the two without any error, because both
                // fields are strings.
                var name = RemotingUtils.ReadString(r, ref pos);
                var description = RemotingUtils.ReadString(r, ref pos);
                // The four leading reads are the same in 805 to 808. For the same leading values,
                // the case-specific field starts at the same offset in every one of these cases.
                var hidden = RemotingUtils.ReadBoolean(r, ref pos);
                // 805 reads nothing after hidden, so the request ends at the boolean. The result
                // value is encoded as an object reference.
                h.CreatePlaylist(profile, name, description, hidden, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 806: {
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                var name = RemotingUtils.ReadString(r, ref pos);
                var description = RemotingUtils.ReadString(r, ref pos);
                var hidden = RemotingUtils.ReadBoolean(r, ref pos);
                // The zone is the fifth and last field, read after hidden.
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                // The zone is passed straight to the service after the cast, with no further check
                // here.
                h.CreatePlaylistFromZone(profile, name, description, hidden, zone, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 807: {
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                var name = RemotingUtils.ReadString(r, ref pos);
                var description = RemotingUtils.ReadString(r, ref pos);
                var hidden = RemotingUtils.ReadBoolean(r, ref pos);
                // A list on the wire is preceded by two integers. The second one, __i, is the
                // element count that drives the loop below, and both must be read to keep pos
                // aligned.
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                // ids is declared as IEnumerable<long> but assigned a List. The service therefore
                // gets an already-read collection, not a sequence that would read r lazily.
                System.Collections.Generic.IEnumerable<long> ids;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // The capacity is clamped by ListCapacity, but the loop still performs __i reads.
                // A negative __i runs the loop zero times and yields an empty list.
                var __t = new System.Collections.Generic.List<long>(ListCapacity(__i, r, pos));
                // For example, __i 2 followed by the longs 11 and 12 gives ids [11, 12], and pos
                // moves past both values. The hidden boolean has already been read before the list
                // prefix.
                for (var __j = 0; __j < __i; __j++)
                    __t.Add(RemotingUtils.ReadLong(r, ref pos));
ids = __t;
                // The ids are passed in wire order, and the reply is the created result encoded as
                // an object reference.
                h.CreatePlaylistFromMediaIds(profile, name, description, hidden, ids, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 808: {
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                var name = RemotingUtils.ReadString(r, ref pos);
                var description = RemotingUtils.ReadString(r, ref pos);
                var hidden = RemotingUtils.ReadBoolean(r, ref pos);
                // The seed is read with the same Playlist cast used for target playlists in the
                // insert cases.
                var seed = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // seed is the only field that 808 adds after the shared leading four.
                h.CreatePlaylistFromPlaylist(profile, name, description, hidden, seed, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 809 sends no reply, and any error from RemoveItems would surface only as an
            // exception thrown from Call.
            case 809: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The list prefix is read the same way as in 807: two integers, with __i as the
                // element count.
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // The capacity is a hint, as in 807. Each element is then read by GetObject and
                // cast to PlaylistItem.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos));
items = __t;
                // RemoveItems is called without a callback, so once it returns Call falls through
                // to break with no reply written.
                h.RemoveItems(playlist, items);
                break;
            }
            // From here on the insert operations come in pairs. The even id calls the service
            // without a callback and sends no reply, while the next odd id passes a callback and
            // replies with the encoded result. Both members of a pair read the same fields in the
            // same order.
            case 810: {
                // The target playlist is read first, then the list prefix and the ids, then
                // insertionPoint and nextItem. 811 reads the same fields in the same order.
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<long> ids;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<long>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add(RemotingUtils.ReadLong(r, ref pos));
ids = __t;
                // The insertion point is sent as an integer and cast to InsertionPoint. No range
                // check is made, so an out-of-range value reaches the service unchanged.
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                // The reference item for the insertion point is read after the point itself. It
                // may be whatever GetObject returns for an empty reference.
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // This InsertMedia overload takes no callback, so any outcome other than an
                // exception stays with the service.
                h.InsertMedia(playlist, ids, insertionPoint, nextItem);
                break;
            }
            case 811: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<long> ids;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<long>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add(RemotingUtils.ReadLong(r, ref pos));
ids = __t;
                // The insertion point integer comes right after the last id. Because the list is
                // read by count, a wrong __i shifts this read onto the wrong bytes.
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The result of the insert is encoded as an object reference. 810 reads the same
                // fields and sends nothing back.
                h.InsertMedia(playlist, ids, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 812: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // Each element is cast to AlbumBase while it is read. A failing element stops the
                // loop with the earlier elements already consumed from r.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos));
albums = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The albums go in at the position given by insertionPoint and nextItem, and no
                // reply is sent.
                h.InsertAlbums(playlist, albums, insertionPoint, nextItem);
                break;
            }
            case 813: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos));
albums = __t;
                // Albums are read as AlbumBase references, and a reference of another type fails
                // the cast.
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // Apart from the callback, the arguments match 812 in type and order.
                h.InsertAlbums(playlist, albums, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 814: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // Each element is a TrackBase reference. A reference to an unrelated type makes
                // the cast throw partway through the loop, after the earlier elements have already
                // advanced pos.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.TrackBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos));
tracks = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The no-reply track insert is the same layout as 812 with TrackBase elements.
                h.InsertTracks(playlist, tracks, insertionPoint, nextItem);
                break;
            }
            case 815: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.TrackBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos));
tracks = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The success reply encodes the result value, and a failure is passed back as the
                // plain Result cast.
                h.InsertTracks(playlist, tracks, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 816: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                // Works follow the same layout as albums and tracks: playlist, list, insertion
                // point, then next item.
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBase> works;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // The capacity is clamped against the remaining length of r, using pos as it
                // stands after both prefix integers.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.WorkBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos));
works = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // No callback is passed, so the paired id 817 is the one to use when the caller
                // needs the outcome.
                h.InsertWorks(playlist, works, insertionPoint, nextItem);
                break;
            }
            case 817: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBase> works;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.WorkBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos));
works = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // Same reads as 816, and the reply encodes the result once InsertWorks calls back.
                h.InsertWorks(playlist, works, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 818: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // PerformanceBase elements are read one GetObject call at a time, in wire order.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformanceBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos));
performances = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // Performances are inserted without a reply, in the same field order as the other
                // even-numbered inserts.
                h.InsertPerformances(playlist, performances, insertionPoint, nextItem);
                break;
            }
            case 819: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformanceBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos));
performances = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The reply for 819 is built in the lambda, the same way as for 811.
                h.InsertPerformances(playlist, performances, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 820: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // Performer elements use PerformerBase, the same type that 822 and 823 read for
                // composers.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos));
performers = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The no-reply performer insert.
                h.InsertPerformers(playlist, performers, insertionPoint, nextItem);
                break;
            }
            case 821: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos));
performers = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The callback variant of 820, which encodes the result value on success.
                h.InsertPerformers(playlist, performers, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // Composers are sent as PerformerBase references, the same type used for performers in
            // 820 and 821.
            case 822: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos));
composers = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // InsertComposers receives the same PerformerBase list type as InsertPerformers.
                // Only the service method called differs from 820.
                h.InsertComposers(playlist, composers, insertionPoint, nextItem);
                break;
            }
            case 823: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos));
composers = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The callback variant of 822, with identical reads.
                h.InsertComposers(playlist, composers, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 824 has no reply. Its callback counterpart 825 also takes a profile as its first
            // field, so the two do not share an identical layout.
            case 824: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Playlist> playlists;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // Each element here is a whole Playlist reference, so a playlist is inserted into
                // another playlist by reference.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.Playlist>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos));
playlists = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // This overload takes neither a profile nor a callback.
                h.InsertPlaylists(playlist, playlists, insertionPoint, nextItem);
                break;
            }
            // The profile comes before the target playlist, unlike 824. A client must write the
            // fields in this order.
            case 825: {
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // After the profile and playlist, the list prefix and elements follow the same
                // layout as 824.
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Playlist> playlists;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.Playlist>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos));
playlists = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The profile is passed first, matching the order in which it was read.
                h.InsertPlaylists(profile, playlist, playlists, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 826 replies with whatever the service returns for the duplicate check, encoded as an
            // object.
            case 826: {
                // The whole check request comes as one parameters object, so no list prefix is
                // read.
                var parameters = (Zalsabex.Broker.Api.PlaylistDuplicateCheckParameters)_cx.GetObject(r, ref pos);
                // Failure returns the error through the Result cast, and success encodes the
                // check's result value.
                h.CheckDuplicate(parameters, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // A single parameters object carries the whole insertion request, in place of the
            // separate list, insertion point and next item fields.
            case 827: {
                // Only two references are read, so a 827 request carries no list prefix and no
                // separate insertion point.
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var parameters = (Zalsabex.Broker.Api.PlaylistInsertionParameters)_cx.GetObject(r, ref pos);
                // The reply encodes whatever value InsertMediaUnified produces on success.
                h.InsertMediaUnified(playlist, parameters, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 828 moves items from sourcePlaylist into playlist, and sends no reply.
            case 828: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The first reference becomes the service's first argument and the second becomes
                // sourcePlaylist, so the order on the wire fixes which is which.
                var sourcePlaylist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos));
items = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // No callback is passed, so an error can only leave Call as an exception.
                h.MoveItemsFromPlaylist(playlist, sourcePlaylist, items, insertionPoint, nextItem);
                break;
            }
            // 829 and 830 share one layout. Only 830 replies.
            case 829: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var sourcePlaylist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos));
items = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The read order is identical to 828. Only the service method differs.
                h.CopyItemsFromPlaylist(playlist, sourcePlaylist, items, insertionPoint, nextItem);
                break;
            }
            case 830: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var sourcePlaylist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos));
items = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // The reply to 830 is built from the service result, while 829 sends none.
                h.CopyItemsFromPlaylist(playlist, sourcePlaylist, items, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 831 replies with EmptyBytes on success, while the inserts reply with an encoded
            // result.
            case 831: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items;
                var __i = RemotingUtils.ReadInteger(r, ref pos);
                // MoveItems reads no source playlist, so its list prefix comes right after the
                // target playlist.
                var __t = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(__i, r, pos));
                for (var __j = 0; __j < __i; __j++)
                    __t.Add((Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos));
items = __t;
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // A failure wraps the plain Result directly, so the client receives the error with
                // no payload.
                h.MoveItems(playlist, items, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            // A single item is passed by reference, with no count prefix.
            case 832: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The layout is playlist, item, insertion point, then next item. That is four
                // fields, with no integers before the item.
                var item = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                var insertionPoint = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                var nextItem = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                // On success the reply is EmptyBytes, as for 831.
                h.MoveItem(playlist, item, insertionPoint, nextItem, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            case 833: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // Here the playlist comes before the profile, the reverse of the order in 825.
                var profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                // A failure wraps the plain Result, so the client gets the error with no payload.
                h.SetProfile(playlist, profile, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            case 834: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // Only the playlist reference is read. A client learns the outcome only from
                // whether the Result is an error, because a success carries empty bytes.
                h.Delete(playlist, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            // 835 and 836 both rename. 835 also reads a boolean after the name, so a client must
            // pick the id that matches the fields it writes.
            case 835: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var newName = RemotingUtils.ReadString(r, ref pos);
                // The boolean comes directly after the name string and is passed to the service
                // unchanged.
                var toggleMp3 = RemotingUtils.ReadBoolean(r, ref pos);
                // This Rename overload takes three arguments plus the callback. 836 calls the
                // two-argument form.
                h.Rename(playlist, newName, toggleMp3, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            case 836: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                var newName = RemotingUtils.ReadString(r, ref pos);
                // Without the boolean, the request ends right after the name string.
                h.Rename(playlist, newName, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            case 837: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The string is passed on exactly as read, with no trimming or length check here.
                var description = RemotingUtils.ReadString(r, ref pos);
                h.SetDescription(playlist, description, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            // Both ids are read as sooids rather than object references. No reply is sent.
            case 838: {
                var profileid = RemotingUtils.ReadSooid(r, ref pos);
                var playlistid = RemotingUtils.ReadSooid(r, ref pos);
                // No callback is given, so errors from the service can only surface as exceptions
                // thrown out of Call.
                h.NotifyPlaylistActive(profileid, playlistid);
                break;
            }
            // Here __count is the number of playlists the client asks for and is passed to the
            // service. It is not a list prefix as in the other cases.
            case 839: {
                var profileid = RemotingUtils.ReadSooid(r, ref pos);
                var __count = RemotingUtils.ReadInteger(r, ref pos);
                // For example, a request whose integer is 10 asks GetTopPlaylists for 10. A zero
                // or negative value reaches the service unchanged, because no range check is made
                // here.
                h.GetTopPlaylists(profileid, __count, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 840 reads nothing from r, so pos is left unchanged.
            case 840: {
                // The result value is encoded like the other object replies, and an error goes
                // back through the Result cast.
                h.GetRootPlaylistFolder( (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 841 and 842 differ only in the belowFolderId that 842 reads after the parent id.
            case 841: {
                // The name is read before the parent id, and 842 uses the same first two fields.
                var name = RemotingUtils.ReadString(r, ref pos);
                var parentFolderId = RemotingUtils.ReadSooid(r, ref pos);
                // The reply encodes the value that NewFolder returns on success.
                h.NewFolder(name, parentFolderId, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 842: {
                var name = RemotingUtils.ReadString(r, ref pos);
                var parentFolderId = RemotingUtils.ReadSooid(r, ref pos);
                // belowFolderId is read third, so a client must write it after the parent id.
                var belowFolderId = RemotingUtils.ReadSooid(r, ref pos);
                // This NewFolder overload takes the extra position id. Otherwise the reply is
                // handled as in 841.
                h.NewFolder(name, parentFolderId, belowFolderId, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // The folder operations take sooids rather than object references and reply with the
            // encoded result value.
            case 843: {
                var folderId = RemotingUtils.ReadSooid(r, ref pos);
                // A client must decode an object from this success payload, whereas a 834 success
                // payload is empty.
                h.DeleteFolder(folderId, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // The source folder id is read before the target id.
            case 844: {
                var fromId = RemotingUtils.ReadSooid(r, ref pos);
                var toId = RemotingUtils.ReadSooid(r, ref pos);
                // The first id read is passed as fromId and the second as toId, so reversing them
                // on the client reverses the arguments given to MoveFolder.
                h.MoveFolder(fromId, toId, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            case 845: {
                var folderId = RemotingUtils.ReadSooid(r, ref pos);
                // The folder id comes before the name, the reverse of the name-first order in 841
                // and 842.
                var name = RemotingUtils.ReadString(r, ref pos);
                // A success reply encodes RenameFolder's result value rather than EmptyBytes,
                // unlike the playlist rename in 835 and 836.
                h.RenameFolder(folderId, name, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // The playlist is passed by reference, and the position is given as a folder sooid.
            case 846: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // A playlist reference is followed by a sooid, so this request mixes the two kinds
                // of field.
                var belowFolderId = RemotingUtils.ReadSooid(r, ref pos);
                // The reply encodes MovePlaylist's result value on success.
                h.MovePlaylist(playlist, belowFolderId, (result) =>
                        {
                            if (result.IsSuccess) {
                                using (var ms = new MemoryStream()) {
                                    _cx.PutObject(result.Value, ms, false);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else {
                                cb_result(new Result<byte[]>((Result)result));
                            }
                });
                break;
            }
            // 847 and 848 reply with EmptyBytes on success.
            case 847: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // Only the playlist reference is read, and a success replies with no payload.
                h.GeneratePlaylistImprover(playlist, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            case 848: {
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The same layout and reply as 847; only the service method differs.
                h.ReleasePlaylistImprover(playlist, (result) =>
                        {
                            if (result.IsSuccess) {
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else {
                                cb_result(new Result<byte[]>(result));
                            }
                });
                break;
            }
            // An unknown id throws instead of calling cb_result, so the caller must handle the
            // exception to answer the client.
            default:
                // Nothing has been read from r for an unknown id, so pos is unchanged when this
                // throws. The message carries the id as decimal text, for example "unknown method
                // id: 849".
                throw new
                    global::Zalsabex.Broker.Remoting.MissingMethodException
                    ("unknown method id: "+methodid.ToString());
        }
    }
}
