/*
 * Holds one track's state in the broker's music library and exposes it through the TrackLite
 * interface. A track built from metadata starts offline and not playable, creating its album and
 * performers through the library. A track loaded from a stored record resolves its album by id,
 * failing when it is absent, and reports its media and track numbers to that album. Availability
 * is recomputed from library State on NotifyMediaAvailableChanged, and the library track id is
 * refreshed in EndMutation. Each such change goes behind WriteBarrier and then fires a static
 * Changed event shared by all tracks.
 */
using System;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Msg;
using Eldelin.Msg.Metadata;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    using Api = Zalsabex.Broker.Api;
    using Modules = Zalsabex.Broker.Modules;
    using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
    using TrackLite = Zalsabex.Broker.Api.TrackLite;
    using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
    using PerformanceLite = Zalsabex.Broker.Api.PerformanceLite;
    using FileFormat = Zalsabex.Broker.Api.FileFormat;
    using Credit = Zalsabex.Broker.Api.Credit;
    using Image = Zalsabex.Broker.Api.Image;
    /// <summary>
    /// For a EwTrack, we want this to contain the following:
    ///     TrackId
    ///     Title
    ///     AlbumId
    ///     ArtistId
    ///     Location
    ///     Length
    ///     TrackNumber
    ///     MediaNumber
    /// 
    /// Lifetime:  Transient
    /// </summary>
#pragma warning disable 660,661

    public class BasicTrack : SharedObject<BasicTrack, MediaThread>, TrackLite
    {
        private readonly long _trackid;
        private BasicAlbum _album;
        private BasicPerformer[] _performers;
        private Guid _brokerid;
        private Guid _locationid;
        private string _sortkey;
        private string _title;
        /// <summary>
        /// Length is kept in milliseconds; whole seconds are derived from it on read.
        /// </summary>
        private int _lengthms;
        private int _tracknumber;
        private int _medianumber;
        private bool _isplayable;
        /// <summary>
        /// Null when unknown; the public getter reports 0 for null, while the interface getter
        /// scales it by 100 and keeps null.
        /// </summary>
        private double? _popularity;
        /// <summary>
        /// Cached result of _GetIsAvailable, refreshed on load and by NotifyMediaAvailableChanged.
        /// </summary>
        private bool _isavailable;
        /// <summary>
        /// Set only by EndMutation from the library's lookup.
        /// </summary>
        private long? _librarytrackid;

        /// <summary>
        /// Handlers go into the static ChangedEvent, so one subscription hears changes from every
        /// track.
        /// </summary>
        public event Action<TrackLite> Changed
        {
            // We do not need to do any "copy on write" mutation detection.  That's because 
            // this code is triggered from code that already has a mutation lock out for the registry.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        public BasicTrack(LibraryMutationEnv env, Guid brokerid, long mediaid, BasicTrackMetadata metadata)
        {
            _trackid = mediaid;
            _brokerid = brokerid;

            // Album and performers are created with the brokerid argument as given; the Empty
            // fallback below only replaces _brokerid.
            _album = env.Library.CreateBasicAlbum(brokerid, metadata.Album);

            _performers = (from x in metadata.TrackPerformers
                           select env.Library.CreateBasicPerformer(brokerid, x)).ToArray();
            _locationid = Locations.Offline;

            _title = metadata.Title;
            _tracknumber = metadata.TrackNumber;
            _medianumber = metadata.MediaNumber;
            _isplayable = false;
            // Metadata length is in seconds, for example 215 becomes 215000 ms.
            _lengthms = metadata.Length * 1000;
            if (_brokerid == Guid.Empty)
                _brokerid = env.Library.State.BrokerId;
            // Must run after _brokerid and _locationid are final, because the availability check
            // reads both.
            _isavailable = _GetIsAvailable(env.Library.State);
        }

        public BasicTrack(LibraryMutationEnv env, LoadBasicTrack track)
        {
            _trackid = track.TrackId;
            _Load(env, track);
        }

        public bool Matches(TinyPersistentTrackId tpid)
        {
            // Matches on an equal library track id, otherwise on membership in the external id
            // list.
            if (!tpid.LibraryTrackId.HasValue || tpid.LibraryTrackId.Value != _trackid)
                return tpid.ExternalTrackIds.Contains(_trackid);
            
            return true;
        }

        private bool _GetIsAvailable(State state)
        {
            // Available only when the state reports media for this broker and location, and the
            // type encoded in the track id is not 50.
            return state.GetIsMediaAvailable(_brokerid, _locationid) && (TinySooid.GetType(_trackid) != 50);
        }

        internal void EndMutation(Library library)
        {
            // A null result compared with a stored value, or the reverse, counts as a change and
            // fires the event.
            var lid = library.GetLibraryTrackId(_trackid);
            if (lid != _librarytrackid)
            {
                WriteBarrier(false);
                _librarytrackid = lid;
                OnChanged();
            }
        }

        public void NotifyMediaAvailableChanged(State state)
        {
            var a = _GetIsAvailable(state);
            // The event fires only when availability actually flips.
            if (a != _isavailable)
            {
                WriteBarrier(false);
                _isavailable = a;
                OnChanged();
            }
        }

        public void Load(LibraryMutationEnv env, LoadBasicTrack track)
        {
            // The barrier precedes all field writes, and the event follows once _Load has
            // finished.
            WriteBarrier(false);
            _Load(env, track);
            OnChanged();
        }

        private void _Load(LibraryMutationEnv env, LoadBasicTrack track)
        {
            _album = env.Library.GetBasicAlbum(track.BrokerId, track.AlbumId);
            // The album must already be loaded in the library before its tracks; the message
            // carries both the raw album id and its TinySooid form.
            if (_album == null) throw new InvalidOperationException(string.Format("album {0} ({1}) not found in basictrack", track.AlbumId, TinySooid.Get(track.AlbumId)));

            // Unresolved performer ids are dropped, so the array holds no nulls.
            _performers = track.PerformerIds.Select(x => env.Library.GetBasicPerformer(track.BrokerId, x)).Where(x => x != null).ToArray();

            // A record without a broker id falls back to the library state's broker id.
            _brokerid = track.BrokerId ?? env.Library.State.BrokerId;
            _locationid = track.LocationId;
            _sortkey = null;
            _title = track.Title;
            _medianumber = track.MediaNumber;
            _tracknumber = track.TrackNumber;
            _isplayable = track.IsPlayable;
            _lengthms = track.LengthMs;
            _popularity = track.Popularity;
            _isavailable = _GetIsAvailable(env.Library.State);
            // Runs last so the album sees this track's final media and track numbers.
            _album.NotifyHasTrack(_medianumber, _tracknumber);
        }

        /// <summary>
        /// The clone is shallow, so copies share the performer array and album reference.
        /// </summary>
        protected override BasicTrack Copy()
        {
            return (BasicTrack)MemberwiseClone();
        }

        #region Track related
        public long TrackId { get { return _trackid; } }
        public string Title { get { return _title; } }
        public string SortKey { get { return KeyNameHelper.DefaultSortKey(_title, ref _sortkey); } }
        public int LengthMs { get { return _lengthms; } }
        /// <summary>
        /// Integer division truncates, for example 2500 ms gives 2 seconds.
        /// </summary>
        public int Length { get { return _lengthms / 1000; } }
        public ContentLocation Location { get { return new ContentLocation(_locationid); } }
        public int TrackNumber { get { return _tracknumber; } }
        public int MediaNumber { get { return _medianumber; } }

        public BasicAlbum Album { get { return _album; } }

        public double Popularity { get { return _popularity ?? 0; } }
        #endregion

        #region Common Media

        public bool IsDeleted { get { return false; } }
        public MediaSource Source { get { return TinySooid.GetType(_trackid).GetMediaSource(); } }
        public MediaSource ContentSource { get { return TinySooid.GetType(_trackid).GetMediaSource(); } }
        public bool IsCorrupt { get { return false; } }
        public DateTime? ImportDate { get { return null; } }
        #endregion

        #region Explicit TrackLite implementation
        long TrackBase.TrackId { get { return _trackid; } }
        Api.Broker TrackBase.Broker { get { return Modules.Core.Api; } }
        MediaSource TrackBase.Source { get { return TinySooid.GetType(_trackid).GetMediaSource(); } }

        string TrackLite.Title { get { return Read(self => self.Title); } }
        string TrackLite.SortKey { get { return Read(self => self.SortKey); } }
        ContentLocation TrackLite.ContentLocation { get { return new ContentLocation(_locationid); } }
        AlbumLite TrackLite.Album { get { return _album; } }
        int TrackLite.LengthSeconds { get { return Read(self => self.Length); } }
        int TrackLite.TrackNumber { get { return Read(self => self.TrackNumber); } }
        int TrackLite.MediaNumber { get { return Read(self => self.MediaNumber); } }
        long? TrackLite.LibraryTrackId { get { return Read(self => self._librarytrackid); } }
        /// <summary>
        /// Every performer is reported as a main-performer credit, in array order.
        /// </summary>
        DataList<Credit> TrackLite.Credits { get { return Read(self => self._performers.Select(x => new Credit(x, "MainPerformer", Zalsabex.Broker.Api.CreditType.MainPerformer)).ToDataList()); } }
        double? TrackLite.LoudnessRange { get { return null; } }
        bool TrackLite.IsPick { get { return false; } }
        bool TrackLite.IsLive { get { return false; } }
        bool TrackLite.HasLyrics { get { return false; } }
        ProfileData<bool> TrackLite.IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        ProfileData<bool> TrackLite.IsBanned { get { return EmptyProfileData<bool>.Instance; } }
        ProfileData<PlayInfo> TrackLite.PlayInfo { get { return EmptyPlayInfoProfileData.Instance; } }
        ProfileData<PlayInfo> TrackLite.PlayInfoAggregated { get { return EmptyPlayInfoProfileData.Instance; } }
        /// <summary>
        /// The stored value is divided by 100, for example 75 gives 0.75; null stays null.
        /// </summary>
        double? TrackLite.Popularity { get { var value = _popularity; var total = 100; return (value == null) ? null : (double?)(value.Value / total); } }
        /// <summary>
        /// Playable needs both the loaded playable flag and current availability, so a
        /// metadata-built track, created with the flag false, never reports playable.
        /// </summary>
        bool TrackLite.IsPlayable { get { return _isplayable && _isavailable; } }
        bool TrackLite.IsAvailable { get { return _isavailable; } }
        bool TrackLite.IsDuplicate { get { return false; } }
        bool TrackLite.IsHidden { get { return false; } }
        bool TrackLite.ContainsExplicitContent { get { return false; } }
        bool TrackLite.IsExportSupported { get { return false; } }
        string TrackLite.PartName { get { return null; } }
        PerformanceLite TrackLite.Performance { get { return null; } }
        DataList<TagLite> TrackLite.Tags { get { return EmptyDataList<TagLite>.Instance; } }
        NullDate TrackLite.PerformanceStartDate { get { return null; } }
        NullDate TrackLite.PerformanceEndDate { get { return null; } }
        string TrackLite.PerformanceLocation { get { return null; } }
        #endregion

        private void OnChanged()
        {
            // Each handler receives this track as the changed instance.
            FireEvent(ChangedEvent, h => h(this));
        }

        // Note: This is global to all BasicTracks.  That's ok, as all we want to know is "something changed".  And hitting a lock for every
        // update would be way too expensive.
        private static Event<Action<TrackLite>> ChangedEvent = new Event<Action<TrackLite>>();
#pragma warning restore 660,661
    }
}
