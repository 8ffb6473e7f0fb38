/*
 * Exposes Album members to script code and adds computed ones: streaming-service links, total
 * length, a version flag, and localized review and show-notes helpers. Two image list data sources
 * are cached per album in attached properties. Any Changed event from a subscribed album clears
 * both caches and notifies the root, so the next read rebuilds them from current data.
 */
using System;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Base;
using System.Linq;
using System.Text.Json;
using Zalsabex.FileSystem;

namespace Eldelin.Client.Models
{
	[Extension(typeof(Album))]
	[ExposeProperty("version", "Version")]
	[ExposeProperty("is_available", "IsAvailable")]
	[ExposeProperty("is_compilation", "IsCompilation")]
	[ExposeProperty("is_live", "IsLive")]
	[ExposeProperty("is_bootleg", "IsBootleg")]
	[ExposeProperty("review", "Review")]
	[ExposeProperty("release_date", "ReleaseDate")]
	[ExposeProperty("local_genres", "LocalGenres")]
	[ExposeProperty("metadata_genres", "MetadataGenres")]
	[ExposeProperty("edit_genres", "EditGenres")]
	[ExposeProperty("tracks", "Tracks")]
	[ExposeProperty("source_album_ids", "SourceAlbumIds")]
	[ExposeProperty("external_album_id", "ExternalAlbumId")]
	[ExposeProperty("country", "Country")]
	[ExposeProperty("product_code", "ProductCode")]
	[ExposeProperty("catalog_number", "CatalogNumber")]
	[ExposeProperty("alternate_versions", "AlternateVersions")]
	[ExposeProperty("is_identification_in_progress", "IsIdentificationInProgress")]
	[ExposeProperty("is_identified", "IsIdentified")]
	[ExposeProperty("associated_images", "AssociatedImages")]
	[ExposeProperty("associated_documents", "AssociatedDocuments")]
	[ExposeProperty("is_loading", "IsLoading")]
	[ExposeProperty("is_missing_tracks", "IsMissingTracks")]
	[ExposeProperty("alternate_album_versions", "AlternateAlbumVersions")]
	[ExposeProperty("alternate_versions_ready", "AlternateVersionsReady")]
	[ExposeMethod("discard", "Destroy")]
	public static class brooexposure_BROKERAlbum
	{
		/// <summary>
		/// Attached per album instance. The default null means "not built yet".
		/// </summary>
		readonly static AttachedProperty<Album, ListDataSource<Image>> ImagesProperty = new AttachedProperty<Album, ListDataSource<Image>>(album => null);
		readonly static AttachedProperty<Album, ListDataSource<Image>> AllHighResImagesProperty = new AttachedProperty<Album, ListDataSource<Image>>(album => null);

		public static void Subscribe(Album album, BrooContext cx)
		{
			// Resets the caches and pushes one change notification before listening, so
			// subscribers start from fresh state.
			ev_changed(album);
			album.Changed += ev_changed;
		}

		public static void Unsubscribe(Album album,	BrooContext cx)
		{
			album.Changed -= ev_changed;
		}

		static void ev_changed(AlbumLite albumlite)
		{
			// The cast holds because this handler is attached only to Album instances, in
			// Subscribe.
			var album = (Album)albumlite;
			ImagesProperty.Set(album, null);
			AllHighResImagesProperty.Set(album, null);
			RootBase.Instance.NotifyChanged(album);
		}

		public static AlbumBase property_get_kkbox_album(Album a)
		{
			// The KKBox, Qobuz and Tidal properties all give null when the id is absent, or else a
			// link on the root broker.
			return a.KKBoxAlbumId == null ? null : new AlbumLink(RootBase.Instance.Broker, a.KKBoxAlbumId.Value);
		}

		public static AlbumBase property_get_qobuz_album(Album a)
		{
			return a.QobuzAlbumId == null ? null : new AlbumLink(RootBase.Instance.Broker, a.QobuzAlbumId.Value);
		}

		public static AlbumBase property_get_tidal_album(Album a)
		{
			return a.TidalAlbumId == null ? null : new AlbumLink(RootBase.Instance.Broker, a.TidalAlbumId.Value);
		}

		public static ListDataSource<Image> property_get_images(Album album)
		{
			var ds = ImagesProperty.Get(album);
			if (ds == null)
				ImagesProperty.Set(album, ds = album.Images.ToListDataSource());
			return ds;
		}

		public static void method_delete_image(Album album, string key)
		{
		}

		public static void method_set_main_image(Album album, string key)
		{
		}

		public static ListDataSource<Image> property_get_all_highres_images(Album album)
		{
			var ds = AllHighResImagesProperty.Get(album);
			if (ds == null)
				AllHighResImagesProperty.Set(album, ds = album.Images.ToListDataSource());
			return ds;
		}

		/// <summary>
		/// Hidden tracks count only when ShowHidden is on. With tracks of 200 s and 300 s plus a
		/// hidden 100 s track, the result is 500, or 600 with ShowHidden.
		/// </summary>
		public static int property_get_length_seconds(Album album)
		{
			var length=0;

			if (RootBase.Instance.ShowHidden)
			{
				foreach (var t in album.Tracks)
				{
					length += t.LengthSeconds;
				}
			}
			else
			{
				foreach (var t in album.Tracks.Where(t => t.IsTrackHidden == false))
				{
					length += t.LengthSeconds;
				}
			}
			return length;
		}

		public static bool property_get_has_version(Album album)
		{
			return (album as AlbumLite)?.Version != null;
		}

		public static void method_get_localized_review(this Album album, Action<LocalizedDescriptionContainer> cb)
		{
			RootBase.Instance.Localization.GetLocalizedTextForBroo(album.ExternalAlbumId, album.AlbumId, "review", cb);
		}

		public static void method_get_show_notes_document(Album album, Action<MarkdownConverter.BrooDocument> cb)
		{
			// The show-notes pieces are joined with no separator before conversion, and the result
			// is passed to cb synchronously.
			var markdown_converted = MarkdownConverter.ConvertMarkdownToBroo(
				((AlbumLite)album).ShowNotes.Join(""), true);

			cb(markdown_converted);
		}


	}
}
