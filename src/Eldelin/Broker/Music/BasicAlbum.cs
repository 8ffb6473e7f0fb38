/*
 * Holds one album's state in the broker's music library and exposes it through the AlbumLite
 * interface. An album is built either from incoming metadata, which always gives it the shared
 * unknown id, or from a stored record, whose loading goes through _Load. Tracks call
 * NotifyHasTrack as they load so the album keeps running maximum media and track numbers. Mutating
 * methods call WriteBarrier before changing fields and fire the static Changed event afterwards.
 * Interface getters that report stored state go through Read, while the constant ones return fixed
 * empty or null values.
 */
using System;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Broker;
using Zalsabex.FileSystem;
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
    using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
    using AlbumType = Zalsabex.Broker.Api.AlbumType;
    using AlbumFormat = Zalsabex.Broker.Api.AlbumFormat;
    using Image = Zalsabex.Broker.Api.Image;
#pragma warning disable 660, 661
    public class BasicAlbum : SharedObject<BasicAlbum, MediaThread>, AlbumLite
    {
        /// <summary>
        /// Every album built from metadata gets this same id, so such albums cannot be told apart
        /// by AlbumId.
        /// </summary>
        static private long UnknownAlbumId = TinySooid.Get(new Sooid(47, Guid.Empty));

        private readonly long _albumid;
        private BasicPerformer[] _mainperformers;
        private Image _image;
        private string _title;
        private string _sortkey;
        private NullDateValue _date;
        private AlbumType _type;
        /// <summary>
        /// Null until the first track reports its media number through NotifyHasTrack.
        /// </summary>
        private int? _maxmedianumber;
        private int _maxtracknumber;
        private string _performedby;
        private bool _isvariousartists;

        /// <summary>
        /// Handlers are stored in the static ChangedEvent, so subscribing through any one album
        /// receives changes from every album.
        /// </summary>
        public event Action<AlbumLite> Changed
        {
            // We do not need to do any "copy on write" mutation detection.  That's because 
            // this code is triggered from code that already has a mutation lock out for the library container.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        public BasicAlbum(LibraryMutationEnv env, Guid brokerid, BasicAlbumMetadata metadata)
        {
            _albumid = UnknownAlbumId;

            _title = metadata.Title;

            // Performers are created through the library under the given broker id, in the order
            // the metadata lists them.
            _mainperformers = metadata.MainPerformers.Select(x => env.Library.CreateBasicPerformer(brokerid, x)).ToArray();
            _performedby = metadata.PerformedBy;
            // A missing metadata date becomes NullDateValue.Empty rather than null, so Date never
            // returns null from this path.
            _date = (metadata.Date == null) ? NullDateValue.Empty : metadata.Date.ToNullDateValue();
            // An explicit PerformedBy string decides on its own; only when it is null do the main
            // performers decide. For example, PerformedBy null with one performer flagged as
            // various artists gives true, but a non-null PerformedBy that is not a various-artists
            // string gives false whatever the performers say.
            _isvariousartists = ((metadata.PerformedBy != null && Munge.IsVariousArtistsString(metadata.PerformedBy))
                                  || (metadata.PerformedBy == null && _mainperformers.Any(x => ((PerformerLite)x).IsVariousArtists)));
        }

        public bool Matches(TinyPersistentAlbumId tpid)
        {
            // Matches when the library album id equals this album's id; otherwise falls back to
            // the external id list. For example, a library id of 5 against album id 9 still
            // matches if 9 is among the external ids.
            if (!tpid.LibraryAlbumId.HasValue || tpid.LibraryAlbumId.Value != _albumid)
                return tpid.ExternalAlbumIds.Contains(_albumid);
            return true;
        }

        public BasicAlbum(LibraryMutationEnv env, LoadBasicAlbum album)
        {
            _albumid = album.AlbumId;
            _Load(env, album);
        }

        public void Load(LibraryMutationEnv env, LoadBasicAlbum album)
        {
            // The barrier comes before any field changes, and the event fires only after _Load has
            // replaced every field, so handlers see the complete new state.
            WriteBarrier(false);
            _Load(env, album);
            OnChanged();
        }
            
        internal void NotifyHasTrack(int medianumber, int tracknumber)
        {
            // A null maximum is replaced by the first reported media number. For example, null
            // then 2 gives 2, and a later 1 keeps 2.
            var maxmedianum = _maxmedianumber.HasValue ? Math.Max(_maxmedianumber.Value, medianumber) : medianumber;
            // Comparing against the nullable field means the first report always counts as a
            // change, so the event fires once for it.
            if (maxmedianum != _maxmedianumber)
            {
                WriteBarrier(false);
                _maxmedianumber = maxmedianum;
                OnChanged();
            }

            // Running maximum over reported track numbers, for example 3, 7, then 5 leaves 7.
            _maxtracknumber = Math.Max(tracknumber, _maxtracknumber);
        }

        public NullDateValue GetDate(AlbumDatePreference pref) { return _date; }

        private void _Load(LibraryMutationEnv env, LoadBasicAlbum album)
        {
            // As on tracks, unresolved performer ids are filtered out here, so the array
            // holds no nulls.
            _mainperformers = album.MainPerformerIds.Select(x => env.Library.GetBasicPerformer(album.BrokerId, x)).Where(x => x != null).ToArray();
            _performedby = album.PerformedBy;
            // Clearing the sort key lets SortKey derive it again from the new title through
            // KeyNameHelper.
            _sortkey = null;
            _title = album.Title;
            _date = album.Date;
            // The image is resolved from both the record's URL and its image id through the
            // library's image store.
            _image = env.Library.Images.GetApiImage(album.ImageUrl, album.ImageId);
            _type = album.Type;
        }

        protected override BasicAlbum Copy()
        {
            // The clone is shallow, so the copy shares the same performer array and image objects;
            // _Load replaces the array instead of editing it.
            return (BasicAlbum)MemberwiseClone();
        }

        public long AlbumId { get { return _albumid; } }
        public string Title { get { return _title; } }
        /// <summary>
        /// The helper receives the field by reference together with the title.
        /// </summary>
        public string SortKey { get { return KeyNameHelper.DefaultSortKey(_title, ref _sortkey); } }
        public NullDateValue Date { get { return _date; } }
        public BasicPerformer[] MainPerformers { get { return _mainperformers; } }
        /// <summary>
        /// Without an explicit string, performer names are joined with " / ", for example "A / B";
        /// an empty performer array gives an empty string.
        /// </summary>
        public string PerformedBy { get { return _performedby ?? string.Join(" / ", _mainperformers.Select(x => x.Name)); } }
        public Image Image { get { return _image; } }
        public AlbumType Type { get { return _type; } }
        public int MaxTrackNumber { get { return _maxtracknumber; } }

        #region Explicit AlbumLite implementation
        long AlbumBase.AlbumId { get { return _albumid; } }
        Api.Broker AlbumBase.Broker { get { return Modules.Core.Api; } }
        /// <summary>
        /// The media source comes from the type encoded in the album id.
        /// </summary>
        MediaSource AlbumBase.Source { get { return TinySooid.GetType(_albumid).GetMediaSource(); } }
        MediaSource AlbumLite.ContentSource { get { return TinySooid.GetType(_albumid).GetMediaSource(); } }

        string AlbumLite.Title { get { return Read(self => self.Title); } }
        string AlbumLite.SortKey { get { return Read(self => self.SortKey); } }
        bool AlbumLite.IsVariousArtists { get { return Read(self => self._isvariousartists); } }
        Image AlbumLite.Image { get { return Read(self => self.Image); } }
        /// <summary>
        /// A new DataList is built on each call from the current performer array.
        /// </summary>
        DataList<PerformerLite> AlbumLite.MainPerformers { get { return Read(self => self._mainperformers.Select(x => (PerformerLite)x).ToDataList()); } }
        string AlbumLite.PerformedBy { get { return Read(self => self.PerformedBy); } }
        string AlbumLite.PerformedBySortKey { get { return Read(self => KeyNameHelper.DefaultSortKey(self.PerformedBy, false)); } }
        string AlbumLite.LastFirstPerformedBySortKey { get { return Read(self => (string)null); } }
        NullDate AlbumLite.RecordingStartDate { get { return null; } }
        NullDate AlbumLite.RecordingEndDate { get { return null; } }
        NullDate AlbumLite.OriginalReleaseDate { get { return null; } }
        NullDate AlbumLite.ReleaseDate { get { return Read(self => self.Date.ToNullDate()); } }
        AlbumType AlbumLite.Type { get { return Read(self => self._type); } }
        long? AlbumLite.LibraryAlbumId { get { return null; } }
        double? AlbumLite.LoudnessRange { get { return null; } }
        string AlbumLite.Version { get { return null; } }
        bool AlbumLite.IsPick { get { return false; } }
        bool AlbumLite.IsLive { get { return false; } }
        bool AlbumLite.IsCompilation { get { return false; } }
        bool AlbumLite.IsBootleg { get { return false; } }
        DataList<string> AlbumLite.Labels { get { return EmptyDataList<string>.Instance; } }
        DataList<string> AlbumLite.Genres { get { return EmptyDataList<string>.Instance; } }
        ProfileData<int?> AlbumLite.ProfileRating { get { return EmptyProfileData<int?>.Instance; } }
        ProfileData<bool> AlbumLite.IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        ProfileData<bool> AlbumLite.IsBanned { get { return EmptyProfileData<bool>.Instance; } }
        int? AlbumLite.MaxMediaNumber { get { return Read(self => self._maxmedianumber); } }
        int? AlbumLite.MediaCount { get { return null; } }
        DateTime? AlbumLite.ImportDate { get { return null; } }
        int? AlbumLite.Rating { get { return null; } }
        bool AlbumLite.IsDuplicate { get { return false; } }
        bool AlbumLite.IsHidden { get { return false; } }
        bool AlbumLite.ContainsExplicitContent { get { return false; } }
        bool AlbumLite.IsExportSupported { get { return false; } }
        AlbumFormat AlbumLite.AlbumFormat { get { return null; } }
        ProfileData<PlayInfo> AlbumLite.PlayInfo { get { return EmptyPlayInfoProfileData.Instance; } }
        ProfileData<PlayInfo> AlbumLite.PlayInfoAggregated { get { return EmptyPlayInfoProfileData.Instance; } }
        DataList<TagLite> AlbumLite.Tags { get { return EmptyDataList<TagLite>.Instance; } }
        #endregion

        private void OnChanged()
        {
            // Each handler receives this album as the changed instance.
            FireEvent(ChangedEvent, h => h(this));
        }

        // Note: This is global to all BasicAlbums.  That's ok, as all we want to know is "something changed".  And hitting a lock for every
        // update would be way too expensive.
        private static Event<Action<AlbumLite>> ChangedEvent = new Event<Action<AlbumLite>>();
    }
#pragma warning restore 660, 661
}
