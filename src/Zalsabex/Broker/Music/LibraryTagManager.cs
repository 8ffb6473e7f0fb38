 /*
  * Keeps the broker's in-memory set of library tags in step with the music database and tells the
  * query manager about every change. Tags are loaded once from the database into a dictionary
  * keyed by tag id. After that they are created, edited and soft-deleted through Create, Edit and
  * Delete, each of which writes the record with PutTag, reloads the in-memory tag from it and
  * notifies both the global and the per-profile views. Tags mirrored from a storage backend are
  * rebuilt from file metadata whenever the backend reports a file as added, modified or deleted.
  * User-tag additions and removals are queued and applied in one batch by Load, or by EndMutation
  * once loading has happened; EndMutation also refreshes the shared sorted list of tag lites.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using Zalsabex.Broker.Api;
 using Zalsabex.Storage;
 using Base;
 using Zalsabex.Analytics;
 using Eldelin;
using TimestampUtil = Eldelin.Broker.TimestampUtil;
 namespace Zalsabex.Broker.Music
{
    public class LibraryTagManager
   {
      /// <summary>
      /// Source of the current account and its profiles, read both when announcing tags and when
      /// hooking profile deletion.
      /// </summary>
      private readonly State _state;
      /// <summary>
      /// Owns the database, environment, query manager and tag lookup that every operation here
      /// goes through.
      /// </summary>
      internal readonly Library _library;
      
      /// <summary>
      /// Set by Load. Until then EndMutation leaves queued user-tag operations in place, so
      /// operations queued before loading wait for Load to apply them.
      /// </summary>
      bool _didload;
      /// <summary>
      /// Every loaded tag, deleted ones included, keyed by tag id. Deleted tags stay here with
      /// IsDeleted set, and _Load refuses a second entry for the same id.
      /// </summary>
      readonly Dictionary<Sooid,LibraryTag> _tags = new Dictionary<Sooid, LibraryTag>();

      /// <summary>
      /// Builds a new list on each read, so callers get a snapshot that later loads or creates
      /// don't change.
      /// </summary>
      public IList<LibraryTag> Tags => _tags.Values.ToList();
      /// <summary>
      /// Lites of the non-deleted tags in sorted order, rebuilt by EndMutation and replaced only
      /// when its contents differ.
      /// </summary>
      readonly SharedList<TagLite> _all_tag_lites = new SharedList<TagLite>();
      public DataList<TagLite> TagLites => _all_tag_lites;
      /// <summary>
      /// Looks only in this manager's dictionary, whereas TryGetTag asks the library.
      /// </summary>
      public bool TryGetValue( Sooid tagid, out LibraryTag tag ) => _tags.TryGetValue( tagid, out tag );

      /// <summary>
      /// Pending user-tag add/remove requests from the AddUserTag and RemoveUserTag methods,
      /// drained and cleared by EndMutation_UserTagOps.
      /// </summary>
      readonly List<UserTagOp> _usertag_ops = new List<UserTagOp>();

      public LibraryTagManager( State state, Library library )
      {
         _state   = state;
         _library = library;

         // The handler is attached only if an account exists at construction time; an account that
         // appears later gets no handler from here.
         if( _state.Accounts.Account != null )
             _state.Accounts.Account.ProfileDeleted += (account,profile)=>
         {
             // For each tag owned by the deleted profile, the owner is cleared and every remaining
             // profile's details view of that tag is re-announced, so each profile sees the
             // changed ownership.
             foreach( var tag in _tags.Values )
             {
                 if( tag.Profile == profile )
                 {
                     tag.ClearProfile();

                     foreach( var iprofile in _state.Accounts.Account.Profiles )
                        _library.QueryManager.NotifyBeginUpdate( tag.GetDetails( _library, iprofile ) );
                 }
             }
         };
      }
      
      /// <summary>
      /// Resolves through the library rather than through _tags, and returns true exactly when the
      /// library returns a non-null tag.
      /// </summary>
      internal bool TryGetTag( Sooid tagid, out LibraryTag tag ) => null != ( tag = _library.GetTag( tagid ) );

      public void Load()
      {
         // Set first so that later EndMutation calls flush the user-tag queue.
         _didload = true;
         _tags.Clear();

         // Records are dispatched by type. A null type becomes the enum's default value, and any
         // type other than Explicit or Smart is skipped without error.
         foreach( var tag in _library.Database.LoadAllTags() )
            switch( tag.Type.GetValueOrDefault() )
            {
               case MusicDb.TagType.Explicit: _Load( new LibraryExplicitTag( this, _library.Env, tag ) ); break;
               case MusicDb.TagType.Smart:    _Load( new LibrarySmartTag(    this, _library.Env, tag ) ); break;
            }

         // Applies user-tag operations queued before the load, now that existing tags can be found
         // by name.
         EndMutation_UserTagOps();
      }

      void _Load( LibraryTag tag )
      {
         // Loading the same id twice is treated as an error. Callers that may meet an existing
         // tag, such as CreateOrUpdateStorageBackendTag, look it up first.
         if( _tags.ContainsKey( tag.TagId ) )
            throw new InvalidOperationException();

         // The tag is retained by the library environment, stored and then announced, so listeners
         // only hear of tags that are already in the dictionary.
         _library.Env.Retain( tag );
         _tags[ tag.TagId ] = tag;
         NotifyAdded( tag );
      }

      internal IEnumerable<ExistingMediaFile> GetExistingFiles( Guid storagebackendid )
      {
         // Lists the files already mirrored as tags for one storage backend. Tags of that backend
         // without a file key are left out, and a missing creation or modification time is
         // reported as the type's default value.
         foreach( var tag in _tags.Values )
         {
           if( tag.StorageBackendId == storagebackendid )
           {
              if( tag.FileKey.HasValue )
                 yield return new ExistingMediaFile(
                    tag.FileKey.Value,
                    tag.CreationTime.GetValueOrDefault(),
                    tag.ModificationTime.GetValueOrDefault() );
           }
         }
      }

      /// <summary>
      /// Called by the storage backend
      /// </summary>
      internal bool NotifyStorageBackendTagDeleted(IStorageBackend backend, Sooid filekey)
      {
         // Matches on both backend id and file key, so the same file key under another backend
         // doesn't match. False tells the backend that no tag was affected.
         var tag = _tags.Values.FirstOrDefault( x => x.StorageBackendId == backend.UniqueId && filekey == x.FileKey );
         if( tag == null ) return false;

         // Goes through the full delete, so the tag is also removed from any explicit tag that
         // contains it. The callback does nothing because Delete always reports success.
         Delete( new List<TagBase>() { tag }, ( result ) => { });
         return true;
      }

      /// <summary>
      /// Called by the storage backend
      /// </summary>
      internal bool NotifyStorageBackendTagModified(IStorageBackend backend, MediaFileModification mod )
      {
         // Same backend-plus-file-key match as the delete notification.
         var tag = _tags.Values.FirstOrDefault( x => x.StorageBackendId == backend.UniqueId && mod.Key == x.FileKey );
         if( tag == null ) return false;

         // Send a request for the tag file so we can update from the fresh meta data
         backend.GetMediaFiles( new[] { mod.Key }, (files) =>
            {
                MediaFile file = files.FirstOrDefault();
                if( file != null )
                {
                    CreateOrUpdateStorageBackendTag( backend, file );
                }
                else
                {
                   Debug.WriteWarning( "[tag] failed to sync tag with " + backend.Type + " storage backend. GetMediaFile returned null" );
               }
            } );

         return true;
      }


      /// <summary>
      /// Called by the storage backend
      /// </summary>
      internal void NotifyStorageBackendTagAdded( IStorageBackend backend, MediaFile file )
      {
         CreateOrUpdateStorageBackendTag( backend, file );
      }

      void CreateOrUpdateStorageBackendTag( IStorageBackend backend, MediaFile file )
      {
         // The existing tag for this backend file, or null when this manager hasn't mirrored the
         // file yet.
         var tag = _tags.Values.FirstOrDefault( x => x.StorageBackendId == backend.UniqueId && file.Key == x.FileKey );

         MusicDb.TagSubtype subtype;
         // Only the metadata value "iTunes" is mapped. Any other value throws, so a new source of
         // tag files needs its own case here.
         switch (file.Tags.First("tagtype")) {
            case "iTunes":
               subtype = MusicDb.TagSubtype.Itunes;
               break;
            default:
            throw new InvalidOperationException("you need to map tagtype into a MusicDb.TagSubtype value");

         };
         
         // The name is applied only when a record is created; an existing tag keeps its stored
         // name.
         var tagname = file.Tags.First( "tagname" );
         var now = TimestampUtil.Get();

         MusicDb.Tag musicdb_tag;
         bool new_tag = false;
         // A new record is explicit, bound to this backend and file key, and hidden when empty.
         if (tag == null)
         {
            musicdb_tag = new MusicDb.Tag
            {
               TagId = new Sooid( SooidType.BrokerTag, Guid.NewGuid() ),
               BrokerId = ((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
               CreateTimestamp = now,
               Name = tagname,
               Type = MusicDb.TagType.Explicit,
               Subtype = subtype,
               StorageBackendId = backend.UniqueId,
               FileKey = file.Key,
               IsShowWhenEmpty = false
            };
            new_tag = true;
         } else if(!_library.Database.TryGetValue(tag.TagId, out musicdb_tag)) {
             Debug.WriteWarning( "missing expected tag " + tag.TagId);             
         }

         // Captured before the flag is cleared, so a previously deleted tag that comes back is
         // announced as added rather than changed.
         var did_undelete = musicdb_tag.IsDeleted.GetValueOrDefault();
         musicdb_tag.IsDeleted = false;
         musicdb_tag.Timestamp = now;
         // Times are copied from the file so that GetExistingFiles reports what the backend last
         // gave.
         musicdb_tag.CreationTime = file.CreationTime;
         musicdb_tag.ModificationTime = file.ModificationTime;

         // The track list holds one encoded id per line, and empty lines are dropped: "a\n\nb\n"
         // yields two ids. The query is lazy and runs in the loop below.
         var tags = file.Tags.First( "tagtracks" ).Split( _newline_separators, StringSplitOptions.RemoveEmptyEntries ).Select( x => Sooid.Decode( x ) );

         // Items are replaced wholesale, so a track removed from the file disappears from the tag.
         musicdb_tag.Items.Clear();

         foreach (var itid in tags)
         {
            // Each track item carries the backend id and file key, two of the fields _ItemOp
            // compares.
            var doit = new MusicDb.TagItem
            { Type = MusicDb.TagItemType.Track,
              Timestamp = now,
              StorageBackendId = backend.UniqueId,
              TinyFileKey = TinySooid.Get( itid ),
              FileKey = itid
            };

            musicdb_tag.Items.Add( doit );
         }

         // Written before the in-memory tag is built or reloaded, so the tag loads from the stored
         // state.
         _library.Database.PutTag( musicdb_tag );


         if( new_tag )
         {
            tag = new LibraryExplicitTag( this, _library.Env, musicdb_tag );
            _Load( tag );
            NotifyAdded( tag );
         }
         else
         {
            // Reloads the existing in-memory tag from the updated record instead of replacing the
            // object.
            tag.Load( _library.Env, musicdb_tag );

            if( did_undelete )
            {
               NotifyAdded( tag );
            }
            else
            {
               NotifyChanged( tag );
            }
         }
      }

      static readonly char[] _newline_separators = new[] { '\n' };

      /// <summary>
      /// Announces a tag to the global view and to a details object for every profile of the
      /// current account, obtained through GetDetails. NotifyChanged, by contrast, reaches only
      /// details objects that already exist.
      /// </summary>
      public void NotifyAdded( LibraryTag tag )
      {
         // Notify about global instance
         _library.QueryManager.NotifyBeginUpdate( tag );

         // Notify about all account-specific instances
         foreach( var profile in _state.Accounts.Account.Profiles )
            _library.QueryManager.NotifyBeginUpdate( tag.GetDetails( _library, profile ) );
      }

      /// <summary>
      /// Used after edits and deletes; profiles that never asked for details of this tag are not
      /// touched.
      /// </summary>
      public void NotifyChanged( LibraryTag tag )
      {
         // Notify global instance
         _library.QueryManager.NotifyBeginUpdate( tag );

         // Notify all existing wrapped instances
         foreach( var d in tag.DetailsObjects )
            _library.QueryManager.NotifyBeginUpdate( d );
      }
      
      /// <summary>
      /// Called by managers after mutating underlying music database. 
      /// Allows the manager to update a shared list of all tag lites that could
      /// be participating in the current scan transaction.
      /// </summary>
      /// <param name="did_mutate_library"></param>
      public void EndMutation( bool did_mutate_library )
      {
         // Nothing is recomputed when the library didn't change, but the user-tag queue is still
         // flushed below.
         if( did_mutate_library )
         {
            // Lets each tag drop weak references that are no longer alive before the lites are
            // rebuilt.
            foreach( var tag in _tags.Values )
               tag.CompactWeakRefs();
            
            // Compare the current and new TagLite collections
            var lites = 
               _tags.Values
               .Where(x=>!x.IsDeleted)
               .OrderBy(x=>x)
               .Select(x=>(TagLite)x)
               .ToList();

            // Replacing only on a difference leaves the shared list and its listeners untouched
            // when a mutation didn't change the visible tags.
            if( !lites.SequenceEqual( _all_tag_lites ) )
               _all_tag_lites.Replace( lites );
         }

         // Create any user tags that were added
         if( _didload )
            EndMutation_UserTagOps();
      }
      /// <summary>
      /// Only surrounding whitespace is removed. Case is kept, and duplicate detection compares
      /// names without regard to case.
      /// </summary>
      private string NormalizeName(string name)
      {
         return name.Trim();
      }

      /// <summary>
      /// Finds the first non-deleted tag of the same profile whose name matches ignoring case; a
      /// null profile matches only tags without a profile. Example: creating " Jazz " for profile P
      /// is trimmed to "Jazz" and matches P's existing "jazz".
      /// </summary>
      bool IsDuplicateName(Profile profile, string name, out LibraryTag duplicated)
      {
         foreach( var tag in _tags.Values )
         {
            if( tag.IsDeleted ) continue;
            if( tag.Profile != profile ) continue;
            if( tag.Name.ToLower() != name.ToLower() ) continue;

            duplicated = tag;
            return true;
         }

         duplicated = null;
         return false;
      }

      /// <summary>
      /// Only values of the Image type used here carry an image id. Null gives null silently, and
      /// any other value gives null with a warning.
      /// </summary>
      long? GetImageId( Zalsabex.Broker.Api.Image image )
      {
         long? imageid = null;

         if( image is Image img )
            imageid = img.ImageId;
         else if( image != null )
            Debug.WriteWarning( "[library/tags] got invalid userimage {0} while creating or editing tag", image );

         return imageid;
      }

      /// <summary>
      /// Validates and normalizes the request, builds and stores a database record, reports an
      /// analytics event, then loads and announces the in-memory tag. Every early return happens
      /// before PutTag, so a rejected request writes nothing.
      /// </summary>
      public Result<CreateTagResult> Create( Zalsabex.Broker.Api.CreateTagParameters ps )
      {
         if( ps.Name == null )
            return Status.InvalidArgument;

         var name = NormalizeName( ps.Name );
         LibraryTag duplicated_tag;
         // A duplicate is reported through the result, with NewTag unset and nothing written,
         // rather than as an error status.
         if( !ps.AllowDuplicateName && IsDuplicateName( (Profile)ps.Profile, name, out duplicated_tag ) )
            return new CreateTagResult() { DuplicatedTag = duplicated_tag };

         var now = TimestampUtil.Get();
         // Any criteria object makes the tag smart; which criteria field is set picks its smart
         // type below.
         bool is_smart = ps.Criteria != null;

         var musicdb_tag = new MusicDb.Tag
         {
            TagId        = ps.TagId ?? new Sooid( SooidType.BrokerTag, Guid.NewGuid() ),
            BrokerId     = ((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
            ProfileId   = ps.Profile?.ProfileId,

            Timestamp = now,
            CreateTimestamp = now,

            IsDeleted    = false,
            Name         = name,
            ImageId      = GetImageId( ps.Image ),
            Description  = ps.Description,
            Type         = is_smart ? MusicDb.TagType.Smart : MusicDb.TagType.Explicit,

            IsShowWhenEmpty = true,
         };

         if( is_smart )
         {
            // The first non-null criteria field wins, in the order album, track, work, composer,
            // performer. Composer criteria are stored with the performer smart type and
            // serializer.
            if( ps.Criteria.AlbumCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartAlbum;
               musicdb_tag.SmartCriteria = AlbumQueryCriteriaSerializer.Serialize( _library, ps.Criteria.AlbumCriteria );
            }
            else if( ps.Criteria.TrackCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartTrack;
               musicdb_tag.SmartCriteria = TrackQueryCriteriaSerializer.Serialize( _library, ps.Criteria.TrackCriteria );
            }
            else if( ps.Criteria.WorkCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartWork;
               musicdb_tag.SmartCriteria = WorkQueryCriteriaSerializer.Serialize( _library, ps.Criteria.WorkCriteria );
            }
            else if( ps.Criteria.ComposerCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartPerformer;
               musicdb_tag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize( _library, ps.Criteria.ComposerCriteria );
            }
            else if( ps.Criteria.PerformerCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartPerformer;
               musicdb_tag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize( _library, ps.Criteria.PerformerCriteria );
            }
            else return new Result<CreateTagResult>( Status.InvalidArgument, "No criteria provided while creating smart tag" );
         }

         // synchronously commit the tag data
         _library.Database.PutTag( musicdb_tag );

         // report the tag creation event
         Analytics.EventManager.Instance.Report(
            new Analytics.Event
            {
               Type = "core.library.tag.created",
               Properties =
               {
                  { "tag_name", ps.Name },
                  { "tag_type", is_smart ? "smart" : "explicit" },
                  { "profile_id", ps.Profile == null ? null : ps.Profile.ProfileId.GuidData.ToString() }
               }
            }
         );

         // The in-memory class matches the stored type chosen above.
         LibraryTag new_tag;
         if( is_smart )
            new_tag = new LibrarySmartTag(this, _library.Env, musicdb_tag);
         else
            new_tag = new LibraryExplicitTag(this, _library.Env, musicdb_tag);

         _Load( new_tag );
         NotifyAdded( new_tag );

         return new CreateTagResult() { NewTag = new_tag };
      }


      /// <summary>
      /// Soft-deletes each tag. It is first removed from every explicit tag that includes it,
      /// through Edit, so those tags are rewritten and announced. Its own record is then marked
      /// deleted, emptied, stamped, stored and reloaded. Tags the library can't resolve are
      /// skipped. The tag stays in _tags, so lookups by id still work, while IsDuplicateName and
      /// EndMutation ignore it.
      /// </summary>
      void _Delete( IList<TagBase> tags )
      {
         foreach( var tagbase in tags )
         {
            var tag = _library.GetTag( tagbase );

            if( tag != null )
            {
               // The nested Edit passes no name, so it never creates a user tag and never adds to
               // _tags while this loop enumerates it.
               foreach( var probe in _tags.Values )
               {
                  if( probe is LibraryExplicitTag explicit_tag && explicit_tag.IncludesTag( tag ) )
                     Edit( probe, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters { RemoveTags = { tagbase } } } );
               }

               // Without a stored record the tag is only logged and stays undeleted, though parent
               // tags have already dropped it.
               if( !_library.Database.TryGetValue( tagbase.TagId, out var musicdb_tag ) )
               {
                  Debug.WriteWarning( "[library/tag] missing tag data {0} ({1}) during delete", tagbase.TagId, tag.Name );
               }
               else
               {
                  musicdb_tag.IsDeleted = true;
                  // Items are cleared so that a deleted tag holds no memberships.
                  musicdb_tag.Items.Clear();
                  musicdb_tag.Timestamp = TimestampUtil.Get();

                  _library.Database.PutTag( musicdb_tag );

                  tag.Load( _library.Env, musicdb_tag );
                  NotifyChanged( tag );
               }
            }
         }
      }

      /// <summary>
      /// Runs synchronously and reports Success through the callback in every case, including when
      /// some tags weren't found.
      /// </summary>
      public void Delete( IList<TagBase> tags, ResultCallback cb_result )
      {
         _Delete( tags );
         cb_result( Status.Success );
      }

      /// <summary>
      /// Applies a partial update: fields left unset keep their current values. Each Clear flag is
      /// applied before its matching value, so a value given alongside Clear wins. After validation
      /// and item changes the record is stored, the tag is reloaded and the change is announced.
      /// </summary>
      public Result<EditTagResult> Edit( Zalsabex.Broker.Api.TagBase tag, Zalsabex.Broker.Api.EditTagParameters ps )
      {
         var mtag = _library.GetTag( tag );
         if( mtag == null )
            return Status.NotFound;

         var name = ps.Name ?? mtag.Name;
         var userprofile = mtag.Profile;

         // Example: a request with both ClearProfile and Profile set ends with the given profile.
         if( ps.ClearProfile ) userprofile = null;
         if( ps.Profile != null ) userprofile = ps.Profile;

         var setname = ps.Name != null;
         // The duplicate check runs only when the name or owner may change. A match on the tag
         // being edited is ignored, so renaming "Rock" to "rock" passes.
         if( ( ps.Profile != null || ps.ClearProfile || setname ) && !ps.AllowDuplicateName )
         {
            if( !ps.AllowDuplicateName && IsDuplicateName( (Profile)userprofile, name, out var duplicated ) && duplicated != mtag )
               return new EditTagResult() { DuplicatedTag = duplicated };
         }

         var description = mtag.Description;

         if( ps.ClearDescription ) description = null;
         if( ps.Description != null ) description = ps.Description;

         // Starts from the tag's current image id; ClearImage and then Image override it, in that
         // order.
         long? imageid = GetImageId( mtag.UserImage );

         if( ps.ClearImage ) imageid = null;
         if( ps.Image != null ) imageid = GetImageId( ps.Image );

         // Get actual database tag
         if( !_library.Database.TryGetValue( tag.TagId, out var musicdb_tag ) )
         {
            Debug.WriteWarning( "[library/tag] missing tag data {0} ({1}) during delete", tag.TagId, mtag.Name );
            return Status.NotFound;
         }

         var user_tag_items = musicdb_tag.Items.Where( x => x.IsUserTagItem.GetValueOrDefault() ).ToList();
         // On a rename, items flagged as user-tag items move to an explicit tag that keeps the old
         // name, found or created by GetOrCreateUserTag while excluding this tag. The name is read
         // here, before the rename below, so the old name is used. Example: renaming "Live" that
         // holds two user-tag items to "Concerts" moves both items to another tag named "Live".
         if( setname && user_tag_items.Count > 0 )
         {
            var usertag = GetOrCreateUserTag( musicdb_tag.Name, false, musicdb_tag.TagId );
            if( _library.Database.TryGetValue( usertag.TagId, out var musicdb_usertag ) )
            {
               foreach( var item in user_tag_items )
                  musicdb_usertag.Items.Add( item );

               _library.Database.PutTag( musicdb_usertag );
               usertag.Load( _library.Env, musicdb_usertag );
               usertag.OnCompute( _library.Env );
               NotifyChanged( usertag );
               // The moved items are removed from this record only when the target tag's record
               // was found.
               musicdb_tag.Items = musicdb_tag.Items.Where( x => !x.IsUserTagItem.GetValueOrDefault() ).ToList();
            }
         }

         // One timestamp is shared by the record and every item written in this edit.
         var now = TimestampUtil.Get();

         musicdb_tag.Timestamp   = now;
         musicdb_tag.Name        = name;
         musicdb_tag.ProfileId  = userprofile?.ProfileId;
         musicdb_tag.Description = description;
         musicdb_tag.ImageId     = imageid;

         // Any edit makes the tag visible when empty, including tags created with the flag off.
         musicdb_tag.IsShowWhenEmpty = true;

         var explicit_params = ps.EditExplicitTag;
         var smart_params    = ps.EditSmartTag;

         // These checks return before this record's PutTag below.
         if( explicit_params != null && !mtag.IsExplicit ) return new Result<EditTagResult>( Status.InvalidArgument, "Tried to edit explicit tag properties on a non-explicit tag" );
         if( smart_params != null && !mtag.IsSmart ) return new Result<EditTagResult>( Status.InvalidArgument, "Tried to edit smart tag properties on a non-smart tag" );
         // Criteria are replaced only when given, with the same precedence as in Create.
         if( smart_params != null && smart_params.Criteria != null )
         {
            if( smart_params.Criteria.AlbumCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartAlbum;
               musicdb_tag.SmartCriteria = AlbumQueryCriteriaSerializer.Serialize( _library, smart_params.Criteria.AlbumCriteria );
            }
            else if( smart_params.Criteria.TrackCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartTrack;
               musicdb_tag.SmartCriteria = TrackQueryCriteriaSerializer.Serialize( _library, smart_params.Criteria.TrackCriteria );
            }
            else if( smart_params.Criteria.WorkCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartWork;
               musicdb_tag.SmartCriteria = WorkQueryCriteriaSerializer.Serialize( _library, smart_params.Criteria.WorkCriteria );
            }
            else if( smart_params.Criteria.ComposerCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartPerformer;
               musicdb_tag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize( _library, smart_params.Criteria.ComposerCriteria );
            }
            else if( smart_params.Criteria.PerformerCriteria != null )
            {
               musicdb_tag.SmartType     = MusicDb.SmartTagType.SmartPerformer;
               musicdb_tag.SmartCriteria = PerformerQueryCriteriaSerializer.Serialize( _library, smart_params.Criteria.PerformerCriteria );
            }
            else return new Result<EditTagResult>( Status.InvalidArgument, "No criteria provided while editing smart tag criteria" );
         }

         // Within each item kind, Clear runs first, then adds, then removes. So Clear plus AddX
         // replaces the set, and an id in both AddX and RemoveX ends as a deleted entry.
         if( explicit_params != null )
         {
            if( explicit_params.ClearAlbums ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Album );
            foreach( var album in explicit_params.AddAlbums )
            {
               // Adds of unknown ids are logged and skipped. The removes below don't look the item
               // up, so ids no longer in the library can still be removed.
               var malbum = _library.GetAlbumById( album.AlbumId );
               if( malbum == null ) { Debug.WriteWarning( "[library/tag] album {0} ({1}) not found in library", album.AlbumId, TinySooid.Get( album.AlbumId ) ); continue; }
               // The ids are filled from the resolved library object, not from the request.
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Album,
                 Timestamp = now,
                 TinyItemId = malbum.AlbumId,
                 ItemId = TinySooid.Get( malbum.AlbumId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var album in explicit_params.RemoveAlbums )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Album,
                 Timestamp = now,
                 TinyItemId = album.AlbumId,
                 ItemId = TinySooid.Get( album.AlbumId ),
                 IsDeleted = true };

               // Removing writes a deleted marker with the new timestamp in place of the existing
               // entry rather than dropping it; see _ItemOp.
               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true);
            }

            if( explicit_params.ClearTracks ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Track );
            foreach( var track in explicit_params.AddTracks )
            {
               var mtrack = _library.GetTrackById( track.TrackId );
               if( mtrack == null ) { Debug.WriteWarning( "[library/tag] track {0} ({1}) not found in library", track.TrackId, TinySooid.Get( track.TrackId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Track,
                 Timestamp = now,
                 TinyItemId = mtrack.TrackId,
                 ItemId = TinySooid.Get( mtrack.TrackId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var track in explicit_params.RemoveTracks )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Track,
                 Timestamp = now,
                 TinyItemId = track.TrackId,
                 ItemId = TinySooid.Get( track.TrackId ),
                 IsDeleted = true };

               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
            }

            if( explicit_params.ClearPerformers ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Performer );
            foreach( var performer in explicit_params.AddPerformers )
            {
               var mperformer = _library.GetPerformerById( performer.PerformerId );
               if( mperformer == null ) { Debug.WriteWarning( "[library/tag] performer {0} ({1}) not found in library", performer.PerformerId, TinySooid.Get( performer.PerformerId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Performer,
                 Timestamp = now,
                 TinyItemId = mperformer.PerformerId,
                 ItemId = TinySooid.Get( mperformer.PerformerId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var performer in explicit_params.RemovePerformers )
            {
               // Removal covers the performer's id and, if the performer is found, every one of
               // its source ids, so entries stored under any of them are marked. Example:
               // performer 7 with source ids 3 and 5 yields markers for 7, 3 and 5.
               var ids = new HashSet<long> { performer.PerformerId };
               var mperf = _library.GetPerformerById( performer.PerformerId, quiet:true );
               if( mperf != null ) ids.AddAll( mperf.SourceIds );

               foreach( var id in ids )
               {
                  var tagitem = new MusicDb.TagItem()
                  { Type = MusicDb.TagItemType.Performer,
                    Timestamp = now,
                    TinyItemId = id,
                    ItemId = TinySooid.Get( id ),
                    IsDeleted = true };

                  _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
               }
            }

            if( explicit_params.ClearComposers ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Composer );
            foreach( var composer in explicit_params.AddComposers )
            {
               // Composers are resolved through the performer lookup but stored as Composer items,
               // so they never match Performer entries.
               var mcomposer = _library.GetPerformerById( composer.PerformerId );
               if( mcomposer == null ) { Debug.WriteWarning( "[library/tag] composer {0} ({1}) not found in library", composer.PerformerId, TinySooid.Get( composer.PerformerId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Composer,
                 Timestamp = now,
                 TinyItemId = mcomposer.PerformerId,
                 ItemId = TinySooid.Get( mcomposer.PerformerId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var composer in explicit_params.RemoveComposers )
            {
               // The same id expansion as for performers, applied to Composer items.
               var ids = new HashSet<long> { composer.PerformerId };
               var mcomp = _library.GetPerformerById( composer.PerformerId, quiet:true );
               if( mcomp != null ) ids.AddAll( mcomp.SourceIds );

               foreach( var id in ids )
               {
                  var tagitem = new MusicDb.TagItem()
                  { Type = MusicDb.TagItemType.Composer,
                    Timestamp = now,
                    TinyItemId = id,
                    ItemId = TinySooid.Get( id ),
                    IsDeleted = true };

                  _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
               }
            }

            if( explicit_params.ClearWorks ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Work );
            foreach( var work in explicit_params.AddWorks )
            {
               var mwork = _library.GetWorkById( work.WorkId );
               if( mwork == null ) { Debug.WriteWarning( "[library/tag] work {0} ({1}) not found in library", work.WorkId, TinySooid.Get( work.WorkId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Work,
                 Timestamp = now,
                 TinyItemId = mwork.WorkId,
                 ItemId = TinySooid.Get( mwork.WorkId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var work in explicit_params.RemoveWorks )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Work,
                 Timestamp = now,
                 TinyItemId = work.WorkId,
                 ItemId = TinySooid.Get( work.WorkId ),
                 IsDeleted = true };

               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
            }

            if( explicit_params.ClearGenres ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Genre );
            foreach( var genre in explicit_params.AddGenres )
            {
               // Genres are identified by name alone, so the match in _ItemOp rests on Genre with
               // no item id.
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Genre,
                 Timestamp = now,
                 Genre = genre.Name };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var genre in explicit_params.RemoveGenres )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Genre,
                 Timestamp = now,
                 Genre = genre.Name,
                 IsDeleted = true };

               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
            }

            if( explicit_params.ClearTags ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Tag );
            foreach( var addtag in explicit_params.AddTags )
            {
               // Tag items carry the tag id in ItemId and the derived tiny id in TinyItemId.
               var mtag2 = _library.GetTag( addtag );
               if( mtag2 == null ) { Debug.WriteWarning( "[library/tag] tag {0} ({1}) not found in library", addtag.TagId, TinySooid.Get( addtag.TagId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Tag,
                 Timestamp = now,
                 ItemId = mtag2.TagId,
                 TinyItemId = TinySooid.Get( mtag2.TagId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var remtag in explicit_params.RemoveTags )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Tag,
                 Timestamp = now,
                 ItemId = remtag.TagId,
                 TinyItemId = TinySooid.Get( remtag.TagId ),
                 IsDeleted = true };

               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
            }

            if( explicit_params.ClearPlaylists ) _RemoveAllItems( musicdb_tag.Items, MusicDb.TagItemType.Playlist );
            foreach( var addpl in explicit_params.AddPlaylists )
            {
               // Playlists are resolved through the library's playlist manager, and unknown ones
               // are skipped like other adds.
               var mpl = _library.PlaylistManager.GetPlaylistById( addpl.PlaylistId );
               if( mpl == null ) { Debug.WriteWarning( "[library/playlist] playlist {0} ({1}) not found in library", addpl.PlaylistId, TinySooid.Get( addpl.PlaylistId ) ); continue; }

               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Playlist,
                 Timestamp = now,
                 ItemId = mpl.PlaylistId,
                 TinyItemId = TinySooid.Get( mpl.PlaylistId ) };

               _ItemOp( musicdb_tag.Items, tagitem, is_add:true );
            }

            foreach( var rempl in explicit_params.RemovePlaylists )
            {
               var tagitem = new MusicDb.TagItem()
               { Type = MusicDb.TagItemType.Playlist,
                 Timestamp = now,
                 ItemId = rempl.PlaylistId,
                 TinyItemId = TinySooid.Get( rempl.PlaylistId ),
                 IsDeleted = true
               };

               _ItemOp( musicdb_tag.Items, tagitem, is_remove:true );
            }
         }

         // After all changes, the record is stored first, then the in-memory tag reloads from it
         // and the change is announced.
         _library.Database.PutTag( musicdb_tag );

         mtag.Load( _library.Env, musicdb_tag );
         
         NotifyChanged( mtag );

         return new EditTagResult();
      }

      /// <summary>
      /// Applies one add or remove to a tag's item list. Two entries are the same when type, item
      /// id, genre, backend id and file key all match, and a match is overwritten with the new
      /// item, which for a remove is a deleted marker. Without a match, an add appends; a remove
      /// appends its marker only for a user-tag item and otherwise just traces. Example: removing a
      /// track already listed writes its deleted marker at the same index, so the list length is
      /// unchanged.
      /// </summary>
      void _ItemOp( IList<MusicDb.TagItem> list, MusicDb.TagItem item, bool is_add = false, bool is_remove = false )
      {
         for( int i = 0; i < list.Count; i++ )
         {
            var probe = list[i];
            if( probe.Type == item.Type
               && probe.ItemId == item.ItemId
               && probe.Genre == item.Genre
               && probe.StorageBackendId == item.StorageBackendId
               && probe.FileKey == item.FileKey )
            {
               list[i] = item;
               return;
            }
         }

         if( is_add )   list.Add( item );
         
         if( is_remove )
         {
            if( item.IsUserTagItem != null && item.IsUserTagItem.Value )
               list.Add( item );
            else
               Debug.WriteTrace( "[library/tags] item not found in remove" );
         }
      }

      void _RemoveAllItems( IList<MusicDb.TagItem> list, MusicDb.TagItemType type )
      {
         // Iterates a copy so that removing from the list doesn't disturb the enumeration.
         foreach( var probe in list.ToList() )
         {
            if( probe.Type == type )
               list.Remove( probe );
         }
      }


      /// <summary>
      /// Returns the first explicit tag whose name matches, or creates, stores, loads and announces
      /// a new ownerless explicit tag. Used for grouping user-tag operations and for receiving
      /// user-tag items when a tag is renamed.
      /// </summary>
      LibraryExplicitTag GetOrCreateUserTag( string name, bool trace = false, Sooid? not_tag_id = null )
      {
         foreach( var existing_tag in _tags.Values )
         {
            if( trace ) {Debug.WriteInfo( "GetOrCreateUserTag: there is an existing tag called "+existing_tag.Name ); }
            // Matches explicit tags of any owner, deleted ones included, using invariant
            // lower-casing. not_tag_id excludes one tag, so a renamed tag can't be picked as its
            // own target.
            if( existing_tag.IsExplicit && existing_tag.Name.ToLowerInvariant() == name.ToLowerInvariant() )
            {
               if( !not_tag_id.HasValue || existing_tag.TagId != not_tag_id.Value )
               {
                  if( trace ) { Debug.WriteInfo( $"        GetOrCreateUserTag: returning existing tag {name} (out of {_tags.Count} tags)"); }
                  return (LibraryExplicitTag)existing_tag;
               }
            }
         }

         if( trace ) { Debug.WriteInfo( "GetOrCreateUserTag: creating new tag "+name ); }

         long now = TimestampUtil.Get();
         // New user tags have no owner profile and are hidden when empty.
         var musicdb_tag = new MusicDb.Tag()
         {
            TagId       = new Sooid( SooidType.BrokerTag, Guid.NewGuid() ),
            BrokerId    = ((Zalsabex.Broker.Api.Broker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
            ProfileId   = null,

            Timestamp = now,
            CreateTimestamp = now,

            IsDeleted   = false,
            Name        = name,
            Type        = MusicDb.TagType.Explicit,

            IsShowWhenEmpty = false,
         };

         // Reports the same creation event as Create, with its own tag-type value.
         Analytics.EventManager.Instance.Report(
            new Analytics.Event
            {
               Type       = "core.library.tag.created",
               Properties = { { "tag_name", name }, {"tag_type", "roontag" } }
            }
         );

         // Stored before the in-memory tag is built, following the same order as Create.
         _library.Database.PutTag( musicdb_tag );

         var user_tag = new LibraryExplicitTag( this, _library.Env, musicdb_tag );

         _Load( user_tag );
         NotifyAdded( user_tag );

         return user_tag;
      }

      /// <summary>
      /// This should be sync!
      /// </summary>
      void EndMutation_UserTagOps()
      {
         // Clearing in finally drops the batch even when processing throws, so a failing operation
         // isn't retried on the next call.
         if( _usertag_ops.Count > 0 )
         {
            try
            {
               EndMutation_UserTagOps( _usertag_ops );
            }
            finally
            {
               _usertag_ops.Clear();
            }
         }
      }

      void EndMutation_UserTagOps( List<UserTagOp> usertag_ops )
      {
         // One timestamp is shared by every item in the batch.
         long now = TimestampUtil.Get();

         // Create a new user tag for any user tags that currently don't exist
         bool trace = true;

         if( trace ) Debug.WriteInfo( "---[ EndMutation_UserTagOps ]------------------------------" );
         // Operations are grouped by their invariant lower-cased name, and the first operation's
         // spelling names the tag: "Live" and "live" form one group named "Live".
         foreach( var grp in usertag_ops.ToLookup( x => x.UserTag.ToLowerInvariant() ) )
         {
            var name = grp.First().UserTag;
            if( trace ) Debug.WriteInfo( "    Processing " + name );
            var user_tag = GetOrCreateUserTag( name, trace );

            // A group whose tag has no database record makes no changes.
            if( !_library.Database.TryGetValue( user_tag.TagId, out var musicdb_tag ) )
            {
            }
            else
            {
               // newitems collects only this batch's changes and is handed to Load together with
               // the stored record.
               var newitems = new List<MusicDb.TagItem>();
               // The lookup of the tag's current album items is built once, before the loops, so
               // adds and removes are judged against the state before this batch.
               var existing_album_items = user_tag.Items.Select( x => x as LibraryTagAlbumItem ).Where( x => x != null && x.Album != null ).ToDictionary( x => x.Album, x => x );
               var removing_albums      = grp.Where( x => x.Type == UserTagOpType.Remove ).Select( x => x.Album ).Where( x => x != null );
               var adding_albums        = grp.Where( x => x.Type == UserTagOpType.Add ).Select( x => x.Album ).Where( x => x != null );
               foreach( var album in removing_albums )
               {
                  if( trace ) Eldelin.Debug.WriteInfo( $"        removing {album}" );
                  // A remove produces a marker only for an album the tag already holds as a
                  // user-tag item; albums added in other ways are kept.
                  if( existing_album_items.TryGetValue( album, out var item ) && item.IsUserTagItem )
                  {
                     if( trace ) Eldelin.Debug.WriteInfo( $"            really doing it" );
                     var musicdb_tagitem = new MusicDb.TagItem()
                     { Type       = MusicDb.TagItemType.Album,
                       Timestamp  = now,
                       TinyItemId = album.AlbumId,
                       ItemId     = TinySooid.Get( album.AlbumId ),
                       IsUserTagItem = true,
                       IsDeleted = true };

                     _ItemOp( newitems, musicdb_tagitem, is_remove:true );
                  }
               }

               foreach( var album in adding_albums )
               {
                  if( trace ) Eldelin.Debug.WriteInfo( $"        adding {album}" );
                  // An album already held in any form isn't added again. A repeat add within the
                  // same batch matches in _ItemOp and replaces the first entry.
                  if( !existing_album_items.TryGetValue( album, out var item ) )
                  {
                     if( trace ) Eldelin.Debug.WriteInfo( $"            really doing it" );
                     var musicdb_tagitem = new MusicDb.TagItem()
                     { Type        = MusicDb.TagItemType.Album,
                        Timestamp  = now,
                        TinyItemId = album.AlbumId,
                        ItemId     = TinySooid.Get( album.AlbumId ),
                        IsUserTagItem = true
                     };

                     _ItemOp( newitems, musicdb_tagitem, is_add:true );
                  }
               }

               // Tracks follow the same rules as albums: removes only for existing user-tag items,
               // adds only for tracks not already present.
               var existing_track_items = user_tag.Items.Select( x => x as LibraryTagTrackItem ).Where( x => x != null && x.Track != null ).ToDictionary( x => x.Track, x => x );
               var removing_tracks      = grp.Where( x => x.Type == UserTagOpType.Remove ).Select( x => x.Track ).Where( x => x != null );
               var adding_tracks        = grp.Where( x => x.Type == UserTagOpType.Add ).Select( x => x.Track ).Where( x => x != null );
               foreach( var track in removing_tracks )
               {
                  if( trace ) Eldelin.Debug.WriteInfo( $"        removing {track}" );
                  if( existing_track_items.TryGetValue( track, out var item ) && item.IsUserTagItem )
                  {
                     if( trace ) Eldelin.Debug.WriteInfo( $"            really doing it" );
                     var musicdb_tagitem = new MusicDb.TagItem()
                     { Type       = MusicDb.TagItemType.Track,
                       Timestamp  = now,
                       TinyItemId = track.TrackId,
                       ItemId     = TinySooid.Get( track.TrackId ),
                       IsUserTagItem = true,
                       IsDeleted = true
                     };

                     _ItemOp( newitems, musicdb_tagitem, is_remove:true );
                  }
               }

               foreach( var track in adding_tracks )
               {
                  if( trace ) Eldelin.Debug.WriteInfo( $"        adding {track}" );
                  if( !existing_track_items.TryGetValue( track, out var item ) )
                  {
                     if( trace ) Eldelin.Debug.WriteInfo( $"            really doing it" );
                     var musicdb_tagitem = new MusicDb.TagItem()
                     { Type        = MusicDb.TagItemType.Track,
                       Timestamp  = now,
                       TinyItemId = track.TrackId,
                       ItemId     = TinySooid.Get( track.TrackId ),
                       IsUserTagItem = true
                     };

                     _ItemOp( newitems, musicdb_tagitem, is_add:true );
                  }
               }

               if( trace ) Eldelin.Debug.WriteInfo( $"    saving tag" );
               // This method doesn't change musicdb_tag's items; the batch's changes reach the tag
               // through the newitems argument of Load.
               _library.Database.PutTag( musicdb_tag );

               user_tag.Load( _library.Env, musicdb_tag, newitems );
               // Recomputes the tag after reloading and before the change is announced.
               user_tag.OnCompute( _library.Env );


               NotifyChanged( user_tag );
            }
         }
      }

      /// <summary>
      /// Only queues the request. Nothing changes until Load, or EndMutation after Load, processes
      /// the queue.
      /// </summary>
      public void AddUserTag( LibraryAlbum album, string usertag )
      {
         _usertag_ops.Add( new UserTagOp { Album = album, UserTag = usertag, Type = UserTagOpType.Add } );
      }

      public void RemoveUserTag( LibraryAlbum album, string usertag )
      {
         _usertag_ops.Add( new UserTagOp { Album = album, UserTag = usertag, Type = UserTagOpType.Remove } );
      }

      public void AddUserTag( LibraryTrack track, string usertag )
      {
         _usertag_ops.Add( new UserTagOp { Track = track, UserTag = usertag, Type = UserTagOpType.Add } );
      }

      public void RemoveUserTag( LibraryTrack track, string usertag )
      {
         _usertag_ops.Add( new UserTagOp { Track = track, UserTag = usertag, Type = UserTagOpType.Remove } );
      }

      enum UserTagOpType
      {
         Add,
         Remove,
      }

      /// <summary>
      /// One queued request. The methods above set either Album or Track, and UserTag holds the tag
      /// name as given; names are grouped without regard to case later.
      /// </summary>
      class UserTagOp
      {
         public UserTagOpType Type;
         public LibraryAlbum  Album;
         public LibraryTrack  Track;
         public string        UserTag;
      }
   }
}
