/*
 * Ranks performers by recent listening for a profile. On the object's own thread, send_data reads
 * up to 500 plays from the profile's history and finds the time span they cover. It then gives
 * each credited performer a score that sums the seconds played, weighted by how recent each play
 * is within that span. The top 100 performers are posted on the client context, or NotFound when
 * discovery is off, the span is empty, or fewer than five performers score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        // Discover_PerformersRecentlyPlayed
        public void Discover_PerformersRecentlyPlayed(Guid profile,
            Zalsabex.Concurrency.ClientContext clientcx,
            ResultCallback<DataList<PerformerLite>> cb_result,
            CancellationToken cancel = default)
        {
            var profileid = profile.ToProfileSooid();

            async void send_data(
                Zalsabex.Concurrency.ClientContext clientcx)
            {
                // Unsupported discovery ends with NotFound before the history is read.
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // Only the first 500 plays the history yields are considered, and both loops below
                // walk this same list.
                var plays =
                    await _library.GetHistory(profileid.GuidData).GetPlaysInDescendingDateOrder()
                        .Take(500)
                        .ToListAsync();

                // Find the span of time for all recorded plays     

                DateTime? end = null;
                DateTime? start = null;

                // Only plays that have a track count; after the loop, end holds the earliest of
                // their times and start holds the latest.
                foreach (var play in plays)
                {
                    if (play.Track != null)
                    {
                        if (end == null)
                        {
                            end = play.Time;
                        }
                        else
                        {
                            end = play.Time < end ? play.Time : end;
                        }
                        if (start == null)
                        {
                            start = play.Time;
                        }
                        else
                        {
                            start = play.Time > start ? play.Time : start;
                        }
                    }
                }

                // If no play has a track, end stays null; if all plays share one instant, the span
                // is zero, which would divide by zero in the weight below.
                if (end == null || end == start)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var scores = new Dictionary<PerformerLite, double>();

                // Tabulate score for each performer based on when the plays happened

                void add(PerformerLite performer, double amount)
                {
                    // Skip fake artists 
                    if (performer.IsVariousArtists || performer.IsUnknownComposer)
                    {
                        return;
                    }

                    // A missing key leaves original at 0, so a performer's first entry stores just
                    // its amount.
                    scores.TryGetValue(performer, out var original);
                    scores[performer] = original + amount;
                }

                foreach (var play in plays)
                {
                    if (play.Track != null)
                    {
                        // With no recommendation collections, only library tracks that have
                        // references are scored.
                        if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
                        {
                            var library_track = play.Track as LibraryTrack;
                            if (library_track == null || !library_track.HasReferences)
                            {
                                continue;
                            }
                        }

                        // The weight is e to the minus fraction of the span between this play and
                        // the latest one: the latest play weighs 1 and the earliest 1/e, about
                        // 0.37. With a 100-second span, a play 50 seconds before the latest weighs
                        // about 0.61.
                        var amount = 1 / Math.Exp((start.Value - play.Time).TotalSeconds / (start.Value - end.Value).TotalSeconds);

                        // The set holds each performer once per play, so a performer who is both
                        // an album main performer and named in the track credits is scored once
                        // for that play.
                        var performers = new HashSet<PerformerLite>();
                        foreach (var album_performer in play.Track.Album.MainPerformers)
                        {
                            var portal_performer = _library.MapToLibrary(album_performer);
                            if (performers.Add(portal_performer))
                            {
                                // The score added is weight times seconds played; for example,
                                // 0.61 times 200 seconds adds 122.
                                add(portal_performer, amount * play.SecondsPlayed);
                            }
                        }
                        // Credits of type main performer, composer or performer are mapped to
                        // library performers and checked against the same per-play set.
                        foreach (var mapped_performer in play.Track.Credits
                            .Where(x => x.Type == CreditType.MainPerformer || x.Type == CreditType.Composer || x.Type == CreditType.Performer)
                            .Select(x => _library.MapToLibrary(x.Performer)))
                        {
                            if (performers.Add(mapped_performer))
                            {
                                add(mapped_performer, amount * play.SecondsPlayed);
                            }
                        }
                    }
                }

                // Sort by score highest to lowest and return.
                var ret = scores
                    .OrderByDescending(x => x.Value)
                    .Select(x => x.Key)
                    .Take(100)
                    .ToDataList();

                // The list is already capped at 100, and fewer than five performers is treated as
                // no result.
                if (ret.Count >= 5)
                {
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(ret)));
                }
                else
                {
                    // Not enough results to show this section.
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            }

            Post(() => send_data(clientcx));
        }
    }
}
