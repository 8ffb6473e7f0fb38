/*
 * Bridges the Playlists API to a remoting layer. It builds proxies for remote object ids, fills
 * them from incoming bytes, writes a local Playlists into a tagged byte stream, and dispatches
 * incoming calls by numeric method id. Serialize writes a tag and value for each property that is
 * not at its default, then a closing tag 0. Call reads each argument from r in the order the
 * sender wrote it, moving pos forward, and then invokes the matching Playlists method. For
 * callback variants, a success value goes through _cx.PutObject into a byte array for cb_result,
 * and a failure is forwarded as is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Base;
using Eldelin.Broker;
using System.Linq;

/// <summary>
/// Stateless apart from the shared context. All per-object work goes through the obj argument, so
/// nothing here is tied to one particular Playlists instance.
/// </summary>
public class Eldelin_Broker_Api_Playlists_Adapter : ITypeAdapter {

    /// <summary>
    /// The remoting context used for proxy creation, for decoding object references from request
    /// bytes with GetObject, and for encoding objects with PutObject.
    /// </summary>
    readonly IRemotingContext _cx;

    /// <summary>
    /// The context is stored without a null check, so a null cx only fails later, when a method
    /// first uses _cx.
    /// </summary>
    public Eldelin_Broker_Api_Playlists_Adapter(IRemotingContext cx) {
       _cx=cx;
    }

    /// <summary>
    /// Builds a new proxy for each call, bound to this adapter's context and the given object id.
    /// No lookup or caching of earlier proxies happens here.
    /// </summary>
    public object Create(long oid){ 
        return new Eldelin_Broker_Api_Playlists_Proxy(_cx,oid);
    }

    /// <summary>
    /// The cast throws InvalidCastException unless obj is the proxy type that Create produces. The
    /// proxy itself decodes the properties and advances pos past the bytes it consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_Playlists_Proxy h=(Eldelin_Broker_Api_Playlists_Proxy) obj;
        h.Populate(props,initial,r,ref pos);        
	}

    /// <summary>
    /// Wire form: for each set property, a flex-int tag from 1 to 8, then its value, with 0 ending
    /// the list. Absent properties produce no bytes, so a reader must treat a missing tag as null
    /// or false. For example, if only RootFolder is set and SupportsSmartPlaylists is true, the
    /// stream is tag 4, the folder object, tag 7, true, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Playlists h=(Playlists)obj;

        // emit diff-markers only for non-default values
        if (h.AllPlaylists != null) {
            // The tag precedes the value so the reader knows which property the following object
            // belongs to. Reordering or renumbering tags would change the wire format the reader
            // expects.
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.AllPlaylists, stream, false);
        }

        if (h.LocalPlaylists != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.LocalPlaylists, stream, false);
        }

        if (h.AllPlaylistFolders != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.AllPlaylistFolders, stream, false);
        }

        if (h.RootFolder != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.RootFolder, stream, false);
        }

        // Since default(Boolean) is false, each of the four flags is written only when true, so
        // the boolean written after tags 5 to 8 is always true.
        if (h.SupportsPlaylistParameters != default(Boolean)) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.SupportsPlaylistParameters, stream);
        }

        if (h.SupportsPlaylistImprover != default(Boolean)) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(h.SupportsPlaylistImprover, stream);
        }

        if (h.SupportsSmartPlaylists != default(Boolean)) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(h.SupportsSmartPlaylists, stream);
        }

        if (h.SupportsSmartPlaylistsV2 != default(Boolean)) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(h.SupportsSmartPlaylistsV2, stream);
        }   
                
        // The terminator is always written, even when every property is at its default. A
        // Playlists with nothing set therefore serializes to the single tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind take no action for this type, so any object can be bound or unbound without
    /// side effects here.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj) 
    {
    }

    /// <summary>
    /// Gives the initial capacity for a list whose element count came from the request bytes. A
    /// negative count is rejected at once. A positive count is capped at the bytes left after pos,
    /// so a large claimed count cannot force a large allocation up front. For example, a count of
    /// 1,000,000 with 40 bytes left gives capacity 40, and if pos is past the end of r the result
    /// is 0. Only pre-sizing depends on this: the read loops still run the full claimed count.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos) {
        if (count < 0)
            throw new InvalidDataException("negative element count: " + count);
        return Math.Min(count, Math.Max(0, r.Length - pos));
    }
    

    /// <summary>
    /// Each case reads its arguments in a fixed order that must match the sender exactly, because
    /// every read advances the shared pos. cb_result is called only from inside the callback passed
    /// to h, at whatever moment h invokes it. Cases that pass no callback never call cb_result at
    /// all.
    /// </summary>
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result) {
       
        // Throws InvalidCastException before any argument is read if obj is not a Playlists.
        Playlists h=(Playlists)obj;
       
        // Ids 794 to 840 each map to one method signature. Overloads such as GetPlaylist or
        // InsertMedia get separate ids, so the id alone fixes which arguments are read.
        switch (methodid) {
            // This overload identifies the playlist by an object reference decoded through the
            // context, while 795 reads a Sooid instead.
            case 794: {
            PlaylistBase f0=(PlaylistBase) _cx.GetObject(r,ref pos);
            h.GetPlaylist(f0, result => {
                    if (result.IsSuccess) {
                        // On success, result.Value is encoded with PutObject, and ToArray copies
                        // the bytes out before the using block disposes the stream.
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        // On failure, no payload is encoded. The failed result is wrapped in a new
                        // Result<byte[]> so its error reaches the caller.
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // The Sooid is read straight from the bytes rather than through GetObject, so no
            // object lookup is involved in decoding this argument.
            case 795: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            h.GetPlaylist(f0, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Same success and failure handling as 795, but it calls GetPlaylistFolder.
            case 796: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            h.GetPlaylistFolder(f0, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Takes a single PlaylistParameters reference and returns the created object
            // serialized through PutObject.
            case 797: {
            PlaylistParameters f0=(PlaylistParameters) _cx.GetObject(r,ref pos);
            h.CreatePlaylistFromParameters(f0, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Arguments are the playlist, then its parameters. On success, result.Value is never
            // encoded; the caller receives RemotingUtils.EmptyBytes.
            case 798: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            PlaylistParameters f1=(PlaylistParameters) _cx.GetObject(r,ref pos);
            h.UpdatePlaylist(f0, f1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Argument order is a Profile reference, two strings, then a boolean. The ids 800 to
            // 802 reuse this same prefix and append one more argument.
            case 799: {
            Profile f0=(Profile) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            string f2=RemotingUtils.ReadString(r, ref pos);
            bool f3=RemotingUtils.ReadBoolean(r, ref pos);
            h.CreatePlaylist(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads the same four leading arguments as 799, followed by a Zone reference.
            case 800: {
            Profile f0=(Profile) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            string f2=RemotingUtils.ReadString(r, ref pos);
            bool f3=RemotingUtils.ReadBoolean(r, ref pos);
            Zone f4=(Zone) _cx.GetObject(r,ref pos);
            h.CreatePlaylistFromZone(f0, f1, f2, f3, f4, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // The fifth argument is a list of longs, encoded as an integer count followed by that
            // many longs.
            case 801: {
            Profile f0=(Profile) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            string f2=RemotingUtils.ReadString(r, ref pos);
            bool f3=RemotingUtils.ReadBoolean(r, ref pos);
            // The count is read before the list is sized, and ListCapacity checks it against the
            // bytes still left after this read.
            int count4=RemotingUtils.ReadInteger(r,ref pos);
            var f4=new List<long>(ListCapacity(count4, r, pos));
            // The loop runs exactly count4 times whatever capacity was chosen; the list grows past
            // that capacity if needed.
            for (int i4=0; i4<count4; i4++) {
                long t4=RemotingUtils.ReadLong(r,ref pos);
                f4.Add(t4);
            }
            h.CreatePlaylistFromMediaIds(f0, f1, f2, f3, f4, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads the same four leading arguments as 799, followed by a source Playlist
            // reference.
            case 802: {
            Profile f0=(Profile) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            string f2=RemotingUtils.ReadString(r, ref pos);
            bool f3=RemotingUtils.ReadBoolean(r, ref pos);
            Playlist f4=(Playlist) _cx.GetObject(r,ref pos);
            h.CreatePlaylistFromPlaylist(f0, f1, f2, f3, f4, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // RemoveItems is given no callback, so no reply is produced for this id. The item list
            // uses an integer count followed by that many object references.
            case 803: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PlaylistItem>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PlaylistItem t1=(PlaylistItem) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
            h.RemoveItems(f0, f1);
            break;
            }
        
            // The insert operations come in pairs: this even id calls the overload without a
            // callback, and 805 calls the one with a callback. The argument layout is identical:
            // target playlist, id list, insertion point, and reference item.
            case 804: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<long>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                long t1=RemotingUtils.ReadLong(r,ref pos);
                f1.Add(t1);
            }
             // The insertion point is sent as an integer and cast to the enum. The cast accepts
             // any integer value without a range check.
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            // The reference item is read last, after the insertion point. It is decoded like any
            // other reference and passed on unchanged.
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertMedia(f0, f1, f2, f3);
            break;
            }
        
            // Same bytes as 804, but the callback overload is used, and its result is encoded and
            // returned through cb_result.
            case 805: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<long>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                long t1=RemotingUtils.ReadLong(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertMedia(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Same layout as 804, except the list holds AlbumBase references instead of longs. No
            // reply is sent.
            case 806: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<AlbumBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                AlbumBase t1=(AlbumBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertAlbums(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 806, returning the encoded result.
            case 807: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<AlbumBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                AlbumBase t1=(AlbumBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertAlbums(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Track version of the insert pair. The list elements are TrackBase references, and no
            // reply is sent.
            case 808: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<TrackBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                TrackBase t1=(TrackBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertTracks(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 808.
            case 809: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<TrackBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                TrackBase t1=(TrackBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertTracks(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Work version of the insert pair, reading WorkBase references. No reply is sent.
            case 810: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<WorkBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                WorkBase t1=(WorkBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertWorks(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 810.
            case 811: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<WorkBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                WorkBase t1=(WorkBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertWorks(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Performance version of the insert pair, reading PerformanceBase references. No reply
            // is sent.
            case 812: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformanceBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformanceBase t1=(PerformanceBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPerformances(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 812.
            case 813: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformanceBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformanceBase t1=(PerformanceBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPerformances(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Performer version of the insert pair, reading PerformerBase references. No reply is
            // sent.
            case 814: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformerBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformerBase t1=(PerformerBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPerformers(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 814.
            case 815: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformerBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformerBase t1=(PerformerBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPerformers(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads the same element type, PerformerBase, as 814, but calls InsertComposers. The
            // two ids differ only in the method invoked.
            case 816: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformerBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformerBase t1=(PerformerBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertComposers(f0, f1, f2, f3);
            break;
            }
        
            // Callback variant of 816.
            case 817: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PerformerBase>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PerformerBase t1=(PerformerBase) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertComposers(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Inserts other playlists into the target playlist. No callback is passed and no reply
            // is sent.
            case 818: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<Playlist>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                Playlist t1=(Playlist) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPlaylists(f0, f1, f2, f3);
            break;
            }
        
            // Unlike 818, this layout starts with a Profile reference before the target playlist,
            // so every later argument is read one position further along.
            case 819: {
            Profile f0=(Profile) _cx.GetObject(r,ref pos);
            Playlist f1=(Playlist) _cx.GetObject(r,ref pos);
            int count2=RemotingUtils.ReadInteger(r,ref pos);
            var f2=new List<Playlist>(ListCapacity(count2, r, pos));
            for (int i2=0; i2<count2; i2++) {
                Playlist t2=(Playlist) _cx.GetObject(r,ref pos);
                f2.Add(t2);
            }
             InsertionPoint f3=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f4=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.InsertPlaylists(f0, f1, f2, f3, f4, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Two playlist references come first, then the items, the insertion point and the
            // reference item. MoveItemsFromPlaylist has only this no-reply id in this adapter.
            case 820: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            Playlist f1=(Playlist) _cx.GetObject(r,ref pos);
            int count2=RemotingUtils.ReadInteger(r,ref pos);
            var f2=new List<PlaylistItem>(ListCapacity(count2, r, pos));
            for (int i2=0; i2<count2; i2++) {
                PlaylistItem t2=(PlaylistItem) _cx.GetObject(r,ref pos);
                f2.Add(t2);
            }
             InsertionPoint f3=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f4=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.MoveItemsFromPlaylist(f0, f1, f2, f3, f4);
            break;
            }
        
            // Same layout as 820, but it calls CopyItemsFromPlaylist without a callback.
            case 821: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            Playlist f1=(Playlist) _cx.GetObject(r,ref pos);
            int count2=RemotingUtils.ReadInteger(r,ref pos);
            var f2=new List<PlaylistItem>(ListCapacity(count2, r, pos));
            for (int i2=0; i2<count2; i2++) {
                PlaylistItem t2=(PlaylistItem) _cx.GetObject(r,ref pos);
                f2.Add(t2);
            }
             InsertionPoint f3=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f4=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.CopyItemsFromPlaylist(f0, f1, f2, f3, f4);
            break;
            }
        
            // Callback variant of 821, returning the encoded result.
            case 822: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            Playlist f1=(Playlist) _cx.GetObject(r,ref pos);
            int count2=RemotingUtils.ReadInteger(r,ref pos);
            var f2=new List<PlaylistItem>(ListCapacity(count2, r, pos));
            for (int i2=0; i2<count2; i2++) {
                PlaylistItem t2=(PlaylistItem) _cx.GetObject(r,ref pos);
                f2.Add(t2);
            }
             InsertionPoint f3=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f4=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.CopyItemsFromPlaylist(f0, f1, f2, f3, f4, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Moves items within one playlist. On success the caller receives EmptyBytes rather
            // than an encoded value.
            case 823: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            int count1=RemotingUtils.ReadInteger(r,ref pos);
            var f1=new List<PlaylistItem>(ListCapacity(count1, r, pos));
            for (int i1=0; i1<count1; i1++) {
                PlaylistItem t1=(PlaylistItem) _cx.GetObject(r,ref pos);
                f1.Add(t1);
            }
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.MoveItems(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Single-item form of 823: it reads one PlaylistItem reference in place of a counted
            // list.
            case 824: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            PlaylistItem f1=(PlaylistItem) _cx.GetObject(r,ref pos);
             InsertionPoint f2=(InsertionPoint) RemotingUtils.ReadInteger(r,ref pos);
            PlaylistItem f3=(PlaylistItem) _cx.GetObject(r,ref pos);
            h.MoveItem(f0, f1, f2, f3, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads a playlist reference then a Profile reference, and replies with EmptyBytes on
            // success.
            case 825: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            Profile f1=(Profile) _cx.GetObject(r,ref pos);
            h.SetProfile(f0, f1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Needs only the playlist reference and replies with EmptyBytes on success.
            case 826: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            h.Delete(f0, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // The three-argument Rename adds a boolean after the new name, while 828 sends the
            // name alone. Which overload runs depends only on the id.
            case 827: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            bool f2=RemotingUtils.ReadBoolean(r, ref pos);
            h.Rename(f0, f1, f2, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Two-argument Rename overload, with the same empty reply on success.
            case 828: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            h.Rename(f0, f1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads the playlist reference and the description string, replying with EmptyBytes on
            // success.
            case 829: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            h.SetDescription(f0, f1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Two Sooids are read and passed on. No callback is given, so no reply is sent.
            case 830: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            Sooid f1=RemotingUtils.ReadSooid(r, ref pos);
            h.NotifyPlaylistActive(f0, f1);
            break;
            }
        
            // Reads a Sooid followed by an integer, and the result is encoded through PutObject.
            case 831: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            int f1=RemotingUtils.ReadInteger(r,ref pos);
            h.GetTopPlaylists(f0, f1, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // No arguments are read, so pos is left unchanged for this id.
            case 832: {
            h.GetRootPlaylistFolder( result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads a name and one Sooid, while 834 reads a name and two Sooids. Both return the
            // encoded result.
            case 833: {
            string f0=RemotingUtils.ReadString(r, ref pos);
            Sooid f1=RemotingUtils.ReadSooid(r, ref pos);
            h.NewFolder(f0, f1, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // The extra Sooid is read after the first, so the sender must write them in that
            // order.
            case 834: {
            string f0=RemotingUtils.ReadString(r, ref pos);
            Sooid f1=RemotingUtils.ReadSooid(r, ref pos);
            Sooid f2=RemotingUtils.ReadSooid(r, ref pos);
            h.NewFolder(f0, f1, f2, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Unlike the playlist Delete in 826, this folder operation encodes and returns
            // result.Value on success.
            case 835: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            h.DeleteFolder(f0, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads two Sooids, in order, and returns the encoded result.
            case 836: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            Sooid f1=RemotingUtils.ReadSooid(r, ref pos);
            h.MoveFolder(f0, f1, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads a Sooid then a new name string, and returns the encoded result.
            case 837: {
            Sooid f0=RemotingUtils.ReadSooid(r, ref pos);
            string f1=RemotingUtils.ReadString(r, ref pos);
            h.RenameFolder(f0, f1, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Mixes an object reference and a Sooid: the playlist is decoded through the context,
            // and the destination is read as a raw Sooid.
            case 838: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            Sooid f1=RemotingUtils.ReadSooid(r, ref pos);
            h.MovePlaylist(f0, f1, result => {
                    if (result.IsSuccess) {
                        using (MemoryStream stream=new MemoryStream()) {
                            _cx.PutObject(result.Value,stream);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Reads one playlist reference. On success only EmptyBytes is sent back.
            case 839: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            h.GeneratePlaylistImprover(f0, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        
            // Same reply form as 839, but it calls ReleasePlaylistImprover.
            case 840: {
            Playlist f0=(Playlist) _cx.GetObject(r,ref pos);
            h.ReleasePlaylistImprover(f0, result => {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
            });
            break;
            }
        // Any id outside 794 to 840 throws before anything beyond the id is read, and cb_result is
        // never called.
        default:
            throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
