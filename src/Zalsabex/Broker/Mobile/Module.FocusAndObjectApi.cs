/*
 * Serves mobile-API requests for the composition-browser focus lists and for mix, playlist, album
 * and track-match lookups. The three focus handlers follow one pattern: build WorkQueryCriteria
 * from BrowseSettings and the optional focusCriteria object, get a disposable query info for the
 * current profile, fetch a histogram, sort it by count and reply with one-line JSON. The object
 * handlers strip a trailing "/tracks" to reach the track-listing helpers; the v2 routes pass
 * BrowseSettings from the body and the others pass null. The mix, playlist and match lookups use
 * callbacks, so their replies are written inside those callbacks, often after the async method has
 * already returned.
 */
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Mobile {
    public partial class Module : SharedObject<Module,MobileThread>, Zalsabex.Broker.Api.Mobile {

        /// <summary>
        /// Replies with the instrumentation histogram for the work query in the body. A failed
        /// query-info lookup gives NotFound, but a failed histogram fetch still replies OK with an
        /// empty list.
        /// </summary>
        async Task API_focus_compositionbrowser_instrumentations(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            var settings = new BrowseSettings(body);
            var criteria = new Zalsabex.Broker.Api.WorkQueryCriteria
            {
                IncludeHidden = settings.IncludeHiddenItems,
                UiLanguage = settings.UiLanguage,
                LanguagePreferences = settings.LocalizationLanguages
            };
            // focusCriteria is optional. When it is present but not a JSON object it is ignored,
            // and the criteria keep only the values taken from the settings.
            if (body.ContainsKey("focusCriteria"))
            {
                if (body["focusCriteria"] is JDictionary focuscriteria)
                    await focuscriteria.PopulateFromDictionary(criteria, cx);
            }

            // The query is scoped to the profile of the context built from this request's body.
            var queryInfoResult = await cx.Api.Library.GetWorkQueryInfo(cx.Profile.ProfileId, criteria);
            // When the query info can't be obtained, the reply is NotFound.
            if (queryInfoResult.IsSuccess)
            {
                // The query info is disposed when this block ends, after the histogram has been
                // fetched and the reply written.
                using (var queryInfo = queryInfoResult.Value)
                {
                    string textfilter = null;
                    // textFilter may be null. Null is passed on to GetInstrumentations as is and
                    // is logged as (none).
                    textfilter = body.GetString("textFilter");
                    Log.WriteInfo("API_focus_compositionbrowser_instrumentations: textFilter=" + (textfilter ?? "(none)"));

                    // Taskify wraps the callback-style GetInstrumentations in a task so it can be
                    // awaited here.
                    var itemsResult = await BrokerApiExtensions.Taskify<IList<HistogramItem<string>>>(callback => queryInfo.GetInstrumentations(textfilter, cb_result: callback));
                    // A failed fetch is not reported to the client. It becomes an empty list, so
                    // the reply is still OK with no items.
                    IList<HistogramItem<string>> items = itemsResult.IsSuccess ? itemsResult.Value : new List<HistogramItem<string>>();
                    Log.WriteInfo($"API_focus_compositionbrowser_instrumentations: returned {items.Count} items");

                    // Sends the highest counts first: counts 3, 12, 7 go out as 12, 7, 3.
                    // OrderByDescending is stable, so equal counts keep the order the histogram
                    // returned them in.
                    var json = items
                        .OrderByDescending(p => p.Count)
                        .ToList()
                        .ToJsonList();
                    Log.WriteInfo($"API_focus_compositionbrowser_instrumentations: responding with {json.Count} JSON items");
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, json.ToOneLine());
                }
            }
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Same flow as the instrumentations handler, but for forms. On a failed query-info lookup
        /// the outcome is left to TryGetResult rather than a plain NotFound.
        /// </summary>
        async Task API_focus_compositionbrowser_forms(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            var settings = new BrowseSettings(body);
            var criteria = new Zalsabex.Broker.Api.WorkQueryCriteria
            {
                IncludeHidden = settings.IncludeHiddenItems,
                UiLanguage = settings.UiLanguage,
                LanguagePreferences = settings.LocalizationLanguages
            };
            if (body.ContainsKey("focusCriteria"))
            {
                if (body["focusCriteria"] is JDictionary focuscriteria)
                    await focuscriteria.PopulateFromDictionary(criteria, cx);
            }

            var queryInfoResult = await cx.Api.Library.GetWorkQueryInfo(cx.Profile.ProfileId, criteria);
            // TryGetResult receives tx and a label naming the failing call. The result value is
            // discarded and read again from queryInfoResult inside the block.
            if (TryGetResult(tx, queryInfoResult, out _, "API_focus_compositionbrowser_forms->GetWorkQueryInfo"))
            {
                using (var queryInfo = queryInfoResult.Value)
                {
                    string textfilter = null;
                    textfilter = body.GetString("textFilter");
                    Log.WriteInfo("API_focus_compositionbrowser_forms: textFilter=" + (textfilter ?? "(none)"));

                    var itemsResult = await BrokerApiExtensions.Taskify<IList<HistogramItem<string>>>(callback => queryInfo.GetForms(textfilter, cb_result: callback));
                    IList<HistogramItem<string>> items = itemsResult.IsSuccess ? itemsResult.Value : new List<HistogramItem<string>>();
                    Log.WriteInfo($"API_focus_compositionbrowser_forms: returned {items.Count} items");

                    var json = items
                        .OrderByDescending(p => p.Count)
                        .ToList()
                        .ToJsonList();
                    Log.WriteInfo($"API_focus_compositionbrowser_forms: responding with {json.Count} JSON items");
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, json.ToOneLine());
                }
            }
        }

        /// <summary>
        /// Composer histogram. Its items are PerformerLite rather than strings, so the JSON
        /// conversion also takes the context and settings.
        /// </summary>
        async Task API_focus_compositionbrowser_composers(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            var settings = new BrowseSettings(body);
            var criteria = new Zalsabex.Broker.Api.WorkQueryCriteria
            {
                IncludeHidden = settings.IncludeHiddenItems,
                UiLanguage = settings.UiLanguage,
                LanguagePreferences = settings.LocalizationLanguages
            };
            if (body.ContainsKey("focusCriteria"))
            {
                if (body["focusCriteria"] is JDictionary focuscriteria)
                    await focuscriteria.PopulateFromDictionary(criteria, cx);
            }

            var queryInfoResult = await cx.Api.Library.GetWorkQueryInfo(cx.Profile.ProfileId, criteria);
            if (TryGetResult(tx, queryInfoResult, out _, "API_focus_compositionbrowser_composers->GetWorkQueryInfo"))
            {
                using (var queryInfo = queryInfoResult.Value)
                {
                    string textfilter = null;
                    textfilter = body.GetString("textFilter");
                    Log.WriteInfo("API_focus_compositionbrowser_composers: textFilter=" + (textfilter ?? "(none)"));

                    var itemsResult = await BrokerApiExtensions.Taskify<IList<HistogramItem<PerformerLite>>>(callback => queryInfo.GetComposers(textfilter, cb_result: callback));
                    IList<HistogramItem<PerformerLite>> items = itemsResult.IsSuccess ? itemsResult.Value : new List<HistogramItem<PerformerLite>>();
                    Log.WriteInfo($"API_focus_compositionbrowser_composers: returned {items.Count} items");

                    // The same count ordering as the other focus lists. Each PerformerLite is then
                    // rendered with the request's context and browse settings.
                    var json = items
                        .OrderByDescending(p => p.Count)
                        .ToList()
                        .ToJsonList(cx, settings);
                    Log.WriteInfo($"API_focus_compositionbrowser_composers: responding with {json.Count} JSON items");
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, json.ToOneLine());
                }
            }
        }

        /// <summary>
        /// Only the "/tracks" sub-resource is served. "m1/tracks" becomes "m1" and lists that mix,
        /// while a bare "m1" gets NotFound. Settings are null here, so GetMix gets no localisation
        /// languages.
        /// </summary>
        async Task API_object_mix(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, string mixidstring)
        {
            if (mixidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                mixidstring = mixidstring.Substring(0, mixidstring.Length - "/tracks".Length);
                await API_mix_tracks(tx, kp, mixidstring, null);
            }
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Like API_object_mix, but with BrowseSettings built from the body. They reach both
        /// GetMix's language list and the JSON conversion of each track.
        /// </summary>
        async Task API_object_mix_v2(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body, string mixidstring)
        {
            var settings = new BrowseSettings(body);
            if (mixidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                mixidstring = mixidstring.Substring(0, mixidstring.Length - "/tracks".Length);
                await API_mix_tracks(tx, kp, mixidstring, settings);
            }
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Playlist counterpart of API_object_mix. The ordinal suffix check is case-sensitive, so
        /// "/Tracks" or a trailing slash does not match and gives NotFound.
        /// </summary>
        async Task API_object_playlist(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, string playlistidstring)
        {
            if (playlistidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                playlistidstring = playlistidstring.Substring(0, playlistidstring.Length - "/tracks".Length);
                await API_playlist_tracks(tx, kp, playlistidstring, null);
            }
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Like API_object_playlist, but passes BrowseSettings from the body to the track-listing
        /// helper instead of null.
        /// </summary>
        async Task API_object_playlist_v2(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body, string playlistidstring)
        {
            var settings = new BrowseSettings(body);
            if (playlistidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                playlistidstring = playlistidstring.Substring(0, playlistidstring.Length - "/tracks".Length);
                await API_playlist_tracks(tx, kp, playlistidstring, settings);
            }
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Maps requested track ids to their ids in the named streaming service. Duplicates in
        /// trackIds are dropped first, so each requested id appears once as a key. Nothing is
        /// awaited: the method returns once GetTrackLites has started, and the reply is written
        /// from the nested callbacks.
        /// </summary>
        async Task API_tracks_match(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, JDictionary body)
        {
            var servicename = body.GetString("targetStreamingService");
            // The service name from the body selects the metadata context that the translation
            // below uses.
            var context = _state.Metadata.GetContextByKeyName(servicename);
            var trackids = body.GetStringList("trackIds").Distinct().Select(x => x.TinySooidFromApi()).ToList();
            JDictionary matchingResult = new JDictionary();
            _state.ApiRoot.Library.GetTrackLites(trackids, result =>
            {
                if (result.IsSuccess)
                {
                    // One entry per returned track lite, in order; an entry is null when the track
                    // has no Zalsabex id. The zip below pairs these by position with the requested
                    // ids, so it relies on the lite results coming back in request order and
                    // count.
                    var zalsabexTrackIds = result.Value.Select(x => x.TryGetZalsabexTrackId()).ToList();
                    // make a quick way to mapping to and from request-track-ids and result-zalsabex-track-ids
                    var reqToZalsabexId = trackids.Zip(zalsabexTrackIds, (k, v) => new { k, v }).ToDictionary(x => x.k, x => x.v);
                    // Only tracks that have a Zalsabex id are sent for translation; the null
                    // entries are filtered out here but stay in the map above.
                    var resultsWithoutZalsabexId = result.Value.Select(x => x.TryGetZalsabexTrackId()).Where(x => x.HasValue).Select(x => TinySooid.Get(x.Value)).ToList();

                    // Translates by id into the target service's context. Any failure here, or in
                    // the track-lite lookup, replies NotFound with no partial result.
                    _state.Metadata.GetTranslatedTrackObjects(resultsWithoutZalsabexId, context, null, ServiceProxies.MetadataService2.TranslateMode.ById, translateresult =>
                    {
                        if (translateresult.IsSuccess)
                        {
                            var translatedTracks = translateresult.Value;
                            // resultIdx is a cursor into the translated list. It advances only
                            // when a request matches the current translation, so the loop relies
                            // on translations coming back in request order. Example: requests A,
                            // B, C, where B has no Zalsabex id, and translations [tA, tC]. A
                            // matches tA (cursor 1), B gets null, C matches tC (cursor 2).
                            int resultIdx = 0;
                            foreach (var req in reqToZalsabexId.Keys)
                            {
                                // Once the cursor is past the last translation, the remaining
                                // requests get no entry at all rather than a null one.
                                if (resultIdx < translatedTracks.Count)
                                {
                                    var transTrack = translatedTracks[resultIdx];
                                    // it's this req we are interested in for the current resultIdx
                                    var reqtrackSooid = TinySooid.Get(new Sooid(transTrack.requestId));
                                    // A request whose track was not translated also gets null, and
                                    // the cursor stays put, so the next request is compared with
                                    // the same translation.
                                    if (reqToZalsabexId[req] == reqtrackSooid)
                                    {
                                        // Both ids are converted back to API form: the key is the
                                        // requested id and the value is the translated track id.
                                        matchingResult.TryAdd(req.TinySooidToApi(), TinySooid.Get(new Sooid(transTrack.trackId)).TinySooidToApi());
                                        resultIdx++;
                                        continue;
                                    }
                                    // A request whose track had no Zalsabex id has a null map
                                    // value, never equal to a translated id, so it always lands
                                    // here with a null match.
                                    matchingResult.TryAdd(req.TinySooidToApi(), null);
                                }
                            }
                            var replyBody = new JDictionary { { "matchingResult", matchingResult } };
                            tx.Response.RespondJson(HttpStatusCode.OK, kp, replyBody);
                        }
                        else
                            tx.Response.Respond(HttpStatusCode.NotFound);
                    });
                }
                else
                    tx.Response.Respond(HttpStatusCode.NotFound);
            });
        }

        /// <summary>
        /// Lists a playlist's tracks, trying the library first. If that lookup fails, the id's Type
        /// picks a streaming-service API to ask instead, and any other Type gives NotFound.
        /// settings may be null on the v1 route and is passed unchanged to TrackLiteToApi.
        /// </summary>
        async Task API_playlist_tracks(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, string playlistidstring, BrowseSettings settings)
        {
            var cx = GetContext();
            Sooid playlistid = playlistidstring.SooidFromApi();
            _state.ApiRoot.Library.Playlists.GetPlaylist(playlistid, playlistresult =>
            {
                if (!playlistresult.IsSuccess)
                {
                    // it might be a streaming service playlist (tidal, qobuz or kkbox)
                    if (playlistid.Type == 169)
                    {
                        // Each service branch returns right after starting its call. The reply, OK
                        // with tracks or NotFound, is written from that call's callback.
                        cx.Api.Tidal.GetPlaylistTrackLites(playlistid, result =>
                        {
                            if (!result.IsSuccess)
                            {
                                tx.Response.Respond(HttpStatusCode.NotFound);
                                return;
                            }
                            var body = new JDictionary { { "tracks", result.Value.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() } };
                            tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
                        });
                        return;
                    }
                    else if (playlistid.Type == 203)
                    {
                        cx.Api.Qobuz.GetPlaylistTrackLites(playlistid, result =>
                        {
                            if (!result.IsSuccess)
                            {
                                tx.Response.Respond(HttpStatusCode.NotFound);
                                return;
                            }
                            var body = new JDictionary { { "tracks", result.Value.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() } };
                            tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
                        });
                        return;
                    }
                    else if (playlistid.Type == 208 || playlistid.Type == 215)
                    {
                        // Two Type values route to the same KKBox call.
                        cx.Api.KKBox.GetPlaylistTrackLites(playlistid, result =>
                        {
                            if (!result.IsSuccess)
                            {
                                tx.Response.Respond(HttpStatusCode.NotFound);
                                return;
                            }
                            var body = new JDictionary { { "tracks", result.Value.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() } };
                            tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
                        });
                        return;
                    }
                    else
                    {
                        tx.Response.Respond(HttpStatusCode.NotFound);
                        return;
                    }
                }
                // Library playlists are read through GetItemsForPlayback with a null first
                // argument, and only each item's Track is kept for the reply.
                playlistresult.Value.GetItemsForPlayback(null, playlistitemsresult =>
                {
                    if (!playlistitemsresult.IsSuccess)
                    {
                        tx.Response.Respond(HttpStatusCode.NotFound);
                        return;
                    }
                    var tracklites = playlistitemsresult.Value.Select(x => x.Track).ToList();
                    var body = new JDictionary { { "tracks", tracklites.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() } };
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
                });
            });
        }

        /// <summary>
        /// Lists a mix's tracks. The optional settings supply the localisation languages to GetMix
        /// (null when settings is null) and shape each track's JSON. A failed mix or items lookup
        /// replies NotFound.
        /// </summary>
        async Task API_mix_tracks(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, string mixidstring, BrowseSettings settings)
        {
            var cx = GetContext();
            Sooid mixid = mixidstring.SooidFromApi();
            _state.ApiRoot.Library.GetMix(mixid, result =>
            {
                if (!result.IsSuccess)
                {
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                result.Value.GetItems(itemsresult =>
                {
                    if (!itemsresult.IsSuccess)
                    {
                        tx.Response.Respond(HttpStatusCode.NotFound);
                        return;
                    }

                    // A mix item can carry several tracks. SelectMany flattens them in item order,
                    // so items with 2 and 3 tracks give a list of 5.
                    var tracklites = itemsresult.Value.SelectMany(x => x.Tracks).ToList();
                    var body = new JDictionary { { "tracks", tracklites.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() } };
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
                });
            }, settings?.LocalizationLanguages);
        }

        /// <summary>
        /// With "/tracks" the album's track list is served with null settings. Otherwise the album
        /// itself is returned as JSON.
        /// </summary>
        async Task API_object_album(HttpTransaction tx, ServiceProxies.MelveTro.KeypairResponse kp, string albumidstring)
        {
            if (albumidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                albumidstring = albumidstring.Substring(0, albumidstring.Length - "/tracks".Length);
                await API_album_tracks(tx, kp, albumidstring, null);
            }
            else
            {
                var cx = GetContext();
                long albumid = albumidstring.TinySooidFromApi();
                // Ids that TinySooid does not know are rejected with NotFound before any library
                // call.
                if (!TinySooid.Exists(albumid))
                {
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }
                var albumresult = await cx.Api.Library.GetAlbumLite(albumid);
                // On failure TryGetResult gets tx and a label carrying the album id. This method
                // then returns without replying itself.
                if (!TryGetResult<AlbumLite>(tx, albumresult, out var album, $"API_object_album->GetAlbumLite({albumid})"))
                    return;
                var body = album.AlbumLiteToApi(cx);
                tx.Response.RespondJson(HttpStatusCode.OK, kp, body);
            }
        }
    }
}
