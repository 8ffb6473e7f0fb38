/*
 * Handles media sharing: it creates image shares, reports whether link sharing is switched on,
 * builds share links for tracks, albums and performers, and turns incoming share links back into
 * album, track or artist ids. Each public operation queues its work through Post and hands its
 * result to cb_result through clientcx.Post rather than calling the callback inline. Outgoing
 * links are built by reading the item's lite record from _state.Music.Library and passing
 * converted ids to _proxy. Incoming links are resolved through _state.Metadata and then matched
 * against the library, trying a fixed order of candidates and recording which one won in
 * ResolvePriority.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.SharingService;

namespace Zalsabex.Broker.Sharing
{
    public class Module : SharedRequestProcessor<Module, MediaThread>, Zalsabex.Broker.Api.Sharing
    {
        #region private data

        /// <summary>
        /// Shared with every ImageShare this module creates and with every copy made by Copy, since
        /// none of them take a copy of it.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// Service client used only by the GetShareLink overloads; it is built once in the
        /// constructor and reused for every link request.
        /// </summary>
        Proxy _proxy;

        #endregion

        #region constructor and destructor

        public Module(State state) {
            _state = state;
            _proxy = new Proxy(null);
        }

        #endregion

        #region implementation of SharedRequestProcessor
        /// <summary>
        /// MemberwiseClone is shallow, so the clone points at the same _state and _proxy objects as
        /// the original rather than at copies.
        /// </summary>
        protected override Module Copy() {
            return (Module)(MemberwiseClone());
        }

        /// <summary>
        /// options is not read; each call builds a fresh ImageShare over the shared state and hands
        /// it to the callback.
        /// </summary>
        public void NewImageShare(ImageShareParameters options, ResultCallback<Zalsabex.Broker.Api.ImageShare> cb_result)
        {
            Post((clientcx) => {
                        var ret = new ImageShare(_state);
                        clientcx.Post(() => cb_result(ret));
                    });
        }

        public bool SupportsLinkSharing
        {
            get
            {
                // The answer is read from the named bit on each access rather than cached, with
                // false passed to GetBool as the fallback.
                return Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.enable_link_sharing").GetBool(false);
            }
        }

        /// <summary>
        /// profileid is not used by this or the other GetShareLink overloads; the link depends only
        /// on the item's ids.
        /// </summary>
        public void GetShareLink(Sooid profileid, TrackBase track, ResultCallback<string> cb_result)
        {
            Post(async (clientcx) => {
                Log.WriteDebug("GetShareLink, track, 1, trackid: {0}", TinySooid.Get(track.TrackId));

                // The library lookup must find a lite record for track.TrackId, because its
                // ZalsabexTrackId is read with no null check.
                var roontrackid = TinySooid.Get(_state.Music.Library.GetTrackLite(track.TrackId).ZalsabexTrackId).ToString();
                // Stays null, so the track link is requested without a recording id.
                string? roonrecordingid = null;
                var sourcetrackid = TinySooid.Get(track.TrackId).ToString();

                // Both the library-side id and the item's own id are sent, so the service receives
                // both identifiers for the track.
                var service_res = await _proxy.GetTrackLink(roontrackid, roonrecordingid, sourcetrackid, null);
                Log.WriteDebug($"GetShareLink, track, service_res: {service_res}, sourcetrackid: {sourcetrackid}");
                clientcx.Post(() => cb_result(service_res));
            });
        }

        public async void GetShareLink(Sooid profileid, AlbumBase album, ResultCallback<string> cb_result)
        {
            // Same flow as the track overload, but the album's lite record supplies two service
            // ids: the album id and the release id.
            Post(async (clientcx) => {
                Log.WriteDebug("GetShareLink, album, 1, albumid: {0}", TinySooid.Get(album.AlbumId));

                var lite_album = _state.Music.Library.GetAlbumLite(album.AlbumId);
                var roonalbumid = TinySooid.Get(lite_album.ZalsabexAlbumId).ToString();
                // Blank converted ids are replaced by null, so the proxy gets null rather than an
                // empty or whitespace string for an id the album does not have.
                if (string.IsNullOrWhiteSpace(roonalbumid)) {
                    roonalbumid = null;
                }
                var roonreleaseid = TinySooid.Get(lite_album.ZalsabexReleaseId).ToString();
                if (string.IsNullOrWhiteSpace(roonreleaseid)) {
                    roonreleaseid = null;
                }
                var sourcealbumid = TinySooid.Get(album.AlbumId).ToString();

                var service_res = await _proxy.GetAlbumLink(roonalbumid, roonreleaseid, sourcealbumid, null);
                Log.WriteDebug($"GetShareLink, album, service_res: {service_res}, sourcealbumid: {sourcealbumid}");
                clientcx.Post(() => cb_result(service_res));
            });
        }

        public void GetShareLink(Sooid profileid, PerformerBase performer, ResultCallback<string> cb_result)
        {
            Post(async (clientcx) => {
                Log.WriteDebug("GetShareLink, performer, 1, performerid: {0}", TinySooid.Get(performer.PerformerId));

                // Artist links take only two ids, the performer's Zalsabex id and its source id,
                // with no release-level id.
                var roonperformerid = TinySooid.Get(_state.Music.Library.GetPerformerLite(performer.PerformerId).ZalsabexPerformerId).ToString();
                var sourceperformerid = TinySooid.Get(performer.PerformerId).ToString();
                var service_res = await _proxy.GetArtistLink(roonperformerid, sourceperformerid);
                Log.WriteDebug($"GetShareLink, performer, service_res: {service_res}, sourceperformerid: {sourceperformerid}");
                clientcx.Post(() => cb_result(service_res));
            });
        }

        /// <summary>
        /// path chooses the item kind by its suffix, and query is passed on unparsed to the
        /// matching metadata resolver. Every branch ends by posting exactly one result.
        /// </summary>
        public void TranslateShareLink (Sooid profileid, string path, string query, ResultCallback<TranslateShareLinkResponse> cb_result)
        {
            Post((clientcx) => {
                Log.WriteDebug("translatesharelink, start, path: {0}, query: {1}", path, query);
                // Only paths ending in album, track or artist are resolved; any other path is
                // answered with NotFound.
                if (path.EndsWith("album", StringComparison.Ordinal))
                {
                    // The library's content preferences string is passed along with the query, so
                    // resolution can take them into account.
                    _state.Metadata.ResolveSharedAlbumLink(query, _state.Music.Library.LibraryApi.ContentPreferencesString, album_res => {
                        Log.WriteDebug("album resolve res: {0}", album_res);
                        if (album_res.IsSuccess) {
                            Log.WriteDebug("    value: {0}", album_res.Value);
                            var ret = new TranslateShareLinkResponse
                            {
                                ResolveStatus = Status.Success
                            };

                            // Computed but not read by any of the album candidates below.
                            var roonreleaseid = TinySooid.Get(album_res.Value.ZalsabexReleaseId);

                            // Album candidates are tried in order: the resolver's specific album,
                            // then a library album sharing the Zalsabex album id, then the
                            // fallback album, then a metadata translation of the id. The first hit
                            // is returned with priorities 1 to 4 in that order.
                            var specific_album = album_res.Value.SpecificAlbum;
                            if (specific_album != null)
                            {
                                Log.WriteDebug("translatesharelink, specific album, id: {0}", TinySooid.Get(specific_album.AlbumId).ToString());
                                ret.AlbumId = specific_album.AlbumId;
                                ret.ResolvePriority = 1;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            var roonalbumid = TinySooid.Get(album_res.Value.ZalsabexAlbumId);
                            Log.WriteDebug("translatesharelink, roonalbumid: {0}", roonalbumid);
                            // Only the first library album with this Zalsabex album id is used,
                            // even when several match.
                            var libraryalbum = _state.Music.Library.GetAlbumsByZalsabexAlbumId(roonalbumid, true).FirstOrDefault();
                            if (libraryalbum != null) {
                                Log.WriteDebug("translatesharelink, libraryalbum: {0}", libraryalbum);
                                ret.AlbumId = libraryalbum.AlbumId;
                                ret.ResolvePriority = 2;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            var fallback_album = album_res.Value.FallbackAlbum;
                            if (fallback_album != null)
                            {
                                Log.WriteDebug("translatesharelink, fallback album");
                                // When the library has no mapping for the fallback album, the
                                // resolver's own album is returned unchanged.
                                fallback_album = _state.Music.Library.MapToLibrary(fallback_album) ?? fallback_album;
                                ret.AlbumId = fallback_album.AlbumId;
                                ret.ResolvePriority = 3;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            // Reached only when none of the first three album candidates matched;
                            // a null id means there is nothing left to try.
                            if (roonalbumid != null) {
                                Log.WriteDebug("translatesharelink, roonalbumid: {0}", TinySooid.Get(roonalbumid));
                                _state.Metadata.TranslateAlbumId(roonalbumid.Value, _state.Metadata.StreamingContext, _state.Music.Library.LibraryApi.ContentPreferencesString, metadata_result => {
                                    Log.WriteDebug("translatesharelink metadata_result: {0}, value: {1}", metadata_result, TinySooid.Get(metadata_result.Value));
                                    if (metadata_result.IsSuccess)
                                    {
                                        ret.AlbumId = metadata_result.Value;    // This could be a non streaming sooid
                                        ret.ResolvePriority = 4;

                                        // A successful translation keeps the Success status unless
                                        // one of the checks below overrides it. For example, an
                                        // empty AlbumSooidTypes gives NotAvailableNoServices. A
                                        // non-empty set that lacks the type of the translated id
                                        // gives NotAvailableRegion, and the AlbumId is still
                                        // returned in both cases.
                                        var supported_types = _state.Metadata.StreamingContext.AlbumSooidTypes;
                                        Log.WriteDebug("translatesharelink, types.Count: {0}", supported_types.Count);

                                        if (supported_types.Count == 0)
                                        {
                                            ret.ResolveStatus = "NotAvailableNoServices";
                                        }
                                        else if (!supported_types.Contains(TinySooid.GetType(ret.AlbumId!.Value)))
                                        {
                                            ret.ResolveStatus = "NotAvailableRegion";
                                        }

                                        clientcx.Post(() => cb_result(ret));
                                    }
                                    else
                                    {
                                        ret.ResolveStatus = Status.NotFound;
                                        clientcx.Post(() => cb_result(ret));
                                    }
                                });
                            }
                            else
                            {
                                Log.WriteDebug("translatesharelink, no matching ids");
                                clientcx.Post(() => cb_result(Status.NotFound));
                            }
                        } else {
                            // A failed album resolve always reports NotFound, while the track and
                            // artist branches pass on the resolver's own status instead.
                            var ret = new TranslateShareLinkResponse
                            {
                                ResolveStatus = Status.NotFound
                            };
                            clientcx.Post(() => cb_result(ret));
                        }
                    });
                }
                else if (path.EndsWith("track", StringComparison.Ordinal))
                {
                    _state.Metadata.ResolveSharedTrackLink(query, _state.Music.Library.LibraryApi.ContentPreferencesString, track_res => {
                        Log.WriteDebug("track resolve res: {0}", track_res);
                        if (track_res.IsSuccess) {
                            var ret = new TranslateShareLinkResponse
                            {
                                ResolveStatus = Status.Success
                            };

                            // When the resolver supplies no recording id, its track id is used in
                            // its place to look up matching library tracks.
                            var roonrecordingidsooid = TinySooid.Get(track_res.Value.ZalsabexRecordingId ?? track_res.Value.ZalsabexTrackId);
                            var roonreleaseid = TinySooid.Get(track_res.Value.ZalsabexReleaseId);

                            // Fetched once here and scanned again at priorities 3 and 5.
                            var library_tracks = _state.Music.Library.GetTracksByRecordingId(roonrecordingidsooid, true);
                            // Priority 1 needs a library track of the same recording on the exact
                            // shared release. For instance, with two matching tracks on releases
                            // R1 and R2 and a shared release of R2, the track on R2 wins.
                            foreach (var library_track in library_tracks)
                            {
                                if (library_track.Album.ZalsabexReleaseId == roonreleaseid)
                                {
                                    ret.AlbumId = library_track.Album.AlbumId;
                                    ret.TrackId = library_track.TrackId;
                                    ret.ResolvePriority = 1;
                                    clientcx.Post(() => cb_result(ret));
                                    return;
                                }
                            }

                            // Track candidates after the exact release match, in order: the
                            // specific track (2), a library track on the same Zalsabex album (3),
                            // fallback track 1 (4), any library track of the recording (5),
                            // fallback track 2 (6), and otherwise NotFound.
                            var t = track_res.Value.SpecificTrack;
                            if (t != null) {
                                Log.WriteDebug("translatesharelink, specific track, id: {0}", TinySooid.Get(t.TrackId).ToString());
                                var library_track = _state.Music.Library.MapToLibrary(t) ?? t;
                                // The response is rebuilt from scratch here, so only the album id
                                // and track id are set before the priority.
                                ret = new TranslateShareLinkResponse { AlbumId = library_track.Album.AlbumId, TrackId = library_track.TrackId };
                                ret.ResolvePriority = 2;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            var roonalbumid = TinySooid.Get(track_res.Value.ZalsabexAlbumId);
                            foreach (var library_track in library_tracks)
                            {
                                if (library_track.Album.ZalsabexAlbumId == roonalbumid)
                                {
                                    // Unlike the other candidates, the mapped track is used as
                                    // returned, with no fallback to library_track.
                                    var library_track_eager = _state.Music.Library.MapToLibrary(library_track);
                                    ret = new TranslateShareLinkResponse { AlbumId = library_track_eager.Album.AlbumId, TrackId = library_track_eager.TrackId };
                                    ret.ResolvePriority = 3;
                                    clientcx.Post(() => cb_result(ret));
                                    return;
                                }
                            }

                            var t1 = track_res.Value.FallbackTrack1;
                            if (t1 != null) {
                                Log.WriteDebug("translatesharelink, fallback track1, id: {0}", TinySooid.Get(t1.Album.AlbumId).ToString());
                                var library_track = _state.Music.Library.MapToLibrary(t1) ?? t1;
                                ret = new TranslateShareLinkResponse { AlbumId = library_track.Album.AlbumId, TrackId = library_track.TrackId };
                                ret.ResolvePriority = 4;
                                Log.WriteDebug("translatesharelink, ret, album: {0}, track: {1}", ret.AlbumId, ret.TrackId);
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            // Any library copy of the recording ranks above fallback track 2 but
                            // below fallback track 1.
                            var library_track_initial = library_tracks.FirstOrDefault();
                            if (library_track_initial != null)
                            {
                                ret = new TranslateShareLinkResponse { AlbumId = library_track_initial.Album.AlbumId, TrackId = library_track_initial.TrackId };
                                ret.ResolvePriority = 5;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            var t2 = track_res.Value.FallbackTrack2;
                            if (t2 != null) {
                                Log.WriteDebug("translatesharelink, fallback track2, id: {0}", TinySooid.Get(t2.Album.AlbumId).ToString());
                                var library_track = _state.Music.Library.MapToLibrary(t2) ?? t2;
                                ret = new TranslateShareLinkResponse { AlbumId = library_track.Album.AlbumId, TrackId = library_track.TrackId };
                                ret.ResolvePriority = 6;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            clientcx.Post(() => cb_result(Status.NotFound));
                        } else {
                            // A failed track resolve forwards the resolver's own status instead of
                            // NotFound.
                            clientcx.Post(() => cb_result(track_res.Status));
                        }
                    });
                }
                else if (path.EndsWith("artist", StringComparison.Ordinal))
                {
                    _state.Metadata.ResolveSharedArtistLink(query, artist_res => {
                        Log.WriteDebug("artist resolve res: {0}", artist_res);
                        if (artist_res.IsSuccess) {
                            var ret = new TranslateShareLinkResponse
                            {
                                ResolveStatus = Status.Success
                            };

                            // Artist candidates: a library performer with the resolved Zalsabex
                            // artist id (priority 1), then the resolver's artist mapped into the
                            // library where possible (priority 2), else NotFound.
                            var roonartistid = TinySooid.Get(artist_res.Value.ZalsabexArtistId);
                            if (roonartistid != null)
                            {
                                // The two true arguments are passed unchanged to the library
                                // lookup, and the result is checked for null before use.
                                PerformerLite artist_library = _state.Music.Library.GetPerformerById(roonartistid.Value, true, true);
                                if (artist_library != null) {
                                    artist_library = _state.Music.Library.MapToLibrary(artist_library) ?? artist_library;
                                    Log.WriteDebug("library artist, id: {0}", TinySooid.Get(artist_library.PerformerId).ToString());
                                    ret = new TranslateShareLinkResponse{ ArtistId = artist_library.PerformerId };
                                    ret.ResolvePriority = 1;
                                    clientcx.Post(() => cb_result(ret));
                                    return;
                                }
                            }

                            var artist = artist_res.Value.Artist;
                            if (artist != null) {
                                // When the library has no mapping for this artist, the resolver's
                                // artist is returned as it came.
                                artist = _state.Music.Library.MapToLibrary(artist) ?? artist;
                                Log.WriteDebug("artist, id: {0}", TinySooid.Get(artist.PerformerId).ToString());
                                ret = new TranslateShareLinkResponse{ ArtistId = artist.PerformerId };
                                ret.ResolvePriority = 2;
                                clientcx.Post(() => cb_result(ret));
                                return;
                            }

                            Log.WriteDebug("translatesharelink, no matching ids");
                            clientcx.Post(() => cb_result(Status.NotFound));
                        } else {
                            clientcx.Post(() => cb_result(artist_res.Status));
                        }
                    });
                }
                else
                {
                    // Paths whose suffix is not album, track or artist are answered with NotFound,
                    // with no resolver called.
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }
        #endregion
    }
}
