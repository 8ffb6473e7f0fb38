/*
 * Keeps one album of the in-memory music library together with everything derived for it. _Load
 * copies a stored album record into fields and keeps the library's id, Zalsabex-id, service-id,
 * user-duplicate and performer-dependency indexes in step. When the album is referenced, _Load
 * also brackets the change with OnDead and OnAlive, so the retained performers, genres, labels and
 * credits move from the old set to the new one. OnCompute then rebuilds the values that come from
 * the tracks: format, quality, cover choice, play totals, profile data, and per-disc titles,
 * years, images and member-album links. The GetDisc* methods and the Disc list read those results
 * later. Sort and filter keys come from the title and performed-by text, and their localized
 * variants are cached per language preferences key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using MusicDb;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using Eldelin;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Music;

using LocalizationPicker = Zalsabex.Broker.Api.LocalizationPicker;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Changes go through a LibraryMutationEnv: mutators call env.Dirty on this album and on the
    /// objects they touch. The explicit interface members further down go through Read instead of
    /// reading fields directly. Most public properties just return fields cached by _Load or
    /// OnCompute, so they show the state as of the last of those calls.
    /// </summary>
    public class LibraryAlbum : LibraryObject<LibraryAlbum>, AlbumLite, AlbumBase, FavoriteLite, ListenLaterLite, IComparable<LibraryAlbum>, ILibraryNormalizedPlayCount, IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>, ISortableAlbum
    {
        /// <summary>
        /// Library album id. The constructors index the album under it, and _Load keys performer
        /// dependencies on it.
        /// </summary>
        private long _albumid;
        /// <summary>
        /// Indexed by the library only while non-null. OnCompute also compares each track's disc
        /// links with it, so that a link pointing back at this album is not taken for a member
        /// album.
        /// </summary>
        private long? _roonalbumid;
        private long? _roonreleaseid;
        /// <summary>
        /// OnCompute compares this with every track's MetadataLookupClumpId; a single mismatch is
        /// enough to keep the album in identification.
        /// </summary>
        private Guid _clumpid;
        private long _timestamp;
        /// <summary>
        /// Ids straight from the record. _LoadMainPerformers resolves them into _mainperformers and
        /// skips any id that also appears in _removemainperformerids.
        /// </summary>
        private CheapValueSet<long> _mainperformerids;
        private CheapValueSet<long> _removemainperformerids;
        /// <summary>
        /// Resolved performer objects without duplicates. OnAlive retains each one and OnDead
        /// releases it, so the set must not change between those two calls.
        /// </summary>
        private CheapSet<LibraryPerformer> _mainperformers;
        private string _title;
        private string _performedby;
        private string _version;
        /// <summary>
        /// Format of the first track, or of the highest-quality track once the formats differ;
        /// stays 0 for an album without tracks.
        /// </summary>
        private int _albumtinyformat;
        private StreamChannelLayout _albumchannellayout;
        private int? _mqasamplerate;
        /// <summary>
        /// The plain filter and sort keys are rebuilt in _Load when the title or performed-by text
        /// changes. The localized keys are caches, and each *_source field holds the
        /// LanguagePreferencesKey they were built for. _Load sets the sources back to null, so the
        /// next lookup rebuilds the caches.
        /// </summary>
        private string _filterkey;
        private string _localized_filterkey;
        private string _performedby_filterkey;
        private string _localized_performedby_filterkey;
        private string _filterkey_source;
        private string _performedby_filterkey_source;
        private string _sortkey;
        private string _localized_sortkey;
        private string _localized_sortkey_source;
        private string _performedby_sortkey;
        private string _localized_performedby_sortkey;
        private string _localized_performedby_sortkey_source;
        /// <summary>
        /// Bit set read through _Flag. _Load sets the record-driven bits (explicit, primary
        /// version, pick, live, compilation, bootleg, identified, various artists). OnCompute sets
        /// the track-driven bits (mixed formats, export). AddTrack and OnCompute clear
        /// TracksAreSorted, and TracksInOrder sets it.
        /// </summary>
        private LibraryAlbumFlags _flags;
        private AlbumType _type;
        /// <summary>
        /// Credits with every entry of _removecredits filtered out by CopyCreditList. While the
        /// album is alive, each credit's role and performer stay retained.
        /// </summary>
        private ShortList<LibraryCredit> _credits;
        private ShortList<LibraryCredit> _removecredits;
        /// <summary>
        /// Genres from local tags (after remapping), from metadata, and from user edits. OnAlive
        /// registers the album with each genre under its own GenreAssociationType. _genres is the
        /// sorted union of the three and is rebuilt only in OnCompute.
        /// </summary>
        private ShortList<LibraryGenre> _localgenres;
        private ShortList<LibraryGenre> _metagenres;
        private ShortList<LibraryGenre> _editgenres;
        private ShortList<LibraryGenre> _genres;
        private ShortList<LibraryLabel> _labels;
        private NullDateValue _originalreleasedate;
        private NullDateValue _releasedate;
        private NullDateValue _recordingstartdate;
        private NullDateValue _recordingenddate;
        private byte _rating;
        /// <summary>
        /// External album ids. Each one is indexed to this album, and a non-empty list sets
        /// IsIdentified.
        /// </summary>
        private ShortList<long> _sourceids;
        private bool _isuserhidden;
        private CheapSet<LibraryAuxFile> _auxfiles;
        private string _lastfirst_performedby_sortkey;
        /// <summary>
        /// User choices about duplicates. While either one is set, SetIsDuplicateOf leaves the
        /// duplicate link alone, and UpdateUserDuplicateOf decides it instead.
        /// </summary>
        private bool _userclearbaseduplicateof;
        private long? _userduplicateof;
        /// <summary>
        /// OnCompute reconciles these flags with MembershipFlag.Reconcile, so the identification,
        /// settings and additional-images queues get Join and Leave calls only when membership
        /// changes.
        /// </summary>
        private MembershipFlag _in_library_settings_album;
        private MembershipFlag _in_identification;
        private MembershipFlag _in_additional_images;
        /// <summary>
        /// Sequence number carried by the record. While it differs from the library's current
        /// AlbumSettingsSeq, a referenced album is kept in Settings.
        /// </summary>
        internal int _library_settings_album_seq;
        private bool _clearbasemainimage;
        private bool? _preferlocalmainimage;
        /// <summary>
        /// _usermainimage is the record's chosen cover and _folderimage its best folder image.
        /// OnCompute starts _mainimage from _usermainimage and falls back to the best candidate
        /// cover only when that is null.
        /// </summary>
        private Image _folderimage;
        private Image _usermainimage;
        private Image _mainimage;
        private CheapSet<Image> _metaimages;
        /// <summary>
        /// While this is greater than zero, a referenced album is kept in the AdditionalImages
        /// queue.
        /// </summary>
        private int _additional_images_remaining;
        private double? _loudness_range;
        private double? _popularity;
        /// <summary>
        /// Zero when the record has no service id. ServiceAlbumId reports 0 as null, and the
        /// service-id index is still keyed with 0 in that case.
        /// </summary>
        private long _servicealbumid;
        /// <summary>
        /// Either _servicealbumid or 0, as set by SetOwnsServiceId. MobileAlbumId falls back to
        /// _albumid when this is 0.
        /// </summary>
        private long _mobileserviceid;
        private int? _bitrate;
        private LocalizedTextLookup _localizedTitle;
        private LocalizedTextLookup _localizedPerformedBy;
        /// <summary>
        /// Tracks in arbitrary order until TracksInOrder sorts them in place and sets
        /// TracksAreSorted.
        /// </summary>
        private CheapSet<LibraryTrack> _tracks;
        /// <summary>
        /// The album this one is hidden behind. That album's _duplicates holds the reverse link,
        /// and _SetDuplicate keeps both sides in step.
        /// </summary>
        private LibraryAlbum _duplicateof;
        /// <summary>
        /// Highest GetQuality of any track, recomputed from zero in both OnCompute and
        /// ComputeQuality.
        /// </summary>
        private ulong _quality;
        private CheapSet<LibraryAlbum> _duplicates;
        private ushort _max_media_number;
        private ushort _media_count;
        private DateTime _importdate;
        private MediaSource _contentsource;
        /// <summary>
        /// Per-disc results keyed by media number, all rebuilt by OnCompute. A null map means there
        /// is nothing to show for that aspect, and the GetDisc* helpers treat a null map and a
        /// missing key alike.
        /// </summary>
        private Dictionary<int, string> _disctitles;
        private Dictionary<int, string> _disclocaltitles;
        private Dictionary<int, string> _discroontitles;
        private Dictionary<int, int> _disclocalyears;
        private bool _discfileyearsdiffer;
        private Dictionary<int, DiscOverlayData> _discedits;
        /// <summary>
        /// Anchor track ids named by the disc overlays, built in _Load. The set is null when there
        /// are no overlays, which lets OnCompute skip anchor tracking.
        /// </summary>
        private HashSet<long> _discanchorids;
        private Dictionary<int, Image> _discimages;
        private List<LibraryAuxFile> _discfoldercovers;
        private HashSet<string> _discownfolders;
        /// <summary>
        /// Set when a box front cover exists and the discs' covers differ from one another; the
        /// track images are then left out of the local cover pool.
        /// </summary>
        private bool _boxcoverwins;
        private Dictionary<int, Image> _discuserimages;
        private Dictionary<int, DiscLinkInfo> _discmemberalbums;
        /// <summary>
        /// Member-album data keyed by album id. NotifyDiscMembers swaps in a new map instead of
        /// editing this one.
        /// </summary>
        private Dictionary<long, DiscMemberData> _discmemberdata;
        private bool _discpreferlocaldate;
        private bool _discpreferlocaltitle;
        private string _discpreferlocalimage;
        private CheapSet<LibraryTag> _tags;
        private CheapSet<string> _usertags;
        /// <summary>
        /// A single helper shared by every album; AreTracksContiguous clears it before and after
        /// each use.
        /// </summary>
        private static ContiguousTrackHelper _contiguous_helper;
        private string _localized_lastfirst_performedby_sortkey;
        /// <summary>
        /// Local genre names as read, before remapping, so that RemapGenres can map them again.
        /// </summary>
        private string[] _unmapped_localgenres = Array.Empty<string>();
        /// <summary>
        /// Image ids the user removed. Track images, the folder image and disc folder covers with
        /// these ids are skipped.
        /// </summary>
        private long[] _remove_imageids = Array.Empty<long>();
        /// <summary>
        /// Disc overlays from the record; _DiscEdits works out which disc each one applies to.
        /// </summary>
        private DiscOverlayData[] _discoverlays = Array.Empty<DiscOverlayData>();
        /// <summary>
        /// Disc summaries in media-number order, built by OnCompute and refreshed by _RebuildDiscs.
        /// </summary>
        private List<Disc> _discs = new List<Disc>();
        /// <summary>
        /// Per-profile play data summed over this album's own tracks in OnCompute.
        /// </summary>
        internal LibraryProfileLastPlay[] _lastplay = Array.Empty<LibraryProfileLastPlay>();
        /// <summary>
        /// _lastplay plus the plays of every album hidden as a duplicate of this one.
        /// </summary>
        internal LibraryProfileLastPlay[] _lastplayagg = Array.Empty<LibraryProfileLastPlay>();
        /// <summary>
        /// Reloaded from the library on every OnCompute, keyed by the album id and, where present,
        /// the service or source ids.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profilefavoritebandata = Array.Empty<LibraryProfileFavoriteBanData>();
        internal LibraryProfileListenLaterData[] _profilelistenlaterdata = Array.Empty<LibraryProfileListenLaterData>();
        internal LibraryProfileRatingData[] _profileratingdata = Array.Empty<LibraryProfileRatingData>();

        /// <summary>
        /// Creates an album with no record data: marks it dirty as new, then indexes it under
        /// albumid.
        /// </summary>
        public LibraryAlbum(LibraryMutationEnv env, long albumid)
        {
            env.Dirty(this, isnew: true);
            _albumid = albumid;
            env.Library.InsertAlbumById(_albumid, this);
        }

        public LibraryAlbum(LibraryMutationEnv env, AlbumLiteData album)
        {
            env.Dirty(this, isnew: true);
            _albumid = album.AlbumId;
            // _albumid is assigned before _Load, since _Load keys performer dependencies on it.
            // The album-id index entry is added only after the load.
            _Load(env, album);
            env.Library.InsertAlbumById(_albumid, this);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this);
        }

        /// <summary>
        /// Reloads the album from a newer record. WriteBarrier and Dirty come before _Load changes
        /// any field.
        /// </summary>
        public void Load(LibraryMutationEnv env, AlbumLiteData album)
        {
            WriteBarrier();
            env.Dirty(this);
            _Load(env, album);
        }

        /// <summary>
        /// Order matters here. The old source-id, Zalsabex-id and service-id index entries are
        /// removed before the new ones go in, so stale ids stop resolving to this album. OnDead
        /// runs against the old performers, genres, labels and credits, and OnAlive against the new
        /// ones, so every Release pairs with the Retain it undoes.
        /// </summary>
        private void _Load(LibraryMutationEnv env, AlbumLiteData album)
        {
            foreach (long id in _sourceids)
            {
                env.Library.RemoveAlbumById(id);
            }
            _sourceids = new ShortList<long>(album.SourceAlbumIds);
            foreach (long id in _sourceids)
            {
                env.Library.InsertAlbumById(id, this);
            }
            // The source ids just changed, so the library's alternate-versions data is
            // invalidated.
            env.Library.Index.InvalidateAlternateVersions();

            // The Zalsabex-id index is touched only when the id changes. A null id is never
            // indexed.
            if (album.ZalsabexAlbumId != _roonalbumid)
            {
                if (_roonalbumid.HasValue)
                {
                    env.Library.RemoveAlbumByZalsabexAlbumId(this, _roonalbumid.Value);
                }
                _roonalbumid = album.ZalsabexAlbumId;
                if (_roonalbumid.HasValue)
                {
                    env.Library.InsertAlbumByZalsabexAlbumId(this, _roonalbumid.Value);
                }
            }
            // The release id and the clump id are stored without any index entry; OnCompute uses
            // the clump id to test identification.
            _roonreleaseid = album.ZalsabexReleaseId;
            _clumpid = album.ClumpId;

            if (this.HasReferences)
            {
                this.OnDead(env);
            }

            // Gather all current main and orignal performers
            HashSet<long> old_performers = new HashSet<long>();
            foreach (long id in _mainperformerids)
            {
                old_performers.Add(id);
            }
            foreach (LibraryCredit credit in _credits)
            {
                old_performers.Add(credit.OriginalPerformerId);
            }

            // Both id sets must be assigned before _LoadMainPerformers runs, because it reads them
            // to build _mainperformers. The various-artists test and the last-first sort key
            // further down both read that result.
            _mainperformerids = new CheapValueSet<long>(album.MainPerformerIds);
            _removemainperformerids = new CheapValueSet<long>(album.RemoveMainPerformerIds);
            _LoadMainPerformers(env);
            // The aux file list is replaced as a whole, so files dropped from the record disappear
            // from the album.
            _auxfiles.Clear();
            foreach (long auxfileid in album.AuxFileIds)
            {
                LibraryAuxFile auxfile = env.Library.GetAuxFileById(auxfileid);
                _auxfiles.Add(auxfile);
            }

            // Each record boolean both sets and clears its flag bit, so reloading a record that
            // turned a value off does not leave a stale bit behind.
            if (album.ContainsExplicitContent)
            {
                _flags |= LibraryAlbumFlags.ContainsExplicitContent;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.ContainsExplicitContent;
            }

            if (album.IsPrimaryVersion)
            {
                _flags |= LibraryAlbumFlags.IsPrimaryVersion;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsPrimaryVersion;
            }

            _localizedTitle = album.LocalizedTitle;
            _localizedPerformedBy = album.LocalizedPerformedBy;
            // The title, its sort key and its filter key are rebuilt only when the title text
            // changes. All three go through Dedupe, so equal strings in the library can share one
            // instance.
            if (_title != album.Title)
            {
                _title = env.Library.Dedupe(album.Title);
                _sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_title));
                _filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_title, true));
            }
            // Setting the *_source fields to null makes the next GetFilterKey,
            // GetLocalizedSortKey, GetPerformedByFilterKey or GetPerformedBySortKey call rebuild
            // its localized cache from the new text.
            _localized_sortkey = null;
            _localized_sortkey_source = null;
            _filterkey_source = null;
            _performedby_filterkey_source = null;

            // Same pattern as the title: the performed-by key pair changes only with the text. The
            // last-first key is cleared here and rebuilt below.
            if (_performedby != album.PerformedBy)
            {
                _performedby = env.Library.Dedupe(album.PerformedBy);
                _performedby_sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_performedby));
                _performedby_filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_performedby, true));
            }
            _localized_performedby_sortkey = null;
            _localized_performedby_sortkey_source = null;
            _lastfirst_performedby_sortkey = null;

            _version = env.Library.Dedupe(album.Version);

            // The album counts as various artists when any localized performed-by entry is a
            // various-artists string, when the plain performed-by text is one, or when there is no
            // performed-by text and any resolved main performer is flagged as various artists.
            if ((_localizedPerformedBy != null && _localizedPerformedBy.List.Any(x => Munge.IsVariousArtistsString(x?.Text)))
                || (_performedby != null && Munge.IsVariousArtistsString(_performedby))
                || ((_performedby == null) && _mainperformers.Any(x => x.IsVariousArtists)))
            {
                _flags |= LibraryAlbumFlags.IsVariousArtists;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsVariousArtists;
            }

            if (album.MainImageId.HasValue)
            {
                env.Library.Images.TryGetImage(album.MainImageId.Value, out _usermainimage);
            }
            else
            {
                _usermainimage = null;
            }

            if (album.BestFolderImageId.HasValue)
            {
                env.Library.Images.TryGetImage(album.BestFolderImageId.Value, out _folderimage);
            }
            else
            {
                _folderimage = null;
            }

            // The anchor id set is the union of AnchorTrackIds over all overlays, and stays null
            // when there are none.
            _discoverlays = album.Discs;
            _discanchorids = null;
            if (_discoverlays.Length > 0)
            {
                _discanchorids = new HashSet<long>();
                foreach (DiscOverlayData edit in _discoverlays)
                {
                    foreach (long anchorid in edit.AnchorTrackIds)
                    {
                        _discanchorids.Add(anchorid);
                    }
                }
            }
            _clearbasemainimage = album.ClearBaseMainImageId;
            _preferlocalmainimage = album.PreferLocalMainImage;
            _remove_imageids = album.RemoveImageIds;
            _originalreleasedate = album.OriginalReleaseDate;
            _releasedate = album.ReleaseDate;
            _recordingstartdate = album.RecordingStartDate;
            _recordingenddate = album.RecordingEndDate;

            // Metadata image ids that do not resolve through Images.TryGetImage are dropped
            // without any error.
            _metaimages.Clear();
            foreach (long imageid in album.ImageIds)
            {
                if (env.Library.Images.TryGetImage(imageid, out var image))
                {
                    _metaimages.Add(image);
                }
            }

            _additional_images_remaining = album.AdditionalImagesRemaining;
            _type = album.Type;
            // The record rating is stored as a byte. AlbumLite.Rating reports 0 as null.
            _rating = (byte)album.Rating;
            if (album.IsPick)
            {
                _flags |= LibraryAlbumFlags.IsPick;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsPick;
            }

            if (album.IsLive)
            {
                _flags |= LibraryAlbumFlags.IsLive;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsLive;
            }

            if (album.IsCompilation)
            {
                _flags |= LibraryAlbumFlags.IsCompilation;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsCompilation;
            }

            if (album.IsBootleg)
            {
                _flags |= LibraryAlbumFlags.IsBootleg;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsBootleg;
            }

            // IsIdentified depends only on whether the record carries any source album id.
            if (_sourceids.Count > 0)
            {
                _flags |= LibraryAlbumFlags.IsIdentified;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsIdentified;
            }

            // Local genres are remapped, and the raw names that were read are kept in
            // _unmapped_localgenres for later remaps.
            _localgenres = LibraryUtils.CopyAndRemapGenreList(env, album.LocalGenres, out _unmapped_localgenres);
            _metagenres = LibraryUtils.CopyGenreList(env, album.MetadataGenres);
            _editgenres = LibraryUtils.CopyGenreList(env, album.EditGenres);
            _labels = LibraryUtils.CopyLabelList(env, album.Labels);
            // The remove list is copied first, because CopyCreditList uses it to filter the
            // credits.
            _removecredits = LibraryUtils.CopyCreditList(env, album.RemoveCredits);
            _credits = LibraryUtils.CopyCreditList(env, album.Credits, _removecredits);
            _timestamp = album.Timestamp;
            _isuserhidden = album.IsUserHidden;
            _userclearbaseduplicateof = album.UserClearBaseDuplicateOf;

            // The service-id index entry is moved every time. A null service id becomes 0, and the
            // album is indexed under 0.
            env.Library.RemoveAlbumByServiceId(_servicealbumid, this);
            _servicealbumid = album.ServiceId ?? 0;
            env.Library.InsertAlbumByServiceId(_servicealbumid, this);

            // Like the Zalsabex id, the user duplicate index is touched only when the target
            // changes, and a null target is never indexed.
            if (_userduplicateof != album.UserDuplicateOf)
            {
                if (_userduplicateof.HasValue)
                {
                    env.Library.RemoveUserIsDuplicateOf(this, _userduplicateof.Value);
                }
                _userduplicateof = album.UserDuplicateOf;
                if (_userduplicateof.HasValue)
                {
                    env.Library.AddUserIsDuplicateOf(this, _userduplicateof.Value);
                }
            }

            // Unless the record clears it, the last-first key is built from PerformedBy with links
            // stripped. PerformedBy falls back to the main performer names joined with " / " when
            // the record has no text, which is why _mainperformers had to be loaded first.
            if (album.ClearBaseLastFirstPerformedBySortKey)
            {
                _lastfirst_performedby_sortkey = null;
            }
            else
            {
                var strippedlinks = LibraryUtils.StripLinks(this.PerformedBy);
                var sortkey = KeyNameHelper.DefaultSortKey(strippedlinks);
                _lastfirst_performedby_sortkey =
                    env.Library.Dedupe(_lastfirst_performedby_sortkey =
                                            PerformedByMunge.GetLocalizedLastFirstSortKey(sortkey, _mainperformers.ToCheapSet<PerformerLite>()));
            }

            // Gather all new main and original performers and update the library appropriately
            HashSet<long> new_performers = new HashSet<long>();
            // The dependency update is a set difference. Example: old {1, 2} and new {2, 3} remove
            // the dependency for 1, add one for 3, and leave 2 untouched.
            foreach (long id in _mainperformerids)
            {
                new_performers.Add(id);
            }
            foreach (LibraryCredit credit in _credits)
            {
                new_performers.Add(credit.OriginalPerformerId);
            }

            // Removals run before additions; a performer in both sets is in neither difference.
            foreach (long id in old_performers.Except(new_performers))
            {
                env.Library.RemovePerformerDependency(id, _albumid);
            }
            foreach (long id in new_performers.Except(old_performers))
            {
                env.Library.AddPerformerDependency(id, _albumid);
            }

            _library_settings_album_seq = album.AlbumSettingsSeq;
            _popularity = album.Popularity;

            // User tags are diffed the same way, but only when the album or the record has any.
            // Example: old {a, b} and record {b, c} add c and remove a.
            if (!_usertags.IsEmpty || album.UserTags.LongLength > 0)
            {
                CheapSet<string> old = _usertags;
                IEnumerable<string> user = album.UserTags.Select(x => env.Library.Dedupe(x));
                foreach (string tag in user.Except(old))
                {
                    env.Library.TagManager.AddUserTag(this, tag);
                }
                foreach (string tag in old.Except(user))
                {
                    env.Library.TagManager.RemoveUserTag(this, tag);
                }
                _usertags = new CheapSet<string>(user);
            }

            if (this.HasReferences)
            {
                this.OnAlive(env);
            }
        }

        /// <summary>
        /// Rebuilds _mainperformers from _mainperformerids in their order. Ids that do not resolve
        /// to a LibraryPerformer are skipped, and so are repeats and performers whose id appears in
        /// _removemainperformerids.
        /// </summary>
        private void _LoadMainPerformers(LibraryMutationEnv env)
        {
            _mainperformers.Clear();
            var removeusers = new List<LibraryPerformer>();
            foreach (var id in _removemainperformerids)
            {
                if (env.Library.GetPerformerById(id) is LibraryPerformer user)
                {
                    removeusers.Add(user);
                }
            }
            foreach (var id in _mainperformerids)
            {
                if (env.Library.GetPerformerById(id) is LibraryPerformer user && !_mainperformers.Contains(user) && !removeusers.Contains(user))
                {
                    _mainperformers.Add(user);
                }
            }
        }

        /// <summary>
        /// Re-resolves credits and main performers from their stored ids. When the album is
        /// referenced, the work is bracketed by OnDead and OnAlive, so retains and back-links move
        /// from the performer objects previously held to the ones now resolved.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            WriteBarrier();
            if (this.HasReferences)
            {
                this.OnDead(env);
            }

            env.Dirty(this);
            _credits = LibraryUtils.CopyCreditList(env, _credits, _removecredits);
         
            _LoadMainPerformers(env);
            
            if (this.HasReferences)
            {
                this.OnAlive(env);
            }
        }

        /// <summary>
        /// Maps the local genre names again. The album counts as changed when the count differs or
        /// any position holds a different object; for example [Rock, Jazz] against [Rock, Blues]
        /// differs at index 1. Nothing is dirtied when no genre moved.
        /// </summary>
        internal void RemapGenres(LibraryMutationEnv env)
        {
            string[] unmapped = _unmapped_localgenres ?? _localgenres.Select(x => x.Name).ToArray();
            var genres = LibraryUtils.CopyAndRemapGenreList(env, unmapped, out var remapped_unmapped);
            bool changed = false;
            if (_localgenres.Count == genres.Count)
            {
                List<LibraryGenre> localgenres = _localgenres.ToList();
                List<LibraryGenre> newgenres = genres.ToList();
                for (int i = 0; i < localgenres.Count; i++)
                {
                    if (!object.ReferenceEquals(localgenres[i], newgenres[i]))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            else
            {
                changed = true;
            }
            if (changed)
            {
                // Dirtied with Query_Discrete only. The OnDead and OnAlive around the swap move
                // the genre retains and Local associations from the old list to the new one.
                env.Dirty(this, flags: DirtyFlag.Query_Discrete);
                if (HasReferences)
                {
                    OnDead(env);
                }
                _localgenres = genres;
                _unmapped_localgenres = remapped_unmapped;
                if (HasReferences)
                {
                    OnAlive(env);
                }
            }
        }

        /// <summary>
        /// Takes a reference on every main performer, label, genre in all three lists, and credit
        /// role and performer, and registers the album with each of them; tags are only dirtied.
        /// OnDead undoes exactly these steps, so anything retained here must also be released
        /// there.
        /// </summary>
        public override void OnAlive(LibraryMutationEnv env)
        {
            foreach (LibraryPerformer user in _mainperformers)
            {
                env.Dirty(user, flags: DirtyFlag.Compute);
                env.Retain(user);
                user.AddMainAlbum(this);
            }
            foreach (LibraryLabel label in _labels)
            {
                env.Retain(label);
            }
            foreach (LibraryGenre genre in _localgenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Retain(genre);
                genre.AddAlbum(this, GenreAssociationType.Local);
            }
            foreach (LibraryGenre genre in _metagenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Retain(genre);
                genre.AddAlbum(this, GenreAssociationType.Metadata);
            }
            foreach (LibraryGenre genre in _editgenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Retain(genre);
                genre.AddAlbum(this, GenreAssociationType.Edit);
            }
            foreach (var credit in _credits)
            {
                env.Retain(credit.Role);
                env.Retain(credit.Performer);
                credit.Performer.AddCredit(credit, this);
            }
            foreach (var tag in _tags)
            {
                env.Dirty(tag, flags: DirtyFlag.Compute);
            }

            env.Library.OnServiceAlbumLivenessChanged(this);
            env.Library.NotifyAlbumAlive(this);
        }

        /// <summary>
        /// Mirror of OnAlive. It must run while the collections still hold the objects OnAlive saw,
        /// which is why callers invoke it before replacing them.
        /// </summary>
        public override void OnDead(LibraryMutationEnv env)
        {
            foreach (LibraryPerformer user in _mainperformers)
            {
                env.Dirty(user, flags: DirtyFlag.Compute);
                env.Release(user);
                user.RemoveMainAlbum(this);
            }
            foreach (LibraryLabel label in _labels)
            {
                env.Release(label);
            }
            foreach (LibraryGenre genre in _localgenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Release(genre);
                genre.RemoveAlbum(this, GenreAssociationType.Local);
            }
            foreach (LibraryGenre genre in _metagenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Release(genre);
                genre.RemoveAlbum(this, GenreAssociationType.Metadata);
            }
            foreach (LibraryGenre genre in _editgenres)
            {
                env.Dirty(genre, flags: DirtyFlag.Compute);
                env.Release(genre);
                genre.RemoveAlbum(this, GenreAssociationType.Edit);
            }
            foreach (var credit in _credits)
            {
                env.Release(credit.Role);
                env.Release(credit.Performer);
                credit.Performer.RemoveCredit(credit, this);
            }
            foreach (var tag in _tags)
            {
                env.Dirty(tag, flags: DirtyFlag.Compute);
            }

            env.Library.OnServiceAlbumLivenessChanged(this);
            env.Library.NotifyAlbumDead(this);
        }

        /// <summary>
        /// Recomputes every track-derived field, in this order: identification and settings
        /// membership, profile data, one pass over the tracks, cover choice, per-disc titles and
        /// years, disc covers and links, the Disc list, duplicate play totals, the merged genres
        /// and the image index.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier();
            // The previous main image is kept so that the image-id index can be moved at the end
            // if the choice changes.
            var old_mainimage = _mainimage;

            // A referenced album with tracks stays in identification while any track was looked up
            // for another clump, or while every track failed its lookup and the last attempt is
            // older than MinRetryInterval.
            bool identificationinprogress = HasReferences
                                            && _tracks.Count > 0
                                            && (_tracks.Any(x => (x.MetadataLookupClumpId != _clumpid))
                                                || _tracks.All(x => x.MetadataStatus == LibraryTrackMetadataStatus.Failure
                                                                    && (env.Now - x.MetadataLookupStatusTimestamp) > Identification.MinRetryInterval));
            switch (MembershipFlag.Reconcile(ref _in_identification, identificationinprogress))
            {
                case MembershipChange.Join:
                    env.Library.Identification.Load(this);
                    break;
                case MembershipChange.Leave:
                    env.Library.Identification.Unload(this);
                    break;
                // An album that is already a member and still qualifies is unloaded and loaded
                // again, so each recompute refreshes its entry.
                case MembershipChange.None:
                    if (identificationinprogress)
                    {
                        env.Library.Identification.Unload(this);
                        env.Library.Identification.Load(this);
                    }
                    break;
            }

            // Settings membership only has Join and Leave cases; an album that stays in or stays
            // out is left as it is.
            bool wantssettingsmetadata = HasReferences
                                         && _library_settings_album_seq != env.Library.Settings.AlbumSettingsSeq;
            switch (MembershipFlag.Reconcile(ref _in_library_settings_album, wantssettingsmetadata))
            {
                case MembershipChange.Join:
                    env.Library.Settings.AddAlbum(this);
                    break;
                case MembershipChange.Leave:
                    env.Library.Settings.RemoveAlbum(this);
                    break;
            }

            // Favorite and listen-later data are looked up by the album id plus the service album
            // id when one is set; rating data uses the source ids instead.
            _profilefavoritebandata = env.Library.LoadProfileFavoriteBanData(_albumid, new ShortList<long>(ServiceAlbumId.HasValue ? new long[] { ServiceAlbumId.Value } : new long[0]));
            _profilelistenlaterdata = env.Library.LoadProfileListenLaterData(_albumid, new ShortList<long>(ServiceAlbumId.HasValue ? new long[] { ServiceAlbumId.Value } : new long[0]));
            _profileratingdata = env.Library.LoadProfileRatingData(_albumid, _sourceids);
            // Play data is reset and then summed from the tracks inside the loop, so repeated
            // computes never count plays twice.
            _lastplay = Array.Empty<LibraryProfileLastPlay>();

            // MinValue stays as the import date when the album has no tracks.
            _importdate = DateTime.MinValue;

            // The main image starts as the user's choice and the export flag starts cleared; the
            // loop and the cover step below may change both.
            _mainimage = _usermainimage;
            _flags &= ~LibraryAlbumFlags.IsLocalMetadata;
            _flags &= ~LibraryAlbumFlags.IsExportSupported;
            _max_media_number = 0;
            // Scratch maps keyed by media number. For titles, subtitles and years, the first track
            // of a disc with a usable value wins.
            HashSet<int> media_numbers = new HashSet<int>();
            Dictionary<int, string> discfoldertitles = new Dictionary<int, string>();
            Dictionary<int, string> disctagtitles = new Dictionary<int, string>();
            Dictionary<int, string> discsubtitles = new Dictionary<int, string>();
            Dictionary<int, string> discroontitles = new Dictionary<int, string>();
            Dictionary<int, int> filereleaseyears = new Dictionary<int, int>();
            var mediacounts = new Dictionary<int, int>();
            var mediams = new Dictionary<int, long>();
            Dictionary<int, Image> disccovers = new Dictionary<int, Image>();
            Dictionary<int, HashSet<string>> discfolders = new Dictionary<int, HashSet<string>>();
            var mediamemberalbums = new Dictionary<int, DiscLinkInfo>();
            // Lazy, so the database lookup for this album's own metadata album id only happens if
            // a disc link does not already match _roonalbumid.
            var ownmetadataalbumid = new Lazy<long?>(() => env.Library.Database.TryGetValue(_albumid, out AlbumData record, true) ? record.MetadataAlbumId : (long?)null);
            // Discs whose tracks carry an album link that points back at this album.
            HashSet<int> nolinkdiscs = new HashSet<int>();
            // Maps anchor track ids to the disc they were found on; null when there are no
            // overlays.
            var discanchors = _discanchorids == null ? null : new Dictionary<long, int>();
            // Content sources are OR-ed across tracks; the null start lets the first track set the
            // value on its own.
            MediaSource? contentsource = null;
            _quality = 0;
            int? stream_format = null;
            // The default layout marks "not yet set", and afterwards the largest layout seen wins.
            StreamChannelLayout chanlayout = default(StreamChannelLayout);
            bool mixedformats = false;
            int? mqasamplerate = null;
            _loudness_range = null;
            double total_length_ms = 0d;
            double weighted_loudness_sum = 0d;
            int bitrate = 0;
            int bitratecount = 0;
            foreach (LibraryTrack track in _tracks)
            {
                if (!contentsource.HasValue)
                {
                    contentsource = track.ContentSource;
                }
                else
                {
                    contentsource = contentsource.Value | track.ContentSource;
                }
                if (track.BitRate != null)
                {
                    bitrate += track.BitRate.Value;
                    ++bitratecount;
                }

                // Loudness range is averaged by length. Example: 6 over 200000 ms and 10 over
                // 100000 ms give (1200000 + 1000000) / 300000, about 7.33. Tracks without a range
                // add no length.
                if (track.LoudnessRange is double trackrange)
                {
                    total_length_ms += track.LengthMs;
                    weighted_loudness_sum += trackrange * track.LengthMs;
                }

                // When the formats differ, the album format switches to this track's format only
                // if its quality beats the best quality seen so far. The comparison uses _quality
                // before this track raises it below.
                int format = track.Format;
                ulong quality = track.GetQuality();
                if (!stream_format.HasValue)
                {
                    stream_format = track.Format;
                }
                else if (stream_format != track.Format)
                {
                    mixedformats = true;
                    stream_format = quality > _quality ? format : stream_format.Value;
                }

                if (chanlayout == default(StreamChannelLayout))
                {
                    chanlayout = track.ChannelLayout;
                }
                else if (track.ChannelLayout > chanlayout)
                {
                    chanlayout = track.ChannelLayout;
                }
                _quality = Math.Max(track.GetQuality(), _quality);

                if (track._lastplay.LongLength > 0)
                {
                    _lastplay = LibraryUtils.AggregateSum(_lastplay, track._lastplay);
                }
                if (_importdate < track.ImportDate)
                {
                    _importdate = track.ImportDate;
                }
                // Distinct media numbers feed _media_count, and the largest one feeds
                // _max_media_number.
                _max_media_number = Math.Max((ushort)track.MediaNumber, _max_media_number);
                media_numbers.Add(track.MediaNumber);

                // Tracks with a clumping path contribute their folder key to their disc's folder
                // set, compared case-insensitively. _DiscOwnFolders and _DiscFolderCovers use
                // these sets later.
                if (!string.IsNullOrEmpty(track.ClumpingPath))
                {
                    if (!discfolders.TryGetValue(track.MediaNumber, out var folders))
                    {
                        discfolders[track.MediaNumber] = folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }
                    folders.Add(_StorageFolderKey(track.StorageBackendId, track.ClumpingPath));
                }

                if (!discfoldertitles.ContainsKey(track.MediaNumber))
                {
                    string discfoldertitle = _GetDiscFolderName(track.ClumpingPath);
                    if (discfoldertitle is not null)
                    {
                        discfoldertitles[track.MediaNumber] = discfoldertitle;
                    }
                }

                if (!disctagtitles.ContainsKey(track.MediaNumber) && !string.IsNullOrWhiteSpace(track.AlbumTitleTag))
                {
                    disctagtitles[track.MediaNumber] = track.AlbumTitleTag;
                }

                if (!discsubtitles.ContainsKey(track.MediaNumber) && !string.IsNullOrWhiteSpace(track.DiscSubtitleTag))
                {
                    discsubtitles[track.MediaNumber] = track.DiscSubtitleTag;
                }

                if (!discroontitles.ContainsKey(track.MediaNumber) && !string.IsNullOrWhiteSpace(track.MetadataMediaTitle))
                {
                    discroontitles[track.MediaNumber] = track.MetadataMediaTitle;
                }

                // A disc gets a file year only from a release date tag whose year is above zero.
                if (!filereleaseyears.ContainsKey(track.MediaNumber)
                    && track.ReleaseDateTag.ToNullDate() is NullDate trackdate
                    && trackdate.Year > 0)
                {
                    filereleaseyears[track.MediaNumber] = trackdate.Year;
                }

                // Records which disc each anchor track actually sits on, so an overlay follows its
                // anchor when discs are renumbered.
                if (discanchors != null && _discanchorids.Contains(track.TrackId))
                {
                    discanchors[track.TrackId] = track.MediaNumber;
                }

                // Record which album each disc is linked to, keyed by disc number.
                if ((track.SourceMetadataAlbumId is not null || track.ZalsabexMemberAlbumId is not null)
                    && !mediamemberalbums.ContainsKey(track.MediaNumber))
                {
                    // A link that points back at this album, by Zalsabex id or by its own metadata
                    // album id, gives no link. Such a disc is recorded in nolinkdiscs instead.
                    if (_DiscLinkFor(track.SourceMetadataAlbumId, track.ZalsabexMemberAlbumId, id =>
                            id == _roonalbumid || id == ownmetadataalbumid.Value) is DiscLinkInfo link)
                    {
                        mediamemberalbums[track.MediaNumber] = link;
                    }
                    else
                    {
                        // A self-pointing link leaves the disc without an entry, so later tracks
                        // on the same disc can still give it a real link; the disc stays in
                        // nolinkdiscs either way.
                        nolinkdiscs.Add(track.MediaNumber);
                    }
                }

                // Track count and total length per disc; mediams later gives the disc length in
                // whole seconds.
                mediacounts.TryGetValue(track.MediaNumber, out int counter);
                mediacounts[track.MediaNumber] = counter + 1;
                mediams.TryGetValue(track.MediaNumber, out long ttal);
                mediams[track.MediaNumber] = ttal + track.LengthMs;
                // Each disc keeps its best roughly-square track image, skipping removed images and
                // images whose shape is unknown.
                CheapSet<Image> images = track.Images;
                foreach (Image image in images)
                {
                    if (_remove_imageids.Contains(image.ImageId))
                    {
                        continue;
                    }
                    if (image.IsRoughlySquare != null
                        && (!disccovers.TryGetValue(track.MediaNumber, out var current) || _IsBetterCover(image, current)))
                    {
                        disccovers[track.MediaNumber] = image;
                    }
                }

                // The album supports export as soon as any one track does. The flag was cleared
                // above.
                if (track.IsExportSupported)
                {
                    _flags |= LibraryAlbumFlags.IsExportSupported;
                }
                // Ends as the largest non-null MQA rate of any track. While the value is still
                // null it takes the current track's value, which may itself be null.
                if (!mqasamplerate.HasValue || (track.MQASampleRate != null && track.MQASampleRate > mqasamplerate.Value))
                {
                    mqasamplerate = track.MQASampleRate;
                }
            }

            // Integer mean over the tracks that report a bitrate. Example: 900 and 1411 give 2311
            // / 2 = 1155; with no bitrates the value is null.
            if (bitratecount > 0)
            {
                _bitrate = bitrate / bitratecount;
            }
            else
            {
                _bitrate = null;
            }
            if (total_length_ms > 0)
            {
                _loudness_range = weighted_loudness_sum / total_length_ms;
            }
            else
            {
                _loudness_range = null;
            }
            if (mixedformats)
            {
                _flags |= LibraryAlbumFlags.IsMixedFormats;
            }
            else
            {
                _flags &= ~LibraryAlbumFlags.IsMixedFormats;
            }
            _albumtinyformat = stream_format.GetValueOrDefault();
            _albumchannellayout = chanlayout;
            _mqasamplerate = mqasamplerate;

            var discfolderlists = discfolders.ToDictionary(kv => kv.Key, kv => (IReadOnlyCollection<string>)kv.Value);
            _discownfolders = _DiscOwnFolders(discfolderlists);
            List<long> discimageids = disccovers.Values.Select(x => x.ImageId).ToList();
            Image folderimage = _UsableFolderImage;
            // The box cover wins only when the folder image is a front cover aux file that does
            // not sit in a single disc's own folder, and the disc covers differ.
            _boxcoverwins = _BoxCoverWins(folderimage != null && _auxfiles.Any(x => x.ImageProperties?.ImageId == folderimage.ImageId
                                                                                    && x.ImageProperties.Value.Type == AuxFileImageType.FrontCover
                                                                                    && !IsInDiscOwnFolder(x)), discimageids);
            HashSet<Image> localcoverimages = this._LocalCoverImages();
            // A fallback cover is chosen only when there is no user image, some candidate exists,
            // and the record does not clear the base image. A preference of true keeps only local
            // images when any exist, false keeps only metadata images when any exist, and null
            // pools both for _BestCover.
            if (_mainimage == null && localcoverimages.Count + _metaimages.Count > 0 && !_clearbasemainimage)
            {
                IEnumerable<Image> metaimages = _preferlocalmainimage == true && localcoverimages.Count > 0 ? Enumerable.Empty<Image>() : _metaimages;
                IEnumerable<Image> localimages = _preferlocalmainimage == false && _metaimages.Count > 0 ? Enumerable.Empty<Image>() : localcoverimages;
                _mainimage = _BestCover(metaimages.Concat(localimages));
            }
            _contentsource = contentsource ?? MediaSource.None;
            _media_count = (ushort)media_numbers.Count;

            // The disc fields are cleared first, so that a disc layout which no longer says
            // anything leaves them null.
            _disctitles = null;
            _disclocaltitles = null;
            _discroontitles = null;
            _disclocalyears = null;
            _discfileyearsdiffer = false;
            _discedits = null;
            var discedits = _DiscEdits(mediacounts, discanchors);
            // Overlay images are taken only when their ids resolve to a known image.
            _discuserimages = null;
            if (discedits != null)
            {
                foreach (KeyValuePair<int, DiscOverlayData> edit in discedits)
                {
                    if (edit.Value.ImageId is long imageid && env.Library.Images.TryGetImage(imageid, out var userimage))
                    {
                        (_discuserimages ??= new Dictionary<int, Image>())[edit.Key] = userimage;
                    }
                }
            }

            // Per-disc titles and years are worked out only when there is some signal for them. A
            // single folder title alone is not enough, but any tag title, subtitle, file year,
            // Zalsabex title or overlay is.
            if (discfoldertitles.Count > 1
                || disctagtitles.Count > 0
                || discsubtitles.Count > 0
                || filereleaseyears.Count > 0
                || discroontitles.Count > 0
                || discedits != null)
            {
                ILookup<int, LibraryTrack> tracksbydisc = _tracks.ToLookup(x => x.MediaNumber);
                var localtitles = new Dictionary<int, string>();
                var filetaggedyears = new Dictionary<int, int>();
                // A disc title shared by every disc is the album's, not N different discs'.
                bool alldisctitles = _OneTitleForAllDiscs(disctagtitles.Values, mediacounts.Count);
                foreach (int disc in mediacounts.Keys)
                {
                    string foldertitle = null;
                    string albumtagtitle = null;
                    if (discfoldertitles.TryGetValue(disc, out var foldertitlevalue))
                    {
                        // Folder titles may carry a loose or bracketed year; tag titles below
                        // accept only a bracketed one. A year found either way is kept for the
                        // disc.
                        if (_SplitFolderYear(foldertitlevalue, out foldertitle) is int foldertaggedyear)
                        {
                            filetaggedyears[disc] = foldertaggedyear;
                        }
                    }
                    if (disctagtitles.TryGetValue(disc, out var tagtitlevalue))
                    {
                        if (_SplitFolderYear(tagtitlevalue, out albumtagtitle, bracketedonly: true) is int tagtaggedyear)
                        {
                            filetaggedyears[disc] = tagtaggedyear;
                        }
                        // When every disc's tag title matches, the album title tag is dropped for
                        // this disc, so only a subtitle can remain.
                        if (alldisctitles)
                        {
                            albumtagtitle = null;
                        }
                    }
                    discsubtitles.TryGetValue(disc, out var subtitle);
                    string tagtitle = _DiscTagTitle(subtitle, albumtagtitle);

                    IEnumerable<ClumpingData> files = tracksbydisc[disc].Select(t => t.ClumpingData);
                    // The disc's files give the album title tags and the album and track
                    // performers that a folder title must not just repeat.
                    string localtitle = _LocalDiscTitle(tagtitle, foldertitle,
                                                        files.Select(c => c.AlbumTitle),
                                                        files.SelectMany(c => new string[] { c.AlbumMainPerformer, c.TrackMainPerformer }));
                    if (localtitle is not null)
                    {
                        localtitles[disc] = localtitle;
                    }
                }
                // A title every disc carries is the album's title and not N different discs'.
                if (_OneTitleForAllDiscs(localtitles.Values, mediacounts.Count))
                {
                    // Same rule again for the combined local titles: with every disc titled alike,
                    // no local disc titles are kept.
                    localtitles.Clear();
                }
                // Years from release date tags run last, so they overwrite years split out of
                // folder and tag titles for the same disc.
                foreach (var fty in filereleaseyears)
                {
                    filetaggedyears[fty.Key] = fty.Value;
                }

                // Resolve the final per-disc values, with any disc overlay applied on top.
                Dictionary<int, string> effectivetitles = new Dictionary<int, string>();
                Dictionary<int, int> effectiveyears = new Dictionary<int, int>();
                bool overrideschangetitle = false;
                // Resolves one title and one year per disc. The overlay's own preference beats the
                // library setting, and an overlay title or date then overrides the result.
                foreach (int disc in mediacounts.Keys)
                {
                    DiscOverlayData edit = null;
                    if (discedits != null)
                    {
                        discedits.TryGetValue(disc, out edit);
                    }
                    localtitles.TryGetValue(disc, out string localtitle);
                    discroontitles.TryGetValue(disc, out string titlefromroon);
                    bool preferlocaltitle = edit?.PreferLocalTitle ?? env.Library.Settings.DiscPreferLocalTitle;
                    string effectivetitle = preferlocaltitle ? _FirstNonEmpty(localtitle, titlefromroon) : _FirstNonEmpty(titlefromroon, localtitle);
                    filetaggedyears.TryGetValue(disc, out int fileyear);
                    // TryGetValue yields 0 for a disc with no year, and this turns any value of 0
                    // or below into null.
                    int? effectiveyearvalue = fileyear <= 0 ? null : fileyear;
                    if (edit is not null)
                    {
                        // Clearing runs before setting, so an overlay that both clears the base
                        // title and gives its own title ends with its own title.
                        if (edit.ClearBaseTitle)
                        {
                            effectivetitle = null;
                        }
                        if (edit.Title is not null)
                        {
                            effectivetitle = edit.Title;
                        }
                        if (edit.ClearBaseReleaseDate)
                        {
                            effectiveyearvalue = null;
                        }
                        if (edit.ReleaseDate.HasValue)
                        {
                            NullDate overridenulldate = edit.ReleaseDate.ToNullDate();
                            effectiveyearvalue = overridenulldate != null && overridenulldate.Year > 0 ? overridenulldate.Year : null;
                        }
                        if (edit.HasTitleEdit || edit.HasReleaseDateEdit)
                        {
                            overrideschangetitle = true;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(effectivetitle))
                    {
                        effectivetitles[disc] = effectivetitle;
                    }
                    if (effectiveyearvalue is int eyv)
                    {
                        effectiveyears[disc] = eyv;
                    }
                }
                // The disc values are kept only if the titles say something, the years differ
                // between discs, or an overlay edits a title or date; otherwise all four maps stay
                // null.
                bool titles = DiscEnrichment.TitlesSaySomething(effectivetitles.Values);
                bool years = _YearsDiffer(effectiveyears.Values);
                if (titles || years || overrideschangetitle)
                {
                    _disctitles = effectivetitles;
                    _disclocaltitles = localtitles;
                    _discroontitles = discroontitles;
                    _disclocalyears = filetaggedyears;
                    _discfileyearsdiffer = _YearsDiffer(filetaggedyears.Values);
                }
                // Overlays are kept even when the titles and years above were dropped, so
                // GetDiscEdit still finds them.
                _discedits = discedits;
            }
            // The library's disc preferences are cached here, because the GetDisc* methods run
            // outside any mutation env.
            _discpreferlocaldate = env.Library.Settings.DiscPreferLocalReleaseDate;
            _discpreferlocaltitle = env.Library.Settings.DiscPreferLocalTitle;
            _discpreferlocalimage = env.Library.Settings.DiscPreferLocalImage;

            // Only image aux files with image properties and at most 16 MiB (16 * 1024 * 1024
            // bytes) are offered as disc folder covers.
            var discfoldercovers = _DiscFolderCovers(discfolderlists, _auxfiles.Where(x => x.Type == MusicDb.AuxFileType.Image && x.ImageProperties != null && x.FileSize <= 16 * 1024 * 1024).Select(x => new DiscFolderImage<LibraryAuxFile>(x, _StorageFolderKey(x.LocationId, x.RelativePath ?? ""), x.ImageProperties.Value.Type == AuxFileImageType.FrontCover, x.ImageProperties.Value.Width, x.ImageProperties.Value.Height, x.FileSize)));
            _discfoldercovers = discfoldercovers.Count > 0 ? discfoldercovers.Values.ToList() : null;
            // A folder cover found for a disc replaces that disc's track cover, unless its image
            // was removed or is not a known image.
            foreach (var discmedia in discfoldercovers)
            {
                long? imageid = discmedia.Value.ImageProperties.Value.ImageId;
                if (imageid.HasValue
                    && !_remove_imageids.Contains(imageid.Value)
                    && env.Library.Images.TryGetImage(imageid.Value, out var image)
                    && image != null)
                {
                    disccovers[discmedia.Key] = image;
                }
            }

            // Only a referenced album can be marked as needing a better folder image; the queue
            // state is set on every compute either way.
            var needsbetterfullfoldercover = HasReferences && env.Library.FolderImages.NeedsBetterFolderImage(this);
            env.Library.FolderImages.SetAlbumQueued(env, this, needsbetterfullfoldercover);

            // Disc covers are kept only when at least two discs have covers and they are not all
            // the same image.
            _discimages = null;
            if (disccovers.Count > 1)
            {
                HashSet<long> distinct = new HashSet<long>();
                foreach (Image image in disccovers.Values)
                {
                    distinct.Add(image.ImageId);
                }
                if (distinct.Count > 1)
                {
                    _discimages = disccovers;
                }
            }

            _discmemberalbums = null;
            IEnumerable<long> discmemberlinks = mediamemberalbums.Values.Select(x => x.AlbumId);
            // Any disc whose only links pointed back at this album adds this album's own id to the
            // links checked by LinksSaySomething, so such discs take part in the decision.
            if (nolinkdiscs.Any(d => !mediamemberalbums.ContainsKey(d)))
            {
                discmemberlinks = discmemberlinks.Append(_albumid);
            }
            if (DiscEnrichment.LinksSaySomething(discmemberlinks))
            {
                _discmemberalbums = mediamemberalbums;
            }

            // A link set on a disc overlay replaces the recorded one; clearing the
            // base link removes the disc from the set.
            if (discedits != null)
            {
                foreach (KeyValuePair<int, DiscOverlayData> edit in discedits)
                {
                    // A cleared link removes the disc's entry, and a set link replaces it with an
                    // Override link; an overlay with neither leaves the recorded link as it is.
                    if (edit.Value.ClearBaseLink)
                    {
                        _discmemberalbums?.Remove(edit.Key);
                    }
                    else if (edit.Value.LinkAlbumId.HasValue)
                    {
                        (_discmemberalbums ??= new Dictionary<int, DiscLinkInfo>())[edit.Key] =
                            new DiscLinkInfo(edit.Value.LinkAlbumId.Value, MusicDb.DiscLinkSource.Override);
                    }
                }
            }
            // The Disc list is built last, because its getters read the disc maps, overlays and
            // cached preferences set above.
            _discs = mediacounts.Keys.OrderBy(d => d).Select(disc => new Disc()
                {
                    MediaNumber = disc,
                    Title = GetDiscTitle(disc),
                    Year = GetDiscYear(disc),
                    TrackCount = mediacounts[disc],
                    LengthSeconds = (int)(mediams[disc] / 1000L),
                    Image = (Zalsabex.Broker.Api.Image)GetDiscImage(disc),
                    MemberAlbumId = GetDiscMemberAlbumId(disc),
                    LinkSource = GetDiscLink(disc)?.Source.ToApi(),
                    MemberAlbumTitle = _MemberDataFor(disc)?.Title,
                    MemberAlbumArtist = _MemberDataFor(disc)?.Artist,
                    MemberAlbumYear = _MemberDataFor(disc)?.Year,
                    ReleaseDate = GetDiscDate(disc),
                }).ToList();

            // Clearing the flag makes the next TracksInOrder sort the tracks again.
            _flags &= ~LibraryAlbumFlags.TracksAreSorted;

            bool needsadditionalimages = _additional_images_remaining > 0 && HasReferences;
            switch (MembershipFlag.Reconcile(ref _in_additional_images, needsadditionalimages))
            {
                case MembershipChange.Join:
                    env.Library.AdditionalImages.AddAlbum(env, this);
                    break;
                case MembershipChange.Leave:
                    env.Library.AdditionalImages.RemoveAlbum(env, this);
                    break;
            }

            // An album with duplicates sums its own plays with every duplicate's; without
            // duplicates the aggregate is the same array as _lastplay.
            if (!_duplicates.IsEmpty)
            {
                _lastplayagg = Array.Empty<LibraryProfileLastPlay>();
                _lastplayagg = LibraryUtils.AggregateSum(_lastplayagg, _lastplay);
                foreach (LibraryAlbum dup in _duplicates)
                {
                    _lastplayagg = LibraryUtils.AggregateSum(_lastplayagg, dup._lastplay);
                }
            }
            else
            {
                _lastplayagg = _lastplay;
            }

            // The merged genre list holds each genre object once, in SortedSet order.
            SortedSet<LibraryGenre> genres = new SortedSet<LibraryGenre>();
            foreach (LibraryGenre genre in _localgenres)
            {
                genres.Add(genre);
            }
            foreach (LibraryGenre genre in _editgenres)
            {
                genres.Add(genre);
            }
            foreach (LibraryGenre genre in _metagenres)
            {
                genres.Add(genre);
            }
            _genres = new ShortList<LibraryGenre>(genres);

            // The image index is moved only when the main image object changed, and a null on
            // either side skips that half.
            if (!ReferenceEquals(_mainimage, old_mainimage))
            {
                if (old_mainimage != null)
                {
                    env.Library.RemoveAlbumByImageId(this, old_mainimage.ImageId);
                }
                if (_mainimage != null)
                {
                    env.Library.InsertAlbumByImageId(this, _mainimage.ImageId);
                }
            }
        }

        /// <summary>
        /// Recomputes only _quality, without the rest of OnCompute; an album without tracks gets 0.
        /// </summary>
        public void ComputeQuality()
        {
            _quality = 0;
            foreach (LibraryTrack track in _tracks)
            {
                _quality = Math.Max(track.GetQuality(), _quality);
            }
        }

        /// <summary>
        /// A user-chosen target is used only if the library finds it and it has references;
        /// otherwise the album stops being a duplicate. The clear flag alone also unlinks it, and
        /// with neither set the current link is left alone.
        /// </summary>
        internal void UpdateUserDuplicateOf(LibraryMutationEnv env)
        {
            if (_userduplicateof is long duplicateid)
            {
                LibraryAlbum other = env.Library.GetAlbumById(duplicateid, true, false);
                if (other?.HasReferences != true)
                {
                    other = null;
                }

                _SetDuplicate(env, other);
            }
            else if (_userclearbaseduplicateof)
            {
                _SetDuplicate(env, null);
            }
        }

        /// <summary>
        /// The best cover from the metadata and local pools, ignoring the user image and any
        /// local/metadata preference.
        /// </summary>
        internal Image GetDefaultMainImage()
        {
            return _BestCover(_metaimages.Concat(this._LocalCoverImages()));
        }

        internal bool GetMainImageBasePreferLocalValue()
        {
            if (_preferlocalmainimage != null)
            {
                return true;
            }
            // With no stored preference, the result is whether the non-removed track images
            // include a cover that _BestCover accepts. An empty set, or one holding only images of
            // unknown shape, gives false.
            HashSet<Image> images = new HashSet<Image>();
            foreach (LibraryTrack track in _tracks)
            {
                foreach (var image in track.Images)
                {
                    if (_remove_imageids.Contains(image.ImageId))
                    {
                        continue;
                    }
                    images.Add(image);
                }
            }
            return images.Contains(_BestCover(images));
        }

        internal Image GetLocalMainImage()
        {
            return _BestCover(this._LocalCoverImages());
        }

        /// <summary>
        /// Moves this album from one master to another, dirtying both. Passing the current master
        /// returns without doing anything.
        /// </summary>
        private void _SetDuplicate(LibraryMutationEnv env, LibraryAlbum other)
        {
            if (object.ReferenceEquals(_duplicateof, other))
            {
                return;
            }

            WriteBarrier();
            env.Dirty(this);
            env.Library.Index.InvalidateAlternateVersions();

            if (_duplicateof is not null)
            {
                env.Dirty(_duplicateof);
                _duplicateof._RemoveDuplicate(this);
            }

            _duplicateof = other;

            if (_duplicateof is not null)
            {
                env.Dirty(_duplicateof);
                _duplicateof._AddDuplicate(this);
                // atribute playlogs to any duplicated album
                if (_duplicateof._lastplay.LongLength > 0)
                {
                    // The new master's own plays are added to this album's aggregate; unlinking
                    // resets the aggregate to this album's own plays.
                    _lastplayagg = LibraryUtils.AggregateSum(_lastplayagg, _duplicateof._lastplay);
                }
            }
            else
            {
                _lastplayagg = _lastplay;
            }
        }

        /// <summary>
        /// Only _SetDuplicate calls these two, after dirtying the master album.
        /// </summary>
        private void _AddDuplicate(LibraryAlbum dup)
        {
            WriteBarrier();
            _duplicates.Add(dup);
        }

        private void _RemoveDuplicate(LibraryAlbum dup)
        {
            WriteBarrier();
            _duplicates.Remove(dup);
        }

        /// <summary>
        /// With owns true the mobile id becomes the service album id, otherwise 0. An unchanged
        /// value returns before anything is dirtied.
        /// </summary>
        internal void SetOwnsServiceId(LibraryMutationEnv env, bool owns)
        {
            long serviceid = owns ? _servicealbumid : 0;
            if (_mobileserviceid == serviceid)
            {
                return;
            }

            WriteBarrier();
            env.Dirty(this, flags: DirtyFlag.Query_Discrete);
            _mobileserviceid = serviceid;
        }

        /// <summary>
        /// Automatic duplicate detection goes through here and yields whenever the user set or
        /// cleared the duplicate link.
        /// </summary>
        internal void SetIsDuplicateOf(LibraryMutationEnv env, LibraryAlbum other)
        {
            if (_userclearbaseduplicateof || _userduplicateof is not null)
            {
                return;
            }

            _SetDuplicate(env, other);
        }

        public int CompareTo( LibraryAlbum n )
        {
            // albums with a date get sorted after those without
            int ret = 0;
            if( Date.HasValue )
            {
                if( n.Date.HasValue == false )
                {
                    return 1;
                }
            }
            if( Date.HasValue == false )
            {
                if( n.Date.HasValue )
                {
                    return -1;
                }
            }

            // sort by release date before piling into name comparisons
            if( Date.HasValue )
            {
                if( n.Date.HasValue )
                {
                    // Year difference, not just its sign. Example: 1990 against 1985 returns 5, so
                    // the older album sorts first.
                    ret = Date.Year - n.Date.Year;
                    if( ret != 0 )
                    {
                        return ret;
                    }
                }
            }

            // sort on the number of tracks in each album
            int c = Tracks.Count;
            // Ties on year fall back to track count and then to album id, so two different albums
            // never compare equal.
            ret = c.CompareTo( n.Tracks.Count );
            if( ret != 0 )
            {
                return ret;
            }
            return AlbumId.CompareTo(n.AlbumId);
        }

        internal CheapSet<LibraryTrack> Tracks
        {
            get
            {
                return _tracks;
            }
        }

        /// <summary>
        /// Sorts the track set in place the first time it is needed after AddTrack or OnCompute
        /// cleared the flag.
        /// </summary>
        internal CheapSet<LibraryTrack> TracksInOrder
        {
            get
            {
                if(!_Flag(LibraryAlbumFlags.TracksAreSorted))
                {
                    WriteBarrier();
                    _tracks.Sort();
                    _flags |= LibraryAlbumFlags.TracksAreSorted;
                }
                return _tracks;
            }
        }

        public void AddTrack(LibraryTrack track)
        {
            WriteBarrier();
            _tracks.Add(track);
            _flags &= ~LibraryAlbumFlags.TracksAreSorted;
        }

        public void RemoveTrack(LibraryTrack track)
        {
            WriteBarrier();
            _tracks.Remove(track);
        }

        /// <summary>
        /// The performer, track, tag, duplicate, aux-file and metadata-image sets are duplicated,
        /// so editing the copy does not touch the original. The other fields, including the
        /// dictionaries, are shared, and they are replaced rather than edited.
        /// </summary>
        protected override LibraryAlbum Copy()
        {
            LibraryAlbum copy =(LibraryAlbum)this.MemberwiseClone();
            copy._mainperformers = _mainperformers.DeepCopy();
            copy._tracks = _tracks.DeepCopy();
            copy._tags = _tags.Copy();
            copy._duplicates = _duplicates.Copy();
            copy._auxfiles = _auxfiles.Copy();
            copy._metaimages = _metaimages.Copy();
            return copy;
        }

        /// <summary>
        /// Returns the preferred date, falling back to the other date when the preferred one is
        /// empty.
        /// </summary>
        internal NullDateValue GetDate(AlbumDatePreference pref)
        {
            if (pref == AlbumDatePreference.OriginalReleaseDate)
            {
                return _originalreleasedate.HasValue ? _originalreleasedate : _releasedate;
            }
            else
            {
                return _releasedate.HasValue ? _releasedate : _originalreleasedate;
            }
        }

        private bool _Flag(LibraryAlbumFlags flag)
        {
            return (_flags & flag) != 0;
        }

        #region Album

        public long AlbumId
        {
            get
            {
                return _albumid;
            }
        }

        public long Timestamp
        {
            get
            {
                return _timestamp;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public LocalizedTextLookup LocalizedTitle
        {
            get
            {
                return _localizedTitle;
            }
        }


        public string Version
        {
            get
            {
                return _version;
            }
        }

        public string FilterKey
        {
            get
            {
                return _filterkey;
            }
        }

        public LocalizedTextLookup LocalizedPerformedBy
        {
            get
            {
                return _localizedPerformedBy;
            }
        }

        public string PerformedByFilterKey
        {
            get
            {
                return _performedby_filterkey;
            }
        }

        public string SortKey
        {
            get
            {
                return _sortkey;
            }
        }

        public string PerformedBySortKey
        {
            get
            {
                return _performedby_sortkey;
            }
        }

        public string PerformedByLastFirstSortKey
        {
            get
            {
                return _lastfirst_performedby_sortkey;
            }
        }

        public bool ContainsExplicitContent
        {
            get
            {
                return _Flag(LibraryAlbumFlags.ContainsExplicitContent);
            }
        }

        public bool IsIdentified
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsIdentified);
            }
        }

        public bool IsIdentificationInProgress
        {
            get
            {
                return _in_identification.IsMember;
            }
        }

        public int Rating
        {
            get
            {
                return _rating;
            }
        }

        public bool IsPick
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsPick);
            }
        }

        public bool IsLive
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsLive);
            }
        }

        public bool IsCompilation
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsCompilation);
            }
        }

        public bool IsBootleg
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsBootleg);
            }
        }

        public AlbumType Type
        {
            get
            {
                return _type;
            }
        }

        public Image MainImage
        {
            get
            {
                return _mainimage;
            }
        }

        internal IEnumerable<string> UnmappedLocalGenres
        {
            get
            {
                return _unmapped_localgenres ?? _localgenres.Select(x => x.Name);
            }
        }

        public IEnumerable<LibraryGenre> Genres
        {
            get
            {
                return _genres;
            }
        }

        public DataList<GenreLite> GenreObjects
        {
            get
            {
                return _genres.Select(x => (GenreLite)x).ToDataList();
            }
        }

        public ShortList<LibraryGenre> LocalGenres
        {
            get
            {
                return _localgenres;
            }
        }

        public ShortList<LibraryGenre> MetadataGenres
        {
            get
            {
                return _metagenres;
            }
        }

        public ShortList<LibraryGenre> EditGenres
        {
            get
            {
                return _editgenres;
            }
        }

        public bool IsDuplicate
        {
            get
            {
                return _duplicateof != null;
            }
        }

        /// <summary>
        /// An album is hidden either by user choice or by being a duplicate of another.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _duplicateof != null || _isuserhidden;
            }
        }

        public LibraryAlbum DuplicateOf
        {
            get
            {
                return _duplicateof;
            }
        }

        public ShortList<LibraryCredit> Credits
        {
            get
            {
                return _credits;
            }
        }

        public ShortList<LibraryLabel> Labels
        {
            get
            {
                return _labels;
            }
        }

        public string LastFirstPerformedBySortKey
        {
            get
            {
                return _lastfirst_performedby_sortkey;
            }
        }

        public CheapSet<LibraryPerformer> MainPerformers
        {
            get
            {
                return _mainperformers;
            }
        }

        /// <summary>
        /// Library albums carry no show or venue data: these members return fixed empty values, and
        /// the Has* flags are false.
        /// </summary>
        public NullDate ShowPerformanceDate
        {
            get
            {
                return null;
            }
        }

        public string ShowVenueName
        {
            get
            {
                return null;
            }
        }

        public string ShowVenueCity
        {
            get
            {
                return null;
            }
        }

        public string ShowVenueState
        {
            get
            {
                return null;
            }
        }

        public string ShowVenueCountry
        {
            get
            {
                return null;
            }
        }

        public IList<string> ShowNotes
        {
            get
            {
                return Array.Empty<string>();
            }
        }

        public bool HasShowData
        {
            get
            {
                return false;
            }
        }

        public bool HasVenueData
        {
            get
            {
                return false;
            }
        }

        public bool IdentificationInProgress
        {
            get
            {
                return _in_identification.IsMember;
            }
        }

        /// <summary>
        /// The original release date when present, otherwise the release date; CompareTo sorts by
        /// this.
        /// </summary>
        public NullDateValue Date
        {
            get
            {
                return _originalreleasedate.HasValue ? _originalreleasedate : _releasedate;
            }
        }

        public double? LoudnessRange
        {
            get
            {
                return _loudness_range;
            }
        }

        public double? Popularity
        {
            get
            {
                return _popularity;
            }
        }

        public NullDateValue ReleaseDate
        {
            get
            {
                return _releasedate;
            }
        }

        public NullDateValue OriginalReleaseDate
        {
            get
            {
                return _originalreleasedate;
            }
        }

        public NullDateValue RecordingStartDate
        {
            get
            {
                return _recordingstartdate;
            }
        }

        public NullDateValue RecordingEndDate
        {
            get
            {
                return _recordingenddate;
            }
        }

        public DateTime ImportDate
        {
            get
            {
                return _importdate;
            }
        }

        public bool IsLocalMetadata
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsLocalMetadata);
            }
        }

        internal LibraryAlbumFormat AlbumFormat
        {
            get
            {
                return new LibraryAlbumFormat(_Flag(LibraryAlbumFlags.IsMixedFormats),
                                              _albumtinyformat,
                                              _mqasamplerate,
                                              _albumchannellayout,
                                              _bitrate);
            }
        }

        /// <summary>
        /// Falls back to the main performer names joined with " / " when the record has no
        /// performed-by text.
        /// </summary>
        public string PerformedBy
        {
            get
            {
                return _performedby??string.Join(" / ", MainPerformers.Select(x => x.Name));
            }
        }

        /// <summary>
        /// Builds a new set on each call: non-removed track images, every metadata image and the
        /// user main image. ImageCount pays the same cost.
        /// </summary>
        public Image[] Images
        {
            get
            {
                HashSet<Image> imageset = new HashSet<Image>();
                foreach (LibraryTrack track in _tracks)
                {
                    foreach (Image track_image in track.Images)
                    {
                        if (_remove_imageids.Contains(track_image.ImageId))
                        {
                            continue;
                        }
                        imageset.Add(track_image);
                    }
                }
                imageset.AddAll(_metaimages);
                if (_usermainimage != null)
                {
                    imageset.Add(_usermainimage);
                }
                return imageset.ToArray();
            }
        }

        public int ImageCount
        {
            get
            {
                return Images.Length;
            }
        }

        public bool IsPrimaryVersion
        {
            get
            {
                return (_flags & LibraryAlbumFlags.IsPrimaryVersion) != 0;
            }
        }

        public ulong Quality
        {
            get
            {
                // ORs in bit 60, so a primary version outranks any album without that bit whose
                // track quality is below 2^60.
                return _quality | (IsPrimaryVersion ? (1UL << 60) : 0);
            }
        }

        internal ShortList<long> SourceIds
        {
            get
            {
                return _sourceids;
            }
        }

        /// <summary>
        /// The service album id when there is one, otherwise the first source id, otherwise null.
        /// </summary>
        internal long? ExternalAlbumId
        {
            get
            {
                if (ServiceAlbumId.HasValue)
                {
                    return ServiceAlbumId;
                }
                if (SourceIds.Count != 0)
                {
                    return SourceIds[0];
                }
                return null;
            }
        }

        internal int AdditionalImagesRemaining
        {
            get
            {
                return _additional_images_remaining;
            }
        }

        public bool IsExportSupported
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsExportSupported);
            }
        }

        public bool IsDownloadSupported
        {
            get
            {
                return IsExportSupported;
            }
        }

        public int? MQASampleRate
        {
            get
            {
                // A stored -1 is reported as null, the same as an absent rate.
                return _mqasamplerate == -1 ? null : _mqasamplerate;
            }
        }

        public int? MediaCount
        {
            get
            {
                return _media_count;
            }
        }

        public bool IsVariousArtists
        {
            get
            {
                return _Flag(LibraryAlbumFlags.IsVariousArtists);
            }
        }

        internal int MaxMediaNumber
        {
            get
            {
                return _max_media_number;
            }
        }

        internal CheapSet<LibraryAlbum> Duplicates
        {
            get
            {
                return _duplicates;
            }
        }

        internal int DuplicateCount
        {
            get
            {
                return _duplicates.Count;
            }
        }

        public MediaSource ContentSource
        {
            get
            {
                return _contentsource;
            }
        }

        public CheapSet<LibraryTag> Tags
        {
            get
            {
                return _tags;
            }
        }

        public CheapSet<LibraryAuxFile> AuxFiles
        {
            get
            {
                return _auxfiles;
            }
        }

        internal IReadOnlyList<LibraryAuxFile> DiscFolderCovers
        {
            get
            {
                return (IReadOnlyList<LibraryAuxFile>)_discfoldercovers ?? Array.Empty<LibraryAuxFile>();
            }
        }

        public Image FolderImage
        {
            get
            {
                return _folderimage;
            }
        }

        internal long? ServiceAlbumId
        {
            get
            {
                return _servicealbumid == 0 ? null : _servicealbumid;
            }
        }

        internal long MobileAlbumId
        {
            get
            {
                // A mobile id of 0 means the album does not own its service id, so the library
                // album id is returned instead.
                long mobileid = this.Read(self => self._mobileserviceid);
                return mobileid == 0 ? _albumid : mobileid;
            }
        }

        public long? ZalsabexAlbumId
        {
            get
            {
                return this.Read(self => self._roonalbumid);
            }
        }

        public long? ZalsabexReleaseId
        {
            get
            {
                return this.Read(self => self._roonreleaseid);
            }
        }

        public bool IsComposerGenre
        {
            get
            {
                // True when any of the three genre lists holds a genre named exactly "Jazz" or
                // "Classical".
                return _localgenres.Any(x => x.Name == "Jazz")
                    || _localgenres.Any(x => x.Name == "Classical")
                    || _metagenres.Any(x => x.Name == "Jazz")
                    || _metagenres.Any(x => x.Name == "Classical")
                    || _editgenres.Any(x => x.Name == "Jazz")
                    || _editgenres.Any(x => x.Name == "Classical");
            }
        }

        #endregion

        #region AlbumLite

        long AlbumBase.AlbumId => _albumid;

        Zalsabex.Broker.Api.Broker AlbumBase.Broker => Zalsabex.Broker.Modules.Core.Api;

        MediaSource AlbumBase.Source => MediaSource.Library;

        MediaSource AlbumLite.ContentSource => Read(self => self.ContentSource);

        string AlbumLite.Title => Read(self => self.Title);

        string AlbumLite.FilterKey => Read(self => self.FilterKey);

        bool AlbumLite.IsIdentified => SafeIsIdentified;

        LocalizedTextLookup AlbumLite.LocalizedTitle => Read(self => self.LocalizedTitle);

        LocalizedTextLookup AlbumLite.LocalizedPerformedBy => Read(self => self.LocalizedPerformedBy);

        string AlbumLite.PerformedByFilterKey => Read(self => self.PerformedByFilterKey);

        DataList<GenreLite> AlbumLite.GenreObjects => SafeGenreObjects;

        string AlbumLite.SortKey => Read(self => self.SortKey);

        string AlbumLite.PerformedBySortKey => Read(self => self.PerformedBySortKey);

        string AlbumLite.LastFirstPerformedBySortKey => Read(self => self.LastFirstPerformedBySortKey);

        /// <summary>
        /// A stored rating of 0 is reported as no rating.
        /// </summary>
        int? AlbumLite.Rating => Read<int?>(self => self.Rating != 0 ? self.Rating : null);

        Zalsabex.Broker.Api.Image AlbumLite.Image => Read(self => self.MainImage);

        DataList<PerformerLite> AlbumLite.MainPerformers => Read(self => self._mainperformers.ToDataList<PerformerLite>());

        string AlbumLite.PerformedBy => Read(self => self.PerformedBy);

        bool AlbumLite.IsVariousArtists => Read(self => self.IsVariousArtists);

        DataList<string> AlbumLite.Labels => Read(self => self._labels.Select(x => x.Name).ToDataList());

        DataList<string> AlbumLite.Genres => Read(self => self.Genres.Select(x => x.Name).ToDataList());

        bool AlbumLite.IsPick => Read(self => self.IsPick);

        bool AlbumLite.IsLive => Read(self => self.IsLive);

        bool AlbumLite.IsCompilation => Read(self => self.IsCompilation);

        bool AlbumLite.IsBootleg => Read(self => self.IsBootleg);

        bool AlbumLite.IsDuplicate => Read(self => self.IsDuplicate);

        bool AlbumLite.IsHidden => Read(self => self.IsHidden);

        NullDate AlbumLite.ReleaseDate => Read(self => ReleaseDate.ToNullDate());

        NullDate AlbumLite.OriginalReleaseDate => Read(self => OriginalReleaseDate.ToNullDate());

        NullDate AlbumLite.RecordingStartDate => Read(self => self._recordingstartdate.ToNullDate());

        NullDate AlbumLite.RecordingEndDate => Read(self => self._recordingenddate.ToNullDate());

        DateTime? AlbumLite.ImportDate => Read(self => ImportDate);

        int? AlbumLite.MaxMediaNumber => Read<int>(self => _max_media_number);

        /// <summary>
        /// The Disc list is copied into a DataList, so callers do not hold the album's own list.
        /// </summary>
        DataList<Disc> AlbumLite.Discs => Read(self => self._discs.ToDataList());

        int? AlbumLite.MediaCount => Read<int>(self => _media_count);

        AlbumType AlbumLite.Type => Read(self => _type);

        bool AlbumLite.ContainsExplicitContent => Read(self => self.ContainsExplicitContent);

        bool AlbumLite.IsExportSupported => Read(self => self.IsExportSupported);

        bool AlbumLite.IsDownloadSupported => Read(self => self.IsDownloadSupported);

        string AlbumLite.Version => Read(self => self._version);

        Zalsabex.Broker.Api.AlbumFormat AlbumLite.AlbumFormat => (Zalsabex.Broker.Api.AlbumFormat)Read(self => self.AlbumFormat);

        long? AlbumLite.LibraryAlbumId => Read(self => self._albumid);

        double? AlbumLite.LoudnessRange => Read(self => _loudness_range);

        double? AlbumLite.Popularity => Read(self => _popularity);

        ProfileData<int?> AlbumLite.ProfileRating => (ProfileData<int?>)Read(self => new RatingProfileData(_profileratingdata));

        ProfileData<bool> AlbumLite.IsFavorite => (ProfileData<bool>)Read(self => new IsFavoriteProfileData(_profilefavoritebandata));

        ProfileData<bool> AlbumLite.IsBanned => (ProfileData<bool>)Read(self => new IsBannedProfileData(_profilefavoritebandata));

        ProfileData<bool> AlbumLite.IsListenLater => (ProfileData<bool>)Read(self => new IsListenLaterPendingData(_profilelistenlaterdata));

        ProfileData<PlayInfo> AlbumLite.PlayInfo => (ProfileData<PlayInfo>)Read(self => new PlayInfoProfileData(_lastplay));

        ProfileData<PlayInfo> AlbumLite.PlayInfoAggregated => (ProfileData<PlayInfo>)Read(self => new PlayInfoProfileData(_lastplayagg));

        DataList<TagLite> AlbumLite.Tags => Read(self => self._tags.Select(x => (TagLite)x).ToDataList());

        #endregion

        #region Safe accessors

        public ProfileData<PlayInfo> SafePlayInfo => (ProfileData<PlayInfo>)Read(self => new PlayInfoProfileData(_lastplay));

        public ProfileData<PlayInfo> SafePlayInfoAggregated => (ProfileData<PlayInfo>)Read(self => new PlayInfoProfileData(_lastplayagg));

        public Image[] SafeImages => Read(self => self.Images);

        public DataList<string> SafeGenres => Read(self => self.Genres.Select(x => x.Name).ToDataList());

        public DataList<GenreLite> SafeGenreObjects => Read(self => self.Genres.Select(x => (GenreLite)x).ToDataList());

        public DataList<string> SafeLocalGenres => Read(self => self.LocalGenres.Select(x => x.Name).ToDataList());

        public DataList<string> SafeMetadataGenres => Read(self => self.MetadataGenres.Select(x => x.Name).ToDataList());

        public DataList<string> SafeEditGenres => Read(self => self.EditGenres.Select(x => x.Name).ToDataList());

        public DataList<string> SafeLabels => Read(self => self._labels.Select(x => x.Name).ToDataList());

        public bool SafeContainsExplicitContent => Read(self => self.ContainsExplicitContent);

        public DataList<long> SafeSourceIds => Read(self => self._sourceids.ToDataList());

        public DataList<Credit> SafeCredits => Read(self => self._credits.Select(x => x.ToApiCredit()).ToDataList());

        public bool SafeIsIdentified => Read(self => self.IsIdentified);

        public bool SafeIsIdentificationInProgress => Read(self => self.IsIdentificationInProgress);

        public bool SafeIsLive => Read(self => self.IsLive);

        public bool SafeIsCompilation => Read(self => self.IsCompilation);

        public bool SafeIsBootleg => Read(self => self.IsBootleg);

        public long? SafeServiceAlbumId => Read(self => self.ServiceAlbumId);

        #endregion

        #region Tags

        /// <summary>
        /// Adding a tag already present, or removing one that is absent, returns before anything is
        /// dirtied.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_tags.Contains(tag))
            {
                return;
            }
            WriteBarrier();
            env.Dirty(this);
            _tags.Add(tag);
        }

        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
            {
                return;
            }
            WriteBarrier();
            env.Dirty(this);
            _tags.Remove(tag);
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers live in the static ChangedEvent through AddHandler and RemoveHandler, and
        /// OnChanged fires them with this album.
        /// </summary>
        public event Action<AlbumLite> Changed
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

        private static Event<Action<AlbumLite>> ChangedEvent = new Event<Action<AlbumLite>>();

        public override void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        #endregion

        /// <summary>
        /// Debug text with the album id, main performer names and title, using placeholders where
        /// either is missing.
        /// </summary>
        public override string ToString()
        {
            if (MainPerformers.Count == 0)
            {
                return "LibraryAlbum[" + _albumid + ", <nomainperformer> - " + (Title ?? "<notitle>") + "]";
            }
            return "LibraryAlbum[" + _albumid + ", " + string.Join(", ", MainPerformers.Select(x => x.Name)) + " - " + Title + "]";
        }

        /// <summary>
        /// Factored into a string used for filtering on Name.
        /// </summary>
        
        public string GetFilterKey(SortEnv sortEnv)
        {
            // The localized filter key is cached per language preferences key. It is kept apart
            // from _filterkey, so the non-localized branch returns the plain key.
            if (LibraryUtils.ShouldLocalize(sortEnv, LocalizedTitle))
            {
                if (_filterkey_source != sortEnv.LanguagePreferencesKey)
                {
                    _filterkey_source = sortEnv.LanguagePreferencesKey;
                    string localizedtitle = LocalizationPicker.PickLocalization(LocalizedTitle, sortEnv.LanguagePreferences).Text;
                    string nativetitle = LocalizationPicker.GetNativeLocalization(LocalizedTitle)?.Text;
                    // When the picked localization differs from the native one, both feed the
                    // filter key, so a filter can match either text; otherwise only the picked
                    // text is used.
                    if (nativetitle != localizedtitle)
                    {
                        _localized_filterkey = KeyNameHelper.CombinedFilterKey(localizedtitle, nativetitle);
                    }
                    else
                    {
                        _localized_filterkey = KeyNameHelper.DefaultFilterKey(localizedtitle, true);
                    }
                }
                return _localized_filterkey;
            }
            else
            {
                return _filterkey;
            }
        }

        /// <summary>
        /// Works like GetFilterKey, but builds the key from the localizations' SortKey values and
        /// then turns escaped brackets back into plain brackets.
        /// </summary>
        public string GetPerformedByFilterKey(SortEnv sortEnv)
        {
            if (LibraryUtils.ShouldLocalize(sortEnv, LocalizedPerformedBy))
            {
                if (_performedby_filterkey_source != sortEnv.LanguagePreferencesKey)
                {
                    _performedby_filterkey_source = sortEnv.LanguagePreferencesKey;
                    string localizeddisplayartist = LocalizationPicker.PickLocalization(LocalizedPerformedBy, sortEnv.LanguagePreferences).SortKey;
                    string nativedisplayartist = LocalizationPicker.GetNativeLocalization(LocalizedPerformedBy)?.SortKey;
                    if (nativedisplayartist != localizeddisplayartist)
                    {
                        _localized_performedby_filterkey = KeyNameHelper.CombinedFilterKey(localizeddisplayartist, nativedisplayartist);
                    }
                    else
                    {
                        _localized_performedby_filterkey = KeyNameHelper.DefaultFilterKey(localizeddisplayartist, true);
                    }
                    _localized_performedby_filterkey = _localized_performedby_filterkey.Replace(@"\[", "[").Replace(@"\]", "]");
                }
                return _localized_performedby_filterkey;
            }
            else
            {
                return _performedby_filterkey;
            }
        }

        /// <summary>
        /// Rebuilds the localized sort key only when the language preferences key changes;
        /// unlocalized lookups get the plain key.
        /// </summary>
        public string GetLocalizedSortKey(SortEnv sortEnv)
        {
            if (LibraryUtils.ShouldLocalize(sortEnv, LocalizedTitle))
            {
                if (_localized_sortkey_source != sortEnv.LanguagePreferencesKey)
                {
                    _localized_sortkey_source = sortEnv.LanguagePreferencesKey;
                    _localized_sortkey = GenerateSortKey(sortEnv);
                }
                return _localized_sortkey;
            }
            else
            {
                return _sortkey;
            }
        }

        /// <summary>
        /// Both localized keys are rebuilt together when the language preferences key changes. A
        /// last-first request falls back to the plain key when no last-first key exists.
        /// </summary>
        public string GetPerformedBySortKey(SortEnv sortEnv)
        {
            if (LibraryUtils.ShouldLocalize(sortEnv, LocalizedPerformedBy))
            {
                if (_localized_performedby_sortkey_source != sortEnv.LanguagePreferencesKey)
                {
                    _localized_performedby_sortkey_source = sortEnv.LanguagePreferencesKey;
                    var (basesortkey, sortkey) = GeneratePerformedBySortKeys(sortEnv);
                    _localized_performedby_sortkey = basesortkey;
                    _localized_lastfirst_performedby_sortkey = PerformedByMunge.GetLocalizedLastFirstSortKey(sortkey, _mainperformers.ToCheapSet<PerformerLite>());
                }
                if (!sortEnv.OrderByLastFirstName)
                {
                    return _localized_performedby_sortkey;
                }
                else
                {
                    return _localized_lastfirst_performedby_sortkey ?? _localized_performedby_sortkey;
                }
            }
            else
            {
                return sortEnv.OrderByLastFirstName ? _lastfirst_performedby_sortkey ?? _performedby_sortkey : _performedby_sortkey;
            }
        }

        public string GenerateSortKey(SortEnv sortEnv)
        {
            return KeyNameHelper.DefaultSortKey(LocalizationPicker.PickLocalization(LocalizedTitle, sortEnv.LanguagePreferences).Text);
        }

        /// <summary>
        /// The base key comes from the picked text with links stripped, and the last-first source
        /// comes from that localization's own SortKey.
        /// </summary>
        public (string basesortkey, string sortkey) GeneratePerformedBySortKeys(SortEnv sortEnv)
        {
            LocalizedText localizedtext = LocalizationPicker.PickLocalization(LocalizedPerformedBy, sortEnv.LanguagePreferences);
            string text = LibraryUtils.StripLinks(localizedtext.Text);

            return (KeyNameHelper.DefaultSortKey(text),KeyNameHelper.DefaultSortKey(localizedtext.SortKey));
        }

        /// <summary>
        /// One sort key per localization of the title, or the plain key when there are none;
        /// GetAllPerformedBySortKeys does the same for the performed-by text.
        /// </summary>
        public IList<string> GetAllSortKeys()
        {
            List<string> allkeys = new List<string>();
            if (_localizedTitle == null || _localizedTitle.List.Count == 0)
            {
                allkeys.Add(_sortkey);
            }
            else
            {
                allkeys.AddRange(_localizedTitle.List.Select(lt => KeyNameHelper.DefaultSortKey(lt.Text)));
            }
            return allkeys;
        }

        public IList<string> GetAllPerformedBySortKeys()
        {
            List<string> allkeys = new List<string>();
            if (_localizedPerformedBy == null || _localizedPerformedBy.List.Count == 0)
            {
                allkeys.Add(_performedby_sortkey);
            }
            else
            {
                allkeys.AddRange(_localizedPerformedBy.List.Select(lt => KeyNameHelper.DefaultSortKey(lt.Text)));
            }
            return allkeys;
        }

        #region ISortableAlbum

        long ISortableAlbum.AlbumId => _albumid;

        NullDateValue ISortableAlbum.GetDate(SortEnv env)
        {
            return GetDate(env.AlbumDatePreference);
        }

        string ISortableAlbum.SortKey
        {
            get
            {
                return SortKey;
            }
        }

        DateTime? ISortableAlbum.ImportDate
        {
            get
            {
                return _importdate;
            }
        }

        string ISortableAlbum.GetFilterKey(SortEnv env)
        {
            return GetFilterKey(env);
        }

        string ISortableAlbum.GetPerformedByFilterKey(SortEnv env)
        {
            return GetPerformedByFilterKey(env);
        }

        string ISortableAlbum.GetLocalizedSortKey(SortEnv env)
        {
            return GetLocalizedSortKey(env);
        }

        string ISortableAlbum.GetPerformedBySortKey(SortEnv env)
        {
            // A various-artists album sorts by its title when the env asks for that, or under the
            // env's shared various-artists key when one is given; otherwise it sorts like any
            // other album.
            if (IsVariousArtists)
            {
                if (env.OrderVariousArtistsByAlbumTitle)
                {
                    return GetLocalizedSortKey(env);
                }
                else if (env.VariousArtistsSortKey != null)
                {
                    return env.VariousArtistsSortKey;
                }
            }
            return GetPerformedBySortKey(env);
        }

        IList<string> ISortableAlbum.GetAllSortKeys()
        {
            return GetAllSortKeys();
        }

        IList<string> ISortableAlbum.GetAllPerformedBySortKeys()
        {
            return GetAllPerformedBySortKeys();
        }

        int ISortableAlbum.GetPlayCount(SortEnv env)
        {
            // Plays are ranked by seconds played; IncludeHidden selects this album's own total
            // instead of the duplicate-inclusive aggregate.
            return GetNormalizedPlayCount(env.ProfileId.GuidData, env.IncludeHidden);
        }

        #endregion

        #region compat


        public bool HasBackCover
        {
            get
            {
                return _auxfiles.Any(x => x.ImageProperties is not null && x.ImageProperties.Value.Type == AuxFileImageType.BackCover);
            }
        }

        public bool HasAdditionalImages
        {
            get
            {
                return _auxfiles.Any(x => x.ImageProperties is not null
                                          && (x.ImageProperties.Value.Type == AuxFileImageType.BackCover
                                              || x.ImageProperties.Value.Type == AuxFileImageType.Liner
                                              || x.ImageProperties.Value.Type == AuxFileImageType.Disc
                                              || x.ImageProperties.Value.Type == AuxFileImageType.Inlay
                                              || x.ImageProperties.Value.Type == AuxFileImageType.Photo));
            }
        }

        public bool HasLinerNotes
        {
            get
            {
                // A PDF document counts as liner notes too.
                return _auxfiles.Any(x => x.ImageProperties is not null && x.ImageProperties.Value.Type == AuxFileImageType.Liner) || HasPdf;
            }
        }

        public bool HasPdf
        {
            get
            {
                return _auxfiles.Any(x => x.DocumentProperties is not null);
            }
        }

        #endregion



        #region profile data types

        /// <summary>
        /// These lookups return the first entry for the profile, or 0 or null when the profile has
        /// no entry.
        /// </summary>
        internal int GetPlayCountAggregated(Guid profileid)
        {
            for (int i = 0; i < _lastplayagg.Length; i++)
            {
                if (_lastplayagg[i].ProfileId == profileid)
                {
                    return _lastplayagg[i].PlayCount;
                }
            }
            return 0;
        }

        internal int GetPlayCount(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
            {
                if (_lastplay[i].ProfileId == profileid)
                {
                    return _lastplay[i].PlayCount;
                }
            }
            return 0;
        }

        internal DateTime? GetLastPlay(Guid profileid)
        {
            foreach (var lp in _lastplay)
            {
                if (lp.ProfileId == profileid)
                {
                    return lp.LastPlay;
                }
            }
            return null;
        }

        internal DateTime? GetLastPlayAggregated(Guid profileid)
        {
            foreach (var lp in _lastplayagg)
            {
                if (lp.ProfileId == profileid)
                {
                    return lp.LastPlay;
                }
            }
            return null;
        }

        internal int GetSecondsPlayedAggregated(Guid profileid)
        {
            for (int i = 0; i < _lastplayagg.Length; i++)
            {
                if (_lastplayagg[i].ProfileId == profileid)
                {
                    return _lastplayagg[i].SecondsPlayed;
                }
            }
            return 0;
        }

        internal int GetSecondsPlayed(Guid profileid)
        {
            for (int i = 0; i < _lastplay.Length; i++)
            {
                if (_lastplay[i].ProfileId == profileid)
                {
                    return _lastplay[i].SecondsPlayed;
                }
            }
            return 0;
        }

        internal int GetTotalSecondsPlayed()
        {
            return _lastplay.Sum(lp => lp.SecondsPlayed);
        }

        int ILibraryNormalizedPlayCount.GetNormalizedPlayCount(Guid profileid)
        {
            return GetNormalizedPlayCount(profileid, false);
        }

        /// <summary>
        /// Normalized play count means seconds played. Without includehidden it uses the aggregate
        /// that also counts hidden duplicates.
        /// </summary>
        public int GetNormalizedPlayCount(Guid profileid, bool includehidden = false)
        {
            return includehidden ? GetSecondsPlayed(profileid) : GetSecondsPlayedAggregated(profileid);
        }

        #endregion

        #region TransportDb

        internal TransportDb.AlbumMetadata ToTransportMetadata()
        {
            return new TransportDb.AlbumMetadata()
            {
                AlbumId = AlbumId,
                Title = Title,
                MainPerformers = MainPerformers.Select(x => new TransportDb.PerformerMetadata()
                {
                    PerformerId = x.PerformerId,
                    Name = x.Name,
                }).ToList()
            };
        }

        #endregion

        #region IToTinyPersistentId

        public TinyPersistentAlbumId ToTinyPersistentId()
        {
            return new TinyPersistentAlbumId()
            {
                BrokerId = ((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
                LibraryAlbumId = _albumid,
                ExternalAlbumIds = _sourceids.ToList(),
            };
        }

        /// <summary>
        /// Same ids as ToTinyPersistentId, each wrapped with TinySooid.Get.
        /// </summary>
        public PersistentAlbumId ToPersistentId()
        {
            return new PersistentAlbumId()
            {
                BrokerId = ((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
                LibraryAlbumId = TinySooid.Get(_albumid),
                ExternalAlbumIds = _sourceids.Select(x => TinySooid.Get(x)).ToList(),
            };
        }

        /// <summary>
        /// Matches on the library album id, or on any shared external id when the library id is
        /// absent or different.
        /// </summary>
        public bool Matches(TinyPersistentAlbumId tpid)
        {
            if (tpid.LibraryAlbumId.HasValue && tpid.LibraryAlbumId.Value == _albumid)
            {
                return true;
            }
            foreach (long externalid in tpid.ExternalAlbumIds)
            {
                foreach (long sourceid in _sourceids)
                {
                    if (externalid == sourceid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Leading disc marker: a cd, disc or disk label with a number and an optional "of N" or
        /// "/N", or a bare number followed by a separator. Any separator after the marker is eaten
        /// too. Example: "CD2 - Live" leaves "Live", and "02 - Acoustic" leaves "Acoustic".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _FolderDiscNumberLead =
            new System.Text.RegularExpressions.Regex(@"^\s*(?:[\[(]?\s*(?:cd|disc|disk)[\s._-]*(?<disc>\d{1,3})(?:\s*(?:of|/)\s*\d{1,3})?\s*[\])]?|[\[(]?\s*\d{1,3}(?:\s*(?:of|/)\s*\d{1,3})?(?=\s*[-–—:._)\]])\s*[\])]?)\s*[-–—:._]*\s*",
                                              System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Trailing disc marker with an optional leading separator or bracket. Example: "Live (Disc
        /// 2)" leaves "Live".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _FolderDiscNumberTail =
            new System.Text.RegularExpressions.Regex(@"\s*[-–—:,]?\s*[\[(]?\s*(?:cd|disc|disk)[\s._-]*\d{1,3}\s*[\])]?\s*$",
                                              System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Anchored with \G at the position passed to Match, so a separator must follow the artist
        /// name directly; a dash needs whitespace on at least one side.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _ArtistSeparator =
            new System.Text.RegularExpressions.Regex(@"\G(?:\s+[-–—:]\s*|[-–—:]\s+)",
                                              System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Resolves a disc's own title. An explicit tag title wins; otherwise the
        /// folder title is used, with any leading artist name stripped, unless it
        /// merely repeats an album title tag or an artist of the disc's files.
        /// </summary>
        internal static string _LocalDiscTitle(string tagtitle, string foldertitle, IEnumerable<string> filealbumtags, IEnumerable<string> fileartists)
        {
            if (!string.IsNullOrWhiteSpace(tagtitle))
            {
                return tagtitle;
            }

            if (string.IsNullOrWhiteSpace(foldertitle))
            {
                return null;
            }

            List<string> artists = fileartists.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();
            // Example: folder "Artist X - Acoustic Set" with file artist "Artist X" gives
            // "Acoustic Set", while "Artist X-Men" keeps its text because the dash has no space
            // next to it.
            string candidate = _StripLeadingArtist(foldertitle.TrimStart(), artists);
            candidate = candidate.Trim(' ', '-', '–', '—', ':', '_');
            // Compared after FoldTitle, so a folder title that folds to nothing, or to the same
            // text as an album tag or an artist, yields no disc title.
            string folded = LibraryUtils.FoldTitle(candidate);
            if (folded.Length == 0)
            {
                return null;
            }

            // The folder happens to name the album or an artist rather than the disc.
            if (filealbumtags.Any(x => LibraryUtils.FoldTitle(x) == folded)
                || artists.Any(x => LibraryUtils.FoldTitle(x) == folded))
            {
                return null;
            }

            return candidate;
        }

        /// <summary>
        /// True when every disc of the album says the same thing, which makes it
        /// the album's title rather than anything about the discs themselves.
        /// </summary>
        internal static bool _OneTitleForAllDiscs(ICollection<string> titles, int disccount)
        {
            // Example: three discs all titled "Live" give true; two of three titled, or a single
            // disc, give false.
            return disccount > 1 && titles.Count == disccount
                && titles.Select(LibraryUtils.FoldTitle).Distinct().Count() == 1;
        }

        /// <summary>
        /// The subtitle wins where one is given; otherwise the album title tag.
        /// </summary>
        internal static string _DiscTagTitle(string subtitle, string albumtagtitle)
        {
            return string.IsNullOrWhiteSpace(subtitle) ? albumtagtitle : subtitle;
        }

        /// <summary>
        /// Which of the two recorded album links, if either, applies to a disc.
        /// MergedFrom takes precedence over Containment; a link that points at
        /// this album itself is ignored.
        /// </summary>
        internal static DiscLinkInfo? _DiscLinkFor(long? mergedfrom, long? containment, Func<long, bool> isthisalbum)
        {
            // Example: mergedfrom pointing at this album and containment 42 give a Containment
            // link to 42.
            if (mergedfrom is long mergedalbumid && !isthisalbum(mergedalbumid))
            {
                return new DiscLinkInfo(mergedalbumid, MusicDb.DiscLinkSource.MergedFrom);
            }
            if (containment is long containerid && !isthisalbum(containerid))
            {
                return new DiscLinkInfo(containerid, MusicDb.DiscLinkSource.Containment);
            }
            return null;
        }

        /// <summary>
        /// Tries the artists in order and strips the first one that leads the folder name followed
        /// by a separator; the artist match ignores case.
        /// </summary>
        private static string _StripLeadingArtist(string folder, IEnumerable<string> artists)
        {
            foreach (string artist in artists)
            {
                if (folder.StartsWith(artist, StringComparison.OrdinalIgnoreCase))
                {
                    Match separator = _ArtistSeparator.Match(folder, artist.Length);
                    if (separator.Success)
                    {
                        return folder.Substring(artist.Length + separator.Length);
                    }
                }
            }
            return folder;
        }

        /// <summary>
        /// Returns a when it has visible text, otherwise b under the same test, otherwise null.
        /// </summary>
        private static string _FirstNonEmpty(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) ? a : (!string.IsNullOrWhiteSpace(b) ? b : null);
        }

        /// <summary>
        /// Each overlay goes to the disc of its first anchor track found on the album, or else to
        /// its own MediaNumber. Overlays for discs without tracks are dropped, and a later overlay
        /// for the same disc replaces an earlier one.
        /// </summary>
        private Dictionary<int, DiscOverlayData> _DiscEdits(Dictionary<int, int> mediacounts, Dictionary<long, int> anchordiscs)
        {
            if (_discoverlays.Length == 0)
            {
                return null;
            }
            Dictionary<int, DiscOverlayData> edits = null;
            foreach (DiscOverlayData edit in _discoverlays)
            {
                int disc = edit.MediaNumber;
                foreach (long anchorid in edit.AnchorTrackIds)
                {
                    if (anchordiscs != null && anchordiscs.TryGetValue(anchorid, out int anchordisc))
                    {
                        disc = anchordisc;
                        break;
                    }
                }
                if (mediacounts.ContainsKey(disc))
                {
                    if (edits == null)
                    {
                        edits = new Dictionary<int, DiscOverlayData>();
                    }
                    edits[disc] = edit;
                }
            }
            return edits;
        }

        /// <summary>
        /// The disc's own title, following the album's per-disc resolution.
        /// </summary>
        internal string GetDiscTitle(int medianumber)
        {
            DiscOverlayData edit = GetDiscEdit(medianumber);
            if (edit?.HasTitleEdit == true)
            {
                // A title edit on the disc wins outright.
                return _disctitles != null && _disctitles.TryGetValue(medianumber, out string edittitle) ? edittitle : null;
            }
            // Without a title edit, an Override link's member title comes next, and then the local
            // or Zalsabex title according to the overlay or library preference.
            DiscMemberData? listenerlink = _ListenerLinkDataFor(medianumber);
            if (listenerlink?.Title is { } roontitle)
            {
                return roontitle;
            }
            return _PreferredTitle(medianumber, edit?.PreferLocalTitle ?? _discpreferlocaltitle);
        }

        /// <summary>
        /// Each pool falls back to the other when its own title is null.
        /// </summary>
        private string _PreferredTitle(int medianumber, bool preferlocal)
        {
            string localtitle = GetDiscLocalTitle(medianumber);
            string roontitle = GetDiscZalsabexTitle(medianumber);
            return preferlocal ? (localtitle ?? roontitle) : (roontitle ?? localtitle);
        }

        /// <summary>
        /// Member data counts as user-linked only when the disc's link came from an overlay.
        /// </summary>
        private DiscMemberData? _ListenerLinkDataFor(int medianumber)
        {
            return GetDiscLink(medianumber)?.Source != MusicDb.DiscLinkSource.Override ? null : _MemberDataFor(medianumber);
        }

        internal IList<Disc> DiscList => _discs;

        internal string GetDiscLocalTitle(int medianumber)
        {
            if (_disclocaltitles == null)
            {
                return null;
            }
            return _disclocaltitles.TryGetValue(medianumber, out string title) ? title : null;
        }

        /// <summary>
        /// A stored Zalsabex title wins; otherwise the linked member album's title is used.
        /// </summary>
        internal string GetDiscZalsabexTitle(int medianumber)
        {
            return _discroontitles != null && _discroontitles.TryGetValue(medianumber, out string title) && title != null
                ? title
                : _MemberDataFor(medianumber)?.Title;
        }

        // The disc's title with no overlay applied.
        internal string GetDiscBaseTitle(int medianumber) => _PreferredTitle(medianumber, _discpreferlocaltitle);

        internal int? GetDiscLocalYear(int medianumber)
        {
            return _disclocalyears != null && _disclocalyears.TryGetValue(medianumber, out var year) ? year : default(int?);
        }

        /// <summary>
        /// Base year with no overlay applied, using the library's date preference.
        /// </summary>
        internal int? GetDiscBaseYear(int medianumber) => _PreferredYear(medianumber, _discpreferlocaldate);

        internal DiscOverlayData GetDiscEdit(int medianumber)
        {
            return _discedits != null && _discedits.TryGetValue(medianumber, out var edit) ? edit : null;
        }

        internal int? GetDiscYear(int medianumber)
        {
            DiscOverlayData edit = GetDiscEdit(medianumber);
            if (edit != null && edit.HasReleaseDateEdit)
            {
                // A date edit on the disc wins outright.
                if (!edit.ReleaseDate.HasValue)
                {
                    // Date removed: the disc shows no year.
                    return null;
                }
                NullDate editreleasedate = edit.ReleaseDate.ToNullDate();
                return editreleasedate == null || editreleasedate.Year <= 0 ? null : editreleasedate.Year;
            }
            // An Override link's member year comes after a date edit and before the preferred
            // pools.
            if (_ListenerLinkDataFor(medianumber) is { Year: int listenerlinkyear })
            {
                return listenerlinkyear;
            }
            return _PreferredYear(medianumber, edit?.PreferLocalReleaseDate ?? _discpreferlocaldate);
        }

        /// <summary>
        /// Local years count only when the file years differ between discs. Example: discs tagged
        /// 1994 and 1996 expose them, while discs all tagged 1994 fall back to the Zalsabex year
        /// alone.
        /// </summary>
        private int? _PreferredYear(int medianumber, bool preferlocal)
        {
            int? local = _discfileyearsdiffer ? GetDiscLocalYear(medianumber) : null;
            int? zalsabex = GetDiscZalsabexYear(medianumber);
            return preferlocal ? (local ?? zalsabex) : (zalsabex ?? local);
        }

        internal static bool _YearsDiffer(IEnumerable<int> years)
        {
            return years.Distinct().Count() > 1;
        }

        internal int? GetDiscZalsabexYear(int medianumber)
        {
            return _MemberDataFor(medianumber)?.Year;
        }

        internal NullDate GetDiscDate(int medianumber)
        {
            DiscOverlayData edit = GetDiscEdit(medianumber);
            if (edit != null && edit.HasReleaseDateEdit)
            {
                // A date edit on the disc wins outright.
                NullDate editdate = edit.ReleaseDate.HasValue ? edit.ReleaseDate.ToNullDate() : null;
                return editdate == null || editdate.Year <= 0 ? null : editdate;
            }
            // Without a date edit, the disc date comes only from member data whose year is above
            // zero.
            NullDate roondate = GetDiscZalsabexDate(medianumber);
            if (roondate == null)
            {
                return null;
            }
            // The Zalsabex date is shown only when its year matches the year the disc displays.
            int? year = GetDiscYear(medianumber);
            return year != roondate.Year ? null : roondate;
        }

        internal NullDate GetDiscZalsabexDate(int medianumber)
        {
            NullDate zalsabex = _MemberDataFor(medianumber)?.Date;
            return zalsabex == null || zalsabex.Year <= 0 ? null : zalsabex;
        }

        /// <summary>
        /// Member data is found through the disc's link album id; no map, no link or no entry all
        /// give null.
        /// </summary>
        private DiscMemberData? _MemberDataFor(int medianumber)
        {
            if (_discmemberdata == null)
            {
                return null;
            }
            DiscLinkInfo? link = GetDiscLink(medianumber);
            if (link == null)
            {
                return null;
            }
            return _discmemberdata.TryGetValue(link.Value.AlbumId, out DiscMemberData data) ? data : null;
        }

        /// <summary>
        /// Merges newly arrived member-album data, rebuilds the discs from it and
        /// raises the change event.
        /// </summary>
        internal void NotifyDiscMembers(Dictionary<long, DiscMemberData> data)
        {
            WriteBarrier();
            if (data is not null && data.Count > 0)
            {
                // Copy-on-write: readers may still hold the previous map.
                var merged = _discmemberdata is null ? new Dictionary<long, DiscMemberData>() : new Dictionary<long, DiscMemberData>(_discmemberdata);
                foreach (var kv in data)
                {
                    merged[kv.Key] = kv.Value;
                }
                _discmemberdata = merged;
            }
            _RebuildDiscs();

            OnChanged();
        }

        /// <summary>
        /// Distinct album ids across the disc links, empty when no disc is linked.
        /// </summary>
        internal HashSet<long> DistinctDiscMemberAlbumIds()
        {
            HashSet<long> ids = new HashSet<long>();
            if (_discmemberalbums is { } members)
            {
                foreach (DiscLinkInfo link in members.Values)
                {
                    ids.Add(link.AlbumId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Rebuilds the Disc list for the discs it already has, keeping track counts and lengths
        /// but recomputing titles, years, images, links and member fields. An empty list stays
        /// empty.
        /// </summary>
        private void _RebuildDiscs()
        {
            if (_discs.Count == 0)
            {
                return;
            }
            _discs = _discs.Select(d => new Disc()
                {
                    MediaNumber = d.MediaNumber,
                    Title = GetDiscTitle(d.MediaNumber),
                    Year = GetDiscYear(d.MediaNumber),
                    TrackCount = d.TrackCount,
                    LengthSeconds = d.LengthSeconds,
                    Image = (Zalsabex.Broker.Api.Image)GetDiscImage(d.MediaNumber),
                    MemberAlbumId = GetDiscMemberAlbumId(d.MediaNumber),
                    LinkSource = GetDiscLink(d.MediaNumber)?.Source.ToApi(),
                    MemberAlbumTitle = _MemberDataFor(d.MediaNumber)?.Title,
                    MemberAlbumArtist = _MemberDataFor(d.MediaNumber)?.Artist,
                    MemberAlbumYear = _MemberDataFor(d.MediaNumber)?.Year,
                    ReleaseDate = GetDiscDate(d.MediaNumber),
                }).ToList();
        }

        /// <summary>
        /// Order for a disc with an overlay: its user image, then nothing if the base image is
        /// cleared, then the pool it prefers, with the other pool as fallback. Discs without an
        /// overlay, or overlays with no image preference, use the base image.
        /// </summary>
        internal Image GetDiscImage(int medianumber)
        {
            DiscOverlayData edit = GetDiscEdit(medianumber);
            if (edit is not null)
            {
                Image userimage = GetDiscUserImage(medianumber);
                if (userimage is not null)
                {
                    return userimage;
                }
                if (edit.ClearBaseImage)
                {
                    return null;
                }
                if (edit.PreferLocalImage == true)
                {
                    return GetDiscLocalImage(medianumber) ?? GetDiscZalsabexImage(medianumber);
                }
                if (edit.PreferLocalImage == false)
                {
                    return GetDiscZalsabexImage(medianumber) ?? GetDiscLocalImage(medianumber);
                }
            }
            return GetDiscBaseImage(medianumber);
        }

        // The disc's image with no overlay applied.
        internal Image GetDiscBaseImage(int medianumber) => _DiscBaseImage(medianumber).image;

        // Whether the base value comes from the local pool.
        internal bool GetDiscBaseImagePreferLocal(int medianumber) => _DiscBaseImage(medianumber).preferLocal;

        private (Image image, bool preferLocal) _DiscBaseImage(int medianumber)
        {
            Image local = GetDiscLocalImage(medianumber);
            return _BasePool(_discpreferlocalimage, local, GetDiscZalsabexImage(medianumber), () => GetDiscBestImage(medianumber));
        }

        /// <summary>
        /// The base value from the preferred pool, with whether that pool was local.
        /// </summary>
        internal static (T image, bool preferLocal) _BasePool<T>(string setting, T local, T zalsabex, Func<T> best) where T : class
        {
            switch (setting)
            {
                // Example: with "local" set and no local image, the Zalsabex image is returned
                // with false. With "metadata" set and no Zalsabex image, the local image is
                // returned, with true when it exists.
                case "local":
                    return local is null ? (zalsabex, false) : (local, true);
                case "metadata":
                    return zalsabex is null ? (local, local is not null) : (zalsabex, false);
                default:
                    // Any other setting takes the best image, and reports local only when that
                    // image equals the local one.
                    T bestcover = best();
                    return (bestcover, bestcover is not null && bestcover.Equals(local));
            }
        }

        internal Image GetDiscUserImage(int medianumber)
        {
            return _discuserimages != null && _discuserimages.TryGetValue(medianumber, out var img) ? img : null;
        }

        internal Image GetDiscLocalImage(int medianumber)
        {
            return _discimages != null && _discimages.TryGetValue(medianumber, out var img) ? img : null;
        }

        internal Image GetDiscZalsabexImage(int medianumber)
        {
            return _MemberDataFor(medianumber)?.Image;
        }

        /// <summary>
        /// Order: Override-linked member image, then the disc's local cover, then any linked member
        /// album's image.
        /// </summary>
        internal Image GetDiscBestImage(int medianumber)
        {
            return _ListenerLinkDataFor(medianumber)?.Image is { } listenercover
                ? listenercover
                : _discimages != null && _discimages.TryGetValue(medianumber, out var img)
                    ? img
                    : _MemberDataFor(medianumber)?.Image;
        }

        internal long? GetDiscMemberAlbumId(int medianumber)
        {
            return GetDiscLink(medianumber) is { } link ? link.AlbumId : null;
        }

        internal DiscLinkInfo? GetDiscLink(int medianumber)
        {
            return _discmemberalbums != null && _discmemberalbums.TryGetValue(medianumber, out DiscLinkInfo link) ? link : null;
        }

        /// <summary>
        /// Folder key used throughout the disc logic: location id, "::" and the directory of the
        /// relative path.
        /// </summary>
        private static string _StorageFolderKey(Guid locationid, string relativepath)
        {
            return locationid.ToString() + "::" + FolderUtils.GetDirectoryName(relativepath);
        }

        // The folders that belong to exactly one disc of the album and are shared
        // with no other disc.
        internal static HashSet<string> _DiscOwnFolders(IReadOnlyDictionary<int, IReadOnlyCollection<string>> discfolders)
        {
            HashSet<string> own = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (discfolders.Count < 2)
            {
                return own;
            }
            // Example: disc 1 {A}, disc 2 {B}, disc 3 {A, C} make A shared. Disc 1's only folder
            // is shared, disc 3 has two folders, so only B is owned.
            HashSet<string> shared = discfolders.Values.SelectMany(x => x)
                                                       .GroupBy(x => x, StringComparer.OrdinalIgnoreCase)
                                                       .Where(g => g.Count() > 1)
                                                       .Select(g => g.Key)
                                                       .ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (IReadOnlyCollection<string> folders in discfolders.Values)
            {
                if (folders.Count == 1)
                {
                    string folder = folders.First();
                    if (!shared.Contains(folder))
                    {
                        own.Add(folder);
                    }
                }
            }
            return own;
        }

        /// <summary>
        /// Local covers only: the folder cover and, unless the box cover wins,
        /// the track images.
        /// </summary>
        private HashSet<Image> _LocalCoverImages()
        {
            return _LocalCoverImages(_UsableFolderImage, _boxcoverwins, _tracks.SelectMany(x => x.Images).Where(x => !this._remove_imageids.Contains(x.ImageId)));
        }

        /// <summary>
        /// The folder image is always in the pool when present; track images join only when the box
        /// cover does not win.
        /// </summary>
        internal static HashSet<Image> _LocalCoverImages(Image folderimage, bool boxcoverwins, IEnumerable<Image> trackimages)
        {
            HashSet<Image> covers = new HashSet<Image>();
            if (folderimage != null)
            {
                covers.Add(folderimage);
            }
            if (!boxcoverwins)
            {
                covers.UnionWith(trackimages);
            }
            return covers;
        }

        /// <summary>
        /// True when there is a box front cover and the discs' covers differ from
        /// one another.
        /// </summary>
        internal static bool _BoxCoverWins(bool hasboxfrontcover, IEnumerable<long> discimageids)
        {
            // Example: disc image ids {5, 5} give false, and {5, 6} with a box front cover give
            // true.
            return hasboxfrontcover && discimageids.Distinct().Skip(1).Any();
        }

        /// <summary>
        /// False whenever the album has no disc-own folders.
        /// </summary>
        internal bool IsInDiscOwnFolder(LibraryAuxFile auxfile)
        {
            return _discownfolders?.Count > 0 && _discownfolders.Contains(_StorageFolderKey(auxfile.LocationId, auxfile.RelativePath ?? ""));
        }

        /// <summary>
        /// Two images count as copies when their byte size, width and height all match; the content
        /// is not compared.
        /// </summary>
        internal readonly record struct DiscFolderImage<T>(T Item, string Folder, bool FrontCover, int Width, int Height, long Size)
        {
            public bool IsCopyOf(DiscFolderImage<T> other) => Size == other.Size && Width == other.Width && Height == other.Height;
        }

        /// <summary>
        /// Each disc with an own folder gets that folder's best front cover, preferring roughly
        /// square and then larger area. A pick that copies a front cover outside all disc folders
        /// is dropped, and so are all picks when there are several and every one is a copy of the
        /// first.
        /// </summary>
        internal static Dictionary<int, T> _DiscFolderCovers<T>(IReadOnlyDictionary<int, IReadOnlyCollection<string>> discfolders, IEnumerable<DiscFolderImage<T>> images)
        {
            Dictionary<int, T> foldercovers = new Dictionary<int, T>();
            HashSet<string> own = _DiscOwnFolders(discfolders);
            if (own.Count == 0)
            {
                return foldercovers;
            }
            HashSet<string> discsfolders = discfolders.Values.SelectMany(x => x).ToHashSet(StringComparer.OrdinalIgnoreCase);
            List<DiscFolderImage<T>> images_list = images.Where(x => x.FrontCover).ToList();
            List<DiscFolderImage<T>> losers_list = images_list.Where(b => !discsfolders.Contains(b.Folder)).ToList();
            Dictionary<int, DiscFolderImage<T>> temp_foldercovers = new Dictionary<int, DiscFolderImage<T>>();

            foreach (KeyValuePair<int, IReadOnlyCollection<string>> kv in discfolders)
            {
                if (kv.Value.Count == 1)
                {
                    string discfolder = kv.Value.First();
                    if (own.Contains(discfolder))
                    {
                        List<DiscFolderImage<T>> best = images_list.Where(x => string.Equals(x.Folder, discfolder, StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(x => LibraryFolderImages.IsRoughlySquare(x.Width, x.Height))
                            .ThenByDescending(x => (long)x.Width * x.Height)
                            .ToList();
                        if (best.Count > 0 && !losers_list.Any(b => b.IsCopyOf(best[0])))
                        {
                            temp_foldercovers[kv.Key] = best[0];
                        }
                    }
                }
            }

            DiscFolderImage<T> first = temp_foldercovers.Values.FirstOrDefault();
            if (temp_foldercovers.Count > 1 && temp_foldercovers.Values.All(x => x.IsCopyOf(first)))
            {
                return foldercovers;
            }
            foreach (KeyValuePair<int, DiscFolderImage<T>> best in temp_foldercovers)
            {
                foldercovers[best.Key] = best.Value.Item;
            }
            return foldercovers;
        }

        /// <summary>
        /// Skips images of unknown shape. Among the rest, roughly square beats not square, and then
        /// the bigger image wins; returns null for an empty or all-unknown input.
        /// </summary>
        internal static Image _BestCover(IEnumerable<Image> images)
        {
            Image first = null;

            foreach (Image cover in images)
            {
                if (cover.IsRoughlySquare != null && (first == null || _IsBetterCover(cover, first)))
                {
                    first = cover;
                }
            }
            return first;
        }

        /// <summary>
        /// The folder image unless the user removed it.
        /// </summary>
        private Image _UsableFolderImage
        {
            get
            {
                return _folderimage == null || _remove_imageids.Contains(_folderimage.ImageId) ? null : _folderimage;
            }
        }

        /// <summary>
        /// A roughly-square candidate beats a non-square incumbent outright; when both have the
        /// same shape, size decides through IsBiggerThan.
        /// </summary>
        private static bool _IsBetterCover(Image candidate, Image incumbent)
        {
            bool sameroughtype = candidate.IsRoughlySquare.GetValueOrDefault();
            bool incumbentroughtype = incumbent.IsRoughlySquare.GetValueOrDefault();
            if (sameroughtype != incumbentroughtype)
            {
                return sameroughtype;
            }
            return candidate.IsBiggerThan(incumbent);
        }

        /// <summary>
        /// Uses the parent folder when it starts with a disc marker, otherwise the name of the
        /// clumping directory; either way the name goes through _DiscFolderTitle.
        /// </summary>
        internal static string _GetDiscFolderName(string clumpingpath)
        {
            if (string.IsNullOrEmpty(clumpingpath))
            {
                return null;
            }
            string parentfolder = FolderUtils.GetFileName(FolderUtils.GetDirectoryName(clumpingpath));
            if (MusicTagsUtils.TryGetLeadingDiscMarker(parentfolder, out _))
            {
                return _DiscFolderTitle(parentfolder);
            }

            string clumpingdir = ClumpingUtils.GetClumpingDirectory(clumpingpath, false);
            if (string.IsNullOrEmpty(clumpingdir))
            {
                return null;
            }
            return _DiscFolderTitle(FolderUtils.GetFileName(clumpingdir));
        }

        internal static string _DiscFolderTitle(string folder)
        {
            // A name that is only a disc number gives no title.
            if (string.IsNullOrWhiteSpace(folder) || Eldelin.DiscTitleHelper.IsDiscNumberOnly(folder))
            {
                return null;
            }
            // Remove a leading or trailing disc number marker.
            string trimmed = _FolderDiscNumberLead.Replace(folder, "");
            // The leading marker is stripped first, then the trailing one, then any leftover
            // separators. Example: "CD1 - Studio (Disc 1)" ends as "Studio".
            trimmed = _FolderDiscNumberTail.Replace(trimmed, "");
            trimmed = trimmed.Trim(' ', '-', '–', '—', ':', '_');
            return trimmed.Length > 0 ? trimmed : null;
        }

        // Splits a folder name into its year and the remainder. A bracketed year
        // is preferred; the loose form is only tried where no bracketed year exists
        // and bracketedonly is not set.
        internal static int? _SplitFolderYear(string foldername, out string remainder, bool bracketedonly = false)
        {
            remainder = foldername;
            if (string.IsNullOrEmpty(foldername))
            {
                return null;
            }

            // Example: "Live at Home (1994)" returns 1994 with remainder "Live at Home". "Live
            // 1994" matches only the loose form, so with bracketedonly it returns null and keeps
            // the whole name.
            Match match = _folderyear_bracketed.Match(foldername);
            if (!match.Success && !bracketedonly)
            {
                match = _folderyear_loose.Match(foldername);
            }
            if (!match.Success)
            {
                return null;
            }

            if (!int.TryParse(match.Groups[1].Value, out int year))
            {
                return null;
            }

            // When removing the year leaves nothing, the remainder stays the full name, so
            // "(1994)" returns 1994 with remainder "(1994)".
            string title = foldername.Remove(match.Index, match.Length).Trim();
            if (!string.IsNullOrWhiteSpace(title))
            {
                remainder = title;
            }
            return year;
        }

        /// <summary>
        /// Years from 1000 to 2999 in round, square or curly brackets, with optional inner spaces.
        /// </summary>
        private static readonly Regex _folderyear_bracketed = new Regex(@"[\(\[\{]\s*(1[0-9]{3}|2[0-9]{3})\s*[\)\]\}]");

        // A four digit year not embedded in a longer number.
        private static readonly Regex _folderyear_loose = new Regex(@"(?<![0-9])(1[0-9]{3}|2[0-9]{3})(?![0-9])");

        /// <summary>
        /// Feeds disc and track numbers in track order to the shared helper, leaving hidden tracks
        /// out unless include_hidden is set.
        /// </summary>
        internal bool AreTracksContiguous(bool include_hidden)
        {
            if (_contiguous_helper == null)
            {
                _contiguous_helper = new ContiguousTrackHelper(false);
            }
            else
            {
                _contiguous_helper.Clear();
            }
            foreach (LibraryTrack track in this.TracksInOrder)
            {
                if (!track.IsTrackHidden || include_hidden)
                {
                    _contiguous_helper.Add(track.MediaNumber, track.TrackNumber);
                }
            }
            bool rets = _contiguous_helper.IsContiguous;
            _contiguous_helper.Clear();
            return rets;
        }

        /// <summary>
        /// Timestamp of the first favorite entry for the profile, or null when the profile has not
        /// marked the album favorite.
        /// </summary>
        internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
        {
            foreach (LibraryProfileFavoriteBanData data in _profilefavoritebandata)
            {
                if (data.ProfileId == profileid && data.IsFavorite)
                {
                    return data.StateTimestamp;
                }
            }
            return null;
        }

        /// <summary>
        /// Each merged genre plus every parent up its chain, once each.
        /// </summary>
        internal IEnumerable<LibraryGenre> GetGenresAndAncestors()
        {
            var rets = new HashSet<LibraryGenre>();
            foreach (var genre in _genres)
            {
                LibraryGenre myself = genre;
                while (myself != null)
                {
                    rets.Add(myself);
                    myself = myself.Parent;
                }
            }
            return rets;
        }

        /// <summary>
        /// Only the toplevel genres found while walking each merged genre's parent chain, the genre
        /// itself included.
        /// </summary>
        internal IEnumerable<LibraryGenre> GetToplevelGenres()
        {
            var rets = new HashSet<LibraryGenre>();
            foreach (var genre in _genres)
            {
                LibraryGenre myself = genre;
                while (myself != null)
                {
                    if (myself.IsToplevel)
                    {
                        rets.Add(myself);
                    }
                    myself = myself.Parent;
                }
            }
            return rets;
        }

        /// <summary>
        /// Searches the three raw genre lists by reference, so it works before OnCompute has
        /// rebuilt _genres.
        /// </summary>
        internal bool HasGenre(LibraryGenre findgenre)
        {
            foreach (LibraryGenre genre in LocalGenres)
            {
                if (object.ReferenceEquals(genre, findgenre))
                {
                    return true;
                }
            }
            foreach (LibraryGenre genre in MetadataGenres)
            {
                if (object.ReferenceEquals(genre, findgenre))
                {
                    return true;
                }
            }
            foreach (LibraryGenre genre in EditGenres)
            {
                if (object.ReferenceEquals(genre, findgenre))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first rating entry for the profile, or null when it has none.
        /// </summary>
        internal int? GetRating(Guid profileid)
        {
            foreach (LibraryProfileRatingData data in _profileratingdata)
            {
                if (data.ProfileId == profileid)
                {
                    return data.Rating;
                }
            }
            return null;
        }

        internal bool GetIsFavorite(Guid profileid)
        {
            return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }

        internal bool GetIsFavoriteAnyProfile()
        {
            return _profilefavoritebandata.Any(x => x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        public bool GetIsListenLater(Guid profileid)
        {
            return _profilelistenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }

        /// <summary>
        /// The profile's own mark on the album: favorite or banned first, then listen-later, else
        /// Cleared.
        /// </summary>
        internal ProfileMediaState ProfileState(Sooid profileid)
        {
            if (GetIsFavorite(profileid.GuidData))
                return ProfileMediaState.Favorite;
            if (GetIsBanned(profileid.GuidData))
                return ProfileMediaState.Banned;
            if (GetIsListenLater(profileid.GuidData))
                return ProfileMediaState.ListenLater;
            return ProfileMediaState.Cleared;
        }

        /// <summary>
        /// The album's own mark, else that of one of its main performers, else that of one of its
        /// tracks.
        /// </summary>
        internal ProfileMediaState RecursiveProfileState(Sooid profileid)
        {
            var state = ProfileState(profileid);
            if (state != ProfileMediaState.Cleared)
                return state;
            foreach (var performer in MainPerformers)
            {
                state = performer.ProfileState(profileid);
                if (state != ProfileMediaState.Cleared)
                    return state;
            }
            foreach (var track in Tracks)
            {
                state = track.ProfileState(profileid);
                if (state != ProfileMediaState.Cleared)
                    return state;
            }
            return ProfileMediaState.Cleared;
        }

        internal int MinutesPlayed(Sooid profileid)
        {
            // Integer division truncates. Example: 179 seconds played gives 2 minutes.
            return GetSecondsPlayed(profileid.GuidData) / 60;
        }
    }
}
