/*
 * Serves discover content for a profile: daily picks rows, a profile's mixes and a single mix,
 * each reported by posting the callback on the client context. GetDailyPicks checks feature
 * support and the client's local time, clamps that date against the profile's blacklist stamps,
 * and filters the blacklist. It then tries a registry-stored row keyed by profile, local day and
 * collections before asking the discover service. A returned row is replayed to the client, its
 * processed ids go into the blacklist, and it may be stored for the rest of the day. A second
 * registry entry counts zero-box responses, so an empty row is stored only once
 * ShouldLatchEmptyRow allows it. GetMixes and GetMix check discovery support and non-empty
 * collections, call discover, and wrap the replies in Mix objects.
 */
using System;
using System.Globalization;
using System.Linq;
using Base;
using Eldelin;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using DiscoverService = Zalsabex.ServiceProxies.DiscoverService;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>,
    Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
{
    #region Discover / Curated Content

    /// <summary>
    /// Returns no task, so the caller learns the outcome only through cb_result, which each exit
    /// below posts on clientcx.
    /// </summary>
    public async void GetDailyPicks(ClientContext clientcx, Sooid profileid, Api.DailyPicksParameters parameters, ResultCallback<DataList<Api.DailyPicksBox>> cb_result)
    {
        // Both the library config flag and this instance's flag must be set; otherwise the caller
        // gets NotSupported and nothing else runs.
        if (!_library.State.Config.DiscoveryFeaturesSupported || !_supports_daily_picks)
        {
            clientcx.Post(() => cb_result(Status.NotSupported));
            return;
        }

        var localtime = parameters.LocalTime;
        var overridecache = parameters.OverrideCache;
        var recentlyadded = parameters.RecentlyAddedOnly;
        var newreleases = parameters.NewReleasesOnly;

        // An unparseable local time gets InvalidRequest before any blacklist or cache work. The
        // server's UTC and local clocks are logged so the two can be compared.
        if (!DailyPicksLocalTime.TryParse(localtime, out var dtlocaltime))
        {
            Log.WriteWarning($"[dailypicks] refused unparseable_local_time: profile={profileid.GuidData} local_time=\"{localtime}\" "
                + $"server_utc={DateTimeOffset.UtcNow:o} core_local={DateTime.Now:o}");
            clientcx.Post(() => cb_result(Status.InvalidRequest));
            return;
        }

        var profileGuid = profileid.GuidData;
        // Runs before anything below reads this profile's blacklist: MaxBlacklistStamp, the log
        // context and the filter.
        EnsureBlacklist(profileGuid);

        var utcnow      = DateTime.UtcNow;
        var disableclamp = DailyPicksLocalTimePolicy.CeilingDisabled;

        var rawmaxstamp  = MaxBlacklistStamp(profileGuid);
        // Unless the ceiling is disabled, the newest blacklist stamp is clamped against server
        // UTC. EffectiveDate then derives the date to use from the claimed date, that stamp and
        // the server time.
        var maxstamp     = DailyPicksLocalTime.ClampMaxStamp(rawmaxstamp, utcnow, disableclamp);
        var claimeddate = DateOnly.FromDateTime(dtlocaltime);
        var effectivedate = DailyPicksLocalTime.EffectiveDate(claimeddate, maxstamp, utcnow, disableclamp);

        // Local function that builds log context. It runs only when a warning is written, so the
        // DateTime.Now and blacklist count it reports are taken at that moment.
        string LocalTimeContext()
        {
            return $"profile={profileGuid} local_time=\"{localtime}\" "
                + $"claimed_date={dtlocaltime.Date:yyyy-MM-dd} server_utc={utcnow:o} core_local={DateTime.Now:o} "
                + $"max_stamp={(maxstamp == default ? "none" : maxstamp.ToString("yyyy-MM-dd"))}"
                + (rawmaxstamp != maxstamp ? $" raw_max_stamp={rawmaxstamp:yyyy-MM-dd}" : "")
                + $" blacklist_entries={_homeRecommendationBlacklists[profileGuid].Count}";
        }

        if (disableclamp && DailyPicksLocalTime.IsFutureBeyondCeiling(claimeddate, utcnow))
        {
            Log.WriteWarning("[dailypicks] future local_time ALLOWED by CeilingDisabled " + LocalTimeContext());
        }

        // On a clamp, the date is replaced and the time of day kept: a claim for day D+2 at 18:30
        // clamped to D becomes D at 18:30. The cache key, blacklist filter and discover request
        // below all use this date.
        if (effectivedate != claimeddate)
        {
            Log.WriteWarning($"[dailypicks] local_time clamped to effective_date={effectivedate:yyyy-MM-dd} {LocalTimeContext()}");
            dtlocaltime = effectivedate.ToDateTime(TimeOnly.FromTimeSpan(dtlocaltime.TimeOfDay));
            claimeddate = effectivedate;
        }

        var recentlyaddedids = _library.GetRecentlyAddedAlbumIdsFromCache(30);

        // Keeps entries stamped within 45 days of the server's local today, in either direction:
        // 44 days kept, 45 dropped. Unless the cache is overridden, it also keeps only stamps
        // strictly before the claimed date, so ids stamped on that day are not sent as
        // blacklisted. Keys are sent as TinySooid strings.
        var blacklist = _homeRecommendationBlacklists[profileGuid].Where(kv => Math.Abs(DateOnly.FromDateTime(DateTime.Now).DayNumber - kv.Value.DayNumber) < 45).Where(kv => overridecache || (kv.Value < claimeddate)).Select(static kv => TinySooid.Get(kv.Key).ToString()).ToArray();

        Log.WriteDebug($"[dailypicks] sending request: profile={profileGuid} local_time={localtime} force_refresh={overridecache} blacklist_count={blacklist.Length} blacklist_sample=[{string.Join(",", blacklist.Take(3))}] recently_added_count={recentlyaddedids.Length} recently_added_last5=[{string.Join(",", recentlyaddedids.TakeLast(5))}]");

        var collections = _library.State.Metadata.RecommendationContext.Collections;
        var rowKey      = DailyPicksRowCache.CollectionsKey(collections);
        // Log the collections key only when it changes.
        if (_lastDailyPicksCollections is not null
            && _lastDailyPicksCollections != rowKey)
        {
            Log.WriteInfo($"[dailypicks] collections changed since last request: prev=[{_lastDailyPicksCollections}] now=[{rowKey}]");
        }
        // Stored after the comparison, so the first request after start logs no change.
        _lastDailyPicksCollections = rowKey;
        var cacheable = DailyPicksRowCache.IsCacheable(recentlyadded, newreleases);
        // The row key includes the collections key, so a change in collections points at a
        // different registry entry and never reuses the old row.
        var rowkeyname = DailyPicksRowCache.RegistryKey(profileGuid, dtlocaltime.Date, rowKey);
        var registry = new EldelinRegistry("Core", rowkeyname);
        // Holds the count of zero-box responses for this row, under a key derived from the row
        // key.
        var attemptsregistry = new EldelinRegistry("Core", DailyPicksRowCache.EmptyAttemptsKey(rowkeyname));
        // When the filter flags make the row uncacheable, nothing is read here and nothing is
        // written later, since the write flag starts from cacheable.
        if (cacheable)
        {
            // A forced refresh deletes both entries, so discover is asked and the empty-response
            // count restarts.
            if (overridecache)
            {
                registry.Delete();
                attemptsregistry.Delete();
            }
            else if (registry.Exists)
            {
                var cached = DailyPicksRowCache.Deserialize(registry.String);
                // A stored row is served only if it parses, belongs to the requested local day and
                // has a box array. A row with zero renderable boxes is still served; that is the
                // latched empty row.
                if (cached is not null
                    && DailyPicksRowCache.IsForLocalDay(cached.GeneratedForDate, dtlocaltime)
                    && cached.Boxes is not null)
                {
                    var renderable = DailyPicksRowCache.RenderableBoxCount(cached);
                    if (renderable == 0)
                    {
                        Log.WriteInfo($"[dailypicks] serving a stored row with nothing to draw, until local midnight or a force refresh: profile={profileGuid} key={rowkeyname} "
                            + $"boxes={cached.Boxes.Length} generated_for_date={cached.GeneratedForDate}");
                    }
                    else
                    {
                        Log.WriteDebug($"[dailypicks] local row cache hit: profile={profileGuid} key={rowkeyname} "
                            + $"boxes={cached.Boxes.Length} renderable={renderable}");
                    }
                    if (!TryReplayDailyPicksRow(cached, profileid, profileGuid, rowkeyname, clientcx, cb_result))
                    {
                        // Removing the entry keeps the next request out of the local
                        // cache, so it goes to discover again.
                        registry.Delete();
                        Log.WriteWarning($"[dailypicks] evicted an unrenderable local row cache entry: profile={profileGuid} key={rowkeyname}");
                    }
                    // The method ends here whether or not the replay succeeded, so discover is not
                    // asked on this request.
                    return;
                }

                // A parsed entry that failed the checks above is deleted, and the request falls
                // through to discover.
                if (cached is not null)
                {
                    registry.Delete();
                    Log.WriteWarning($"[dailypicks] evicted a local row cache entry generated for another day: profile={profileGuid} key={rowkeyname} "
                        + $"generated_for_date={cached.GeneratedForDate} requested_date={dtlocaltime.Date:yyyy-MM-dd}");
                }
                else
                {
                    registry.Delete();
                    Log.WriteWarning($"[dailypicks] evicted an unparseable local row cache entry: profile={profileGuid} key={rowkeyname}");
                }
            }
        }
        else
        {
            Log.WriteDebug($"[dailypicks] local row cache bypassed: profile={profileGuid} recently_added_only={recentlyadded} new_releases_only={newreleases}");
        }

        // Sends the possibly clamped local time, the filtered blacklist, recently added ids, the
        // filter flags, collections and preferences. The broker id gets a "broker/" prefix; the
        // account tag is sent only when an account user id exists, otherwise null.
        var promise = new DiscoverService.Proxy(null).DailyPicksAsync(
            profileGuid.ToString(),
            dtlocaltime,
            blacklist,
            overridecache,
            recentlyaddedids,
            recentlyadded,
            newreleases,
            collections,
            ContentPreferencesString,
            string.Concat("broker/", _library.State.BrokerId.ToString()),
            _library.State.Accounts?.Account?.UserId is { } userid ? string.Concat("roonaccount/", userid) : null,
            _library.State.Settings.MachineName);

        var service = await promise;
        if (service.IsSuccess && service.Value?.Boxes is not null)
        {
            // Despite its name, this flag decides whether the row is written to the registry
            // below; it starts true only for cacheable requests.
            var degraded = cacheable;
            var renderable = DailyPicksRowCache.RenderableBoxCount(service.Value);
            if (renderable < service.Value.Boxes.Length)
            {
                // Lists the box types that have no renderable content, writing "null" for a null
                // box.
                var blanks = string.Join(",", service.Value.Boxes
                    .Where(static b => !DailyPicksRowCache.HasRenderableContent(b))
                    .Select(static b => b?.BoxType ?? "null"));
                Log.WriteWarning($"[dailypicks] degraded response: profile={profileGuid} boxes={service.Value.Boxes.Length} "
                    + $"renderable={renderable} no_content=[{blanks}]");
            }

            // Any renderable box clears the empty-response count. The processed ids are stamped
            // with the effective date, and the filter above then sends them as blacklisted on
            // later days.
            if (renderable > 0)
            {
                if (cacheable)
                {
                    attemptsregistry.Delete();
                }
                UpdateBlacklistFromProcessedIds(profileGuid, service.Value.ProcessedZalsabexIds, effectivedate);
            }
            else
            {
                var retried = 0;
                if (cacheable && DailyPicksRowCache.MayLatchEmptyRow(service.Value))
                {
                    // Reads the stored count, or null when none exists, and stores the next one.
                    // ShouldLatchEmptyRow then decides whether this empty row is written for the
                    // rest of the day.
                    retried = DailyPicksRowCache.NextEmptyAttempt(attemptsregistry.Exists ? attemptsregistry.String : null);
                    attemptsregistry.String = retried.ToString(CultureInfo.InvariantCulture);
                    degraded = DailyPicksRowCache.ShouldLatchEmptyRow(retried);
                }
                else
                {
                    // An empty row that may not be latched is never stored and leaves the count
                    // untouched, so the next request asks discover again.
                    degraded = false;
                    if (cacheable)
                    {
                        Log.WriteWarning($"[dailypicks] empty row is not latchable, will ask again: profile={profileGuid} key={rowkeyname} "
                            + $"boxes={service.Value.Boxes.Length} transient_error_retryable={service.Value.TransientErrorRetryable}");
                    }
                }
                Log.WriteDebug($"[dailypicks] discover returned no renderable boxes: profile={profileGuid} "
                    + $"boxes={service.Value.Boxes.Length} force_refresh={overridecache} "
                    + $"empty_responses={retried} max_retries={3}");
                if (degraded)
                {
                    Log.WriteInfo($"[dailypicks] latching the empty row for the rest of the local day after {retried} zero-box responses: profile={profileGuid} key={rowkeyname}");
                }
            }

            // The row reaches the client even when it has no renderable boxes. The registry write
            // happens only when the replay succeeded and the write flag is set.
            var published = TryReplayDailyPicksRow(service.Value, profileid, profileGuid, rowkeyname, clientcx, cb_result);
            if (degraded && published)
            {
                try
                {
                    var serialized = DailyPicksRowCache.Serialize(service.Value);
                    registry.String = serialized;
                    // Checks after the setter that the entry now exists, to detect a write that
                    // silently failed.
                    if (!registry.Exists)
                    {
                        Log.WriteWarning($"[dailypicks] local row cache write did not land: profile={profileGuid} key={rowkeyname} serialized_length={serialized.Length}");
                    }
                    else
                    {
                        Log.WriteInfo($"[dailypicks] local row cache write: profile={profileGuid} key={rowkeyname} serialized_length={serialized.Length}");
                    }

                    // 2097152 bytes is 2 MiB; a larger row is still stored, and only a warning is
                    // logged.
                    if (serialized.Length > 2097152)
                    {
                        Log.WriteWarning($"[dailypicks] local row cache unexpectedly large: profile={profileGuid} key={rowkeyname} "
                            + $"serialized_length={serialized.Length}");
                    }

                    // Pruning runs only after a write, relative to this row's local date. Any
                    // exception from serializing, writing or pruning is logged, and the client has
                    // already received the row.
                    PruneStaleDailyPicksRows(dtlocaltime.Date);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[dailypicks] failed to write the local row cache: profile={profileGuid} key={rowkeyname} error={ex}");
                }
            }
        }
        else
        {
            if (!service.IsSuccess)
            {
                Log.WriteWarning($"[dailypicks] discover request failed: profile={profileGuid} status={service.Status} force_refresh={overridecache}");
            }
            else if (service.Value?.Boxes is null)
            {
                Log.WriteWarning($"[dailypicks] discover succeeded but returned null Boxes: profile={profileGuid} status={service.Status}");
            }
            // A failed request or a null box array reaches the client as a successful empty list,
            // not an error. Nothing is cached and the blacklist is unchanged.
            clientcx.Post(() => cb_result(new Result<DataList<Api.DailyPicksBox>>(EmptyDataList<Api.DailyPicksBox>.Instance)));
        }
    }

    #endregion

    #region Artist Daily Picks

    /// <summary>
    /// Returns null, not an empty array, for null or empty input. The output stays index-aligned
    /// with the input, and unparseable entries become 0: an input of one bad string and one valid
    /// id yields [0, id].
    /// </summary>
    static long[] ProcessedZalsabexIdsFromStrings(string[] sooids)
    {
        if (sooids is null || sooids.Length == 0) return null;

        var arr = new long[sooids.Length];
        var unparseable = 0;
        for (var i = 0; i < sooids.Length; i++)
        {
            if (Sooid.TryParse(sooids[i], out var sooid))
            {
                arr[i] = TinySooid.Get(sooid);
            }
            else
            {
                arr[i] = 0L;
                unparseable++;
            }
        }
        if (unparseable > 0)
        {
            Log.WriteDebug($"[recs/sids] {unparseable}/{sooids.Length} not parseable as Sooid; raw result returned");
        }
        return arr;
    }

    #endregion Artist Daily Picks

    #region Profile Mixes

    /// <summary>
    /// Unsupported discovery gets NotFound here, where GetDailyPicks answers NotSupported.
    /// </summary>
    public async void GetMixes(ClientContext clientcx, Sooid profileid, DateTime localtime, ResultCallback<DataList<Api.Mix>> cb_result)
    {
        var languagePreferences = _library._ContentLanguagePreferences;

        if (!_library.State.Config.DiscoveryFeaturesSupported)
        {
            clientcx.Post(() => cb_result(Status.NotFound));
            return;
        }

        var collections = _library.State.Metadata.RecommendationContext.Collections;
        // With no collections the caller gets a successful empty list; neither the background run
        // nor discover is started.
        if (collections.Count == 0)
        {
            clientcx.Post(() => cb_result(EmptyDataList<Api.Mix>.Instance));
            return;
        }

        // Kick off the profile-wide background run before issuing this request.
        StartBackgroundGetMixes(profileid, localtime, null);

        var promise = new DiscoverService.Proxy(null).ProfileMixes(profileid.GuidData.ToString(), localtime, collections, languagePreferences);
        var service = await promise;

        if (service.IsSuccess)
        {
            // Each returned mix is wrapped in a Mix bound to _library. On failure, the service
            // result itself is handed to the Result constructor.
            var ret = service.Value.mixes
                .Select(x => (Api.Mix)new Mix(_library, x))
                .ToDataList();
            clientcx.Post(() => cb_result(new Result<DataList<Api.Mix>>(ret)));
        }
        else
        {
            clientcx.Post(() => cb_result(new Result<DataList<Api.Mix>>(service)));
        }
    }

    /// <summary>
    /// Every failure reaches the caller as NotFound: discovery unsupported, no collections, or any
    /// discover error.
    /// </summary>
    public async void GetMix(ClientContext clientcx, Sooid mixid, ResultCallback<Api.Mix> cb_result)
    {       
        var languagePreferences = _library._ContentLanguagePreferences;

        if (!_library.State.Config.DiscoveryFeaturesSupported)
        {
            clientcx.Post(() => cb_result(Status.NotFound));
            return;
        }

        if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
        {
            clientcx.Post(() => cb_result(Status.NotFound));
            return;
        }

        var promise = new DiscoverService.Proxy(null).Mix(mixid.GuidData.ToString(), _library.State.Metadata.RecommendationContext.Collections, ContentPreferencesString, languagePreferences);
        var service = await promise;

        if (service.IsSuccess)
            clientcx.Post(() => cb_result(new Result<Api.Mix>(new Mix(_library, service.Value.mix))));
        else
            clientcx.Post(() => cb_result(Status.NotFound));
    }

    #endregion
}
