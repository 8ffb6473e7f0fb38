/*
 * Exposes the broker's callback-based library, radio, playlist, mix and storage calls as awaitable
 * tasks for the mobile layer. Each public member is an extension method that builds a lambda and
 * passes it to one of the two Taskify overloads. That lambda forwards the wrapper's arguments,
 * plus the supplied callback, to the matching library method. Taskify invokes the lambda at once
 * on the caller's thread and returns the task; where and when completion happens depends on the
 * wrapped method. No state is kept between calls, and the wrappers add no validation, retries or
 * timeouts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Base;

using Zalsabex.Broker.Api;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Adapters that turn the library, radio, playlist, mix and storage callback methods into
    /// tasks. Each wrapper passes a lambda that completes a fresh TaskCompletionSource, so awaiting
    /// the task gives the same Result the callback would have received. Failures stay inside that
    /// Result and never become faulted tasks.
    /// </summary>
    internal static class BrokerApiExtensions
    {
        /// <summary>
        /// Overload for methods whose callback parameter is typed ResultCallback&lt;T&gt;. Its body
        /// matches the Callback&lt;T&gt; overload below. Both exist because a lambda alone cannot
        /// choose between the two delegate types, so each wrapper names T and the compiler picks by
        /// the delegate the wrapped method takes.
        /// </summary>
        public static Task<Result<T>> Taskify<T>(
            Action<ResultCallback<T>> resultcb
        )
        {
            // One completion source per call, never shared. The returned task completes only when
            // the wrapped method calls back. If it never does, the task stays pending for good.
            var tcs = new TaskCompletionSource<Result<T>>();
            // SetResult may be called only once per completion source. A second callback for the
            // same request throws InvalidOperationException on the thread that makes it.
            // Continuations are not forced asynchronous, so code after an await may run inline on
            // that calling thread.
            resultcb(result => tcs.SetResult(result));
            // The task can already be complete here if the wrapped method calls back before
            // returning, for example from a cache.
            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as above for methods that take a Callback&lt;T&gt;. The rules on single
        /// completion and inline continuations apply the same way.
        /// </summary>
        public static Task<Result<T>> Taskify<T>(
            Action<Callback<T>> resultcb
        )
        {
            // The lambda below compiles against Callback<T> only because that delegate's argument
            // converts to Result<T>. A change to either delegate's parameter type would show up
            // here as a build error rather than at run time.
            var tcs = new TaskCompletionSource<Result<T>>();
            // resultcb runs here on the caller's thread, so the wrapped method has started before
            // Taskify returns. If it throws instead of calling back, the exception propagates out
            // of Taskify and out of the extension method, and the caller never receives a task.
            resultcb(result => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// The library call receives workbase, mode and the callback in that order. Because the
        /// type argument Work must match the callback type the library method takes, changing that
        /// method's result type breaks this line at compile time.
        /// </summary>
        public static Task<Result<Work>> GetWork(this Library library,
                                                 WorkBase workbase,
                                                 GetWorkMode mode)
            => Taskify<Work>(cb_result => library.GetWork(workbase, mode, cb_result));

        /// <summary>
        /// Same shape as GetWork: a base object plus a mode, forwarded unchanged. No default is
        /// given for mode here, whereas GetAlbumForZalsabexMobile defaults its mode to
        /// GetAlbumMode.Full.
        /// </summary>
        public static Task<Result<Performer>> GetPerformer(this Library library,
                                                           PerformerBase performerbase,
                                                           GetPerformerMode mode)
            => Taskify<Performer>(cb_result => library.GetPerformer(performerbase, mode, cb_result));

        /// <summary>
        /// Requires the Library instance to be a Zalsabex.Broker.Music.LibraryApi. The 'as' cast
        /// gives null for any other implementation, and the call then throws NullReferenceException
        /// before any task is returned.
        /// </summary>
        public static Task<Result<Album>> GetAlbumForZalsabexMobile(this Library library,
                                                                AlbumBase albumbase,
                                                                GetAlbumMode mode = GetAlbumMode.Full)
            => Taskify<Album>(cb_result => (library as Zalsabex.Broker.Music.LibraryApi).GetAlbumForZalsabexMobile(albumbase, mode, cb_result));

        /// <summary>
        /// From here, the profile-level wrappers take just a Sooid profile id and pass it straight
        /// through. Nothing here checks the id, so whatever value the caller holds reaches the
        /// library as is.
        /// </summary>
        public static Task<Result<DataList<AlbumWithExtras>>> GetNewReleasesForYou(this Library library,
                                                                                    Sooid profileid)
            => Taskify<DataList<AlbumWithExtras>>(cb_result => library.GetNewReleasesForYou(profileid, cb_result));

        /// <summary>
        /// A performer-scoped twin, GetOneBoxPerformerFeaturedCoveredPerformer, returns the same
        /// type. This one is keyed only by profile, so the two are distinct library calls and not
        /// one call with an optional argument.
        /// </summary>
        public static Task<Result<OneBox_FeaturedCoveredPerformer>> GetOneBoxFeaturedCoveredPerformer(this Library library,
                                                                                                      Sooid profileid)
            => Taskify<OneBox_FeaturedCoveredPerformer>(cb_result => library.GetOneBoxFeaturedCoveredPerformer(profileid, cb_result));

        /// <summary>
        /// Like the covered-performer call above, this has a performer-scoped twin further down,
        /// GetOneBoxPerformerFeaturedCollaboration, that returns the same
        /// OneBox_FeaturedCollaboration type.
        /// </summary>
        public static Task<Result<OneBox_FeaturedCollaboration>> GetOneBoxFeaturedCollaboration(this Library library,
                                                                                                Sooid profileid)
            => Taskify<OneBox_FeaturedCollaboration>(cb_result => library.GetOneBoxFeaturedCollaboration(profileid, cb_result));

        /// <summary>
        /// Unlike the two single-object results above, this yields a DataList. A caller checks the
        /// Result status first and only then reads the list.
        /// </summary>
        public static Task<Result<DataList<OneBox_GenreForYou>>> GetOneBoxGenresForYou(this Library library,
                                                                                       Sooid profileid)
            => Taskify<DataList<OneBox_GenreForYou>>(cb_result => library.GetOneBoxGenresForYou(profileid, cb_result));

        /// <summary>
        /// The only profile-level wrapper with an extra parameters object. It sits between the
        /// profile id and the callback, matching the library method's order.
        /// </summary>
        public static Task<Result<DataList<DailyPicksBox>>> GetDailyPicks(this Library library,
                                                                          Sooid profileid,
                                                                          DailyPicksParameters parameters)
            => Taskify<DataList<DailyPicksBox>>(cb_result => library.GetDailyPicks(profileid, parameters, cb_result));

        /// <summary>
        /// Top and featured performers come back as the lighter PerformerLite. The recommended and
        /// similar performer wrappers return PerformerWithExtras, so code that shows both must
        /// handle the two types.
        /// </summary>
        public static Task<Result<DataList<PerformerLite>>> GetOneBoxTopPerformers(this Library library,
                                                                                   Sooid profileid)
            => Taskify<DataList<PerformerLite>>(cb_result => library.GetOneBoxTopPerformers(profileid, cb_result));

        public static Task<Result<DataList<PerformerLite>>> GetOneBoxFeaturedPerformers(this Library library,
                                                                                        Sooid profileid)
            => Taskify<DataList<PerformerLite>>(cb_result => library.GetOneBoxFeaturedPerformers(profileid, cb_result));

        /// <summary>
        /// languagePreferences defaults to null and is passed through unchanged. The underlying
        /// method takes it after the callback, so the argument order here differs from
        /// GetOneBoxSimilarPerformers.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxRecommendedPerformers(this Library library,
                                                                                                 Sooid profileid,
                                                                                                 IList<string> languagePreferences = null)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxRecommendedPerformers(profileid, cb_result, languagePreferences));

        /// <summary>
        /// Work-scoped one-box wrappers take the WorkLite first and the profile id second. The two
        /// have different types, so passing them in the wrong order fails to compile instead of
        /// sending swapped data.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxWorkTopConductors(this Library library,
                                                                                             WorkLite work,
                                                                                             Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxWorkTopConductors(work, profileid, cb_result));

        /// <summary>
        /// Shares its argument list and result type with the conductor and performer variants
        /// beside it. Only the library method being called tells the three apart.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxWorkTopEnsembles(this Library library,
                                                                                             WorkLite work,
                                                                                             Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxWorkTopEnsembles(work, profileid, cb_result));

        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxWorkTopPerformers(this Library library,
                                                                                              WorkLite work,
                                                                                              Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxWorkTopPerformers(work, profileid, cb_result));

        /// <summary>
        /// Here languagePreferences goes before the callback, matching this method's own signature.
        /// Keep each wrapper's order in line with the method it wraps when editing.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxSimilarPerformers(this Library library,
                                                                                                PerformerLite performer,
                                                                                                Sooid profileid,
                                                                                                IList<string> languagePreferences = null)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxSimilarPerformers(performer, profileid, languagePreferences, cb_result));

        /// <summary>
        /// Composer-focused wrappers take the composer as a PerformerLite. Nothing here checks that
        /// the given performer is a composer, so that decision rests with the library.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxSimilarComposers(this Library library,
                                                                                             PerformerLite performer,
                                                                                             Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxSimilarComposers(performer, profileid, cb_result));

        /// <summary>
        /// The composer top-performer, top-conductor and top-ensemble wrappers all return
        /// PerformerWithExtras. A mix-up between them still compiles, so each lambda must keep
        /// calling its own library method.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxComposerTopPerformers(this Library library,
                                                                                                  PerformerLite performer,
                                                                                                  Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxComposerTopPerformers(performer, profileid, cb_result));

        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxComposerTopConductors(this Library library,
                                                                                                   PerformerLite performer,
                                                                                                   Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxComposerTopConductors(performer, profileid, cb_result));

        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxComposerTopEnsembles(this Library library,
                                                                                                 PerformerLite performer,
                                                                                                 Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxComposerTopEnsembles(performer, profileid, cb_result));

        /// <summary>
        /// Performer new releases use AlbumWithExtras, the same element type as
        /// GetNewReleasesForYou and the album and genre new-release wrappers, so all of them
        /// produce lists of one type.
        /// </summary>
        public static Task<Result<DataList<AlbumWithExtras>>> GetOneBoxPerformerNewReleases(this Library library,
                                                                                            PerformerLite performer,
                                                                                            Sooid profileid)
            => Taskify<DataList<AlbumWithExtras>>(cb_result => library.GetOneBoxPerformerNewReleases(performer, profileid, cb_result));

        /// <summary>
        /// Band members come back as PerformerLite, not PerformerWithExtras, unlike the other
        /// performer-list calls in this performer-scoped group.
        /// </summary>
        public static Task<Result<DataList<PerformerLite>>> GetOneBoxPerformerNotableBandMembers(this Library library,
                                                                                                  PerformerLite performer,
                                                                                                  Sooid profileid)
            => Taskify<DataList<PerformerLite>>(cb_result => library.GetOneBoxPerformerNotableBandMembers(performer, profileid, cb_result));

        /// <summary>
        /// Top works are WorkLite items, while the next wrapper returns top performances as
        /// TrackLite. Both are keyed by the same performer and profile.
        /// </summary>
        public static Task<Result<DataList<WorkLite>>> GetOneBoxComposerTopWorks(this Library library,
                                                                                  PerformerLite performer,
                                                                                  Sooid profileid)
            => Taskify<DataList<WorkLite>>(cb_result => library.GetOneBoxComposerTopWorks(performer, profileid, cb_result));

        public static Task<Result<DataList<TrackLite>>> GetOneBoxComposerTopPerformances(this Library library,
                                                                                          PerformerLite performer,
                                                                                          Sooid profileid)
            => Taskify<DataList<TrackLite>>(cb_result => library.GetOneBoxComposerTopPerformances(performer, profileid, cb_result));

        public static Task<Result<OneBox_HeydayAlbums>> GetOneBoxHeydayAlbums(this Library library,
                                                                              PerformerLite performer,
                                                                              Sooid profileid)
            => Taskify<OneBox_HeydayAlbums>(cb_result => library.GetOneBoxHeydayAlbums(performer, profileid, cb_result));

        public static Task<Result<PerformerRecommendedAlbums>> GetOneBoxPerformerRecommendedAlbums(this Library library,
                                                                                                    PerformerLite performer,
                                                                                                    Sooid profileid)
            => Taskify<PerformerRecommendedAlbums>(cb_result => library.GetOneBoxPerformerRecommendedAlbums(performer, profileid, cb_result));

        /// <summary>
        /// Composer works-by-form returns a DataList of OneBox_WorksByForm, while
        /// GetOneBoxWorkMoreForm further down returns a single value of that same type.
        /// </summary>
        public static Task<Result<DataList<OneBox_WorksByForm>>> GetOneBoxComposerWorksByForm(this Library library,
                                                                                                PerformerLite performer,
                                                                                                Sooid profileid)
            => Taskify<DataList<OneBox_WorksByForm>>(cb_result => library.GetOneBoxComposerWorksByForm(performer, profileid, cb_result));

        public static Task<Result<OneBox_PerformerAlsoFrom>> GetOneBoxPerformerAlsoFrom(this Library library,
                                                                                          PerformerLite performer,
                                                                                          Sooid profileid)
            => Taskify<OneBox_PerformerAlsoFrom>(cb_result => library.GetOneBoxPerformerAlsoFrom(performer, profileid, cb_result));

        /// <summary>
        /// Performer-scoped version of GetOneBoxFeaturedCoveredPerformer. It takes the performer
        /// before the profile id and yields the same result type, so one handler can serve both.
        /// </summary>
        public static Task<Result<OneBox_FeaturedCoveredPerformer>> GetOneBoxPerformerFeaturedCoveredPerformer(this Library library,
                                                                                                                PerformerLite performer,
                                                                                                                Sooid profileid)
            => Taskify<OneBox_FeaturedCoveredPerformer>(cb_result => library.GetOneBoxPerformerFeaturedCoveredPerformer(performer, profileid, cb_result));

        public static Task<Result<OneBox_FeaturedCollaboration>> GetOneBoxPerformerFeaturedCollaboration(this Library library,
                                                                                                          PerformerLite performer,
                                                                                                          Sooid profileid)
            => Taskify<OneBox_FeaturedCollaboration>(cb_result => library.GetOneBoxPerformerFeaturedCollaboration(performer, profileid, cb_result));

        /// <summary>
        /// Forwards to the V2 library method. This class has no non-V2 performer top-tracks
        /// wrapper, so the older library method has no task form here.
        /// </summary>
        public static Task<Result<PerformerTopTracks>> GetOneBoxPerformerTopTracksV2(this Library library,
                                                                                       PerformerLite performer,
                                                                                       Sooid profileid)
            => Taskify<PerformerTopTracks>(cb_result => library.GetOneBoxPerformerTopTracksV2(performer, profileid, cb_result));

        /// <summary>
        /// Album-scoped wrappers start here, each taking an AlbumLite first and the profile id
        /// second. This one places languagePreferences before the callback and forwards null when
        /// the caller leaves it out.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxAlbumSimilarPerformers(this Library library,
                                                                                                   AlbumLite album,
                                                                                                   Sooid profileid,
                                                                                                   IList<string> languagePreferences = null)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxAlbumSimilarPerformers(album, profileid, languagePreferences, cb_result));

        /// <summary>
        /// languagePreferences follows the callback here, unlike GetOneBoxAlbumSimilarPerformers
        /// just above.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxAlbumNotableContributors(this Library library,
                                                                                                    AlbumLite album,
                                                                                                    Sooid profileid, 
                                                                                                    IList<string> languagePreferences = null)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxAlbumNotableContributors(album, profileid, cb_result, languagePreferences));

        /// <summary>
        /// albumids and expectedtitles are passed as two separate lists. Their pairing, if any, is
        /// left to the underlying method.
        /// </summary>
        public static Task<Result<IList<OpenableAlbum>>> GetOpenableAlbumsForMetadataAlbums(this Library library,
                                                                                             IList<long> albumids,
                                                                                             IList<string> expectedtitles)
            => Taskify<IList<OpenableAlbum>>(cb_result => library.GetOpenableAlbumsForMetadataAlbums(albumids, expectedtitles, cb_result));

        /// <summary>
        /// Album new releases share AlbumWithExtras with the performer and genre variants. The
        /// album given here is the only key besides the profile id.
        /// </summary>
        public static Task<Result<DataList<AlbumWithExtras>>> GetOneBoxAlbumNewReleases(this Library library,
                                                                                           AlbumLite album,
                                                                                           Sooid profileid)
            => Taskify<DataList<AlbumWithExtras>>(cb_result => library.GetOneBoxAlbumNewReleases(album, profileid, cb_result));

        /// <summary>
        /// The album one-box calls from here return single container types, except
        /// GetOneBoxAlbumRecommendedForYou and GetOneBoxMoreFromGenre, which return DataLists.
        /// </summary>
        public static Task<Result<OneBox_SimilarAlbums>> GetOneBoxSimilarAlbums(this Library library,
                                                                                 AlbumLite album,
                                                                                 Sooid profileid)
            => Taskify<OneBox_SimilarAlbums>(cb_result => library.GetOneBoxSimilarAlbums(album, profileid, cb_result));

        /// <summary>
        /// The result type AlbumMoreFromArtist has no OneBox_ prefix, unlike most neighbours. The
        /// wrapper still keeps the album, profile, callback order.
        /// </summary>
        public static Task<Result<AlbumMoreFromArtist>> GetOneBoxAlbumMoreFromArtist(this Library library,
                                                                                             AlbumLite album,
                                                                                             Sooid profileid)
            => Taskify<AlbumMoreFromArtist>(cb_result => library.GetOneBoxAlbumMoreFromArtist(album, profileid, cb_result));

        /// <summary>
        /// Recommended albums arrive as AlbumLite, not the AlbumWithExtras used by the new-release
        /// lists.
        /// </summary>
        public static Task<Result<DataList<AlbumLite>>> GetOneBoxAlbumRecommendedForYou(this Library library,
                                                                                         AlbumLite album,
                                                                                         Sooid profileid)
            => Taskify<DataList<AlbumLite>>(cb_result => library.GetOneBoxAlbumRecommendedForYou(album, profileid, cb_result));

        public static Task<Result<OneBox_MoreFromDateRange>> GetOneBoxMoreFromDateRange(this Library library,
                                                                                         AlbumLite album,
                                                                                         Sooid profileid)
            => Taskify<OneBox_MoreFromDateRange>(cb_result => library.GetOneBoxMoreFromDateRange(album, profileid, cb_result));

        public static Task<Result<OneBox_MoreFromCollaborators>> GetOneBoxAlbumMoreFromCollaborators(this Library library,
                                                                                                       AlbumLite album,
                                                                                                       Sooid profileid)
               => Taskify<OneBox_MoreFromCollaborators>(cb_result => library.GetOneBoxAlbumMoreFromCollaborators(album, profileid, cb_result));

        /// <summary>
        /// Returns a list of OneBox_MoreFromGenre items for one album, where the other more-from
        /// wrappers return a single object.
        /// </summary>
        public static Task<Result<DataList<OneBox_MoreFromGenre>>> GetOneBoxMoreFromGenre(this Library library,
                                                                                               AlbumLite album,
                                                                                               Sooid profileid)
               => Taskify<DataList<OneBox_MoreFromGenre>>(cb_result => library.GetOneBoxMoreFromGenre(album, profileid, cb_result));

        /// <summary>
        /// Takes a work and returns one OneBox_WorksByForm, the same type that the composer and
        /// genre works-by-form wrappers return inside a DataList.
        /// </summary>
        public static Task<Result<OneBox_WorksByForm>> GetOneBoxWorkMoreForm(this Library library,
                                                                             WorkLite work,
                                                                             Sooid profileid)
            => Taskify<OneBox_WorksByForm>(cb_result => library.GetOneBoxWorkMoreForm(work, profileid, cb_result));

        /// <summary>
        /// Work top tracks come back as TrackLite, the same element type as the composer top
        /// performances and genre top tracks.
        /// </summary>
        public static Task<Result<DataList<TrackLite>>> GetOneBoxWorkTopTracks(this Library library,
                                                                               WorkLite work,
                                                                               Sooid profileid)
            => Taskify<DataList<TrackLite>>(cb_result => library.GetOneBoxWorkTopTracks(work, profileid, cb_result));

        /// <summary>
        /// Genre-scoped wrappers name the genre with a plain string placed before the profile id.
        /// The string is forwarded without trimming or case changes, so any matching rules live in
        /// the library.
        /// </summary>
        public static Task<Result<DataList<PerformerLite>>> GetOneBoxGenreTopPerformers(this Library library,
                                                                                        string genre,
                                                                                        Sooid profileid)
            => Taskify<DataList<PerformerLite>>(cb_result => library.GetOneBoxGenreTopPerformers(genre, profileid, cb_result));

        public static Task<Result<DataList<AlbumLite>>> GetOneBoxGenreTopAlbums(this Library library,
                                                                                string genre,
                                                                                Sooid profileid)
            => Taskify<DataList<AlbumLite>>(cb_result => library.GetOneBoxGenreTopAlbums(genre, profileid, cb_result));

        public static Task<Result<DataList<TrackLite>>> GetOneBoxGenreTopTracks(this Library library,
                                                                                string genre,
                                                                                Sooid profileid)
            => Taskify<DataList<TrackLite>>(cb_result => library.GetOneBoxGenreTopTracks(genre, profileid, cb_result));

        public static Task<Result<DataList<WorkLite>>> GetOneBoxGenreTopWorks(this Library library,
                                                                                string genre,
                                                                                Sooid profileid)
            => Taskify<DataList<WorkLite>>(cb_result => library.GetOneBoxGenreTopWorks(genre, profileid, cb_result));

        /// <summary>
        /// Top composers come back as PerformerWithExtras, while the genre's top performers above
        /// are PerformerLite.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxGenreTopComposers(this Library library,
                                                                                        string genre,
                                                                                        Sooid profileid)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxGenreTopComposers(genre, profileid, cb_result));

        /// <summary>
        /// Genre new releases and genre recommended albums both return AlbumWithExtras lists from
        /// the same two arguments. Only the library method called differs.
        /// </summary>
        public static Task<Result<DataList<AlbumWithExtras>>> GetOneBoxGenreNewReleases(this Library library,
                                                                                         string genre,
                                                                                         Sooid profileid)
            => Taskify<DataList<AlbumWithExtras>>(cb_result => library.GetOneBoxGenreNewReleases(genre, profileid, cb_result));

        public static Task<Result<DataList<AlbumWithExtras>>> GetOneBoxGenreRecommendedAlbums(this Library library,
                                                                                              string genre,
                                                                                              Sooid profileid)
            => Taskify<DataList<AlbumWithExtras>>(cb_result => library.GetOneBoxGenreRecommendedAlbums(genre, profileid, cb_result));

        /// <summary>
        /// The only genre wrapper with languagePreferences. It goes before the callback, in the
        /// same order as GetOneBoxSimilarPerformers.
        /// </summary>
        public static Task<Result<DataList<PerformerWithExtras>>> GetOneBoxGenreRecommendedPerformers(this Library library,
                                                                                                        string genre,
                                                                                                        Sooid profileid,
                                                                                                        IList<string> languagePreferences = null)
            => Taskify<DataList<PerformerWithExtras>>(cb_result => library.GetOneBoxGenreRecommendedPerformers(genre, profileid, languagePreferences, cb_result));

        /// <summary>
        /// Genre works-by-form returns a DataList, as the composer version does.
        /// </summary>
        public static Task<Result<DataList<OneBox_WorksByForm>>> GetOneBoxGenreWorksByForm(this Library library,
                                                                                              string genre,
                                                                                              Sooid profileid)
            => Taskify<DataList<OneBox_WorksByForm>>(cb_result => library.GetOneBoxGenreWorksByForm(genre, profileid, cb_result));

        /// <summary>
        /// localtime is passed through as given. The caller decides which clock and kind to supply.
        /// </summary>
        public static Task<Result<DataList<Mix>>> GetMixes(this Library library,
                                                           Sooid profileid,
                                                           DateTime localtime,
                                                           IList<string> languagePreferences = null)
           => Taskify<DataList<Mix>>(cb_result => library.GetMixes(profileid, localtime, cb_result, languagePreferences));

        /// <summary>
        /// Returns the editorial playlists as a DataList keyed by profile. A single playlist is
        /// loaded through GetPlaylist on Playlists, and its items through the GetItems extension
        /// below.
        /// </summary>
        public static Task<Result<DataList<Playlist>>> GetZalsabexEditorialPlaylists(this Library library,
                                                                                  Sooid profileid)
           => Taskify<DataList<Playlist>>(cb_result => library.GetZalsabexEditorialPlaylists(profileid, cb_result));

        /// <summary>
        /// languagePreferences comes after the callback here, as in GetMixes. The Mix this yields
        /// can be passed to the GetItems(Mix) extension to load its items.
        /// </summary>
        public static Task<Result<Mix>> GetMix(this Library library,
                                               Sooid mixid,
                                               IList<string> languagePreferences = null)
          => Taskify<Mix>(cb_result => library.GetMix(mixid, cb_result, languagePreferences));

        /// <summary>
        /// Builds the link from the core module's API and the bare id. Callers therefore pass only
        /// a Sooid, and every playlist fetched this way resolves against that module.
        /// </summary>
        public static Task<Result<Playlist>> GetPlaylist(this Playlists playlists, Sooid playlistid) =>
            Taskify<Playlist>(cb_result => playlists.GetPlaylist(new PlaylistLink(Broker.Modules.Core.Api, playlistid), cb_result));

        /// <summary>
        /// The folder browser top level is keyed by profile only. Individual folders are loaded
        /// through the GetFolder overloads that follow.
        /// </summary>
        public static Task<Result<FolderBrowserToplevel>> GetFolderBrowserToplevel(this Library library,
                                                                                    Sooid profileid)
           => Taskify<FolderBrowserToplevel>(cb_result => library.GetFolderBrowserToplevel(profileid, cb_result));

        /// <summary>
        /// One of three GetFolder overloads. This one addresses a folder by location Guid and
        /// relative path. The path string is forwarded as given, so separators and an empty path
        /// are interpreted by the library.
        /// </summary>
        public static Task<Result<Folder>> GetFolder(this Library library,
                                                      System.Guid locationid, string relativepath)
           => Taskify<Folder>(cb_result => library.GetFolder(locationid, relativepath, cb_result));

        /// <summary>
        /// Extension on Mix rather than Library. It shares the name GetItems with the Playlist
        /// overload below, and the receiver type chooses between them.
        /// </summary>
        public static Task<Result<DataList<MixItem>>> GetItems(this Mix mix) =>
            Taskify<DataList<MixItem>>(cb_result => mix.GetItems(cb_result));

        /// <summary>
        /// Playlist items come back as a Query, whereas mix items above come back as a DataList, so
        /// the two results need different handling.
        /// </summary>
        public static Task<Result<Query<PlaylistItem>>> GetItems(this Playlist playlist) =>
            Taskify<Query<PlaylistItem>>(cb_result => playlist.GetItems(cb_result));

        /// <summary>
        /// Search and autocomplete each take a single parameters object and forward it to the
        /// library method of the same name.
        /// </summary>
        public static Task<Result<UnifiedSearchResults>> UnifiedSearch(this Library library,
                                                                        SearchParameters p)
           => Taskify<UnifiedSearchResults>(cb_result => library.UnifiedSearch(p, cb_result));

        public static Task<Result<UnifiedAutocompleteSearchResults>> UnifiedAutocomplete(this Library library,
                                                                                          AutocompleteParameters p)
           => Taskify<UnifiedAutocompleteSearchResults>(cb_result => library.UnifiedAutocomplete(p, cb_result));

        /// <summary>
        /// The browse wrappers take a full Profile rather than a profile id, then the subject and a
        /// spec. BrowsePerformerShows is the only one without a spec object.
        /// </summary>
        public static Task<Result<PerformerAlbumsBrowser>> BrowsePerformerAlbums(this Library library,
                                                                                  Profile profile,
                                                                                  PerformerLite performer,
                                                                                  AlbumBrowserSpec spec)
           => Taskify<PerformerAlbumsBrowser>(cb_result => library.BrowsePerformerAlbums(profile, performer, spec, cb_result));

        public static Task<Result<PerformerShowsBrowser>> BrowsePerformerShows(this Library library,
                                                                               Profile profile,
                                                                               PerformerLite performer)
           => Taskify<PerformerShowsBrowser>(cb_result => library.BrowsePerformerShows(profile, performer, cb_result));

        public static Task<Result<PerformerTracksBrowser>> BrowsePerformerTracks(this Library library,
                                                                                  Profile profile,
                                                                                  PerformerLite performer,
                                                                                  TrackBrowserSpec spec)
           => Taskify<PerformerTracksBrowser>(cb_result => library.BrowsePerformerTracks(profile, performer, spec, cb_result));

        public static Task<Result<PerformerWorksBrowser>> BrowsePerformerWorks(this Library library,
                                                                                Profile profile,
                                                                                PerformerLite performer,
                                                                                WorkBrowserSpec spec)
           => Taskify<PerformerWorksBrowser>(cb_result => library.BrowsePerformerWorks(profile, performer, spec, cb_result));

        /// <summary>
        /// Work browsers reuse AlbumBrowserSpec and TrackBrowserSpec from the performer browsers,
        /// so a spec built for one type compiles when passed to the other.
        /// </summary>
        public static Task<Result<WorkAlbumsBrowser>> BrowseWorkAlbums(this Library library,
                                                                       Profile profile,
                                                                       WorkLite work,
                                                                       AlbumBrowserSpec spec)
           => Taskify<WorkAlbumsBrowser>(cb_result => library.BrowseWorkAlbums(profile, work, spec, cb_result));

        public static Task<Result<WorkTracksBrowser>> BrowseWorkTracks(this Library library,
                                                                        Profile profile,
                                                                        WorkLite work,
                                                                        TrackBrowserSpec spec)
           => Taskify<WorkTracksBrowser>(cb_result => library.BrowseWorkTracks(profile, work, spec, cb_result));

        /// <summary>
        /// The Lite lookups take a numeric long id, not a Sooid. Mixing the two id kinds is a
        /// compile-time type error.
        /// </summary>
        public static Task<Result<PerformerLite>> GetPerformerLite(this Library library, long performerid) =>
            Taskify<PerformerLite>(cb_result => library.GetPerformerLite(performerid, cb_result));

        public static Task<Result<WorkLite>> GetWorkLite(this Library library, long workid) =>
            Taskify<WorkLite>(cb_result => library.GetWorkLite(workid, cb_result));

        public static Task<Result<AlbumLite>> GetAlbumLite(this Library library, long albumid) =>
            Taskify<AlbumLite>(cb_result => library.GetAlbumLite(albumid, cb_result));

        public static Task<Result<TrackLite>> GetTrackLite(this Library library, long trackid) =>
            Taskify<TrackLite>(cb_result => library.GetTrackLite(trackid, cb_result));

        /// <summary>
        /// The plural lookups take an IEnumerable and return an IList. The enumerable is handed
        /// over as is, so a lazy sequence is evaluated by the library whenever it reads it.
        /// </summary>
        public static Task<Result<IList<TrackLite>>> GetTrackLites(this Library library, IEnumerable<long> trackids) =>
            Taskify<IList<TrackLite>>(cb_result => library.GetTrackLites(trackids, cb_result));

        /// <summary>
        /// Takes the parameters object before the genre name, the reverse of the genre-scoped
        /// one-box wrappers, which put the genre first.
        /// </summary>
        public static Task<Result<Genre>> GetGenre(this Library library,
                                                   GetGenreParameters ps,
                                                   string genre) =>
            Taskify<Genre>(cb_result => library.GetGenre(ps, genre, cb_result));

        public static Task<Result<IList<GenreLite>>> GetGenreLites(this Library library, IEnumerable<string> genres) =>
            Taskify<IList<GenreLite>>(cb_result => library.GetGenreLites(genres, cb_result));

        /// <summary>
        /// Resolves the folder for a track. The GetFolder overload is chosen at compile time by the
        /// argument's declared type, TrackBase here and AlbumBase in the next one.
        /// </summary>
        public static Task<Result<Folder>> GetFolder(this Library library, TrackBase track) =>
            Taskify<Folder>(cb_result => library.GetFolder(track, cb_result));

        public static Task<Result<Folder>> GetFolder(this Library library, AlbumBase album) =>
            Taskify<Folder>(cb_result => library.GetFolder(album, cb_result));

        /// <summary>
        /// count is nullable and forwarded as is. Null is left to the radio service to interpret.
        /// </summary>
        public static Task<Result<DataList<Channel>>> BrowseChannels(this Api.Radio radio,
                                                                      Sooid profileid,
                                                                      RadioBrowseCriteria criteria,
                                                                      int? count) =>
            Taskify<DataList<Channel>>(cb_result => radio.BrowseChannels(profileid, criteria, count, cb_result));

        /// <summary>
        /// ChannelQuery returns a Query, while BrowseChannels above returns a DataList with an
        /// optional count.
        /// </summary>
        public static Task<Result<Query<Channel>>> ChannelQuery(this Api.Radio radio,
                                                                Sooid profileid,
                                                                ChannelQueryCriteria criteria) =>
            Taskify<Query<Channel>>(cb_result => radio.ChannelQuery(profileid, criteria, cb_result));

        /// <summary>
        /// mode is a free string passed straight through. No set of valid values is checked here.
        /// </summary>
        public static Task<Result<DataList<RecentItem>>> GetRecents(this Library library,
                                                                    Profile profile,
                                                                    string mode) =>
            Taskify<DataList<RecentItem>>(cb_result => library.GetRecents(profile, mode, cb_result));

        /// <summary>
        /// period is likewise an unchecked string forwarded to the library.
        /// </summary>
        public static Task<Result<ProfileStats>> GetProfileStats(this Library library,
                                                                 Profile profile,
                                                                 string period) =>
            Taskify<ProfileStats>(cb_result => library.GetProfileStats(profile, period, cb_result));

        /// <summary>
        /// nowtime is forwarded as given, so the caller chooses the clock and DateTime kind, as
        /// with GetMixes.
        /// </summary>
        public static Task<Result<ProfileListening>> GetProfileListening(this Library library,
                                                                         Profile profile,
                                                                         DateTime nowtime) =>
            Taskify<ProfileListening>(cb_result => library.GetProfileListening(profile, nowtime, cb_result));

        /// <summary>
        /// Each query wrapper has a QueryInfo partner that takes the same profile id and criteria
        /// type, so one criteria object can be sent to both calls.
        /// </summary>
        public static Task<Result<Query<AlbumLite>>> AlbumQuery(this Library library,
                                                                Sooid profileid,
                                                                AlbumQueryCriteria criteria) =>
            Taskify<Query<AlbumLite>>(cb_result => library.AlbumQuery(profileid, criteria, cb_result));

        public static Task<Result<AlbumQueryInfo>> GetAlbumQueryInfo(this Library library,
                                                                     Sooid profileid,
                                                                     AlbumQueryCriteria criteria) =>
            Taskify<AlbumQueryInfo>(cb_result => library.GetAlbumQueryInfo(profileid, criteria, cb_result));

        public static Task<Result<Query<TrackLite>>> TrackQuery(this Library library,
                                                                Sooid profileid,
                                                                TrackQueryCriteria criteria) =>
            Taskify<Query<TrackLite>>(cb_result => library.TrackQuery(profileid, criteria, cb_result));

        public static Task<Result<TrackQueryInfo>> GetTrackQueryInfo(this Library library,
                                                                        Sooid profileid,
                                                                        TrackQueryCriteria criteria) =>
            Taskify<TrackQueryInfo>(cb_result => library.GetTrackQueryInfo(profileid, criteria, cb_result));

        public static Task<Result<PerformerQueryInfo>> GetPerformerQueryInfo(this Library library,
                                                                        Sooid profileid,
                                                                        PerformerQueryCriteria criteria) =>
            Taskify<PerformerQueryInfo>(cb_result => library.GetPerformerQueryInfo(profileid, criteria, cb_result));

        public static Task<Result<Query<WorkLite>>> WorkQuery(this Library library,
                                                              Sooid profileid,
                                                              WorkQueryCriteria criteria) =>
            Taskify<Query<WorkLite>>(cb_result => library.WorkQuery(profileid, criteria, cb_result));

        public static Task<Result<WorkQueryInfo>> GetWorkQueryInfo(this Library library,
                                                                   Sooid profileid,
                                                                   WorkQueryCriteria criteria) =>
            Taskify<WorkQueryInfo>(cb_result => library.GetWorkQueryInfo(profileid, criteria, cb_result));

        public static Task<Result<Query<PerformerLite>>> PerformerQuery(this Library library,
                                                                        Sooid profileid,
                                                                        PerformerQueryCriteria criteria) =>
            Taskify<Query<PerformerLite>>(cb_result => library.PerformerQuery(profileid, criteria, cb_result));

        /// <summary>
        /// Folder items need the parent Folder between the profile id and the criteria. A Folder
        /// returned by one of the GetFolder wrappers fits this argument.
        /// </summary>
        public static Task<Result<Query<FolderItem>>> FolderItemQuery(this Library library,
                                                                        Sooid profileid,
                                                                        Folder parentfolder,
                                                                        FolderItemQueryCriteria criteria) =>
            Taskify<Query<FolderItem>>(cb_result => library.FolderItemQuery(profileid, parentfolder, criteria, cb_result));

        /// <summary>
        /// Uses the same GetGenreParameters type as GetGenre, taking it alone with no genre name.
        /// </summary>
        public static Task<Result<ToplevelGenres>> GetToplevelGenres(this Library library,
                                                                     GetGenreParameters ps) =>
            Taskify<ToplevelGenres>(cb_result => library.GetToplevelGenres(ps, cb_result));

        /// <summary>
        /// Radio lookups by id take no profile id, unlike the radio browse and query calls.
        /// </summary>
        public static Task<Result<Channel>> GetChannel(this Api.Radio radio, Sooid channelid) =>
            Taskify<Channel>(cb_result => radio.GetChannel(channelid, cb_result));

        public static Task<Result<RadioCategory>> GetCategory(this Api.Radio radio, Sooid categoryid) =>
            Taskify<RadioCategory>(cb_result => radio.GetCategory(categoryid, cb_result));

        public static Task<Result<DataList<RadioCategory>>> BrowseCategories(this Api.Radio radio,
                                                                              Sooid profileid,
                                                                              RadioBrowseCriteria criteria) =>
            Taskify<DataList<RadioCategory>>(cb_result => radio.BrowseCategories(profileid, criteria, cb_result));

        /// <summary>
        /// Languages come back as plain strings in a DataList. They are browsed with the same
        /// criteria type as channels and categories.
        /// </summary>
        public static Task<Result<DataList<string>>> BrowseLanguages(this Api.Radio radio,
                                                                     Sooid profileid,
                                                                     RadioBrowseCriteria criteria) =>
            Taskify<DataList<string>>(cb_result => radio.BrowseLanguages(profileid, criteria, cb_result));

        /// <summary>
        /// Takes any TrackBase, the same argument type as the track GetFolder overload, and
        /// forwards it with the callback.
        /// </summary>
        public static Task<Result<Lyrics>> GetLyrics(this Library library, TrackBase track)
            => Taskify<Lyrics>(cb_result => library.GetLyrics(track, cb_result));

        /// <summary>
        /// Named for description text but forwards to GetLocalizedEntityText. roonid is nullable
        /// and passed through, with selfid and blobtype alongside it.
        /// </summary>
        public static Task<Result<LocalizedDescriptionContainer>> GetLocalizedDescriptionText(this Library library,
                                                                                               Sooid? roonid,
                                                                                               long selfid,
                                                                                               string blobtype,
                                                                                               IList<string> sources)
            => Taskify<LocalizedDescriptionContainer>(cb_result => library.GetLocalizedEntityText(roonid, selfid, blobtype, sources, cb_result));

        /// <summary>
        /// Extends IStorageBackend rather than Library, so it needs the storage layer and not a
        /// library instance. The filekeys enumerable is handed on unenumerated.
        /// </summary>
        public static Task<Result<IList<MediaFile>>> GetMediaFiles(this IStorageBackend storagebackend, IEnumerable<Sooid> filekeys) =>
            Taskify<IList<MediaFile>>(cb_result => storagebackend.GetMediaFiles(filekeys, cb_result));
    }
}
