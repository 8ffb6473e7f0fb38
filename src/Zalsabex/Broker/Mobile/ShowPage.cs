/*
 * Builds the mobile page for a single show: it fetches one album and turns it into lazily
 * evaluated page items. The outer builder loads the album, chooses between content, a not-found
 * result or an error result, and then hands the album to nested builders for the album object, a
 * summary, per-track metadata, track sets and related-content boxes. The album outlives the outer
 * builder's return because the nested builders still read it. The page's final callback therefore
 * destroys it by posting to the thread that loaded it.
 */
using Base;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dict = Base.JDictionary;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class ShowPage
    {
        public static Page Build(Context cx, long albumid, BrowseSettings settings)
        {
            // Stays null until the outer builder has loaded an album with show data. The page's
            // closing callback swaps it back to null before invoking it, so the album is released
            // at most once, and never if it was never loaded.
            Action release = null;
            return new Page("page.show", new[]
            {
                new Builder(async () =>
                {
                    Log.WriteInfo($"GetShow {albumid}");
                    // The album is addressed by an AlbumLink built from the core API module and
                    // the numeric id passed in, which is also the value written to the log line
                    // above.
                    var result = await cx.Api.Library.GetAlbumForZalsabexMobile(new AlbumLink(Modules.Core.Api, albumid));

                    Log.WriteInfo("    result " + result.Status);

                    // The content path needs all three conditions. A successful call whose value
                    // lacks show data falls through to the not-found branch below.
                    if (result.IsSuccess && result.Value != null && result.Value.HasShowData)
                    {
                        try
                        { 
                            var album = result.Value;

                            return new Group(new PageItem[]
                            {
                                new Json("object.album", album.AlbumLiteToApi(cx, settings), null, album.AlbumIdForMobile().TinySooidToApi(), Priority.First),
                                new Json("page.show.info", new Dict
                                {
                                    { "albumId", album.AlbumIdForMobile().TinySooidToApi() },
                                    { "lengthSeconds", album.Tracks.Sum(t => t.LengthSeconds) },
                                    { "albumArtistWithLinks", album.AlbumPerformedByForMobile(cx, settings, true) }
                                }),

                                album.Tracks.ToApiMetadataObjects(cx, settings),

                                new Builder(async () =>
                                {
                                    // GroupBy keeps sets in the order their titles first appear.
                                    // For tracks A and B titled "Set 1" and C titled "Set 2", the
                                    // list gets two entries with trackCount 2 and 1, each with its
                                    // own summed length.
                                    var sets = album.Tracks.GroupBy(t => t.MediaTitle);
                                    var list = new JList();

                                    foreach(var set in sets)
                                    {
                                        list.Add(new Dict
                                        {
                                            { "setName", set.Key },
                                            { "trackCount", set.Count() },
                                            { "lengthSeconds", set.Sum(t => t.LengthSeconds) },
                                            { "tracks", set.Select(t => t.TrackIdToApi()).AsJList() }
                                        });
                                    }

                                    return new Json("page.show.tracks", new Dict
                                    {
                                        { "sets", list }
                                    });
                                }),

                                BuildOneboxes(cx, album, settings),

                            });
                        }
                        finally
                        {
                            // The nested builders still read the album after this returns, so it
                            // is destroyed on this thread once the page is done. The null check
                            // guards the case where the value was never populated.
                            var thread = CallingThread.Current;
                            // This is set inside finally, so the release is also scheduled if
                            // building the group throws after the album was obtained. The
                            // null-conditional only skips Destroy when there is no value.
                            release = () => thread.Post(() => result.Value?.Destroy());
                        }
                    }
                    else if (result.Status == Status.NotFound || result.Value == null || !result.Value.HasShowData)
                    {
                        return new NotFound("page.not_found", null, albumid.TinySooidToApi());
                    }
                    else
                    {
                        // The whole result is passed along so the error fragment carries the
                        // failing status.
                        return new ErrorFragment("page.unexpected_error", null, albumid.TinySooidToApi(), null, result);
                    }
                })
            }, () => Interlocked.Exchange(ref release, null)?.Invoke());
        }

        /// <summary>
        /// Returns four independent builders for the latest shows, popular shows, similar releases
        /// and similar performers. A box whose lookup fails becomes an Empty item with that box's
        /// key, so the other boxes are unaffected.
        /// </summary>
        private static Group BuildOneboxes(Context cx, AlbumLite album, BrowseSettings settings)
        {
            return new Group(new Builder[]
            {
                new Builder(async () =>
                {
                    // Bridges the callback-style lookup to await. The builder resumes once the
                    // callback completes the task with the lookup result.
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();

                    // First() throws when MainPerformers is empty, so this box needs at least one
                    // main performer. The arguments 0 and 15 are passed as the start and count of
                    // the requested page.
                    cx.State.Zenvenex.GetArtistRecentReleases(album.MainPerformers.First(), 0, 15, result =>
                    {
                        tcs.SetResult(result);
                    });

                    var result = await tcs.Task;

                    if (result.IsSuccess == false) return new Empty("page.show.latest_live_shows");

                    return new Group(new PageItem[]
                    {
                        result.Value.Items.ToApiMetadataObjects(cx, settings),

                        new Json("page.show.latest_live_shows", new Dict
                        {
                            { "shows", result.Value.Items.Select(x => x.AlbumIdToApi()).AsJList() }
                        })
                    });
                }),

                new Builder(async () =>
                {
                    // Same callback-to-task bridge as the latest-shows box, here requesting
                    // popular releases for the first main performer.
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();

                    cx.State.Zenvenex.GetPopularArtistReleases(album.MainPerformers.First(), 0, 15, result =>
                    {
                        tcs.SetResult(result);
                    });

                    var result = await tcs.Task;

                    if (result.IsSuccess == false) return new Empty("page.show.popular_live_shows");

                    return new Group(new PageItem[]
                    {
                        result.Value.Items.ToApiMetadataObjects(cx, settings),

                        new Json("page.show.popular_live_shows", new Dict
                        {
                            { "shows", result.Value.Items.Select(x => x.AlbumIdToApi()).AsJList() }
                        })
                    });
                }),

                new Builder(async () =>
                {
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();

                    // Unlike the two performer-based boxes, this looks up similar releases from
                    // the album itself and asks for up to 100 items.
                    cx.State.Zenvenex.GetSimilarReleases(album, 0, 100, result =>
                    {
                        tcs.SetResult(result);
                    });

                    var result = await tcs.Task;

                    if (result.IsSuccess == false) return new Empty("page.show.fans_also_listened_to");

                    return new Group(new PageItem[]
                    {
                        result.Value.Items.ToApiMetadataObjects(cx, settings),

                        new Json("page.show.fans_also_listened_to", new Dict
                        {
                            { "shows", result.Value.Items.Select(x => x.AlbumIdToApi()).AsJList() }
                        })
                    });
                }),

                new Builder(async () =>
                {
                    // This lookup is awaited directly rather than through a callback, and it
                    // passes the profile id and the localization languages from the settings.
                    var result = await cx.Api.Library.GetOneBoxAlbumSimilarPerformers(album, cx.ProfileId, settings.LocalizationLanguages);

                    if (result.IsSuccess)
                    {
                        return new Group(new PageItem[]
                        {
                            result.Value.ToApiMetadataObjects(cx, settings),

                            new Json("page.show.similar_artists", new Dict
                            {
                                { "artists", result.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
                            }),

                            result.Value.ToApiMetadataObjects(cx, settings)
                        });
                    }
                    else
                    {
                        // The failed result is handed to the Empty item, while the three
                        // callback-based boxes above drop theirs.
                        return new Empty("page.show.similar_artists", null, null, null, result);
                    }
                }),
            });
        }

        /// <summary>
        /// A single static logger shared by every page built here, used for the fetch and status
        /// lines in Build.
        /// </summary>
        private static Logger Log = new Logger("mobile/page/show", "roonmobiledebug");
    }
}
