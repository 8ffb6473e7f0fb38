/*
 * Gives code inside Eldelin_Broker_Api_Library_Proxy direct readers for its boolean capability
 * flags. Each method of the nested BackingFieldReaders takes a proxy instance and returns one of
 * that proxy's private backing fields unchanged. Because the nested class is private, only the
 * enclosing proxy can reach these readers, and because it is nested it can read the proxy's
 * private fields through the self parameter. The readers take no lock and do not go through
 * RemotingThread, so they return whatever the field holds at the moment of the call, and callers
 * decide how setting and reading are ordered. This part of BackingFieldReaders declares no fields,
 * so its methods depend only on the proxy they are passed.
 */
using System;

using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;


/// <summary>
/// Library proxy Class
/// </summary>
public partial class Eldelin_Broker_Api_Library_Proxy 
    : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>
        , IReferenceTypeProxy
        , Library {

    [Serializable]
    private sealed partial class BackingFieldReaders {
        /// <summary>
        /// Reads the flag from self rather than from this, so one reader object can serve any proxy
        /// instance. A null self throws NullReferenceException at the field access. Nothing is
        /// defaulted or converted: a field that was never assigned reads as false, the default for
        /// bool.
        /// </summary>
        internal bool GetSupportsGetNewReleasesForYouLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyoulocalized;
        /// <summary>
        /// The readers from here through GetSupportsOneboxGenreWorksByForm all have this one-field
        /// shape. The field name is the reader's name without the Get prefix, lower-cased, after
        /// _backing__Eldelin_Broker_Api_Library_. Adding a flag means adding that backing field on
        /// the proxy and a matching line here.
        /// </summary>
        internal bool GetSupportsOneboxFeaturedCoveredPerformer(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcoveredperformer;
        internal bool GetSupportsOneboxFeaturedCollaboration(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcollaboration;
        /// <summary>
        /// Reads a single field only. It is not combined with the other genre or "for you" flags,
        /// so each capability is reported independently.
        /// </summary>
        internal bool GetSupportsOneboxGenresForYou(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenresforyou;
        internal bool GetSupportsOneboxTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxtopperformers;
        internal bool GetSupportsOneboxFeaturedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedperformers;
        internal bool GetSupportsOneboxRecommendedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxrecommendedperformers;
        internal bool GetSupportsOneboxHeydayAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbums;
        /// <summary>
        /// The Localized flag has its own field, separate from the one read by
        /// GetSupportsOneboxHeydayAlbums. The two values can differ, and neither reader says
        /// anything about the other.
        /// </summary>
        internal bool GetSupportsOneboxHeydayAlbumsLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbumslocalized;
        internal bool GetSupportsOneboxSimilarPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarperformers;
        internal bool GetSupportsOneboxSimilarComposers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarcomposers;
        internal bool GetSupportsOneboxAlbumSimilarPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumsimilarperformers;
        /// <summary>
        /// The performer readers start here. They sit beside similarly named flags such as
        /// GetSupportsOneboxPerformerFeaturedCollaboration and
        /// GetSupportsOneboxFeaturedCollaboration, which read different fields. Check the full name
        /// before reusing one.
        /// </summary>
        internal bool GetSupportsOneboxPerformerNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformernewreleases;
        internal bool GetSupportsOneboxPerformerRecommendedAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerrecommendedalbums;
        /// <summary>
        /// The composer readers in this run each read their own field, so support for top
        /// performers says nothing about top conductors, ensembles, works or performances.
        /// </summary>
        internal bool GetSupportsOneboxComposerTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformers;
        internal bool GetSupportsOneboxComposerTopConductors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopconductors;
        internal bool GetSupportsOneboxComposerTopEnsembles(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopensembles;
        internal bool GetSupportsOneboxComposerTopWorks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopworks;
        internal bool GetSupportsOneboxComposerTopPerformances(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformances;
        internal bool GetSupportsOneboxComposerWorksByForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposerworksbyform;
        internal bool GetSupportsOneboxPerformerAlsoFrom(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofrom;
        /// <summary>
        /// Same pairing as the heyday albums flags. The Localized reader and the reader above it
        /// read two different fields.
        /// </summary>
        internal bool GetSupportsOneboxPerformerAlsoFromLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofromlocalized;
        internal bool GetSupportsOneboxPerformerFeaturedCoveredPerformer(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcoveredperformer;
        internal bool GetSupportsOneboxPerformerFeaturedCollaboration(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcollaboration;
        internal bool GetSupportsOneboxPerformerNotableBandMembers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformernotablebandmembers;
        internal bool GetSupportsOneboxPerformerTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracks;
        /// <summary>
        /// The V2 flag is stored apart from the one read by GetSupportsOneboxPerformerTopTracks. A
        /// proxy may report one version, both or neither.
        /// </summary>
        internal bool GetSupportsOneboxPerformerTopTracksV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracksv2;
        internal bool GetSupportsOneboxSimilarAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilaralbums;
        internal bool GetSupportsOneboxTimelineAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxtimelinealbums;
        /// <summary>
        /// The album readers start here. The date-range and genre readers among them carry no Album
        /// word in their names but use the same field pattern.
        /// </summary>
        internal bool GetSupportsOneboxAlbumMoreFromArtist(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromartist;
        internal bool GetSupportsOneboxMoreFromDateRange(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromdaterange;
        internal bool GetSupportsOneboxAlbumNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnewreleases;
        internal bool GetSupportsOneboxAlbumMoreFromCollaborators(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromcollaborators;
        internal bool GetSupportsOneboxMoreFromGenre(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromgenre;
        internal bool GetSupportsOneboxAlbumNotableContributors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnotablecontributors;
        internal bool GetSupportsOneboxAlbumRecommendedForYou(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumrecommendedforyou;
        /// <summary>
        /// The work readers start here. As with the composer and genre groups, there is one field
        /// per kind of list.
        /// </summary>
        internal bool GetSupportsOneboxWorkTopConductors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopconductors;
        internal bool GetSupportsOneboxWorkTopEnsembles(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopensembles;
        internal bool GetSupportsOneboxWorkTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopperformers;
        internal bool GetSupportsOneboxWorkMoreForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworkmoreform;
        internal bool GetSupportsOneboxWorkTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktoptracks;
        /// <summary>
        /// The genre readers start here and run to GetSupportsOneboxGenreWorksByForm, the last of
        /// the Onebox flags.
        /// </summary>
        internal bool GetSupportsOneboxGenreTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopperformers;
        internal bool GetSupportsOneboxGenreTopAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopalbums;
        internal bool GetSupportsOneboxGenreTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretoptracks;
        internal bool GetSupportsOneboxGenreTopWorks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopworks;
        internal bool GetSupportsOneboxGenreTopComposers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopcomposers;
        internal bool GetSupportsOneboxGenreNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleases;
        /// <summary>
        /// The Localized genre new-releases flag is separate from the plain one read by
        /// GetSupportsOneboxGenreNewReleases.
        /// </summary>
        internal bool GetSupportsOneboxGenreNewReleasesLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleaseslocalized;
        internal bool GetSupportsOneboxGenreRecommendedAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedalbums;
        internal bool GetSupportsOneboxGenreRecommendedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedperformers;
        internal bool GetSupportsOneboxGenreWorksByForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenreworksbyform;
        /// <summary>
        /// From here on the readers leave the Onebox naming but keep the same lower-cased field
        /// pattern.
        /// </summary>
        internal bool GetSupportsMixes(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsmixes;
        internal bool GetSupportsDailyPicks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsdailypicks;
        /// <summary>
        /// This reader's name and its field name do not match: the field ends in
        /// supportsrooneditorialplaylists. Searching for the method's suffix will not find the
        /// field, and renaming either side means editing this line.
        /// </summary>
        internal bool GetSupportsZalsabexEditorialPlaylists(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsrooneditorialplaylists;
        /// <summary>
        /// The V2 edit-info flags for albums and performers are two fields. Neither reader checks
        /// the other.
        /// </summary>
        internal bool GetSupportsGetAlbumEditInfoV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetalbumeditinfov2;
        internal bool GetSupportsGetPerformerEditInfoV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetperformereditinfov2;
        /// <summary>
        /// The mapping readers use an Is...Supported name. The field name keeps that same word
        /// order in lower case rather than starting with supports.
        /// </summary>
        internal bool GetIsGenreMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isgenremappingsupported;
        internal bool GetIsPerformerMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isperformermappingsupported;
        internal bool GetIsWorkMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isworkmappingsupported;
        /// <summary>
        /// Last reader in this part. Like the others, it has no side effects and can be called any
        /// number of times with the same proxy.
        /// </summary>
        internal bool GetSupportsVirtualHistoryQuery(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsvirtualhistoryquery;
    }
}
