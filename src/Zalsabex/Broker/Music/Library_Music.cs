/*
 * Declares shared enums, flag sets and small data types for the music library: statistic keys, a
 * ladder of steps, per-entity flag bits for tracks, albums and performers, metadata and mapping
 * states, per-profile listen and media states, and the actions playlist code picks between.
 * Several enums have explicit byte, ushort or uint underlying types, so each member's numeric
 * value must fit that width and is part of the contract, not just its name.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Base;
using Zalsabex.Audio;
using Zalsabex.BitsManagement;
using Meltelio;
using Zalsabex.Core;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Logging;
using Zalsabex.Moo;
using Zalsabex.Http;
using PribeNia;
using Zalsabex.Metadata;
using Zalsabex.Media;
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Radio;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Qobuz;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using CalriRio;
using Eldelin;
using Zalsabex.ServiceProxies;
using Sqlite.Kv;
using Sqlite.KvMigration;
using Sqlite.Schema;
using IMessage = global::Messaging.IMessage;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// Members take consecutive values from 0, so NumStats equals the number of stats before it, 48;
  /// adding a stat anywhere except just before NumStats renumbers every member after it.
  /// </summary>
  public enum LibraryStat
  {
    AlbumCount, TrackCount, PerformerCount, WorkCount, PerformanceCount, MainPerformerCount, MainPerformerCountIncludingHidden,
    CreditCount, AlbumsWithExtendedMetadata, TracksWithExtendedMetadata, MainPerformersWithExtendedMetadata, PerformersWithExtendedMetadata,
    AlbumsWithCovers, MainPerformersWithImages, PerformersWithImages, TracksWithLyrics, TracksIdentified,
    TracksFailedToIdentify, TracksAwaitingIdentification, DuplicateAlbums,
    HiddenTracks, HiddenAlbums, HiddenWorks, ComposerCount, ClassicalWorkCount, ClassicalComposerCount, TracksAnalyzed,
    TracksAwaitingAnalysis, TracksInDatabase,
    TidalTrackCount, TidalAlbumCount,
    QobuzTrackCount, QobuzAlbumCount,
    KKBoxTrackCount, KKBoxAlbumCount,
    LocalTrackCount, LocalAlbumCount,
    MultiDiscAlbumsCount, MultiDiscAlbumsIdentifiedCount,
    MediaCountHistogram_1, MediaCountHistogram_2, MediaCountHistogram_3, MediaCountHistogram_4, MediaCountHistogram_5_9, MediaCountHistogram_10_19,
    MediaCountHistogram_20_49, MediaCountHistogram_50_99, MediaCountHistogram_100_,
    NumStats
  }

  /// <summary>
  /// Values follow declaration order, Promotion 0 through BlobStrip 10, so reordering members
  /// changes their numbers.
  /// </summary>
  public enum LadderStep
  {
    Promotion,
    Rows,
    Indexes,
    Scalars,
    Tags,
    LocalMetadata,
    LocalTrackLists,
    WaveformLyrics,
    MetadataTrack,
    LocalizedTitle,
    BlobStrip
  }

  /// <summary>
  /// Pairs a full persistent id with a compact one; the caller's generic arguments choose the type
  /// of each.
  /// </summary>
  public interface IToPersistentId<FULL, TINY>
  {
    FULL ToPersistentId();
    TINY ToTinyPersistentId();
  }

  /// <summary>
  /// Search results computed asynchronously with cancellation; as an IDisposable, an instance is
  /// disposed by whoever holds it once done.
  /// </summary>
  public interface IUnifiedSearchResults : Api.UnifiedSearchResults, IDisposable
  {
    Task<Result> Compute(CancellationToken cancellationToken);
    Task<Result> ComputeSearch2(CancellationToken cancellationToken);
    void EndMutation();
  }

  /// <summary>
  /// Each member is a single bit, so flags combine with OR: IsPick | IsIdentified is 1 + 16 = 17,
  /// and the highest, HasLocalLRC, is 1 &lt;&lt; 16 = 65536, well within uint.
  /// </summary>
  [Flags]
  internal enum LibraryTrackFlags : uint
  {
    None = 0,
    IsPick = 1 << 0,
    IsCorrupt = 1 << 1,
    IsDts = 1 << 2,
    IsDeleted = 1 << 3,
    IsIdentified = 1 << 4,
    ContainsExplicitContent = 1 << 5,
    IsPodcast = 1 << 7,
    IsAudioBook = 1 << 8,
    IsAvailable = 1 << 9,
    IsLive = 1 << 10,
    IsPlayable = 1 << 11,
    IsRadioBan = 1 << 12,
    HasMetadataLyrics = 1 << 13,
    HasLocalLyrics = 1 << 14,
    HasMetadataLRC = 1 << 15,
    HasLocalLRC = 1 << 16,
  }
  internal enum MembershipChange
  {
    None,
    Join,
    Leave
  }
  internal enum TrackNumberingStrategy
  {
    TrackAndMediaNumberFromTags,
    TrackNumberOnlyFromTags,
    TrackAndMediaNumberFromFilename,
    TrackNumberOnlyFromFilename,
    BestEffort,
    ExtendedMetadata,
    BestEffortSingleDirectory
  }

  /// <summary>
  /// Flags live in a ushort, so 1 &lt;&lt; 15 (32768, IsBootleg) is the highest bit available; a
  /// new flag must take a free position at or below it.
  /// </summary>
  [Flags]
  internal enum LibraryAlbumFlags : ushort
  {
    None = 0,
    ContainsExplicitContent = 1 << 0,
    IsPick = 1 << 1,
    IsIdentified = 1 << 2,
    IsLocalMetadata = 1 << 5,
    TracksAreSorted = 1 << 6,
    IsExportSupported = 1 << 7,
    IsPrimaryVersion = 1 << 8,
    IsVariousArtists = 1 << 10,
    IsMixedFormats = 1 << 12,
    IsLive = 1 << 13,
    IsCompilation = 1 << 14,
    IsBootleg = 1 << 15,
  }

  /// <summary>
  /// Single-bit ushort flags like the album set but at different positions: IsIdentified is bit 0
  /// here and bit 2 for albums, so the two sets cannot be converted by cast.
  /// </summary>
  [Flags]
  internal enum LibraryPerformerFlags : ushort
  {
    None = 0,
    IsIdentified = 1 << 0,
    IsLocalMetadata = 1 << 3,
    MainAlbumsAreSorted = 1 << 4,
    IsExportSupported = 1 << 5,
    IsVariousArtists = 1 << 7,
    IsSoundtrack = 1 << 8,
    IsComposerExportSupported = 1 << 9,
    IsUnknownComposer = 1 << 10,
    IsNameOnly = 1 << 11,
  }

  /// <summary>
  /// Explicit byte values; a zero-initialized value reads as Pending.
  /// </summary>
  internal enum LibraryTrackMetadataStatus : byte
  {
    Pending = 0,
    Success = 1,
    Failure = 2,
    UserOverride = 3
  }

  /// <summary>
  /// Numeric values do not follow the reading order of names: Explicit is 1 and ImplicitExact is 2,
  /// and the default 0 means ImplicitInexact.
  /// </summary>
  public enum PerformerMappingType : byte
  {
    ImplicitInexact = 0,
    Explicit = 1,
    ImplicitExact = 2
  }

  internal enum SpellingRebuildReason
  {
    Quiet,
    Staleness,
    LargeChange
  }

  public enum LoadPlaylistSyncQueueOp
  {
    Insert,
    Remove,
    Move,
    Update
  }

  /// <summary>
  /// Values start at 1, so a default of 0 matches no named state.
  /// </summary>
  public enum ProfileListenState : byte
  {
    Pending = 0x01,
    Played = 0x02,
    Cleared = 0x03,
  }

  /// <summary>
  /// Also starts at 1, so 0 matches no member here either.
  /// </summary>
  public enum ProfileMediaState : byte
  {
    Favorite = 0x01,
    Banned = 0x02,
    Cleared = 0x03,
    /// <summary>
    /// Not stored with favorite and ban data: listen-later marks live in their own records, and
    /// this value only reports them (LibraryAlbum.ProfileState and its siblings).
    /// </summary>
    ListenLater = 0x04,
  }

  public enum QueryPerformanceDirtyMethod
  {
    TracksInQuery,
    RandomTracksInLibrary
  }

  public struct LibraryProfileDiscoveryStripData
  {
    public Guid ProfileId;
    public bool Hidden;
    public DateTime StateTimestamp;
  }

  public struct LibraryProfileFavoriteCount
  {
    public Guid ProfileId;
    public int FavoriteCount;
  }

  /// <summary>
  /// Rating is nullable while RatingTimestamp is not, so a value can carry a timestamp with no
  /// rating.
  /// </summary>
  public struct LibraryProfileRatingData
  {
    public Guid ProfileId;
    public int? Rating;
    public DateTime RatingTimestamp;
  }

  /// <summary>
  /// None is value 0 and so the default.
  /// </summary>
  internal enum SmartPlaylistUpdate
  {
    None,
    Initial,
    LiveChange,
    Unconditional,
    Interval
  }

  internal enum PlaylistImproverPassAction
  {
    Nothing,
    StartPass,
    Reuse,
    Publish,
    Discard,
    Cancel
  }

  /// <summary>
  /// Like the pass actions, Nothing is value 0 and the default.
  /// </summary>
  internal enum PlaylistImproverRetentionAction
  {
    Nothing,
    CreateHelper,
    SyncHelper,
    RevalidateHelper,
    StartRetentionTimer,
    DisposeHelper
  }
}
