/*
 * Serves the mobile API's radio endpoints and a station lookup, and holds a few announce hooks and
 * helpers on the Module partial class. A radio session starts at "new", which resolves the seed
 * object from the library, builds a SwimMediaSpec and asks the music service for a swim session.
 * The result is wrapped in a MobileRadioSession and stored in _radioSessions under its SessionId.
 * Later commands name that id in the path, are routed by API_radio and refresh the session. A
 * periodic sweep drops sessions left idle too long, and "end" drops one on request.
 */
using Zalsabex.Http;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.ServiceProxies.MelveTro;
using Base;
using Zalsabex.Broker.Music;
using Zalsabex.ServiceProxies;
using Eldelin;
using System.Security.Cryptography;

namespace Zalsabex.Broker.Mobile;

public partial class Module : SharedObject<Module, MobileThread>, Broker.Api.Mobile
{
    /// <summary>
    /// Static, so all Module instances share one provider; it starts as a NullAuthProvider until
    /// something assigns another.
    /// </summary>
    public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();
    /// <summary>
    /// Lower-case hex SHA-256 digest of a zero-length input, computed once when the class is
    /// initialised.
    /// </summary>
    private static readonly string EmptyContentHash = Convert.ToHexStringLower(SHA256.HashData([]));
    private static readonly char[] _bracket_trim_chars = ['[', ']'];
    private static Event<Action<Broker.Api.Mobile>> ChangedEvent = new();
    private static readonly char[] _playbackpathseparators = ['/'];
    /// <summary>
    /// Path prefixes, each starting and ending with a slash.
    /// </summary>
    private static readonly string[] _nologprefix = ["/albums/", "/tracks/", "/artists/", "/compositions/", "/genres/", "/playback/"];

    /// <summary>
    /// With the two-hour idle cutoff in SweepRadioSessions, a session can outlive its last command
    /// by up to about 130 minutes before a sweep catches it.
    /// </summary>
    private static readonly TimeSpan RadioSessionSweepPeriod = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Responds with the channel fields plus its categories and streams as nested lists; the key
    /// names here form the JSON contract the client reads.
    /// </summary>
    private async Task API_object_station(HttpTransaction tx, KeypairResponse kp, string stationidstring)
    {
        var cx = GetContext();

        Sooid stationid = MobileApiHelperExtensions.SooidFromApi(stationidstring);

        var channelResult = await ((Broker.Api.Broker)cx.Api).Radio.GetChannel(stationid);
        // When TryGetResult returns false, this handler stops without writing a response of its
        // own.
        if (!TryGetResult(tx, channelResult, out var channel, $"API_object_station->GetChannel({stationid})")) return;

        var j = new JDictionary();

        j.Add("station", channel.ChannelToApi());
        j.Add("website", channel.Website);
        j.Add("keywords", channel.Keywords.AsJList());
        j.Add("description", channel.Description);
        j.Add("categories", channel.Categories.Select(category =>
        {
            var j = new JDictionary();
            j.Add("categoryId", category.CategoryId.SooidToApi());
            j.Add("name", category.Name);
            j.Add("imageUri", category.Image.ImageToApi());
            j.Add("description", category.Description);
            return j;
        }).AsJList());
        j.Add("streams", channel.Streams.Select(stream =>
        {
            var j = new JDictionary();
            j.Add("streamId", stream.StreamId.SooidToApi());
            j.Add("format", stream.Format);
            j.Add("uri", stream.Url);
            j.Add("isAvailable", stream.IsAvailable);
            j.Add("isDefault", stream.IsDefault);
            return j;
        }).AsJList());

        var response = j;

        tx.Response.RespondJson(HttpStatusCode.OK, kp, response);
        return;
    }

    // === Zalsabex Radio (mobile) ===

    private void InitZalsabexRadio()
    {
        // Periodically tear down stale mobile sessions whose client vanished.
        CallingThread.Current.AddPeriodicTimer(RadioSessionSweepPeriod, () =>
        {
            SweepRadioSessions();
            return false;
        }, null);
    }

    /// <summary>
    /// Worked case: a session last used 125 minutes before a sweep falls before the cutoff and is
    /// dropped, while one used 115 minutes before survives until the next sweep ten minutes later.
    /// </summary>
    private void SweepRadioSessions()
    {
        var cutoff = DateTime.UtcNow - TimeSpan.FromMinutes(120);
        List<string>? stale = null;
        // Only keys are collected in this pass, so nothing is removed from _radioSessions while it
        // is being enumerated.
        foreach (var kv in _radioSessions)
        {
            if (kv.Value.LastUsedUtc < cutoff)
                (stale ??= new()).Add(kv.Key);
        }
        if (stale is null) return;
        foreach (var id in stale)
        {
            // The stale list holds only ids, so each one is looked up again to get the session for
            // logging and teardown.
            if (!_radioSessions.TryGetValue(id, out var s)) continue;
            Log.WriteInfo($"dropping radio session {id}; no client command since {s.LastUsedUtc:u}");
            DropRadioSession(s);
        }
    }

    /// <summary>
    /// Removes the registry entry first, then ends the underlying session.
    /// </summary>
    private void DropRadioSession(MobileRadioSession session)
    {
        _radioSessions.Remove(session.SessionId);
        session.End();
    }

    // Router for /api/radio/...
    // Paths:
    //   new                                       body: { zoneId, type, profileId, objectId, ... }
    //   {sessionId}/feedback                      body: { trackIds: [..], feedbackType }
    //   {sessionId}/thumbsup                      body: { trackIds: [..], value: true|false }
    //   {sessionId}/thumbsdown                    body: { trackIds: [..] }
    //   {sessionId}/pickanother                   body: { trackIds: [..] }
    //   {sessionId}/notifypicked                  body: { trackIds: [..] }
    //   {sessionId}/next                          body: { itemCount, flushTrackIds: [..] }
    //   {sessionId}/end
    private async Task API_radio(HttpTransaction tx, KeypairResponse kp, string path, JDictionary body)
    {
        // "new" is the only path without a session id, so it is matched before the path is split.
        if (path == "new")
        {
            await API_radio_new(tx, kp, body);
            return;
        }

        // The path splits at the first slash, so "abc/next" gives session "abc" and method "next".
        // "abc/x/y" gives method "x/y", which falls to NotFound, and a path with no slash is
        // NotFound at once.
        var slash = path.IndexOf('/');
        if (slash == -1) { tx.Response.Respond(HttpStatusCode.NotFound); return; }
        var sessionId = path[..slash];
        var method = path[(slash + 1)..];

        if (!_radioSessions.TryGetValue(sessionId, out var session))
        {
            tx.Response.Respond(HttpStatusCode.NotFound);
            return;
        }
        // Every command that names a registered session is touched before dispatch, including an
        // unknown method that then gets NotFound; the sweep judges idleness by LastUsedUtc.
        session.Touch();

        switch (method)
        {
            case "feedback": await API_radio_feedback(tx, kp, session, body); return;
            case "thumbsup": await API_radio_thumbsup(tx, kp, session, body); return;
            case "thumbsdown": await API_radio_thumbsdown(tx, kp, session, body); return;
            case "pickanother": await API_radio_pickanother(tx, kp, session, body); return;
            case "notifypicked": await API_radio_notifypicked(tx, kp, session, body); return;
            case "next": await API_radio_next(tx, kp, session, body); return;
            case "end": await API_radio_end(tx, kp, session, body); return;
            default: tx.Response.Respond(HttpStatusCode.NotFound); return;
        }
    }

    private async Task API_radio_new(HttpTransaction tx, KeypairResponse kp, JDictionary body)
    {
        var cx = GetContext();
        // May be null, so later uses of settings go through null-conditional access.
        var settings = BrowseSettings.TryGetBrowseSettings(body);

        var zoneId = body.GetString("zoneId");
        var type = body.GetString("type");
        // Guid.Parse throws if profileId is missing or malformed.
        var profileId = new Sooid(SooidType.Profile, Guid.Parse(body.GetString("profileId")));
        var objectId = body.GetString("objectId");
        // Each optional flag is false when the client omits it.
        var limitToLibrary = body.GetOptBool("limitToLibrary") ?? default;
        var preplayTrackFromSeed = body.GetOptBool("preplayTrackFromSeed") ?? default;
        var filterExplicitContent = body.GetOptBool("filterExplicitContent") ?? default;

        // Set before the async library lookups so we can flesh it out as we go.
        var description = new JDictionary();
        // All seed keys are present with null values, so every response carries the same keys and
        // only the one matching the type gets filled.
        description.Add("type", type);
        description.Add("limitToSeed", false);
        description.Add("artist", null);
        description.Add("album", null);
        description.Add("track", null);
        description.Add("genre", null);

        var spec = new Broker.Music.SwimMediaSpec
        {
            PreplayTrackFromSeed = preplayTrackFromSeed,
            FilterExplicit = filterExplicitContent,
            LimitToLibrary = limitToLibrary,
        };

        switch (type)
        {
            case "artistRadio":
            {
                var performerIdTiny = objectId.TinySooidFromApi();
                var performerResult = await ((Broker.Api.Broker)_state.ApiRoot).Library.GetPerformerLite(performerIdTiny);
                // A missing seed gets HTTP 200 with status "failedSeedNotFound", not an HTTP
                // error. The same applies to the album, track and playArtist branches.
                if (performerResult.Status == Base.Status.NotFound)
                {
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
                    {
                        ["status"] = "failedSeedNotFound",
                    });
                    return;
                }
                spec.PerformerIds.Add(performerResult.Value!.PerformerId);
                description["artist"] = MobileApiHelperExtensions.PerformerLiteToApi(performerResult.Value!, cx, settings);
                break;
            }
            case "albumRadio":
            {
                var albumIdTiny = objectId.TinySooidFromApi();
                var albumResult = await ((Broker.Api.Broker)_state.ApiRoot).Library.GetAlbumLite(albumIdTiny);
                if (albumResult.Status == Base.Status.NotFound)
                {
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
                    {
                        ["status"] = "failedSeedNotFound",
                    });
                    return;
                }
                spec.AlbumIds.Add(albumResult.Value!.AlbumIdForMobile());
                description["album"] = MobileApiHelperExtensions.AlbumLiteToApi(albumResult.Value!, cx, settings);
                break;
            }
            case "trackRadio":
            {
                var trackIdTiny = objectId.TinySooidFromApi();
                var trackResult = await ((Broker.Api.Broker)_state.ApiRoot).Library.GetTrackLite(trackIdTiny);
                if (trackResult.Status == Base.Status.NotFound)
                {
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
                    {
                        ["status"] = "failedSeedNotFound",
                    });
                    return;
                }
                spec.TrackIds.Add(trackResult.Value!.TrackIdForMobile());
                description["track"] = MobileApiHelperExtensions.TrackLiteToApi(trackResult.Value!, cx, settings);
                break;
            }
            case "genreRadio":
            {
                // The raw objectId goes into the spec as the genre without a lookup. If the lookup
                // below fails, the spec is unchanged and description["genre"] stays null.
                spec.Genres.Add(objectId);
                // Resolve for the description response (optional enrichment).
                var genreResult = await ((Broker.Api.Broker)_state.ApiRoot).Library.GetGenreLites([objectId]);
                if (genreResult.IsSuccess)
                {
                    description["genre"] = genreResult.Value?.FirstOrDefault()?.GenreToApi(language: settings?.UiLanguage);
                }
                break;
            }
            case "playArtist":
            {
                var performerIdTiny = objectId.TinySooidFromApi();
                var performerResult = await ((Broker.Api.Broker)_state.ApiRoot).Library.GetPerformerLite(performerIdTiny);
                if (performerResult.Status == Base.Status.NotFound)
                {
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
                    {
                        ["status"] = "failedSeedNotFound",
                    });
                    return;
                }
                spec.PerformerIds.Add(performerResult.Value!.PerformerId);
                // Differs from artistRadio only in limiting the station to the seed and reporting
                // that in the description.
                spec.LimitToSeed = true;
                description["limitToSeed"] = true;
                description["artist"] = MobileApiHelperExtensions.PerformerLiteToApi(performerResult.Value!, cx, settings);
                break;
            }
            default:
                // Any type outside the five cases gets 400 with no body.
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return;
        }

        // The HTTP response is written only inside this callback, so the request stays open until
        // the music service reports back.
        _state.Music.CreateSwimSession(new Sooid(SooidType.Zone, zoneId), profileId, spec, null, (Base.Result<ISwimSession> result) =>
        {
            // The session is registered under the wrapper's id, which the client names in its
            // later commands.
            var session = new MobileRadioSession(result.Value!);
            // Assigning by indexer replaces any entry that already holds the same id.
            _radioSessions[session.SessionId] = session;
            tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
            {
                ["sessionid"] = session.SessionId,
                ["description"] = description,
            });
        }, true);
    }

    private async Task API_radio_feedback(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        // Converts each client id with TinySooidFromApi and replies 200 right after handing the
        // list to the swim session, without waiting for any outcome. The thumbsup, thumbsdown,
        // notifypicked and pickanother handlers follow the same pattern.
        var trackIds = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
        var feedbackType = body.GetString("feedbackType");
        session.SwimSession.Feedback(trackIds, feedbackType);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    private async Task API_radio_thumbsup(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        var trackIds = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
        var value = body.GetBool("value");
        session.SwimSession.ThumbsUp(trackIds, value);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    private async Task API_radio_thumbsdown(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        var trackIds = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
        session.SwimSession.ThumbsDown(trackIds);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    private async Task API_radio_notifypicked(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        var trackIds = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
        session.SwimSession.NotifyPicked(trackIds);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    private async Task API_radio_pickanother(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        var trackIds = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
        session.SwimSession.PickAnother(trackIds);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    private async Task API_radio_next(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        var cx = GetContext();
        // Unlike API_radio_new, this builds BrowseSettings straight from the body instead of
        // through TryGetBrowseSettings.
        var settings = new BrowseSettings(body);

        var itemCount = body.GetInt("itemCount");
        var flushTrackIds = body.GetStringList("flushTrackIds").Select(x => x.TinySooidFromApi()).ToList();

        // The swim session picks the next itemCount items; flushTrackIds are passed along with the
        // request.
        session.SwimSession.GetNextItems(itemCount, flushTrackIds, (Base.Result<IList<SwimSessionItem>> result) =>
        {
            if (result.Status == Base.Status.Success)
            {
                tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary
                {
                    ["items"] = result.Value!.Select(x => x.RadioItemToApi(cx, settings)).AsJList(),
                });
            }
            else
            {
                // Any non-success status is reported as 404 "failedSessionExpired". The entry
                // stays in _radioSessions until "end" or the sweep removes it.
                tx.Response.RespondJson(HttpStatusCode.NotFound, kp, new JDictionary
                {
                    ["status"] = "failedSessionExpired",
                });
            }
        });
    }

    private async Task API_radio_end(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
    {
        // Tear down the session and drop the mobile-side registry entry.
        session.End();
        _radioSessions.Remove(session.SessionId);
        tx.Response.Respond(HttpStatusCode.OK);
    }

    /// <summary>
    /// Announces presence when the announce timer fires; OnWithdrawTimer below does the same with
    /// false to withdraw.
    /// </summary>
    private bool OnAnnounceTimer()
    {
        Announce(true);
        return false;
    }

    private bool OnWithdrawTimer()
    {
        Announce(false);
        return false;
    }

    /// <summary>
    /// The request payload is ignored. The announce is queued through Post instead of running
    /// inside this handler.
    /// </summary>
    private void OnAnnounceRequested(JDictionary j)
    {
        Post(() => Announce(true));
    }

    private void OnInterestChanged(JDictionary j)
    {
        // The payload is ignored here too; isInterestedChanged runs later through Post.
        Post(isInterestedChanged);
    }

internal static string DecryptKey(string ciphertext_base16)
{
    // The plaintext buffer is the ciphertext length minus the overhead value returned by this
    // first platform call. A 48-byte ciphertext with an overhead of 16 gives 32 bytes of
    // plaintext.
    var overhead = ZalsabexPlatform.Invoke(132, 0);
    var ciphertext = Eldelin.Utils.ConvertFromBase16(ciphertext_base16);
    var plaintext = new byte[ciphertext.Length - (int)overhead];
    var err = ZalsabexPlatform.Invoke(12983, 0, ciphertext, plaintext, ciphertext.Length);
    // Any nonzero code from the platform call is treated as a failure and carried into the
    // exception message.
    if (err != 0)
    {
        throw new Exception($"decrypt key failed: {err}");
    }

    // Returns the decrypted bytes as lower-case hex, so the result is twice the plaintext length
    // in characters.
    return Convert.ToHexStringLower(plaintext);
}

    private string GetMobileApiUrl(string ip)
    {
        return $@"https://{ip}:{_state.Server.HttpsPort}/mobile/1/api";
    }
}
