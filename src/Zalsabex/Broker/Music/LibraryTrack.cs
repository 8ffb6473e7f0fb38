/*
 * Keeps one library track's state in memory, loaded from a TrackLiteData record, and keeps the
 * library's lookup indexes and related objects (album, performers, performance, folder, tags,
 * playlists) consistent with it. Every change goes through a LibraryMutationEnv. The constructor
 * or Load marks the track dirty and calls _Load, which re-keys indexes and, while the track has
 * references, detaches from related objects with OnDead, copies the record's fields and reattaches
 * with OnAlive. OnCompute later derives availability, reconciles work-queue memberships and
 * reloads per-profile favorite, listen-later and play data. Interface members for other threads
 * wrap field access in Read, and mutators call WriteBarrier first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Zalsabex.BitsManagement;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Base;
using MusicDb;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using FileFormat = MusicDb.FileFormat;
using Eldelin.Broker.Music;
using BrokerUtils = Eldelin.Broker.BrokerUtils;

namespace Zalsabex.Broker.Music
{
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    /// <summary>
    /// A library track object that also serves as the track, folder item, favorite, listen-later
    /// and sortable view of itself, so one instance backs several read interfaces.
    /// </summary>
    public class LibraryTrack : LibraryObject<LibraryTrack>
        , TrackLite
        , TrackBase
        , FavoriteLite
        , FolderItem
        , ListenLaterLite
        , IComparable<LibraryTrack>, ILibraryNormalizedPlayCount
        , IToPersistentId<PersistentTrackId, TinyPersistentTrackId>
        , ISortableTrack
    {
        /// <summary>
        /// Feature bit read in _Load; when it is on, each track found unplayable because of its
        /// rights is written to the debug log with a reason.
        /// </summary>
        private static readonly Bit _bit_log_streaming_availability = Bits.Get("zalsabex.broker.core.log_streaming_availability");

        /// <summary>
        /// Per-profile play records, replaced as a whole array by OnCompute and read by the
        /// GetPlayCount, GetSecondsPlayed and GetLastPlay lookups; empty until the first compute,
        /// so those lookups return 0 or null.
        /// </summary>
        internal LibraryProfileLastPlay[] _lastplay = Array.Empty<LibraryProfileLastPlay>();
        /// <summary>
        /// Per-profile favorite and ban entries, reloaded in OnCompute; the favorite and ban
        /// lookups scan it linearly and take the first match.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profiledata = Array.Empty<LibraryProfileFavoriteBanData>();
        /// <summary>
        /// Per-profile listen-later entries, reloaded in OnCompute alongside the favorite data and
        /// read by GetIsListenLater.
        /// </summary>
        internal LibraryProfileListenLaterData[] _listenlaterdata = Array.Empty<LibraryProfileListenLaterData>();

        /// <summary>
        /// Marks the new track dirty and registers it in the library's id index before _Load runs,
        /// so the index already resolves the id while the rest of the state is filled in and the
        /// other indexes are updated.
        /// </summary>
        public LibraryTrack(LibraryMutationEnv env, TrackLiteData track)
        {
            env.Dirty(this, true, DirtyFlag.Load);

            // The track id is readonly and set only here; Load never changes it, so a track keeps
            // its id-index entry until Delete removes it.
            _trackid = track.TrackId;
            env.Library.InsertTrackById(_trackid, this);

            _Load(env, track);
        }

        /// <summary>
        /// Shallow copy with two exceptions. The playlist array holds structs whose Count is
        /// changed in place by Associate and Disassociate, so the copy gets its own array and count
        /// changes on one instance do not reach the other; the tag set is copied for the same
        /// reason, since Associate and Disassociate add and remove tags in place.
        /// </summary>
        protected override LibraryTrack Copy()
        {
            var r = (LibraryTrack) MemberwiseClone();
            if(_playlists != null)
                r._playlists = _playlists.ToArray();
            r._tags = _tags.Copy();
            return r;
        }

        /// <summary>
        /// Marks this track for a reload pass, passing false where the constructor passes true.
        /// </summary>
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        /// <summary>
        /// Reloads an existing track from a new record. WriteBarrier comes before any field
        /// changes, then the track is marked dirty, and only then does _Load replace the state.
        /// </summary>
        public void Load(LibraryMutationEnv env, TrackLiteData track)
        {
            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, track);
        }

        /// <summary>
        /// Order matters here: index keys are swapped first, then the track detaches from its old
        /// related objects, fields are replaced, and it reattaches to the new ones at the end, so
        /// retain and release calls stay balanced against the objects the track actually pointed
        /// to.
        /// </summary>
        private void _Load(LibraryMutationEnv env, TrackLiteData track)
        {
            LibraryAlbum newAlbum;

            // The recording-id index is re-keyed only when the id changes: the old key is removed
            // before the new one is inserted, and a null id means the track is absent from that
            // index.
            if(track.RecordingId != _recordingid)
            {
                if(_recordingid != null)
                    env.Library.RemoveTrackByRecordingId(this, _recordingid.Value);

                _recordingid = track.RecordingId;

                if(_recordingid != null)
                    env.Library.InsertTrackByRecordingId(this, _recordingid.Value);
            }

            // The same remove-then-insert re-keying as for the recording id, applied to the index
            // keyed by _roontrackid.
            if(track.ZalsabexTrackId != _roontrackid)
            {
                if(_roontrackid != null)
                    env.Library.RemoveTrackByZalsabexTrackId(this, _roontrackid.Value);

                _roontrackid = track.ZalsabexTrackId;

                if(_roontrackid != null)
                    env.Library.InsertTrackByZalsabexTrackId(this, _roontrackid.Value);
            }

            // While the track is referenced, OnDead releases the current album, credits,
            // performance and folder before any of those fields are replaced; the matching OnAlive
            // at the end of this method retains the new ones.
            if(HasReferences)
                OnDead(env);

            // The album is looked up without creating it. When it moves, NoteTrackMoved runs only
            // if both the old and new albums exist, and both albums are marked dirty so each one
            // recomputes its track list.
            newAlbum = env.Library.GetAlbumById(track.AlbumId, false, false);
            if(_album != newAlbum)
            {
                if(_album != null && newAlbum != null)
                    env.Library.Index.NoteTrackMoved(_album.AlbumId, newAlbum.AlbumId);

                if(_album != null)
                    env.Dirty(_album, false, DirtyFlag.Load);

                _album = newAlbum;

                if(_album != null)
                    env.Dirty(_album, false, DirtyFlag.Load);
            }
            // A track must always resolve to an album; a record whose AlbumId is not found stops
            // the load here with an exception.
            if(_album == null)
                throw new InvalidOperationException();
            // All flags are rebuilt from the record below. IsAvailable is cleared here too and is
            // set again only by OnCompute.
            _flags = LibraryTrackFlags.None;

            // These three sequence numbers are compared in OnCompute with the library's current
            // settings sequences to decide whether the track joins the track, clumping and compute
            // settings queues.
            _library_settings_track_seq = track.TrackSettingsSeq;
            _library_settings_clumping_seq = track.ClumpingSettingsSeq;
            _library_settings_compute_seq = track.ComputeSettingsSeq;

            _filekey = track.FileKey;
            _storagebackendid = track.StorageBackendId;
            _signature = track.Signature;

            // The new path is compared with the current one, which is read back out of the
            // compressed path. On a change the cached sort key in _keyclumpingpath is dropped, so
            // GetPathSortKey rebuilds it from the new path.
            if(_clumpingpath != track.ClumpingPath)
            {
                _compressedclumpingpath = new Eldelin.CompressedPath(track.ClumpingPath, env.Library._deduper);
                _keyclumpingpath = null;
            }

            // Only local tracks get a folder, keyed by storage backend and the directory part of
            // the clumping path; ContentSource is derived from _filekey, which was set just above.
            if(ContentSource == MediaSource.Local)
            {
                _folder = env.Library.GetFolder(new FolderKey() {
                    LocationId = _storagebackendid
                    , RelativePath = FolderUtils.GetDirectoryName(_clumpingpath)
                });
            }

            if(track.IsDeleted)
                _flags |= LibraryTrackFlags.IsDeleted;

            _importdate = track.ImportDate;
            // Guid.Empty stands for "no lookup clump" in storage; MetadataLookupClumpId turns it
            // back into null.
            _metadatalookup_clumpid = track.MetadataLookupClumpId ?? Guid.Empty;
            // A missing analysis version is stored as 0, which AnalysisVersion reports back as
            // null; the same 0 counts as below any positive minimum in OnCompute's analysis check.
            _analysisversion = (byte)(track.AnalysisVersion ?? 0);
            _tagextractversion = (byte)track.TagExtractVersion;
            // -1 marks an absent noise boundary; NoiseStartMs and NoiseEndMs map it back to null,
            // and the 48k rescale below skips negative values.
            _noisestartms = track.NoiseStartMs ?? -1;
            _noiseendms = track.NoiseEndMs ?? -1;
            _volume_normalization_source = track.VolumeNormalizationDataSource;

            // NaN marks a missing gain, peak or loudness range, so the double fields need no
            // nullable wrapper; the TrackGain, AlbumGain and related properties apply fallbacks
            // when they read them.
            _trackgain = track.TrackGain ?? double.NaN;
            _trackpeak = track.TrackPeak ?? double.NaN;
            _albumgain = track.AlbumGain ?? double.NaN;
            _albumpeak = track.AlbumPeak ?? double.NaN;
            _loudnessrange = track.LoudnessRange ?? double.NaN;

            _filesize = track.FileSize;

            // A stored tick count of 0 means unknown, so the time becomes null instead of a
            // DateTime at the start of year 1.
            _mtime = track.ModificationTime == 0 ? null : new DateTime(track.ModificationTime, DateTimeKind.Utc);
            _ctime = track.CreationTime == 0 ? null : new DateTime(track.CreationTime, DateTimeKind.Utc);

            // The modulo also matches multiples such as 96000. A null sample rate yields a null
            // remainder, which never equals 0, so unknown formats are skipped. Example: version 3,
            // 48000 Hz, noise start 4800 ms becomes (int)(4800 * 44100 / 48000) = 4410 ms.
            if(_analysisversion < 5 && TinyFileFormat.GetSampleRate(track.Format) % 48000 == 0)
            {
                // An older track that has 48k sample rate, but wasn't analyzed with
                // analysis version 5 that adjusted properly for 48k MMS'ing. Make this
                // true by adjusting noise start and end times.
                if(_noisestartms >= 0)
                    _noisestartms = (int)(_noisestartms * 44100d / 48000d);

                if(_noiseendms >= 0)
                    _noiseendms = (int)(_noiseendms * 44100d / 48000d);
            }

            {
                if(track.IsDts == true)
                    _flags |= LibraryTrackFlags.IsDts;

                if(track.IsCorrupt)
                    _flags |= LibraryTrackFlags.IsCorrupt;

                _tinyformat = track.Format;
                _channellayout = track.ChannelLayout;
                // Bitrate, MQA rate and frame count use -1 as their absent value; the matching
                // public properties convert -1 back to null.
                _bitrate = track.BitRate ?? -1;
                _mqasamplerate = track.MQASampleRate ?? -1;
                _framecount = (long?)track.FrameCount ?? -1;
            }

            _lengthms = track.LengthMs;

            _albumtitletag = track.AlbumTitleTag;
            _discsubtitletag = track.DiscSubtitleTag;
            _metadatamediatitle = track.MediaTitle;
            _releasedatetag = track.ReleaseDateTag;
            _sourcemetadataalbumid = track.SourceMetadataAlbumId;
            _roonmemberalbumid = track.ZalsabexMemberAlbumId;

            // The clumping path is checked again here; after the earlier block has already applied
            // the new path, the two compare equal, so this block has no further effect.
            if(_clumpingpath != track.ClumpingPath)
            {
                _compressedclumpingpath = _compressedclumpingpath = new Eldelin.CompressedPath(track.ClumpingPath, env.Library._deduper);
                _keyclumpingpath = null;
            }

            _clumpingdata_bytes = track.ClumpingDataBytes;
            _clumpingversion = track.ClumpingVersion;

            // The image set is rebuilt from ids; any id the image store cannot resolve is left out
            // without an error.
            _images.Clear();
            foreach(var x in track.ImageIds)
            {
                if(env.Library.Images.TryGetImage(x, out var image))
                    _images.Add(image);
            }

            _isuserhidden = track.IsUserHidden;
            // Strings pass through the library's Dedupe so that equal text repeated across many
            // tracks can share one stored value.
            _performance_location = env.Library.Dedupe(track.PerformanceLocation);
            _performance_startdate = track.PerformanceStartDate;
            _performance_enddate = track.PerformanceEndDate;

            {
                // Maps the stored lookup status to the in-memory one. A null status becomes
                // Pending with timestamp 0, while an unrecognised value also becomes Pending but
                // keeps its stored timestamp.
                switch(track.MetadataLookupStatus)
                {
                    case null:
                        _metadatastatus = LibraryTrackMetadataStatus.Pending;
                        _metadataupdatestatustimestamp = 0;
                        break;

                    case MetadataLookupStatus.Success:
                        _metadatastatus = LibraryTrackMetadataStatus.Success;
                        _metadataupdatestatustimestamp = track.MetadataLookupStatusTimestamp ?? 0;
                        break;

                    case MetadataLookupStatus.Failure:
                        _metadatastatus = LibraryTrackMetadataStatus.Failure;
                        _metadataupdatestatustimestamp = track.MetadataLookupStatusTimestamp ?? 0;
                        break;

                    case MetadataLookupStatus.UserOverride:
                        _metadatastatus = LibraryTrackMetadataStatus.UserOverride;
                        _metadataupdatestatustimestamp = track.MetadataLookupStatusTimestamp ?? 0;
                        break;

                    default:
                        _metadatastatus = LibraryTrackMetadataStatus.Pending;
                        _metadataupdatestatustimestamp = track.MetadataLookupStatusTimestamp ?? 0;
                        break;
                }

                _editionid = track.MetadataTrackId ?? 0;
                _updatemetadatatimestamp = track.MetadataUpdateTimestamp ?? 0;
                // The service-id index is re-keyed on every load, even when the id is unchanged:
                // the entry under the old value is removed and the track is inserted under the new
                // one, which is 0 when the record has none.
                env.Library.RemoveTrackByServiceId(_servicetrackid);

                _servicetrackid = track.ServiceId ?? 0;
                env.Library.InsertTrackByServiceId(_servicetrackid, this);

                _servicealbumid = track.AlbumServiceId ?? 0;

                _timestamp = track.Timestamp;
                _internalcreatetimestamp = track.InternalCreateTimestamp;

                // A track counts as identified whenever it has at least one source id; the flag is
                // set a few lines below from this list.
                _sourceids = new ShortList<long>(track.SourceTrackIds);
                _editionid = track.MetadataTrackId ?? 0;

                _title = env.Library.Dedupe(track.Title);
                // Sort and filter keys are derived from the title on every load, not read from the
                // record, so they always follow the current title.
                _sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_title, false));
                _filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_title, true));

                if(_sourceids.Count > 0)
                    _flags |= LibraryTrackFlags.IsIdentified;

                if(track.IsPick)
                    _flags |= LibraryTrackFlags.IsPick;

                if(track.IsLive)
                    _flags |= LibraryTrackFlags.IsLive;

                _medianumber = track.MediaNumber;
                _tracknumber = track.TrackNumber;

                _partname = env.Library.Dedupe(track.PartName);
                _sectionname = env.Library.Dedupe(track.SectionName);

                if(track.ContainsExplicitContent)
                    _flags |= LibraryTrackFlags.ContainsExplicitContent;

                if(track.IsPodcast)
                    _flags |= LibraryTrackFlags.IsPodcast;

                if(track.IsAudioBook)
                    _flags |= LibraryTrackFlags.IsAudioBook;

                if(track.IsRadioBan)
                    _flags |= LibraryTrackFlags.IsRadioBan;

                // Performer dependencies are dropped for the old credits before _credits is
                // replaced and then added for the new ones. The remove list is built first because
                // the credit copy takes it as input; UpdatePerformerMappings reuses the stored
                // list later.
                foreach(var c in _credits)
                    env.Library.RemovePerformerDependency(c.OriginalPerformerId, _trackid);
                _removecredits = LibraryUtils.CopyCreditList(env, track.RemoveCredits, null);
                _credits = LibraryUtils.CopyCreditList(env, track.Credits, _removecredits);
                foreach(var c in _credits)
                    env.Library.AddPerformerDependency(c.OriginalPerformerId, _trackid);

                // A missing performance id clears the link; otherwise the performance is looked up
                // without being created.
                if(track.PerformanceId != null)
                    _performance = env.Library.GetPerformanceById(track.PerformanceId.Value, false);
                else
                    _performance = null;

                {
                    // Resolves which lyric sources the track shows. Metadata lyrics exist when the
                    // record has a lyrics id, and metadata LRC is checked only when LRC is enabled
                    // in config. ClearBase turns off both the local and the metadata source. When
                    // both remain, PreferLocal picks one. Example: local and metadata lyrics both
                    // present with PreferLocal set gives HasLocalLyrics only.
                    var hasMetadataLyrics = false;
                    var hasMetadataLRC = false;

                    if(track.LyricsId != null)
                    {
                        hasMetadataLyrics = true;
                        if(Modules.Core.Config.LRCLyricsSupported == true)
                            hasMetadataLRC = env.Library.HasLRC(track.LyricsId.Value);
                    }

                    var hasLocalLyrics = ( track.LyricsFlags & TrackLyricsFlags.Has ) != 0;
                    var hasLocalLRC = ( track.LRCFlags & TrackLyricsFlags.Has ) != 0;

                    var mixPreferLocal = ( track.LyricsFlags & TrackLyricsFlags.PreferLocal ) != 0;
                    var lrcPreferLocal = ( track.LRCFlags & TrackLyricsFlags.PreferLocal ) != 0;

                    var clearLocal = ( track.LyricsFlags & TrackLyricsFlags.ClearBase ) != 0;
                    var clearLRC = ( track.LRCFlags & TrackLyricsFlags.ClearBase ) != 0;

                    if(clearLocal)
                        hasMetadataLyrics = hasLocalLyrics = false;
                    if(hasLocalLyrics && hasMetadataLyrics)
                    {
                        hasLocalLyrics = mixPreferLocal;
                        hasMetadataLyrics = !mixPreferLocal;
                    }

                    if(clearLRC)
                        hasMetadataLRC = hasLocalLRC = false;
                    if(hasLocalLRC && hasMetadataLRC)
                    {
                        hasLocalLRC = lrcPreferLocal;
                        hasMetadataLRC = !lrcPreferLocal;
                    }

                    if(hasLocalLRC)
                        _flags |= LibraryTrackFlags.HasLocalLRC;
                    if(hasMetadataLRC)
                        _flags |= LibraryTrackFlags.HasMetadataLRC;
                    if(hasLocalLyrics)
                        _flags |= LibraryTrackFlags.HasLocalLyrics;
                    if(hasMetadataLyrics)
                        _flags |= LibraryTrackFlags.HasMetadataLyrics;
                }

                // A null rights record counts as playable. Otherwise BrokerUtils.IsPlayable
                // decides, and the logged reason is "streaming-not-allowed" when streaming is
                // disallowed and "outside-window" in every other case.
                _track_rights = track.TrackRights;
                if(_track_rights == null)
                {
                    // for backwards compatibility
                    _flags |= LibraryTrackFlags.IsPlayable;
                }
                else if(BrokerUtils.IsPlayable(_track_rights))
                {
                    _flags |= LibraryTrackFlags.IsPlayable;
                }
                else
                {
                    _flags &= ~LibraryTrackFlags.IsPlayable;

                    if(_bit_log_streaming_availability.GetBool(false))
                    {
                        var reason = !_track_rights.AllowStreaming ? "streaming-not-allowed" : "outside-window";
                        Log.WriteDebug($"[library/{ContentSource.ToString().ToLowerInvariant()}/availability] track {_trackid} ({_title}) unavailable: reason={reason}");
                    }
                }

                // Invalidation keys are unregistered under the old list before the new list
                // replaces it and is registered, so the library's key map never keeps stale
                // entries for this track.
                foreach(var key in _primary_clumping_invalidation)
                    env.Library.RemovePrimaryClumpingInvalidation(key, this);
                _primary_clumping_invalidation = track.PrimaryClumpingInvalidationKeys.ToShortList();
                foreach(var key in _primary_clumping_invalidation)
                    env.Library.AddPrimaryClumpingInvalidation(key, this);

                foreach(var key in _secondary_clumping_invalidation)
                    env.Library.RemoveSecondaryClumpingInvalidation(key, this);
                _secondary_clumping_invalidation = track.SecondaryClumpingInvalidationKeys.ToShortList();
                foreach(var key in _secondary_clumping_invalidation)
                    env.Library.AddSecondaryClumpingInvalidation(key, this);

                _popularity = track.Popularity;

                // Skipped when the track had no user tags and the record has none. Otherwise the
                // sets are diffed: old {a, b} and new {b, c} adds c and removes a through the tag
                // manager, and the stored set becomes {b, c}.
                if(!_usertags.IsEmpty || track.UserTags.Length != 0)
                {
                    var existingTags = _usertags;
                    var newTags = track.UserTags.Select(x => env.Library.Dedupe(x));

                    foreach(var tag in newTags.Except(existingTags))
                        env.Library.TagManager.AddUserTag(this, tag);

                    foreach(var tag in existingTags.Except(newTags))
                        env.Library.TagManager.RemoveUserTag(this, tag);

                    _usertags = new CheapSet<string>(newTags);
                }

                // Reattaches to the album, credits, performance and folder just loaded, pairing
                // with the OnDead call near the start of this method.
                if(HasReferences)
                    OnAlive(env);
            }
        }

        /// <summary>
        /// Re-runs the credit copy on the current credits with the stored remove list, wrapped in
        /// the same OnDead/OnAlive pair as _Load, so the performers' credit registrations follow
        /// the rebuilt list.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            WriteBarrier(false);
            if(HasReferences)
                OnDead(env);

            env.Dirty(this, false, DirtyFlag.Load);
            _credits = LibraryUtils.CopyCreditList(env, _credits, _removecredits);

            if(HasReferences)
                OnAlive(env);
        }

        /// <summary>
        /// Unregisters the track from the id index and from both clumping-invalidation key maps.
        /// </summary>
        public void Delete(LibraryMutationEnv env)
        {
            env.Library.RemoveTrackById(_trackid);

            foreach(var key in _primary_clumping_invalidation)
                env.Library.RemovePrimaryClumpingInvalidation(key, this);

            foreach(var key in _secondary_clumping_invalidation)
                env.Library.RemoveSecondaryClumpingInvalidation(key, this);
        }

        /// <summary>
        /// Called while the track gains references. It retains every credit's role and performer
        /// and the album, performance and folder, and registers the track with each one. It also
        /// dirties any playlists and tags that contain the track so that they recompute.
        /// </summary>
        public override void OnAlive(LibraryMutationEnv env)
        {
            foreach(var c in _credits)
            {
                env.Retain(c.Role);
                env.Retain(c.Performer);
                c.Performer.AddCredit(c, _album);
            }

            if(_album != null)
            {
                env.Retain(_album);
                _album.AddTrack(this);
            }

            if(_performance != null)
            {
                env.Retain(_performance);
                _performance.AddTrack(this);
            }

            if(_playlists != null)
            {
                foreach(var x in _playlists)
                    x.Playlist.Dirty(false);
            }

            foreach(var tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);

            if(_folder != null)
            {
                env.Dirty(_folder, false, DirtyFlag.Load);
                env.Retain(_folder);
                _folder.AddItem(this);
            }
        }

        /// <summary>
        /// Mirror of OnAlive for the credits, album, performance, tags and folder: it releases and
        /// unregisters the same objects OnAlive retained, so it must see the same field values
        /// OnAlive did.
        /// </summary>
        public override void OnDead(LibraryMutationEnv env)
        {
            foreach(var c in _credits)
            {
                env.Release(c.Role);
                env.Release(c.Performer);
                c.Performer.RemoveCredit(c, _album);
            }

            if(_album != null)
            {
                env.Release(_album);
                _album.RemoveTrack(this);
            }

            if(_performance != null)
            {
                env.Release(_performance);
                _performance.RemoveTrack(this);
            }

            foreach(var tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);

            if(_folder != null)
            {
                env.Dirty(_folder, false, DirtyFlag.Load);
                env.Release(_folder);
                _folder.RemoveItem(this);
            }
        }

        /// <summary>
        /// Derives state that depends on references and library-wide settings. Each
        /// MembershipFlag.Reconcile call compares the stored flag with the desired value and
        /// reports Join or Leave only on a change, so the matching queue is called once per
        /// transition.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier(false);

            // Availability simply follows HasReferences; IsPlayable also needs this flag, so a
            // track that is not referenced is never playable.
            if(HasReferences)
                _flags |= LibraryTrackFlags.IsAvailable;
            else
                _flags &= ~LibraryTrackFlags.IsAvailable;

            // A track belongs to the import queue while it is referenced and has no metadata
            // lookup clump. On leaving, different status counters are updated depending on whether
            // it left by being assigned a clump (still referenced) or by losing its references.
            switch(MembershipFlag.Reconcile(ref _in_import_queue, HasReferences && MetadataLookupClumpId == null))
            {
                case MembershipChange.Join:
                    env.Library.Env.UpdateImportStatus(1, null, 1, null);
                    break;

                case MembershipChange.Leave:
                    if(HasReferences)
                        env.Library.Env.UpdateImportStatus(null, null, null, 1);
                    else
                        env.Library.Env.UpdateImportStatus(null, 1, -1, null);
                    break;
            }

            // The re-tag-extract queue is set from NeedsReTagExtract on every compute.
            env.Library.ReTagExtract.SetTrackQueued(env, this, NeedsReTagExtract);

            // Analysis is needed only for referenced local tracks in a supported format that are
            // not corrupt, and only when the stored version is below the library minimum or the
            // R128 values match the pattern tested by _HasPoisonedR128Analysis.
            var needsAnalysis = HasReferences
                && IsLocal
                && LibraryAnalysis.SupportsFormat(this)
                && !IsCorrupt
                && (_analysisversion < env.Library.Analysis.MinVersion || _HasPoisonedR128Analysis);

            switch(MembershipFlag.Reconcile(ref _in_analysis, needsAnalysis))
            {
                case MembershipChange.Join:
                    env.Library.Analysis.AddTrack(env, this);
                    break;

                case MembershipChange.Leave:
                    env.Library.Analysis.RemoveTrack(env, this);
                    break;
            }

            ReEvaluateUpdateMetadataTimestamp(env);

            // Each settings queue holds the track while it is referenced and its stored sequence
            // differs from the library's current one; _Load refreshes the stored sequence when the
            // record changes.
            var needsTrackSettings = HasReferences && _library_settings_track_seq != env.Library.Settings.TrackSettingsSeq;
            switch(MembershipFlag.Reconcile(ref _in_library_settings_track, needsTrackSettings))
            {
                case MembershipChange.Join:
                    env.Library.Settings.AddTrack(this);
                    break;

                case MembershipChange.Leave:
                    env.Library.Settings.RemoveTrack(this);
                    break;
            }

            var needsClumpingSettings = HasReferences && _library_settings_clumping_seq != env.Library.Settings.ClumpingSettingsSeq;
            switch(MembershipFlag.Reconcile(ref _in_library_settings_clumping, needsClumpingSettings))
            {
                case MembershipChange.Join:
                    env.Library.Settings.AddClumpingTrack(this);
                    break;

                case MembershipChange.Leave:
                    env.Library.Settings.RemoveClumpingTrack(this);
                    break;
            }

            var needsComputeSettings = HasReferences && _library_settings_compute_seq != env.Library.Settings.ComputeSettingsSeq;
            switch(MembershipFlag.Reconcile(ref _in_library_settings_compute, needsComputeSettings))
            {
                case MembershipChange.Join:
                    env.Library.Settings.AddComputeTrack(this);
                    break;

                case MembershipChange.Leave:
                    env.Library.Settings.RemoveComputeTrack(this);
                    break;
            }

            // Profile data is keyed by the library id plus the service id when one exists; a track
            // with no service id passes an empty list.
            var serviceIds = ServiceTrackId != null
                ? new ShortList<long>(new[] { ServiceTrackId.Value })
                : new ShortList<long>(Array.Empty<long>());

            _profiledata = env.Library.LoadProfileFavoriteBanData(_trackid, serviceIds);
            _listenlaterdata = env.Library.LoadProfileListenLaterData(_trackid, serviceIds);
            // Play records are looked up by library id and source ids, not by the service id used
            // for favorites and listen-later.
            _lastplay = env.Library.LoadPlays(_trackid, _sourceids);
        }

        /// <summary>
        /// Queues a metadata refresh when the track is referenced, its lookup status is Success or
        /// UserOverride, and its last update is older than UpdateInterval. Separately, any
        /// timestamp before UpdateIfOlderThan queues it regardless of references or status; a
        /// timestamp of 0 is year 1, so it always falls before that cutoff.
        /// </summary>
        internal void ReEvaluateUpdateMetadataTimestamp(LibraryMutationEnv env)
        {
            var queue = HasReferences
                && (_metadatastatus == LibraryTrackMetadataStatus.Success
                    || _metadatastatus == LibraryTrackMetadataStatus.UserOverride)
                && env.Now - new DateTime(_updatemetadatatimestamp, DateTimeKind.Utc) > UpdateMetadata.UpdateInterval;

            // If the track has not been updated within the update interval, but is part of UpdateIfOlderThan, then check timestamp against it.
            if(!queue && UpdateMetadata.UpdateIfOlderThan != null && new DateTime(_updatemetadatatimestamp, DateTimeKind.Utc) < UpdateMetadata.UpdateIfOlderThan)
                queue = true;

            env.Library.UpdateMetadata.SetTrackQueued(this, queue);
        }

        /// <summary>
        /// Compact identity: the raw library id, service id (0 when absent), source ids and
        /// signature, plus the broker id of the running core module.
        /// </summary>
        public TinyPersistentTrackId ToTinyPersistentId()
        {
            return new TinyPersistentTrackId {
                BrokerId = ((Api.Broker)(Modules.Core.Api)).BrokerId
                , LibraryTrackId = _trackid
                , ServiceTrackId = _servicetrackid
                , ExternalTrackIds = _sourceids.ToList()
                , Signature = _signature
            };
        }

        /// <summary>
        /// Richer identity: ids are converted with TinySooid.Get, and the external list holds the
        /// source ids followed by the service id when it is not 0. The signature is written as
        /// bytes, or null when the track has none.
        /// </summary>
        public PersistentTrackId ToPersistentId()
        {
            var lst = new List<Sooid>();

            foreach(var x in _sourceids)
                lst.Add(TinySooid.Get(x));

            if(_servicetrackid != 0)
                lst.Add(TinySooid.Get(_servicetrackid));

            return new PersistentTrackId {
                BrokerId = ((Api.Broker)(Modules.Core.Api)).BrokerId
                , LibraryTrackId = TinySooid.Get(_trackid)
                , ExternalTrackIds = lst
                , Signature = _signature?.ToByteArray()
            };
        }

        /// <summary>
        /// Tries the cheapest match first: the library id, then the signatures when both sides have
        /// one, then each external id against the source ids and the service id. Example: external
        /// ids [7] with _servicetrackid 7 matches even when the library ids differ.
        /// </summary>
        public bool Matches(TinyPersistentTrackId tpid)
        {
            if(tpid.LibraryTrackId == _trackid)
                return true;

            if(tpid.Signature != null && _signature != null)
            {
                if(tpid.Signature.Value.Equals(_signature.Value))
                    return true;
            }

            foreach(var x in tpid.ExternalTrackIds)
            {
                foreach(var y in _sourceids)
                {
                    if(x == y)
                        return true;
                }

                if(_servicetrackid == x)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when any bit of the given flag is set in _flags.
        /// </summary>
        private bool _Flag(LibraryTrackFlags flag)
        {
            return (_flags & flag) != 0;
        }

        private readonly long _trackid;
        private long? _recordingid;
        private long? _roontrackid;
        private long _timestamp;
        private long _internalcreatetimestamp;

        private Guid _storagebackendid;
        private long _filekey;
        private DateTime _importdate;

        private long _servicetrackid;
        private long _servicealbumid;

        private long? _filesize;
        private DateTime? _mtime;
        private DateTime? _ctime;
        private SHA1Hash? _signature;
        private Eldelin.CompressedPath _compressedclumpingpath;
        /// <summary>
        /// Decompressed on every access, so callers that read it in a loop pay for each read; null
        /// when no compressed path has been set.
        /// </summary>
        private string _clumpingpath => _compressedclumpingpath?.ToString();
        /// <summary>
        /// Cached sort key for the clumping path, filled lazily by GetPathSortKey and cleared by
        /// _Load whenever the path changes.
        /// </summary>
        private string _keyclumpingpath;
        private LibraryFolder _folder;
        private byte[] _clumpingdata_bytes;
        private int _clumpingversion;
        /// <summary>
        /// Bit set rebuilt by _Load, apart from IsAvailable, which only OnCompute sets; most
        /// boolean properties below read single bits from it.
        /// </summary>
        private LibraryTrackFlags _flags;

        private string _title;
        private string _filterkey;
        private string _sortkey;
        private LibraryAlbum _album;
        private ShortList<LibraryCredit> _credits;
        private ShortList<LibraryCredit> _removecredits;
        private int _tracknumber;
        private int _medianumber;
        private LibraryPerformance _performance;
        private string _partname;
        private string _sectionname;
        private CheapSet<Image> _images;
        private bool _isuserhidden;

        private byte _analysisversion;
        private int _noisestartms;
        private int _noiseendms;
        private VolumeNormalizationDataSource _volume_normalization_source;

        private double _albumgain;
        private double _albumpeak;
        private double _trackgain;
        private double _trackpeak;
        private double _loudnessrange;

        private int _tinyformat;
        private StreamChannelLayout _channellayout;
        private int _bitrate;
        private int _mqasamplerate;
        private long _framecount;

        private int _lengthms;

        private string _albumtitletag;
        private string _discsubtitletag;
        private string _metadatamediatitle;
        private long? _roonmemberalbumid;
        private NullDateValue _releasedatetag;
        private long? _sourcemetadataalbumid;
        private LibraryTrackMetadataStatus _metadatastatus;
        private long _editionid;
        private long _updatemetadatatimestamp;
        private long _metadataupdatestatustimestamp;

        /// <summary>
        /// Source ids from the record; any entry marks the track as identified, and they feed
        /// Matches, the persistent ids, play lookups and ExternalTrackId.
        /// </summary>
        private ShortList<long> _sourceids;
        private Guid _metadatalookup_clumpid;

        /// <summary>
        /// Membership flags for the work queues; OnCompute reconciles each one and NeedsAnalysis
        /// reads _in_analysis.
        /// </summary>
        private MembershipFlag _in_analysis;
        private MembershipFlag _in_import_queue;

        private MembershipFlag _in_library_settings_track;
        private int _library_settings_track_seq;
        private MembershipFlag _in_library_settings_clumping;
        private int _library_settings_clumping_seq;
        private MembershipFlag _in_library_settings_compute;
        private int _library_settings_compute_seq;

        private TrackRightsData _track_rights;

        private byte _tagextractversion;
        private ShortList<SHA1Hash> _primary_clumping_invalidation;
        private ShortList<SHA1Hash> _secondary_clumping_invalidation;

        private CheapSet<LibraryTag> _tags;

        private CheapSet<string> _usertags;

        /// <summary>
        /// Reference-counted playlist membership, null while the track is in none; a playlist that
        /// contains the track several times has one entry with a higher Count.
        /// </summary>
        private PlaylistRefCount[] _playlists;
        private struct PlaylistRefCount
        {
            public Playlist Playlist;
            public int Count;
        }

        private string _performance_location;
        private NullDateValue _performance_startdate;
        private NullDateValue _performance_enddate;
        private double? _popularity;

        public long TrackId => _trackid;
        public long Timestamp => _timestamp;
        public long InternalCreateTimestamp => _internalcreatetimestamp;
        public string Title => _title;
        public string FilterKey => _filterkey;
        public string SortKey => _sortkey;
        public int TrackNumber => _tracknumber;
        public int MediaNumber => _medianumber;
        /// <summary>
        /// Disc titles are owned by the album, so this is null when the track has no album.
        /// </summary>
        public string MediaTitle => _album?.GetDiscTitle(_medianumber);
        internal string AlbumTitleTag => _albumtitletag;
        internal string DiscSubtitleTag => _discsubtitletag;
        internal string MetadataMediaTitle => _metadatamediatitle;
        internal NullDateValue ReleaseDateTag => _releasedatetag;
        internal long? SourceMetadataAlbumId => _sourcemetadataalbumid;
        internal long? ZalsabexMemberAlbumId => _roonmemberalbumid;

        public bool ContainsExplicitContent => _Flag(LibraryTrackFlags.ContainsExplicitContent);
        public bool IsPodcast => _Flag(LibraryTrackFlags.IsPodcast);
        public bool IsRadioBan => _Flag(LibraryTrackFlags.IsRadioBan);
        public bool IsAudioBook => _Flag(LibraryTrackFlags.IsAudioBook);
        public bool IsDeleted => _Flag(LibraryTrackFlags.IsDeleted);
        public bool IsAvailable => _Flag(LibraryTrackFlags.IsAvailable);
        /// <summary>
        /// Playable requires both the availability bit from OnCompute and the rights-based playable
        /// bit from _Load.
        /// </summary>
        public bool IsPlayable => (_Flag(LibraryTrackFlags.IsAvailable) && _Flag(LibraryTrackFlags.IsPlayable));
        public bool IsCorrupt => _Flag(LibraryTrackFlags.IsCorrupt);
        public bool IsDuplicate => _album?.IsDuplicate ?? false;
        public bool IsHidden => IsDuplicate || _isuserhidden || _album.IsHidden;

        public LibraryTrack DuplicateOf => null;
        public bool IsTrackHidden => _isuserhidden;
        public Guid StorageBackendId => _storagebackendid;

        public bool IsPick => _Flag(LibraryTrackFlags.IsPick);
        public bool IsLive => _Flag(LibraryTrackFlags.IsLive);

        public int LengthMs => _lengthms;
        /// <summary>
        /// Integer division truncates: 125999 ms gives 125 seconds.
        /// </summary>
        public int LengthSeconds => _lengthms / 1000;
        public bool HasLyrics => _Flag(LibraryTrackFlags.HasMetadataLyrics) || _Flag(LibraryTrackFlags.HasLocalLyrics);
        public bool HasLRC => _Flag(LibraryTrackFlags.HasMetadataLRC) || _Flag(LibraryTrackFlags.HasLocalLRC);

        public LibraryAlbum Album => _album;

        public ShortList<LibraryCredit> Credits => _credits;

        public LibraryPerformance Performance => _performance;

        public string PartName => _partname;
        public string SectionName => _sectionname;

        public long FileKey => _filekey;
        public DateTime ImportDate => _importdate;
        /// <summary>
        /// A stored 0 means "none" for the edition, service track and service album ids, so these
        /// properties return null for 0.
        /// </summary>
        public long? EditionId => _editionid == 0 ? null : _editionid;

        public long? ServiceTrackId => _servicetrackid == 0 ? null : _servicetrackid;
        public long? ServiceAlbumId => _servicealbumid == 0 ? null : _servicealbumid;

        public bool IsIdentified => _Flag(LibraryTrackFlags.IsIdentified);

        public FileFormat? FileFormat => TinyFileFormat.GetFileFormat(_tinyformat);

        public Api.FileFormat? ApiFileFormat { get { return FileFormat.ToApi(); } }

        public int? SampleRate => TinyFileFormat.GetSampleRate(_tinyformat);

        public int? BitRate => _bitrate == -1 ? null : _bitrate;

        public long? FrameCount => _framecount == -1 ? null : _framecount;

        public int? MQASampleRate => _mqasamplerate == -1 ? null : _mqasamplerate;

        /// <summary>
        /// Null for lossless formats and for an unknown bitrate (-1). Because IsLossless is false
        /// for unknown formats, those still report their bitrate here.
        /// </summary>
        public int? LossyBitRate => IsLossless ? null : _bitrate == -1 ? null : _bitrate;

        /// <summary>
        /// Lossy and unknown formats report no bit depth; only the lossless formats listed in
        /// IsLossless read it from the packed format.
        /// </summary>
        public int? BitsPerSample => IsLossy ? null : TinyFileFormat.GetBitsPerSample(_tinyformat);

        public int? Channels => TinyFileFormat.GetChannels(_tinyformat);

        public int Format => _tinyformat;

        public bool IsLocal => ContentSource == MediaSource.Local;

        public SHA1Hash? Signature => _signature;

        public VolumeNormalizationDataSource VolumeNormalizationDataSource => _volume_normalization_source;

        public StreamChannelLayout ChannelLayout => _channellayout;

        /// <summary>
        /// Builds a new value on every access from the decompressed path and the raw clumping
        /// bytes.
        /// </summary>
        public ClumpingData ClumpingData => new ClumpingData(_clumpingpath, _clumpingdata_bytes);
        public int ClumpingVersion => _clumpingversion;

        /// <summary>
        /// FolderItem members take the read lock, unlike the public field-backed properties around
        /// them; a track always counts as one item in a folder listing.
        /// </summary>
        string FolderItem.PathName => Read(self => FolderUtils.GetFileName(self._clumpingpath));
        public long? FileSize => Read(self => self._filesize);
        int? FolderItem.TrackCount => 1;
        DateTime? FolderItem.ModificationTime => Read(self => self._mtime);
        DateTime? FolderItem.AddedTime => Read(self => self._ctime);
        ContentLocation FolderItem.ContentLocation => Read(self => new ContentLocation(self.StorageBackendId, self.ClumpingPath));

        /// <summary>
        /// Prefers the service id, then the first source id. Example: no service id and source ids
        /// [42, 77] gives 42, and no ids at all gives null.
        /// </summary>
        internal long? ExternalTrackId => ServiceTrackId ?? (SourceIds.Count == 0 ? (long?)null : SourceIds[0]);

        //Access to gain and peak values that apply the same rules that
        //normalization uses to decide whether to use a track-level or album-level value.
        public double? TrackGain => double.IsNaN(_trackgain) ? ( double.IsNaN(_albumgain) ? (double?)null : _albumgain ) : _trackgain;
        /// <summary>
        /// Same fallback as TrackGain: the track value when present, otherwise the album value,
        /// otherwise null.
        /// </summary>
        public double? TrackPeak => double.IsNaN(_trackpeak) ? ( double.IsNaN(_albumpeak) ? (double?)null : _albumpeak ) : _trackpeak;
        /// <summary>
        /// Without a stored album gain, takes the lowest effective TrackGain among the album's
        /// tracks. Example: -7.2 and -9.1 give -9.1. Min over nullable values returns null when no
        /// track has a value.
        /// </summary>
        public double? AlbumGain => double.IsNaN(_albumgain) ? _album.Tracks.Select(x => x.TrackGain).Where(x => x != null).Min(x => x) : _albumgain;
        /// <summary>
        /// Without a stored album peak, takes the highest effective TrackPeak among the album's
        /// tracks, or null when none has one.
        /// </summary>
        public double? AlbumPeak => double.IsNaN(_albumpeak) ? _album.Tracks.Select(x => x.TrackPeak).Where(x => x != null).Max(x => x) : _albumpeak;

        //Note: We use NaN here to mean "no LRA value".
        public double? LoudnessRange => double.IsNaN(_loudnessrange) ? (double?)null : _loudnessrange;

        /// <summary>
        /// 0 means never analyzed and is reported as null; TagExtractVersion, by contrast, always
        /// returns a value.
        /// </summary>
        public int? AnalysisVersion => _analysisversion == 0 ? (int?)null : _analysisversion;
        public int? TagExtractVersion => _tagextractversion;
        public bool IsExportSupported => IsLocal && !IsCorrupt;
        public bool IsDownloadSupported => IsExportSupported;
        public bool IsSyncSupported => IsLocal && !IsCorrupt;

        /// <summary>
        /// Ticks of 0 mean no timestamp; otherwise the value is read as UTC ticks.
        /// </summary>
        internal DateTime? MetadataLookupStatusTimestamp => _metadataupdatestatustimestamp == 0 ? (DateTime?)null : new DateTime(_metadataupdatestatustimestamp, DateTimeKind.Utc);
        /// <summary>
        /// Credit filters by type; Performers also includes Ensemble credits, which MainPerformers
        /// leaves out.
        /// </summary>
        internal IEnumerable<LibraryPerformer> MainPerformers => _credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer);
        internal IEnumerable<LibraryPerformer> Composers => _credits.Where(x => x.Type == CreditType.Composer).Select(x => x.Performer);
        internal IEnumerable<LibraryPerformer> Conductors => _credits.Where(x => x.Type == CreditType.Conductor).Select(x => x.Performer);
        internal IEnumerable<LibraryPerformer> Performers => _credits.Where(x => x.Type == CreditType.MainPerformer || x.Type == CreditType.Ensemble).Select(x => x.Performer);
        public string ClumpingPath => _clumpingpath;
        /// <summary>
        /// The directory of the clumping path as computed by ClumpingUtils; _Load uses
        /// FolderUtils.GetDirectoryName instead when it picks the folder.
        /// </summary>
        public string ClumpingDirectory => ClumpingUtils.GetClumpingDirectory(_clumpingpath, false);

        /// <summary>
        /// True for referenced tracks whose stored tag-extract version differs from 28; OnCompute
        /// passes it to the re-tag-extract queue.
        /// </summary>
        internal bool NeedsReTagExtract => HasReferences && _tagextractversion != 28;
        /// <summary>
        /// Reports the membership last set by OnCompute rather than re-evaluating the analysis
        /// conditions.
        /// </summary>
        internal bool NeedsAnalysis => _in_analysis.IsMember;

        /// <summary>
        /// Matches the exact gain -23 and peak 0 from the R128 source; OnCompute queues such tracks
        /// for analysis whatever their stored analysis version.
        /// </summary>
        private bool _HasPoisonedR128Analysis
            => _volume_normalization_source == VolumeNormalizationDataSource.ZalsabexR128
                && _trackgain == -23
                && _trackpeak == 0;

        public CheapSet<LibraryTag> Tags => _tags;

        internal bool HasLocalLyrics => _Flag(LibraryTrackFlags.HasLocalLyrics);
        internal bool HasLocalLRC => _Flag(LibraryTrackFlags.HasLocalLRC);
        internal bool HasMetadataLyrics => _Flag(LibraryTrackFlags.HasMetadataLyrics);
        internal bool HasMetadataLRC => _Flag(LibraryTrackFlags.HasMetadataLRC);

        internal LibraryFolder Folder => _folder;

        /// <summary>
        /// Starts from the album's main performers and adds the track's main-performer and
        /// conductor credits; the set drops duplicates.
        /// </summary>
        internal HashSet<LibraryPerformer> AggregatedArtists
        {
            get
            {
                var set = new HashSet<LibraryPerformer>(_album.MainPerformers);
                foreach(var x in _credits)
                {
                    if(x.Type == CreditType.MainPerformer || x.Type == CreditType.Conductor || x.Type == CreditType.Conductor)
                        set.Add(x.Performer);
                }
                return set;
            }
        }

        /// <summary>
        /// Credit composers plus, when a performance is linked, the composers of its work, with
        /// duplicates removed.
        /// </summary>
        internal IEnumerable<LibraryPerformer> AggregatedComposers
        {
            get
            {
                var set = new HashSet<LibraryPerformer>(Composers);
                if(Performance != null)
                    set.AddAll(Performance.Work.Composers);
                return set.Distinct();
            }
        }

        public int? NoiseStartMs => _noisestartms == -1 ? null : _noisestartms;
        public int? NoiseEndMs => _noiseendms == -1 ? null : _noiseendms;
        public bool? IsDts => _Flag(LibraryTrackFlags.IsDts);
        /// <summary>
        /// Unpacks the packed format into its parts and passes them to TrackQuality with the raw
        /// bitrate. MQA counts when an MQA sample rate exists, and the service case covers the
        /// three named streaming sources and any source carrying the Streaming flag.
        /// </summary>
        internal ulong GetQuality(bool ignoreContentSource = false, bool verbose = false)
        {
            FileFormat? fmt;
            int? sampleRate, bps, channels;

            TinyFileFormat.Unpack(_tinyformat, out fmt, out sampleRate, out bps, out channels);
            return TrackQuality.Parse(
                new TrackQualityParameter
                {
                    Track = this,
                    FileFormat = TrackQuality.MusicDBFormatToString(fmt),
                    SampleRate = sampleRate,
                    BitsPerSample = bps,
                    Channels = channels,
                    Bitrate = _bitrate,
                    IsMQA = MQASampleRate.HasValue,
                    IsLibrary = true,
                    IsService = IsTidal || IsQobuz || IsKKBox || ContentSource.HasFlag(MediaSource.Streaming)
                }, ignoreContentSource, verbose);
        }

        /// <summary>
        /// Converts the Guid.Empty sentinel stored by _Load back to null; the import-queue check in
        /// OnCompute depends on this null.
        /// </summary>
        internal Guid? MetadataLookupClumpId => _metadatalookup_clumpid == Guid.Empty ? null : _metadatalookup_clumpid;
        internal ShortList<long> SourceIds => _sourceids;
        internal bool IsTidal => ContentSource == MediaSource.Tidal;
        internal bool IsQobuz => ContentSource == MediaSource.Qobuz;
        internal bool IsKKBox => ContentSource == MediaSource.KKBox;
        /// <summary>
        /// For the three named streaming sources the file key doubles as the service's own id; for
        /// any other source these return null.
        /// </summary>
        internal long? TidalId => ContentSource == MediaSource.Tidal ? _filekey : (long?)null;
        internal long? QobuzId => ContentSource == MediaSource.Qobuz ? _filekey : (long?)null;
        internal long? KKBoxId => ContentSource == MediaSource.KKBox ? _filekey : (long?)null;
        internal NullDateValue PerformanceStartDate => _performance_startdate;
        internal NullDateValue PerformanceEndDate => _performance_enddate;
        internal string PerformanceLocation => _performance_location;
        internal long? RecordingId => _recordingid;
        public long? ZalsabexTrackId => Read(self => self._roontrackid);
        internal ShortList<SHA1Hash> PrimaryClumpingInvalidationKeys => _primary_clumping_invalidation;
        internal ShortList<SHA1Hash> SecondaryClumpingInvalidationKeys => _secondary_clumping_invalidation;
        internal bool IsLossy => !IsLossless;

        /// <summary>
        /// Only the formats listed below count as lossless; an unknown format is treated as not
        /// lossless, so IsLossy reports true for it.
        /// </summary>
        internal bool IsLossless
        {
            get
            {
                var fmt = TinyFileFormat.GetFileFormat(_tinyformat);
                if(fmt == null)
                    return false;

                switch(fmt.Value)
                {
                    case MusicDb.FileFormat.Dsf:
                    case MusicDb.FileFormat.Dff:
                    case MusicDb.FileFormat.Flac:
                    case MusicDb.FileFormat.Alac:
                    case MusicDb.FileFormat.Wav:
                    case MusicDb.FileFormat.Aiff:
                    case MusicDb.FileFormat.Ape:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Returns the state timestamp of the first favorite entry for the profile; a non-favorite
        /// entry for the same profile is skipped.
        /// </summary>
        internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
        {
            foreach(var x in _profiledata)
            {
                if(x.ProfileId == profileid && x.IsFavorite)
                    return x.StateTimestamp;
            }
            return null;
        }

        /// <summary>
        /// The favorite, ban and listen-later checks each scan their array for any matching entry,
        /// so duplicate entries for one profile do no harm.
        /// </summary>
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
        /// The profile's own mark on the track: favorite or banned first, then listen-later, else
        /// Cleared.
        /// </summary>
        internal ProfileMediaState ProfileState(Sooid profileid)
        {
            // Order sets precedence: a track both favorited and banned reports Favorite, and
            // listen-later is reported only when neither of those applies.
            if (GetIsFavorite(profileid.GuidData))
                return ProfileMediaState.Favorite;
            if (GetIsBanned(profileid.GuidData))
                return ProfileMediaState.Banned;
            if (GetIsListenLater(profileid.GuidData))
                return ProfileMediaState.ListenLater;
            return ProfileMediaState.Cleared;
        }

        /// <summary>
        /// Returns the count from the first record for the profile, or 0 when the profile has never
        /// played the track.
        /// </summary>
        internal int GetPlayCount(Guid profileid)
        {
            for(var i = 0; i < _lastplay.Length; ++i)
            {
                if(_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].PlayCount;
            }

            return 0;
        }

        internal int GetSecondsPlayed(Guid profileid)
        {
            for(var i = 0; i < _lastplay.Length; ++i)
            {
                if(_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].SecondsPlayed;
            }

            return 0;
        }

        /// <summary>
        /// The aggregated variants read the same per-profile record as the plain ones, so both give
        /// the same result for the same profile.
        /// </summary>
        internal int GetPlayCountAggregated(Guid profileid)
        {
            for(var i = 0; i < _lastplay.Length; ++i)
            {
                if(_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].PlayCount;
            }

            return 0;
        }

        internal int GetSecondsPlayedAggregated(Guid profileid)
        {
            for(var i = 0; i < _lastplay.Length; ++i)
            {
                if(_lastplay[i].ProfileId == profileid)
                    return _lastplay[i].SecondsPlayed;
            }

            return 0;
        }

        internal DateTime? GetLastPlay(Guid profileid)
        {
            foreach(var x in _lastplay)
            {
                if(x.ProfileId == profileid)
                    return x.LastPlay;
            }

            return null;
        }

        internal DateTime? GetLastPlayAggregated(Guid profileid)
        {
            foreach(var x in _lastplay)
            {
                if(x.ProfileId == profileid)
                    return x.LastPlay;
            }

            return null;
        }

        /// <summary>
        /// Normalized play count is the aggregated per-profile play count.
        /// </summary>
        int ILibraryNormalizedPlayCount.GetNormalizedPlayCount(Guid profileid)
        {
            return GetPlayCountAggregated(profileid);
        }

        /// <summary>
        /// The source is derived from the type encoded in the file key, so IsLocal, IsTidal and the
        /// id properties above all follow _filekey.
        /// </summary>
        public MediaSource ContentSource => TinySooid.GetType(_filekey).GetMediaSource();

        /// <summary>
        /// Orders by disc, then track number, then sort key, then library id. Example: disc 1 track
        /// 10 sorts before disc 2 track 1, and equal positions fall back to the title's sort key.
        /// </summary>
        public int CompareTo(LibraryTrack other)
        {
            var ret = MediaNumber.CompareTo(other.MediaNumber);
            if(ret != 0)
                return ret;

            ret = TrackNumber.CompareTo(other.TrackNumber);
            if(ret != 0)
                return ret;

            ret = SortKey.CompareTo(other.SortKey);
            if(ret != 0)
                return ret;

            return TrackId.CompareTo(other.TrackId);
        }

        internal CheapSet<Image> Images => _images;

        public double? Popularity => _popularity;

        internal LibraryTrackMetadataStatus MetadataStatus => _metadatastatus;

        /// <summary>
        /// Null when the track has no path or the storage backend has no prefix. Otherwise it
        /// returns the prefix, a slash, and the path's sort key with leading slashes trimmed; that
        /// key is computed once and cached until _Load sees a new path.
        /// </summary>
        public string GetPathSortKey(Library library)
        {
            if(_clumpingpath == null)
                return null;

            var prefix = library.StorageManager.GetPathPrefix(_storagebackendid);
            if(prefix == null)
                return null;

            if(_keyclumpingpath == null)
                _keyclumpingpath = KeyNameHelper.DefaultSortKey(_clumpingpath, true).TrimStart('/');

            return prefix + "/" + _keyclumpingpath;
        }

        /// <summary>
        /// The lastfirst flag is not used; this gives the same order as the single-argument
        /// CompareTo.
        /// </summary>
        public int CompareTo(LibraryTrack other, bool lastfirst)
        {
            return CompareTo(other);
        }

        #region TrackLite

        // NOTE: Remember that the broker thread can call these functions at any time.
        // The functions in this layer call Read() to acquire locks before accessing
        // any fields. Do not call other functions without acquiring locks.

        public string SafePartName => Read(self => self._partname);
        /// <summary>
        /// Each Safe member reads inside Read, so the broker thread sees a consistent value even
        /// while a mutation is in progress.
        /// </summary>
        public string SafeSectionName => Read(self => self._sectionname);
        public int SafeFormat => Read(self => self.Format);
        /// <summary>
        /// The display string gets the MQA rate appended after a comma when one is recorded, and
        /// the whole string is built inside a single Read.
        /// </summary>
        public string SafeFormatString => Read(self =>
        {
            var ret = TinyFileFormat.ToDisplayString(self.Format, self.ChannelLayout);
            var mqaRate = self.MQASampleRate;
            return mqaRate == null ? ret : ret + ", MQA " + TinyFileFormat.SampleRateToString(mqaRate);
        });

        /// <summary>
        /// Takes the packed format under the lock through SafeFormat and converts it after the lock
        /// is released.
        /// </summary>
        public string SafeFileFormatString => TinyFileFormat.ToFileFormatString(SafeFormat);
        public int? SafeSampleRate => TinyFileFormat.ToSampleRate(SafeFormat);
        public int? SafeBitDepth => TinyFileFormat.ToBitDepth(SafeFormat);
        public int? SafeChannels => TinyFileFormat.ToChannel(SafeFormat);
        public StreamChannelLayout SafeChannelLayout => Read(self => self.ChannelLayout);

        /// <summary>
        /// Only the array reference is read under the lock. The projection to API playlists runs
        /// afterwards, and entries whose cast gives null are dropped.
        /// </summary>
        public DataList<Api.Playlist> SafePlaylists
        {
            get
            {
                var v = Read(self => self._playlists);
                return v == null
                    ? EmptyDataList<Api.Playlist>.Instance
                    : v.Select(x => (Api.Playlist)x.Playlist).Where(x => x != null).ToDataList();
            }
        }

        /// <summary>
        /// Built on SafePlaylists, so it has the same lock scope and drops the same null entries.
        /// </summary>
        public DataList<Sooid> SafePlaylistIds => SafePlaylists.Select(x => ((PlaylistBase)x).PlaylistId).ToDataList();

        public LibraryPerformance SafePerformance => Read(self => self._performance);

        public DataList<long> SafeSourceIds => Read(self => self._sourceids.ToDataList());

        public DataList<Credit> SafeCredits => Read(self => self._credits.Select(x => x.ToApiCredit()).ToDataList());
        public bool SafeIsTrackHidden => Read(self => self.IsTrackHidden);
        public bool SafeIsLive => Read(self => self.IsLive);
        public int? SafeLossyBitRate => Read(self => self.LossyBitRate);
        public int? SafeMQASampleRate => Read(self => self.MQASampleRate);

        #endregion

        #region TrackBase

        long TrackBase.TrackId => _trackid;
        Broker.Api.Broker TrackBase.Broker => ((Api.Broker)(Modules.Core.Api));
        MediaSource TrackBase.Source => MediaSource.Local;

        #endregion

        #region TrackLite

        string TrackLite.Title => Read(self => self.Title);
        string TrackLite.FilterKey => Read(self => self.FilterKey);
        bool TrackLite.HasLRC => Read(self => self.HasLRC);
        bool TrackLite.IsIdentified => Read(self => self.IsIdentified);
        double? TrackLite.LoudnessRange => Read(self => self.LoudnessRange);
        string TrackLite.SortKey => Read(self => self.SortKey);
        bool TrackLite.HasLyrics => Read(self => self.HasLyrics);
        AlbumLite TrackLite.Album => Read(self => self.Album);
        int TrackLite.LengthSeconds => Read(self => self.LengthSeconds);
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

        long? TrackLite.LibraryTrackId => Read(self => self._trackid);
        bool TrackLite.IsExportSupported => Read(self => self.IsExportSupported);
        bool TrackLite.IsDownloadSupported => Read(self => self.IsDownloadSupported);
        bool TrackLite.IsCorrupt => Read(self => self.IsCorrupt);

        /// <summary>
        /// Each wrapper captures the current profile array; OnCompute assigns new arrays rather
        /// than editing them, so a captured wrapper keeps the data it saw.
        /// </summary>
        ProfileData<bool> TrackLite.IsFavorite => Read(self => new IsFavoriteProfileData(_profiledata));
        ProfileData<bool> TrackLite.IsBanned => Read(self => new IsBannedProfileData(_profiledata));
        ProfileData<bool> TrackLite.IsListenLater => Read(self => new IsListenLaterPendingData(_listenlaterdata));
        ProfileData<PlayInfo> TrackLite.PlayInfo => Read(self => new PlayInfoProfileData(_lastplay));
        ProfileData<PlayInfo> TrackLite.PlayInfoAggregated => Read(self => new PlayInfoProfileData(_lastplay));

        DataList<TagLite> TrackLite.Tags => Read(self => self._tags.Select(x => (TagLite)x).ToDataList());
        DataList<Credit> TrackLite.Credits => Read(self => self._credits.Select(x => x.ToApiCredit()).ToDataList());

        PerformanceLite TrackLite.Performance => Read(self => self._performance);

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

        /// <summary>
        /// Raises Changed with this track for every subscribed handler.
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

        /// <summary>
        /// Static event key shared by all instances; AddHandler and RemoveHandler store the
        /// handlers per object under this key.
        /// </summary>
        private static Event<Action<TrackLite>> ChangedEvent = new Event<Action<TrackLite>>();

        #endregion

        /// <summary>
        /// Adding a tag the track already has does nothing; otherwise the track is guarded, marked
        /// dirty, and the tag added to its set.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if(_tags.Contains(tag))
                return;

            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Add(tag);
        }

        /// <summary>
        /// Removing a tag the track does not have does nothing, which keeps Disassociate calls that
        /// do not match an earlier Associate harmless.
        /// </summary>
        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if(!_tags.Contains(tag))
                return;

            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Remove(tag);
        }

        /// <summary>
        /// A repeat association only raises the entry's count and does not dirty the track. A new
        /// playlist goes into a new array at index 0, with the older entries shifted by one.
        /// Example: [A×2] plus B gives [B×1, A×2].
        /// </summary>
        public void Associate(LibraryMutationEnv env, Playlist playlist)
        {
            WriteBarrier(false);
            if(_playlists != null)
            {
                for(var i = 0; i < _playlists.Length; ++i)
                {
                    if(_playlists[i].Playlist == playlist)
                    {
                        ++_playlists[i].Count;
                        return;
                    }
                }
            }
            env.Dirty(this, false, DirtyFlag.Load);

            var l = new PlaylistRefCount[(_playlists == null) ? 1 : (_playlists.Length + 1)];
            if(_playlists != null)
                _playlists.CopyTo(l, 1);
            l[0].Playlist = playlist;
            l[0].Count = 1;

            _playlists = l;
        }

        /// <summary>
        /// Lowers the count for the playlist and removes the entry when it reaches 0, dirtying the
        /// track only then; a single remaining entry turns the array back to null. Example: [B×1,
        /// A×2] minus B gives [A×2]. An unknown playlist is ignored.
        /// </summary>
        public void Disassociate(LibraryMutationEnv env, Playlist playlist)
        {
            WriteBarrier(false);
            if(_playlists != null)
            {
                for(var i = 0; i < _playlists.Length; ++i)
                {
                    if(_playlists[i].Playlist == playlist)
                    {
                        --_playlists[i].Count;
                        if(_playlists[i].Count == 0)
                        {
                            env.Dirty(this, false, DirtyFlag.Load);
                            if(_playlists.Length == 1)
                            {
                                _playlists = null;
                            }
                            else
                            {
                                _playlists = _playlists
                                    .Where(x => x.Count > 0)
                                    .ToArray();
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Debug text with the id, album title and track title; missing values are shown as
        /// placeholders.
        /// </summary>
        public override string ToString()
        {
            if(Album == null)
                return "LibraryTrack[" + _trackid + ", <noalbum> - " + (Title ?? "<notitle>") + "]";

            return "LibraryTrack[" + _trackid + ", " + (Album.Title ?? "<notitle>") + " - " + (Title ?? "<notitle>") + "]";
        }

        #region ISortableTrack

        /// <summary>
        /// The sort interface reads fields directly without Read, so its callers must already hold
        /// whatever lock the sort needs.
        /// </summary>
        ISortableAlbum ISortableTrack.Album => _album;
        int ISortableTrack.TrackNumber => _tracknumber;
        int ISortableTrack.MediaNumber => _medianumber;
        string ISortableTrack.FilterKey => FilterKey;
        string ISortableTrack.SortKey => SortKey;
        long ISortableTrack.TrackId => _trackid;
        DateTime? ISortableTrack.ImportDate => _importdate;
        long ISortableTrack.LengthMs => _lengthms;
        ulong ISortableTrack.GetQuality(bool ignoreContentSource, bool verbose) { return GetQuality(ignoreContentSource, verbose); }
        /// <summary>
        /// Returns the stored value, so a missing range shows up here as NaN instead of the null
        /// that LoudnessRange returns.
        /// </summary>
        double? ISortableTrack.LoudnessRange => _loudnessrange;
        /// <summary>
        /// Play data is taken for the profile carried in the sort environment.
        /// </summary>
        int ISortableTrack.GetPlayCount(SortEnv env) { return GetPlayCount(env.ProfileId.GuidData); }
        DateTime? ISortableTrack.GetLastPlay(SortEnv env) { return GetLastPlay(env.ProfileId.GuidData); }
        /// <summary>
        /// With no library in the sort environment the key is null, because the path prefix cannot
        /// be resolved.
        /// </summary>
        string ISortableTrack.GetPathSortKey(SortEnv env) { return env.Library == null ? null : GetPathSortKey(env.Library); }

        /// <summary>
        /// Gathers composers from the linked work first, then from composer credits, skipping
        /// repeats and keeping order. One composer gives that performer's own key; several give
        /// their keys joined by spaces and passed through the filter-key normalizer again.
        /// </summary>
        string ISortableTrack.GetComposersFilterKey(SortEnv env)
        {
            var composers = new List<LibraryPerformer>();

            if(Performance != null)
            {
                foreach(var x in Performance.Work.Composers)
                {
                    if(!composers.Contains(x))
                        composers.Add(x);
                }
            }

            foreach(var x in _credits)
            {
                if(x.Type == CreditType.Composer && !composers.Contains(x.Performer))
                    composers.Add(x.Performer);
            }

            if(composers.Count == 0)
                return null;

            if(composers.Count == 1)
                return ((ISortablePerformer)composers[0]).GetFilterKey(env);

            var lst = composers.Select(c => ((ISortablePerformer)c).GetFilterKey(env));
            return KeyNameHelper.DefaultFilterKey(string.Join(" ", lst), true);
        }

        /// <summary>
        /// Sets SortAsComposer on the shared environment before building keys. When a performance
        /// exists, the first composer of its work wins, even if the credits list other composers;
        /// otherwise the first composer credit is used.
        /// </summary>
        string ISortableTrack.GetPartialComposersSortKey(SortEnv env)
        {
            env.SortAsComposer = true;

            if(Performance != null)
                return ((ISortablePerformer)Performance.Work.Composers.First).GetComposerSortKey(env);

            foreach(var x in _credits)
            {
                if(x.Type == CreditType.Composer)
                    return ((ISortablePerformer)x.Performer).GetComposerSortKey(env);
            }

            return null;
        }

        /// <summary>
        /// Collects composers in the same order as the filter-key method, then joins their composer
        /// sort keys with spaces. Example: work composers [X] and credit composer Y give "keyX
        /// keyY".
        /// </summary>
        string ISortableTrack.GetComposersSortKey(SortEnv env)
        {
            var composers = new List<LibraryPerformer>();
            env.SortAsComposer = true;

            if(Performance != null)
            {
                foreach(var x in Performance.Work.Composers)
                {
                    if(!composers.Contains(x))
                        composers.Add(x);
                }
            }

            foreach(var x in _credits)
            {
                if(x.Type == CreditType.Composer && !composers.Contains(x.Performer))
                    composers.Add(x.Performer);
            }

            if(composers.Count == 0)
                return null;

            if(composers.Count == 1)
                return ((ISortablePerformer)composers[0]).GetComposerSortKey(env);

            var lst = new string[composers.Count];
            for(var i = 0; i < lst.Length; ++i)
                lst[i] = ((ISortablePerformer)composers[i]).GetComposerSortKey(env);

            return string.Join(" ", lst);
        }

        /// <summary>
        /// Uses only the first main-performer credit; null when there is none.
        /// </summary>
        string ISortableTrack.GetPartialMainPerformersSortKey(SortEnv env)
        {
            foreach(var x in _credits)
            {
                if(x.Type == CreditType.MainPerformer)
                    return ((ISortablePerformer)x.Performer).GetPerformerSortKey(env);
            }

            return null;
        }

        /// <summary>
        /// Distinct main performers in credit order; a single performer gives its own sort key, and
        /// several give their keys joined with spaces.
        /// </summary>
        string ISortableTrack.GetMainPerformersSortKey(SortEnv env)
        {
            var performers = new List<LibraryPerformer>();

            foreach(var x in _credits)
            {
                if(x.Type == CreditType.MainPerformer && !performers.Contains(x.Performer))
                    performers.Add(x.Performer);
            }

            if(performers.Count == 0)
                return null;

            if(performers.Count == 1)
                return ((ISortablePerformer)performers[0]).GetPerformerSortKey(env);

            var lst = new string[performers.Count];
            for(var i = 0; i < lst.Length; ++i)
                lst[i] = ((ISortablePerformer)performers[i]).GetPerformerSortKey(env);

            return string.Join(" ", lst);
        }

        /// <summary>
        /// Same collection as the sort key, but the joined filter keys are normalized once more
        /// through DefaultFilterKey.
        /// </summary>
        string ISortableTrack.GetMainPerformersFilterKey(SortEnv env)
        {
            var performers = new List<LibraryPerformer>();

            foreach(var x in _credits)
            {
                if(x.Type == CreditType.MainPerformer && !performers.Contains(x.Performer))
                    performers.Add(x.Performer);
            }

            if(performers.Count == 0)
                return null;

            if(performers.Count == 1)
                return ((ISortablePerformer)performers[0]).GetFilterKey(env);

            var lst = performers.Select(p => ((ISortablePerformer)p).GetFilterKey(env));
            return KeyNameHelper.DefaultFilterKey(string.Join(" ", lst), true);
        }

        #endregion
    }
}
