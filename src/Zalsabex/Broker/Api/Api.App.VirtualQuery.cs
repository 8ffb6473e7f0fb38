using System;
using System.Collections.Generic;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public class VendorCriteria
    {
        public VendorCriteria()
        {
        }

        /// <summary>
        /// If set, do NOT just return all devices by that connector
        /// </summary>
        public AudioDevice AutodetectDevice { get; set; }

        /// <summary>
        /// If set, get appropriate CONNECTORS that will connect to the device
        /// </summary>
        public AudioDevice AutodetectBridgedDevice { get; set; }

        public string TextFilter { get; set; }
    }

    [ByVal]
    public class ProductCriteria
    {
        /// <summary>
        /// The vendor lists start empty rather than null, so filters can be added without a null
        /// check.
        /// </summary>
        public ProductCriteria()
        {
            RequireVendors = new List<Vendor>();
            ExcludeVendors = new List<Vendor>();
        }

        /// <summary>
        /// If set, do NOT just return all devices by that connector
        /// </summary>
        public AudioDevice AutodetectDevice { get; set; }

        /// <summary>
        /// If set, get appropriate CONNECTORS that will connect to the device
        /// </summary>
        public AudioDevice AutodetectBridgedDevice { get; set; }

        public string TextFilter { get; set; }

        public IList<Vendor> RequireVendors { get; set; }

        public IList<Vendor> ExcludeVendors { get; set; }
    }


    ////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Play action
    /// </summary>
    [ByVal]
    public sealed class PlayFeedback
    {
        /// <summary>
        /// The action reported back for a play request, with how many items it queued and any limit
        /// that was applied.
        /// </summary>
        public PlayAction Action { get; set; }

        /// <summary>
        /// How many items did we enqueue?
        /// </summary>
        public int ItemCount { get; set; }

        /// <summary>
        /// Did we have to limit it because too many items?
        /// </summary>
        public bool DidLimitItemCount { get; set; }

        /// <summary>
        /// If we had to limit it, what was the limit?
        /// </summary>
        public int ItemCountLimit { get; set; }
    }

    ////////////////////////////////////////////////////////////////////
    [ByVal]
    public sealed class SwimParameters
    {
        /// <summary>
        /// Every list starts empty and Priority defaults to Now, so callers need only fill in the
        /// seeds they use.
        /// </summary>
        public SwimParameters()
        {
            Priority = SwimPriority.Now;
            Tracks = new List<TrackBase>();
            Albums = new List<AlbumBase>();
            Composers = new List<PerformerBase>();
            Performers = new List<PerformerBase>();
            Genres = new List<String>();
            Labels = new List<String>();
            Tags = new List<TagBase>();
            Playlists = new List<PlaylistBase>();
            Mixes = new List<MixBase>();
            Works = new List<WorkBase>();
            Performances = new List<PerformanceBase>();
            Sooids = new List<Sooid>();
        }

        public Guid BrokerId { get; set; }

        public SwimPriority Priority { get; set; }

        public IList<TrackBase> Tracks { get; set; }

        public IList<AlbumBase> Albums { get; set; }

        public IList<PerformerBase> Composers { get; set; }

        public IList<PerformerBase> Performers { get; set; }

        public IList<string> Genres { get; set; }

        public IList<string> Labels { get; set; }

        public IList<TagBase> Tags { get; set; }

        public IList<PlaylistBase> Playlists { get; set; }

        public IList<MixBase> Mixes { get; set; }

        public IList<WorkBase> Works { get; set; }

        public IList<PerformanceBase> Performances { get; set; }

        /// <summary>
        /// This may contain things of other types, even non-MP3 things, that are simply recognized
        /// as IMusicService items.
        /// </summary>
        public IList<Sooid> Sooids { get; set; }

        /// <summary>
        /// If set, then we reset things so the selection belongs to the album.
        /// </summary>
        public bool LimitToSeed { get; set; }

        /// <summary>
        /// If set, then we reset things so the selection belongs to the library.
        /// Not compatible with LimitToSeed.
        /// </summary>
        public bool LimitToLibrary { get; set; }

        /// <summary>
        /// Like the limit flags, this applies to the seed items given above.
        /// </summary>
        public bool PreplayTrackFromSeed { get; set; }

        public AlbumQueryCriteria AlbumCriteria { get; set; }

        public PerformerQueryCriteria PerformerCriteria { get; set; }

        public PerformerQueryCriteria ComposerCriteria { get; set; }

        public WorkQueryCriteria WorkCriteria { get; set; }

        public TrackQueryCriteria TrackCriteria { get; set; }

        /// <summary>
        /// Use the same setting for all criteria we find.
        /// </summary>
        public bool? UseLocalGenres { get; set; }

        /// <summary>
        /// Nullable like UseLocalGenres, so leaving it null is distinct from setting false.
        /// </summary>
        public bool? UseMetadataGenres { get; set; }

        public bool? IncludeHidden { get; set; }
    }

}
