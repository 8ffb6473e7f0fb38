/*
 * Builds a list of up to 50 album and performer IDs to recommend as daily picks for one profile,
 * drawn from its play history and its recently added items. Each play or added item gives weight
 * to its album and main performers under every genre of the album, and newer activity counts more.
 * Genres are then ranked by their total weight, and candidates are taken round-robin across them:
 * each genre's best item first, then each genre's second best, and so on. Candidates on an active
 * blacklist go last, behind every candidate that is not blacklisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;
using Library = Zalsabex.Broker.Music.Library;
using Profile = Zalsabex.Broker.Api.Profile;

namespace Eldelin.Broker.Music;

/// <summary>
/// Each instance serves one library and profile, and it shares the caller's blacklist dictionary by
/// reference.
/// </summary>
public class DailyPicksHelper
{
    /// <summary>
    /// OriginalId is either a library album ID or a performer ID from TinySooid. ZalsabexId is the
    /// mapped album ID, or OriginalId again when there is no mapping. Source is "played" or
    /// "added".
    /// </summary>
    public class Candidate
    {
        public long OriginalId { get; set; }
        public long ZalsabexId { get; set; }
        public string Source { get; set; } = null!;
    }

    private readonly Library _library;
    private readonly Profile _profile;
    private readonly Dictionary<long, DateTime> _recommendationBlacklist;
    private readonly TimeSpan _blacklistDuration;

    public DailyPicksHelper(Library library, Profile profile, Dictionary<long, DateTime> blacklist, TimeSpan blacklistDuration)
    {
        _library = library;
        _profile = profile;
        _recommendationBlacklist = blacklist;
        _blacklistDuration = blacklistDuration;
    }

    private bool IsBlacklisted(long id)
    {
        // An ID counts as blacklisted only while fewer than _blacklistDuration has passed, in
        // local time, since it was added to the blacklist.
        if (_recommendationBlacklist.TryGetValue(id, out var blacklistedAt) && DateTime.Now - blacklistedAt < _blacklistDuration)
            return true;
        return false;
    }

    /// <summary>
    /// SecondsPlayed is divided by e raised to how far the play lies before maxTime, as a fraction
    /// of the whole range. With 300 seconds played, a play at maxTime weighs 300, one at the
    /// midpoint about 182, and one at minTime about 110. With the recent range, plays newer than
    /// yesterday get a negative exponent, so their weight is above SecondsPlayed.
    /// </summary>
    private double PlayWeight(LibraryPlay play, (DateTime? minTime, DateTime? maxTime) range) =>
        play.SecondsPlayed / Math.Exp((range.maxTime!.Value - play.Time).TotalSeconds /
                                    (range.maxTime!.Value - range.minTime!.Value).TotalSeconds);

    /// <summary>
    /// A missing key leaves old at 0, so the first weight starts the sum.
    /// </summary>
    private void Acc<T>(Dictionary<T, double> dict, T item, double weight)
    {
        dict.TryGetValue(item, out var old);
        dict[item] = old + weight;
    }

    public async Task<List<Candidate>> GetDailyPicksCandidates()
    {
        var history = _library.GetHistory(_profile.ProfileId.GuidData);
        await history.EnsurePlaysLoaded(null);
        var plays = history.GetAllPlaysInDescendingDateOrderSyncOrFail();

        DateTime? minTime = null;
        DateTime? maxTime = null;

        // Finds the oldest and newest play times. They stay null only when there are no plays, and
        // PlayWeight is then never called.
        foreach (var play in plays)
        {
            minTime = minTime.HasValue && minTime < play.Time ? minTime : play.Time;
            maxTime = maxTime.HasValue && maxTime > play.Time ? maxTime : play.Time;
        }

        var range = (minTime, maxTime);

        // The window runs from 180 days ago to yesterday, a span of 179 days.
        var recent = (DateTime.Today - TimeSpan.FromDays(180), DateTime.Today - TimeSpan.FromDays(1));

        var genreWeights = new Dictionary<string, double>();
        var genreObjects = new Dictionary<string, Dictionary<long, double>>();
        var candidateSources = new Dictionary<long, string>();
        var candidateZalsabexIds = new Dictionary<long, long>();

        foreach (var play in plays)
        {
            if (play.Track is null) continue;
            if (play.IsFromSwim == true) continue;

            // bad hardcode but eh
            if (play.Track.Album.Genres.Contains("Holiday") && DateTime.Today.Month != 12) continue;

            foreach (var genre in play.Track.Album.Genres)
            {
                if (genre == "Pop/Rock") continue;

                // Genre ranking uses every qualifying play from the whole history, weighted across
                // its full time range.
                Acc(genreWeights, genre, PlayWeight(play, range));

                // The bucket is created even for old plays, because the selection loop reads
                // genreObjects for every key in genreWeights.
                if (!genreObjects.ContainsKey(genre)) genreObjects[genre] = [];

                // Plays on or before the start of the window still rank genres but add no
                // candidates.
                if (play.Time <= recent.Item1) continue;

                var trackId = play.Track?.Album?.AlbumId;
                var zalsabexTrackId = play.Track?.Album?.TryGetZalsabexAlbumId();
                var weight = PlayWeight(play, recent);

                // The ID used here is the album's ID, so candidates are albums. It is stored only
                // when it maps to a Zalsabex album ID.
                if (trackId.HasValue && zalsabexTrackId.HasValue)
                {
                    candidateZalsabexIds[trackId.Value] = zalsabexTrackId.Value;

                    if (genreObjects[genre].TryGetValue(trackId.Value, out var oldWeight))
                        genreObjects[genre][trackId.Value] = oldWeight + weight;
                    else
                        genreObjects[genre][trackId.Value] = weight;
                    // A later play overwrites the source with "played", while added items below
                    // use TryAdd and never replace it.
                    candidateSources[trackId.Value] = "played";
                }

                foreach (var performer in play.Track.Album.MainPerformers)
                {
                    if (performer.IsVariousArtists)
                        continue;

                    // Performer IDs share the genre bucket and dictionaries with album IDs. They
                    // have no Zalsabex mapping, so they later fall back to their own value.
                    var id = TinySooid.Get(performer.GetSourceId());
                    if (id.HasValue)
                    {
                        if (genreObjects[genre].TryGetValue(id.Value, out var oldWeight))
                            genreObjects[genre][id.Value] = oldWeight + weight;
                        else
                            genreObjects[genre][id.Value] = weight;
                        candidateSources[id.Value] = "played";
                    }
                }
            }
        }

        // The callback-based recents call is wrapped in a TaskCompletionSource so it can be
        // awaited.
        var tcs = new TaskCompletionSource<Result<DataList<RecentItem>>>();
        _library.LibraryApi.GetRecentsv2(_profile, "added", null, result => tcs.SetResult(result));
        await tcs.Task;

        // If the call fails, only play history feeds the candidates.
        if (tcs.Task.Result.IsSuccess)
        {
            foreach (var album in tcs.Task.Result.Value)
            {
                // Items decay like plays, but every item has a base weight of 1. An item added
                // yesterday weighs 1, one added 89.5 days earlier about 0.61, and one added 180
                // days ago about 0.37. Older items still count, with less weight.
                var weight = 1.0 / Math.Exp((recent.Item2 - album.Time).TotalSeconds /
                                    (recent.Item2 - recent.Item1).TotalSeconds);

                var recentAlbum = album.Track?.Album ?? album.Album;
                var idgot = recentAlbum?.AlbumId ?? 0;
                var gotid = recentAlbum?.TryGetZalsabexAlbumId();

                if (recentAlbum is not null && gotid.HasValue)
                {
                    // The ID mapping is recorded before the Holiday check, so it is kept even when
                    // the album is skipped.
                    candidateZalsabexIds[idgot] = gotid.Value;

                    if (recentAlbum.Genres.Contains("Holiday") && DateTime.Today.Month != 12) continue;

                    foreach (var genre in recentAlbum.Genres)
                    {
                        if (genre == "Pop/Rock") continue;

                        Acc(genreWeights, genre, weight);

                        if (!genreObjects.ContainsKey(genre)) genreObjects[genre] = [];

                        if (genreObjects[genre].TryGetValue(idgot, out var oldWeight))
                            genreObjects[genre][idgot] = oldWeight + weight;
                        else
                            genreObjects[genre][idgot] = weight;
                        candidateSources.TryAdd(idgot, "added");

                        foreach (var performer in recentAlbum!.MainPerformers)
                        {
                            if (performer.IsVariousArtists)
                                continue;

                            var id = TinySooid.Get(performer.GetSourceId());
                            if (id.HasValue)
                            {
                                if (genreObjects[genre].TryGetValue(id.Value, out var oldWeight2))
                                    genreObjects[genre][id.Value] = oldWeight2 + weight;
                                else
                                    genreObjects[genre][id.Value] = weight;
                                candidateSources.TryAdd(id.Value, "added");
                            }
                        }
                    }
                }
            }
        }

        var candidatesSet = new HashSet<long>();
        var candidates = new List<Candidate>();

        var sorted_genres = genreWeights.OrderByDescending(x => x.Value).Select(x => x.Key).ToList();

        // The number of rounds is the size of the largest bucket. DefaultIfEmpty keeps Max from
        // throwing when there are no genres. Genres with weights 10 and 5 and buckets [a1, a2] and
        // [b1] give the order a1, b1, a2.
        for (int i = 0; i < genreObjects.Values.Select(x => x.Count).DefaultIfEmpty(0).Max(); i++)
            foreach (var genre in sorted_genres)
            {
                var candidateId = genreObjects[genre].OrderByDescending(x => x.Value).Select(x => x.Key).ToList();
                if (i >= candidateId.Count) continue;
                var cid = candidateId[i];
                // An ID that ranks in several genres is taken only once, at its first turn.
                if (candidatesSet.Contains(cid)) continue;
                candidatesSet.Add(cid);

                var candidateZalsabex = candidateZalsabexIds.GetValueOrDefault(cid, cid);

                var candidate = new Candidate
                {
                    OriginalId = cid,
                    ZalsabexId = candidateZalsabex,
                    Source = candidateSources.GetValueOrDefault(cid, "added"),
                };
                candidates.Add(candidate);
            }

        // The blacklist is checked by ZalsabexId, and the round-robin order is kept.
        var filtered = candidates.Where(x => !IsBlacklisted(x.ZalsabexId)).Take(50).ToList();
        if (filtered.Count < 50)
        {
            var toAdd = 50 - filtered.Count;
            // Blacklisted candidates fill the remaining places, with the ones whose blacklisting
            // ends soonest first.
            var additonal = candidates.Where(x => IsBlacklisted(x.ZalsabexId))
                .Select(x => new
                {
                    Candidate = x,
                    BlacklistExpiration = _recommendationBlacklist.TryGetValue(x.ZalsabexId, out var toda)
                        ? toda + _blacklistDuration
                        : DateTime.MaxValue,
                })
                .OrderBy(x => x.BlacklistExpiration)
                .Take(toAdd)
                .Select(x => x.Candidate);
            filtered.AddRange(additonal);
        }
        // The list holds min(50, total candidates) entries.
        return filtered;
    }
}
