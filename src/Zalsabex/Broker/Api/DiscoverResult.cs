/*
 * Bundle of discovery lists, each a DataList of one featured item type, ranging from works and
 * performers to hot tracks. It implements IDisposable, so the holder calls Dispose once it stops
 * reading the lists.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface DiscoverResult : IDisposable
    {
        DataList<FeaturedWork> Works { get; }
        DataList<FeaturedPerformer> MainPerformers { get; }
        DataList<AlbumReleaseInThePast> AlbumsReleasedInThePast { get; }
        /// <summary>
        /// These three album lists share the FeaturedAlbum item type and differ only in how they
        /// were selected.
        /// </summary>
        DataList<FeaturedAlbum> RecentlyImportedAlbums { get; }
        DataList<FeaturedAlbum> RecentlyReleasedAlbums { get; }
        DataList<FeaturedAlbum> BlastFromPastAlbums { get; }
        DataList<FromMuchPlayedStyle> AlbumsFromMuchPlayedStyle { get; }
        DataList<TrackCollaboration> TrackCollaborations { get; }
        /// <summary>
        /// Reuses FeaturedPerformer, the same item type as MainPerformers.
        /// </summary>
        DataList<FeaturedPerformer> Collaborators { get; }
        DataList<FeaturedLabel> Labels { get; }
        DataList<FeaturedStyleDecade> StyleDecades { get; }
        DataList<FeaturedLabelDecade> LabelDecades { get; }
        DataList<FeaturedStyle> Styles { get; }
        DataList<FeaturedDecade> Decades { get; }
        DataList<FeaturedTrack> HotTracks { get; }
        event Action<DiscoverResult> Changed;
    }
}
