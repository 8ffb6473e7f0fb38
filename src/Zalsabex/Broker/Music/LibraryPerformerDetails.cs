/*
 * Keeps a live detail view of one library performer: its data fields, biography, catalog numbering
 * systems and relationship lists. Once full mode is on, these are merged with related performers
 * fetched from a streaming service. Owners hold the object through connection-scoped references.
 * While any hold exists, OnDirty calls mark it dirty and EndMutation rechecks streaming logins,
 * reruns _Compute and fires Changed; once the performer has lost its library references it also
 * fires Deleted. Relationship lists keep library entries first and add streaming ones after them,
 * deduplicated by source id through _MergePerformerList. Album and work queries go to the library,
 * the streaming metadata layer or an empty query depending on the source, and
 * ComputeAffinityTracks scores library tracks for this performer, with a cache per profile and
 * size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Eldelin;
using PerformerRelationshipType = Eldelin.Msg.Metadata.PerformerRelationshipType;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Music
{
    /// <inheritdoc/>
    public class LibraryPerformerDetails : SharedObject<LibraryPerformerDetails,MediaThread>,
                                           Api.Performer, IToPersistentId<Api.PersistentPerformerId,TinyPersistentPerformerId>, IConnectionScopedShared
    {
        /// <summary>
        /// Builds the details for one library performer and registers owner as its first holder.
        /// Every shared list is created empty, and _library and _libraryperformer are set, before
        /// _Compute runs, because _Compute fills the lists through Replace and reads both fields.
        /// Sources start as Library only; streaming lookups wait for ActivateFull.
        /// </summary>
        public LibraryPerformerDetails( Library library, LibraryPerformer libraryperformer, object owner )
        {
            // Tracks the album queries handed out by the multi-source GetAlbums; EndMutation tells
            // it when a batch of updates ends.
            _querymanager = new QueryManager(false,false);
            _besttracks = new Dictionary<Sooid,SharedList<Api.TrackLite>>();
           
            _numberingsystems = new SharedList<string>();
            _alsoperformedas = new SharedList<Api.PerformerLite>();
            _conducted    = new SharedList<Api.PerformerLite>();
            _founded      = new SharedList<Api.PerformerLite>();
            
            _memberof     = new SharedList<Api.PerformerLite>();
            _similarto    = new SharedList<Api.PerformerLite>();
            _composersimilarto = new SharedList<Api.PerformerLite>();
            _influenced   = new SharedList<Api.PerformerLite>();
            _followed     = new SharedList<Api.PerformerLite>();
            _collaboratorwith = new SharedList<Api.PerformerLite>();
            _isassociatedwith = new SharedList<Api.PerformerLite>();
            _studiedwith  = new SharedList<Api.PerformerLite>();
            
            _relativeof   = new SharedList<Api.PerformerLite>();
            _siblingof    = new SharedList<Api.PerformerLite>();
            _childof      = new SharedList<Api.PerformerLite>();
            _parentof     = new SharedList<Api.PerformerLite>();
            _grandparentof = new SharedList<Api.PerformerLite>();
            _grandchildof = new SharedList<Api.PerformerLite>();
            _marriedto    = new SharedList<Api.PerformerLite>();
            _relatedurls  = new SharedList<Api.RelatedUrl>();
            // Affinity pools keyed by profile and max; _Compute clears it, so any recompute
            // invalidates every cached pool.
            _affinitycache = new Dictionary<(Sooid,int),IList<DropsHelpers.AffinityTrack>>();
            // Catalog system names learned from streaming work queries; _UpdateNumberingSystems
            // merges them with the library's own names.
            _streaming_numberingsystems = new List<string>();

            // The label lambda given to ConnectionScopedRefs captures this local id.
            long performerid = libraryperformer.PerformerId;
            
            _library = library;
            _libraryperformer = libraryperformer;
            _performerlite = libraryperformer;
            _persistent_id = libraryperformer.ToPersistentId();
            // Owner reference tracking; OnDirty and EndMutation do nothing while its Total is
            // zero.
            _refs = new ConnectionScopedRefs<MediaThread>( Post, ()=>$"LibraryPerformerDetails({performerid})" );
            _refs.Retain(owner);
            _Compute();
            
            // Until a streaming lookup succeeds, only the library is offered as a source.
            _availablesources = new Api.MediaSource[] { Api.MediaSource.Library }.ToDataList(); 
        }

        /// <summary>
        /// Switches to full mode and starts the first streaming lookup. The flag has to be set
        /// before _RefreshStreamingData, which returns at once unless _full is true.
        /// </summary>
        public void ActivateFull()
        {
            _full = true;
            Debug.WriteInfo("[library/performerdetails] Created performer details screen for {0}", _libraryperformer);
            Debug.WriteInfo("[library/performerdetails] {0}", string.Join(", ",_libraryperformer.SourceIds.Select(x=>Sooid.Encode(TinySooid.Get(x)))) );
            _RefreshStreamingData();
        }

        /// <summary>
        /// The Basic mode: the details keep to the library's own names and relationships, computed
        /// at construction, and start no streaming lookups. A details object another caller already
        /// activated in full stays full.
        /// </summary>
        public void ActivateNames()
        {
            Debug.WriteInfo("[library/performerdetails] Created performer names for {0}", _libraryperformer);
        }

        /// <summary>
        /// Decides which sources to offer. When any streaming service is logged in and the
        /// performer has source ids, it asks the metadata layer for the performer under its first
        /// source id. It runs only in full mode and only when the logged-in set differs from the
        /// last one seen, so EndMutation can call it after every mutation without repeating
        /// lookups. With no login or no source ids it falls back to Library only and marks
        /// relationships ready at once.
        /// </summary>
        void _RefreshStreamingData()
        {
            if(!_full)
                return;

            HashSet<Api.MediaSource> services_loggedin = LibraryUtils.GetLoggedInMediaSources(_library);   
            // On the first call the stored set is null, so ?. yields null, the comparison is false
            // and the refresh goes ahead.
            if(_last_services_loggedin?.SetEquals(services_loggedin)==true)
                return;
            
            _last_services_loggedin = services_loggedin;
            
            // The stored set is replaced before the lookup starts, so a later call with the same
            // logins returns early even while this lookup is still pending.
            bool logged_in = _last_services_loggedin.Count>0;
            if(logged_in && _libraryperformer.SourceIds.Count>0)
            {
                // Trigger a fetch of information from the other services
                _SetLoading(+1);
                // Each request takes a new sequence number. If a later refresh bumps the counter,
                // an older callback sees the mismatch and discards its result.
                int seq = ++_refresh_streaming_seq;

                _library.State.Metadata.GetPerformerLite( _libraryperformer.SourceIds.First(), _library.State.Metadata.StreamingContext,
                      result =>{
                           // The count is decremented before the staleness check, so every started
                           // load is balanced even when its result is dropped.
                           _SetLoading(-1);
                           if(seq!=_refresh_streaming_seq) // We've been invalidated - drop our load
                               return;

                           WriteBarrier();

                           // A found streaming performer adds the streaming source and goes on to
                           // fetch relationships. In this branch _relationships_ready is set by
                           // that fetch, not here.
                           if(result.IsSuccess)
                           {
                               _availablesources = new Api.MediaSource[] {Api.MediaSource.Library, Api.MediaSource.Qobuz}.ToDataList();
                               _FetchStreamingRelatedArtists();
                           }
                           else
                           {
                               // On failure only the library is offered, and relationships are
                               // declared ready with local data alone.
                               _availablesources = new Api.MediaSource[] { Api.MediaSource.Library }.ToDataList(); 
                               _relationships_ready = true;
                           }
                           FireEvent( AvailableSourcesChangedEvent, h=>h((Api.Performer)this) );
                           FireEvent( ChangedEvent,                 h=>h(this) );
                           _dirty = true;
                      });
                return;
            }
           
            // Reached with no logged-in service or no source ids: nothing is fetched and the
            // library-only state is published at once.
            WriteBarrier();
            _availablesources = new Api.MediaSource[]{Api.MediaSource.Library}.ToDataList();
            _dirty = true;
            _relationships_ready = true;
            FireEvent( AvailableSourcesChangedEvent, h=>h((Api.Performer)this) );
            FireEvent( ChangedEvent,                 h=>h(this) );
        }

        /// <summary>
        /// When the streaming context has any collections, asks for streaming relationships under
        /// the first source id. Each relationship type is merged into the matching list, with the
        /// current entries kept first. Every branch here, whether the request succeeds, fails or is
        /// skipped, ends with _relationships_ready set to true and Changed fired.
        /// </summary>
        void _FetchStreamingRelatedArtists()
        {
            if(_library.State.Metadata.StreamingContext.Collections.Count>0)
            {
                if(_libraryperformer.SourceIds.Count>0)
                {
                    _library.State.Metadata.GetPerformerRelationships( TinySooid.Get(_libraryperformer.SourceIds[0]), _library.State.Metadata.StreamingContext,
                                                                       result =>
                                                                       {
                                                                           WriteBarrier();   
                                                                           _dirty = true;
                                                                           if(result.IsSuccess)
                                                                           {
                                                                               // Entries are picked by relationship type string.
                                                                               // The current list is passed as local, so its
                                                                               // entries keep their place and streaming performers
                                                                               // already present by source id are skipped.
                                                                               // Conducted, Founded and AlsoPerformedAs get entries
                                                                               // only from here, because _Compute does not rebuild
                                                                               // them.
                                                                               _alsoperformedas.Replace( _MergePerformerList( _alsoperformedas.ToList(),  result.Value.Where(x=>x.RelationshipType=="AlsoPerformedAs").Select(x=>x.Performer) ) );
                                                                               _conducted.Replace( _MergePerformerList( _conducted.ToList(),  result.Value.Where(x=>x.RelationshipType=="Conducted").Select(x=>x.Performer) ) );
                                                                               _founded.Replace( _MergePerformerList( _founded.ToList(),  result.Value.Where(x=>x.RelationshipType=="Founded").Select(x=>x.Performer) ) );
                                                                               _memberof.Replace( _MergePerformerList( _memberof.ToList(),  result.Value.Where(x=>x.RelationshipType=="MemberOf").Select(x=>x.Performer) ) );
                                                                               _similarto.Replace( _MergePerformerList( _similarto.ToList(),  result.Value.Where(x=>x.RelationshipType=="SimilarTo").Select(x=>x.Performer) ) );
                                                                               _composersimilarto.Replace( _MergePerformerList( _composersimilarto.ToList(),  result.Value.Where(x=>x.RelationshipType=="ComposerSimilarTo").Select(x=>x.Performer) ) );
                                                                               _influenced.Replace( _MergePerformerList( _influenced.ToList(),  result.Value.Where(x=>x.RelationshipType=="Influenced").Select(x=>x.Performer) ) );
                                                                               _followed.Replace( _MergePerformerList( _followed.ToList(),  result.Value.Where(x=>x.RelationshipType=="Followed").Select(x=>x.Performer) ) );
                                                                               _collaboratorwith.Replace( _MergePerformerList( _collaboratorwith.ToList(),  result.Value.Where(x=>x.RelationshipType=="CollaboratorWith").Select(x=>x.Performer) ) );
                                                                               _isassociatedwith.Replace( _MergePerformerList( _isassociatedwith.ToList(),  result.Value.Where(x=>x.RelationshipType=="IsAssociatedWith").Select(x=>x.Performer) ) );
                                                                               _studiedwith.Replace( _MergePerformerList( _studiedwith.ToList(),  result.Value.Where(x=>x.RelationshipType=="StudiedWith").Select(x=>x.Performer) ) );

                                                                               // ParentOf has no line in this block, so it holds
                                                                               // only what _Compute builds.
                                                                               _relativeof.Replace( _MergePerformerList( _relativeof.ToList(),  result.Value.Where(x=>x.RelationshipType=="RelativeOf").Select(x=>x.Performer) ) );
                                                                               _siblingof.Replace( _MergePerformerList( _siblingof.ToList(),  result.Value.Where(x=>x.RelationshipType=="SiblingOf").Select(x=>x.Performer) ) );
                                                                               _childof.Replace( _MergePerformerList( _childof.ToList(),  result.Value.Where(x=>x.RelationshipType=="ChildOf").Select(x=>x.Performer) ) );
                                                                               _grandparentof.Replace( _MergePerformerList( _grandparentof.ToList(),  result.Value.Where(x=>x.RelationshipType=="GrandparentOf").Select(x=>x.Performer) ) );
                                                                               _grandchildof.Replace( _MergePerformerList( _grandchildof.ToList(),  result.Value.Where(x=>x.RelationshipType=="GrandchildOf").Select(x=>x.Performer) ) );
                                                                               _marriedto.Replace( _MergePerformerList( _marriedto.ToList(),  result.Value.Where(x=>x.RelationshipType=="MarriedTo").Select(x=>x.Performer) ) );
                                                                           }
                                                                           _relationships_ready = true;
                                                                           NotifyChanged();
                                                                           
                                                                       });
                    return;
                }
            }
           // No streaming collections or no source ids: there is nothing to fetch, so
           // relationships are ready as they stand.
           WriteBarrier();
           _dirty = true;
            _relationships_ready = true;
            NotifyChanged();
        }

        /// <summary>
        /// Counts outstanding streaming loads. IsLoading stays true while the count is above zero;
        /// for example +1, +1, -1 leaves 1, which is still loading.
        /// </summary>
        void _SetLoading(int inc)
        {
            WriteBarrier();
            loadingOpCount += inc;
            _isloading = loadingOpCount>0;
            NotifyChanged();
        }

        /// <summary>
        /// Lazily merges two performer lists, deduplicating by source id: local entries come first,
        /// then remote entries whose PerformerId was not already met among the collected ids. A
        /// local LibraryPerformer is yielded only while it has references and none of its source
        /// ids were seen before. A local MetadataPerformerLite follows the same rule on
        /// SourcePerformerIds. Local entries matching neither test are dropped. Example: a local
        /// library performer with ids {7,9} followed by remote performer 9 yields only the local
        /// one.
        /// </summary>
        IEnumerable<Api.PerformerLite> _MergePerformerList( IEnumerable<Api.PerformerLite> local, IEnumerable<Api.PerformerLite> remote )
        {
            HashSet<long> visited_sourceids = new HashSet<long>();
            // local is materialised when enumeration starts, before any entry is yielded.
            foreach(Api.PerformerLite performer in local.ToList())
            {
                if(performer is LibraryPerformer library_performer && library_performer.HasReferences)
                {
                    ShortList<long> sourceIds = library_performer.SourceIds;
                    // Any stops at the first id that Add rejects, so ids after a duplicate are not
                    // recorded, while ids before it are.
                    if(sourceIds.Any(x=>!visited_sourceids.Add(x)))
                        continue;
            
                    yield return performer;                    
                }

                if(performer is Metadata.MetadataPerformerLite metadata_performer)
                {
                    if(!metadata_performer.SourcePerformerIds.Any(x=>!visited_sourceids.Add(x)))
                        yield return performer;
                }
            }

            // Remote entries are checked by their own PerformerId, both against the local source
            // ids and against each other.
            foreach(Api.PerformerLite performer in remote)
                if(visited_sourceids.Add(performer.PerformerId))
                    yield return performer;
        }

        public TinyPersistentPerformerId             ToTinyPersistentId() => _libraryperformer.ToTinyPersistentId();
        public Api.PersistentPerformerId             ToPersistentId()     => _libraryperformer.ToPersistentId();
        /// <summary>
        /// Cached in the constructor, whereas the two methods above ask the library performer on
        /// every call.
        /// </summary>
        public Api.PersistentPerformerId PersistentPerformerId => _persistent_id;      
        
        /// <summary>
        /// Marks the details for recompute when this exact performer changes, but only while some
        /// owner holds a reference; the recompute itself happens in EndMutation.
        /// </summary>
        internal void OnDirty( LibraryPerformer performer )
        {
            // This catches changes to performer only
            if(_refs.Total>0 && performer==_libraryperformer)
                _dirty = true;
        }

        /// <summary>
        /// A track change counts only when the track's album lists this performer among its main
        /// performers; a track with no album is ignored.
        /// </summary>
        internal void OnDirty( LibraryTrack track )
        {
            // This catches changes to tracks only (in particular member changes)
            if(_refs.Total>0)
                if(track.Album?.MainPerformers.Contains(_libraryperformer) == true)
                   _dirty = true;
        }

        /// <summary>
        /// Same rule for albums: the details are dirty only if the album's main performers include
        /// this performer.
        /// </summary>
        internal void OnDirty( LibraryAlbum album )
        {
            if(_refs.Total>0)
                if(album.MainPerformers.Contains(_libraryperformer))
                    _dirty=true;
        }

        /// <summary>
        /// Closes a batch of library mutations, and does nothing while unreferenced. The order is:
        /// streaming logins are rechecked first; then a dirty flag set by OnDirty or a streaming
        /// callback triggers _Compute and Changed, followed by a one-time deletion check; then the
        /// query manager is told the updates ended.
        /// </summary>
        internal void EndMutation()
        {
            if(_refs.Total==0)
                return;

            // Check if streaming interface state has changed - this instantiates the streaming data item if so
            _RefreshStreamingData();

            if(_dirty)
            {
                WriteBarrier();
                _dirty=false;
                _Compute();
                NotifyChanged();

                // If we're not referenced in our own library then notify.
                // This notification is might not result in the deletion of this
                // object in the client, which keeps the current one alive because
                // it is still pointed to by some user interface element. In either
                // case, it will use a contextual metadata object to interact
                // with the streaming service with this performer
                if(!_deleted && !_libraryperformer.HasReferences)
                {
                    // The flag makes Deleted fire at most once for this object, however many later
                    // mutations follow.
                    _deleted = true;
                    
                    Api.PerformerLite? streamingperf = null;
                    
                    // The first source id with a cached streaming performer supplies the performer
                    // handed to Deleted handlers. If none is cached, the loop ends with null and
                    // null is passed.
                    foreach(long sourceid in _libraryperformer.SourceIds)
                    {
                        streamingperf = _library.State.Metadata.GetCachedPerformerLite( sourceid );
                        if(streamingperf != null)
                            break;
                    }

                    FireEvent( DeletedEvent, h=>h((Api.Performer)this,streamingperf!) ); 
                }
           }
            
           // Runs on every referenced EndMutation, whether or not anything was dirty.
           _querymanager.NotifyEndUpdates();
        }
        
        /// <summary>
        /// Rebuilds everything derived from the library database: numbering systems, biography,
        /// related URLs, pruned best-track lists, the external id and most relationship lists.
        /// Throws InvalidOperationException when the database has no record for the performer id.
        /// Called from the constructor, Retain and a dirty EndMutation.
        /// </summary>
        void _Compute()
        {
            _affinitycache.Clear();
            
            // The out argument writes _data directly, so a failed lookup aborts the recompute
            // before any list is touched.
            if(!_library.Database.TryGetValue(_libraryperformer.PerformerId, out _data,true))
                throw new InvalidOperationException();
            
            // Numbering systems are rebuilt from the current works plus whatever streaming names
            // are already known.
            _UpdateNumberingSystems();
            
            // If the performer has a classical bio, then use that in preference because
            // they'll be a classical composer
            Api.Biography? biography = _data.ClassicalBiography ?? _data.Biography;
            // The classical biography wins over the plain one when both exist.
            if(biography != null)
            {
               // The converted biography is published at once. The link-resolution callback may
               // later swap in a resolved version and fire Changed.
               _biography = LibraryUtils.ConvertBiography( _library, PerformerId, biography );
                LibraryUtils.ResolveBiographyLinks(_library, PerformerId, biography, biography2 => {WriteBarrier();_biography = biography2; NotifyChanged();} );
            }
            else
              _biography = null;
            
            _relatedurls.Replace( _data.RelatedUrls.Select(x=>x.ToApi()) );

            // Rerun queries
            foreach(Sooid profileid in _besttracks.Keys)
                 _UpdateBestTracks(profileid);

            // Prefers the metadata's ZalsabexPerformerId; otherwise it uses the first source id,
            // or null when there are none.
            _externalperformerid = _data?.Metadata?.ZalsabexPerformerId 
                                   ?? (_libraryperformer.SourceIds.Count>0 ? TinySooid.Get(_libraryperformer.SourceIds.First()) : (Sooid?)null);
            
            // Library relationships are passed as local, so they lead. The remote side keeps only
            // entries whose Source is not Library, that is, entries merged earlier from streaming,
            // so a recompute refreshes local data without losing fetched streaming entries. Those
            // entries are copied with ToList because the merge runs lazily inside Replace.
            _memberof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.MemberOf), _memberof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _similarto.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.ArtistSimilarTo), _similarto.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _composersimilarto.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.ComposerSimiliarTo), _composersimilarto.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _influenced.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.Influenced), _influenced.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _followed.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.Followed), _followed.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _collaboratorwith.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.CollaboratorWith), _collaboratorwith.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _isassociatedwith.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.IsAssociatedWith), _isassociatedwith.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _studiedwith.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.StudiedWith), _studiedwith.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );

            _relativeof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.RelativeOf), _relativeof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _siblingof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.SiblingOf), _siblingof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _childof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.ChildOf), _childof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            // ParentOf is built only here, from library data and any non-library entries it
            // already holds.
            _parentof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.ParentOf), _parentof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _grandparentof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.GrandparentOf), _grandparentof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _grandchildof.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.GrandchildOf), _grandchildof.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
            _marriedto.Replace( _MergePerformerList( _GetRelationships(PerformerRelationshipType.MarriedTo), _marriedto.Where(x=>x.Source != Api.MediaSource.Library).ToList() ) );
        }

        /// <summary>
        /// Library relationships of one type, resolved to library performers. Unresolved ids,
        /// performers without references, and performers that are neither performer- nor
        /// composer-interesting are left out. The result is empty when no data is loaded.
        /// </summary>
        IEnumerable<Api.PerformerLite> _GetRelationships( Eldelin.Msg.Metadata.PerformerRelationshipType type )
          => _data == null
                ? Array.Empty<Api.PerformerLite>()
                : _data.Relationships.Where(x=>x.RelationshipType == type)
                       .Select(x=>_library.GetPerformerById(x.PerformerId,true,false))
                       .Where(x=>x != null && x.HasReferences && (x.IsPerformerInteresting || x.IsComposerInteresting) );

        
        /// <summary>
        /// Drops tracks that lost their references from this profile's list; a profile without a
        /// list is ignored. Each entry is cast to LibraryTrack, so the list can hold only library
        /// tracks.
        /// </summary>
        void _UpdateBestTracks( Sooid profileid )
        {
            if(!_besttracks.TryGetValue(profileid,out SharedList<Api.TrackLite>? tracks))
                return;

            // Remove tracks that are no longer referenced
            tracks.Replace( tracks.Where(x=> ((LibraryTrack)x).HasReferences).ToArray() );
        }

        /// <summary>
        /// Returns the cached pool for the same profile and max when present; otherwise it computes
        /// one and caches it until the next _Compute. Repeat callers receive the same list
        /// instance.
        /// </summary>
        public IList<DropsHelpers.AffinityTrack> ComputeAffinityTracks( Sooid profileid, int max=40 )
        {
            if(_affinitycache.TryGetValue( (profileid,max), out IList<DropsHelpers.AffinityTrack>? data))
                return data;
            
            IList<DropsHelpers.AffinityTrack> result = _ComputeAffinityTracks(profileid,max);
            _affinitycache[ (profileid,max) ] = result;
            return result;
        }

        /// <summary>
        /// Scores every visible library track involving this performer and keeps the best max in a
        /// TopN. Tracks on albums with this performer as main performer start at 20; tracks only
        /// credited as Other or MainPerformer start at 0; all other tracks are skipped. Bonuses:
        /// pick +5, interesting work +10, play count times 3, favourite +40, imported within 14
        /// days +10. For example, a favourite main-album track played 4 times scores 20+12+40 = 72.
        /// </summary>
        IList<DropsHelpers.AffinityTrack> _ComputeAffinityTracks( Sooid profileid, int max )
        {
            var fouteenDaysAgo = DateTime.Now-TimeSpan.FromDays(14);
            Guid profileguid = profileid.ToProfileGuid();
            
            // Sample a large number of tracks based on our rules, then sample down
            TopN<LibraryTrack> topn = new TopN<LibraryTrack>(max);

            // Performances already scored; a track with no performance is never deduplicated.
            HashSet<LibraryPerformance?> visited = new HashSet<LibraryPerformance?>();
            foreach(LibraryTrack track in _library.Tracks)
            {
                double score = 0;
                
                // Hidden tracks and tracks without an album never enter the pool.
                if(track.IsHidden || track.Album is null)
                    continue;
                                   
                if(track.Album.MainPerformers.Contains(_libraryperformer))
                    score += 20;
                else
                {
                    // With no credits, a track not on one of the performer's main albums cannot
                    // qualify.
                    if(track.Credits.Count == 0)
                        continue;

                    if(!track.Credits.Any(x=>x.Performer==_libraryperformer && x.Type is Api.CreditType.Other or Api.CreditType.MainPerformer))
                        continue;
                    
                    score += 0;
                }

                // Add returns false for a repeated performance, so later tracks of that
                // performance are skipped whatever their score.
                if((track.Performance is null) || visited.Add(track.Performance))
                {
                    if(track.IsPick)
                        score += 5;

                    if(track.Performance != null && track.Performance.Work.IsWorkInteresting)
                        score += 10;

                    // Aggregated play count for the profile, weighted by 3; for example, 4 plays
                    // add 12.
                    score += track.GetPlayCountAggregated(profileguid)*3; 
                
                    if(track.GetIsFavorite(profileguid))
                        score += 40;

                    // Compared in local time against the cutoff computed at the top of the method.
                    if(track.ImportDate>fouteenDaysAgo)
                        score += 10;

                    // A banned track is still recorded as visited, so other tracks of the same
                    // performance are skipped too.
                    if(!track.GetIsBanned(profileguid))
                        topn.Add( score, track );
                }
            }

            // Maps the kept tracks to the pool format. Year is kept only when the original release
            // year is positive, and the image comes from the album art.
            return topn.Select(track=>new DropsHelpers.AffinityTrack
            {
                ZalsabexTrackId   = track.ZalsabexTrackId   is not null ? TinySooid.Get(track.ZalsabexTrackId.Value)!.ToString() : null, 
                Title         = track.Title,
                AlbumTitle    = track.Album?.Title,
                Year          = (track.Album?.OriginalReleaseDate.Year) is > 0 and int year ? year : null,
                IsFavorite    = track.GetIsFavorite(profileguid),
                ImageUrl      = _AffinityImageUrl(track),

            }).ToList();
        }

        /// <summary>
        /// The art for an affinity-pool entry, taken from the track's album. Logs the
        /// reason a card lands blank without one -- no album, an album this layer cannot
        /// see, or artwork with no URL -- since those cards drift in anonymous.
        /// </summary>
        static string? _AffinityImageUrl(LibraryTrack track)
        {
            LibraryAlbum? album = track.Album;
            if(album is null)
            {
                Base.Log.WriteDebug("[Drops] affinity '{0}': no album, so no artwork", track.Title);
                return null;
            }

            if(album is not Api.AlbumLite aalite)
            {
                Base.Log.WriteWarning("[Drops] affinity '{0}': album {1} is not an Api.AlbumLite — artwork unreachable through the interface",
                    track.Title, album.GetType().Name);
                return null;
            }

            Api.Image? image = aalite.Image;
            if(image is null)
            {
                Base.Log.WriteDebug("[Drops] affinity '{0}': album has no Image", track.Title);
                return null;
            }

            if(string.IsNullOrEmpty(image.Url))
            {
                Base.Log.WriteWarning("[Drops] affinity '{0}': album Image carries no Url", track.Title);
                return null;
            }

            return image.Url;
        }
            
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares every list, dictionary and the
        /// reference tracker with this instance.
        /// </summary>
        protected override LibraryPerformerDetails Copy()
            => (LibraryPerformerDetails)MemberwiseClone();
            
        internal LibraryPerformer LibraryPerformer=>_libraryperformer;

        //###########################################################
        #region Dual Frame Interface

        public Api.DataList<Api.MediaSource> AvailableSources           => _availablesources;
        /// <summary>
        /// The lite properties below forward to the library performer, which the constructor also
        /// stored as _performerlite.
        /// </summary>
        public Api.Image?                    Avatar                     => _performerlite.Avatar;
        public int?                          AvatarCount                => _performerlite.AvatarCount;
        public Api.Image?                    Photo                      => _performerlite.Photo;
        public int?                          PhotoCount                 => _performerlite.PhotoCount;
        public bool                          HasLegacyImage             => _performerlite.HasLegacyImage;
        public long                          PerformerId                => _performerlite.PerformerId;
        public long?                         ZalsabexPerformerId            => _performerlite.ZalsabexPerformerId;

        /// <summary>
        /// Every instance reports the core module's broker.
        /// </summary>
        public Api.Broker                    Broker                     => Modules.Core.Api;
        public Api.MediaSource               Source                     => Api.MediaSource.Library;
        public string                        Name                       => _performerlite.Name;
        public string                        LastFirstName              => _performerlite.LastFirstName;
        public string                        LastFirstSortKey           => _performerlite.LastFirstSortKey;
        public Api.LocalizedTextLookup       LocalizedName              => _performerlite.LocalizedName;
        public string                        Description                => _performerlite.Description;
        public string                        SortKey                    => _performerlite.SortKey;
        public string                        FilterKey                  => _performerlite.FilterKey;

        public Api.ProfileData<bool>         IsFavorite                 => _performerlite.IsFavorite;
        public Api.ProfileData<bool>         IsBanned                   => _performerlite.IsBanned;
        public Api.ProfileData<bool>         IsListenLater              => _performerlite.IsListenLater;
        public Api.ProfileData<bool>         IsDiscoveryStripHidden     => _performerlite.IsDiscoveryStripHidden;
        public bool GetIsListenLater(Guid profileid) => Read( self => self._performerlite.GetIsListenLater(profileid) );

        public int?                          MainPerformerAlbumCount            => _performerlite.MainPerformerAlbumCount;
        public int?                          MainPerformerAlbumCountIncludingHidden => _performerlite.MainPerformerAlbumCountIncludingHidden;
        public int?                          WorkCount                          => _performerlite.WorkCount;
        public Api.ProfileData<Api.PlayInfo> PlayInfo                           => _performerlite.PlayInfo;
        public Api.ProfileData<int>          FavoriteCount                      => _performerlite.FavoriteCount;
        
        public Api.PerformerType             Type                       => _libraryperformer.SafeType;

        /// <summary>
        /// Holds the classical biography whenever the data has one, because _Compute prefers it;
        /// ClassicalBiography is therefore always null here.
        /// </summary>
        public Api.Biography?                Biography                  => Read( self => self._biography );
        public Api.Biography?                ClassicalBiography         => null;
        public string?                       BirthPlace                 => Read( self => self._data.BirthPlace );
        public string?                       DeathPlace                 => Read( self => self._data.DeathPlace );
        public NullDate                      BirthDate                  => _libraryperformer.SafeBirthDate;
        public NullDate                      DeathDate                  => _libraryperformer.SafeDeathDate;
        public string?                       Country                    => Read( self => self._data.Country );
        public YearRange                     YearsActive                => Read( self => self._data.YearsActive.ToYearRange() );

        public Api.DataList<Api.TagLite>     PerformerTags              => _performerlite.PerformerTags;
        public Api.DataList<Api.TagLite>     ComposerTags               => _performerlite.ComposerTags;

        public Api.DataList<long>            SourcePerformerIds         => _libraryperformer.SafeSourceIds;
        /// <summary>
        /// Set by _Compute from the metadata id or the first source id.
        /// </summary>
        public Sooid?                        ExternalPerformerId        => _externalperformerid;


        public bool                          IsExportSupported          => _performerlite.IsExportSupported;
        public bool                          IsIdentified               => _libraryperformer.IsIdentified;
        
        public bool                          IsComposerExportSupported  => _performerlite.IsComposerExportSupported;
        public bool                          IsComposerInteresting      => _performerlite.IsComposerInteresting;
        public bool                          IsPerformerInteresting     => _performerlite.IsPerformerInteresting;
        public bool                          IsProductionInteresting    => _performerlite.IsProductionInteresting;
        public bool                          IsVariousArtists           => _performerlite.IsVariousArtists;
        public bool                          IsUnknownComposer          => _performerlite.IsUnknownComposer;
        public bool                          IsNameOnly                 => _performerlite.IsNameOnly;
        public bool                          IsClassicalComposer        => _performerlite.IsClassicalComposer;

        public Api.DataList<string>          Genres                     => _libraryperformer.SafeGenres;
        public Api.DataList<string>          LocalGenres                => _libraryperformer.SafeLocalGenres;
        public Api.DataList<string>          MetadataGenres             => _libraryperformer.SafeMetadataGenres;
        public Api.DataList<string>          EditGenres                 => _libraryperformer.SafeEditGenres;
        public Api.DataList<string>          Periods                    => _libraryperformer.SafePeriods;
        public Api.DataList<Api.RelatedUrl>  RelatedUrls                => _relatedurls;

        /// <summary>
        /// Library catalog systems merged with any learned from streaming work queries, with "WoO"
        /// removed.
        /// </summary>
        public Api.DataList<string>          CatalogNumberingSystemNames => _numberingsystems;

        public bool                          IsAvailable                => _libraryperformer.SafeHasReferences;
        /// <summary>
        /// True while any streaming load started by _RefreshStreamingData is still outstanding.
        /// </summary>
        public bool                          IsLoading                  => Read( self => self._isloading );
        
        public double?                       PerformerPopularity        => _performerlite.PerformerPopularity;
        public double?                       ComposerPopularity         => _performerlite.ComposerPopularity;
        public double?                       Classicalness              => _performerlite.Classicalness;
        public double?                       Composerness               => _performerlite.Composerness;
        public double?                       Conductorness              => _performerlite.Conductorness;
        public double?                       Ensembleness               => _performerlite.Ensembleness;
        public double?                       Producerness               => _performerlite.Producerness;
        public double?                       AlbumArtistness            => _performerlite.AlbumArtistness;
        public double?                       Performerness              => _performerlite.Performerness;

        public Api.DataList<Api.PerformerLite> Members                  => _libraryperformer.SafeMembers;
        public Api.DataList<Api.PerformerLite> Conductors               => _libraryperformer.SafeConductors;
        public Api.DataList<Api.PerformerLite> Founders                 => _libraryperformer.SafeFounders;
        
        /// <summary>
        /// Becomes true once streaming relationships were merged or found unavailable; nothing here
        /// resets it to false.
        /// </summary>
        public bool                          RelationshipsReady         => Read( self=>self._relationships_ready );
        public Api.DataList<Api.PerformerLite> Conducted                => _conducted; 
        public Api.DataList<Api.PerformerLite> Founded                  => _founded;
        public Api.DataList<Api.PerformerLite> AlsoPerformedAs          => _alsoperformedas;
        public Api.DataList<Api.PerformerLite> MemberOf                 => _memberof;
        public Api.DataList<Api.PerformerLite> SimilarTo                => _similarto;
        public Api.DataList<Api.PerformerLite> ComposerSimilarTo        => _composersimilarto;
        public Api.DataList<Api.PerformerLite> Influenced               => _influenced;
        public Api.DataList<Api.PerformerLite> Followed                 => _followed;
        public Api.DataList<Api.PerformerLite> CollaboratorWith         => _collaboratorwith;
        public Api.DataList<Api.PerformerLite> IsAssociatedWith         => _isassociatedwith;
        public Api.DataList<Api.PerformerLite> StudiedWith              => _studiedwith;
        
        public Api.DataList<Api.PerformerLite> RelativeOf               => _relativeof; 
        public Api.DataList<Api.PerformerLite> SiblingOf                => _siblingof; 
        public Api.DataList<Api.PerformerLite> ChildOf                  => _childof; 
        public Api.DataList<Api.PerformerLite> ParentOf                 => _parentof; 
        public Api.DataList<Api.PerformerLite> GrandparentOf            => _grandparentof;
        public Api.DataList<Api.PerformerLite> GrandchildOf             => _grandchildof; 
        public Api.DataList<Api.PerformerLite> MarriedTo                => _marriedto;

        /// <summary>
        /// Starts an album query for one source. Library queries translate the mode into library
        /// criteria. The streaming source hands the performer id and source ids to the metadata
        /// layer. Any other source gets an empty query. Unsupported modes answer NotSupported
        /// without querying.
        /// </summary>
        public void GetAlbums( Sooid profileid, Api.MediaSource source, Api.GetAlbumsMode mode, Api.PerformerAlbumQueryCriteria criteria, ResultCallback<Api.Query<Api.AlbumLite>> cb_result )
        {
            if(source == Api.MediaSource.Library)
            {
                // Convert the criteria into a library-specific format, and also manually work out the requirements.
                Api.AlbumQueryCriteria critLibrary = new Api.AlbumQueryCriteria()
                {
                    Ordering            = criteria.Ordering,
                    IncludeHidden       = criteria.IncludeHidden,
                    LanguagePreferences = new List<string>(criteria.LanguagePreferences)
                };

                switch(mode)
                {
                    // MainAlbums needs this performer as main performer on albums of type Main,
                    // Single, Compilation or Production.
                    case Api.GetAlbumsMode.MainAlbums           : critLibrary.RequireMainPerformers.Add(_performerlite); critLibrary.RequireTypes.Add(Api.AlbumType.Main); critLibrary.RequireTypes.Add(Api.AlbumType.Single); critLibrary.RequireTypes.Add(Api.AlbumType.Compilation); critLibrary.RequireTypes.Add(Api.AlbumType.Production); break; //Exclude: AlbumType.Classical, AlbumType.Opera are not included
                    // OtherAlbums excludes exactly the four types that MainAlbums requires, so
                    // for this performer's main albums the two modes never overlap.
                    case Api.GetAlbumsMode.OtherAlbums          : critLibrary.RequireMainPerformers.Add(_performerlite); critLibrary.ExcludeTypes.Add(Api.AlbumType.Main);    critLibrary.ExcludeTypes.Add(Api.AlbumType.Single);    critLibrary.ExcludeTypes.Add(Api.AlbumType.Compilation);    critLibrary.ExcludeTypes.Add(Api.AlbumType.Production); break; //Include: Album, Ep, Single, Compilation, ProductionAlbum otherwise albums can be clumped in 'other' sections.
                    // AppearsOn: the performer is on the album but is not one of its main
                    // performers.
                    case Api.GetAlbumsMode.AppearsOn            : critLibrary.RequirePerformers.Add(_performerlite); critLibrary.ExcludeMainPerformers.Add(_performerlite); break;
                    // Production: the performer holds a production credit on an album where they
                    // are not a main performer.
                    case Api.GetAlbumsMode.Production           : critLibrary.RequireProduction.Add(_performerlite); critLibrary.ExcludeMainPerformers.Add(_performerlite); break;

                    default:                                      cb_result(Base.Status.NotSupported); return;
                }
                // The library query answers cb_result directly; this overload posts nothing
                // itself.
                _library.LibraryApi.AlbumQuery(profileid, critLibrary, cb_result);
            }
            else if(source==Api.MediaSource.Qobuz)
                _library.State.Metadata.PerformerAlbumQuery( _library.State.Metadata.StreamingContext, PerformerId, SourcePerformerIds, profileid, mode, criteria, cb_result );
            else 
                cb_result(new EmptyQuery<Api.AlbumLite>());
        }
        
        /// <summary>
        /// Multi-source version that runs on this object's thread and answers on the client
        /// context. A lone Library source is wrapped in a pass-through versions query; otherwise
        /// each source's query is collected and merged into one AlbumLiteVersionsQuery. Either kind
        /// is registered with the query manager and rebuilt whenever an underlying query changes.
        /// </summary>
        public void GetAlbums( Sooid profileid, IList<Api.MediaSource> sources, Api.GetAlbumsMode mode, Api.PerformerAlbumQueryCriteria criteria, ResultCallback<Api.Query<Api.AlbumLiteVersions>> cb_result )
        {
            Post(clientcx=>
            {
                // Shortcut - local db result only
                if(sources.Count==1 && sources.First() == Api.MediaSource.Library)
                {
                    foreach(Api.MediaSource source in sources)
                        GetAlbums( profileid, source, mode, criteria, 
                                   result => {
                                        if(result.IsSuccess)
                                        {
                                            // Wraps the library result without merging; its
                                            // Changed handler keeps the wrapper in step.
                                            Metadata.PassThroughAlbumLiteVersionsQuery localcrit = new Metadata.PassThroughAlbumLiteVersionsQuery(profileid, result.Value, criteria);
                                            Query<Eldelin.Broker.AlbumLiteVersions,Api.AlbumLiteVersions,MediaThread> querylocal = new Query<Eldelin.Broker.AlbumLiteVersions,Api.AlbumLiteVersions,MediaThread>(localcrit, clientcx.OwnerToken);
                                            _querymanager.Manage(querylocal);
                                            result.Value.Changed += results => querylocal.Rebuild();
                                            clientcx.Post( ()=>cb_result(new Base.Result<Api.Query<Api.AlbumLiteVersions>>(querylocal)) );
                                        }
                                        else
                                        {
                                            clientcx.Post( ()=>cb_result(new Base.Result<Api.Query<Api.AlbumLiteVersions>>(result)) );
                                        }
                                    });
                }
                // Aggregated queries
                else
                {
                    // One count per source plus one for the call after the loop, so the merge
                    // cannot complete while requests are still being issued, even if callbacks run
                    // synchronously. Example: two sources start at 3, two successes bring it to 1,
                    // and the final call brings it to 0.
                    int left        = sources.Count+1;
                    List<Api.Query<Api.AlbumLite>> queries = new List<Api.Query<Api.AlbumLite>>();
                    
                    // Called for each success and each NotFound failure; when the count reaches
                    // zero it builds the merged query from the collected results.
                    void QueryFail()
                    {
                        if(--left==0)
                        {
                            // Construct a Metadata.AlbumLiteVersionsQuery from all results
                            Metadata.AlbumLiteVersionsQuery querycriteria = new Metadata.AlbumLiteVersionsQuery(profileid, queries, criteria, _library);
                            Query<Eldelin.Broker.AlbumLiteVersions,Api.AlbumLiteVersions,MediaThread> query = new Query<Eldelin.Broker.AlbumLiteVersions,Api.AlbumLiteVersions,MediaThread>(querycriteria, clientcx.OwnerToken);
                            _querymanager.Manage(query);
                            // Any change in a source query rebuilds the merged query.
                            foreach(Api.Query<Api.AlbumLite> qq in queries)
                                qq.Changed += results => query.Rebuild();                
                            clientcx.Post( ()=>cb_result(new Base.Result<Api.Query<Api.AlbumLiteVersions>>(query)) );
                        }
                    }

                    ResultCallback<Api.Query<Api.AlbumLite>>? querycb;

                    foreach(Api.MediaSource source in sources)
                        GetAlbums( profileid, source, mode, criteria, 
                                   querycb = result => { 
                                                           // Other failure statuses are reported to the caller
                                                           // instead of counting down.
                                                           if(result.IsSuccess)
                                                           {
                                                               queries.Add(result.Value);
                                                               QueryFail();
                                                            }
                                                            else
                                                            {
                                                                // Some queries expected to fail, e.g., when there is no Qobuz user.
                                                                if(result.Status == Base.Status.NotFound)
                                                                    QueryFail();
                                                                else
                                                                    clientcx.Post( ()=>cb_result(new Base.Result<Api.Query<Api.AlbumLiteVersions>>(result)) );
                                                            }
                                                         
                                                       });
                    // Consumes the extra count that left started with.
                    QueryFail();
                }
            });
        }

        /// <summary>
        /// Union of catalog system names from the performer's library works and from streaming,
        /// deduplicated, with "WoO" removed.
        /// </summary>
        void _UpdateNumberingSystems()
        {
            // Rebuilt or amended during _Compute()
            _numberingsystems.Replace(  _libraryperformer.Works.SelectMany(x=>x.CatalogNumbers).Select(x=>x.SystemName)
                                       .Concat(_streaming_numberingsystems)
                                       .Distinct()
                                       .Where(x=>x != "WoO")
                                       .ToList());
        }
        
        /// <summary>
        /// Library: works composed by this performer, filtered by text. Streaming: a metadata query
        /// whose successful results also feed the numbering systems. Other sources get an empty
        /// query.
        /// </summary>
        public virtual void GetWorks( Sooid profileid, Api.MediaSource source, Api.GetWorksMode mode, Api.PerformerWorkQueryCriteria criteria,
                                      ResultCallback<Api.Query<Api.WorkLite>> cb_result )
        {
            if(source == Api.MediaSource.Library)
            {
                // Convert the criteria into a library-specific format, and also manually work out the requirements.
                var workcriteria = new Api.WorkQueryCriteria()
                {
                    Ordering = criteria.Ordering,
                    RequireComposers = { _performerlite },
                    TextFilter = criteria.TextFilter
                };
                
                _library.LibraryApi.WorkQuery( profileid, workcriteria, cb_result );
                return;
            }
            else if(source == Api.MediaSource.Qobuz)
            {
                _library.State.Metadata.PerformerWorkQuery( _library.State.Metadata.StreamingContext, PerformerId, _libraryperformer.SourceIds, profileid, mode, criteria,
                                                            result =>{
                                                                            if(result.IsSuccess)
                                                                            {
                                                                                // The update is posted back to this object's thread,
                                                                                // while cb_result below is called directly without
                                                                                // waiting for it.
                                                                                Post( ()=>
                                                                                       {
                                                                                            // Replaces rather than appends, so only the latest
                                                                                            // successful streaming query decides the streaming
                                                                                            // system names.
                                                                                            _streaming_numberingsystems.Replace( result.Value.SelectMany(x=>x.CatalogNumbers).Select(x=>x.SystemName).Distinct().ToList() );
                                                                                            WriteBarrier();   
                                                                                            _UpdateNumberingSystems();
                                                                                            NotifyChanged();
                                                                                      });
                                                                            }
                                                                            cb_result(result); 
                                                                       });
            }
            else
                cb_result(new EmptyQuery<Api.WorkLite>());
        }

        public event Action<Api.Performer,Api.PerformerBase> Deleted                {add=>AddHandler(     DeletedEvent, value); remove=>RemoveHandler(     DeletedEvent, value );}
        public event Action<Api.Performer>                   AvailableSourcesChanged{add=>AddHandler(     AvailableSourcesChangedEvent, value); remove=>RemoveHandler( AvailableSourcesChangedEvent, value );}

        public event Action<Api.PerformerLite>       Changed                { add=>AddHandler(        ChangedEvent, value); remove=>RemoveHandler(        ChangedEvent, value );}

        /// <summary>
        /// Event keys are static and shared by all instances; handlers go through the base class
        /// AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        private static Event<Action<Api.Performer,Api.PerformerBase>> DeletedEvent = new Event<Action<Api.Performer,Api.PerformerBase>>();
        private static Event<Action<Api.Performer>>                   AvailableSourcesChangedEvent = new Event<Action<Api.Performer>>();
        private static Event<Action<Api.PerformerLite>>               ChangedEvent = new Event<Action<Api.PerformerLite>>();
        internal void NotifyChanged()
            => FireEvent( ChangedEvent, h=>h(this) );
        
        #endregion

        //###########################################################                              

        public void Destroy()
        {
            // Drops the current owner's hold. Once no hold remains, OnDirty and EndMutation ignore
            // library changes.
            _refs.ReleaseForCurrentOwner();
        }
        
        /// <summary>
        /// Adds a hold and recomputes at once, so the new owner sees current data even if mutations
        /// were skipped while the object was unreferenced.
        /// </summary>
        internal void Retain( object owner )
        {
            _refs.Retain(owner);
            _Compute();
        }

        public void ReleaseAllForOwner( object owner )
        {
            _refs.ReleaseAllForOwner(owner);
        }

        internal void ReleaseOnceFor(object owner)
        {
            _refs.ReleaseOnceFor(owner);
        }        

        readonly QueryManager _querymanager;

        readonly Library _library;
        readonly LibraryPerformer _libraryperformer;
        readonly Api.PerformerLite _performerlite;
        readonly ConnectionScopedRefs<MediaThread> _refs;
        /// <summary>
        /// Set once the performer has lost its library references and Deleted has fired.
        /// </summary>
        bool    _deleted;
        /// <summary>
        /// Set by OnDirty and the streaming callbacks; EndMutation consumes it.
        /// </summary>
        bool    _dirty;
        /// <summary>
        /// Loaded by _Compute from the library database.
        /// </summary>
        PerformerData?             _data;
        Api.Biography?             _biography;
        /// <summary>
        /// Best-track lists per profile, pruned by _UpdateBestTracks on each _Compute.
        /// </summary>
        readonly Dictionary<Sooid,SharedList<Api.TrackLite>> _besttracks;
        readonly SharedList<string> _numberingsystems;
        readonly SharedList<Api.PerformerLite> _alsoperformedas;
        readonly SharedList<Api.PerformerLite> _conducted;
        readonly SharedList<Api.PerformerLite> _founded;
        
        readonly SharedList<Api.PerformerLite> _memberof;
        readonly SharedList<Api.PerformerLite> _similarto;
        readonly SharedList<Api.PerformerLite> _composersimilarto;
        readonly SharedList<Api.PerformerLite> _influenced;
        readonly SharedList<Api.PerformerLite> _followed;
        readonly SharedList<Api.PerformerLite> _collaboratorwith;
        readonly SharedList<Api.PerformerLite> _isassociatedwith;
        readonly SharedList<Api.PerformerLite> _studiedwith;
        readonly SharedList<Api.PerformerLite> _relativeof;
        readonly SharedList<Api.PerformerLite> _siblingof;
        readonly SharedList<Api.PerformerLite> _childof;
        readonly SharedList<Api.PerformerLite> _parentof;
        readonly SharedList<Api.PerformerLite> _grandparentof;
        readonly SharedList<Api.PerformerLite> _grandchildof;
        readonly SharedList<Api.PerformerLite> _marriedto;
        readonly SharedList<Api.RelatedUrl>    _relatedurls;
        Api.PersistentPerformerId              _persistent_id;

        // Holds MediaSources that can be displayed
        Api.DataList<Api.MediaSource> _availablesources;
        
        Sooid?                 _externalperformerid; 
        bool _isloading;
        /// <summary>
        /// Set once by the streaming path; read through RelationshipsReady.
        /// </summary>
        bool                   _relationships_ready;
        readonly Dictionary<(Sooid profileid,int max),IList<DropsHelpers.AffinityTrack>> _affinitycache;

        /// <summary>
        /// Set by ActivateFull; _RefreshStreamingData does nothing while it is false.
        /// </summary>
        bool                  _full;
        /// <summary>
        /// Last logged-in set seen; a refresh with an equal set returns early.
        /// </summary>
        HashSet<Api.MediaSource>?   _last_services_loggedin;
        List<string>          _streaming_numberingsystems;
        /// <summary>
        /// Bumped per streaming lookup so that results from older lookups are dropped.
        /// </summary>
        int                   _refresh_streaming_seq;
        /// <summary>
        /// Outstanding streaming loads; _SetLoading derives _isloading from it.
        /// </summary>
        int loadingOpCount;
    }
}
