/*
 * Declares the album model used by browsers and clients. AlbumBrowserFilterInfo gives yes/no
 * counts and per-value histograms for the browsing facets. AlbumBrowserItem pairs an AlbumLite
 * with its sources. Album combines AlbumLite, AlbumBase, FavoriteLite and ListenLaterLite with
 * full metadata, tracks, credits, related albums and further queries. AlbumFormat summarizes the
 * audio format.
 */
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
    public enum AlbumDatePreference
    {
        OriginalReleaseDate = 0,
        ReleaseDate = 1,
        AcquiredDate = 2,

        /// <summary>
        /// Default is an alias of OriginalReleaseDate with value 0, so the two compare equal,
        /// default(AlbumDatePreference) is both, and ToString on that value may yield either name.
        /// </summary>
        Default = OriginalReleaseDate
    }

    /// <summary>
    /// Apart from the single IsInLibrary flag, each count pair and histogram here matches by name a
    /// Require/Exclude pair in AlbumBrowserFilter. Genres come both as plain strings and as
    /// GenreLite objects, while the filter's genre lists take GenreLite.
    /// </summary>
    [ByRef]
    public interface AlbumBrowserFilterInfo
    {
        bool IsInLibrary { get; }

        int IsInLibraryCount { get; }
        int IsNotInLibraryCount { get; }

        int IsPlayedCount { get; }

        int IsNotPlayedCount { get; }

        int IsFavoriteCount { get; }
        int IsNotFavoriteCount { get; }

        int IsLiveCount { get; }
        int IsNotLiveCount { get; }

        DataList<HistogramItem<string>> Qualities { get; }

        DataList<HistogramItem<MediaSource>> Sources { get; }

        DataList<HistogramItem<string>> Groups { get; }

        DataList<HistogramItem<string>> Genres { get; }

        DataList<HistogramItem<GenreLite>> GenreObjects { get; }

        DataList<HistogramItem<string>> Roles { get; }

        DataList<HistogramItem<string>> Labels { get; }

        PerformerHistogramBrowser Composers { get; }

        PerformerHistogramBrowser Conductors { get; }

        PerformerHistogramBrowser Producers { get; }

        PerformerHistogramBrowser Ensembles { get; }

        PerformerHistogramBrowser Performers { get; }
    }

    [ByRef]
    public interface AlbumBrowserItem : BrowserItem
    {
        DataList<MediaSource> Sources { get; }

        AlbumLite Album { get; }
    }

    /// <summary>
    /// Holds only identity: the numeric id, the owning Broker and the MediaSource. Album's Deleted
    /// event passes an AlbumBase alongside the Album.
    /// </summary>
    [ByRef]
    public interface AlbumBase
    {
        /// <summary>
        /// The property numbers AlbumLite's remoting proxy reads: the ids of AlbumLite's type
        /// descriptor (src/EldelinApiRemoting's TypeDirectory), after AlbumLite's own.
        /// </summary>
        public enum Property
        {
            AlbumId = 59,
            Broker = 60,
            Source = 61,
        }

        long AlbumId { get; }
        Broker Broker { get; }
        MediaSource Source { get; }
    }

    [ByRef]
    public interface Album : AlbumLite, AlbumBase, FavoriteLite, ListenLaterLite
    {
        DataList<Image> Images { get; }

        DataList<Credit> Credits { get; }

        bool IsLoading { get; }

        bool IsIdentificationInProgress { get; }

        string Country { get; }

        string ProductCode { get; }

        string CatalogNumber { get; }

        bool IsAvailable { get; }

        /// <summary>
        /// The three service-specific album ids are nullable, so an album with no counterpart on a
        /// service can report null.
        /// </summary>
        long? TidalAlbumId { get; }

        long? QobuzAlbumId { get; }

        long? KKBoxAlbumId { get; }

        /// <summary>
        /// Nullable, so besides true and false there is a third, unset state.
        /// </summary>
        bool? IsMissingTracks { get; }

        DataList<Track> Tracks { get; }

        Review Review { get; }

        DataList<long> SourceAlbumIds { get; }

        Sooid? ExternalAlbumId { get; }

        /// <summary>
        /// Genres come as three separate lists, local, metadata and edited, with no merged list on
        /// this interface.
        /// </summary>
        DataList<string> LocalGenres { get; }

        DataList<string> MetadataGenres { get; }

        DataList<string> EditGenres { get; }

        DataList<AlbumLite> SeeAlso { get; }
        DataList<AlbumLite> SimilarAlbums { get; }

        DataList<AlbumLite> WasInfluencedBy { get; }
        DataList<AlbumLite> SoundsSimilar { get; }
        DataList<AlbumLite> WasInspiredBy { get; }
        DataList<AlbumLite> IsSequelTo { get; }
        DataList<AlbumLite> IsParodyOf { get; }

        bool AlternateVersionsReady { get; }
        DataList<AlternateAlbumVersion> AlternateVersions { get; }
        AlternateAlbumVersions AlternateAlbumVersions { get; }

        PersistentAlbumId PersistentAlbumId { get; }

        DataList<AuxFile> AssociatedImages { get; }
        DataList<AuxFile> AssociatedDocuments { get; }

        event Action<Album, AlbumBase> Deleted;

        void Destroy();

        void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result);

        void GetWorkCounts(GetWorkCountsMode mode, bool only_complete_performances, ResultCallback<DataList<WorkCounts>> cb_result);
    }

    /// <summary>
    /// Its fields parallel the parameters of AlbumFormatText.Compact, except that Format is a
    /// FileFormat rather than the codec string Compact takes.
    /// </summary>
    [ByRef]
    public interface AlbumFormat
    {
        public bool IsMixed { get; }
        public bool IsStreaming { get; }
        public FileFormat? Format { get; }
        public int? SampleRate { get; }
        public int? BitsPerSample { get; }
        public int? Channels { get; }
        public int? MQASampleRate { get; }
        public int? LossyBitRate { get; }
        public string ChannelLayout { get; }
        public string FormatString { get; }
    }
}
