/*
 * Wraps a metadata-service track as a full Track and adds an album, a performance, a credit list
 * and last-play records from the local library. The constructor fixes the wrapped track, credits
 * and persistent id, and subscribes to the wrapped track's Changed event. OnThreadExit later
 * subscribes to the library's play events and loads plays while _lastplay is still null. Each of
 * these handlers calls WriteBarrier, may reload _lastplay, and then raises ChangedEvent with this
 * object. Destroy detaches all three handlers, and most properties forward to the wrapped track
 * through Read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Music;

using Zalsabex.Broker.Api;
using ServiceCredit = Zalsabex.ServiceProxies.MetadataService2.Credit;

namespace Zalsabex.Broker.Metadata
{
    using Library = Zalsabex.Broker.Music.Library;
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    using Playlist = Zalsabex.Broker.Api.Playlist;
    using Play = Zalsabex.Broker.Api.Play;
    public class MetadataTrackDetails : SharedObject<MetadataTrackDetails, MediaThread>, Track
    {
        /// <summary>
        /// One static key serves every instance; AddHandler, RemoveHandler and FireEvent are each
        /// called with it to reach this object's handlers.
        /// </summary>
        static readonly Event<Action<TrackLite>> ChangedEvent = new Event<Action<TrackLite>>();

        /// <summary>
        /// Both fields hold the same constructor argument; the TrackLite view is used only to
        /// attach and detach the Changed handler.
        /// </summary>
        readonly MetadataTrackLite _metadatatrack;
        readonly TrackLite _tracklite;

        /// <summary>
        /// Chosen once in the constructor, from either the caller's service credits or the wrapped
        /// track's own credits.
        /// </summary>
        DataList<Credit> _credits;
        Context _metacx;
            
        Performance _performance;
        AlbumLite _album;
        PersistentTrackId _persistent_id;
        
        /// <summary>
        /// Stays null until OnThreadExit loads plays, and that null check decides whether the
        /// library handlers still need attaching; PlayInfo passes the value on even while it is
        /// null.
        /// </summary>
        LibraryProfileLastPlay[] _lastplay;

        /// <summary>
        /// The albumformat argument is accepted but not stored.
        /// </summary>
        internal MetadataTrackDetails(Context metacx, MetadataTrackLite metadatatracklite, AlbumLite album = null, Performance performance = null, MetadataAlbumFormat albumformat = null, IList<ServiceCredit> trackcredits = null)
        {
            _metadatatrack = metadatatracklite;
            _tracklite = metadatatracklite;
            
            _metacx = metacx;
            _album = album;
            // Null or empty trackcredits fall back to the wrapped track's credits. Otherwise each
            // service credit is mapped through the context's GetCredit, so three service credits
            // give a three-item list in the same order.
            _credits = trackcredits == null || trackcredits.Count == 0 ? _metadatatrack.Credits.ToDataList() : trackcredits.Select(x => _metacx.GetCredit(x)).ToDataList();

            // This repeats the _album assignment above, but a null album is replaced by the
            // wrapped track's album.
            SetAlbum(album);
            SetPerformance(performance);

            // Built once from the broker id and the wrapped track's source ids, so later changes
            // to the wrapped track do not update it.
            _persistent_id = new PersistentTrackId() {
                BrokerId = Broker.BrokerId,
                ExternalTrackIds = _metadatatrack.SourceTrackIdSooids
            };

            // Destroy must remove this handler, because the subscription lets the wrapped track
            // hold a reference to this object.
            _tracklite.Changed += ev_tracklite_changed;
        }

        public PersistentTrackId PersistentTrackId
        {
            get { return _persistent_id; }
        }
            
        /// <summary>
        /// A null album never clears the field; it falls back to the wrapped track's Album instead.
        /// </summary>
        public void SetAlbum(AlbumLite album)
        {
            if (album != null)
            {
                _album = album;
            }
            else
            {
                _album = _metadatatrack.Album;
            }
        }
        
        /// <summary>
        /// Null is stored as given, so Performance and PerformanceDetails then return null.
        /// </summary>
        public void SetPerformance(Performance performance)
        {
            _performance = performance;
        }

        /// <summary>
        /// Detaches the library handlers and the wrapped-track handler that OnThreadExit and the
        /// constructor attached.
        /// </summary>
        internal void Destroy()
        {
            _metacx.State.Music.Library.PlayRecorded -= ev_play_recorded;
            _metacx.State.Music.Library.PlaysDeleted -= ev_plays_deleted;
            _tracklite.Changed -= ev_tracklite_changed;
        }

        /// <summary>
        /// Relays a change of the wrapped track as a change of this object, with WriteBarrier
        /// called before the event fires.
        /// </summary>
        void ev_tracklite_changed(TrackLite tracklite)
        {
            WriteBarrier();
            OnChanged();
        }

        /// <summary>
        /// The wrapped track is handled first. The handlers are attached before LoadPlays, so a
        /// play recorded after the subscription also triggers a reload.
        /// </summary>
        internal void OnThreadExit(Context metacx)
        {
            _metadatatrack.OnThreadExit(metacx);

            if (_lastplay == null)
            {
                _metacx.State.Music.Library.PlayRecorded += ev_play_recorded;
                _metacx.State.Music.Library.PlaysDeleted += ev_plays_deleted;

                _lastplay = _metacx.State.Music.Library.LoadPlays(TrackId);
            }
        }
        
        /// <summary>
        /// Rather than editing the array, this reloads the whole play list for TrackId; the library
        /// argument is not read.
        /// </summary>
        void ev_plays_deleted(Library library)
        {
            WriteBarrier();
            
            _lastplay = _metacx.State.Music.Library.LoadPlays(TrackId);
            OnChanged();
        }

        /// <summary>
        /// The recorded play is not merged in directly; the full list is reloaded from the library,
        /// just as when plays are deleted.
        /// </summary>
        void ev_play_recorded(Library library, Music.Play rec)
        {
            WriteBarrier();

            _lastplay = _metacx.State.Music.Library.LoadPlays(TrackId);
            OnChanged();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the wrapped track, credit list,
        /// album, performance and play array with the original.
        /// </summary>
        protected override MetadataTrackDetails Copy()
        {
            return (MetadataTrackDetails)MemberwiseClone();
        }

        internal MetadataTrackLite MetadataTrackLite
        {
            get
            {
                return Read(self => self._metadatatrack);
            }
        }

        public NullDate PerformanceStartDate
        {
            get { return Read(self => self._metadatatrack.PerformanceStartDate); }
        }

        public NullDate PerformanceEndDate
        {
            get { return Read(self => self._metadatatrack.PerformanceEndDate); }
        }

        public string PerformanceLocation
        {
            get { return Read(self => self._metadatatrack.PerformanceLocation); }
        }

        public long TrackId
        {
            get { return Read(self => self._metadatatrack.TrackId); }
        }
    
        /// <summary>
        /// This is not read through Read; the value comes from Modules.Core.Api on every access.
        /// </summary>
        public Api.Broker Broker
        {
            get { return Modules.Core.Api; }
        }
        
        public MediaSource Source
        {
            get { return Read(self => self._metadatatrack.Source); }
        }

        public MediaSource ContentSource
        {
            get { return Read(self => self._metadatatrack.ContentSource); }
        }
        
        public string Title
        {
            get { return Read(self => self._metadatatrack.Title); }
        }
        
        public string FilterKey
        {
            get { return Read(self => self._metadatatrack.FilterKey); }
        }
        
        public string SortKey
        {
            get { return Read(self => self._metadatatrack.SortKey); }
        }

        public bool HasLyrics
        {
            get { return Read(self => self._metadatatrack.HasLyrics); }
        }
        
        public bool HasLRC
        {
            get { return Read(self => self._metadatatrack.HasLRC); }
        }
        
        public int LengthSeconds
        {
            get { return Read(self => self._metadatatrack.LengthSeconds); }
        }
        
        public bool IsPick
        {
            get { return Read(self => self._metadatatrack.IsPick); }
        }
        
        public int TrackNumber
        {
            get { return Read(self => self._metadatatrack.TrackNumber); }
        }
        
        public int MediaNumber
        {
            get { return Read(self => self._metadatatrack.MediaNumber); }
        }
        
        public string MediaTitle
        {
            get { return Read(self => self._metadatatrack.MediaTitle); }
        }
        
        /// <summary>
        /// Always true for this type, whatever the wrapped track holds.
        /// </summary>
        public bool IsIdentified
        {
            get { return true; }
        }

        public bool IsPlayable
        { 
            get { return Read(self => self._metadatatrack.IsPlayable); }
        }

        public bool IsAvailable
        { 
            get { return Read(self => self._metadatatrack.IsAvailable); } 
        }

        public bool IsDuplicate 
        { 
            get { return Read(self => self._metadatatrack.IsDuplicate); } 
        }

        public bool IsHidden 
        { 
            get { return Read(self => self._metadatatrack.IsHidden); }
        }

        /// <summary>
        /// Constant false here, unlike IsHidden, which forwards to the wrapped track.
        /// </summary>
        public bool IsTrackHidden
        {
            get { return false; }
        }

        public DataList<Credit> Credits 
        { 
            get { return Read(self => self._credits); }
        }
            
        /// <summary>
        /// Both properties return the same _performance object, typed once as PerformanceLite and
        /// once as Performance.
        /// </summary>
        public PerformanceLite Performance { get { return Read(self => self._performance); } }
        public Performance PerformanceDetails { get { return Read(self => self._performance); } }

        public string PartName 
        { 
            get { return Read(self => self._metadatatrack.PartName); }
        }

        public string SectionName
        {
            get { return Read(self => self._metadatatrack.SectionName); }
        }
        
        /// <summary>
        /// Returns the same wrapped value as IsExportSupported, and DownloadSupported likewise
        /// matches IsDownloadSupported.
        /// </summary>
        public bool ExportSupported
        {
            get { return Read(self => self._metadatatrack.IsExportSupported); }
        }

        public bool DownloadSupported
        {
            get { return Read(self => self._metadatatrack.IsDownloadSupported); }
        }

        public double? LoudnessRange
        {
            get { return Read(self => self._metadatatrack.LoudnessRange); }
        }

        public string RelativePath
        {
            get { return Read(self => self._metadatatrack.RelativePath); }
        }
        
        public string DebugType
        {
            get { return "MetadataTrackDetails"; }
        }

        public ProfileData<bool> IsFavorite
        {
            get { return Read(self => self._metadatatrack.IsFavorite); }
        }
        
        public ProfileData<bool> IsBanned
        {
            get { return Read(self => self._metadatatrack.IsBanned); }
        }
        
        public ProfileData<bool> IsListenLater
        { 
            get { return Read(self => self._metadatatrack.IsListenLater); }
        }
        
        /// <summary>
        /// Builds a new PlayInfoProfileData from _lastplay on each call, reading the field directly
        /// rather than through Read.
        /// </summary>
        public ProfileData<PlayInfo> PlayInfo
        {
            get { return new PlayInfoProfileData(_lastplay); }
        }

        /// <summary>
        /// Gives the same result as PlayInfo, since both wrap the same _lastplay array.
        /// </summary>
        public ProfileData<PlayInfo> PlayInfoAggregated
        {
            get { return new PlayInfoProfileData(_lastplay); }
        }

        /// <summary>
        /// Always the shared empty list; playlist membership is not tracked for these tracks.
        /// </summary>
        public DataList<Playlist> Playlists
        {
            get { return EmptyDataList<Playlist>.Instance; }
        }    
        
        public DataList<TagLite> Tags
        {
            get { return Read(self => self._metadatatrack.Tags); }
        }

        public long? LibraryTrackId
        {
            get { return Read(self => self._metadatatrack.LibraryTrackId); }
        }
        
        /// <summary>
        /// Each read converts the wrapped track's ids into a new DataList.
        /// </summary>
        public DataList<long> SourceTrackIds
        {
            get { return Read(self => self._metadatatrack.SourceTrackIds.ToDataList()); }
        }
        
        public bool IsExportSupported
        {
            get { return Read(self => self._metadatatrack.IsExportSupported); }
        }

        public bool IsDownloadSupported
        {
            get { return Read(self => self._metadatatrack.IsDownloadSupported); }
        }

        public bool IsCorrupt
        {
            get { return Read(self => self._metadatatrack.IsCorrupt); }
        }
            
        public ContentLocation ContentLocation
        {
            get { return Read(self => self._metadatatrack.ContentLocation); }
        }
                                
        public AlbumLite Album
        {
            get { return Read(self => self._album); }
        }
        
        public double? Popularity
        {
            get { return Read(self => self._metadatatrack.Popularity); }
        }
        
        public bool IsDeleted
        {
            get { return Read(self => self._metadatatrack.IsDeleted); }
        }
        
        public bool ContainsExplicitContent
        {
            get { return Read(self => self._metadatatrack.ContainsExplicitContent); }
        }
        
        public string Format
        {
            get { return Read(self => self._metadatatrack.Format); }
        }
        
        public string FileFormat
        {
            get { return Read(self => self._metadatatrack.FileFormat); }
        }
        
        public int? SampleRate
        {
            get { return Read(self => self._metadatatrack.SampleRate); }
        }

        public int? BitDepth
        {
            get { return Read(self => self._metadatatrack.BitDepth); }
        }
        
        public int? Channels
        {
            get { return Read(self => self._metadatatrack.Channels); }
        }
        
        /// <summary>
        /// Lossy bit rate, MQA sample rate and import date are constant null for this type.
        /// </summary>
        public int? LossyBitRate
        {
            get { return null; }
        }

        public int? MQASampleRate
        {
            get { return null; }
        }

        public bool IsLive
        {
            get { return Read(self => self._metadatatrack.IsLive); }
        }

        public DateTime? ImportDate
        {
            get { return null; }
        }
        
        public long? RecordingId
        {
            get { return Read(self => self._metadatatrack.RecordingId); }
        }
        
        public long? ZalsabexTrackId
        {
            get { return Read(self => self._metadatatrack.ZalsabexTrackId); }
        }
        
        public bool GetIsListenLater(Guid profileid)
        {
            return Read(self => self._metadatatrack.GetIsListenLater(profileid));
        }

        public bool GetIsBanned(Guid profileid)
        {
            return Read(self => self._metadatatrack.GetIsBanned(profileid));
        }

        /// <summary>
        /// Takes the last play from the wrapped track's per-profile data, not from the _lastplay
        /// array loaded from the library.
        /// </summary>
        public DateTime? GetLastPlayAggregated(Guid profileid)
        {
            return Read(self => self._metadatatrack.GetLastPlay(profileid));
        }
        
        /// <summary>
        /// The FolderItem members are explicit, so they are reachable only through that interface,
        /// and all of them except ContentLocation return null.
        /// </summary>
        string FolderItem.PathName 
        { 
            get { return null; } 
        }

        long? FolderItem.FileSize
        {
            get { return null; }
        }

        int? FolderItem.TrackCount 
        { 
            get { return null; } 
        }

        DateTime? FolderItem.ModificationTime
        {
            get { return null; }
        }

        DateTime? FolderItem.AddedTime
        {
            get { return null; }
        }

        /// <summary>
        /// Goes through the public ContentLocation property, which itself calls Read, so this read
        /// is nested inside another Read.
        /// </summary>
        ContentLocation FolderItem.ContentLocation
        {
            get { return Read(self => self.ContentLocation); }
        }

        /// <summary>
        /// Each subscribed handler receives this object as its TrackLite argument.
        /// </summary>
        void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
        
        /// <summary>
        /// The custom accessors store handlers under the static ChangedEvent key, through
        /// AddHandler and RemoveHandler, rather than in a field of their own.
        /// </summary>
        public event Action<TrackLite> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }

            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }
    }
}
