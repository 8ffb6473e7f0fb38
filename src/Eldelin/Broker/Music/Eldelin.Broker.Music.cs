/*
 * Keeps an in-memory registry of a music library's tags, keyed by tag id and mirrored in the
 * library database. Tags come from the database on Load, from user create/edit/delete calls, from
 * storage-backend file events, and from queued per-album and per-track "user tag" operations that
 * are applied in a batch when EndMutation runs. Every change follows the same path: build or
 * change a MusicDb.Tag record, write it with PutTag, reload the LibraryTag from the record, then
 * tell the query manager what was added, updated or removed. Deleted tags stay in the registry,
 * marked IsDeleted, and are filtered out wherever live tags are needed.
 */
namespace Eldelin.Broker.Music {
    using Base;
    using Zalsabex.Analytics;
    using Eldelin.Broker.Api;
    using Eldelin.Storage;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Owns the tag dictionary and the pending user-tag queue for one Library; its methods are
    /// expected to be called between the library's mutation boundaries, with EndMutation closing
    /// each batch.
    /// </summary>
    public class LibraryTagManager
    {

        /// <summary>
        /// Builds a new list from the dictionary on each read, so callers get a snapshot that
        /// includes tags marked as deleted.
        /// </summary>
        public IList<LibraryTag> Tags { get { return _tags.Values.ToList(); } }
        /// <summary>
        /// Returns the shared list itself, not a copy; it holds only non-deleted tags in sorted
        /// order and changes only when EndMutation rebuilds it.
        /// </summary>
        public DataList<TagLite> TagLites { get { return _all_tag_lites; } }

        internal readonly Library _library;

        /// <summary>
        /// Hooks profile deletion only when an account is present at construction time; an account
        /// that appears later gets no handler.
        /// </summary>
        public LibraryTagManager(State state, Library library)
        {
            _state = state;
            _library = library;
            if (_state.Accounts.Account != null)
            {
                // When a profile is deleted, each tag owned by it loses its profile, and its
                // details are re-sent for every remaining profile so per-profile views refresh.
                _state.Accounts.Account.ProfileDeleted += (a, p) => {
                    foreach (var tag in _tags.Values)
                    {
                        if (tag.Profile == p)
                        {
                            tag.ClearProfile();
                            foreach (var profile in _state.Accounts.Account.Profiles)
                                _library.QueryManager.NotifyUpdated(tag.GetDetails(_library, profile));
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Looks only in this manager's own dictionary, which also holds tags marked as deleted.
        /// </summary>
        public bool TryGetValue(Sooid tagid, out LibraryTag tag)
        {
            return _tags.TryGetValue(tagid, out tag);
        }

        /// <summary>
        /// Unlike TryGetValue, resolves the id through the library rather than the local
        /// dictionary, and reports success when that returns a non-null tag.
        /// </summary>
        internal bool TryGetTag(Sooid tagid, out LibraryTag tag)
        {
            return (tag = _library.GetTag(tagid)) != null;
        }


        /// <summary>
        /// Rebuilds the registry from the database and sets _didload, which lets EndMutation start
        /// flushing queued user-tag operations.
        /// </summary>
        public void Load()
        {
            _didload = true;
            _tags.Clear();
            foreach (var tag in _library.Database.LoadAllTags())
            {
                // Only records typed Explicit or Smart become tags; records of any other type are
                // skipped. The Explicit test reads a null type as the enum's default value.
                if (tag.Type.GetValueOrDefault() == MusicDb.TagType.Explicit)
                    _Load(new LibraryExplicitTag(this, _library.Env, tag));
                if(tag.Type == MusicDb.TagType.Smart)
                    _Load(new LibrarySmartTag(this, _library.Env, tag));
            }
            // Applies any user-tag operations that were queued before the first load, now that
            // existing tags can be matched by name.
            EndMutation_UserTagOps();
        }

        /// <summary>
        /// Registers one tag: a second tag with the same id throws, so callers must not load an id
        /// twice. The tag is retained in the library environment before it is stored and announced.
        /// </summary>
        private void _Load(LibraryTag tag)
        {
            if (_tags.ContainsKey(tag.TagId))
                throw new InvalidOperationException();
            _library.Env.Retain(tag);
            _tags[tag.TagId] = tag;
            NotifyAdded(tag);
        }

        /// <summary>
        /// Lists, for one storage backend, the files its tags are mirrored from, so the caller can
        /// compare them with the backend's current files. Tags without a file key are skipped, and
        /// missing times are reported as default DateTime values.
        /// </summary>
        internal IEnumerable<ExistingMediaFile> GetExistingFiles(Guid storagebackendid)
        {
            foreach (var tag in _tags.Values)
            {
                if (tag.StorageBackendId == storagebackendid)
                {
                    if (tag.FileKey.HasValue)
                        yield return new ExistingMediaFile(tag.FileKey.Value, tag.CreationTime.GetValueOrDefault(),
                                                           tag.ModificationTime.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Returns false when no tag here is bound to this backend and file key; otherwise the
        /// matching tag goes through the normal delete path with a callback that does nothing.
        /// </summary>
        internal bool NotifyStorageBackendTagDeleted(IStorageBackend backend, Sooid filekey)
        {
            var tag = _tags.Values.FirstOrDefault(x => x.StorageBackendId == backend.UniqueId && filekey == x.FileKey);
            if (tag == null)
                return false;

            Delete(new List<TagBase> { tag }, _ => {} );
            return true;
        }

        /// <summary>
        /// The true result only means a matching tag exists: the refresh runs inside the
        /// GetMediaFiles callback, which may run later, and if no file comes back it only logs a
        /// warning.
        /// </summary>
        internal bool NotifyStorageBackendTagModified(IStorageBackend backend, MediaFileModification mod)
        {
            var tag = _tags.Values.FirstOrDefault(x => x.StorageBackendId == backend.UniqueId && mod.Key == x.FileKey);
            if (tag == null)
                return false;

            backend.GetMediaFiles(new [] { mod.Key }, files =>
            {
                var file = files.FirstOrDefault();
                if (file != null)
                    CreateOrUpdateStorageBackendTag(backend, file);
                else
                    Debug.WriteWarning("[tag] failed to sync tag with " + backend.Type + " storage backend. GetMediaFile returned null");
            });
            return true;
        }

        internal void NotifyStorageBackendTagAdded(IStorageBackend backend, MediaFile file)
        {
            CreateOrUpdateStorageBackendTag(backend, file);
        }

        /// <summary>
        /// Mirrors one backend file into an explicit tag, matched by backend id plus file key. Only
        /// files whose "tagtype" entry is "iTunes" are accepted; any other value throws before
        /// anything is written.
        /// </summary>
        private void CreateOrUpdateStorageBackendTag(IStorageBackend backend, MediaFile file)
        {
            var tag = _tags.Values.FirstOrDefault(x => x.StorageBackendId == backend.UniqueId && file.Key == x.FileKey);
            MusicDb.TagSubtype subtype;
            if (file.Tags.First("tagtype") == "iTunes")
                subtype = MusicDb.TagSubtype.iTunes;
            else
                throw new InvalidOperationException("you need to map tagtype into a MusicDb.TagSubtype value");

            var tagname = file.Tags.First("tagname");
            var timestamp = TimestampUtil.Get();
            MusicDb.Tag mtag;
            var is_new = false;
            if (tag == null)
            {
                // A new mirrored tag has no profile and stays hidden while empty, unlike tags
                // created through Create.
                mtag = new MusicDb.Tag
                {
                    TagId = new Sooid(53, Guid.NewGuid()),
                    BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
                    CreateTimestamp = timestamp,
                    Name = tagname,
                    Type = MusicDb.TagType.Explicit,
                    Subtype = subtype,
                    StorageBackendId = backend.UniqueId,
                    FileKey = file.Key,
                    IsShowWhenEmpty = false,
                };
                is_new = true;
            }
            else
                if (!_library.Database.TryGetValue(tag.TagId, out mtag))
                    Debug.WriteWarning("missing expected tag " + tag.TagId.ToString());

            // Captured before IsDeleted is cleared, so a tag revived by a re-added file is
            // announced as added rather than updated.
            var was_deleted = mtag.IsDeleted.GetValueOrDefault();
            mtag.IsDeleted = false;
            mtag.Timestamp = timestamp;
            mtag.CreationTime = file.CreationTime;
            mtag.ModificationTime = file.ModificationTime;
            // "tagtracks" holds one encoded id per line; empty lines are dropped, so "a\n\nb\n"
            // gives two ids. The query is lazy and decodes only when the loop below walks it.
            IEnumerable<Sooid> ids = file.Tags.First("tagtracks").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => { return Sooid.Decode(x); });

            // The file is the source of truth: every existing item is discarded and rebuilt from
            // the track list, so tracks missing from the file leave the tag.
            mtag.Items.Clear();
            foreach (var id in ids)
            {
                var mitem = new MusicDb.TagItem
                {
                    Type = MusicDb.TagItemType.LibraryTrack,
                    Timestamp = timestamp,
                    StorageBackendId = backend.UniqueId,
                    TinyFileKey = TinySooid.Get(id),
                    FileKey = id,
                };
                mtag.Items.Add(mitem);
            }

            _library.Database.PutTag(mtag);

            // A new tag is built and registered from the saved record; an existing one is reloaded
            // in place from it.
            if (is_new)
            {
                tag = new LibraryExplicitTag(this, _library.Env, mtag);
                _Load(tag);
                NotifyAdded(tag);
            } else {
                tag.Load(_library.Env, mtag, null);
                if (was_deleted)
                    NotifyAdded(tag);
                else
                    NotifyUpdated(tag);
            }
        }

        /// <summary>
        /// Announces the tag itself, then its details for each profile of the current account.
        /// </summary>
        public void NotifyAdded(LibraryTag tag)
        {
            _library.QueryManager.NotifyAdded(tag);
            foreach (var profile in _state.Accounts.Account.Profiles)
                _library.QueryManager.NotifyUpdated(tag.GetDetails(_library, profile));
        }

        /// <summary>
        /// Sends a removal for the tag and for each details object it currently holds.
        /// </summary>
        public void NotifyRemoved(LibraryTag tag)
        {
            _library.QueryManager.NotifyRemoved(tag);
            foreach (var details in tag.DetailsObjects)
                _library.QueryManager.NotifyRemoved(details);
        }

        /// <summary>
        /// Sends an update for the tag and for each details object it currently holds.
        /// </summary>
        public void NotifyUpdated(LibraryTag tag)
        {
            _library.QueryManager.NotifyUpdated(tag);
            foreach (var details in tag.DetailsObjects)
                _library.QueryManager.NotifyUpdated(details);
        }

        /// <summary>
        /// Closes a mutation batch. When the library changed, it compacts each tag's weak
        /// references and rebuilds the sorted lite list; user-tag operations are applied after
        /// that, and only once Load has run.
        /// </summary>
        public void EndMutation(bool did_mutate_library)
        {
            if (did_mutate_library)
            {
                foreach (var tag in _tags.Values)
                    tag.CompactWeakRefs();

                // Deleted tags are left out and the rest are sorted by the tags' own ordering
                // before being cast to TagLite.
                var all = _tags.Values.Where(x => !x.IsDeleted).OrderBy(x => x).Select(x => (TagLite)x).ToList();
                // The shared list is replaced only when its contents differ, so an unchanged set
                // of tags leaves it untouched.
                if (!all.SequenceEqual(_all_tag_lites))
                    _all_tag_lites.Replace(all);
            }

            if (_didload)
                EndMutation_UserTagOps();
        }

        /// <summary>
        /// Only leading and trailing whitespace is removed; inner spacing and case are kept.
        /// </summary>
        private string NormalizeName(string name)
        {
            return name.Trim();
        }

        /// <summary>
        /// Two names clash when they match after lower-casing, both tags are live and they share
        /// the same profile; a null profile matches only tags that also have no profile. The first
        /// match found is returned.
        /// </summary>
        private bool IsDuplicateName(Profile profile, string name, out LibraryTag duplicated)
        {
            foreach (var tag in _tags.Values)
            {
                if (!tag.IsDeleted && tag.Profile == profile && tag.Name.ToLower() == name.ToLower())
                {
                    duplicated = tag;
                    return true;
                }
            }
            duplicated = null;
            return false;
        }

        /// <summary>
        /// Only this library's own Image type carries a stored id; any other non-null image is
        /// logged and treated as no image, and null gives null.
        /// </summary>
        private long? GetImageId(Api.Image image)
        {
            long? id = null;
            if (image is Image)
                id = ((Image)image).ImageId;
            else if (image != null)
                Debug.WriteWarning("[library/tags] got invalid userimage {0} while creating or editing tag", image);
            return id;
        }

        /// <summary>
        /// Creates an explicit tag, or a smart tag when criteria are given. A null name is
        /// rejected, and a name clash returns a result carrying DuplicatedTag instead of NewTag,
        /// with nothing written.
        /// </summary>
        public Result<CreateTagResult> Create(CreateTagParameters ps)
        {
            if (ps.Name == null)
                return Status.InvalidArgument;

            // The trimmed name is used for both the clash check and the stored name, so "  Rock "
            // clashes with an existing "rock" in the same profile.
            var name = NormalizeName(ps.Name);

            LibraryTag duplicate;
            if (!ps.AllowDuplicateName && IsDuplicateName(ps.Profile, name, out duplicate))
                return new CreateTagResult { DuplicatedTag = duplicate };

            var timestamp = TimestampUtil.Get();

            var is_smart = ps.Criteria != null;
            // A caller-supplied TagId is used as given; otherwise a new id is generated. Tags
            // created here are shown even when empty.
            var mtag = new MusicDb.Tag
            {
                TagId = ps.TagId ?? new Sooid(53, Guid.NewGuid()),
                BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
                ProfileId = ps.Profile?.ProfileId,
                Timestamp = timestamp,
                CreateTimestamp = timestamp,
                IsDeleted = false,
                Name = name,
                ImageId = GetImageId(ps.Image),
                Description = ps.Description,
                Type = is_smart ? MusicDb.TagType.Smart : MusicDb.TagType.Explicit,
                IsShowWhenEmpty = true,
            };
            // Criteria kinds are tried in a fixed order (album, track, work, composer, performer)
            // and the first non-null one decides the smart type and its serialized form.
            if (is_smart)
            {
                if (ps.Criteria.AlbumCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Album;
                    mtag.SmartCriteria = AlbumQueryCriteriaSerializer.Serialize(_library, ps.Criteria.AlbumCriteria);
                }
                else if (ps.Criteria.TrackCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Track;
                    mtag.SmartCriteria = TrackQueryCriteriaSerializer.Serialize(_library, ps.Criteria.TrackCriteria);
                }
                else if (ps.Criteria.WorkCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Work;
                    mtag.SmartCriteria = WorkQueryCriteriaSerializer.Serialize(_library, ps.Criteria.WorkCriteria);
                }
                else if (ps.Criteria.ComposerCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Performer;
                    mtag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize(_library, ps.Criteria.ComposerCriteria);
                }
                else if (ps.Criteria.PerformerCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Performer;
                    mtag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize(_library, ps.Criteria.PerformerCriteria);
                }
                else
                    return new Result<CreateTagResult>(Status.InvalidArgument, "No criteria provided while creating smart tag");
            }

            // Persisted before the in-memory tag exists, so the LibraryTag below is built from the
            // stored record.
            _library.Database.PutTag(mtag);

            // The event carries the name as passed in, before trimming, and a null profile id when
            // the tag has no profile.
            EventManager.Instance.Report(new Event {
                Type = "core.library.tag.created",
                Properties =
                {
                    { "tag_name", ps.Name },
                    { "tag_type", is_smart ? "smart" : "explicit" },
                    { "profile_id", ps.Profile == null ? null : ps.Profile.ProfileId.GuidData.ToString() } }
            });

            LibraryTag tag;
            if (is_smart)
                tag = new LibrarySmartTag(this, _library.Env, mtag);
            else
                tag = new LibraryExplicitTag(this, _library.Env, mtag);
            _Load(tag);

            NotifyAdded(tag);

            return new CreateTagResult { NewTag = tag };
        }

        /// <summary>
        /// Deletion marks the stored record as deleted instead of removing it, and the LibraryTag
        /// stays in the dictionary. Ids the library cannot resolve are skipped.
        /// </summary>
        private void _Delete(IList<TagBase> tags)
        {
            foreach (var td in tags)
            {
                var tag = _library.GetTag(td);
                if (tag == null)
                    continue;

                // Before a tag goes away, every explicit tag that includes it is edited to drop
                // the reference, which runs a full Edit and its database write for each one.
                foreach (var other in _tags.Values)
                {
                    var esave = other as LibraryExplicitTag;
                    if (esave != null)
                    {
                        if (esave.IncludesTag(tag))
                            Edit(other, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters { RemoveTags = { td } } });
                    }
                }

                MusicDb.Tag mtag;
                // When the stored record is missing, the tag is left as is (not marked, not
                // announced) and the loop moves on.
                if (!_library.Database.TryGetValue(td.TagId, out mtag))
                {
                    Debug.WriteWarning("[library/tag] missing tag data {0} ({1}) during delete", td.TagId, tag.Name);
                    continue;
                }

                // Items are cleared so the deleted record no longer lists its contents, and the
                // timestamp marks when the deletion happened.
                mtag.IsDeleted = true;
                mtag.Items.Clear();
                mtag.Timestamp = TimestampUtil.Get();

                _library.Database.PutTag(mtag);

                // Reloading from the deleted record updates the in-memory tag before removal
                // listeners are notified.
                tag.Load(_library.Env, mtag, null);
                NotifyRemoved(tag);
            }
        }

        /// <summary>
        /// Always reports Success, and does so synchronously after all deletions have run,
        /// including tags that were skipped.
        /// </summary>
        public void Delete(IList<TagBase> tags, ResultCallback cb_result)
        {
            _Delete(tags);
            cb_result(Status.Success);
        }

        /// <summary>
        /// Applies a partial edit: each field takes the parameter when given and otherwise keeps
        /// the current value. The result is NotFound when the tag or its stored record is missing,
        /// and an empty EditTagResult on success.
        /// </summary>
        public Result<EditTagResult> Edit(TagBase tag, EditTagParameters ps)
        {
            var ntag = _library.GetTag(tag);
            if (ntag == null)
                return Status.NotFound;

            var name = ps.Name ?? ntag.Name;
            // The clear flag is applied first and an explicit profile second, so passing both
            // ClearProfile and a Profile ends with that Profile.
            var profile = ntag.Profile;
            if (ps.ClearProfile) profile = null;
            if (ps.Profile != null) profile = ps.Profile;

            var conflicts_on_name = ps.Name != null;
            // The name clash check runs only when the name or profile changes, and a clash with
            // the tag itself does not count.
            if (((ps.Profile != null || ps.ClearProfile) || conflicts_on_name) && !ps.AllowDuplicateName && !ps.AllowDuplicateName)
            {
                LibraryTag duplicate;
                if (IsDuplicateName(profile, name, out duplicate) && duplicate != ntag)
                    return new EditTagResult { DuplicatedTag = duplicate };
            }

            // As with the profile, an explicit description wins over ClearDescription.
            var desc = ntag.Description;
            if (ps.ClearDescription) desc = null;
            if (ps.Description != null) desc = ps.Description;

            // The starting image id comes from the tag's current user image, which is then
            // overridden by ClearImage and finally by a supplied Image.
            var image_id = GetImageId(ntag.UserImage);
            if (ps.ClearImage) image_id = null;
            if (ps.Image != null) image_id = GetImageId(ps.Image);

            MusicDb.Tag mtag;
            if (!_library.Database.TryGetValue(tag.TagId, out mtag))
            {
                Debug.WriteWarning("[library/tag] missing tag data {0} ({1}) during delete", tag.TagId, ntag.Name);
                return Status.NotFound;
            }

            var user_items = mtag.Items.Where(x => x.IsUserTagItem.GetValueOrDefault()).ToList();
            if (conflicts_on_name && user_items.Count > 0)
            {
                // if we're renaming a tag that has 'usertagged' items, we need to create a new user tag named mtag.Name (not 'name').
                var newtag = GetOrCreateUserTag(mtag.Name, false, mtag.TagId);

                MusicDb.Tag newmtag;
                if (_library.Database.TryGetValue(newtag.TagId, out newmtag))
                {
                    foreach (var item in user_items)
                        newmtag.Items.Add(item);
                    _library.Database.PutTag(newmtag);
                    newtag.Load(_library.Env, newmtag, null);
                    newtag.OnCompute(_library.Env);
                    NotifyUpdated(newtag);

                    // The user items are stripped from the renamed tag only when the other tag's
                    // record was found and received them; otherwise they stay here.
                    mtag.Items = mtag.Items.Where(x => !x.IsUserTagItem.GetValueOrDefault()).ToList();
                }
            }

            var timestamp = TimestampUtil.Get();

            mtag.Timestamp = timestamp;

            // Name, profile, description and image are set on the in-memory record before the type
            // checks below; an early return there skips PutTag, so nothing is persisted.
            mtag.Name = name;
            mtag.ProfileId = profile?.ProfileId;
            mtag.Description = desc;
            mtag.ImageId = image_id;
            // Any edit makes the tag visible even when empty, including tags that were created
            // hidden.
            mtag.IsShowWhenEmpty = true;

			var eps = ps.EditExplicitTag;
            var esp = ps.EditSmartTag;

            if (eps != null && !ntag.IsExplicit)
                return new Result<EditTagResult>(Status.InvalidArgument, "Tried to edit explicit tag properties on a non-explicit tag");

            if (esp != null && !ntag.IsSmart)
                return new Result<EditTagResult>(Status.InvalidArgument, "Tried to edit smart tag properties on a non-smart tag");

            // Smart criteria follow the same order as in Create; the first non-null criteria kind
            // replaces both the smart type and the stored criteria.
            if (esp != null && esp.Criteria != null)
            {
                if (esp.Criteria.AlbumCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Album;
                    mtag.SmartCriteria = AlbumQueryCriteriaSerializer.Serialize(_library, esp.Criteria.AlbumCriteria);
                }
                else if (esp.Criteria.TrackCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Track;
                    mtag.SmartCriteria = TrackQueryCriteriaSerializer.Serialize(_library, esp.Criteria.TrackCriteria);
                }
                else if (esp.Criteria.WorkCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Work;
                    mtag.SmartCriteria = WorkQueryCriteriaSerializer.Serialize(_library, esp.Criteria.WorkCriteria);
                }
                else if (esp.Criteria.ComposerCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Performer;
                    mtag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize(_library, esp.Criteria.ComposerCriteria);
                }
                else if (esp.Criteria.PerformerCriteria != null)
                {
                    mtag.SmartType = MusicDb.SmartTagType.Performer;
                    mtag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize(_library, esp.Criteria.PerformerCriteria);
                }
                else
                    return new Result<EditTagResult>(Status.InvalidArgument, "No criteria provided while editing smart tag criteria");
            }

            // Within each item kind, the clear step runs first, then additions, then removals, so
            // a clear plus an add in one request leaves only the added items.
            if (eps != null)
            {
                if (eps.ClearAlbums)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.LibraryAlbum);

                foreach (var item in eps.AddAlbums)
                {
                    var album = _library.GetAlbumById(item.AlbumId);
                    if (album == null)
                    {
                        Debug.WriteWarning("[library/tag] album {0} ({1}) not found in library", item.AlbumId, TinySooid.Get(item.AlbumId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryAlbum,
                        Timestamp = timestamp,
                        TinyItemId = album.AlbumId,
                        ItemId = TinySooid.Get(album.AlbumId),
                    };
                    // Additions are checked against the library first; unknown albums, tracks,
                    // performers, composers, works, tags and playlists are logged and skipped,
                    // while genres are not checked.
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                // Removals are not checked against the library, so an id that no longer resolves
                // can still be removed from the tag.
                foreach (var item in eps.RemoveAlbums)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryAlbum,
                        Timestamp = timestamp,
                        TinyItemId = item.AlbumId,
                        ItemId = TinySooid.Get(item.AlbumId),
                        IsDeleted = true,
                    };
                    // A removal replaces a matching item with this deleted copy, leaving a marked
                    // entry rather than dropping the item from the list.
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }

                if (eps.ClearTracks)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.LibraryTrack);

                foreach (var item in eps.AddTracks)
                {
                    var track = _library.GetTrackById(item.TrackId);
                    if (track == null)
                    {
                        Debug.WriteWarning("[library/tag] track {0} ({1}) not found in library", item.TrackId, TinySooid.Get(item.TrackId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryTrack,
                        Timestamp = timestamp,
                        TinyItemId = track.TrackId,
                        ItemId = TinySooid.Get(track.TrackId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                foreach (var item in eps.RemoveTracks)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryTrack,
                        Timestamp = timestamp,
                        TinyItemId = item.TrackId,
                        ItemId = TinySooid.Get(item.TrackId),
                        IsDeleted = true,
                    };
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }

                if (eps.ClearPerformers)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.LibraryPerformer);

                foreach (var item in eps.AddPerformers)
                {
                    var performer = _library.GetPerformerById(item.PerformerId);
                    if (performer == null)
                    {
                        Debug.WriteWarning("[library/tag] performer {0} ({1}) not found in library", item.PerformerId, TinySooid.Get(item.PerformerId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryPerformer,
                        Timestamp = timestamp,
                        TinyItemId = performer.PerformerId,
                        ItemId = TinySooid.Get(performer.PerformerId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }

                // A performer can stand for several source ids, and items may have been stored
                // under any of them. For performer 7 with source ids {3, 5}, removal markers are
                // built for 3, 5 and 7; the set removes duplicates when the id is also one of its
                // own source ids.
                foreach (var item in eps.RemovePerformers)
                {
                    var tinyids = new HashSet<long> { item.PerformerId };
                    var performer = _library.GetPerformerById(item.PerformerId, include_source_ids: true);
                    if (performer != null)
                        tinyids.AddAll(performer.SourceIds);

                    foreach (var tinyid in tinyids)
                    {
                        var mitem = new MusicDb.TagItem
                        {
                            Type = MusicDb.TagItemType.LibraryPerformer,
                            Timestamp = timestamp,
                            TinyItemId = tinyid,
                            ItemId = TinySooid.Get(tinyid),
                            IsDeleted = true,
                        };
                        _ItemOp(mtag.Items, mitem, is_remove: true);
                    }
                }

                if (eps.ClearComposers)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.LibraryComposer);
                // Composers are looked up with the performer lookup, since they share its id
                // space, but they are stored as a separate item type.
                foreach (var item in eps.AddComposers)
                {
                    var composer = _library.GetPerformerById(item.PerformerId);
                    if (composer == null)
                    {
                        Debug.WriteWarning("[library/tag] composer {0} ({1}) not found in library", item.PerformerId, TinySooid.Get(item.PerformerId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryComposer,
                        Timestamp = timestamp,
                        TinyItemId = composer.PerformerId,
                        ItemId = TinySooid.Get(composer.PerformerId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                // Composer removal expands to source ids the same way performer removal does.
                foreach (var item in eps.RemoveComposers)
                {
                    var tinyids = new HashSet<long> { item.PerformerId };
                    var performer = _library.GetPerformerById(item.PerformerId, include_source_ids: true);
                    if (performer != null)
                        tinyids.AddAll(performer.SourceIds);

                    foreach (var tinyid in tinyids)
                    {
                        var mitem = new MusicDb.TagItem
                        {
                            Type = MusicDb.TagItemType.LibraryComposer,
                            Timestamp = timestamp,
                            TinyItemId = tinyid,
                            ItemId = TinySooid.Get(tinyid),
                            IsDeleted = true,
                        };
                        _ItemOp(mtag.Items, mitem, is_remove: true);
                    }
                }

                if (eps.ClearWorks)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.LibraryWork);
                foreach (var item in eps.AddWorks)
                {
                    var work = _library.GetWorkById(item.WorkId);
                    if (work == null)
                    {
                        Debug.WriteWarning("[library/tag] work {0} ({1}) not found in library", item.WorkId, TinySooid.Get(item.WorkId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryWork,
                        Timestamp = timestamp,
                        TinyItemId = work.WorkId,
                        ItemId = TinySooid.Get(work.WorkId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                foreach (var item in eps.RemoveWorks)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.LibraryWork,
                        Timestamp = timestamp,
                        TinyItemId = item.WorkId,
                        ItemId = TinySooid.Get(item.WorkId),
                        IsDeleted = true,
                    };
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }

                if (eps.ClearGenres)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.Genre);
                // Genre items are keyed by name, so removing "Jazz" matches only an item stored
                // with exactly that string.
                foreach (var item in eps.AddGenres)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Genre,
                        Timestamp = timestamp,
                        Genre = item.Name,
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                foreach (var item in eps.RemoveGenres)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Genre,
                        Timestamp = timestamp,
                        Genre = item.Name,
                        IsDeleted = true,
                    };
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }

                if (eps.ClearTags)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.Tag);
                // Other tags are added as items by id, which is what _Delete relies on when it
                // strips references to a deleted tag.
                foreach (var item in eps.AddTags)
                {
                    var atag = _library.GetTag(item);
                    if (atag == null)
                    {
                        Debug.WriteWarning("[library/tag] tag {0} ({1}) not found in library", item.TagId, TinySooid.Get(item.TagId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Tag,
                        Timestamp = timestamp,
                        ItemId = atag.TagId,
                        TinyItemId = TinySooid.Get(atag.TagId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                foreach (var item in eps.RemoveTags)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Tag,
                        Timestamp = timestamp,
                        ItemId = item.TagId,
                        TinyItemId = TinySooid.Get(item.TagId),
                        IsDeleted = true,
                    };
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }

                if (eps.ClearPlaylists)
                    _RemoveAllItems(mtag.Items, MusicDb.TagItemType.Playlist);
                foreach (var item in eps.AddPlaylists)
                {
                    var list = _library.PlaylistManager.GetPlaylistById(item.PlaylistId);
                    if (list == null)
                    {
                        Debug.WriteWarning("[library/playlist] playlist {0} ({1}) not found in library", item.PlaylistId, TinySooid.Get(item.PlaylistId));
                        continue;
                    }
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Playlist,
                        Timestamp = timestamp,
                        ItemId = list.PlaylistId,
                        TinyItemId = TinySooid.Get(list.PlaylistId),
                    };
                    _ItemOp(mtag.Items, mitem, is_add: true);
                }
                foreach (var item in eps.RemovePlaylists)
                {
                    var mitem = new MusicDb.TagItem
                    {
                        Type = MusicDb.TagItemType.Playlist,
                        Timestamp = timestamp,
                        ItemId = item.PlaylistId,
                        TinyItemId = TinySooid.Get(item.PlaylistId),
                        IsDeleted = true,
                    };
                    _ItemOp(mtag.Items, mitem, is_remove: true);
                }
            }

            // One write persists the metadata and all item changes together, then the in-memory
            // tag is reloaded from it before listeners are notified.
            _library.Database.PutTag(mtag);

            ntag.Load(_library.Env, mtag, null);
            NotifyUpdated(ntag);

            return new EditTagResult();
        }

        /// <summary>
        /// Two items match when type, item id, genre, storage backend and file key are all equal.
        /// On a match the new item replaces the old one in place, whether it is an addition or a
        /// removal marker, and the method returns.
        /// </summary>
        private void _ItemOp(IList<MusicDb.TagItem> list, MusicDb.TagItem item, bool is_add = false, bool is_remove = false)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var original = list[i];
                if (original.Type == item.Type && original.ItemId == item.ItemId && original.Genre == item.Genre && original.StorageBackendId == item.StorageBackendId && original.FileKey == item.FileKey)
                {
                    list[i] = item;
                    return;
                }
            }

            // With no match, an addition is appended; a removal is appended only when it is
            // flagged as a user-tag item, and is otherwise just traced.
            if (is_add)
                list.Add(item);

            if (is_remove)
                if ((item.IsUserTagItem != null && item.IsUserTagItem.Value ))
                {
                    list.Add(item);
                }
                else
                    Debug.WriteTrace("[library/tags] item not found in remove");
        }

        /// <summary>
        /// Iterates over a copy because removing from the list it is walking would break the
        /// enumeration.
        /// </summary>
        private void _RemoveAllItems(IList<MusicDb.TagItem> list, MusicDb.TagItemType type)
        {
            foreach (var item in list.ToList())
            {
                if (item.Type == type)
                    list.Remove(item);
            }
        }



        /// <summary>
        /// Finds the first explicit tag whose name matches ignoring case and whose id is not
        /// not_tag_id; when none matches, it creates one. Created tags have no profile and stay
        /// hidden while empty.
        /// </summary>
        private LibraryExplicitTag GetOrCreateUserTag(string name, bool trace = false, Sooid? not_tag_id = null)
        {
            foreach (var eachtag in _tags.Values)
            {
                if (trace)
                    Debug.WriteInfo("GetOrCreateUserTag: there is an existing tag called " + eachtag.Name);
                if (eachtag.IsExplicit && eachtag.Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    if (eachtag.TagId != not_tag_id)
                    {
                        if (trace)
                            Debug.WriteInfo($"        GetOrCreateUserTag: returning existing tag {name} (out of {_tags.Count} tags)");
                        return (LibraryExplicitTag)eachtag;
                    }
                }
            }

            if (trace)
                Debug.WriteInfo("GetOrCreateUserTag: creating new tag " + name);
            var timestamp = TimestampUtil.Get();
            var mtag = new MusicDb.Tag
            {
                TagId = new Sooid(53, Guid.NewGuid()),
                BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
                ProfileId = null,
                Timestamp = timestamp,
                CreateTimestamp = timestamp,
                IsDeleted = false,
                Name = name,
                Type = MusicDb.TagType.Explicit,
                IsShowWhenEmpty = false,
            };

            // The created event marks these automatically made tags with their own tag_type value,
            // distinct from "smart" and "explicit".
            EventManager.Instance.Report(new Event { Type = "core.library.tag.created", Properties = { { "tag_name", name }, { "tag_type", "roontag" } } });

            _library.Database.PutTag(mtag);
            var tag = new LibraryExplicitTag(this, _library.Env, mtag);
            // _Load already announces the tag, and NotifyAdded below announces it again.
            _Load(tag);

            NotifyAdded(tag);

            return tag;
        }

        // User-driven tags
        private void EndMutation_UserTagOps()
        {
            // The queue is cleared in finally, so operations whose processing throws are dropped
            // rather than retried on the next call.
            if (_usertag_ops.Count > 0)
            {
                try
                {
                    EndMutation_UserTagOps(_usertag_ops);
                }
                finally
                {
                    _usertag_ops.Clear();
                }
            }
        }

        /// <summary>
        /// These four methods only queue work; nothing changes until EndMutation or Load flushes
        /// the queue.
        /// </summary>
        public void AddUserTag(LibraryAlbum album, string usertag) { _usertag_ops.Add(new UserTagOp { Album = album, UserTag = usertag, Type = UserTagOpType.Add }); }

        public void RemoveUserTag(LibraryAlbum album, string usertag) { _usertag_ops.Add(new UserTagOp { Album = album, UserTag = usertag, Type = UserTagOpType.Remove }); }

        public void AddUserTag(LibraryTrack track, string usertag) { _usertag_ops.Add(new UserTagOp { Track = track, UserTag = usertag, Type = UserTagOpType.Add }); }

        public void RemoveUserTag(LibraryTrack track, string usertag) { _usertag_ops.Add(new UserTagOp { Track = track, UserTag = usertag, Type = UserTagOpType.Remove }); }

        /// <summary>
        /// Applies queued user-tag operations grouped by tag name, one tag at a time, creating any
        /// missing tag. Removals are applied before additions, with albums handled first and then
        /// tracks.
        /// </summary>
        private void EndMutation_UserTagOps(List<UserTagOp> usertag_ops)
        {
            var timestamp = TimestampUtil.Get();

            var debug = true;

            if (debug)
                Debug.WriteInfo("---[ EndMutation_UserTagOps ]------------------------------");

            // group tagging operations against registered user tags
            foreach (var group in usertag_ops.ToLookup(x => x.UserTag.ToLowerInvariant()))
            {
                var usertag = group.First().UserTag;
                if (debug)
                    Debug.WriteInfo("    Processing " + usertag);
                var ltag = GetOrCreateUserTag(usertag, trace: debug);

                MusicDb.Tag mtag;
                if (_library.Database.TryGetValue(ltag.TagId, out mtag))
                {
                    var mitems = new List<MusicDb.TagItem>();

                    // Maps each album already in the tag to its item; ToDictionary throws if the
                    // same album appears twice.
                    var current_album_items = ltag.Items.Select(x => x as LibraryTagAlbumItem).Where(x => x != null && x.Album != null).ToDictionary(x => x.Album, x => x);
                    var removals = group.Where(x => x.Type == UserTagOpType.Remove).Select(x => x.Album).Where(x => x != null);
                    var additions = group.Where(x => x.Type == UserTagOpType.Add).Select(x => x.Album).Where(x => x != null);
                    foreach (var album in removals)
                    {
                        if (debug)
                            Debug.WriteInfo($"        removing {album}");
                        LibraryTagAlbumItem current;
                        if (current_album_items.TryGetValue(album, out current))
                        {
                            // Only items that were added as user tags are removed here; items
                            // added through a normal edit stay even when a user-tag removal asks
                            // for them.
                            if (current.IsUserTagItem)
                            {
                                if (debug)
                                    Debug.WriteInfo("            really doing it");
                                var mitem = new MusicDb.TagItem
                                {
                                    Type = MusicDb.TagItemType.LibraryAlbum,
                                    Timestamp = timestamp,
                                    TinyItemId = album.AlbumId,
                                    ItemId = TinySooid.Get(album.AlbumId),
                                    IsUserTagItem = true,
                                    IsDeleted = true,
                                };
                                _ItemOp(mitems, mitem, is_remove: true);
                            }
                        }
                    }

                    foreach (var album in additions)
                    {
                        if (debug)
                            Debug.WriteInfo($"        adding {album}");
                        LibraryTagAlbumItem current;
                        // An addition is skipped when the album is already in the tag in any form,
                        // user-tagged or not.
                        if (!current_album_items.TryGetValue(album, out current))
                        {
                            if (debug)
                                Debug.WriteInfo("            really doing it");
                            var mitem = new MusicDb.TagItem
                            {
                                Type = MusicDb.TagItemType.LibraryAlbum,
                                Timestamp = timestamp,
                                TinyItemId = album.AlbumId,
                                ItemId = TinySooid.Get(album.AlbumId),
                                IsUserTagItem = true,
                            };
                            _ItemOp(mitems, mitem, is_add: true);
                        }
                    }

                    // Track operations follow the same rules as the album operations above.
                    var current_track_items = ltag.Items.Select(x => x as LibraryTagTrackItem).Where(x => x != null && x.Track != null).ToDictionary(x => x.Track, x => x);
                    var track_removals = group.Where(x => x.Type == UserTagOpType.Remove).Select(x => x.Track).Where(x => x != null);
                    var track_additions = group.Where(x => x.Type == UserTagOpType.Add).Select(x => x.Track).Where(x => x != null);
                    foreach (var track in track_removals)
                    {
                        if (debug)
                            Debug.WriteInfo($"        removing {track}");
                        LibraryTagTrackItem current;
                        if (current_track_items.TryGetValue(track, out current))
                        {
                            if (current.IsUserTagItem)
                            {
                                if (debug)
                                    Debug.WriteInfo("            really doing it");
                                var mitem = new MusicDb.TagItem
                                {
                                    Type = MusicDb.TagItemType.LibraryTrack,
                                    Timestamp = timestamp,
                                    TinyItemId = track.TrackId,
                                    ItemId = TinySooid.Get(track.TrackId),
                                    IsUserTagItem = true,
                                    IsDeleted = true,
                                };
                                _ItemOp(mitems, mitem, is_remove: true);
                            }
                        }
                    }

                    foreach (var track in track_additions)
                    {
                        if (debug)
                            Debug.WriteInfo($"        adding {track}");
                        LibraryTagTrackItem current;
                        if (!current_track_items.TryGetValue(track, out current))
                        {
                            if (debug)
                                Debug.WriteInfo("            really doing it");
                            var mitem = new MusicDb.TagItem
                            {
                                Type = MusicDb.TagItemType.LibraryTrack,
                                Timestamp = timestamp,
                                TinyItemId = track.TrackId,
                                ItemId = TinySooid.Get(track.TrackId),
                                IsUserTagItem = true,
                            };
                            _ItemOp(mitems, mitem, is_add: true);
                        }
                    }

                    if (debug)
                        Debug.WriteInfo("    saving tag");
                    // The stored record is written as is, and the collected item changes are
                    // passed to Load together with it, after which the tag recomputes itself and
                    // is announced as updated.
                    _library.Database.PutTag(mtag);
                    ltag.Load(_library.Env, mtag, mitems);
                    ltag.OnCompute(_library.Env);

                    NotifyUpdated(ltag);
                }
            }
        }

        /// <summary>
        /// One queued request to add an album or track to, or remove it from, a tag identified by
        /// name; either Album or Track is set, and the group processing skips entries where the
        /// field is null.
        /// </summary>
        private class UserTagOp
        {
            public UserTagOpType Type;
            public LibraryAlbum Album;
            public LibraryTrack Track;
            public string UserTag;
        }
        private enum UserTagOpType { Add, Remove }


        /// <summary>
        /// Holds every tag loaded or created since the last Load, including tags marked as deleted,
        /// keyed by tag id.
        /// </summary>
        private readonly Dictionary<Sooid, LibraryTag> _tags = new Dictionary<Sooid, LibraryTag>();
        /// <summary>
        /// Handed out by TagLites; rebuilt only in EndMutation.
        /// </summary>
        private readonly SharedList<TagLite> _all_tag_lites = new SharedList<TagLite>();

        /// <summary>
        /// Pending user-tag operations, filled by AddUserTag and RemoveUserTag and emptied by
        /// EndMutation_UserTagOps.
        /// </summary>
        private readonly List<UserTagOp> _usertag_ops = new List<UserTagOp>();
        private readonly State _state;
        /// <summary>
        /// Stays false until Load runs; until then EndMutation leaves queued user-tag operations
        /// waiting.
        /// </summary>
        private bool _didload;
    }
}
