/*
 * Builds the mobile artist page for one performer id. The page holds a single lazy builder that
 * looks the performer up, then returns a group of further builders, each yielding one keyed JSON
 * fragment or an Empty under the same key. All of those builders capture the one performer object.
 * It is destroyed only when the page's release callback runs, posted back to the thread that ran
 * the lookup. The relationships section is held back on a TaskCompletionSource until the performer
 * reports its relationships ready. BuildOneboxes adds the recommendation panels, each a separate
 * library query whose failure affects only its own section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Broker.Music;
using Zalsabex.BitsManagement;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile;

public static class ArtistPage
{
    static Logger Log = new("mobile/page/artist", "roonmobiledebug");

    /// <summary>
    /// Returns at once without touching the library: the performer lookup happens only when the
    /// page runs its single Builder. The page's third argument is the release callback that later
    /// frees the performer.
    /// </summary>
    public static Page Build(Context cx, long performerid, BrowseSettings settings)
    {
        // Stays null until build reaches its finally block, which only happens after a successful
        // lookup. The NotFound and error paths leave it null, so releasing such a page destroys
        // nothing.
        Action release = null;
        async Task<PageItem> build()
        {
            Log.WriteInfo($"GetPerformer {performerid}");
            // The Result's Status picks the branch below: success builds the full page, NotFound
            // gives the not-found fragment, and any other status gives the error fragment carrying
            // the whole result.
            var performerr = await cx.Api.Library.GetPerformer(new PerformerLink(Modules.Core.Api, performerid),GetPerformerMode.Full);
            Log.WriteInfo("    result " + performerr.Status);

            if (performerr.IsSuccess)
            {
                var performer = performerr.Value;
                // The finally runs as soon as the Group below is returned, before any of its inner
                // builders have run. So it only arranges for the performer to be destroyed later
                // and must not destroy it here.
                try
                {
                    // Completes once the performer reports RelationshipsReady. The last builder in
                    // the page awaits it before building the relationships section.
                    var relationshipstcs = new TaskCompletionSource<bool>();
                    void performer_changed(PerformerLite p)
                    {
                        if (performer.RelationshipsReady)
                        {
                            // SetResult on an already completed source throws. This guard keeps a
                            // second ready notification, from the direct call below or a further
                            // Changed event, from reaching it.
                            if (!relationshipstcs.Task.IsCompleted)
                            {
                                performer.Changed -= performer_changed;
                                relationshipstcs.SetResult(true);
                            }
                        }
                    }
                    performer.Changed += performer_changed;
                    // Called once directly because the relationships may already be ready. Without
                    // this call the source would wait for a Changed event that might never be
                    // raised.
                    performer_changed(performer);

                    // Builds synchronously and wraps the result in Task.FromResult. It is only
                    // invoked after relationshipstcs has completed, so every relationship list it
                    // reads is ready.
                    Task<PageItem> relationships()
                    {
                        JList all_relationships = [];

                        // Appends one {artistId, type} entry per performer in the list. A
                        // performer present in two lists gets two entries with different types.
                        void ivi(string type, IEnumerable<PerformerLite> list)
                        {
                            foreach (var pl in list)
                            {
                                all_relationships.Add(new JDictionary {
                                    { "artistId", pl.PerformerId.TinySooidToApi() },
                                    { "type", type }
                                });
                            }
                        }

                        // The call order fixes the order of the flat list. For example, every
                        // ArtistSimilarTo entry comes before every ComposerSimilarTo entry.
                        ivi("ArtistSimilarTo", performer.SimilarTo);
                        ivi("ComposerSimilarTo", performer.ComposerSimilarTo);
                        ivi("MemberOf", performer.MemberOf);
                        ivi("Founder", performer.Founders);
                        ivi("Influenced", performer.Influenced);
                        ivi("Followed", performer.Followed);
                        ivi("CollaboratorWith", performer.CollaboratorWith);
                        ivi("IsAssociatedWith", performer.IsAssociatedWith);
                        ivi("Conducted", performer.Conducted);
                        ivi("StudiedWith", performer.StudiedWith);
                        ivi("RelativeOf", performer.RelativeOf);
                        ivi("SiblingOf", performer.SiblingOf);
                        ivi("ChildOf", performer.ChildOf);
                        ivi("ParentOf", performer.ParentOf);
                        ivi("GrandchildOf", performer.GrandchildOf);
                        ivi("GrandparentOf", performer.GrandparentOf);
                        ivi("MarriedTo", performer.MarriedTo);
                        // Metadata objects for each list are emitted alongside the keyed JSON,
                        // which carries only ids. Three lists also get their own id-only
                        // fragments, and the flat typed list closes the group.
                        return Task.FromResult((PageItem)new Group([
                            performer.MemberOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            new Json("page.artist.member_of") { { "artists", performer.MemberOf.Select(x => x.PerformerIdToApi()).AsJList() } },
                            performer.RelativeOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            new Json("page.artist.relative_of") { { "artists", performer.RelativeOf.Select(x => x.PerformerIdToApi()).AsJList() } },
                            performer.AlsoPerformedAs.ToApiMetadataObjects(cx, settings, Priority.Default),
                            new Json("page.artist.also_known_as") { { "artists", performer.AlsoPerformedAs.Select(x => x.PerformerIdToApi()).AsJList() } },

                            performer.SimilarTo.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.ComposerSimilarTo.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.Founders.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.Influenced.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.Followed.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.CollaboratorWith.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.IsAssociatedWith.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.Conducted.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.StudiedWith.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.SiblingOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.ChildOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.ParentOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.GrandchildOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.GrandparentOf.ToApiMetadataObjects(cx, settings, Priority.Default),
                            performer.MarriedTo.ToApiMetadataObjects(cx, settings, Priority.Default),
                            new Json("page.artist.relationships") { { "relationships", all_relationships } }
                        ]));
                    }

                    // Null scores count as 0. For example, a classical composer with Conductorness
                    // 0.15 and the other three scores null has a maximum of 0.15, which is below
                    // 0.2, so the works section is built. A score of 0.3 on any of the four gives
                    // an Empty instead.
                    var isclassical = performer.IsClassicalComposer && new double[] {
                        performer.Ensembleness ?? 0,
                        performer.Conductorness ?? 0,
                        performer.Performerness ?? 0,
                        performer.AlbumArtistness ?? 0
                    }.Max() < 0.2;

                    // Emitted with Priority.First. isClassical is true for a classical composer,
                    // or when Classicalness exceeds 0.65. For example, 0.7 gives true, while a
                    // null score counts as 0 and gives false. type is null when the performer's
                    // Type is the enum default, otherwise its lower-cased name.
                    async Task<PageItem> info()
                    {
                        string uiLanguage = settings.UiLanguage;
                        List<JDictionary> localizedGenres = [];
                        // If the genre lookup fails, localizedGenres stays empty while the raw
                        // genre list is still sent under "genres".
                        var genresr = await cx.Api.Library.GetGenreLites(performer.Genres);
                        if (genresr.IsSuccess)
                        {
                            foreach (var genre in genresr.Value)
                            {
                                localizedGenres.Add(genre.GenreToApi(uiLanguage, null, false));
                            }
                            localizedGenres.SortGenreJDicts(uiLanguage);
                        }
                        // May be null, in which case the "zalsabexArtistId" value is null rather
                        // than a string.
                        var zalsabexArtistId = performer.GetZalsabexPerformerId();
                        return new Json("page.artist.info", new JDictionary {
                            { "artistId", performer.PerformerId.TinySooidToApi() },
                            { "zalsabexArtistId", zalsabexArtistId?.ToString() },
                            { "birthDate", performer.BirthDate.NullDateToApi() },
                            { "deathDate", performer.DeathDate.NullDateToApi() },
                            { "birthPlace", performer.BirthPlace },
                            { "deathPlace", performer.DeathPlace },
                            { "genres", performer.Genres },
                            { "localizedGenres", new JList(localizedGenres) },
                            { "isClassicalComposerOnly", performer.IsClassicalComposerOnly() },
                            { "isClassical", performer.IsClassicalComposer || performer.Classicalness.GetValueOrDefault() > 0.65 },
                            { "isInLibrary", performer is LibraryPerformerDetails },
                            { "type", performer.Type == default ? null : performer.Type.ToString().ToLowerInvariant() },
                            { "tags", performer.PerformerTags.Select(tag => new JDictionary {
                                { "tagId", tag.TagId.ToString() },
                                { "name", tag.Name.ToString() }
                            }).AsJList() }
                        }, priority: Priority.First);
                    }

                    // Returns a single Empty when there are no localization sources. Otherwise it
                    // returns one fragment per source, in the order the sources are listed, each
                    // keyed with the lower-cased source string.
                    async Task<PageItem> biography()
                    {
                        if(settings == null || settings.LocalizationContentSources.Count == 0) {
                            return new Empty("page.artist.biographyv2");
                        }
                        // Fetches biography text for every requested source in one call. The
                        // per-source loop below then picks the matching blob out of the combined
                        // result.
                        var rv=await cx.Api.Library.GetLocalizedDescriptionText(performer.ExternalPerformerId,performer.PerformerId,"biography",settings.LocalizationContentSources);
                        List<Fragment> fragments = [];
                        if (rv.IsSuccess) {
                            foreach(var source in settings.LocalizationContentSources) {
                                // Splits each entry at its first colon. For example, "abc:de"
                                // becomes ("abc", "de"): the first part is matched against a
                                // blob's source and the rest against its language.
                                var requested_source = (source.Substring(0,source.IndexOf(':')),source.Substring(source.IndexOf(':')+1));
                                // Only the blob's Source and Language are lower-cased before
                                // comparing. An entry therefore matches only when its own text is
                                // already lower case.
                                LocalizedDescriptionText blob=rv.Value.Blobs.FirstOrDefault(x => x.Source.ToLower()==requested_source.Item1&&x.Language.ToLower()==requested_source.Item2);
                                if(blob != null) {
                                    // Only the blob at index 0 of the returned list is given
                                    // Priority.First; the others get Priority.Default.
                                    fragments.Add(new Json("page.artist.biographyv2." + source.ToLower(),blob.LocalizedDescriptionTextToApi(),priority: rv.Value.Blobs.IndexOf(blob)==0 ? Priority.First : Priority.Default));
                                } else {
                                    fragments.Add(new Empty("page.artist.biographyv2." + source.ToLower()));
                                }
                            }
                        } else {
                            // On a failed fetch, every source still gets its keyed Empty, so the
                            // set of keys does not depend on the outcome.
                            foreach(var source in settings.LocalizationContentSources) {
                                fragments.Add(new Empty("page.artist.biographyv2." + source.ToLower()));
                            }
                        }

                        // The Select only widens each element's type from Fragment to PageItem so
                        // the list fits the Group constructor.
                        return new Group(fragments.Select<Fragment,PageItem>(fragment => fragment).ToList());
                    }

                    async Task<PageItem> music()
                    {
                        // Lists library albums only, most popular first. Hidden items are included
                        // according to settings.IncludeHiddenItems.
                        var abs=new AlbumBrowserSpec()
                        {
                            OrderingIsAscending=false,
                            Ordering="Popularity",
                            DisableEquivalenceBasedDuplicateHandling=true,
                            IncludeHidden=settings.IncludeHiddenItems,
                            Filter=new()
                            {
                                RequireInLibrary=true
                            }};
                        var rv = await cx.Api.Library.BrowsePerformerAlbums(cx.Profile, performer, abs);

                        if (rv.IsSuccess)
                        {
                            var browser = rv.Value;
                            // A result with no groups becomes an Empty, so an artist without
                            // library albums has no album section.
                            if (browser.Groups.Count == 0)
                            {
                                return new Empty("page.artist.library_albums");
                            }
                            else
                            {
                                // The return expression, including every per-item sort key, is
                                // evaluated before the finally block runs. Discard therefore
                                // happens only after the browser's groups have been read.
                                try
                                {
                                    // Each group carries its type in camel case and its
                                    // collaborator name. Each item carries its fast-path id and
                                    // three sort keys: date, popularity and album title.
                                    return new Json("page.artist.library_albums")
                                    {
                                        { "groups", browser.Groups.Select(group => new JDictionary {
                                            { "type", group.Type?.PascalToCamelCase() },
                                            { "collaboratorName", group.CollaboratorName},
                                            { "items", group.Items.Select(item => new JDictionary{
                                                { "albumId", ((IZalsabexMobileBrowserItem)item).ItemIdForZalsabexMobileFastpath },
                                                {
                                                    "sortKeys", new JDictionary {
                                                        { "date", AlbumBrowserPage.DateSortKey(cx, settings, item.Album) },
                                                        { "popularity", AlbumBrowserPage.PopularitySortKey(cx, settings, item.Album) },
                                                        { "albumTitle", AlbumBrowserPage.AlbumTitleSortKey(cx, settings, item.Album) }
                                                    }
                                                }
                                            }).AsJList() }
                                        }).AsJList() }
                                    };
                                }
                                finally
                                {
                                    browser.Discard();
                                }
                            }
                        }
                        else
                        {
                            return new Empty("page.artist.library_albums");
                        }
                    }

                    async Task<PageItem> works()
                    {
                        // Like the album browse, this lists library items only, most popular
                        // first. It also passes the localization languages as language
                        // preferences.
                        var wbs=new WorkBrowserSpec {
                            OrderingIsAscending=false,
                            Ordering = "Popularity",
                            Filter = new()
                            {
                                RequireInLibrary=true,
                            },
                            LanguagePreferences = settings.LocalizationLanguages,
                        };
                        var rv = await cx.Api.Library.BrowsePerformerWorks(cx.Profile, performer, wbs);

                        if (rv.IsSuccess)
                        {
                            var browser = rv.Value;
                            // An empty result gives the same Empty as a failed browse, so the two
                            // cases cannot be told apart from the page.
                            if (browser.Items.Count == 0)
                            {
                                return new Empty("page.artist.library_compositions");
                            }
                            else
                            {
                                // The item ids are read before Discard runs in the finally block.
                                try
                                {
                                    return new Json("page.artist.library_compositions")
                                    {
                                        { "items", browser.Items.Select(x => new JDictionary{ { ("compositionId"),((IZalsabexMobileBrowserItem)x).ItemIdForZalsabexMobileFastpath } }  ).AsJList() }
                                    };
                                }
                                finally
                                {
                                    browser.Discard();
                                }
                            }
                        }
                        else
                        {
                            return new Empty("page.artist.library_compositions");
                        }
                    }

                    // The artist object comes first with Priority.First. Both the older biography
                    // fragment and the per-source biography builder are emitted. Works appear only
                    // for a performer judged classical above; anyone else gets an Empty under the
                    // same key.
                    return new Group([
                        new Json("object.artist", performer.PerformerLiteToApi(cx, settings),id: performer.PerformerId.TinySooidToApi(), priority: Priority.First),
                        new Builder(info),
                        new Json("page.artist.around_the_web") { { "refs", performer.RelatedUrls.Select(x => new JDictionary {
                            { "type", x.Type.ToString() },
                            { "url", x.Url }
                        }).AsJList() } },
                        performer.Biography == null ? new Empty ("page.artist.biography") : new Json("page.artist.biography",performer.Biography.BiographyToApi(), priority: Priority.First),
                        new Builder(biography),
                        new Builder(music),
                        isclassical ? new Builder(works) : new Empty ("page.artist.library_compositions"),
                        BuildOneboxes(cx, performer, settings),
                        new Builder(async() => {
                            // Holds this builder back until the performer's relationships are
                            // ready. Until then this section stays pending while the other
                            // builders proceed.
                            await relationshipstcs.Task;
                            return await relationships();
                        }),
                    ]);
                }
                finally
                {
                    // The Builders created above still capture the performer and use it after
                    // build returns, so it is destroyed on this thread once the page is done.
                    var thread = CallingThread.Current;
                    // Captures the current thread now, because the release callback may be invoked
                    // from elsewhere. The null-conditional call makes the destroy a no-op if
                    // performer is null.
                    release = () => thread.Post(() => performer?.Destroy());
                }
            }
            else if (performerr.Status == Status.NotFound)
            {
                // The requested id is echoed back in both the not-found and the error fragment.
                return new NotFound("page.not_found",featuredid: performerid.TinySooidToApi());
            }
            else
            {
                return new ErrorFragment("page.unexpected_error", featuredid: performerid.TinySooidToApi(), result : performerr);
            }
        }
        // Interlocked.Exchange takes the callback and clears it in one step. Repeated or
        // concurrent releases therefore run it at most once, and do nothing if build never set it.
        return new Page("page.artist",[
            new Builder(build)
        ], () => Interlocked.Exchange(ref release, null)?.Invoke());
    }

    /// <summary>
    /// Each Builder runs its own library or Zenvenex query and yields either a Group or an Empty
    /// under a fixed key, so every panel key is present whatever each query returns. Failed results
    /// are passed to the Empty as result, except for the two live-show panels.
    /// </summary>
    public static PageItem BuildOneboxes(Context cx, PerformerLite performer, BrowseSettings settings)
    {
        return new Group([
            new Builder(async() => {
                List<PageItem> ret=[];
                // Composers who are only classical skip the top-tracks query entirely and get both
                // panels as Empty.
                if(performer.IsClassicalComposerOnly()) {
                    ret.Add(new Empty("page.artist.popular_tracks"));
                    ret.Add(new Empty("page.artist.popular_tracks_in_library"));
                } else {
                    var rv = await cx.Api.Library.GetOneBoxPerformerTopTracksV2(performer,cx.ProfileId);
                    if (rv.IsSuccess) {
                        // A null Popular list makes the comparison false, so null and empty lists
                        // both give an Empty.
                        if(rv.Value.Popular?.Count > 0) {
                            ret.Add(rv.Value.Popular.ToApiMetadataObjects(cx, settings, Priority.Default));
                            ret.Add(new Json("page.artist.popular_tracks") {
                                { "tracks", rv.Value.Popular.Select(x => x.TrackIdToApi()).AsJList() }
                            });
                        } else {
                            ret.Add(new Empty("page.artist.popular_tracks"));
                        }
                        if(rv.Value.InLibrary?.Count > 0) {
                            ret.Add(rv.Value.InLibrary.ToApiMetadataObjects(cx, settings, Priority.Default));
                            ret.Add(new Json("page.artist.popular_tracks_in_library") {
                                { "tracks", rv.Value.InLibrary.Select(x => x.TrackIdToApi()).AsJList() }
                            });
                        } else {
                            ret.Add(new Empty("page.artist.popular_tracks_in_library"));
                        }
                    } else {
                        // A failed query empties both track panels and attaches the same result to
                        // each.
                        ret.Add(new Empty("page.artist.popular_tracks", result: rv));
                        ret.Add(new Empty("page.artist.popular_tracks_in_library",result: rv));
                    }
                }
                return new Group(ret);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerRecommendedAlbums(performer,cx.ProfileId);
                // The three album lists share one result. The keyed JSON holds only their mobile
                // album ids, while the metadata objects carry the album details.
                return rv.IsSuccess ? new Group([
                    rv.Value.AppearsOnAlbums.ToApiMetadataObjects(cx, settings, Priority.Default),
                    rv.Value.LatestAlbums.ToApiMetadataObjects(cx, settings, Priority.Default),
                    rv.Value.RecommendedAlbums.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.recommended_albums") {
                        { "isComposer", rv.Value.IsComposer },
                        { "appearsOnAlbumIds", rv.Value.AppearsOnAlbums.Select(x=>x.AlbumIdForMobile().TinySooidToApi()).AsJList() },
                        { "latestAlbumIds", rv.Value.LatestAlbums.Select(x=>x.AlbumIdForMobile().TinySooidToApi()).AsJList() },
                        { "recommendedAlbumIds", rv.Value.RecommendedAlbums.Select(x=>x.AlbumIdForMobile().TinySooidToApi()).AsJList() },
                    }
                ]) : new Empty ("page.artist.recommended_albums", result: rv);
            }),
            new Builder(async() => {
                // The live-show panels need the feature bit, which defaults to enabled, a Zenvenex
                // state, and a logged-in session. Otherwise they are Empty.
                if(!Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) || cx.State?.Zenvenex == null || cx.State.Zenvenex.IsLoggedIn == false) {
                    return new Empty("page.artist.latest_live_shows");
                }
                // Turns the callback-based Zenvenex call into an awaitable task. The callback's
                // result becomes the task's result.
                var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
                // The arguments 0 and 15 are passed through as given.
                cx.State.Zenvenex.GetArtistRecentReleases(performer, 0, 15, result => {
                    tcs.SetResult(result);
                });
                var rv=await tcs.Task;

                return rv.IsSuccess ? new Group([
                    rv.Value.Items.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.latest_live_shows") {
                        { "shows", rv.Value.Items.Select(x=>x.AlbumIdToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.latest_live_shows");
            }),
            new Builder(async() => {
                // Uses the same gate as the latest-live-shows panel, so the two live panels are
                // shown or hidden together.
                if(!Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) || cx.State?.Zenvenex == null || cx.State.Zenvenex.IsLoggedIn == false) {
                    return new Empty("page.artist.popular_live_shows");
                }
                var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
                cx.State.Zenvenex.GetPopularArtistReleases(performer, 0, 15, result => {
                    tcs.SetResult(result);
                });
                var rv=await tcs.Task;

                return rv.IsSuccess ? new Group([
                    rv.Value.Items.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.popular_live_shows") {
                        { "shows", rv.Value.Items.Select(x=>x.AlbumIdToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.popular_live_shows");
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerNotableBandMembers(performer,cx.ProfileId);
                return rv.IsSuccess ? new Group([
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.key_members_of") {
                        { "artists", rv.Value.Select(x=>x.PerformerIdToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.key_members_of", result: rv);
            }),
            new Builder(async() => {
                // Only this similar-artists query receives the localization languages.
                var rv = await cx.Api.Library.GetOneBoxSimilarPerformers(performer,cx.ProfileId,settings.LocalizationLanguages);
                return rv.IsSuccess ? new Group([
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.similar_artists") {
                        { "artists", rv.Value.Select(x=>x.PerformerWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.similar_artists", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxSimilarComposers(performer,cx.ProfileId);
                return rv.IsSuccess ? new Group([
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.similar_composers") {
                        { "artists", rv.Value.Select(x=>x.PerformerWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.similar_composers", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerNewReleases(performer,cx.ProfileId);
                return rv.IsSuccess ? new Group([
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.new_releases_for_fans_of") {
                        { "albums", rv.Value.Select(x=>x.AlbumWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.new_releases_for_fans_of", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerFeaturedCoveredPerformer(performer,cx.ProfileId);
                return rv.IsSuccess ? new Group([
                    new[] {rv.Value.Performer}.ToApiMetadataObjects(cx, settings, Priority.Default),
                    rv.Value.Tracks.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.performing_the_music_of") {
                        { "artist", rv.Value.Performer.PerformerIdToApi() },
                        { "tracks", rv.Value.Tracks.Select(x=>x.TrackIdToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.performing_the_music_of", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxComposerTopConductors(performer,cx.ProfileId);
                // A successful but empty list is treated like a failure and gives an Empty, unlike
                // most panels here, which accept an empty successful list.
                return rv.IsSuccess && rv.Value.Count>0 ? new Group([
                    new Json ("page.artist.top_conductors_of") {
                        { "artists", rv.Value.Select(x=>x.PerformerWithExtrasToApi()).AsJList() }
                    },
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    ]) : new Empty ("page.artist.top_conductors_of", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxComposerTopPerformers(performer,cx.ProfileId);
                // Shares the top-conductors rule: success with zero performers still gives an
                // Empty.
                return rv.IsSuccess && rv.Value.Count>0 ? new Group([
                    rv.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.top_performers") {
                        { "artists", rv.Value.Select(x=>x.PerformerWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.top_performers", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerFeaturedCollaboration(performer,cx.ProfileId);
                return rv.IsSuccess ? new Group([
                    new Json ("page.artist.collaborators") {
                        { "artists", rv.Value.Performers.Select(x=>x.PerformerIdToApi()).AsJList() },
                        { "tracks", rv.Value.Tracks.Select(x=>x.TrackIdToApi()).AsJList() }
                    },
                    rv.Value.Performers.ToApiMetadataObjects(cx, settings, Priority.Default),
                    rv.Value.Tracks.ToApiMetadataObjects(cx, settings, Priority.Default),
                    ]) : new Empty ("page.artist.collaborators", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxComposerWorksByForm(performer,cx.ProfileId);
                // The works of every form are flattened into one metadata list. The keyed JSON
                // keeps them grouped per form with a localized form name.
                return rv.IsSuccess ? new Group([
                    rv.Value.SelectMany(x => x.Works).ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.notable_compositions") {
                        { "forms", rv.Value.Select(x => new JDictionary {
                            {"form",x.Form},
                            {"localizedForm",x.Form.FormStringToApi(settings.UiLanguage)},
                            { "compositions", x.Works.Select(y=>y.WorkIdToApi()).AsJList() }
                        }).AsJList() }
                    }
                    ]) : new Empty ("page.artist.notable_compositions", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxPerformerAlsoFrom(performer,cx.ProfileId);
                // The location and the groups-only flag come from the query result and are passed
                // through unchanged.
                return rv.IsSuccess ? new Group([
                    rv.Value.Performers.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.artists_born_in") {
                        {"location", rv.Value.Location },
                        {"isGroupsOnly",rv.Value.IsGroupsOnly},
                        { "artists", rv.Value.Performers.Select(x=>x.PerformerWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.artists_born_in", result: rv);
            }),
            new Builder(async() => {
                var rv = await cx.Api.Library.GetOneBoxHeydayAlbums(performer,cx.ProfileId);
                // The start and end years come from the query result and are sent unchanged
                // alongside the albums.
                return rv.IsSuccess ? new Group([
                    rv.Value.Albums.ToApiMetadataObjects(cx, settings, Priority.Default),
                    new Json ("page.artist.in_their_prime") {
                        { "startYear", rv.Value.StartYear },
                        { "endYear", rv.Value.EndYear },
                        { "albums", rv.Value.Albums.Select(x=>x.AlbumWithExtrasToApi()).AsJList() }
                    }
                    ]) : new Empty ("page.artist.in_their_prime", result: rv);
            }),
        ]);
    }
}
