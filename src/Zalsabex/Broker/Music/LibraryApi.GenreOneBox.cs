/*
 * Builds "genre for you" cards for a profile from its listening history and posts them to the
 * caller's context. Inside Post, it reads the 500 most recent plays twice. The first pass finds
 * their time span. The second pass scores non-top-level genres by seconds played, with older plays
 * weighted down. Each scored genre is paired with library performers that pass
 * HasImagesFalseNegativesOk. Genres that the loaded rules mark as broad, or that have fewer than
 * four performers, are dropped. The rest are ordered so that no card shares its root genre with
 * either of the two cards before it, and a shuffle that takes the day number picks up to 20.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;


using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Media;
using Zalsabex.Metadata;


namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        public void GenreOneBox(ClientContext clientcx, Sooid profileid, ResultCallback<DataList<OneBox_GenreForYou>> cb_result, int? offset = null, int? limit = null)
        {
            Post(async () => 
            {
                LibraryProfileHistory history = _library.GetHistory(profileid.GuidData);
                DateTime? mintime = null;
                DateTime? maxtime = null;
                // Only plays that have a track count, because the second pass must see the same
                // plays to get the same span. A null mintime on the first play makes the
                // comparison false, so the play's time is taken.
                await foreach (var p in history.GetPlaysInDescendingDateOrder().Take(500))
                {
                    if (p.Track != null) {
                        mintime = p.Time < mintime ? p.Time : mintime ?? p.Time;
                        maxtime = p.Time > maxtime ? p.Time : maxtime ?? p.Time;
                    }
                }
                // A span of zero would make the weight a division by zero, and no plays means
                // there is no history to score, so both cases reply NotFound.
                if (mintime == null || mintime == maxtime) {
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }
                Dictionary<string, double> scores = new Dictionary<string, double>();
                await foreach (var p in history.GetPlaysInDescendingDateOrder().Take(500))
                {
                    if (p.Track != null) {
                        // The weight is e raised to minus the play's age as a fraction of the
                        // span. The newest play gets 1 and the oldest gets about 0.37. Example: a
                        // play halfway through the span gets about 0.61, so 120 seconds played
                        // adds about 73.
                        double p_weight_date = 1 / Math.Exp((TimeSpan)(maxtime.Value - p.Time) / (maxtime.Value - mintime.Value));
                        foreach (var x in p.Track.Album.Genres) {
                            var g = _library.GetGenre(x);
                            if (g.IsToplevel == false) {
                                scores.TryGetValue(g.Name, out double score);
                                scores[g.Name] = score + p_weight_date * p.SecondsPlayed;
                            }
                        }
                    }
                }

                var genre_to_performers = new Dictionary<string, List<PerformerLite>>();
                void add(LibraryGenre genre, PerformerLite performer)
                {
                    if (!genre_to_performers.TryGetValue(genre.Name, out List<PerformerLite> list)) list = genre_to_performers[genre.Name] = new();
                    list.Add(performer);
                }
                foreach (var x in _library.Performers)
                {
                    if (x.HasImagesFalseNegativesOk())
                    {
                        foreach (var genre in x.Genres)
                        {
                            // Main performers are filed under non-classical genres and classical
                            // composers under classical ones. Because the two genre tests exclude
                            // each other, a performer goes into a given genre at most once.
                            if (x.IsMainPerformer && !genre.IsClassical()) add(genre, x);
                            if (x.IsClassicalComposer && genre.IsClassical()) add(genre, x);
                        }
                    }
                }
                var genrerules = await _state.Music.LoadGenreRules();
                OneBox_GenreForYou? get_for_you(LibraryGenre g)
                {
                    if (genre_to_performers.TryGetValue(g.Name, out List<PerformerLite> plist))
                    {
                        // Orders the list by composer popularity for classical genres and by
                        // performer popularity otherwise, with 0.2 when the value is missing. It
                        // then shuffles the top ten and keeps four, so the cards vary between
                        // calls.
                        return new OneBox_GenreForYou { Genre = (GenreLite)g, Performers = plist.OrderByDescending(x => g.IsClassical() ? x.ComposerPopularity ?? 0.2 : x.PerformerPopularity ?? 0.2).Take(10).Shuffle().Take(4).ToDataList() };
                    }
                    return null;
                }

                // The queue starts in descending score order, and genres that are broad, have no
                // performers or have too few performers are removed.
                var genres = new Queue<OneBox_GenreForYou>(scores.OrderByDescending(x => x.Value).Select(x => x.Key)
                                .Select(_library.GetGenre)
                                .Where(x => !genrerules.IsBroad(x))
                                .Select(x => get_for_you(x))
                                .Where(x => x != null && x.Performers.Count >= 4)
                            );
                int today = (int)(DateTime.Now - new DateTime(1970,1,1)).TotalDays;
                var genre_for_you = new List<OneBox_GenreForYou>();
                bool added = false;
                // Each pass takes cards whose root, the text before the first ':', differs from
                // the last two picks. It requeues the rest and stops when a pass adds nothing.
                // Example: rock:a, rock:b, pop:x, jazz:y give rock:a, pop:x, jazz:y, then rock:b
                // on the second pass. Cards still blocked at the end are dropped.
                do
                {
                    added = false;
                    var reenqueue = new List<OneBox_GenreForYou>();
                    while (genres.Count > 0)
                    {
                        var g = genres.Dequeue();
                        bool same_root = false;
                        // The loop starts at Count-2 so it checks only the last two picked cards,
                        // and the i >= 0 guard covers lists with fewer than two.
                        for (int i = genre_for_you.Count - 2; i < genre_for_you.Count; ++i)
                        {
                            if (genre_for_you.Count > i && i >= 0)
                            {
                                if (genre_for_you[i].Genre.Name.Split(':').First() == g.Genre.Name.Split(':').First())
                                {
                                    same_root = true;
                                    break;
                                }
                            }
                        }
                        if (same_root)
                        {
                            reenqueue.Add(g);
                        } else
                        {
                            added = true;
                            genre_for_you.Add(g);
                        }
                    }
                    foreach (var x in reenqueue) genres.Enqueue(x);

                } while (added);
                
                // Takes the first 30 of the ordered cards, shuffles them using the day count, and
                // keeps 20.
                DataList<OneBox_GenreForYou> datalistret = genre_for_you.Take(30).Shuffle(today).Take(20).ToDataList();
                // The check is on the full ordered list, so the reply is NotFound when fewer than
                // six cards survived.
                if (genre_for_you.Count >= 6) clientcx.Post(() => cb_result(new Result<DataList<OneBox_GenreForYou>>(datalistret)));
                else clientcx.Post(() => cb_result(Base.Status.NotFound));
            });
        }
    }
}
