/*
 * Holds one library track in memory, filled from a TrackLiteData record and kept in step with the
 * library's lookup indexes, linked objects and background work queues. _Load copies the record's
 * fields and re-registers every indexed key by removing the old value before inserting the new
 * one. While the track has references, OnAlive and OnDead retain or release its album,
 * performance, credits and folder and add or remove it from them; _Load and
 * UpdatePerformerMappings run between an OnDead and an OnAlive call so those links are rebuilt
 * against the new values. OnCompute derives availability, joins or leaves the retag, analysis,
 * metadata-update and settings queues, and reloads per-profile favorite, listen-later and play
 * data. Public getters come in two forms: plain ones that read fields directly, and interface or
 * Safe members that go through Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Tracks sort by media number, then track number, then sort key, then track id. Mutating
    /// methods call WriteBarrier and mark the track dirty through the env before they change any
    /// field.
    /// </summary>
    public class LibraryTrack : LibraryObject<LibraryTrack>, TrackLite, FavoriteLite, FolderItem, ListenLaterLite, IComparable<LibraryTrack>, ILibraryNormalizedPlayCount, IToPersistentId<PersistentTrackId, TinyPersistentTrackId>, ISortableTrack
    {
        /// <summary>
        /// Static, so this one event object is shared by all tracks; handlers attach through the
        /// Changed event and OnChanged raises it with the changed track as the argument.
        /// </summary>
        static Event<Action<TrackLite>> ChangedEvent = new Event<Action<TrackLite>>();

        /// <summary>
        /// The three per-profile arrays start as the shared empty instance, so the favorite and
        /// play lookups return false, zero or null before the first OnCompute. OnCompute replaces
        /// them whole and never edits them in place.
        /// </summary>
        internal LibraryProfileLastPlay[] _lastplay = EmptyArray<LibraryProfileLastPlay>.Instance;
        internal LibraryProfileFavoriteBanData[] _profiledata = EmptyArray<LibraryProfileFavoriteBanData>.Instance;
        internal LibraryProfileListenLaterData[] _listenlaterdata = EmptyArray<LibraryProfileListenLaterData>.Instance;
        /// <summary>
        /// Each of the three ids below is a key in a library index. _Load removes the old key and
        /// inserts the new one whenever the value changes.
        /// </summary>
        long _trackid;
        long? _recordingid;
        long? _roontrackid;

        long _timestamp;
        long _internalcreatetimestamp;
        Guid _storagebackendid;
        /// <summary>
        /// The Sooid type of this key decides ContentSource. For Tidal, Qobuz and KKBox tracks the
        /// key itself is returned as TidalId, QobuzId or KKBoxId.
        /// </summary>
        long _filekey;
        DateTime _importdate;
        /// <summary>
        /// Zero means no service id. ServiceTrackId turns zero into null, and ToPersistentId leaves
        /// a zero id out.
        /// </summary>
        long _servicetrackid;

        long _servicealbumid;
        long? _filesize;
        DateTime? _mtime;
        DateTime? _ctime;
        SHA1Hash? _signature;

        /// <summary>
        /// Derived from the compressed form on every read, so it costs a string build each time; it
        /// is null while no compressed path is set.
        /// </summary>
        string _clumpingpath
        {
            get { return _compressedclumpingpath?.ToString(); }
        }
        CompressedPath _compressedclumpingpath;
        /// <summary>
        /// Lazily built sort-key form of the clumping path, used by GetPathSortKey. _Load resets it
        /// to null whenever the path changes so a stale key is never reused.
        /// </summary>
        string _keyclumpingpath;
        LibraryFolder _folder;
        byte[] _clumpingdata_bytes;
        int _clumpingversion;
        /// <summary>
        /// Bit set behind most bool getters. _Load rebuilds it from None, which also clears
        /// IsAvailable until the next OnCompute sets it again.
        /// </summary>
        LibraryTrackFlags _flags;

        string _title;
        string _filterkey;
        string _sortkey;
        LibraryAlbum _album;
        ShortList<LibraryCredit> _credits;
        ShortList<LibraryCredit> _removecredits;
        int _tracknumber;
        int _medianumber;
        LibraryPerformance _performance;
        string _partname;
        string _sectionname;
        CheapSet<Image> _images;
        bool _isuserhidden;
        
        /// <summary>
        /// Zero means never analysed; AnalysisVersion maps it to null.
        /// </summary>
        byte _analysisversion;
        /// <summary>
        /// Noise offsets in milliseconds use -1 for unknown; NoiseStartMs and NoiseEndMs map -1 to
        /// null.
        /// </summary>
        int _noisestartms;
        int _noiseendms;
        VolumeNormalizationDataSource _volume_normalization_source;
        /// <summary>
        /// Gain, peak and loudness values use NaN for absent, so the nullable getters can fall back
        /// from track to album values.
        /// </summary>
        double _albumgain;
        double _albumpeak;
        double _trackgain;
        double _trackpeak;
        double _loudnessrange;
        /// <summary>
        /// Packed format code that TinyFileFormat decodes into file format, sample rate, bits per
        /// sample and channels.
        /// </summary>
        int _tinyformat;
        StreamChannelLayout _channellayout;
        /// <summary>
        /// Bit rate, MQA sample rate and frame count use -1 for unknown.
        /// </summary>
        int _bitrate;
        int _mqasamplerate;
        long _framecount;
        int _lengthms;
        LibraryTrackMetadataStatus _metadatastatus;
        long _editionid;
        long _updatemetadatatimestamp;
        long _metadataupdatestatustimestamp;
        ShortList<long> _sourceids;
        Guid _metadatalookup_clumpid;

        /// <summary>
        /// Each _in_ flag records whether the track is currently enrolled in a queue. OnCompute
        /// calls Add or Remove only when the wanted state differs from the flag, so every Add is
        /// paired with exactly one Remove.
        /// </summary>
        bool _in_retagextract;
        bool _in_analysis;
        bool _in_updatemetadata;
        bool _in_import_queue;
        bool _in_library_settings_track;
        /// <summary>
        /// The _seq fields hold the settings sequence the track was last processed under; a
        /// mismatch with the library's current sequence puts the track in the matching settings
        /// queue.
        /// </summary>
        int _library_settings_track_seq;
        bool _in_library_settings_clumping;
        int _library_settings_clumping_seq;
        bool _in_library_settings_compute;
        int _library_settings_compute_seq;

        TrackRightsData _track_rights;
        byte _tagextractversion;
        ShortList<SHA1Hash> _primary_clumping_invalidation;
        ShortList<SHA1Hash> _secondary_clumping_invalidation;
        CheapSet<LibraryTag> _tags;
        CheapSet<string> _usertags;
        /// <summary>
        /// Null when the track is in no playlist. Each entry counts how many times the track
        /// appears in that playlist.
        /// </summary>
        PlaylistRefCount[] _playlists;

        string _performance_location;
        NullDateValue _performance_startdate;
        NullDateValue _performance_enddate;
        double? _popularity;

        /// <summary>
        /// The new track is marked dirty before loading so the load's index and link changes are
        /// recorded. Unlike Load, no WriteBarrier runs here.
        /// </summary>
        public LibraryTrack(LibraryMutationEnv env, TrackLiteData track)
        {
            env.Dirty(this, true, DirtyFlag.Load);
            _Load(env, track);
        }
        /// <summary>
        /// MemberwiseClone shares reference fields. The playlist array and the tag set are given
        /// their own copies because Associate and Disassociate change them in place, and such
        /// changes must not reach the other instance.
        /// </summary>
        protected override LibraryTrack Copy()
        {
            LibraryTrack copy = (LibraryTrack)base.MemberwiseClone();
            if (_playlists != null)
                copy._playlists = _playlists.ToArray();
            copy._tags = _tags.Copy();
            return copy;
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }
        /// <summary>
        /// Reloads an existing track: WriteBarrier runs before any field changes, then the track is
        /// marked dirty, then _Load applies the record.
        /// </summary>
        public void Load(LibraryMutationEnv env, TrackLiteData track)
        {
            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, track);
        }
        /// <summary>
        /// The order of the steps matters. Indexes are updated first, OnDead then releases links
        /// built from the old album, credits, performance and folder, the fields are replaced, and
        /// OnAlive rebuilds the links from the new values.
        /// </summary>
        void _Load(LibraryMutationEnv env, TrackLiteData track)
        {
            // On the first load _trackid is still 0, so removal is asked for key 0 before the real
            // id is inserted.
            if (track.TrackId != _trackid)
            {
                env.Library.RemoveTrackById(_trackid);
                _trackid = track.TrackId;
                env.Library.InsertTrackById(_trackid, this);
            }
            if (track.RecordingId != _recordingid)
            {
                if (_recordingid != null)
                    env.Library.RemoveTrackByRecordingId(this, (long)_recordingid);
                _recordingid = track.RecordingId;
                if (_recordingid != null)
                    env.Library.InsertTrackByRecordingId(this, (long)_recordingid);
            }
            if (track.ZalsabexTrackId != _roontrackid)
            {
                if (_roontrackid != null)
                    env.Library.RemoveTrackByZalsabexTrackId(this, (long)_roontrackid);
                _roontrackid = track.ZalsabexTrackId;
                if (_roontrackid != null)
                    env.Library.InsertTrackByZalsabexTrackId(this, (long)_roontrackid);
            }

            // Without this release, the old album, performers and folder would keep this track and
            // their retain counts after the fields below point elsewhere.
            if (HasReferences)
            {
                OnDead(env);
            }

            // A track must belong to an album. If the album id does not resolve, the load stops
            // with an exception after the index updates above have already been made.
            LibraryAlbum album = env.Library.GetAlbumById(track.AlbumId, false, missing: false);
            if (_album != album)
            {
                // Both the album being left and the album being joined are marked dirty, since
                // each one's track list changes.
                if (_album != null)
                    env.Dirty(_album, false, DirtyFlag.Load);
                _album = album;
                if (_album != null)
                    env.Dirty(_album, false, DirtyFlag.Load);
            }
            if (_album == null)
                throw new InvalidOperationException();

            _flags = LibraryTrackFlags.None;
            _library_settings_track_seq = track.TrackSettingsSeq;
            _library_settings_clumping_seq = track.ClumpingSettingsSeq;
            _library_settings_compute_seq = track.ComputeSettingsSeq;
            _filekey = track.FileKey;
            _storagebackendid = track.StorageBackendId;
            _signature = track.Signature;

            // The path is rebuilt only when it differs from the current one, which also avoids
            // re-deduping an unchanged path.
            if (_clumpingpath != track.ClumpingPath)
            {
                _compressedclumpingpath = new CompressedPath(track.ClumpingPath, env.Library._deduper);
                _keyclumpingpath = null;
            }
            // Only tracks whose content source is the local library get a folder. Its key is the
            // storage backend plus the directory part of the clumping path.
            if (ContentSource == MediaSource.Library)
            {
                _folder = env.Library.GetFolder(
                    new FolderKey
                    {
                        LocationId = _storagebackendid,
                        RelativePath = FolderUtils.GetDirectoryName(_clumpingpath)
                    });
            }

            if (track.IsDeleted)
                _flags |= LibraryTrackFlags.IsDeleted;
            _importdate = track.ImportDate;
            // Guid.Empty stands for no lookup clump; MetadataLookupClumpId maps it back to null,
            // and OnCompute uses that null to keep the track in the import queue.
            _metadatalookup_clumpid = track.MetadataLookupClumpId ?? Guid.Empty;
            _analysisversion = (byte)(track.AnalysisVersion ?? 0);
            _tagextractversion = (byte)track.TagExtractVersion;
            _noisestartms = track.NoiseStartMs ?? -1;
            _noiseendms = track.NoiseEndMs ?? -1;
            _volume_normalization_source = track.VolumeNormalizationDataSource;
            _trackgain = track.TrackGain ?? double.NaN;
            _trackpeak = track.TrackPeak ?? double.NaN;
            _albumgain = track.AlbumGain ?? double.NaN;
            _albumpeak = track.AlbumPeak ?? double.NaN;
            _loudnessrange = track.LoudnessRange ?? double.NaN;
            _filesize = track.FileSize;
            // A tick count of 0 means the time is unknown. Any other count is taken as UTC ticks.
            _mtime = (track.ModificationTime != 0)
                ? new DateTime(track.ModificationTime, DateTimeKind.Utc)
                : (DateTime?)null;
            _ctime = (track.CreationTime != 0)
                ? new DateTime(track.CreationTime, DateTimeKind.Utc)
                : (DateTime?)null;
            // For analysis versions below 5 on a sample rate that is a multiple of 48000, stored
            // noise offsets are scaled by 44100/48000. For example, 4800 ms becomes 4410 ms. When
            // the sample rate is unknown the modulo yields null, the test is false and the offsets
            // stay as they are.
            if (_analysisversion < 5 && TinyFileFormat.GetSampleRate(track.Format) % 48000 == 0)
            {
                if (_noisestartms >= 0)
                    _noisestartms = (int)(_noisestartms * 44100.0 / 48000.0);
                if (_noiseendms >= 0)
                    _noiseendms = (int)(_noiseendms * 44100.0 / 48000.0);
            }
            // IsDts is nullable, so a null value sets no flag.
            if (track.IsDts == true)
                _flags |= LibraryTrackFlags.IsDts;
            if (track.IsCorrupt)
                _flags |= LibraryTrackFlags.IsCorrupt;
            _tinyformat = track.Format;
            _channellayout = track.ChannelLayout;
            _bitrate = track.BitRate ?? -1;
            _mqasamplerate = track.MQASampleRate ?? -1;
            _framecount = track.FrameCount ?? -1;

            _lengthms = track.LengthMs;
            if (_clumpingpath != track.ClumpingPath)
            {
                _compressedclumpingpath = _compressedclumpingpath = new CompressedPath(track.ClumpingPath, env.Library._deduper);
                _keyclumpingpath = null;
            }
            _clumpingdata_bytes = track.ClumpingDataBytes;
            _clumpingversion = track.ClumpingVersion;

            // The image set is rebuilt from the record's ids. Ids the image store cannot resolve
            // are dropped without error.
            _images.Clear();
            foreach (long imageid in track.ImageIds)
            {
                Image image;
                if (env.Library.Images.TryGetImage(imageid, out image))
                    _images.Add(image);
            }

            _isuserhidden = track.IsUserHidden;
            _performance_location = env.Library.Dedupe(track.PerformanceLocation);
            _performance_startdate = track.PerformanceStartDate;
            _performance_enddate = track.PerformanceEndDate;

            // Success, Failure and UserOverride map across directly; any other status, or none,
            // becomes Pending. The status timestamp is 0 when there is no status or no timestamp.
            if (track.MetadataLookupStatus != null)
            {
                switch (track.MetadataLookupStatus)
                {
                    case MusicDb.MetadataLookupStatus.Success:
                        _metadatastatus = LibraryTrackMetadataStatus.Success;
                        break;
                    case MusicDb.MetadataLookupStatus.Failure:
                        _metadatastatus = LibraryTrackMetadataStatus.Failure;
                        break;
                    case MusicDb.MetadataLookupStatus.UserOverride:
                        _metadatastatus = LibraryTrackMetadataStatus.UserOverride;
                        break;
                    default:
                        _metadatastatus = LibraryTrackMetadataStatus.Pending;
                        break;
                }
                _metadataupdatestatustimestamp = track.MetadataLookupStatusTimestamp ?? 0;
            }
            else
            {
                _metadatastatus = LibraryTrackMetadataStatus.Pending;
                _metadataupdatestatustimestamp = 0;
            }
            _editionid = track.MetadataTrackId ?? 0;
            _updatemetadatatimestamp = track.MetadataUpdateTimestamp ?? 0;
            // The service-id index is re-keyed on every load, even when the id is unchanged or
            // zero.
            env.Library.RemoveTrackByServiceId(_servicetrackid);
            _servicetrackid = track.ServiceId ?? 0;
            env.Library.InsertTrackByServiceId(_servicetrackid, this);
            _servicealbumid = track.AlbumServiceId ?? 0;
            _timestamp = track.Timestamp;
            _internalcreatetimestamp = track.InternalCreateTimestamp;
            _sourceids = new ShortList<long>(track.SourceTrackIds);
            _editionid = track.MetadataTrackId ?? 0;
            _title = env.Library.Dedupe(track.Title);
            // Sort and filter keys come from the deduped title, so a title change reorders and
            // refilters the track on the next load.
            _sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_title, false));
            _filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_title, true));

            // A track counts as identified when it has at least one source track id.
            if (_sourceids.Count > 0)
                _flags |= LibraryTrackFlags.IsIdentified;
            if (track.IsPick)
                _flags |= LibraryTrackFlags.IsPick;
            if (track.IsLive)
                _flags |= LibraryTrackFlags.IsLive;
            _medianumber = track.MediaNumber;
            _tracknumber = track.TrackNumber;
            _partname = env.Library.Dedupe(track.PartName);
            _sectionname = env.Library.Dedupe(track.SectionName);
            if (track.ContainsExplicitContent)
                _flags |= LibraryTrackFlags.ContainsExplicitContent;
            if (track.IsPodcast)
                _flags |= LibraryTrackFlags.IsPodcast;
            if (track.IsAudioBook)
                _flags |= LibraryTrackFlags.IsAudioBook;
            if (track.IsRadioBan)
                _flags |= LibraryTrackFlags.IsRadioBan;
            // Performer dependencies of the old credits are dropped before the lists are rebuilt
            // and added back for the new credits, so each credited performer is recorded against
            // this track id exactly once.
            foreach (LibraryCredit credit in _credits)
            {
                env.Library.RemovePerformerDependency(credit.OriginalPerformerId, _trackid);
            }

            // The remove list is built first because it is passed in when copying the credit list.
            _removecredits = LibraryUtils.CopyCreditList(env, track.RemoveCredits);
            _credits = LibraryUtils.CopyCreditList(env, track.Credits, _removecredits);
            foreach (LibraryCredit credit in _credits)
            {
                env.Library.AddPerformerDependency(credit.OriginalPerformerId, _trackid);
            }
            if (track.PerformanceId != null)
                _performance = env.Library.GetPerformanceById((long)track.PerformanceId);
            else
                _performance = null;

            // Lyrics come from two sources: a lyrics id, plus an LRC check that needs config
            // support and the library's HasLRC, and the Has bits of the two flag sets.
            bool haslocallyrics = track.LyricsId != null;
            bool hasmetadatalyrics = haslocallyrics && Modules.Core.Config.LRCLyricsSupported && env.Library.HasLRC((long)track.LyricsId);
            bool haslocallyricls = track.LyricsFlags.HasFlag(TrackLyricsFlags.Has);
            bool hasmetadatalricls = track.LRCFlags.HasFlag(TrackLyricsFlags.Has);
            bool preferlocalexists = track.LyricsFlags.HasFlag(TrackLyricsFlags.PreferLocal);
            bool preferlocalricls = track.LRCFlags.HasFlag(TrackLyricsFlags.PreferLocal);
            bool clearlocallyrics = track.LyricsFlags.HasFlag(TrackLyricsFlags.ClearBase);
            bool clearlocalricls = track.LRCFlags.HasFlag(TrackLyricsFlags.ClearBase);

            // ClearBase on a flag set clears both values it governs. When both values of a pair
            // survive, PreferLocal keeps only the flag-based one and otherwise only the id-based
            // one, so at most one flag per pair is set. For example, a lyrics id with LyricsFlags
            // Has|PreferLocal leaves only HasLocalLyrics.
            if (clearlocallyrics)
                haslocallyrics = haslocallyricls = false;
            if (haslocallyricls && haslocallyrics)
            {
                haslocallyricls = preferlocalexists;
                haslocallyrics = !preferlocalexists;
            }
            if (clearlocalricls)
                hasmetadatalyrics = hasmetadatalricls = false;
            if (hasmetadatalricls && hasmetadatalyrics)
            {
                hasmetadatalricls = preferlocalricls;
                hasmetadatalyrics = !preferlocalricls;
            }

            // The variables map to flags exactly as written here: the flag-based LRC value sets
            // HasLocalLRC, the id-based one sets HasMetadataLRC, and the lyrics pair follows the
            // same pattern.
            if (hasmetadatalricls)
                _flags |= LibraryTrackFlags.HasLocalLRC;
            if (hasmetadatalyrics)
                _flags |= LibraryTrackFlags.HasMetadataLRC;
            if (haslocallyricls)
                _flags |= LibraryTrackFlags.HasLocalLyrics;
            if (haslocallyrics)
                _flags |= LibraryTrackFlags.HasMetadataLyrics;

            // A track with no rights data is treated as playable; otherwise the rights object
            // decides.
            _track_rights = track.TrackRights;
            if (_track_rights == null)
                _flags |= LibraryTrackFlags.IsPlayable;
            else if (_track_rights.IsPlayable())
                _flags |= LibraryTrackFlags.IsPlayable;
            else
                _flags &= ~LibraryTrackFlags.IsPlayable;
            // Invalidation keys are unregistered before being replaced, so the library never maps
            // a key to this track that the track no longer holds.
            foreach (SHA1Hash key in _primary_clumping_invalidation)
            {
                env.Library.RemovePrimaryClumpingInvalidation(key, this);
            }
            _primary_clumping_invalidation = track.PrimaryClumpingInvalidationKeys.ToShortList();
            foreach (SHA1Hash key in _primary_clumping_invalidation)
            {
                env.Library.AddPrimaryClumpingInvalidation(key, this);
            }
            foreach (SHA1Hash key in _secondary_clumping_invalidation)
            {
                env.Library.RemoveSecondaryClumpingInvalidation(key, this);
            }
            _secondary_clumping_invalidation = track.SecondaryClumpingInvalidationKeys.ToShortList();
            foreach (SHA1Hash key in _secondary_clumping_invalidation)
            {
                env.Library.AddSecondaryClumpingInvalidation(key, this);
            }
            _popularity = track.Popularity;
            // Skipped when both the old and the new tag sets are empty. Otherwise only the
            // difference reaches TagManager: old {a, b} and new {b, c} add c and remove a, then
            // the stored set becomes {b, c}.
            if (!_usertags.IsEmpty || track.UserTags.Length != 0)
            {
                CheapSet<string> user_tags_old = _usertags;
                var user_tags_new = track.UserTags.Select(x => env.Library.Dedupe(x));
                foreach (string user_tag in user_tags_new.Except(user_tags_old))
                {
                    env.Library.TagManager.AddUserTag(this, user_tag);
                }
                foreach (string user_tag in user_tags_old.Except(user_tags_new))
                {
                    env.Library.TagManager.RemoveUserTag(this, user_tag);
                }
                _usertags = new CheapSet<string>(user_tags_new);
            }
            // Rebuilds the links that were released before the fields were replaced.
            if (HasReferences)
            {
                OnAlive(env);
            }
        }
        /// <summary>
        /// Re-resolves the existing credits against the remove list between OnDead and OnAlive, so
        /// performer links move to whatever performers the credits now resolve to.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            if (HasReferences)
            {
                OnDead(env);
            }

            env.Dirty(this, false, DirtyFlag.Load);
            _credits = LibraryUtils.CopyCreditList(env, _credits, _removecredits);

            if (HasReferences)
            {
                OnAlive(env);
            }
        }
        /// <summary>
        /// Drops the track from the id index and from both clumping-invalidation indexes.
        /// </summary>
        public void Delete(LibraryMutationEnv env)
        {
            env.Library.RemoveTrackById(_trackid);
            foreach (SHA1Hash key in _primary_clumping_invalidation)
            {
                env.Library.RemovePrimaryClumpingInvalidation(key, this);
            }
            foreach (SHA1Hash key in _secondary_clumping_invalidation)
            {
                env.Library.RemoveSecondaryClumpingInvalidation(key, this);
            }
        }

        /// <summary>
        /// Runs when the track gains references. Every credit retains its role and performer and is
        /// added to that performer; the album, performance and folder are retained and get this
        /// track; playlists and tags are marked for recompute.
        /// </summary>
        public override void OnAlive(LibraryMutationEnv env)
        {
            foreach (LibraryCredit credit in _credits)
            {
                env.Retain(credit.Role);
                env.Retain(credit.Performer);
                credit.Performer.AddCredit(credit);
            }

            if (_album != null)
            {
                env.Retain(_album);
                _album.AddTrack(this);
            }

            if (_performance != null)
            {
                env.Retain(_performance);
                _performance.AddTrack(this);
            }

            if (_playlists != null)
                foreach (var x in _playlists)
                    x.Playlist.Dirty(false);

            foreach (LibraryTag tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);

            if (_folder != null)
            {
                env.Dirty(_folder, false, DirtyFlag.Load);
                env.Retain(_folder);
                _folder.AddItem(this);
            }
        }
        /// <summary>
        /// Undoes the retains and memberships that OnAlive made from the same fields, so it must
        /// run before any of those fields change.
        /// </summary>
        public override void OnDead(LibraryMutationEnv env)
        {
            foreach (LibraryCredit credit in _credits)
            {
                env.Release(credit.Role);
                env.Release(credit.Performer);
                credit.Performer.RemoveCredit(credit);
            }

            if (_album != null)
            {
                env.Release(_album);
                _album.RemoveTrack(this);
            }

            if (_performance != null)
            {
                env.Release(_performance);
                _performance.RemoveTrack(this);
            }

            foreach (LibraryTag tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);

            if (_folder != null)
            {
                env.Dirty(_folder, false, DirtyFlag.Load);
                env.Release(_folder);
                _folder.RemoveItem(this);
            }
        }
        /// <summary>
        /// Availability follows HasReferences. While the track has references and no metadata
        /// lookup clump, it counts in the import status; it leaves that count once a clump id
        /// appears, or with a -1 in the third argument when it loses its references while still
        /// queued.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier();

            if (HasReferences)
            {
                _flags |= LibraryTrackFlags.IsAvailable;

                if (MetadataLookupClumpId == null)
                {
                    if (!_in_import_queue)
                    {
                        env.Library.Env.UpdateImportStatus(1, null, 1, null);
                        _in_import_queue = true;
                    }
                }
                else
                {
                    if (_in_import_queue)
                    {
                        env.Library.Env.UpdateImportStatus(null, null, null, 1);
                        _in_import_queue = false;
                    }
                }
            }
            else
            {
                _flags &= ~LibraryTrackFlags.IsAvailable;
                if (_in_import_queue)
                {
                    env.Library.Env.UpdateImportStatus(null, 1, -1, null);
                    _in_import_queue = false;
                }
            }

            // Retag extraction is wanted whenever the stored tag-extract version differs from 28.
            bool should_retagextract = HasReferences && _tagextractversion != 28;
            if (_in_retagextract && !should_retagextract)
            {
                env.Library.ReTagExtract.RemoveTrack(env, this);
                _in_retagextract = false;
            }
            if (!_in_retagextract && should_retagextract)
            {
                env.Library.ReTagExtract.AddTrack(env, this);
                _in_retagextract = true;
            }

            // Analysis is wanted only for referenced local tracks in a supported, non-corrupt
            // format whose analysis version is below the library's minimum.
            bool should_analyze = HasReferences && IsLocal && LibraryAnalysis.SupportsFormat(this) &&
                                  _analysisversion < env.Library.Analysis.MinVersion && !IsCorrupt;
            if (_in_analysis && !should_analyze)
            {
                env.Library.Analysis.RemoveTrack(env, this);
                _in_analysis = false;
            }
            if (!_in_analysis && should_analyze)
            {
                env.Library.Analysis.AddTrack(env, this);
                _in_analysis = true;
            }

            ReEvaluateUpdateMetadataTimestamp(env);

            // Each settings queue is wanted while the track's stored sequence differs from the
            // library's current one. The three checks share one pattern and differ only in which
            // sequence and queue they use.
            bool should_settingstrack = HasReferences && _library_settings_track_seq != env.Library.Settings.TrackSettingsSeq;
            if (_in_library_settings_track && !should_settingstrack)
            {
                env.Library.Settings.RemoveTrack(this);
                _in_library_settings_track = false;
            }
            if (!_in_library_settings_track && should_settingstrack)
            {
                env.Library.Settings.AddTrack(this);
                _in_library_settings_track = true;
            }

            bool should_settingsclumping = HasReferences && _library_settings_clumping_seq != env.Library.Settings.ClumpingSettingsSeq;
            if (_in_library_settings_clumping && !should_settingsclumping)
            {
                env.Library.Settings.RemoveClumpingTrack(this);
                _in_library_settings_clumping = false;
            }
            if (!_in_library_settings_clumping && should_settingsclumping)
            {
                env.Library.Settings.AddClumpingTrack(this);
                _in_library_settings_clumping = true;
            }

            bool should_settingscompute = HasReferences && _library_settings_compute_seq != env.Library.Settings.ComputeSettingsSeq;
            if (_in_library_settings_compute && !should_settingscompute)
            {
                env.Library.Settings.RemoveComputeTrack(this);
                _in_library_settings_compute = false;
            }
            if (!_in_library_settings_compute && should_settingscompute)
            {
                env.Library.Settings.AddComputeTrack(this);
                _in_library_settings_compute = true;
            }

            // Favorite and listen-later data are looked up by track id plus the service id when
            // there is one; plays are looked up by track id plus the source ids.
            ShortList<long> localkeys;
            if (ServiceTrackId != null)
                localkeys = new ShortList<long>((long)ServiceTrackId);
            else
                localkeys = new ShortList<long>(new long[0]);
            _profiledata = env.Library.LoadProfileFavoriteBanData(_trackid, localkeys);
            _listenlaterdata = env.Library.LoadProfileListenLaterData(_trackid, localkeys);
            _lastplay = env.Library.LoadPlays(_trackid, _sourceids);
        }
        /// <summary>
        /// An update is due for a referenced track with Success or UserOverride status once the
        /// time since its last update exceeds UpdateInterval. A timestamp of 0 is year 1, so such a
        /// track is always due.
        /// </summary>
        internal void ReEvaluateUpdateMetadataTimestamp(LibraryMutationEnv env)
        {
            bool should_updatemetadata = HasReferences
                && (_metadatastatus == LibraryTrackMetadataStatus.Success || _metadatastatus == LibraryTrackMetadataStatus.UserOverride)
                && ((env.Now - new DateTime(_updatemetadatatimestamp, DateTimeKind.Utc)) > UpdateMetadata.UpdateInterval);
			// This second trigger forces an update for any timestamp older than UpdateIfOlderThan,
			// whatever the status and reference checks above decided.
			if (!should_updatemetadata && UpdateMetadata.UpdateIfOlderThan != null && new DateTime(_updatemetadatatimestamp , DateTimeKind.Utc) < UpdateMetadata.UpdateIfOlderThan.Value) {
				should_updatemetadata = true;
			}
            if (_in_updatemetadata && !should_updatemetadata)
            {
                env.Library.UpdateMetadata.RemoveTrack(this);
                _in_updatemetadata = false;
            }
            if (!_in_updatemetadata && should_updatemetadata)
            {
                env.Library.UpdateMetadata.AddTrack(this);
                _in_updatemetadata = true;
            }
        }
        /// <summary>
        /// The compact id keeps the raw numeric ids: the library track id, service id, source ids
        /// and signature.
        /// </summary>
        public TinyPersistentTrackId ToTinyPersistentId()
        {
            return new TinyPersistentTrackId
                       {
                           BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
                           LibraryTrackId = _trackid,
                           ServiceTrackId = _servicetrackid,
                           ExternalTrackIds = _sourceids.ToList(),
                           Signature = _signature
                       };
        }
        /// <summary>
        /// Source ids and the service id are merged into one external list as Sooids; a zero
        /// service id is left out. The signature is stored as raw bytes.
        /// </summary>
        public PersistentTrackId ToPersistentId()
        {
            var sourceids = new List<Sooid>();
            foreach (long trackid in _sourceids)
                sourceids.Add(TinySooid.Get(trackid));
            if (_servicetrackid != 0)
                sourceids.Add(TinySooid.Get(_servicetrackid));

            return new PersistentTrackId
                       {
                           BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
                           LibraryTrackId = TinySooid.Get(_trackid),
                           ExternalTrackIds = sourceids,
                           Signature = _signature != null ? _signature.Value.ToByteArray() : null
                       };
        }
        /// <summary>
        /// A match on library id, on signature, or on any external id shared with the source ids or
        /// service id is enough. The checks run in that order and return on the first hit.
        /// </summary>
        public bool Matches(TinyPersistentTrackId tpid)
        {
            if (tpid.LibraryTrackId != null && tpid.LibraryTrackId == _trackid)
                return true;
            if (tpid.Signature != null && _signature != null && tpid.Signature.Value.Equals(_signature.Value))
                return true;
            foreach (long trackid in tpid.ExternalTrackIds)
            {
                foreach (long trackid2 in _sourceids)
                    if (trackid == trackid2)
                        return true;
                if (_servicetrackid == trackid)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// True when any bit of the given flag is set.
        /// </summary>
        bool _Flag(LibraryTrackFlags flag)
        {
            return (_flags & flag) != 0;
        }
        public long TrackId { get { return _trackid; } }
        public long Timestamp { get { return _timestamp; } }
        public long InternalCreateTimestamp => _internalcreatetimestamp;
        public string Title { get { return _title; } }
        public string FilterKey { get { return _filterkey; } }
        public string SortKey { get { return _sortkey; } }
        public int TrackNumber { get { return _tracknumber; } }
        public int MediaNumber { get { return _medianumber; } }
        public string MediaTitle { get { return null; } }
        public bool ContainsExplicitContent { get { return _Flag(LibraryTrackFlags.ContainsExplicitContent); } }
        public bool IsPodcast { get { return _Flag(LibraryTrackFlags.IsPodcast); } }
        public bool IsRadioBan { get { return _Flag(LibraryTrackFlags.IsRadioBan); } }
        public bool IsAudioBook { get { return _Flag(LibraryTrackFlags.IsAudioBook); } }
        public bool IsDeleted { get { return _Flag(LibraryTrackFlags.IsDeleted); } }
        public bool IsAvailable { get { return _Flag(LibraryTrackFlags.IsAvailable); } }
        /// <summary>
        /// A track must be both available and playable under its rights to report playable.
        /// </summary>
        public bool IsPlayable { get { return _Flag(LibraryTrackFlags.IsAvailable) && _Flag(LibraryTrackFlags.IsPlayable); } }
        public bool IsCorrupt { get { return _Flag(LibraryTrackFlags.IsCorrupt); } }
        public bool IsDuplicate { get { return _album?.IsDuplicate ?? false; } }
        /// <summary>
        /// Reads _album without a null check; _Load guarantees an album once a load has completed.
        /// </summary>
        public bool IsHidden { get { return IsDuplicate || _isuserhidden || _album.IsHidden; } }
        public LibraryTrack DuplicateOf { get { return null; } }
        public bool IsTrackHidden { get { return _isuserhidden; } }
        public Guid StorageBackendId { get { return _storagebackendid; } }
        public bool IsPick { get { return _Flag(LibraryTrackFlags.IsPick); } }
        public bool IsLive { get { return _Flag(LibraryTrackFlags.IsLive); } }
        public int LengthMs { get { return _lengthms; } }
        /// <summary>
        /// Integer division truncates, so 59999 ms gives 59 seconds.
        /// </summary>
        public int LengthSeconds { get { return _lengthms / 1000; } }
        public bool HasLyrics { get { return _Flag(LibraryTrackFlags.HasMetadataLyrics) || _Flag(LibraryTrackFlags.HasLocalLyrics); } }
        public bool HasLRC { get { return _Flag(LibraryTrackFlags.HasMetadataLRC) || _Flag(LibraryTrackFlags.HasLocalLRC); } }
        public LibraryAlbum Album { get { return _album; } }
        public ShortList<LibraryCredit> Credits { get { return _credits; } }
        public LibraryPerformance Performance { get { return _performance; } }
        public string PartName { get { return _partname; } }
        public string SectionName { get { return _sectionname; } }
        public long FileKey { get { return _filekey; } }
        public DateTime ImportDate { get { return _importdate; } }
        /// <summary>
        /// The three ids use zero for none and return null in that case.
        /// </summary>
        public long? EditionId { get { return _editionid != 0 ? (long?)_editionid : null; } }
        public long? ServiceTrackId { get { return _servicetrackid != 0 ? (long?)_servicetrackid : null; } }
        public long? ServiceAlbumId { get { return _servicealbumid != 0 ? (long?)_servicealbumid : null; } }
        public bool IsIdentified { get { return _Flag(LibraryTrackFlags.IsIdentified); } }
        public MusicDb.FileFormat? FileFormat { get { return TinyFileFormat.GetFileFormat(_tinyformat); } }
        public Eldelin.Broker.Api.FileFormat? ApiFileFormat { get { return FileFormat.ToApi(); } }
        public int? SampleRate { get { return TinyFileFormat.GetSampleRate(_tinyformat); } }
        public int? BitRate { get { return (_bitrate != -1) ? _bitrate : (int?)null; } }
        public long? FrameCount { get { return (_framecount != -1) ? _framecount : (long?)null; } }
        public int? MQASampleRate { get { return (_mqasamplerate != -1) ? _mqasamplerate : (int?)null; } }
        /// <summary>
        /// Null for lossless formats. For other formats it is the bit rate, or null when the rate
        /// is unknown.
        /// </summary>
        public int? LossyBitRate { get { return IsLossless ? (int?)null : (_bitrate != -1) ? _bitrate : (int?)null; } }
        /// <summary>
        /// Null for lossy formats, which include any format code that cannot be decoded, since
        /// IsLossless is false for those.
        /// </summary>
        public int? BitsPerSample { get { return IsLossy ? null : TinyFileFormat.GetBitsPerSample(_tinyformat); } }
        public int? Channels { get { return TinyFileFormat.GetChannels(_tinyformat); } }
        public int Format { get { return _tinyformat; } }
        public bool IsLocal { get { return ContentSource == MediaSource.Library; } }
        public SHA1Hash? Signature => _signature;
        public VolumeNormalizationDataSource VolumeNormalizationDataSource => _volume_normalization_source;
        public StreamChannelLayout ChannelLayout => _channellayout;
        public ClumpingData ClumpingData => new ClumpingData(_clumpingpath, _clumpingdata_bytes);
        public int ClumpingVersion => _clumpingversion;
        /// <summary>
        /// These FolderItem members go through Read; the track count is always 1.
        /// </summary>
        string FolderItem.PathName { get { return Read(self => FolderUtils.GetFileName(self._clumpingpath)); } }
        long? FolderItem.FileSize { get { return Read(self => self._filesize); } }
        int? FolderItem.TrackCount { get { return 1; } }
        DateTime? FolderItem.ModificationTime { get { return Read(self => self._mtime); } }
        DateTime? FolderItem.AddedTime { get { return Read(self => self._ctime); } }
        ContentLocation FolderItem.ContentLocation { get { return Read(self => new ContentLocation(self.StorageBackendId, self.ClumpingPath)); } }
        /// <summary>
        /// Prefers the service id and falls back to the first source id; null when neither exists.
        /// </summary>
        internal long? ExternalTrackId { get { return ServiceTrackId ?? (SourceIds.Count != 0 ? (long?)SourceIds[0] : null); } }
        /// <summary>
        /// Track gain and peak fall back to the album values when the track values are NaN, and
        /// return null when both are NaN.
        /// </summary>
        public double? TrackGain => double.IsNaN(_trackgain) ? (double.IsNaN(_albumgain) ? (double?)null : _albumgain) : _trackgain;
        public double? TrackPeak => double.IsNaN(_trackpeak) ? (double.IsNaN(_albumpeak) ? (double?)null : _albumpeak) : _trackpeak;
        /// <summary>
        /// When no album gain is stored, the lowest TrackGain across the album's tracks is used,
        /// ignoring nulls. For example, tracks at -6.2 and -7.1 give -7.1. AlbumPeak takes the
        /// highest TrackPeak the same way.
        /// </summary>
        public double? AlbumGain => double.IsNaN(_albumgain) ? _album.Tracks.Select(x => x.TrackGain).Min() : _albumgain;
        public double? AlbumPeak => double.IsNaN(_albumpeak) ? _album.Tracks.Select(x => x.TrackPeak).Max() : _albumpeak;
        public double? LoudnessRange => double.IsNaN(_loudnessrange) ? (double?)null : _loudnessrange;
        public int? AnalysisVersion => _analysisversion != 0 ? (int?)_analysisversion : null;
        /// <summary>
        /// Always has a value, unlike AnalysisVersion, because 0 is not mapped to null.
        /// </summary>
        public int? TagExtractVersion => _tagextractversion;
        public bool IsExportSupported => IsLocal && !IsCorrupt;
        public bool IsDownloadSupported => IsExportSupported;
        public bool IsSyncSupported => IsLocal && !IsCorrupt;
        internal DateTime? MetadataLookupStatusTimestamp
        {
            get
            {
                return (_metadataupdatestatustimestamp != 0)
                           ? new DateTime(_metadataupdatestatustimestamp, DateTimeKind.Utc)
                           : (DateTime?)null;
            }
        }
        /// <summary>
        /// These enumerables filter the credits lazily on each enumeration; Performers includes
        /// ensembles as well as performers.
        /// </summary>
        internal IEnumerable<LibraryPerformer> MainPerformers { get { return _credits.Where(x => x.Type == CreditType.Performer).Select(x => x.Performer); } }
        internal IEnumerable<LibraryPerformer> Composers { get { return _credits.Where(x => x.Type == CreditType.Composer).Select(x => x.Performer); } }
        internal IEnumerable<LibraryPerformer> Conductors { get { return _credits.Where(x => x.Type == CreditType.Conductor).Select(x => x.Performer); } }
        internal IEnumerable<LibraryPerformer> Performers { get { return _credits.Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Ensemble).Select(x => x.Performer); } }
        public string ClumpingPath { get { return _clumpingpath; } }
        public string ClumpingDirectory { get { return ClumpingUtils.GetClumpingDirectory(_clumpingpath, false); } }
        internal bool NeedsReTagExtract { get { return _in_retagextract; } }
        internal bool NeedsAnalysis { get { return _in_analysis; } }
        public CheapSet<LibraryTag> Tags { get { return _tags; } }
        internal bool HasLocalLyrics { get { return _Flag(LibraryTrackFlags.HasLocalLyrics); } }
        internal bool HasLocalLRC { get { return _Flag(LibraryTrackFlags.HasLocalLRC); } }
        internal bool HasMetadataLyrics { get { return _Flag(LibraryTrackFlags.HasMetadataLyrics); } }
        internal bool HasMetadataLRC { get { return _Flag(LibraryTrackFlags.HasMetadataLRC); } }
        internal LibraryFolder Folder { get { return _folder; } }

        /// <summary>
        /// Unites the album's main performers with this track's performer, conductor and featured
        /// credits. The set removes duplicates.
        /// </summary>
        internal HashSet<LibraryPerformer> AggregatedArtists
        {
            get
            {
                var set = new HashSet<LibraryPerformer>(_album.MainPerformers);
                foreach (LibraryCredit credit in _credits)
                {
                    if (credit.Type == CreditType.Performer || credit.Type == CreditType.Conductor || credit.Type == CreditType.Featured)
                        set.Add(credit.Performer);
                }
                return set;
            }
        }
        /// <summary>
        /// Unites the composer credits with the composers of the performance's work, when there is
        /// a performance.
        /// </summary>
        internal IEnumerable<LibraryPerformer> AggregatedComposers
        {
            get
            {
                var set = new HashSet<LibraryPerformer>(Composers);
                if (Performance != null)
                    set.AddAll(Performance.Work.Composers);
                return set.Distinct();
            }
        }
        public int? NoiseStartMs { get { return (_noisestartms != -1) ? _noisestartms : (int?)null; } }
        public int? NoiseEndMs { get { return (_noiseendms != -1) ? _noiseendms : (int?)null; } }
        public bool? IsDts { get { return _Flag(LibraryTrackFlags.IsDts); } }
        /// <summary>
        /// Decodes the packed format and passes it with bit rate and MQA presence to TrackQuality.
        /// Tidal, Qobuz, KKBox and network-share sources count as service content.
        /// </summary>
        internal ulong GetQuality(bool ignoreContentSource = false, bool verbose=false)
        {
            MusicDb.FileFormat? fileFormatEnum;
            int? sampleRate;
            int? bitsPerSample;
            int? channels;
            TinyFileFormat.Unpack(_tinyformat, out fileFormatEnum, out sampleRate, out bitsPerSample, out channels);
            TrackQualityParameter param = new TrackQualityParameter
            {
                Track = this,
                FileFormat = TrackQuality.MusicDBFormatToString(fileFormatEnum),
                SampleRate = sampleRate,
                BitsPerSample = bitsPerSample,
                Channels = channels,
                Bitrate = _bitrate,
                IsMQA = (MQASampleRate != null),
                IsLibrary = true,
                IsService = IsTidal || IsQobuz || IsKKBox || ContentSource.HasFlag(MediaSource.NetworkShare)
            };
            return TrackQuality.Parse(param, ignoreContentSource, verbose);
        }
        internal Guid? MetadataLookupClumpId { get { return (_metadatalookup_clumpid == Guid.Empty) ? (Guid?)null : _metadatalookup_clumpid; } }
        internal ShortList<long> SourceIds { get { return _sourceids; } }
        internal bool IsTidal { get { return (ContentSource == MediaSource.Tidal); } }
        internal bool IsQobuz { get { return (ContentSource == MediaSource.Qobuz); } }
        internal bool IsKKBox { get { return (ContentSource == MediaSource.KKBOX); } }
        internal long? TidalId { get { return (ContentSource == MediaSource.Tidal) ? (long?)_filekey : null; } }
        internal long? QobuzId { get { return (ContentSource == MediaSource.Qobuz) ? (long?)_filekey : null; } }
        internal long? KKBoxId { get { return (ContentSource == MediaSource.KKBOX) ? (long?)_filekey : null; } }
        internal NullDateValue PerformanceStartDate { get { return _performance_startdate; } }
        internal NullDateValue PerformanceEndDate { get { return _performance_enddate; } }
        internal string PerformanceLocation { get { return _performance_location; } }
        internal long? RecordingId { get { return _recordingid; } }
        public long? ZalsabexTrackId => Read(self => self._roontrackid);
        internal ShortList<SHA1Hash> PrimaryClumpingInvalidationKeys => _primary_clumping_invalidation;
        internal ShortList<SHA1Hash> SecondaryClumpingInvalidationKeys => _secondary_clumping_invalidation;
        internal bool IsLossy => !IsLossless;

        /// <summary>
        /// Lists the lossless formats. An unknown or undecodable format is treated as lossy.
        /// </summary>
        internal bool IsLossless
        {
            get
            {
                MusicDb.FileFormat? fileformat = TinyFileFormat.GetFileFormat(_tinyformat);
                if (fileformat == null)
                    return false;
                switch (fileformat)
                {
                    case MusicDb.FileFormat.Alac:
                    case MusicDb.FileFormat.Ape:
                    case MusicDb.FileFormat.Flac:
                    case MusicDb.FileFormat.Wav:
                    case MusicDb.FileFormat.LossyWav:
                    case MusicDb.FileFormat.Aiff:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the state timestamp of the first entry that is a favorite for the profile.
        /// </summary>
        internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
        {
            foreach (LibraryProfileFavoriteBanData data in _profiledata)
                if (data.ProfileId == profileid && data.IsFavorite)
                    return data.StateTimestamp;
            return null;
        }
        internal bool GetIsFavorite(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }
        internal bool GetIsFavoriteAnyProfile()
        {
            return _profiledata.Any(x => x.IsFavorite);
        }
        internal bool GetIsBanned(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }
        public bool GetIsListenLater(Guid profileid)
        {
            return _listenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }
        /// <summary>
        /// Returns the first play entry for the profile, or 0 when there is none.
        /// </summary>
        internal int GetPlayCount(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
                if (_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].PlayCount;
            return 0;
        }
        internal int GetSecondsPlayed(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
                if (_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].SecondsPlayed;
            return 0;
        }
        /// <summary>
        /// Reads the same per-profile entries as the non-aggregated methods and returns the same
        /// values.
        /// </summary>
        internal int GetPlayCountAggregated(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
                if (_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].PlayCount;
            return 0;
        }
        internal int GetSecondsPlayedAggregated(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
                if (_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].SecondsPlayed;
            return 0;
        }
        internal DateTime? GetLastPlay(Guid profileid)
        {
            foreach (LibraryProfileLastPlay lastplay in _lastplay)
                if (lastplay.ProfileId == profileid)
                    return lastplay.LastPlay;
            return null;
        }
        internal DateTime? GetLastPlayAggregated(Guid profileid)
        {
            foreach (LibraryProfileLastPlay lastplay in _lastplay)
                if (lastplay.ProfileId == profileid)
                    return lastplay.LastPlay;
            return null;
        }
        /// <summary>
        /// The normalized count is the aggregated play count.
        /// </summary>
        int ILibraryNormalizedPlayCount.GetNormalizedPlayCount(Guid profileid)
        {
            return GetPlayCountAggregated(profileid);
        }
        /// <summary>
        /// Derived from the Sooid type of the file key, so it cannot disagree with the Tidal, Qobuz
        /// and KKBox ids below.
        /// </summary>
        public MediaSource ContentSource => Api.Utils.GetMediaSource(TinySooid.GetType(_filekey));
        /// <summary>
        /// The lastfirst argument is ignored and the usual order applies.
        /// </summary>
        public int CompareTo(LibraryTrack other, bool lastfirst)
        {
            return CompareTo(other);
        }
        /// <summary>
        /// Example: media 1 track 3 sorts before media 2 track 1. Equal numbers fall to the sort
        /// key, and the track id breaks the final tie so no two tracks compare equal.
        /// </summary>
        public int CompareTo(LibraryTrack other)
        {
            int cmp;
            if ((cmp = MediaNumber.CompareTo(other.MediaNumber)) != 0)
                return cmp;
            if ((cmp = TrackNumber.CompareTo(other.TrackNumber)) != 0)
                return cmp;
            if ((cmp = SortKey.CompareTo(other.SortKey)) != 0)
                return cmp;
            return TrackId.CompareTo(other.TrackId);
        }
        internal CheapSet<Image> Images { get { return _images; } }
        public double? Popularity => _popularity;
        internal LibraryTrackMetadataStatus MetadataStatus => _metadatastatus;
        /// <summary>
        /// Returns null when there is no path or the storage backend has no prefix. The cached key
        /// has its leading '/' removed so exactly one '/' joins it to the prefix.
        /// </summary>
        public string GetPathSortKey(Library library)
        {
            if (_clumpingpath == null)
                return null;
            string prefix = library.StorageManager.GetPathPrefix(_storagebackendid);
            if (prefix == null)
                return null;
            if (_keyclumpingpath == null)
                _keyclumpingpath = KeyNameHelper.DefaultSortKey(_clumpingpath, true).TrimStart('/');
            return prefix + '/' + _keyclumpingpath;
        }
        public string SafePartName => Read(self => self._partname);
        public string SafeSectionName => Read(self => self._sectionname);
        public int SafeFormat => Read(self => self.Format);
        /// <summary>
        /// Adds the MQA rate to the display format when one is known.
        /// </summary>
        public string SafeFormatString
        {
            get
            {
                string formatString = TinyFileFormat.ToDisplayString(SafeFormat, SafeChannelLayout);
                int? mqasamplerate = MQASampleRate;
                if (mqasamplerate != null)
                    formatString += ", MQA " + TinyFileFormat.SampleRateToString(mqasamplerate);
                return formatString;
            }
        }
        public string SafeFileFormatString => TinyFileFormat.ToFileFormatString(SafeFormat);
        public int? SafeSampleRate => TinyFileFormat.ToSampleRate(SafeFormat);
        public int? SafeBitDepth => TinyFileFormat.ToBitDepth(SafeFormat);
        public int? SafeChannels => TinyFileFormat.ToChannel(SafeFormat);
        public StreamChannelLayout SafeChannelLayout => Read(self => self.ChannelLayout);
        /// <summary>
        /// Read only captures the array reference; the projection runs afterwards on that snapshot,
        /// and entries whose playlist converts to null are dropped.
        /// </summary>
        public DataList<Api.Playlist> SafePlaylists
        {
            get
            {
                PlaylistRefCount[] playlists = Read(self => self._playlists);
                return playlists != null
                    ? playlists.Select(x => (Api.Playlist)x.Playlist).Where(x => x != null).ToDataList()
                    : EmptyDataList<Api.Playlist>.Instance;
            }
        }
        public DataList<Sooid> SafePlaylistIds => SafePlaylists.Select(x => x.PlaylistId).ToDataList();
        public LibraryPerformance SafePerformance => Read(self => self._performance);
        public DataList<long> SafeSourceIds => Read(self => self._sourceids.ToDataList());
        public DataList<Credit> SafeCredits => Read(self => self._credits.Select(x => x.ToApiCredit()).ToDataList());
        public bool SafeIsTrackHidden => Read(self => self.IsTrackHidden);
        public bool SafeIsLive => Read(self => self.IsLive);
        public int? SafeLossyBitRate => Read(self => self.LossyBitRate);
        public int? SafeMQASampleRate => Read(self => self.MQASampleRate);
        #region TrackLite
        /// <summary>
        /// The explicit TrackLite members go through Read. TrackBase.Source is always Library,
        /// while ContentSource reports the actual origin.
        /// </summary>
        long TrackBase.TrackId => _trackid;
        Api.Broker TrackBase.Broker => Modules.Core.Api;
        MediaSource TrackBase.Source => MediaSource.Library;
        string TrackLite.Title => Read(self => self.Title);
        string TrackLite.SortKey => Read(self => self.SortKey);
        bool TrackLite.HasLyrics => Read(self => self.HasLyrics);
        AlbumLite TrackLite.Album => Read(self => self.Album);
        int TrackLite.LengthSeconds => Read(self => self.LengthMs / 1000);
        bool TrackLite.IsPick => Read(self => self.IsPick);
        bool TrackLite.IsLive => Read(self => self.IsLive);
        int TrackLite.TrackNumber => Read(self => self.TrackNumber);
        int TrackLite.MediaNumber => Read(self => self.MediaNumber);
        double? TrackLite.Popularity => Read(self => self._popularity);
        bool TrackLite.IsPlayable => Read(self => self.IsPlayable);
        bool TrackLite.IsAvailable => Read(self => self.IsAvailable);
        bool TrackLite.IsDeleted => Read(self => self.IsDeleted);
        bool TrackLite.IsDuplicate => Read(self => self.IsDuplicate);
        bool TrackLite.IsHidden => Read(self => self.IsHidden);
        MediaSource TrackLite.ContentSource => Read(self => self.ContentSource);
        bool TrackLite.ContainsExplicitContent => Read(self => self.ContainsExplicitContent);
        long? TrackLite.LibraryTrackId => Read(self => (long?)self._trackid);
        bool TrackLite.IsExportSupported => Read(self => self.IsExportSupported);
        bool TrackLite.IsDownloadSupported => Read(self => self.IsDownloadSupported);
        bool TrackLite.IsCorrupt => Read(self => self.IsCorrupt);
        ProfileData<bool> TrackLite.IsFavorite => Read(self => new IsFavoriteProfileData(_profiledata));
        ProfileData<bool> TrackLite.IsBanned => Read(self => new IsBannedProfileData(_profiledata));
        ProfileData<bool> TrackLite.IsListenLater => Read(self => new IsListenLaterPendingData(_listenlaterdata));
        ProfileData<PlayInfo> TrackLite.PlayInfo => Read(self => new PlayInfoProfileData(_lastplay));
        ProfileData<PlayInfo> TrackLite.PlayInfoAggregated => Read(self => new PlayInfoProfileData(_lastplay));
        DataList<TagLite> TrackLite.Tags => Read(self => self._tags.Select(x => (TagLite)x).ToDataList());
        DataList<Credit> TrackLite.Credits => Read(self => self._credits.Select(x => x.ToApiCredit()).ToDataList());
        PerformanceLite TrackLite.Performance => Read(self => self.Performance);
        DateTime? TrackLite.ImportDate => Read(self => ImportDate);
        NullDate TrackLite.PerformanceStartDate => Read(self => self._performance_startdate.ToNullDate());
        NullDate TrackLite.PerformanceEndDate => Read(self => self._performance_enddate.ToNullDate());
        string TrackLite.PerformanceLocation => Read(self => self._performance_location);
        long? TrackLite.RecordingId => Read(self => self._recordingid);
        string TrackLite.PartName => Read(self => self._partname);
        string TrackLite.SectionName => Read(self => self._sectionname);
        string TrackLite.Format => SafeFormatString;
        string TrackLite.FileFormat => SafeFileFormatString;
        int? TrackLite.SampleRate => SafeSampleRate;
        int? TrackLite.BitDepth => SafeBitDepth;
        int? TrackLite.Channels => SafeChannels;
        string TrackLite.DebugType => "LibraryTrack";
        #endregion
        #region TrackCollection
        /// <summary>
        /// Notifies every handler registered on the shared Changed event, passing this track.
        /// </summary>
        public override void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
        public event Action<TrackLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion
        #region Tags
        /// <summary>
        /// Adding a tag that is already present does nothing and leaves the track clean.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_tags.Contains(tag))
                return;
            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Add(tag);
        }
        /// <summary>
        /// Removing a tag that is absent does nothing.
        /// </summary>
        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
                return;
            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Remove(tag);
        }
        #endregion
        #region Playlist
        /// <summary>
        /// One entry per playlist, with Count holding how many times the track appears in that
        /// playlist.
        /// </summary>
        struct PlaylistRefCount
        {
            public Playlist Playlist;
            public int Count;
        }

        /// <summary>
        /// A playlist already listed only has its count raised. A new playlist is placed at index 0
        /// and the old entries shift up one: [A:2] plus B gives [B:1, A:2].
        /// </summary>
        public void Associate(LibraryMutationEnv env, Playlist playlist)
        {
            WriteBarrier();
            if (_playlists != null)
                for (int i = 0; i < _playlists.Length; i++)
                {
                    if (_playlists[i].Playlist == playlist)
                    {
                        _playlists[i].Count++;
                        return;
                    }
                }
            var newlist = new PlaylistRefCount[_playlists == null ? 1 : _playlists.Length + 1];
            if (_playlists != null)
                _playlists.CopyTo(newlist, 1);
            newlist[0].Playlist = playlist;
            newlist[0].Count = 1;
            _playlists = newlist;
        }
        /// <summary>
        /// A playlist that is not listed is ignored. When a count reaches 0 the entry is removed,
        /// and removing the last entry sets the array back to null.
        /// </summary>
        public void Disassociate(LibraryMutationEnv env, Playlist playlist)
        {
            WriteBarrier();
            if (_playlists != null)
                for (int i = 0; i < _playlists.Length; i++)
                {
                    if (_playlists[i].Playlist == playlist)
                    {
                        _playlists[i].Count--;
                        if (_playlists[i].Count == 0)
                        {
                            if (_playlists.Length == 1)
                            {
                                _playlists = null;
                                return;
                            }
                            _playlists = _playlists.Where(x => x.Count > 0)
                                .ToArray();
                        }
                        return;
                    }
                }
        }
        #endregion Playlist

        /// <summary>
        /// Missing album or title show as placeholders, so this works on partly loaded tracks.
        /// </summary>
        public override string ToString()
        {
            if (Album == null)
                return "LibraryTrack[" + _trackid + ", <noalbum> - " + (Title ?? "<notitle>") + "]";
            return "LibraryTrack[" + _trackid + ", " + (Album.Title ?? "<notitle>") + " - " + (Title ?? "<notitle>") + "]";
        }
        #region ISortableTrack
        ISortableAlbum ISortableTrack.Album => _album;
        int ISortableTrack.TrackNumber => _tracknumber;
        int ISortableTrack.MediaNumber => _medianumber;
        string ISortableTrack.FilterKey => FilterKey;
        string ISortableTrack.SortKey => SortKey;
        long ISortableTrack.TrackId => _trackid;
        DateTime? ISortableTrack.ImportDate => _importdate;
        long ISortableTrack.LengthMs => _lengthms;
        ulong ISortableTrack.GetQuality(bool ignoreContentSource, bool verbose) => GetQuality(ignoreContentSource,verbose);
        double? ISortableTrack.LoudnessRange => _loudnessrange;
        int ISortableTrack.GetPlayCount(SortEnv env) => GetPlayCount(env.ProfileId.GuidData);
        DateTime? ISortableTrack.GetLastPlay(SortEnv env) => GetLastPlay(env.ProfileId.GuidData);
        string ISortableTrack.GetPathSortKey(SortEnv env) { return env.Library != null ? GetPathSortKey(env.Library) : null; }
        /// <summary>
        /// Composers from the performance's work come first, then composer credits, with duplicates
        /// dropped in that order. One composer gives that composer's filter key; several are joined
        /// with spaces and run through the filter-key helper again.
        /// </summary>
        string ISortableTrack.GetComposersFilterKey(SortEnv env)
        {
            var artists = new List<LibraryPerformer>();
            if (Performance != null)
                foreach (var x in Performance.Work.Composers)
                    if (!artists.Contains(x))
                        artists.Add(x);
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Composer)
                    if (!artists.Contains(credit.Performer))
                        artists.Add(credit.Performer);
            if (artists.Count == 0)
                return null;
            if (artists.Count == 1)
                return artists[0].GetFilterKey(env);
            var names = from artist in artists
                        select ((ISortablePerformer)artist).GetFilterKey(env);
            return KeyNameHelper.DefaultFilterKey(String.Join(" ", names), true);
        }
        /// <summary>
        /// Sets env.SortAsComposer as a side effect. When a performance exists, its work's first
        /// composer is used even if composer credits exist; otherwise the first composer credit is
        /// used.
        /// </summary>
        string ISortableTrack.GetPartialComposersSortKey(SortEnv env)
        {
            env.SortAsComposer = true;
            if (Performance != null)
                return ((ISortablePerformer)Performance.Work.Composers.First).GetComposerSortKey(env);
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Composer)
                    return ((ISortablePerformer)credit.Performer).GetComposerSortKey(env);
            return null;
        }
        /// <summary>
        /// Builds the same deduplicated composer list as the filter-key version, but joins composer
        /// sort keys with spaces and does not post-process them.
        /// </summary>
        string ISortableTrack.GetComposersSortKey(SortEnv env)
        {
            var artists = new List<LibraryPerformer>();
            env.SortAsComposer = true;
            if (Performance != null)
                foreach (var x in Performance.Work.Composers)
                    if (!artists.Contains(x))
                        artists.Add(x);
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Composer)
                    if (!artists.Contains(credit.Performer))
                        artists.Add(credit.Performer);
            if (artists.Count == 0)
                return null;
            if (artists.Count == 1)
                return ((ISortablePerformer)artists[0]).GetComposerSortKey(env);
            var names = new String[artists.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = ((ISortablePerformer)artists[i]).GetComposerSortKey(env);
            return String.Join(" ", names);
        }
        /// <summary>
        /// Uses only the first performer credit, or null when there is none.
        /// </summary>
        string ISortableTrack.GetPartialMainPerformersSortKey(SortEnv env)
        {
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Performer)
                    return ((ISortablePerformer)credit.Performer).GetPerformerSortKey(env);
            return null;
        }
        /// <summary>
        /// Performer credits are deduplicated in credit order, and their sort keys are joined with
        /// spaces.
        /// </summary>
        string ISortableTrack.GetMainPerformersSortKey(SortEnv env)
        {
            var artists = new List<LibraryPerformer>();
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Performer)
                    if (!artists.Contains(credit.Performer))
                        artists.Add(credit.Performer);
            if (artists.Count == 0)
                return null;
            if (artists.Count == 1)
                return ((ISortablePerformer)artists[0]).GetPerformerSortKey(env);
            var names = new String[artists.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = ((ISortablePerformer)artists[i]).GetPerformerSortKey(env);
            return String.Join(" ", names);
        }
        /// <summary>
        /// Filter keys of the deduplicated performers are joined with spaces and passed through the
        /// filter-key helper; a single performer's key is returned unchanged.
        /// </summary>
        string ISortableTrack.GetMainPerformersFilterKey(SortEnv env)
        {
            var artists = new List<LibraryPerformer>();
            foreach (var credit in _credits)
                if (credit.Type == CreditType.Performer)
                    if (!artists.Contains(credit.Performer))
                        artists.Add(credit.Performer);
            if (artists.Count == 0)
                return null;
            if (artists.Count == 1)
                return ((ISortablePerformer)artists[0]).GetFilterKey(env);
            var names = from artist in artists
                        select ((ISortablePerformer)artist).GetFilterKey(env);
            return KeyNameHelper.DefaultFilterKey(String.Join(" ", names), true);
        }
        #endregion ISortableTrack
    }
}
