/*
 * Serves recommendation requests for a listening profile. Each method dispatches an async job and
 * hands its outcome to the caller's callback through clientcx.Post. When the metadata service has
 * a recommendation context with collections and discovery is supported, performer, artist and
 * genre results come from that service and are mapped onto library objects. Otherwise the artist
 * station page and the genre fallback build rankings from the profile's latest 500 plays,
 * weighting each play by how recent it is and how long it played. The genre fallback also spaces
 * out genres that share a root genre and shuffles the final list using the current day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Broker.Api.Library
    {
        // recommendations

        public void DoPerformerRecommendations(string genre, System.Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Dispatch(async clientcx =>
            {
                // When discovery is unsupported the caller gets NotFound; when there are no
                // collections it gets an empty list instead (see the else branch), so the two
                // cases can be told apart.
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_GenreRecommendedPerformers(_library.State.Metadata.RecommendationContext, genre, profileid, languagePreferences, null);
                    if (result.IsSuccess)
                    {
                        // A service result is kept only if IsRecommendable passes for this profile
                        // and IsInLibrary is false, and only then mapped onto library performers.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x.Performer) && ! IsInLibrary(x))).ToDataList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        // The failed service result is wrapped, so its status reaches the callback
                        // in place of a list.
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    clientcx.Post(() => cb_result(EmptyDataList<PerformerWithExtras>.Instance));
                }
            });
        }


        // Page => station shortcut

        public void DoGetArtistStationPage(System.Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
        {
            Dispatch(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                var plays = await _library.GetHistory(profileid.GuidData).GetPlaysInDescendingDateOrder().Take(500).ToListAsync(); // 500 is a safety cap to avoid extremely long calculations. It's unlikely that going back 500 plays would give us much information at this point.
                // First pass finds the oldest and newest times among plays that have a track;
                // plays without a track take no part in the range or the scores.
                DateTime? mintime = null;
                DateTime? maxtime = null;
                foreach (var play in plays)
                {
                    if (play.Track != null)
                    {
                        mintime = mintime == null ? play.Time : (play.Time < mintime) ? play.Time : mintime;
                        maxtime = maxtime == null ? play.Time : (play.Time > maxtime) ? play.Time : maxtime;
                    }
                }
                // NotFound when no play had a track or all counted plays share one time; the
                // second check also keeps the divisor on the weight line from being zero.
                if (mintime == null || maxtime == mintime)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // Scores are keyed by the mapped PerformerLite, so the same library performer
                // reached through different plays adds up into one entry.
                var scores = new Dictionary<Broker.Api.PerformerLite, double>();
                void maybe_add(Broker.Api.PerformerLite performer, double amount)
                {
                    if (performer.IsVariousArtists || performer.IsUnknownComposer)
                    {
                        return;
                    }

                    // TryGetValue leaves value at 0 for a new performer, so the first add just
                    // stores amount.
                    scores.TryGetValue(performer, out var value);
                    scores[performer] = value + amount;
                }

                foreach (var play in plays)
                {
                    if (play.Track == null)
                    {
                        continue;
                    }
                    // Without recommendation collections, only plays of a LibraryTrack with
                    // HasReferences are scored.
                    if (_library.State.Metadata.RecommendationContext.Collections.Count == 0 && !(play.Track is LibraryTrack { HasReferences: true }))
                    {
                        continue;
                    }
                    // Weight is exp(-(max - t) / (max - min)): the newest play gets 1, one halfway
                    // through the range about 0.607, and the oldest about 0.368. Multiplied by
                    // SecondsPlayed, 200 seconds at the oldest time adds about 73.6.
                    var amount = 1.0 / Math.Exp((maxtime.Value - play.Time).TotalSeconds / (maxtime.Value - mintime.Value).TotalSeconds);
                    // Fresh per play, so a performer who is both an album main performer and
                    // credited on the track is scored once for that play.
                    var hashset = new HashSet<Broker.Api.PerformerLite>();
                    foreach (var performer in play.Track.Album.MainPerformers)
                    {
                        var mapped = _library.MapToLibrary(performer);
                        if (hashset.Add(mapped))
                        {
                            maybe_add(mapped, amount * play.SecondsPlayed);
                        }
                    }
                    // Only Performer, Soloist and Composer credits count; other credit types add
                    // nothing.
                    foreach (var credit in play.Track.Credits.Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Soloist || x.Type == CreditType.Composer))
                    {
                        var mapped = _library.MapToLibrary(credit.Performer);
                        if (hashset.Add(mapped))
                        {
                            maybe_add(mapped, amount * play.SecondsPlayed);
                        }
                    }
                }

                // The 100 highest scores are kept; fewer than 5 scored performers is reported as
                // NotFound rather than a short list.
                var ret = scores.OrderByDescending(x => x.Value).Select(x => x.Key).Take(100).ToDataList();
                if (ret.Count >= 5)
                {
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        public void DoGetGenreRecommendations(System.Sooid profileid, ResultCallback<DataList<OneBox_GenreForYou>> cb_result)
        {
            Dispatch(async clientcx =>
            {
                // Unlike the other methods, a missing context or disabled discovery does not
                // produce NotFound here; both fall through to the local calculation.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && _library.State.Config.DiscoveryFeaturesSupported)
                {
                    var result = await _library.State.Metadata.Discover_GenresForYou(_library.State.Metadata.RecommendationContext, profileid, null);
                    if (result.IsSuccess)
                    {
                        foreach (var item in result.Value)
                        {
                            // Each item's performers are replaced in place with their
                            // library-mapped form before the service's list is posted.
                            item.Performers = _library.MapToLibrary(item.Performers);
                        }
                        clientcx.Post(() => cb_result(result.Value));
                    }
                    else
                    {
                        // A failed service call is not reported; the local history-based ranking
                        // is used instead.
                        await Fallback();
                    }
                }
                else
                {
                    await Fallback();
                }

                // Reads the history twice: the first pass finds the time range and the second
                // scores genres with it, both over the same 500 latest plays.
                async System.Threading.Tasks.Task Fallback()
                {
                    var history = _library.GetHistory(profileid.GuidData);
                    DateTime? mintime = null;
                    DateTime? maxtime = null;
                    // no dates means no listening history
                    {
                        await foreach (LibraryPlay play in history.GetPlaysInDescendingDateOrder().Take(500))
                        {
                            if (play.Track != null)
                            {
                                mintime = mintime == null ? play.Time : (play.Time < mintime) ? play.Time : mintime;
                                maxtime = maxtime == null ? play.Time : (play.Time > maxtime) ? play.Time : maxtime;
                            }
                        }
                    }
                    // Same guard as the station page: no track plays, or all at one time, means
                    // NotFound and avoids dividing by zero below.
                    if (mintime == null || maxtime == mintime)
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }
                    else
                    {
                        var scores = new Dictionary<string, double>();
                        await foreach (LibraryPlay play in history.GetPlaysInDescendingDateOrder().Take(500))
                        {
                            if (play.Track != null)
                            {
                                var amount = 1.0 / Math.Exp((maxtime.Value - play.Time).TotalSeconds / (maxtime.Value - mintime.Value).TotalSeconds);
                                foreach (var genrename in play.Track.Album.Genres)
                                {
                                    // ignore the worthless toplevel genres like Pop, Rock, Jazz, and Classical
                                    var g = _library.GetGenre(genrename);
                                    if (!g.IsToplevel)
                                    {
                                        // Scores are keyed by the resolved genre's Name, so album
                                        // genre strings that resolve to one genre add together.
                                        scores.TryGetValue(g.Name, out var value);
                                        scores[g.Name] = value + amount * play.SecondsPlayed;
                                    }
                                }
                            }
                        }

                        // Maps a genre name to candidate performers; built from the whole library,
                        // not only from played performers.
                        Dictionary<string, List<Broker.Api.PerformerLite>> genre_to_performers = new();

                        void addtoout(LibraryGenre genre, Broker.Api.PerformerLite performer)
                        {
                            if (!genre_to_performers.TryGetValue(genre.Name, out var list))
                            {
                                list = genre_to_performers[genre.Name] = new List<Broker.Api.PerformerLite>();
                            }

                            list.Add(performer);
                        }

                        // Only performers passing HasImagesFalseNegativesOk are candidates.
                        // Non-classical genres take main performers and classical genres take
                        // classical composers, so each performer enters a given genre's list at
                        // most once.
                        foreach (LibraryPerformer performer in _library.Performers)
                        {
                            if (performer.HasImagesFalseNegativesOk())
                            {
                                foreach (LibraryGenre genre in performer.Genres)
                                {
                                    if (performer.IsMainPerformer && !genre.IsClassical())
                                    {
                                        addtoout(genre, performer);
                                    }
                                    if (performer.IsClassicalComposer && genre.IsClassical())
                                    {
                                        addtoout(genre, performer);
                                    }
                                }
                            }
                        }
                        var genrerules = await _state.Music.LoadGenreRules();
                        // Genres are ranked by score and broad ones under the loaded rules are
                        // dropped. Each remaining genre gets 4 performers picked at random from
                        // its 10 most popular, using composer popularity for classical genres and
                        // 0.2 when popularity is missing. Genres without at least 4 candidates are
                        // discarded. The query is lazy and is first enumerated when the queue is
                        // built.
                        var genres = scores.OrderByDescending(x => x.Value).Select(x => x.Key).Select(x => _library.GetGenre(x))
                            .Where(x => !genrerules.IsBroad(x))
                            .Select(g =>
                            {
                                if (genre_to_performers.TryGetValue(g.Name, out var list))
                                {
                                    return new Eldelin.Broker.Api.OneBox_GenreForYou
                                    {
                                        Genre = g,
                                        Performers = list.OrderByDescending(x => g.IsClassical() ? x.ComposerPopularity.GetValueOrDefault(0.2) : x.PerformerPopularity.GetValueOrDefault(0.2)).Take(10).Shuffle().Take(4).ToDataList()
                                    };
                                }
                                return null;
                            })
                            .Where(x => x != null && x.Performers.Count >= 4);
                        
                        Queue<Eldelin.Broker.Api.OneBox_GenreForYou> genres_queue = new(genres);
                        List<Eldelin.Broker.Api.OneBox_GenreForYou> genres_queue_no_timeout = new();
                        var loopagain = false;
                        // Each round accepts genres whose root differs from the roots of the last
                        // two accepted ones and defers the rest; rounds repeat while any genre was
                        // accepted. Example A1, A2, B1 with A1 and A2 sharing a root: round one
                        // accepts A1 and B1 and defers A2; round two compares A2 with A1 and B1,
                        // defers it again and accepts nothing, so A2 is dropped.
                        do
                        {
                            List<Eldelin.Broker.Api.OneBox_GenreForYou> taken = new();
                            loopagain = false;

                            while (genres_queue.Count > 0)
                            {
                                var genre = genres_queue.Dequeue();
                                var maketimeout = false;
                                // Starts two below the count to look at the last two accepted
                                // genres; the bounds check on the next line skips the negative
                                // indexes while fewer than two have been accepted.
                                for (var i = genres_queue_no_timeout.Count - 2; i < genres_queue_no_timeout.Count; i++)
                                {
                                    if (genres_queue_no_timeout.Count > i && i >= 0 && _impl___rootgenre(genres_queue_no_timeout[i].Genre) == _impl___rootgenre(genre.Genre))
                                    {
                                        maketimeout = true;
                                        break;
                                    }
                                }

                                if (maketimeout)
                                {
                                    taken.Add(genre);
                                    continue;
                                }
                                loopagain = true;
                                genres_queue_no_timeout.Add(genre);
                            }

                            taken.ForEach(x => genres_queue.Enqueue(x));
                        } while (loopagain);

                        // Whole days since 1970 by local time, passed to Shuffle; the value stays
                        // the same all day and changes at the next day.
                        var numberdaysepoc = (int) (DateTime.Now - new DateTime(1970, 1, 1)).TotalDays;
                        // The 30 best-placed genres are shuffled and 20 of them returned.
                        var ret = genres_queue_no_timeout.Take(30).Shuffle(numberdaysepoc).Take(20).ToDataList();
                        
                        // The threshold is on all accepted genres, not on the 20 returned: fewer
                        // than 6 gives NotFound.
                        if (genres_queue_no_timeout.Count >= 6)
                        {
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                            clientcx.Post(() => cb_result(Status.NotFound));
                        }
                    }
                }
            });
        }

        public void DoGetArtistRecommendations(System.Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Dispatch(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_ArtistRecommendations(_library.State.Metadata.RecommendationContext, profileid, languagePreferences, null, null);
                    if (result.IsSuccess)
                    {
                        // Unlike the genre-based performer recommendations, only IsRecommendable
                        // filters here, so performers already in the library can be returned.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x.Performer))).ToDataList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    // No recommendation collections gives an empty list, not an error.
                    clientcx.Post(() => cb_result(EmptyDataList<PerformerWithExtras>.Instance));
                }
            });
        }
    }
}
