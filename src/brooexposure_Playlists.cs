/*
 * Adds script-callable members to the Playlists model: capability flags, setting and removing
 * playlist covers, smart playlist criteria updates, playlist improver calls and duplicate checks.
 * Each member reaches the broker through RootBase.Instance rather than through the Playlists
 * argument, so it follows whichever broker is current at call time. The capability getters return
 * false when any link of the broker chain is null, and the cover and improver methods check them
 * before touching the broker. Cover results are turned into three fixed strings, while the
 * duplicate checks each fill one list of a parameter object and pass the raw result back.
 */
using Zalsabex.Broker.Api;
using Base;
using System;
using System.Collections.Generic;
using Zendazo;
using Zalsabex;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Playlists = Zalsabex.Client.Models.Playlists;

/// <summary>
/// Maps script-side names to members of Playlists. The static methods below follow the
/// property_get_ and method_ naming to add further script members.
/// </summary>
[Extension(typeof(Zalsabex.Client.Models.Playlists))]
[ExposeProperty("all", "AllPlaylists")]
[ExposeProperty("eldelin", "LocalPlaylists")]
[ExposeMethod("rename_playlist", "RenamePlaylist")]
[ExposeMethod("set_playlist_owner", "SetPlaylistOwner")]
[ExposeMethod("create_playlist", "CreatePlaylist")]
[ExposeMethod("create_smart_playlist", "CreateSmartPlaylist")]
[ExposeMethod("clone_playlist_to_local", "ClonePlaylistToLocal")]
[ExposeProperty("tidal_sync", "TidalSync")]
[ExposeProperty("qobuz_sync", "QobuzSync")]
[ExposeProperty("kkbox_sync", "KKBoxSync")]
[ExposeProperty("all_playlist_folders", "AllPlaylistFolders")]
[ExposeProperty("root_folder", "RootFolder")]
public static class brooexposure_Playlists
{
    /// <summary>
    /// Fixed result strings returned to scripts by the cover operations.
    /// </summary>
    const string CoverResultOk = "CoverOk";
   /// <summary>
   /// Reported when the broker rejects the image itself, as distinct from a general failure.
   /// </summary>
   const string CoverResultInvalidImage = "CoverInvalidImage";
   const string CoverResultFailed = "CoverFailed";

   /// <summary>
   /// Comparing with true turns a null anywhere in the broker chain into false, so a script sees an
   /// unsupported feature instead of an error while disconnected.
   /// </summary>
   public static bool property_get_supports_playlist_parameters(Playlists playlists)
   {
      return RootBase.Instance.Broker?.Library?.Playlists?.SupportsPlaylistParameters == true;
   }

   public static bool property_get_supports_playlist_improver(Playlists playlists)
   {
      return RootBase.Instance.Broker?.Library?.Playlists?.SupportsPlaylistImprover == true;
   }

   /// <summary>
   /// Reads the V2 flag, the same one that CreateSmartPlaylist and method_update_smart_playlist
   /// check.
   /// </summary>
   public static bool property_get_supports_smart_playlists(Playlists playlists)
   {
      return RootBase.Instance.Broker?.Library?.Playlists?.SupportsSmartPlaylistsV2 == true;
   }

   public static bool property_get_supports_playlist_insertion_parameters(Playlists playlists)
   {
      return RootBase.Instance.Broker?.Library?.Playlists?.SupportsPlaylistInsertionParameters == true;
   }

   public static bool property_get_supports_playlist_cover_images(Playlists playlists)
   {
      return RootBase.Instance.Broker?.Library?.Playlists?.SupportsPlaylistCoverImages == true;
   }

   /// <summary>
   /// Invalid input or an unsupported library reports CoverFailed and goes no further. Images from
   /// a local upload are first added to the broker to get an id, while images that already have an
   /// id are applied directly.
   /// </summary>
   public static void method_set_playlist_cover(Playlists playlists, Playlist pl, Image img, Action<string> cb)
   {
      // The capability check comes first, so with no broker connected the method returns before
      // any broker member is dereferenced below.
      if (!property_get_supports_playlist_cover_images(playlists) || pl == null || img == null)
      {
         cb?.Invoke(CoverResultFailed);
         return;
      }

      // A FakeBrokerImage carries raw data rather than an id, so it must be uploaded before the
      // playlist can reference it.
      if (img is FakeBrokerImage fake_img)
      {
         RootBase.Instance.Broker.Images.AddImage(fake_img.Data, (Result<Zalsabex.Broker.Api.Image> imgres) =>
         {
            // A success without an ImageId is handled like a failure, because the cover update
            // needs a concrete id.
            if (imgres.IsSuccess && imgres.Value.ImageId.HasValue)
               _UpdatePlaylistCover(pl, imgres.Value.ImageId.Value, cb);
            else
            {
               Log.WriteWarning($"[playlist cover] AddImage failed for playlist {pl.PlaylistId}: {imgres.Status}");
               // NotSupported from AddImage is treated as an unusable image rather than a general
               // failure.
               cb?.Invoke(imgres.Status == Status.NotSupported ? CoverResultInvalidImage : CoverResultFailed);
            }
         });
         // Returning here keeps the id-based path below from also running; the result arrives
         // later through the AddImage callback.
         return;
      }

      // Any other image can be used only if the broker already knows it by id.
      if (img.ImageId.HasValue)
      {
         _UpdatePlaylistCover(pl, img.ImageId.Value, cb);
         return;
      }

      Log.WriteWarning($"[playlist cover] cannot set cover for playlist {pl.PlaylistId}: image has no id and is not a local upload");
      cb?.Invoke(CoverResultFailed);
   }

   /// <summary>
   /// Clears the cover through UpdatePlaylist with only ClearCoverImage set.
   /// </summary>
   public static void method_remove_playlist_cover(Playlists playlists, Playlist pl, Action<string> cb)
   {
      if (!property_get_supports_playlist_cover_images(playlists) || pl == null)
      {
         cb?.Invoke(CoverResultFailed);
         return;
      }

      var p = new PlaylistParameters { ClearCoverImage = true };
      RootBase.Instance.Broker.Library.Playlists.UpdatePlaylist(pl, p, (Result res) =>
      {
         if (res.IsSuccess)
            Log.WriteInfo($"[playlist cover] removed cover for playlist {pl.PlaylistId}");
         else
            Log.WriteWarning($"[playlist cover] remove cover failed for playlist {pl.PlaylistId}: {res.Status}");
         // Unlike setting a cover, removal reports only CoverOk or CoverFailed, never
         // CoverInvalidImage.
         cb?.Invoke(res.IsSuccess ? CoverResultOk : CoverResultFailed);
      });
   }

   /// <summary>
   /// Shared by both branches of method_set_playlist_cover once an image id is known. It maps
   /// success to CoverOk, InvalidArgument to CoverInvalidImage and any other status to CoverFailed,
   /// and it logs the outcome even when cb is null.
   /// </summary>
   static void _UpdatePlaylistCover(Playlist pl, long imageid, Action<string> cb)
   {
      // Only CoverImageId is set, so the update carries no other playlist fields.
      var p = new PlaylistParameters { CoverImageId = imageid };
      RootBase.Instance.Broker.Library.Playlists.UpdatePlaylist(pl, p, (Result res) =>
      {
         if (res.IsSuccess)
            Log.WriteInfo($"[playlist cover] set cover for playlist {pl.PlaylistId} imageid={imageid}");
         else
            Log.WriteWarning($"[playlist cover] set cover failed for playlist {pl.PlaylistId} imageid={imageid}: {res.Status}");

         if(cb!=null)
         {
            if(res.IsSuccess)
               cb.Invoke(CoverResultOk);
            else if (res.Status == Status.InvalidArgument)
            {
               cb.Invoke(CoverResultInvalidImage);
            }
            else
               cb.Invoke(CoverResultFailed);

         }
      });
   }

   /// <summary>
   /// Only the criteria are set, so the other playlist fields are not touched.
   /// </summary>
   public static void method_update_smart_playlist(Playlists playlists, Playlist pl, AlbumQueryCriteria albumcriteria, TrackQueryCriteria trackcriteria, Action<string> cb)
   {
      // The flag is read inline rather than through property_get_supports_smart_playlists. When it
      // is false, no update is sent.
      if (RootBase.Instance.Broker?.Library?.Playlists?.SupportsSmartPlaylistsV2 == true)
      {
         var p = new PlaylistParameters
         {
            AlbumCriteria = albumcriteria,
            TrackCriteria = trackcriteria
         };
         RootBase.Instance.Broker?.Library?.Playlists?.UpdatePlaylist(pl, p, (Result result) =>
         {
            if (cb == null)
               return;
            // The raw broker status string is passed on, unlike the fixed strings of the cover
            // methods.
            cb(result.Status);
         });
      }
      else
      {
         // Reports through the callback instead of throwing, in the same way as
         // CreateSmartPlaylist.
         if (cb != null)
            cb(Status.NotSupported);
      }
   }

   /// <summary>
   /// Fire-and-forget: the broker result is discarded and the script gets no callback.
   /// </summary>
   public static void method_generate_playlist_improver(Playlists playlists, Playlist playlist)
   {
      if (!property_get_supports_playlist_improver(playlists) || playlist == null)
         return;

      // The empty lambda only fills the callback parameter, so neither success nor failure reaches
      // the script.
      RootBase.Instance.Broker?.Library?.Playlists?.GeneratePlaylistImprover(playlist, (Result res) => { });
   }

   /// <summary>
   /// Counterpart of method_generate_playlist_improver, with the same guards and the same discarded
   /// result.
   /// </summary>
   public static void method_release_playlist_improver(Playlists playlists, Playlist playlist)
   {
      if (!property_get_supports_playlist_improver(playlists) || playlist == null)
         return;

      RootBase.Instance.Broker?.Library?.Playlists?.ReleasePlaylistImprover(playlist, (Result res) => { });
   }

   /// <summary>
   /// Every duplicate check calls cb, with null on failure, so cb must not be null here. These
   /// checks also require a connected broker.
   /// </summary>
   public static void method_check_duplicate_media(Playlists playlists, Playlist playlist, IList<long> ids, Action<object> cb)
   {
      // Only MediaIds is filled. Each sibling check fills a different list, so one request covers
      // one kind of item.
      var p = new PlaylistDuplicateCheckParameters { Playlist = playlist, MediaIds = ids };
      // Unlike the cover and improver methods, this dereferences the broker chain without null
      // checks.
      RootBase.Instance.Broker.Library.Playlists.CheckDuplicate(p, (Result<PlaylistDuplicateCheckResult> res) =>
      {
         // The script receives the PlaylistDuplicateCheckResult as a plain object, and null stands
         // for any failure.
         cb(res.IsSuccess ? res.Value : null);
      });
   }

   /// <summary>
   /// Same pattern as method_check_duplicate_media, with the Performers list filled.
   /// </summary>
   public static void method_check_duplicate_performers(Playlists playlists, Playlist playlist, IList<PerformerBase> performers, Action<object> cb)
   {
      var p = new PlaylistDuplicateCheckParameters { Playlist = playlist, Performers = performers };
      RootBase.Instance.Broker.Library.Playlists.CheckDuplicate(p, (Result<PlaylistDuplicateCheckResult> res) =>
      {
         cb(res.IsSuccess ? res.Value : null);
      });
   }

   /// <summary>
   /// Composers share the PerformerBase type with performers but go into the separate Composers
   /// list.
   /// </summary>
   public static void method_check_duplicate_composers(Playlists playlists, Playlist playlist, IList<PerformerBase> composers, Action<object> cb)
   {
      var p = new PlaylistDuplicateCheckParameters { Playlist = playlist, Composers = composers };
      RootBase.Instance.Broker.Library.Playlists.CheckDuplicate(p, (Result<PlaylistDuplicateCheckResult> res) =>
      {
         cb(res.IsSuccess ? res.Value : null);
      });
   }

   /// <summary>
   /// Same pattern, with the Performances list filled.
   /// </summary>
   public static void method_check_duplicate_performances(Playlists playlists, Playlist playlist, IList<PerformanceBase> performances, Action<object> cb)
   {
      var p = new PlaylistDuplicateCheckParameters { Playlist = playlist, Performances = performances };
      RootBase.Instance.Broker.Library.Playlists.CheckDuplicate(p, (Result<PlaylistDuplicateCheckResult> res) =>
      {
         cb(res.IsSuccess ? res.Value : null);
      });
   }

   /// <summary>
   /// The playlist argument goes into Playlist and source_playlists into the separate Playlists
   /// list.
   /// </summary>
   public static void method_check_duplicate_playlists(Playlists playlists, Playlist playlist, IList<Playlist> source_playlists, Action<object> cb)
   {
      var p = new PlaylistDuplicateCheckParameters { Playlist = playlist, Playlists = source_playlists };
      RootBase.Instance.Broker.Library.Playlists.CheckDuplicate(p, (Result<PlaylistDuplicateCheckResult> res) =>
      {
         cb(res.IsSuccess ? res.Value : null);
      });
   }
}
