/*
 * Represents a music performer as a shared object exposing the PerformerLite, PerformerBase and
 * FavoriteLite views. A performer is built either from bare metadata, which gives it only a name
 * and the shared unknown id, or from a LoadBasicPerformer record that supplies id, flags, name and
 * image. Load refreshes name and image in place: WriteBarrier is called before the fields change,
 * and Changed fires afterwards. The interface's name, sort key and image getters go through the
 * base Read, while most other interface members return fixed values such as empty profile data,
 * null counts and false export flags.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Modules;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;
using System;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    using Api = Zalsabex.Broker.Api;
    using Modules = Zalsabex.Broker.Modules;
    using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
    public class BasicPerformer : SharedObject<BasicPerformer, MediaThread>, PerformerLite, PerformerBase, FavoriteLite
    {
        /// <summary>
        /// Every metadata-built performer shares UnknownPerformerId, and its various-artists flag
        /// is derived from the name; the image stays null and the unknown-composer flag stays
        /// false.
        /// </summary>
        public BasicPerformer(LibraryMutationEnv env, Guid brokerid, BasicPerformerMetadata metadata)
        {
            _performerid = UnknownPerformerId; 
            _name = metadata.Name;
            _isvarious = Munge.IsVariousArtistsString(_name);
        }

        public BasicPerformer(LibraryMutationEnv env, LoadBasicPerformer performer)
        {
            _performerid = performer.PerformerId;
            _isvarious = performer.IsVariousArtists;
            _isunknowncomposer = performer.IsUnknownComposer;
            _Load(env, performer);
        }

        /// <summary>
        /// WriteBarrier precedes the field writes and OnChanged follows them, so handlers see the
        /// new name and image.
        /// </summary>
        public void Load(LibraryMutationEnv env, LoadBasicPerformer performer)
        {
            WriteBarrier();
            _Load(env, performer);
            OnChanged();
        }

        private void _Load(LibraryMutationEnv env, LoadBasicPerformer performer)
        {
            // Clearing the cached key makes SortKey recompute it from the new name on its next
            // access.
            _sortkey = null;
            _name = performer.Name;
            _image = env.Library.Images.GetApiImage(performer.ImageUrl, performer.ImageId);
        }

        /// <summary>
        /// True when the library performer id equals this performer's id, or when this id appears
        /// among the external ids.
        /// </summary>
        public bool Matches(TinyPersistentPerformerId tpid)
        {
            return (tpid.LibraryPerformerId != null && tpid.LibraryPerformerId.Value == _performerid) || tpid.ExternalPerformerIds.Contains(_performerid);
        }

        public long PerformerId { get { return _performerid; } }

        public string Name { get { return _name; } }

        /// <summary>
        /// The key is computed lazily from the name and cached in _sortkey through the ref
        /// argument.
        /// </summary>
        public string SortKey { get { return KeyNameHelper.DefaultSortKey(_name, ref _sortkey); } }

        public Api.Image Image { get { return _image; } }

        /// <summary>
        /// Shared by every performer built from metadata alone.
        /// </summary>
        private static long UnknownPerformerId = TinySooid.Get(new Sooid((byte)49, Guid.Empty));

        public event Action<PerformerLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private static readonly Event<Action<PerformerLite>> ChangedEvent = new Event<Action<PerformerLite>>();

        private readonly long _performerid;
        private string _name;private string _sortkey;
        private bool _isvarious;
        private bool _isunknowncomposer;

        private Api.Image _image;

        // PerformerBase

        long PerformerBase.PerformerId { get { return PerformerId; } }

        Api.Broker PerformerBase.Broker { get { return Modules.Core.Api; } }

        /// <summary>
        /// The media source comes from the type that TinySooid reads out of the id.
        /// </summary>
        MediaSource PerformerBase.Source { get { return TinySooid.GetType(_performerid).GetMediaSource(); } }

        // PerformerLite

        string PerformerLite.Name { get { return Read(self => self.Name); } }
        string PerformerLite.SortKey { get { return Read(self => self.SortKey); } }

        Api.Image PerformerLite.Image { get { return Read(self => self.Image); } }

        bool PerformerLite.IsVariousArtists { get { return _isvarious; } }
        bool PerformerLite.IsUnknownComposer { get { return _isunknowncomposer; } }
        bool PerformerLite.IsClassicalComposer { get { return false; } }

        string PerformerLite.LastFirstName { get { return null; } }
        /// <summary>
        /// The last-first key reuses the plain sort key, since no last-first name is kept.
        /// </summary>
        string PerformerLite.LastFirstSortKey { get { return Read(self => self.SortKey); } }

        int? PerformerLite.MainPerformerAlbumCount { get { return null; } }
        int? PerformerLite.MainPerformerAlbumCountIncludingHidden { get { return null; } }
        int? PerformerLite.WorkCount { get { return null; } }

        ProfileData<bool> PerformerLite.IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        ProfileData<bool> PerformerLite.IsBanned { get { return EmptyProfileData<bool>.Instance; } }

        ProfileData<PlayInfo> PerformerLite.PlayInfo { get { return EmptyPlayInfoProfileData.Instance; } }

        ProfileData<int> PerformerLite.FavoriteCount { get { return EmptyProfileData<int>.Instance; } }

        bool PerformerLite.IsExportSupported { get { return false; } }
        bool PerformerLite.IsComposerExportSupported { get { return false; } }
        bool PerformerLite.IsComposerInteresting { get { return false; } }
        bool PerformerLite.IsPerformerInteresting { get { return true; } }
        bool PerformerLite.IsProductionInteresting { get { return true; } }

        DataList<TagLite> PerformerLite.PerformerTags { get { return EmptyDataList<TagLite>.Instance; } }
        DataList<TagLite> PerformerLite.ComposerTags { get { return EmptyDataList<TagLite>.Instance; } }

        // SharedObject

        protected override BasicPerformer Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the image and strings with the
            // original.
            return (BasicPerformer)this.MemberwiseClone();
        }

        // Other

        private void OnChanged()
        {
            // Handlers receive this instance as a PerformerLite.
            FireEvent(ChangedEvent, h => h(this));
        }

    }


}
