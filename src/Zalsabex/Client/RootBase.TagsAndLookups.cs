/*
 * Wraps asynchronous library broker calls for the client in callback-style helpers that editing
 * and navigation code can call. The tag-saving group sends one tag edit per request and starts
 * each request only from the previous request's callback, running all additions before any
 * removals. The bookmark helpers turn stored bookmark data or an encoded id back into a focus
 * model or a library object, and reduce parse errors and failed lookups to a null value with a
 * status. The disc helpers look up openable albums for a box set's discs through a keyed cache
 * that `_ForgetDiscOpenable` empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Eldelin;

namespace Zalsabex.Client
{
   public abstract partial class RootBase
   {
      /// <summary>
      /// Applies tag changes to the given tracks: every tag in `a_` gets `objects` added, then
      /// every tag in `r_` gets them removed, one broker request at a time. For example, two tags
      /// to add and one to remove give three requests in order: add, add, remove. The result of
      /// each request is ignored, so a failed edit does not stop the chain. No callback reports
      /// completion, and the method returns before the requests finish.
      /// </summary>
      public void method_save_tags_to_tracks(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<TrackBase> objects)
      {
        // Both lists are copied into queues when the method is called, so later changes to the
        // caller's lists do not affect the pending edits.
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        // The action is declared as null first so the lambda can refer to itself. Each completion
        // callback calls it again until the queue is empty.
        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveTracks = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          // Removals start only when the add queue is empty. With both lists empty, this calls
          // `nextr`, which also returns at once, so no request is sent.
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddTracks = objects } }, (res) =>
          {
            nexta();
          });
        };

        // Starts the chain. Everything after the first request runs from broker callbacks.
        nexta();
      }

      /// <summary>
      /// Same add-then-remove chain as the track version, using the album add and remove fields of
      /// the edit parameters.
      /// </summary>
      public void method_save_tags_to_albums(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<AlbumBase> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveAlbums = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddAlbums = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain for performers, using the performer add and remove fields.
      /// </summary>
      public void method_save_tags_to_performers(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<PerformerBase> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemovePerformers = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddPerformers = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain, but it fills the composer fields. The objects are typed as performers, so
      /// composers are passed as performer records.
      /// </summary>
      public void method_save_tags_to_composers(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<PerformerBase> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveComposers = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddComposers = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain for works, using the work add and remove fields.
      /// </summary>
      public void method_save_tags_to_works(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<WorkBase> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveWorks = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddWorks = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain for genres. The targets here are lite genre records.
      /// </summary>
      public void method_save_tags_to_genres(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<GenreLite> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveGenres = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddGenres = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain for playlists, using the playlist add and remove fields.
      /// </summary>
      public void method_save_tags_to_playlists(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<Playlist> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemovePlaylists = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddPlaylists = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

      /// <summary>
      /// Same chain with tags as the targets, so the tags in the two lists are added to or removed
      /// from other tags.
      /// </summary>
      public void method_save_tags_to_tags(System.Collections.Generic.IList<TagLite> a_, System.Collections.Generic.IList<TagLite> r_, System.Collections.Generic.IList<TagBase> objects)
      {
        var a = new System.Collections.Generic.Queue<TagLite>(a_.ToQueue());
        var r = new System.Collections.Generic.Queue<TagLite>(r_.ToQueue());

        System.Action nextr = null;
        nextr = () =>
        {
          if (r.Count == 0) return;

          RootBase.Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { RemoveTags = objects } }, (res) =>
          {
            nextr();
          });
        };


        System.Action nexta = null;
        nexta = () =>
        {
          if(a.Count == 0)
          {
            nextr();
            return;
          }

          RootBase.Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters() { EditExplicitTag = new EditExplicitTagParameters()
            { AddTags = objects } }, (res) =>
          {
            nexta();
          });
        };

        nexta();
      }

		/// <summary>
		/// Rebuilds a focus model from bookmark data by reading its "type" string and passing the
		/// data to the matching focus type's restore method, which delivers the model through `cb`.
		/// An unknown type gives `cb(null)` at once.
		/// </summary>
		public void method_new_focus_from_bookmark(ZendazoMap bookmarkdata, System.Action<object> cb)
		{
			// Any exception thrown synchronously inside this block, including one from reading
			// "type" or from a restore call, is logged and reported to the caller as null.
			try
			{
				var type = bookmarkdata.subscript_get(Value.Make("type")).GetString();

				if (type == "work")
				{
					WorkFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "performer")
				{
					PerformerFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "track")
				{
					TrackFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "album")
				{
					AlbumFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "history")
				{
					HistoryFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "genre")
				{
					GenreFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

				else if (type == "channel")
				{
					ChannelFocus.restore_from_bookmark(bookmarkdata, (model) =>
					{
            cb(model);
					});
				}

        else if (type == "tag")
        {
          // The tag, tag-item, playlist-item and folder-item focus types are written with the
          // `Client.Models` qualifier, while the earlier branches use bare names.
          Client.Models.TagFocus.restore_from_bookmark(bookmarkdata, (model) =>
          {
            cb(model);
          });
        }

        else if (type == "tagitem")
        {
          Client.Models.TagItemFocus.restore_from_bookmark(bookmarkdata, (model) =>
          {
            cb(model);
          });
        }

        else if (type == "playlistitem")
        {
          Client.Models.PlaylistItemFocus.restore_from_bookmark(bookmarkdata, (model) =>
          {
            cb(model);
          });
        }

        else if (type == "folderitem")
        {
          Client.Models.FolderItemFocus.restore_from_bookmark(bookmarkdata, (model) =>
          {
            cb(model);
          });
        }

        else cb(null);
			}
			catch (System.Exception ex)
			{
				Log.WriteError("failed to load focus bookmark", ex.ToString());
				cb(null);
			}
		}

      /// <summary>
      /// For tag bookmarks, the id string is parsed with `Sooid.Parse` and looked up against the
      /// current account profile. On success the callback gets the status and the tag; otherwise it
      /// gets the status and null.
      /// </summary>
      public void method_get_tag_by_bookmark_id(System.String id, System.Action<System.String, Tag> cb)
      {
        // A parse failure, or any other exception raised before the broker call returns, becomes
        // `Status.UnexpectedError` with a null tag.
        try
        {
          Broker.Library.GetTag(Instance.Broker.Accounts.Account.GetCurrentProfile(), Sooid.Parse(id), (res) =>
          {
            if (res.IsSuccess == true)
              cb(res.Status, res.Value);
            else
              cb(res.Status, null);
          });
        }
        catch
        {
          cb(Status.UnexpectedError, null);
        }
      }

      /// <summary>
      /// For performer bookmarks, the id is Base64 text that decodes to the binary form of a
      /// persistent performer id. Text that is not valid Base64 makes `Convert.FromBase64String`
      /// throw, and the catch below reports that.
      /// </summary>
      public void method_get_performer_by_bookmark_id(System.String id, System.Action<System.String, PerformerLite> cb)
      {
        try
        {
          Broker.Library.GetPerformerLite(PersistentPerformerId.FromBinary(System.Convert.FromBase64String(id)), (res) =>
          {
            if (res.IsSuccess == true)
              cb(res.Status, res.Value);
            else
              cb(res.Status, null);
          });
        }
        catch
        {
          cb(Status.UnexpectedError, null);
        }
      }

      /// <summary>
      /// For album bookmarks, the id is decoded the same way into a persistent album id. Decoding
      /// failures also go to the catch and become `UnexpectedError`.
      /// </summary>
      public void method_get_album_by_bookmark_id(System.String id, System.Action<System.String, AlbumLite> cb)
      {
        try
        {
          Broker.Library.GetAlbumLite(PersistentAlbumId.FromBinary(System.Convert.FromBase64String(id)), (res) =>
          {
            if (res.IsSuccess == true)
              cb(res.Status, res.Value);
            else
              cb(res.Status, null);
          });
        }
        catch
        {
          cb(Status.UnexpectedError, null);
        }
      }

      /// <summary>
      /// For work bookmarks, the id is decoded the same way into a persistent work id. The lookup
      /// returns the full work rather than a lite record.
      /// </summary>
      public void method_get_work_by_bookmark_id(System.String id, System.Action<System.String, Work> cb)
      {
        try
        {
          Broker.Library.GetWork(PersistentWorkId.FromBinary(System.Convert.FromBase64String(id)), (res) =>
          {
            if (res.IsSuccess == true)
              cb(res.Status, res.Value);
            else
              cb(res.Status, null);
          });
        }
        catch
        {
          cb(Status.UnexpectedError, null);
        }
      }

      /// <summary>
      /// Looks up lite performer records for a list of numeric ids in a single broker call. The
      /// status is always passed on, and the list is null whenever the call did not succeed.
      /// </summary>
      public void method_get_performers(System.Collections.Generic.IList<System.Int64> ids, System.Action<System.String, System.Collections.Generic.IList<PerformerLite>> cb)
      {
        Broker.Library.GetPerformerLites(ids, (res) =>
        {
          if (res.IsSuccess == true)
            cb(res.Status, res.Value);
          else
            cb(res.Status, null);
        });
      }

      /// <summary>
      /// Looks up one lite performer by numeric id. Unlike the bookmark variant there is no try
      /// block, so exceptions are not turned into a status.
      /// </summary>
      public void method_get_performer(System.Int64 id, System.Action<System.String, PerformerLite> cb)
      {
        Broker.Library.GetPerformerLite(id, (res) =>
        {
          if (res.IsSuccess == true)
            cb(res.Status, res.Value);
          else
            cb(res.Status, null);
        });
      }

      /// <summary>
      /// Looks up lite album records for several numeric ids in one call. The list is null when the
      /// call fails.
      /// </summary>
      public void method_get_albums(System.Collections.Generic.IList<System.Int64> ids, System.Action<System.String, System.Collections.Generic.IList<AlbumLite>> cb)
      {
        Broker.Library.GetAlbumLites(ids, (res) =>
        {
          if (res.IsSuccess == true)
            cb(res.Status, res.Value);
          else
            cb(res.Status, null);
        });
      }

      /// <summary>
      /// Finds an album the user can open for a metadata album id, passing the expected title along
      /// to the broker. The callback gets only the album, or null when the call failed or found
      /// nothing. The status is written to the info log.
      /// </summary>
      public void method_resolve_openable_album(System.Int64 metadataalbumid, System.String expectedtitle, System.Action<AlbumLite> cb)
      {
        Broker.Library.GetOpenableAlbumForMetadataAlbum(metadataalbumid, expectedtitle, (res) =>
        {
          var openable = res.IsSuccess == true ? res.Value : null;

          if (openable == null)
            Log.WriteInfo($"[boxset] nothing openable for member album {metadataalbumid} '{expectedtitle}' ({res.Status})");

          cb(openable);
        });
      }

      /// <summary>
      /// Delegates to the track-lite disc image helper for the given media number; the `discs`
      /// argument is not passed on.
      /// </summary>
      public Image method_disc_image(Album album, object discs, System.Int32 medianumber)
      {
         return Zalsabex.Client.Models.brooexposure_BROKERTrackLite.DiscImage(album, medianumber);
      }

      /// <summary>
      /// Finds openable albums for the discs of a box set that link to a member album. It returns
      /// `DiscOpenableAlbums.Empty` when the feature flag is off, the album or its disc list is
      /// null, or no disc has a member id. Otherwise it uses the `_discopenable` cache.
      /// </summary>
      public Client.Models.DiscOpenableAlbums method_disc_openable_albums(Album album, object discs)
      {
         if (!BoxSetsBit.Enabled) return DiscOpenableAlbums.Empty;

         if (album?.Discs == null)
            return DiscOpenableAlbums.Empty;

         // Only discs with a member album id take part. Both the cache key and the request lists
         // are built from this filtered list.
         var linked = album.Discs.Where((d) => d.MemberAlbumId != null).ToList();

         if (linked.Count == 0)
            return DiscOpenableAlbums.Empty;

         // The key combines the album id with each linked disc's member id and title, in disc
         // order. For example, album 7 with discs (11, "A") and (12, "B") gives "7:11=A,12=B", so
         // a title change leads to a new lookup.
         var key = album.AlbumId + ":" + string.Join(",", linked.Select((d) => d.MemberAlbumId + "=" + d.Title));

         // The loader sends the member ids and titles as two parallel lists built from the same
         // filtered list, so the positions in the two lists match. It fills `answer` and calls
         // `done(true)` on success, or logs and calls `done(false)` on failure.
         return _discopenable.Get(key,
            (answer, done) => Broker.Library.GetOpenableAlbumsForMetadataAlbums(
               linked.Select((d) => d.MemberAlbumId.Value).ToList(),
               linked.Select((d) => d.Title).ToList(),
               (res) =>
         {
            if (res.IsSuccess == false)
            {
               Log.WriteInfo($"[boxset] openable disc albums for {album.AlbumId}: {res.Status}");
               done(false);
               return;
            }

            answer.Fill(res.Value);
            done(true);
         }));
      }

      /// <summary>
      /// Empties the disc cache so that later calls to `method_disc_openable_albums` query the
      /// broker again instead of reusing stored answers.
      /// </summary>
      private void _ForgetDiscOpenable()
      {
         _discopenable.Clear();
      }

      /// <summary>
      /// Looks up one lite album by numeric id. The status is always passed on, and the album is
      /// null on failure.
      /// </summary>
      public void method_get_album(System.Int64 id, System.Action<System.String, AlbumLite> cb)
      {
        Broker.Library.GetAlbumLite(id, (res) =>
        {
          if (res.IsSuccess == true)
            cb(res.Status, res.Value);
          else
            cb(res.Status, null);
        });
      }

      /// <summary>
      /// Reports whether an album can be loaded by returning only the status text of a full album
      /// request; the album itself is discarded. A null album gives "NotFound" without contacting
      /// the broker.
      /// </summary>
      public void method_check_album_loadable(AlbumBase album, System.Action<System.String> cb)
      {
        if (album == null) {
          cb("NotFound");
          return;
        }

        Broker.Library.GetAlbum(album, (res) =>
        {
          cb(res.Status.ToString());
        });
      }

      /// <summary>
      /// Performer version of the loadable check: a null performer gives "NotFound" immediately,
      /// otherwise the status of a full performer request is passed on as text.
      /// </summary>
      public void method_check_performer_loadable(PerformerBase performer, System.Action<System.String> cb)
      {
        if (performer == null) {
          cb("NotFound");
          return;
        }

        Broker.Library.GetPerformer(performer, (res) =>
        {
          cb(res.Status.ToString());
        });
      }

      /// <summary>
      /// Looks up one lite track by numeric id, following the same status-plus-value pattern with
      /// null on failure.
      /// </summary>
      public void method_get_track(System.Int64 id, System.Action<System.String, TrackLite> cb)
      {
        Broker.Library.GetTrackLite(id, (res) =>
        {
          if (res.IsSuccess == true)
            cb(res.Status, res.Value);
          else
            cb(res.Status, null);
        });
      }
   }
}
