/*
 * Maps a request, named by a full method signature string, onto one asynchronous call on the
 * library that the remoting context returns. Each case decodes its arguments from request_data,
 * with objects read through _cx.GetObject and scalars through RemotingUtils, then passes them on
 * together with a callback. That callback either serializes a successful result into a new
 * MemoryStream and hands the bytes to cb_result, or forwards a failed result unchanged. Replies
 * come in two shapes: the whole value through one PutObject call, or a length-prefixed block
 * holding a count and then each item. Unknown names get an error through the same cb_result, so
 * every path answers through the callback.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter
{
    /// <summary>
    /// Runs the library call named by a full signature string and delivers the serialized reply
    /// through cb_result. The reply is sent from the library's callback, so it can arrive after
    /// Execute has returned. Execute itself only starts the call and returns nothing.
    /// </summary>
    public void Execute(string method_name, byte[] request_data, ResultCallback<byte[]> cb_result)
    {
        // Case labels are matched as exact strings. Return type, namespaces, "ByRef" and the
        // backtick generic form must match what the caller sends character for character, or the
        // request falls to the default error.
        switch (method_name)
        {
        // One AlbumCriteria is decoded, and the genre array goes back through one PutObject call.
        // The array return type in the signature does not by itself mean the counted list layout.
        case "Eldelin.Broker.Api.Library.Genre[] GetToplevelGenres(Eldelin.Broker.Api.AlbumCriteria)":
	        {
	            // The criteria object is built from the request bytes before the library is
	            // called. Only the deserialized object is passed on, never request_data itself.
	            var _in_criteria = _cx.GetObject<Zalsabex.Broker.Api.AlbumCriteria>(request_data, false);
	            // The library is fetched from the context on every request, not stored by this
	            // method, so whichever library _cx returns at this moment serves the call.
	            _cx.GetLibrary().GetToplevelGenres(_in_criteria, result=>
	            {
	                // Exactly one of the two branches calls cb_result, so each time the library
	                // invokes this callback the caller gets one reply.
	                if (result.IsSuccess)
	                {
	                    // Each callback creates its own stream, so replies that finish at the same
	                    // time never share a buffer.
	                    using (var _ms = new MemoryStream())
	                    {
	                        // The whole value goes through one PutObject call, unlike the list
	                        // results further down, which write a length prefix, a count and then
	                        // each item. The caller must decode each signature in the shape its
	                        // case writes.
	                        _cx.PutObject(result.Value, _ms, false);
	                        // ToArray copies the written bytes out, so disposing the stream at the
	                        // end of the using block leaves the sent array intact.
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    // On failure the library result is wrapped as it is, so its error reaches
	                    // the caller and nothing is serialized.
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            // break only leaves the switch. The reply is produced later by the callback above,
	            // not at this point.
	            break;
	        }
        // The Album[] ByRef entry in the signature is not decoded from request_data. Only the
        // criteria and the genre are read, and the albums come back as the library's result value.
        case "void GetRandomAlbumsFromGenre(Eldelin.Broker.Api.Album[] ByRef, Eldelin.Broker.Api.AlbumCriteria, Eldelin.Broker.Api.Library.Genre)":
	        {
	            var _in_criteria = _cx.GetObject<Zalsabex.Broker.Api.AlbumCriteria>(request_data, false);
	            var _in_genre = _cx.GetObject<Zalsabex.Broker.Api.Genre>(request_data, false);
	            // Both decoded objects are handed over with the callback. Nothing reaches
	            // cb_result until the library invokes that callback.
	            _cx.GetLibrary().GetRandomAlbumsFromGenre(_in_criteria, _in_genre, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // The album array goes out as one object. A caller that expects the
	                        // length, count and items layout would misread this reply.
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // As in the previous case, the ByRef genre array is output only. It is not read from
        // request_data, and the reply carries the library's result.
        case "void GetRandomGenres(Eldelin.Broker.Api.Library.Genre[] ByRef, Eldelin.Broker.Api.AlbumCriteria)":
	        {
	            var _in_criteria = _cx.GetObject<Zalsabex.Broker.Api.AlbumCriteria>(request_data, false);
	            // The criteria is the only input, so no other request bytes are read for this
	            // signature.
	            _cx.GetLibrary().GetRandomGenres(_in_criteria, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Single album in, single AlbumLite out. Each side uses one GetObject or PutObject call,
        // with no length or count.
        case "Eldelin.Broker.Api.Library.AlbumLite GetAlbumLite(Eldelin.Broker.Api.Library.Album)":
	        {
	            var _in_album = _cx.GetObject<Zalsabex.Broker.Api.Album>(request_data, false);
	            _cx.GetLibrary().GetAlbumLite(_in_album, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Many tracks resolve to one AlbumLite, so the reply is a single object even though the
        // input is a list.
        case "Eldelin.Broker.Api.Library.AlbumLite GetAlbumLiteForTracks(Eldelin.Broker.Api.Library.Track[])":
	        {
	            // The track list arrives as one serialized List object. The results of the list
	            // cases go out item by item after a count instead, so requests and replies use
	            // different list layouts.
	            var _in_tracks = _cx.GetObject<List<Zalsabex.Broker.Api.Track>>(request_data, false);
	            _cx.GetLibrary().GetAlbumLiteForTracks(_in_tracks, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This is the first reply that uses the counted list layout. Every case written this way
        // differs only in the element type and in the library method it calls.
        case "Eldelin.Broker.Api.Library.AlbumLite[] GetAlbumLitesForAlbums(Eldelin.Broker.Api.Library.Album[])":
	        {
	            // An empty album list is still passed to the library. This adapter does not check
	            // the count before making the call.
	            var _in_albums = _cx.GetObject<List<Zalsabex.Broker.Api.Album>>(request_data, false);
	            _cx.GetLibrary().GetAlbumLitesForAlbums(_in_albums, result=>
	            {
	                // Only a successful result is serialized. The failure branch below never
	                // touches result.Value.
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // The length slot is reserved before the count is written. The length
	                        // patched in later then covers the count and every item, so a reader
	                        // can skip the whole list by that length without decoding it.
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        // The count goes out before the items so the reader knows how many
	                        // objects follow. An empty result still produces a count of 0 inside
	                        // the length prefix, not an empty payload.
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        // Items are written in the order the library returned them, so
	                        // positions in the reply line up with that order.
	                        foreach (var item in result.Value)
	                        {
	                            // Each item gets its own PutObject call. A reply with a count of 3
	                            // therefore holds three separately decodable objects after the
	                            // count, not one array object.
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        // This must run after the last item, because it fills the slot
	                        // reserved at the start with the number of bytes written since then.
	                        // For three albums the stream holds the length, then the count 3, then
	                        // three objects in result order.
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This is the track-based twin of GetAlbumLitesForAlbums. Only the decoded input type and
        // the library method differ.
        case "Eldelin.Broker.Api.Library.AlbumLite[] GetAlbumLitesForTracks(Eldelin.Broker.Api.Library.Track[])":
	        {
	            var _in_tracks = _cx.GetObject<List<Zalsabex.Broker.Api.Track>>(request_data, false);
	            // The track list is forwarded as decoded, and the reply order follows the
	            // library's result, not the order of the request.
	            _cx.GetLibrary().GetAlbumLitesForTracks(_in_tracks, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // This uses the same length, count and items layout as
	                        // GetAlbumLitesForAlbums, so one reader can decode both replies.
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Genre lites for albums use the counted list layout, while GetToplevelGenres and
        // GetRandomGenres send their genre arrays as one object. A reader has to pick its decoder
        // by signature.
        case "Eldelin.Broker.Api.Library.GenreLite[] GetGenreLitesForAlbums(Eldelin.Broker.Api.Library.Album[])":
	        {
	            var _in_albums = _cx.GetObject<List<Zalsabex.Broker.Api.Album>>(request_data, false);
	            _cx.GetLibrary().GetGenreLitesForAlbums(_in_albums, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        // Count is read from the library's result at serialization time, so
	                        // the number written always matches the items the loop below emits.
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This has the same single-object shape as GetAlbumLite, applied to one track.
        case "Eldelin.Broker.Api.Library.TrackLite GetTrackLite(Eldelin.Broker.Api.Library.Track)":
	        {
	            var _in_track = _cx.GetObject<Zalsabex.Broker.Api.Track>(request_data, false);
	            _cx.GetLibrary().GetTrackLite(_in_track, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // One TrackGroup is decoded from the request and yields one TrackLite, which is sent
        // without a length or count.
        case "Eldelin.Broker.Api.Library.TrackLite GetTrackLiteForTrackGroup(Eldelin.Broker.Api.Library.TrackGroup)":
	        {
	            var _in_group = _cx.GetObject<Zalsabex.Broker.Api.TrackGroup>(request_data, false);
	            _cx.GetLibrary().GetTrackLiteForTrackGroup(_in_group, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Track lites for one album use the counted list layout. Compare GetTracks further down,
        // which returns full tracks as a single object.
        case "Eldelin.Broker.Api.Library.TrackLite[] GetTrackLitesForAlbum(Eldelin.Broker.Api.Library.Album)":
	        {
	            var _in_album = _cx.GetObject<Zalsabex.Broker.Api.Album>(request_data, false);
	            _cx.GetLibrary().GetTrackLitesForAlbum(_in_album, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // A single album still gets a list reply here, with a length, a count
	                        // and then the track items, not one object.
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This is the batched form of the previous case. A List of albums goes in, and one counted
        // list of TrackLite comes out in the order the library returned it.
        case "Eldelin.Broker.Api.Library.TrackLite[] GetTrackLitesForAlbums(Eldelin.Broker.Api.Library.Album[])":
	        {
	            var _in_albums = _cx.GetObject<List<Zalsabex.Broker.Api.Album>>(request_data, false);
	            _cx.GetLibrary().GetTrackLitesForAlbums(_in_albums, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Track groups are decoded as one List object. The reply is a counted list of TrackLite,
        // like the other batched Lite lookups.
        case "Eldelin.Broker.Api.Library.TrackLite[] GetTrackLitesForTrackGroups(Eldelin.Broker.Api.Library.TrackGroup[])":
	        {
	            var _in_groups = _cx.GetObject<List<Zalsabex.Broker.Api.TrackGroup>>(request_data, false);
	            _cx.GetLibrary().GetTrackLitesForTrackGroups(_in_groups, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Tracks map to track lites through the same length, count and items layout. An empty
        // result is written as a length-prefixed count of 0.
        case "Eldelin.Broker.Api.Library.TrackLite[] GetTrackLitesForTracks(Eldelin.Broker.Api.Library.Track[])":
	        {
	            var _in_tracks = _cx.GetObject<List<Zalsabex.Broker.Api.Track>>(request_data, false);
	            _cx.GetLibrary().GetTrackLitesForTracks(_in_tracks, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This case and the next both call GetFolders. Only the argument list in the signature
        // string decides which overload runs.
        case "Eldelin.Broker.Api.Library.Folder[] GetFolders(Eldelin.Broker.Api.Library.Folder)":
	        {
	            // The parent folder is the only argument. Its child folders come back as one
	            // object, not as a counted list.
	            var _in_parent = _cx.GetObject<Zalsabex.Broker.Api.Folder>(request_data, false);
	            _cx.GetLibrary().GetFolders(_in_parent, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This overload takes no argument, so request_data is not read here.
        case "Eldelin.Broker.Api.Library.Folder[] GetFolders()":
	        {
	            // The library is called with only the callback, which selects the overload that
	            // takes no folder.
	            _cx.GetLibrary().GetFolders(result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Full Track objects for one album are sent back as a single serialized value, unlike the
        // counted TrackLite replies above.
        case "Eldelin.Broker.Api.Library.Track[] GetTracks(Eldelin.Broker.Api.Library.Album, bool)":
	        {
	            var _in_album = _cx.GetObject<Zalsabex.Broker.Api.Album>(request_data, false);
	            // Arguments are taken in the order the signature lists them: first the album, then
	            // the flag.
	            var _in_allow_multiple_encodings_per_work = RemotingUtils.ReadBoolean(request_data);
	            // The flag is forwarded unchanged. A request holding an album and then true
	            // reaches the library with the multiple-encodings flag on.
	            _cx.GetLibrary().GetTracks(_in_album, _in_allow_multiple_encodings_per_work, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // The work is the only input, and its tracks come back through one PutObject call.
        case "Eldelin.Broker.Api.Library.Track[] GetTracksForWork(Eldelin.Broker.Api.Library.Work)":
	        {
	            var _in_work = _cx.GetObject<Zalsabex.Broker.Api.Work>(request_data, false);
	            _cx.GetLibrary().GetTracksForWork(_in_work, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This call takes no arguments, so request_data is not read. Only the callback is passed
        // on.
        case "Eldelin.Broker.Api.Library.OneBox_HeydayAlbums GetOneBox_HeydayAlbums()":
	        {
	            _cx.GetLibrary().GetOneBox_HeydayAlbums(result=>
	            {
	                // With no inputs, a failure can come only from the library, and that result is
	                // forwarded as in every other case.
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This case makes the same library call as the case above it, so both signature strings
        // receive the same serialized value.
        case "void GetOneBox_HeydayAlbums(System.Collections.Generic.List`1[Eldelin.Broker.Api.Library.Album] ByRef)":
	        {
	            // The ByRef List in this signature is not read from request_data. It is answered
	            // with the library's result value.
	            _cx.GetLibrary().GetOneBox_HeydayAlbums(result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // The ByRef OneBox_FeaturedAlbums array is not decoded. Only the three scalar values are
        // read from request_data.
        case "void GetOneBox_FeaturedAlbums(Eldelin.Broker.Api.Library.OneBox_FeaturedAlbums[] ByRef, int, bool, bool)":
	        {
	            // Arguments are taken in signature order: the count, then the artist flag, then
	            // the genre flag.
	            var _in_count = RemotingUtils.ReadInteger(request_data);
	            var _in_share_artists = RemotingUtils.ReadBoolean(request_data);
	            var _in_share_genres = RemotingUtils.ReadBoolean(request_data);
	            // The count and both flags go to the library unchanged, with no range check here.
	            // For a request holding 5, true, false, the library receives count 5 with artist
	            // sharing on and genre sharing off.
	            _cx.GetLibrary().GetOneBox_FeaturedAlbums(_in_count, _in_share_artists, _in_share_genres, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // The featured albums array is written as one object, so no count
	                        // prefix appears in this reply.
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // As in the heyday list case, no arguments are decoded, and the ByRef array in the
        // signature is answered with the library's result.
        case "void GetOneBox_FeaturedCoveredPerformers(Eldelin.Broker.Api.Library.OneBox_FeaturedCoveredPerformer[] ByRef)":
	        {
	            _cx.GetLibrary().GetOneBox_FeaturedCoveredPerformers(result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // The collaboration is a single value sent through one PutObject call, and no request
        // bytes are read.
        case "Eldelin.Broker.Api.Library.OneBox_FeaturedCollaboration GetOneBox_FeaturedCollaboration()":
	        {
	            _cx.GetLibrary().GetOneBox_FeaturedCollaboration(result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        case "Eldelin.Broker.Api.Library.OneBox_GenreForYou[] GetOneBox_GenresForYou(int, bool)":
	        {
	            // The count is taken first and the exclude flag second, matching the signature.
	            var _in_count = RemotingUtils.ReadInteger(request_data);
	            var _in_exclude_empties = RemotingUtils.ReadBoolean(request_data);
	            // Both values go to the library as they were read. A count of 0 is forwarded
	            // rather than rejected in this adapter.
	            _cx.GetLibrary().GetOneBox_GenresForYou(_in_count, _in_exclude_empties, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // The genre array is written as one object, unlike
	                        // GetGenreLitesForAlbums, which uses the counted list layout.
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        case "Eldelin.Broker.Api.Library.PerformerLite[] GetPerformerLitesForAlbum(Eldelin.Broker.Api.Library.Album)":
	        {
	            var _in_album = _cx.GetObject<Zalsabex.Broker.Api.Album>(request_data, false);
	            // The single decoded album is the only input. The performer list comes back
	            // through the counted layout below.
	            _cx.GetLibrary().GetPerformerLitesForAlbum(_in_album, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        // One album in, a counted list of performers out. An album with no
	                        // performers gives a count of 0.
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This uses the same counted layout as GetPerformerLitesForAlbum, with the album list
        // decoded as one List object.
        case "Eldelin.Broker.Api.Library.PerformerLite[] GetPerformerLitesForAlbums(Eldelin.Broker.Api.Library.Album[])":
	        {
	            var _in_albums = _cx.GetObject<List<Zalsabex.Broker.Api.Album>>(request_data, false);
	            _cx.GetLibrary().GetPerformerLitesForAlbums(_in_albums, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // One work in, one WorkLite out, sent as a single object.
        case "Eldelin.Broker.Api.Library.WorkLite GetWorkLite(Eldelin.Broker.Api.Library.Work)":
	        {
	            var _in_work = _cx.GetObject<Zalsabex.Broker.Api.Work>(request_data, false);
	            _cx.GetLibrary().GetWorkLite(_in_work, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // A TrackGroup resolves to one WorkLite, in the same way that GetTrackLiteForTrackGroup
        // resolves a group to one TrackLite.
        case "Eldelin.Broker.Api.Library.WorkLite GetWorkLiteForTrackGroup(Eldelin.Broker.Api.Library.TrackGroup)":
	        {
	            var _in_group = _cx.GetObject<Zalsabex.Broker.Api.TrackGroup>(request_data, false);
	            _cx.GetLibrary().GetWorkLiteForTrackGroup(_in_group, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Work lites for track groups use the counted list layout shared with the other batched
        // Lite lookups.
        case "Eldelin.Broker.Api.Library.WorkLite[] GetWorkLitesForTrackGroups(Eldelin.Broker.Api.Library.TrackGroup[])":
	        {
	            var _in_groups = _cx.GetObject<List<Zalsabex.Broker.Api.TrackGroup>>(request_data, false);
	            _cx.GetLibrary().GetWorkLitesForTrackGroups(_in_groups, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // Tracks map to a counted list of WorkLite, which is written only when the library reports
        // success.
        case "Eldelin.Broker.Api.Library.WorkLite[] GetWorkLitesForTracks(Eldelin.Broker.Api.Library.Track[])":
	        {
	            var _in_tracks = _cx.GetObject<List<Zalsabex.Broker.Api.Track>>(request_data, false);
	            _cx.GetLibrary().GetWorkLitesForTracks(_in_tracks, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        var _out_length_pos = RemotingUtils.BeginLengthPrefix(_ms);
	                        RemotingUtils.WriteInteger(result.Value.Count, _ms);
	                        foreach (var item in result.Value)
	                        {
	                            _cx.PutObject(item, _ms, false);
	                        }
	                        RemotingUtils.EndLengthPrefix(_ms, _out_length_pos);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        case "Eldelin.Broker.Api.Library.AlbumWithExtras[] GetAlbumsWithExtras(Eldelin.Broker.Api.Library.Album[])":
	        {
	            // The input list is passed to the library as received. The reply is written as one
	            // object, not with a count.
	            var _in_input = _cx.GetObject<List<Zalsabex.Broker.Api.Album>>(request_data, false);
	            _cx.GetLibrary().GetAlbumsWithExtras(_in_input, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This has the same shape as GetAlbumsWithExtras. A List of performers goes in, and the
        // whole result comes out through one PutObject call.
        case "Eldelin.Broker.Api.Library.PerformerWithExtras[] GetPerformersWithExtras(Eldelin.Broker.Api.Library.Performer[])":
	        {
	            var _in_input = _cx.GetObject<List<Zalsabex.Broker.Api.Performer>>(request_data, false);
	            _cx.GetLibrary().GetPerformersWithExtras(_in_input, result=>
	            {
	                if (result.IsSuccess)
	                {
	                    using (var _ms = new MemoryStream())
	                    {
	                        _cx.PutObject(result.Value, _ms, false);
	                        cb_result(new Result<byte[]>(_ms.ToArray()));
	                    }
	                }
	                else
	                {
	                    cb_result(new Result<byte[]>(result));
	                }
	            });
	            break;
	        }
        // This is reached for any string not matched above. No library call is made for such a
        // name.
        default:
	        {
	            // An unknown name is answered through the callback instead of being thrown, so the
	            // caller still gets a reply. The error carries the adapter name and the requested
	            // name.
	            cb_result(new Result<byte[]>(new BrokerErrorException("Eldelin_Broker_Api_Library_Adapter", "Unrecognized method " + method_name)));
	            // The error has already been handed to cb_result. Nothing else runs for an unknown
	            // name.
	            break;
	        }
        }
    }
}
