/*
 * Gives code inside the library proxy one-line accessors, each returning one of the proxy's
 * backing fields exactly as stored: nine int counters, a long run of bool flags, and one
 * DataList<string>. Each accessor is an instance method of the nested BackingFieldReaders type and
 * takes the proxy as an explicit argument, so one reader object can serve any proxy instance.
 * Because the reader type is nested in the proxy class, C# lets it reach those fields whatever
 * their access level. Nothing here writes, validates, locks or calls out. Each read returns the
 * field's value at that moment, or the type's default if the field was never assigned.
 */
namespace Eldelin.Broker.Api {
    public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Broker.RemotingThread>, Library, Broker.Remoting.IReferenceTypeProxy
    {
        private sealed partial class BackingFieldReaders {
            /// <summary>
            /// This reader and the eight after it return int fields with no range check, so zero or
            /// a negative value comes back exactly as stored. A counter field that was never
            /// assigned reads as 0.
            /// </summary>
            internal int ReadTracksWithLyrics(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_trackswithlyrics;
            internal int ReadAlbumsWithReview(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_albumswithreview;
            /// <summary>
            /// Main performers and performers with a biography are two separate fields read by
            /// separate methods. This code does not require one to be at most the other, so a
            /// caller comparing them gets whatever the two fields hold.
            /// </summary>
            internal int ReadMainPerformersWithBiography(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_mainperformerswithbiography;
            internal int ReadPerformersWithBiography(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_performerswithbiography;
            /// <summary>
            /// The identified, failed-to-identify and awaiting-identification counts are three
            /// independent fields, and nothing here keeps them adding up to any total. For example,
            /// fields holding 120, 3 and 0 give a caller who sums the three readers 123, which is
            /// only the total of the values read.
            /// </summary>
            internal int ReadTracksIdentified(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_tracksidentified;
            internal int ReadTracksFailedToIdentify(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_tracksfailedtoidentify;
            /// <summary>
            /// Each of these readers reads its field on its own, so calling the three
            /// identification readers one after another is not an atomic snapshot. Another write to
            /// the proxy between calls can leave the three values from different moments.
            /// </summary>
            internal int ReadTracksAwaitingIdentification(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_tracksawaitingidentification;
            /// <summary>
            /// The analysed and awaiting-analysis counts follow the same pattern as the
            /// identification counts. They are two unrelated int fields with no shared total
            /// enforced here.
            /// </summary>
            internal int ReadTracksAnalyzed(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_tracksanalyzed;
            internal int ReadTracksAwaitingAnalysis(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_tracksawaitinganalysis;
            /// <summary>
            /// The int counters end here and the bool flags begin. A bool field that was never
            /// assigned reads as false, so these methods cannot tell a flag that was never set from
            /// one set to false.
            /// </summary>
            internal bool ReadSupportsDumpToExcel2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsdumptoexcel2;
            internal bool ReadSupportsGlobalBans(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsglobalbans;
            internal bool ReadSupportsListenLater(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportslistenlater;
            internal bool ReadSupportsFileSearch(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsfilesearch;
            internal bool ReadSupportsLayeredGenres(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportslayeredgenres;
            /// <summary>
            /// The readers whose names start with Is follow exactly the same pattern as the
            /// Supports ones. The prefix changes nothing in how the value is read.
            /// </summary>
            internal bool ReadIsSettingsSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_issettingssupported;
            internal bool ReadIsSkippedFilesSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isskippedfilessupported;
            internal bool ReadSupportsSetMainImage(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportssetmainimage;
            /// <summary>
            /// The plain and V2 recents flags are separate fields with separate readers. This code
            /// does not tie them together, so true for V2 and false for the plain flag is returned
            /// as is.
            /// </summary>
            internal bool ReadSupportsGetRecents(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetrecents;
            internal bool ReadSupportsGetRecentsV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetrecentsv2;
            /// <summary>
            /// The listening and stats flags for the profile are independent fields. Checking one
            /// says nothing about the other.
            /// </summary>
            internal bool ReadSupportsGetProfileListening(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetprofilelistening;
            internal bool ReadSupportsGetProfileStats(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetprofilestats;
            /// <summary>
            /// This is the only reader that does not return a bool or int. It hands back the
            /// DataList&lt;string&gt; the field itself holds rather than building a list, so the
            /// result is whatever that field currently refers to. If DataList is a reference type
            /// and the field was never assigned, the result is null.
            /// </summary>
            internal Broker.Api.DataList<string> ReadTopLevelGenreNames(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_toplevelgenrenames;
            internal bool ReadSupportsAddRecentSearch(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsaddrecentsearch;
            internal bool ReadIsFolderBrowserSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isfolderbrowsersupported;
            /// <summary>
            /// The plain and localized flags for new releases are two fields. A caller that wants
            /// the localized behaviour has to read the localized reader itself, because this one
            /// reads only its own field.
            /// </summary>
            internal bool ReadSupportsGetNewReleasesForYou(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyou;
            internal bool ReadSupportsGetNewReleasesForYouLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyoulocalized;
            /// <summary>
            /// The run of Onebox flags starts here, one reader per field, with no lookup table or
            /// reflection tying names to fields. Adding a flag means adding its field and a reader
            /// in this same shape.
            /// </summary>
            internal bool ReadSupportsOneboxFeaturedCoveredPerformer(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcoveredperformer;
            internal bool ReadSupportsOneboxFeaturedCollaboration(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcollaboration;
            internal bool ReadSupportsOneboxGenresForYou(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenresforyou;
            internal bool ReadSupportsOneboxTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxtopperformers;
            internal bool ReadSupportsOneboxFeaturedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedperformers;
            internal bool ReadSupportsOneboxRecommendedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxrecommendedperformers;
            /// <summary>
            /// The Heyday albums flag and its localized companion on the next line read different
            /// fields, like the other plain and localized pairs in this list.
            /// </summary>
            internal bool ReadSupportsOneboxHeydayAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbums;
            internal bool ReadSupportsOneboxHeydayAlbumsLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbumslocalized;
            internal bool ReadSupportsOneboxSimilarPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarperformers;
            internal bool ReadSupportsOneboxSimilarComposers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarcomposers;
            internal bool ReadSupportsOneboxAlbumSimilarPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumsimilarperformers;
            internal bool ReadSupportsOneboxPerformerNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformernewreleases;
            internal bool ReadSupportsOneboxPerformerRecommendedAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerrecommendedalbums;
            /// <summary>
            /// The composer flags for top performers, conductors, ensembles, works, performances
            /// and works by form are six separate fields. Any mix of true and false among them is
            /// returned unchanged.
            /// </summary>
            internal bool ReadSupportsOneboxComposerTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformers;
            internal bool ReadSupportsOneboxComposerTopConductors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopconductors;
            internal bool ReadSupportsOneboxComposerTopEnsembles(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopensembles;
            internal bool ReadSupportsOneboxComposerTopWorks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopworks;
            internal bool ReadSupportsOneboxComposerTopPerformances(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformances;
            internal bool ReadSupportsOneboxComposerWorksByForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxcomposerworksbyform;
            /// <summary>
            /// The performer also-from flag is another plain and localized pair. Each of the two
            /// reads only its own field.
            /// </summary>
            internal bool ReadSupportsOneboxPerformerAlsoFrom(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofrom;
            internal bool ReadSupportsOneboxPerformerAlsoFromLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofromlocalized;
            internal bool ReadSupportsOneboxPerformerFeaturedCoveredPerformer(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcoveredperformer;
            internal bool ReadSupportsOneboxPerformerFeaturedCollaboration(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcollaboration;
            internal bool ReadSupportsOneboxPerformerNotableBandMembers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformernotablebandmembers;
            /// <summary>
            /// The plain and V2 top-tracks flags for performers are read independently, the same as
            /// the recents pair.
            /// </summary>
            internal bool ReadSupportsOneboxPerformerTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracks;
            internal bool ReadSupportsOneboxPerformerTopTracksV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracksv2;
            internal bool ReadSupportsOneboxSimilarAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxsimilaralbums;
            internal bool ReadSupportsOneboxTimelineAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxtimelinealbums;
            internal bool ReadSupportsOneboxAlbumMoreFromArtist(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromartist;
            internal bool ReadSupportsOneboxMoreFromDateRange(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromdaterange;
            internal bool ReadSupportsOneboxAlbumNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnewreleases;
            /// <summary>
            /// The album flags here sit next to the more-from-date-range and more-from-genre flags,
            /// but each reads its own field. Their order in this list has no effect on what any
            /// reader returns.
            /// </summary>
            internal bool ReadSupportsOneboxAlbumMoreFromCollaborators(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromcollaborators;
            internal bool ReadSupportsOneboxMoreFromGenre(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromgenre;
            internal bool ReadSupportsOneboxAlbumNotableContributors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnotablecontributors;
            internal bool ReadSupportsOneboxAlbumRecommendedForYou(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxalbumrecommendedforyou;
            /// <summary>
            /// The flags for works (top conductors, ensembles, performers and tracks, and more of
            /// the same form) form one group of five independent fields.
            /// </summary>
            internal bool ReadSupportsOneboxWorkTopConductors(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopconductors;
            internal bool ReadSupportsOneboxWorkTopEnsembles(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopensembles;
            internal bool ReadSupportsOneboxWorkTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktopperformers;
            internal bool ReadSupportsOneboxWorkMoreForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworkmoreform;
            internal bool ReadSupportsOneboxWorkTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxworktoptracks;
            /// <summary>
            /// The genre flags run from top performers through works by form. The localized
            /// new-releases flag is again a field separate from the plain one.
            /// </summary>
            internal bool ReadSupportsOneboxGenreTopPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopperformers;
            internal bool ReadSupportsOneboxGenreTopAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopalbums;
            internal bool ReadSupportsOneboxGenreTopTracks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretoptracks;
            internal bool ReadSupportsOneboxGenreTopWorks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopworks;
            internal bool ReadSupportsOneboxGenreTopComposers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopcomposers;
            /// <summary>
            /// A caller choosing between the plain and localized genre new-releases flags must read
            /// both readers, because each returns just its own field.
            /// </summary>
            internal bool ReadSupportsOneboxGenreNewReleases(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleases;
            internal bool ReadSupportsOneboxGenreNewReleasesLocalized(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleaseslocalized;
            internal bool ReadSupportsOneboxGenreRecommendedAlbums(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedalbums;
            internal bool ReadSupportsOneboxGenreRecommendedPerformers(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedperformers;
            internal bool ReadSupportsOneboxGenreWorksByForm(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsoneboxgenreworksbyform;
            /// <summary>
            /// The readers after the Onebox group cover mixes, daily picks, editorial playlists,
            /// edit info, mappings and history. They are still plain bool field reads.
            /// </summary>
            internal bool ReadSupportsMixes(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsmixes;
            internal bool ReadSupportsDailyPicks(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsdailypicks;
            /// <summary>
            /// The field this reader returns does not share the middle of the method's name, so a
            /// search by the method's name will not find the field. Keep the two in step by hand
            /// when renaming either one.
            /// </summary>
            internal bool ReadSupportsZalsabexEditorialPlaylists(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsrooneditorialplaylists;
            /// <summary>
            /// The V2 edit-info flags for albums and performers are separate fields. This code does
            /// not tie either one to any non-V2 flag.
            /// </summary>
            internal bool ReadSupportsGetAlbumEditInfoV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetalbumeditinfov2;
            internal bool ReadSupportsGetPerformerEditInfoV2(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsgetperformereditinfov2;
            /// <summary>
            /// Genre, performer and work mapping support are three independent flags, each returned
            /// as stored.
            /// </summary>
            internal bool ReadIsGenreMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isgenremappingsupported;
            internal bool ReadIsPerformerMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isperformermappingsupported;
            internal bool ReadIsWorkMappingSupported(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_isworkmappingsupported;
            /// <summary>
            /// Callers reach each reader by name, so new readers can be added anywhere in this type
            /// without changing what the existing ones return.
            /// </summary>
            internal bool ReadSupportsVirtualHistoryQuery(Eldelin_Broker_Api_Library_Proxy self) => self._backing__Eldelin_Broker_Api_Library_supportsvirtualhistoryquery;
        }
    }
}
