/*
 * Plain data records for search analytics. UnifiedSearchEvent captures one search: the query,
 * filter and collections, response and interaction times, what was selected and where, and
 * per-category result lists of SearchResultEventItem. PublishSearchEventParameters carries the
 * selection-related subset of those fields plus a Source. SearchCloudTrace breaks a request's time
 * into stages and holds one SearchCloudTypeTrace per result category. No type has methods.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class UnifiedSearchEvent
    {
        public string Id { get; set; }
        public string Query { get; set; }
        public string Filter { get; set; }
        public IList<string> Collections { get; set; }
        public long ResponseTimeInMs { get; set; }
        /// <summary>
        /// Nullable here, unlike ResponseTimeInMs, so a missing interaction time stays distinct
        /// from a time of 0 ms.
        /// </summary>
        public long? InteractionTimeInMs { get; set; }
        public string SelectedType { get; set; }      
        /// <summary>
        /// Nullable, so "no position" stays distinct from position 0.
        /// </summary>
        public int? SelectedPosition { get; set; }
        public string EventResolution { get; set; }
        public string TargetPage { get; set; }
        public bool IsClassical { get; set; }
        public bool OnlyLibrary { get; set; }
        public SearchResultEventItem TopResult { get; set; }
        public SearchResultEventItem LibraryTopResult { get; set; }
        /// <summary>
        /// No constructor creates these lists, so each starts null rather than empty and must be
        /// checked before enumerating.
        /// </summary>
        public IList<SearchResultEventItem> Performers { get; set; }
        public IList<SearchResultEventItem> Composers { get; set; }
        public IList<SearchResultEventItem> Albums { get; set; }
        public IList<SearchResultEventItem> Tracks { get; set; }
        public IList<SearchResultEventItem> Songs { get; set; }
        public IList<SearchResultEventItem> Venues { get; set; }
        public IList<SearchResultEventItem> Works { get; set; }
        public IList<SearchResultEventItem> Playlists { get; set; }
        public IList<SearchResultEventItem> Labels { get; set; }
        public IList<SearchResultEventItem> Genres { get; set; }
        public IList<SearchResultEventItem> Tags { get; set; }
        public IList<SearchResultEventItem> Channels { get; set; }

        /// <summary>
        /// The initializer makes an event report "control" unless an object initializer or setter
        /// replaces it.
        /// </summary>
        public string TestGroup { get; set; } = "control";


    }

    [ByVal]
    public sealed class SearchResultEventItem
    {
        public string Id { get; set; }
        public string MainLabel { get; set; }
        public IList<string> SecondaryLabels { get; set; }
        public bool IsLibraryItem { get; set; }
        public bool IsFavorite { get; set; }
        public bool HasImage { get; set; }
        public bool IsIdentified { get; set; }
        public IList<string> MetaInfo { get; set; }
        public string Type { get; set; }


    }
    [ByVal]
    public sealed class PublishSearchEventParameters
    {
        public int? SelectedPosition { get; set; }
        public string SelectedType { get; set; }
        /// <summary>
        /// Unlike UnifiedSearchEvent's nullable field, this is a plain long, so an unset value
        /// reads as 0.
        /// </summary>
        public long InteractionTimeInMs { get; set; }
        public string Source { get; set; }
        public string Filter { get; set; }
        public bool OnlyLibrary { get; set; }
        public string TargetPage { get; set; }
    }
    /// <summary>
    /// Not sealed, unlike the other types in this file.
    /// </summary>
    [ByVal]
    public class SearchCloudTrace
    {
        public long RequestedSize { get; set; }
        public long TotalRequestTimeInMs { get; set; }
        public long ElasticInternalTimeMs { get; set; }
        public long ElasticResultParsingMs { get; set; }
        public long MetadataFetchingMs { get; set; }
        public long ResultBuildingMs { get; set; }
        public bool IsCacheHit { get; set; }
        public long CacheResponseTimeMs { get; set; }        
        /// <summary>
        /// Each per-category trace starts null until assigned.
        /// </summary>
        public SearchCloudTypeTrace TrackTrace { get; set; }
        public SearchCloudTypeTrace AlbumTrace { get; set; }
        public SearchCloudTypeTrace PerformerTrace { get; set; }
        public SearchCloudTypeTrace ComposerTrace { get; set; }
        public SearchCloudTypeTrace WorkTrace { get; set; }
        public SearchCloudTypeTrace GenreTrace { get; set; }

    }
    /// <summary>
    /// Per-category counterpart of SearchCloudTrace's timings, adding that category's result count.
    /// </summary>
    [ByVal]
    public class SearchCloudTypeTrace
    {
        public long ElasticTimeInMs { get; set; }
        public long TotalResults{ get; set; }
        public long MetadataFetchingTimeInMs { get; set; }
    }

}
