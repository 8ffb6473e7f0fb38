/*
 * Handles favorite, ban and clear requests for tracks, albums, performers and works, and maps
 * those items to persistent ids. Public entry points reject a null argument at once. Otherwise
 * they defer the work through Post, wait on EnsureLoaded, and resolve each base object through
 * _library first and then the metadata cache. Results go back through the client context's Post.
 * Internal FavoriteOrBan overloads split an item into media, content, source and library ids, pass
 * them to ReportFavoriteOrBan for the recents list and analytics, and then store the state with
 * _SetMediaState. Persistent-id lookups use a library object's own ToPersistentId and otherwise
 * wrap the raw id as an external id when its type qualifies.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Base;
using Zalsabex.Concurrency;
using HttpClient = System.Net.Http.HttpClient;
using Thread = System.Threading.Thread;
using Logger = Zalsabex.Logging.Logger;
using Event = Zalsabex.Analytics.Event;

using Zalsabex.Broker.Api;

using PlatformTools;

using Utils = Zalsabex.Broker.Api.Utils;

namespace Zalsabex.Broker.Music
{
   public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary
   {
      /// <summary>
      /// Applies the side effects of a favorite or ban change: it picks an analytics event name
      /// from the state, adds a Recent entry for favorites, and reports the event. Callers pass ids
      /// by position in this order: the media id, then the content, metadata (source) and library
      /// ids.
      /// </summary>
      void ReportFavoriteOrBan( Sooid profileid, string dtype, FavoriteBanState state,
         Sooid? mediaid = null, Sooid? contentid = null, Sooid? metadataid = null, Sooid? libraryid = null )
      {
         string eventname;

         // Each FavoriteOrBan overload calls this method before _SetMediaState. A state outside
         // the three handled values therefore throws ArgumentException before anything is stored.
         switch ( state )
         {
            case FavoriteBanState.Favorite:
               eventname = "core.library.favorite";

               // A Recent is recorded only when at least one of the content, metadata or library
               // ids exists. For example, when only libraryid is set, the entry still gets
               // written, and ContentId and MetadataId are built from null ids.
               if ( ( contentid ?? metadataid ?? libraryid ) != null )
               {
                  _library.RecordRecent( new Recent()
                  {
                     ProfileId = profileid.GuidData,
                     Time = RealTime.UtcNow,
                     DataType = dtype,
                     Type = "favorite",
                     ContentId = TinySooid.Get( contentid ),
                     MetadataId = TinySooid.Get( metadataid ?? contentid ),
                     LibraryId = TinySooid.Get( libraryid )
                  } );
               }

               break;
            case FavoriteBanState.Ban:
               eventname = "core.library.ban";
               break;
            // None means the favorite or ban is cleared. It gets its own event name and, unlike
            // Favorite, no Recent entry.
            case FavoriteBanState.None:
               eventname = "core.library.unfavoriteban";
               break;
            default:
               throw new ArgumentException();
         }

         // Without a metadata id no analytics event is sent at all. The caller still stores the
         // new state.
         if ( metadataid != null )
         {
            Analytics.EventManager.Instance.Report(
               new Event()
               {
                  Type = eventname,
                  Properties =
                  {
                     { "item_type", dtype },
                     { "media_id", mediaid },
                     { "library_id", libraryid },
                     { dtype + "_id", metadataid != null ? metadataid.Value.ToString() : null },
                     { "content_id", contentid },
                     { "profile_id", profileid.GuidData.ToString() },
                  }
               } );
         }
      }

      /// <summary>
      /// Splits a track into the ids that ReportFavoriteOrBan and _SetMediaState expect, then calls
      /// both in that order on the current thread, with no Post.
      /// </summary>
      internal void FavoriteOrBan( Sooid profileid, TrackLite track, FavoriteBanState state )
      {
         long sid;
         long? licid, sourceid, mediaid;

         // For a library track the library id is always its TrackId. The media id switches to
         // ServiceTrackId only when Utils.IsServiceMedia accepts it. Example: TrackId 10 with an
         // accepted service id S gives sid S, licid 10 and mediaid S; without one it gives sid 10,
         // licid 10 and mediaid null.
         if ( track is LibraryTrack t )
         {
            var isservicetrackid = t.ServiceTrackId != null && Utils.IsServiceMedia( t.ServiceTrackId.Value );

            sid = !isservicetrackid ? t.TrackId : t.ServiceTrackId!.Value;
            licid = t.TrackId;
            sourceid = TinySooid.Get( track.GetSourceId() );
            mediaid = isservicetrackid ? t.ServiceTrackId!.Value : null;
         }
         else
         {
            // A track outside the library has no library id, and its TrackId serves as both the
            // media id and the content id.
            sid = track.TrackId;
            licid = null;
            sourceid = TinySooid.Get( track.GetSourceId() );
            mediaid = track.TrackId;
         }

         // By position, sid becomes mediaid, mediaid becomes contentid, sourceid becomes
         // metadataid and licid becomes libraryid in ReportFavoriteOrBan.
         ReportFavoriteOrBan( profileid, "track",
            state, TinySooid.Get( sid ), TinySooid.Get( mediaid ),
            TinySooid.Get( sourceid ), TinySooid.Get( licid ) );

         // The stored state uses the same mapping as the report: sid as media id, mediaid as
         // content id, sourceid as metadata id and licid as library id.
         _SetMediaState(
            profileid,
            mediaid: sid,
            state: ConvertMediaState( state ),
            libraryid: licid,
            metadataid: sourceid,
            contentid: mediaid );
      }

      /// <summary>
      /// Single-track entry point. A null trackbase is answered synchronously on the calling
      /// thread; every other outcome arrives later through clientcx.
      /// </summary>
      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] TrackBase trackbase,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( trackbase == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null trackbase parameter in FavoriteOrBan" ) );
            return;
         }

         // Post defers the lookup and the state change. clientcx is the context the result is
         // posted back through.
         Post( clientcx =>
         {
            // When EnsureLoaded returns false the lambda returns without posting a result of its
            // own; cb_result has already been handed to EnsureLoaded.
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            // The library is tried first and the metadata cache second. An item missing from the
            // library can therefore still be favorited or banned if its metadata is cached.
            var track = ( TrackLite )_library.GetTrackById( trackbase.TrackId ) ??
                        _state.Metadata.GetCachedTrackLite( trackbase.TrackId );

            if ( track != null )
            {
               FavoriteOrBan( profileid, track, state );

               clientcx.Post( () => cb_result( Status.Success ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Album version of the track split: SafeServiceAlbumId takes the place of ServiceTrackId,
      /// including the Utils.IsServiceMedia check.
      /// </summary>
      internal void FavoriteOrBan( Sooid profileid, AlbumLite album, FavoriteBanState state )
      {
         long sid;
         long? licid, sourceid, mediaid;

         if ( album is LibraryAlbum t )
         {
            var isserviceid = t.SafeServiceAlbumId != null && Utils.IsServiceMedia( t.SafeServiceAlbumId.Value );

            sid = !isserviceid ? t.AlbumId : t.SafeServiceAlbumId!.Value;
            licid = t.AlbumId;
            sourceid = TinySooid.Get( album.GetSourceId() );
            mediaid = isserviceid ? t.SafeServiceAlbumId!.Value : null;
         }
         else
         {
            sid = album.AlbumId;
            licid = null;
            sourceid = TinySooid.Get( album.GetSourceId() );
            mediaid = album.AlbumId;
         }

         ReportFavoriteOrBan( profileid, "album",
            state, TinySooid.Get( sid ), TinySooid.Get( mediaid ),
            TinySooid.Get( sourceid ), TinySooid.Get( licid ) );

         _SetMediaState(
            profileid,
            mediaid: sid,
            state: ConvertMediaState( state ),
            libraryid: licid,
            metadataid: sourceid,
            contentid: mediaid );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] AlbumBase albumbase,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( albumbase == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null albumbase parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            // This lookup passes false and true to GetAlbumById, while the batch album overload
            // passes only the id, so the two paths may resolve an id differently.
            var album = ( AlbumLite )_library.GetAlbumById( albumbase.AlbumId, false, true ) ??
                        _state.Metadata.GetCachedAlbumLite( albumbase.AlbumId );

            if ( album != null )
            {
               FavoriteOrBan( profileid, album, state );

               clientcx.Post( () => cb_result( Status.Success ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Performer version: ExternalPerformerId becomes the media id whenever it is present, with
      /// no Utils.IsServiceMedia check. Example: PerformerId 7 with external id E gives sid E,
      /// licid 7 and mediaid E; without E it gives sid 7, licid 7 and mediaid null.
      /// </summary>
      internal void FavoriteOrBan( Sooid profileid, PerformerLite performer, FavoriteBanState state )
      {
         long sid;
         long? licid, sourceid, mediaid;

         if ( performer is LibraryPerformer t )
         {
            var surrogateid = t.ExternalPerformerId;

            sid = surrogateid ?? t.PerformerId;
            licid = t.PerformerId;
            sourceid = TinySooid.Get( performer.GetSourceId() );
            mediaid = surrogateid;
         }
         else
         {
            // A performer outside the library has no library id, and its PerformerId is used as
            // both the media id and the content id.
            sid = performer.PerformerId;
            licid = null;
            sourceid = TinySooid.Get( performer.GetSourceId() );
            mediaid = performer.PerformerId;
         }

         ReportFavoriteOrBan( profileid, "performer",
            state, TinySooid.Get( sid ), TinySooid.Get( mediaid ),
            TinySooid.Get( sourceid ), TinySooid.Get( licid ) );

         _SetMediaState(
            profileid,
            mediaid: sid,
            state: ConvertMediaState( state ),
            libraryid: licid,
            metadataid: sourceid,
            contentid: mediaid );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] PerformerBase performerbase,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( performerbase == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null performerbase parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var performer = ( PerformerLite )_library.GetPerformerById( performerbase.PerformerId ) ??
                            _state.Metadata.GetCachedPerformerLite( performerbase.PerformerId );

            if ( performer != null )
            {
               FavoriteOrBan( profileid, performer, state );

               clientcx.Post( () => cb_result( Status.Success ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Work version, built the same way as the performer one but using ExternalWorkId as the
      /// surrogate media id.
      /// </summary>
      internal void FavoriteOrBan( Sooid profileid, WorkLite work, FavoriteBanState state )
      {
         long sid;
         long? licid, sourceid, mediaid;

         if ( work is LibraryWork t )
         {
            var surrogateid = t.ExternalWorkId;

            sid = surrogateid ?? t.WorkId;
            licid = t.WorkId;
            sourceid = TinySooid.Get( work.GetSourceId() );
            mediaid = surrogateid;
         }
         else
         {
            sid = work.WorkId;
            licid = null;
            sourceid = TinySooid.Get( work.GetSourceId() );
            mediaid = work.WorkId;
         }

         ReportFavoriteOrBan( profileid, "work",
            state, TinySooid.Get( sid ), TinySooid.Get( mediaid ),
            TinySooid.Get( sourceid ), TinySooid.Get( licid ) );

         _SetMediaState(
            profileid,
            mediaid: sid,
            state: ConvertMediaState( state ),
            libraryid: licid,
            metadataid: sourceid,
            contentid: mediaid );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] WorkBase workbase,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( workbase == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null workbase parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var work = ( WorkLite )_library.GetWorkById( workbase.WorkId ) ??
                       _state.Metadata.GetCachedWorkLite( workbase.WorkId );

            if ( work != null )
            {
               FavoriteOrBan( profileid, work, state );

               clientcx.Post( () => cb_result( Status.Success ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Batch track entry point. A null collection is rejected up front, null elements are passed
      /// over by SkipNullBatchElements, and ids that neither source knows are ignored.
      /// </summary>
      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] IEnumerable<TrackBase> tracks,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( tracks == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null tracks parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            // Each item is looked up and stored on its own within the single posted call. An item
            // that cannot be found does not stop the rest.
            foreach ( var trackbase in SkipNullBatchElements( tracks ) )
            {
               var track = ( TrackLite )_library.GetTrackById( trackbase.TrackId ) ??
                           _state.Metadata.GetCachedTrackLite( trackbase.TrackId );

               if ( track != null )
               {
                  FavoriteOrBan( profileid, track, state );
               }
            }

            // Success is reported even for an empty collection or when no item was found, so the
            // status does not tell the caller which ids were applied.
            clientcx.Post( () => cb_result( Status.Success ) );
         } );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] IEnumerable<AlbumBase> albums,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( albums == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null albums parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            foreach ( var albumbase in SkipNullBatchElements( albums ) )
            {
               // This lookup calls GetAlbumById with only the id, unlike the single-album
               // overload, which passes two extra arguments.
               var album = ( AlbumLite )_library.GetAlbumById( albumbase.AlbumId ) ??
                           _state.Metadata.GetCachedAlbumLite( albumbase.AlbumId );

               if ( album != null )
               {
                  FavoriteOrBan( profileid, album, state );
               }
            }

            clientcx.Post( () => cb_result( Status.Success ) );
         } );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] IEnumerable<PerformerBase> performers,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( performers == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null performers parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            foreach ( var performerbase in SkipNullBatchElements( performers ) )
            {
               var performer = ( PerformerLite )_library.GetPerformerById( performerbase.PerformerId ) ??
                               _state.Metadata.GetCachedPerformerLite( performerbase.PerformerId );

               if ( performer != null )
               {
                  FavoriteOrBan( profileid, performer, state );
               }
            }

            clientcx.Post( () => cb_result( Status.Success ) );
         } );
      }

      public void FavoriteOrBan( Sooid profileid,
                                 [NotNull] IEnumerable<WorkBase> works,
                                 FavoriteBanState state,
                                 [NotNull] ResultCallback cb_result )
      {
         if ( works == null )
         {
            cb_result( new Result( Status.InvalidArgument, "got null works parameter in FavoriteOrBan" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            foreach ( var workbase in SkipNullBatchElements( works ) )
            {
               var work = ( WorkLite )_library.GetWorkById( workbase.WorkId ) ??
                          _state.Metadata.GetCachedWorkLite( workbase.WorkId );

               if ( work != null )
               {
                  FavoriteOrBan( profileid, work, state );
               }
            }

            clientcx.Post( () => cb_result( Status.Success ) );
         } );
      }

      /// <summary>
      /// Clears the favorite or ban on raw media ids using only the metadata cache; ids not cached
      /// there are skipped. It runs directly on the calling thread without Post or EnsureLoaded. A
      /// null mediaids throws as soon as the foreach starts.
      /// </summary>
      internal void UnbanMediaIds( Sooid profileid, IEnumerable<long> mediaids )
      {
         foreach ( var mediaid in mediaids )
         {
            if ( Utils.IsTrackId( mediaid ) )
            {
               var tid = _state.Metadata.GetCachedTrackLite( mediaid );

               if ( tid != null )
               {
                  FavoriteOrBan( profileid, tid, FavoriteBanState.None );
               }
            }

            // The album check is a separate if rather than an else. An id accepted by both
            // IsTrackId and IsAlbumId is therefore cleared both as a track and as an album.
            if ( Utils.IsAlbumId( mediaid ) )
            {
               var aid = _state.Metadata.GetCachedAlbumLite( mediaid );

               if ( aid != null )
               {
                  FavoriteOrBan( profileid, aid, FavoriteBanState.None );
               }
            }
         }
      }

      /// <summary>
      /// Resolves an album to a persistent id. A library album supplies its own id through
      /// ToPersistentId. Otherwise an id whose type passes Utils.IsServiceMedia is wrapped as the
      /// only external album id, and anything else gives null, which callers turn into NotFound or
      /// drop.
      /// </summary>
      PersistentAlbumId _GetPersistentAlbumId( [NotNull] AlbumBase albumbase )
      {
         // This lookup passes true and false, a different flag pair from the FavoriteOrBan album
         // lookups.
         var album = ( LibraryAlbum )_library.GetAlbumById( albumbase.AlbumId, true, false );

         if ( album != null )
         {
            return album.ToPersistentId();
         }

         // The type is read from the raw id with TinySooid.GetType, so the wrap works even for an
         // album unknown to both the library and the metadata cache.
         if ( Utils.IsServiceMedia( TinySooid.GetType( albumbase.AlbumId ) ) )
         {
            return new PersistentAlbumId() { ExternalAlbumIds = { TinySooid.Get( albumbase.AlbumId ) } };
         }

         return null;
      }

      /// <summary>
      /// Single-album query. A null albumbase is answered synchronously with InvalidArgument;
      /// otherwise the persistent id or NotFound is posted back through clientcx.
      /// </summary>
      public void GetPersistentAlbumId( AlbumBase albumbase, ResultCallback<PersistentAlbumId> cb_result )
      {
         if ( albumbase == null )
         {
            cb_result( new Result<PersistentAlbumId>( Status.InvalidArgument, "got null albumbase parameter in GetPersistentAlbumId" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var persistentid = _GetPersistentAlbumId( albumbase );

            if ( persistentid != null )
            {
               clientcx.Post( () => cb_result( persistentid ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Batch album query. Only resolved albums are added, so the list can be shorter than the
      /// input and its positions need not match the input's. An empty or fully unresolved input
      /// yields an empty list rather than an error.
      /// </summary>
      public void GetPersistentAlbumIds( IEnumerable<AlbumBase> albums, ResultCallback<IList<PersistentAlbumId>> cb_result )
      {
         if ( albums == null )
         {
            cb_result( new Result<IList<PersistentAlbumId>>( Status.InvalidArgument, "got null albums parameter in GetPersistentAlbumIds" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            List<PersistentAlbumId> results = new List<PersistentAlbumId>();

            foreach ( var albumbase in SkipNullBatchElements( albums ) )
            {
               var persistentid = _GetPersistentAlbumId( albumbase );

               if ( persistentid != null )
               {
                  results.Add( persistentid );
               }
            }

            // The list is filled entirely inside the posted call before being handed to the
            // callback through clientcx.
            clientcx.Post( () => cb_result( results ) );
         } );
      }

      /// <summary>
      /// Track version of the persistent-id lookup. It calls GetTrackById with false and false,
      /// then falls back to the same Utils.IsServiceMedia wrap as albums.
      /// </summary>
      PersistentTrackId _GetPersistentTrackId( [NotNull] TrackBase trackbase )
      {
         var track = ( LibraryTrack )_library.GetTrackById( trackbase.TrackId, false, false );

         if ( track != null )
         {
            return track.ToPersistentId();
         }

         if ( Utils.IsServiceMedia( TinySooid.GetType( trackbase.TrackId ) ) )
         {
            return new PersistentTrackId() { ExternalTrackIds = { TinySooid.Get( trackbase.TrackId ) } };
         }

         return null;
      }

      /// <summary>
      /// Single-track query. Null input is rejected synchronously; a missing mapping is posted back
      /// as NotFound.
      /// </summary>
      public void GetPersistentTrackId( TrackBase trackbase, ResultCallback<PersistentTrackId> cb_result )
      {
         if ( trackbase == null )
         {
            cb_result( new Result<PersistentTrackId>( Status.InvalidArgument, "got null trackbase parameter in GetPersistentTrackId" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var persistentid = _GetPersistentTrackId( trackbase );

            if ( persistentid != null )
            {
               clientcx.Post( () => cb_result( persistentid ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Batch track query. Unresolved tracks are dropped, so the result can have fewer entries
      /// than the input.
      /// </summary>
      public void GetPersistentTrackIds( IEnumerable<TrackBase> tracks, ResultCallback<IList<PersistentTrackId>> cb_result )
      {
         if ( tracks == null )
         {
            cb_result( new Result<IList<PersistentTrackId>>( Status.InvalidArgument, "got null tracks parameter in GetPersistentTrackIds" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            List<PersistentTrackId> results = new List<PersistentTrackId>();

            foreach ( var trackbase in SkipNullBatchElements( tracks ) )
            {
               var persistentid = _GetPersistentTrackId( trackbase );

               if ( persistentid != null )
               {
                  results.Add( persistentid );
               }
            }

            clientcx.Post( () => cb_result( results ) );
         } );
      }

      /// <summary>
      /// Work version of the lookup. When the work is not in the library, its id is wrapped as an
      /// external work id for every TinySooid type except 116, which gives null.
      /// </summary>
      PersistentWorkId _GetPersistentWorkId( [NotNull] WorkBase workbase )
      {
         var work = ( LibraryWork )_library.GetWorkById( workbase.WorkId, true, false );

         if ( work != null )
         {
            return work.ToPersistentId();
         }

         var t = TinySooid.GetType( workbase.WorkId );

         // Example: a non-library work id of TinySooid type 116 returns null and becomes NotFound;
         // one of any other type is returned in ExternalWorkIds.
         if ( t != 116 )
         {
            return new PersistentWorkId() { ExternalWorkIds = { TinySooid.Get( workbase.WorkId ) } };
         }

         return null;
      }

      /// <summary>
      /// Performer version, with the library lookup made using false and false. When the performer
      /// is not in the library, every TinySooid type except 49 is wrapped as an external performer
      /// id; type 49 gives null.
      /// </summary>
      PersistentPerformerId _GetPersistentPerformerId( [NotNull] PerformerBase performerbase )
      {
         var performer = ( LibraryPerformer )_library.GetPerformerById( performerbase.PerformerId, false, false );

         if ( performer != null )
         {
            return performer.ToPersistentId();
         }

         var t = TinySooid.GetType( performerbase.PerformerId );

         if ( t != 49 )
         {
            return new PersistentPerformerId() { ExternalPerformerIds = { TinySooid.Get( performerbase.PerformerId ) } };
         }

         return null;
      }

      /// <summary>
      /// Single-performer query. It follows the same pattern as the album and track queries:
      /// synchronous InvalidArgument for null input, otherwise the id or NotFound is posted back.
      /// </summary>
      public void GetPersistentPerformerId( PerformerBase performerbase, ResultCallback<PersistentPerformerId> cb_result )
      {
         if ( performerbase == null )
         {
            cb_result( new Result<PersistentPerformerId>( Status.InvalidArgument, "got null performerbase parameter in GetPersistentPerformerId" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var persistentid = _GetPersistentPerformerId( performerbase );

            if ( persistentid != null )
            {
               clientcx.Post( () => cb_result( persistentid ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Batch performer query. Unresolved performers, including non-library ids of type 49, are
      /// left out of the returned list.
      /// </summary>
      public void GetPersistentPerformerIds( IEnumerable<PerformerBase> performers, ResultCallback<IList<PersistentPerformerId>> cb_result )
      {
         if ( performers == null )
         {
            cb_result( new Result<IList<PersistentPerformerId>>( Status.InvalidArgument, "got null performers parameter in GetPersistentPerformerIds" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            List<PersistentPerformerId> results = new List<PersistentPerformerId>();

            foreach ( var performerbase in SkipNullBatchElements( performers ) )
            {
               var persistentid = _GetPersistentPerformerId( performerbase );

               if ( persistentid != null )
               {
                  results.Add( persistentid );
               }
            }

            clientcx.Post( () => cb_result( results ) );
         } );
      }

      /// <summary>
      /// Single-work query. A null workbase is rejected synchronously; otherwise the result of
      /// _GetPersistentWorkId, or NotFound, is posted back.
      /// </summary>
      public void GetPersistentWorkId( WorkBase workbase, ResultCallback<PersistentWorkId> cb_result )
      {
         if ( workbase == null )
         {
            cb_result( new Result<PersistentWorkId>( Status.InvalidArgument, "got null workbase parameter in GetPersistentWorkId" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            var persistentid = _GetPersistentWorkId( workbase );

            if ( persistentid != null )
            {
               clientcx.Post( () => cb_result( persistentid ) );
            }
            else
               clientcx.Post( () => cb_result( Status.NotFound ) );
         } );
      }

      /// <summary>
      /// Batch work query. Only works that resolve are returned, so the list length can differ from
      /// the input's.
      /// </summary>
      public void GetPersistentWorkIds( IEnumerable<WorkBase> works, ResultCallback<IList<PersistentWorkId>> cb_result )
      {
         if ( works == null )
         {
            cb_result( new Result<IList<PersistentWorkId>>( Status.InvalidArgument, "got null works parameter in GetPersistentWorkIds" ) );
            return;
         }

         Post( clientcx =>
         {
            if ( !EnsureLoaded( clientcx, cb_result ) )
            {
               return;
            }

            List<PersistentWorkId> results = new List<PersistentWorkId>();

            foreach ( var workbase in SkipNullBatchElements( works ) )
            {
               var persistentid = _GetPersistentWorkId( workbase );

               if ( persistentid != null )
               {
                  results.Add( persistentid );
               }
            }

            clientcx.Post( () => cb_result( results ) );
         } );
      }
   }
}
