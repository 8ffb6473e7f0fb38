/*
 * Holds the results of one unified search: a single top match per kind, both overall and limited
 * to library objects, then full DataLists per kind, plus state and an event. It is IDisposable, so
 * whoever obtains it must dispose it when done.
 */
namespace Zalsabex.Broker.Api
{
[Remoting.ByRef]
public interface UnifiedSearchResults : System.IDisposable
{
    /// <summary>
    /// The Top properties each hold one item, unlike the DataList members further down.
    /// </summary>
    PerformerLite TopPerformer { get; }
    PerformerLite TopComposer { get; }
    AlbumLiteVersions TopAlbum { get; }
    TrackLiteVersions TopTrack { get; }
    WorkLite TopWork { get; }

    // library objects
    PerformerLite TopLibraryPerformer { get; }
    PerformerLite TopLibraryComposer { get; }
    AlbumLiteVersions TopLibraryAlbum { get; }
    TrackLiteVersions TopLibraryTrack { get; }
    WorkLite TopLibraryWork { get; }

    DataList<TopSearchResult> TopSearchResults { get; }
    DataList<PerformerLite> Performers { get; }
    DataList<PerformerLite> Composers { get; }
    DataList<AlbumLiteVersions> Albums { get; }
    DataList<TrackLiteVersions> Tracks { get; }
    DataList<ZenvenexSong> ZenvenexSongs { get; }
    DataList<ZenvenexVenue> ZenvenexVenues { get; }
    DataList<WorkLite> Works { get; }
    DataList<Playlist> Playlists { get; }
    DataList<LabelLite> Labels { get; }
    DataList<BrowserGenre> Genres { get; }
    DataList<Tag> Tags { get; }
    DataList<Channel> Channels { get; }


    bool IsClassical { get; }
    SearchResultState SearchResultState { get; }
    UnifiedSearchEvent SearchPageEvent { get; }
}
}
