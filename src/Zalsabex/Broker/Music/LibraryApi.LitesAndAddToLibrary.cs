/*
 * The LibraryApi lookups for performers, albums, tracks and works, and the add-to-library path.
 * Every public entry posts its work to the object's own queue and stops early when EnsureLoaded
 * fails. Each lookup tries the local library first, falls back to the metadata service only when
 * the streaming context has collections, and always answers by posting to the caller's client
 * context. The openable-album methods add title matching. An owned library album wins only when
 * its title agrees with the expected title; otherwise a service-media equivalent is picked in
 * quality order, and batch answers, misses included, are remembered in _openable per collections
 * and preferences scope. All AddToLibrary overloads funnel into _AddToLibrary, which batches ids
 * per service, records and reports each add, and unbans banned ids for a profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin;
using Zalsabex.Analytics;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

using Utils = Zalsabex.Broker.Api.Utils;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Lookup order is local library, then the metadata service if any streaming collections
        /// exist, otherwise NotFound. The album, track and work lookups below follow the same three
        /// steps.
        /// </summary>
        public void GetPerformerLite(long performerid, ResultCallback<PerformerLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                var performer = _library.GetPerformerLite(performerid);

                if (performer != null)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<PerformerLite>(performer)));
                    return;
                }

                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    // The metadata result, success or failure, is forwarded unchanged through the
                    // client context, like every other answer.
                    _state.Metadata.GetPerformerLite(performerid, _state.Metadata.StreamingContext, result => clientcx.Post(() => cb_result.Invoke(result)));
                    return;
                }

                clientcx.Post(() => cb_result.Invoke(Status.NotFound));
            });

        }

        public void GetPerformerLites(IEnumerable<long> eperformerids, ResultCallback<IList<PerformerLite>> cb_result)
        {
            // Materialise before posting to the MediaThread.
            List<long> performerids = eperformerids.ToList();
            Post(clientcx => getPerformerLites(clientcx));

            // Runs on the posted queue and delegates to the context-taking overload once the
            // library is loaded.
            void getPerformerLites(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                GetPerformerLites(clientcx, cb_result, performerids);
            }

        }

        public void GetAlbumLite(long albumid, ResultCallback<AlbumLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                // Maps a metadata album id to the library's own album id when the streaming
                // library knows one, and otherwise uses the id as given. The metadata fallback
                // below still asks with the original id.
                var librarsid = _state.Metadata.StreamingContext.Library.GetLibraryAlbumId(albumid) ?? albumid;
                var album = _library.GetAlbumLite(librarsid);

                if (album != null)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<AlbumLite>(album)));
                    return;
                }

                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    _state.Metadata.GetAlbumLite(albumid, _state.Metadata.StreamingContext, ContentPreferencesString, result => clientcx.Post(() => cb_result.Invoke(result)));
                    return;
                }

                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        // Canonical title comparison key; null when the title is blank.
        private static string _TitleKey(string s)
        {
            // Blank input and input that folds to nothing both give null, which callers treat as
            // "no title".
            if (string.IsNullOrWhiteSpace(s)) return null;
            // Trims, normalizes as a work title, then folds. Two spellings agree only when all
            // three steps yield the same key.
            var key = LibraryUtils.FoldTitle(LibraryUtils.NormalizeWorkTitle(s.Trim()));
            return key.Length == 0 ? null : key;
        }

        // Two titles agree when their canonical keys are equal, or when their
        // segments (leading base plus trailing parentheticals) are equal as far
        // as the shorter of the two reaches.
        internal static bool _TitlesAgree(string candidate, string expected)
        {
            var ck = _TitleKey(candidate);
            // A blank candidate never agrees, even with a blank expected title.
            if (ck == null) return false;
            // An exact key match succeeds at once. A null expected key never equals a non-null
            // candidate key, so that case goes on to the segment test.
            if (ck == _TitleKey(expected)) return true;

            var cs = _TitleSegments(candidate);
            var es = _TitleSegments(expected);
            // If either side yields no segments at all, the titles do not agree.
            if (cs.Count == 0 || es.Count == 0) return false;

            // Only the shorter list is compared, so a bare title agrees with any edition of it.
            // For example, ["love her madly"] and ["love her madly", "expanded edition"] agree
            // after one equal segment, while "...(live)" and "...(deluxe)" fail at index 1.
            for (int n = Math.Min(cs.Count, es.Count), i = 0; i < n; i++)
            {
                if (cs[i] != es[i]) return false;
            }
            return true;
        }

        // Split a canonical title into its trailing parenthetical segments plus
        // the leading base: "Love Her Madly (Expanded Edition)" -> ["love her
        // madly", "expanded edition"]. Only trailing parentheticals count; a
        // mid-title "(Part 1)" stays part of the base segment.
        private static List<string> _TitleSegments(string s)
        {
            var segs = new List<string>();
            s = s?.Trim() ?? "";
            // Peels at most 8 trailing bracket groups, stopping as soon as the title no longer
            // ends with ')' or ']'.
            while (s.Length > 0 && (s[s.Length - 1] == ')' || s[s.Length - 1] == ']') && segs.Count < 8)
            {
                // Takes the last opener of the same kind as the closing bracket, so nested
                // brackets are not balanced.
                var open = s.LastIndexOf(s[s.Length - 1] == ')' ? '(' : '[');
                // An opener at index 0 (the whole title bracketed) or no opener at all ends the
                // peeling, and the remainder becomes the base.
                if (open <= 0) break;
                // The length s.Length - open - 2 drops both bracket characters. For example, in
                // "Love Her Madly (Expanded Edition)" (33 chars, opener at 15), Substring(16, 16)
                // gives "Expanded Edition".
                segs.Insert(0, LibraryUtils.FoldTitle(s.Substring(open + 1, s.Length - open - 2)));
                s = s.Substring(0, open).Trim();
            }
            // The base is inserted last at the front, so the order is base first, then the
            // parentheticals left to right.
            segs.Insert(0, LibraryUtils.FoldTitle(s));
            // Segments that fold to empty, such as "()", are removed before the marker trimming.
            segs.RemoveAll(g => g.Length == 0);
            // Trailing disc/year markers are cataloguing noise, not edition
            // content — but only as TRAILING segments, and never when they
            // would empty the title.
            while (segs.Count > 1 && _IsDiscOrYearMarker(segs[segs.Count - 1]))
                segs.RemoveAt(segs.Count - 1);
            return segs;
        }

        private static bool _IsDiscOrYearMarker(string folded)
        {
            // Checks one already-folded segment against the _DiscOrYearMarker pattern.
            return _DiscOrYearMarker.IsMatch(folded);
        }

        // The owned library album for a metadata album id, if its title agrees
        // with the expected title.
        private AlbumLite _OwnedOpenable(long albumid, string expectedtitle)
        {
            // A loose mapping from the metadata album id to a library album id. No mapping means
            // there is no owned candidate.
            var librarysid = _library.GetLibraryAlbumIdLoose(albumid);
            if (librarysid == null) return null;
            var owned = _library.GetAlbumById(librarysid.Value, true, true);
            // A mapped album whose title does not agree is rejected, so callers fall through to
            // the equivalents search.
            return owned != null && _TitlesAgree(owned.Title, expectedtitle) ? (AlbumLite)owned : null;
        }

        // Quality-ordered equivalent set (exact edition first); a FAILED
        // resolve contributes nothing and counts as a miss (caller Not Found).
        private static List<AlbumLite> _SortedEquivalents(Result<IList<AlbumLite>> result)
        {
            List<AlbumLite> ret;
            // A failed or empty result yields an empty list, so every later pick on it returns
            // null.
            if (!result.IsSuccess || result.Value == null) ret = new List<AlbumLite>();
            else ret = result.Value.Where(x => x != null).ToList();
            // Sorts in place. Because callers pick the first match, this order decides which
            // edition is returned.
            ret.Sort(AlbumLiteQualityComparer.Instance);
            return ret;
        }

        // Pick the first service-media equivalent whose album id, or one of
        // whose source ids, is the metadata album id.
        private static AlbumLite _PickOpenableEquivalent(long albumid, IList<AlbumLite> equivalents)
        {
            // Because the list is in quality order, the first qualifying entry is the best-ranked
            // match.
            foreach (var c in equivalents)
            {
                // Only service-media albums are openable here; other entries are skipped whatever
                // their ids.
                if (!Utils.IsServiceMedia(c.AlbumId)) continue;

                // ZalsabexAlbumId is nullable; a null never equals albumid, which leaves the
                // decision to the source-id check.
                long? gk = c.ZalsabexAlbumId;
                if (gk == albumid) return c;
                if (c.GetSourceIds().Contains(albumid)) return c;
            }
            return null;
        }

        public void GetOpenableAlbumForMetadataAlbum(long albumid, string expectedtitle, ResultCallback<AlbumLite> cb_result)
        {
            // The title key is computed before posting. An untitled request (null key) skips the
            // owned-album check entirely.
            var wanted = _TitleKey(expectedtitle);
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                // Titled pins check the owned library album first.
                var owned = wanted != null ? _OwnedOpenable(albumid, expectedtitle) : null;
                if (owned != null)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<AlbumLite>(owned)));
                    return;
                }

                // With no streaming collections there is no service to ask, so the answer is
                // NotFound.
                if (_state.Metadata.StreamingContext.Collections.Count == 0)
                {
                    clientcx.Post(() => cb_result.Invoke(Status.NotFound));
                    return;
                }

                // Even with a single id, the chosen equivalent must match that id through its
                // album id or a source id. A failed resolve sorts to an empty list and ends as
                // NotFound.
                _state.Metadata.GetEquivalentAlbumLites(new[] { albumid }, _state.Metadata.StreamingContext, ContentPreferencesString, result =>
                {
                    var chosen = _PickOpenableEquivalent(albumid, _SortedEquivalents(result));
                    clientcx.Post(() => cb_result.Invoke(chosen != null ? (Result<AlbumLite>)new Result<AlbumLite>(chosen) : Status.NotFound));
                });
            });
        }

        public void GetOpenableAlbumsForMetadataAlbums(IList<long> albumids, IList<string> expectedtitles, ResultCallback<IList<OpenableAlbum>> cb_result)
        {
            // Null id or title lists count as empty. Both are copied before posting.
            var ids = albumids == null ? new List<long>() : albumids.ToList();
            // Titles pair with ids by index, and an id past the end of the title list is treated
            // as untitled.
            var titles = expectedtitles == null ? new List<string>() : expectedtitles.ToList();
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                // The cache scope combines the current collections and content preferences, so
                // answers remembered under a different streaming setup are not reused.
                var scope = DailyPicksRowCache.CollectionsKey(_state.Metadata.StreamingContext.Collections) + "|" + ContentPreferencesString;
                var found = new List<OpenableAlbum>();
                var seen = new HashSet<long>();
                var need = new List<long>();

                for (var i = 0; i < ids.Count; i++)
                {
                    // A repeated id is answered once, using the title at its first position. For
                    // example, ids [5, 5, 7] with titles ["A"] check 5 with "A" and 7 untitled.
                    if (!seen.Add(ids[i])) continue;
                    var expected = i < titles.Count ? titles[i] : null;
                    // Titled pins check the owned library album first.
                    var owned = _TitleKey(expected) != null ? _OwnedOpenable(ids[i], expected) : null;
                    if (owned != null)
                    {
                        found.Add(new OpenableAlbum { MetadataAlbumId = ids[i], Album = owned });
                        continue;
                    }
                    AlbumLite live;
                    // _openable holds both hits and remembered misses, where a miss is a null
                    // album, per id and scope.
                    if (_openable.TryGet(ids[i], scope, out live))
                    {
                        // A remembered negative answers NotFound locally — no
                        // fresh round-trip per row.
                        if (live != null) found.Add(new OpenableAlbum { MetadataAlbumId = ids[i], Album = live });
                        continue;
                    }
                    need.Add(ids[i]);
                }

                // When every id was answered locally, or there is no service to ask, the result is
                // what was found. Unanswered ids are simply absent from it.
                if (need.Count == 0 || _state.Metadata.StreamingContext.Collections.Count == 0)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<IList<OpenableAlbum>>(found)));
                    return;
                }

                // The ids still needed go out in a single request. Owned and cached answers
                // already sit in found in input order, and resolved ones are appended after them.
                _state.Metadata.GetEquivalentAlbumLites(need, _state.Metadata.StreamingContext, ContentPreferencesString, allresults =>
                {
                    if (!allresults.IsSuccess)
                    {
                        // A failed equivalent resolve must not abort the whole
                        // batch: return what was resolved, and — only when
                        // nothing is left — the transient error so the client
                        // surfaces a retryable failure, not fake Not Found.
                        if (found.Count == 0) clientcx.Post(() => cb_result.Invoke(new Result<IList<OpenableAlbum>>(allresults.Status, allresults.ErrorText)));
                        else clientcx.Post(() => cb_result.Invoke(new Result<IList<OpenableAlbum>>(found)));
                        return;
                    }

                    // All needed ids share one sorted equivalents list, and each id picks its own
                    // match from it.
                    var sort = _SortedEquivalents(allresults);
                    // Every asked id is recorded, including those with a null album, so misses are
                    // remembered too.
                    var answered = new List<System.ValueTuple<long, AlbumLite>>();
                    foreach (var up in need)
                    {
                        var album = _PickOpenableEquivalent(up, sort);
                        if (album != null) found.Add(new OpenableAlbum { MetadataAlbumId = up, Album = album });
                        answered.Add(new System.ValueTuple<long, AlbumLite>(up, album));
                    }

                    // Cache writes go through base.Post instead of being made inside the metadata
                    // callback. The failure branch above never reaches this point, so failures are
                    // not cached.
                    base.Post(() =>
                    {
                        foreach (var a in answered) _openable.Put(a.Item1, scope, a.Item2);
                    });

                    clientcx.Post(() => cb_result.Invoke(new Result<IList<OpenableAlbum>>(found)));
                });
            });
        }

        public void GetAlbumLites(IEnumerable<long> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {
            // The ids are materialized before posting, as in the other batch entry points.
            albumids = albumids.ToArray();
            Post(clientcx => GetAlbumLites(clientcx, cb_result, albumids));
        }

        public void GetTrackLite(long trackid, ResultCallback<TrackLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                var track = _library.GetTrackLite(trackid);

                if (track != null)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<TrackLite>(track)));
                    return;
                }

                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    // Unlike the performer and work lookups, the track fallback also passes the
                    // content preferences.
                    _state.Metadata.GetTrackLite(trackid, _state.Metadata.StreamingContext, ContentPreferencesString, result => clientcx.Post(() => cb_result.Invoke(result)));
                    return;
                }

                clientcx.Post(() => cb_result.Invoke(Status.NotFound));
            });
        }

        public void GetWorkLite(long workid, ResultCallback<WorkLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                var work = _library.GetWorkLite(workid);

                if (work != null)
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<WorkLite>(work)));
                    return;
                }

                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    _state.Metadata.GetWorkLite(workid, _state.Metadata.StreamingContext, result => clientcx.Post(() => cb_result.Invoke(result)));
                    return;
                }

                clientcx.Post(() => cb_result.Invoke(Status.NotFound));
            });
        }

        public void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            // The ids are materialized so the posted work sees a fixed set.
            workids = workids.ToArray();
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                GetWorkLites(clientcx, cb_result, workids);
            });
        }

        public void GetTrackLites(IEnumerable<Sooid> tracksooids, ResultCallback<IList<TrackLite>> cb_result)
        {
            tracksooids = tracksooids.ToArray();

            Post(async clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                // Sooids are converted to long ids and share the internal path with the long
                // overload.
                var ret = await GetTrackLitesInternal(tracksooids.Select(x => TinySooid.Get(x)));
                clientcx.Post(() => cb_result.Invoke(new Result<IList<TrackLite>>(ret)));
            });
        }

        public void GetTrackLites(IEnumerable<long> etrackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            long[] trackids = etrackids.ToArray();

            Post(async clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var ret = await GetTrackLitesInternal(trackids);
                clientcx.Post(() => cb_result.Invoke(new Result<IList<TrackLite>>(ret)));
            });
        }


        async Task<IList<TrackLite>> GetTrackLitesInternal(IEnumerable<long> trackIds)
        {
            // Maps every id that identifies a track to that track, so the final pass can answer
            // any requested id.
            var tracksbyid = new Dictionary<long, TrackLite>();
            var unknown= new List<long>();

            foreach (long traid in trackIds)
            {
                var track = _library.GetTrackLite(traid);
                if (track != null)
                {
                    // A local track is reachable through its own TrackId and through each of its
                    // source ids.
                    tracksbyid[track.TrackId] = track;
                    foreach (long others in track.GetSourceIds())

                        tracksbyid[others] = track;
                } 
                else unknown.Add(traid);
            }

            // Only ids not found locally are sent to the metadata service, in one request.
            if (unknown.Count != 0)
            {
                var allresults = await _state.Metadata.GetTrackLitesAsync(unknown.Select(x => TinySooid.Get(x)), _state.Metadata.StreamingContext, ContentPreferencesString);
                // On failure the unknown ids are left unmapped and drop out of the result.
                if (allresults.IsSuccess)
                {
                    // Remote tracks are indexed by source ids only, so a requested id is answered
                    // only if it appears among them.
                    foreach (var track in allresults.Value)
                        foreach (long traid in track.GetSourceIds())
                            tracksbyid[traid] = track;
                }
            }

            var result = new List<TrackLite>();
            // The output follows input order. Ids without a track are dropped, and repeated ids
            // repeat their track.
            foreach (var traid in trackIds)
            {
                TrackLite track;
                if (tracksbyid.TryGetValue(traid, out track))
                    result.Add(track);
            }
            return result;
        }

        public void GetAlbumIdsForTrackIds(IEnumerable<Sooid> trackids, ResultCallback<IList<Tuple<Sooid, long>>> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                // The streaming library's track-to-album map is tried first for every id.
                var album_cache = _state.Metadata.StreamingContext.Library;
                List<Tuple<Sooid, long>> result = new List<Tuple<Sooid, long>>();
                Dictionary<Sooid, long> sidbyid = new Dictionary<Sooid, long>();
                List<Sooid> unknown = new List<Sooid>();
                foreach (var treckid in trackids)
                {
                    var albumid = album_cache.GetAlbumIdForTrackId(treckid);
                    if (albumid != null)
                        sidbyid[treckid] = albumid.Value;
                    else unknown.Add(treckid);
                }

                // Builds the answer in input order from sidbyid, skipping ids without an album,
                // and posts it to the client.
                void finish()
                {
                    foreach (var treckid in trackids)
                    {
                        if (sidbyid.ContainsKey(treckid))
                            result.Add(new Tuple<Sooid, long>(treckid, sidbyid[treckid]));
                    }
                    
                    clientcx.Post(() => cb_result.Invoke(new Result<IList<Tuple<Sooid, long>>>(result)));
                }

                // The metadata service is asked only about unmapped ids, and only when collections
                // exist. Otherwise finish runs straight away.
                if (unknown.Count > 0 && _state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    // The metadata answer is brought back to this object's thread before the
                    // album ids are read from it.
                    _state.Metadata.GetTrackLites(unknown, _state.Metadata.StreamingContext, ContentPreferencesString, allresults => Post(() =>
                    {
                        // On failure, finish still runs with whatever the cache mapped.
                        if (allresults.IsSuccess)
                        {
                            foreach (var track in allresults.Value)
                            {
                                var sid = TinySooid.Get(track.TrackId);
                                // The cache is consulted again first. The track's own album id is
                                // used only when the cache still has none and the id was among
                                // those asked.
                                var pid = album_cache.GetAlbumIdForTrackId(sid);
                                if (pid == null && unknown.Contains(sid) == true)
                                    pid = track.Album?.AlbumId;
                                if (pid != null)
                                    sidbyid[sid] = pid.Value;
                            }
                        }
                        finish();
                    }));
                    return;
                }
                finish();
            });
        }

        public void GetPerformersByKeyNameMatchRequest(string keyname, ResultCallback<IList<PerformerLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                // Purely local, with no metadata fallback, unlike the other lookups.
                var performers = _library.GetPerformerByKeyNameRequest(keyname);

                clientcx.Post(() => cb_result.Invoke(new Result<IList<PerformerLite>>(performers)));
            });
        }

        #region Permissions & Content filtering (add/remove from library)

        private void ReportAddToLibrary(Profile profile, string service, string dtype, Sooid id, string actionSource)
        {
            // A recent-item entry is recorded only when there is a profile, while the analytics
            // events below are reported either way.
            if (profile != null)
            {
                // The same id is stored as both content and metadata id.
                _library.RecordRecent(new Recent
                {
                    ProfileId = profile.ProfileId.GuidData,
                    Time = RealTime.UtcNow,
                    DataType = dtype,
                    Type = "add_to_library",
                    ContentId = TinySooid.Get(id),
                    MetadataId = TinySooid.Get(id)
                });
            }

            // The id property key is built from the item type, for example "album_id" when dtype
            // is "album".
            EventManager.Instance.Report(new[]
            {
                new Event
                {
                    Type = "core.library.add_to_library",
                    Properties = { { "item_type", dtype }, { "service", service }, { dtype + "_id", id.ToString() } }
                }
            });

            // Skipped when there is no analytics context instance.
            AnalyticsContextManager.Instance?.Report("library.content_changed",
                new System.Collections.Generic.Dictionary<string, PropertyValue>
                {
                    { "action", "added" }, { "content_type", dtype }, { dtype + "_id", id.ToString() },
                    { "library_source", "in_app" }, { "streaming_service", service }, { "action_source", actionSource }
                }, AnalyticsSurface.Core);
        }

        internal void _AddToLibrary(Profile profile, IEnumerable<long> mediaids, string forcedActionSource = null)
        {
            // An explicit action source wins; otherwise it comes from ConsumeLibraryActionSource,
            // or is null with no analytics context.
            var actionSource = forcedActionSource ?? AnalyticsContextManager.Instance?.ConsumeLibraryActionSource();
            // add to library hackily
            // finds the media type on the sooid and calls the approprate serive
            var tidalAlbum = new List<long>();
            var qobuzAlbum = new List<long>();
            var kkboxAlbum = new List<long>();
            foreach (var media in mediaids)
            {
                // Each type code picks a service batch and a reported item type, as the cases
                // show. A service's album and track codes share one batch, and each id is reported
                // as it is sorted.
                switch (Utils.GetSooidType(media))
                {
                    case 166: tidalAlbum.Add(media); ReportAddToLibrary(profile, "tidal", "album", TinySooid.Get(media) ,actionSource); break;
                    case 168: tidalAlbum.Add(media); ReportAddToLibrary(profile, "tidal", "track", TinySooid.Get(media) ,actionSource); break;
                    case 200: qobuzAlbum.Add(media); ReportAddToLibrary(profile, "qobuz", "album", TinySooid.Get(media) ,actionSource); break;
                    case 202: qobuzAlbum.Add(media); ReportAddToLibrary(profile, "qobuz", "track", TinySooid.Get(media) ,actionSource); break;
                    case 205: kkboxAlbum.Add(media); ReportAddToLibrary(profile, "kkbox", "album", TinySooid.Get(media) ,actionSource); break;
                    case 207: kkboxAlbum.Add(media); ReportAddToLibrary(profile, "kkbox", "track", TinySooid.Get(media) ,actionSource); break;
                    // An unrecognized type is only logged; it is neither batched nor reported.
                    default: Debug.WriteWarning($"[libraryapi] Attempted to add unknown media type to library [{media}]"); break;
                }
            }
            // Each service receives its whole batch in one call, and the outcome is ignored.
            if (tidalAlbum.Count > 0)
                _state.Tidal.AddToLibrary(tidalAlbum, result => { });

            if (qobuzAlbum.Count > 0)
                _state.Qobuz.AddToLibrary(qobuzAlbum, result => { });

            if (kkboxAlbum.Count > 0)
                _state.KKBox.AddToLibrary(kkboxAlbum, result => { });

            // Unbanning covers every given id that is banned for the profile, including ids whose
            // type was not recognized.
            if (profile != null)
                UnbanMediaIds(profile.ProfileId, mediaids.Where(x => _library.IsMediaIdBanned(profile.ProfileId.GuidData, x)));
        }

        public void AddToLibrary(TrackBase track)
        {
            // A null item is ignored before anything is posted, and the same holds for the other
            // overloads that take an item or collection.
            if (track == null)
                return;

            // Profile-less overloads record no recent item and unban nothing.
            Post(() => _AddToLibrary(null, new[] { track.TrackId }));
        }

        public void AddToLibrary(AlbumBase album)
        {
            if (album == null)
                return;

            Post(() => _AddToLibrary(null, new[] { album.AlbumId }));

        }

        public void AddToLibrary(long mediaid)
        {
            Post(() => _AddToLibrary(null, new[] { mediaid }));
        }

        public void AddToLibrary(IEnumerable<TrackBase> tracks)
        {
            if (tracks == null)
                return;

            Post(() => _AddToLibrary(null, SelectRefIds(tracks, x => x.TrackId)));
        }
        public void AddToLibrary(IEnumerable<AlbumBase> albums)
        {
            if (albums == null)
                return;

            Post(() => _AddToLibrary(null, SelectRefIds(albums, x => x.AlbumId)));
        }

        public void AddToLibrary(IEnumerable<long> mediaids)
        {
            Post(() => _AddToLibrary(null, mediaids));
        }

        public void AddToLibrary(Profile profile, TrackBase track)
        {
            if (track == null)
                return;

            Post(() => _AddToLibrary(profile, new[] { track.TrackId }));
        }

        public void AddToLibrary(Profile profile, AlbumBase album)
        {
            if (album == null)
                return;

            Post(() => _AddToLibrary(profile, new[] { album.AlbumId }));

        }

        public void AddToLibrary(Profile profile, long mediaid)
        {
            Post(() => _AddToLibrary(profile, new[] { mediaid }));
        }

        public void AddToLibrary(Profile profile,
            long mediaid, string forcedActionSource)
        {
            // The forced action source takes precedence over the one from the analytics context.
            Post(() => _AddToLibrary(profile, new[] { mediaid }, forcedActionSource));
        }

        #endregion // permissions

    }
}
