/*
 * Presents one library track through the broker's track, folder, favorite and listen-later
 * interfaces, as a shared object tied to the media thread. Update stores the track, caches its
 * persistent id, and picks or builds performance details. Most properties then forward straight to
 * the stored track, and a few do so inside Read calls. The same track is held twice: once as
 * LibraryTrack for library-only members and once as TrackLite for the interface members. Replacing
 * the track through Update changes what every property returns.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using NullDate = Zalsabex.NullDate;
using ProfileId = System.Guid;

namespace Zalsabex.Broker.Music
{
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    public class LibraryTrackDetails
        : SharedObject<LibraryTrackDetails, MediaThread>
        , Track
        , TrackLite
        , TrackBase
        , FavoriteLite
        , FolderItem
        , ListenLaterLite
        , IComparable<LibraryTrackDetails>
        , IToPersistentId<PersistentTrackId, TinyPersistentTrackId>
    {
        /// <summary>
        /// The constructor takes the same path as a later refresh, so every field is set by Update.
        /// </summary>
        public LibraryTrackDetails(Library library, LibraryTrack track, LibraryPerformanceDetails performance = null)
        {
            Update(library, track, performance);
        }

        internal void Update(Library library, LibraryTrack track, LibraryPerformanceDetails performance = null)
        {
            // The base-class WriteBarrier call comes ahead of every assignment below, and new
            // field writes belong after it.
            WriteBarrier(false);
            _librarytrack = track;
            // Same object as _librarytrack, held under the TrackLite interface so its interface
            // members, explicit ones included, are reached without casts.
            _tracklite = track;

            // Cached once per Update. PersistentTrackId returns this snapshot, while
            // ToPersistentId asks the track again on each call.
            _persistent_id = _librarytrack.ToPersistentId();

            // A supplied performance wins over the one on the track. For example, passing details
            // for performance P keeps P even when track.Performance is different.
            if (performance != null)
            {
                _performancedetails = performance;
            }
            else
            {
                // With no performance given and none on the track, _performancedetails is cleared.
                if (track.Performance != null)
                    _performancedetails = new LibraryPerformanceDetails(library, track.Performance, true);
                else
                    _performancedetails = null;
            }
        }

        /// <summary>
        /// MemberwiseClone copies the four field references, so the copy and the original share the
        /// same LibraryTrack and performance details objects.
        /// </summary>
        protected override LibraryTrackDetails Copy()
        {
            return (LibraryTrackDetails)MemberwiseClone(); // shallow copy is good enough
        }

        #region IToPersistentid

        public TinyPersistentTrackId ToTinyPersistentId()
        {
            return _librarytrack.ToTinyPersistentId();
        }

        public PersistentTrackId ToPersistentId()
        {
            return _librarytrack.ToPersistentId();
        }

        #endregion

        /// <summary>
        /// Returns the id cached by the last Update rather than recomputing it.
        /// </summary>
        public PersistentTrackId PersistentTrackId
        {
            get
            {
                return _persistent_id;
            }
        }

        #region TrackLite

        string TrackLite.DebugType
        {
            get { return "LibraryTrackDetails"; }
        }

        public string FilterKey
        {
            get { return _tracklite.FilterKey; }
        }

        public string SortKey
        {
            get { return _tracklite.SortKey; }
        }

        public AlbumLite Album {
            get { return _tracklite.Album; }
        }

        public double? Popularity
        {
            get { return _tracklite.Popularity; }
        }

        public bool IsDeleted {
            get { return _tracklite.IsDeleted; }
        }

        public long TrackId {
            // TrackId is reached through a cast to TrackBase, unlike LibraryTrackId below, which
            // reads the nullable id from the LibraryTrack directly.
            get { return ((TrackBase)_tracklite).TrackId; }
        }

        /// <summary>
        /// Ignores the track and returns the module-wide core API.
        /// </summary>
        public global::Zalsabex.Broker.Api.Broker Broker { get { return global::Zalsabex.Broker.Modules.Core.Api; } }

        public MediaSource Source
        {
            // Fixed to Library for every instance, while ContentSource below comes from the track.
            get { return MediaSource.Library; }
        }

        public string Title {
            get { return _tracklite.Title; }
        }

        public DataList<Credit> Credits {
            get { return _librarytrack.SafeCredits; }
        }

        public bool HasLyrics {
            get { return _tracklite.HasLyrics; }
        }

        public bool HasLRC {
            get { return _tracklite.HasLRC; }
        }

        public int LengthSeconds {
            get { return _tracklite.LengthSeconds; }
        }

        public bool IsPick {
            get { return _tracklite.IsPick; }
        }

        public int TrackNumber {
            get { return _tracklite.TrackNumber; }
        }

        public int MediaNumber {
            get { return _tracklite.MediaNumber; }
        }

        public string MediaTitle
        {
            get { return _librarytrack.MediaTitle; }
        }

        public bool IsIdentified
        {
            get { return _librarytrack.IsIdentified;  }
        }

        public ProfileData<bool> IsFavorite {
            get { return _tracklite.IsFavorite; }
        }

        public ProfileData<bool> IsBanned {
            get { return _tracklite.IsBanned; }
        }

        public ProfileData<bool> IsListenLater {
            get { return _tracklite.IsListenLater; }
        }

        public ProfileData<PlayInfo> PlayInfo {
            get { return _tracklite.PlayInfo; }
        }

        public ProfileData<PlayInfo> PlayInfoAggregated {
            get { return _tracklite.PlayInfoAggregated; }
        }

        public bool IsDuplicate {
            get { return _tracklite.IsDuplicate; }
        }

        public bool IsHidden {
            get { return _tracklite.IsHidden; }
        }

        public bool IsTrackHidden
        {
            get { return _librarytrack.SafeIsTrackHidden; }
        }

        public MediaSource ContentSource
        {
            get { return _tracklite.ContentSource; }
        }

        public bool ContainsExplicitContent
        {
            get { return _tracklite.ContainsExplicitContent; }
        }

        public bool IsLive
        {
            // One of the few getters wrapped in Read, and the lambda reaches the track through the
            // instance it is given as self.
            get { return Read(self => self._librarytrack.SafeIsLive); }
        }

        public double? LoudnessRange
        {
            get { return _tracklite.LoudnessRange; }
        }

        public ContentLocation ContentLocation
        {
            // The public ContentLocation goes through the TrackLite reference and the explicit
            // FolderItem one through the LibraryTrack reference. Both reach the same object,
            // because Update assigns both fields from one track.
            get { return ((FolderItem)_tracklite).ContentLocation; }
        }

        public NullDate PerformanceStartDate { get { return _tracklite.PerformanceStartDate; } }
        public NullDate PerformanceEndDate { get { return _tracklite.PerformanceEndDate; } }
        public string PerformanceLocation { get { return _tracklite.PerformanceLocation; } }

        public string PartName
        {
            get { return Read(self => _librarytrack.SafePartName); }
        }

        public string SectionName
        {
            get { return Read(self => _librarytrack.SafeSectionName); }
        }

        public DataList<Sooid> PlaylistIds
        {
            get { return _librarytrack.SafePlaylistIds; }
        }

        public DataList<Api.Playlist> Playlists
        {
            get { return _librarytrack.SafePlaylists; }
        }

        public DataList<TagLite> Tags
        {
            get { return _tracklite.Tags; }
        }

        #endregion

        public PerformanceLite Performance
        {
            // Lite performance taken straight from the track. PerformanceDetails instead returns
            // the object chosen or built in Update.
            get { return _librarytrack.SafePerformance; }
        }

        public Performance PerformanceDetails
        {
            // Null when Update got no performance and the track had none.
            get { return _performancedetails; }
        }

        public long? LibraryTrackId
        {
            get { return _librarytrack.TrackId; }
        }

        public DataList<long> SourceTrackIds
        {
            get { return _librarytrack.SafeSourceIds; }
        }

        #region ILibraryTrackLite

        public bool IsExportSupported
        {
            get { return _tracklite.IsExportSupported; }
        }

        public bool IsDownloadSupported
        {
            get { return _tracklite.IsDownloadSupported; }
        }

        public bool IsCorrupt
        {
            get { return _tracklite.IsCorrupt; }
        }

        public long? RecordingId
        {
            get { return _tracklite.RecordingId; }
        }

        public DateTime? ImportDate
        {
            get { return _tracklite.ImportDate; }
        }

        #endregion

        public bool IsPlayable
        {
            get { return _tracklite.IsPlayable; }
        }

        public bool IsAvailable
        {
            get { return _tracklite.IsAvailable; }
        }

        public string Format
        {
            get { return _librarytrack.SafeFormatString; }
        }

        public string FileFormat
        {
            get { return _librarytrack.SafeFileFormatString; }
        }

        public int? SampleRate
        {
            get { return _librarytrack.SafeSampleRate; }
        }

        public int? BitDepth
        {
            get { return _librarytrack.SafeBitDepth; }
        }

        public int? Channels
        {
            get { return _librarytrack.SafeChannels; }
        }

        public int? LossyBitRate
        {
            get { return Read(self => self._librarytrack.SafeLossyBitRate); }
        }

        public int? MQASampleRate
        {
            get { return Read(self => self._librarytrack.SafeMQASampleRate); }
        }

        #region FolderItem
        /// <summary>
        /// The explicit FolderItem members all forward to the LibraryTrack cast to FolderItem and
        /// are visible only through that interface.
        /// </summary>
        string FolderItem.PathName
        {
            get { return ((FolderItem)_librarytrack).PathName; }
        }

        long? FolderItem.FileSize
        {
            get { return ((FolderItem)_librarytrack).FileSize; }
        }

        int? FolderItem.TrackCount
        {
            get { return ((FolderItem)_librarytrack).TrackCount; }
        }

        DateTime? FolderItem.ModificationTime
        {
            get { return ((FolderItem)_librarytrack).ModificationTime; }
        }

        DateTime? FolderItem.AddedTime
        {
            get { return ((FolderItem)_librarytrack).AddedTime; }
        }

        ContentLocation FolderItem.ContentLocation
        {
            get { return ((FolderItem)_librarytrack).ContentLocation; }
        }
        #endregion

        public long? ZalsabexTrackId
        {
            get { return _tracklite.ZalsabexTrackId; }
        }

        #region ListenLaterLite
        /// <summary>
        /// Per-profile lookups pass the profile id to the track inside a Read call.
        /// </summary>
        public bool GetIsListenLater(ProfileId profileid) { return Read(self => self._librarytrack.GetIsListenLater(profileid)); }

        #endregion

        public bool GetIsBanned(ProfileId profileid) { return Read(self => self._librarytrack.GetIsBanned(profileid)); }

        public DateTime? GetLastPlayAggregated(ProfileId profileid)
        {
            return Read(self => self._librarytrack.GetLastPlayAggregated(profileid));
        }

        internal LibraryTrack LibraryTrack { get { return _librarytrack; } }

        /// <summary>
        /// Handlers are attached to the track that is current when they subscribe, not to this
        /// wrapper. Remove acts on whichever track is current at the time it is called.
        /// </summary>
        public event Action<TrackLite> Changed
        {
            add { _tracklite.Changed += value; }
            remove { _tracklite.Changed -= value; }
        }


        /// <summary>
        /// Ordering follows the LibraryTrack ordering, and other must be non-null because its field
        /// is read directly.
        /// </summary>
        public int CompareTo(LibraryTrackDetails other)
        {
            return _librarytrack.CompareTo(other._librarytrack);
        }

        /// <summary>
        /// Set only in Update, and it is the same reference as _tracklite.
        /// </summary>
        private LibraryTrack _librarytrack;
        private TrackLite _tracklite;
        private LibraryPerformanceDetails _performancedetails;
        private PersistentTrackId _persistent_id;
    }
}
